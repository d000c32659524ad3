/*
 * Runs a beat-synchronised hover boss that sleeps until something moves it out of Sleeping, then
 * chases the player horizontally at a fixed bobbing height. A weak-point hit stuns the boss with
 * the lasers off. Releasing the weak point knocks the boss toward the player, counts damage and
 * tints it red until the next qualifying beat from Globals.beatMaster resumes the chase. Once
 * later damage builds up, the chase also fires two bullets on beat 8. The fourth counted release
 * starts a three-second fade to black, after which collision is switched off for good. A player
 * respawn resets position, colours and weak points and sets the damage count to 1.
 */
using UnityEngine;

public class LaserHoverBoss : MonoBehaviour 
{
    /// <summary>
    /// Length of the red fade after a release; afterwards the boss still waits for a beat before
    /// chasing again.
    /// </summary>
    private const float     damageTime = 2.5f;
    public  float           startUpDistance = 10.0f;
    public  float           maxSpeed = 6.0f;
    public  float           minSpeed = 2.0f;
    public  float           maxSpeedDistance = 10.0f;
    public  GameObject      laserBeams;
    public  GameObject      collision;
    public  GameObject      weakPointLeft;
    public  GameObject      weakPointRight;
    public  GameObject      bulletPrefab;
    public  GameObject      damageSound;
    public  GameObject      weakPointHitSound;

    private Vector3         startPos;
    private Vector3         currentVelocity = Vector3.zero;
    private MyState         myState = MyState.Sleeping;
    private Color           startColor;
    private Color           weakPointStartColor;
    /// <summary>
    /// Counts releases: 0 at the start, set to 1 by a respawn, and reaching 4 starts Dying. It also
    /// chooses which beat ends the damage and whether bullets fire.
    /// </summary>
    private int             damageCounter = 0;
    /// <summary>
    /// Checked only by UpdateEnterScene, which counts respawnTimer down and then turns the weak
    /// points back on.
    /// </summary>
    private bool            respawned = false;
    /// <summary>
    /// Set to 1.5 s by a respawn; UpdateChasePlayer holds the boss still and the lasers off until
    /// it runs out.
    /// </summary>
    private float           respawnTimer;
    private float           damagedTimer;
    /// <summary>
    /// Not reset anywhere, so the dying fade runs once.
    /// </summary>
    private float           dyingTimer = 3.0f;
    /// <summary>
    /// Set when the damage fade has expired; from then on only OnBeat can end the Damaged state.
    /// </summary>
    private bool            waitForBeat;

    private enum MyState
    {
        Idle,
        Sleeping,
        EnterScene,
        ChasePlayer,
        Stunned,
        Damaged,
        Dying,
        Dead
    }

    // Use this for initialization
    void Start () 
    {
        var characterController = Globals.player.GetComponent<MyCharacterController>();
        characterController.Respawned += PlayerRespawnedHandler;
        startPos = transform.position;
        laserBeams.SetActive(false);
        startColor = collision.GetComponent<Renderer>().material.color;
        weakPointStartColor = weakPointLeft.GetComponent<Renderer>().material.color;
        // Beat callbacks come from the shared beat master; OnBeat both ends damage and times the
        // bullet volleys.
        Globals.beatMaster.onBeat += OnBeat;

        myState = MyState.Sleeping;
    }

