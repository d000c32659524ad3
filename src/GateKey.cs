/*
 * A collectable key that drifts around an idle target, follows the player once picked up, and
 * flies into a keyhole after being used. Start subscribes to the player's Killed and Respawned
 * events and to the beat master. Update runs the save spin and then UpdateFixedUpdate, which picks
 * a move target from keyCollected and keyInUse, moves the key with UpdateMove and ends with the
 * proximity check in UpdateCollect. UseKey starts a beat countdown; when it reaches zero
 * StartMoveToKeyhole sets keyInUse. ColorSphereOpened pins the key in place from then on, and the
 * last savepoint decides where a carried key goes on respawn.
 */
using UnityEngine;

public class GateKey : MonoBehaviour {
	public GameObject idleTarget;
	public GameObject gfxNode;
	public GameObject gfxColorNode;
	public GameObject gfxRotationNode;
	public GameObject saveRotationNode;
	public AnimationCurve saveRotationCurve;
	public GameObject gfxAuraNode;

	public AudioSource pickUpSound;
	public AudioSource pickUpSoundMirror;

	public GameObject collectedLoopSound;
	public float afterUseMaxDistanceScale=0.5f;
	
	public Vector2 floatOffset = new Vector2(1.0f, 1.0f);
	
	public float zCoordAfterUse = -65.0f;

	public float overridedMoveSpeed;
	public float overridedMinimumIdleSpeed;
	public bool disableIdleMove;
	public bool muteLoopAfterPickup;
	public bool dontDelayPickupSound;

	public bool useBeatAudioClipSwitcher;
	public BeatAudioClipSwitcher beatAudioClipSwitcher;

	/// <summary>
	/// Beats to wait after UseKey. OnBeat counts this down, and at zero UpdateFixedUpdate calls
	/// StartMoveToKeyhole.
	/// </summary>
	int useAnimationBeatCounter = 2;

	bool keyCollected = false;
	bool keyInUse = false;

	float useFraction = 0.0f;

	Vector3 startPos;
	Vector3 startUsePos;

	GameObject target;
	float startRotation = 0.0f;

	bool useCounterStarted = false;
	float useFadeIn = 0.0f;

	AudioSource collectedSoundLoop;
	float collectSoundLoopStartVolume;

	float returnedThresholdTimer;
	MyCharacterController player;
	
	AudioSync collectedSoundLoop_audioSync;
	Transform myTransform;
	Transform gfxRotationNode_Transform;
	
	Renderer [] renderChildrenGfxColorNode;
	
	bool playPickUpSound;

	bool loopSoundInitialized = false;

	/// <summary>
	/// True between Killed and Respawned; while it is set, UpdateMove leaves the graphic's tilt as
	/// it is.
	/// </summary>
	bool killedAndYetNotRespawned = false;

	public delegate void KeyEvent();
	public event KeyEvent keyCollectedEvent;
	public event KeyEvent keyUsedEvent;

	Savepoint latestSavepointActivated;
	
	bool keyRespawnPositioningDisabled = false;
	/// <summary>
	/// Depth captured in Killed and written back in Respawned, so the respawn keeps the key on the
	/// depth it had before the death.
	/// </summary>
	float zBeforeKill = 0.0f;

	/// <summary>
	/// Spin progress eased toward 1. ActivateSaveRotation can push it below zero when a spin is
	/// already running.
	/// </summary>
	float saveRotation = 0.0f;
	
	bool saveRotationActive=false;
	
	Vector3 keyHolePos;

	/// <summary>
	/// Side the following key trails on, from -1 to 1; it is multiplied into floatOffset.x.
	/// </summary>
	float facingFraction = 0.0f;
	
	float followStartUp = 0.0f;
	
	bool playLoopNextBeat = false;
	
	bool colorSphereHasBeenOpened = false;
	
	bool rotationActive = true;
	
	/// <summary>
	/// Counts only while the key is uncollected and is reset to zero in Collect. UpdateCollect
	/// needs it above one second before another pickup.
	/// </summary>
	float timeSinceThisKeyCollected=0f;

