/*
 * Runs one bomb that glides toward a target point, fades in its guide lines and darkens its body
 * over its first second. It bursts into four diagonal bullets when Explode is called.
 * InitializeBomb must come first to set the position and target. Both Explode and a player respawn
 * remove the bomb, and a respawn also destroys any bullets listed in bullets. The isTemplate flag
 * keeps the inactive prefab copy from destroying itself on respawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBulletBomb : MonoBehaviour
{
    public Transform    bulletsParent;
    public GameObject   bulletTemplate;
    public float        speed = 1.0f;

    private float               timer;
    private Vector3             target;
    private Vector3             direction;
    private List<BulletBossBullet>   bullets = new List<BulletBossBullet>();
    public List<Renderer> lines;
    public bool isTemplate;

    // Use this for initialization
    void Awake () 
    {
        // The child bullet template stays hidden; only the copies made in Explode are activated.
        bulletTemplate.SetActive(false);
        foreach(var line in lines)
        {
            var color = line.material.color;
            // The lines start fully transparent and FixedUpdate fades them in.
            color.a = 0.0f;
            line.material.color = color;
        }

    }

    void Start()
    {
        var characterController = Globals.player.GetComponent<MyCharacterController>();
        characterController.Respawned += Respawned;
    }

    void Respawned()
    {
        // The template copy must survive respawns so that later bombs can still be cloned from it.
        if (isTemplate) {
            return;
        }

        var bulletsCopy = new List<BulletBossBullet>();
        foreach(var bullet in bullets)
        {
            bulletsCopy.Add(bullet);
        }
        foreach(var bullet in bulletsCopy)
        {
            GameObject.Destroy(bullet.gameObject);
        }
        var characterController = Globals.player.GetComponent<MyCharacterController>();
        // Unsubscribes before destroying so the player's event no longer refers to this bomb.
        characterController.Respawned -= Respawned;
        GameObject.Destroy(gameObject);
    }

    public void InitializeBomb(Vector3 spawnPos, Vector3 target, float flySign)
    {
        transform.position = spawnPos;
        this.target = target;
        // The fly sign is stored as a vertical direction, but movement below goes straight toward
        // target.
        direction = Vector3.up*flySign;
    }

    public void Explode()
    {
        GameObject bulletObject;

        bulletObject = GameObject.Instantiate(bulletTemplate);
        bulletObject.transform.parent = bulletsParent;
        bulletObject.transform.position = transform.position;
        // The four bullets cover the diagonals (-1,-1), (1,-1), (-1,1) and (1,1), each normalised,
        // and are parented under bulletsParent.
        bulletObject.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1,-1,0).normalized);
        bullets.Add(bulletObject.GetComponent<BulletBossBullet>());

        bulletObject = GameObject.Instantiate(bulletTemplate);
        bulletObject.transform.parent = bulletsParent;
        bulletObject.transform.position = transform.position;
        bulletObject.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1,-1,0).normalized);
        bullets.Add(bulletObject.GetComponent<BulletBossBullet>());

        bulletObject = GameObject.Instantiate(bulletTemplate);
        bulletObject.transform.parent = bulletsParent;
        bulletObject.transform.position = transform.position;
        bulletObject.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1,1,0).normalized);
        bullets.Add(bulletObject.GetComponent<BulletBossBullet>());

        bulletObject = GameObject.Instantiate(bulletTemplate);
        bulletObject.transform.parent = bulletsParent;
        bulletObject.transform.position = transform.position;
        bulletObject.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1,1,0).normalized);
        bullets.Add(bulletObject.GetComponent<BulletBossBullet>());

        // The bullets are activated only after all four are set up, since each one is cloned from
        // an inactive template.
        foreach(var bullet in bullets)
        {
            bullet.gameObject.SetActive(true);
        }
        var characterController = Globals.player.GetComponent<MyCharacterController>();
        characterController.Respawned -= Respawned;
        // The bomb leaves the respawn event and destroys itself, so each bomb explodes once.
        GameObject.Destroy(gameObject);
    }

    void FixedUpdate () 
    {
        // MoveTowards never overshoots, so the bomb stops exactly on target.
        var newPos = Vector3.MoveTowards(transform.position, target, speed*Time.deltaTime);
        GetComponent<Rigidbody>().MovePosition(newPos);

        timer += Time.deltaTime;
        foreach(var line in lines)
        {
            var color = line.material.color;
            // Mathf.Lerp clamps timer at 1, so the lines reach alpha 0.15 after one second and
            // stay there. Example: at 0.5 s the alpha is 0.075.
            color.a = Mathf.Lerp(0.0f, 0.15f, timer);
            line.material.color = color;
        }
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach(var renderer in renderers)
        {
            // The lines are skipped here so that only the bomb body fades from white to black over
            // the same second.
            if (!lines.Contains(renderer)) {
                renderer.material.color = Color.Lerp(Color.white, Color.black, timer);
            }
        }
    }

}
