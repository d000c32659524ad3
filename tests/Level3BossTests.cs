/*
 * Builds the level 3 sphere boss scene in code, then plays it through simulated frames and
 * arrow-key presses and checks what happens. Arena wires every component to the others, and Drive
 * subscribes to their events and holds keys on beat steps. Begin runs Arena, then Drive, one
 * frame, and then starts the colour sphere. Run steps frames until a condition holds and records
 * each laser flare as an offset from C. The shared fields (events, shot, spawns, deaths, beams)
 * are written only by the event handlers and by Run. The tests read them to check progress,
 * deaths, respawns and the ending that saves progress and loads the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Level3BossTests : World
{
    /// <summary>
    /// Centre of the arena: all boss objects are placed relative to it, the player is expected to
    /// stand on it once the fight starts, and beam offsets are measured from it.
    /// </summary>
    static readonly Vector3 C = new Vector3(0f, 8f, 0f);
    readonly ITestOutputHelper log;
    GlobalBeatMaster master;
    MyCharacterController player;
    ColorSphere colorSphere;
    BossSphereArena arena;
    SphereBossControls controls;
    DirectionCubePattern pattern;
    DirectionCubeInitial initial;
    CoreLaserBeam beam;
    Transform core, bg1, bg3;
    Renderer endNoise;
    /// <summary>
    /// The eight attack cubes, in creation order; the same list is handed to the pattern and the
    /// audio and is searched by AimKey.
    /// </summary>
    readonly List<DirectionCubeAttack> cubes = new List<DirectionCubeAttack>();
    /// <summary>
    /// Materials of the first background ring; tests compare ring cube colours against entries 0, 1
    /// and 2.
    /// </summary>
    readonly List<Material> mats1 = new List<Material>();
    /// <summary>
    /// Every AudioSync made by Sync, keyed by its name; a repeated name replaces the earlier entry,
    /// and Playing looks sources up here.
    /// </summary>
    readonly Dictionary<string, AudioSync> syncs = new Dictionary<string, AudioSync>();

    public Level3BossTests(ITestOutputHelper log)
    {
        this.log = log;
        // Seeds UnityEngine.Random so that any use of it draws the same sequence in every run of
        // these tests.
        UnityEngine.Random.InitState(3);
    }

    /// <summary>
    /// Creates objects through Level.Inactive; every caller sets the component fields before
    /// passing the object to Level.Active.
    /// </summary>
    static GameObject Obj(string name, Transform parent, Vector3 pos, params Type[] types) { return Level.Inactive(name, parent, pos, types); }

    /// <summary>
    /// Adds a MeshRenderer with the shared block material and activates it in one step, returning
    /// the renderer rather than the object.
    /// </summary>
    static Renderer Shown(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Obj(name, parent, pos, typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        return Level.Active(go).GetComponent<Renderer>();
    }

    /// <summary>
    /// Two-key curve from (0, v0) to (1, v1); Linear(1f, 0f) falls instead of rising.
    /// </summary>
    static AnimationCurve Linear(float v0 = 0f, float v1 = 1f) { return new AnimationCurve(new Keyframe(0f, v0), new Keyframe(1f, v1)); }

    /// <summary>
    /// Sets beatLength, loop and beatIds on the listener while it is inactive, and only then
    /// activates it.
    /// </summary>
    static BeatListener Beat(Transform parent, string name, int length, bool loop, params int[] ids)
    {
        BeatListener l = Obj(name, parent, Vector3.zero, typeof(BeatListener)).GetComponent<BeatListener>();
        l.beatLength = length;
        l.loop = loop;
        l.beatIds = new List<int>(ids);
        return Level.Active(l.gameObject).GetComponent<BeatListener>();
    }

    /// <summary>
    /// Looping 16-step listener: each id is a step within the bar, so Bar(beats, "Blink", 0, 4, 8,
    /// 12) fires four times per bar.
    /// </summary>
    static BeatListener Bar(Transform parent, string name, params int[] ids) { return Beat(parent, name, 16, true, ids); }

    /// <summary>
    /// Non-looping 64-step listener with one id, used for the one-off cues at steps 4, 8, 16, 24
    /// and 28.
    /// </summary>
    static BeatListener Once(Transform parent, string name, int id) { return Beat(parent, name, 64, false, id); }

    AudioSync Sync(Transform parent, string name)
    {
        // The looping layers (bd, the layer* names, shoot, rotate) loop, start on awake and are
        // muted, except rotate, which stays audible; rotationChord loops but does not start on its
        // own.
        bool layer = name == "bd" || name.StartsWith("layer") || name == "shoot" || name == "rotate";
        GameObject go = Obj(name, parent, Vector3.zero, typeof(AudioSource), typeof(AudioSync));
        AudioSource s = go.GetComponent<AudioSource>();
        // A silent mono clip at 44100 Hz, 4 s long; endSound gets 40 s, which is 44100 × 40 =
        // 1,764,000 samples.
        s.clip = AudioClip.Create(name, 44100 * (name == "endSound" ? 40 : 4), 1, 44100, false);
        s.loop = layer || name == "rotationChord";
        s.playOnAwake = layer;
        s.mute = layer && name != "rotate";
        return syncs[name] = Level.Active(go).GetComponent<AudioSync>();
    }

    /// <summary>
    /// Appends three materials per call, so the list passed in must be a fresh one for each ring.
    /// For i = 0, 1 and 2 the colours are (0, 0.2, 1), (0.3, 0.2, 0.7) and (0.6, 0.2, 0.4).
    /// </summary>
    Transform Blocks(Transform boss, string name, List<Material> mats)
    {
        for (int i = 0; i < 3; i++)
        {
            Material m = new Material(Shader.Find("Standard")) { color = new Color(0.3f * i, 0.2f, 1f - 0.3f * i) };
            m.SetColor("_Color3", new Color(1f, 0.1f * i, 0f));
            mats.Add(m);
        }
        Transform parent = Level.Active(Obj(name, boss, C)).transform;
        // Ten background cubes under a parent at C; the tests read child 0, 1 and 9 by index, so
        // the creation order matters.
        for (int i = 0; i < 10; i++)
        {
            GameObject go = Obj(name + i, parent, C, typeof(MeshRenderer), typeof(BossRotaterBGCube));
            go.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
            go.GetComponent<BossRotaterBGCube>().rotationCurve = Linear();
            go.GetComponent<BossRotaterBGCube>().theEndFadeInCurve = Linear();
            Level.Active(go);
        }
        return parent;
    }

    CameraZone Zone(Transform boss, string name)
    {
        GameObject go = Obj(name, boss, C, typeof(CameraZone));
        go.GetComponent<CameraZone>().zoneTarget = new Vector3(0f, 0f, -30f);
        return Level.Active(go).GetComponent<CameraZone>();
    }

    GateKey Key(Transform boss)
    {
        // The key sits 5 units below the centre, at (0, 3, 0).
        Vector3 p = C + new Vector3(0f, -5f, 0f);
        GameObject go = Obj("BossKey", boss, p, typeof(GateKey));
        GateKey key = go.GetComponent<GateKey>();
        GameObject gfx = Level.Active(Obj("Gfx", go.transform, p));
        // One Gfx object serves as the display, rotation and save-rotation node alike.
        key.gfxNode = key.gfxRotationNode = key.saveRotationNode = gfx;
        key.gfxColorNode = Shown("Color", gfx.transform, p).gameObject;
        key.gfxAuraNode = Shown("Aura", gfx.transform, p).gameObject;
        // The same AudioSource is used as both the pickup sound and its mirror.
        key.pickUpSound = key.pickUpSoundMirror = Level.Active(Obj("PickUp", go.transform, p, typeof(AudioSource))).GetComponent<AudioSource>();
        key.collectedLoopSound = Level.Active(Obj("Loop", go.transform, p, typeof(AudioSource)));
        key.saveRotationCurve = Linear();
        return Level.Active(go).GetComponent<GateKey>();
    }

    /// <summary>The level 3 arena centred at C: the player on the old ground below, the gate's colour sphere, the core
    /// with its aim markers (up, right, down, left) and the weapon, the pattern with the initial cube above and eight
    /// attack cubes, three rings of ten background cubes, the audio. A bar is 16 steps: cubes spawn on step 0, the
    /// backdrop turns on 1, aim locks/turns on 11, the shot is on 13, controls unfreeze on 14, cubes attack on 15.</summary>
    void Arena()
    {
        master = Level.BeatMaster();
        // The player starts at (0, 1, 0), above the old ground box, whose top is at y -0.5; the
        // first test expects it moved to C one second in.
        player = Level.Player(new Vector3(0f, 1f, 0f));
        // The test reads timeUntilRespawn from this Death component and expects 0.85.
        player.gameObject.AddComponent<Death>();
        Level.Camera(player.gameObject);
        GameObject levels = Level.Levels(new Vector3(0f, 1f, 0f));
        GameObject oldGround = Level.Active(Level.Box("OldGround", levels.transform, new Vector3(0f, -1f, 0f), new Vector3(20f, 1f, 1f), "Default"));
        Level.LevelsManager();
        Level.ColorSystems();
        Transform boss = new GameObject("Boss").transform;

        GameObject cs = Obj("ColorSphere", boss, C, typeof(ColorSphere));
        colorSphere = cs.GetComponent<ColorSphere>();
        colorSphere.openCurve = Linear();
        // Expands from 0 to 60 over two time units, unlike the other curves, which end at 1.
        colorSphere.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 60f));
        colorSphere.halfCircle = Shown("HalfCircle", cs.transform, C).gameObject;
        Level.Active(cs);

        core = Level.Active(Obj("Core", boss, C)).transform;
        var markers = new List<Transform>();
        // Four aim markers 3 units out from C, in the order up, right, down, left.
        foreach (Vector3 d in new[] { Vector3.up, Vector3.right, Vector3.down, Vector3.left })
            markers.Add(Shown("Marker", core, C + d * 3f).transform);
        Transform weaponRotater = Level.Active(Obj("WeaponRotater", boss, C)).transform;
        Renderer triangle = Shown("Triangle", weaponRotater, C + new Vector3(0f, 3.5f, 0f));
        GameObject shootAnim = Obj("ShootAnim", triangle.transform, triangle.transform.position, typeof(MeshRenderer), typeof(Animation));
        // An empty 2.5 s clip; it carries only a name and a length, and it is registered as the
        // default clip under "shoot".
        AnimationClip clip = new AnimationClip { name = "shoot", length = 2.5f };
        shootAnim.GetComponent<Animation>().AddClip(clip, clip.name);
        shootAnim.GetComponent<Animation>().clip = clip;
        shootAnim.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        Level.Active(shootAnim);
        GameObject b = Obj("CoreLaserBeam", boss, C, typeof(MeshRenderer), typeof(CoreLaserBeam));
        // The beam starts 0.6 wide; Run counts a shot whenever this x scale rises by more than 0.1
        // between frames, since beamAnimationCurve falls from 1 to 0.
        b.transform.localScale = new Vector3(0.6f, 12f, 1f);
        b.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        beam = b.GetComponent<CoreLaserBeam>();
        beam.beamAnimationCurve = Linear(1f, 0f);
        beam.coreCenterPos = core;
        Level.Active(b);

        Transform beats = Level.Active(Obj("Beats", boss, C)).transform;
        // One step-15 listener shared by all eight attack cubes.
        BeatListener attackBeat = Bar(beats, "Attack", 15);
        GameObject p = Obj("Pattern", boss, C, typeof(DirectionCubePattern));
        pattern = p.GetComponent<DirectionCubePattern>();
        // The initial cube sits 6 units above the centre, so only an upward shot reaches it.
        GameObject ic = Obj("InitialCube", boss, C + new Vector3(0f, 6f, 0f), typeof(MeshRenderer), typeof(BeatListener), typeof(DirectionCubeInitial));
        ic.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        // The cube's own listener is given step 0 only; its length and loop keep the BeatListener
        // defaults.
        ic.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        initial = ic.GetComponent<DirectionCubeInitial>();
        initial.pattern = pattern;
        initial.part3SpawnBeat = Bar(beats, "Part3Spawn", 0);
        for (int i = 0; i < 8; i++)
        {
            GameObject c = Obj("AttackCube" + i, p.transform, C, typeof(MeshRenderer), typeof(DirectionCubeAttack));
            c.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
            DirectionCubeAttack a = c.GetComponent<DirectionCubeAttack>();
            a.gfx = Shown("Gfx", c.transform, C).transform;
            a.directionPattern = pattern;
            a.arenaCenter = core;
            a.attackBeat = attackBeat;
            cubes.Add(a);
        }
        // Three rings of background cubes. bg1 and bg3 are kept in fields for assertions, while
        // bg2 is needed only by the arena.
        bg1 = Blocks(boss, "BG1", mats1);
        var mats2 = new List<Material>();
        var mats3 = new List<Material>();
        Transform bg2 = Blocks(boss, "BG2", mats2);
        bg3 = Blocks(boss, "BG3", mats3);

        GameObject sc = Obj("SphereBossControls", boss, C, typeof(SphereBossControls));
        controls = sc.GetComponent<SphereBossControls>();
        controls.pattern = pattern;
        controls.triangleWeapon = triangle.transform;
        controls.animationNode = shootAnim.GetComponent<Animation>();
        controls.weaponEntranceCurve = Linear();
        // Three listeners fire on the same step 11 and go to different fields of the controls.
        controls.preRotateLockBeat = Bar(beats, "PreRotateLock", 11);
        controls.rotateBeat = Bar(beats, "Rotate", 11);
        controls.rotateBeatSingle = Bar(beats, "RotateSingle", 11);
        controls.preShootBeat = Bar(beats, "PreShoot", 12);
        controls.shootBeat = Bar(beats, "Shoot", 13);
        controls.unfreezeControlsBeat = Bar(beats, "Unfreeze", 14);
        controls.readyToFire = Once(beats, "ReadyToFire", 16);
        controls.rotationSound = Sync(boss, "rotationSound");
        controls.core = core;
        controls.rotater = Level.Active(Obj("Rotater", boss, C)).transform;
        controls.aimMarkers = markers;
        controls.coreLaserBeam = beam;
        controls.testShootSound = Level.Active(Obj("ShootSound", boss, C, typeof(AudioSource))).GetComponent<AudioSource>();
        // A 1 s silent clip for the test shot sound.
        controls.testShootSound.clip = AudioClip.Create("shot", 44100, 1, 44100, false);
        controls.weaponRotater = weaponRotater;

        pattern.colorSphere = colorSphere;
        pattern.controls = controls;
        pattern.cubeInitial = initial;
        pattern.attackCubes = cubes;
        pattern.rotateCubesBeat = Bar(beats, "RotateCubes", 1);
        pattern.preRotateCubesBeat = Bar(beats, "PreRotateCubes", 1);
        pattern.spawnBeat1 = Bar(beats, "Spawn1", 0);
        pattern.spawnBeat2 = Bar(beats, "Spawn2", 0);
        pattern.spawnBeat3 = Bar(beats, "Spawn3", 0);
        pattern.bg3CubesParent = bg3;
        // The first cube of ring 3 is the rotation target; the final test checks ring 3's up
        // vector and the child count of its second cube.
        pattern.bgCubeRotTarget = bg3.GetChild(0);

        GameObject ar = Obj("BossSphereArena", boss, C, typeof(BossSphereArena));
        arena = ar.GetComponent<BossSphereArena>();
        arena.controls = controls;
        arena.pattern = pattern;
        arena.colorSphere = colorSphere;
        arena.camZone = Zone(boss, "CamZone");
        // The arena sphere starts 6 units below the centre.
        arena.sphere = Shown("Sphere", boss, C + new Vector3(0f, -6f, 0f)).transform;
        arena.sphereTargetPos = Level.Active(Obj("SphereTarget", boss, C)).transform;
        arena.oldGround = oldGround;
        arena.enterAnimationCurve = Linear();
        arena.scaleOutAnimationCurve = Linear();
        arena.backgroundMaterials = mats1;
        arena.backgroundMaterials2 = mats2;
        arena.backgroundMaterials3 = mats3;
        arena.bgBlocks1Parent = bg1;
        arena.bgBlocks2Parent = bg2;
        arena.bgBlocks3Parent = bg3;
        arena.initialCube = initial;
        // Once cues: the initial cube enters on step 24 and rotation starts on step 28.
        arena.startRotationBeat = Once(beats, "StartRotation", 28);
        arena.initialCubeEnterSceneBeat = Once(beats, "InitialEnter", 24);
        arena.colorBlinkBeat = Bar(beats, "Blink", 0, 4, 8, 12);
        // Death blinks sit two steps after the normal blinks (2, 6, 10, 14 against 0, 4, 8, 12).
        arena.colorBlinkBeatDeath = Bar(beats, "BlinkDeath", 2, 6, 10, 14);
        arena.startColorBlinking = Bar(beats, "StartBlink", 0);
        arena.sendInGunBeat = Once(beats, "SendInGun", 8);
        arena.startFinalRotationBeat = Bar(beats, "FinalRotation", 0);
        endNoise = Shown("EndNoise", boss, C);
        arena.endBGNoise = endNoise.gameObject;
        arena.endPlayerCylinder = Shown("EndCylinder", boss, C).transform;
        Shown("EndCylinderInner", arena.endPlayerCylinder, C);
        // The arena holds this Intro renderer in a list; the first test expects it disabled after
        // the start.
        arena.disableRenderersOnStarted = new List<Renderer> { Shown("Intro", boss, C) };
        arena.endCameraZone = Zone(boss, "EndCamZone");
        arena.bossKey = Key(boss);
        arena.keyHider = Shown("KeyHider", boss, C);
        arena.keyHideBeat = Once(beats, "KeyHide", 4);
        arena.EndRotationCurve = Linear();
        arena.endCylinderRotater = Level.Active(Obj("EndCylinderRotater", boss, C)).transform;

        GameObject au = Obj("BossRotatorAudio", boss, C, typeof(BossRotatorAudio));
        BossRotatorAudio audio = au.GetComponent<BossRotatorAudio>();
        audio.initialCube = initial;
        audio.pattern = pattern;
        audio.controls = controls;
        audio.directionCubes = cubes;
        // The field names of BossRotatorAudio equal the sync names. Type.GetField returns null for
        // a name without a public field, and SetValue on that null throws, so a renamed field
        // fails here.
        foreach (string n in new[] { "warp", "bd", "layer0", "layer1", "layer2", "shoot", "rotate", "rotationChord", "endSound" })
            typeof(BossRotatorAudio).GetField(n).SetValue(audio, Sync(au.transform, n));
        // Sixteen chord syncs, chord1_attack0 to 7 and chord1_retreat0 to 7, one pair per attack
        // cube index.
        for (int i = 0; i < 8; i++)
        {
            typeof(BossRotatorAudio).GetField("chord1_attack" + i).SetValue(audio, Sync(au.transform, "chord1_attack" + i));
            typeof(BossRotatorAudio).GetField("chord1_retreat" + i).SetValue(audio, Sync(au.transform, "chord1_retreat" + i));
        }
        audio.muteAllAttackBeat = Bar(beats, "MuteAllAttack", 15);
        audio.startKick = Bar(beats, "StartKick", 0);
        audio.startLayer0 = Bar(beats, "StartLayer0", 0);
        audio.startShoot = Once(beats, "StartShoot", 16);
        audio.shootBeat = Bar(beats, "AudioShoot", 13);
        audio.muteGunAfterWarpBeat = Bar(beats, "MuteGun", 2);
        audio.resumeGunAfterWarpBeat = Bar(beats, "ResumeGun", 6);

        // The boss behaviours are activated only after every cross-reference is set, with the
        // attack cubes last.
        foreach (GameObject go in new[] { p, ic, sc, ar, au }) Level.Active(go);
        foreach (DirectionCubeAttack a in cubes) Level.Active(a.gameObject);
    }

    // The player's side: on step 10 of a bar it holds the arrow towards the cube to shoot (the initial cube once in,
    // else this bar's attacking cube), a quarter turn ahead while the core turns on step 11; releases it on step 11.
    bool shooting = true, shootCubes = true, rotating, initialIn;
    /// <summary>
    /// The key pressed on step 10, remembered so that step 11 releases the same key.
    /// </summary>
    KeyCode held = KeyCode.None;
    /// <summary>
    /// Attack cubes hit since their last spawn; a cube's spawn removes it again, so AimKey skips
    /// only cubes already shot in their current run.
    /// </summary>
    readonly HashSet<DirectionCubeAttack> shot = new HashSet<DirectionCubeAttack>();
    /// <summary>
    /// Each detected beam flare, as the beam position minus C.
    /// </summary>
    readonly List<Vector3> beams = new List<Vector3>();
    int deaths, spawns;
    /// <summary>
    /// Ordered record of hits, part ends, kills and respawns. Spawns are only written to the output
    /// and never added here, so events.Count checks ignore them.
    /// </summary>
    readonly List<string> events = new List<string>();

    /// <summary>
    /// Writes to the test output with the time to two decimals, for example "6.21 initial hit".
    /// </summary>
    void Log(string what) { events.Add(what); log.WriteLine(Time.time.ToString("F2") + " " + what); }

    void Drive()
    {
        // Drive must run after Arena, because it subscribes to the objects Arena stores in fields.
        player.Killed += () => { deaths++; Log("killed"); };
        player.Respawned += () => Log("respawned");
        initial.spawn += c => initialIn = true;
        initial.cubeHit += c => { initialIn = false; Log("initial hit"); };
        // Counts every attack and writes the pattern's progress index at that moment to the
        // output.
        pattern.attack += () => { spawns++; log.WriteLine(Time.time.ToString("F2") + " spawn " + pattern.GetBossProgressIndex()); };
        foreach (DirectionCubeAttack a in cubes)
        {
            a.spawn += c => shot.Remove(c);
            a.cubeHit += c => shot.Add((DirectionCubeAttack)c);
        }
        // These flags switch AimKey to the quarter turn ahead from part 1 until part 3.
        pattern.part1DoneEvent += () => { rotating = true; Log("part 1"); };
        pattern.part2DoneEvent += () => Log("part 2");
        pattern.part3DoneEvent += () => { rotating = false; Log("part 3"); };
        master.onBeat += i =>
        {
            // On step 10 a new key is chosen only while shooting is set; a None result leaves
            // nothing held.
            if (i == 10 && shooting) held = AimKey();
            if (i == 10 && held != KeyCode.None) EngineHost.Hold(held);
            // Release happens one step later and clears held, so each bar presses at most one key.
            if (i == 11 && held != KeyCode.None) { EngineHost.Release(held); held = KeyCode.None; }
        };
    }

    KeyCode AimKey()
    {
        Vector3 t;
        // List.Find returns the first matching cube in list order, or null when no active,
        // attacking, unshot cube exists.
        DirectionCubeAttack a = cubes.Find(x => x.gameObject.activeSelf && x.IsAttackingCube() && !shot.Contains(x));
        // An initial cube that has entered takes priority over any attack cube.
        if (initialIn && initial.gameObject.activeSelf) t = initial.transform.position;
        else if (a != null && shootCubes) t = a.transform.position;
        else return KeyCode.None;
        Vector3 d = t - core.position;
        // Picks the dominant axis of the offset from the core; for example d = (2, -5) gives (0,
        // -1), which is Down. A tie in size falls to the y axis.
        Vector2 k = Mathf.Abs(d.x) > Mathf.Abs(d.y) ? new Vector2(Mathf.Sign(d.x), 0f) : new Vector2(0f, Mathf.Sign(d.y));
        // Turns the direction a quarter counterclockwise: (1, 0) becomes (0, 1), so a target to
        // the right is aimed at with Up, and (0, -1) becomes (1, 0).
        if (rotating) k = new Vector2(-k.y, k.x);
        // Maps the unit direction to an arrow key; anything not right, left or up falls through to
        // DownArrow.
        return k.x > 0.5f ? KeyCode.RightArrow : k.x < -0.5f ? KeyCode.LeftArrow : k.y > 0.5f ? KeyCode.UpArrow : KeyCode.DownArrow;
    }

    /// <summary>The arena, one frame, then the gate's colour sphere expands (BossGate.StartExpand's part).</summary>
    void Begin()
    {
        Arena();
        Drive();
        EngineHost.Frame();
        colorSphere.StartExpand();
    }

    /// <summary>Frames until done; every shot of the core laser beam (it flares up) is noted as its offset from the core.</summary>
    void Run(Func<bool> done, float maxSeconds)
    {
        // The scale from the previous frame, compared after every frame to detect a flare.
        float last = beam.transform.localScale.x;
        for (int i = 0; !done(); i++)
        {
            // Frame budget of maxSeconds × 60, for example 5 s gives 300 frames; running out fails
            // the test with this message.
            Assert.True(i < maxSeconds * 60, "condition not reached");
            EngineHost.Frame();
            if (beam.transform.localScale.x > last + 0.1f) beams.Add(beam.transform.position - C);
            last = beam.transform.localScale.x;
        }
    }

    bool Playing(string sync) { return syncs[sync].GetComponent<AudioSource>().isPlaying; }

    static void Near(Vector3 expected, Vector3 actual)
    {
        // Passes when the two vectors lie less than 0.01 apart.
        Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + " got " + actual);
    }

    [Fact]
    public void TheSphereBossRunsItsThreePartsThenTheFinalRotationSavesAndReturnsToTheMenu()
    {
        Begin();
        // One second in, the player stands at C and the respawn time is 0.85 s.
        EngineHost.Seconds(1f);
        Assert.Equal(C, player.transform.position);
        Assert.Equal(0.85f, player.GetComponent<Death>().timeUntilRespawn);
        EngineHost.Seconds(2.5f);
        // Between 3.5 s and 5.5 s the first ring's first cube has turned to between 60° and 120°
        // and reached its final scale of 33, while cube 9 ends at 6.
        Assert.InRange(bg1.GetChild(0).localEulerAngles.z, 60f, 120f); // the spawn turns +180
        EngineHost.Seconds(2f);
        Assert.Equal(new Vector3(33f, 33f, 0.75f), bg1.GetChild(0).localScale);
        Assert.Equal(new Vector3(6f, 6f, 0.75f), bg1.GetChild(9).localScale);

        Run(() => initialIn, 5f);
        // The window is in steps of 3/14 s: step 24 ≈ 5.14 s up to step 32 ≈ 6.86 s plus 0.05.
        Assert.InRange(Time.time, 24 * 3f / 14f, 32 * 3f / 14f + 0.05f);
        // The first entry in events is the first "initial hit"; the flare that caused it points
        // straight up, at (0, 9.4, 1) from C.
        Run(() => events.Count == 1, 3f);
        Assert.False(arena.disableRenderersOnStarted[0].enabled);
        Assert.Equal(mats1[0].color, bg1.GetChild(0).GetComponent<Renderer>().material.color);
        float hitY = initial.transform.position.y;
        Near(new Vector3(0f, 9.4f, 1f), beams[0]);
        EngineHost.Seconds(1f);
        // Within a second of the hit, the initial cube has risen 19 to 21 units from where it was
        // hit.
        Assert.InRange(initial.transform.position.y - hitY, 19f, 21f);
        EngineHost.Seconds(1.05f);
        Assert.False(initial.gameObject.activeSelf);

        // The first attack cube is out: ring colours have advanced to materials 1 and 2, and
        // chord1_attack1 is playing while chord1_attack0 is not.
        Assert.Equal(1, spawns);
        DirectionCubeAttack first = cubes.Find(c => c.gameObject.activeSelf);
        Assert.Equal(mats1[1].color, bg1.GetChild(0).GetComponent<Renderer>().material.color);
        Assert.Equal(mats1[2].color, bg1.GetChild(1).GetComponent<Renderer>().material.color);
        Assert.True(Playing("chord1_attack1") && !Playing("chord1_attack0"));
        Run(() => shot.Contains(first), 4f);
        float hitDistance = (first.transform.position - C).magnitude;
        // The cube is shot 6 units from C; 0.8 s later it is beyond 12 units with its retreat
        // chord playing, and 0.7 s after that it is inactive.
        Assert.Equal(6f, hitDistance, 2);
        EngineHost.Seconds(0.8f);
        Assert.True((first.transform.position - C).magnitude > 12f && Playing("chord1_retreat1"));
        EngineHost.Seconds(0.7f);
        Assert.False(first.gameObject.activeSelf);

        Run(() => events.Contains("part 2"), 80f);
        // The fifth event is the third "initial hit"; while rotating, rotationChord plays at
        // volume 0.65.
        Run(() => events.Count == 5, 10f);
        Assert.True(Playing("rotationChord"));
        Assert.Equal(0.65f, syncs["rotationChord"].GetComponent<AudioSource>().volume, 2);
        Run(() => events.Contains("part 3"), 40f);
        Assert.Equal(new[] { "initial hit", "part 1", "initial hit", "part 2", "initial hit", "part 3" }, events);
        // Over all three parts there are 21 attacks and 25 beam flares, and the flares include
        // each of the four directions at 9.4 units with z 1.
        Assert.Equal(21, spawns);
        Assert.Equal(25, beams.Count);
        foreach (Vector3 d in new[] { Vector3.up, Vector3.right, Vector3.down, Vector3.left })
            Assert.Contains(beams, b => (b - (d * 9.4f + Vector3.forward)).magnitude < 0.01f);
        Assert.True(!Playing("rotationChord") && Playing("endSound"));

        // The end noise turning on marks the start of the ending; progress is saved as 4 about
        // 37.5 s later.
        Run(() => endNoise.enabled, 10f);
        float endStart = Time.time;
        Run(() => Globals.save_LevelProgress == 4, 40f);
        float saved = Time.time - endStart;
        Assert.Equal(36.5f + 1f, saved, 1); // the end timer starts at -1
        // At save time, ring 3 has turned to face forward, and no level has been loaded until the
        // menu follows within 5 s.
        Assert.Equal(2, bg3.GetChild(1).childCount);
        Assert.True(Vector3.Angle(bg3.up, Vector3.forward) < 1f);
        Assert.Equal("", Application.loadedLevelName);
        Run(() => Application.loadedLevelName == "Level_Menu", 5f);
        log.WriteLine("end rotation at " + endStart + ", saved " + saved + " s into it, menu at " + (Time.time - endStart));
        // The menu loads about 39 s into the ending, after which there are no further flares and
        // no deaths.
        Assert.Equal(38f + 1f, Time.time - endStart, 1);
        Assert.Equal(25, beams.Count);
        Assert.Equal(0, deaths);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(KeyCode.RightArrow, 1, 0)]
    [InlineData(KeyCode.DownArrow, 0, -1)]
    public void TheStickAimsTheBeamAndOnlyAnInitialCubeThatHasEnteredIsHit(KeyCode key, int x, int y)
    {
        // With shooting off, Drive never presses keys, so the key held here stays down for the
        // whole test.
        shooting = false;
        Begin();
        EngineHost.Hold(key);
        Run(() => beams.Count == 1, 8f);
        // The first flare comes at step 29 ≈ 6.21 s. It points along the held key at 9.4 units,
        // with the beam's z angle at 90° for Right and 0° for Down.
        Assert.Equal(29 * 3f / 14f, Time.time, 1);
        Near(new Vector3(x * 9.4f, y * 9.4f, 1f), beams[0]);
        Assert.Equal(x != 0 ? 90f : 0f, beam.transform.eulerAngles.z, 1);
        Assert.Equal(0, pattern.GetBossProgressIndex());
        Run(() => beams.Count == 2, 4f);
        // Progress becomes 1 and a hit is logged only for an upward aim (y == 1); the initial cube
        // is above the core, and both rows aim elsewhere.
        Assert.Equal(y == 1 ? 1 : 0, pattern.GetBossProgressIndex());
        Assert.Equal(y == 1, events.Contains("initial hit"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AnAttackingCubeLeftUnshotKillsThePlayerAndTheRespawnRestartsThePart()
    {
        // Only the initial cube is shot, so the first attack cube is left to attack the player.
        shootCubes = false;
        Begin();
        Run(() => spawns == 1, 15f);
        float spawnedAt = Time.time;
        DirectionCubeAttack cube = cubes.Find(c => c.gameObject.activeSelf);
        Quaternion face = cube.gfx.localRotation;
        // Two direct hits a frame apart; 0.5 s later the cube face must be back within 1° of its
        // start.
        cube.LaserHit(null);
        EngineHost.Frame();
        cube.LaserHit(null);
        EngineHost.Seconds(0.5f);
        Assert.True(Quaternion.Angle(face, cube.gfx.localRotation) < 1f, "two hits turn the face a full turn");
        Run(() => deaths == 1, 6f);
        float killedAt = Time.time;
        // The kill comes 15 steps (15 × 3/14 ≈ 3.21 s) plus 2 s ≈ 5.21 s after the spawn.
        Assert.Equal(15 * 3f / 14f + 2f, killedAt - spawnedAt, 1);
        Assert.False(cube.gameObject.activeSelf);
        Run(() => events.Contains("respawned"), 2f);
        // The respawn follows 0.85 s after the kill, with progress back at 0, every attack cube
        // inactive and the player back at C a frame later.
        Assert.Equal(0.85f, Time.time - killedAt, 2);
        Assert.Equal(0, pattern.GetBossProgressIndex());
        Assert.All(cubes, c => Assert.False(c.gameObject.activeSelf));
        EngineHost.Frame();
        Assert.Equal(C, player.transform.position);
        // Shooting is turned back on; the initial cube is hit again before the next attack, after
        // which progress reads 2.
        shootCubes = true;
        int before = spawns;
        Run(() => spawns == before + 1, 12f);
        Assert.Equal(new[] { "initial hit", "killed", "respawned", "initial hit" }, events);
        Assert.Equal(2, pattern.GetBossProgressIndex());
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(false, "part 1")]
    [InlineData(true, "part 2")]
    public void ADeathKeepsAFinishedPartOnlyOnceTheInitialCubeIsHitAfterIt(bool hitAfterPart, string next)
    {
        Begin();
        Run(() => events.Contains("part 1"), 40f);
        // In the second row, the run waits for the third event, the "initial hit" that follows
        // part 1, before killing the player.
        if (hitAfterPart) Run(() => events.Count == 3, 10f);
        EngineHost.Seconds(0.5f);
        player.Kill();
        // The run waits for the second part event; it repeats "part 1" unless the initial cube was
        // hit after part 1, in which case it is "part 2".
        Run(() => events.FindAll(e => e.StartsWith("part")).Count == 2, 45f);
        Assert.Equal(next, events[events.Count - 1]);
        Assert.Equal(1, deaths);
        Assert.Empty(EngineHost.Errors);
    }
}
