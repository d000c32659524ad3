/*
 * Drives a boss that hovers out of view above its scene position until a caller starts it, then
 * trails the player horizontally along a height profile built from marker objects. Each physics
 * step, FixedUpdate calls the update method for the current state, and every one of those methods
 * moves the boss through UpdateMovement's smoothed velocity. Weak-point hits knock the boss
 * sideways, turn off the lasers and fade its body colour back from red over three seconds before
 * it goes Idle. A player respawn puts a non-Idle boss a fixed distance beside the player and
 * restarts the chase.
 */
using UnityEngine;

public class LaserChaseBoss : MonoBehaviour 
{
    /// <summary>
    /// When false, a respawn places the boss respawnDistance units toward negative x of the player;
    /// when true, toward positive x.
    /// </summary>
    public  bool chaseLeft = false;
    public  float startUpDistance = 10.0f;
    public  float maxSpeed = 6.0f;
    public  float minSpeed = 2.0f;
    /// <summary>
    /// Horizontal gap at which UpdateMovement reaches maxSpeed; Mathf.Lerp clamps, so any larger
    /// gap also gives maxSpeed.
    /// </summary>
    public  float maxSpeedDistance = 10.0f;
    public  float respawnDistance = 10.0f;
    /// <summary>
    /// When false, PlayerRespawnedHandler leaves position, state and lasers as they are.
    /// </summary>
    public  bool respawnBehindPlayer = true;
    public  GameObject laserBeams;
    public  GameObject collision;
    public  GameObject weakPointLeft;
    public  GameObject weakPointRight;
    /// <summary>
    /// Its children are height markers that CalcTargetHeight expects to be ordered by increasing x.
    /// </summary>
    public  GameObject targetHeights;

    private Vector3 startPos;
    private Vector3 currentVelocity = Vector3.zero;
    private MyState myState = MyState.Idle;
    private Color   startColor;
    /// <summary>
    /// Horizontal anchor kept by StopChase; UpdateStopped only replaces its y.
    /// </summary>
    private Vector3 stopPos;

    /// <summary>
    /// Counts down from damageTime in UpdateDamaged; it drives both the colour fade and the return
    /// to Idle.
    /// </summary>
    private float   damagedTimer;
    private const float damageTime = 3.0f;


    private enum MyState
    {
        Idle,
        EnterScene,
        ChasePlayer,
        Damaged,
        Stopped
    }

    // Use this for initialization
    void Start () 
    {
        // Assumes Globals.player is already set and carries MyCharacterController when this
        // component starts.
        var characterController = Globals.player.GetComponent<MyCharacterController>();
        characterController.Respawned += PlayerRespawnedHandler;
        startPos = transform.position;
        // startPos keeps the placed scene position, and the boss waits startUpDistance above it;
        // EnterScene later descends back to startPos.
        transform.position = startPos + Vector3.up*startUpDistance;
        laserBeams.SetActive(false);
        // Kept so the body colour can be restored after the red damage tint.
        startColor = collision.GetComponent<Renderer>().material.color;
    }

    private void Reset()
    {
        transform.position = startPos + Vector3.up*startUpDistance;
        myState = MyState.Idle;
        laserBeams.SetActive(false);
    }

    void PlayerRespawnedHandler()
    {
        // An Idle boss (never started, or finished with damage) stays put through respawns.
        if (myState == MyState.Idle)
            return;

        if(respawnBehindPlayer)
        {
            var target = Globals.player.transform.position;
            // Moved to the player first because CalcTargetHeight reads transform.position.x, so
            // the height is sampled at the player's x.
            transform.position = target;
            target.y = CalcTargetHeight();
            // Vector3.left is negative x, so with chaseLeft false the boss ends up at player.x
            // minus respawnDistance, at the interpolated height.
            if (!chaseLeft)
                transform.position = target + Vector3.left*respawnDistance;
            else
                transform.position = target - Vector3.left*respawnDistance;

            currentVelocity = Vector3.zero;
            myState = MyState.ChasePlayer;
            collision.GetComponent<Renderer>().material.color = startColor;
            // Both weak points come back, because a hit turns its own weak point off and only this
            // handler turns it on again.
            weakPointLeft.active = true;
            weakPointRight.active = true;
            laserBeams.SetActive(true);
        }
    }

    /// <summary>
    /// Shared by both weak points; each caller sets the knockback velocity first, and UpdateDamaged
    /// then lets it decay.
    /// </summary>
    void WeakPointHit()
    {
        damagedTimer = damageTime;
        myState = MyState.Damaged;
        laserBeams.SetActive(false);
    }

    public void LeftWeakPointHit()
    {
        // The left hit pushes toward positive x at 10 units per second and the right hit pushes
        // toward negative x.
        currentVelocity = Vector3.right*10;
        weakPointLeft.active = false;
        WeakPointHit();
    }
    public void RightWeakPointHit()
    {
        currentVelocity = -Vector3.right*10;
        weakPointRight.active = false;
        WeakPointHit();
    }

