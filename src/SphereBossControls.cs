/*
 * Steers the boss's triangle weapon. Beat events from the BeatListener fields decide when it
 * fires, when stick input freezes and when the core turns. Each frame, Update reads the stick to
 * pick one of four aim markers. Nothing acts until UpdateIntro slides the weapon in and sets
 * controlsEnabled, and firing also waits for the readyToFire beat. A pending skip blocks the
 * pre-rotate, rotate and pre-shoot beats and is consumed by the next gated shoot beat.
 * StartWeaponLeave hands every later frame over to the leave motion.
 */
using UnityEngine;
using System.Collections.Generic;


public class SphereBossControls : MonoBehaviour
{
	public DirectionCubePattern pattern;
	public Transform triangleWeapon;
	public Animation animationNode;
	public AnimationCurve weaponEntranceCurve;

	public BeatListener preRotateLockBeat;
	public BeatListener rotateBeat;
	public BeatListener rotateBeatSingle;
	public BeatListener preShootBeat;
	public BeatListener shootBeat;
	public BeatListener unfreezeControlsBeat;
	public BeatListener readyToFire;

	public AudioSync rotationSound;

	public Transform core;
	public Transform rotater;
	public List<Transform> aimMarkers;
	public CoreLaserBeam coreLaserBeam;
	public AudioSource testShootSound;

	public float rotationSpeed = 0.33f;
	public Transform weaponRotater;
	float rotationFrac;

	Quaternion rotaterStartRot;
	Vector3 triangleWeaponStartPos;
	Vector3 startScale;

	bool rotateModeActive = false;
	bool singleRotationOnlyModeActive = false;
	float rotationValue = 0f;
	bool controlsFreezed = false;
	bool doDoubleShot = false;
	bool doSkipNextShot = false;

	Color markerOnColor = Color.white;
	Color markerOffColor = Color.gray;
	bool doubleShotActive = false;

	float timerSinceLastShot = 100f;
	bool readyToShoot = false;
	bool controlsEnabled = false;

	float movePosFraction = 0.125f;
	float rotationSign = 1f;

	Color currentMarkerOnColor = Color.white;


	float distanceFromCenterToPlayer;

	float horizontalStick;
	float verticalStick;

	float cachedHorizontalStick;
	float cachedVerticalStick;
	float cachedInputTimer = 0f;

	Vector2 previousStick;

	float makePlayerWhiteOnFreezeDelay = 1f;

	void Start()
	{
		Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
		Globals.player.GetComponent<MyCharacterController>().Killed += OnKilled;

		rotateBeat.onBeat += OnRotateBeat;
		rotateBeatSingle.onBeat += OnRotateBeatSingle;
		preShootBeat.onBeat += OnPreShootBeat;
		shootBeat.onBeat += OnShootBeat;
		preRotateLockBeat.onBeat += OnPreRotateLockBeat;
		unfreezeControlsBeat.onBeat += OnUnfreezeBeat;
		readyToFire.onBeat += OnReadyToFire;

		// Off markers are the gray darkened a third of the way to black at half alpha; the loop
		// sets four markers, so aimMarkers needs at least four entries.
		markerOffColor = Color.Lerp(markerOffColor, Color.black, 0.33f);
		markerOffColor.a = 0.5f;
		for (int i = 0; i < 4; i++) {
			aimMarkers[i].GetComponent<Renderer>().material.color = markerOffColor;
		}

		rotaterStartRot = rotater.rotation;
		triangleWeaponStartPos = triangleWeapon.position;
		startScale = triangleWeapon.localScale;

		// The start position is stored first so UpdateIntro can bring the weapon back to it after
		// this move.
		triangleWeapon.Translate(Vector3.up * 25f);

		animationNode[animationNode.clip.name].speed = 4f;
	}

	void OnKilled()
	{
	}

