/*
 * Runs a boss that reacts to laser hits by switching ceiling gravity, counting the hit and firing
 * bullets, and that patrols sideways between two markers between hits. LaserHit is the entry
 * point. It records the hit, schedules a zone toggle that Update applies 0.1 s later, raises
 * hasBeenHit for listeners and picks a bullet pattern from progressIndex. Each frame, Update calls
 * UpdateMove, where speed and vertical offset ramp back in from timeSinceHit and startUpTimer
 * after every hit. The player's death and respawn callbacks restore the walls, zone, bullets and
 * counters, so the fight restarts on the next hit.
 */
using System.Collections.Generic;
using UnityEngine;

public class GravityBoss : MonoBehaviour, IWeaponLaserReceiver {

	public GlobalFloatZoneFromPad zone;

	public GravityBossMeshLogic meshLogic;
	public WeaponLaser weapon;

	public Transform left;
	public Transform right;
	

	private Rigidbody2D rigidBody;
	private Vector3 startPos;

	//bullets:
	public AnimationCurve yMoveCurve;
	public AnimationCurve toCenterCurve;
	public GravityBossBulletCollection bulletCollection;
	/// <summary>
	/// Speed multipliers that FireBullets reads in pairs. Start fills six entries, so the even
	/// index plus one always stays in range.
	/// </summary>
	private float[] bulletSpeedScales;

	public GameObject arenaObj;

	private bool bossActive;

	public Killer myKiller;

	public Rigidbody2D extraHitTriggerBody;
	public GameObject wallToEnable;
	public GameObject extrawallToEnable;
	public List<GameObject> stuffToDisableAtFinished;
	public GameObject rightWall;

	public Transform menuRoom;
	public Transform menuRoomTarget;

	public CameraZone cameraZone;

	private MyCharacterController player;
	public float startMoveSign = 1f;

	/// <summary>
	/// True when the latest hit turned ceiling gravity on. It sets the vertical target in
	/// UpdateMove, the gravity sign of new bullets and which way the zone is switched.
	/// </summary>
	private bool ceilingGravityOn;

	public delegate void GravityBossEvent();
	public event GravityBossEvent hasBeenHit;
	public AudioSyncLayer bossLayer;
	public AudioSync bossCompletedSound;

	/// <summary>
	/// Delays the zone switch. Update applies it once toggleZoneTimer passes 0.1 s.
	/// </summary>
	private bool toggleZoneTimerActive;
	private float toggleZoneTimer;

	private bool bossFinished;

	// Use this for initialization
	void Start () {

		player = Globals.player.GetComponent<MyCharacterController>();
		player.Killed += OnKilled;
		player.Respawned += OnRespawned;

		moveSign = startMoveSign;
		rigidBody = GetComponent<Rigidbody2D> ();

		gravityMoveFrac = 1f;

		bulletSpeedScales = new float[6];
		bulletSpeedScales [0] = 1f;
		bulletSpeedScales [1] = 0.9f;
		bulletSpeedScales [2] = 0.95f;
		bulletSpeedScales [3] = 1.05f;
		bulletSpeedScales [4] = 1.02f;
		bulletSpeedScales [5] = .925f;

	}

	/// <summary>
	/// Acts only while a fight is running. It puts the boss back at startPos (taken on the first
	/// hit), turns ceiling gravity and the zone off, clears bullets and zeroes progressIndex, so
	/// the next LaserHit starts from phase one. timeSinceHit is set high so the after-hit ramp does
	/// not hold back movement.
	/// </summary>
	private void OnRespawned(){

		if (bossActive == false) {
			return;
		}

		extrawallToEnable.SetActive (false);
		wallToEnable.GetComponent<Collider2D>().enabled = true;
		extrawallToEnable.GetComponent<Collider2D>().enabled = true;

		transform.position = startPos;
		moveSign = startMoveSign;
		velocity = Vector3.zero;

		gravityMoveFrac = 1f;

		if (zone.IsActive ()) {
			zone.TurnOff (true);
		}
		ceilingGravityOn = false;

		bulletCollection.RemoveAllBullets ();

		toggleZoneTimerActive = false;

		weapon.DisableCeilingGravity ();

		progressIndex = 0;

		bossActive = false;

		startUpTimer = 0f;
		timeSinceHit = 10f;

		meshLogic.Reset ();

	}
	/// <summary>
	/// Turns the wall colliders off while the player is dead. OnRespawned turns them back on.
	/// </summary>
	private void OnKilled(){

		if (bossActive == false) {
			return;
		}

		wallToEnable.GetComponent<Collider2D>().enabled = false;
		extrawallToEnable.GetComponent<Collider2D>().enabled = false;

		weapon.DisableCeilingGravity ();
	}

