using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Level2BossTests : World
{
    const float X = 100f;
    readonly ITestOutputHelper log;
    public Level2BossTests(ITestOutputHelper log) { this.log = log; }

    MyCharacterController player;
    GlobalBeatMaster master;
    Transform stage, boss;
    ColorSphere sphere;
    FloatZone zone;
    FlyScrolling scrolling;
    TunnelBossSequence waves;
    TunnelBossEndSequence end;
    TunnelBossEvilBlock evil;
    readonly Material playground = new Material(Shader.Find("Standard")) { name = "l2_Playground", color = Color.white };
    readonly List<TunnelBossBlock> blocks = new List<TunnelBossBlock>();

    // Beat clock, player, camera, death and the levels folder (spawn at spawn); the level's parts go under the inactive stage.
    void Scene(Vector3 spawn)
    {
        master = Level.BeatMaster();
        player = Level.Player(spawn);
        Level.Camera(player.gameObject).transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Level.Death(0.5f);
        GameObject levels = Level.Levels(spawn);
        levels.GetComponentInChildren<SpawnPoint>().spawnPlayerOnGround = false;
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(0f, -1f, 0f), new Vector3(30f, 1f, 1f), "Default"));
        stage = Level.Inactive("Stage", levels.transform, Vector3.zero).transform;
        GameObject s = Part("ColorSphere", stage, 12f, 2f, typeof(ColorSphere));
        sphere = s.GetComponent<ColorSphere>();
        sphere.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        sphere.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 60f));
        sphere.halfCircle = Mesh("HalfCircle", s.transform, 12f, 2f, new Material(Shader.Find("Standard"))).gameObject;
        sphere.keyHoles.Add(Part("KeyHole", stage, 12f, 4f));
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

    static GameObject Part(string name, Transform parent, float x, float y, params Type[] types)
    {
        GameObject go = Level.Inactive(name, parent, new Vector3(x, y, 0f), types);
        go.SetActive(true);
        return go;
    }

    static Renderer Mesh(string name, Transform parent, float x, float y, Material material, params Type[] types)
    {
        Renderer r = Part(name, parent, x, y, types.Append(typeof(MeshRenderer)).ToArray()).GetComponent<Renderer>();
        r.sharedMaterial = material;
        return r;
    }

    static Renderer Box(string name, Transform parent, float x, float y, float w, float h, bool trigger, params Type[] types)
    {
        Renderer r = Mesh(name, parent, x, y, Level.blockMaterial, types.Prepend(typeof(BoxCollider2D)).ToArray());
        r.transform.localScale = new Vector3(w, h, 1f);
        r.GetComponent<BoxCollider2D>().isTrigger = trigger;
        return r;
    }

    ColorChange ColorChange(Transform parent, Color color)
    {
        ColorChange c = Part("Playground", parent, parent.position.x, parent.position.y, typeof(ColorChange)).GetComponent<ColorChange>();
        c.sharedMaterial = playground;
        c.targetColorMaterial = new Material(Shader.Find("Standard")) { color = color };
        return c;
    }

    static BeatListener Beats(Transform parent, int length, params int[] ids)
    {
        BeatListener b = Part("Beats", parent, 0f, 0f, typeof(BeatListener)).GetComponent<BeatListener>();
        b.beatLength = length;
        b.beatIds = new List<int>(ids);
        return b;
    }

    static GameObject Sound(string name, Transform parent, params Type[] types)
    {
        GameObject go = Part(name, parent, 0f, 0f, types.Prepend(typeof(AudioSource)).ToArray());
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 120, 2, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return go;
    }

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
        Transform pivot = Part("ScalePivot", boss, X, 0f).transform;
        Box("TunnelLeft", pivot, X - 9.5f, 0f, 1f, 40f, false);
        Box("TunnelRight", pivot, X + 9.5f, 0f, 1f, 40f, false);
        zone = Box("FloatZone", boss, X, 4f, 18f, 24f, true, typeof(FloatZone)).GetComponent<FloatZone>();
        StopFloatZoneTrigger stop = Box("StopFloat", boss, X, 15f, 18f, 2f, true, typeof(StopFloatZoneTrigger)).GetComponent<StopFloatZoneTrigger>();
        stop.floatZone = zone;
        stop.beat1 = Beats(boss, 4, 0);
        stop.beat2 = Beats(boss, 16);
        GameObject fly = Part("FlyScrolling", boss, X, 0f, typeof(MeshRenderer), typeof(BoxCollider), typeof(FlyScrolling));
        fly.GetComponent<BoxCollider>().isTrigger = true;
        fly.GetComponent<BoxCollider>().enabled = scrollTrigger;
        scrolling = fly.GetComponent<FlyScrolling>();
        scrolling.colorSphere = sphere;
        scrolling.floatZone = zone;
        scrolling.tunnelTopPos = Part("TunnelTop", boss, X, 12f).transform;
        scrolling.enabledWhenScrolling = Level.Inactive("WhenScrolling", boss, new Vector3(X, 0f, 0f));
        scrolling.scrollingBlocksParent = Part("ScrollingBlocks", boss, X, 0f).transform;
        for (int i = 0; i < 4; i++) Mesh("Wall" + i, scrolling.scrollingBlocksParent, X - 8.5f, -10f + 5f * i, Level.blockMaterial);
    }

    TunnelBossBlock Block(Transform up, Transform down)
    {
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
        for (int i = 0; i < 3; i++) Mesh("Beam", Box("LaserBlock", go.transform, x, y + i, 1f, 1f, false).transform, x, y + i, Level.blockMaterial);
        return go.GetComponent<BeatBlockSequence>();
    }

    // The fight: waves of tunnel blocks (bar of 16 steps: spawns on 2..10, +1 blocks strike on 12, -1 blocks on 14),
    // the end sequence with its evil cube (strikes on steps 0 and 8) and lasers, the colour system.
    void Fight()
    {
        Transform up = Part("TunnelUp", boss, X, 8f).transform, down = Part("TunnelDown", boss, X, -8f).transform;
        GameObject wavesGo = Part("Waves", boss, X, 0f, typeof(BeatListener), typeof(TunnelBossSequence));
        wavesGo.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        waves = wavesGo.GetComponent<TunnelBossSequence>();
        waves.flyScrolling = scrolling;
        waves.attackBlockTemplate = Block(up, down).gameObject;
        waves.attackPatternSimple = Sound("Simple", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        waves.attackPatternComplex = Sound("Complex", boss, typeof(AudioSync)).GetComponent<AudioSync>();
        waves.leftBorderSpawnPos = Part("LeftBorder", boss, X - 7f, 0f).transform;
        waves.simpleAttackListener = Beats(boss, 16, 2, 4, 6, 8);
        waves.complexAttackListener = Beats(boss, 16, 2, 4, 6, 8, 10);
        waves.preAttackListener2 = Beats(boss, 16, 11);
        waves.attackListener2 = Beats(boss, 16, 12);
        waves.preAttackListener = Beats(boss, 16, 13);
        waves.attackListener = Beats(boss, 16, 14);
        waves.attackSound1 = Sound("Attack1", boss).GetComponent<AudioSource>();
        waves.attackSound2 = Sound("Attack2", boss).GetComponent<AudioSource>();
        for (int i = 0; i < 10; i++) blocks.Add(Block(up, down));
        waves.attackBlocks = new List<TunnelBossBlock>(blocks);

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
        end.endWallLeft = Box("DoorLeft", boss, X - 13.5f, 11.5f, 9f, 1f, false).transform;
        end.endWallRight = Box("DoorRight", boss, X + 13.5f, 11.5f, 9f, 1f, false).transform;
        end.endWallLeft.GetComponent<Renderer>().enabled = end.endWallRight.GetComponent<Renderer>().enabled = false;
        end.tunnelTopPos = scrolling.tunnelTopPos;
        end.wallToMakeTriggerWhenDoorsStartClosing1 = boss.Find("ScalePivot/TunnelLeft").GetComponent<Collider2D>();
        end.wallToMakeTriggerWhenDoorsStartClosing2 = boss.Find("ScalePivot/TunnelRight").GetComponent<Collider2D>();

        TunnelBossColorSystem colors = Part("ColorSystem", boss, X, 0f, typeof(TunnelBossColorSystem)).GetComponent<TunnelBossColorSystem>();
        Color[] schemes = { Color.white, Color.red, Color.green, Color.blue };
        colors.colorSphere = sphere;
        colors.colorSchemes = schemes.Select(c => ColorChange(Part("Scheme", boss, X, 0f).transform, c).transform.parent).ToList();
        colors.playgroundMaterials = schemes.Select(c => new Material(Shader.Find("Standard")) { color = c }).ToList();
        colors.tunnelBossSequence = waves;
        colors.evilBlock = evil;
        colors.AreasWithBossPlayground = new List<GameObject> { boss.Find("ScalePivot").gameObject };
        colors.bossPlaygroundMaterial = playground;
        colors.tunnelTopPos = scrolling.tunnelTopPos;
        colors.playerHasBeenAboveThis = Part("AbovePivot", boss, X, 13.5f).transform;
    }

    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.05f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected.ToString("F3") + " got " + actual.ToString("F3"));
    }

    static void Run(Func<bool> done, float maxSeconds)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxSeconds * 60, "condition not reached");
            EngineHost.Frame();
        }
    }
}