	/// <summary>
	/// While controls are enabled, a respawn resets the rotater and puts the player on the core's
	/// right axis at the distance OnIntroControlsReady recorded.
	/// </summary>
	void OnRespawned()
	{
		if (controlsEnabled) {
			if (controlsEnabled) {
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().SetVisualState(VisualPlayer.VisualState.runLeft);
				Globals.player.GetComponent<MyCharacterController>().visualPlayer.GetComponent<VisualShapes>().GetCurrentAnimation().TRAILER_SetTimeToEndOfAnim();
			}

			rotater.rotation = rotaterStartRot;
			Globals.player.transform.position = core.position + rotater.right * distanceFromCenterToPlayer;
			Globals.player.transform.rotation = rotater.rotation;
			Globals.player.transform.RotateAround(Vector3.back, Mathf.PI * 0.5f);
		}
	}

	public void SetRotationMode(bool active)
	{
		if (rotateModeActive == active)
			return;

		rotateModeActive = active;
	}

	public void SetSingleRotationOnlyMode(bool active)
	{
		if (singleRotationOnlyModeActive == active)
			return;

		singleRotationOnlyModeActive = active;
	}

	public void SetDoubleShotMode(bool active)
	{
		if (doubleShotActive == active)
			return;

		doubleShotActive = active;
	}

	public void SkipNextShot()
	{
		doSkipNextShot = true;
	}

	void OnPreShootBeat()
	{
		if (!controlsEnabled || !readyToShoot)
			return;
			
		// The animation starts 2.2 s in, timed ahead of the shoot beat.
		if (doSkipNextShot)
			return;

		animationNode[animationNode.clip.name].time = 2.2f;
		animationNode.Play();
	}

	void OnShootBeat()
	{
		if (!controlsEnabled || !readyToShoot)
			return;
			
		// A skipped shot still counts toward the pattern's every-other-shot tally and clears the
		// flag, so one SkipNextShot call swallows one gated shoot beat.
		if (doSkipNextShot){
			pattern.CountEveryOtherShot();
			doSkipNextShot = false;
			return;
		}

		// currentAimIndex runs from 1 to 4, so subtracting 1 gives the marker slot; z is dropped
		// so the direction stays in the play plane.
		Vector3 towardsMarker = aimMarkers[currentAimIndex-1].transform.position - core.transform.position;
		towardsMarker.z = 0;
		towardsMarker.Normalize();
		coreLaserBeam.Shoot(towardsMarker);
		testShootSound.Stop();
		testShootSound.Play();

		// This is re-armed on every shot, so while double-shot mode stays on, OnUnfreezeBeat keeps
		// firing another shot instead of unfreezing.
		if (doubleShotActive)
			doDoubleShot = true;
		else
			doDoubleShot = false;

		pattern.CountEveryOtherShot();
		pattern.Shoot(towardsMarker);

		timerSinceLastShot = 0f;
	}

	void Freeze()
	{
		if (!controlsEnabled || !readyToShoot)
			return;
		
		controlsFreezed = true;
	}

	void OnPreRotateLockBeat()
	{
		if (doSkipNextShot)
			return;
			
		if (!rotateModeActive)
		{
			Freeze();
			return;
		}
	}

	void OnRotateBeat()
	{
		if (doSkipNextShot)
			return;

		// Each beat queues one turn step for UpdateCubeRotation. The direct assignment below
		// freezes input even when the gate in Freeze refused.
		if (rotateModeActive && !singleRotationOnlyModeActive){
			Freeze();
			rotationValue++;
			rotationSound.Stop();
			rotationSound.Play();
			controlsFreezed = true;
		}
	}

	void OnRotateBeatSingle()
	{
		if (doSkipNextShot)
			return;

		// Only one of the two rotate listeners acts at a time, since OnRotateBeat ignores
		// single-rotation mode.
		if (singleRotationOnlyModeActive){
			Freeze();
			rotationValue++;
			rotationSound.Stop();
			rotationSound.Play();
			controlsFreezed = true;
		}
	}

