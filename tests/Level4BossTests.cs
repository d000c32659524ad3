/*
 * Builds the level 4 gravity boss room in code and checks how laser hits on the boss flip gravity,
 * fire or freeze bullets, reshape its mesh, turn the room, open floor holes and recolour it,
 * through to the ending. Arena creates every object inactive, cross-wires the boss, bullet pool,
 * gravity zone, weapon, colour system, arena and ending, then activates them together. Play and
 * Aim drive the player frame by frame in the full fight; the other tests call LaserHit directly
 * through Hit. Bullets, Flying and Corners read the bullet pool and the boss mesh. The player
 * spawns on the floor (Floor) or on the roof (Roof), out of the bullets' reach.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class Level4BossTests : World
{
    readonly ITestOutputHelper log;
    MyCharacterController player;
    GravityBoss boss;
    GravityBossArena arena;
    GravityBossMeshLogic mesh;
    GravityBossBulletCollection pool;
    GlobalFloatZoneFromPad zone;
    WeaponLaser weapon;
    Transform roomRotater, smallerLeft;
    GameObject extraWall, menuDoor, finalWall;
    AudioSource menuMusic;
    readonly GravityBossKillerFloor[] holes = new GravityBossKillerFloor[3];
    readonly List<Renderer> outlines = new List<Renderer>(), rotKillers = new List<Renderer>();
    readonly List<List<ColorChange>> palettes = new List<List<ColorChange>>();
    ColorChange[] sphereChanges;
    /// <summary>
    /// Roof at y 44 lies above the trigger TopFixed, which spans y 11.5 to 42.5.
    /// </summary>
    static readonly Vector3 Floor = new Vector3(-6f, 1f, 0f), Roof = new Vector3(0f, 44f, 0f);

    public Level4BossTests(ITestOutputHelper log) { this.log = log; }

    static GameObject Obj(string name, Transform parent, float x, float y, params Type[] types)
    {
        return Level.Inactive(name, parent, new Vector3(x, y, 0f), types);
    }

    /// <summary>
    /// Like Obj, but with a MeshRenderer in front of the given types, the shared block material and
    /// activation; it returns the GameObject.
    /// </summary>
    static GameObject Shown(string name, Transform parent, float x, float y, params Type[] types)
    {
        GameObject go = Obj(name, parent, x, y, types.Prepend(typeof(MeshRenderer)).ToArray());
        go.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        return Level.Active(go);
    }

    static GameObject Solid(string name, Transform parent, float x, float y, float w, float h, bool trigger = false)
    {
        GameObject go = Level.Box(name, parent, new Vector3(x, y, 0f), new Vector3(w, h, 1f), "Default");
        go.GetComponent<BoxCollider2D>().isTrigger = trigger;
        return Level.Active(go);
    }

    static AnimationCurve Linear(float v0 = 0f, float v1 = 1f) { return new AnimationCurve(new Keyframe(0f, v0), new Keyframe(1f, v1)); }

    /// <summary>
    /// A 4 s silent mono clip that does not start on awake.
    /// </summary>
    static AudioSource Sound(Transform parent, string name, params Type[] types)
    {
        GameObject go = Obj(name, parent, 0f, 0f, types.Prepend(typeof(AudioSource)).ToArray());
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 4, 1, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go).GetComponent<AudioSource>();
    }

    static AudioSync Sync(Transform parent, string name) { return Sound(parent, name, typeof(AudioSync)).GetComponent<AudioSync>(); }

    /// <summary>
    /// Only the step ids are set; beat length and looping keep the BeatListener defaults.
    /// </summary>
    static BeatListener Beats(Transform parent, string name, params int[] ids)
    {
        BeatListener l = Obj(name, parent, 0f, 0f, typeof(BeatListener)).GetComponent<BeatListener>();
        l.beatIds = new List<int>(ids);
        return Level.Active(l.gameObject).GetComponent<BeatListener>();
    }

    /// <summary>
    /// Adds an Animation with one empty clip named after the object, of the given length, as its
    /// default clip.
    /// </summary>
    static Animation Anim(GameObject go, float length)
    {
        Animation a = go.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip { name = go.name, length = length };
        a.AddClip(clip, clip.name);
        a.clip = clip;
        return a;
    }

    static Material Mat(Color c) { return new Material(Shader.Find("Standard")) { color = c }; }

    /// <summary>
    /// The arena: floor top at y -0.5, ceiling (the top collider, 31 high) at 11.5, walls at x -11.75 and 11.75; the
    /// boss patrols x -7..7 at y 7 under floor gravity, 3 under ceiling gravity; floor holes at both ends, a ceiling
    /// hole at the right end; the room visuals turn about (0, 5.5); the ending at (20, 4) drops the player onto the
    /// floor after the boss. The player spawns on the floor (Floor) or on the roof out of the bullets' reach (Roof).
    /// </summary>
    void Arena(Vector3 spawn)
    {
        GlobalBeatMaster master = Level.BeatMaster();
        player = Level.Player(spawn);
        Level.Camera(player.gameObject);
        Level.Death();
        Level.Levels(spawn);
        Transform root = new GameObject("Level4Boss").transform;
        // The floor box is 1 high at y -1, so its top is at -0.5. The walls at ±12.75 are backed
        // by the entry and extra walls at ±12.25, whose inner faces are at ±11.75.
        Solid("Floor", root, 0f, -1f, 30f, 1f);
        Solid("WallL", root, -12.75f, 5.5f, 1f, 14f);
        Solid("WallR", root, 12.75f, 5.5f, 1f, 14f);
        // Top is a 1×1 collider. TopFixed is a 90×31 trigger centred at y 27, so it reaches from
        // 11.5 up to 42.5, the ceiling given in the summary.
        Collider2D top = Solid("Top", root, 0f, 27f, 1f, 1f).GetComponent<Collider2D>();
        Collider2D topFixed = Solid("TopFixed", root, 0f, 27f, 90f, 31f, true).GetComponent<Collider2D>();
        Collider2D preActive = Solid("PreActiveCube", root, 0f, -20f, 1f, 1f).GetComponent<Collider2D>();
        GameObject wall = Solid("EntryWall", root, -12.25f, 5.5f, 1f, 14f);
        extraWall = Solid("ExtraWall", root, 12.25f, 5.5f, 1f, 14f);
        Transform floorAfterBoss = Solid("FloorAfterBoss", root, 20f, -3f, 10f, 1f).transform;
        GameObject cz = Obj("CameraZone", root, 0f, 4f, typeof(CameraZone));
        cz.GetComponent<CameraZone>().zoneTarget = new Vector3(0f, 4f, -20f);
        CameraZone camZone = Level.Active(cz).GetComponent<CameraZone>();

        // The gravity switch and its sound layers.
        GameObject z = Obj("FloatZone", root, 0f, 4f, typeof(GlobalFloatZoneFromPad));
        zone = z.GetComponent<GlobalFloatZoneFromPad>();
        zone.beatUp = Sound(z.transform, "beatUp");
        zone.beatDown = Sound(z.transform, "beatDown");
        zone.clap = Sound(z.transform, "clap");
        zone.airborne = Sync(z.transform, "airborne");
        zone.modnetDown = Sync(z.transform, "modnetDown");
        zone.gravityUp = Sync(z.transform, "gravityUp");
        zone.gravityDown = Sync(z.transform, "gravityDown");
        zone.finalJump = Shown("FinalJump", root, 40f, -10f, typeof(JumpBlock)).GetComponent<JumpBlock>();

        // The weapon, taken up at the spawn.
        GameObject w = Obj("Weapon", root, -10f, 3f);
        // The weapon's own listener fires on steps 0, 4, 8 and 12.
        w.AddComponent<BeatListener>().beatIds = new List<int> { 0, 4, 8, 12 };
        weapon = w.AddComponent<WeaponLaser>();
        weapon.shootIn2D = true;
        weapon.useBoss4RespawnSystem = true;
        GameObject anim = Shown("WeaponMesh", Level.Active(Obj("Pivot", w.transform, -10f, 3f)).transform, -10f, 3f);
        weapon.animationNode = Anim(anim, 0.5f);
        weapon.gfxLaser = Shown("Beam", root, -10f, 3f);
        weapon.gfxLaser.transform.localScale = new Vector3(0.3f, 1f, 1f);
        weapon.laserGfxSphere = Shown("BeamEnd", root, -10f, 3f).transform;
        weapon.pickUpSound = Sound(w.transform, "PickUp");
        weapon.chargeSound = Sound(w.transform, "Charge");
        weapon.shootAudioToPitch = Sound(w.transform, "Shoot");
        weapon.shootSoundLayer = Level.Active(Obj("ShootLayer", w.transform, 0f, 0f, typeof(AudioSyncLayer))).GetComponent<AudioSyncLayer>();
        weapon.enterSceneTarget = Shown("EnterTarget", root, -6f, 0f).transform;
        // A single-key curve, so the entry speed is a constant 1.
        weapon.enterSceneSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f));
        weapon.arenaEnterPos = Shown("ArenaEnter", root, -30f, 0f).transform;

        // Bullets and their bounds.
        Transform bulletsLeft = Shown("BulletsLeft", root, -11.75f, 0f).transform, bulletsRight = Shown("BulletsRight", root, 11.75f, 0f).transform;
        GameObject p = Obj("Bullets", root, 0f, 0f, typeof(GravityBossBulletCollection));
        pool = p.GetComponent<GravityBossBulletCollection>();
        pool.arenaLeft = bulletsLeft;
        pool.arenaRight = bulletsRight;
        pool.floor = Shown("BulletFloor", root, 0f, -0.5f).transform;
        pool.ceiling = Shown("BulletCeiling", root, 0f, 11.5f).transform;
        // Sixteen half-size bullets parked at y -30 under the pool; Bullets includes inactive
        // ones.
        for (int i = 0; i < 16; i++) Shown("Bullet", p.transform, 0f, -30f, typeof(GravityBossBullet)).transform.localScale = Vector3.one * 0.5f;

        // The boss, its mesh and the extra hit trigger.
        int bossLayer = LayerMask.NameToLayer("Boss");
        // A kinematic body at (0, 7) with 1.5 scale, on the Boss layer; the extra trigger beside
        // it shares that layer and scale.
        GameObject b = Obj("Boss", root, 0f, 7f, typeof(Rigidbody2D), typeof(BoxCollider2D));
        b.layer = bossLayer;
        b.transform.localScale = Vector3.one * 1.5f;
        b.GetComponent<Rigidbody2D>().isKinematic = true;
        GameObject m = Obj("Mesh", b.transform, 0f, 7f, typeof(MeshFilter), typeof(MeshRenderer), typeof(GravityBossMeshLogic));
        mesh = m.GetComponent<GravityBossMeshLogic>();
        mesh.meshAnimCurve = Linear();
        mesh.hitTRigger = b.GetComponent<BoxCollider2D>();
        GameObject x = Obj("ExtraHitTrigger", root, 0f, 7f, typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(GravityBossExtraHitTrigger));
        x.layer = bossLayer;
        x.transform.localScale = Vector3.one * 1.5f;
        mesh.extrahitTRigger = x.GetComponent<BoxCollider2D>();
        // GravityBoss is added only after the mesh logic and both triggers exist, and is then
        // wired to them.
        boss = b.AddComponent<GravityBoss>();
        x.GetComponent<GravityBossExtraHitTrigger>().gravityBoss = boss;
        boss.zone = zone;
        boss.meshLogic = mesh;
        boss.weapon = weapon;
        boss.left = Shown("BossLeft", root, -7f, 3f).transform;
        boss.right = Shown("BossRight", root, 7f, 3f).transform;
        // Vertical move curve from 0 to 2.
        boss.yMoveCurve = Linear(0f, 2f);
        boss.toCenterCurve = Linear();
        boss.bulletCollection = pool;
        boss.extraHitTriggerBody = x.GetComponent<Rigidbody2D>();
        boss.wallToEnable = wall;
        boss.extrawallToEnable = extraWall;
        boss.cameraZone = camZone;

        // The colour system: the sphere's five colour changes and four palettes of five.
        GameObject s = Obj("ColorSphere", root, 0f, 30f, typeof(ColorSphere));
        ColorSphere sphere = s.GetComponent<ColorSphere>();
        sphere.beatLayer = -1;
        sphere.openCurve = Linear();
        sphere.expandCurve = Linear();
        sphere.halfCircle = Shown("HalfCircle", s.transform, 0f, 30f);
        // Five shared materials, one per colour slot. Sphere change i and palette entry i all
        // point at shared[i], which is how a palette drives the same slot.
        Material[] shared = Enumerable.Range(0, 5).Select(i => Mat(Color.gray)).ToArray();
        sphereChanges = new ColorChange[5];
        for (int i = 0; i < 5; i++)
        {
            sphereChanges[i] = Level.Active(Obj("Change" + i, s.transform, 0f, 30f, typeof(ColorChange))).GetComponent<ColorChange>();
            sphereChanges[i].sharedMaterial = shared[i];
            sphereChanges[i].targetColorMaterial = Mat(Color.gray);
        }
        GameObject cs = Obj("BossColors", root, 0f, 0f, typeof(BossColorSystemBoss4));
        BossColorSystemBoss4 colors = cs.GetComponent<BossColorSystemBoss4>();
        colors.gravityBoss = boss;
        colors.colorSphere = sphere;
        for (int f = 0; f < 4; f++)
        {
            Transform folder = Level.Active(Obj("Palette" + f, cs.transform, 0f, 0f)).transform;
            palettes.Add(new List<ColorChange>());
            for (int i = 0; i < 5; i++)
            {
                ColorChange c = Level.Active(Obj("Color" + i, folder, 0f, 0f, typeof(ColorChange))).GetComponent<ColorChange>();
                c.sharedMaterial = shared[i];
                // Palette colours are (f × 0.25, i × 0.2, 0.5); for example palette 2, slot 4 is
                // (0.5, 0.8, 0.5). Tests compare sphere change targets against palettes[f][4] and
                // [f][0].
                c.targetColorMaterial = Mat(new Color(f * 0.25f, i * 0.2f, 0.5f));
                palettes[f].Add(c);
            }
            colors.colorFolders.Add(folder);
        }
        // Sphere changes 0 to 3 are the background slots, and change 4 is the wall slot that tests
        // read through Target(4).
        colors._BGColorChange = sphereChanges[0];
        colors._BGColorChange1 = sphereChanges[1];
        colors._BGColorChange2 = sphereChanges[2];
        colors._BGColorChange3 = sphereChanges[3];
        colors._wallColorChange = sphereChanges[4];

        // The arena: the room visuals turning about (0, 5.5), outlines and killers, holes, backgrounds.
        GameObject a = Obj("Arena", root, 0f, 5.5f);
        // Target outlines and the three backgrounds are children of this pivot at (0, 5.5), so
        // scaling or turning it moves them together.
        roomRotater = Level.Active(Obj("RoomRotater", root, 0f, 5.5f)).transform;
        Transform t1 = Shown("TargetOutline1", roomRotater, -11.75f, -0.5f).transform, t2 = Shown("TargetOutline2", roomRotater, 11.75f, -0.5f).transform;
        Transform t3 = Shown("TargetOutline3", roomRotater, 0f, 11.5f).transform;
        arena = a.AddComponent<GravityBossArena>();
        arena.boss = boss;
        arena.bossColorsystem = colors;
        arena.roomRotater = roomRotater;
        arena.playerTransformTarget = Shown("PlayerTarget", root, 0f, 0f).transform;
        arena.rotCurve = Linear();
        // Rises from 0 to 0.2 at the midpoint and back to 0.
        arena.bgScaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.2f), new Keyframe(1f, 0f));
        // Hole 1 at (-10.25, -0.75) and hole 2 at (10.25, -0.75) sit in the floor, and hole 3 at
        // (10.25, 11.75) in the ceiling. Each is a 3×1 killer trigger, so hole 1 spans x -11.75 to
        // -8.75.
        float[] holeX = { -10.25f, 10.25f, 10.25f }, holeY = { -0.75f, -0.75f, 11.75f };
        for (int i = 0; i < 3; i++)
        {
            GameObject h = Level.Box("Hole" + (i + 1), root, new Vector3(holeX[i], holeY[i], 0f), new Vector3(3f, 1f, 1f), "Default", typeof(Killer), typeof(GravityBossKillerFloor));
            h.GetComponent<BoxCollider2D>().isTrigger = true;
            holes[i] = Level.Active(h).GetComponent<GravityBossKillerFloor>();
        }
        arena.hole1 = holes[0];
        arena.hole2 = holes[1];
        arena.hole3 = holes[2];
        for (int i = 0; i < 3; i++) outlines.Add(Shown("Outline" + (i + 1), root, 0f, 0f).GetComponent<Renderer>());
        arena.outline1 = outlines[0];
        arena.outline2 = outlines[1];
        arena.outline3 = outlines[2];
        Shown("Inner", arena.outline3.transform, 0f, 0f);
        arena.targetOutline1 = t1;
        arena.targetOutline2 = t2;
        arena.targetOutline3 = t3;
        for (int i = 0; i < 3; i++)
        {
            // The three rotation killers are 6.5×1 triggers parked at y -40; the arena is given
            // their parents, while the tests watch the renderers.
            Transform t = Level.Active(Obj("KillerWhenRot" + (i + 1), root, 0f, -40f)).transform;
            GameObject k = Level.Box("Killer", t, new Vector3(0f, -40f, 0f), new Vector3(6.5f, 1f, 10f), "Default", typeof(Killer));
            k.GetComponent<BoxCollider2D>().isTrigger = true;
            rotKillers.Add(Level.Active(k).GetComponent<Renderer>());
        }
        arena.killerWhenRot1 = rotKillers[0].transform.parent;
        arena.killerWhenRot2 = rotKillers[1].transform.parent;
        arena.killerWhenRot3 = rotKillers[2].transform.parent;
        // Hole listeners: set 1 on steps 0 and 8, set 2 on steps 4 and 12.
        arena.holesBeat1 = Beats(a.transform, "Holes1", 0, 8);
        arena.holesBeat2 = Beats(a.transform, "Holes2", 4, 12);
        // The final walls at ±11.04 have inner faces at ±10.54, the same x as the smaller bullet
        // bounds.
        arena.finalWall1 = finalWall = Solid("FinalWall1", root, -11.04f, 5.5f, 1f, 14f);
        arena.finalWall2 = Solid("FinalWall2", root, 11.04f, 5.5f, 1f, 14f);
        arena.backGroundVisuals1 = Shown("Background1", roomRotater, 0f, 5.5f).transform;
        arena.backGroundVisuals2 = Shown("Background2", roomRotater, 0f, 5.5f).transform;
        arena.backGroundVisuals3 = Shown("Background3", roomRotater, 0f, 5.5f).transform;
        arena.topCollider = top;
        arena.topCollNONRot = topFixed;
        arena.weapon = w;
        arena.bulletsArenaLeft = bulletsLeft;
        arena.bulletsArenaRight = bulletsRight;
        arena.smaller_bulletsArenaLeft = smallerLeft = Shown("SmallerLeft", root, -10.54f, 0f).transform;
        arena.smaller_bulletsArenaRight = Shown("SmallerRight", root, 10.54f, 0f).transform;
        arena.preActiveCube = preActive;
        arena.firstTransformationKiller = Shown("FirstTransformationKiller", root, 0f, 0f).GetComponent<Renderer>();

        // The ending at (20, 4): 29 rings, then the player drops onto the floor after the boss.
        GameObject e = Obj("Ending", root, 20f, 4f);
        GameObject sq = Obj("Square", e.transform, 20f, 4f, typeof(MeshRenderer), typeof(GravityBossEndingSquare));
        sq.GetComponent<GravityBossEndingSquare>().scaleCurve = Linear();
        Level.Active(sq);
        GravityBossEnding ending = e.AddComponent<GravityBossEnding>();
        ending.boss = boss;
        arena.ending = ending;
        ending.squareTemplate = sq.transform;
        // Three ending colours followed by white as the final one.
        ending.colorList = new List<Material> { Mat(Color.red), Mat(Color.green), Mat(Color.blue) };
        ending.finalColor = Mat(Color.white);
        ending.delayTimersCurve = Linear();
        ending.roomRotater = roomRotater;
        ending.enableAfterBoss.Add(menuDoor = Shown("MenuDoor", root, 24f, 0f));
        ending.disableAfterBoss.Add(Shown("ArenaVisuals", root, 0f, 5.5f));
        ending.colorSystem = colors;
        ending.camZone = camZone;
        ending.floorAfterBoss = floorAfterBoss;
        ending.floorAfterBossAnimCurve = Linear();
        ending.wallLeft = Solid("WallAfterBoss", root, 14f, 4f, 1f, 10f).transform;
        GameObject menu = Level.MusicLayer(master.transform, 1, 60f);
        master.musicLayers.Add(menu);
        ending.menuMusicLayer = menu.GetComponent<AudioSyncLayer>();
        menuMusic = menu.GetComponent<AudioSource>();

        // The main behaviours are activated together after all wiring; LevelsManager and
        // ColorSystems follow them.
        foreach (GameObject go in new[] { p, z, w, b, m, x, s, cs, a, e }) Level.Active(go);
        Level.LevelsManager();
        Level.ColorSystems();
    }

    /// <summary>
    /// Vectors count as equal within 0.05. Every hash is 0 because tolerance equality cannot give
    /// equal hashes to near vectors otherwise, so all values share one bucket.
    /// </summary>
    static readonly IEqualityComparer<Vector3> Near = EqualityComparer<Vector3>.Create((a, b) => (a - b).magnitude < 0.05f, v => 0);

    GravityBossBullet[] Bullets() { return pool.GetComponentsInChildren<GravityBossBullet>(true); }

    GravityBossBullet[] Flying() { return Bullets().Where(b => b.IsBulletActive()).ToArray(); }

    /// <summary>
    /// Skips the first vertex and rounds the rest to thousandths. Adding 0f turns -0 into +0, so
    /// (0, -0) and (0, 0) count as one corner; the result is the number of distinct corners.
    /// </summary>
    int Corners() { return mesh.GetComponent<MeshFilter>().mesh.vertices.Skip(1).Select(v => new Vector2(Mathf.Round(v.x * 1000f) + 0f, Mathf.Round(v.y * 1000f) + 0f)).Distinct().Count(); }

    /// <summary>
    /// Each bullet's horizontal distance from the player on the previous Play frame.
    /// </summary>
    readonly Dictionary<GravityBossBullet, float> lastDx = new Dictionary<GravityBossBullet, float>();

    /// <summary>One frame of play: a jump off the floor or ceiling when a bullet closes in along it.</summary>
    void Play()
    {
        // Space is released every frame and held again only while some bullet meets the condition.
        EngineHost.Release(KeyCode.Space);
        bool standing = player.IsOnGround() || player.IsTouchingCeiling();
        foreach (GravityBossBullet b in Bullets())
        {
            Vector3 d = b.transform.position - player.transform.position;
            // Jumps only when standing on floor or ceiling, the bullet has been seen before, is
            // within 2.2 and closer than last frame (so it is closing in), and is within 1.2
            // vertically.
            if (b.IsBulletActive() && standing && lastDx.ContainsKey(b) && Mathf.Abs(d.x) < Mathf.Min(2.2f, lastDx[b]) && Mathf.Abs(d.y) < 1.2f)
                EngineHost.Hold(KeyCode.Space);
            lastDx[b] = Mathf.Abs(d.x);
        }
        EngineHost.Frame();
    }

    /// <summary>Steps under the boss, off the floor holes, unless a bullet is near that spot on the player's level.</summary>
    void Aim()
    {
        Vector3 p = player.transform.position;
        // Clamping to ±8 keeps the player inside hole 1's inner edge at -8.75 and hole 2's at
        // 8.75.
        float x = Mathf.Clamp(boss.transform.position.x, -8f, 8f);
        // The move is skipped while a flying bullet is within 2.5 horizontally and 1.5 vertically
        // of the target spot.
        if (!Flying().Any(b => Mathf.Abs(b.transform.position.x - x) < 2.5f && Mathf.Abs(b.transform.position.y - p.y) < 1.5f))
            player.transform.position = new Vector3(x, p.y, 0f);
    }

    /// <summary>Laser hits at a fixed pace, the player kept out of the way (the weapon's own shots are in the first test).</summary>
    void Hit(int count, float pace = 0.9f)
    {
        for (int i = 0; i < count; i++)
        {
            // Each hit is followed by pace seconds, so Hit(4) takes 4 × 0.9 = 3.6 s.
            boss.LaserHit(weapon);
            EngineHost.Seconds(pace);
        }
    }

    [Fact]
    public void TwelveLaserHitsFlipGravityTurnTheRoomAndTheEndingCompletesLevel4()
    {
        Arena(Floor);
        var gravity = new List<string>();
        int deaths = 0, holeToggles = 0, fired = 0;
        // Each hit: the gravity it turns on, and where the player shot from (the laser fires down from the ceiling).
        boss.hasBeenHit += () => gravity.Add((boss.IsCeilingGravityOn() ? "ceiling" : "floor") + (player.transform.position.y > 5.5f ? " from ceiling" : " from floor"));
        player.Killed += () => deaths++;
        bool charged = false, hole1 = false;
        // Only a charged pre-shot sets the flag; the loop turns it into a timestamp, and Aim runs
        // between 0.6 and 0.9 s after it.
        weapon.preShotEvent += c => charged |= c;
        float chargedAt = -1f, minSquash = 1f, maxTurn = 0f;
        var flying = new HashSet<GravityBossBullet>();
        while (gravity.Count < 12 && Time.time < 60f)
        {
            if (charged) { chargedAt = Time.time; charged = false; }
            if (Time.time > chargedAt + 0.6f && Time.time < chargedAt + 0.9f) Aim();
            Play();
            minSquash = Mathf.Min(minSquash, roomRotater.localScale.x);
            maxTurn = Mathf.Max(maxTurn, roomRotater.localEulerAngles.z);
            if (holes[0].IsActive() != hole1) { hole1 = !hole1; holeToggles++; }
            // A bullet counts as fired when it first appears active. Trimming the set to those
            // still flying lets a reused bullet count again on its next shot.
            fired += Flying().Count(b => flying.Add(b));
            flying.IntersectWith(Flying());
        }
        // Odd hits before the twelfth turn on ceiling gravity and are shot from the floor; even
        // hits turn on floor gravity from the ceiling. Hit 11 is "ceiling from floor" and hit 12
        // "floor from ceiling".
        Assert.Equal(Enumerable.Range(1, 12).Select(k => (k % 2 == 1 && k < 12 ? "ceiling" : "floor") + (k % 2 == 0 ? " from ceiling" : " from floor")), gravity);
        // 2 bullets on each of hits 1 to 3, 1 on each of hits 5 to 7 and 4 on each of hits 9 to 11
        // make 6 + 3 + 12 = 21, as in the per-hit table of the next test.
        Assert.Equal(2 * 3 + 3 + 4 * 3, fired);
        Assert.Equal(0.51f, minSquash, 2);
        Assert.Equal(90f, maxTurn, 0);
        Assert.True(holeToggles >= 3, "hole 1 toggled " + holeToggles);
        Assert.False(boss.enabled || arena.enabled);
        float hitAt = Time.time;
        // The bonus stage flag stays off until the player lands, and is set one frame after
        // landing.
        while (!player.IsOnGround() && Time.time < hitAt + 10f)
        {
            Assert.False(Globals.save_bonusStage);
            EngineHost.Frame();
        }
        log.WriteLine("fight " + hitAt + " s, landed " + (Time.time - hitAt) + " s after the last hit at " + player.transform.position);
        EngineHost.Frame();
        Assert.True(Globals.save_bonusStage);
        EngineHost.Seconds(1.5f);
        // 1.5 s later the player is at (20, 0, 0), the boss has scaled to zero, and the menu door
        // and menu music are on.
        Assert.Equal(Vector3.zero, player.transform.position - new Vector3(20f, 0f, 0f), Near);
        Assert.Equal(Vector3.zero, boss.transform.localScale, Near);
        Assert.True(menuDoor.activeSelf && menuMusic.isPlaying);
        Assert.Equal(0, deaths);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void EachHitFlipsGravityATenthLaterFiresBulletsThatFallThatWayOrFreezesThemAndDropsACorner()
    {
        Arena(Roof);
        EngineHost.Seconds(0.5f);
        var got = new List<string>();
        for (int k = 1; k <= 12; k++)
        {
            // Bullets flying before the hit and their positions; boss height splits fresh bullets
            // into up and down.
            GravityBossBullet[] old = Flying();
            Vector3[] at = old.Select(b => b.transform.position).ToArray();
            float y = boss.transform.position.y;
            boss.LaserHit(weapon);
            EngineHost.Seconds(0.05f);
            // Gravity 0.05 s after the hit, compared with its state at 0.9 s.
            string zoneSoon = zone.IsON() ? "ceiling" : "floor";
            EngineHost.Seconds(0.25f);
            GravityBossBullet[] fresh = Flying().Except(old).ToArray();
            // Still held means every old bullet kept its exact position and stayed active 0.3 s
            // after the hit.
            bool held = old.Select(b => b.transform.position).SequenceEqual(at) && old.All(b => b.IsBulletActive());
            EngineHost.Seconds(0.6f);
            // At 0.9 s, "frozen" means held and then all gone, "held" means held and some still
            // active, and "moving" means any old bullet moved or stopped by 0.3 s.
            string oldOnes = old.Length == 0 ? "none" : held && !old.Any(b => b.IsBulletActive()) ? "frozen" : held ? "held" : "moving";
            got.Add(k + ": " + zoneSoon + ">" + (zone.IsON() ? "ceiling" : "floor") + ", " + fresh.Count(b => b.transform.position.y > y) + " up "
                + fresh.Count(b => b.transform.position.y < y) + " down, old " + oldOnes + ", " + Corners() + " corners");
        }
        // Corners fall by one per hit from 14 down to 4, and the twelfth hit leaves 4 and keeps
        // floor gravity. Hits 4 and 8 fire nothing and freeze the old bullets.
        Assert.Equal(new[]
        {
            "1: floor>ceiling, 2 up 0 down, old none, 14 corners", "2: ceiling>floor, 0 up 2 down, old moving, 13 corners",
            "3: floor>ceiling, 2 up 0 down, old moving, 12 corners", "4: ceiling>floor, 0 up 0 down, old frozen, 11 corners",
            "5: floor>ceiling, 1 up 0 down, old none, 10 corners", "6: ceiling>floor, 0 up 1 down, old moving, 9 corners",
            "7: floor>ceiling, 1 up 0 down, old moving, 8 corners", "8: ceiling>floor, 0 up 0 down, old frozen, 7 corners",
            "9: floor>ceiling, 2 up 2 down, old none, 6 corners", "10: ceiling>floor, 2 up 2 down, old moving, 5 corners",
            "11: floor>ceiling, 2 up 2 down, old moving, 4 corners", "12: floor>floor, 0 up 0 down, old frozen, 4 corners",
        }, got);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>Samples the room while it turns: the narrowest x scale, the tallest y scale, the largest turn.</summary>
    Vector3 Turn(float seconds)
    {
        // Starts from scale (1, 1) and angle 0, keeping the narrowest x scale, the tallest y scale
        // and the largest z angle.
        Vector3 seen = new Vector3(1f, 1f, 0f);
        for (float end = Time.time + seconds; Time.time < end; EngineHost.Frame())
            seen = new Vector3(Mathf.Min(seen.x, roomRotater.localScale.x), Mathf.Max(seen.y, roomRotater.localScale.y), Mathf.Max(seen.z, roomRotater.localEulerAngles.z));
        return seen;
    }

    Color Target(int change) { return sphereChanges[change].targetColorMaterial.color; }

    [Fact]
    public void TheFourthHitSquashesTheRoomAndOpensFloorHolesThatToggleOnTheirBeats()
    {
        Arena(Roof);
        EngineHost.Seconds(0.5f);
        // After one hit, the wall slot takes palette 1 and the player shows white.
        Hit(1, 0.2f);
        Assert.Equal(palettes[1][4].targetColorMaterial.color, Target(4));
        Assert.Equal(Color.white, player.visualPlayer.GetColor());
        Hit(2);
        Assert.False(outlines.Any(o => o.enabled) || holes.Any(h => h.IsActive()));
        var holeStates = new List<string>();
        Action<string> seen = beat => holeStates.Add(beat + string.Concat(holes.Select(h => h.IsActive() ? "O" : "-")));
        // Subscribed only before the fourth hit, so the hole states are recorded from it onwards.
        arena.holesBeat1.onBeat += () => seen("1:");
        arena.holesBeat2.onBeat += () => seen("2:");
        boss.LaserHit(weapon);
        Vector3 turn = Turn(2.6f);
        // The fourth hit squashes x to 0.51 without stretching or turning, then restores scale 1,
        // shows the outlines, moves to palette 2 and turns the player black.
        Assert.Equal(new Vector3(0.51f, 1f, 0f), turn, Near);
        Assert.Equal(Vector3.one, roomRotater.localScale, Near);
        Assert.True(outlines.All(o => o.enabled));
        Assert.Equal(palettes[2][4].targetColorMaterial.color, Target(4));
        Assert.Equal(palettes[2][0].targetColorMaterial.color, Target(0));
        Assert.Equal(Color.black, player.visualPlayer.GetColor());
        EngineHost.Seconds(3.5f);
        // Beats count once the outlines have shown; the turn's end opened hole 1 just before the fourth beat toggled it.
        Assert.Equal(new[] { "2:---", "1:---", "2:-OO", "1:-OO", "2:---", "1:O--", "2:OOO", "1:-OO" }, holeStates);
        // Each hole's renderer is on exactly when the hole is active.
        Assert.True(holes.All(h => h.GetComponent<Renderer>().enabled == h.IsActive()));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheEighthHitTurnsTheRoomAQuarterWithItsKillersThenClosesItNarrower()
    {
        Arena(Roof);
        EngineHost.Seconds(0.5f);
        // 4 + 3 hits, with a pause after the fourth, put the next hit at number eight; before it
        // turns, the killers are on and outlines and holes are off.
        Hit(4);
        EngineHost.Seconds(2f);
        Hit(3);
        boss.LaserHit(weapon);
        Assert.True(rotKillers.All(k => k.enabled) && !outlines.Any(o => o.enabled) && !holes.Any(h => h.IsActive()));
        Vector3 seen = Turn(2.6f);
        // During the turn x drops to 0.51, y stretches to 1.75 and z reaches 90°. The room ends
        // unrotated, narrower at x 0.8974359, with the final wall on and the pool's left bound at
        // SmallerLeft.
        Assert.Equal(new Vector3(0.51f, 1.75f, 90f), seen, Near);
        Assert.Equal(new Vector3(0.8974359f, 1f, 1f), roomRotater.localScale, Near);
        Assert.Equal(Quaternion.identity, roomRotater.rotation);
        Assert.False(rotKillers.Any(k => k.enabled));
        Assert.True(finalWall.activeSelf);
        Assert.Equal(smallerLeft.position, pool.arenaLeft.position);
        Assert.Equal(palettes[3][4].targetColorMaterial.color, Target(4));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ADeathResetsTheBossItsBulletsTheRoomAndTheColoursAndTheNextHitIsTheFirstAgain()
    {
        Arena(Roof);
        EngineHost.Seconds(0.5f);
        Vector3 start = boss.transform.position;
        Hit(4);
        EngineHost.Seconds(2f);
        // The fifth hit: ceiling gravity, one bullet flying and the boss moved off its start.
        Hit(1, 0.3f);
        Assert.True(zone.IsON() && Flying().Length == 1 && boss.transform.position != start);
        while (!holes[1].IsActive()) EngineHost.Frame();
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.False(player.IsDead());
        Assert.Equal(start, boss.transform.position, Near);
        Assert.False(zone.IsON() || Flying().Any() || holes.Any(h => h.IsActive()) || outlines.Any(o => o.enabled) || extraWall.activeSelf);
        Assert.Equal(Vector3.one, roomRotater.localScale, Near);
        // After the respawn everything is back: the boss at its start, gravity, bullets, holes and
        // outlines off, the extra wall inactive, scale 1, 15 corners and palette 0.
        Assert.Equal(15, Corners());
        Assert.Equal(palettes[0][4].targetColorMaterial, sphereChanges[4].targetColorMaterial);
        Hit(1, 0.3f);
        Assert.True(zone.IsON());
        // The first hit after the reset again fires 2 upward bullets and selects palette 1, and
        // 0.6 s later the mesh has 14 corners.
        Assert.Equal(2, Flying().Count(b => b.transform.position.y > start.y));
        Assert.Equal(palettes[1][4].targetColorMaterial, sphereChanges[4].targetColorMaterial);
        EngineHost.Seconds(0.6f);
        Assert.Equal(14, Corners());
        boss.LaserHit(weapon);
        // A kill right after the second hit brings the mesh back to 15 corners.
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.Equal(15, Corners());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AFloorHoleShowsWithoutKillingUntilItsKillerIsSwitchedOn()
    {
        Arena(Floor);
        EngineHost.Seconds(0.5f);
        // x -10 lies inside hole 1, which spans -11.75 to -8.75.
        player.transform.position = new Vector3(-10f, 0f, 0f);
        // EnableFloor(false) shows the hole, and 0.5 s on the player is still alive; EnableKiller
        // then kills within 0.03 s.
        holes[0].EnableFloor(false);
        EngineHost.Seconds(0.5f);
        Assert.True(holes[0].GetComponent<Renderer>().enabled && !player.IsDead());
        holes[0].EnableKiller();
        EngineHost.Seconds(0.03f);
        Assert.True(player.IsDead());
        EngineHost.Seconds(1f);
        // With the floor disabled, the renderer is off and the player survives at the same spot;
        // EnableFloor(true) kills within 0.03 s.
        holes[0].DisableFloor();
        player.transform.position = new Vector3(-10f, 0f, 0f);
        EngineHost.Seconds(0.5f);
        Assert.False(player.IsDead() || holes[0].GetComponent<Renderer>().enabled);
        holes[0].EnableFloor(true);
        EngineHost.Seconds(0.03f);
        Assert.True(player.IsDead());
    }
}
