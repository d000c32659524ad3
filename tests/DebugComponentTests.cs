/*
 * Runs small scenes through the debug and test-only components: a force-jump trigger, a looping
 * sound stepper, a beat-restarted sound, a power-up pickup, and helpers that log, shape an edge
 * collider and plot. Scene puts a beat clock, the player at (0, 1), a camera and a 40-wide floor
 * in place, and stores the player in a field. Trigger builds an active 2D trigger collider with
 * extra components. Sound gives a source a silent clip of a set length that does not play on its
 * own.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DebugComponentTests : World
{
    /// <summary>
    /// Set by Scene; the sound sync test never calls Scene, so it leaves this null.
    /// </summary>
    MyCharacterController player;

    void Scene()
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 1f, 0f));
        Level.Camera(player.gameObject);
        Level.Active(Level.Box("Floor", null, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
    }

    static GameObject Trigger(string name, Vector3 position, params Type[] components)
    {
        // BoxCollider2D is prepended and made a trigger before activation.
        GameObject go = Level.Inactive(name, null, position, components.Prepend(typeof(BoxCollider2D)).ToArray());
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        return Level.Active(go);
    }

    static AudioSource Sound(GameObject go, float seconds)
    {
        AudioSource source = go.GetComponent<AudioSource>();
        source.playOnAwake = false;
        // Mono at 44100 Hz, so 0.1 seconds makes 4410 samples.
        source.clip = AudioClip.Create(go.name, (int)(seconds * 44100), 1, 44100, false);
        return source;
    }

    [Fact]
    public void TestForceJumpKeepsThePlayerJumpingOnceItsColliderTouchesIt()
    {
        Scene();
        Trigger("ForceJump", new Vector3(3f, 0f, 0f), typeof(TestForceJump));
        GameObject ball = Level.Inactive("Ball", null, new Vector3(-3f, 0f, 0f), typeof(Rigidbody2D), typeof(BoxCollider2D));
        Level.Active(ball).GetComponent<Rigidbody2D>().velocity = new Vector2(6f, 0f);
        int jumps = 0;
        player.jump += () => jumps++;
        EngineHost.Seconds(2f);
        // At 6 units per second, the ball crosses the trigger at x 3 and ends at x 8 to 10 without
        // causing any jump.
        Assert.InRange(ball.transform.position.x, 8f, 10f);
        Assert.Equal(0, jumps);

        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.35f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(3f);
        // Once the player has walked into the trigger, it keeps jumping, 4 to 6 times in 3
        // seconds, and is airborne at the end.
        Assert.InRange(jumps, 4, 6);
        Assert.False(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void SoundSyncTestPlaysAndStepsRightOnEachLoop()
    {
        GameObject go = Level.Inactive("SoundSync", null, Vector3.zero, typeof(AudioSource), typeof(SoundSyncTest));
        AudioSource source = Sound(go, 0.1f);
        go.GetComponent<SoundSyncTest>().timeloop = 0.3f;
        Level.Active(go);
        EngineHost.Seconds(0.3f);
        // At 0.3 s the first loop has not started yet.
        Assert.False(source.isPlaying);
        Assert.Equal(0f, go.transform.position.x);
        EngineHost.Seconds(0.05f);
        Assert.True(source.isPlaying);
        Assert.Equal(100f * Mathf.Sin(0.02f), go.transform.position.x, 0.001f);
        EngineHost.Seconds(1.2f);
        // Loops fall at 0.3, 0.6, 0.9, 1.2 and 1.5 s, so by 1.55 s there are 5 steps of 100 *
        // sin(0.02) each.
        Assert.Equal(500f * Mathf.Sin(0.02f), go.transform.position.x, 0.001f);
    }

    [Fact]
    public void TestPlaySoundOnBeatRestartsItsSourceOnItsBeats()
    {
        Scene();
        GlobalBeatMaster master = Globals.beatMaster;
        GameObject go = Level.Inactive("OnBeat", null, Vector3.zero, typeof(AudioSource), typeof(BeatListener), typeof(TestPlaySoundOnBeat));
        AudioSource source = Sound(go, 0.1f);
        go.GetComponent<BeatListener>().beatIds.AddRange(new[] { 0, 8 });
        Level.Active(go);
        int beats = 0, starts = 0;
        bool playing = false;
        master.onBeat += i => beats++;
        while (beats < 32)
        {
            EngineHost.Frame();
            // Counts rising edges of isPlaying sampled once per frame. The clip is 0.1 s long, so
            // it stops between the listened beats, and each restart counts once; 4 are expected
            // over 32 beats.
            starts += source.isPlaying && !playing ? 1 : 0;
            playing = source.isPlaying;
        }
        Assert.Equal(4, starts);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void PowerUpHidesAndPlaysItsSoundOnceWhenThePlayerTouchesItThenGoes()
    {
        Scene();
        GameObject go = Level.Inactive("PowerUp", null, new Vector3(4f, 0.5f, 0f), typeof(BoxCollider), typeof(MeshRenderer), typeof(Light), typeof(PowerUp));
        go.GetComponent<BoxCollider>().isTrigger = true;
        PowerUp powerUp = Level.Active(go).GetComponent<PowerUp>();
        EngineHost.Seconds(1f);
        AudioSource sound = go.GetComponentInChildren<AudioSource>();
        Assert.False(sound.isPlaying);
        Assert.True(go.GetComponent<Renderer>().enabled && go.GetComponent<Light>().enabled);
        // While idle, the power-up stays within half a unit of x 4 and one unit of y 0.5.
        Assert.InRange(go.transform.position.x, 3.5f, 4.5f);
        Assert.InRange(go.transform.position.y, -0.5f, 1.5f);

        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.5f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Frames(2);
        Assert.True(sound.isPlaying);
        // The touch plays the sound and hides both the renderer and the light.
        Assert.False(go.GetComponent<Renderer>().enabled || go.GetComponent<Light>().enabled);
        EngineHost.Seconds(1.2f);
        Assert.False(sound.isPlaying);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Seconds(0.5f);
        EngineHost.Release(KeyCode.LeftArrow);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.7f);
        EngineHost.Release(KeyCode.RightArrow);
        Assert.InRange(player.transform.position.x, 3.5f, 6f);
        // Walking back and through the spot again does not replay the sound.
        Assert.False(sound.isPlaying);
        EngineHost.Seconds(1.9f);
        Assert.True(powerUp != null);
        EngineHost.Seconds(1f);
        // Uses Unity's overloaded equality, which reports a destroyed object as null; the power-up
        // is gone between 1.9 and 2.9 s after the last check.
        Assert.True(powerUp == null);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DebugHelpersLogTheBallGapShapeTheEdgeAndPlotOnlyAfterARender()
    {
        Scene();
        GameObject edge = Level.Inactive("EdgeBox", null, new Vector3(8f, 2f, 0f), typeof(EdgeCollider2D), typeof(BoxPhysics2DTest));
        edge.transform.localScale = new Vector3(4f, 1f, 1f);
        Level.Active(edge);
        GameObject a = Make("BallA", new Vector3(2f, 5f, 0f)), b = Make("BallB", new Vector3(5f, 5f, 0f));
        GameObject sync = Level.Inactive("BallSync", null, Vector3.zero, typeof(TestBallSync));
        sync.GetComponent<TestBallSync>().ball1 = a;
        sync.GetComponent<TestBallSync>().ball2 = b;
        Level.Active(sync);
        Plotter plotter = Make("Plotter", Vector3.zero, typeof(Camera), typeof(Plotter)).GetComponent<Plotter>();
        Plotter.SetValue(10, 1f);

        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        // Console output is captured for one second, and finally restores the old writer even if
        // the run throws.
        try { EngineHost.Seconds(1f); }
        finally { Console.SetOut(console); }
        // Ball x positions 2 and 5 give "distance -3" on 50 lines during that second.
        Assert.Equal(50, log.ToString().Split('\n').Count(l => l.Trim() == "distance -3"));
        // The edge collider is rewritten to the four corners of a unit square.
        Assert.Equal(new[] { new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f), new Vector2(-0.5f, -0.5f) }, edge.GetComponent<EdgeCollider2D>().points);

        player.transform.position = new Vector3(8f, 5f, 0f);
        EngineHost.Seconds(1f);
        Assert.True(player.IsOnGround());
        // Dropped at x 8 over the 4-wide edge box, the player lands on it at y 3.
        Assert.Equal(3f, player.transform.position.y, 0.02f);

        plotter.OnPostRender();
        Plotter.SetRange(0, 0f, 2f);
        Plotter.SetValue(0, 1f);
        plotter.OnPostRender();
        // Index 10 is accepted before the first render, but after OnPostRender it is out of range.
        Assert.Throws<IndexOutOfRangeException>(() => Plotter.SetValue(10, 1f));
        Assert.Empty(EngineHost.Errors);
    }
}
