/*
 * Runs a boss gate that opens once the player has brought the required keys and then hands over to
 * the boss level in time with the music. A state delegate, run every Update, starts in
 * ClosedState, which calls Use while the grounded player stands inside the trigger holding a key.
 * Use moves each key onto its target, and with the last one it snaps the player to the gate and
 * arms a countdown. The global beat runs that countdown down to OpenGate, which activates the boss
 * level and starts the color sphere. A timed wait in OpenedState then asks the beat listener to
 * expand the sphere and finish.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BossGate : MonoBehaviour
{
    public AudioSyncLayer musicLayer;
    public AudioSyncLayer previousMusicLayer;
    public AudioSyncLayer useSound;
    public ColorSphere colorSphere;
    public List<GameObject> keyTargets;
    public int globalBeatLayer = 5;
    public List<GameObject> levelsToReplace;
    public GameObject bossLevel;
    public GameObject bossLevelTeleportTarget;
    public ScreenFlash screenFlash;
    public Color playerColor = Color.white;
    public GameObject darkAntiSphere;
    public bool darkAntiSphereFollowBoy = true;

    /// <summary>
    /// Raised and lowered only for the player's collider by the trigger callbacks at the end of the
    /// class, and zeroed on respawn, so ClosedState sees the player as inside only while the count
    /// is above zero.
    /// </summary>
    private int noOfPlayerProbesInside = 0;
    private bool beatSwitchActivated = false;
    private bool beatCountDownActivated = false;
    private bool beatStarted = false;
    private int beatCounter = 32;
    private bool setVisualPlayerHackState = false;
    private bool requireKey = true;
    private List<GateKey> attachedKeys = new List<GateKey>();
    private MyState myState;
    private MyCharacterController player;
    private Collider2D playerCollider;
    private bool setLayer = false;
    private float setLayerDelay = 0;
    private bool setBeatCounterActive = false;
    private bool resetBeatAndPrepare = false;
    private bool gateOpened = false;
    /// <summary>
    /// Global beats to wait once activation is armed: OnGlobalBeat decrements it on each beat, so
    /// starting from 10 the gate opens on the tenth beat.
    /// </summary>
    private int waitToOpenCounter = 10;
    private bool openGateOnNextBeat = false;
    private bool expandSphereOnNextBeat = false;
    private float turnOnFraction = 0;
    private float countDownColorFrac = 0;
    /// <summary>
    /// Seconds OpenedState counts down after gateOpened is set before the sphere expansion is
    /// requested.
    /// </summary>
    private float waitToExpandTimer = 3.5f;
    private bool playMusicOnNextBeat = false;
    private bool playHackSoundOnNextBeat = false;
    private bool playUseSoundNextBeat = false;
    private bool sendOnBeatEvent = false;
    private bool resetGlobalBeat = false;
    private bool playerControlReleased = false;
    /// <summary>
    /// Seconds the player must spend within 0.1 units of the gate's x position, after opening,
    /// before playerControlReleased becomes true.
    /// </summary>
    private float releaseControlTimer = 3.65f;
    private bool bossLevelInitDisabled = false;
    private bool oldLevelDisabled = false;
    private float removeOldLevelTimer = 0.2f;
    private float speedRunTweakTimer = 0;

    private delegate void MyState();

    /// <summary>
    /// Clears the key requirement for good, so this and every later Use can activate the gate with
    /// fewer keys than targets, provided the player is on the ground.
    /// </summary>
    public void CheatUse()
    {
        requireKey = false;
        Use();
    }

    public List<GateKey> GetAttachedKeys() { return attachedKeys; }

    void Awake()
    {
        // The boss level is placed at its teleport target here, switched off on the first Update
        // and switched on again in OnGlobalBeat when the gate opens.
        if(bossLevel){
            bossLevel.transform.position = bossLevelTeleportTarget.transform.position;
        }
    }

	// Use this for initialization
	void Start ()
    {
        var beatListener = GetComponent<BeatListener>();
        // The local beat listener drives the use sound and the sphere expansion, while the global
        // beat drives the opening countdown.
        beatListener.onBeat += OnBeatListener;
        Globals.beatMaster.onBeat += OnGlobalBeat;
        myState = ClosedState;

        player = Globals.player.GetComponent<MyCharacterController>();
        player.Respawned += OnRespawn;
        playerCollider = player.colliderObject.GetComponent<Collider2D>();
    }

    void OnRespawn()
    {
        noOfPlayerProbesInside = 0;
    }

    void OnGlobalBeat(int beatID)
    {
        // The flag is cleared as soon as the counter reaches zero, so the opening block runs
        // exactly once.
        if (openGateOnNextBeat)
        {
            waitToOpenCounter--;
            if (waitToOpenCounter == 0)
            {
                OpenGate();
                openGateOnNextBeat = false;
                gateOpened = true;
                bossLevel.SetActive(true);
                if (screenFlash)
                {
                    screenFlash.StartFlash();
                }
            }
        }
    }

    /// <summary>
    /// Stops every AudioSource under each attached key, then swaps the previous music layer for
    /// this gate's layer.
    /// </summary>
    void ChangeMusicPlaySound()
    {
        playHackSoundOnNextBeat = false;

        for (int i = 0; i < attachedKeys.Count; i++)
        {
            GateKey key = attachedKeys[i];

            var sources = key.GetComponentsInChildren<AudioSource>();

            foreach (AudioSource source in sources)
            {
                source.Stop();
            }
        }

        previousMusicLayer.Stop();
        musicLayer.Play();
    }

    /// <summary>
    /// Runs both on the listener's beat event and directly from every Update, so each pending flag
    /// is consumed by whichever call comes first.
    /// </summary>
    void OnBeatListener()
    {
        if (playUseSoundNextBeat)
        {
            playUseSoundNextBeat = false;
            useSound.Stop();
            useSound.Play();

        }

        if (openGateOnNextBeat)
        {
            previousMusicLayer.Stop();
        }
        if (expandSphereOnNextBeat)
        {
            // Leaving OpenedState stops it from setting expandSphereOnNextBeat again on every
            // frame.
            myState = FinishedState;
            colorSphere.StartExpand();
            expandSphereOnNextBeat = false;
        }
    }

    void OpenGate()
    {
        // Without a colorSphere the beat is never reset and the state stays FinishedState,
        // although OnGlobalBeat still sets gateOpened and activates the boss level.
        if (colorSphere)
        {
            colorSphere.StartOpen(attachedKeys);
            resetGlobalBeat = true;
            myState = OpenedState;
        }
    }

    void Use()
    {

        // Returns early when the gate has key targets, still requires keys and the player carries
        // none.
        if (keyTargets.Count > 0 && requireKey && !player.HasKey())
        {
            return;
        }
        if (!beatSwitchActivated && player.IsOnGround())
        {
            if (player.HasKey())
            {
                GateKey key = player.GetCurrentKey();
                key.transform.parent = transform.parent;
                // The target index is the number of keys already attached: with two targets the
                // first key goes to target 0 and the second to target 1.
                key.UseKey(keyTargets[attachedKeys.Count]);
                attachedKeys.Add(key);
                playUseSoundNextBeat = true;

                player.UseKey();
            }
            // Activation happens only once all targets are filled or keys are not required;
            // switching to FinishedState keeps ClosedState from calling Use again.
            if (!requireKey || attachedKeys.Count == keyTargets.Count)
            {
                beatSwitchActivated = true;
                player.ForceMoveTo(transform.position.x);

                openGateOnNextBeat = true;

                myState = FinishedState;
            }
        }
    }

    void ClosedState()
    {
        //Don't switch while mid air
        
        if (!beatSwitchActivated)
        {
            // Calls Use automatically only for a grounded player inside the trigger who holds a
            // key.
            if (noOfPlayerProbesInside > 0 && player.HasKey() && player.IsOnGround())
            {
                Use();            
            }
        }
    }

    void OpenedState()
    {
        if (gateOpened)
        {
            waitToExpandTimer -= Time.deltaTime;

            if (waitToExpandTimer <= 0)
            {
                expandSphereOnNextBeat = true;
                player.visualPlayer.SetColor(playerColor, 1);
            }
        }

    }

    void FinishedState()
    {
    }

    void SetLayer()
    {
        if (globalBeatLayer != -1)
        {
            // Activates every layer from 0 up to globalBeatLayer inclusive, so the default of 5
            // turns on six layers, while -1 skips the loop.
            for (int i = 0; i <= globalBeatLayer; i++)
            {
                Globals.beatMaster.ActivateBeatLayer(i);
            }
        }
    }

    void ResetBeatAndSetMusic()
    {
        SetLayer();
        playMusicOnNextBeat = true;
        ChangeMusicPlaySound();

        // OpenGate sets resetGlobalBeat, and clearing it here means the music switch and beat
        // reset run once per opening.
        Globals.beatMaster.ResetGlobalBeat();
        resetGlobalBeat = false;
    }

    void Update ()
    {
        OnBeatListener();

        //delayed to get activation before boss level activation in level editor....
        if (bossLevelInitDisabled == false)
        {
            if(bossLevel)
            {
                bossLevel.SetActive(false);
            }
            // This runs on the first Update, after Awake has already repositioned the boss level.
            bossLevelInitDisabled = true;
        }

        if (resetGlobalBeat)
        {
            ResetBeatAndSetMusic();
        }
        if (playerControlReleased == false)
        {
            if (gateOpened)
            {
                // The release timer only counts down while the player is horizontally within 0.1
                // units of the gate.
                if (Mathf.Abs(player.transform.position.x - transform.position.x) < 0.1f)
                {
                    releaseControlTimer -= Time.deltaTime;

                    if (releaseControlTimer < 0)
                    {
                        playerControlReleased = true;
                    }
                }
            }
        }

        if (myState != null) myState();
    }

    /// <summary>
    /// Only the player's own collider changes the count, and each enter is paired with a matching
    /// exit.
    /// </summary>
    void OnTriggerEnter2D(Collider2D coll) { if (coll == playerCollider) noOfPlayerProbesInside++; }
    void OnTriggerExit2D(Collider2D coll) { if (coll == playerCollider) noOfPlayerProbesInside--; }
}
