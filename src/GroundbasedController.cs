/*
 * Keeps a box-shaped body out of solid colliders by overlap and ray queries, snapping its
 * transform flush against whatever it touches. Subclasses call CollectCollisions with a phase to
 * choose which sides are resolved: 1 handles floor and ceiling with a reshaped box, 2 handles
 * walls, and 3 handles both and flags wall pushes. CollectCollisionsSafeFloor instead probes
 * downward at both bottom corners from the pre-move x. All resolves share the side counters, the
 * best ground normal, the Mover underfoot and the list of colliders already resolved vertically.
 * The wall resolves consult that list, so a collider the body was lifted onto does not also push
 * it sideways.
 */
using UnityEngine;

public abstract class GroundbasedController : MonoBehaviour
{
    //quantities of contact surface colliders
    protected int noOfGroundCollisions = 0;
    protected int noOfCeilingCollisions = 0;
    protected int noOfLeftWallCollisions = 0;
    protected int noOfRightWallCollisions = 0;
    protected float groundThreshold = 0.15f;

    protected float groundTimer = 0;

    /// <summary>
    /// Set from the upward hit with the largest dot against up in phases 1 and 3, and only replaced
    /// by a higher dot. While bestDot is 0, any ground hit (dot above 0.5) replaces it.
    /// GetForwardDir derives the slope direction from it.
    /// </summary>
    protected Vector3 bestGroundNormal = Vector3.zero;
    protected float bestDot = 0;

    //ground body that we are stading on top of - may be set to null if we jump 
    protected Mover groundBody = null;

    /// <summary>
    /// Half the child edge collider's height.
    /// </summary>
    float height = 0;

    EdgeCollider2D edgeColl;

    private const int MAX_COLL = 10;
    /// <summary>
    /// Instance ids of the colliders ResolveUp stood the body on, so ResolveLeft and ResolveRight
    /// can skip them; ids from ResolveUp calls past the tenth are not stored.
    /// </summary>
    protected int[] verticalResolveCollIds = new int[MAX_COLL];
    /// <summary>
    /// -1 means no vertical resolve recorded yet; the wall checks scan slots 0..this value
    /// inclusive, at most the MAX_COLL slots.
    /// </summary>
    protected int verticalResolveCollIndex = -1;

    int layerMover;

    Vector3 colliderScale;

    protected int playerLayer;
    protected int bossLayer;
    protected int killerLayer;
    protected int swapperLayer;

    MyCharacterController player;

    /// <summary>
    /// Shared result buffer for every cast, allocated in Start; each cast overwrites it and can
    /// return at most its 100 slots.
    /// </summary>
    RaycastHit2D[] hits;

    /// <summary>
    /// Set only when phase 3 reaches a wall branch, even if the wall resolve itself then returns
    /// early.
    /// </summary>
    protected bool wallResolvedInIndex3Phase = false;

    protected Collider2D swapperTouched = null;

    public void ClearGroundBodies()
    {
        // With groundBody null, GetGroundVelocityCount reports 0 until a later ground hit on the
        // Mover layer sets it again.
        groundBody = null;
    }

    public Vector3 pub_GroundVel = Vector3.zero;

    protected void Awake()
    {
        playerLayer = LayerMask.NameToLayer("Player");
        killerLayer = LayerMask.NameToLayer("Killer");
        swapperLayer = LayerMask.NameToLayer("Swapper");
    }

    /// <summary>
    /// Start allocates the hit buffer, reads the scale and finds the player, so the collision
    /// methods depend on it having run.
    /// </summary>
    protected void Start()
    {
        player = Globals.player.GetComponent<MyCharacterController>();
        bossLayer = LayerMask.NameToLayer("Boss");

        // Read before the points are overwritten below, so it reflects the collider as set up in
        // the scene, not the unit square.
        height = transform.GetChild(0).GetComponent<EdgeCollider2D>().bounds.extents.y;
        layerMover = LayerMask.NameToLayer("Mover");

        edgeColl = transform.GetChild(0).GetComponent<EdgeCollider2D>();
        
        // Replaces the outline with a closed unit square centred on the child; the fifth point
        // repeats the first to close the loop.
        edgeColl.points = new Vector2[]
        {
            new Vector2(-0.5f, 0.5f),
            new Vector2( 0.5f,  0.5f),
            new Vector2(0.5f, -0.5f),
            new Vector2(-0.5f, -0.5f),
            new Vector2(-0.5f,  0.5f)
        };

        hits = new RaycastHit2D[100];

        // Used as the body's width and height by every cast and resolve; a scale of (1, 2) gives a
        // 1 by 2 box.
        colliderScale = transform.localScale;

    }

