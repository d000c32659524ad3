using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The player: reads PlayerInput each physics step, runs, jumps, falls or floats, and resolves its
/// box against the level through GroundbasedController. Child 0 carries the player's collider.
/// </summary>
public class MyCharacterController : GroundbasedController
{
    public delegate void PlayerKilledHandler();

    public event PlayerKilledHandler Respawned;
    public event PlayerKilledHandler Killed;
    public event PlayerKilledHandler PreRespawned;
    public event PlayerKilledHandler jump;
    public event PlayerKilledHandler ResetVisualRotEvent;

    public VisualPlayer visualPlayer;
    public GameObject colliderObject;

    // Run speed; landing slower than half of it (4) reads as standing in VisualShapes.
    public float movementSpeed = 8.0f;

    // Reaches full run speed in about 0.13 s and stops from it in 0.1 s; in the air both are 60%.
    private const float acceleration = 60.0f;
    private const float braking = 80.0f;
    private const float airControl = 0.6f;

    // Jump of 2.25 units taking 0.6 s up and down; a JumpBlock launch (20) clears 4 units.
    private const float gravity = 50.0f;
    private const float jumpVelocity = 15.0f;
    // A jump pad launches like a JumpBlock with its default jumpVelocity.
    private const float jumpPadVelocity = 20.0f;
    // Below half the box height per step, so a fall never passes through a one-unit floor.
    private const float maxFallSpeed = 20.0f;
    // Float zones ease the vertical speed towards their float speed at this rate.
    private const float floatAcceleration = 30.0f;
    // ForceMoveTo closes a fifth of the remaining distance each physics step, capped at run speed.
    private const float forceMoveGain = 10.0f;
    private const float spawnCastDistance = 100.0f;

    private Vector2 velocity = Vector2.zero;
    private Vector2 customGravity = Vector2.zero;
    private float facing = 1.0f;

    private float movementSpeedScale = 1.0f;
    private float jumpForceScale = 1.0f;
    private float accelScale = 1.0f;

    private bool dead = false;
    private bool logicPaused = false;
    private bool controlPaused = false;
    private bool physicsPaused = false;
    private float moveDisableTimer = 0.0f;

    private bool forceMoveActive = false;
    private float forceMoveX = 0.0f;

    private bool jumpRequested = false;
    private bool forceJump = false;
    private int jumpPadsInside = 0;

    private List<IFloatPlayer> floatZones = new List<IFloatPlayer>();

    private GateKey currentKey = null;
    private float timeSinceKeyCollected = 1000.0f;

    private RaycastHit2D[] spawnHits = new RaycastHit2D[20];

    new void Awake()
    {
        Globals.player = gameObject;
        base.Awake();

        if (colliderObject == null)
            colliderObject = transform.GetChild(0).gameObject;
        if (visualPlayer == null)
            visualPlayer = GetComponentInChildren<VisualPlayer>(true);
    }

    new void Start()
    {
        base.Start();
    }

    void Update()
    {
        timeSinceKeyCollected += Time.deltaTime;

        // GetKeyJumpDown is true for one frame only, so the press is kept until the next physics
        // step reads it.
        if (!dead && !logicPaused && !controlPaused && PlayerInput.GetKeyJumpDown())
            jumpRequested = true;

        // The mover clears this flag after each carry (Mover.UpdateMove), so it is set every frame.
        if (groundBody != null && !dead && !logicPaused && !physicsPaused)
            groundBody.pub_playerOnMover = true;
    }

    void FixedUpdate()
    {
        if (dead || logicPaused)
            return;

        float dt = Time.deltaTime;
        moveDisableTimer -= dt;

        bool jumpPressed = (jumpRequested && !controlPaused) || forceJump;
        jumpRequested = false;

        if (physicsPaused)
            return;

        UpdateHorizontal(dt);
        UpdateVertical(jumpPressed, dt);
        Move(dt);
    }