	void Start () {
		player = Globals.player.GetComponent<MyCharacterController>();
		
		player.Respawned += Respawned;
		player.Killed += Killed;
		
		gfxRotationNode_Transform = gfxRotationNode.transform;
		
		myTransform = this.transform;
		
		startPos = this.transform.position;
		
		Globals.beatMaster.onBeat += OnBeat;
		
		if(idleTarget==null)
			idleTarget = this.gameObject; // set to self if not assigned

		collectedSoundLoop = collectedLoopSound.GetComponent<AudioSource>();
		collectedSoundLoop_audioSync = collectedLoopSound.GetComponent<AudioSync>();


		collectSoundLoopStartVolume = collectedSoundLoop.volume;

		// Overrides the inspector value, so Collect takes the immediate pickup-sound branch
		// instead of waiting for a beat.
		dontDelayPickupSound = true;
		
		renderChildrenGfxColorNode = gfxColorNode.GetComponentsInChildren<Renderer>();
	}

	public bool IsKeyCollected() {
		return keyCollected;
	}

	public bool IsKeyInUse() {
		return keyInUse;
	}

	void PlaySound(AudioSource source) {
		Vector3 toPlayer = Globals.player.transform.position - this.transform.position;
		
		// Squared distances are compared, so the sound plays only when the player is within 30
		// units (squared 900).
		if(toPlayer.sqrMagnitude<30.0f*30.0f)
			source.Play();
	}

	void OnBeat(int index) {
		if(playLoopNextBeat)
		{
			// The loop starts only on beat index 0. Each start multiplies range and volume by
			// afterUseMaxDistanceScale, so with 0.5 both halve and repeated starts keep halving
			// them.
			if(index==0)
			{
				collectedSoundLoop.maxDistance*=afterUseMaxDistanceScale;
				collectedSoundLoop.volume*=afterUseMaxDistanceScale;

				if(collectedSoundLoop_audioSync != null)
				{
					collectedSoundLoop.mute=false;
					collectedSoundLoop_audioSync.Stop();
					collectedSoundLoop_audioSync.Play();
				}
				else
				{
					collectedSoundLoop.Play();
				}

				playLoopNextBeat=false;
			}
		}
		
		// A pickup sound deferred by Collect plays on the next beat.
		if(playPickUpSound==true && pickUpSound)
		{
			DoPlayPickupSound();	
			playPickUpSound=false;
		}
		
		if(useCounterStarted && useAnimationBeatCounter>0)
			useAnimationBeatCounter--;
	}

	void DoPlayPickupSound() {
		if(useBeatAudioClipSwitcher)
		{
			pickUpSound.clip = beatAudioClipSwitcher.GetCurrentClip();
			pickUpSoundMirror.clip = beatAudioClipSwitcher.GetCurrentClip();
		}

		if(!MirrorModeManager.mirrorModeActive) {
			PlaySound(pickUpSound);	
		}
		else {
			PlaySound(pickUpSoundMirror);	
		}

		if(muteLoopAfterPickup) {
			collectedSoundLoop.mute = true;
		}
	}

	public void SavePointActivated (Savepoint savepoint) {
		this.latestSavepointActivated = savepoint;

		ActivateSaveRotation();
	}
	
	public Savepoint GetLatestSavepointActivated() {
		return latestSavepointActivated;
	}
	
	public void ReturnKey () {
		keyCollected = false;
		returnedThresholdTimer = 0.5f;
	}
	
	public void DisableRespawnPositioning () {
		keyRespawnPositioningDisabled = true;
	}

	void Respawned () {
		Vector3 respawnPos = transform.position;
		respawnPos.z = zBeforeKill;
		
		if(!keyRespawnPositioningDisabled)
			myTransform.position = respawnPos;
		
		gfxRotationNode_Transform.localRotation = Quaternion.identity;
		
		killedAndYetNotRespawned = false;

		// A carried key that is not yet in use either resets to its start position as uncollected
		// when no savepoint exists, or reappears one unit above the player and stays collected.
		if(keyCollected == true && keyInUse == false) {
			if(latestSavepointActivated == null) {
				if(!keyRespawnPositioningDisabled)
					myTransform.position = startPos;

				keyCollected = false;

				if(muteLoopAfterPickup) {
					collectedSoundLoop.mute = false;
				}
			}
			else {
				if(!keyRespawnPositioningDisabled)
					myTransform.position = Globals.player.transform.position + Vector3.up * 1.0f;
			}

		}
	}
	
	void Killed () {
		zBeforeKill = transform.position.z;

		killedAndYetNotRespawned = true;
	}
		
	void ActivateSaveRotation() {
		// A new trigger during a spin subtracts one from progress, adding roughly 1.1 s of spin at
		// 0.9 per second.
		if(saveRotationActive==true)
			saveRotation--;
		else
			saveRotation = 0.0f;
		
		saveRotationActive=true;
	}
	