    //This circumvents the ground velocity mechanics to correct the situation when the player is resolved into safe floor / out of killer / out of wall on
    protected void CollectCollisionsSafeFloor(Vector3 playerPosBeforeMove)
    {
        int playerMask = 1 << playerLayer;
        int bossMask = 1 << bossLayer;
        // Inverted below, so casts hit every layer except Player and Boss.
        int layerMask = playerMask | bossMask; ;

        float widthScale  =  1;
        float heightScale =  1;

        // The ray starts at the pre-move x minus 48% of the width and at the current y, and runs
        // 49% of the height downward, just short of the bottom edge. With scale (1, 1) it runs
        // from y down to y - 0.49 at x - 0.48.
        int hitCountLeft  = Physics2D.RaycastNonAlloc(new Vector2(playerPosBeforeMove.x - colliderScale.x * 0.48f, transform.position.y),
            Vector2.down, hits, colliderScale.y * 0.49f, ~layerMask);

        for (int i = 0; i < hitCountLeft; i++)
        {

            // Triggers never resolve: a killer trigger kills the player and any other trigger is
            // skipped. The loops below handle triggers the same way.
            if (hits[i].collider.isTrigger)
            {
                if (hits[i].collider.gameObject.layer == killerLayer)
                {
                    player.Kill();
                }
                continue;
            }

            if (hits[i].collider.gameObject.layer == swapperLayer)
            {
                swapperTouched = hits[i].collider;
            }

            Vector3 pos = new Vector3(hits[i].point.x, hits[i].point.y, 0);

            Vector3 norm = new Vector3(hits[i].normal.x, hits[i].normal.y, 0);

            float dot = Vector3.Dot(norm, Vector3.up);

            // A dot above 0.5 accepts normals within 60 degrees of straight up.
            if (dot >  0.5f)
            {
                // Compares against the hit collider's transform position, not its bounds.
                // ResolveUp moves the body, so later hits in this loop and the right ray use the
                // lifted y.
                if (transform.position.y > hits[i].collider.transform.position.y)
                {
                    noOfGroundCollisions++;
                    ResolveUp(hits[i]);
                    Debug.DrawLine(new Vector3(hits[i].point.x, hits[i].point.y, 0),
                        new Vector3(hits[i].point.x, hits[i].point.y, 0) + Vector3.up * 3, Color.blue);

                    if (hits[i].collider.gameObject.layer == layerMover)
                    {
                        bool setSpeed = false;

                        groundBody = hits[i].collider.GetComponent<Mover>();
                    }
                }
            }
        }

        // Mirrors the left ray at plus 48% of the width and reuses the hits buffer, which is safe
        // because the left loop has finished.
        int hitCountRight = Physics2D.RaycastNonAlloc(new Vector2(playerPosBeforeMove.x + colliderScale.x * 0.48f, transform.position.y),
            Vector2.down, hits, colliderScale.y * 0.49f, ~layerMask);

        for (int i = 0; i < hitCountRight; i++)
        {
            if (hits[i].collider.isTrigger)
            {
                if (hits[i].collider.gameObject.layer == killerLayer)
                {
                    player.Kill();
                }
                continue;
            }

            if (hits[i].collider.gameObject.layer == swapperLayer)
            {
                swapperTouched = hits[i].collider;
            }

            Vector3 pos = new Vector3(hits[i].point.x, hits[i].point.y, 0);

            Vector3 norm = new Vector3(hits[i].normal.x, hits[i].normal.y, 0);

            float dot = Vector3.Dot(norm, Vector3.up);

            if (dot > 0.5f)
            {
                if (transform.position.y > hits[i].collider.transform.position.y)
                {
                    noOfGroundCollisions++;
                    ResolveUp(hits[i]);
                    Debug.DrawLine(new Vector3(hits[i].point.x, hits[i].point.y, 0),
                        new Vector3(hits[i].point.x, hits[i].point.y, 0) + Vector3.up * 3, Color.blue);

                    if (hits[i].collider.gameObject.layer == layerMover)
                    {
                        bool setSpeed = false;

                        groundBody = hits[i].collider.GetComponent<Mover>();
                    }
                }
            }
        }
    }

