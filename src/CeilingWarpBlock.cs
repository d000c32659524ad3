/*
 * Runs a three-beat jump pad that launches the player up to the ceiling and holds them there.
 * Beats count 0, 1, 2 and then wrap. Beat 0 starts retracting the pad graphic and beat 1 snaps it
 * back. Beat 2 calls TurnOn, which plays a success or failure sound depending on whether a player
 * collider is touching. On success it starts the warp that FixedUpdate then drives. The warp ends
 * when the player leaves the ceiling or is killed; Terminate only stops further beats from being
 * handled.
 */
using UnityEngine;

public class CeilingWarpBlock : MonoBehaviour
{
    public Vector2 jumpDir = new Vector2(0, 1);
    public float jumpVelocity = 20.0f;
    public GameObject jumpSoundSuccessPrefab;
    public GameObject jumpSoundFailurePrefab;
    public GameObject padGfx;
    public AnimationCurve retractCurve;
    public BeatListener terminateBeatListener;
    public CameraZone cameraZone;

    int playerCollidersInside = 0;

    Color startColor;
    Color beatColor;
    float beatColorTimer = 0.0f;

    AudioSource jumpSoundSuccess;
    AudioSource jumpSoundFailure;

    bool terminated = false;

    bool startGfxTranslation = false;
    float translationTimer = 0.0f;

    int beatIndex = 0;

    bool warpActive = false;
    bool ceilingTouched = false;
    float ceilingTouchedTimer = 0.0f;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        if (GetComponent<BeatListener>())
        {
            GetComponent<BeatListener>().onBeat += OnBeat;
        }

        // Subscribed so that a death mid-warp clears the warp flag and the custom gravity and
        // blends the camera zone out.
        Globals.player.GetComponent<MyCharacterController>().Killed += OnKilled;

        if (terminateBeatListener)
        {
            terminateBeatListener.onBeat += Terminate;
        }

        if (jumpSoundSuccessPrefab)
        {
            GameObject newSoundObj = (GameObject)Instantiate(jumpSoundSuccessPrefab);
            newSoundObj.transform.parent = transform;
            newSoundObj.transform.position = transform.position;
            jumpSoundSuccess = newSoundObj.GetComponent<AudioSource>();
        }

        if (jumpSoundFailurePrefab)
        {
            GameObject newSoundObj = (GameObject)Instantiate(jumpSoundFailurePrefab);
            newSoundObj.transform.parent = transform;
            newSoundObj.transform.position = transform.position;
            jumpSoundFailure = newSoundObj.GetComponent<AudioSource>();
        }

