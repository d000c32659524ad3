/*
 * Sequences a beat-driven bomb barrage in a tunnel through the integer sequenceIndex. The phases
 * are: 0 waiting, 1 spawning on the simple beat, 2 spawning on the complex beat, 3 ending, 4
 * finished, and 5 after the end listener fires. Within a wave, a bomb is spawned on each spawning
 * beat; attackBeat1 detonates every bomb spawned so far and attackBeat2 moves on to the next wave.
 * The eight waves come from parallel lists of grid positions and fly signs. A player death pauses
 * spawning, and the respawn rewinds to the first wave, which then resumes on the next attackBeat2.
 */
using UnityEngine;
using System.Collections.Generic;

public class TunnelBulletBombsSequence : MonoBehaviour 
{
    public Transform        bulletsParent;
    public FlyScrolling     flyScrolling;
    public GameObject       tunnelBombTemplate;
    public Transform        UpLeftSpawnPos;
    public Transform        DownLeftSpawnPos;
    public AudioSource      testSpawnSound;
    public AudioSource      explodeSound;
    public AudioSource      endSound;
    public AudioSync        fadeInTrack;
    public BeatListener     simpleBeat;
    public BeatListener     complexBeat;
    public BeatListener     attackBeat1;
    public BeatListener     attackBeat2;
    public BeatListener     endListener;

    /// <summary>
    /// Each inner list holds one wave's grid positions; waves_flysigns must have a matching list of
    /// the same length at the same index.
    /// </summary>
    private List<List<Vector3>> waves_positions = new List<List<Vector3>>();
    private List<List<float>> waves_flysigns = new List<List<float>>();
    private bool                sequenceStarted = false;
    /// <summary>
    /// 0 waiting, 1 spawning on simpleBeat, 2 spawning on complexBeat, 3 ending, 4 finished, 5 end
    /// sound done.
    /// </summary>
    private int                 sequenceIndex = 0;
    private List<TunnelBulletBomb>  currentWave = new List<TunnelBulletBomb>();
    private bool                hasBeenStarted = false;
    /// <summary>
    /// Set on respawn so that the next attackBeat2 resumes spawning instead of moving to the next
    /// wave.
    /// </summary>
    private bool                doRestart = false;
    private int                 wavesIndex = 0;
    private int                 bombIndex = 0;

    // Use this for initialization
    void Start () 
    {
        GetComponent<BeatListener>().onBeat += OnBeatListener;
        simpleBeat.onBeat += OnSimpleBeat;
        complexBeat.onBeat += OnComplexBeat;
        attackBeat1.onBeat += OnAttackBeat1;
        attackBeat2.onBeat += OnAttackBeat2;
        endListener.onBeat += OnEndPlaySound;
        tunnelBombTemplate.SetActive(false);
        // The template is inactive and flagged so it ignores respawns; SpawnBomb clears the flag
        // on each clone.
        tunnelBombTemplate.GetComponent<TunnelBulletBomb>().isTemplate = true;

        var characterController = Globals.player.GetComponent<MyCharacterController>();
        characterController.Killed += Killed;
        characterController.Respawned += Respawned;

        GenerateWaves();
    }

    void Killed()
    {
        // Once the sequence reaches 4 or beyond, deaths no longer disturb it.
        if (!sequenceStarted || sequenceIndex >= 4) {
            return;
        }
        // Dropping to phase 0 stops both spawning and detonation until the respawn restart.
        sequenceIndex = 0;
    }

    void Respawned ()
    {

        if (!sequenceStarted || sequenceIndex >= 4) {
            return;
        }
        // Silenced until the first wave detonates again, when OnAttackBeat1 unmutes it.
        fadeInTrack.Mute();
        doRestart = true;
        wavesIndex = 0;
        bombIndex = 0;
        // Only the references are dropped; each live bomb destroys itself through its own respawn
        // handler.
        currentWave.Clear();

    }