	void UpdateSaveRotation() {
		if(saveRotationActive==true)
		{
			saveRotation = Mathf.MoveTowards(saveRotation, 1.0f, Time.deltaTime * 0.9f);
			
			// The curve turns progress into a fraction of a full turn about the x axis, e.g. 0.5
			// becomes 180 degrees.
			float turn = saveRotationCurve.Evaluate(saveRotation);
			
			Vector3 euler = Vector3.zero;
			
			euler.x = turn * 360.0f;
			
			saveRotationNode.transform.localRotation = Quaternion.Euler(euler);
			
			if(saveRotation>=1.0f)
				saveRotationActive=false;
		}
	}
	
	void Update() {
		UpdateSaveRotation();

		UpdateFixedUpdate();
	}
	
	
	public void UseKey (GameObject target) {
		useCounterStarted = true;
		this.target = target;
		keyHolePos = target.transform.position;
		
		if(keyUsedEvent!=null)
			keyUsedEvent();
	}
	
	void StartMoveToKeyhole() {
		startUsePos = myTransform.position;
		startRotation = myTransform.localRotation.eulerAngles.z;
		
		if(Mathf.Abs(startRotation)<180.0f)
			startRotation-=Mathf.Sign(startRotation)*360.0f;
		
		// Switches UpdateFixedUpdate to steering toward a point 3 units in front of the keyhole.
		keyInUse = true;
	}

	public void StopLoopSound () {
		if(collectedSoundLoop_audioSync != null) {
			collectedSoundLoop_audioSync.Mute();
		}
		else {
			collectedSoundLoop.Stop();
		}
	}

	public void PlayNextBeat0 () {
		playLoopNextBeat = true;
	}

	public void ColorSphereOpened () {
		// Copies the aura colour to every renderer under gfxColorNode and shrinks the aura by 10%
		// per call. The key is then pinned at the keyhole's x and y with z set to zCoordAfterUse.
		for(int i=0; i<renderChildrenGfxColorNode.Length; i++)
			renderChildrenGfxColorNode[i].material.color = gfxAuraNode.GetComponent<Renderer>().material.color;

		gfxAuraNode.transform.localScale = gfxAuraNode.transform.localScale * 0.9f;

		colorSphereHasBeenOpened = true;
		
		Vector3 pinnedPos = keyHolePos;
		pinnedPos.z = zCoordAfterUse;
		myTransform.position = pinnedPos;
	}
	
	public void SetRotationActive (bool active) {
		rotationActive = active;
	}

	void UpdateMove(Vector3 target,float speed) {
		Vector3 direction = target - transform.position;
		
		float distance = direction.magnitude;
		direction.Normalize();

		float minimumSpeed = 0.05f;

		if(overridedMinimumIdleSpeed>0f)
			minimumSpeed = overridedMinimumIdleSpeed;

		// Speed rises from minimumSpeed*speed at distance 0 to 8*speed at distance 8 or more. With
		// speed 4 and distance 4 this is lerp(0.2, 32, 0.5) = 16.1 units per second.
		float step = Mathf.Lerp(minimumSpeed*speed,speed*8.0f,Mathf.InverseLerp(0.0f,8.0f,distance))*Time.deltaTime;


		// Clamping to the remaining distance keeps the key from overshooting the target.
		if(step>=distance)
			step = distance;
		
		myTransform.position = myTransform.position + direction * step;
		
		if(gfxRotationNode && rotationActive)
		{
			Vector3 euler = gfxRotationNode.transform.localRotation.eulerAngles;
			
			// eulerAngles come back in 0..360. Folding them into -180..180 keeps the lerp and the
			// clamp centred on zero.
			if(euler.z>180.0f)
				euler.z-=360.0f;
			else if(euler.z<-180.0f)
				euler.z+=360.0f;
			
			if(euler.x>180.0f)
				euler.x-=360.0f;
			else if(euler.x<-180.0f)
				euler.x+=360.0f;
			
			// Pitch and roll tilt with the per-frame step: -0.25..0.25 maps to -90..90 degrees,
			// eased 20% per call and then clamped to ±30 and ±40.
			euler.x = Mathf.Lerp(euler.x, (Mathf.InverseLerp(-0.25f, 0.25f, direction.y*step*0.85f)-0.5f)*180.0f, 0.2f);
			euler.z = Mathf.Lerp(euler.z, (Mathf.InverseLerp(-0.25f, 0.25f, direction.x*step*1.0f)-0.5f)*180.0f, 0.2f);
			
			euler.x = Mathf.Clamp(euler.x, -30.0f, 30.0f);
			euler.z = Mathf.Clamp(euler.z, -40.0f, 40.0f);
			
			if(!killedAndYetNotRespawned)
				gfxRotationNode.transform.localRotation = Quaternion.Euler(euler);
		}
	}

