/*
 * Moves a boss cube back and forth between leftPos and rightPos in FixedUpdate. On each beat it
 * fires one straight-down bullet cloned from bulletTemplate. The clones are tracked so that Reset
 * and BossFightEnded can destroy any still in flight.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossCubeBulletPan : BossCube
{
	public GameObject bulletTemplate;
	public bool startMoveRight;
	public float speed;
	public float accel;
	public GameObject leftPos;
	public GameObject rightPos;
	public AudioSource shootSound;
	
	List<BulletBossBullet> activeBullets = new List<BulletBossBullet> ();
	
	Vector3 target;
	Vector3 currentVelocity;
	bool movingRight;
	/// <summary>
	/// Starts at 0 and is only ever decreased here, so OnBeat shoots on every beat.
	/// </summary>
	float shootingDelay;
	
	// Use this for initialization
	void Start ()
	{
		// The template stays inactive in the scene, and clones inherit that state, which is why
		// Shoot activates each one.
		if (bulletTemplate.active) {
			bulletTemplate.SetActive(false);
		}
		if (GetComponent<BeatListener>()) {
			GetComponent<BeatListener>().onBeat += OnBeat;
		}
		
		Init();
		
		base.Start();
	}
	
	/// <summary>
	/// Restores the starting direction and the first target; both Start and Reset use it.
	/// </summary>
	void Init()
	{
		movingRight = startMoveRight;
		if (startMoveRight) {
			target = rightPos.transform.position;
		}
		else {
			target = leftPos.transform.position;
		}
	}
	
	public override void Reset ()
	{
		Init();
		currentVelocity = Vector3.zero;
		gameObject.SetActive (false);
		
		foreach (BulletBossBullet bossBullet in activeBullets) {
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
	}
	
	void OnBeat ()
	{
		if (shootingDelay <= 0) {
			Shoot ();
		}
	}
	
	public override void StartCube ()
	{
		gameObject.SetActive (true);
		// A cube whose listener includes beat id 0 shoots as soon as it appears.
		if (GetComponent<BeatListener>().beatIds.Contains(0)) {
			Shoot ();
		}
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
		
		// Within 0.5 units of the target the direction flips, and the new target sits at the other
		// end, shifted in y by -1 to 0.5.
		if (toTarget.magnitude < 0.5f) {
			movingRight = !movingRight;
			if (movingRight) {
				target = rightPos.transform.position + new Vector3 (0, Random.Range (-1, 0.5f), 0);
			}
			else {
				target = leftPos.transform.position + new Vector3 (0, Random.Range (-1, 0.5f), 0);
			}
		}
		
		transform.position += currentVelocity * Time.deltaTime;
	}
	
	void FixedUpdate ()
	{
		UpdateMove ();
		shootingDelay -= Time.deltaTime;
		
		base.FixedUpdate();
	}
	
	public void Shoot ()
	{
		if (gameObject.active && !IsFadingOut()) {
			shootSound.Play ();
			GameObject bulletObj = Instantiate (bulletTemplate);
			bulletObj.SetActive (true);
			bulletObj.transform.position = transform.position;
			bulletObj.GetComponent<BulletBossBullet> ().InitializeBullet (new Vector3 (0, -1, 0).normalized);
			bulletObj.GetComponent<BulletBossBullet> ().bulletRemoved += BulletRemoved;
			activeBullets.Add (bulletObj.GetComponent<BulletBossBullet> ());
		}
	}
	
	void BulletRemoved (BulletBossBullet bullet)
	{
		activeBullets.Remove (bullet);
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