    void UpdateHorizontal(float dt)
    {
        float maxSpeed = movementSpeed * movementSpeedScale;

        if (forceMoveActive)
        {
            velocity.x = Mathf.Clamp((forceMoveX - transform.position.x) * forceMoveGain, -maxSpeed, maxSpeed);
            if (Mathf.Abs(velocity.x) > 0.1f)
                facing = Mathf.Sign(velocity.x);
            return;
        }

        // SetMoveDisable keeps a sideways launch: no steering and no braking until it runs out.
        if (moveDisableTimer > 0.0f)
            return;

        float input = controlPaused ? 0.0f : PlayerInput.GetHorizontalStick();
        if (input != 0.0f)
            facing = Mathf.Sign(input);

        float target = input * maxSpeed;
        bool speedingUp = Mathf.Abs(target) > Mathf.Abs(velocity.x) && (velocity.x == 0.0f || Mathf.Sign(target) == Mathf.Sign(velocity.x));
        float rate = (speedingUp ? acceleration : braking) * accelScale;
        if (noOfGroundCollisions == 0)
            rate *= airControl;

        velocity.x = Mathf.MoveTowards(velocity.x, target, rate * dt);
    }

    void UpdateVertical(bool jumpPressed, float dt)
    {
        IFloatPlayer zone = GetActiveFloatZone();
        Vector2 g = customGravity != Vector2.zero ? customGravity : new Vector2(0.0f, -gravity);

        // Floating or upward gravity turns the ceiling into the surface jumped from, downwards.
        bool upsideDown = zone != null || g.y > 0.0f;
        bool standing = upsideDown ? noOfCeilingCollisions > 0 : noOfGroundCollisions > 0;

        // groundTimer is the time since standing; a jump is still allowed within groundThreshold.
        if (standing)
            groundTimer = 0.0f;
        else
            groundTimer += dt;

        if (jumpPressed && !forceMoveActive && groundTimer < groundThreshold)
        {
            if (groundBody != null)
                LeaveGroundBody(groundBody);

            float force = (jumpPadsInside > 0 ? jumpPadVelocity : jumpVelocity) * jumpForceScale;
            velocity.y = upsideDown ? -force : force;
            groundTimer = groundThreshold;

            if (jump != null)
                jump();
            return;
        }

        if (zone != null)
        {
            velocity.y = Mathf.MoveTowards(velocity.y, zone.GetFloatSpeed(), floatAcceleration * dt);
        }
        else
        {
            velocity += g * dt;
            if (g.y > 0.0f)
                velocity.y = Mathf.Min(velocity.y, maxFallSpeed);
            else
                velocity.y = Mathf.Max(velocity.y, -maxFallSpeed);
        }
    }

    /// <summary>
    /// Moves vertically and resolves floor and ceiling, then horizontally (along the ground) and
    /// resolves walls, then catches any floor passed into.
    /// </summary>
    void Move(float dt)
    {
        Vector3 posBeforeMove = transform.position;
        Mover oldGround = groundBody;

        ResetContacts();
        ClearGroundBodies();

        transform.position = posBeforeMove + new Vector3(0.0f, velocity.y * dt, 0.0f);
        CollectCollisions(1);

        // Off a mover the sideways speed of the last one stood on carries on (it moves the player itself).
        Vector3 forward = noOfGroundCollisions > 0 ? GetForwardDir() : Vector3.right;
        float carried = groundBody == null ? pub_GroundVel.x : 0.0f;
        transform.position = transform.position + forward * (velocity.x * dt) + Vector3.right * (carried * dt);
        CollectCollisions(2);

        CollectCollisionsSafeFloor(posBeforeMove);

        if (noOfGroundCollisions > 0 && velocity.y < 0.0f)
            velocity.y = 0.0f;
        if (noOfCeilingCollisions > 0 && velocity.y > 0.0f)
            velocity.y = 0.0f;
        if (noOfLeftWallCollisions > 0 && velocity.x < 0.0f)
            velocity.x = 0.0f;
        if (noOfRightWallCollisions > 0 && velocity.x > 0.0f)
            velocity.x = 0.0f;

        if (oldGround != null && groundBody != oldGround)
            LeaveGroundBody(oldGround);

        // The carried speed ends at the next contact with anything but a mover.
        if (GetGroundVelocityCount() > 0)
            groundBody.pub_playerOnMover = true;
        else if (noOfGroundCollisions + noOfCeilingCollisions + noOfLeftWallCollisions + noOfRightWallCollisions > 0)
            pub_GroundVel = Vector3.zero;
    }

