/*
 * Builds small boss scenes in code and drives them through the engine clock to check how each
 * weapon and boss reacts to beats, hits, player input and player death. Each test first calls
 * Scene, which creates the player and the level root that Obj and Part fall back to as parent. The
 * builder methods then assemble a component with its child parts and beat listeners while the main
 * object is inactive, and activate it last. Time moves only through EngineHost.Seconds and
 * EngineHost.Frame. Waits written as N * Step - Time.time run the clock to an absolute time, not
 * by a fixed amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BossWeaponTests : World
{
    /// <summary>
    /// Set by Scene; tests read its position, kill it and subscribe to its respawn.
    /// </summary>
    MyCharacterController player;
    /// <summary>
    /// Default parent used by Obj when none is given, so Obj and every builder on top of it must
    /// run after Scene.
    /// </summary>
    Transform level;

    // Beat clock, colour systems, death (0.5 s to respawn) and the player at x on a floor, spawning there.
    void Scene(float x = 0f)
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(x, 0.0125f, 0f));
        Level.Camera(player.gameObject);
        Level.Death(0.5f);
        // The level root is placed at the player's x, so Scene(-10f) shifts both together.
        level = Level.Levels(new Vector3(x, 0.5f, 0f)).transform;
        Level.Active(Level.Box("Floor", level, new Vector3(0f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.LevelsManager();
        Level.ColorSystems();
    }

    // An inactive level object; its renderer, if any, gets the block material.
    GameObject Obj(string name, Transform parent, Vector3 pos, params Type[] types)
    {
        GameObject go = Level.Inactive(name, parent ?? level, pos, types);
        // Objects built without a MeshRenderer, such as position markers, have no Renderer and
        // keep no material.
        if (go.GetComponent<Renderer>()) go.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        return go;
    }

    /// <summary>
    /// Same as Obj but returned active; used for child parts and markers, while each builder's main
    /// object stays inactive until all its fields are filled in.
    /// </summary>
    GameObject Part(string name, Transform parent, Vector3 pos, params Type[] types)
    {
        return Level.Active(Obj(name, parent, pos, types));
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        // Reuses a listener already on the object, otherwise adds one; either way the id list is
        // replaced, not extended.
        BeatListener l = go.GetComponent<BeatListener>() ?? go.AddComponent<BeatListener>();
        l.beatIds = new List<int>(ids);
        return l;
    }

    AudioSource Sound(Transform parent)
    {
        // Built inactive so playOnAwake is off before the AudioSource wakes. The one-second mono
        // clip (44100 samples at 44100 Hz) gives isPlaying a span the tests can observe.
        GameObject go = Level.Inactive("Sound", parent, parent.position, typeof(AudioSource));
        go.GetComponent<AudioSource>().clip = AudioClip.Create("s", 44100, 1, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go).GetComponent<AudioSource>();
    }

    // The orb with its slow shoot beats (0, 8), charge animation, beam, sounds and entry target.
    SphereWeaponLaser Orb(Vector3 pos, Vector3 enterTarget, float arenaEnterX = -10f)
    {
        GameObject go = Obj("Orb", null, pos, typeof(SphereCollider), typeof(SphereWeaponLaser));
        go.GetComponent<SphereCollider>().isTrigger = true;
        SphereWeaponLaser orb = go.GetComponent<SphereWeaponLaser>();
        // The slow shoot beats live on the orb's own object.
        orb.shootBeatSlow = Beats(go, 0, 8);
        AnimationClip clip = new AnimationClip { name = "charge", length = 0.5f };
        orb.animationNode = Part("Gfx", go.transform, pos, typeof(Animation), typeof(MeshRenderer)).GetComponent<Animation>();
        orb.animationNode.AddClip(clip, clip.name);
        orb.animationNode.clip = clip;
        // Given no parent, the beam sits under the level root and does not move with the orb;
        // tests compare its y scale against distances.
        orb.gfxLaser = Part("Laser", null, pos, typeof(MeshRenderer));
        orb.gfxLaser.transform.localScale = new Vector3(0.3f, 1f, 1f);
        orb.laserWidthAnimation = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
        // One AudioSource fills both fields, so every charge-sound assertion watches the same
        // source.
        orb.chargeSound = orb.shootAudioToPitch = Sound(go.transform);
        orb.shootSoundLayer = Part("ShootLayer", null, pos, typeof(AudioSyncLayer)).GetComponent<AudioSyncLayer>();
        orb.enterSceneTarget = Part("EnterTarget", null, enterTarget).transform;
        orb.enterSceneSpeedCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        // At the default -10 the entry marker is left of the player at x 0; the second orb test
        // passes 10 so that the orb does not charge until the marker is moved.
        orb.arenaEnterPos = Part("ArenaEnter", null, new Vector3(arenaEnterX, 0f, 0f)).transform;
        return Level.Active(go).GetComponent<SphereWeaponLaser>();
    }

    LaserChaseBoss ChaseBoss(Vector3 pos, params Vector2[] heights)
    {
        GameObject go = Obj("ChaseBoss", null, pos, typeof(LaserChaseBoss));
        LaserChaseBoss boss = go.GetComponent<LaserChaseBoss>();
        boss.laserBeams = Part("Lasers", go.transform, pos + Vector3.down * 2f, typeof(MeshRenderer));
        boss.collision = Part("Collision", go.transform, pos, typeof(MeshRenderer));
        boss.weakPointLeft = Part("WeakLeft", go.transform, pos + Vector3.left, typeof(MeshRenderer));
        boss.weakPointRight = Part("WeakRight", go.transform, pos + Vector3.right, typeof(MeshRenderer));
        boss.targetHeights = Part("Heights", null, Vector3.zero);
        // Each height marker is a child of Heights, placed at the given Vector2 with z 0; the
        // chase tests expect the boss's height to follow these markers by the player's x.
        foreach (Vector2 h in heights) Part("Height", boss.targetHeights.transform, h);
        return Level.Active(go).GetComponent<LaserChaseBoss>();
    }

    BossRotater Rotater(Transform parent, Vector3 pos, float zAngle)
    {
        GameObject go = Obj("Rotater", parent, pos, typeof(BoxCollider), typeof(MeshRenderer), typeof(BossRotater));
        // The rotation is set before the beam is made, so the beam's offset below uses the rotated
        // up vector.
        go.transform.rotation = Quaternion.Euler(0f, 0f, zAngle);
        // The beam centre sits 3 units against the rotater's up. With zAngle 0 that is straight
        // below; with 90 the up vector points along -x, so the beam lands 3 units to the right.
        // The beam is a 0.5 by 5 box carrying Killer.
        GameObject beam = Level.Box("Beam", go.transform, pos + go.transform.up * -3f, new Vector3(0.5f, 5f, 1f), "Default", typeof(Killer));
        beam.transform.rotation = go.transform.rotation;
        beam.GetComponent<BoxCollider2D>().isTrigger = true;
        go.GetComponent<BossRotater>().laserBeam = Level.Active(beam);
        return Level.Active(go).GetComponent<BossRotater>();
    }

    DirectionCubeReflector Reflector(Vector3 center, params int[] retreatBeats)
    {
        GameObject go = Obj("Reflector", null, center, typeof(BoxCollider), typeof(MeshRenderer), typeof(DirectionCubeReflector));
        DirectionCubeReflector cube = go.GetComponent<DirectionCubeReflector>();
        // The test expects the cube to be off after its first frame, so the retreat beats are put
        // on a separate, always active marker at the centre.
        cube.arenaCenter = Part("Center", null, center).transform;
        cube.retreatBeat = Beats(Part("Retreat", null, center), retreatBeats);
        return Level.Active(go).GetComponent<DirectionCubeReflector>();
    }

    WeaponLaserInteractive Interactive(Vector3 pos, params int[] beats)
    {
        GameObject go = Obj("Weapon", null, pos, typeof(SphereCollider), typeof(WeaponLaserInteractive));
        go.GetComponent<SphereCollider>().isTrigger = true;
        // The weapon's own listener, which the test later subscribes to in order to record beat
        // times.
        Beats(go, beats);
        WeaponLaserInteractive w = go.GetComponent<WeaponLaserInteractive>();
        w.gfxNode = Part("Gfx", go.transform, pos, typeof(MeshRenderer));
        // Unparented, like the orb's beam, so its y scale can be read as a length.
        w.gfxLaser = Part("Laser", null, pos, typeof(MeshRenderer));
        w.gfxLaser.transform.localScale = new Vector3(0.3f, 1f, 1f);
        w.chargeSound = Sound(go.transform);
        w.shootSound = Sound(go.transform);
        return Level.Active(go).GetComponent<WeaponLaserInteractive>();
    }

    /// <summary>
    /// One beat-id interval in seconds, half of 60/140, about 0.2143 s. The tests treat N * Step as
    /// the time of beat id N; for example 16 * Step ≈ 3.43 s and 24 * Step ≈ 5.14 s.
    /// </summary>
    const float Step = 60f / 140f / 2f;

    [Fact]
    public void OrbEntersIsCollectedAndItsBeatShotsTakeDownTheEndBossChain()
    {
        Scene();
        // Created active through Part, yet the test expects it off 0.3 s in and on again only once
        // the initial boss falls.
        GameObject laserBoss = Part("EndBossLaser", null, new Vector3(0f, 6f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(EndBossLaser));
        GameObject initial = Obj("EndBossInitial", null, new Vector3(0f, 6f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(EndBossInitial));
        initial.GetComponent<EndBossInitial>().NextBoss = laserBoss;
        initial.transform.localScale = new Vector3(4f, 1f, 1f);
        Level.Active(initial);
        // The orb starts at (3, 10) and enters toward a target just above the player.
        SphereWeaponLaser orb = Orb(new Vector3(3f, 10f, 0f), new Vector3(0f, 0.5f, 0f));
        EngineHost.Seconds(0.3f);
        Assert.False(laserBoss.activeSelf);
        // After 0.3 s the orb should be partway down, between y 4 and 6.
        Assert.InRange(orb.transform.position.y, 4f, 6f);
        EngineHost.Seconds(1.2f);
        Assert.Equal(Color.white, initial.GetComponent<Renderer>().material.color);
        Assert.InRange(orb.transform.position.x, 0.5f, 1.1f);
        Assert.InRange(orb.transform.position.y, 0.6f, 1.4f);
        // Runs to 0.05 s past beat 16 (about 3.48 s), when the charge sound must be playing.
        EngineHost.Seconds(16 * Step + 0.05f - Time.time);
        Assert.True(orb.chargeSound.isPlaying);
        // Stops 0.05 s before beat 24, where the orb hovers 1.33 above the player with the initial
        // boss still up. Only 0.1 s later, past beat 24, is the initial boss gone and NextBoss
        // active.
        EngineHost.Seconds(24 * Step - 0.05f - Time.time);
        Assert.Equal(0f, orb.transform.position.x - player.transform.position.x, 2);
        Assert.Equal(1.33f, orb.transform.position.y - player.transform.position.y, 2);
        Assert.True(initial.activeSelf);
        EngineHost.Seconds(0.1f);
        Assert.False(initial.activeSelf);
        Assert.True(laserBoss.activeSelf);
        // Expected beam length 5.5 - 0.3 - 1.33 - 0.2 + 0.3 = 3.97, checked to one decimal; 5.5 is
        // the bottom face of a unit-high box centred at y 6.
        Assert.Equal(5.5f - 0.3f - 1.33f - 0.2f + 0.3f, orb.gfxLaser.transform.localScale.y, 1);
        // Right after the handover the new boss's red channel is near zero; 1.2 s later it is
        // white.
        Assert.InRange(laserBoss.GetComponent<Renderer>().material.color.r, 0f, 0.2f);
        EngineHost.Seconds(1.2f);
        Assert.Equal(Color.white, laserBoss.GetComponent<Renderer>().material.color);
        // By 0.05 s past beat 40 the next shot has taken the laser boss down as well.
        EngineHost.Seconds(40 * Step + 0.05f - Time.time);
        Assert.False(laserBoss.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void OrbChargesOnlyPastTheArenaEntryAndHoldsItsShotWhileThePlayerIsDead()
    {
        Scene();
        // Arena entry marker at x 10, right of the player.
        SphereWeaponLaser orb = Orb(new Vector3(0f, 3f, 0f), new Vector3(0f, 0.5f, 0f), 10f);
        var pre = new List<bool>();
        int shots = 0;
        orb.preShotEvent += b => pre.Add(b);
        // shots counts missEvent calls; pre records the flag of each preShotEvent.
        orb.missEvent += () => shots++;
        EngineHost.Seconds(24 * Step + 0.05f - Time.time);
        // With the marker still right of the player, the one pre-shot event by beat 24 carries
        // false, and no charge or shot follows.
        Assert.Equal(new[] { false }, pre);
        Assert.False(orb.chargeSound.isPlaying);
        Assert.Equal(0, shots);
        // Moving the marker to the player's left makes the next pre-shot event, by beat 32, carry
        // true and start the charge.
        orb.arenaEnterPos.position = new Vector3(-10f, 0f, 0f);
        EngineHost.Seconds(32 * Step + 0.05f - Time.time);
        Assert.Equal(new[] { false, true }, pre);
        Assert.True(orb.chargeSound.isPlaying);
        // Killing the player 0.2 s before beat 40 falls between that charge and the shot, which in
        // the first test came 8 Step after the charge. 0.25 s on, no shot has fired and the charge
        // sound has stopped.
        EngineHost.Seconds(40 * Step - 0.2f - Time.time);
        player.Kill();
        Vector3 respawned = Vector3.zero;
        // Subscribed after Kill but before the 0.5 s respawn delay from Scene, so it catches this
        // respawn, where the orb must be exactly one unit above the player.
        player.Respawned += () => respawned = orb.transform.position - player.transform.position;
        EngineHost.Seconds(0.25f);
        Assert.Equal(0, shots);
        Assert.False(orb.chargeSound.isPlaying);
        EngineHost.Seconds(0.5f);
        Assert.Equal(Vector3.up, respawned);
        // No pre-shot event comes at beat 40 while the player is dead. The next, by beat 48, is
        // true, and its shot by beat 56 is the only one.
        EngineHost.Seconds(48 * Step + 0.05f - Time.time);
        Assert.Equal(new[] { false, true, true }, pre);
        EngineHost.Seconds(56 * Step + 0.05f - Time.time);
        Assert.Equal(1, shots);
        // With nothing in the way the beam is 25 - 0.2 + 0.3 = 25.1 long, checked to three
        // decimals.
        Assert.Equal(25f - 0.2f + 0.3f, orb.gfxLaser.transform.localScale.y, 3);
    }

    // The hover boss with its lasers, collision, weak points, sounds and bullet prefab.
    LaserHoverBoss HoverBoss(Vector3 pos)
    {
        GameObject go = Obj("HoverBoss", null, pos, typeof(LaserHoverBoss));
        LaserHoverBoss boss = go.GetComponent<LaserHoverBoss>();
        boss.laserBeams = Part("Lasers", go.transform, pos + Vector3.down * 2f, typeof(MeshRenderer));
        boss.collision = Part("Collision", go.transform, pos, typeof(MeshRenderer));
        boss.weakPointLeft = Part("WeakLeft", go.transform, pos + Vector3.left, typeof(MeshRenderer));
        boss.weakPointRight = Part("WeakRight", go.transform, pos + Vector3.right, typeof(MeshRenderer));
        // Sounds are stored as GameObjects; tests read their AudioSource.
        boss.damageSound = Sound(go.transform).gameObject;
        boss.weakPointHitSound = Sound(go.transform).gameObject;
        GameObject prefabs = Level.Inactive("Prefabs", null, Vector3.zero);
        // The bullet is marked active but sits under the inactive Prefabs holder.
        // FindObjectsOfType skips objects in inactive hierarchies, so Bullets never counts the
        // prefab.
        boss.bulletPrefab = Level.Active(Level.Inactive("Bullet", prefabs.transform, Vector3.zero, typeof(MeshRenderer), typeof(LaserHoverChaseBullet)));
        return Level.Active(go).GetComponent<LaserHoverBoss>();
    }

    // A weak point hit, its release 0.3 s later, then frames until the boss's lasers are back or it is gone.
    static void Round(LaserHoverBoss boss)
    {
        boss.LeftWeakPointHit();
        EngineHost.Seconds(0.3f);
        boss.WeakPointReleased();
        // The loop ends when the lasers are back, when the collision is gone (a fatal hit), or
        // after 8 s, so a boss that never recovers cannot stall the test.
        float start = Time.time;
        while (!boss.laserBeams.activeSelf && boss.collision.activeSelf && Time.time < start + 8f) EngineHost.Frame();
    }

    /// <summary>
    /// Only active bullets are found, so a bullet counts from the moment it is fired until it is
    /// removed or deactivated.
    /// </summary>
    static LaserHoverChaseBullet[] Bullets() { return UnityEngine.Object.FindObjectsOfType<LaserHoverChaseBullet>(); }

    [Fact]
    public void HoverBossIsStunnedByAWeakPointAndAfterItsFirstDamageRecoversOnBeatZero()
    {
        Scene();
        LaserHoverBoss boss = HoverBoss(new Vector3(6f, 4f, 0f));
        int beat = -1;
        // One frame runs before Globals.beatMaster is read.
        EngineHost.Frame();
        Globals.beatMaster.onBeat += i => beat = i;
        EngineHost.Seconds(0.5f);
        Assert.False(boss.laserBeams.activeSelf);
        boss.LeftWeakPointHit();
        // Hitting the left weak point turns the right one white and starts the hit sound at once.
        Assert.Equal(Color.white, boss.weakPointRight.GetComponent<Renderer>().material.color);
        Assert.True(boss.weakPointHitSound.GetComponent<AudioSource>().isPlaying);
        EngineHost.Seconds(0.3f);
        boss.WeakPointReleased();
        float released = Time.time;
        // Release removes both weak points and starts the damage sound; one frame later the
        // collision's green channel is near zero.
        Assert.False(boss.weakPointLeft.activeSelf || boss.weakPointRight.activeSelf);
        Assert.True(boss.damageSound.GetComponent<AudioSource>().isPlaying);
        EngineHost.Frame();
        Assert.InRange(boss.collision.GetComponent<Renderer>().material.color.g, 0f, 0.01f);
        while (!boss.laserBeams.activeSelf && Time.time < released + 8f) EngineHost.Frame();
        // The loop above ran until the lasers returned. After the first damage they must come back
        // on beat 0, 2.5 to 3.5 s after release, at the boss's starting place.
        Assert.Equal(0, beat);
        Assert.InRange(Time.time - released, 2.5f, 3.5f);
        Assert.Equal(new Vector3(6f, 4f, 0f), boss.transform.position);
        Assert.True(boss.weakPointLeft.activeSelf && boss.weakPointRight.activeSelf);
        Assert.Equal(Color.white, boss.collision.GetComponent<Renderer>().material.color);
        EngineHost.Seconds(1f);
        // One second after recovering, the boss has moved left from x 6 to between 3 and 5.9 and
        // stays within a unit of y 4. The first damage fires no bullets.
        Assert.InRange(boss.transform.position.x, 3f, 5.9f);
        Assert.InRange(boss.transform.position.y, 3f, 5f);
        Assert.Empty(Bullets());
    }

    [Fact]
    public void FromItsSecondDamageTheHoverBossLungesRecoversOnBeatEightAndFiresBulletsThatKill()
    {
        // The player starts at x -10, well left of the boss at x 6.
        Scene(-10f);
        LaserHoverBoss boss = HoverBoss(new Vector3(6f, 0.0125f, 0f));
        int beat = -1;
        EngineHost.Frame();
        Globals.beatMaster.onBeat += i => beat = i;
        // Round uses up the first damage, so the next hit is the second.
        Round(boss);
        boss.LeftWeakPointHit();
        EngineHost.Seconds(0.3f);
        float x = boss.transform.position.x;
        boss.WeakPointReleased();
        EngineHost.Seconds(1f);
        // Within 1 s of the second release the boss has moved more than 2 units left of where it
        // was released.
        Assert.True(boss.transform.position.x < x - 2f);
        while (!boss.laserBeams.activeSelf && Time.time < 20f) EngineHost.Frame();
        // Recovery from this damage lands on beat 8, not 0.
        Assert.Equal(8, beat);
        LaserHoverChaseBullet[] bullets = Bullets().OrderBy(b => b.transform.position.x).ToArray();
        // Two bullets appear, one at the x of each weak point.
        Assert.Equal(2, bullets.Length);
        Assert.Equal(boss.weakPointLeft.transform.position.x, bullets[0].transform.position.x, 1);
        Assert.Equal(boss.weakPointRight.transform.position.x, bullets[1].transform.position.x, 1);
        float fired = Time.time, from = bullets[0].transform.position.x;
        while (!player.IsDead() && Time.time < fired + 3f) EngineHost.Frame();
        Assert.True(player.IsDead());
        // Time to death must equal the gap from the left bullet to 0.6 past the player's x,
        // divided by 8. For example, a bullet at x 4 and the player at x -10 give 13.4 / 8 ≈ 1.68
        // s.
        Assert.Equal((from - (player.transform.position.x + 0.6f)) / 8f, Time.time - fired, 1);
        EngineHost.Seconds(0.6f);
        // Within 0.6 s of the death the bullets are gone and the boss sits at (8, 0.0125) with
        // lasers off. It holds there another 0.8 s and is moving left of x 8 after a further 0.8
        // s.
        Assert.Empty(Bullets());
        Assert.Equal(new Vector3(8f, 0.0125f, 0f), boss.transform.position);
        Assert.False(boss.laserBeams.activeSelf);
        EngineHost.Seconds(0.8f);
        Assert.Equal(new Vector3(8f, 0.0125f, 0f), boss.transform.position);
        EngineHost.Seconds(0.8f);
        Assert.True(boss.transform.position.x < 8f);
        // Reset so the check after the next Round sees only new beats; the third damage also
        // recovers on beat 8.
        beat = -1;
        Round(boss);
        Assert.Equal(8, beat);
    }

    [Fact]
    public void FourthDamageKillsTheHoverBossAndItsBulletsExpire()
    {
        Scene();
        LaserHoverBoss boss = HoverBoss(new Vector3(6f, 10f, 0f));
        EngineHost.Frame();
        // The first damage fires no bullets and each of the next two fires a pair, hence 4.
        for (int i = 0; i < 3; i++) Round(boss);
        Assert.Equal(4, Bullets().Length);
        // Taken as the third round ends, when its pair appeared.
        float fired = Time.time;
        boss.LeftWeakPointHit();
        EngineHost.Seconds(0.3f);
        boss.WeakPointReleased();
        float released = Time.time;
        EngineHost.Frame();
        Assert.InRange(boss.collision.GetComponent<Renderer>().material.color.g, 0f, 0.01f);
        // About 2.9 s after release the boss still has its collision and two bullets remain. 0.2 s
        // later the collision is off and black with lasers off, so the fourth damage is fatal.
        EngineHost.Seconds(2.9f);
        Assert.True(boss.collision.activeSelf);
        Assert.Equal(2, Bullets().Length);
        EngineHost.Seconds(0.2f);
        Assert.False(boss.collision.activeSelf);
        Assert.Equal(Color.black, boss.collision.GetComponent<Renderer>().material.color);
        Assert.False(boss.laserBeams.activeSelf);
        // Runs to 6 s after fired, by which point every bullet has gone.
        EngineHost.Seconds(6f - (Time.time - fired));
        Assert.Empty(Bullets());
        Vector3 at = boss.transform.position;
        // Killing the player afterwards neither moves the dead boss nor brings its lasers back.
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.Equal(at, boss.transform.position);
        Assert.False(boss.laserBeams.activeSelf);
    }

    [Fact]
    public void ChaseBossDescendsOnStartThenFollowsThePlayerAtItsTargetHeightsUntilStopped()
    {
        Scene();
        LaserChaseBoss boss = ChaseBoss(new Vector3(10f, 4f, 0f), new Vector2(-10f, 3f), new Vector2(30f, 7f), new Vector2(40f, 8f));
        EngineHost.Seconds(0.5f);
        // Before StartBoss the boss is expected 10 units above its placed y 4, at (10, 14), with
        // lasers off.
        Assert.Equal(new Vector3(10f, 14f, 0f), boss.transform.position);
        Assert.False(boss.laserBeams.activeSelf);
        boss.StartBoss();
        // StartBoss turns the lasers on at once. After 8 s the boss has come down to y 4..4.75 and
        // kept x 10.
        Assert.True(boss.laserBeams.activeSelf);
        EngineHost.Seconds(8f);
        Assert.Equal(10f, boss.transform.position.x, 3);
        Assert.InRange(boss.transform.position.y, 4f, 4.75f);
        boss.StartChaseState();
        EngineHost.Seconds(8f);
        float sum = 0f;
        int n = 0;
        // While chasing, the boss holds x within 0.5 of the player at 0. Its height is averaged
        // over π seconds, not checked frame by frame.
        for (float end = Time.time + Mathf.PI; Time.time < end; n++) { EngineHost.Frame(); sum += boss.transform.position.y; Assert.InRange(boss.transform.position.x, -0.5f, 0.5f); }
        // 4 is the straight-line value at x 0 between the markers (-10, 3) and (30, 7): 3 + 4 ×
        // 10/40 = 4.
        Assert.Equal(4f, sum / n, 1);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1f);
        // After StopChase the boss stays within 0.5 of its stop x while the player, still holding
        // right, gets more than 5 units past it.
        boss.StopChase();
        float stopX = boss.transform.position.x;
        Assert.True(stopX > 1f);
        EngineHost.Seconds(2f);
        Assert.True(player.transform.position.x > stopX + 5f);
        Assert.InRange(boss.transform.position.x, stopX - 0.5f, stopX + 0.5f);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AWeakPointHitKnocksTheChaseBossAwayAndOnlyAChasingBossRespawnsBehindThePlayer(bool left)
    {
        Scene();
        LaserChaseBoss boss = ChaseBoss(new Vector3(0f, 4f, 0f), new Vector2(-10f, 3f), new Vector2(30f, 7f));
        boss.chaseLeft = left;
        EngineHost.Frame();
        boss.StartBoss();
        boss.StartChaseState();
        EngineHost.Seconds(6f);
        float x = boss.transform.position.x;
        // A hit turns the lasers off and removes only the weak point on the side that was hit.
        if (left) boss.LeftWeakPointHit(); else boss.RightWeakPointHit();
        Assert.False(boss.laserBeams.activeSelf);
        Assert.Equal(!left, boss.weakPointLeft.activeSelf);
        Assert.Equal(left, boss.weakPointRight.activeSelf);
        EngineHost.Seconds(3.2f);
        Vector3 idle = boss.transform.position;
        // After 3.2 s the boss is knocked 3 to 6 units away from the hit side: right for a left
        // hit, left for a right hit.
        Assert.Equal(left ? 1f : -1f, Mathf.Sign(idle.x - x));
        Assert.InRange(Mathf.Abs(idle.x - x), 3f, 6f);
        Assert.Equal(Color.white, boss.collision.GetComponent<Renderer>().material.color);
        // While not chasing, a player death leaves the boss where it is.
        player.Kill();
        EngineHost.Seconds(1f);
        Assert.Equal(idle, boss.transform.position);
        boss.StartChaseState();
        Vector3 respawned = Vector3.zero;
        player.Respawned += () => respawned = boss.transform.position;
        player.Kill();
        EngineHost.Seconds(1f);
        // Once chasing, a death places the boss 10 units right of the respawned player when
        // chaseLeft is true and 10 left otherwise, at height 4 with both weak points back.
        Assert.Equal(player.transform.position.x + (left ? 10f : -10f), respawned.x, 3);
        Assert.Equal(4f, respawned.y, 3);
        Assert.True(boss.weakPointLeft.activeSelf && boss.weakPointRight.activeSelf);
    }

    [Fact]
    public void RotatersSlideInAfterActivationFireLasersOnTheirBeatsAndAHitReversesTheirTurn()
    {
        Scene();
        GameObject go = Obj("Rotaters", null, new Vector3(0f, 6f, 0f), typeof(BossRotatersCollection));
        BossRotatersCollection rotaters = go.GetComponent<BossRotatersCollection>();
        // Lasers go on at beats 0 and 8 and off at beat 12.
        rotaters.activateLasersBeat = Beats(Part("On", go.transform, Vector3.zero), 0, 8);
        rotaters.deactivateLasersBeat = Beats(Part("Off", go.transform, Vector3.zero), 12);
        // Rotater a is unturned at (0, 3); b is turned 90 degrees at (6, 6).
        BossRotater a = Rotater(go.transform, new Vector3(0f, 3f, 0f), 0f);
        BossRotater b = Rotater(go.transform, new Vector3(6f, 6f, 0f), 90f);
        rotaters.bossRotaters1 = new List<BossRotater> { a, b };
        Level.Active(go);
        EngineHost.Frame();
        rotaters.ActivateRotaters();
        EngineHost.Seconds(0.4f);
        // 0.4 s after activation the rotaters are still off. By 1 s they are sliding in: a near y
        // 5.5 heading down to 3, and b near x 3.5 heading right to 6.
        Assert.False(a.gameObject.activeSelf);
        EngineHost.Seconds(0.6f);
        Assert.InRange(a.transform.position.y, 5.3f, 5.7f);
        Assert.InRange(b.transform.position.x, 3.3f, 3.7f);
        // Just before beat 8 both are in place with beams off and the player alive.
        EngineHost.Seconds(8 * Step - 0.05f - Time.time);
        Assert.Equal(new Vector3(0f, 3f, 0f), a.transform.position);
        Assert.Equal(6f, b.transform.position.x, 4);
        Assert.False(a.laserBeam.GetComponent<Renderer>().enabled || player.IsDead());
        EngineHost.Seconds(0.1f);
        Assert.True(a.laserBeam.GetComponent<Renderer>().enabled && b.laserBeam.GetComponent<Renderer>().enabled);
        // 0.1 s later both beams show and the player at the origin is dead; a's beam is centred 3
        // units below (0, 3), on (0, 0), and is 5 units tall.
        Assert.True(player.IsDead());
        // Past beat 12 both beams are off.
        EngineHost.Seconds(12 * Step + 0.05f - Time.time);
        Assert.False(a.laserBeam.GetComponent<Renderer>().enabled || b.laserBeam.GetComponent<Renderer>().enabled);
        float angle = go.transform.eulerAngles.z;
        EngineHost.Seconds(0.25f);
        // The collection turns -45 degrees over 0.25 s; after LaserHit blackens b, the same span
        // gives +45, reversing the turn.
        Assert.Equal(-45f, Mathf.DeltaAngle(angle, go.transform.eulerAngles.z), 0);
        b.LaserHit(null);
        Assert.Equal(Color.black, b.GetComponent<Renderer>().material.color);
        angle = go.transform.eulerAngles.z;
        EngineHost.Seconds(0.25f);
        Assert.Equal(45f, Mathf.DeltaAngle(angle, go.transform.eulerAngles.z), 0);
    }

    [Fact]
    public void ReflectorCubeEntersFromItsSideChargesTheCentreWhenHitAndRetreatsOnItsBeat()
    {
        Scene();
        DirectionCubeReflector cube = Reflector(new Vector3(0f, 8f, 0f), 15);
        int attacked = 0, hit = 0;
        cube.attacked += c => attacked++;
        cube.cubeHit += c => hit++;
        EngineHost.Frame();
        Assert.False(cube.gameObject.activeSelf);
        // With direction right, the cube is placed 20 units against it, at (-20, 8), turned 90
        // degrees. 0.6 s later it has advanced 8 units to (-12, 8).
        cube.SpawnCube(Vector3.right);
        Assert.Equal(new Vector3(-20f, 8f, 0f), cube.transform.position);
        Assert.Equal(90f, cube.transform.eulerAngles.z, 3);
        EngineHost.Seconds(0.6f);
        Assert.Equal(new Vector3(-12f, 8f, 0f), cube.transform.position);
        // The hit counts at once and blackens the cube. 0.3 s later it is still up with no attack
        // reported.
        cube.LaserHit(null);
        Assert.Equal(1, hit);
        Assert.Equal(Color.black, cube.GetComponent<Renderer>().material.color);
        EngineHost.Seconds(0.3f);
        Assert.True(cube.gameObject.activeSelf);
        Assert.Equal(0, attacked);
        EngineHost.Seconds(0.1f);
        Assert.False(cube.gameObject.activeSelf);
        // By 0.4 s after the hit the cube is off at (-1.5, 8), 1.5 short of the centre, and one
        // attack has been reported.
        Assert.Equal(new Vector3(-1.5f, 8f, 0f), cube.transform.position);
        Assert.Equal(1, attacked);
        // Spawned with direction down, the cube turns white again and sits above the centre, at
        // (0, 17) just before beat 15. It then retreats up to about y 22 within 1.05 s and is off
        // 1.1 s after that, with no second attack.
        cube.SpawnCube(Vector3.down);
        Assert.Equal(Color.white, cube.GetComponent<Renderer>().material.color);
        EngineHost.Seconds(15 * Step - 0.05f - Time.time);
        Assert.Equal(new Vector3(0f, 17f, 0f), cube.transform.position);
        EngineHost.Seconds(1.05f);
        Assert.InRange(cube.transform.position.y, 21.8f, 22.2f);
        EngineHost.Seconds(1.1f);
        Assert.False(cube.gameObject.activeSelf);
        Assert.Equal(1, attacked);
    }

    [Fact]
    public void InteractiveLaserChargesOnXAndShootsSidewaysOnItsBeatIntoASwitchBlock()
    {
        Scene();
        GameObject block = Obj("SwitchBlock", null, new Vector3(8f, 1f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(SwitchBlock));
        // Replaces the block material set by Obj, so colour checks start from blue.
        block.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = Color.blue };
        // The block's left face is at x 7.5 (centre 8, width 1), which is where the beam must end.
        block.transform.localScale = new Vector3(1f, 2f, 1f);
        SwitchBlock sb = Level.Active(block).GetComponent<SwitchBlock>();
        int switched = 0;
        sb.switchHit += () => switched++;
        // The weapon sits at (2, 0.5) and listens to beats 0, 4, 8 and 12.
        WeaponLaserInteractive w = Interactive(new Vector3(2f, 0.5f, 0f), 0, 4, 8, 12);
        var beats = new List<float>();
        w.GetComponent<BeatListener>().onBeat += () => beats.Add(Time.time);
        // Pressing X for one frame while the player is 2 units away starts no charge, and the
        // weapon stays where it is.
        EngineHost.Hold(KeyCode.X);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.X);
        Assert.False(w.chargeSound.isPlaying);
        EngineHost.Seconds(1f);
        Assert.Equal(new Vector3(2f, 0.5f, 0f), w.transform.position);
        // Walking right for 0.3 s brings the player close; after that the weapon is expected to
        // follow 0.5 to 1.1 units ahead.
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.3f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(1f);
        Assert.InRange(w.transform.position.x - player.transform.position.x, 0.5f, 1.1f);
        // A second X press starts the charge at once.
        EngineHost.Hold(KeyCode.X);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.X);
        float pressed = Time.time;
        Assert.True(w.chargeSound.isPlaying);
        while (!w.shootSound.isPlaying && Time.time < pressed + 3f) EngineHost.Frame();
        // The shot lands on a listener beat at least 0.5 s after the press, so its time equals the
        // last recorded beat.
        Assert.Equal(beats.Last(), Time.time);
        Assert.True(Time.time - pressed >= 0.5f);
        Assert.Equal(1, switched);
        // Beam length 7.5 - 0.3 - weapon x + 0.5, checked to one decimal; for example, a weapon at
        // x 3 gives 4.7.
        Assert.Equal(7.5f - 0.3f - w.transform.position.x + 0.5f, w.gfxLaser.transform.localScale.y, 1);
        // The struck block's red channel jumps near 1 and falls to 0.5 within 0.5 s, and no second
        // switch follows.
        Assert.InRange(sb.GetComponent<Renderer>().material.color.r, 0.95f, 1f);
        EngineHost.Seconds(0.5f);
        Assert.Equal(0.5f, sb.GetComponent<Renderer>().material.color.r, 1);
        EngineHost.Seconds(2f);
        Assert.Equal(1, switched);
        player.Kill();
        EngineHost.Seconds(1f);
        // After the player dies and respawns, the weapon is back at its starting place.
        Assert.Equal(new Vector3(2f, 0.5f, 0f), w.transform.position);
    }
}
