/*
 * Runs the tunnel boss finale from beat callbacks. StartSequence arms it, and the next enter-scene
 * beat sends the evil cube in. The cube's attack beats then gate a four-stage laser pattern:
 * pre-laser beats show warning markers and laser beats switch the real laser block sequences on.
 * Once the cube reports it is finished, the end-scroll beat stops scrolling, terminates all lasers
 * and slides the two end walls inward over the following frames. A respawn mid-fight resets
 * stages, lasers, markers and moving walls, so the cube re-enters on the next enter-scene beat.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBossEndSequence : MonoBehaviour {

	public ColorSphere colorSphere;
	public Material finalPlaygroundColor;
	public TunnelBossEvilBlock evilBlock;
	public FlyScrolling flyScrolling;

	public BeatBlockSequence masterBlock;
	public List<GameObject> preLasers;

	public List<BeatBlockSequence> blockSequences;
	public GameObject translatingWalls;
	public GameObject translatingWallsTarget;

	public BeatListener enterSceneBeat;
	public BeatListener evilCubeAttackBeat;
	public BeatListener turnOnLaserBeat;
	public BeatListener preTurnOnLaserBeat;
	public BeatListener prepreTurnOnLaserBeat;
	public BeatListener endScrollingBeat;
	public BeatListener laserWarningBeat;

	public AudioSyncLayer endSoundLayer;
	public AudioSync laserSound;
	public AudioSyncLayer endSoundReverse;

	public Transform endWallLeft;
	public Transform endWallRight;
	public Transform tunnelTopPos;

	public Collider2D wallToMakeTriggerWhenDoorsStartClosing1;
	public Collider2D wallToMakeTriggerWhenDoorsStartClosing2;

	private bool sequenceStarted = false;

	private bool translateWallsActive = false;
	private Vector3 translatingWallsStartPos;

	private MyCharacterController player;
	private bool waitToEnterScene = false;
	private bool sequenceFinished = false;
	private bool scrollEnded = false;
	private bool introCompleted = false;
	/// <summary>
	/// Remaining distance each end wall still moves inward after the initial jump;
	/// UpdateEndWallTranslation counts it down to zero.
	/// </summary>
	private float endWallTranslation = 5f;

	private List<Vector3> blockSequencesStartPos = new List<Vector3>();
	
	/// <summary>
	/// cubeAttackIndex counts cube attack beats since start or respawn, with -1 meaning none yet.
	/// laserIndex is the laser stage: -1 before the first, 0 to 2 active, 3 silences the laser
	/// sound.
	/// </summary>
	private int cubeAttackIndex = -1;
	private int laserIndex = -1;
	private bool disableLaser0 = true;

	// Use this for initialization
	void Start () {
		enterSceneBeat.onBeat += EnterSceneBeat;
		evilCubeAttackBeat.onBeat += OnEvilCubeAttackBeat;
		turnOnLaserBeat.onBeat += OnLaserBeat;
		preTurnOnLaserBeat.onBeat += OnPreLaserBeat;
		prepreTurnOnLaserBeat.onBeat += OnPrePreLaserBeat;
		endScrollingBeat.onBeat += OnEndScrollBeat;
		laserWarningBeat.onBeat += OnLaserWarningBeat;
		player = Globals.player.GetComponent<MyCharacterController>();
		player.Respawned += OnRespawned;

		// Start positions are saved before any laser moves, because EnableLaser offsets from these
		// saved local positions rather than the current ones.
		for(int i=0; i<blockSequences.Count; i++) {
			blockSequencesStartPos.Add(blockSequences[i].transform.localPosition); 
			DisableLaser(i);
		}

		foreach(GameObject preLaser in preLasers) {
			preLaser.SetActive(false);
		}

		evilBlock.blockFinished += BlockFinished;
		translatingWallsStartPos = translatingWalls.transform.position;
	}

	void EnterSceneBeat() {
		if(waitToEnterScene) {
			waitToEnterScene = false;
			evilBlock.EnterScene();
			// The master sequence takes the same time per block as the first laser sequence.
			masterBlock.timePerBlock = blockSequences[0].timePerBlock;
		}
	}
		
	void OnRespawned() {
		if(sequenceStarted && !sequenceFinished) {
			waitToEnterScene = true;
			cubeAttackIndex = -1;
			laserIndex = -1;
			// The end music layer stays audible after respawn, while the laser sound stays muted
			// until a later stage unmutes it.
			endSoundLayer.Mute();
			endSoundLayer.UnMute();
			laserSound.Mute();
			translateWallsActive = false;
			translatingWalls.transform.position = translatingWallsStartPos;
			for(int i=0; i<blockSequences.Count; i++) {
				DisableLaser(i);
			}

			for(int i=0; i<preLasers.Count; i++) {
				GameObject preLaser = preLasers[i];
				preLaser.SetActive(false);
			}
		}
	}

	void BlockFinished() {
		sequenceFinished = true;
	}

	void OnEndScrollBeat() {
		// Runs once: only after the cube has finished, and scrollEnded blocks repeats.
		if(sequenceFinished && !scrollEnded) {
			flyScrolling.StopScrolling();
			endSoundReverse.Play();
			scrollEnded = true;
			for(int i=0; i<blockSequences.Count; i++) {
				BeatBlockSequence blockSeq = blockSequences[i];
				blockSeq.Terminate();
			}
			endWallLeft.GetComponent<Renderer>().enabled = true;
			endWallRight.GetComponent<Renderer>().enabled = true;
			// The walls first jump 4.73 units inward each, and UpdateEndWallTranslation animates
			// the remaining 5 units.
			endWallLeft.transform.position += Vector3.right * 4.73f;
			endWallRight.transform.position -= Vector3.right * 4.73f;

			// Colour-change children whose material matches the playground material by name get
			// the final material as their target colour.
			foreach(ColorChange colorChange in colorSphere.GetComponentsInChildren<ColorChange>()) {
				if(colorChange.sharedMaterial.name == "l2_Playground") {
					colorChange.targetColorMaterial = finalPlaygroundColor;
				}
			}
			// These colliders become triggers as the doors start closing, so they stop blocking
			// the player.
			wallToMakeTriggerWhenDoorsStartClosing1.isTrigger = true;
			wallToMakeTriggerWhenDoorsStartClosing2.isTrigger = true;
		}
	}

	void OnEvilCubeAttackBeat() {
		if(sequenceStarted) {
			cubeAttackIndex++;
		}
	}

	/// <summary>
	/// Places sequence i at its saved start position shifted vertically by yOffset (-35 lowers it
	/// 35 units, 0 restores it), force-starts it and shows the first child renderer of each block;
	/// DisableLaser reverses this but leaves the position unchanged.
	/// </summary>
	void EnableLaser(int i, float yOffset) {
		Vector3 pos = blockSequencesStartPos[i];
		pos.y += yOffset;
		blockSequences[i].transform.localPosition = pos;
		blockSequences[i].ForceStart();
		List<BeatBlock> blocks = blockSequences[i].GetBeatBlocks();
		for(int j=0; j<blocks.Count; j++) {
			BeatBlock block = blocks[j];
			block.transform.GetChild(0).GetComponent<Renderer>().enabled = true;
		}
	}

	void DisableLaser(int i) {
		blockSequences[i].ForceTurnOff();
		List<BeatBlock> blocks = blockSequences[i].GetBeatBlocks();
		for(int j=0; j<blocks.Count; j++) {
			BeatBlock block = blocks[j];
			block.transform.GetChild(0).GetComponent<Renderer>().enabled = false;
		}
	}

	/// <summary>
	/// Stages are advanced by OnPreLaserBeat. Stage 0 fires lasers 0 and 4 lowered; stage 1 fires
	/// laser 2 lowered and tells the cube its intro is done; stage 2 fires lasers 0, 1, 3 and 4 at
	/// start height; stage 3 silences the sound.
	/// </summary>
	void OnLaserBeat() {
		if(laserIndex == 0) {
			EnableLaser(0, -35);
			EnableLaser(4, -35);

			laserSound.UnMute();
		}
		if(laserIndex == 1) {
			introCompleted = true;
			evilBlock.IntroCompleted();
			EnableLaser(2, -35);

		}
		if(laserIndex == 2) {
			EnableLaser(0, -0);
			EnableLaser(1, -0);
			EnableLaser(3, -0);
			EnableLaser(4, -0);

		}
		if(laserIndex == 3) {
			laserSound.Mute();
		}

	}

	void OnLaserWarningBeat() {
		// Warnings show on every sequence for stages -1 to 2 and stop from stage 3.
		if(laserIndex < 3) {
			for(int i=0; i<blockSequences.Count; i++) {
				BeatBlockSequence blockSeq = blockSequences[i];
				blockSeq.ForceWarning();
			}
		}
	}

	void OnPrePreLaserBeat() {
		if(laserIndex >= 0 && laserIndex <= 2) {
			laserSound.UnMute();
		}
	}

	/// <summary>
	/// Each pre-laser beat clears all markers and may advance the stage. It then shows markers for
	/// the lasers the next laser beat turns on and switches off the previous stage's lasers. For
	/// example, entering stage 1 turns off lasers 0 and 4 and shows marker 2.
	/// </summary>
	void OnPreLaserBeat() {
		for(int i=0; i<preLasers.Count; i++) {
			GameObject preLaser = preLasers[i];
			preLaser.SetActive(false);
		}
		// Laser stages only advance after the cube's third attack beat (cubeAttackIndex 2 or more).
		if(cubeAttackIndex > 1) {
			laserIndex++;
		}
		if(laserIndex == 0) {
			preLasers[0].SetActive(true);
			preLasers[4].SetActive(true);
		}
		if(laserIndex == 1) {
			DisableLaser(0);
			DisableLaser(4);
			preLasers[2].SetActive(true);

		}
		if(laserIndex == 2) {
			DisableLaser(2);
			preLasers[0].SetActive(true);
			preLasers[1].SetActive(true);
			preLasers[3].SetActive(true);
			preLasers[4].SetActive(true);
		}
		// From stage 2 onward, the moving walls travel toward their target every frame.
		if(laserIndex == 2) {
			translateWallsActive = true;
		}
		if(laserIndex == 3) {
			laserSound.Mute();
		}
	}

	/// <summary>
	/// Called by the boss wave sequence when it hands off after its last wave.
	/// </summary>
	public void StartSequence() {
		sequenceStarted = true;
		endSoundLayer.UnMute();
		waitToEnterScene = true;
	}

	private void UpdateTranslatingWalls() {
		Vector3 pos = translatingWalls.transform.position;
		// Moves at 12 units per second; the write is skipped once a step would be under 0.01
		// units, which means the walls have arrived.
		Vector3 newPos = Vector3.MoveTowards(pos, translatingWallsTarget.transform.position, 12f * Time.deltaTime);
		if((pos - newPos).sqrMagnitude < 0.0001f) {
			return;
		}
		translatingWalls.transform.position = newPos;
	}

	void UpdateEndWallTranslation() {
		// Moves at 1.625 units per second, tripled to 4.875 while the player is above the tunnel
		// top. The final step is clamped so each wall covers exactly the remaining distance: 5
		// units takes about 3.1 s at base speed.
		if(endWallTranslation <= 0) return;

		float extra = Time.deltaTime * 1.625f;
		if(player.transform.position.y > tunnelTopPos.position.y) {
			extra *= 3f;
		}
		if(extra > endWallTranslation) {
			extra = endWallTranslation;
		}
		endWallTranslation -= extra;
		endWallLeft.position += Vector3.right * extra;
		endWallRight.position -= Vector3.right * extra;
	}

	// Update is called once per frame
	void Update () {
		if(translateWallsActive) {
			UpdateTranslatingWalls();
		}

		// Turns laser 0 off once more on the first Update, after every Start has run.
		if(disableLaser0) {
			DisableLaser(0);
			disableLaser0 = false;
		}

		if(scrollEnded) {
			UpdateEndWallTranslation();
		}
	}
}
