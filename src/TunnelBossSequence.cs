/*
 * Runs the wave phase of the boss fight. Once scrolling starts, a beat unmutes the simple pattern,
 * and spawn beats move pooled blocks into the current wave at slots and fly signs from tables
 * built in GenerateWaves. Pre-attack and attack beats act by fly sign: -1 on the first listeners,
 * +1 on the second. Each first attack beat advances the wave and picks the simple or complex spawn
 * pattern from the next wave's size. After the last wave, the next first attack beat hands off to
 * the end sequence. Finished blocks return to the pool, and a respawn recalls all blocks and
 * restarts the waves.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBossSequence : MonoBehaviour {

	public TunnelBulletBombsSequence bombSequence;
	public TunnelBossEndSequence endSequence;
	public FlyScrolling flyScrolling;

	public GameObject attackBlockTemplate;
	public AudioSync attackPatternSimple;
	public AudioSync attackPatternComplex;

	public Transform leftBorderSpawnPos;
	public float spawnWidth;

	public BeatListener simpleAttackListener;
	public BeatListener complexAttackListener;

	public BeatListener attackListener;
	public BeatListener attackListener2;

	public BeatListener preAttackListener;
	public BeatListener preAttackListener2;

	public AudioSource attackSound1;
	public AudioSource attackSound2;

	private bool sequenceActive = false;
	private float startTimer = 0;
	private bool restartSequence = false;
	/// <summary>
	/// 0 means not started, 1 simple spawning of four-cube waves, 2 complex spawning of five-cube
	/// waves, 3 all waves done, and 4 handed off to the end sequence.
	/// </summary>
	private int sequenceIndex = 0;
	private bool sequenceHasBeenStarted = false;

	public List<TunnelBossBlock> attackBlocks = new List<TunnelBossBlock>();
	/// <summary>
	/// Pool of idle blocks: spawning takes the first one and BlockFinished adds blocks back.
	/// </summary>
	private List<TunnelBossBlock> availableBlocks = new List<TunnelBossBlock>();
	private int waveIndex = 0;
	private int waveCubeIndex = 0;

	/// <summary>
	/// Parallel tables indexed by wave and then by cube, holding an x slot from 0 to 4 and a fly
	/// sign of -1 or 1; each wave's two lists must be the same length.
	/// </summary>
	private List<List<float>> waves_positions = new List<List<float>>();
	private List<List<float>> waves_flysigns = new List<List<float>>();

	private List<TunnelBossBlock> currentWave = new List<TunnelBossBlock>();

	public delegate void TunnelAttackEvent(int index);
	public event TunnelAttackEvent attack;

	// Use this for initialization
	void Start () {
		flyScrolling.scrollStarted += OnStartSequence;
		GetComponent<BeatListener>().onBeat += OnBeatListener;
		simpleAttackListener.onBeat += OnSimpleBeat;       
		complexAttackListener.onBeat += OnComplexBeat;

		attackListener.onBeat += OnAttack1;
		attackListener2.onBeat += OnAttack2;

		preAttackListener.onBeat += OnPreAttack1;
		preAttackListener2.onBeat += OnPreAttack2;

		Globals.player.GetComponent<MyCharacterController>().Respawned += Respawned;

		for(int i=0; i<attackBlocks.Count; i++) {
			TunnelBossBlock block = attackBlocks[i];
			availableBlocks.Add(block);
			block.finished += BlockFinished;
			block.gameObject.SetActive(false);
		}

		attackBlockTemplate.SetActive(false);

		GenerateWaves();
	}

	private void Respawned() {
		// Applies only before the hand-off. Waves resume at 4 if play got past wave 4, otherwise
		// at 0; for example, wave 6 resumes at 4 and wave 4 at 0.
		if(sequenceActive && sequenceIndex < 4) {
			if(waveIndex > 4) {
				waveIndex = 4;
			} else {
				waveIndex = 0;
			}
			waveCubeIndex = 0;
			sequenceIndex = 0;
			currentWave.Clear();
			availableBlocks.Clear();
			attackSound1.Stop();
			attackSound2.Stop();
			attackPatternSimple.Mute();
			attackPatternComplex.Mute();
			for(int i=0; i<attackBlocks.Count; i++) {
				TunnelBossBlock block = attackBlocks[i];
				block.gameObject.SetActive(false);
				availableBlocks.Add(block);
				block.Reset();
			}
			// The restart happens on the next second attack beat, where StartSequence runs again.
			restartSequence = true;

		}
	}

	private void GenerateWaves() {
		List<float> w = new List<float>();

		w.Add(0); w.Add(1); w.Add(3); w.Add(4);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(0); w.Add(4); w.Add(3); w.Add(2);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(4); w.Add(0); w.Add(1); w.Add(2);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(4); w.Add(3); w.Add(2); w.Add(1);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(0); w.Add(1); w.Add(4); w.Add(3);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(0); w.Add(1); w.Add(2); w.Add(3);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(0); w.Add(2); w.Add(4); w.Add(1); w.Add(3);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(4); w.Add(3); w.Add(2); w.Add(1); w.Add(0);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(0); w.Add(1); w.Add(2); w.Add(3); w.Add(4);
		waves_positions.Add(w);

		w = new List<float>();
		w.Add(4); w.Add(3); w.Add(2); w.Add(1); w.Add(0);
		waves_positions.Add(w);

		List<float> ws = new List<float>();

		ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(-1f);
		waves_flysigns.Add(ws);
		// One list instance is added four times, so the first four waves share a single sign list.
		waves_flysigns.Add(ws);
		waves_flysigns.Add(ws);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(-1f); ws.Add(1f); ws.Add(-1f); ws.Add(1f);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(-1f);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(1f); ws.Add(1f);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(1f); ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(1f);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(1f); ws.Add(1f); ws.Add(1f); ws.Add(1f); ws.Add(-1f);
		waves_flysigns.Add(ws);

		ws = new List<float>();
		ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(-1f); ws.Add(1f);
		waves_flysigns.Add(ws);

		if(waves_flysigns.Count != waves_positions.Count) {
			Debug.LogError("waves positions and sign lists do not match");
		}
	}

	private void OnBeatListener() {
		if(!sequenceHasBeenStarted && sequenceActive && sequenceIndex == 0) {
			StartSequence();
			sequenceHasBeenStarted = true;
		}
	}

	private void StartSequence() {
		attackPatternSimple.UnMute();
		sequenceIndex++;
	}

	private void SpawnBlock(TunnelBossBlock block) {
		if(waveIndex >= waves_positions.Count) {
			return;
		}
		// Slots are 3.5 units apart from the left border, so slot 4 spawns 14 units to its right.
		Vector3 targetPos = leftBorderSpawnPos.position + 1f * 3.5f * Vector3.right * waves_positions[waveIndex][waveCubeIndex];
		block.EnterScene(targetPos.x, waves_flysigns[waveIndex][waveCubeIndex]);
		currentWave.Add(block);
		waveCubeIndex++;
	}

	private void OnPreAttack1() {
		for(int i=0; i<currentWave.Count; i++) {
			TunnelBossBlock block = currentWave[i];
			// Pre-attack 1 warns blocks with a sign below 1 and pre-attack 2 warns those above 0,
			// matching the -1 and +1 attacks.
			if(block.GetFlySign() < 1) {
				block.PreAttack();
			}
		}
	}

	private void OnPreAttack2() {
		for(int i=0; i<currentWave.Count; i++) {
			TunnelBossBlock block = currentWave[i];
			if(block.GetFlySign() > 0) {
				block.PreAttack();
			}
		}
	}

	private void OnAttack1() {
		// This check runs before the wave advance, so the hand-off lands on the beat after the one
		// that finished the last wave.
		if(sequenceIndex == 3) {
			sequenceIndex = 4;
			endSequence.StartSequence();
		}
		if(sequenceActive && sequenceIndex > 0 && sequenceIndex < 3) {
			OnAttack(-1f);
			waveIndex++;
			waveCubeIndex = 0;

			// Raised with the already incremented wave index, with no null check.
			attack(waveIndex);

			if(waveIndex < waves_positions.Count) {
				// The next wave's size picks the spawn pattern: five cubes use the complex beat
				// (index 2) and four use the simple beat (index 1).
				if(waves_positions[waveIndex].Count == 5) {
					sequenceIndex = 2;
					attackPatternSimple.Mute();
					attackPatternComplex.UnMute();
				} else {
					sequenceIndex = 1;
					attackPatternSimple.UnMute();
					attackPatternComplex.Mute();
				}
			} else {
				sequenceIndex = 3;
				attackPatternSimple.Mute();
				attackPatternComplex.Mute();
			}


		}
	}

	private void OnAttack2() {
		if(sequenceIndex >= 4) {
			return;
		}
		// After a respawn, the sequence restarts here on the second attack beat.
		if(restartSequence) {
			StartSequence();
			restartSequence = false;
		}
		if(sequenceActive && sequenceIndex > 0) {
			OnAttack(1f);
		}
	}

	private void OnAttack(float attackSign) {
		if(sequenceActive && sequenceIndex > 0) {
			int numAttackCubes = 0;

			List<TunnelBossBlock> attackingCubes = new List<TunnelBossBlock>();

			for(int i=0; i<currentWave.Count; i++) {
				TunnelBossBlock block = currentWave[i];
				if(block.GetFlySign() == attackSign) {
					block.Attack();
					attackingCubes.Add(block);
					numAttackCubes++;
				}
			}
			// Blocks are removed after the loop, so currentWave is not changed while it is being
			// indexed.
			for(int i=0; i<attackingCubes.Count; i++) {
				TunnelBossBlock block = attackingCubes[i];
				currentWave.Remove(block);
			}

			if(numAttackCubes > 0) {
				if(attackSign == -1) {
					attackSound1.Play();
				} else {
					attackSound2.Play();
				}
			}
		}
	}

	private void OnSimpleBeat() {
		if(sequenceActive && sequenceIndex == 1) {
			// Each spawn beat moves one block from the front of the pool into the current wave.
			TunnelBossBlock block = availableBlocks[0];
			SpawnBlock(block);
			availableBlocks.Remove(block);
		}
	}


	private void OnComplexBeat() {
		if(sequenceActive && sequenceIndex == 2) {
			TunnelBossBlock block = availableBlocks[0];
			SpawnBlock(block);
			availableBlocks.Remove(block);
		}
	}

	private void BlockFinished(TunnelBossBlock block) {
		availableBlocks.Add(block);
	}

	private void OnStartSequence() {
		sequenceActive = true;
	}

	void FixedUpdate () {
	}
}
