/*
 * Beat-driven jump pad that runs a three-beat cycle from the BeatListener on its own object. The
 * first beat starts retracting the pad graphics, the second lets them spring back, and the third
 * calls TurnOn, which launches the player only if Update found them over the pad. Overlap is a box
 * test on positions and scales redone every frame. A jump on a pad linked to a float zone also
 * toggles that zone and the laser's ceiling gravity. A linked ScaleBeatBlock hides the pad while
 * it shrinks and restores it once it has grown.
 */
using UnityEngine;

public class JumpBlock : MonoBehaviour
{
	public GameObject jumpSoundSuccessPrefab;
	public GameObject jumpSoundFailurePrefab;

	public delegate void JumpBlockEvent();
	public event JumpBlockEvent jump;


	public Vector2 jumpDir=new Vector2(0,1);
	public float jumpVelocity=20.0f;

	public GameObject padGfx;
	public AnimationCurve retractCurve;

	public BeatListener terminateBeatListener;
	public SharedSoundEmitter sharedSoundEmitter;

	public ScaleBeatBlock enableWithScaleBlock;

	public GlobalFloatZoneFromPad floatZonePad;
	public WeaponLaser weaponToChangeGravityOn;

	public bool checkForPlayerGround;

	/// <summary>
	/// Set to 0 or 1 in every Update; TurnOn treats any value above zero as the player being on the
	/// pad.
	/// </summary>
	int playerCollidersInside=0;

	Color beatColor;
	float beatColorTimer;

	AudioSource jumpSoundSuccess;
	AudioSource jumpSoundFailure;

	Renderer[] renderersInChildren;

	Vector3 startPos;

	MyCharacterController player;
	Vector3 playerScale;

	bool terminated;

	void Awake()
	{
	}

	void Start()
	{
		renderersInChildren = GetComponentsInChildren<Renderer>();
		player = Globals.player.GetComponent<MyCharacterController>();
		playerScale = player.transform.localScale;
		player.Respawned += OnRespawn;

		if (GetComponent<BeatListener> ())
			GetComponent<BeatListener>().onBeat += OnBeat;


		if (sharedSoundEmitter)
			sharedSoundEmitter.transform.position = transform.position;

		if (terminateBeatListener)
			terminateBeatListener.onBeat += Terminate;

		if(enableWithScaleBlock!=null) {
			enableWithScaleBlock.scaleUpFinished += OnScaleBlockUpFinished;
			enableWithScaleBlock.scaleDownStart += OnScaleDownStarted;
		}

		Globals.beatMaster.onBeatReset += OnReset;

		if (jumpSoundSuccessPrefab)
		{
			GameObject jumpSoundObj = Instantiate(jumpSoundSuccessPrefab) as GameObject;
			jumpSoundObj.transform.parent = transform;
			jumpSoundObj.transform.position = transform.position;
			jumpSoundSuccess = jumpSoundObj.GetComponent<AudioSource>();
		}

		if (jumpSoundFailurePrefab)
		{
			GameObject jumpSoundObj = Instantiate(jumpSoundFailurePrefab) as GameObject;
			jumpSoundObj.transform.parent = transform;
			jumpSoundObj.transform.position = transform.position;
			jumpSoundFailure = jumpSoundObj.GetComponent<AudioSource>();
		}

		startPos = transform.position;

		beatColor = Color.white;
	}

	void OnRespawn()
	{
		playerCollidersInside=0;
	}

	void OnScaleBlockUpFinished()
	{
		foreach(Renderer render in renderersInChildren)
			render.enabled=true;

		transform.position=startPos;
	}
	void OnScaleDownStarted()
	{
		foreach(Renderer render in renderersInChildren)
			render.enabled=false;

		// Hiding the renderers alone would leave the position-based overlap test live, so the pad
		// is also moved 100 units down, out of reach.
		transform.position=startPos+Vector3.down*100.0f;
	}

	void Terminate()
	{
		terminated=true;
	}

	void PlaySound(AudioSource source)
	{
		Vector3 pos=Camera.main.transform.position;
		pos.z = 0.0f;
		// The camera's z is zeroed so distance is measured in the 2D plane; the sound is skipped
		// when the pad is more than 15 units beyond the source's maxDistance.
		float dist=(pos-transform.position).magnitude;
		if (dist<source.maxDistance+15.0f)
		{
			source.Play();
		}
	}
	int beatIndex;
	void OnReset()
	{
		// Restarting the count makes the next beat open a fresh cycle; terminated is not cleared.
		beatIndex=0;
		translationTimer=0.0f;
		startGfxTranslation=false;
	}
	void OnBeat()
	{
		if(terminated)
			return;

		//On the first beat, start the translation of the gfx
		if(beatIndex==0)
		{
			startGfxTranslation=true;
		}
		//On the second beat, stop the translation
		else if(beatIndex==1)
		{
			startGfxTranslation=false;
		}
		//On the third beat, trigger the actual jump
		else if(beatIndex==2)
		{
			TurnOn();
		}


		beatIndex++;
		if(beatIndex==3)
		{
			beatIndex=0;
		}
	}
	bool startGfxTranslation;
	float translationTimer;

