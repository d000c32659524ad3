/*
 * Teleports a key across a list of blocks in a back-and-forth sweep on teleport beats, and drops a
 * key target up to 6 units below the key's spot and eases it back after each warp beat. Collecting
 * the key mutes two music tracks, activates a killer object, deactivates an older mute trigger and
 * arms a mute of the key loop for the next mute-key beat. A death after collection, with no
 * savepoint and the key not in use, undoes those track and object changes. A respawn under the
 * same check unmutes the key loop, and using the key stops both tracks.
 */
using UnityEngine;

public class ScalerKey : MonoBehaviour
{
    /// <summary>
    /// Height above a block at which the key and its target are placed.
    /// </summary>
    const float upDistance = 7.0f;
    int blockIndex = 0;
    /// <summary>
    /// Sweep direction: +1 walks up the block list, -1 walks down it.
    /// </summary>
    float blockSign = 1.0f;

    public GateKey key;
    public BeatListener warpDownBeat;
    public BeatListener teleportBeat;
    public Transform keyTarget;
    public System.Collections.Generic.List<Transform> blocks;
    public BeatListener muteKeyBeat;

    public AudioSource keyLoopToMute;
    public AudioSource teleportTestSound;

    public AudioSync audioTrackToFadeOut;
    public AudioSource audioTrackToMute;

    public Transform permaKillerToEnable;
    public Transform oldMuteTriggerToDisable;

    bool keyHasBeenCollected = false;
    /// <summary>
    /// Armed on collection so the key loop mutes on the next mute-key beat rather than at once.
    /// </summary>
    bool muteKeyOnBeat = false;

    void Start ()
    {
        teleportBeat.onBeat += OnTeleport;
        warpDownBeat.onBeat += OnWarp;
        muteKeyBeat.onBeat += OnMuteKey;

        key.keyCollectedEvent += OnKeyCollected;
        key.keyUsedEvent += OnKeyUsed;

        currentUpPos = transform.position;

        var player = Globals.player.GetComponent<MyCharacterController>();
        player.Respawned += OnRespawned;
        player.Killed += OnKilled;
        permaKillerToEnable.gameObject.SetActive(false);
    }

	void OnRespawned()
    {
        // Only with no savepoint and the key not in use is the key loop unmuted and any pending
        // mute disarmed.
        if (key.GetLatestSavepointActivated() == null && 
           !key.IsKeyInUse())
        {
            keyLoopToMute.GetComponent<AudioSync>().UnMute();
            muteKeyOnBeat = false;
        }
    }

    void OnKilled()
    {
        // Nothing was changed if the key was never collected, so there is nothing to undo.
        if (!keyHasBeenCollected)
            return;

        if (key.GetLatestSavepointActivated() == null && !key.IsKeyInUse())
        {
            audioTrackToFadeOut.UnMute();
            audioTrackToMute.mute = false;

            permaKillerToEnable.gameObject.SetActive(false);
            oldMuteTriggerToDisable.gameObject.SetActive(true);
        }
    }

	void OnMuteKey()
    {
        if (muteKeyOnBeat)
        {
            keyLoopToMute.GetComponent<AudioSync>().Mute();
            muteKeyOnBeat = false;
        }
    }

    void OnKeyUsed()
    {
        audioTrackToMute.Stop();
        audioTrackToFadeOut.GetComponent<AudioSource>().Stop();
    }

    void OnKeyCollected()
    {
        muteKeyOnBeat = true;
        keyHasBeenCollected = true;
        audioTrackToFadeOut.Mute();
        audioTrackToMute.mute = true;

        permaKillerToEnable.gameObject.SetActive(true);
        oldMuteTriggerToDisable.gameObject.SetActive(false);
    }


    void OnTeleport()
    {
        if (key.IsKeyCollected() || key.IsKeyInUse())
            return;

        teleportTestSound.Stop();
        teleportTestSound.Play();

        key.transform.position = blocks[blockIndex].position + Vector3.up * upDistance;
        keyTarget.transform.position = blocks[blockIndex].position + Vector3.up * upDistance;
        currentUpPos = blocks[blockIndex].position + Vector3.up * upDistance;

        if (blockSign > 0.0f)
        {
            blockIndex++;
            if (blockIndex >= blocks.Count)
            {
                // Bounces at the ends. With 4 blocks the visits run 0, 1, 2, 3, 2, 1, 0, 1, and so
                // on.
                blockIndex -= 2;
                blockSign = -1.0f;
            }
        }
        else
        {
            blockIndex--;
            if (blockIndex < 0)
            {
                blockIndex += 2;
                blockSign = 1.0f;
            }
        }
    }

    /// <summary>
    /// A targetMove of 1 drives currentMove up to 1, then target drops to 0 and it eases back.
    /// Starting at 1 makes the first drop run with no warp beat.
    /// </summary>
    float targetMove = 1.0f;
    float currentMove = 0.0f;
    Vector3 currentUpPos;
    
    void OnWarp()
    {
        targetMove = 1.0f;
    }

    void UpdateMove()
    {
        const float moveRate = 3.5f;
    
        if (targetMove >= 1.0f)
        {
            // At 3.5 per second a full drop takes about 0.29 s, and the return takes the same.
            currentMove = Mathf.MoveTowards(currentMove, 1.0f, Time.deltaTime * moveRate);
            if (currentMove >= 1.0f)
            {
                targetMove = 0.0f;
            }
        }
        else
        {
            currentMove = Mathf.MoveTowards(currentMove, 0.0f, Time.deltaTime * moveRate);
        }

        // currentMove from 0 to 1 maps to an offset of 0 to 6 units below currentUpPos.
        keyTarget.transform.position = currentUpPos + Vector3.down * currentMove * 6.0f;
    }

    void Update () 
    {
        UpdateMove();
	}

}
