/*
 * Stages the room changes of the gravity boss fight. Each boss hasBeenHit event reaches OnHit,
 * which counts only hits that leave ceiling gravity off. On the second, fourth and sixth of these,
 * it starts a room rotation, arms rotation killers and a smaller bullet arena, or hands over to
 * the ending. Update drives the timed animations: a short background scale-up on a ceiling-gravity
 * hit before the first counted hit, and UpdateRoomRotation, which pauses the boss, squashes and
 * turns roomRotater, then sets each stage's end state. Two beat listeners toggle the floor holes
 * once the outlines show, and OnRespawn returns everything to the pre-fight state.
 */
using UnityEngine;

public class GravityBossArena : MonoBehaviour {

	public GravityBoss boss;
	public BossColorSystemBoss4 bossColorsystem;

	public Transform roomRotater;
	public Transform playerTransformTarget;
	public AnimationCurve rotCurve;
	public AnimationCurve bgScaleCurve;

	public GravityBossKillerFloor hole1;
	public GravityBossKillerFloor hole2;
	public GravityBossKillerFloor hole3;

	public Renderer outline1;
	public Renderer outline2;
	public Renderer outline3;

	public Transform targetOutline1;
	public Transform targetOutline2;
	public Transform targetOutline3;

	private Vector3 targetOutlineStartLocalPos1;
	private Vector3 targetOutlineStartLocalPos2;
	private Vector3 targetOutlineStartLocalPos3;

	public Transform killerWhenRot1;
	public Transform killerWhenRot2;
	public Transform killerWhenRot3;

	public BeatListener holesBeat1;
	public BeatListener holesBeat2;

	public GameObject finalWall1;
	public GameObject finalWall2;

	public Transform backGroundVisuals1;
	public Transform backGroundVisuals2;
	public Transform backGroundVisuals3;

	public Collider2D topCollider;

	public GravityBossEnding ending;
	public GameObject weapon;

	public Collider2D topCollNONRot;

	public Transform bulletsArenaLeft;
	public Transform bulletsArenaRight;

	private Vector3 bulletsArenaLeft_startPos;
	private Vector3 bulletsArenaRight_startPos;

	public Transform smaller_bulletsArenaLeft;
	public Transform smaller_bulletsArenaRight;

	private MyCharacterController player;

	private int progressIndex;

	// Use this for initialization
	void Start () {

		boss.hasBeenHit += OnHit;

		player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawn;

		// Initial bullet arena bounds. OnHit recaptures them on the first hit, and OnRespawn moves
		// the bounds back to them.
		bulletsArenaLeft_startPos = bulletsArenaLeft.position;
		bulletsArenaRight_startPos = bulletsArenaRight.position;

		outline1.enabled = false;
		outline2.enabled = false;
		outline3.enabled = false;

		holesBeat1.onBeat += OnBeat;
		holesBeat2.onBeat += OnBeat2;

		targetOutlineStartLocalPos1 = targetOutline1.localPosition;
		targetOutlineStartLocalPos2 = targetOutline2.localPosition;
		targetOutlineStartLocalPos3 = targetOutline3.localPosition;

		// The top collider starts 42 wide. OnHit widens it to 90, and OnRespawn narrows it again.
		topCollider.transform.localScale = new Vector3 (42, 31f, 5f);

		// The Killer and Renderer of each rotation killer's first child are cached here, because
		// stage 4 and OnRespawn toggle them.
		killerComponentWhenRot1 = killerWhenRot1.GetChild (0).GetComponent<Killer> ();
		killerComponentWhenRot2 = killerWhenRot2.GetChild (0).GetComponent<Killer> ();
		killerComponentWhenRot3 = killerWhenRot3.GetChild (0).GetComponent<Killer> ();

		killerWhenRot1_renderer = killerWhenRot1.GetChild (0).GetComponent<Renderer> ();
		killerWhenRot2_renderer = killerWhenRot2.GetChild (0).GetComponent<Renderer> ();
		killerWhenRot3_renderer = killerWhenRot3.GetChild (0).GetComponent<Renderer> ();

		killerComponentWhenRot1.SetKillerEnabled (false);
		killerComponentWhenRot2.SetKillerEnabled (false);
		killerComponentWhenRot3.SetKillerEnabled (false);

		killerWhenRot3_child0 = killerWhenRot3.GetChild (0);
		outline3_child0_renderer = outline3.transform.GetChild (0).GetComponent<Renderer> ();
	}

