/*
 * Integration tests that build small levels through the Level helpers and drive them with
 * EngineHost. EngineHost steps frames, advances seconds and holds or releases arrow keys, and the
 * tests then assert on key pick-up, boss-gate opening, colour-sphere growth, respawn and
 * beat-driven key movement. Scene must run first in every test, because Key, Gate, With, Point,
 * Sound and Anim all build under the levels object it stores and Gate adds to the beat master it
 * stores. Objects are built inactive, wired, then activated. Timing is checked by counting onBeat
 * calls or by sampling Time.time against the Step spacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class KeyGateTests : World
{
    /// <summary>
    /// The tests use this as the seconds per beat step. The theory samples step 4k at k*4*Step +
    /// 0.5 s, so k=2 gives 8*3/14 + 0.5 ≈ 2.214 s, and the two-hole test waits 20*Step ≈ 4.29 s.
    /// </summary>
    const float Step = 3f / 14f;
    /// <summary>
    /// This is the xUnit per-test output sink. The tests write measured positions, beats and times
    /// to it so that a failed range assertion can be read against the logged value.
    /// </summary>
    readonly ITestOutputHelper log;
    public KeyGateTests(ITestOutputHelper log) { this.log = log; }

    /// <summary>
    /// These three fields are assigned only by Scene. The helpers below read them, so calling any
    /// helper before Scene dereferences null.
    /// </summary>
    MyCharacterController player;
    GlobalBeatMaster master;
    GameObject levels;

    // Beat clock, player at x=0 on a floor (top y=-0.5) from x=-6 to 44, camera, death, colour systems, savepoints at xs.
    void Scene(params float[] savepointXs)
    {
        // The beat master is created first because Gate later registers an extra music layer on
        // it, and the tests subscribe to its onBeat and onBeatReset events.
        master = Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 1f, 0f));
        // The camera's first child gets its own Standard-shader material. The first test later
        // asserts that this same child renderer is enabled once the boss level starts.
        Level.Camera(player.gameObject).transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        Level.Death(0.5f);
        levels = Level.Levels(new Vector3(0f, 1f, 0f));
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(19f, -1f, 0f), new Vector3(50f, 1f, 1f), "Default"));
        // Each savepoint sits 1.5 units up, on the floor line. The respawn test passes 8, so
        // reaching it moves the levels manager to checkpoint 1.
        foreach (float x in savepointXs) Level.Savepoint(levels, new Vector3(x, 1.5f, 0f));
        Level.LevelsManager();
        Level.ColorSystems();
    }

    // A key as its prefab holds it: rotation/save-rotation node with the colour and aura meshes, pick-up and loop sounds.
    GateKey Key(Vector3 position)
    {
        // The key stays inactive until the return line, so every field below is set before the
        // GateKey component goes live.
        GameObject go = Level.Inactive("Key", levels.transform, position, typeof(GateKey));
        GateKey key = go.GetComponent<GateKey>();
        GameObject gfx = Level.Active(Level.Inactive("Gfx", go.transform, position));
        // One child object serves as the graphics, rotation and save-rotation node at once, so
        // rotating or restoring any of them moves the same meshes.
        key.gfxNode = key.gfxRotationNode = key.saveRotationNode = gfx;
        key.gfxColorNode = Mesh("Color", gfx.transform, Color.white).gameObject;
        key.gfxAuraNode = Mesh("Aura", gfx.transform, Color.yellow).gameObject;
        // The mirror and normal pick-up sound are the same AudioSource. playOnAwake is turned off
        // so nothing plays when the key is activated.
        key.pickUpSound = key.pickUpSoundMirror = Level.Active(Level.Inactive("PickUp", go.transform, position, typeof(AudioSource))).GetComponent<AudioSource>();
        key.pickUpSound.playOnAwake = false;
        key.collectedLoopSound = Level.Active(Level.Inactive("Loop", go.transform, position, typeof(AudioSource)));
        key.collectedLoopSound.GetComponent<AudioSource>().playOnAwake = false;
        // This is a linear 0→1 curve over one unit of time, so the save rotation runs with no
        // easing.
        key.saveRotationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        return Level.Active(go).GetComponent<GateKey>();
    }

    /// <summary>
    /// Creates an active child at the parent's position with a MeshRenderer and a new Standard
    /// material of the given colour. Because each call makes its own material, changing one mesh's
    /// colour leaves the others unchanged.
    /// </summary>
    static Renderer Mesh(string name, Transform parent, Color color)
    {
        GameObject go = Level.Inactive(name, parent, parent.position, typeof(MeshRenderer));
        go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = color };
        return Level.Active(go).GetComponent<Renderer>();
    }

    /// <summary>
    /// Builds a music or sound layer tied to a beat layer number. The clip is created empty at
    /// 44100 Hz stereo with 44100*60 samples, which is 60 seconds long. Gate passes 5 for the boss
    /// music and -1 for the use sound.
    /// </summary>
    static AudioSyncLayer SoundLayer(string name, Transform parent, int beatLayer)
    {
        GameObject go = Level.Inactive(name, parent, Vector3.zero, typeof(AudioSyncLayer), typeof(AudioSource), typeof(AudioSync));
        go.GetComponent<AudioSyncLayer>().beatLayer = beatLayer;
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100 * 60, 2, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go).GetComponent<AudioSyncLayer>();
    }

    // A boss gate at x with its trigger, a key hole per target, its colour sphere, the boss level with its music layer 5.
    BossGate Gate(float x, int keyTargets)
    {
        // Layer 5 is the value the first test expects from GetCurrentBeatLayer once the boss level
        // starts.
        AudioSyncLayer bossMusic = SoundLayer("BossMusic", master.transform, 5);
        // The new layer is appended, so musicLayers[0], read below as previousMusicLayer, is
        // whichever layer the beat master already held.
        master.musicLayers.Add(bossMusic.gameObject);
        GameObject sphere = Level.Inactive("ColorSphere", levels.transform, new Vector3(x, 2f, 0f), typeof(ColorSphere));
        ColorSphere cs = sphere.GetComponent<ColorSphere>();
        cs.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        // The expand curve rises from 0 to 60 over 2 time units. The first test later sees the
        // radius at 27–31 part-way through expanding and at 1000 afterwards.
        cs.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(2f, 60f));
        cs.halfCircle = Mesh("HalfCircle", sphere.transform, Color.white).gameObject;
        // The gate is a 2×4 trigger box centred at (x, 1.5). For x=12 it spans x 11–13 and y
        // -0.5–3.5, so a player walking right along the floor enters it.
        GameObject gate = Level.Inactive("BossGate", levels.transform, new Vector3(x, 1.5f, 0f), typeof(BoxCollider2D), typeof(BeatListener), typeof(BossGate));
        gate.GetComponent<BoxCollider2D>().isTrigger = true;
        gate.transform.localScale = new Vector3(2f, 4f, 1f);
        // The gate's own listener fires only on beat id 0.
        gate.GetComponent<BeatListener>().beatIds = new List<int> { 0 };
        BossGate bg = gate.GetComponent<BossGate>();
        bg.keyTargets = new List<GameObject>();
        for (int i = 0; i < keyTargets; i++)
        {
            // Key holes sit 4 units up and start one unit left of the gate, then step by one unit.
            // For x=12 one target gives (11,4), the x,y later asserted for the key; two targets
            // give (11,4) and (12,4).
            bg.keyTargets.Add(Level.Active(Level.Inactive("KeyHole" + i, levels.transform, new Vector3(x - 1f + i, 4f, 0f))));
            // Each hole is registered both as a gate key target and as a key hole on the sphere,
            // so the two lists hold the same objects in the same order.
            cs.keyHoles.Add(bg.keyTargets[i]);
        }
        // The sphere is activated only after its curves, half circle and key holes are set.
        Level.Active(sphere);
        bg.colorSphere = cs;
        bg.musicLayer = bossMusic;
        // The first test asserts that this layer stops playing when layer 5 starts.
        bg.previousMusicLayer = master.musicLayers[0].GetComponent<AudioSyncLayer>();
        bg.useSound = SoundLayer("UseSound", gate.transform, -1);
        bg.bossLevel = Level.Active(Level.Inactive("BossLevel", null, Vector3.zero));
        // The teleport target is placed at x=100, the x the first test asserts for the boss level
        // once the key has been handed over.
        bg.bossLevelTeleportTarget = Level.Active(Level.Inactive("BossTarget", null, new Vector3(100f, 0f, 0f)));
        bg.levelsToReplace = new List<GameObject>();
        // The flash is white and lasts 0.5 s. It is parented to the gate and sits at the gate's
        // position.
        bg.screenFlash = Level.Active(Level.Inactive("Flash", gate.transform, gate.transform.position, typeof(ScreenFlash))).GetComponent<ScreenFlash>();
        bg.screenFlash.flashColor = Color.white;
        bg.screenFlash.flashTime = 0.5f;
        return Level.Active(gate).GetComponent<BossGate>();
    }

    /// <summary>
    /// Checks Euclidean distance in all three axes, not each axis alone. With the default 0.1, a
    /// miss of 0.06 in x and 0.08 in y gives exactly 0.1 and still passes.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.1f)
    {
        Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + " got " + actual + ", off by " + (expected - actual).magnitude);
    }

    /// <summary>
    /// Steps one frame at a time until done() returns true, checking before each frame, so a
    /// condition that is already true costs no frames. The cap is maxSeconds*60 frames; the default
    /// of 8 allows 480 frames before the assertion fails.
    /// </summary>
    static void Run(Func<bool> done, float maxSeconds = 8f)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxSeconds * 60, "condition not reached");
            EngineHost.Frame();
        }
    }

    /// <summary>
    /// Follows one key from pick-up, to being carried, to being taken by a one-hole gate at x=12.
    /// It then checks that the gate opens exactly ten beats after use, that the boss music and beat
    /// layer take over, and that the colour sphere opens, expands and grows over the following
    /// seconds.
    /// </summary>
    [Fact]
    public void KeyCarriedIntoTheGateOpensItOnItsTenthBeatAndStartsTheBossLevel()
    {
        Scene();
        GateKey key = Key(new Vector3(4f, 0.2f, 0f));
        BossGate gate = Gate(12f, 1);
        // These counters are bound before any movement, so beats holds every beat since this point
        // and resets counts beat resets.
        int beats = 0, resets = 0;
        master.onBeat += i => beats++;
        master.onBeatReset += () => resets++;
        // The player stands still for 1.2 s before walking right.
        EngineHost.Seconds(1.2f);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(key.IsKeyCollected);
        float collectedAt = player.transform.position.x;
        log.WriteLine("collected at player x " + collectedAt);
        // Pick-up happens within 0.7 units of the key's x of 4.
        Assert.InRange(key.transform.position.x - collectedAt, -0.7f, 0.7f);
        EngineHost.Seconds(0.5f);
        Assert.Same(key, player.GetCurrentKey());
        // After half a second the carried key trails the player: within 1.5 units in x and 0.5 to
        // 1.5 units above.
        Assert.InRange(key.transform.position.x - player.transform.position.x, -1.5f, 1.5f);
        Assert.InRange(key.transform.position.y - player.transform.position.y, 0.5f, 1.5f);

        // The player stops having the key when the gate takes it. The beat count at that moment is
        // the base for the ten-beat check below.
        Run(() => !player.HasKey());
        int usedAtBeat = beats;
        log.WriteLine("used at x " + player.transform.position.x + " beat " + usedAtBeat);
        EngineHost.Release(KeyCode.RightArrow);
        Assert.Equal(new[] { key }, gate.GetAttachedKeys());
        Assert.True(key.IsKeyCollected());
        Assert.False(gate.bossLevel.activeSelf);
        // The boss level is still inactive at this point but already sits at the teleport target's
        // x of 100.
        Assert.Equal(100f, gate.bossLevel.transform.position.x);

        float openedAt = 0f, expandingAt = 0f;
        int firstStepAfterReset = -1;
        gate.colorSphere.colorSphereOpened += () => openedAt = Time.time;
        gate.colorSphere.colorSphereExpanding += () => expandingAt = Time.time;
        // Records the index of the first beat seen after the first reset. The test later expects
        // 0, meaning beat counting restarts from the beginning after the gate opens.
        master.onBeat += i => { if (resets == 1 && firstStepAfterReset < 0) firstStepAfterReset = i; };
        Run(() => gate.bossLevel.activeSelf);
        float gateOpenedAt = Time.time;
        // The gate opens exactly ten beats after the key left the player; a run of 9 or 11 fails.
        Assert.Equal(usedAtBeat + 10, beats);
        log.WriteLine("opened at beat " + beats + ", " + gateOpenedAt + " s, player x " + player.transform.position.x + " key " + key.transform.position);
        // The last argument is a decimal precision of 1, so the player's x must round to 12.0 at
        // one decimal place.
        Assert.Equal(12f, player.transform.position.x, 1);
        Assert.True(key.IsKeyInUse());
        // One more frame passes before the reset, beat layer and music checks. They are asserted
        // only after the frame that follows the boss level's activation.
        EngineHost.Frame();
        Assert.Equal(1, resets);
        Assert.Equal(5, master.GetCurrentBeatLayer());
        Assert.True(gate.musicLayer.GetComponent<AudioSource>().isPlaying);
        Assert.False(gate.previousMusicLayer.GetComponent<AudioSource>().isPlaying);
        Assert.True(Globals.Camera.transform.GetChild(0).GetComponent<Renderer>().enabled);

        EngineHost.Seconds(0.2f);
        // The sphere's opened event fires 0.1–0.2 s after the frame in which the gate opened.
        Assert.InRange(openedAt - gateOpenedAt, 0.1f, 0.2f);
        Assert.Equal(0, firstStepAfterReset);
        // The key rests at the first hole, (11,4), with z of -65. The two-hole test, where the
        // gate stays closed, expects z of -3 instead.
        Assert.Equal(new Vector3(11f, 4f, -65f), key.transform.position);
        // The colour node now reports yellow, the colour that Key gave only to the aura mesh.
        Assert.Equal(Color.yellow, key.gfxColorNode.GetComponent<Renderer>().material.color);
        EngineHost.Seconds(1f);
        Assert.Equal(3f, gate.colorSphere.GetCurrentRadius());
        // The floor's own shared material reports the same radius through _Radius, so the sphere
        // drives the level materials as well as its own value.
        Assert.Equal(3f, levels.transform.Find("Floor").GetComponent<Renderer>().sharedMaterial.GetFloat("_Radius"));
        Run(() => expandingAt > 0f);
        log.WriteLine("sphere opened " + (openedAt - gateOpenedAt) + " s and expanding " + (expandingAt - gateOpenedAt) + " s after the gate opened");
        // Expansion starts 3.5–3.6 s after the gate opened.
        Assert.InRange(expandingAt - gateOpenedAt, 3.5f, 3.6f);
        Assert.Equal(Color.white, player.visualPlayer.GetColor());
        EngineHost.Seconds(1f);
        Assert.InRange(gate.colorSphere.GetCurrentRadius(), 27f, 31f);
        EngineHost.Seconds(1.1f);
        // After expansion the radius is exactly 1000, well beyond the curve's peak of 60.
        Assert.Equal(1000f, gate.colorSphere.GetCurrentRadius());
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Uses a savepoint at x=8. A death before the savepoint returns the key to its start and drops
    /// it; a death after the savepoint respawns the player at 8 still carrying the key.
    /// </summary>
    [Fact]
    public void CarriedKeyGoesBackToItsPlaceAfterADeathBeforeASavepointAndStaysCarriedAfterOne()
    {
        Scene(8f);
        GateKey key = Key(new Vector3(4f, 0.2f, 0f));
        Vector3 keyAtRespawn = Vector3.zero;
        EngineHost.Seconds(1.2f);
        // Stores the key's offset from the player on every respawn. Only the last value is
        // asserted.
        player.Respawned += () => keyAtRespawn = key.transform.position - player.transform.position;
        EngineHost.Hold(KeyCode.RightArrow);
        Run(key.IsKeyCollected);
        EngineHost.Seconds(0.2f);
        EngineHost.Release(KeyCode.RightArrow);
        player.Kill();
        Run(() => !player.IsDead());
        // The key is back within 0.1 of its spawn point (4, 0.2, 0).
        Near(new Vector3(4f, 0.2f, 0f), key.transform.position);
        Assert.False(key.IsKeyCollected());
        Assert.False(player.HasKey());

        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.7f);
        // Walking right for 0.7 s after this respawn does not pick the key up. After a 0.4 s
        // pause, holding left does.
        Assert.False(key.IsKeyCollected());
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(0.4f);
        EngineHost.Hold(KeyCode.LeftArrow);
        Run(key.IsKeyCollected);
        EngineHost.Release(KeyCode.LeftArrow);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(() => Globals.levelsManager.GetCurrentCheckPoint() == 1);
        // The key records the same savepoint object the manager reports as current. This is what
        // lets it stay carried through the next death.
        Assert.Same(Globals.levelsManager.GetSavepoint(), key.GetLatestSavepointActivated());
        EngineHost.Seconds(0.3f);
        EngineHost.Release(KeyCode.RightArrow);
        player.Kill();
        Run(() => !player.IsDead());
        Assert.Equal(8f, player.transform.position.x);
        Assert.True(player.HasKey());
        // On this respawn the key sits exactly one unit above the player.
        Assert.Equal(Vector3.up, keyAtRespawn);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// A gate with two holes receives one key. The key settles in the first hole, but the gate
    /// stays closed until CheatUse forces it open ten beats later.
    /// </summary>
    [Fact]
    public void GateWithTwoKeyHolesTakesOneKeyButStaysClosedUntilCheatUse()
    {
        Scene();
        GateKey key = Key(new Vector3(4f, 0.2f, 0f));
        BossGate gate = Gate(12f, 2);
        // Clearing halfCircle makes this run use the sphere without its half-circle mesh.
        gate.colorSphere.halfCircle = null;
        EngineHost.Seconds(1.2f);
        EngineHost.Hold(KeyCode.RightArrow);
        // The loop waits for both pick-up and hand-over, so it also covers the case where they
        // happen in the same frame.
        Run(() => key.IsKeyCollected() && !player.HasKey());
        EngineHost.Release(KeyCode.RightArrow);
        Assert.Equal(new[] { key }, gate.GetAttachedKeys());
        EngineHost.Seconds(20 * Step);
        // After 20 steps the key rests at (11,4) with z of -3. The boss level is still off, and
        // beat layer 0 is still current.
        Assert.Equal(new Vector3(11f, 4f, -3f), key.transform.position);
        Assert.False(gate.bossLevel.activeSelf);
        Assert.Equal(0, master.GetCurrentBeatLayer());

        int beats = 0;
        master.onBeat += i => beats++;
        gate.CheatUse();
        Run(() => gate.bossLevel.activeSelf);
        // CheatUse opens the gate after the same ten beats as a real key use, and the gate still
        // holds just the one attached key.
        Assert.Equal(10, beats);
        Assert.Single(gate.GetAttachedKeys());
        EngineHost.Seconds(1.2f);
        Assert.Equal(3f, gate.colorSphere.GetCurrentRadius());
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// These are the beat ids shared by the beat-move behaviours. The theory samples at the same
    /// steps, 0, 4, 8 and 12.
    /// </summary>
    static readonly int[] Every4 = { 0, 4, 8, 12 };

    /// <summary>
    /// Returns an inactive object with a BeatListener plus the given types, so the caller can wire
    /// fields before activating it. The caller must call Level.Active. The beat ids are copied into
    /// a new list, so the shared Every4 array is never changed by a listener.
    /// </summary>
    GameObject With(string name, Vector3 position, int[] beatIds, params Type[] types)
    {
        GameObject go = Level.Inactive(name, levels.transform, position, new[] { typeof(BeatListener) }.Concat(types).ToArray());
        go.GetComponent<BeatListener>().beatIds = new List<int>(beatIds);
        return go;
    }

    /// <summary>
    /// Creates an active listener at the origin. Calling it with no ids gives a listener that has
    /// no beat ids.
    /// </summary>
    BeatListener Listener(params int[] beatIds) { return Level.Active(With("Beat", Vector3.zero, beatIds)).GetComponent<BeatListener>(); }

    /// <summary>
    /// Creates an active empty marker. A null parent places it under levels, and the position is
    /// given in world coordinates.
    /// </summary>
    Transform Point(float x, float y, Transform parent = null)
    {
        return Level.Active(Level.Inactive("Point", parent ? parent : levels.transform, new Vector3(x, y, 0f))).transform;
    }

    /// <summary>
    /// Creates an AudioSource with an AudioSync that does not play on activation. Callers assign it
    /// to one or more sound roles.
    /// </summary>
    AudioSource Sound()
    {
        GameObject go = Level.Inactive("Sound", levels.transform, Vector3.zero, typeof(AudioSource), typeof(AudioSync));
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go).GetComponent<AudioSource>();
    }

    // Builds the behaviour around the key at (20,2) and gives what it moves: the key or its target.
    Func<Vector3> KeyTarget(string behaviour, GateKey key)
    {
        GameObject go;
        switch (behaviour)
        {
            case "KeyBeatMoveTarget":
                KeyBeatMoveTarget beatMove = (go = With(behaviour, Vector3.zero, Every4, typeof(KeyBeatMoveTarget))).GetComponent<KeyBeatMoveTarget>();
                beatMove.keyTarget = Point(20f, 3f);
                key.idleTarget = beatMove.keyTarget.gameObject;
                // The first target equals the start key target at (20,3). The theory expects 24,
                // 28, 20 and then 24 in x at steps 0, 4, 8 and 12, so the key target cycles
                // through the three points with wrap-around.
                beatMove.targets = new List<Transform> { Point(20f, 3f), Point(24f, 3f), Point(28f, 3f) };
                Level.Active(go);
                return () => beatMove.keyTarget.position;
            case "SnakeKeyTarget":
                // The snake listens only on beat 4, at (30,2). The theory expects the key at
                // (20,2) at step 0 and at (30,2) at step 4.
                Level.Active(With(behaviour, new Vector3(30f, 2f, 0f), new[] { 4 }, typeof(SnakeKeyTarget))).GetComponent<SnakeKeyTarget>().key = key;
                return () => key.transform.position;
            case "SwapBlockKeyMover":
                SwapBlockKeyMover swap = (go = With(behaviour, new Vector3(20f, 2f, 0f), Every4, typeof(SwapBlockKeyMover))).GetComponent<SwapBlockKeyMover>();
                swap.keyDownRight = Point(24f, 1f);
                swap.keyLeftCenter = Point(20f, 3f);
                swap.keyLeftUp = Point(20f, 5f);
                swap.keyRightUp = Point(24f, 5f);
                key.idleTarget = Level.Active(go);
                // The mover itself is the key's idle target, so its transform is what gets
                // sampled.
                return () => go.transform.position;
            case "SequenceKeyTarget":
                SequenceKeyTarget sequence = (go = With(behaviour, new Vector3(30f, 2f, 0f), new[] { 4 }, typeof(SequenceKeyTarget))).GetComponent<SequenceKeyTarget>();
                sequence.key = key;
                // The steps parent sits at the origin, and its three children at x 20, 22 and 24
                // are the sequence's steps, each taking 0.1 s.
                sequence.stepsParent = Point(0f, 0f);
                foreach (float x in new[] { 20f, 22f, 24f }) Point(x, 2f, sequence.stepsParent);
                sequence.timePerStep = 0.1f;
                key.idleTarget = Level.Active(go);
                return () => go.transform.position;
            case "TeleportKeyTarget":
                TeleportKeyTarget teleport = (go = With(behaviour, Vector3.zero, Every4, typeof(TeleportKeyTarget))).GetComponent<TeleportKeyTarget>();
                teleport.key = key;
                teleport.staticKeyAudio = Sound().gameObject;
                // The hide point is 18 units above the key. The theory's expected y of 20 at steps
                // 4 and 12 means the key is parked there between the two teleport spots.
                teleport.hidePos = Point(20f, 20f);
                teleport.teleportPositions = new List<Transform> { Point(22f, 2f), Point(26f, 2f) };
                teleport.beatLayerStarted = Listener(0);
                Level.Active(go);
                return () => key.transform.position;
            case "TeleportKeyLevel4":
                TeleportKeyLevel4 teleport4 = (go = With(behaviour, Vector3.zero, Every4, typeof(TeleportKeyLevel4))).GetComponent<TeleportKeyLevel4>();
                teleport4.key = key;
                teleport4.beat = go.GetComponent<BeatListener>();
                teleport4.beatListenerMute = Listener();
                // The points placed at y=-20 lie far below the floor, whose top is at y=-0.5.
                teleport4.keyKiller = Point(0f, -20f);
                teleport4.posUp = Point(28f, 4f);
                teleport4.posDown = Point(28f, 1f);
                teleport4.left = Point(20f, 0f);
                teleport4.staticKeyAudio = Sound();
                Level.Active(go);
                return () => key.transform.position;
            case "MazeKey":
                MazeKey maze = (go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(MazeKey))).GetComponent<MazeKey>();
                maze.key = key;
                // Show and enable share one listener on beats 0 and 8, and hide and disable share
                // another on beats 4 and 12. The theory therefore expects y to alternate 2, 17, 2,
                // 17 across the four samples.
                maze.showKeyBeat = maze.enableBlockBeat = Listener(0, 8);
                maze.hideKeyBeat = maze.disableBlockBeat = Listener(4, 12);
                maze.blocks = new List<Transform> { Point(22f, 0f) };
                maze.spawnBlock = Sound();
                Level.Active(go);
                return () => key.transform.position;
            case "ScalerKey":
                ScalerKey scaler = (go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(ScalerKey))).GetComponent<ScalerKey>();
                scaler.key = key;
                scaler.teleportBeat = Listener(Every4);
                scaler.warpDownBeat = scaler.muteKeyBeat = Listener();
                scaler.keyTarget = Point(20f, 2f);
                scaler.blocks = new List<Transform> { Point(20f, 0f), Point(24f, 0f), Point(28f, 0f) };
                // One AudioSource fills all three sound roles.
                scaler.keyLoopToMute = scaler.teleportTestSound = scaler.audioTrackToMute = Sound();
                scaler.audioTrackToFadeOut = Sound().GetComponent<AudioSync>();
                scaler.permaKillerToEnable = Point(0f, -20f);
                scaler.oldMuteTriggerToDisable = Point(0f, -20f);
                Level.Active(go);
                return () => key.transform.position;
            case "GravityKey":
                GravityKey gravity = (go = With(behaviour, new Vector3(30f, 6f, 0f), Every4, typeof(GravityKey))).GetComponent<GravityKey>();
                gravity.key = key;
                gravity.keyLeft = Point(20f, 6f);
                gravity.keyRight = Point(30f, 6f);
                key.idleTarget = Level.Active(go);
                return () => go.transform.position;
            case "JumpBlockKeyTarget":
                JumpBlockKeyTarget jump = (go = With(behaviour, new Vector3(20f, 1f, 0f), Every4, typeof(JumpBlockKeyTarget))).GetComponent<JumpBlockKeyTarget>();
                jump.key = key;
                jump.targetUp = Point(20f, 5f);
                jump.targetDown = Point(20f, 1f);
                jump.upSpeed = 10f;
                jump.downSpeed = 2f;
                key.idleTarget = Level.Active(go);
                return () => go.transform.position;
            case "FloatZoneKeyTarget":
                FloatZoneKeyTarget floatZone = (go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(FloatZoneKeyTarget))).GetComponent<FloatZoneKeyTarget>();
                floatZone.key = key;
                // Warps fire on beats 2, 6, 10 and 14, halfway between the sampled steps.
                floatZone.warpBeat = Listener(2, 6, 10, 14);
                floatZone.moveBeat = floatZone.muteKeyAfterPickupBeat = Listener();
                floatZone.targets = new List<Transform> { Point(20f, 2f), Point(24f, 2f), Point(28f, 2f) };
                floatZone.keyTarget = Point(24f, 2f);
                key.idleTarget = floatZone.keyTarget.gameObject;
                floatZone.muteThisTrackOnPickup = floatZone.stopThisSoundOnPickup = Sound();
                Level.Active(go);
                // The trigger spans x -1 to 1 and y -1 to 3, which covers the player's start at
                // (0,1), so the player is inside it from the first frame.
                GameObject trigger = Level.Inactive("UnmuteTrigger", levels.transform, new Vector3(0f, 1f, 0f), typeof(BoxCollider2D), typeof(UnmuteKeyOnNextBeatTrigger));
                trigger.GetComponent<BoxCollider2D>().isTrigger = true;
                trigger.transform.localScale = new Vector3(2f, 4f, 1f);
                UnmuteKeyOnNextBeatTrigger unmute = trigger.GetComponent<UnmuteKeyOnNextBeatTrigger>();
                unmute.keyAudioLoop = Sound();
                unmute.variationOldKey = Sound().GetComponent<AudioSync>();
                unmute.beat1 = Listener(0, 1);
                unmute.floatZoneKeyTarget = floatZone;
                Level.Active(trigger);
                return () => key.transform.position;
            case "KeyWheel":
                KeyWheel wheel = (go = Level.Inactive(behaviour, levels.transform, new Vector3(30f, 2f, 0f), typeof(KeyWheel))).GetComponent<KeyWheel>();
                wheel.key = key;
                // The wheel centre is (30,2), and the key target is a child three units above it.
                // The theory's expected points (31.763,-0.427) and (28.237,-0.427) both lie 3
                // units from that centre, since 1.763² + 2.427² ≈ 9.
                wheel.keyTarget = Point(30f, 5f, go.transform);
                wheel.rotateBeat = Listener(Every4);
                wheel.revealKeyBeat = Listener(4);
                wheel.hideKeyBeat = Listener(12);
                // One listener with no beat ids fills all four of these roles.
                wheel.disableBeat = wheel.muteKeyLoopBeat = wheel.initialStopKeyWheelAudio = wheel.startDelayedKeyWheelAudio = Listener();
                wheel.keyWheelAudio = wheel.keyLoopToMute = Sound();
                wheel.spheres = new List<Transform>();
                Level.Active(go);
                return () => key.transform.position;
            case "KeyFleeBehaviour":
                KeyFleeBehaviour flee = (go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(KeyFleeBehaviour))).GetComponent<KeyFleeBehaviour>();
                flee.key = key;
                flee.keyTarget = Point(0f, 0f).gameObject;
                flee.path = new List<Transform> { Point(20f, 2f), Point(23f, 2f), Point(30f, 2f) };
                // The flee path pauses at its middle node, (23,2). The theory expects the flee
                // target there at both sampled steps.
                flee.pauseNodes = new List<Transform> { flee.path[1] };
                flee.startDistance = 20.5f;
                Level.Active(go);
                return () => flee.keyTarget.transform.position;
            case "ConveyorKey":
                GameObject belt = Level.Inactive("Conveyor", levels.transform, new Vector3(40f, 2f, 0f), typeof(SphereConveyor));
                SphereConveyor conveyor = belt.GetComponent<SphereConveyor>();
                Point(40f, 2f, belt.transform);
                Mesh("Sphere", belt.transform, Color.white);
                conveyor.moveDir = Vector3.right;
                conveyor.beatStarted = Listener(0);
                conveyor.startFastTransBeat = Listener();
                Level.Active(belt);
                ConveyorKey conveyorKey = (go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(ConveyorKey))).GetComponent<ConveyorKey>();
                conveyorKey.key = key;
                conveyorKey.conveyor = conveyor;
                conveyorKey.startIndex = 0;
                // Each conveyor sphere point at x 20, 23, 26 and 29 gets a MeshRenderer. Indexing
                // starts at the first point.
                conveyorKey.sphereList = new[] { 20f, 23f, 26f, 29f }.Select(x => { Transform t = Point(x, 2f); t.gameObject.AddComponent<MeshRenderer>(); return t; }).ToList();
                conveyorKey.conveyorsToActive = Point(0f, -20f).gameObject;
                conveyorKey.conveyorsToDeactive = Point(0f, -20f).gameObject;
                Level.Active(go);
                return () => key.transform.position;
            case "AllKeysTargetController":
                go = Level.Inactive(behaviour, levels.transform, Vector3.zero, typeof(AllKeysTargetController));
                // The key is moved under the controller before the controller is activated.
                key.transform.SetParent(go.transform);
                key.idleTarget = Point(30f, 2f).gameObject;
                Level.Active(go);
                return () => key.transform.position;
        }
        throw new ArgumentException(behaviour);
    }

    /// <summary>
    /// Each row lists expected (x,y) pairs, one pair per sample. Pair k is checked at k*4*Step +
    /// 0.5 s, so a row with four pairs covers steps 0, 4, 8 and 12.
    /// </summary>
    [Theory]
    [InlineData("KeyBeatMoveTarget", 24f, 3f, 28f, 3f, 20f, 3f, 24f, 3f)]
    [InlineData("SnakeKeyTarget", 20f, 2f, 30f, 2f)]
    [InlineData("SwapBlockKeyMover", 20f, 2f, 20f, 2f, 20f, 2f, 20f, 2f, 24f, 1f, 20f, 3f)]
    [InlineData("SequenceKeyTarget", 30f, 2f, 24f, 2f)]
    [InlineData("TeleportKeyTarget", 22f, 2f, 20f, 20f, 26f, 2f, 20f, 20f)]
    [InlineData("TeleportKeyLevel4", 20f, 4f, 20f, 24f, 20f, 1f, 20f, 21f)]
    [InlineData("MazeKey", 20f, 2f, 20f, 17f, 20f, 2f, 20f, 17f)]
    [InlineData("ScalerKey", 20f, 7f, 24f, 7f, 28f, 7f, 24f, 7f)]
    [InlineData("GravityKey", 30f, 6f, 30f, 1.1f, 30f, 6f, 30f, 1.1f)]
    [InlineData("JumpBlockKeyTarget", 20f, 4.48f, 20f, 4.48f)]
    [InlineData("FloatZoneKeyTarget", 28f, 2f, 24f, 2f, 20f, 2f, 24f, 2f)]
    [InlineData("KeyWheel", 20f, 2f, 31.763f, -0.427f, 28.237f, -0.427f, 20f, 2f)]
    [InlineData("KeyFleeBehaviour", 23f, 2f, 23f, 2f)]
    [InlineData("ConveyorKey", 20f, 2f, 20f, 2f, 23f, 2f, 23f, 2f)]
    [InlineData("AllKeysTargetController", 20f, 2f, 20f, 2f)]
    public void KeyTargetBehaviourMovesTheKeyOnItsBeats(string behaviour, params float[] xy)
    {
        Scene();
        GateKey key = Key(new Vector3(20f, 2f, 0f));
        Func<Vector3> moved = KeyTarget(behaviour, key);
        for (int k = 0; k < xy.Length / 2; k++)
        {
            // Seconds is given the remaining time to an absolute moment, not a fixed interval. For
            // k=1 the target is 4*3/14 + 0.5 ≈ 1.357 s.
            EngineHost.Seconds(k * 4 * Step + 0.5f - Time.time);
            Vector3 at = moved();
            log.WriteLine(behaviour + " at step " + 4 * k + ": " + at.x + ", " + at.y);
            // The expected z is taken from the sample itself, so only x and y are compared, within
            // 0.3.
            Near(new Vector3(xy[2 * k], xy[2 * k + 1], at.z), at, 0.3f);
        }
        // The player never moves in this test, so each behaviour must move the key without it
        // being picked up.
        Assert.False(key.IsKeyCollected());
        Assert.Empty(EngineHost.Errors);
    }

    // An object with a legacy Animation holding 0.5 s clips (the first is the default) and a mesh child.
    Animation Anim(string name, Transform parent, params string[] clips)
    {
        // A null parent places the object under levels at the origin. Each clip is added under its
        // own name, and the first clip becomes the default clip.
        GameObject go = Level.Inactive(name, parent ? parent : levels.transform, parent ? parent.position : Vector3.zero, typeof(Animation));
        Animation anim = go.GetComponent<Animation>();
        foreach (string clip in clips) anim.AddClip(new AnimationClip { name = clip, length = 0.5f }, clip);
        anim.clip = anim[clips[0]].clip;
        Mesh("Mesh", go.transform, Color.white);
        return Level.Active(go).GetComponent<Animation>();
    }

    /// <summary>
    /// Wires the sphere's gate animation and renderers, one old level to replace, and a boss effect
    /// that grows two gate objects. The test then checks the state before opening, the growth after
    /// the sphere opens, the release of the player two effect beats later, and the effect switching
    /// off once the player moves left.
    /// </summary>
    [Fact]
    public void BossEffectGrowsItsGatesBeatByBeatAfterTheGateAnimationOpensThenDropsTheOldLevelAndFreesThePlayer()
    {
        Scene();
        GateKey key = Key(new Vector3(4f, 0.2f, 0f));
        BossGate gate = Gate(12f, 1);
        ColorSphere sphere = gate.colorSphere;
        sphere.GateAnmation = Anim("GateAnimation", sphere.transform, "gateLeft", "gateRight");
        sphere.GateRendererUp = Mesh("GateUp", sphere.transform, Color.white);
        sphere.GateRendererDown = Mesh("GateDown", sphere.transform, Color.white);
        sphere.GatePlaygroundColor = new Material(Shader.Find("Standard")) { color = Color.white };
        sphere.GateBackgroundColor = new Material(Shader.Find("Standard")) { color = Color.black };
        gate.levelsToReplace.Add(Level.Active(Level.Inactive("OldLevel", levels.transform, Vector3.zero)));
        GameObject go = With("BossEffect", Vector3.zero, Every4, typeof(ColorSphereBossEffect));
        ColorSphereBossEffect effect = go.GetComponent<ColorSphereBossEffect>();
        effect.bossGate = gate;
        effect.colorSphere = sphere;
        // The two grow gates have no parent. Both get a single grow clip and a white mesh.
        Transform[] gates = { Anim("BossGate0", null, "grow").transform, Anim("BossGate1", null, "grow").transform };
        effect.gatesToScale = gates.ToList();
        Level.Active(go);
        EngineHost.Frame();
        // After the first frame the second grow gate is shrunk to 0.01, and both the first gate's
        // mesh and the gate animation's mesh are hidden.
        Assert.Equal(new Vector3(0.01f, 0.01f, 0.01f), gates[1].localScale);
        Assert.False(gates[0].GetComponentInChildren<Renderer>().enabled);
        Assert.False(sphere.GateAnmation.GetComponentInChildren<Renderer>().enabled);
        // The up renderer takes the playground colour (white) and the down renderer the background
        // colour (black), both through _UnmaskedColor.
        Assert.Equal(Color.white, sphere.GateRendererUp.sharedMaterial.GetColor("_UnmaskedColor"));
        Assert.Equal(Color.black, sphere.GateRendererDown.sharedMaterial.GetColor("_UnmaskedColor"));

        int beats = 0;
        // Beats are counted on the effect's own listener, which fires on ids 0, 4, 8 and 12.
        go.GetComponent<BeatListener>().onBeat += () => beats++;
        EngineHost.Seconds(1.2f);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(() => gate.GetAttachedKeys().Count == 1);
        EngineHost.Release(KeyCode.RightArrow);
        bool opened = false;
        sphere.colorSphereOpened += () => opened = true;
        Run(() => opened);
        int openedAtBeat = beats;
        Assert.True(sphere.GateAnmation.isPlaying);
        // On opening, the gate animation plays its first clip, gateLeft.
        Assert.Equal("gateLeft", sphere.GateAnmation.clip.name);
        Assert.True(gates[1].GetComponentInChildren<Renderer>().enabled);
        EngineHost.Frame();
        // _PlayerRadius reads 0.5 one frame after opening.
        Assert.Equal(0.5f, sphere.GateRendererUp.sharedMaterial.GetFloat("_PlayerRadius"));
        Run(() => beats == openedAtBeat + 1);
        EngineHost.Seconds(0.1f);
        // One effect beat after opening, the first grow gate is larger than the second, so the
        // gates grow one after another on successive beats.
        Assert.True(gates[0].localScale.x > gates[1].localScale.x);
        Assert.True(player.IsForceMoveActive());

        Run(() => !player.IsForceMoveActive());
        // Forced movement ends exactly two effect beats after opening. At that point the first
        // grow gate and the old level are inactive, and the gate animation sits at z -8.
        Assert.Equal(openedAtBeat + 2, beats);
        Assert.False(gates[0].gameObject.activeSelf);
        Assert.False(gate.levelsToReplace[0].activeSelf);
        Assert.Equal(-8f, sphere.GateAnmation.transform.position.z);
        EngineHost.Seconds(0.5f);
        // The effect stays active for half a second of standing still and turns itself off only
        // after 0.1 s of holding left, with _PlayerRadius back to 0.
        Assert.True(go.activeSelf);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Seconds(0.1f);
        Assert.False(go.activeSelf);
        Assert.Equal(0f, sphere.GateRendererUp.sharedMaterial.GetFloat("_PlayerRadius"));
        Assert.Empty(EngineHost.Errors);
    }
}