    void OnBeat(int index)
    {
        if(myState == MyState.Damaged) {
            if (waitForBeat) {
                // With more than one counted release, recovery waits for beat 8; after exactly one
                // it waits for beat 0.
                if (damageCounter > 1 && index == 8) {
                    ExitDamageState();
                }
                else if (damageCounter == 1 && index == 0) {
                    ExitDamageState();
                }
            }
        }

        // Bullets start only once damageCounter exceeds 1, and leave from each weak point in
        // opposite directions: -1 from the left and +1 from the right.
        if (myState == MyState.ChasePlayer && damageCounter > 1 && index == 8)
        {
            var bullet = GameObject.Instantiate(bulletPrefab);
            bullet.transform.position = weakPointLeft.transform.position;
            bullet.GetComponent<LaserHoverChaseBullet>().SetMovementDirection(-1.0f);
            var bullet2 = GameObject.Instantiate(bulletPrefab);
            bullet2.transform.position = weakPointRight.transform.position;
            bullet2.GetComponent<LaserHoverChaseBullet>().SetMovementDirection(1.0f);
        }
    }
    void PlayerRespawnedHandler()
    {
        // A boss not yet engaged, or dying or dead, ignores respawns.
        if(myState == MyState.Idle || myState == MyState.Sleeping || myState == MyState.Dying
            || myState == MyState.Dead)
            return;

        transform.position = startPos + Vector3.right*2.0f;
        currentVelocity = Vector3.zero;
        respawned = true;
        // Gives the player 1.5 s after respawning before the boss moves or turns its lasers on.
        respawnTimer = 1.5f;
        laserBeams.SetActive(false);
        weakPointLeft.active = true;
        weakPointRight.active = true;
        weakPointLeft.GetComponent<Renderer>().material.color = weakPointStartColor;
        weakPointRight.GetComponent<Renderer>().material.color = weakPointStartColor;
        myState = MyState.ChasePlayer;
        collision.GetComponent<Renderer>().material.color = startColor;
        // Set to 1, not 0, so after a respawn three more releases end the fight and the next
        // release knocks the boss back.
        damageCounter = 1;
        waitForBeat = false;
    }

    void WeakPointHit()
    {
        // Stun freezes the boss in place; nothing happens until WeakPointReleased, which acts only
        // from this state.
        myState = MyState.Stunned;
        laserBeams.SetActive(false);
        weakPointLeft.GetComponent<Renderer>().material.color = Color.white;
        weakPointRight.GetComponent<Renderer>().material.color = Color.white;
        weakPointHitSound.GetComponent<AudioSource>().Play();
    }

    public void WeakPointReleased()
    {
        // Releases outside Stunned are ignored, so a single hit counts at most once.
        if (myState != MyState.Stunned)
            return;
        myState = MyState.Damaged;
        var vectorToPlayer = Globals.player.GetComponent<MyCharacterController>().transform.position - transform.position;
        vectorToPlayer.Normalize();
        // The very first release, with the count still 0, keeps the current velocity instead of
        // knocking the boss toward the player at 8 units per second.
        if(damageCounter > 0) currentVelocity = vectorToPlayer*8.0f;
        damagedTimer = damageTime;
        weakPointLeft.active = false;
        weakPointRight.active = false;
        weakPointLeft.GetComponent<Renderer>().material.color = weakPointStartColor;
        weakPointRight.GetComponent<Renderer>().material.color = weakPointStartColor;
        // Counting toward 4: starting from 0, the fourth release moves straight to Dying and skips
        // the damage recovery.
        damageCounter++;
        damageSound.GetComponent<AudioSource>().Play();
        if(damageCounter == 4)
        {
            myState = MyState.Dying;
        }
    }
    public void LeftWeakPointHit()
    {
        WeakPointHit();
    }
    public void RightWeakPointHit()
    {
        WeakPointHit();
    }

    public void StartBoss()
    {
    }

    public void StartChaseState()
    {
    }

    void UpdateEnterScene()
    {
        // Uses a 0.1-unit reach test, and its result has no effect on the state.
        bool reached = UpdateMovement(startPos, 0.1f);
        if (reached)
        {
        }

        if (respawned) {
            respawnTimer -= Time.deltaTime;
            // Once the countdown ends, the weak points come back and StartChaseState is called.
            if(respawnTimer <= 0.0f)
            {
                respawned = false;
                weakPointLeft.active = true;
                weakPointRight.active = true;
                StartChaseState();
            }
        }
    }

