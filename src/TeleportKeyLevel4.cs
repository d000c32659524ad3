/*
 * Steps through an eight-position cycle on each beat, placing either the key or a key killer at an
 * upper or lower point. Indices 0 to 3 are shifted by the x gap between left and posUp. Whichever
 * one is not placed is moved 20 units above, and a static key audio follows the placed one.
 * Collecting the key hides the killer, freezes placement and arms a mute for the next mute beat,
 * while using it stops the audio. Respawn without a savepoint restores the killer, audio and
 * positions for the current index.
 */
using UnityEngine;

public class TeleportKeyLevel4 : MonoBehaviour
{
    public GateKey key;
    public Transform keyKiller;
    public BeatListener beat;
    public BeatListener beatListenerMute;
    public Transform posUp;
    public Transform posDown;
    public Transform left;

    public AudioSource staticKeyAudio;
    /// <summary>
    /// Stored in Start so respawn can restore the volume.
    /// </summary>
    private float staticKeyAudioVolume;
    bool muteBeforeNextBeat = false;
    private AudioSync audiosync;
    bool isActive = true;
    /// <summary>
    /// Starts at -1 so the first beat lands on 0.
    /// </summary>
    int index = -1;
    Vector3 pos;

	void Start () 
    {
        beat.onBeat += OnBeat;
        beatListenerMute.onBeat += OnMuteBeatSynced;

        key.keyUsedEvent += OnKeyUsed;
        key.keyCollectedEvent += OnKeyCollected;

        var player = Globals.player.GetComponent<MyCharacterController>();
        player.Respawned += OnRespawned;

        staticKeyAudioVolume = staticKeyAudio.volume;
        audiosync = staticKeyAudio.GetComponent<AudioSync>();
    }

    void OnRespawned()
    {
        if (key.GetLatestSavepointActivated() == null)
        {
            SetKeysFromIndex();
            isActive = true;
            keyKiller.gameObject.SetActive(true);
            // fadeInTime is set to 0.1 before unmuting.
            audiosync.fadeInTime = 0.1f;
            audiosync.UnMute();
            staticKeyAudio.volume = staticKeyAudioVolume;
            muteBeforeNextBeat = false;
        }
    }

    void OnKeyCollected()
    {
        keyKiller.gameObject.SetActive(false);
        isActive = false;
        // The mute waits for the next mute beat instead of happening at once.
        muteBeforeNextBeat = true;
    }

    void OnKeyUsed()
    {
        audiosync.Stop();
    }

	void OnBeat() 
    {
        // index keeps advancing while inactive, so a respawn resumes at the position the beats
        // have reached.
        index += 1;
        if (index > 7)
            index = 0; 
        if (!isActive)
            return;
        SetKeysFromIndex();
    }

    void OnMuteBeatSynced()
    {
        if (muteBeforeNextBeat)
        {
            audiosync.Mute();
            muteBeforeNextBeat = false;
        }
    }

    void SetKeysFromIndex()
    {

        Vector3 offset = Vector3.zero;
        // Indices 0 to 3 use the left side, and 4 to 7 use posUp and posDown as they are.
        if (index <= 3 || index >= 8)
            offset.x = left.position.x - posUp.position.x;

        // Mapping: 0 places the key up, 1 the killer up, 2 the key down and 3 the killer down, and
        // 4 to 7 repeat this unshifted.
        if (index == 0 || index == 4)
        {
            pos = posUp.transform.position + offset;
            MakeKey();
            staticKeyAudio.transform.position = pos;
        }
        else if (index == 1 || index == 5)
        {
            pos = posUp.transform.position + offset;
            MakeKiller();
            staticKeyAudio.transform.position = pos;
        }
        else if (index == 2 || index == 6)
        {
            pos = posDown.transform.position + offset;
            MakeKey();
            staticKeyAudio.transform.position = pos;
        }
        else if (index == 3 || index == 7)
        {
            pos = posDown.transform.position + offset;
            MakeKiller();
            staticKeyAudio.transform.position = pos;
        }
    }

    void MakeKiller()
    {
        key.transform.position = pos + Vector3.up * 20;
        keyKiller.transform.position = pos;
    }

    void MakeKey()
    {
        key.transform.position = pos;
        keyKiller.transform.position = pos + Vector3.up * 20;
    }

	void Update () 
    {
		
	}
}
