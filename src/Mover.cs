/*
 * Moves a platform between target1 and target2. A leg starts on a beat, on a hit of the linked
 * SwitchBlock, or, for touch movers, when the player steps on or off. Each leg interpolates
 * linearly on the beat master's clock. The frame's displacement is added to the player while
 * pub_playerOnMover is set, and the flag is then cleared. The platform's velocity is reported
 * through IGroundVelocity. The instance flagged InstanceIsTheMaterialUpdater recolours materials
 * shared by every mover.
 */
using UnityEngine;

public class Mover : MonoBehaviour,IGroundVelocity
{
	private const float moveDelayConst=0.04f;

	public int currentTargetId=1;
	public float moveSpeed=3.0f;

	public GameObject objectToMove;
	public Renderer objectToMoveGfx;

	public GameObject gfxHorizontal,gfxVertical;
	public GameObject target1,target2;


	Vector3 moveStartPos;
	float timeToReachTarget;
	float timer;

	Color readyColor;

	private enum MyState
	{
		idle,
		moveUp,
		moveDown
	}
	MyState myState;
	GameObject gfx;

	float targetColorBlend;
	float colorBlend;
	public bool pub_playerOnMover;
	float moveDelay;

	public AudioSync MoveActiveAudio;

	public GameObject objectInterpolateGfx;
	public SwitchBlock switchBlock;

	public bool touchMover;
	
	Vector3 velocity;
	bool playerIsTouching;
	float touchTimer;
	public BeatListener terminateBeat;
	public bool InstanceIsTheMaterialUpdater;

	bool terminated;

	MyCharacterController player;

	Material objectToMoveGfxMaterialInstance;
	Material objectToMoveSharedMaterial;


	VisualPlayer visualPlayer;
	
	void Start () 
	{
		Globals.beatMaster.onBeatReset+=Reset;

		visualPlayer = Globals.player.GetComponentInChildren<VisualPlayer>();

		player = Globals.player.GetComponent<MyCharacterController>();

		BeatListener beat = GetComponent<BeatListener>();
		if(beat)
		{
			beat.onBeat+=OnBeat;
		}

		terminateBeat.onBeat+=OnTerminateBeat;

		if(switchBlock)
		{
			switchBlock.switchHit+=OnBeat;
		}

		transform.position=target1.transform.position;


		
		if(objectToMove==null)
			objectToMove=gameObject;

		// The parent's up is compared with world right: when the absolute dot product is at most
		// 0.1, the parent is close to upright and the horizontal graphics are used.
		float dotBlock = Mathf.Abs(Vector3.Dot(transform.parent.up,Vector3.right));
		if(dotBlock<=0.1f)
			gfx = gfxHorizontal;
		else
			gfx = gfxVertical;

		if(gfx)
		foreach(Renderer childGfx in gfx.GetComponentsInChildren<Renderer>())
			childGfx.enabled=true;

		objectToMoveSharedMaterial = objectToMoveGfx.GetComponent<Renderer>().sharedMaterial;

	}

	void Reset()
	{
		timer=0.0f;
		objectToMove.transform.position = target1.transform.position;
		myState = MyState.idle;
		currentTargetId=1;
		timeToReachTarget=0.0f;

		if(MoveActiveAudio)
		{
			MoveActiveAudio.Stop();
		}

	}
	
	void OnBeat()
	{
		if(terminated)
			return;

		if(currentTargetId==1)
		{
			MoveTo2();
		}
		else
		{
			MoveTo1();
		}

		if(MoveActiveAudio)
		{
			MoveActiveAudio.Stop();
			MoveActiveAudio.Play();
		}
	}
	void OnTerminateBeat()
	{
		terminated=true;
	}
	void Update () 
	{
		if(InstanceIsTheMaterialUpdater)
		{
			if(myState==MyState.idle)
				targetColorBlend = 0.0f;
			else
				targetColorBlend = 1.0f;
			
			// colorBlend moves toward 1 while the platform moves and toward 0 at rest, at 5 per
			// second, so a full fade takes 0.2 seconds.
			if(Mathf.Abs(targetColorBlend-colorBlend)>0.0f)
				colorBlend = Mathf.Clamp(colorBlend + Mathf.Sign(targetColorBlend-colorBlend)*Time.deltaTime*5.0f,0.0f,1.0f);
			
			Color invertedBlack = Color.white;
			
			// While the platform moves, its colour blends toward black when the player's colour
			// has red above 0.5, and toward white otherwise.
			if(visualPlayer.GetColor().r>0.5f)
			{
				invertedBlack = Color.black;
			}
			
			
			Color blockColor;
			if(!touchMover)
				blockColor = Color.Lerp(Globals.colorChangeSystem.GetCurrentBlockColor(), invertedBlack,colorBlend);
			else
				blockColor = Color.Lerp(Color.white, Color.black,colorBlend);
			
			// Writing to the shared material changes every object using it, which is why one
			// flagged instance does this for all of them.
			objectToMoveSharedMaterial.SetColor("_Color",blockColor);
			
			Color currentBlockColor = Globals.colorChangeSystem.GetCurrentBlockColor();
			
			Color invertedBlock=blockColor;
			invertedBlock.r=1.0f-invertedBlock.r;
			invertedBlock.g=1.0f-invertedBlock.g;
			invertedBlock.b=1.0f-invertedBlock.b;

			
			Color lerpedColor = Color.Lerp(currentBlockColor,invertedBlock,colorBlend);

			// The track graphics stay faint: their alpha is scaled by 0.1 at rest, rising to 0.11
			// while the platform moves.
			lerpedColor.a*=Mathf.Lerp(0.1f,0.11f,colorBlend);
						
			gfxHorizontal.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.color=lerpedColor;
			gfxVertical.transform.GetChild(0).GetComponent<Renderer>().sharedMaterial.color=lerpedColor;
			
		}
		if(touchMover)
		{
			playerIsTouching=pub_playerOnMover;
			UpdateTouchState();
		}
		UpdateMove();
	}
	