	public Collider2D preActiveCube;



	private bool firstBeat2 = true;
	/// <summary>
	/// Hides the first transformation killer on every beat. Once the outlines have been visible for
	/// 0.1 s and at least two hits are counted, it flips hole1 between on and off with each beat.
	/// </summary>
	void OnBeat(){

		firstTransformationKiller.enabled = false;

		if (outline1EnabledTime < 0.1f)
			return;


		if (outline1.enabled && progressIndex >= 2) {
			if(hole1.IsActive())
				hole1.DisableFloor();
			else
				hole1.EnableFloor(true);
		}
		
	}

	/// <summary>
	/// Switches hole2 and hole3 together, keyed on hole2's state, so the pair stays in step. Unlike
	/// OnBeat, it hides the transformation killer only after the 0.1 s guard.
	/// </summary>
	void OnBeat2(){

		if (outline1EnabledTime < 0.1f)
			return;
		
		firstTransformationKiller.enabled = false;

		if (outline1.enabled && progressIndex >= 2) {
			if(!hole2.IsActive()){
				hole2.EnableFloor(true);
				hole3.EnableFloor(true);
			}else{
				hole2.DisableFloor();
				hole3.DisableFloor();
			}
		}

	}

	/// <summary>
	/// Restores every value the stages change, using the start values of each animation: a 6.5
	/// killer width, unit room scale, a 42-wide top collider and the solid/trigger collider pair.
	/// The next fight then replays from stage 0. hitFirstTime is not cleared, so the bullet arena
	/// returns to the bounds captured on the first hit.
	/// </summary>
	void OnRespawn(){
		firstBeat2 = true;

		roomRotater.localRotation = Quaternion.identity;

		firstTransformationKiller.enabled = false;

		progressIndex = 0;

		hole1.Reset ();
		hole2.Reset ();
		hole3.Reset ();

		outline1.enabled = false;
		outline2.enabled = false;
		outline3.enabled = false;

		targetOutline1.localPosition = targetOutlineStartLocalPos1;
		targetOutline2.localPosition = targetOutlineStartLocalPos2;
		targetOutline3.localPosition = targetOutlineStartLocalPos3;

		killerWhenRot1_renderer.enabled = false;
		killerWhenRot2_renderer.enabled = false;
		killerWhenRot3_renderer.enabled = false;

		enableHole1TimerActive = false;
		enableHole1Timer = 0f;

		finalWall1.SetActive (false);
		finalWall2.SetActive (false);

		introScaleUpActive = false;
		introScaleTimer = 0f;
		killerWhenRot3_child0.localScale = new Vector3 (6.5f, 1f, 10f);

		outline3_child0_renderer.enabled = false;

		roomRotater.localScale = new Vector3 (1f, 1f, 1f);

		topCollider.isTrigger = false;
		topCollNONRot.isTrigger = true;

		player.SetMovementSpeedScale (1f);

		dampingActive = false;

		topCollider.transform.localScale = new Vector3 (42, 31f, 5f);
		outline1EnabledTime = 0f;

		bulletsArenaLeft.position = bulletsArenaLeft_startPos;
		bulletsArenaRight.position = bulletsArenaRight_startPos;

		roomRotateActive = false;
		preActiveCube.isTrigger = false;

		killerComponentWhenRot1.SetKillerEnabled (false);
		killerComponentWhenRot2.SetKillerEnabled (false);
		killerComponentWhenRot3.SetKillerEnabled (false);

		rotationKillersEnabled = false;
	}
	private bool hitFirstTime;
	void OnHit(){

		// The first hit recaptures the bullet arena bounds, replacing those taken in Start.
		if (hitFirstTime == false) {
			hitFirstTime = true;
			bulletsArenaLeft_startPos = bulletsArenaLeft.position;
			bulletsArenaRight_startPos = bulletsArenaRight.position;
		}
		
		preActiveCube.isTrigger = true;

		if (topCollider.transform.localScale.x < 90f) {
			topCollider.transform.localScale = new Vector3 (90f, 31f, 5f);
		}

		// boss.LaserHit updates ceiling gravity before raising this event, so this check sees the
		// state the current hit produced. Ceiling-gravity hits never advance progressIndex. Only
		// those landing before the first counted hit restore the bounds, start the background
		// scale-up and change colour.
		if (boss.IsCeilingGravityOn ()) {
			if (progressIndex == 0) {
			
				bulletsArenaLeft.position = bulletsArenaLeft_startPos;
				bulletsArenaRight.position = bulletsArenaRight_startPos;

				introScaleUpActive = true;
				bossColorsystem.ChangeColor ();

			}
			
		} else {

			// Counts hits that leave ceiling gravity off. Stages 2, 4 and 6 below key on this
			// count.
			progressIndex += 1;

			// Stage 2 squashes the room without rotating it. UpdateRoomRotation then shows the
			// outlines and enables hole1, which unlocks the beat toggles.
			if(progressIndex == 2){
				StartRoomRotation();
				bossColorsystem.ChangeColor ();
				boss.SetBossWasRotated ();

				firstTransformationKiller.enabled = true;
			}
			
			// Stage 4 hides the outlines and holes, shows the rotation killers that
			// UpdateRoomRotation arms partway through, rotates the room and moves the bullet arena
			// bounds to the smaller markers.
			if(progressIndex == 4){
				outline1.enabled = false;
				outline2.enabled = false;
				outline3.enabled = false;
				
				killerWhenRot1_renderer.enabled = true;
				killerWhenRot2_renderer.enabled = true;
				killerWhenRot3_renderer.enabled = true;
				
				hole1.DisableFloor();
				hole2.DisableFloor();
				hole3.DisableFloor();

				StartRoomRotation();
				bossColorsystem.ChangeColor ();
				boss.SetBossWasRotated ();

				bulletsArenaLeft.position = smaller_bulletsArenaLeft.position;
				bulletsArenaRight.position = smaller_bulletsArenaRight.position;

			}
			
			// Stage 6 ends the fight. Disabling this component and the boss stops both of their
			// Update loops.
			if (progressIndex == 6) {

				ending.StartEnding ();
				
				this.enabled = false;
				boss.enabled = false;
				
				weapon.GetComponent<WeaponLaser>().WeaponFinished();
				
				player.visualPlayer.SetColor(Color.white, 1f);
				player.ResetVisualRot();
			}
		}
	}