	private float timeSinceHit = 100f;

	private float moveSign = 1f;

	private bool firstUpdate = true;

	public bool IsCeilingGravityOn(){
		return ceilingGravityOn;
	}

	private bool bossWasRotated;
	public void SetBossWasRotated(){
		bossWasRotated = true;
	}

	/// <summary>
	/// ceilingGravityOn is updated before hasBeenHit fires, so listeners calling IsCeilingGravityOn
	/// see the state this hit produced. A hit while the zone is on returns gravity to the floor. A
	/// hit while the zone is off moves gravity to the ceiling, unless twelve hits are already
	/// counted.
	/// </summary>
	public void LaserHit(Weapon laser){
		if (veryFirstHit == false) {
			startPos = transform.position;
			veryFirstHit = true;
		}

		bossActive = true;
		wallToEnable.SetActive (true);
		extrawallToEnable.SetActive (true);
		bossWasRotated = false;

		posWhenHit = transform.position;

		if (zone.IsON ()) {
			ceilingGravityOn = false;
			weapon.DisableCeilingGravity ();
			toggleZoneTimerActive = true;
			toggleZoneTimer = 0f;
		} else {
			if (progressIndex < 12){
				ceilingGravityOn = true;
				weapon.EnableCeilingGravity ();
				toggleZoneTimerActive = true;
				toggleZoneTimer = 0f;
			}

		}


		if (hasBeenHit != null) {
			hasBeenHit();
		}

		progressIndex += 1;

		meshLogic.BossHit (progressIndex);

		// Hits 4, 8 and 12 end a phase. Bullets freeze, and setting timeSinceHit to -0.4 keeps
		// acceleration at zero for 0.8 s, because wholeSmooth stays 0 until timeSinceHit reaches
		// 0.4. Hit 12 also finishes the weapon and turns the zone off.
		if (progressIndex == 4 || progressIndex == 8 || progressIndex == 12) {

			bulletCollection.FreezeBullets();

			timeSinceHit = -0.4f;

			if(progressIndex == 12){
				weapon.WeaponFinished();
				bossFinished = true;
				zone.TurnOff(true);
			}
		}else if(progressIndex != 12){

			// Other hits fire a volley. After hit 8, a second volley with the gravity sign flipped
			// follows, and the start of movement is delayed 0.6 s instead of 0.4 s.
			FireBullets(1f, 1f);
			if(progressIndex > 8)
				FireBullets(-1f, 1f);

			if(progressIndex <= 8)
				timeSinceHit = 0f;
			else
				timeSinceHit = -0.2f;

		}

		// Sideways speed drops to zero on every hit and builds up again through UpdateMove.
		velocity.x = 0f;
	}

	int progressIndex = 0;

