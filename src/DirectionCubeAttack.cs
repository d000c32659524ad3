/*
 * Drives one attacking cube as a small state machine held in a delegate. SpawnCube places it 20
 * units outside along -attackDir and starts EnterSceneState. The attack beat then sends it toward
 * the arena center or away, depending on shotFlipSign, and each laser hit flips that sign and
 * queues a 180 degree spin of the gfx child. After pattern part 3, the cube re-evaluates the
 * attack beat on the next frame, and it spins and retreats faster. A player respawn deactivates it
 * and resets its flip state.
 */
using UnityEngine;

public class DirectionCubeAttack : DirectionCube
{
	// Use this for initialization

    public  Transform gfx;
    /// <summary>
    /// Hides the base delegate type so these events pass the DirectionCubeAttack itself.
    /// </summary>
    public new delegate void DirectionCubeEvent(DirectionCubeAttack cube);
    delegate void MyState();
    public event DirectionCubeEvent attacked;
    public event DirectionCubeEvent attack;
    public event DirectionCubeEvent spawn;
    public DirectionCubePattern directionPattern;
    public Transform arenaCenter;
    public BeatListener attackBeat;

    float stateTimer;
    Vector3 startPos;
    Vector3 spawnPos;

    Vector3 attackDir;

    MyState myState;

    /// <summary>
    /// A positive sign means the next attack beat attacks; a negative sign means it retreats. Each
    /// hit toggles it.
    /// </summary>
    float shotFlipSign=1;
    /// <summary>
    /// Pending degrees of gfx spin, added per hit and consumed by UpdateGfxRotation.
    /// </summary>
    float rotationAmount = 0;
    bool part3IsDone=false;
    bool retreatNextFrame = false;

    float startFlipSign;

    Vector3 attackMoveDir;

    Vector3 startAttackPos;

    bool firstFrameRun;
    void Start()
    {
        attackBeat.onBeat += OnAttackBeat;
        Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
        directionPattern.part3DoneEvent += OnPart3Done;
    }


    void OnPart3Done()
    {
        part3IsDone = true;
        retreatNextFrame = true;
    }

    public void OnRespawned()
    {
        gameObject.SetActive(false);
        rotationAmount = 0;
        shotFlipSign = 1;
    }

    /// <summary>
    /// Two hits before the beat restore the original sign and queue a full 360 degree spin. The
    /// base call then raises cubeHit.
    /// </summary>
    public override void LaserHit(Weapon laser)
    {
        if (shotFlipSign > 0)
        {
            shotFlipSign = -1;
        }
        else
        {
            shotFlipSign = 1;
        }

        rotationAmount += 180;
        base.LaserHit(laser);
    }


    void SetRetreatState()
    {
        myState = RetreatState;
        stateTimer = 0;
    }

