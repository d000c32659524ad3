/*
 * A platform that travels between target1 and target2 and switches between two sizes, each driven
 * by beats. A beat from its own BeatListener starts a scale change, which Update advances through
 * the myState delegate. A beat from either extra listener sends it toward the other target, and
 * FixedUpdate lerps it there using beat-master time. FixedUpdate also keeps a logic position that
 * Update interpolates onto a separate graphics object. Riders read its velocity through
 * GetGroundVelocity, and a beat reset restores the start position, the start size and the idle
 * state.
 */
using UnityEngine;

public class ScaleBeatMover : MonoBehaviour, IGroundVelocity {

    /// <summary>
    /// For horizontal movers, movement starts this many seconds late and velocity drops to zero
    /// this many seconds before arrival.
    /// </summary>
    const float moveDelayConst = 0.04f;

    enum MyMoveState
    {
        idle, moveUp, moveDown
    }

    public delegate void MyState();

    public Renderer moverTrackGfx;
    public Vector3 targetScale;
    public GameObject killerBlock;
    public bool stayKillerInSmallSize;

    public float ScaleSpeed = 3;
    public bool startSmall = true;
    public float moveSpeed = 5;
    public Transform target1;
    public Transform target2;

    public BeatListener startMoveBeatListener;
    public BeatListener firstMoveBeatListener;

    /// <summary>
    /// moveUp and moveDown only record the direction; FixedUpdate handles both the same way.
    /// </summary>
    MyMoveState myMoveState;

    /// <summary>
    /// The scale step that Update runs every frame; it is null while the block rests at either
    /// size.
    /// </summary>
    MyState myState;
    Vector3 startScale;
    Vector3 startPos;

    /// <summary>
    /// Progress of a scale change from 0 to 1. With ScaleSpeed 3 it reaches 1 after about a third
    /// of a second.
    /// </summary>
    float scaleTimer;

    Vector3 moveStartPos;
    float timer;
    float timeToReachTarget;
    /// <summary>
    /// Target 1 or 2 that the mover is heading to or last reached. Start places it at target1, so
    /// the first StartMove goes to target2.
    /// </summary>
    int currentTargetId = 1;

    Color moverTrackStartColor;
    Color moverTrackTransparentColor;

    float moveDelay = 0;

    public GameObject objectInterpolateGfx;
    /// <summary>
    /// Current is written each fixed step, and Update draws the graphics object at
    /// GetInterpolated().
    /// </summary>
    Interpolated<Vector3> logicPos = new Interpolated<Vector3>(Vector3.Lerp);

    private bool isSmall;
    public bool isHorizontal;

	// Use this for initialization
	void Start () {
        GetComponent<BeatListener>().onBeat += OnBeat;

        // Both listeners call the same StartMove, which flips the target, so a beat from either
        // one reverses the mover.
        startMoveBeatListener.onBeat += StartMove;
        firstMoveBeatListener.onBeat += StartMove;

        Globals.beatMaster.onBeatReset += OnBeatReset;

        // startScale is the small size, because SetSmall restores it; targetScale is the big size.
        startScale = transform.localScale;
        if (moverTrackGfx)
        {
            moverTrackStartColor = moverTrackGfx.material.color;
            moverTrackTransparentColor = moverTrackStartColor;
            moverTrackTransparentColor.a = 0;
        }

        // The position is snapped to target1 before startPos is recorded, so a beat reset always
        // returns the mover here.
        transform.position = target1.transform.position;
        logicPos.Current = transform.position;
        startPos = transform.position;
        if(startSmall)
        {
            SetSmall();
        }
        else
        {
            SetBig();
        }

        // SetSmall and SetBig have just switched these off. Turning them back on keeps the block
        // visible and lethal until its first scale change finishes.
        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(true);
    }

    void OnBeatReset()
    {
        timer = 0;

        isSmall = false;
        if (startSmall)
        {
            SetSmall();
        }
        else
        {
            SetBig();
        }

        // Only the transform moves here. FixedUpdate's idle branch copies this position into
        // logicPos on the next step.
        transform.position = startPos;
        currentTargetId = 1;
        myMoveState = MyMoveState.idle;
        velocity = Vector3.zero;

        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(true);
    }

    /// <summary>
    /// Alternates the destination: if currentTargetId is 1 it goes to target2, otherwise to
    /// target1.
    /// </summary>
    void StartMove()
    {
        if(currentTargetId == 1)
        {
            MoveTo2();
        }
        else
        {
            MoveTo1();
        }
    }

    void MoveTo2()
    {
        MoveToTarget(target2.gameObject);
        currentTargetId = 2;
        myMoveState = MyMoveState.moveUp;
        // Velocity is reported at once, even while moveDelay is still holding the movement back.
        velocity = (target2.transform.position - transform.position).normalized * moveSpeed;

        if(isHorizontal)
        {

            moveDelay = moveDelayConst;
        }
    }

    void MoveTo1()
    {
        MoveToTarget(target1.gameObject);
        currentTargetId = 1;
        myMoveState = MyMoveState.moveDown;
        velocity = (target1.transform.position - transform.position).normalized * moveSpeed;

        if (isHorizontal)
        {
            moveDelay = moveDelayConst;
        }
    }

