/*
 * Exercises the menu hub's title screen end to end. Build wires a held player, a logo, music
 * layers, beat listeners and colour schemes into a TitleScreen and stores the pieces in the
 * player, title and selectMusic fields. Each test then advances the engine clock in multiples of
 * Step and checks logo rotation, the colour sphere's target colour, the player's death and
 * respawn, and which music plays. The fields are only valid after Build has run, whether a test
 * calls it directly or through a scene-loading hook. The constructor and Dispose clear the
 * MirrorModeManager statics so one test's mirror setting does not reach the next.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TitleTests : World, System.IDisposable
{
    /// <summary>
    /// Time unit for the tests, and the assertions treat each multiple as one beat step: 3/14 ≈
    /// 0.214 s, so 4.5f * Step ≈ 0.964 s lands halfway between step 4 and step 5.
    /// </summary>
    const float Step = 3f / 14f;
    MyCharacterController player;
    TitleScreen title;
    AudioSyncLayer selectMusic;

    public TitleTests()
    {
        // These flags are static, so they outlive each test instance and must be reset before
        // Build reads them.
        MirrorModeManager.mirrorModeActive = MirrorModeManager.respawnFromMirror = false;
    }

    /// <summary>
    /// Because IDisposable is listed again on this class, the interface call reaches this `new`
    /// method. It clears the mirror-respawn flag and only then runs the base teardown.
    /// </summary>
    public new void Dispose()
    {
        MirrorModeManager.respawnFromMirror = false;
        base.Dispose();
    }

    static Material Mat(string name, Color c) { return new Material(Shader.Find("Standard")) { name = name, color = c }; }

    /// <summary>
    /// The object is built inactive so that beatIds is already set when activation runs the
    /// listener's Awake/OnEnable.
    /// </summary>
    static BeatListener Listener(Transform parent, params int[] ids)
    {
        GameObject go = Level.Inactive("Beat", parent, Vector3.zero, typeof(BeatListener));
        go.GetComponent<BeatListener>().beatIds = new List<int>(ids);
        return Level.Active(go).GetComponent<BeatListener>();
    }

    /// <summary>
    /// A ColorChange that pairs the shared block material with a target material. A null target is
    /// used for the sphere's own change, which the schemes later fill in.
    /// </summary>
    static GameObject Scheme(string name, Material shared, Material target)
    {
        GameObject go = Level.Inactive(name, null, Vector3.zero, typeof(ColorChange));
        go.GetComponent<ColorChange>().sharedMaterial = shared;
        go.GetComponent<ColorChange>().targetColorMaterial = target;
        return Level.Active(go);
    }

    static GameObject Shown(string name, Transform parent, Vector3 pos)
    {
        GameObject go = Level.Inactive(name, parent, pos, typeof(MeshRenderer));
        // Each object gets its own white material named after it, so colour checks on one renderer
        // never see another's.
        go.GetComponent<MeshRenderer>().sharedMaterial = Mat(name, Color.white);
        return Level.Active(go);
    }

    /// <summary>The hub's title: the player paused at the spawn point (dontSpawn), the logo above it, the title's
    /// beats: started on step 0, colour changes on colourSteps, its own beat on steps 0 and 8.</summary>
    void Build(params int[] colourSteps)
    {
        GlobalBeatMaster beat = Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 1f, 0f));
        // The 2 s respawn delay is what the first test waits out between the logo falling and the
        // level-select music starting.
        player.gameObject.AddComponent<Death>().timeUntilRespawn = 2f;
        GameObject audio = Level.Inactive("Audio", player.transform, Vector3.zero, typeof(AudioSource), typeof(PlayerAudio));
        PlayerAudio pa = audio.GetComponent<PlayerAudio>();
        // Every PlayerAudio slot points at the one AudioSource, so no sound field is left null.
        pa.jumpSound = pa.run = pa.runStop = pa.land_wall = pa.land_floor = pa.death = pa.respawn = audio.GetComponent<AudioSource>();
        Level.Active(audio);
        Level.Camera(player.gameObject);
        GameObject levels = Level.Levels(new Vector3(0f, 1f, 0f));
        SpawnPoint spawn = levels.GetComponentInChildren<SpawnPoint>();
        spawn.dontSpawn = true;
        // The spawn point is its own mirror spawn, so the mirror-respawn path in the last test has
        // a transform and a sound to use.
        spawn.mirrorSpawnPoint = spawn.transform;
        spawn.mirrorSpawnSound = audio.GetComponent<AudioSource>();
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
        Level.LevelsManager();
        Level.ColorSystems();

        Material block = Mat("Block", Color.white);
        GameObject sphere = Level.Inactive("ColorSphere", null, Vector3.zero, typeof(ColorSphere));
        ColorSphere cs = sphere.GetComponent<ColorSphere>();
        cs.openCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
        cs.expandCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 50f));
        cs.halfCircle = Shown("HalfCircle", sphere.transform, Vector3.zero);
        // The sphere's first ColorChange. SphereTarget reads its target colour, and the tests
        // expect that colour to follow the current scheme.
        Scheme("BlockChange", block, null).transform.SetParent(sphere.transform);
        Level.Active(sphere);

        Transform music = beat.transform, beats = new GameObject("TitleBeats").transform;
        GameObject t = Level.Inactive("Title", null, new Vector3(0f, 1f, 0f), typeof(BeatListener), typeof(AudioSource), typeof(TitleScreen));
        title = t.GetComponent<TitleScreen>();
        // The title reacts to its own beat on steps 0 and 8; the first test expects the logo slam
        // only after step 8.
        t.GetComponent<BeatListener>().beatIds = new List<int> { 0, 8 };
        title.logo = Level.Active(Level.Inactive("Logo", null, new Vector3(0f, 5f, 0f)));
        Shown("Letters", title.logo.transform, new Vector3(0f, 5f, 0f));
        title.slamTarget = new GameObject("SlamTarget").transform;
        title.slamTarget.position = new Vector3(0f, 2f, 0f);
        AudioSource start = t.GetComponent<AudioSource>();
        start.playOnAwake = false;
        // 44100 * 20 samples at 44100 Hz gives a 20 s stereo clip, long enough to keep playing
        // through every test.
        start.clip = AudioClip.Create("start", 44100 * 20, 2, 44100, false);
        title.startSound = start;
        title.mirrorTrack = new GameObject("MirrorTrack").AddComponent<AudioSource>();
        title.layer0Music = beat.musicLayers[0].GetComponent<AudioSyncLayer>();
        // Kept in selectMusic so tests can check through Playing that the level-select layer has
        // started.
        title.levelSelectionMusic = selectMusic = Level.MusicLayer(music, 1, 60f).GetComponent<AudioSyncLayer>();
        title.pressStartSoundLayer = Level.MusicLayer(music, 2, 2f).GetComponent<AudioSyncLayer>();
        title.killScreenSoundLayer = Level.MusicLayer(music, 3, 2f).GetComponent<AudioSyncLayer>();
        title.colorSphere = cs;
        title.startedBeat = Listener(beats, 0);
        // Without arguments, the scheme changes on step 4 only. ColourBeatsCycle passes 4 and 12
        // to see the schemes alternate.
        title.colorChangeBeat = Listener(beats, colourSteps.Length > 0 ? colourSteps : new[] { 4 });
        // Each of these beats shares one listener built with an empty id list.
        title.logoColorChangeBeat = title.colorCalmBeat = title.eightBitBreak = title.eightBitColorChange =
            title.eightBitRapidColorChange = title.fourOnFourColorChangeBeat = title.fourOnFourBreak =
            title.endLoopBreak = title.rapidLogoChangeBreak = title.rapidLogoChangeBeat = Listener(beats);
        // Schemes are taken in list order, red then blue, and grey is used once start is pressed.
        title.colorSchemes = new List<GameObject> { Scheme("Red", block, Mat("Red", Color.red)), Scheme("Blue", block, Mat("Blue", Color.blue)) };
        title.greyColorScheme = Scheme("Grey", block, Mat("Grey", Color.grey));
        title.rotateSmoothCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        title.background = Shown("Background", null, Vector3.zero);
        title.backgroundEightBit = Shown("EightBit", null, Vector3.zero);
        Level.Active(t);
    }

    void PressJump()
    {
        // Jump is held for exactly one frame, so the title sees a single press.
        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.Space);
    }

    /// <summary>
    /// Reads only the layer's first sync source.
    /// </summary>
    bool Playing(AudioSyncLayer layer) { return layer.GetAudioSyncSources()[0].GetAudioSource().isPlaying; }

    /// <summary>
    /// Renderer.material gives the renderer's own material instance, so this reads the colour
    /// actually set on the Letters renderer.
    /// </summary>
    Color Logo() { return title.logo.GetComponentInChildren<Renderer>().material.color; }

    Color SphereTarget() { return title.colorSphere.GetColorChanges()[0].targetColorMaterial.color; }

    [Fact]
    public void JumpAfterTheColourBeatSlamsTheLogoOnTheNextBeatAndStartsTheGame()
    {
        Build();
        // 4.5 steps is half a step after colour beat 4. Here the sphere target is red and the logo
        // has gone black.
        EngineHost.Seconds(4.5f * Step);
        Assert.Equal(Color.red, SphereTarget());
        Assert.Equal(Color.black, Logo());
        Vector3 logoStart = title.logo.transform.position;
        PressJump();
        // At 7.5 steps the press is only pending, so the logo has not turned yet. It waits for the
        // title's beat on step 8.
        EngineHost.Seconds(3f * Step);
        Assert.Equal(0f, title.logo.transform.localEulerAngles.y, 3);
        // At 8 steps plus 0.1 s the logo is partway through its turn, and start has switched the
        // sphere to grey and the logo to white.
        EngineHost.Seconds(0.5f * Step + 0.1f);
        Assert.InRange(title.logo.transform.localEulerAngles.y, 1f, 89f);
        Assert.Equal(Color.grey, SphereTarget());
        Assert.Equal(Color.white, Logo());
        EngineHost.Seconds(1.5f);
        // After rising, the logo sits 5.25 units above where it started, and the player is still
        // alive.
        Assert.Equal(logoStart.y + 5.25f, title.logo.transform.position.y, 3);
        Assert.False(player.IsDead());
        EngineHost.Seconds(0.25f);
        Assert.False(title.logo.activeSelf);
        Assert.True(title.logo.transform.position.y < logoStart.y + 2f);
        // The logo has dropped back below its start height plus 2, been hidden, and killed the
        // player.
        Assert.True(player.IsDead());
        // The 2 s wait matches the Death delay set in Build. By then the level-select music is
        // playing, and 1.5 s later the player is alive again and can run right.
        EngineHost.Seconds(2f);
        Assert.True(Playing(selectMusic));
        EngineHost.Seconds(1.5f);
        Assert.False(player.IsDead());
        float x = player.transform.position.x;
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.5f);
        Assert.True(player.transform.position.x > x + 1f);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void PressBeforeTheFirstColourBeatIsIgnored()
    {
        Build();
        // Pressing at step 1, before the first colour beat on step 4, is ignored. At step 11 the
        // logo has not turned, and at step 17 it is still shown with the red scheme.
        EngineHost.Seconds(Step);
        PressJump();
        EngineHost.Seconds(10f * Step);
        Assert.Equal(0f, title.logo.transform.localEulerAngles.y, 3);
        Assert.False(player.IsDead());
        EngineHost.Seconds(6f * Step);
        Assert.True(title.logo.activeSelf);
        Assert.Equal(Color.red, SphereTarget());
    }

    [Fact]
    public void ColourBeatsCycleTheSchemesUntilStartIsPressed()
    {
        // Colour beats on steps 4 and 12 give red at 4.5 steps, blue at 12.5 and red again at
        // 20.5. After the press at 20.5, the check at 28.5 finds grey.
        Build(4, 12);
        EngineHost.Seconds(4.5f * Step);
        Assert.Equal(Color.red, SphereTarget());
        EngineHost.Seconds(8f * Step);
        Assert.Equal(Color.blue, SphereTarget());
        EngineHost.Seconds(8f * Step);
        Assert.Equal(Color.red, SphereTarget());
        PressJump();
        EngineHost.Seconds(8f * Step);
        Assert.Equal(Color.grey, SphereTarget());
    }

    [Fact]
    public void EndSoundFromThePreviousSceneDelaysTheFirstBeatAndStopsOnIt()
    {
        // The end screen's sound is a 30 s clip, so it is still playing when the next scene loads.
        GameObject end = Level.Inactive("TheEnd", new GameObject("EndScreen").transform, Vector3.zero, typeof(AudioSource), typeof(TheEndSound));
        end.GetComponent<AudioSource>().clip = AudioClip.Create("end", 44100 * 30, 2, 44100, false);
        Level.Active(end);
        EngineHost.Frame();
        // The title is built from the scene-loading hook, so it appears as part of the Level_Menu
        // load.
        EngineHost.SceneLoading += name => Build();
        UnityEngine.SceneManagement.SceneManager.LoadScene("Level_Menu");
        EngineHost.Frames(2);
        Assert.True(end.GetComponent<AudioSource>().isPlaying);
        // While the end sound plays, the title's start sound is held back.
        Assert.False(title.startSound.isPlaying);
        EngineHost.Seconds(2.8f);
        Assert.True(end.GetComponent<AudioSource>().isPlaying);
        EngineHost.Seconds(0.3f);
        // Unity's bool conversion is false for a destroyed object, so this checks the end sound
        // was removed between 2.8 s and 3.1 s.
        Assert.False(end);
    }

    [Fact]
    public void BackFromAMirrorDeathTheIntroIsSkipped()
    {
        // A player coming back from a mirror death skips the intro. After two frames, logo and
        // title are inactive, the start sound is silent and level-select music plays.
        MirrorModeManager.respawnFromMirror = true;
        Build();
        EngineHost.Frames(2);
        Assert.False(title.logo.activeSelf);
        Assert.False(title.gameObject.activeSelf);
        Assert.False(title.startSound.isPlaying);
        Assert.True(Playing(selectMusic));
        EngineHost.Seconds(1f);
        // A jump pressed after the intro was skipped must not raise errors.
        PressJump();
        EngineHost.Seconds(3f);
        Assert.Empty(EngineHost.Errors);
    }
}
