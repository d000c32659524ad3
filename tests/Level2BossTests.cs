/*
 * Builds the second level's boss area in code and steps the engine frame by frame to check its
 * beat-timed behaviour. Each test composes a scene from the builders. Scene lays out the player,
 * camera, floor, colour sphere and boss root under the stage. Tunnel, Fight, Bombs and Gate add
 * the boss parts and wire them together through shared fields such as scrolling, zone, sphere and
 * boss, and Load then switches the stage on. The builders must run in that order because later
 * ones read what earlier ones set: Fight and Bombs read scrolling, Fight finds ScalePivot's walls
 * by path, and Gate reads master and ScalePivot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Level2BossTests : World
{
    /// <summary>
    /// Centre x of the tunnel, away from the gate room near x=12; every boss part is placed from
    /// this offset, e.g. lanes from X-7=93 to X+7=107.
    /// </summary>
    const float X = 100f;
    readonly ITestOutputHelper log;
    public Level2BossTests(ITestOutputHelper log) { this.log = log; }

    /// <summary>
    /// Set by the builders and read by later builders and the tests; xUnit makes a new instance per
    /// test, so each test starts with these empty.
    /// </summary>
    MyCharacterController player;
    GlobalBeatMaster master;
    Transform stage, boss;
    ColorSphere sphere;
    FloatZone zone;
    FlyScrolling scrolling;
    TunnelBossSequence waves;
    TunnelBossEndSequence end;
    TunnelBossEvilBlock evil;
    BossGate gate;
    TunnelBossWarp warp;
    /// <summary>
    /// One material instance shared by the sphere's playground, every scheme's playground and the
    /// colour system's bossPlaygroundMaterial.
    /// </summary>
    readonly Material playground = new Material(Shader.Find("Standard")) { name = "l2_Playground", color = Color.white };
    /// <summary>
    /// The ten attack blocks Fight creates, without the template; SpawnWatch tracks exactly these.
    /// </summary>
    readonly List<TunnelBossBlock> blocks = new List<TunnelBossBlock>();

    // Beat clock, player, camera, death and the levels folder (spawn at spawn); the level's parts go under the inactive stage.
    void Scene(Vector3 spawn)
    {
        master = Level.BeatMaster();
        player = Level.Player(spawn);
        // Gives the renderer on the camera's first child a fresh material of its own.
        Level.Camera(player.gameObject).transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Level.Death(0.5f);
        GameObject levels = Level.Levels(spawn);
        levels.GetComponentInChildren<SpawnPoint>().spawnPlayerOnGround = false;
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(0f, -1f, 0f), new Vector3(30f, 1f, 1f), "Default"));
        stage = Level.Inactive("Stage", levels.transform, Vector3.zero).transform;
        // The sphere at (12,2): openCurve goes from 0 to 1 over one unit of time, and expandCurve
        // reaches 60 at time 2.
        GameObject s = Part("ColorSphere", stage, 12f, 2f, typeof(ColorSphere));
        sphere = s.GetComponent<ColorSphere>();
        sphere.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        sphere.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 60f));
        sphere.halfCircle = Mesh("HalfCircle", s.transform, 12f, 2f, new Material(Shader.Find("Standard"))).gameObject;
        sphere.keyHoles.Add(Part("KeyHole", stage, 12f, 4f));
        sphere.GateAnmation = Anim("GateAnimation", s.transform, 12f, 2f, "gateLeft");
        sphere.GateRendererUp = Mesh("GateUp", sphere.GateAnmation.transform, 12f, 3f, new Material(Shader.Find("Standard")));
        sphere.GateRendererDown = Mesh("GateDown", sphere.GateAnmation.transform, 12f, 1f, new Material(Shader.Find("Standard")));
        // Both gate colour slots hold the same material instance.
        sphere.GateBackgroundColor = sphere.GatePlaygroundColor = new Material(Shader.Find("Standard"));
        // Adds a Playground child with a dark grey target; the first test keeps this target
        // material and expects its colour to end blue.
        ColorChange(s.transform, new Color(0.2f, 0.2f, 0.2f));
        boss = Part("BossLevel", stage, X, 0f).transform;
    }

    // The stage is loaded: every part wakes at once, then the levels manager and the colour systems.
    void Load()
    {
        stage.gameObject.SetActive(true);
        Level.LevelsManager();
        Level.ColorSystems();
    }

    /// <summary>
    /// Creates the object with the given components through Level.Inactive, then sets it active.
    /// Under a parent that is still inactive, such as the stage before Load, the object only
    /// becomes active in the hierarchy when that parent does, so callers can still fill in fields
    /// before any component wakes.
    /// </summary>
    static GameObject Part(string name, Transform parent, float x, float y, params Type[] types)
    {
        GameObject go = Level.Inactive(name, parent, new Vector3(x, y, 0f), types);
        go.SetActive(true);
        return go;
    }

    /// <summary>
    /// Appends a MeshRenderer to the requested types and assigns sharedMaterial, so every mesh
    /// built from one material uses that one instance.
    /// </summary>
    static Renderer Mesh(string name, Transform parent, float x, float y, Material material, params Type[] types)
    {
        Renderer r = Part(name, parent, x, y, types.Append(typeof(MeshRenderer)).ToArray()).GetComponent<Renderer>();
        r.sharedMaterial = material;
        return r;
    }

    /// <summary>
    /// Puts a BoxCollider2D first and scales the object to w by h, so the default-sized collider
    /// follows the scale; e.g. TunnelLeft at x=90.5 with w=1 spans 90..91.
    /// </summary>
    static Renderer Box(string name, Transform parent, float x, float y, float w, float h, bool trigger, params Type[] types)
    {
        Renderer r = Mesh(name, parent, x, y, Level.blockMaterial, types.Prepend(typeof(BoxCollider2D)).ToArray());
        r.transform.localScale = new Vector3(w, h, 1f);
        r.GetComponent<BoxCollider2D>().isTrigger = trigger;
        return r;
    }

    /// <summary>
    /// Places the Playground child at the parent's world position. The given colour only becomes
    /// the target material; the shown material is always the shared playground.
    /// </summary>
    ColorChange ColorChange(Transform parent, Color color)
    {
        ColorChange c = Part("Playground", parent, parent.position.x, parent.position.y, typeof(ColorChange)).GetComponent<ColorChange>();
        c.sharedMaterial = playground;
        c.targetColorMaterial = new Material(Shader.Find("Standard")) { color = color };
        return c;
    }

    /// <summary>
    /// Registers an empty one-second clip under the given name and makes it the default clip, so
    /// a[clip] resolves.
    /// </summary>
    static Animation Anim(string name, Transform parent, float x, float y, string clip)
    {
        Animation a = Part(name, parent, x, y, typeof(Animation)).GetComponent<Animation>();
        a.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
        a.clip = a[clip].clip;
        return a;
    }

    /// <summary>
    /// Each listener lists the steps of a bar of the given length; e.g. Beats(boss, 16, 12) names
    /// step 12 of a 16-step bar.
    /// </summary>
    static BeatListener Beats(Transform parent, int length, params int[] ids)
    {
        BeatListener b = Part("Beats", parent, 0f, 0f, typeof(BeatListener)).GetComponent<BeatListener>();
        b.beatLength = length;
        b.beatIds = new List<int>(ids);
        return b;
    }

    /// <summary>
    /// Builds the source inactive and gives it a silent stereo clip of 44100*120 = 5,292,000 frames
    /// at 44100 Hz, which is 120 s. It clears playOnAwake before Level.Active switches it on,
    /// because an enabled AudioSource with playOnAwake set starts playing.
    /// </summary>
    static GameObject Sound(string name, Transform parent, params Type[] types)
    {
        GameObject go = Level.Inactive(name, parent, parent.position, types.Prepend(typeof(AudioSource)).ToArray());
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 120, 2, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go);
    }

    /// <summary>
    /// beatLayer defaults to -1; only BossMusic and TunnelMusic pass 5, the layer the warp
    /// listeners also use.
    /// </summary>
    static AudioSyncLayer Layer(string name, Transform parent, int beatLayer = -1)
    {
        AudioSyncLayer l = Sound(name, parent, typeof(AudioSync), typeof(AudioSyncLayer)).GetComponent<AudioSyncLayer>();
        l.beatLayer = beatLayer;
        return l;
    }

    // The tunnel at x=100: float zone from y=-8 to 16 with a stop-float trigger at its top, tunnel top y=12 with the
    // doors beside it, scrolling wall blocks, the fly scrolling (a 3D trigger at the spawn starts it when asked).
    void Tunnel(bool scrollTrigger)
    {
        // Both tunnel walls sit under ScalePivot, which the warp receives as scalePivot and whose
        // renderers the first test checks.
        Transform pivot = Part("ScalePivot", boss, X, 0f).transform;
        // The walls at x=90.5 and 109.5 are 1 wide and 40 high. They leave an inner gap of
        // 91..109, the same 18 units as the float zone's width.
        Box("TunnelLeft", pivot, X - 9.5f, 0f, 1f, 40f, false);
        Box("TunnelRight", pivot, X + 9.5f, 0f, 1f, 40f, false);
        zone = Box("FloatZone", boss, X, 4f, 18f, 24f, true, typeof(FloatZone)).GetComponent<FloatZone>();
        // Centred at y=15 with height 2, the trigger covers y 14..16, the top edge of the zone.
        StopFloatZoneTrigger stop = Box("StopFloat", boss, X, 15f, 18f, 2f, true, typeof(StopFloatZoneTrigger)).GetComponent<StopFloatZoneTrigger>();
        stop.floatZone = zone;
        // beat1 is step 0 of a 4-step bar; beat2 is a 16-step listener with no steps listed.
        stop.beat1 = Beats(boss, 4, 0);
        stop.beat2 = Beats(boss, 16);
        // The 3D trigger is scaled 18x10x2 around (100,0), covering x 91..109 and y -5..5. This is
        // where the death and bomb tests spawn the player.
        GameObject fly = Part("FlyScrolling", boss, X, 0f, typeof(MeshRenderer), typeof(BoxCollider), typeof(FlyScrolling));
        fly.GetComponent<BoxCollider>().isTrigger = true;
        fly.GetComponent<BoxCollider>().enabled = scrollTrigger;
        fly.transform.localScale = new Vector3(18f, 10f, 2f);
        scrolling = fly.GetComponent<FlyScrolling>();
        scrolling.colorSphere = sphere;
        scrolling.floatZone = zone;
        scrolling.tunnelTopPos = Part("TunnelTop", boss, X, 12f).transform;
        scrolling.enabledWhenScrolling = Level.Inactive("WhenScrolling", boss, new Vector3(X, 0f, 0f));
        scrolling.scrollingBlocksParent = Part("ScrollingBlocks", boss, X, 0f).transform;
        // Four wall meshes at x=91.5 and y=-10, -5, 0 and 5; the first test reads Wall3, child 3
        // at y=5, to measure the scroll.
        for (int i = 0; i < 4; i++) Mesh("Wall" + i, scrolling.scrollingBlocksParent, X - 8.5f, -10f + 5f * i, Level.blockMaterial);
    }

    TunnelBossBlock Block(Transform up, Transform down)
    {
        // Blocks wait at (100,30) above the tunnel, and all share the up and down marks that Fight
        // sets at y=8 and y=-8.
        GameObject go = Part("Block", boss, X, 30f, typeof(TunnelBossBlock));
        TunnelBossBlock b = go.GetComponent<TunnelBossBlock>();
        b.gfx = Mesh("Gfx", go.transform, X, 30f, Level.blockMaterial).transform;
        b.tunnelUpPos = up;
        b.tunnelDownPos = down;
        return b;
    }

    BeatBlockSequence Laser(float x, float y, bool materialMaster)
    {
        GameObject go = Part("Laser", boss, x, y, typeof(BeatBlockSequence));
        go.GetComponent<BeatBlockSequence>().isMaterialMaster = materialMaster;
        // Stacks three 1x1 LaserBlock boxes at y, y+1 and y+2, each with one Beam mesh as its only
        // child. The end-sequence death test reads child 0 of the beat blocks to check that the
        // beams are off.
        for (int i = 0; i < 3; i++) Mesh("Beam", Box("LaserBlock", go.transform, x, y + i, 1f, 1f, false).transform, x, y + i, Level.blockMaterial);
        return go.GetComponent<BeatBlockSequence>();
    }

    // The fight: waves of tunnel blocks (bar of 16 steps: spawns on 2..10, -1 blocks strike on 12 and end the wave, +1 blocks strike on 14),
    // the end sequence with its evil cube (strikes on steps 0 and 8) and lasers, the colour system.
    void Fight()
    {
        Transform up = Part("TunnelUp", boss, X, 8f).transform, down = Part("TunnelDown", boss, X, -8f).transform;
        GameObject wavesGo = Part("Waves", boss, X, 0f, typeof(BeatListener), typeof(TunnelBossSequence));
        wavesGo.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        waves = wavesGo.GetComponent<TunnelBossSequence>();
        waves.flyScrolling = scrolling;
        // The template is a separate Block, so its movement never counts as a spawn in SpawnWatch.
        waves.attackBlockTemplate = Block(up, down).gameObject;
        waves.attackPatternSimple = Sound("Simple", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        waves.attackPatternComplex = Sound("Complex", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        // Lanes start at x=93. The spawn x values the tests expect step by 3.5: 93, 96.5, 100,
        // 103.5, 107.
        waves.leftBorderSpawnPos = Part("LeftBorder", boss, X - 7f, 0f).transform;
        // The simple pattern lists four spawn steps (2,4,6,8) and the complex one five (2..10).
        // The first test expects four spawns in waves 0..5 and five in waves 6..9.
        waves.simpleAttackListener = Beats(boss, 16, 2, 4, 6, 8);
        waves.complexAttackListener = Beats(boss, 16, 2, 4, 6, 8, 10);
        waves.preAttackListener = Beats(boss, 16, 11);
        waves.attackListener = Beats(boss, 16, 12);
        waves.preAttackListener2 = Beats(boss, 16, 13);
        waves.attackListener2 = Beats(boss, 16, 14);
        waves.attackSound1 = Sound("Attack1", boss).GetComponent<AudioSource>();
        waves.attackSound2 = Sound("Attack2", boss).GetComponent<AudioSource>();
        for (int i = 0; i < 10; i++) blocks.Add(Block(up, down));
        // A copy of the list, so the waves component and SpawnWatch hold separate lists over the
        // same ten blocks.
        waves.attackBlocks = new List<TunnelBossBlock>(blocks);

        // The evil cube starts at (100,12), the tunnel top; the end-sequence death test expects it
        // back there after respawn.
        GameObject evilGo = Part("EvilBlock", boss, X, 12f, typeof(TunnelBossEvilBlock));
        evil = evilGo.GetComponent<TunnelBossEvilBlock>();
        evil.gfx = Mesh("Gfx", evilGo.transform, X, 12f, Level.blockMaterial).transform;
        evil.leftUpPos = Part("LeftUp", boss, X - 7f, 8f).transform;
        evil.rightDownPos = Part("RightDown", boss, X + 7f, -8f).transform;
        evil.attackListener = Beats(boss, 16, 0, 8);
        evil.attackListener2 = Beats(boss, 16, 4);
        evil.preAttackListener = Beats(boss, 16, 6, 14);
        evil.preAttackListener2 = Beats(boss, 16, 2);
        evil.normalLeft = Part("NormalLeft", boss, X - 7f, 0f);
        evil.normalRight = Part("NormalRight", boss, X + 7f, 0f);
        evil.tightLeft = Part("TightLeft", boss, X - 5f, 6f);
        evil.tightRight = Part("TightRight", boss, X + 5f, 6f);
        evil.attackSound = Sound("EvilAttack", boss).GetComponent<AudioSource>();
        evil.tunnelTopPos = scrolling.tunnelTopPos;

        end = Part("EndSequence", boss, X, 0f, typeof(TunnelBossEndSequence)).GetComponent<TunnelBossEndSequence>();
        waves.endSequence = end;
        end.colorSphere = sphere;
        end.finalPlaygroundColor = new Material(Shader.Find("Standard")) { color = Color.cyan };
        end.evilBlock = evil;
        end.flyScrolling = scrolling;
        // The master laser sits far below at y=-40. The five lasers at y=-6 and x = 93 + 3.5i,
        // from 93 to 107, line up with the five pre-laser markers.
        end.masterBlock = Laser(X, -40f, true);
        end.blockSequences = Enumerable.Range(0, 5).Select(i => Laser(X - 7f + 3.5f * i, -6f, false)).ToList();
        end.preLasers = Enumerable.Range(0, 5).Select(i => Part("PreLaser", boss, X - 7f + 3.5f * i, -6f)).ToList();
        end.translatingWalls = Part("TranslatingWalls", boss, X, 30f);
        end.translatingWallsTarget = Part("WallsTarget", boss, X, 25f);
        end.enterSceneBeat = Beats(boss, 16, 0);
        end.evilCubeAttackBeat = Beats(boss, 16, 0, 8);
        end.prepreTurnOnLaserBeat = Beats(boss, 16, 2);
        end.preTurnOnLaserBeat = Beats(boss, 16, 4);
        end.turnOnLaserBeat = Beats(boss, 16, 6);
        end.laserWarningBeat = Beats(boss, 16, 10);
        end.endScrollingBeat = Beats(boss, 16, 0);
        end.endSoundLayer = Layer("EndSound", boss);
        end.laserSound = Sound("LaserSound", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        end.endSoundReverse = Layer("EndSoundReverse", boss);
        // Each door is 9 wide at y=11.5, so the left spans x 82..91 and the right 109..118, each
        // ending at a wall's inner face. The first test expects both moved 9.73 inward: the left
        // centre from 86.5 to 96.23, the right from 113.5 to 103.77.
        end.endWallLeft = Box("DoorLeft", boss, X - 13.5f, 11.5f, 9f, 1f, false).transform;
        end.endWallRight = Box("DoorRight", boss, X + 13.5f, 11.5f, 9f, 1f, false).transform;
        // Door renderers start off. The first test expects the left one on after the waves, and
        // the end-sequence death test waits for it.
        end.endWallLeft.GetComponent<Renderer>().enabled = end.endWallRight.GetComponent<Renderer>().enabled = false;
        end.tunnelTopPos = scrolling.tunnelTopPos;
        // Found by path, so Tunnel must run first and keep the names ScalePivot, TunnelLeft and
        // TunnelRight.
        end.wallToMakeTriggerWhenDoorsStartClosing1 = boss.Find("ScalePivot/TunnelLeft").GetComponent<Collider2D>();
        end.wallToMakeTriggerWhenDoorsStartClosing2 = boss.Find("ScalePivot/TunnelRight").GetComponent<Collider2D>();

        TunnelBossColorSystem colors = Part("ColorSystem", boss, X, 0f, typeof(TunnelBossColorSystem)).GetComponent<TunnelBossColorSystem>();
        Color[] schemes = { Color.white, Color.red, Color.green, Color.blue };
        colors.colorSphere = sphere;
        // The ColorChange for each of the four colours is made under its own Scheme object, and
        // that Scheme transform, not the Playground, goes into colorSchemes.
        colors.colorSchemes = schemes.Select(c => ColorChange(Part("Scheme", boss, X, 0f).transform, c).transform.parent).ToList();
        colors.playgroundMaterials = schemes.Select(c => new Material(Shader.Find("Standard")) { color = c }).ToList();
        colors.tunnelBossSequence = waves;
        colors.evilBlock = evil;
        colors.AreasWithBossPlayground = new List<GameObject> { boss.Find("ScalePivot").gameObject };
        colors.bossPlaygroundMaterial = playground;
        colors.tunnelTopPos = scrolling.tunnelTopPos;
        // A marker at y=13.5, 1.5 above the tunnel top at 12.
        colors.playerHasBeenAboveThis = Part("AbovePivot", boss, X, 13.5f).transform;
    }

    // The gate at x=12 (opened by its cheat use) whose colour sphere starts the warp to the tunnel; the boss level
    // plays on layer 5 and its warp listeners count from the gate's beat reset.
    void Gate()
    {
        // Boss music on layer 5 is appended to the master's music layers, and previousMusicLayer
        // then takes musicLayers[0].
        AudioSyncLayer bossMusic = Layer("BossMusic", master.transform, 5);
        master.musicLayers.Add(bossMusic.gameObject);
        // A trigger at (12,1.5) scaled 2x4 covers y -0.5..3.5 in the gate room.
        GameObject g = Part("BossGate", stage, 12f, 1.5f, typeof(BoxCollider2D), typeof(BeatListener), typeof(BossGate));
        g.GetComponent<BoxCollider2D>().isTrigger = true;
        g.transform.localScale = new Vector3(2f, 4f, 1f);
        g.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        gate = g.GetComponent<BossGate>();
        gate.colorSphere = sphere;
        gate.musicLayer = bossMusic;
        gate.previousMusicLayer = master.musicLayers[0].GetComponent<AudioSyncLayer>();
        gate.useSound = Layer("UseSound", g.transform);
        gate.bossLevel = boss.gameObject;
        gate.bossLevelTeleportTarget = Part("BossTarget", stage, X, 0f);
        GameObject fx = Part("BossEffect", stage, 12f, 2f, typeof(BeatListener), typeof(ColorSphereBossEffect));
        // The effect lists steps 0, 4, 8 and 12.
        fx.GetComponent<BeatListener>().beatIds = new List<int> { 0, 4, 8, 12 };
        ColorSphereBossEffect effect = fx.GetComponent<ColorSphereBossEffect>();
        effect.bossGate = gate;
        effect.colorSphere = sphere;
        for (int i = 0; i < 2; i++) effect.gatesToScale.Add(Anim("ScaledGate", stage, 12f, 2f, "grow").transform);

        warp = Part("Warp", boss, X, 0f, typeof(TunnelBossWarp)).GetComponent<TunnelBossWarp>();
        warp.beatSwitch = gate;
        warp.scalePivot = boss.Find("ScalePivot");
        warp.warpSound = Layer("WarpSound", boss);
        warp.gateOpened = Layer("GateOpened", boss);
        warp.musicLayer = Layer("TunnelMusic", boss, 5);
        // Warp-in is step 24 of a 32-step bar and scroll start is step 40 of a 64-step bar, both
        // on layer 5. The scroll listener does not loop.
        warp.warpInBeatListener = Beats(boss, 32, 24);
        warp.startScrollBeatListener = Beats(boss, 64, 40);
        warp.warpInBeatListener.beatLayer = warp.startScrollBeatListener.beatLayer = 5;
        warp.startScrollBeatListener.loop = false;
        warp.flyScrolling = scrolling;
        warp.backgroundColorChange = Part("Background", stage, 0f, 0f, typeof(ColorChange)).GetComponent<ColorChange>();
        warp.menuGreyMaterial = new Material(Shader.Find("Standard")) { color = Color.grey };
        // The gate-room mesh is the only object listed; the first test expects it inactive after
        // the warp.
        warp.objectsToNotRenderAfterWarp = new List<GameObject> { Mesh("GateRoom", stage, 12f, 6f, Level.blockMaterial).gameObject };
    }

    [Fact]
    public void GateSphereWarpsIntoTheTunnelWhoseWavesAndEndSequenceCompleteLevel2()
    {
        // Spawns at (0,1) in the gate room with the fly trigger off, so scrolling can only start
        // through the warp.
        Scene(new Vector3(0f, 1f, 0f));
        Tunnel(false);
        Fight();
        Gate();
        Level.Savepoint(stage.gameObject, new Vector3(X, 0f, 0f)).spawnPlayerOnGround = false;
        Load();
        int resets = 0, steps = 0;
        // steps counts onBeat calls since the latest beat reset, and resets counts the resets
        // themselves.
        master.onBeatReset += () => { resets++; steps = 0; };
        master.onBeat += i => steps++;
        var attacks = new List<int>();
        waves.attack += attacks.Add;
        var strikes = new List<int>();
        evil.attack += strikes.Add;
        Transform pivot = warp.scalePivot;
        // Keeps the sphere's own target material; the end of the test expects this same instance
        // to have colour blue, the last of the four schemes.
        Material sphereColor = sphere.GetComponentInChildren<ColorChange>().targetColorMaterial;
        EngineHost.Seconds(1f);
        // One second after loading, the boss root is expected off until the gate is used.
        Assert.False(boss.gameObject.activeSelf);
        bool pausedOnExpand = false;
        // Records whether player logic was paused at the moment the sphere begins expanding.
        sphere.colorSphereExpanding += () => pausedOnExpand = player.IsLogicPause();

        gate.CheatUse();
        // A 12 s budget is 720 frames in Run.
        Run(() => pausedOnExpand, 12f);
        log.WriteLine("expanded at step " + steps + " player " + player.transform.position);
        Assert.True(boss.gameObject.activeSelf);
        Assert.All(pivot.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
        // 8 * 1.33 = 10.64, compared to 3 decimals.
        Assert.Equal(8f * 1.33f, player.movementSpeed, 3);
        Assert.True(Globals.Camera.GetComponent<CameraScript>().GetXAxisLocked());

        // Waits for the exact x of the teleport target; steps must then read 25.
        Run(() => player.transform.position.x == X, 5f);
        Assert.Equal(25, steps);
        Near(new Vector3(X, 0f, 0f), player.transform.position);
        Vector3 cam = Globals.Camera.transform.position;
        log.WriteLine("teleported at step 24, camera " + cam);
        Assert.Equal(X + Globals.Camera.GetComponent<CameraScript>().GetCurrentOffset().x, cam.x, 3);
        Assert.Equal(-10f, cam.z);
        Assert.All(pivot.GetComponentsInChildren<Renderer>(), r => Assert.True(r.enabled));
        Assert.True(player.IsLogicPause());
        float t = Time.time;
        Run(() => !player.IsLogicPause(), 3f);
        log.WriteLine("resumed " + (Time.time - t) + " s after the teleport");
        // Logic is expected to resume between 1.6 and 1.72 s after the teleport.
        Assert.InRange(Time.time - t, 1.6f, 1.72f);
        Assert.Equal(Vector3.one, pivot.localScale);
        Assert.False(warp.objectsToNotRenderAfterWarp[0].activeSelf);
        Assert.Same(warp.menuGreyMaterial, warp.backgroundColorChange.targetColorMaterial);

        int scrollStep = -1;
        scrolling.scrollStarted += () => scrollStep = steps;
        Run(() => scrolling.enabledWhenScrolling.activeSelf, 3f);
        // Scrolling is expected to start with steps at 40, after the second reset.
        Assert.Equal(40, scrollStep);
        Assert.Equal(2, resets);
        Assert.Equal(0f, zone.floatSpeed);
        Assert.True(warp.musicLayer.GetComponent<AudioSource>().isPlaying);
        Assert.False(warp.warpSound.GetComponent<AudioSource>().isPlaying);
        // Wall3 should fall 1.5 in 0.25 s, 6 units per second, compared to one decimal.
        float wallY = scrolling.scrollingBlocksParent.GetChild(3).localPosition.y;
        EngineHost.Seconds(0.25f);
        Assert.Equal(wallY - 1.5f, scrolling.scrollingBlocksParent.GetChild(3).localPosition.y, 1);

        var spawns = new List<(int wave, float x)>();
        Func<bool> watch = SpawnWatch(spawns, attacks);
        // watch comes first in the condition so it runs on every check; 75 s is 4500 frames.
        Run(() => watch() && !scrolling.enabledWhenScrolling.activeSelf, 75f);
        log.WriteLine("attacks " + string.Join(",", attacks) + "; evil strikes " + string.Join(",", strikes) + "; scroll stopped at " + Time.time);
        // Ten waves report 1..10. Wave 0 skips the centre lane 100, and wave 6 takes it second.
        Assert.Equal(Enumerable.Range(1, 10), attacks);
        Assert.Equal(new[] { 4, 4, 4, 4, 4, 4, 5, 5, 5, 5 }, Enumerable.Range(0, 10).Select(w => spawns.Count(s => s.wave == w)));
        Assert.Equal(new[] { 93f, 96.5f, 103.5f, 107f }, spawns.Where(s => s.wave == 0).Select(s => s.x));
        Assert.Equal(new[] { 93f, 100f, 107f, 96.5f, 103.5f }, spawns.Where(s => s.wave == 6).Select(s => s.x));
        // The evil cube reports strikes 0..10, eleven in all.
        Assert.Equal(Enumerable.Range(0, 11), strikes);
        Assert.Equal(6f, zone.floatSpeed);
        // After scrolling, every wall stays between y=-10 and 7.5.
        Assert.All(scrolling.scrollingBlocksParent.Cast<Transform>(), w => Assert.InRange(w.localPosition.y, -10f, 7.5f));
        Assert.True(end.endWallLeft.GetComponent<Renderer>().enabled);
        Assert.True(end.wallToMakeTriggerWhenDoorsStartClosing1.isTrigger);
        Assert.Same(end.finalPlaygroundColor, sphere.GetComponentInChildren<ColorChange>().targetColorMaterial);
        Assert.Equal(Color.blue, sphereColor.color);

        // Completion shows as save_LevelProgress reaching 3, within 8 s.
        Run(() => Globals.save_LevelProgress == 3, 8f);
        log.WriteLine("Level2Completed at player " + player.transform.position + ", doors " + end.endWallLeft.position.x + " / " + end.endWallRight.position.x);
        Assert.True(player.IsOnGround());
        Assert.Equal(12.5f, player.transform.position.y, 1);
        // 86.5 + 9.73 = 96.23 and 113.5 - 9.73 = 103.77, to two decimals.
        Assert.Equal(X - 13.5f + 9.73f, end.endWallLeft.position.x, 2);
        Assert.Equal(X + 13.5f - 9.73f, end.endWallRight.position.x, 2);
        Assert.Equal(Color.white, player.visualPlayer.GetColor());
        Assert.False(Globals.Camera.GetComponent<CameraScript>().GetXAxisLocked());
        Assert.Empty(EngineHost.Errors);
    }

    // Spawns of tunnel blocks seen frame by frame (a block jumps to its entry point), with the wave index at the time.
    Func<bool> SpawnWatch(List<(int wave, float x)> spawns, List<int> attacks)
    {
        // The snapshot is taken when the watch is made, so displacements from before that never
        // count; each call compares against the previous call's positions.
        var last = blocks.ToDictionary(b => b, b => b.transform.position);
        return () =>
        {
            foreach (TunnelBossBlock b in blocks)
            {
                // A move of more than 1 unit between two calls counts as a spawn, tagged with
                // attacks.Count, the number of waves ended so far (0 during the first wave). It
                // must be called every frame, or ordinary motion could add up past 1.
                if ((b.transform.position - last[b]).magnitude > 1f) spawns.Add((attacks.Count, b.transform.position.x));
                last[b] = b.transform.position;
            }
            // Always true, so it can lead an && in Run without ending the wait.
            return true;
        };
    }

    [Theory]
    [InlineData(2, 0)]
    [InlineData(6, 4)]
    public void DeathDuringTheWavesRestartsThemAtWaveZeroOrFromTheSixthWaveOnAtWaveFour(int killedInWave, int restartWave)
    {
        // Spawns at (100,0) inside the 3D fly trigger, which Tunnel(true) enables, so scrolling
        // starts without the gate.
        Scene(new Vector3(X, 0f, 0f));
        Tunnel(true);
        Fight();
        Load();
        var attacks = new List<int>();
        waves.attack += attacks.Add;
        var spawns = new List<(int wave, float x)>();
        Func<bool> watch = SpawnWatch(spawns, attacks);
        // Kills only after two spawns have been seen in the chosen wave.
        Run(() => watch() && spawns.Count(s => s.wave == killedInWave) == 2, 40f);
        Assert.True(scrolling.enabledWhenScrolling.activeSelf);
        player.Kill();
        Run(() => watch() && !player.IsDead(), 3f);
        // After respawn, every attack block is expected inactive.
        Assert.All(blocks, b => Assert.False(b.gameObject.activeSelf));
        int attacksBefore = attacks.Count, spawnsBefore = spawns.Count;
        Run(() => watch() && attacks.Count == attacksBefore + 1, 8f);
        log.WriteLine("killed in wave " + killedInWave + ", next wave ended " + attacks.Last() + ", lanes " + string.Join(",", spawns.Skip(spawnsBefore).Select(s => s.x)));
        // The first wave ended after respawn reports restartWave + 1: 1 when restarting at wave 0,
        // 5 when restarting at wave 4.
        Assert.Equal(restartWave + 1, attacks.Last());
        // Wave 4 uses the same four lanes as wave 0, but with 107 before 103.5.
        float[] lanes = restartWave == 0 ? new[] { 93f, 96.5f, 103.5f, 107f } : new[] { 93f, 96.5f, 107f, 103.5f };
        Assert.Equal(lanes, spawns.Skip(spawnsBefore).Select(s => s.x));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DeathInTheEndSequenceSendsTheEvilCubeBackToEnterAgainAndItsStrikesStartOver()
    {
        Scene(new Vector3(X, 0f, 0f));
        Tunnel(false);
        Fight();
        Load();
        var strikes = new List<int>();
        evil.attack += strikes.Add;
        // Steps one frame before starting the end sequence directly, without the waves.
        EngineHost.Frame();
        end.StartSequence();
        // Kills after six strikes, in the middle of the sequence.
        Run(() => strikes.Count == 6, 20f);
        Renderer[] beams = end.blockSequences.SelectMany(s => s.GetBeatBlocks()).Select(b => b.transform.GetChild(0).GetComponent<Renderer>()).ToArray();
        log.WriteLine("killed after 6 strikes at " + Time.time + ": evil " + evil.transform.position + ", pre-lasers on " + end.preLasers.Count(p => p.activeSelf) + ", beams on " + beams.Count(r => r.enabled));
        player.Kill();
        Run(() => !player.IsDead(), 3f);
        // After respawn the cube is expected back at its start, (100,12).
        Assert.Equal(new Vector3(X, 12f, 0f), evil.transform.position);
        Assert.All(end.preLasers, p => Assert.False(p.activeSelf));
        Assert.All(beams, r => Assert.False(r.enabled));
        // Strikes are expected to count from 0 again, the full 0..10, before the left door
        // renderer turns on.
        strikes.Clear();
        Run(() => end.endWallLeft.GetComponent<Renderer>().enabled, 40f);
        log.WriteLine("doors closing at " + Time.time);
        Assert.Equal(Enumerable.Range(0, 11), strikes);
        Assert.Empty(EngineHost.Errors);
    }

    // The bomb run (bar of 16 steps: bombs spawn on 2..8 and fly at 4 units/s, explode on 12, the wave ends on 14);
    // the bullets' walls lie far out, so no bullet crosses the player at (100, -2.5).
    TunnelBulletBombsSequence Bombs()
    {
        GameObject go = Part("Bombs", boss, X, 0f, typeof(BeatListener), typeof(TunnelBulletBombsSequence));
        go.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        TunnelBulletBombsSequence bombs = go.GetComponent<TunnelBulletBombsSequence>();
        bombs.bulletsParent = Part("Bullets", boss, X, 0f).transform;
        bombs.flyScrolling = scrolling;
        // Bombs spawn from corners (93,8) and (93,-8).
        bombs.UpLeftSpawnPos = Part("UpLeft", boss, X - 7f, 8f).transform;
        bombs.DownLeftSpawnPos = Part("DownLeft", boss, X - 7f, -8f).transform;
        bombs.testSpawnSound = Sound("Spawn", boss).GetComponent<AudioSource>();
        bombs.explodeSound = Sound("Explode", boss).GetComponent<AudioSource>();
        bombs.endSound = Sound("End", boss).GetComponent<AudioSource>();
        bombs.fadeInTrack = Sound("FadeIn", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        // Both patterns list the same four steps.
        bombs.simpleBeat = Beats(boss, 16, 2, 4, 6, 8);
        bombs.complexBeat = Beats(boss, 16, 2, 4, 6, 8);
        bombs.attackBeat1 = Beats(boss, 16, 12);
        bombs.attackBeat2 = Beats(boss, 16, 14);
        bombs.endListener = Beats(boss, 16, 0);
        // The template bomb waits at (100,30) with a kinematic body, one Line mesh and one bullet
        // template as children.
        GameObject t = Part("Bomb", boss, X, 30f, typeof(MeshRenderer), typeof(Rigidbody), typeof(TunnelBulletBomb));
        t.GetComponent<Rigidbody>().isKinematic = true;
        t.GetComponent<Renderer>().sharedMaterial = Level.killerMaterial;
        TunnelBulletBomb bomb = t.GetComponent<TunnelBulletBomb>();
        bomb.speed = 4f;
        bomb.bulletsParent = bombs.bulletsParent;
        bomb.lines.Add(Mesh("Line", t.transform, X, 30f, Level.blockMaterial));
        BulletBossBullet bullet = Mesh("Bullet", t.transform, X, 30f, Level.killerMaterial, typeof(BulletBossBullet)).GetComponent<BulletBossBullet>();
        bullet.removeBulletTransform = Part("RemoveBullets", boss, X, 20f).transform;
        // The bullet walls sit at x=60 and 140 and at y=-40.
        bullet.wallLeft = Part("WallLeft", boss, X - 40f, 0f).transform;
        bullet.wallRight = Part("WallRight", boss, X + 40f, 0f).transform;
        bullet.wallDown = Part("WallDown", boss, X, -40f).transform;
        bomb.bulletTemplate = bullet.gameObject;
        bombs.tunnelBombTemplate = t;
        return bombs;
    }

    [Fact]
    public void BombsFlyInExplodeIntoFourDiagonalBulletsClearOnRespawnAndTheLastWaveEndsTheScrolling()
    {
        // The player stands at (100,-2.5), inside the fly trigger's y range of -5..5.
        Scene(new Vector3(X, -2.5f, 0f));
        Tunnel(true);
        TunnelBulletBombsSequence bombs = Bombs();
        Load();
        AudioSource fadeIn = bombs.fadeInTrack.GetComponent<AudioSource>();
        var seen = new List<TunnelBulletBomb>();
        // Collects every bomb found under bombs at each check and keeps destroyed ones in the
        // list, so seen.Count is the total spawned.
        Func<bool> watch = () =>
        {
            seen.AddRange(bombs.GetComponentsInChildren<TunnelBulletBomb>().Except(seen));
            return true;
        };
        EngineHost.Frame();
        bombs.StartSequence();
        Run(() => watch() && seen.Count == 2, 6f);
        Assert.True(scrolling.enabledWhenScrolling.activeSelf);
        // The first two bombs appear at x 96.5 and 103.5, and the second starts at y=12.
        Assert.Equal(new[] { 96.5f, 103.5f }, seen.Select(b => b.transform.position.x));
        Assert.Equal(12f, seen[1].transform.position.y, 1);
        EngineHost.Seconds(1.2f);
        // After 1.2 s both are expected at y=8, 4 units lower, which takes 1 s at speed 4.
        Assert.All(seen, b => Assert.Equal(8f, b.transform.position.y, 3));
        Vector3 at = seen[0].transform.position;
        // A destroyed object compares false, so this waits for the first bomb to be destroyed.
        Run(() => !seen[0], 2f);
        Assert.False(seen[1]);
        Assert.False(fadeIn.mute);
        BulletBossBullet[] bullets = bombs.bulletsParent.GetComponentsInChildren<BulletBossBullet>();
        // Eight bullets, four for each of the two bombs.
        Assert.Equal(8, bullets.Length);
        EngineHost.Seconds(0.2f);
        // Measures the first four bullets from the first bomb's last position. After 0.2 s each
        // should lie within 0.15 of a unit step along a different diagonal, e.g. (0.707, -0.707)
        // for (1,-1).
        var moved = bullets.Take(4).Select(b => b.transform.position - at).ToList();
        log.WriteLine("bomb at " + at + " bullets moved " + string.Join(" ", moved));
        foreach (Vector3 d in new[] { new Vector3(-1f, -1f, 0f), new Vector3(1f, -1f, 0f), new Vector3(-1f, 1f, 0f), new Vector3(1f, 1f, 0f) })
            Assert.Contains(moved, m => (m - d.normalized).magnitude < 0.15f);

        // 2 + 3 + 2 is all of waves 0 and 1 plus two bombs of wave 2.
        Run(() => watch() && seen.Count == 2 + 3 + 2, 10f);
        player.Kill();
        Run(() => watch() && !player.IsDead(), 3f);
        EngineHost.Frame();
        Assert.Empty(bombs.GetComponentsInChildren<TunnelBulletBomb>());
        Assert.True(fadeIn.mute);
        int restartAt = seen.Count;
        // Runs until the bullets parent is switched off, with a 40 s budget.
        Run(() => watch() && !bombs.bulletsParent.gameObject.activeSelf, 40f);
        log.WriteLine("bombs after the restart " + (seen.Count - restartAt) + ", run ended at " + Time.time);
        // Eight waves after the restart, 27 bombs in all.
        Assert.Equal(2 + 3 + 3 + 4 + 4 + 4 + 4 + 3, seen.Count - restartAt);
        Assert.False(scrolling.enabledWhenScrolling.activeSelf);
        Assert.Equal(6f, zone.floatSpeed);
        Assert.Equal(8f, player.movementSpeed);
        Assert.True(bombs.endSound.isPlaying);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Passes when the distance is at most tolerance, 0.05 by default.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected.ToString() + " got " + actual.ToString());
    }

    /// <summary>
    /// Checks done before each frame, so a condition that already holds steps no frame. It fails
    /// once maxSeconds*60 frames have run, e.g. 180 frames for 3 s.
    /// </summary>
    static void Run(Func<bool> done, float maxSeconds)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxSeconds * 60, "condition not reached");
            EngineHost.Frame();
        }
    }
}