    void GenerateWaves()
    {
        var s1 = new List<Vector3>();
        s1.Add(new Vector3(1.0f,0.0f) );
        s1.Add(new Vector3(3.0f,0.0f) );
        waves_positions.Add(s1);
        var f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(0.0f,0.0f) );
        s1.Add( new Vector3(2.0f,0.0f) );
        s1.Add( new Vector3(4.0f,0.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(0.0f,0.0f) );
        s1.Add( new Vector3(2.0f,1.5f) );
        s1.Add( new Vector3(4.0f,0.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(4.0f,0.0f) );
        s1.Add( new Vector3(0.0f,0.0f) );
        s1.Add( new Vector3(3.0f,0.0f) );
        s1.Add( new Vector3(1.0f,0.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        f1.Add(1.0f);
        f1.Add(1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(1.0f,-1.5f) );
        s1.Add( new Vector3(1.0f,0.0f) );
        s1.Add( new Vector3(3.0f,-1.5f ));
        s1.Add( new Vector3(3.0f,0.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(1.0f);
        f1.Add(1.0f);
        f1.Add(1.0f);
        f1.Add(1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(1.0f,0.0f) );
        s1.Add( new Vector3(2.0f,2.0f) );
        s1.Add( new Vector3(2.0f,-2.0f) );
        s1.Add( new Vector3(3.0f,0.0f));
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(1.0f);
        f1.Add(1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(0.0f,0.0f));
        s1.Add( new Vector3(0.0f,-1.0f));
        s1.Add( new Vector3(4.0f,0.0f) );
        s1.Add( new Vector3(4.0f,-1.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);

        s1 = new List<Vector3>();
        s1.Add( new Vector3(0.0f,0.0f) );
        s1.Add( new Vector3(2.0f,-1.0f) );
        s1.Add( new Vector3(4.0f,0.0f) );
        waves_positions.Add(s1);
        f1 = new List<float>();
        f1.Add(-1.0f);
        f1.Add(1.0f);
        f1.Add(-1.0f);
        waves_flysigns.Add(f1);
    }

    /// <summary>
    /// Starts phase 1 on the first beat after StartSequence; hasBeenStarted stops this from
    /// happening again, so restarts go through doRestart.
    /// </summary>
    void OnBeatListener()
    {
        if(!hasBeenStarted && sequenceStarted) {
            if (sequenceIndex == 0)
            {
                sequenceIndex = 1;
                hasBeenStarted = true;
            }
        }
    }

    public void StartSequence()
    {
        sequenceStarted = true;
    }

    void OnEndPlaySound()
    {
        if (sequenceIndex == 4) {
            sequenceIndex += 1;
        }
    }

    void SpawnBomb()
    {
        // Once a wave's bombs are used up, later spawning beats add nothing until attackBeat2
        // advances the wave.
        if (bombIndex >= waves_positions[wavesIndex].Count) {
            return;
        }
        var flysign = waves_flysigns[wavesIndex][bombIndex];
        Vector3 spawnPos;
        Vector3 target;
        // A negative sign drops the bomb from 4 units above the upper spawn point to UpLeft.y +
        // offset y; a positive sign raises it from 4 units below the lower one. Example: UpLeft at
        // (10, 5) and entry (2, 1.5) with sign -1 give a spawn at (17, 9, 0) and a target at (17,
        // 6.5, 0).
        if (flysign < 0)
        {
            // x always comes from the upper spawn point, with grid columns 3.5 units apart.
            spawnPos = new Vector3(UpLeftSpawnPos.transform.position.x+waves_positions[wavesIndex][bombIndex].x*3.5f,UpLeftSpawnPos.transform.position.y + 4 , 0);
            target = new Vector3(UpLeftSpawnPos.transform.position.x+waves_positions[wavesIndex][bombIndex].x*3.5f,UpLeftSpawnPos.transform.position.y+waves_positions[wavesIndex][bombIndex].y , 0);
        }
        else
        {
            spawnPos = new Vector3(UpLeftSpawnPos.transform.position.x+waves_positions[wavesIndex][bombIndex].x*3.5f,DownLeftSpawnPos.transform.position.y - 4 , 0);
            target = new Vector3(UpLeftSpawnPos.transform.position.x+waves_positions[wavesIndex][bombIndex].x*3.5f,DownLeftSpawnPos.transform.position.y+waves_positions[wavesIndex][bombIndex].y , 0);
        }
        var bombObject = GameObject.Instantiate(tunnelBombTemplate);
        var tunnelBomb = bombObject.GetComponent<TunnelBulletBomb>();
        bombObject.transform.parent = transform;
        tunnelBomb.isTemplate = false;
        tunnelBomb.InitializeBomb(spawnPos, target, flysign);
        tunnelBomb.gameObject.SetActive(true);
        currentWave.Add(tunnelBomb);
        // Stopping first restarts the sound from the beginning even if it is still playing.
        testSpawnSound.Stop();
        testSpawnSound.Play();

        bombIndex += 1;
    }

    void OnSimpleBeat()
    {
        if (sequenceIndex == 1) {
            SpawnBomb();
        }
    }

    void OnComplexBeat()
    {
        if (sequenceIndex == 2) {
            SpawnBomb();
        }
    }

    void OnAttackBeat1()
    {
        if (sequenceIndex == 1 || sequenceIndex == 2) {
            // Only the first wave unmutes the fade-in track, which also covers the first wave
            // after a respawn.
            if (wavesIndex == 0) {
                fadeInTrack.UnMute();
            }
            // Explode and Remove work from a separate list, because changing currentWave inside
            // its own foreach throws in C#.
            var deleteList = new List<TunnelBulletBomb>();
            foreach (var bomb in currentWave) {
                bomb.Explode();
                deleteList.Add(bomb);
            }
            if (deleteList.Count > 0) {
                explodeSound.Play();
            }
            foreach (var bomb in deleteList) {
                currentWave.Remove(bomb);
            }
        }
    }

    void OnAttackBeat2()
    {
        if (doRestart) {
            sequenceIndex = 1;
            doRestart = false;
            return;
        }

        if (sequenceIndex == 1 || sequenceIndex == 2) {
            wavesIndex += 1;
            bombIndex = 0;
            // Wave index 6 switches spawning to the complex beat for the last two waves.
            if (wavesIndex == 6) {
                sequenceIndex = 2;
            }
            // After the eighth wave advances past the end, the next attackBeat2 runs the ending.
            if (wavesIndex >= waves_positions.Count) {
                sequenceIndex = 3;
            }
        }
        else if (sequenceIndex == 3) {
            // The ending stops the tunnel scroll, hides all remaining bullets together and plays
            // the closing sound.
            flyScrolling.StopScrolling();
            bulletsParent.gameObject.SetActive(false);
            endSound.Play();
            sequenceIndex = 4;
        }
    }

    // Update is called once per frame
    void Update () 
    {
    }
}