        startColor = GetComponent<Renderer>().material.color;
        beatColor = Color.white;
    }

    void OnKilled()
    {
        warpActive = false;
        cameraZone.EnableBlendOut();

        Globals.player.GetComponent<MyCharacterController>().SetCustomGravity(Vector2.zero);
    }

    void Terminate()
    {
        terminated = true;
    }

    void PlaySound(AudioSource source)
    {
        Vector3 camPos = Camera.main.transform.position;
        // Flattening the camera to z 0 measures distance in the level's plane; the sound plays
        // only within the source's maxDistance plus 15 units.
        camPos.z = 0;

        float cameraDist = (camPos - transform.position).magnitude;

        if (cameraDist < source.maxDistance + 15.0f)
        {
            source.Play();
        }
    }

    void OnBeat()
    {
        if (terminated)
        {
            return;
        }

        if (beatIndex == 0)
        {
            startGfxTranslation = true;
        }
        else if (beatIndex == 1)
        {
            startGfxTranslation = false;
        }
        else if (beatIndex == 2)
        {
            TurnOn();
        }

        beatIndex++;

        if (beatIndex == 3)
        {
            beatIndex = 0;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (startGfxTranslation)
        {
            // The pad retracts over about 1.33 s and snaps back in about 0.07 s; retractCurve maps
            // this 0..1 timer to a retract distance.
            translationTimer = Mathf.Min(1.0f, translationTimer + Time.deltaTime * 0.75f);
        }
        else
        {
            translationTimer = Mathf.Max(0.0f, translationTimer - Time.deltaTime * 15.0f);
        }

        float distance = retractCurve.Evaluate(translationTimer);

        if (padGfx)
        {
            Vector3 scale = padGfx.transform.localScale;
            // InverseLerp over 0..1 clamps 1 minus the distance. Example: a distance of 0.25 gives
            // height scale 0.75, and distances beyond 1 give zero.
            scale.y = Mathf.InverseLerp(0.0f, 1.0f, 1.0f - distance);
            padGfx.transform.localScale = scale;

            // For a unit-high graphic centred on its pivot, shifting down along the block's up
            // axis by half the distance keeps its lower face in place while it shrinks. It is also
            // moved one unit toward -z.
            padGfx.transform.position = transform.position - transform.up * distance * 0.5f + new Vector3(0.0f, 0.0f, -1.0f);
        }


        beatColorTimer -= Time.deltaTime;

        // After TurnOn, the flash runs from white to the current block colour over 1 s; once the
        // timer passes zero the material is no longer written.
        Color c = Color.Lerp(beatColor, Globals.colorChangeSystem.GetCurrentBlockColor(), 1.0f - beatColorTimer);
        if (beatColorTimer > 0.0f)
        {
            GetComponent<Renderer>().material.SetColor("_Color", c);
            GetComponent<Renderer>().material.SetColor("_Color2", c);
        }
    }

	void PerformJump()
	{				
		warpActive = true;
		ceilingTouched = false;
	}

	void FixedUpdate()
	{	
		MyCharacterController characterController = Globals.player.GetComponent<MyCharacterController>();

		if (warpActive)
		{
			// First contact with the ceiling during a warp hands control back, sets upward custom
			// gravity and blends the camera in; this happens once per warp.
			if (!ceilingTouched && characterController.IsTouchingCeiling())
			{
				ceilingTouched = true;
				characterController.ResumeControl();
				characterController.SetCustomGravity(Vector2.up);

                cameraZone.EnableBlendIn();
            }

            if (!ceilingTouched)
            {
                // Until contact, vertical speed is forced to 12 each step while horizontal speed
                // is kept. After contact, a vertical speed of 5 keeps pushing the player upward
                // against the ceiling.
                characterController.SetVelocity(new Vector3(characterController.GetVelocity().x, 12.0f, 0.0f));
                characterController.visualPlayer.GetComponent<VisualShapes>().SetFlyRotationActive(true);
            }
            else
            {
                characterController.SetVelocity(new Vector3(characterController.GetVelocity().x, 5.0f, 0.0f));
            }
			

			// The warp ends once the player, having reached the ceiling, no longer touches it.
			if (ceilingTouched && !Globals.player.GetComponent<MyCharacterController>().IsTouchingCeiling())
			{
				warpActive = false;

                characterController.visualPlayer.GetComponent<VisualShapes>().SetFlyRotationActive(false);
                cameraZone.EnableBlendOut();
				Globals.player.GetComponent<MyCharacterController>().SetCustomGravity(Vector2.zero);
			}
		}
	}

	public void TurnOn()
	{					
		// The count comes from collisions with any rigidbody carrying a MyCharacterController, and
		// it is read at the moment of the third beat.
		if (playerCollidersInside > 0)
		{		
			if (jumpSoundSuccess)
			{
				PlaySound(jumpSoundSuccess);
			}

			PerformJump();
		}
		else
		{
			if (jumpSoundFailure)
			{
				PlaySound(jumpSoundFailure);
			}
		}

		beatColorTimer = 1.0f;
	}

    void OnCollisionEnter(Collision coll)
	{
		if (coll.collider.attachedRigidbody && coll.collider.attachedRigidbody.GetComponent<MyCharacterController>())
		{
			playerCollidersInside++;
		}
	}
	
	void OnCollisionExit(Collision coll)
	{					
		if (coll.collider.attachedRigidbody && coll.collider.attachedRigidbody.GetComponent<MyCharacterController>())
		{
			playerCollidersInside--;
		}
	}
}