    /// <summary>
    /// Moves opposite attackMoveDir at 20 units per second (22 after part 3) in world space and
    /// deactivates after 1 s. attackMoveDir is always set in OnAttackBeat before this state starts.
    /// </summary>
    void RetreatState()
    {
        stateTimer += Time.deltaTime;

        if (!part3IsDone)
        {
            transform.Translate(-attackMoveDir * Time.deltaTime * 20, Space.World);
        }
        else
        {
            transform.Translate(-attackMoveDir * Time.deltaTime * 22, Space.World);
        }

        if (stateTimer > 1)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// True only when the cube was spawned with a start sign of exactly 1.
    /// </summary>
    public bool IsAttackingCube()
    {
        return startFlipSign == 1;
    }

    /// <summary>
    /// Rotation only reacts to components of magnitude at least 1, and later checks override
    /// earlier ones. For example, (1,0,0) gives -90 about z. A negative start sign flips the gfx
    /// 180 degrees (PI radians) about its local x after it is reset.
    /// </summary>
    public void SpawnCube(Vector3 attackDir,float startFlipSign)
    {
        this.attackDir = attackDir;

        if (Mathf.Abs(attackDir.x) > 0.5f)
        {
            transform.localPosition = -attackDir * 20;
            spawnPos = -attackDir * 6;
        }
        else
        {
            transform.localPosition = -attackDir * 20;
            spawnPos = -attackDir * 6 ;
        }

        if (attackDir.x >= 1)
        {
            transform.localRotation = Quaternion.Euler(0, 0, -90);            
        }

        if (attackDir.x <= -1)
        {
            transform.localRotation = Quaternion.Euler(0, 0, 90);
        }

        if (attackDir.y >= 1)
        {
            transform.localRotation = Quaternion.Euler(0, 0, 0);
        }

        if (attackDir.y <= -1)
        {
            transform.localRotation = Quaternion.Euler(0, 0, -180);
        }

        gfx.transform.localRotation = Quaternion.Euler(Vector3.zero);
 
        if (startFlipSign < 0)
        {
            gfx.RotateAroundLocal(Vector3.right, Mathf.PI);
        }

        this.startFlipSign = startFlipSign;

        shotFlipSign = startFlipSign;
        startPos = transform.localPosition;
        gameObject.SetActive(true);
        myState = EnterSceneState;
        stateTimer = 0;

        if (spawn != null)
        {
            spawn(this);
        }
    }

    void EnterSceneState()
    {
        stateTimer += Time.deltaTime;

        // Reaches spawnPos after 0.5 s, since Lerp clamps at 1, and waits there for the beat.
        transform.localPosition = Vector3.Lerp(startPos, spawnPos, stateTimer * 2);
    }

    /// <summary>
    /// Acts only while the cube is still entering; beats during attack or retreat are ignored. The
    /// attack event fires in either branch.
    /// </summary>
    void OnAttackBeat()
    {
        if (myState == EnterSceneState)
        {
            attackMoveDir = (arenaCenter.transform.position - transform.position).normalized;

            if (shotFlipSign > 0)
            {
                myState = AttackState;
                startAttackPos = transform.localPosition;
                stateTimer = 0;
            }
            else if (shotFlipSign < 0)
            {
                SetRetreatState();
            }

            if (attack != null)
            {
                attack(this);
            }
        }
    }

    /// <summary>
    /// Travels 35 units per second for 2 s, about 70 units. It then raises attacked, kills a living
    /// player within 1 unit, and deactivates.
    /// </summary>
    void AttackState()
    {
        stateTimer += Time.deltaTime;

        transform.Translate(attackMoveDir*Time.deltaTime*35,Space.World);
        
        if (stateTimer >= 2)
        {
            if (attacked != null)
            {
                attacked(this);
            }
            float sqrDist = (transform.position - Globals.player.transform.position).sqrMagnitude;
            if (sqrDist < 1)
            {
                if (!Globals.player.GetComponent<MyCharacterController>().IsDead())
                { 
                    Globals.player.GetComponent<MyCharacterController>().Kill();
                }
            }
            gameObject.SetActive(false);
        }

    }

    void UpdateGfxRotation()
    {

        if (rotationAmount > 0)
        {
            // Spins at 1080 degrees per second, or 3240 after part 3, capped at what remains. A
            // 180 degree flip at the normal rate takes 1/6 s.
            float angle = Time.deltaTime * 360 * 3;

            if (part3IsDone)
            {
                angle = Time.deltaTime * 360 * 9;
            }

            if (angle > rotationAmount)
            {
                angle = rotationAmount;
            }

            rotationAmount -= angle;
            gfx.RotateAroundLocal(Vector3.right, angle * Mathf.Deg2Rad);

        }
    }
	// Update is called once per frame

    void FixedUpdate()
    {
        // On the first physics step the cube hides itself. Start has already subscribed it to
        // beats and events, and it stays hidden until SpawnCube activates it.
        if (!firstFrameRun)
        {
            gameObject.SetActive(false);
            firstFrameRun = true;
        }
    }

	void Update ()
    {
        // The forced re-evaluation queued by OnPart3Done runs before the state update in this
        // frame.
        if (retreatNextFrame)
        {
            retreatNextFrame = false;
            OnAttackBeat();
        }

        UpdateGfxRotation();

        if (myState != null)
        {
            myState();
        }
	}
}