    protected void CollectCollisions(int phase)
    {
        int playerMask = 1 << playerLayer;
        int bossMask = 1 << bossLayer;
        int layerMask = playerMask | bossMask; ;
        
        //Required boundary padding in boxcast
        float widthScale  = 1;
        float heightScale = 1;

        // Phase 1 narrows the box to 98% of the width and stretches it to 101% of the height, so
        // floor and ceiling register slightly beyond the body while a wall flush with a side is
        // less likely to. Scale (1, 2) gives a 0.98 by 2.02 box.
        if (phase == 1)
        {
            widthScale  = 0.98f;
            heightScale = 1.01f;
        }
        
        // A zero direction and zero distance make this an overlap query of the box at the current
        // position.
        int hitCount = Physics2D.BoxCastNonAlloc(new Vector2(transform.position.x, transform.position.y),
            new Vector2(colliderScale.x * widthScale, colliderScale.y * heightScale), 0,
                Vector2.zero, hits, 0f, ~layerMask);

        for (int i = 0; i < hitCount; i++)
        {
            if (hits[i].collider.isTrigger)
            {
                if (hits[i].collider.gameObject.layer == killerLayer)
                {
                    player.Kill();
                }
                continue;
            }

            if (hits[i].collider.gameObject.layer == swapperLayer)
            {
                swapperTouched = hits[i].collider;
            }

            Vector3 pos = new Vector3(hits[i].point.x, hits[i].point.y, 0);

            Vector3 norm = new Vector3(hits[i].normal.x, hits[i].normal.y, 0);

            float dot = Vector3.Dot(norm, Vector3.up);

            if (dot > 0.5f)
            {
                // Ground resolves only in phases 1 and 3. In other phases the hit only counts for
                // triggers, swappers and walls.
                if ((phase == 1) || (phase == 3))
                {
                    noOfGroundCollisions++;
                    ResolveUp(hits[i]);

                    if (hits[i].collider.gameObject.layer == layerMover)
                    {
                        bool setSpeed = false;

                        groundBody = hits[i].collider.GetComponent<Mover>();
                    }

                    if (dot > bestDot)
                    {
                        bestDot = dot;
                        bestGroundNormal = hits[i].normal;
                    }
                }
            }
            if ((phase == 1) || (phase == 3))
            {
                // Normals within about 75 degrees of straight down count as ceilings.
                if (Vector3.Dot(norm, Vector3.down) > 0.25f)
                {
                    ResolveDown(hits[i]);
                    noOfCeilingCollisions++;
                }
            }

            float aux = transform.position.y - height * 0.5f;

            // A normal pointing right means the surface is on the body's left, so the body is
            // pushed right. A hit can also be ground: in phase 3, normal (0.6, 0.8) passes both
            // tests, but ResolveRight finds the collider among the vertical resolves and returns.
            // The counter and flag still change.
            if (Vector3.Dot(norm, Vector3.right) > 0.25f)
            {
                if ((phase == 2) || (phase == 3))
                {
                    ResolveRight(hits[i]);

                    if (phase == 3)
                    {
                        wallResolvedInIndex3Phase = true;
                    }


                    Debug.DrawLine(new Vector3(hits[i].point.x, hits[i].point.y, 0),
                        new Vector3(hits[i].point.x, hits[i].point.y, 0) + Vector3.left);



                    noOfLeftWallCollisions++;
                }
            }

            // Mirror of the test above: a left-pointing normal pushes the body left and counts as
            // a right wall.
            if (Vector3.Dot(norm, Vector3.left) > 0.25f)
            {
                if ((phase == 2) || (phase == 3))
                {
                    ResolveLeft(hits[i]);

                    if (phase == 3)
                    {
                        wallResolvedInIndex3Phase = true;
                    }


                    Debug.DrawLine(new Vector3(hits[i].point.x, hits[i].point.y, 0),
                        new Vector3(hits[i].point.x, hits[i].point.y, 0) + Vector3.right);

                    noOfRightWallCollisions++;
                }
            }


        }


    }

