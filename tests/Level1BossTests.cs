/*
 * Runs the level-one boss fight end to end inside a simulated engine. Arena builds the whole scene
 * from code: player, floor, cubes at three sizes with their split graphics, a bullet and bomb
 * pool, the laser weapon, a camera zone, the sequence and its music layers. Each test then
 * advances frames through EngineHost and asserts on events, positions, mute states and saved
 * progress. Armed adds the weapon pickup on top of Arena and hooks the shot, charge and death
 * counters that Shoot depends on. Tests that call only Arena trigger hits directly with LaserHit.
 * The scene fields are filled by Arena, so every test calls Arena or Armed before anything else.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so these fields and counters start empty in every
/// test.
/// </summary>
public class Level1BossTests : World
{
    MyCharacterController player;
    Level1BossSequence seq;
    WeaponLaser weapon;
    BossCube16 cube16;
    B16To8Gfx gfx16;
    /// <summary>
    /// Index 0 is the left half at x -10 and index 1 is the right half at x 10; gfx8 uses the same
    /// indexing.
    /// </summary>
    readonly BossCube8[] cubes8 = new BossCube8[2];
    readonly B8To4Gfx[] gfx8 = new B8To4Gfx[2];
    /// <summary>
    /// Filled as side * 2 + k, so quarters 0 and 1 belong to the left half and quarters 2 and 3 to
    /// the right.
    /// </summary>
    readonly BossCube4[] cubes4 = new BossCube4[4];
    BulletCollection pool;
    CameraZone zone;
    GameObject endWall;
    /// <summary>
    /// Filled by Sync under each layer's name; Muted and the music asserts look layers up here, so
    /// they only work for names created through Sync.
    /// </summary>
    readonly Dictionary<string, AudioSync> syncs = new Dictionary<string, AudioSync>();

    public Level1BossTests()
    {
        // Resets the static mirror flag and seeds Unity's random generator, so random-driven boss
        // behaviour repeats from run to run.
        MirrorModeManager.mirrorModeActive = false;
        UnityEngine.Random.InitState(1);
    }

    static GameObject Obj(string name, Transform parent, float x, float y, params Type[] types)
    {
        // Callers get the object back before it is activated, then set its fields and only
        // afterwards pass it to Level.Active.
        return Level.Inactive(name, parent, new Vector3(x, y, 0f), types);
    }

    static GameObject Shown(string name, Transform parent, float x, float y)
    {
        GameObject go = Obj(name, parent, x, y, typeof(MeshRenderer));
        // Every visible block shares one material, so the palette tests see all of them change
        // together.
        go.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        return Level.Active(go);
    }

    static AudioSource Sound(Transform parent, string name = "Sound")
    {
        AudioSource s = Obj(name, parent, 0f, 0f, typeof(AudioSource)).GetComponent<AudioSource>();
        // Arguments are 44100 samples, one channel, 44100 Hz and no streaming: one second of
        // silence. Because playOnAwake is off, a sound plays only when the code under test starts
        // it, and the bullet-sequence test relies on that to spot fresh shots.
        s.clip = AudioClip.Create(name, 44100, 1, 44100, false);
        s.playOnAwake = false;
        return Level.Active(s.gameObject).GetComponent<AudioSource>();
    }

    /// <summary>A looping music layer, playing from the start; muted unless named by the scene as heard.</summary>
    AudioSync Sync(Transform parent, string name)
    {
        GameObject go = Obj(name, parent, 0f, 0f, typeof(AudioSource), typeof(AudioSync));
        // 44100 * 8 samples at 44100 Hz is an eight-second loop.
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 8, 1, 44100, false);
        go.GetComponent<AudioSource>().loop = true;
        // Only preBoss and boss start audible; every other layer starts muted until the sound
        // logic unmutes it.
        go.GetComponent<AudioSource>().mute = name != "preBoss" && name != "boss";
        return syncs[name] = Level.Active(go).GetComponent<AudioSync>();
    }

    bool Muted(string sync) { return syncs[sync].GetComponent<AudioSource>().mute; }

    static Animation Anim(GameObject go, float length)
    {
        // The legacy Animation gets an empty clip, so nothing moves, but the clip's length and
        // playing state are still there for the code that waits on it.
        Animation a = go.AddComponent<Animation>();
        AnimationClip clip = new AnimationClip { name = go.name, length = length };
        a.AddClip(clip, clip.name);
        a.clip = clip;
        return a;
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        BeatListener l = go.AddComponent<BeatListener>();
        // With no ids the listener gets an empty list, which tests may extend later, as the pan
        // and laser cubes do.
        l.beatIds = new List<int>(ids);
        return l;
    }

    static T Cube<T>(string name, Transform parent, float x, float y, GameObject gfxParent, bool startActive) where T : BossCube
    {
        GameObject go = Obj(name, parent, x, y, typeof(BoxCollider));
        // Boss cubes sit on the Boss layer, presumably so the weapon's hit checks find them.
        go.layer = LayerMask.NameToLayer("Boss");
        Beats(go);
        T cube = go.AddComponent<T>();
        cube.gfxParent = gfxParent;
        cube.startActive = startActive;
        // Off by default, so the sequence does not enable this cube when a wave starts; a test
        // sets it to true when it wants a cube to come in with its wave.
        cube.enableOnWaveStart = false;
        cube.killerMaterial = Level.killerMaterial;
        cube.cubeHitSound = Sound(go.transform, "Hit");
        return cube;
    }

    /// <summary>The boss arena: floor at y -0.5, player spawning at x -25 with the weapon to its left; cube 16 at x 0,
    /// y 7, its halves (cube 8) coming in at x -10 and 10, their quarters (cube 4) at -15, -5, 5 and 15.</summary>
    void Arena()
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(-25f, 1f, 0f));
        Level.Camera(player.gameObject);
        Level.Death();
        GameObject levels = Level.Levels(new Vector3(-25f, 1f, 0f));
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(0f, -1f, 0f), new Vector3(80f, 1f, 1f), "Default"));
        Level.LevelsManager();
        Level.ColorSystems();
        Transform boss = new GameObject("Boss").transform;

        // RemoveY at y 12, the walls at x -40 and 40, and WallD at y -0.5 are handed to every
        // pooled bullet as its bounds.
        Transform top = Shown("RemoveY", boss, 0f, 12f).transform, wallL = Shown("WallL", boss, -40f, 0f).transform;
        Transform wallR = Shown("WallR", boss, 40f, 0f).transform, wallD = Shown("WallD", boss, 0f, -0.5f).transform;
        GameObject bombs = Level.Active(Obj("Bombs", boss, 0f, 60f));
        // The pool is parked at y 50 and the bombs at y 60, above the play area, until they are
        // fired.
        pool = Obj("Bullets", boss, 0f, 50f, typeof(BulletCollection)).GetComponent<BulletCollection>();
        pool.bulletBombsParent = bombs.transform;
        // Forty pooled bullets; the bomber test expects 12 and then 18 of them active at once,
        // which fits within this count.
        for (int i = 0; i < 40; i++)
        {
            GameObject b = Obj("Bullet", pool.transform, 0f, 50f, typeof(MeshRenderer), typeof(BulletBossBullet));
            b.transform.localScale = Vector3.one * 0.5f;
            BulletBossBullet bullet = b.GetComponent<BulletBossBullet>();
            bullet.removeBulletTransform = top;
            bullet.wallLeft = wallL;
            bullet.wallRight = wallR;
            bullet.wallDown = wallD;
            Level.Active(b);
        }
        // Six bombs, each pointing back at the same pool; the bomber test expects two of them live
        // after the third quarter falls.
        for (int i = 0; i < 6; i++)
        {
            GameObject b = Obj("Bomb", bombs.transform, 0f, 60f, typeof(Rigidbody2D), typeof(MeshRenderer), typeof(BulletBomb));
            b.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
            b.GetComponent<BulletBomb>().bulletCollection = pool;
            Level.Active(b);
        }

        GameObject g16 = Obj("Gfx16", boss, 0f, 7f);
        Anim(g16, 1f);
        gfx16 = g16.AddComponent<B16To8Gfx>();
        gfx16.spreadDistance = 2f;
        gfx16.spreadSpeed = 4f;
        // Left and right children sit half a unit either side of x 0, ready to spread apart when
        // cube 16 splits.
        gfx16.leftChild = Shown("Left", g16.transform, -0.5f, 7f);
        gfx16.rightChild = Shown("Right", g16.transform, 0.5f, 7f);
        gfx16.targetBigForm = Shown("Big", g16.transform, 0f, 7f);
        gfx16.copyBigForm = Shown("Copy", g16.transform, 0f, 7f);
        // Cube 16 alone starts active; the halves and quarters start hidden until the split brings
        // them in.
        cube16 = Cube<BossCube16>("Cube16", boss, 0f, 7f, g16, true);
        gfx16.bossCube = cube16;
        cube16.shootSound = Sound(cube16.transform);
        cube16.speed = 2f;
        cube16.accel = 4f;
        cube16.leftPos = Shown("Left16", boss, -3f, 7f);
        cube16.rightPos = Shown("Right16", boss, 3f, 7f);
        cube16.bulletCollection = pool;

        // Three shared listeners drive all four quarters: evolved shots on beats 2 and 10,
        // explosions on 6 and 14, movement on 0 and 8. Their objects are activated at the end of
        // Arena.
        GameObject beats4 = Level.Active(Obj("Beats4", boss, 0f, 0f));
        BeatListener evolvedShoot = Beats(Obj("EvolvedShoot", beats4.transform, 0f, 0f), 2, 10);
        BeatListener explode = Beats(Obj("Explode", beats4.transform, 0f, 0f), 6, 14);
        BeatListener move = Beats(Obj("Move", beats4.transform, 0f, 0f), 0, 8);
        // Bounds at x -15 and 15, the same as the outermost quarter spawns.
        Transform leftBound = Shown("LeftBound", boss, -15f, 7f).transform, rightBound = Shown("RightBound", boss, 15f, 7f).transform;
        for (int side = 0; side < 2; side++)
        {
            float x = side == 0 ? -10f : 10f;
            GameObject g8 = Obj("Gfx8" + side, boss, x, 7f);
            Anim(g8, 1f);
            B8To4Gfx gfx = gfx8[side] = g8.AddComponent<B8To4Gfx>();
            gfx.previousBossGfx = gfx16;
            gfx.startPos = Shown("Spawn8" + side, boss, x, 7f).transform;
            gfx.spreadDistance = 3f;
            gfx.leftChild = Shown("Left", g8.transform, x - 0.5f, 7f);
            gfx.rightChild = Shown("Right", g8.transform, x + 0.5f, 7f);
            gfx.leftCubeCopy = Shown("LeftCopy", g8.transform, x - 1.5f, 7f);
            gfx.rightCubeCopy = Shown("RightCopy", g8.transform, x + 1.5f, 7f);
            gfx.disableThisDuringTransform = Shown("Body", g8.transform, x, 7f);
            // The half is built at y 9, but its spawn transform is at y 7; the first test expects
            // it to start at (-10, 7), so starting it moves it to its spawn.
            BossCube8 c8 = cubes8[side] = Cube<BossCube8>("Cube8" + side, boss, x, 9f, g8, false);
            gfx.bossCube = c8;
            c8.gfx = gfx;
            c8.spawnPosTransform = gfx.startPos;
            c8.speed = 1f;
            c8.accel = 2f;
            c8.shootSound = Sound(c8.transform);
            c8.bulletCollection = pool;
            for (int k = 0; k < 2; k++)
            {
                // Each quarter gets its own Gfx4 block. Its spawn is 5 units either side of its
                // half: side 0 at x -10 gives -15 and -5, side 1 at x 10 gives 5 and 15.
                BossCube4 c4 = cubes4[side * 2 + k] = Cube<BossCube4>("Cube4" + (side * 2 + k), boss, x, 7f, Shown("Gfx4", boss, x, 7f), false);
                c4.previousBossGfx = gfx;
                c4.startPosTransform = Shown("Spawn4", boss, x + (k == 0 ? -5f : 5f), 7f).transform;
                c4.leftEvolvedBoundary = leftBound;
                c4.rightEvolvedBoundary = rightBound;
                c4.evolvedShootBeatListener = evolvedShoot;
                c4.explodeListener = explode;
                c4.moveListener = move;
                c4.evolvedShootSound = Sound(c4.transform);
                c4.shootSound = Sound(c4.transform);
                c4.speed = 1f;
                c4.accel = 2f;
                c4.bulletCollection = pool;
            }
        }
        // The helper starts at y 40, out of play, and knows all four quarters; the bomber test
        // expects it to end up within 2 units of the quarter still standing.
        GameObject helper = Obj("CollisionHelper", boss, 0f, 40f, typeof(BoxCollider), typeof(BossCube4CollisionHelper));
        helper.layer = LayerMask.NameToLayer("Boss");
        helper.GetComponent<BossCube4CollisionHelper>().cubes = new List<BossCube4>(cubes4);
        GameObject shooter = Obj("BulletBossSequence", boss, 0f, 0f, typeof(BulletBossSequence));
        // Fires on beats 0, 4, 8 and 12 from the active halves or quarters, as the bullet-sequence
        // test checks.
        Beats(shooter, 0, 4, 8, 12);
        shooter.GetComponent<BulletBossSequence>().bossCubes8 = new List<BossCube8>(cubes8);
        shooter.GetComponent<BulletBossSequence>().bossCubes4 = new List<BossCube4>(cubes4);

        // The weapon starts at x -30. Its enter target at x -21 lies to the right of the player's
        // spawn at -25, in the path of the walk to the right in Armed.
        GameObject w = Obj("Weapon", boss, -30f, 3f);
        Beats(w, 0, 4, 8, 12);
        weapon = w.AddComponent<WeaponLaser>();
        GameObject anim = Shown("WeaponMesh", Level.Active(Obj("Pivot", w.transform, -30f, 3f)).transform, -30f, 3f);
        weapon.animationNode = Anim(anim, 0.5f);
        weapon.gfxLaser = Shown("Beam", boss, -30f, 3f);
        weapon.gfxLaser.transform.localScale = new Vector3(0.3f, 1f, 1f);
        weapon.laserGfxSphere = Shown("BeamEnd", boss, -30f, 3f).transform;
        weapon.pickUpSound = Sound(w.transform, "PickUp");
        weapon.chargeSound = Sound(w.transform, "Charge");
        weapon.shootAudioToPitch = Sound(w.transform, "Shoot");
        weapon.shootSoundLayer = Level.Active(Obj("ShootLayer", w.transform, 0f, 0f, typeof(AudioSyncLayer))).GetComponent<AudioSyncLayer>();
        weapon.enterSceneTarget = Shown("EnterTarget", boss, -21f, 0.4f).transform;
        // A one-key curve gives a constant speed factor of 1.
        weapon.enterSceneSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f));
        // Placed at x -35, left of the player; the charge test moves it to x 0 to keep the player
        // outside the arena, then puts it back.
        weapon.arenaEnterPos = Shown("ArenaEnter", boss, -35f, 0f).transform;

        // With the default collider size of 1, the scale makes an 80 by 10 trigger from x -40 to
        // 40 and y -1 to 9, which covers the whole arena.
        GameObject cz = Obj("CameraZone", boss, 0f, 4f, typeof(BoxCollider2D), typeof(CameraZone));
        cz.transform.localScale = new Vector3(80f, 10f, 1f);
        cz.GetComponent<BoxCollider2D>().isTrigger = true;
        cz.GetComponent<CameraZone>().activateUsingTrigger = true;
        cz.GetComponent<CameraZone>().dontDeactiveUsingTrigger = true;
        // The first test expects the camera offset to equal this target after the first shot, and
        // to return to the default once the fight is over.
        cz.GetComponent<CameraZone>().zoneTarget = new Vector3(0f, 4f, 16f);
        zone = Level.Active(cz).GetComponent<CameraZone>();
        // The first test expects this wall to be inactive once the last quarter is hit.
        endWall = Shown("EndWall", boss, 30f, 2f);
        GameObject s = Obj("Level1BossSequence", boss, 0f, 0f);
        Beats(s, 0, 4, 8, 12);
        seq = s.AddComponent<Level1BossSequence>();
        seq.weaponLaser = weapon;
        seq.wave1 = new List<BossCube> { cube16 };
        // The second wave holds both halves and all four quarters; the pan and laser test appends
        // two more cubes to this list.
        seq.wave2 = new List<BossCube> { cubes8[0], cubes8[1], cubes4[0], cubes4[1], cubes4[2], cubes4[3] };
        seq.finalCubes = new List<BossCube4>(cubes4);
        // A dead-boss object with one shard; the bomber test expects it at the last quarter's
        // position, playing at speed 3.
        GameObject dead = Obj("DeadBoss", boss, 0f, 7f);
        Shown("Shard", dead.transform, 0f, 7f);
        seq.deadBossAnimation = Anim(dead, 1f);
        seq.spawnWaveFlash = Level.Active(Obj("Flash", boss, 0f, 0f, typeof(ScreenFlash))).GetComponent<ScreenFlash>();
        seq.spawnWaveSound = Sound(s.transform, "SpawnWave");
        seq.finishedSound = Sound(s.transform, "Finished");
        // Built at y -10, below the floor. The death test expects it raised to BlockerPos at y 2
        // when the player dies, and lowered back to -10 after the respawn.
        seq.arenaBlocker = Shown("Blocker", boss, -25f, -10f);
        seq.arenaBlockerPos = Shown("BlockerPos", boss, -25f, 2f).transform;
        seq.arenaEndWall = endWall;
        seq.camZoneToDisable = zone;

        GameObject music = Obj("BossMusic", boss, 0f, 0f, typeof(AudioSyncLayer));
        // Each music layer sits under an AudioSyncLayer parent, which is activated only when it is
        // assigned to the sound component below.
        Sync(music.transform, "boss");
        GameObject finished = Obj("FinishedMusic", boss, 0f, 0f, typeof(AudioSyncLayer));
        Sync(finished.transform, "finished");
        GameObject so = Obj("Level1BossSound", boss, 0f, 0f);
        Level1BossSound sound = so.AddComponent<Level1BossSound>();
        sound.bossLayer = Level.Active(music).GetComponent<AudioSyncLayer>();
        sound.bossFightFinishedSoundLayer = Level.Active(finished).GetComponent<AudioSyncLayer>();
        // Uses reflection, so each name must be a public field of Level1BossSound. GetField
        // returns null for any other name, and SetValue would then throw a NullReferenceException.
        // Of these layers only preBoss starts unmuted.
        foreach (string n in new[] { "preBoss", "weaponLoop", "respawnLoop", "bossHitLoop", "bossMissLoop", "bomberHitLoop", "bomberMissLoop", "shootLeft", "shootRight" })
            typeof(Level1BossSound).GetField(n).SetValue(sound, Sync(boss, n));
        sound.weaponLaser = weapon;
        sound.firstBossCube = cube16;
        sound.firstBossCubeGFX = gfx16;
        sound.bossSequence = seq;
        // The left and right groups match side 0 and side 1 built in the loop above.
        sound.leftcubes = new List<BossCube> { cubes8[0], cubes4[0], cubes4[1] };
        sound.rightcubes = new List<BossCube> { cubes8[1], cubes4[2], cubes4[3] };

        // The components are activated last, once every reference between them is set, so their
        // startup code sees a fully wired scene.
        foreach (GameObject go in new[] { pool.gameObject, g16, cube16.gameObject, gfx8[0].gameObject, gfx8[1].gameObject, cubes8[0].gameObject, cubes8[1].gameObject,
            cubes4[0].gameObject, cubes4[1].gameObject, cubes4[2].gameObject, cubes4[3].gameObject, helper, shooter, w, s, dead, so })
            Level.Active(go);
        foreach (Transform t in beats4.transform) Level.Active(t.gameObject);
    }

    /// <summary>One shot of the weapon at target: the player waits at x -25 until the weapon charges, steps under the
    /// target just before the firing beat and back once it has fired.</summary>
    void Shoot(BossCube target)
    {
        // Shots are counted by the hit and miss handlers from Armed, so Shoot only works after
        // Armed.
        int before = shots;
        charged = false;
        // Waits at most 600 frames for a charge; if none comes it carries on, and the test's later
        // asserts fail instead.
        for (int i = 0; i < 600 && !charged; i++) EngineHost.Frame();
        // The first test measures about 0.86 s from charge to shot, so after this wait the player
        // steps under the target roughly 0.14 s before firing.
        EngineHost.Seconds(0.72f);
        // Keeps the player under the target for up to 60 frames, until a hit or a miss raises
        // shots.
        for (int i = 0; i < 60 && shots == before; i++)
        {
            player.transform.position = new Vector3(target.transform.position.x, player.transform.position.y, 0f);
            EngineHost.Frame();
        }
        player.transform.position = new Vector3(-25f, player.transform.position.y, 0f);
    }

    /// <summary>
    /// Written only by the handlers Armed installs; the charged flag is reset by Shoot and some
    /// tests before waiting on it.
    /// </summary>
    int shots, deaths;
    bool charged;
    float chargedAt, shotAt;

    /// <summary>The arena with the weapon collected: the player walks right into it and waits at x -25.</summary>
    void Armed()
    {
        Arena();
        // Hits and misses both count as a shot and stamp shotAt; a preShotEvent only marks a
        // charge when its argument is true.
        weapon.hitEvent += () => { shots++; shotAt = Time.time; };
        weapon.missEvent += () => { shots++; shotAt = Time.time; };
        weapon.preShotEvent += b => { if (b) { charged = true; chargedAt = Time.time; } };
        player.Killed += () => deaths++;
        EngineHost.Hold(KeyCode.RightArrow);
        // Walks right for at most 120 frames, until the weapon reports that it has been collected.
        for (int i = 0; i < 120 && !weapon.GetPublicPlayerCollectedWeapon(); i++) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        Assert.True(weapon.GetPublicPlayerCollectedWeapon());
        // Puts the player back at x -25 after the pickup, where Shoot expects it to wait.
        player.transform.position = new Vector3(-25f, player.transform.position.y, 0f);
    }

    [Fact]
    public void TheWeaponSplitsTheBossDownToTheBomberAndItsLastHitEndsTheFight()
    {
        Armed();
        var order = new List<string>();
        float hitAt = 0f;
        // Stored so that the next asserts can check that the hit lands on the same frame as the
        // shot.
        cube16.hit += c => hitAt = Time.time;
        gfx16.transformFinished += () => order.Add("16 done");
        foreach (B8To4Gfx g in gfx8) { g.enabled += () => order.Add("8 shown"); g.transformFinished += () => order.Add("8 done"); }
        foreach (BossCube c in seq.wave2) c.started += x => order.Add(x.name + " at " + (Vector2)x.transform.position);
        seq.bomberStarted += () => order.Add("bomber");
        CameraScript cam = Globals.Camera.GetComponent<CameraScript>();

        Shoot(cube16);
        Assert.Equal(zone.zoneTarget, cam.GetCurrentOffset());
        // 4 * 60 / 140 / 2 is about 0.857 s; precision 1 rounds both values to one decimal place,
        // so the gap must round to 0.9.
        Assert.Equal(4 * 60f / 140f / 2f, shotAt - chargedAt, 1);
        Assert.Equal(hitAt, shotAt);
        // Cube 16 is still active 0.9 s after the hit and gone by 1.05 s.
        EngineHost.Seconds(0.9f);
        Assert.True(cube16.gameObject.activeSelf);
        EngineHost.Seconds(0.15f);
        Assert.False(cube16.gameObject.activeSelf);
        EngineHost.Seconds(1f);
        // Each half starts at its spawn and is followed by its own "8 shown"; only then does the
        // cube 16 split finish.
        Assert.Equal(new[] { "Cube80 at (-10.0, 7.0)", "8 shown", "Cube81 at (10.0, 7.0)", "8 shown", "16 done" }, order);
        Assert.Equal(1, shots);
        Shoot(cubes8[0]);
        Shoot(cubes8[1]);
        EngineHost.Seconds(2f);
        Shoot(cubes4[0]);
        Shoot(cubes4[1]);
        Shoot(cubes4[2]);
        // Skips the five entries checked earlier. The quarters start in pairs after each half's
        // split, and the third quarter shot turns the rest into the bomber.
        Assert.Equal(new[] { "Cube40 at (-15.0, 7.0)", "Cube41 at (-5.0, 7.0)", "8 done", "Cube42 at (5.0, 7.0)", "Cube43 at (15.0, 7.0)", "8 done", "bomber" }, order.GetRange(5, 7));
        // During the bomber, the boss hit layer and the left shooting layer are muted, and the
        // bomber hit layer is audible.
        Assert.True(Muted("bossHitLoop") && !Muted("bomberHitLoop") && Muted("shootLeft"));
        Shoot(cubes4[3]);
        // The first shot at the last quarter hits without damaging it; only the second one does.
        Assert.False(cubes4[3].IsDamaged());
        Shoot(cubes4[3]);
        Assert.True(cubes4[3].IsDamaged());
        EngineHost.Frames(2);
        // Two frames after the last hit, the level progress is 2 and the end wall is down.
        Assert.Equal(2, Globals.save_LevelProgress);
        Assert.False(endWall.activeSelf);
        Assert.True(seq.finishedSound.isPlaying && syncs["finished"].GetComponent<AudioSource>().isPlaying);
        Assert.False(syncs["boss"].GetComponent<AudioSource>().isPlaying);
        // Any shot after this point would change the count; the following asserts require that
        // none happen in the next 2.1 s.
        int fired = shots;
        EngineHost.Seconds(2.1f);
        Assert.Equal(cam.defaultOffset, cam.GetCurrentOffset());
        Assert.True(System.IO.File.Exists("140.sav"));
        Assert.Equal(fired, shots);
        Assert.Equal(0, deaths);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AClearedWaveStartsTheNextOnTheFirstBeatAfterTwoSecondsUnlessThePlayerDiesMeanwhile(bool dies)
    {
        Arena();
        // Lets quarter 0 come in with wave 2, so its start event marks when the wave began.
        cubes4[0].enableOnWaveStart = true;
        var beats = new List<float>();
        float startedAt = -1f;
        // Records the time only when the quarter starts while still at x -10; otherwise it records
        // -2, which never matches a beat time, and -1 stays in place if it never starts.
        cubes4[0].started += c => startedAt = c.transform.position.x == -10f ? Time.time : -2f;
        EngineHost.Seconds(0.5f);
        seq.GetComponent<BeatListener>().onBeat += () => beats.Add(Time.time);
        while (beats.Count == 0) EngineHost.Frame();
        float clearedAt = Time.time;
        cube16.LaserHit(weapon);
        EngineHost.Seconds(1f);
        // The kill comes one second after the clear, inside the two-second wait.
        if (dies) player.Kill();
        EngineHost.Seconds(3f);
        if (dies)
        {
            // After a death the second wave never starts, and cube 16 is back undamaged.
            Assert.Equal(-1f, startedAt);
            Assert.True(cube16.gameObject.activeSelf && !cube16.IsDamaged());
            return;
        }
        // The wave must start on the first recorded beat more than 2 s after the clear; if no beat
        // qualifies, Find returns 0 and the assert fails.
        Assert.Equal(beats.Find(t => t > clearedAt + 2f), startedAt);
    }

    [Fact]
    public void ABulletWithinReachKillsThePlayerAndTheDeathResetsTheFight()
    {
        Arena();
        EngineHost.Frames(2);
        cube16.LaserHit(weapon);
        // 3.5 s is enough for wave 2 to start, so the left half is started and shooting.
        EngineHost.Seconds(3.5f);
        Assert.True(cubes8[0].IsStarted() && cubes8[0].gameObject.activeSelf);
        bool byBullet = false;
        // Counts the death as caused by a bullet only if a live pooled bullet is within 0.6 of the
        // player on both axes at that moment.
        player.Killed += () => byBullet = Array.Exists(pool.GetComponentsInChildren<BulletBossBullet>(), b => b.IsBulletActive()
            && Mathf.Abs(b.transform.position.x - player.transform.position.x) < 0.6f && Mathf.Abs(b.transform.position.y - player.transform.position.y) < 0.6f);
        Vector3 p = player.transform.position;
        // Places the player 6.8 units right of the left half, where its bullets are expected to
        // reach.
        player.transform.position = new Vector3(cubes8[0].transform.position.x + 6.8f, p.y, 0f);
        for (int i = 0; i < 600 && !player.IsDead(); i++) EngineHost.Frame();
        Assert.True(byBullet);
        Assert.Equal(new Vector3(-25f, 2f, 0f), seq.arenaBlocker.transform.position);
        // After one second the player has respawned and the whole fight is reset: cube 16 is
        // whole, halves and quarters are hidden, bullets are cleared, and the blocker and music
        // are back.
        EngineHost.Seconds(1f);
        Assert.False(player.IsDead());
        Assert.True(cube16.gameObject.activeSelf && !cube16.IsDamaged());
        Assert.All(cubes8, c => Assert.False(c.gameObject.activeSelf || c.IsStarted()));
        Assert.All(cubes4, c => Assert.False(c.gameObject.activeSelf));
        Assert.DoesNotContain(pool.GetComponentsInChildren<BulletBossBullet>(), b => b.IsBulletActive());
        Assert.Equal(new Vector3(-25f, -10f, 0f), seq.arenaBlocker.transform.position);
        Assert.True(gfx16.leftChild.activeSelf && !gfx8[0].leftChild.activeSelf);
        Assert.True(Muted("boss") && Muted("shootLeft") && Muted("shootRight") && !Muted("respawnLoop"));
        // After the reset, the fight runs again: a new hit brings both halves in, and a hit half
        // disappears between 0.9 and 1.05 s later.
        cube16.LaserHit(weapon);
        EngineHost.Seconds(2.1f);
        Assert.True(cubes8[0].IsStarted() && cubes8[1].IsStarted());
        cubes8[0].LaserHit(weapon);
        EngineHost.Seconds(0.9f);
        Assert.True(cubes8[0].gameObject.activeSelf);
        EngineHost.Seconds(0.15f);
        Assert.False(cubes8[0].gameObject.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheBulletSequenceFiresOneHalfOrTwoQuartersABeatFromTheActiveCubes()
    {
        Arena();
        EngineHost.Frames(2);
        // Starts only the left half and all four quarters, so Cube81 never appears in the expected
        // pattern.
        foreach (BossCube c in new BossCube[] { cubes8[0], cubes4[0], cubes4[1], cubes4[2], cubes4[3] }) c.StartCube();
        EngineHost.Seconds(3f);
        var fired = new List<string>();
        // On each beat, records the cubes whose shoot sound has just started, meaning it is
        // playing at time 0.
        GameObject.Find("BulletBossSequence").GetComponent<BeatListener>().onBeat += () => fired.Add(string.Join(",",
            Array.FindAll(new BossCube[] { cubes8[0], cubes8[1], cubes4[0], cubes4[1], cubes4[2], cubes4[3] }, c =>
            {
                AudioSource shot = c is BossCube8 ? ((BossCube8)c).shootSound : ((BossCube4)c).shootSound;
                return shot.isPlaying && shot.time == 0f;
            }).Select(c => c.name)));
        EngineHost.Seconds(3.5f);
        // The beats go: the half alone, then the left pair of quarters, then the right pair, then
        // the half again.
        Assert.Equal(new[] { "Cube80", "Cube40,Cube41", "Cube42,Cube43", "Cube80" }, fired.GetRange(0, 4));
    }

    [Fact]
    public void TheThirdQuarterHitEvolvesTheRestIntoBombersThatNeedAnExtraHitAndAFourthPlaysTheBossDeath()
    {
        Arena();
        EngineHost.Frames(2);
        foreach (BossCube4 c in cubes4) c.StartCube();
        int bombers = 0, hits = 0;
        seq.bomberStarted += () => bombers++;
        cubes4[3].hit += c => hits++;
        // Three hits on the first two quarters (one on quarter 0, two on quarter 1) evolve the two
        // remaining quarters into bombers.
        cubes4[0].LaserHit(weapon);
        cubes4[1].LaserHit(weapon);
        cubes4[1].LaserHit(weapon);
        Assert.Equal(2, bombers);
        BulletBomb[] bombs = pool.bulletBombsParent.GetComponentsInChildren<BulletBomb>();
        Func<int> bullets = () => pool.GetComponentsInChildren<BulletBossBullet>().Count(b => b.IsBulletActive());
        // After 1 s the two bombs are still falling and no bullets are out; 0.4 s later the bombs
        // have burst into 12 bullets.
        EngineHost.Seconds(1f);
        Assert.Equal(2, bombs.Count(b => b.IsBulletActive()));
        Assert.Equal(0, bullets());
        EngineHost.Seconds(0.4f);
        Assert.Equal(0, bombs.Count(b => b.IsBulletActive()));
        Assert.Equal(12, bullets());
        Transform helper = GameObject.Find("CollisionHelper").transform;
        Assert.True((helper.position - cubes4[3].transform.position).magnitude < 2f);
        // A hit on the helper counts as a hit on quarter 3 and adds 6 bullets (12 to 18) without
        // damaging it; a direct hit then damages it.
        helper.GetComponent<BossCube4CollisionHelper>().LaserHit(weapon);
        Assert.Equal(1, hits);
        Assert.False(cubes4[3].IsDamaged());
        Assert.Equal(18, bullets());
        cubes4[3].LaserHit(weapon);
        Assert.True(cubes4[3].IsDamaged());
        // The final hit plays the dead-boss animation at quarter 0's position, at speed 3.
        cubes4[0].LaserHit(weapon);
        Animation dead = seq.deadBossAnimation;
        Assert.True(dead.isPlaying && dead.GetComponentInChildren<Renderer>().enabled);
        Assert.Equal(3f, dead[dead.clip.name].speed);
        Assert.Equal(cubes4[0].transform.position, dead.transform.position);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheBossMusicTurnsToTheHitLayerOnTheFirstHitAndSwapsOnLaterMissesAndHits()
    {
        Armed();
        // Once the weapon charges, the weapon loop is audible.
        for (int i = 0; i < 300 && !charged; i++) EngineHost.Frame();
        Assert.False(Muted("weaponLoop"));
        // With the player still at x -25, the first shot is expected to miss, and both boss loops
        // stay muted.
        for (int i = 0; i < 300 && shots == 0; i++) EngineHost.Frame();
        Assert.True(Muted("bossMissLoop") && Muted("bossHitLoop"));
        // Shoot brings shots to 2; the hit stops preBoss and switches on the boss hit layer.
        Shoot(cube16);
        Assert.False(syncs["preBoss"].GetComponent<AudioSource>().isPlaying);
        Assert.True(!Muted("bossHitLoop") && Muted("respawnLoop") && Muted("weaponLoop") && syncs["weaponLoop"].GetComponent<AudioSource>().isPlaying);
        // Waits for the next shot, taken from x -25 and so a miss, which swaps the boss layers to
        // the miss loop.
        for (int i = 0; i < 300 && shots == 2; i++) EngineHost.Frame();
        Assert.True(!Muted("bossMissLoop") && Muted("bossHitLoop") && Muted("weaponLoop"));
        Assert.True(!Muted("shootLeft") && !Muted("shootRight"));
        Shoot(cubes8[0]);
        Assert.True(Muted("bossMissLoop") && !Muted("bossHitLoop") && !Muted("shootLeft"));
    }

    [Fact]
    public void PanAndLaserCubesFireCopiesOfTheirBulletOnTheirBeats()
    {
        Arena();
        // Copies the first pooled bullet's bounds, so the templates are removed by the same walls
        // and ceiling.
        BulletBossBullet pooled = pool.GetComponentInChildren<BulletBossBullet>();
        Func<float, BulletBossBullet> template = x =>
        {
            BulletBossBullet b = Obj("Template", null, x, 7f, typeof(MeshRenderer), typeof(BulletBossBullet)).GetComponent<BulletBossBullet>();
            b.transform.localScale = Vector3.one * 0.5f;
            b.removeBulletTransform = pooled.removeBulletTransform;
            b.wallLeft = pooled.wallLeft;
            b.wallRight = pooled.wallRight;
            b.wallDown = pooled.wallDown;
            return Level.Active(b.gameObject).GetComponent<BulletBossBullet>();
        };
        // The pan cube at x 20 fires on beats 0 and 8; the laser cube at x -10 fires on beats 0,
        // 4, 8 and 12.
        BossCubeBulletPan pan = Cube<BossCubeBulletPan>("Pan", null, 20f, 7f, Shown("PanGfx", null, 20f, 7f), false);
        pan.GetComponent<BeatListener>().beatIds.AddRange(new[] { 0, 8 });
        pan.bulletTemplate = template(20f).gameObject;
        pan.leftPos = pan.rightPos = Shown("PanPos", null, 20f, 7f);
        pan.shootSound = Sound(pan.transform);
        BossCubeLaser laser = Cube<BossCubeLaser>("Laser", null, -10f, 7f, Shown("LaserGfx", null, -10f, 7f), false);
        laser.GetComponent<BeatListener>().beatIds.AddRange(new[] { 0, 4, 8, 12 });
        laser.bulletTemplate = template(-10f).gameObject;
        laser.laserBeamOutline = Shown("Outline", laser.transform, -10f, 3f);
        laser.laserBeam = Shown("Beam", laser.transform, -10f, 3f);
        laser.shootSound = Sound(laser.transform);
        // Both come in with wave 2, alongside the halves and quarters already in that list.
        pan.enableOnWaveStart = laser.enableOnWaveStart = true;
        seq.wave2.Add(pan);
        seq.wave2.Add(laser);
        var beams = new List<bool>();
        laser.GetComponent<BeatListener>().onBeat += () => beams.Add(laser.laserBeam.activeSelf);
        EngineHost.Frames(2);
        cube16.LaserHit(weapon);
        for (int i = 0; i < 300 && !pan.gameObject.activeSelf; i++) EngineHost.Frame();
        EngineHost.Seconds(2f);
        Assert.False(pan.bulletTemplate.activeSelf);
        // The beam must alternate on every laser beat, starting off: off, on, off, and so on.
        Assert.True(beams.Count >= 2 && beams.Select((on, i) => on == (i % 2 == 1)).All(ok => ok));
        // Hitting the laser cube hides its beam outline.
        laser.LaserHit(weapon);
        Assert.False(laser.laserBeamOutline.activeSelf);
        BulletBossBullet shot = null;
        // The for-increment steps a frame after each check; the search stops at the first live
        // template copy left of x 0, which is the laser's shot.
        for (int i = 0; i < 60 && shot == null; i++, EngineHost.Frame())
            shot = Array.Find(UnityEngine.Object.FindObjectsOfType<BulletBossBullet>(), b => b.name.StartsWith("Template") && b.IsBulletActive() && b.transform.position.x < 0f);
        Vector3 start = shot.transform.position;
        EngineHost.Frames(10);
        // Ten frames later the shot has moved down by more than half a unit and further left.
        Assert.True(shot.transform.position.y < start.y - 0.5f && shot.transform.position.x < start.x);
        // Moving the player under the pan at x 20 must get it killed within 120 frames.
        player.transform.position = new Vector3(20f, player.transform.position.y, 0f);
        for (int i = 0; i < 120 && !player.IsDead(); i++) EngineHost.Frame();
        Assert.True(player.IsDead());
    }

    [Fact]
    public void EachBossHitFlickersToTheNextPaletteForSevenFramesAndARespawnRestoresTheFirst()
    {
        Arena();
        Material shared = new Material(Shader.Find("Standard"));
        GameObject sys = Obj("BossColorSystem", null, 0f, 0f, typeof(BossColorSystem));
        BossColorSystem colors = sys.GetComponent<BossColorSystem>();
        colors.bossSequence = seq;
        colors.colorFolders = new List<Transform>();
        for (int i = 0; i < 3; i++)
        {
            GameObject folder = Level.Active(Obj("Colors" + i, null, 0f, 0f));
            ColorChange c = Level.Active(Obj("Change", folder.transform, 0f, 0f, typeof(ColorChange))).GetComponent<ColorChange>();
            c.sharedMaterial = shared;
            // The three palettes are named Palette0 to Palette2; the sphere's own ColorChange is
            // the one that is read.
            c.targetColorMaterial = new Material(shared) { name = "Palette" + i };
            colors.colorFolders.Add(folder.transform);
        }
        GameObject sphere = Obj("ColorSphere", null, 0f, 0f, typeof(ColorSphere));
        // Both curves hold a constant 1.
        sphere.GetComponent<ColorSphere>().openCurve = sphere.GetComponent<ColorSphere>().expandCurve = new AnimationCurve(new Keyframe(1f, 1f));
        sphere.GetComponent<ColorSphere>().halfCircle = Shown("HalfCircle", sphere.transform, 0f, 0f);
        ColorChange change = Level.Active(Obj("Change", sphere.transform, 0f, 0f, typeof(ColorChange))).GetComponent<ColorChange>();
        change.sharedMaterial = shared;
        colors.colorSphere = Level.Active(sphere).GetComponent<ColorSphere>();
        Level.Active(sys);
        EngineHost.Frames(2);
        var seen = new List<string>();
        foreach (BossCube cube in new BossCube[] { cube16, cubes8[0], cubes8[1] })
        {
            cube.LaserHit(weapon);
            // "Palette" is seven characters long, so Substring(7) keeps only the digit. Eight
            // frames are recorded per hit, then the player's colour.
            for (int i = 0; i < 8; i++, seen.Add(change.targetColorMaterial.name.Substring(7))) EngineHost.Frame();
            seen.Add(player.visualPlayer.GetColor() == Color.black ? "black" : "white");
        }
        // Each hit flickers between the new palette and the one before it for seven frames and
        // settles on the new one in the eighth: 1 then 2 then 1, with the player white, black,
        // then white.
        Assert.Equal("10101011white" + "21212122black" + "10101011white", string.Concat(seen));
        // After a fourth hit, the kill and respawn restore Palette0 and a white player.
        cube16.LaserHit(weapon);
        EngineHost.Frames(8);
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.Equal("Palette0", change.targetColorMaterial.name);
        Assert.Equal(Color.white, player.visualPlayer.GetColor());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TheWeaponChargesASecondAfterPickupOnlyInsideTheArenaAndARespawnDropsTheCharge()
    {
        Armed();
        float collectedAt = Time.time;
        var charges = new List<KeyValuePair<float, bool>>();
        weapon.preShotEvent += b => charges.Add(new KeyValuePair<float, bool>(Time.time, b));
        // With the arena entry moved to x 0, the player at -25 is outside the arena; over 5 s only
        // false pre-shot events may occur, starting more than a second after pickup.
        weapon.arenaEnterPos.position = Vector3.zero;
        EngineHost.Seconds(5f);
        Assert.True(charges.Count >= 2 && charges.TrueForAll(c => !c.Value) && charges[0].Key > collectedAt + 1f);
        Assert.Equal(0, shots);
        // Back at x -35, the player is inside the arena again, and the weapon charges within 120
        // frames.
        weapon.arenaEnterPos.position = new Vector3(-35f, 0f, 0f);
        charged = false;
        for (int i = 0; i < 120 && !charged; i++) EngineHost.Frame();
        // On respawn, the weapon must sit one unit above the player, and no shot may follow from
        // the charge it had.
        player.Respawned += () => Assert.Equal(player.transform.position + Vector3.up, weapon.transform.position);
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.False(player.IsDead());
        Assert.Equal(0, shots);
        Assert.Empty(EngineHost.Errors);
    }
}