    void UpdateChasePlayer()
    {
        // After a respawn this returns early each step, so the boss neither moves nor turns on its
        // lasers for 1.5 s.
        if (respawnTimer > 0.0f) {
            respawnTimer -= Time.deltaTime;
            return;
        }

        // Turns the lasers back on on the first active chase step after a respawn.
        if (!laserBeams.active) {
            laserBeams.SetActive(true);
        }
        var targetPos = Globals.player.transform.position;
        // Height is fixed at the starting y plus a bob of amplitude 1 with period π seconds; only
        // x follows the player.
        targetPos.y = startPos.y + Mathf.Sin(Time.time*2.0f);
        UpdateMovement(targetPos, 0);
    }

    /// <summary>
    /// Called only from OnBeat, so the chase resumes in step with the music.
    /// </summary>
    void ExitDamageState()
    {
        laserBeams.SetActive(true);
        myState = MyState.ChasePlayer;
        weakPointLeft.active = true;
        weakPointRight.active = true;
        waitForBeat = false;
    }

    void UpdateDamaged()
    {
        damagedTimer -= Time.deltaTime;
        // Keeps the current x as the target, so the knockback decays sideways while y is pulled
        // back to startPos.y at minSpeed, since the horizontal gap is zero.
        var targetPos = transform.position;
        targetPos.y = startPos.y;
        UpdateMovement(targetPos, 0);
        // Same fade as the chase boss over 2.5 s: fully red at the release, back to startColor
        // when the timer reaches zero.
        float t = Mathf.InverseLerp(damageTime, 0, damagedTimer);
        collision.GetComponent<Renderer>().material.color = Color.Lerp(startColor, Color.red, 1-t);
        if(!waitForBeat && damagedTimer <= 0)
        {
            waitForBeat = true;
        }
    }

    void UpdateStunned()
    {
        // The target is the current position, so any motion decays to a stop while stunned.
        UpdateMovement(transform.position, 0);
    }

    void UpdateDying()
    {
        var targetPos = transform.position;
        targetPos.y = startPos.y;
        UpdateMovement(targetPos, 0);
        dyingTimer -= Time.deltaTime;
        // t climbs from 0 to 1 over the three seconds, fading the body from red to black.
        float t = 1 - Mathf.InverseLerp(0, 3.0f, dyingTimer);
        collision.GetComponent<Renderer>().material.color = Color.Lerp(Color.red, Color.black, t);
        if (dyingTimer <= 0)
        {
            // Dead has no case in FixedUpdate, so the boss stops updating here.
            collision.active = false;
            myState = MyState.Dead;
        }
    }

    // return true when there, otherwise false
    private bool UpdateMovement(Vector3 targetPos, float reachedDistance)
    {
        var vectorToTarget = targetPos - transform.position;
        // The speed is set by the horizontal gap alone. Example with the defaults: a gap of 5
        // against maxSpeedDistance 10 gives Lerp(2, 6, 0.5) = 4.
        float distance = Mathf.Abs(vectorToTarget.x)+0.000001f;
        float distanceNorm = distance/maxSpeedDistance;
        float currentSpeed = Mathf.Lerp(minSpeed, maxSpeed, distanceNorm);

        var velocity = vectorToTarget.normalized*currentSpeed;

        var deltaVelocity = velocity - currentVelocity;
        // Moves the velocity 2 × deltaTime of the way toward the desired velocity each step, which
        // smooths turns and knockbacks.
        currentVelocity += deltaVelocity*2*Time.deltaTime;

        transform.position = transform.position + currentVelocity*Time.deltaTime;

        if ((transform.position - targetPos).magnitude <= reachedDistance)
            return true;
        else
            return false;
    }

    void FixedUpdate () 
    {
        // Sleeping and Dead have no case and fall through to default, so a boss in those states
        // does not move.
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
            case MyState.Stunned:
                UpdateStunned();
                break;
            case MyState.Damaged:
                UpdateDamaged();
                break;
            case MyState.Dying:
                UpdateDying();
                break;
            default:
                break;
        }
    }
}
