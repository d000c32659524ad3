/*
 * Steers the boss fight's music from game events. Beats, cube spawns and attacks, initial cube
 * hits, player respawns and the pattern's three part-done events mute, unmute, restart or stop
 * AudioSync layers. Start wires every subscription and fills the chord lists, which spawns and
 * attacks then index by the pattern's progress. Each part ending arms muteGun; the mute beat
 * consumes it and arms resumeGun, and the resume beat restores the shooting and rotation sounds.
 * After part two, each initial cube hit replays the rotation chord, and Update swells its volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class BossRotatorAudio: MonoBehaviour {
    const float rotationChordScaleDownVolume = 0.65f;
    public DirectionCubeInitial initialCube;
    public DirectionCubePattern pattern;
    public SphereBossControls controls;
    public List<DirectionCubeAttack> directionCubes;
    public AudioSync warp;
    public AudioSync bd;
    public AudioSync layer0;
    public AudioSync layer1;
    public AudioSync layer2;
    public AudioSync shoot;
    public AudioSync rotate;
    public BeatListener muteAllAttackBeat;
    public AudioSync chord1_attack0;
    public AudioSync chord1_attack1;
    public AudioSync chord1_attack2;
    public AudioSync chord1_attack3;
    public AudioSync chord1_attack4;
    public AudioSync chord1_attack5;
    public AudioSync chord1_attack6;
    public AudioSync chord1_attack7;
    public AudioSync chord1_retreat0;
    public AudioSync chord1_retreat1;
    public AudioSync chord1_retreat2;
    public AudioSync chord1_retreat3;
    public AudioSync chord1_retreat4;
    public AudioSync chord1_retreat5;
    public AudioSync chord1_retreat6;
    public AudioSync chord1_retreat7;
    public AudioSync rotationChord;
    public BeatListener startKick;
    public BeatListener startLayer0;
    public BeatListener startShoot;
    public BeatListener shootBeat;
    public BeatListener muteGunAfterWarpBeat;
    public BeatListener resumeGunAfterWarpBeat;
    /// <summary>
    /// The two lists are index-aligned: entry n of chords and entry n of retreatChords belong to
    /// the same progress step.
    /// </summary>
    List<AudioSync> chords = new List<AudioSync>();
    List<AudioSync> retreatChords = new List<AudioSync>();
    float retreatStartVolume;
    float rotationChordStartVolume;
    int chordsIndex = 0;
    bool shootActive = false;
    bool blinkStarted = false;
    public AudioSync endSound;
    float rotationChordPlayTime;
    bool muteGun = false;
    bool resumeGun = false;
    bool part2IsDone = false;
    bool part3IsDone = false;

    void Start() {
        Globals.player.GetComponent<MyCharacterController>().Respawned += OnRespawned;
        startKick.onBeat += OnStartKick;
        startLayer0.onBeat += OnStartLayer0;
        startShoot.onBeat += OnStartShoot;
        shootBeat.onBeat += OnShootBeat;
        muteGunAfterWarpBeat.onBeat += OnMuteGunAfterWarpBeat;
        resumeGunAfterWarpBeat.onBeat += OnResumeGunAfterWarpBeat;
        initialCube.cubeHit += OnInitialCubeHit;
        pattern.part1DoneEvent += Part1Done;
        pattern.part2DoneEvent += Part2Done;
        pattern.part3DoneEvent += Part3Done;
        muteAllAttackBeat.onBeat += OnMuteAllAttackBeat;
        foreach (DirectionCubeAttack cube in directionCubes) {
            cube.attack += OnCubeAttack;
        }
        pattern.attack += OnCubesSpawn;
        initialCube.spawn += OnInitialSpawn;
        chords.Add(chord1_attack0);
        chords.Add(chord1_attack1);
        chords.Add(chord1_attack2);
        chords.Add(chord1_attack3);
        chords.Add(chord1_attack4);
        chords.Add(chord1_attack5);
        chords.Add(chord1_attack6);
        chords.Add(chord1_attack7);
        retreatChords.Add(chord1_retreat0);
        retreatChords.Add(chord1_retreat1);
        retreatChords.Add(chord1_retreat2);
        retreatChords.Add(chord1_retreat3);
        retreatChords.Add(chord1_retreat4);
        retreatChords.Add(chord1_retreat5);
        retreatChords.Add(chord1_retreat6);
        retreatChords.Add(chord1_retreat7);
        // Base volumes are read once here, so later scaling always starts from these values rather
        // than from an already lowered one.
        retreatStartVolume = chord1_retreat0.GetComponent<AudioSource>().volume;
        rotationChordStartVolume = rotationChord.GetComponent<AudioSource>().volume;
    }

    void OnShootBeat () {
        
    }
    
    void OnMuteAllAttackBeat () {
        
    }

    void OnInitialSpawn (DirectionCubeInitial cube) {
        chords[0].Stop();
        chords[0].Play();
    }

    void OnCubesSpawn () {
        // Progress index 1 maps to chord 0, and 0 or below is clamped to 0, so the first spawn
        // still plays the first chord.
        int chordIndex = pattern.GetBossProgressIndex() - 1;
        chordIndex = Mathf.Max(chordIndex, 0);
        chords[chordIndex].Stop();
        chords[chordIndex].Play();
    }
    
    void OnCubeAttack (DirectionCubeAttack cube) {
        // After part three no retreat chords play.
        if (part3IsDone) return;
        int chordIndex = pattern.GetBossProgressIndex() - 1;
        chordIndex = Mathf.Max(chordIndex, 0);
        retreatChords[chordIndex].Stop();
        retreatChords[chordIndex].Play();
        if (chordIndex == 8) {
            retreatChords[chordIndex].GetComponent<AudioSource>().volume = retreatStartVolume * 0.4f;
        }else {
            retreatChords[chordIndex].GetComponent<AudioSource>().volume = retreatStartVolume;
        }
    }

    /// <summary>
    /// A respawn mutes the kick, and layer2 is muted and at once unmuted. After part two the
    /// rotation chord stops until the next initial cube hit plays it again.
    /// </summary>
    void OnRespawned () {
        bd.Mute();
        if (!layer0.GetComponent<AudioSource>().mute) {
        }
        if (!layer1.GetComponent<AudioSource>().mute) {
        }
        if (!layer2.GetComponent<AudioSource>().mute) {
            layer2.Mute();
            layer2.UnMute();
        }
        if (part2IsDone) {
            rotationChord.Stop();
        }
    }

    void OnStartKick () {
    }

    void OnStartLayer0 () {
    }

    void OnStartShoot () {
        shoot.UnMute();
    }

    void OnInitialCubeHit (DirectionCube cube) {
        bd.UnMute();
        if (!blinkStarted) {
            layer0.UnMute();
            blinkStarted = true;
        }
        if (part2IsDone) {
            rotationChord.Play();
            rotationChordPlayTime = 0;
            // The restart begins at 0.65 of the base volume, and Update raises it from there.
            rotationChord.GetComponent<AudioSource>().volume = rotationChordStartVolume * rotationChordScaleDownVolume;
            layer2.Mute();
        }
    }
    
    void OnMuteGunAfterWarpBeat () {
        if (muteGun) {
            muteGun = false;
            resumeGun = true;
            // Shoot is muted through its AudioSource directly, while rotate uses its AudioSync
            // mute; OnResumeGunAfterWarpBeat undoes both in the same way.
            shoot.GetComponent<AudioSource>().mute = true;
            rotate.Mute();
            controls.SkipNextShot();
            if (part3IsDone) {
                shoot.Stop();
            }
        }
    }
    
    void OnResumeGunAfterWarpBeat () {
        if (resumeGun) {
            resumeGun = false;
            shoot.GetComponent<AudioSource>().mute = false;
            rotate.UnMute();
        }
    }
    
    void Part1Done () {
        muteGun = true;
        // Part two is marked by skipping the initial cube's next spawn beat and restarting warp.
        // bd is muted rather than stopped, so OnInitialCubeHit can unmute it.
        initialCube.SkipNextSpawnBeat();
        warp.Stop();
        warp.Play();
        bd.Mute();
        layer0.Stop();
        layer1.UnMute();
    }
    
    void Part2Done () {
        part2IsDone = true;
        muteGun = true;
        initialCube.SkipNextSpawnBeat();
        warp.Stop();
        warp.Play();
        bd.Stop();
        layer1.Stop();
        layer2.UnMute();
    }
    
    void Part3Done () {
        endSound.Play();
        // endSound is started and then moved one second into its clip.
        endSound.GetComponent<AudioSource>().time = 1;
        rotationChord.Stop();
        bd.Stop();
        layer2.Stop();
        rotate.Stop();
        // muteGun is armed here as well; with part3IsDone set, the mute beat also stops the shoot
        // sound.
        muteGun = true;
        part3IsDone = true;
    }

    void Update() {
        if (rotationChord.GetComponent<AudioSource>().isPlaying) {
            rotationChordPlayTime += Time.deltaTime;
            // Volume ramps linearly over 25 seconds of play from the lowered start to the full
            // base. At 12.5 s it sits halfway, 0.825 of the base, and after 25 s the clamp holds
            // it at full.
            float p = Mathf.InverseLerp(0, 25, rotationChordPlayTime);
            rotationChord.GetComponent<AudioSource>().volume = Mathf.Lerp(rotationChordStartVolume * rotationChordScaleDownVolume, rotationChordStartVolume, p);
        }
    }
}