	/// <summary>
	/// Bullets start at the boss with a gravity sign of -1 under ceiling gravity and 1 otherwise.
	/// Hits 5 to 7 fire one bullet, whose line sign flips on hit 6. All other hits fire two bullets
	/// with opposite line signs and consecutive speed scales. The index steps by 2 and wraps after
	/// six entries, so successive volleys use 1 and 0.9, then 0.95 and 1.05, then 1.02 and 0.925.
	/// </summary>
	private void FireBullets(float gravSignFlipper, float speedscale){
		
		bool charactersOppositeSide = false;
		float startGrav = 1f;
		
		if(progressIndex > 8)
			charactersOppositeSide = true;
		
		if (ceilingGravityOn)
			startGrav = -1f;
		

		
		if(progressIndex == 5 || progressIndex == 6 || progressIndex == 7){


				GravityBossBullet bullet = bulletCollection.GetNextInactiveBullet();
				bullet.transform.position = this.transform.position;
				float lineSign = 1f;
				
				if(progressIndex == 6)
					lineSign = -1f;
				
				bullet.InitializeBullet(
					startGrav,
					lineSign,
					bulletSpeedScales[bulletSpeedIndex] * speedscale,
					gravSignFlipper,
					charactersOppositeSide,
					true);

			
		}else{

				GravityBossBullet bullet = bulletCollection.GetNextInactiveBullet();
				bullet.transform.position = this.transform.position;
				
				bullet.InitializeBullet(
					startGrav,
					1f,
					bulletSpeedScales[bulletSpeedIndex] * speedscale,
					gravSignFlipper,
					charactersOppositeSide,
					false);

				
				
				bullet = bulletCollection.GetNextInactiveBullet();
				bullet.transform.position = this.transform.position;
				
				bullet.InitializeBullet(
					startGrav,
					-1f,
					bulletSpeedScales[bulletSpeedIndex+1] * speedscale,
					gravSignFlipper,
					charactersOppositeSide,
					false);
		}
		bulletSpeedIndex += 2;
		if(bulletSpeedIndex >= bulletSpeedScales.Length)
			bulletSpeedIndex = 0;
	}

	int bulletSpeedIndex = 0;


	Vector3 velocity;

	private float startUpTimer;

	private bool movePaused;
	public void PauseBossMovement(){
		movePaused = true;
	}

	public void ResumeBossMovement(){
		movePaused = false;
	}
	