    private void ResolveUp(RaycastHit2D hit)
    {
        float newPosY = 0;

        // Sets the body's bottom above the collider's top by 2.5% of the body's half height. A
        // collider centred at 0 with extent 0.5 and scale y 1 gives 0.5 + 0.5125 = 1.0125.
        newPosY = hit.collider.bounds.center.y + hit.collider.bounds.extents.y + colliderScale.y * 0.5f * 1.025f;

        Vector3 v3NewPos = transform.position;

        v3NewPos.y = newPosY;
        transform.position = v3NewPos;

        // The index keeps growing past the array; the wall scans stop at its last slot.
        verticalResolveCollIndex++;

        if (verticalResolveCollIndex < verticalResolveCollIds.Length)
        {
            verticalResolveCollIds[verticalResolveCollIndex] = hit.collider.gameObject.GetInstanceID();
        }
    }

    private void ResolveDown(RaycastHit2D hit)
    {
        float newPosY = 0;

        // Mirror of ResolveUp with the same gap below the collider's bottom. Nothing is recorded
        // here, so the wall resolves can still move the body against a ceiling collider.
        newPosY = hit.collider.bounds.center.y - hit.collider.bounds.extents.y - colliderScale.y * 0.5f * 1.025f;

        Vector3 v3NewPos = transform.position;

        v3NewPos.y = newPosY;
        transform.position = v3NewPos;
    }

    private void ResolveLeft(RaycastHit2D hit)
    {

        int hitId = hit.collider.gameObject.GetInstanceID();

        bool hitAlreadyTaken = false;

        //See if already an up-down correction has been made for that collider
        for (int i = 0; i <= verticalResolveCollIndex && i < MAX_COLL; i++)
        {
            if (verticalResolveCollIds[i] == hitId)
            {
                hitAlreadyTaken = true;
            }
        }


        // A collider the body was lifted onto never also moves it sideways.
        if (hitAlreadyTaken)
        {
            return;
        }

        float newPosX = 0;

        // Puts the body's right edge exactly on the collider's left side, with no gap. A collider
        // centred at x 4 with extent 1 and scale x 1 gives 4 - 1 - 0.5 = 2.5.
        newPosX = hit.collider.bounds.center.x - hit.collider.bounds.extents.x - colliderScale.x * 0.5f * 1.00f;

        Vector3 v3NewPos = transform.position;

        v3NewPos.x = newPosX;
        transform.position = v3NewPos;
    }

    private void ResolveRight(RaycastHit2D hit)
    {

        int hitId = hit.collider.gameObject.GetInstanceID();

        bool hitAlreadyTaken = false;

        //See if already an up-down correction has been made for that collider
        for (int i = 0; i <= verticalResolveCollIndex && i < MAX_COLL; i++)
        {
            if (verticalResolveCollIds[i] == hitId)
            {
                hitAlreadyTaken = true;
            }
        }


        if (hitAlreadyTaken)
        {
            return;
        }

        float newPosX = 0;

        // Left edge flush with the collider's right side; the same numbers give 4 + 1 + 0.5 = 5.5.
        newPosX = hit.collider.bounds.center.x + hit.collider.bounds.extents.x + colliderScale.x * 0.5f * 1.00f;

        Vector3 v3NewPos = transform.position;

        v3NewPos.x = newPosX;
        transform.position = v3NewPos;
    }

    public Vector3 GetGroundVelocity()
    {
        // Returns the stored field as is; it is not derived from groundBody here.
        return pub_GroundVel;
        
    }

    protected int GetGroundVelocityCount()
    {
        // Reports at most one ground body, since only the last Mover hit is kept.
        if (groundBody == null)
        {
            return 0;
        }

        return 1;
    }

    protected Vector3 GetForwardDir()
    {
        // For a normal (nx, ny) this gives (ny, -nx), the surface tangent. Normal (0.6, 0.8) gives
        // (0.8, -0.6), and (-0.6, 0.8) gives (0.8, 0.6).
        Vector3 forwardDir = -new Vector3(-bestGroundNormal.y, bestGroundNormal.x, 0);

        // Flips the tangent so it never points left. A zero bestGroundNormal yields a zero vector.
        if (Vector3.Dot(forwardDir, Vector3.right) < 0)
        {
            forwardDir = -forwardDir;
        }

        return forwardDir;
    }
}
