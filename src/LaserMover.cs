/*
 * Moves objectToMove between target1 and target2, starting a new leg on each beat of the
 * BeatListener that jumpType selects. On a beat-master reset it snaps the object back to target1.
 * Each leg interpolates linearly from where the object stood at the beat and is timed by the beat
 * master's clock.
 */
using UnityEngine;

public class LaserMover : MonoBehaviour {

	private const float moveDelayConst=0.04f;

	public enum JumpType
	{
		jumpA,jumpB,jumpC
	}
	public JumpType jumpType;
	public BeatListener jumpBeatA;
	public BeatListener jumpBeatB;
	public BeatListener jumpBeatC;

	public float moveSpeed=3.0f;

	public GameObject objectToMove;
	Transform objectToMoveTransform;

	public GameObject target1,target2;

	int currentTargetId=1;

	Vector3 moveStartPos;
	float timeToReachTarget;
	float timer;

	Color readyColor;

	Rigidbody2D rigidBody2D;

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
	float moveDelay;

	void Start () 
	{
		// Only the listener matching jumpType is subscribed, so the other two may be left
		// unassigned.
		if(jumpType==JumpType.jumpA)
		   jumpBeatA.onBeat+=OnBeat;
		else if(jumpType==JumpType.jumpB)
			jumpBeatB.onBeat+=OnBeat;
		else if(jumpType==JumpType.jumpC)
			jumpBeatC.onBeat+=OnBeat;

		Globals.beatMaster.onBeatReset+=Reset;

		if(objectToMove==null)
			objectToMove=gameObject;

		//Set the position of the move object
		objectToMove.transform.position=target1.transform.position;

		objectToMoveTransform = objectToMove.transform;
		rigidBody2D=objectToMove.GetComponent<Rigidbody2D>();

	}

	void Reset()
	{
		timer=0.0f;
		objectToMoveTransform.position = target1.transform.position;
		myState = MyState.idle;
		currentTargetId=1;
		timeToReachTarget=0.0f;
	}
	
	void OnBeat()
	{
		// Each beat heads for the other target, even if the previous leg has not finished.
		if(currentTargetId==1)
		{
			MoveTo2();
		}
		else
		{
			MoveTo1();
		}
	}

	void Update () 
	{
		UpdateMove();
	}
	void MoveTo2()
	{
		MoveToTarget(target2);
		currentTargetId=2;
		myState = MyState.moveUp;
	}
	void MoveTo1()
	{
		MoveToTarget(target1);
		currentTargetId=1;
		myState = MyState.moveDown;
	}
	
	
	void MoveToTarget(GameObject target)
	{
		moveStartPos = objectToMoveTransform.position;
		Vector3 moveDistance = objectToMoveTransform.position-target.transform.position;
		// Leg duration is distance over speed: 6 units at a moveSpeed of 3 take 2 seconds.
		timeToReachTarget = moveDistance.magnitude/moveSpeed;
		timer=0.0f;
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

		// Timing uses the beat master's deltaTime rather than Time.deltaTime, so legs stay in step
		// with the beat clock.
		timer+=Globals.beatMaster.deltaTime;
		
		Vector3 newPos = Vector3.Lerp(moveStartPos,target,Mathf.Min(1.0f,timer/timeToReachTarget));
		
		if(rigidBody2D)
		{
			objectToMoveTransform.position = newPos;	
		}
		else
		{
			objectToMoveTransform.position = newPos;
		}
		if(timer>=timeToReachTarget)
		{
			myState = MyState.idle;
		}
	}

	void OnDrawGizmos()
	{
		Gizmos.DrawLine(target1.transform.position,target2.transform.position);
	}

	
}
