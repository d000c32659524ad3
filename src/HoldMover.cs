/*
 * Moves an object between two target points at constant speed. MoveTo1 and MoveTo2 pick the target
 * and set the block's colour: the ready colour for target1, the charged mechanism colour for
 * target2. Each then starts a move that FixedUpdate advances by interpolating from the position
 * captured at the start toward the current target position, while a movement sound plays. The move
 * ends, and the sound stops, once the computed travel time has passed.
 */
using UnityEngine;

public class HoldMover : MonoBehaviour
{
    public GameObject objectToMove = null;
    public GameObject target1;
    public GameObject target2;
    public float moveSpeed = 3.0f;

    Vector3 startPos;
    float timeToReachTarget;
    float timer;

    int currentTargetId = 1;

    Color readyColor;
    Color activeColor;

    enum MyState
    {
        idle,
        moving
    };

    MyState myState = MyState.idle;

    AudioSource movementSound;

    void PlaySound(AudioSource source)
    {
        float cameraDist = (Camera.main.transform.position - transform.position).magnitude;

        // Only the camera's 3D distance is checked, against a fixed 50-unit range.
        if (cameraDist < 50.0f)
        {
            source.Play();
        }
    }

    void Reset()
    {
        objectToMove.transform.position = target1.transform.position;
        movementSound.Stop();
        myState = MyState.idle;
        GetComponent<Renderer>().material.color = readyColor;
    }

    // Use this for initialization
    void Start ()
	{
        readyColor = GetComponent<Renderer>().material.color;
        activeColor = ((Material)Resources.Load("Materials/Mechanisms/Blocks/moverCharged")).color;

        // Start places this object, not objectToMove, on target1.
        transform.position = target1.transform.position;

        if (objectToMove == null)
        {
            objectToMove = gameObject;
        }

        LineRenderer line = gameObject.GetComponent<LineRenderer>();

        // Subtracting Vector3.back shifts each line end one unit toward +z.
        line.SetPosition(0, target1.transform.position - Vector3.back);
        line.SetPosition(1, target2.transform.position - Vector3.back);

        GameObject newSoundEmitter = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Sounds/Blocks/MoverMovementSound"));
        newSoundEmitter.transform.parent = transform;

        movementSound = newSoundEmitter.GetComponent<AudioSource>();

        movementSound.transform.position = transform.position;
    }

    // Update is called once per frame
    void Update()
    {

    }

    void MoveTo2()
    {
        MoveToTarget(target2);
        currentTargetId = 2;

        GetComponent<Renderer>().material.color = activeColor;
    }

    void MoveTo1()
    {
        MoveToTarget(target1);
        currentTargetId = 1;

        GetComponent<Renderer>().material.color = readyColor;
    }

    void MoveToTarget(GameObject target)
    {
        myState = MyState.moving;

        startPos = objectToMove.transform.position;
        Vector3 diff = objectToMove.transform.position - target.transform.position;

        // Travel time is distance over speed: 6 units at speed 3 takes 2 s. A zero distance gives
        // zero time; the first step then divides into infinity, clamps to 1 and ends the move.
        timeToReachTarget = diff.magnitude / moveSpeed;
        timer = 0.0f;

        PlaySound(movementSound);
    }

    void UpdateMove()
    {
        // The end point is re-read each step, so a moving target is followed, while the start
        // stays fixed for the whole move.
        Vector3 target = Vector3.zero;

        if (currentTargetId == 1)
            target = target1.transform.position;
        else if (currentTargetId == 2)
            target = target2.transform.position;

        timer += Time.deltaTime;

        Vector3 newPos = Vector3.Lerp(startPos, target, Mathf.Min(1.0f, timer / timeToReachTarget));

        if (objectToMove.GetComponent<Rigidbody>())
        {
            objectToMove.GetComponent<Rigidbody>().MovePosition(newPos);
        }
        else
        {
            objectToMove.transform.position = newPos;
        }

        if (timer >= timeToReachTarget)
        {
            movementSound.Stop();
            myState = MyState.idle;
        }
    }

    void FixedUpdate()
    {
        if (myState == MyState.moving)
        {
            UpdateMove();
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(target1.transform.position, target2.transform.position);
    }
}