	void Update()
	{
		float playerX=player.transform.position.x;
		float playerY=player.transform.position.y;

		float jumpBlockSizeX=transform.localScale.x*0.5f;
		float jumpBlockSizeY=transform.localScale.y*0.5f;

		// A sideways jumpDir such as (1,0) means the pad is rotated, so its local extents are
		// swapped: a scale of (2,1) gives a half width of 0.5 and a half height of 1.
		if(Mathf.Abs(jumpDir.y)<0.99f)
		{
			jumpBlockSizeX=transform.localScale.y*0.5f;
			jumpBlockSizeY=transform.localScale.x*0.5f;
		}

		// The box is widened by 0.52 of the player's scale on each side; with half width 0.5 and
		// player scale 1, the player's x must lie within 1.02 of the pad centre.
		bool playerWithinX=playerX>transform.position.x-jumpBlockSizeX-playerScale.x*0.52f && playerX<transform.position.x+jumpBlockSizeX+playerScale.x*0.52f;

		playerCollidersInside=0;
		if(playerWithinX)
		{
			bool playerWithinY=playerY>transform.position.y-jumpBlockSizeY-playerScale.y*0.52f && playerY<transform.position.y+jumpBlockSizeY+playerScale.y*0.52f;
			if(playerWithinY)
			{
				playerCollidersInside=1;
			}
		}


		if(startGfxTranslation)
		{
			// Retraction fills at 0.75 per second, taking about 1.33 seconds to reach 1, while
			// release drains at 15 per second and snaps back in about 0.07 seconds.
			translationTimer=Mathf.Min(1.0f,translationTimer+Time.deltaTime*0.75f);
		}
		else
		{
			translationTimer=Mathf.Max(0.0f,translationTimer-Time.deltaTime*15.0f);	
		}

		float translation=retractCurve.Evaluate(translationTimer);
		if(padGfx)
		{
			Vector3 padScale = padGfx.transform.localScale;
			// InverseLerp over 0..1 clamps one minus the curve value, so a curve value of 0.3
			// gives a pad height of 0.7, shifted 0.15 back along its up axis; z of -1 keeps it in
			// front.
			padScale.y=Mathf.InverseLerp(0.0f,1.0f,1.0f-translation);
			padGfx.transform.localScale=padScale;
			padGfx.transform.position = transform.position-transform.up*translation*0.5f+new Vector3(0,0,-1.0f);
		}
	}

	void PerformJump()
	{
		Vector2 newVelocity=player.GetVelocity();

		//When jumping vertically, lose all y-velocity
		if(Mathf.Abs(jumpDir.y)>=1.0f)
		{
			newVelocity.y=0.0f;
		}
		//When jumping horizontally, lose all x-velocity
		else if(Mathf.Abs(jumpDir.x)>=1.0f)
		{
			// Horizontal launches lock player movement for 0.75 and cut vertical speed to a
			// quarter.
			player.SetMoveDisable(0.75f);
			newVelocity.x=0.0f;
			newVelocity.y*=0.25f;
		}

		float jumpVelocityScale=1.0f;
		// With jumpVelocity 20, a pad linked to an inactive float zone adds 10, and one linked to
		// an active zone adds nothing and only flips the zone.
		if(floatZonePad)
		{
			//If float zone isn't on, make jump lower
			if(!floatZonePad.IsON())
			{
				jumpVelocityScale=0.5f;
			}
			//If float zone is on, make jump 0 strength
			else
			{
				jumpVelocityScale=0.0f;
			}
		}
		
		player.SetVelocity(newVelocity+jumpDir*jumpVelocity*jumpVelocityScale);


		if(floatZonePad!=null)
		{
			if(jump!=null) jump();

			// IsON is read before toggling, so the zone and the ceiling gravity both switch to the
			// opposite of their state at launch.
			if(floatZonePad.IsON())
			{
				floatZonePad.TurnOff(true);
				if(weaponToChangeGravityOn)
				{
					weaponToChangeGravityOn.DisableCeilingGravity();
				}
			}
			else
			{
				floatZonePad.TurnOn(true);
				if(weaponToChangeGravityOn)
				{
					weaponToChangeGravityOn.EnableCeilingGravity();
				}
			}
		}
	}

	public void TurnOn()
	{
		// A launch needs overlap, ground contact when checkForPlayerGround is set, and a live
		// player; otherwise the failure sound plays instead.
		if(playerCollidersInside>0 && (!checkForPlayerGround || player.IsOnGround()) && !player.IsDead())
		{
			if(jumpSoundSuccess)
			{
				PlaySound(jumpSoundSuccess);
			}
			PerformJump();
		}
		else
		{
			if(jumpSoundFailure)
			{
				PlaySound(jumpSoundFailure);
			}
		}

		beatColorTimer=1.0f;
	}
}