	/// <summary>
	/// This releases the freeze unless a double shot is armed; in that case the beat fires the
	/// second shot and input stays frozen.
	/// </summary>
	void OnUnfreezeBeat()
	{
		if (!doDoubleShot)
			controlsFreezed = false;
		else if (currentAimIndex != 0)
			OnShootBeat();
	}

	void OnReadyToFire()
	{
		readyToShoot = true;
	}

	void OnIntroControlsReady()
	{
		if (controlsEnabled)
			return;
		
		// This runs once; OnRespawned reuses the distance (less 0.5) to put the player back on the
		// same ring around the core.
		controlsEnabled = true;
		rotater.transform.position = core.transform.position;
		distanceFromCenterToPlayer = (core.position - Globals.player.transform.position).magnitude - 0.5f;
	}

	/// <summary>
	/// While input is frozen, the live stick values are zeroed so the aim cannot move; while
	/// unfrozen, an axis pushed past 0.5 is cached and the other cached axis is cleared.
	/// </summary>
	void UpdateStick()
	{
		cachedInputTimer += Time.deltaTime;
		horizontalStick = PlayerInput.GetHorizontalStick();
		if (!controlsFreezed)
		{
		if (Mathf.Abs(horizontalStick) > 0.5f) {
			cachedInputTimer = 0f;
			cachedHorizontalStick = horizontalStick;
			cachedVerticalStick = 0f;
		}
		}
		if (controlsFreezed)
			horizontalStick = 0f;

		verticalStick = PlayerInput.GetVerticalStick();
		if (!controlsFreezed)
		{
		if (Mathf.Abs(verticalStick) > 0.5f) {
			cachedInputTimer = 0f;
			cachedVerticalStick = verticalStick;
			cachedHorizontalStick = 0f;
		}
		}
		if (controlsFreezed)
			verticalStick = 0f;
	}

	void UpdateCubeRotation()
	{
		// rotationValue counts pending turn steps and drains at 12.5 per second without going
		// below zero; with one step pending and 0.02 s frames, each frame takes 0.25, so the step
		// finishes in four frames.
		if (rotationValue > 0f){
			float step = Time.deltaTime * 12.5f;
			if (step > rotationValue)
				step = rotationValue;
			rotationValue -= step;
			core.transform.RotateAround(Vector3.back, step * Mathf.PI * 0.5f * rotationSign);
		}


	}

	void UpdateShootColor()
	{
		timerSinceLastShot += Time.deltaTime;

		// Lerp clamps, so after a shot the weapon fades from white to black over a third of a
		// second; the initial timer of 100 keeps it black until the first shot, and frozen input
		// holds it white.
		Color fadeColor = Color.Lerp(Color.white, Color.black, timerSinceLastShot * 3f);
		foreach (Renderer renderer in animationNode.GetComponentsInChildren<Renderer>()){
			renderer.material.color = fadeColor;
		}

		if (controlsFreezed)
		{
			foreach (Renderer renderer in animationNode.GetComponentsInChildren<Renderer>()){
				renderer.material.color = Color.white;
			}
		}
		if (rotateModeActive)
			makePlayerWhiteOnFreezeDelay -= Time.deltaTime;
	}

	void Update()
	{
		if (controlsEnabled && readyToShoot)
			UpdateShootColor();

		DoUpdate();
	}

	int currentAimIndex = 1;
	void UpdateCurrentAimIndex(Vector2 stick)
	{
		// The cast gives w = 0, so the core's rotation and scale apply but its position does not,
		// which makes stick directions follow the turned cube.
		stick = core.transform.localToWorldMatrix * (Vector4)stick;
		if (Mathf.Abs(core.transform.right.y) > 0.5f)
			stick = -stick;

		// Changes whose squared size is under 0.1 are ignored, so the index only changes when the
		// stick moves, not while it is held.
		if (((stick - previousStick).sqrMagnitude) < 0.1f)
		{
			previousStick = stick;
			return;
		}

		previousStick = stick;


		// The dominant axis picks the marker: up is 1, right 2, down 3 and left 4. Inside the 0.5
		// dead zone the old index stays; for example, (0.8, 0.3) gives 2.
		if (Mathf.Abs(stick.x) > Mathf.Abs(stick.y))
		{
			if (stick.x > 0.5f)
				currentAimIndex = 2;
			else if (stick.x < -0.5f)
				currentAimIndex = 4;
		}
		else
		{
			if (stick.y > 0.5f)
				currentAimIndex = 1;
			else if (stick.y < -0.5f)
				currentAimIndex = 3;
		}
		previousStick = stick;
	}

