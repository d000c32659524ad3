/*
 * Runs the title screen: beat listeners drive logo and background color effects while a delegate
 * state machine, stepped from Update, plays the start transition. StartState waits for a start key
 * once the first color beat has played. The next beat from this object's own listener moves to
 * RotateState, and timers then carry it through ScaleState and SlamDownState to NoiseState.
 * colorChangesTerminated and logoColorChangesTerminated, set on start, silence every color beat
 * handler afterwards. When respawning from mirror mode, Start deactivates the object and logo
 * before the remaining handlers are subscribed.
 */
using UnityEngine;
using System.Collections.Generic;

public class TitleScreen : Savepoint {
	
	public GameObject logo;

	public AudioSource startSound;
	public AudioSyncLayer layer0Music;
	public AudioSyncLayer levelSelectionMusic;
	public AudioSource mirrorTrack;
    public List<AudioSync> soundsToMute;
	public GameObject invisibleFloor;
	public ColorSphere colorSphere;
	public BeatListener startedBeat;
	public BeatListener colorChangeBeat;
	public BeatListener logoColorChangeBeat;
	public BeatListener colorCalmBeat;
	public BeatListener eightBitBreak;
	public BeatListener eightBitColorChange;
	public BeatListener eightBitRapidColorChange;
	public BeatListener fourOnFourColorChangeBeat;
	public BeatListener fourOnFourBreak;
	public BeatListener endLoopBreak;
	public BeatListener rapidLogoChangeBreak;
	public BeatListener rapidLogoChangeBeat;
    public List<GameObject> colorSchemes;
    public GameObject greyColorScheme;
    public AnimationCurve rotateSmoothCurve;
   
	public AudioSyncLayer pressStartSoundLayer;
	public AudioSyncLayer killScreenSoundLayer;
	private MyCharacterController myPlayer;
	private Vector3 logoStartScale;
	private Vector3 startPos;
	/// <summary>
	/// Current state step; Update calls it every frame while it is set, and transitions assign a
	/// new delegate.
	/// </summary>
	private MyState myState;
	private delegate void MyState();
	private Renderer[] logoRenderes;
	private bool startPressed;
	private int globalBeatCount;
	private bool calmBeatActive;
	private float calmTimer;
	private bool eightBitBreakActive;
	private bool endLoopBreakActive;
	private int colorIndex;
	private float logoScale;
	private bool colorChangesTerminated;
	private bool logoColorChangesTerminated;
	private bool started;
	private bool fourOnFourActive;
	private int eightBitColorIndex;
	private bool rapidLogoChangeActive;
	private bool characterSpawned;
	private bool playerOnGround;
	public Transform slamTarget;
	public GameObject background;
	public GameObject backgroundEightBit;
	public AnimationCurve breakFadeInCurve;
	private float timer;
	private float playerOnGroundTimer;
	private float rotateTimer;
	private float scaleTimer;
	private float slamTimer;
	private Vector3 startSlamPos;
	private Vector3 startSlamScale;
	private float noiseTimer;
	private bool colorSphereReset;
	/// <summary>
	/// One ColorChange array per entry in colorSchemes, built in Start and indexed by colorIndex.
	/// </summary>
	private List<ColorChange[]> colorSchemeArrays = new List<ColorChange[]>();
	public List<Material> eightBitColors;

	private bool spawnScriptActive = true;

	void Start(){
        // Without a player the setup is skipped and myState stays null, so Update only runs the
        // flicker step.
        if (Globals.player == null) {
            return;
        }
		myPlayer = Globals.player.GetComponent<MyCharacterController>();
		// Player physics stays paused through the title sequence unless returning from mirror
		// mode.
		if(!MirrorModeManager.respawnFromMirror)
			myPlayer.SetPhysicsPaused(true);

		logoRenderes = logo.GetComponentsInChildren<Renderer>();

		startedBeat.onBeat += OnStartedBeat;
		if(!MirrorModeManager.respawnFromMirror){
            mirrorTrack.mute = true;
            if (!TheEndSound.EndSoundPlaying())
            {
                startSound.Play();
            } else
            {
                // IF FROM THE END SCREEN, SYNC THE BEAT TO THE END SCREEN MUSIC
                Globals.beatMaster.SetStartBeatTimer(3.0f);
            }
               
		}else{
			gameObject.SetActive(false);
			logo.SetActive(false);
			return;
		}

		gameObject.GetComponent<BeatListener>().onBeat += OnBeatListener;
		colorChangeBeat.onBeat += OnColorChange;
		logoColorChangeBeat.onBeat += OnLogoColorChange;
		colorCalmBeat.onBeat += OnCalmBeat;
		eightBitBreak.onBeat += OnEightBitBreak;
		eightBitColorChange.onBeat += OnEightBitColorChange;
		eightBitRapidColorChange.onBeat += OnEightBitRapidColorChange;
		endLoopBreak.onBeat += OnEndLoopBreak;
		fourOnFourBreak.onBeat += OnFourOnFourBreak;
		fourOnFourColorChangeBeat.onBeat += OnFourOnFourColorChange;
		rapidLogoChangeBreak.onBeat += OnRapidLogoChangeBreak;
		rapidLogoChangeBeat.onBeat += OnRapidLogoChangeBeat;

		Globals.beatMaster.onBeat += OnGlobalBeat;


		// Start scale and position are captured before any state runs; ScaleState interpolates
		// from them.
		logoStartScale = logo.transform.localScale;
		startPos = logo.transform.position;

		backgroundEightBit.SetActive(false);
		for(int i = 0; i < logoRenderes.Length; i++){
			Renderer r = logoRenderes[i];
			r.material.color = Color.white;
		}
		myState = new MyState(StartState);


		for(int i = 0; i < colorSchemes.Count; i++){
			colorSchemeArrays.Add(colorSchemes[i].GetComponentsInChildren<ColorChange>());
		}

	}