    /// <summary>
    /// Keeps the mover's speed when leaving it, so the world velocity does not jump: the vertical
    /// part goes into the player's own, the sideways part stays the ground velocity until landing.
    /// </summary>
    void LeaveGroundBody(Mover mover)
    {
        IGroundVelocity ground = mover;
        Vector3 groundVelocity = ground.GetGroundVelocity();
        velocity.y += groundVelocity.y;

        mover.pub_playerOnMover = false;
        if (groundBody == mover)
            ClearGroundBodies();
        pub_GroundVel = new Vector3(groundVelocity.x, 0.0f, 0.0f);
    }

    void ResetContacts()
    {
        noOfGroundCollisions = 0;
        noOfCeilingCollisions = 0;
        noOfLeftWallCollisions = 0;
        noOfRightWallCollisions = 0;
        bestDot = 0.0f;
        bestGroundNormal = Vector3.zero;
        verticalResolveCollIndex = -1;
        wallResolvedInIndex3Phase = false;
        swapperTouched = null;
    }

    IFloatPlayer GetActiveFloatZone()
    {
        for (int i = 0; i < floatZones.Count; i++)
        {
            if (floatZones[i].IsActive())
                return floatZones[i];
        }
        return null;
    }

    public void ResetAllCollisionData()
    {
        ResetContacts();
        if (groundBody != null)
            groundBody.pub_playerOnMover = false;
        ClearGroundBodies();
        pub_GroundVel = Vector3.zero;
        groundTimer = groundThreshold;
    }

    public bool IsDead()
    {
        return dead;
    }

    public bool IsOnGround()
    {
        return noOfGroundCollisions > 0;
    }

    public bool IsTouchingCeiling()
    {
        return noOfCeilingCollisions > 0;
    }

    public bool IsTouchingWallLeft()
    {
        return noOfLeftWallCollisions > 0;
    }

    public bool IsTouchingWallRight()
    {
        return noOfRightWallCollisions > 0;
    }

    /// <summary>
    /// World velocity: the player's own plus that of the mover carrying it.
    /// </summary>
    public Vector2 GetVelocity()
    {
        return velocity + new Vector2(pub_GroundVel.x, pub_GroundVel.y);
    }

    public void SetVelocity(Vector2 v)
    {
        velocity = v - new Vector2(pub_GroundVel.x, pub_GroundVel.y);
    }

    public float GetFacing()
    {
        return facing;
    }

    public void Kill()
    {
        if (dead)
            return;

        dead = true;
        velocity = Vector2.zero;
        jumpRequested = false;

        if (Killed != null)
            Killed();
    }

    public Vector3 GetProperGroundSpawnPos(Vector3 pos, bool onGround)
    {
        if (!onGround)
            return pos;

        int ignoredLayers = (1 << LayerMask.NameToLayer("Player")) | (1 << LayerMask.NameToLayer("Boss"));
        int count = Physics2D.RaycastNonAlloc(new Vector2(pos.x, pos.y), Vector2.down, spawnHits, spawnCastDistance, ~ignoredLayers);
        RaycastHit2D hit = MathUtil.GetClosestHit2DNONAlloc(spawnHits, count);

        if (hit.collider == null)
            return pos;

        // Same height above the surface as GroundbasedController's floor push leaves.
        pos.y = hit.point.y + transform.localScale.y * 0.5f * 1.025f;
        return pos;
    }