	/// <summary>
	/// Returns early while the arena has paused movement during a room rotation.
	/// </summary>
	void UpdateMove () {

		if (movePaused)
			return;

		if (progressIndex >= 1)
			startUpTimer += Time.deltaTime;

		// Ramps from 0 to 1 over the first 3.25 s after the first hit and scales both acceleration
		// and per-frame displacement.
		float startupSmooth = Mathf.InverseLerp (0f, 3.25f, startUpTimer);

		timeSinceHit += Time.deltaTime;
		// Stays 0 until 0.4 s after a hit and reaches 1 at 1.45 s. For example, 0.925 s gives 0.5,
		// so acceleration fades back in after each hit.
		float wholeSmooth = Mathf.InverseLerp(.4f, 1.45f, timeSinceHit);

		float speed = 8.6f;
		Vector3 targetVelocity = Vector3.right * moveSign * speed;

		
		float accel = 15f;
		// velocity changes only during a fight, moving toward ±8.6 by at most 15 units per second
		// per second, scaled by both ramps.
		if(bossActive)
			velocity = Vector3.MoveTowards(velocity, targetVelocity, Time.deltaTime * startupSmooth * accel * wholeSmooth);

		float left_pos = left.transform.position.x;
		float right_pos = right.transform.position.x;

		// Before the fight, the turn-around points shrink to the middle fifth of the span between
		// the markers.
		if(bossActive == false){
			left_pos = Mathf.Lerp(left.transform.position.x, right.transform.position.x, 0.4f);
			right_pos = Mathf.Lerp(left.transform.position.x, right.transform.position.x, 0.6f);
		}

		// When the player is more than 11 units away, the boss heads toward the player instead of
		// following its patrol direction.
		if(Mathf.Abs(transform.position.x - player.transform.position.x) > 11f && bossActive){
			moveSign = -Mathf.Sign(transform.position.x - player.transform.position.x);
		}

		if(moveSign > 0f){
			if(transform.position.x > right_pos){
				moveSign = -1f;
			}
		}else if(moveSign < 0f){
			if(transform.position.x < left_pos){
				moveSign = 1f;
			}
		}
		
		
		


		// gravityMoveFrac moves toward -1 under ceiling gravity and toward 1 otherwise, at 1.2 per
		// second, with its rate held at zero until 0.25 s after a hit. The curve input is remapped
		// from -1..1 to 0..1 and the result doubled, so a value of 0 samples yMoveCurve at 0.5.
		float grav_wholeSmooth = Mathf.InverseLerp(.25f, 1.25f, timeSinceHit);
		if (ceilingGravityOn) {
			gravityMoveFrac = Mathf.MoveTowards(gravityMoveFrac, -1f, Time.deltaTime * startupSmooth * 1.2f * grav_wholeSmooth);
		} else {
			gravityMoveFrac = Mathf.MoveTowards(gravityMoveFrac, 1f, Time.deltaTime * startupSmooth * 1.2f * grav_wholeSmooth);
		}

		float upDownMove = yMoveCurve.Evaluate (Mathf.InverseLerp (-1f, 1f, gravityMoveFrac)) *2f;
		
		// After a room rotation, the offset keeps only the sign that matches the current gravity
		// and fades in between 0.5 s and 2 s after the hit.
		if (bossWasRotated) {
			
			float rot_wasSmooth = Mathf.InverseLerp(.5f, 2f, timeSinceHit);

			if (ceilingGravityOn == false) {
				upDownMove = Mathf.Max (0f, upDownMove) * rot_wasSmooth;
			} else {
				upDownMove = Mathf.Min (0f, upDownMove) * rot_wasSmooth;
			}
		}

		// On hits 3, 7 and 11, the boss is pulled from where it was hit to the midpoint between
		// the markers along toCenterCurve, sampled at (timeSinceHit - 0.9) * 0.4. This replaces
		// velocity movement.
		if (progressIndex == 3 || progressIndex == 7 || progressIndex == 11) {

			float toCenterCurveTime = toCenterCurve.Evaluate((timeSinceHit - .9f) * .4f);
			transform.position = Vector3.Lerp(posWhenHit, Vector3.Lerp(left.transform.position, right.transform.position, 0.5f), toCenterCurveTime);

			extraHitTriggerBody.MovePosition(rigidBody.transform.position);
		} else {

			// Position is written directly. y is the left marker's height plus the gravity offset.
			transform.position = new Vector2 (transform.position.x + velocity.x * Time.deltaTime * startupSmooth, left.position.y + upDownMove + velocity.y * Time.deltaTime * startupSmooth);
			// The extra hit trigger is led ahead of the boss by 0.05 s worth of velocity.
			extraHitTriggerBody.MovePosition(rigidBody.transform.position + velocity * 0.05f);
		}
	}
	private float gravityMoveFrac = 1f;

	private bool veryFirstHit;

	private Vector3 posWhenHit;
	

	/// <summary>
	/// Hides both walls on the first physics step. LaserHit shows them again.
	/// </summary>
	void FixedUpdate(){
		if (firstUpdate) {

			wallToEnable.SetActive (false);
			extrawallToEnable.SetActive (false);

			firstUpdate = false;
		}
	}

	private bool timerBulletsActive;
	private float timerBullets;

	void Update () {

		// Runs once after the final hit. It waits until the player is grounded, then recolours the
		// player and lifts the camera zone 100 units.
		if (playerColored == false && bossFinished && player.IsOnGround()) {

			player.visualPlayer.SetColor (Color.white, 1f);

			cameraZone.transform.position += Vector3.up * 100f;
			
			playerColored = true;
		}

		if (toggleZoneTimerActive) {
			toggleZoneTimer += Time.deltaTime;
			if(toggleZoneTimer > 0.10f){
				if(ceilingGravityOn)
					zone.TurnOn(true);
				else
					zone.TurnOff(true);

				toggleZoneTimerActive = false;
			}
		}

		if (timerBulletsActive) {
			timerBullets += Time.deltaTime;
			if(timerBullets > 1.1f){
				timerBulletsActive = false;
				FireBullets(1f, 1f);
				
				if(progressIndex > 8)
					FireBullets(-1f, 1f);
			}
		}

		UpdateMove ();
	}


	private bool playerColored;
}
