/*
 * Controls a laser boss cube that drifts around its start point while its beam sweeps back and
 * forth between 45 degrees down-left and 45 degrees down-right. Each beat toggles the beam on or
 * off. Once the cube is damaged, beats fire bullets cloned from bulletTemplate instead. Movement
 * and rotation run in FixedUpdate, and Reset restores the start position, rotation and sweep side.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossCubeLaser : BossCube
{
	public GameObject bulletTemplate;
	public AudioSource shootSound;
	public GameObject laserBeamOutline;
	public GameObject laserBeam;
	public bool startSearchLeft;
	public float maxWide = 5.0f; // max x distance from middle the camera can see
	public float rotSpeed = 0.5f;
	public float speed;
	public float accel;
	
	List<BulletBossBullet> activeBullets = new List<BulletBossBullet> ();
	
	bool laserIsOn;
	bool searchLeft;
	
	Quaternion startRotation;
	Vector3 startPos;
	Vector3 targetPos;
	Vector3 currentVelocity;
	
	// Use this for initialization
	protected override void Start ()
	{
		if (bulletTemplate.active) {
			bulletTemplate.SetActive(false);
		}
		
		startPos = transform.position;
		startRotation = transform.rotation;
		
		targetPos = transform.position;
		currentVelocity = Vector3.zero;
		
		searchLeft = startSearchLeft;
		
		GetComponent<BeatListener>().onBeat += OnBeat;
		
		base.Start ();
	}
	
	/// <summary>
	/// Each time the object is enabled, the outline shows and the beam starts off.
	/// </summary>
	void OnEnable ()
	{
		laserBeamOutline.SetActive (true);
		laserBeam.SetActive (false);
	}
	
	public override void Reset ()
	{
		gameObject.SetActive (false);
		transform.position = startPos;
		transform.rotation = startRotation;
		currentVelocity = Vector3.zero;
		searchLeft = startSearchLeft;
		laserIsOn = false;
		
		base.Reset ();
	}
	
	public override void StartCube ()
	{
		base.StartCube();
		laserBeam.SetActive(false);
	}
	
	public override void LaserHit (Weapon laser)
	{
		// The first hit hides the outline until OnEnable shows it again.
		laserBeamOutline.SetActive (false);
		base.LaserHit(laser);
	}
	
	public void Shoot ()
	{
		if (gameObject.active && !IsFadingOut()) {
			shootSound.Play ();
			
			Vector3 shootDirection = -transform.up;
			Vector3 avatarDir = (Globals.player.transform.position - transform.position).normalized;
			// Aims 80% along the beam and 20% at the player. Facing straight down with the player
			// directly right gives (0.2, -0.8), about (0.24, -0.97) once normalized.
			shootDirection = (shootDirection * 0.8f + avatarDir * 0.2f).normalized;
			
			GameObject bulletObj = Instantiate (bulletTemplate);
			bulletObj.SetActive (true);
			bulletObj.transform.position = transform.position;
			bulletObj.GetComponent<BulletBossBullet> ().InitializeBullet (shootDirection);
			bulletObj.GetComponent<BulletBossBullet> ().bulletRemoved += BulletRemoved;
			activeBullets.Add (bulletObj.GetComponent<BulletBossBullet> ());
		}
	}
	
	void BulletRemoved (BulletBossBullet bullet)
	{
		activeBullets.Remove (bullet);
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
	
	void OnBeat ()
	{
		if (!gameObject.active || IsFadingOut ()) {
			return;
		}
		
		// Damage replaces beam toggling with shooting, and the beam stays in whatever state it was
		// in.
		if (IsDamaged ()) {
			Shoot ();
		} else
		if (laserIsOn) {
			laserBeam.SetActive (false);
			laserIsOn = false;
		} else {
			laserBeam.SetActive (true);
			laserIsOn = true;
		}
	}
	
	void UpdateMove ()
	{
		Vector3 toTarget = targetPos - transform.position;
		Vector3 direction = toTarget.normalized;
		Vector3 targetVelocity = direction * speed;
		
		Vector3 fromCurrentToTargetVelocity = targetVelocity - currentVelocity;
		float currentAccel = fromCurrentToTargetVelocity.magnitude;
		float deltaAccel = accel * Time.deltaTime;
		if (deltaAccel > currentAccel) {
			deltaAccel = currentAccel;
		}
		
		currentVelocity += fromCurrentToTargetVelocity.normalized * deltaAccel;
		
		// After arriving within 0.2 units, the cube picks a new wander point within 0.75 units of
		// startPos in both x and y.
		if (toTarget.magnitude < 0.2f) {
			targetPos = startPos + new Vector3 (Random.Range (-0.75f, 0.75f),
			                                    Random.Range (-0.75f, 0.75f), 
		                                        0.0f);
		}
		
		transform.position += currentVelocity * Time.deltaTime;
	}
	
	void UpdateRotation ()
	{
		// rotate the laser beam
		
		Vector3 aimPoint = transform.position;
		if (searchLeft) {
			aimPoint += new Vector3 (-1, -1, 0);
		} else {
			aimPoint += new Vector3 (1, -1, 0);
		}
		
		Vector3 toAimPoint = aimPoint - transform.position;
		// The offset to the aim point is always ±1 in x, so this clamp changes it only when
		// maxWide is below 1.
		if (toAimPoint.x < -maxWide) {
			toAimPoint.x = -maxWide;
		} else if (toAimPoint.x > maxWide) {
			toAimPoint.x = maxWide;
		}
		toAimPoint.z = 0.0f;
		
		Vector3 aimDir = toAimPoint.normalized;
		
		Vector3 dir = -transform.up;
		// angle is the chord distance between the current and wanted unit directions, not radians.
		// The tiny addition keeps the division below from dividing by zero.
		float angle = (dir - aimDir).magnitude;
		angle += 0.0000001f;
		
		// Reaching the aim direction flips the sweep to the other side.
		if (angle < 0.01f) {
			searchLeft = !searchLeft;
		}
		
		float turnSpeed = rotSpeed * Time.deltaTime;
		
		// Dividing by the distance makes each step cover about rotSpeed times deltaTime. Slerp
		// clamps the factor at 1, so the final step lands on aimDir.
		Vector3 correctDir = Vector3.Slerp (-transform.up, aimDir, turnSpeed / angle);
		
		// Adding 90 degrees to the atan2 angle makes -transform.up point along correctDir.
		transform.rotation =
			Quaternion.Euler (new Vector3 (0.0f, 0.0f, (Mathf.Atan2 (correctDir.y, correctDir.x) + 0.5f * Mathf.PI) * Mathf.Rad2Deg));
	}
	
	void FixedUpdate ()
	{
		if (IsFadingOut () && laserBeamOutline.active) {
			laserBeamOutline.SetActive (false);
		}
		UpdateMove ();
		UpdateRotation ();
		
		base.FixedUpdate();
	}
}
