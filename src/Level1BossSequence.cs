/*
 * Runs the first boss fight as a series of cube waves. FixedUpdate watches the current wave until
 * every cube in it is damaged, then fades the wave out and flags a wave change, which OnBeat
 * carries out after a two-second wait. Clearing the last wave instead ends the fight and opens the
 * arena. The final BossCube4s report their own hits, evolving on the third and showing the
 * dead-boss animation on the fourth. Killed cancels a pending wave change, and PreRespawned
 * rewinds the fight to the first wave.
 */
using UnityEngine;
using System.Collections.Generic;

public class Level1BossSequence : MonoBehaviour {
    public delegate void BossEvent(BossCube cube);
    public event BossEvent bossHit;

    public delegate void BossSequenceEvent();
    public event BossSequenceEvent bomberStarted;
    public event BossSequenceEvent bossFightFinished;

    private const float nextWaveTime = 2f;
    public WeaponLaser weaponLaser;
    public List<BossCube> wave1;
    public List<BossCube> wave2;
    public List<BossCube4> finalCubes;
    public Animation deadBossAnimation;
    public ScreenFlash spawnWaveFlash;
    public AudioSource spawnWaveSound;
    public AudioSource finishedSound;
    public GameObject arenaBlocker;
    public Transform arenaBlockerPos;
    public GameObject arenaEndWall;
    public CameraZone camZoneToDisable;
    private int currentWave;
    private Vector3 arenaBlockerStartPos;
    private Renderer[] deadBossAnimationRenderers;
    private MyCharacterController player;
    private int finalCubeHitCount;
    private bool setNextWave;
    private float nextWaveTimer;
    private bool bossFinished;
    

    /// <summary>
    /// Filled in Start with wave1 and then wave2; currentWave indexes into this list.
    /// </summary>
    public List<List<BossCube>> waves = new List<List<BossCube>>();
    void Start () {
        player = Globals.player.GetComponent<MyCharacterController>();
        GetComponent<BeatListener>().onBeat += new BeatListener.OnBeat(OnBeat);
        waves.Add(wave1);
        waves.Add(wave2);
        Globals.player.GetComponent<MyCharacterController>().PreRespawned += new MyCharacterController.PlayerKilledHandler(Respawned);
        Globals.player.GetComponent<MyCharacterController>().Killed += new MyCharacterController.PlayerKilledHandler(Killed);
        arenaBlockerStartPos = arenaBlocker.transform.position;
        foreach (BossCube cube in wave1) {
            cube.hit += CubeHit;
        }
        foreach (BossCube cube in wave2) {
            cube.hit += CubeHit;
        }

        foreach (BossCube4 cube in finalCubes) {
            cube.finalCubeHit += FinalCubeHit;
        }

        // The dead-boss renderers stay hidden until the fourth final-cube hit.
        deadBossAnimationRenderers = deadBossAnimation.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in deadBossAnimationRenderers) {
            r.enabled = false;
        }
	}
    
    /// <summary>
    /// Any hit on a wave cube moves the arena blocker to its closed position, and Respawned puts it
    /// back. bossHit lets listeners such as Level1BossSound react to the hit.
    /// </summary>
    void CubeHit(BossCube cube) {
        arenaBlocker.transform.position = arenaBlockerPos.position;
        if (bossHit != null) {
            bossHit(cube);
        }
    }

    /// <summary>
    /// Counts hits across all final cubes together. On the third hit, every final cube not yet
    /// damaged evolves, and bomberStarted is raised once per such cube. On the fourth hit, the
    /// dead-boss animation plays at triple speed at the cube just hit. Later hits change nothing
    /// until Respawned zeroes the count.
    /// </summary>
    void FinalCubeHit(BossCube bossCube) {
        finalCubeHitCount++;
        if (finalCubeHitCount == 3) {
            for (int i = 0; i < finalCubes.Count;i++ ) {
                BossCube4 cube = finalCubes[i];
                if (!cube.IsDamaged()) {
                    if (bomberStarted != null) {
                        bomberStarted();
                    }
                    cube.Evolve();
                }
            }
        } else if (finalCubeHitCount == 4) {
            foreach (Renderer r in deadBossAnimationRenderers) {
                r.enabled = true;
            }
            deadBossAnimation.transform.position = bossCube.transform.position;
            deadBossAnimation[deadBossAnimation.clip.name].speed = 3.0f;
            deadBossAnimation.Play();
        }
    }
    
    void Killed() {
        setNextWave = false;
    }

    /// <summary>
    /// Resets every cube in both waves and the final-cube hit count, and goes back to wave 0.
    /// </summary>
    void Respawned () {
        finalCubeHitCount = 0;

        arenaBlocker.transform.position = arenaBlockerStartPos;

        currentWave = 0;
        for (int j = 0; j < this.waves.Count; j++) {
            List<BossCube> cubes = this.waves[j];
            for (int i = 0; i < cubes.Count; i++) {
                BossCube cube = cubes[i];
                cube.Reset();
            }
        }
    }

    void OnBeat () {
        // Finishing the last wave also sets bossFinished, so currentWave never steps past the last
        // list. For example, when a wave clears the timer is set to 2; beats within the next two
        // seconds pass, and the first later beat starts the next wave.
        if (nextWaveTimer < 0 && setNextWave && !bossFinished) {
            currentWave++;
            setNextWave = false;
            
            if (this.waves[currentWave].Count > 0) {
                for (int i = 0; i < this.waves[currentWave].Count; i++) {
                    BossCube cube = this.waves[currentWave][i];
                    cube.WaveStarted();
                }
            }
        }
    }

    void FixedUpdate () {
        // The timer keeps falling below zero between waves; only its sign is read.
        nextWaveTimer -= Time.deltaTime;
        if (!setNextWave && !player.IsDead()) {
            bool waveFinished = true;
            for (int j = 0; j < waves[currentWave].Count; j++) {
                BossCube cube = waves[currentWave][j];
                if (!cube.IsDamaged()) {
                    waveFinished = false;
                }
            }

            if (waveFinished) {
                // stop shooting so that no extra shots happen after the wave changes
                weaponLaser.SkipNextShoot();
                for (int i = 0; i < waves[currentWave].Count; i++) {
                    BossCube cube = waves[currentWave][i];
                    cube.StartFadeOut();
                }

                nextWaveTimer = nextWaveTime;
                // While setNextWave is true this check is skipped, so a wave end is handled once,
                // until OnBeat or Killed clears the flag.
                setNextWave = true;

                // The last wave ends the fight instead of queueing another wave, and bossFinished
                // then stops OnBeat from advancing.
                if (currentWave + 1 == this.waves.Count) {
                    finishedSound.Play();
                    weaponLaser.WeaponFinished();
                    for (int i = 0; i < waves[currentWave].Count; i++) {
                        BossCube cube = waves[currentWave][i];
                        cube.BossFightEnded();
                    }

                    spawnWaveFlash.StartFlash();
                    bossFinished = true;
                    if (bossFightFinished != null) {
                        bossFightFinished();
                    }
                    ProgressAndAchivements.Level1Completed();
                    camZoneToDisable.EnableBlendOut();
                    arenaEndWall.SetActive(false);
                } 


            }
        }
    }
}