	private bool dampingActive;

	private Vector3 bossPosStart;

	/// <summary>
	/// roomRotTimer restarts at zero, and the boss stays paused until UpdateRoomRotation passes
	/// 0.9. On stage 4, the player is forced to hold their current x until the timer passes 0.1,
	/// and airborne speed damping is turned on.
	/// </summary>
	void StartRoomRotation(){
		roomRotateActive = true;
		roomRotTimer = - 0f;

		playerTransformTarget.position = Globals.player.transform.position;
		bossPosStart = boss.transform.position;

		boss.PauseBossMovement ();

		if (progressIndex == 4) {
			player.ForceMoveTo(Globals.player.transform.position.x);
			dampingActive = true;
		}
			
	}

	private float introScaleTimer;
	private bool introScaleUpActive;
	private void UpdateIntroScaleBGUp(){
		introScaleTimer += Time.deltaTime;
		// Background height grows from 0.8 to 1 over 0.25 s. For example, 0.125 s gives t = 0.5
		// and a y scale of 0.9.
		float t = Mathf.InverseLerp (0f, 0.25f, introScaleTimer);

		Vector3 scale = new Vector3 (1f, 0.8f + 0.2f * t, 1f);
			
		backGroundVisuals1.transform.localScale = scale;
		backGroundVisuals2.transform.localScale = scale;
		backGroundVisuals3.transform.localScale = scale;
			
			if(t >= 1f){
				introScaleUpActive = false;
			}
	}

	private bool roomRotateActive;
	private float roomRotTimer;
	private bool rotationKillersEnabled;