	void MoveTo2()
	{
		MoveToTarget(target2);
		currentTargetId=2;
		myState = MyState.moveUp;
		velocity = (target2.transform.position-transform.position).normalized*moveSpeed;

		// Horizontal movers wait moveDelayConst, 0.04 seconds, before the leg starts, because
		// UpdateMove skips frames until moveDelay runs out.
		if(gfx==gfxHorizontal)
			moveDelay = moveDelayConst;


	}
	void MoveTo1()
	{
		MoveToTarget(target1);
		currentTargetId=1;
		myState = MyState.moveDown;
		velocity = (target1.transform.position-transform.position).normalized*moveSpeed;

		if(gfx==gfxHorizontal)
			moveDelay = moveDelayConst;
	}
	
	
	void MoveToTarget(GameObject target)
	{
		moveStartPos = objectToMove.transform.position;
		Vector3 moveDistance = objectToMove.transform.position-target.transform.position;
		timeToReachTarget = moveDistance.magnitude/moveSpeed;
		timer=0.0f;
	}
	public Vector3 GetGroundVelocity()
	{
		return velocity;
	}

	void UpdateMove()
	{
		moveDelay-=Time.deltaTime;
		if(moveDelay>=0.0f)
			return;

		Vector3 target = Vector3.zero;
		if(currentTargetId==1)
		{
			target = target1.transform.position;
		}
		else if(currentTargetId==2)
		{
			target = target2.transform.position;
		}

		if(touchMover)
		{
		// A touch mover's leg advances only while the player is touching or once the touch timer
		// has expired, so it pauses during the grace period after they step off.
		if(playerIsTouching || touchTimer<=0.0f)
			timer+=Globals.beatMaster.deltaTime;
		}
		else
		{
			timer+=Globals.beatMaster.deltaTime;
		}
		
		Vector3 oldPos = objectToMove.transform.position;
		Vector3 newPos = Vector3.Lerp(moveStartPos,target,Mathf.Min(1.0f,timer/timeToReachTarget));

		objectToMove.transform.position = newPos;

		Vector3 deltaPos = newPos-oldPos;

		if(pub_playerOnMover)
		{
			// The player moves by the same delta as the platform this frame, and that delta
			// becomes their ground velocity: 0.1 units in a 0.02-second frame gives 5 units per
			// second.
			Globals.player.transform.position = Globals.player.transform.position+deltaPos;
			player.pub_GroundVel = deltaPos/Time.deltaTime;
		}

		// The player is carried only in frames where something raised the flag again before this
		// Update.
		pub_playerOnMover=false;

	
		
		velocity = (target-transform.position).normalized*moveSpeed;
		
		// Horizontal movers report zero velocity for the last 0.04 seconds of a leg, matching
		// their start delay.
		if(gfx==gfxHorizontal && timer>=timeToReachTarget-moveDelayConst)
			velocity=Vector3.zero;
		
		if(timer>=timeToReachTarget)
		{
			myState = MyState.idle;
			velocity=Vector3.zero;
		}

	}


	void UpdateTouchState()
	{
		if(playerIsTouching)
		{
			// A touch refreshes a one-second timer that drains at 2 per second, so the platform
			// returns to target1 half a second after the player leaves.
			touchTimer=1.0f;
		}
		else
		{
			touchTimer-=Time.deltaTime*2.0f;
		}
		
		if(playerIsTouching && currentTargetId == 1)
		{
			MoveTo2();
		}
		else if(!playerIsTouching && currentTargetId==2 && touchTimer<=0.0f)
		{
			MoveTo1();
		}
	}
	
}
