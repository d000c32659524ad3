/*
 * Moves an object between two target objects at moveSpeed, stepped in FixedUpdate by the beat
 * master's deltaTime. A move records its start position and a duration of distance divided by
 * speed, then Lerps toward the target. On arrival it waits for waitTime. If moveBack is set for
 * the target it reached, it heads to the other target; otherwise it goes idle. Objects with a
 * Rigidbody move through MovePosition, and others have their transform set directly.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour
{
    public GameObject objectToMove;

    public GameObject target1;

    public GameObject target2;

    public bool autoStart = true;

    public float moveSpeed = 3;

    public float waitTime = 1;

    /// <summary>
    /// Target that the current move or wait refers to, either 1 or 2.
    /// </summary>
    int currentTargetId = 1;

    public bool moveBack1;
    public bool moveBack2;

    enum MyState
    {
        idle,
        moving,
        waiting
    }

    Vector3 startPos;

    float timeToReachTarget;

    float timer;

    MyState myState;

    // Use this for initialization
    void Start()
    {
        if(objectToMove == null)
        {
            objectToMove = gameObject;
        }

        if (autoStart)
        {
            MoveTo1();
        }
    }

    /// <summary>
    /// Snaps to target1 and stops, leaving currentTargetId unchanged.
    /// </summary>
    public void Reset()
    {
        myState = MyState.idle;
        objectToMove.transform.position = target1.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnMoveTo1()
    {
        MoveTo1();
    }

    public void OnMoveTo2()
    {
        MoveTo2();
    }

    void MoveTo2()
    {
        MoveToTarget(target2);
        currentTargetId = 2;
    }

    void MoveTo1()
    {
        MoveToTarget(target1);
        currentTargetId = 1;
    }

    void MoveToTarget(GameObject target)
    {
        myState = MyState.moving;

        // The start is captured once per move, so the Lerp runs from a fixed start point.
        startPos = objectToMove.transform.position;

        Vector3 distanceVector = objectToMove.transform.position - target.transform.position;
        // A distance of 6 at speed 3 gives a 2 second move.
        timeToReachTarget = distanceVector.magnitude/moveSpeed;
        timer = 0;
    }

    void UpdateMove()
    {
        Vector3 targetPos = Vector3.zero;
        // The target is re-read every step, so a moving target is followed, but on the duration
        // computed at the start.
        if(currentTargetId == 1)
        {
            targetPos = target1.transform.position;
        }
        else if(currentTargetId == 2)
        {
            targetPos = target2.transform.position;
        }

        timer += Globals.beatMaster.deltaTime;

        Vector3 newPos = Vector3.Lerp(startPos, targetPos, Mathf.Min(1, timer / timeToReachTarget));

        if (objectToMove.GetComponent<Rigidbody>())
        {
            objectToMove.GetComponent<Rigidbody>().MovePosition(newPos);
        }
        else
        {
            objectToMove.transform.position = newPos;
        }

        // The timer is reused as the wait countdown.
        if (timer >= timeToReachTarget)
        {
            myState = MyState.waiting;
            timer = waitTime;
        }
    }

    void UpdateWaiting()
    {
        timer -= Globals.beatMaster.deltaTime;

        if (timer <= 0)
        {
            // With moveBack1 off and moveBack2 on, a move to target2 returns to target1 and stops
            // there.
            if( ((currentTargetId == 1 && !moveBack1) || (currentTargetId == 2 && !moveBack2) ) )
            {
                myState = MyState.idle;
            }
            else
            {
                currentTargetId++;
                if (currentTargetId > 2)
                    currentTargetId = 1;

                if(currentTargetId == 1)
                {
                    MoveTo1();
                }
                else
                {
                    MoveTo2();
                }
            }
        }
    }

    void FixedUpdate()
    {
        if (myState == MyState.moving)
        {
            UpdateMove();
        }
        else if (myState == MyState.waiting)
        {
            UpdateWaiting();
        }
    }
    
}