    /// <summary>
    /// PreRespawned comes before the player is placed, so listeners can reset the level first.
    /// The player stays dead until ResumeAfterDeath.
    /// </summary>
    public void RespawnPlayerCharacter(Vector3 pos, bool onGround)
    {
        if (PreRespawned != null)
            PreRespawned();

        transform.position = GetProperGroundSpawnPos(pos, onGround);
        velocity = Vector2.zero;
        forceMoveActive = false;
        physicsPaused = false;
        moveDisableTimer = 0.0f;
        jumpRequested = false;
        ResetAllCollisionData();

        if (Respawned != null)
            Respawned();
    }

    public void ResumeAfterDeath()
    {
        dead = false;
        jumpRequested = false;
    }

    public void EnterFloatZone(IFloatPlayer zone)
    {
        if (!floatZones.Contains(zone))
            floatZones.Add(zone);
    }

    public void ExitFloatZone(IFloatPlayer zone)
    {
        floatZones.Remove(zone);
    }

    public bool FloatZoneIsActive()
    {
        return GetActiveFloatZone() != null;
    }

    public void PauseLogic()
    {
        logicPaused = true;
    }

    public void ResumeLogic()
    {
        logicPaused = false;
    }

    public bool IsLogicPause()
    {
        return logicPaused;
    }

    public void PauseControl()
    {
        controlPaused = true;
        jumpRequested = false;
    }

    public void ResumeControl()
    {
        controlPaused = false;
    }

    public void SetPhysicsPaused(bool paused)
    {
        physicsPaused = paused;
    }

    public void SetMoveDisable(float seconds)
    {
        moveDisableTimer = seconds;
    }

    public void SetMovementSpeedScale(float scale)
    {
        movementSpeedScale = scale;
    }

    public void SetJumpForceScale(float scale)
    {
        jumpForceScale = scale;
    }

    public void SetAccelScale(float scale)
    {
        accelScale = scale;
    }

    /// <summary>
    /// An acceleration; zero gives back normal gravity.
    /// </summary>
    public void SetCustomGravity(Vector2 g)
    {
        customGravity = g;
    }

    public void ForceMoveTo(float x)
    {
        forceMoveActive = true;
        forceMoveX = x;
    }

    public void StopForceMoveTo()
    {
        forceMoveActive = false;
    }

    public bool IsForceMoveActive()
    {
        return forceMoveActive;
    }

    public void TestForceJump(bool enable)
    {
        forceJump = enable;
    }

    public void JumpPadEntered()
    {
        jumpPadsInside++;
    }

    public void JumpPadLeaved()
    {
        jumpPadsInside = Mathf.Max(0, jumpPadsInside - 1);
    }

    public Collider2D GetSwapperTouched()
    {
        return swapperTouched;
    }

    /// <summary>
    /// One key is carried at a time; picking up another hands the old one back.
    /// </summary>
    public void CollectKey(GateKey key)
    {
        if (currentKey != null && currentKey != key && currentKey.IsKeyCollected())
            currentKey.ReturnKey();

        currentKey = key;
        timeSinceKeyCollected = 0.0f;
    }

    /// <summary>
    /// A key sent back to its start on respawn (GateKey.Respawned) is no longer collected.
    /// </summary>
    public bool HasKey()
    {
        return currentKey != null && currentKey.IsKeyCollected();
    }

    public GateKey GetCurrentKey()
    {
        return HasKey() ? currentKey : null;
    }

    public void UseKey()
    {
        currentKey = null;
    }

    public float GetTimeSinceKeyCollected()
    {
        return timeSinceKeyCollected;
    }

    public void SetVisible(bool visible)
    {
        if (visualPlayer == null)
            return;

        // Renderer switches only: VisualShapes shows one animation by activating its object.
        foreach (Renderer r in visualPlayer.GetComponentsInChildren<Renderer>(true))
            r.enabled = visible;
    }

    public void SetAlpha(float alpha)
    {
        if (visualPlayer != null)
            visualPlayer.SetAlpha(alpha);
    }

    public void SetColor(Color c, float fraction)
    {
        if (visualPlayer != null)
            visualPlayer.SetColor(c, fraction);
    }

    public void ResetVisualRot()
    {
        if (ResetVisualRotEvent != null)
            ResetVisualRotEvent();
    }
}
