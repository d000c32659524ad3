/*
 * Moves a bomb along a set direction, speeding up and darkening from white to black as it travels,
 * and on Explode scatters six boss bullets from the shared pool, handing each to the owning
 * BossCube4. InitializeBomb must run before the bomb moves or explodes, because it supplies both
 * the direction and the owner. DestroyBullet parks the bomb back at the spot recorded in Start and
 * clears the timer, so the next launch again starts slow and white.
 */
using UnityEngine;
using System.Collections.Generic;

public class BulletBomb : MonoBehaviour {
    public BulletCollection bulletCollection;
    public float speed = 1;
    private float timer;
    private Vector3 direction;
    private List<BulletBossBullet> bullets = new List<BulletBossBullet>();
    private Vector3 startPos;
    void Start () {
        MyCharacterController player = Globals.player.GetComponent<MyCharacterController>();
        startPos = transform.position;
    }
    
    private BossCube4 owner;
    /// <summary>
    /// Marks the bomb active so FixedUpdate starts moving it. The direction is used as given, so
    /// its length scales the speed.
    /// </summary>
    public void InitializeBomb(Vector3 direction, BossCube4 owner) {
        this.direction = direction;
        this.owner = owner;
        isActive = true;
    }

    private bool isActive;
    public bool IsBulletActive() {
        return isActive;
    }

    public void DestroyBullet() {
        isActive = false;

        transform.position = startPos;
        timer = 0;
    }

    /// <summary>
    /// Leaves the bomb itself active. Pulls six bullets from the pool: three aimed down-left, down
    /// and down-right, and three aimed up-left, up and up-right. The diagonals normalize to about
    /// (±0.707, ±0.707).
    /// </summary>
    public void Explode() {
        // explode
        GameObject newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1, -1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());

        newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(0, -1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());

        newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1, -1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());

        newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1, 1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());

        newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(0, 1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());

        newBullet = bulletCollection.GetNextInactiveBullet().gameObject;
        newBullet.transform.position = transform.position;
        newBullet.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1, 1, 0).normalized);
        owner.AddBullet(newBullet.GetComponent<BulletBossBullet>());
    }

    void FixedUpdate () {
        if (!isActive) {
            return;
        }
        // Lerp clamps its factor to 1, so speed and colour reach their end values after about
        // 1/0.85 ≈ 1.18 seconds of travel and then hold there.
        timer += Time.deltaTime*0.85f;
        float currentSpeed = Mathf.Lerp(0, speed, timer);
        GetComponent<Rigidbody2D>().MovePosition(transform.position + (direction * currentSpeed * Time.deltaTime));

        foreach (Renderer ren in GetComponentsInChildren<Renderer>()) {
            ren.material.color = Color.Lerp(Color.white, Color.black, timer);
        }
    }
}
