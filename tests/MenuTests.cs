/*
 * Runs xUnit tests against the hub menu by building a hub scene in code whenever "Level_Menu"
 * loads, driving keyboard input and time through EngineHost, and asserting on keys, gate colours,
 * requested scenes, audio and quitting. Every scene name the engine is asked to load is appended
 * to loads, so most tests assert on that list in order. The hub helpers write the player, menu and
 * keys fields, which the tests then read. Static mirror and bonus flags are reset in both the
 * constructor and Dispose because they outlive each test instance.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds a fresh instance for each test case, so the constructor and Dispose wrap every
/// single test.
/// </summary>
public class MenuTests : World, System.IDisposable
{
    readonly List<string> loads = new List<string>();
    /// <summary>
    /// Materials per key slot, indexed 0 to 3. Mirror keys reuse them, which is why the tests index
    /// with key % 4.
    /// </summary>
    readonly Material[] up = { Mat("Up1", Color.red), Mat("Up2", Color.green), Mat("Up3", Color.blue), Mat("Up4", Color.yellow) };
    readonly Material[] down = { Mat("Down1", Color.cyan), Mat("Down2", Color.magenta), Mat("Down3", Color.grey), Mat("Down4", Color.black) };
    MenuSystem menu;
    GateKey[] keys;
    MyCharacterController player;

    public MenuTests()
    {
        // These statics survive between tests, so every test starts with mirror mode off, no
        // pending mirror respawn and no fade.
        MirrorModeManager.mirrorModeActive = MirrorModeManager.respawnFromMirror = false;
        FadeAndQuit.fadeValue = 0f;
        Globals.save_bonusStage = false;
        // Subscribed before LoadHub's handler, so each scene name is recorded before the hub for
        // it is built; loads[0] is therefore "Level_Menu".
        EngineHost.SceneLoading += name => loads.Add(name);
    }

    // Mirror mode and the bonus flag are static: leave them off for the other tests.
    public new void Dispose()
    {
        MirrorModeManager.mirrorModeActive = MirrorModeManager.respawnFromMirror = false;
        Globals.save_bonusStage = false;
        base.Dispose();
    }

    /// <summary>
    /// Gives each material a readable name and a distinct colour, so assertions can compare colours
    /// or the instances themselves.
    /// </summary>
    static Material Mat(string name, Color c) { return new Material(Shader.Find("Standard")) { name = name, color = c }; }

    /// <summary>
    /// Adds a MeshRenderer carrying its own white material before activation and returns what
    /// Level.Active hands back.
    /// </summary>
    static GameObject Shown(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Level.Inactive(name, parent, pos, typeof(MeshRenderer));
        go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name, Color.white);
        return Level.Active(go);
    }

    static AudioSource Sound(string name, Transform parent, bool play)
    {
        GameObject go = Level.Inactive(name, parent, parent.position, typeof(AudioSource));
        AudioSource s = go.GetComponent<AudioSource>();
        // 44100 * 60 samples at 44100 Hz in two channels gives a 60-second silent clip, looped so
        // it can keep playing through a test.
        s.clip = AudioClip.Create(name, 44100 * 60, 2, 44100, false);
        s.loop = true;
        s.playOnAwake = play;
        Level.Active(go);
        return s;
    }

    /// <summary>A level key hanging at height 5, lowered through its idle target.</summary>
    static GateKey Key(string name, Transform parent, float x)
    {
        // The idle target starts at the key's own position, y 5, which the progress test reads as
        // "not lowered" (y is not below 1.3).
        GameObject go = Level.Inactive(name, parent, new Vector3(x, 5f, 0f), typeof(GateKey));
        GateKey k = go.GetComponent<GateKey>();
        k.idleTarget = Level.Active(Level.Inactive(name + "Idle", parent, go.transform.position));
        // One object serves as the graphics, rotation and save-rotation node, and the aura doubles
        // as the colour node.
        k.gfxNode = k.gfxRotationNode = k.saveRotationNode = Level.Active(Level.Inactive("Gfx", go.transform, go.transform.position));
        k.gfxColorNode = k.gfxAuraNode = Shown("Aura", k.gfxNode.transform, go.transform.position);
        k.pickUpSound = k.pickUpSoundMirror = Sound("Pickup", go.transform, false);
        k.collectedLoopSound = Sound("Loop", go.transform, true).gameObject;
        return Level.Active(go).GetComponent<GateKey>();
    }

    /// <summary>The hub: keys 1-4 at x 0, 3, 6, 9 and mirror keys 1-4 at x 12 to 21, all lowered to the floor when
    /// unlocked to just above the player's reach; the gate at x 10 whose trigger covers them all, with its colour sphere; the player spawning at x.</summary>
    void Hub(float x, bool endOfDemo = false)
    {
        GlobalBeatMaster beat = Level.BeatMaster();
        player = Level.Player(new Vector3(x, 1f, 0f));
        CameraScript cam = Level.Camera(player.gameObject);
        cam.gameObject.AddComponent<MyInvertColorsEffect>().shader = Shader.Find("Invert");
        Level.Death();
        GameObject levels = Level.Levels(new Vector3(x, 1f, 0f));
        SpawnPoint spawn = levels.GetComponentInChildren<SpawnPoint>();
        // The mirror spawn reuses the normal spawn transform, so a mirror respawn lands at the
        // hub's spawn point.
        spawn.mirrorSpawnPoint = spawn.transform;
        spawn.mirrorSpawnSound = Sound("MirrorSpawn", spawn.transform, false);
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(10f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));

        keys = new GateKey[8];
        // Keys land at x 0, 3, ... 21. Indices 0 to 3 become the level keys and 4 to 7 the mirror
        // keys below, so spawning at 3 * i puts the player under key i.
        for (int i = 0; i < 8; i++) keys[i] = Key("Key" + (i + 1), levels.transform, 3f * i);

        GameObject sphere = Level.Inactive("ColorSphere", levels.transform, new Vector3(10f, 2f, 0f), typeof(ColorSphere));
        ColorSphere cs = sphere.GetComponent<ColorSphere>();
        // openCurve runs linearly from 0 to 1, while expandCurve climbs to 50 over the same span.
        cs.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        cs.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 50f));
        cs.halfCircle = Shown("HalfCircle", sphere.transform, sphere.transform.position);
        cs.keyHoles.Add(Level.Active(Level.Inactive("KeyHole", sphere.transform, new Vector3(10f, 3f, 0f))));
        cs.GateRendererUp = Shown("GateUp", sphere.transform, sphere.transform.position).GetComponent<Renderer>();
        cs.GateRendererDown = Shown("GateDown", sphere.transform, sphere.transform.position).GetComponent<Renderer>();
        GameObject change = Level.Inactive("Change", sphere.transform, sphere.transform.position, typeof(ColorChange));
        change.GetComponent<ColorChange>().sharedMaterial = Level.blockMaterial;
        Level.Active(change);
        Level.Active(sphere);

        // The box centred at x 10 and 40 wide spans about x -10 to 30, covering every key at x 0
        // to 21 and the stray key at 24 used later.
        GameObject g = Level.Box("Gate", levels.transform, new Vector3(10f, 0f, 0f), new Vector3(40f, 4f, 1f), "Default", typeof(BeatListener), typeof(BossGate));
        g.GetComponent<BoxCollider2D>().isTrigger = true;
        g.GetComponent<BeatListener>().beatIds = new List<int> { 0, 4, 8, 12 };
        BossGate gate = g.GetComponent<BossGate>();
        gate.colorSphere = cs;
        // The sphere's only key hole is the gate's sole key target.
        gate.keyTargets = new List<GameObject> { cs.keyHoles[0] };
        gate.bossLevel = new GameObject("LevelBeyond");
        gate.bossLevelTeleportTarget = new GameObject("LevelBeyondTarget");
        // The gate switches away from the beat master's first music layer to a newly created
        // layer.
        gate.previousMusicLayer = beat.musicLayers[0].GetComponent<AudioSyncLayer>();
        gate.musicLayer = Level.MusicLayer(beat.transform, 1, 60f).GetComponent<AudioSyncLayer>();
        gate.useSound = Level.MusicLayer(beat.transform, 2, 1f).GetComponent<AudioSyncLayer>();
        Level.Active(g);

        // The menu stays inactive while its references are filled in and is activated only at the
        // end of Hub.
        GameObject m = Level.Inactive("Menu", null, Vector3.zero, typeof(MenuSystem), typeof(FadeAndQuit), typeof(KartridgeManager), typeof(MirrorModeManager), typeof(Cheat));
        menu = m.GetComponent<MenuSystem>();
        menu.beatSwitch = gate;
        menu.colorSphere = cs;
        menu.level1Key = keys[0]; menu.level2Key = keys[1]; menu.level3Key = keys[2]; menu.level4Key = keys[3];
        menu.level1KeyMirror = keys[4]; menu.level2KeyMirror = keys[5]; menu.level3KeyMirror = keys[6]; menu.level4KeyMirror = keys[7];
        menu.keyDownPos = new GameObject("KeyDown").transform;
        // The lowered height is 1.2, just under the 1.3 threshold the progress test uses to count
        // a key as down.
        menu.keyDownPos.position = new Vector3(0f, 1.2f, 0f);
        menu.key1MaterialUp = up[0]; menu.key2MaterialUp = up[1]; menu.key3MaterialUp = up[2]; menu.key4MaterialUp = up[3];
        menu.key1MaterialDown = down[0]; menu.key2MaterialDown = down[1]; menu.key3MaterialDown = down[2]; menu.key4MaterialDown = down[3];
        menu.ambientTrack1 = Sound("Ambient1", m.transform, true);
        menu.ambientTrack2 = Sound("Ambient2", m.transform, true);
        AudioSource mirror = Sound("MirrorTrack", m.transform, true);
        // The mirror track starts muted; the tests expect collecting a mirror key to unmute it and
        // a normal key to mute it.
        mirror.mute = true;
        menu.mirrorTrack = mirror.gameObject.AddComponent<AudioSync>();
        menu.mirrorLevelsHideBlock = Level.Active(new GameObject("MirrorHide"));
        menu.endOfDEMO = endOfDemo;
        Level.Active(m);

        Level.LevelsManager();
        Level.ColorSystems();
    }

    /// <summary>Builds the hub when "Level_Menu" loads.</summary>
    void LoadHub(float x)
    {
        // The handler ignores other scene names, so levels loaded later through the gate do not
        // rebuild the hub.
        EngineHost.SceneLoading += name => { if (name == "Level_Menu") Hub(x); };
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level_Menu");
        // One frame lets the load request and the hub construction run before the test continues.
        EngineHost.Frame();
    }

    void Jump()
    {
        // Space is held for exactly one frame, which is a single jump press.
        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.Space);
    }

    /// <summary>Jumps to the key above the player, then runs until a scene is asked for (at most 15 s).</summary>
    void TakeKeyToTheGate()
    {
        // Waits 1.5 s for the keys to settle, then jumps. It polls in 0.25 s steps, at most 60
        // times (15 s), until a second scene is requested after the hub. When none comes, the full
        // 15 s elapses.
        EngineHost.Seconds(1.5f);
        Jump();
        for (int i = 0; i < 60 && loads.Count < 2; i++) EngineHost.Seconds(0.25f);
    }

    /// <summary>The level behind the gate: the example level with the invert effect and the mirror death's camera zone.</summary>
    void LevelScene()
    {
        // The camera gets the same invert effect as the hub so the mirror test can check it stays
        // on in the level.
        player = Level.Build();
        Globals.Camera.gameObject.AddComponent<MyInvertColorsEffect>().shader = Shader.Find("Invert");
        GameObject zone = Level.Inactive("MirrorDeathZone", null, Vector3.zero, typeof(CameraZone));
        zone.GetComponent<CameraZone>().zoneTarget = new Vector3(0f, 3f, -5f);
        Globals.death.mirrorDeathCamera = Level.Active(zone).GetComponent<CameraZone>();
    }

    /// <summary>
    /// Renderer.material returns the renderer's own material instance, so the colour read is the
    /// one applied to that gate renderer.
    /// </summary>
    Color Gate(Renderer r, string name) { return r.material.GetColor(name); }

    [Theory]
    [InlineData(0, false, "Level1_BeatsAndJumps")]
    [InlineData(1, false, "Level2_SnakesAndLasers")]
    [InlineData(2, false, "Level3_Scales")]
    [InlineData(3, false, "Level4_Test")]
    [InlineData(4, true, "Level1_BeatsAndJumps")]
    [InlineData(5, true, "Level2_SnakesAndLasers")]
    [InlineData(6, true, "Level3_Scales")]
    [InlineData(7, true, "Level4_Test")]
    public void CollectedKeyRecoloursTheGateAndItsLevelLoadsAfterTheSphereExpands(int key, bool mirror, string scene)
    {
        // Progress 7 with the bonus flag lowers all eight keys (see the "11111111" case below), so
        // any key can be reached.
        Globals.save_LevelProgress = 7;
        Globals.save_bonusStage = true;
        // Spawns the player directly under the key, e.g. key 5 at x 15, which is the second mirror
        // key.
        LoadHub(3f * key);
        EngineHost.Seconds(1.5f);
        Assert.False(keys[key].IsKeyCollected());
        Jump();
        EngineHost.Seconds(0.5f);
        Assert.True(keys[key].IsKeyCollected());
        Assert.Equal(mirror, MirrorModeManager.mirrorModeActive);
        Assert.Equal(!mirror, menu.mirrorTrack.GetComponent<AudioSource>().mute);
        ColorSphere cs = menu.colorSphere;
        // Both gate renderers take the key's up and down colours, e.g. key 6 uses up[2] (blue) and
        // down[2] (grey).
        Assert.Equal(up[key % 4].color, Gate(cs.GateRendererUp, "_ColorUp"));
        Assert.Equal(down[key % 4].color, Gate(cs.GateRendererUp, "_ColorDown"));
        Assert.Equal(up[key % 4].color, Gate(cs.GateRendererDown, "_ColorUp"));
        Assert.Equal(down[key % 4].color, Gate(cs.GateRendererDown, "_ColorDown"));
        Assert.Same(up[key % 4], cs.GetColorChanges()[0].targetColorMaterial);
        for (int i = 0; i < 60 && loads.Count < 2; i++) EngineHost.Seconds(0.25f);
        // Exactly two loads are expected, the hub and then the key's level; normal and mirror keys
        // lead to the same scene.
        Assert.Equal(new[] { "Level_Menu", scene }, loads);
        Assert.True(player.IsLogicPause());
        Assert.Same(keys[key], menu.beatSwitch.GetAttachedKeys()[0]);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(0, false, "10000000")]
    [InlineData(2, false, "11000000")]
    [InlineData(3, false, "11100000")]
    [InlineData(4, false, "11111000")]
    [InlineData(7, false, "11111110")]
    [InlineData(7, true, "11111111")]
    public void KeysComeDownAsProgressUnlocksThem(int progress, bool bonus, string lowered)
    {
        Globals.save_LevelProgress = progress;
        Globals.save_bonusStage = bonus;
        // At x 10.5 the player stands between keys, so no key is collected while the lowering is
        // measured.
        LoadHub(10.5f);
        EngineHost.Seconds(1f);
        string down = "";
        // Builds one character per key in index order, "1" meaning the idle target dropped below
        // 1.3. Progress 4 without bonus gives "11111000": four level keys plus the first mirror
        // key.
        foreach (GateKey k in keys) down += k.idleTarget.transform.position.y < 1.3f ? "1" : "0";
        Assert.Equal(lowered, down);
        // The block hiding the mirror keys stays active only while progress is below 4.
        Assert.Equal(progress < 4, menu.mirrorLevelsHideBlock.activeSelf);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(1, 3, "01111111")]
    [InlineData(2, 3, "00111111")]
    [InlineData(2, 4, "11111111")]
    public void OtherHubsHideTheFirstKeysBeforeProgressFour(int menuIndex, int progress, string shown)
    {
        Globals.save_LevelProgress = progress;
        LoadHub(10.5f);
        // menuIndex is changed after the hub is built. Index 1 at progress 3 hides key 1, index 2
        // hides keys 1 and 2, and progress 4 shows them all.
        menu.menuIndex = menuIndex;
        EngineHost.Seconds(0.1f);
        string active = "";
        foreach (GateKey k in keys) active += k.gameObject.activeSelf ? "1" : "0";
        Assert.Equal(shown, active);
    }

    [Fact]
    public void EndOfDemoShowsTheSignInsteadOfLevelThreeAndQuits()
    {
        LoadHub(6f);
        // Progress is set after the hub exists, so the keys lowered at build time follow the
        // default progress.
        Globals.save_LevelProgress = 3;
        GameObject sign = Shown("EndOfDemo", null, new Vector3(10f, 2f, 0f));
        // The sign is configured while inactive and hidden, so the test can check that the
        // sequence itself enables its renderer.
        sign.SetActive(false);
        sign.GetComponent<Renderer>().enabled = false;
        EndOfDemoSign eod = sign.AddComponent<EndOfDemoSign>();
        eod.colorSphere = menu.colorSphere;
        eod.zoomAnimationCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        eod.targetScale = new Vector3(20f, 20f, 1f);
        sign.SetActive(true);
        menu.endOfDEMO = true;
        // No second scene is ever requested here, so this runs the full 15 s of polling.
        TakeKeyToTheGate();
        Assert.Equal(new[] { "Level_Menu" }, loads);
        Assert.True(sign.GetComponent<Renderer>().enabled);
        Assert.Same(sign.transform, player.transform.parent);
        // The sign scales up to the x of targetScale, and the player is parented to it.
        Assert.Equal(20f, sign.transform.localScale.x, 3);
        Assert.False(EngineHost.QuitRequested);
        // The quit request only follows after further time has passed, with still no level load.
        EngineHost.Seconds(8f);
        Assert.True(EngineHost.QuitRequested);
        Assert.Equal(new[] { "Level_Menu" }, loads);
    }

    [Fact]
    public void KeyForeignToTheMenuLoadsNothingAndLogsAnError()
    {
        // x 24 is past the last key (21) but still inside the gate trigger.
        LoadHub(24f);
        GateKey stray = Key("Stray", GameObject.Find("Levels").transform, 24f);
        // The stray key is lowered by moving its idle target straight to the lowered height,
        // because the menu does not know about it.
        stray.idleTarget.transform.position = new Vector3(24f, 1.2f, 0f);
        System.IO.StringWriter err = new System.IO.StringWriter();
        System.IO.TextWriter old = System.Console.Error;
        // Console.Error is captured to find the error text, and the finally block restores it even
        // if the helper throws.
        System.Console.SetError(err);
        try { TakeKeyToTheGate(); }
        finally { System.Console.SetError(old); }
        // The gate still attaches the foreign key and pauses the player, but no level is
        // requested.
        Assert.Same(stray, menu.beatSwitch.GetAttachedKeys()[0]);
        Assert.Equal(new[] { "Level_Menu" }, loads);
        Assert.Contains("Error loading level", err.ToString());
        Assert.True(player.IsLogicPause());
    }

    [Fact]
    public void HoldingQuitFadesOutAndQuits()
    {
        Make("Quit", Vector3.zero, typeof(FadeAndQuit));
        EngineHost.Frame();
        EngineHost.Hold(KeyCode.Escape);
        EngineHost.Seconds(1f);
        // Precision 1 rounds to one decimal place. Holding Escape for 1 s lowers the volume to
        // about 0.3, and releasing it for 0.5 s lets it rise back to about 0.55.
        Assert.Equal(0.3f, AudioListener.volume, 1);
        EngineHost.Release(KeyCode.Escape);
        EngineHost.Seconds(0.5f);
        Assert.Equal(0.55f, AudioListener.volume, 1);
        EngineHost.Hold(KeyCode.Escape);
        EngineHost.Seconds(1.3f);
        // A second hold of 1.3 s reaches silence without quitting; the quit request comes 0.2 s
        // later.
        Assert.Equal(0f, AudioListener.volume, 3);
        Assert.False(EngineHost.QuitRequested);
        EngineHost.Seconds(0.2f);
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void F10TogglesTheQualityLevel()
    {
        Make("Globals", Vector3.zero, typeof(Globals));
        int[] seen = new int[3];
        for (int i = 0; i < 3; i++)
        {
            // The third press starts from level 3, showing that F10 from a non-zero level also
            // goes to 0.
            if (i == 2) QualitySettings.SetQualityLevel(3);
            EngineHost.Hold(KeyCode.F10);
            // F10 is held for two frames and then released for one, so each iteration is one
            // complete press.
            EngineHost.Frames(2);
            EngineHost.Release(KeyCode.F10);
            EngineHost.Frame();
            seen[i] = QualitySettings.GetQualityLevel();
        }
        // From the starting level the presses give 1, then 0, and 0 again from level 3.
        Assert.Equal(new[] { 1, 0, 0 }, seen);
    }

    [Fact]
    public void MirrorKeyMirrorsTheLevelAndADeathThereReturnsToTheHub()
    {
        Globals.save_LevelProgress = 4;
        // Every non-hub load builds the level scene, so the gate's load actually produces a
        // playable level.
        EngineHost.SceneLoading += name => { if (name != "Level_Menu") LevelScene(); };
        // x 12 is under the first mirror key, which progress 4 lowers.
        LoadHub(12f);
        TakeKeyToTheGate();
        Assert.Equal("Level1_BeatsAndJumps", Application.loadedLevelName);
        Assert.True(MirrorModeManager.mirrorModeActive);
        CameraScript cam = Globals.Camera.GetComponent<CameraScript>();
        Assert.True(cam.IsCameraMirrored());
        // A negative m00 in the projection matrix means the camera image is flipped horizontally.
        Assert.True(Globals.Camera.projectionMatrix.m00 < 0f);
        Assert.Equal(1f, Globals.Camera.GetComponent<MyInvertColorsEffect>().isActive);
        EngineHost.Frame();
        // The audio listener is turned 180 degrees so the stereo sides match the mirrored view.
        Assert.Equal(180f, player.GetComponentInChildren<AudioListener>().transform.localEulerAngles.y, 3);
        // Only spawn points may remain among the savepoints in the mirrored level.
        Assert.DoesNotContain(Object.FindObjectsOfType<Savepoint>(), s => !(s is SpawnPoint));
        EngineHost.Seconds(1f);
        EngineHost.Hold(KeyCode.RightArrow);
        // Holds right and checks every 6 frames, at most 240 frames, until the player dies.
        for (int i = 0; i < 40 && !player.IsDead(); i++) EngineHost.Frames(6);
        Assert.True(player.IsDead());
        Assert.True(MirrorModeManager.respawnFromMirror);
        EngineHost.Seconds(0.9f);
        // 0.9 s after death the hub is still not requested; the camera is offset upward and the
        // player is scaled to 100.
        Assert.Equal(2, loads.Count);
        Assert.True(cam.GetCurrentOffset().y > 0.5f);
        Assert.Equal(100f, player.transform.localScale.x, 3);
        EngineHost.Seconds(0.2f);
        // The third load returns to the hub, and the camera there is no longer mirrored while the
        // invert effect stays at 1.
        Assert.Equal("Level_Menu", loads[2]);
        Assert.False(Globals.Camera.GetComponent<CameraScript>().IsCameraMirrored());
        Assert.Equal(1f, Globals.Camera.GetComponent<MyInvertColorsEffect>().isActive);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void NormalKeyInMirrorModeTurnsTheInvertEffectBackOff()
    {
        // Mirror mode is already on when the hub is built, so the invert effect starts fully
        // active and the mirror track unmuted.
        MirrorModeManager.mirrorModeActive = true;
        Globals.save_LevelProgress = 4;
        LoadHub(0f);
        MyInvertColorsEffect invert = Globals.Camera.GetComponent<MyInvertColorsEffect>();
        Assert.Equal(1f, invert.isActive);
        EngineHost.Seconds(1.5f);
        Assert.False(menu.mirrorTrack.GetComponent<AudioSource>().mute);
        Assert.Equal(1.122462f, menu.ambientTrack1.pitch, 3);
        Jump();
        EngineHost.Seconds(1.5f);
        // Collecting the normal key at x 0 turns mirror mode off, mutes the mirror track, fades
        // the invert effect to near 0 and brings ambientTrack2's pitch to 1.
        Assert.False(MirrorModeManager.mirrorModeActive);
        Assert.True(menu.mirrorTrack.GetComponent<AudioSource>().mute);
        Assert.True(invert.isActive < 0.01f);
        Assert.Equal(1f, menu.ambientTrack2.pitch, 2);
    }
}