	void UpdateRoomRotation() {


		// The timer runs at 0.9 times real time, so the rotation ends at 2.2 after about 2.44 s.
		roomRotTimer += Time.deltaTime*0.9f;

		float timer_bgScale = Mathf.InverseLerp (0f, 1.2f, roomRotTimer);
		timer_bgScale = bgScaleCurve.Evaluate (timer_bgScale);

		Vector3 scale = new Vector3 (1f, 1f + timer_bgScale, 1f);
		backGroundVisuals1.transform.localScale = scale;
		backGroundVisuals2.transform.localScale = scale;
		backGroundVisuals3.transform.localScale = scale;
		if (roomRotTimer > 0.9f) {
			boss.ResumeBossMovement();
		}
		// squash rises from 0 to 1 over the first 0.4, holds at 1, then falls back to 0. It falls
		// between 1.41 and 1.87 on stage 4, and between 1.55 and 2.12 otherwise. For example, 1.64
		// on stage 4 gives 0.5 before rotCurve is applied.
		float squash = 0f;
		if (roomRotTimer < 0.4f) {
			squash = Mathf.InverseLerp (0f, 0.4f, roomRotTimer);
		} else {
			if(progressIndex == 4)
			squash = Mathf.InverseLerp (1.87f, 1.41f, roomRotTimer);
			else
			squash = Mathf.InverseLerp (2.12f, 1.55f, roomRotTimer);
		}
		squash = rotCurve.Evaluate (squash);

		float timer_cubeRot = 0f;

		// During stage 4, the rotating top collider becomes a trigger and the non-rotating one
		// becomes solid until 0.8, then they swap back.
		if (progressIndex == 4) {
			if (roomRotTimer >= 0f) {
					topCollider.isTrigger = true;
					topCollNONRot.isTrigger = false;
			}
			if (roomRotTimer > 0.8f) {
					topCollider.isTrigger = false;
					topCollNONRot.isTrigger = true;
			}

			if (roomRotTimer > .1f &&  player.IsForceMoveActive()) {
				player.StopForceMoveTo();
			}

		}
		// After 0.55, airborne movement is slowed to 0.7. On stage 4, the end block below resets
		// the speed to 1 later in the same frame once the rotation has settled.
		if (dampingActive && roomRotTimer > 0.55f) {

			if(player.IsOnGround() == false){
				player.SetMovementSpeedScale(0.7f);
			}else{
				player.SetMovementSpeedScale(1f);
			}	
			
		}

		// Stages other than 2 narrow the room to about half its width, then after 0.9 hold that
		// width while the height is lerped by squash.
		if (progressIndex != 2) {
			if (roomRotTimer < 0.9f) {
				roomRotater.localScale = new Vector3 (Mathf.Lerp (1f, 0.51f, squash), 1f, 1f);
			} else {
				roomRotater.localScale = new Vector3 (0.51075f, Mathf.Lerp (1.75f, 1f, squash), 1f);
			}
		} else {
			roomRotater.localScale = new Vector3 (Mathf.Lerp (1f, 0.51f, squash), 1f, 1f);
		}
		// Stage 2 samples rotCurve at 0.9 times the timer, so its outlines appear later.
		timer_cubeRot = rotCurve.Evaluate (roomRotTimer);
		if (progressIndex == 2) {
			timer_cubeRot = rotCurve.Evaluate (roomRotTimer*0.9f);
		}
		if (progressIndex == 4) {
			killerWhenRot3_child0.localScale = new Vector3 (Mathf.Lerp (6.5f, 12f, timer_cubeRot), 1f, 10f);

			if(timer_cubeRot > 0.5f && rotationKillersEnabled == false){
				killerComponentWhenRot1.SetKillerEnabled (true);
				killerComponentWhenRot2.SetKillerEnabled (true);
				killerComponentWhenRot3.SetKillerEnabled (true);
				rotationKillersEnabled = true;
			}
		}
		if (timer_cubeRot > 0.85f && progressIndex == 2) {
			outline1.enabled = true;
			outline2.enabled = true;
			outline3.enabled = true;

			outline3_child0_renderer.enabled = true;
		}


		// Stage 2 never turns roomRotater. Other stages turn it through timer_cubeRot * 90 degrees
		// and clamp at 90 once the curve reaches 1.
		if (timer_cubeRot < 1f) {
				if (progressIndex != 2) {
					roomRotater.rotation = Quaternion.Euler (new Vector3 (0f, 0f, timer_cubeRot * 90f));
				}
				
				
		} else {

				if(progressIndex != 2){
					roomRotater.rotation = Quaternion.Euler (new Vector3 (0f, 0f, 90f));
				}

				// Once the turn is complete, squash is back to 0 and the timer is past 1, this
				// resets the rotation and x scale and applies the stage's end state. It repeats
				// every frame until the timer passes 2.2.
				if (squash <= 0f && roomRotTimer > 1f) {

					roomRotater.rotation = Quaternion.identity;

					if(progressIndex == 2)
						roomRotater.localScale = new Vector3(1f, 1f, 1f);
					else
						roomRotater.localScale = new Vector3(0.8974359f, 1f, 1f);

					if (progressIndex == 2) {
						hole1.EnableFloor (true);
						outline3_child0_renderer.enabled = false;
					}
					if (progressIndex == 4) {
						killerWhenRot1_renderer.enabled = false;
						killerWhenRot2_renderer.enabled = false;
						killerWhenRot3_renderer.enabled = false;
						killerComponentWhenRot1.SetKillerEnabled (false);
						killerComponentWhenRot2.SetKillerEnabled (false);
						killerComponentWhenRot3.SetKillerEnabled (false);
					
						finalWall1.SetActive (true);
						finalWall2.SetActive (true);
						
						topCollider.isTrigger = false;
						topCollNONRot.isTrigger = true;

						player.SetMovementSpeedScale (1f);
					}
				}
		}

		// Fits the outlines to their targets as squash releases. outline3's width goes from 12 to
		// 6.5 and its centre is raised by half its height. outline1 and outline2 are offset by
		// half their 6.5 width (3.25) and lowered by 0.5 plus half their extra height.
		if (roomRotTimer >= 0.4f && progressIndex == 2) {
			outline3.transform.localScale = new Vector3 (Mathf.Lerp (12f, 6.5f, 1f - squash), Mathf.Lerp (1f, 1.2f, 1f - squash), 10f);
			outline3.transform.position = targetOutline3.position + Vector3.up * outline3.transform.localScale.y * 0.5f;

			outline1.transform.localScale = new Vector3 (6.5f, Mathf.Lerp (1f, 1.2f, 1f - squash), 10f);
			Vector3 pos1 = targetOutline1.position;
			pos1.x += 3.25f;
			pos1.y -= 0.5f + (outline1.transform.localScale.y - 1f) * 0.5f;
			outline1.transform.position = pos1;

			outline2.transform.localScale = new Vector3 (6.5f, Mathf.Lerp (1f, 1.2f, 1f - squash), 10f);
			Vector3 pos2 = targetOutline2.position;
			pos2.x -= 3.25f;
			pos2.y -= 0.5f + (outline2.transform.localScale.y - 1f) * 0.5f;
			outline2.transform.position = pos2;
		}

		// On stage 4, the killers copy the target outlines' position and rotation every frame.
		if (progressIndex == 4) {
			killerWhenRot1.transform.position = targetOutline1.transform.position;
			killerWhenRot2.transform.position = targetOutline2.transform.position;
			killerWhenRot3.transform.position = targetOutline3.transform.position;
			
			killerWhenRot1.transform.rotation = targetOutline1.transform.rotation;
			killerWhenRot2.transform.rotation = targetOutline2.transform.rotation;
			killerWhenRot3.transform.rotation = targetOutline3.transform.rotation;
		}

		if (roomRotTimer > 2.2f)
			roomRotateActive = false;

	}

