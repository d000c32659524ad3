/*
 * Tests of Level4RevealLogic's timed sequence. Build assembles the points, curves, sounds, music
 * layer, black screen and camera the component uses. The constructor records every scene name
 * passed to EngineHost.SceneLoading in loads, so tests can check when the menu is requested. Each
 * test advances time in seconds and checks positions, sound playback and load requests at each
 * stage.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RevealTests : World
{
    readonly List<string> loads = new List<string>();
    Level4RevealLogic reveal;

    public RevealTests()
    {
        EngineHost.SceneLoading += name => loads.Add(name);
    }

    static Transform Point(string name, float x, float y)
    {
        Transform t = new GameObject(name).transform;
        t.position = new Vector3(x, y, 0f);
        return t;
    }

    /// <summary>
    /// A straight curve from 0 at time 0 to end at time 1; an end below 1 means the curve never
    /// reaches 1.
    /// </summary>
    static AnimationCurve Curve(float end) { return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, end)); }

    static AudioSource Sound(string name)
    {
        AudioSource s = new GameObject(name).AddComponent<AudioSource>();
        s.playOnAwake = false;
        // A 5-second stereo clip at 44100 Hz. playOnAwake is false, so a sound plays only when
        // something starts it.
        s.clip = AudioClip.Create(name, 44100 * 5, 2, 44100, false);
        return s;
    }

    /// <summary>The reveal scene: the key's carrier at (0, 0) travelling to target2 (10, 0), then target3 (10, 8),
    /// the wall at (20, 0) and the hider at (25, -6), the music layer, the black screen and the camera following camTarget.</summary>
    void Build(float trip1End = 1f)
    {
        GlobalBeatMaster beat = Level.BeatMaster();
        Level.Player(new Vector3(-50f, 0f, 0f));
        // The reveal object starts inactive so that every field is assigned before
        // Level.Active(go) at the end activates it.
        GameObject go = Level.Inactive("Reveal", null, Vector3.zero, typeof(Level4RevealLogic));
        reveal = go.GetComponent<Level4RevealLogic>();
        reveal.keyTarget = Point("KeyTarget", 0f, 0f);
        reveal.keyTransform = Point("Key", 0f, 0f);
        reveal.camTarget = Point("CamTarget", 0f, 0f);
        reveal.target0 = Point("Target0", 0f, 0f);
        reveal.target1 = Point("Target1", 5f, 0f);
        reveal.target2 = Point("Target2", 10f, 0f);
        reveal.target3 = Point("Target3", 10f, 8f);
        reveal.trip1 = Curve(trip1End);
        reveal.trip2 = reveal.trip3 = Curve(1f);
        reveal.hider = Point("Hider", 25f, -6f);
        reveal.wall = Point("Wall", 20f, 0f);
        reveal.leadUpSOund = Sound("LeadUp");
        reveal.wallRightSound = Sound("WallRight");
        reveal.wallUpSound = Sound("WallUp");
        reveal.musicLayer = Level.MusicLayer(beat.transform, 1, 60f).GetComponent<AudioSyncLayer>();
        Level.Camera(reveal.camTarget.gameObject);
        reveal.blackScreen = Level.Active(Level.Inactive("BlackScreen", null, Vector3.zero, typeof(MeshRenderer))).GetComponent<Renderer>();
        Level.Active(go);
    }

    static void Near(Vector3 expected, Vector3 actual) { Assert.True(Vector3.Distance(expected, actual) < 1e-3f, actual.ToString()); }

    /// <summary>
    /// Total elapsed time at each check: 0.15 s, with the black screen hidden and the music
    /// playing. 5.15 s, partway to target2, with the camera target following the key's x. 9.35 s,
    /// at target2 with both wall sounds playing. 13.85 s, with the wall 1.5 further right and the
    /// hider raised to y=0. 23.85 s, at target3 with keyTarget there too. The menu must not be
    /// requested by 37.35 s but must be by 37.95 s.
    /// </summary>
    [Fact]
    public void RevealRunsItsStepsAndThenAsksForTheMenu()
    {
        Build();
        EngineHost.Seconds(0.15f);
        Assert.False(reveal.blackScreen.enabled);
        Assert.True(reveal.musicLayer.GetAudioSyncSources()[0].GetAudioSource().isPlaying);
        EngineHost.Seconds(5f);
        Assert.InRange(reveal.transform.position.x, 1f, 9f);
        Assert.Equal(reveal.keyTransform.position.x, reveal.camTarget.position.x);
        Assert.False(reveal.wallUpSound.isPlaying);
        EngineHost.Seconds(4.2f);
        Near(new Vector3(10f, 0f, 0f), reveal.transform.position);
        Assert.True(reveal.wallUpSound.isPlaying && reveal.wallRightSound.isPlaying);
        EngineHost.Seconds(4.5f);
        Near(new Vector3(21.5f, 0f, 0f), reveal.wall.position);
        Near(new Vector3(25f, 0f, 0f), reveal.hider.position);
        EngineHost.Seconds(10f);
        Near(new Vector3(10f, 8f, 0f), reveal.transform.position);
        Near(reveal.transform.position, reveal.keyTarget.position);
        EngineHost.Seconds(13.5f);
        Assert.Empty(loads);
        EngineHost.Seconds(0.6f);
        Assert.Equal(new[] { "Level_Menu" }, loads);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// With trip1 ending at 0.9, the reveal stops at 0.9 of the way from 0 to 10, which is 9. It
    /// stays there for 45 s without the wall moving, the wall sound playing or the menu being
    /// requested.
    /// </summary>
    [Fact]
    public void FirstTripThatNeverReachesItsEndHoldsTheReveal()
    {
        Build(0.9f);
        EngineHost.Seconds(45f);
        Assert.Equal(9f, reveal.transform.position.x, 3);
        Assert.False(reveal.wallUpSound.isPlaying);
        Near(new Vector3(20f, 0f, 0f), reveal.wall.position);
        Assert.Empty(loads);
    }
}
