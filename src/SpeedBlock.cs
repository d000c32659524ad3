/*
 * A block that switches between active and inactive on each beat of its BeatListener. It turns
 * green and plays its sound when it becomes active, and returns to its start colour otherwise.
 * While the player's colliders touch it, it reports entry and exit to the player's
 * SpeedBoostManager.
 */
using UnityEngine;

public class SpeedBlock : MonoBehaviour {

    public float speedScale = 2.25f;
    public float accelScale = 1.5f;
    public float jumpScale = 1.15f;
    public bool startActive;

    public GameObject jumpSoundSuccessPrefab;

    /// <summary>
    /// Counts the player colliders in contact, so exit is only reported once all of them have left.
    /// </summary>
    int playerCollidersInside;

    Color startColor;
    Color beatColor;

    float activeTimer;

    bool isActive;
    bool speedBoostSet;
    float oldMovementSpeed;

    AudioSource jumpSoundSuccess;

    void Awake()
    { 

    }

	// Use this for initialization
	void Start () {
        if(GetComponent<BeatListener>())
        {
            GetComponent<BeatListener>().onBeat += OnBeat;
        }
        
        // The sound instance is parented to the block and placed at its position, so it plays from
        // the block.
        if(jumpSoundSuccessPrefab)
        {
            GameObject jumpSoundSuccessObj = Instantiate(jumpSoundSuccessPrefab);
            jumpSoundSuccessObj.transform.parent = transform;
            jumpSoundSuccessObj.transform.position = transform.position;
            jumpSoundSuccess = jumpSoundSuccessObj.GetComponent<AudioSource>();
        }

        startColor = GetComponent<Renderer>().material.color;
        beatColor = Color.green;


        // A block that starts active shows the green beat colour from the first frame; the next
        // beat then deactivates it.
        if (startActive)
        {
            isActive = startActive;
            GetComponent<Renderer>().material.color = beatColor;
        }
	}

    /// <summary>
    /// The sound only plays when the main camera is within the source's maxDistance plus 15 units
    /// of the block.
    /// </summary>
    void PlaySound(AudioSource source)
    {
        float cameraDistanceToSource = (Camera.main.transform.position - transform.position).magnitude;

        if (cameraDistanceToSource < source.maxDistance + 15)
        {
            source.Play();
        }
    }

    public bool IsActive()
    {
        return isActive;
    }

    /// <summary>
    /// Each beat toggles the state. Only the switch to active plays the sound.
    /// </summary>
    void OnBeat()
    {
        if(isActive == false)
        {
            isActive = true;
            GetComponent<Renderer>().material.color = beatColor;

            if (jumpSoundSuccess)
            {
                PlaySound(jumpSoundSuccess);
            }
        }
        else
        {
            isActive = false;
            GetComponent<Renderer>().material.color = startColor;
        }
    }

    // Update is called once per frame
    void Update () {
       
    }

    void FixedUpdate()
    {
       
    }

    void OnCollisionEnter(Collision coll)
    {
        if (coll.collider.attachedRigidbody)
        {
            // A collider counts as the player's when its attached Rigidbody carries a
            // MyCharacterController.
            bool isPlayer = coll.collider.attachedRigidbody.GetComponent<MyCharacterController>();
            if(isPlayer)
            {
                playerCollidersInside++;
                // EnterSpeedBlock is called for every player collider that enters, not just the
                // first one.
                Globals.player.GetComponent<SpeedBoostManager>().EnterSpeedBlock(this);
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
                if (playerCollidersInside == 0)
                    Globals.player.GetComponent<SpeedBoostManager>().ExitSpeedBlock(this);
            }
        }
    }
}