	private Killer killerComponentWhenRot1;
	private Killer killerComponentWhenRot2;
	private Killer killerComponentWhenRot3;

	public Renderer firstTransformationKiller;

	private float outline1EnabledTime;

	void Update() {

		// Measures how long the outlines have been visible. The beat handlers ignore beats until
		// this passes 0.1.
		if (outline1.enabled) {
			outline1EnabledTime += Time.deltaTime;
		}

		if (introScaleUpActive)
			UpdateIntroScaleBGUp ();

		if (roomRotateActive) {
			UpdateRoomRotation ();
		}
	}

	private Renderer killerWhenRot1_renderer;
	private Renderer killerWhenRot2_renderer;
	private Renderer killerWhenRot3_renderer;

	private Transform killerWhenRot3_child0;
	private Renderer outline3_child0_renderer;
	private bool enableHole1TimerActive;
	private float enableHole1Timer;

	private bool firstUpdate = true;

	void FixedUpdate(){
		if (enableHole1TimerActive) {
			enableHole1Timer += Time.deltaTime;
			if(enableHole1Timer > 0.5f){
				hole1.EnableKiller ();
				enableHole1TimerActive = false;
			}
		}

		// On the first physics step, hides the final walls and resets the holes. Stage 4 shows the
		// walls again.
		if (firstUpdate) {
			finalWall1.gameObject.SetActive (false);
			finalWall2.gameObject.SetActive (false);
			
			hole1.Reset ();
			hole2.Reset ();
			hole3.Reset ();

			firstUpdate = false;
		}
	}
}
