/*
 * Redirects player reflection bullets that hit it. Each one is paused for 0.2 s, then sent along
 * this object's right axis from a point 0.55 units right of its centre. It is tracked with a
 * countdown until that pause runs out.
 */
using System.Collections.Generic;
using UnityEngine;

public class Direction : MonoBehaviour, IBulletReceiver
{
    const float travelTime = 0.2f;

    List<PlayerReflectionBullet> bullets = new List<PlayerReflectionBullet>();
    Dictionary<PlayerReflectionBullet, float> bulletTimers = new Dictionary<PlayerReflectionBullet, float>();

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    void Hit(PlayerReflectionBullet bullet)
    {
        bullets.Add(bullet);
        // A bullet can be tracked only once at a time, because Dictionary.Add throws on a
        // duplicate key.
        bulletTimers.Add(bullet, travelTime);

        Vector3 right = transform.right;

        bullet.PauseAndChangeDirection(travelTime, transform.position + right * 0.55f, right);
    }

    public void BulletHit(RaycastHit hitInfo, Bullet bullet)
    {
        PlayerReflectionBullet playerBullet = bullet as PlayerReflectionBullet;

        if (playerBullet)
        {
            Hit(playerBullet);
        }
    }

	void FixedUpdate () {
		
        // Expired bullets are gathered first, because removing from a list while iterating it with
        // foreach throws.
        List<PlayerReflectionBullet> bulletsToRemove = new List<PlayerReflectionBullet>();

        foreach (var bullet in bullets)
        {
            bulletTimers[bullet] -= Time.deltaTime;

            if (bulletTimers[bullet] <= 0.0f)
            {
                bulletsToRemove.Add(bullet);
            }
        }

        foreach (var bullet in bulletsToRemove)
        {
            bullets.Remove(bullet);
            bulletTimers.Remove(bullet);
        }
	}
}
