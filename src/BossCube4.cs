/*
 * Drives a two-phase boss cube. Before Evolve it wanders near its start point and fires two
 * diagonal bullets on each beat of its own BeatListener. After Evolve it spins while swinging
 * between two boundaries, drops bombs toward the player, detonates every pending bomb on a second
 * listener's beat and retargets on a third's. Bullets and bombs come from the shared
 * BulletCollection pool and are tracked in lists, so Reset and BossFightEnded can destroy whatever
 * is still out. The cube is placed only when previousBossGfx raises transformFinished.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossCube4 : BossCube
{
	/// <summary>
	/// When assigned, its transformFinished event calls StartCube, which places the cube at
	/// startPosTransform.
	/// </summary>
	public BossGfx previousBossGfx;
	public Transform startPosTransform;
	/// <summary>
	/// The evolved phase moves between these two x positions, and each target is jittered by up to
	/// 2.5 units either way.
	/// </summary>
	public Transform leftEvolvedBoundary;
	public Transform rightEvolvedBoundary;
	/// <summary>
	/// Bombs fire on this listener's beats, explosions on explodeListener's and retargeting on
	/// moveListener's; the BeatListener on this object drives the normal-phase Shoot.
	/// </summary>
	public BeatListener evolvedShootBeatListener;
	public BeatListener explodeListener;
	public BeatListener moveListener;
	public AudioSource evolvedShootSound;
	
	public float speed;
	public float accel;
	public AudioSource shootSound;
	public bool sprayShotWhenDamaged = true;	
	
	public delegate void Cube4Event(BossCube4 cube);
	/// <summary>
	/// Raised after the base handling of every laser hit taken before evolving.
	/// </summary>
	public event Cube4Event finalCubeHit;
	/// <summary>
	/// Raised by Evolve; BossCube4CollisionHelper listens to it and starts following the cube that
	/// evolved.
	/// </summary>
	public event Cube4Event evolvedEvent;
	
	/// <summary>
	/// Pooled bullets still in flight. Each one removes itself through BulletRemoved, so an entry
	/// may already be destroyed, which is why the cleanup loops check it before use.
	/// </summary>
	List<BulletBossBullet> activeBullets = new List<BulletBossBullet>();
	/// <summary>
	/// Bombs have no removal callback and leave this list only through ExplodeBombs, Reset or
	/// BossFightEnded.
	/// </summary>
	List<BulletBomb> bombs = new List<BulletBomb>();
	
	public BulletCollection bulletCollection;
	
	Vector3 target;
	Vector3 currentVelocity;
	Vector3 startPosition;
	/// <summary>
	/// Captured in Start and restored by Reset; it is also the full size that the damage shrink in
	/// Update scales down from.
	/// </summary>
	Vector3 startLocalScale;
	
	// has to be hit once before the evovled thing works correctly
	private bool evolvedIsHit;
	private bool evolved;
	private float evolvedTimer;
	/// <summary>
	/// Runs from 0 to 1 after the absorbed evolved hit and drives the fade to black in
	/// UpdateDamaged.
	/// </summary>
	private float evolvedDamageTimer;
	
	
	// Use this for initialization
	void Start ()
	{
		if (previousBossGfx) {
			previousBossGfx.transformFinished += StartCube;
		}
		
		GetComponent<BeatListener>().onBeat += Shoot;
		evolvedShootBeatListener.onBeat += EvolvedShoot;
		explodeListener.onBeat += ExplodeBombs;
		moveListener.onBeat += EvolvedMove;
		
		startLocalScale = transform.localScale;

		base.Start();
	}
	
	public Vector3 GetCurrentVelocity()
	{
		return currentVelocity;
	}
	
	/// <summary>
	/// In the evolved phase the first hit only sets evolvedIsHit, sends the hit event and sprays
	/// six bullets; only later hits reach the base. Before evolving, every hit goes to the base and
	/// then raises finalCubeHit.
	/// </summary>
	public override void LaserHit (Weapon laser)
	{
		if (evolved) {
			if(evolvedIsHit)
				base.LaserHit(laser);
			else
			{
				evolvedIsHit = true;
				SendHitEvent();
				SpawnEvolvedHitBullets();
			}
		}
		else {
			base.LaserHit(laser);
			if (finalCubeHit != null) {
				finalCubeHit(this);
			}
		}
	}
	
	/// <summary>
	/// Spawns six pooled bullets at the cube: down-left, down, down-right, up-left, up and
	/// up-right. The diagonals normalize to about (±0.707, ±0.707, 0).
	/// </summary>
	void SpawnEvolvedHitBullets()
	{
		GameObject bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1, -1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(0, -1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1, -1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1, 1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(0, 1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1, 1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
	}
	
	/// <summary>
	/// Flattening z keeps the cube on the z = 0 plane used by the normal-phase wander targets.
	/// Setting target to the new position makes the cube start at rest there.
	/// </summary>
	void StartCube()
	{
		Vector3 flatStartPos = startPosTransform.position;
		flatStartPos.z = 0.0f;
		startPosition = flatStartPos;
		
		transform.position = flatStartPos;
		target = transform.position;
		
		base.StartCube ();
	}
	
	/// <summary>
	/// The target is chosen before evolved is set, so the cube heads straight for the farther
	/// boundary. evolvedEvent is invoked directly, so Evolve expects at least one subscriber.
	/// </summary>
	public void Evolve()
	{
		SetEvolvedMoveTarget(1.0f);
		evolved = true;
		evolvedTimer = 0.0f;
		evolvedEvent(this);
	}
	
	void Enable()
	{
	}
	
	/// <summary>
	/// Returns the cube to its pre-fight state: inactive and unevolved, at startPosition, with its
	/// original scale and rotation and a white colour. Every tracked bullet and bomb is destroyed
	/// before the lists are emptied.
	/// </summary>
	public override void Reset()
	{
		transform.position = startPosition;
		transform.localScale = startLocalScale;
		currentVelocity = Vector3.zero;
		gameObject.SetActive(false);
		evolved = false;
		evolvedTimer = 0.0f;
		evolvedIsHit = false;
		evolvedDamageTimer = 0.0f;
		uniqueMaterial.color = Color.white;
		currentVelocity = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		for (int i = 0; i < activeBullets.Count; ++i) {
			BulletBossBullet bossBullet = activeBullets[i];
			if (bossBullet) {
				bossBullet.DestroyBullet();
			}
		}
		for (int i = 0; i < bombs.Count; ++i) {
			BulletBomb bomb = bombs[i];
			bomb.DestroyBullet();
		}
		
		activeBullets.Clear();
		bombs.Clear();
		
		base.Reset();
	}
	
	public override void BossFightEnded ()
	{
		foreach (BulletBossBullet bossBullet in activeBullets) {
			if (bossBullet) {
				bossBullet.DestroyBullet();
			}
		}
		foreach (BulletBomb bomb in bombs) {
			bomb.DestroyBullet();
		}
		
		activeBullets.Clear();
		bombs.Clear();
		
		base.BossFightEnded();
	}
	
	/// <summary>
	/// On each moveListener beat while evolved, the cube heads for whichever boundary is farther
	/// away, so it keeps crossing the arena.
	/// </summary>
	void EvolvedMove()
	{
		if (evolved) {
			SetEvolvedMoveTarget(1.0f);
		}
	}
	
	
	/// <summary>
	/// Does nothing while the object is inactive, fading or not started, or while the player is
	/// dead, so pending bombs wait for a later beat. Otherwise, and only when evolved, every bomb
	/// explodes and is returned before the list is cleared.
	/// </summary>
	void ExplodeBombs ()
	{
		if (!gameObject.active || IsFadingOut () || !IsStarted() || Globals.player.GetComponent<MyCharacterController> ().IsDead ()) {
			return;
		}
		if (evolved) {
			shootSound.Play();
			foreach (BulletBomb bomb in bombs) {
				bomb.Explode ();
				bomb.DestroyBullet ();
			}
			bombs.Clear ();
		}
	}
	
	public void EvolvedShoot()
	{
		if (!gameObject.active || IsFadingOut () || !IsStarted()) {
			return;
		}
		if (IsDamaged ()) {
			return;
		}
		if (!evolved)
			return;
		evolvedShootSound.Play();
		Vector3 toAvatar = Globals.player.transform.position - transform.position;
		// The direction is halfway between straight down and the player. With the player directly
		// to the right it is (0.5, -0.5, 0), which is passed on unnormalized.
		Vector3 bombDirection = Vector3.Lerp(new Vector3 (0, -1, 0), toAvatar.normalized, 0.5f);
		
		GameObject bulletObj = bulletCollection.GetNextInactiveBomb().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBomb> ().InitializeBomb (bombDirection, this);
		bombs.Add (bulletObj.GetComponent<BulletBomb> ());
	}
	
	public void Shoot ()
	{
		if (!gameObject.active || IsFadingOut () || !IsStarted()) {
			return;
		}
		if (IsDamaged ()) {
			return;
		}
		if (evolved)
			return;
		
		shootSound.Play ();

		GameObject bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(-1, -1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
		
		bulletObj = bulletCollection.GetNextInactiveBullet().gameObject;
		bulletObj.transform.position = transform.position;
		bulletObj.GetComponent<BulletBossBullet>().InitializeBullet(new Vector3(1, -1, 0).normalized);
		bulletObj.GetComponent<BulletBossBullet>().bulletRemoved += BulletRemoved;
		activeBullets.Add(bulletObj.GetComponent<BulletBossBullet>());
	}
	
	void BulletRemoved (BulletBossBullet bullet)
	{
		activeBullets.Remove (bullet);
	}
	
	/// <summary>
	/// Lets other code register a bullet so that Reset and BossFightEnded destroy it too; no
	/// removal callback is attached here.
	/// </summary>
	public void AddBullet (BulletBossBullet bullet)
	{
		activeBullets.Add (bullet);
	}
	
	/// <summary>
	/// A non-negative sign picks the boundary farther from the cube and a negative sign the nearer
	/// one; ties go to the left. Example: with the cube at x 1, left at -4 and right at 4, the
	/// distances are 5 and 3, so sign 1 targets x -4 plus jitter.
	/// </summary>
	void SetEvolvedMoveTarget (float sign)
	{
		float distFromLeft = Mathf.Abs (transform.position.x - leftEvolvedBoundary.position.x);
		float distFromRight = Mathf.Abs (transform.position.x - rightEvolvedBoundary.position.x);
		if (sign < 0.0f) {
			if (distFromLeft > distFromRight) {
				target = rightEvolvedBoundary.position + new Vector3 (UnityEngine.Random.Range (-2.5f, 2.5f), 0, 0);
				} else {
				target = leftEvolvedBoundary.position + new Vector3 (UnityEngine.Random.Range (-2.5f, 2.5f), 0, 0);
			}
		} else {
			if (distFromLeft < distFromRight) {
				target = rightEvolvedBoundary.position + new Vector3 (UnityEngine.Random.Range (-2.5f, 2.5f), 0, 0);
				} else {
				target = leftEvolvedBoundary.position + new Vector3 (UnityEngine.Random.Range (-2.5f, 2.5f), 0, 0);
			}
		}
	}
	
	void UpdateMove ()
	{
		Vector3 toTarget = target - transform.position;
		float maxSpeed = speed;
		
		if (evolved) {
			evolvedTimer += Time.deltaTime;
			float distToTarget = toTarget.magnitude;
			// When evolved, the cap is 85% of the way from speed to a distance-based speed that
			// maps 0 to 10 units onto 0.1 to 8. With speed 4 the cap is 7.4 at a distance of 10 or
			// more, about 4.04 at 5 and about 0.69 at 0.
			maxSpeed = Mathf.Lerp (maxSpeed, 
			                       Mathf.Lerp (0.1f, 8.0f, Mathf.InverseLerp (0.0f, 10.0f, toTarget.magnitude)),
			                       0.85f);
		}
		
		Vector3 targetVelocity = toTarget.normalized * maxSpeed;
		Vector3 fromCurrentToTargetVelocity = targetVelocity - currentVelocity;
		float currentAccel = fromCurrentToTargetVelocity.magnitude;
		float deltaAccel = accel;
		if(evolved)
			deltaAccel = 15.0f;
		// The velocity change per frame is limited to deltaAccel times deltaTime and never exceeds
		// the gap to the target velocity, so the velocity settles on it without overshooting.
		float appliedAccel = deltaAccel * Time.deltaTime;
		if (appliedAccel > currentAccel) {
			appliedAccel = currentAccel;
		}
		
		currentVelocity += fromCurrentToTargetVelocity.normalized * appliedAccel;
		
		// Only the normal phase picks a new wander point on arrival: within 0.5 either side of
		// startPosition in x, and from 0.5 below to 0.25 above it in y. Evolved targets change
		// only on beats.
		if (toTarget.magnitude < 0.4f && !evolved) {
			this.target = new Vector3 (Random.Range (startPosition.x - 0.5f, startPosition.x + 0.5f),
			                           Random.Range (startPosition.y - 0.5f, startPosition.y + 0.25f), 
			                           0.0f);
		}
		
		transform.position += currentVelocity * Time.deltaTime;
		if (evolved) {
			transform.Rotate (new Vector3 (0, 0, 180) * Time.deltaTime);
		}
	}
	
	void UpdateDamaged ()
	{
		// The timer rises by one per second and stops at 1. Doubling it in the lerp makes the
		// colour fully black after half a second, since Color.Lerp clamps its factor.
		evolvedDamageTimer = Mathf.Min (1.0f, evolvedDamageTimer + Time.deltaTime * 1.0f);
		uniqueMaterial.color = Color.Lerp (Color.white, Color.black, evolvedDamageTimer*2.0f);
		
		if (evolvedDamageTimer >= 1.0f) {
			evolvedDamageTimer = 1.0f;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		// The fade runs only after the absorbed evolved hit, and only while the base does not
		// report the cube as damaged.
		if (evolvedIsHit && !IsDamaged())
		{
			UpdateDamaged();
		}
		if (!isStarted) {
			gameObject.SetActive (false);
		} else {
			if (IsDamaged ()) {
				Vector3 newScale = startLocalScale;
				// The cube shrinks to almost nothing as damageTimer goes from 0 to about 0.167,
				// while z keeps its original scale.
				newScale.x = Mathf.Lerp (startLocalScale.x, 0.00001f, damageTimer * 6.0f);
				newScale.y = Mathf.Lerp (startLocalScale.y, 0.00001f, damageTimer * 6.0f);
				transform.localScale = newScale;
			}
			UpdateMove ();
		}
	}
}
