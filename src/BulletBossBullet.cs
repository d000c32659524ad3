/*
 * Moves a boss bullet in a straight line and flips its x or y velocity when it touches the left
 * wall, the right wall or the floor. It kills the player on overlap and returns itself to the pool
 * once it rises above a removal height, raising bulletRemoved before it is parked at its start
 * position. Start must have run before Update, because Update relies on the player, radius,
 * removal height and cached transform that Start fills in.
 */
using UnityEngine;

public class BulletBossBullet : MonoBehaviour {
    public delegate void BulletRemovedEvent(BulletBossBullet bullet);
    public event BulletRemovedEvent bulletRemoved;
    public float speed = 5;
    public float homingSpeed = 1;
    public Transform removeBulletTransform;
    public bool reflecting = true;
    public bool isHoming;
    public bool level4Ball;
    public Transform wallLeft;
    public Transform wallRight;
    public Transform wallDown;
    private Vector3 velocity;
    private Vector3 startPos;
    private float removeBulletY;
    private float bulletRadius;
    private MyCharacterController player;
    private Transform myTransform;
	void Start () {
        startPos = transform.position;
        player = Globals.player.GetComponent<MyCharacterController>();
        bulletRadius = transform.localScale.x*0.5f;
        removeBulletY = removeBulletTransform.position.y;
        myTransform = transform;
	}
	
    /// <summary>
    /// Clears both bounce flags, so each launch can bounce again.
    /// </summary>
    public void InitializeBullet(Vector3 dir) {
        velocity = dir * speed;
        isActive = true;
        floorBounceDone = false;
        wallBounceDone = false;
    }

    private float wallBounceDoneTimer;
    private float floorBounceDoneTimer;
    void Update () {
        if (!isActive) {
            return;
        }

        if (myTransform.position.y > removeBulletY) {
            SelfDestroy();
            return;
        }
        
        // Only level4Ball bullets clear a bounce flag again, 0.25 s after the bounce. For other
        // bullets each flag stays set until the next InitializeBullet, so they bounce at most once
        // off the walls and once off the floor.
        if (level4Ball && floorBounceDone) {
            floorBounceDoneTimer += Time.deltaTime;
            if (floorBounceDoneTimer > 0.25f) {
                floorBounceDone = false;
            }
        }
        if (level4Ball && wallBounceDone) {
            wallBounceDoneTimer += Time.deltaTime;
            if (wallBounceDoneTimer > 0.25f) {
                wallBounceDone = false;
            }
        }
        
        // Capping the step at 0.06 s keeps one slow frame from carrying the bullet far past a wall
        // or the player in a single move.
        float time = Mathf.Min(0.06f, Time.deltaTime);
        Vector3 newPosition = myTransform.position + velocity * time;
        newPosition.z = 0;
        myTransform.position = newPosition;
        UpdateBounceCollision();
        UpdateKill();
	}

    private void UpdateKill() {
        if (player.IsDead()) {
            return;
        }
        Vector3 distToPlayer = myTransform.position- player.transform.position;
        // This is a square test, 0.6 units either way on x and on y, not a circle.
        if (Mathf.Abs(distToPlayer.x) < 0.6f && Mathf.Abs(distToPlayer.y) < 0.6f) {
            player.Kill();
        }
    }
    
    public bool IsBulletActive() {
        return isActive;
    }

    public void DestroyBullet() {
        isActive = false;
        
        transform.position = startPos;
    }

    private void SelfDestroy() {
        if (bulletRemoved != null) {
            bulletRemoved(this);
        }
        DestroyBullet();
    }
    
    private bool isActive;
    private bool wallBounceDone;
    private bool floorBounceDone;

    private void UpdateBounceCollision() {
        // The wall test returns before the floor test, so a bullet touching a wall and the floor
        // in the same frame has only its x velocity flipped in that frame.
        if (myTransform.position.x - bulletRadius < wallLeft.position.x || myTransform.position.x + bulletRadius > wallRight.position.x) {
            if (!wallBounceDone) {
                velocity.x = -velocity.x;
                wallBounceDone = true;
                wallBounceDoneTimer = 0;
            }
            return;
        }
        if (myTransform.position.y - bulletRadius < wallDown.position.y) {
            if (!floorBounceDone) {
                velocity.y = -velocity.y;
                floorBounceDone = true;
                floorBounceDoneTimer = 0;
            }
            return;
        }
    }
}
