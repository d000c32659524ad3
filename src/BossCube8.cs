/*
 * Runs a boss cube that appears at spawnPosTransform when its gfx raises enabled, drifts around
 * that point and fires a four-bullet downward fan from the shared pool on each beat. It can also
 * fire a fan whenever it is hit. Live bullets are tracked so that Reset and BossFightEnded can
 * destroy them.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossCube8 : BossCube
{
	public BossGfx gfx;
	public Transform spawnPosTransform;
	
	public float speed;
	public float accel;
	public AudioSource shootSound;
	/// <summary>
	/// When set, every laser hit fires an extra fan before the base handles the hit.
	/// </summary>
	public bool shootBeforeDeath;
	public bool sprayShotWhenDamaged = true;
	
	List<BulletBossBullet> activeBullets = new List<BulletBossBullet> ();
	
	public BulletCollection bulletCollection;
	
	Vector3 target;
	Vector3 currentVelocity;
	Vector3 startPosition;
	
	// Use this for initialization
	void Start ()
	{
		if (gfx) {

			gfx.enabled += StartCube;
		}

		GetComponent<BeatListener>().onBeat += Shoot;
		
		base.Start ();
		// Until StartCube replaces it, startPosition is the scene position, and that is where
		// Reset returns the cube.
		target = transform.position;
		startPosition = transform.position;
	}
	
	void StartCube()
	{
		startPosition = spawnPosTransform.transform.position;
		transform.position = spawnPosTransform.transform.position;
		
		base.StartCube ();
	}
	
	void Enable()
	{
	}
	
	public override void LaserHit (Weapon laser)
	{
		if (shootBeforeDeath)
			Shoot ();
		base.LaserHit(laser);
	}
	
	public override void Reset ()
	{
		transform.position = startPosition;
		currentVelocity = Vector3.zero;
		gameObject.SetActive (false);
		
		for (int i = 0; i < activeBullets.Count; ++i) {
			BulletBossBullet bossBullet = activeBullets [i];
			if (bossBullet) {
				bossBullet.DestroyBullet ();
			}
		}
		activeBullets.Clear ();
		
		base.Reset ();
	}
	
	public override void BossFightEnded ()
	{
		foreach (BulletBossBullet bossBullet in activeBullets) {
			if (bossBullet) {
				bossBullet.DestroyBullet ();
			}
		}
		activeBullets.Clear ();
		
		base.BossFightEnded();
	}
	
	public void Shoot ()
	{
		if (!gameObject.active) {
			return;
		}
		// The sound plays whenever the object is active, even when damage, fading or not yet being
		// started then stops the bullets.
		shootSound.Play ();
		
		if (IsDamaged () || IsFadingOut () || !IsStarted()) {
			return;
		}
		
		List<Vector3> bulletDirections = new List<Vector3> ();
		// The fan has two steep shots, (∓0.3, -1) normalized to about (∓0.29, -0.96), plus two
		// 45-degree diagonals.
		bulletDirections.Add (new Vector3 (-0.3f, -1, 0).normalized);
		bulletDirections.Add (new Vector3 (0.3f, -1, 0).normalized); 
		bulletDirections.Add (new Vector3 (-1, -1, 0).normalized);
		bulletDirections.Add (new Vector3 (1, -1, 0).normalized); 
		
		foreach (Vector3 direction in bulletDirections) {
			GameObject bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
			bulletObj.transform.position = transform.position;
			bulletObj.GetComponent<BulletBossBullet> ().InitializeBullet (direction);
			bulletObj.GetComponent<BulletBossBullet> ().bulletRemoved += BulletRemoved;
			activeBullets.Add (bulletObj.GetComponent<BulletBossBullet> ());
		}
	}
	
	void BulletRemoved (BulletBossBullet bullet)
	{
		activeBullets.Remove (bullet);
	}
	
	void UpdateMove ()
	{
		Vector3 toTarget = target - transform.position;
		Vector3 direction = toTarget.normalized;
		Vector3 targetVelocity = direction * speed;
		
		Vector3 fromCurrentToTargetVelocity = targetVelocity - currentVelocity;
		float currentAccel = fromCurrentToTargetVelocity.magnitude;
		float deltaAccel = accel * Time.deltaTime;
		if (deltaAccel > currentAccel) {
			deltaAccel = currentAccel;
		}
		
		currentVelocity += fromCurrentToTargetVelocity.normalized * deltaAccel;
		
		// On arriving within 0.2 units of the target, the cube picks a new point offset from
		// startPosition by -0.5 to 0.25 in both x and y.
		if (toTarget.magnitude < 0.2f) {
			this.target = startPosition + new Vector3 (Random.Range (-0.5f, 0.25f),
			                                           Random.Range (-0.5f, 0.25f), 
		    	                                       0.0f);
		}
		
		transform.position += currentVelocity * Time.deltaTime;
	}
	
	// Update is called once per frame
	void Update ()
	{
		// Before the fight starts, the object deactivates itself and hides the gfx children.
		if (!isStarted) {
			gameObject.SetActive (false);
			if (gfx)
				gfx.EnableGfx (false);
		} else {
			UpdateMove ();
		}
	}
}
