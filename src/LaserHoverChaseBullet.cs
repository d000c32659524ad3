using UnityEngine;

/// <summary>
/// Bullet the laser hover boss shoots from its weak points: after SetMovementDirection it flies
/// horizontally, kills the player on contact and destroys itself after lifeTime or when the player
/// respawns.
/// </summary>
public class LaserHoverChaseBullet : MonoBehaviour
{
    public  float           speed = 8.0f;
    public  float           lifeTime = 6.0f;

    private float           direction;
    private float           timer;
    private MyCharacterController player;

    void Start()
    {
        player = Globals.player.GetComponent<MyCharacterController>();
        player.Respawned += Respawned;
    }

    public void SetMovementDirection(float dir)
    {
        direction = Mathf.Sign(dir);
    }

    void Respawned()
    {
        SelfDestroy();
    }

    void Update()
    {
        timer += Time.deltaTime;
        if (timer > lifeTime)
        {
            SelfDestroy();
            return;
        }

        // The step is capped at 0.06 s so a long frame cannot jump far.
        float time = Mathf.Min(0.06f, Time.deltaTime);
        transform.position += Vector3.right * direction * speed * time;

        if (player.IsDead())
            return;
        Vector3 distToPlayer = transform.position - player.transform.position;
        // Square hitbox: the player is hit when both |dx| and |dy| are under 0.6.
        if (Mathf.Abs(distToPlayer.x) < 0.6f && Mathf.Abs(distToPlayer.y) < 0.6f)
        {
            player.Kill();
        }
    }

    void SelfDestroy()
    {
        // Unsubscribe first, so the player's event keeps no handler pointing at a destroyed bullet.
        player.Respawned -= Respawned;
        GameObject.Destroy(gameObject);
    }
}