	void UpdateFixedUpdate() {
		returnedThresholdTimer-=Time.deltaTime;

		if(keyCollected == false) 
		{
			timeSinceThisKeyCollected+=Time.deltaTime;
		}

		// Once the sphere is open, the key stays pinned and skips both movement and collection.
		if(colorSphereHasBeenOpened==true)
		{
			keyHolePos.z = zCoordAfterUse;
			myTransform.position = keyHolePos;
			return;
		}
		
		if(useCounterStarted==true && useAnimationBeatCounter<=0)
		{
			StartMoveToKeyhole();
			useCounterStarted=false;
		}
		
		if(keyInUse == true) {
			UpdateMove(keyHolePos+new Vector3(0.0f,0.0f,-3.0f), 15.0f);
		}
		else {
			// An uncollected key with idle movement disabled also returns before UpdateCollect, so
			// touching it does not pick it up.
			if(keyCollected == false && disableIdleMove == true)
				return;

			if(keyCollected == true)
				followStartUp = Mathf.Min(1.0f, followStartUp+Time.deltaTime);

			float facingGap = Mathf.Abs(player.GetFacing() - facingFraction);

			Vector3 idleTargetPos;
			
			if(idleTarget!=gameObject)
				idleTargetPos = idleTarget.transform.position + new Vector3(Mathf.Sin(4f*Time.fixedTime)*0.02f, Mathf.Sin(2.3f*Time.fixedTime+0.11f)*0.035f, 0.0f);
			else
				idleTargetPos = idleTarget.transform.position + new Vector3(Mathf.Sin(4f*Time.fixedTime)*0.02f, Mathf.Sin(2.3f*Time.fixedTime+0.11f)*0.035f, 0f);



			// i stays 0, so the offset is exactly floatOffset, bobbing 0.1 in x and 0.2 in y, at
			// depth 0.
			if(keyCollected == true) {
				int i=0;
				
				float x = floatOffset.x - i * 0.6f;
				float y = floatOffset.y + i * 0.2f;
				
				idleTargetPos = new Vector3(
				player.transform.position.x + facingFraction * x + Mathf.Sin(Time.time * (3.0f+i) + i) * 0.1f, 
				player.transform.position.y + y + Mathf.Sin(Time.time * 3.0f + i) * (0.2f + 0.05f * i),
				0.0f);
				
				if(player.GetFacing() > 0.0f) {
					// Turning speed scales with the facing gap and the player's horizontal speed.
					// A gap of 2 at speed 8 gives 2*2*8*0.25 = 8 per second, and a standing player
					// gives no turning.
					facingFraction = Mathf.Min(1.0f,facingFraction+Time.deltaTime*2.0f*facingGap*Mathf.Abs(player.GetVelocity().x)*0.25f);
				}
				else {
					facingFraction = Mathf.Max(-1.0f,facingFraction-Time.deltaTime*2.0f*facingGap*Mathf.Abs(player.GetVelocity().x)*0.25f);
				}
			}

			// With no override set, the key moves at the default speed of 4.
			if(overridedMoveSpeed <= 0.0f) {
				UpdateMove(idleTargetPos, 4.0f);
			}
			else {
				UpdateMove(idleTargetPos,overridedMoveSpeed);
			}
		}
		
		UpdateCollect();
	}
	
	void UpdateCollect () {
		if(player.IsDead() == false) {

			// Both timers must have elapsed. The test is a 0.7-unit box in x and y that ignores
			// depth.
			if(player.GetTimeSinceKeyCollected()>0.4f && timeSinceThisKeyCollected>1f)
			{
				Vector3 diff = myTransform.position - player.transform.position;
				
				if(Mathf.Abs(diff.x) < 0.7f && Mathf.Abs(diff.y) < 0.7f) {
					Collect();
				}
			}
		}
	}
	
	void Collect() {
		if(player.IsDead() == true)
			return;
		
		// Runs only on the first touch; while the key stays collected, later calls do nothing.
		if(keyCollected == false) {

			timeSinceThisKeyCollected=0f;
			keyCollected = true;

			if(dontDelayPickupSound)
			{
				DoPlayPickupSound();
				playPickUpSound=false;
			}
			else
			{
				playPickUpSound=true;
			}

			player.CollectKey(this);

			ActivateSaveRotation();
			
			if(keyCollectedEvent!=null)
				keyCollectedEvent();
		}
	}
}
