/*
 * Boss cube that patrols between two markers and fires a downward fan of eight bullets whenever a
 * laser hits it. FixedUpdate steers toward the current target with capped acceleration. On arrival
 * it turns round toward a point slightly above the other marker. Bullets come from
 * bulletCollection and are tracked in activeBullets until they raise bulletRemoved. Reset destroys
 * any bullets still tracked before running the base reset.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossCube16 : BossCube  {
	public AudioSource shootSound;
	
	public bool startMoveRight;
	
	public float speed;
	public float accel;
	public GameObject leftPos;
	public GameObject rightPos;
	Vector3 target;
	
	Vector3 currentVelocity;
	
	public float allowShootDistance = 55;
	
	public BulletCollection bulletCollection;
	
	bool movingRight;
	
	List<BulletBossBullet> activeBullets = new List<BulletBossBullet>();
	
	// Use this for initialization
	void Start () {
		movingRight = startMoveRight;
		if (startMoveRight) {
			target = rightPos.transform.position;
		} else {
			target = leftPos.transform.position;
		}
		GetComponent<BeatListener>().onBeat += OnBeatListener;
		// The first target is chosen before base.Start, which may start the cube straight away.
		base.Start();
	}
	
	public override void LaserHit (Weapon laser) {
		base.LaserHit (laser);
		// The base method reacts only to the first hit while undamaged, but Shoot runs on every
		// laser hit.
		Shoot ();
	}
	
	void OnBeatListener () {
		
	}
	
	public override void Reset () {
		for (int i=0;i<activeBullets.Count;i++) {
			BulletBossBullet bullet = activeBullets[i];
			// The check skips entries whose objects Unity has already destroyed.
			if (bullet) {
				bullet.DestroyBullet();
			}
		}
		activeBullets.Clear();
		if (startActive) {
			gameObject.SetActive(true);
		}
		base.Reset ();
	}
	
	public void Shoot () {
		shootSound.Play();
		List<Vector3> directions = new List<Vector3>();
		// The x offsets ±0.15, ±0.5, ±1 and ±1.75 against y -1 make a symmetric downward fan;
		// (1,-1) normalized points 45° below horizontal.
		directions.Add(new Vector3(-.15f,-1,0).normalized);
		directions.Add(new Vector3(.15f,-1,0).normalized);
		directions.Add(new Vector3(-.5f,-1,0).normalized);
		directions.Add(new Vector3(.5f,-1,0).normalized);
		directions.Add(new Vector3(-1,-1,0).normalized);
		directions.Add(new Vector3(1,-1,0).normalized);
		directions.Add(new Vector3(-1.75f,-1,0).normalized);
		directions.Add(new Vector3(1.75f,-1,0).normalized);
		
		foreach (Vector3 dir in directions) {
			GameObject bullet = bulletCollection.GetNextInactiveBullet().gameObject;
			bullet.transform.position = transform.position;
			bullet.GetComponent<BulletBossBullet>().InitializeBullet(dir);
			bullet.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
			activeBullets.Add(bullet.GetComponent<BulletBossBullet>());
		}
	}
	
	void BulletRemoved (BulletBossBullet bullet) {
		activeBullets.Remove(bullet);
	}
	
	void UpdateMove () {
		Vector3 toTarget = target - transform.position;
		Vector3 targetVelocity = toTarget.normalized*speed;
		Vector3 deltaVelocity = targetVelocity - currentVelocity;
		// The velocity change is capped at accel times the frame time. With accel 10 and a 0.02 s
		// step, at most 0.2 changes per step, and a smaller gap is closed exactly.
		float frameAccel = deltaVelocity.magnitude;
		float frameMaxAccel = accel*Time.deltaTime;
		if (frameMaxAccel > frameAccel) {
			frameMaxAccel = frameAccel;
		}
		currentVelocity += deltaVelocity.normalized*frameMaxAccel;
		
		// Within 0.5 units the cube turns round. The new target sits 0.2 to 0.3 units above the
		// other marker, so the exact arrival point varies.
		if (toTarget.magnitude < .5f) {
			movingRight = !movingRight;
			if (movingRight) target = rightPos.transform.position + new Vector3(0,UnityEngine.Random.Range(.2f,.3f),0);
			else target = leftPos.transform.position + new Vector3(0,UnityEngine.Random.Range(.2f,.3f),0);
		}
		
		transform.position = transform.position + currentVelocity*Time.deltaTime;
	}
	
	float aliveTimer;
	void FixedUpdate () {
		aliveTimer += Time.deltaTime;
		UpdateMove();
		
		// Movement runs first, then the base damage fade.
		base.FixedUpdate();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
