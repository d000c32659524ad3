/*
 * A block that teleports the player to a target point. On each beat of its BeatListener it flashes
 * white, and if the player stands on it and is on the ground it starts a teleport. The player is
 * hidden and paused while a mover object and a camera target travel from the block to the target
 * at a speed that covers the distance in moveTime. When the beat count started at moveBeatCount
 * runs out on global beats, the player is placed at the target, shown and resumed, and the camera
 * follows the player again. A line renderer draws the path.
 */
using UnityEngine;

public class TeleportBlock : MonoBehaviour
{

    public GameObject moverObject;
    public GameObject target;

    public float moveTime = 2;
    /// <summary>
    /// The number of global beats the teleport lasts, counted down in OnGlobalBeat.
    /// </summary>
    public int moveBeatCount = 17;

    public GameObject teleportBeatSoundPrefab;
    public GameObject teleportStartSoundPrefab;

    /// <summary>
    /// The number of player colliders touching the block; the teleport needs at least one.
    /// </summary>
    int playerCollidersInside;

    Color startColor;
    Color beatColor;

    float beatColorTimer;

    MyCharacterController player;

    float timer;

    int beatCounter;
    bool teleportActive;
    float moveSpeed;

    AudioSource teleportBeatSound;
    AudioSource teleportStartSound;

    /// <summary>
    /// An empty object that the camera follows during a teleport. It is parented to the block.
    /// </summary>
    GameObject camTarget;

    // Use this for initialization
    void Start()
    {
        if (GetComponent<BeatListener>())
        {
            GetComponent<BeatListener>().onBeat += OnBeat;
        }

        Globals.beatMaster.onBeat += OnGlobalBeat;

        player = Globals.player.GetComponent<MyCharacterController>();


        startColor = GetComponent<Renderer>().material.color;
        beatColor = Color.white;

        moverObject.GetComponent<Renderer>().enabled = false;
        camTarget = new GameObject();
        camTarget.transform.parent = transform;

        LineRenderer line = gameObject.GetComponent<LineRenderer>();
        // Both line endpoints are pushed 5 units along z.
        line.SetPosition(0, transform.position + new Vector3(0, 0, 5));
        line.SetPosition(1, target.transform.position + new Vector3(0, 0, 5));

        if (teleportStartSoundPrefab)
        {
            GameObject teleStartObj = Instantiate(teleportStartSoundPrefab);
            teleStartObj.transform.parent = transform;
            teleStartObj.transform.position = transform.position;
            teleportStartSound = teleStartObj.GetComponent<AudioSource>();
        }

        if (teleportBeatSoundPrefab)
        {
            GameObject teleBeatObj = Instantiate(teleportBeatSoundPrefab);
            teleBeatObj.transform.parent = transform;
            teleBeatObj.transform.position = transform.position;
            teleportBeatSound = teleBeatObj.GetComponent<AudioSource>();
        }


    }

    void PlaySound(AudioSource source)
    {
        float cameraDistanceToSource = (Camera.main.transform.position - transform.position).magnitude;

        // The sound needs an existing source and the main camera within its maxDistance plus 15
        // units.
        if (source && cameraDistanceToSource < source.maxDistance + 15)
        {
            source.Play();
        }
    }

    void OnGlobalBeat(int index)
    {
        // The counter drops on every global beat, even when no teleport is running, and goes
        // negative. Only the step from 1 to 0 ends a teleport.
        beatCounter--;
        if (beatCounter == 0)
        {
            EndTeleport();
        }
    }

    void EndTeleport()
    {
        // The player is placed at the target exactly, whether or not the mover object has arrived
        // yet.
        player.transform.position = target.transform.position;
        player.SetAlpha(1);
        player.ResumeLogic();

        Globals.Camera.GetComponent<CameraScript>().targetObject = Globals.player;

        teleportActive = false;

        moverObject.GetComponent<Renderer>().enabled = false;
    }

    void OnBeat()
    {
        TurnOn();
    }
    void TurnOn()
    {
        PlaySound(teleportBeatSound);

        // The active check stops a beat during a teleport from starting it again.
        if (playerCollidersInside > 0 && player.IsOnGround())
        {
            if (!teleportActive)
            {
                StartTeleport();
            }
        }

        // The flash starts at full white, and Update fades it back to startColor over one second.
        beatColorTimer = 1;
    }

    void StartTeleport()
    {
        player.SetAlpha(0);
        player.PauseLogic();

        Vector3 newPos = transform.position;
        // The mover takes the block's x and y but keeps its own z.
        newPos.z = moverObject.transform.position.z;

        moverObject.transform.position = newPos;
        // The camera target starts where the player stands and then travels to the target.
        camTarget.transform.position = player.transform.position;

        Globals.Camera.GetComponent<CameraScript>().targetObject = camTarget;

        // Speed is distance divided by moveTime. For example, 10 units with moveTime 2 gives 5
        // units per second.
        moveSpeed = (moverObject.transform.position - target.transform.position).magnitude / moveTime;

        beatCounter = moveBeatCount;
        moverObject.GetComponent<Renderer>().enabled = true;
        teleportActive = true;

        PlaySound(teleportStartSound);
    }

    void FixedUpdate()
    {
        if (teleportActive)
        {
            // Moves the mover in x and y only, clamping the step so it stops exactly at the
            // target. The camera target moves at the same speed in full 3D.
            Vector3 moverToTarget = target.transform.position - moverObject.transform.position;
            moverToTarget.z = 0;
            float dist = moverToTarget.magnitude;
            float moveLength = moveSpeed * Time.deltaTime;
            if (moveLength > dist)
            {
                moveLength = dist;
            }

            Vector3 oldPos = moverObject.transform.position;
            Vector3 newPos = moverObject.transform.position + moverToTarget.normalized * moveLength;
            newPos.z = oldPos.z;
            moverObject.transform.position = newPos;

            Vector3 camToTarget = target.transform.position - camTarget.transform.position;
            float camDist = camToTarget.magnitude;
            float camMoveLength = moveSpeed * Time.deltaTime;
            if (camMoveLength > camDist)
            {
                camMoveLength = camDist;
            }
            camTarget.transform.position = camTarget.transform.position + camToTarget.normalized * camMoveLength;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The timer goes below zero, but Color.Lerp clamps t, so the colour stays at startColor.
        beatColorTimer -= Time.deltaTime;
        Color c = Color.Lerp(beatColor, startColor, 1 - beatColorTimer);
        GetComponent<Renderer>().material.color = c;
    }

    void OnCollisionEnter(Collision coll)
    {
        if (coll.collider.attachedRigidbody)
        {
            // A collider counts as the player's when its attached Rigidbody carries a
            // MyCharacterController.
            bool isPlayer = coll.collider.attachedRigidbody.GetComponent<MyCharacterController>();
            if (isPlayer)
            {
                playerCollidersInside++;
            }
        }
    }

    void OnCollisionExit(Collision coll)
    {
        if (coll.collider.attachedRigidbody)
        {
            bool isPlayer = coll.collider.attachedRigidbody.GetComponent<MyCharacterController>();
            if (isPlayer)
            {
                playerCollidersInside--;
            }
        }
    }
}