	/// <summary>
	/// Starts the main music on the first startedBeat beat and stops the intro and end sounds, or
	/// plays level-selection music when returning from mirror mode.
	/// </summary>
	void OnStartedBeat(){
		if(MirrorModeManager.respawnFromMirror)
		{
            levelSelectionMusic.Play();
        }
		else{
			layer0Music.Play();
			startSound.Stop();
            // IF THE END SOUND WAS PLAYING, STOP IT AT THE FIRST BEAT
            TheEndSound.StopEndSound();
		}
	}

	void OnGlobalBeat(int index){
		globalBeatCount++;
	}

	void OnCalmBeat(){
		if(colorChangesTerminated) return;

		// Each calm beat toggles: the first shows a black background and blacks out the logo, the
		// next hides the background and turns the logo white. While active, UpdateBGFlicker
		// brightens the background from the audio spectrum.
		if(!calmBeatActive){
			calmBeatActive = true;
			background.SetActive(true);
			background.GetComponent<Renderer>().material.color = Color.black;
			calmTimer = 0f;
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.black;
			}

		}else{
			calmBeatActive = false;
			background.SetActive(false);
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.white;
			}
		}


	}

	void OnEightBitBreak(){
		if(colorChangesTerminated) return;

		// Both halves of the toggle leave the logo black; only entering also shows the 8-bit
		// background and advances the color scheme.
		if(!eightBitBreakActive){
			eightBitBreakActive = true;
			backgroundEightBit.SetActive(true);
			BGColorChange();
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.black;
			}
			
		}else{
			eightBitBreakActive = false;
			backgroundEightBit.SetActive(false);
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.black;
			}
		}
	}
	void OnEndLoopBreak(){
		if(colorChangesTerminated) return;

		endLoopBreakActive = !endLoopBreakActive;
	}

	void OnBeatListener()
	{
		// Delegates compare by target and method, so a new StartState delegate equals the stored
		// one while the machine is still in StartState. Because startPressed is set in StartState,
		// the switch happens on the first beat after a start key.
		if(startPressed && myState == new MyState(StartState)) {
			myState = new MyState(RotateState);
			logoColorChangesTerminated = true;
			colorChangesTerminated = true;
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.white;
			}
			background.SetActive(false);
			backgroundEightBit.SetActive(false);
			pressStartSoundLayer.Play();

            // Mute Sounds that would make sounds during the "Kill" at the Intro
            for (int sm = 0; sm < soundsToMute.Count; sm++)
            {
                soundsToMute[sm].Mute();
            }

            // Every sphere ColorChange whose shared material name matches one in the grey scheme
            // takes the grey target material.
            foreach (ColorChange greyChange in greyColorScheme.GetComponentsInChildren<ColorChange>())
            {
                foreach (ColorChange sphereChange in colorSphere.GetColorChanges())
                {
                    if (greyChange.sharedMaterial.name == sphereChange.sharedMaterial.name)
                    {
                        sphereChange.targetColorMaterial = greyChange.targetColorMaterial;
                    }
                }
            }

		}
	}

	void BGColorChange(){
		if(colorChangesTerminated) return;
		// Needs at least one color scheme. Copies the current scheme's targets onto sphere
		// ColorChanges matched by shared material name, then advances the index cyclically: with
		// three schemes it goes 0, 1, 2, 0.
		for(int i = 0; i < colorSchemeArrays[colorIndex].Length; i++){
			ColorChange schemeChange = colorSchemeArrays[colorIndex][i];
			foreach(ColorChange sphereChange in colorSphere.GetColorChanges())
			{
				if(schemeChange.sharedMaterial.name == sphereChange.sharedMaterial.name)
				{
					sphereChange.targetColorMaterial = schemeChange.targetColorMaterial;
				}
			}
		}
		
		colorIndex++;
		if(colorIndex >= colorSchemes.Count)
		{
			colorIndex = 0;
		}
	}

	void OnFourOnFourBreak(){
		if(colorChangesTerminated) return;

		fourOnFourActive = !fourOnFourActive;
	}
	
	void OnFourOnFourColorChange(){
		if(colorChangesTerminated) return;

		if(fourOnFourActive){
			BGColorChange();

		}
	}

	void OnColorChange()
	{
		if(colorChangesTerminated) return;
		// Regular color changes pause during the end-loop, 8-bit and four-on-four breaks, which
		// make their own changes.
		if(endLoopBreakActive || eightBitBreakActive || fourOnFourActive) return;
		// The first accepted color beat hides the background, blacks out the logo and sets
		// started, which StartState needs before reading input.
		if(!started){
			background.SetActive(false);
			started = true;
			for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				r.material.color = Color.black;
			}
		}

		if (calmBeatActive)
			return;

		colorSphere.SetCurrentRadius(100000f);

		BGColorChange();
	}

	void OnEightBitColorChange()
	{
		if(colorChangesTerminated) return;

		if(eightBitBreakActive)
			BGColorChange();
	}
	void OnEightBitRapidColorChange()
	{
		if(colorChangesTerminated) return;

		for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				// Flips each logo renderer by its red channel: below 0.1 becomes white, anything
				// else black. During a calm beat the result is always black.
				if(r.material.color.r < 0.1f && !calmBeatActive)
					r.material.color = Color.white;
				else
					r.material.color = Color.black;
			}

	}

	void OnRapidLogoChangeBreak(){
		if(colorChangesTerminated) return;
	
		rapidLogoChangeActive = !rapidLogoChangeActive;
	}
	void OnRapidLogoChangeBeat(){
		if(colorChangesTerminated) return;
		if(!rapidLogoChangeActive) return;

		for(int i = 0; i < logoRenderes.Length; i++){
				Renderer r = logoRenderes[i];
				// Same flip as OnEightBitRapidColorChange, applied only while the rapid logo
				// change break is toggled on.
				if(r.material.color.r < 0.1f && !calmBeatActive)
					r.material.color = Color.white;
				else
					r.material.color = Color.black;
			}

	}

	void OnLogoColorChange(){
		if(logoColorChangesTerminated) return;
		if(endLoopBreakActive || eightBitBreakActive || rapidLogoChangeActive) return;
		// Logo flips are ignored until the state machine's timer has passed 1.5 s.
		if(timer < 1.5f) return;
		logoScale = 1f;

		for(int i = 0; i < logoRenderes.Length; i++){
			Renderer r = logoRenderes[i];
			if(r.material.color.r < 0.1f && !calmBeatActive)
				r.material.color = Color.white;
			else
				r.material.color = Color.black;
		}



	}


	void UpdateLogoScale(){
		logoScale -= Time.deltaTime * 10f;
	}

	void StartState()
	{
		if(started)
		{
			// Keys are polled every frame. Any of them sets startPressed and freezes both color
			// effect groups at once, ahead of the beat that starts RotateState.
			if (Input.GetKey (KeyCode.UpArrow) || Input.GetKey (KeyCode.W) || PlayerInput.GetKeyJumpDown() || Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Return))
			{
				startPressed = true;
				colorChangesTerminated = true;
				logoColorChangesTerminated = true;
			}
		}
	}

	void RotateState(){
		rotateTimer += Time.deltaTime * 1.5f;
		Vector3 angles = logo.transform.localRotation.eulerAngles;
		// rotateTimer grows 1.5 per second, so the turn lasts about 0.67 s. The curve value,
		// clamped to 0..1 by InverseLerp, maps to 0 to 90 degrees of yaw.
		angles.y = Mathf.InverseLerp(0f, 1f, rotateSmoothCurve.Evaluate(rotateTimer)) * 90f;
		logo.transform.localRotation = Quaternion.Euler(angles);
		if(rotateTimer >= 1f){
			myState = new MyState(ScaleState);
			// Each later transition also sets the player's Death timer to timeUntilRespawn minus
			// 0.5.
			myPlayer.GetComponent<Death>().SetTimer(myPlayer.GetComponent<Death>().timeUntilRespawn- 0.5f);
			colorChangesTerminated = true;
		}
	}

	void ScaleState(){
		// scaleTimer grows 2 per second and the state ends at 2, after about 1 s. Meanwhile the
		// curve moves the logo's y scale toward 36 percent and its position toward 5.25 units up.
		scaleTimer += Time.deltaTime * 2f;
		Vector3 scale = logoStartScale;
		scale.y = Mathf.Lerp(logoStartScale.y, logoStartScale.y * 0.36f, rotateSmoothCurve.Evaluate(scaleTimer));
		logo.transform.localScale = scale;

		Vector3 position = startPos;
		position = Vector3.Lerp(startPos, startPos + Vector3.up * 5.25f, rotateSmoothCurve.Evaluate(scaleTimer));
		logo.transform.position = position;

		if(scaleTimer >= 2f){
			startSlamPos = position;
			myState = new MyState(SlamDownState);
			colorChangesTerminated = true;
			myPlayer.GetComponent<Death>().SetTimer(myPlayer.GetComponent<Death>().timeUntilRespawn- 0.5f);
		}
	}

	void SlamDownState(){
		// slamTimer ends the state after about 0.125 s. In that time the logo moves toward
		// slamTarget at 30 units per second, about 3.75 units in all.
		slamTimer += Time.deltaTime * 8f;
		logo.transform.position = Vector3.MoveTowards(logo.transform.position, slamTarget.transform.position, Time.deltaTime * 30f);
		if(slamTimer >= 1f){
			myState = new MyState(NoiseState);
			// Control is resumed before the kill. The respawn sound is then pushed 0.4 s later,
			// and the logo is hidden as the kill-screen sound starts.
			myPlayer.ResumeControl();
			myPlayer.Kill();
			myPlayer.GetComponent<Death>().SetTimer(myPlayer.GetComponent<Death>().timeUntilRespawn- 0.5f);
			PlayerAudio playerAudio = Globals.player.GetComponentInChildren<PlayerAudio>();
			playerAudio.SetPlayRespawnTimer(playerAudio.GetPlayRespawnTimer() + 0.4f);
			colorSphere.SetCurrentRadius(0f);
			startSlamScale = logo.transform.localScale;
			logo.SetActive(false);
			killScreenSoundLayer.Play();
		}
	}

	void NoiseState(){
		noiseTimer += Time.deltaTime;

		// After 1.8 s the sphere radius is reset and level-selection music starts;
		// colorSphereReset keeps this to a single time.
		if(noiseTimer > 1.8f && !colorSphereReset){
			if(logo.active)
				logo.SetActive(false);
			colorSphere.SetCurrentRadius(0f);
			colorSphereReset = true;
			levelSelectionMusic.Play();
		}
		// For the first 0.75 s the Death timer is set back to timeUntilRespawn minus 0.5 on every
		// frame.
		if(noiseTimer < 0.75f)
			myPlayer.GetComponent<Death>().SetTimer(myPlayer.GetComponent<Death>().timeUntilRespawn- 0.5f);

		// just in case the collider2d nudged the player while level 1 loaded, we'll
		// make sure the camera sticks on the player
		if(!myPlayer.IsDead())
			Globals.Camera.GetComponent<CameraScript>().targetObject = myPlayer.gameObject;

	}

	/// <summary>
	/// Spectrum buffer for UpdateBGFlicker; GetSpectrumData needs a power-of-two length, and 128 is
	/// one.
	/// </summary>
	private float[] sampleArray = new float[128];
	void UpdateBGFlicker(){
		if(!calmBeatActive) return;

		if(calmBeatActive)
			calmTimer += Time.deltaTime;

		AudioListener audio = Globals.Camera.GetComponent<AudioListener>();
		// Sums the 128 bins of channel 0, clamps the sum to 0..1 and scales it by the fade-in
		// curve at calmTimer. For example, a sum of 0.6 with a curve value of 0.5 gives a grey of
		// 0.3.
		AudioListener.GetSpectrumData(sampleArray, 0, FFTWindow.BlackmanHarris);

		float totalValue = 0f;
		for(int i = 0; i < sampleArray.Length; i++){
			totalValue += sampleArray[i];
		}
		float breakValue = breakFadeInCurve.Evaluate(calmTimer);
		float brightness = Mathf.InverseLerp(0f, 1f, totalValue);
		background.GetComponent<Renderer>().material.color = Color.Lerp(Color.black, Color.white, brightness * breakValue);
	}
	
	// Update is called once per frame
	void Update (){
		// The flicker runs before the spawnScriptActive check, so that flag does not stop it.
		UpdateBGFlicker();

		if(!spawnScriptActive)
			return;

		if(myState != null)
			myState();
		// timer counts from the first updated frame and gates OnLogoColorChange.
		timer += Time.deltaTime;
	}
}