	bool introEnabled = false;

	public void MoveInWeaponTriangle()
	{
		introEnabled = true;
	}

	float introTimer = 0;
	/// <summary>
	/// Completion is judged on the curve's output, so controls turn on only if weaponEntranceCurve
	/// reaches 1.
	/// </summary>
	void UpdateIntro()
	{
		introTimer += Time.deltaTime;

		float frac = Mathf.InverseLerp(0, 3.5f, introTimer);
		frac = weaponEntranceCurve.Evaluate(frac);

		triangleWeapon.position = Vector3.Lerp(triangleWeaponStartPos  + Vector3.up * 10f, triangleWeaponStartPos, frac);

		if (frac >= 1)
		{
			introEnabled = false;
			OnIntroControlsReady();
		}
	}

	public void StartWeaponLeave()
	{
		weaponLeave = true;
		controlsEnabled = false;
		rotateModeActive = false;
		testShootSound.mute = true;

		// The current aim direction is captured so UpdateWeaponLeave can fly the weapon off along
		// it.
		Vector3 towardsMarker = aimMarkers[currentAimIndex-1].transform.position - core.transform.position;
		towardsMarker.z = 0;
		towardsMarker.Normalize();

		leaveDir = towardsMarker;
	}

	bool weaponLeave = false;
	Vector3 leaveDir;

	float leaveTimer;
	void UpdateWeaponLeave()
	{
		// The weapon shrinks to zero in 0.15 s while moving 15 units per second, and it keeps
		// moving after it has vanished.
		leaveTimer += Time.deltaTime;
		float frac = Mathf.InverseLerp(0, 0.15f, leaveTimer);
		triangleWeapon.localScale = Vector3.Lerp(startScale, Vector3.zero, frac);

		triangleWeapon.Translate(leaveDir * Time.deltaTime * 15f, Space.World);
	}

	void DoUpdate()
	{
		if (weaponLeave)
		{
			UpdateWeaponLeave();
			return;
		}

		if (Globals.player.GetComponent<MyCharacterController>().IsDead())
		{
			triangleWeapon.GetComponent<Renderer>().enabled = false;
			animationNode.GetComponentInChildren<Renderer>().enabled = false;
		}
		else
		{
			triangleWeapon.GetComponent<Renderer>().enabled = true;
			animationNode.GetComponentInChildren<Renderer>().enabled = true;
		}
			
		if (introEnabled)
			UpdateIntro();
		if (controlsEnabled)
		{
			if (Globals.player.GetComponent<MyCharacterController>().IsDead())
				return;

			UpdateCubeRotation();
			UpdateStick();
			UpdateCurrentAimIndex(new Vector2(horizontalStick, verticalStick));

			// At 60 fps, 360000 degrees per second is 6000 per frame, far above any 180-degree
			// gap, so the weapon snaps straight to the aim angle.
			Quaternion targetRot = Quaternion.AngleAxis(0, Vector3.back);
			if (currentAimIndex == 2)
				targetRot = Quaternion.AngleAxis(90, Vector3.back);
			else if (currentAimIndex == 3)
				targetRot = Quaternion.AngleAxis(180, Vector3.back);
			else if (currentAimIndex == 4)
				targetRot = Quaternion.AngleAxis(270, Vector3.back);

			Quaternion rot = weaponRotater.localRotation;
			rot = Quaternion.RotateTowards(rot, targetRot, 360000 * Time.deltaTime);
			weaponRotater.localRotation = rot;
		}
	}

}