    public void StartBoss()
    {
        currentVelocity = Vector3.zero;
        myState = MyState.EnterScene;
        laserBeams.SetActive(true);
    }

    public void StartChaseState()
    {
        myState = MyState.ChasePlayer;
    }

    public void StopChase()
    {
        myState = MyState.Stopped;
        stopPos = transform.position;
    }

    void UpdateEnterScene()
    {
        // The result of the 0.75-unit reach test has no effect; the boss stays in EnterScene until
        // StartChaseState is called.
        bool reached = UpdateMovement(startPos, 0.75f);
        if (reached)
        {
        }
    }


    float CalcTargetHeight()
    {
        // Stays 0 when no marker from index 1 up lies left of the boss; child 0 is then the left
        // marker and the result is clamped to its height.
        int index = 0;
        Transform left = targetHeights.transform.GetChild(0);
        // Scans from the rightmost marker down to index 1 and stops at the first marker with x
        // below the boss. Example: markers at x 0, 10, 20 with y 0, 4, 8 and the boss at x 15 give
        // index 1.
        for(int i = targetHeights.transform.childCount-1; i > 0; i--)
        {
            var target = targetHeights.transform.GetChild(i);
            if(target.position.x < transform.position.x)
            {
                left = targetHeights.transform.GetChild(i);
                index = i;
                break;
            }
        }

        // Past the last marker there is no right neighbour, so the height stays flat at the last
        // marker's y; with a single child this path is always taken.
        if (index == targetHeights.transform.childCount-1)
        {
            return left.transform.position.y;
        }

        var right = targetHeights.transform.GetChild(index+1);

        // Continuing the example, t = InverseLerp(10, 20, 15) = 0.5, so the height is Lerp(4, 8,
        // 0.5) = 6.
        float t = Mathf.InverseLerp(left.position.x, right.position.x, transform.position.x);
        return Mathf.Lerp(left.position.y, right.position.y, t);
    }

    void UpdateChasePlayer()
    {
        
        var targetPos = Globals.player.transform.position;
        // Adds a bob of amplitude 1 with period π seconds on top of the profile height; only x
        // follows the player.
        targetPos.y = CalcTargetHeight()+ Mathf.Sin(Time.time*2.0f);
        UpdateMovement(targetPos, 0);
    }

    void UpdateStopped()
    {
        var targetPos = stopPos;
        targetPos.y = CalcTargetHeight()+ Mathf.Sin(Time.time*2.0f);
        // Same bob as the chase, but x stays pinned at stopPos.
        UpdateMovement(targetPos, 0);
    }

    void UpdateDamaged()
    {
        damagedTimer -= Time.deltaTime;
        // The target is the current position, so the desired velocity is zero and the knockback
        // dies away through UpdateMovement's smoothing.
        UpdateMovement(transform.position, 0);
        // t runs from 0 at full timer to 1 at zero, so the colour starts fully red and returns to
        // startColor. Example: 1.5 s left gives t = 0.5, a half tint.
        float t = Mathf.InverseLerp(damageTime, 0, damagedTimer);
        collision.GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.red, 1-t);
        if(damagedTimer <= 0)
        {
            // Idle ends all movement; the lasers stay off until a respawn or StartBoss turns them
            // on again.
            myState = MyState.Idle;
        }
    }

    // return true when there, otherwise false
    private bool UpdateMovement(Vector3 targetPos, float reachedDistance)
    {
        var vectorToTarget = targetPos - transform.position;
        // Only the horizontal gap sets the speed, while the direction below still points along the
        // full 3D offset.
        float distance = Mathf.Abs(vectorToTarget.x)+0.000001f;
        float distanceNorm = distance/maxSpeedDistance;
        // Example with the defaults: a gap of 5 gives distanceNorm 0.5 and a speed of Lerp(2, 6,
        // 0.5) = 4.
        float currentSpeed = Mathf.Lerp(minSpeed, maxSpeed, distanceNorm);

        var velocity = vectorToTarget.normalized*currentSpeed;

        var deltaVelocity = velocity - currentVelocity;
        // Closes the gap to the desired velocity at a rate of 2 per second, which gives the boss
        // inertia. Example: with a 0.02 s step, 4% of the difference is applied each step.
        currentVelocity += deltaVelocity*2*Time.deltaTime;

        transform.position = transform.position + currentVelocity*Time.deltaTime;

        // With reachedDistance 0, this reports true only when the boss lands exactly on the
        // target.
        if ((transform.position - targetPos).magnitude <= reachedDistance)
            return true;
        else
            return false;
    }

    void FixedUpdate () 
    {
        // Idle, and any state without a case, leaves the boss untouched for the step.
        switch(myState)
        {
            case MyState.Idle:
                break;
            case MyState.EnterScene:
                UpdateEnterScene();
                break;
            case MyState.ChasePlayer:
                UpdateChasePlayer();
                break;
            case MyState.Damaged:
                UpdateDamaged();
                break;
            case MyState.Stopped:
                UpdateStopped();
                break;
            default:
                break;
        }
    }
}