    /// <summary>
    /// Travel time is distance divided by moveSpeed; for example, 10 units at speed 5 gives 2
    /// seconds of beat-master time. Resetting timer restarts the lerp from the current position.
    /// </summary>
    void MoveToTarget(GameObject target)
    {
        moveStartPos = transform.position;
        Vector3 distVec = transform.position - target.transform.position;
        timeToReachTarget = distVec.magnitude / moveSpeed;

        timer = 0;
    }

    public bool GetIsSmall()
    {
        return isSmall;
    }

    /// <summary>
    /// isSmall only changes when a scale change completes. A beat that arrives mid scale-up
    /// therefore restarts the scale-up from startScale instead of reversing it.
    /// </summary>
    void OnBeat()
    {
        if (isSmall)
        {
            StartScaleUp();
        }
        else
        {
            StartScaleDown();  
        }
    }


    void SetSmall()
    {
        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(false);
        transform.localScale = startScale;
        isSmall = true;
        myState = null;
    }

    /// <summary>
    /// The graphics object and the killer stay on for the whole transition, and the finishing
    /// SetBig or SetSmall turns them off again.
    /// </summary>
    void StartScaleUp()
    {       
        scaleTimer = 0;
        myState = ScaleUpState;

        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(true);
    }

    void ScaleUpState()
    {
        scaleTimer += Time.deltaTime * ScaleSpeed;

        // Vector3.Lerp clamps its t value, so a scaleTimer past 1 still gives exactly targetScale.
        transform.localScale = Vector3.Lerp(startScale, targetScale, scaleTimer);

        if (moverTrackGfx)
        {
            // The track fades to transparent while the block grows and fades back while it
            // shrinks.
            moverTrackGfx.material.color = Color.Lerp(moverTrackStartColor, moverTrackTransparentColor, scaleTimer);
        }

        if (scaleTimer >= 1)
        {
            SetBig();
        }
    }

    void SetBig()
    {
        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(false);
        transform.localScale = targetScale;
        isSmall = false;
        myState = null;
    }

    void StartScaleDown()
    {
        scaleTimer = 0;
        myState = ScaleDownState;

        objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
        killerBlock.GetComponent<Killer>().SetKillerEnabled(true);
    }

    void ScaleDownState()
    {        
        scaleTimer += Time.deltaTime * ScaleSpeed;

        transform.localScale = Vector3.Lerp(targetScale,startScale, scaleTimer);

        if (moverTrackGfx)
        {
            moverTrackGfx.material.color = Color.Lerp(moverTrackTransparentColor, moverTrackStartColor, scaleTimer);
        }

        if (scaleTimer >= 1)
        {
            SetSmall();
        }
    }

    Vector3 velocity;

    public Vector3 GetGroundVelocity()
    {
        return velocity;
    }

    /// <summary>
    /// moveDelay counts down in frame time, while the travel timer advances in
    /// beatMaster.deltaTime.
    /// </summary>
    void UpdateMove()
    {
        
        moveDelay -= Time.deltaTime;

        if(moveDelay < 0)
        { 

            Vector3 moveTarget = Vector3.zero;

            if (currentTargetId == 1)
            {
                moveTarget = target1.transform.position;
            }
            else if(currentTargetId == 2)
            {
                moveTarget = target2.transform.position;
            }

            timer += Globals.beatMaster.deltaTime;
            Vector3 oldPos = transform.position;
            // The position comes from the start point, not from small steps. For example, timer 1
            // of 2 puts the mover halfway, and the Min caps it at the target.
            Vector3 newPos = Vector3.Lerp(moveStartPos, moveTarget, Mathf.Min(1, timer / timeToReachTarget));
            // A Rigidbody is moved with MovePosition so that physics treats the motion as a move;
            // otherwise the transform is set directly.
            if(transform.GetComponent<Rigidbody>())
            {
                transform.GetComponent<Rigidbody>().MovePosition(newPos);
            }
            else
            {
                transform.position = newPos;
            }
         
            // At the target the direction vector is zero, so normalizing it gives zero velocity.
            velocity = (moveTarget - transform.position).normalized * moveSpeed;
            // The logic position is placed 0.02 seconds of velocity ahead of the position before
            // this step.
            logicPos.Current = oldPos + velocity * 0.02f;

            if(isHorizontal)
            {
               
                // For horizontal movers, riders see zero velocity for the last moveDelayConst of
                // the trip.
                if( timer >= timeToReachTarget - moveDelayConst)
                {
                    velocity = Vector3.zero;
                }
            }
            
            if (timer >= timeToReachTarget)
            {
                myMoveState = MyMoveState.idle;

                velocity = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// logicPos.FixedUpdate runs before this step assigns Current. While the mover is idle, Current
    /// follows the transform.
    /// </summary>
    void FixedUpdate()
    {
        logicPos.FixedUpdate();
        if (myMoveState == MyMoveState.moveUp || myMoveState == MyMoveState.moveDown)
        {
            UpdateMove();
        }
        else
        {
            logicPos.Current = transform.position;
        }
    }

    void UpdateMoveGFX()
    {        
        objectInterpolateGfx.transform.position = logicPos.GetInterpolated();
        // The graphics object copies the real scale each frame, so it follows the scale animation.
        objectInterpolateGfx.transform.localScale = transform.localScale;
    }

	// Update is called once per frame
	void Update () {

        if (objectInterpolateGfx)
        {
            UpdateMoveGFX();
        }

        if (myState != null)
        {
            myState();
        }
	}
}
