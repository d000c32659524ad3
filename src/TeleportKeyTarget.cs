/*
 * On each beat of this object's BeatListener, alternates a free key between the next of a list of
 * teleport positions and a hide position. Two optional collision triggers set the static key
 * audio's volume to 0.7 or 0 when the player enters, but only after the layer-started beat and
 * while the key is free. Collecting the key reparents the static audio onto the key. FixedUpdate
 * returns the audio to its recorded parent and position once the key is neither collected nor in
 * use. Respawn hides a free key.
 */
using UnityEngine;

public class TeleportKeyTarget : MonoBehaviour
{
    public GateKey key;
    public GameObject staticKeyAudio;
    public Transform hidePos;
    public System.Collections.Generic.List<Transform> teleportPositions;
    public CollisionEvents triggerUnmute;
    public CollisionEvents triggerMute;

    BeatListener listener;
    public BeatListener beatLayerStarted;

    int posIndex = 0;
    Vector3 staticKeyAudioStartPos;
    /// <summary>
    /// Recorded in Start so FixedUpdate can return the static audio here.
    /// </summary>
    Transform staticKeyStartParent;

    MyCharacterController player;
    Collider2D playerCollider;
    AudioSource staticKeyAudioSource;
    bool started = false;
    /// <summary>
    /// Toggles on every beat, even while the key is taken, so the show and hide phase keeps step
    /// with the beats.
    /// </summary>
    bool keyShown = false;

    void Start ()
    {
        listener = GetComponent<BeatListener>();
        listener.onBeat += OnBeat;
        
        beatLayerStarted.onBeat += OnBeatLayerStarted;

        player = Globals.player.GetComponent<MyCharacterController>();
        player.Respawned += PlayerRespawned;
        playerCollider = player.colliderObject.GetComponent<Collider2D>();

        if (triggerMute)
            triggerMute.onTriggerEnter += OnMuteTrigger;

        if (triggerUnmute)
            triggerUnmute.onTriggerEnter += OnUnmuteTrigger;

        key.keyCollectedEvent += KeyCollected;

        staticKeyAudioSource = staticKeyAudio.GetComponent<AudioSource>();
        staticKeyAudioStartPos = staticKeyAudio.transform.position;
        staticKeyStartParent = staticKeyAudio.transform.parent;
    }

    void OnBeatLayerStarted()
    {
        started = true;
    }

    void OnUnmuteTrigger(Collider2D coll)
    {
        if (!started)
            return;
        // Matches only the player's own collider, so other bodies leave the volume alone.
        if (coll == playerCollider)
        {
            if (!key.IsKeyCollected() && !key.IsKeyInUse())
            {
                staticKeyAudioSource.volume = 1.0f * 0.7f;
            }
        }
    }

    void OnMuteTrigger(Collider2D coll)
    {
        if (!started)
            return;
        if (coll == playerCollider)
        {
            if (!key.IsKeyCollected() && !key.IsKeyInUse())
            {
                staticKeyAudioSource.volume = 0.0f;
            }
        }
    }

    void KeyCollected()
    {
        staticKeyAudio.transform.parent = key.transform;
        staticKeyAudio.transform.position = key.transform.position;
    }

	void PlayerRespawned()
    {
        if (key.IsKeyCollected() ||
            key.IsKeyInUse())
            return;

        key.transform.position = hidePos.position;
    }

	void OnBeat ()
    {
        keyShown = !keyShown;
        if (key.IsKeyCollected() ||
            key.IsKeyInUse())
            return;

        if (keyShown)
        {
            // With 3 positions a free key shows at 0, hides, shows at 1, hides, shows at 2, hides,
            // then starts again at 0.
            key.transform.position = teleportPositions[posIndex].position;
            
            posIndex++;
            if (posIndex >= teleportPositions.Count)
            {
                posIndex = 0;
            }
        }
        else
        {
            key.transform.position = hidePos.position;
        }
    }

    void FixedUpdate()
    {
        // The parent check limits this to once after the key is released from being collected or
        // in use.
        if (staticKeyAudio.transform.parent == key.transform && 
            !key.IsKeyCollected() && !key.IsKeyInUse())
        {
            staticKeyAudio.transform.parent = staticKeyStartParent;
            staticKeyAudio.transform.position = staticKeyAudioStartPos;
        }
    }

}
