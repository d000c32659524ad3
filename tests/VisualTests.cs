/*
 * Checks the player's visual feedback: which shape animation VisualShapes shows, its tilt, both
 * trail effects, player sounds, shared-sound volume and pan, fly rotation, the gate-hack audio
 * breakdown and the old sprite visual. Scene builds the world and sets player and shapes. Audio,
 * Trail and ShapeTrail read those fields, so they must be called after Scene. Tests drive the
 * player with EngineHost key holds, step whole frames or seconds, and assert on active children,
 * enabled renderers and AudioSource state. Most finish by requiring an empty EngineHost.Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class VisualTests : World
{
    MyCharacterController player;
    VisualShapes shapes;
    PlayerAudio audio;

    /// <summary>
    /// The charge-state flag is static, so it is cleared before each test.
    /// </summary>
    public VisualTests() { ColorSphere.public_isInChargeState = false; }

    /// <summary>Beat clock, player (rotation on its visual), camera, the levels folder spawning at x, a floor (top y=-0.5)
    /// from x=-20 to 20, and the colour systems; control returns once the player has landed.</summary>
    void Scene(float x = 0f)
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(x, 1f, 0f));
        Level.Camera(player.gameObject);
        Level.Levels(new Vector3(x, 1f, 0f));
        Box("Floor", 0f, -1f, 40f, 1f);
        Level.LevelsManager();
        Level.ColorSystems();
        // The cast requires the player's visual to be a VisualShapes. Tilt reads the z rotation of
        // this transform.
        shapes = (VisualShapes)player.visualPlayer;
        shapes.gameObject.AddComponent<VisualJumpRotation>();
    }

    static GameObject Box(string name, float x, float y, float w, float h, params Type[] components)
    {
        // Boxes are parented under the object named "Levels", so Scene (or Level.Levels) must have
        // run first.
        return Level.Active(Level.Box(name, GameObject.Find("Levels").transform, new Vector3(x, y, 0f), new Vector3(w, h, 1f), "Default", components));
    }

    static void FloatZone(float x, float y, float w, float h)
    {
        GameObject zone = Level.Box("FloatZone", null, new Vector3(x, y, 0f), new Vector3(w, h, 1f), "Default", typeof(FloatZone));
        // As a trigger, the zone lets the player pass through it; player.FloatZoneIsActive reports
        // being inside.
        zone.GetComponent<BoxCollider2D>().isTrigger = true;
        Level.Active(zone);
    }

    PlayerShapeAnimation Shown()
    {
        // The shape shown is the animation whose first child is active. SingleOrDefault returns
        // null when none is active and throws if two are.
        return shapes.GetComponentsInChildren<PlayerShapeAnimation>().SingleOrDefault(s => s.transform.GetChild(0).gameObject.activeSelf);
    }

    /// <summary>
    /// DeltaAngle maps the 0..360 Euler angle to -180..180, so 330 reads as -30.
    /// </summary>
    float Tilt() { return Mathf.DeltaAngle(0f, shapes.transform.localEulerAngles.z); }

    static AudioSource Source(Transform parent, string name, float seconds, params Type[] components)
    {
        // AudioSource is put first in the component list. The mono clip has seconds * 44100
        // samples, for example 0.3 s gives 13230.
        GameObject go = Level.Inactive(name, parent, parent.position, components.Prepend(typeof(AudioSource)).ToArray());
        go.GetComponent<AudioSource>().playOnAwake = false;
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        return Level.Active(go).GetComponent<AudioSource>();
    }

    /// <summary>The player's sounds on a child, each on its own object; Death (whose delay it reads) on the player.</summary>
    void Audio(float timeUntilRespawn = 1f)
    {
        player.gameObject.AddComponent<Death>().timeUntilRespawn = timeUntilRespawn;
        GameObject go = Level.Inactive("Audio", player.transform, player.transform.position, typeof(PlayerAudio));
        audio = go.GetComponent<PlayerAudio>();
        audio.jumpSound = Source(go.transform, "Jump", 0.3f);
        audio.run = Source(go.transform, "Run", 0.3f);
        audio.run.loop = true;
        audio.run.volume = 0.8f;
        audio.runStop = Source(go.transform, "RunStop", 0.3f);
        audio.land_wall = Source(go.transform, "Wall", 0.3f);
        audio.land_floor = Source(go.transform, "Floor", 0.3f);
        audio.respawn = Source(go.transform, "Respawn", 0.3f);
        audio.death = Source(go.transform, "Death", 0.3f, typeof(AudioSync));
        // The death source keeps playing through a mirror death. The mirror test expects it to
        // outlive the level.
        audio.death.GetComponent<AudioSync>().dontStopOnMirrorDeath = true;
        audio.deathClip = AudioClip.Create("death", 44100, 1, 44100, false);
        audio.respawnClip = AudioClip.Create("respawn", 44100, 1, 44100, false);
        // The mirror death clip is 3 s, long enough to still be playing after the menu scene
        // loads.
        audio.mirrorDeathClip = AudioClip.Create("mirrorDeath", 3 * 44100, 1, 44100, false);
        // Run volume scales from 1 at the curve start to 0.5 at its end.
        audio.runFadeOutCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.5f));
        Level.Active(go);
    }

    /// <summary>PlayerTrailEffect with its ground and air part templates, turned like the visual.</summary>
    PlayerTrailEffect Trail()
    {
        GameObject go = Level.Inactive("Trail", player.transform, player.transform.position, typeof(PlayerTrailEffect));
        PlayerTrailEffect trail = go.GetComponent<PlayerTrailEffect>();
        trail.partTemplate = Level.Active(Level.Inactive("Part", go.transform, Vector3.zero, typeof(MeshRenderer), typeof(PlayerTrailPart))).GetComponent<PlayerTrailPart>();
        trail.jumpPartTemplate = Level.Active(Level.Inactive("JumpPart", go.transform, Vector3.zero, typeof(MeshRenderer), typeof(PlayerTrailPart))).GetComponent<PlayerTrailPart>();
        trail.rotationNode = shapes.transform;
        // Renderers start disabled, so Lit only finds parts the effect has switched on itself.
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = false;
            r.sharedMaterial = Level.blockMaterial;
        }
        return Level.Active(go).GetComponent<PlayerTrailEffect>();
    }

    /// <summary>NewTrail with its history and one template per shape.</summary>
    NewTrail ShapeTrail()
    {
        // PlayerHistory and NewTrail sit on one object.
        GameObject go = Level.Inactive("NewTrail", null, Vector3.zero, typeof(PlayerHistory), typeof(NewTrail));
        NewTrail trail = go.GetComponent<NewTrail>();
        trail.squareTemplate = Level.Active(Level.Inactive("Square", go.transform, Vector3.zero, typeof(MeshRenderer)));
        trail.circleTemplate = Level.Active(Level.Inactive("Circle", go.transform, Vector3.zero, typeof(MeshRenderer)));
        trail.triangleTemplate = Level.Active(Level.Inactive("Triangle", go.transform, Vector3.zero, typeof(MeshRenderer)));
        trail.rotationPivot = shapes.transform;
        trail.trailProjectMaterial = new Material(Shader.Find("Standard"));
        return Level.Active(go).GetComponent<NewTrail>();
    }

    static Renderer[] Lit(Component root, string name)
    {
        // Matching is by name prefix, so clones such as "Part(Clone)" still count, and an empty
        // prefix matches every enabled renderer.
        return root.GetComponentsInChildren<Renderer>().Where(r => r.enabled && r.name.StartsWith(name)).ToArray();
    }

    [Fact]
    public void RunningJumpShowsItsShapesSpinsLeavesTrailsAndPlaysItsSounds()
    {
        Scene();
        Audio();
        PlayerTrailEffect trail = Trail();
        NewTrail shapeTrail = ShapeTrail();
        // 40 frames give the player time to land on the floor before input starts.
        EngineHost.Frames(40);
        Assert.Same(shapes.jumpFromSquare, Shown());
        Assert.Empty(Lit(trail, "Part"));

        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(20);
        Assert.Same(shapes.landRun, Shown());
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Frames(20);
        Assert.Same(shapes.stopRight, Shown());
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(20);
        Assert.Same(shapes.runRight, Shown());
        Assert.True(audio.run.isPlaying);
        Renderer[] parts = Lit(trail, "Part");
        Assert.NotEmpty(parts);
        // Ground trail parts lie between the start at x = 0 and the player, so none are ahead of
        // it.
        Assert.All(parts, r => Assert.InRange(r.transform.position.x, 0f, player.transform.position.x));
        Assert.Empty(Lit(trail, "JumpPart"));
        // When running, only circle shapes are left in the shape trail.
        Assert.Empty(Lit(shapeTrail, "Square"));
        Assert.NotEmpty(Lit(shapeTrail, "Circle"));

        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frames(12);
        EngineHost.Release(KeyCode.Space);
        Assert.Same(shapes.jumpFromCircle, Shown());
        Assert.True(audio.jumpSound.isPlaying);
        // A right-moving jump tilts the visual clockwise, between -20 and -60 degrees after 12
        // frames.
        Assert.InRange(Tilt(), -60f, -20f);
        Assert.NotEmpty(Lit(trail, "JumpPart"));
        Renderer[] circles = Lit(shapeTrail, "Circle");
        Assert.NotEmpty(circles);
        // During the jump, circles lie no more than 2.5 units behind the player.
        Assert.All(circles, r => Assert.InRange(r.transform.position.x, player.transform.position.x - 2.5f, player.transform.position.x));

        // Waits up to 60 frames for landing, then one more frame so the visual reacts.
        for (int i = 0; i < 60 && !player.IsOnGround(); i++) EngineHost.Frame();
        EngineHost.Frame();
        Assert.Same(shapes.landRun, Shown());
        Assert.True(audio.land_floor.isPlaying);
        Assert.Equal(0f, Tilt(), 3);
        Assert.Empty(EngineHost.Errors);
    }

    void Jump()
    {
        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.Space);
    }

    /// <summary>
    /// Steps frames until done is true and fails after maxFrames, with the player's position in the
    /// message.
    /// </summary>
    void RunUntil(Func<bool> done, int maxFrames = 300)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxFrames, "not reached; player at " + player.transform.position);
            EngineHost.Frame();
        }
    }

    [Fact]
    public void CeilingRollsAsACircleAWallInTheAirLandsTheShapeAndAFloatZoneCeilingIsStoodOn()
    {
        Scene();
        // The ceiling's underside is at y = 1.7 from x = 0 to 3. The wall's face is at x = 7.5.
        // The float zone spans x -19..-5 and y -1..7. The zone ceiling's underside is at y = 4.5.
        Box("Ceiling", 1.5f, 2.2f, 3f, 1f);
        Box("Wall", 8f, 3f, 1f, 6f);
        FloatZone(-12f, 3f, 14f, 8f);
        Box("ZoneCeiling", -12f, 5f, 14f, 1f);
        EngineHost.Frames(40);

        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(8);
        Jump();
        RunUntil(player.IsTouchingCeiling);
        EngineHost.Frame();
        // Touching the ceiling in the air shows the rolling circle; landing returns to the run
        // shape.
        Assert.Same(shapes.idleCircle, Shown());
        RunUntil(player.IsOnGround);
        EngineHost.Frame();
        Assert.Same(shapes.runRight, Shown());

        RunUntil(() => player.transform.position.x > 5f);
        Jump();
        RunUntil(player.IsTouchingWallRight);
        EngineHost.Frame();
        Assert.False(player.IsOnGround());
        // Hitting the wall in the air shows the landing shape while the player is still airborne.
        Assert.Same(shapes.landStand, Shown());

        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Hold(KeyCode.LeftArrow);
        // Running left off the wall reaches the float zone, which lifts the player to the zone
        // ceiling. There the run shape shows, and on release the player stops on the ceiling
        // facing left.
        RunUntil(() => player.FloatZoneIsActive() && !player.IsOnGround());
        EngineHost.Frames(15);
        Assert.Same(shapes.jumpFromCircle, Shown());
        RunUntil(player.IsTouchingCeiling);
        EngineHost.Frame();
        Assert.Same(shapes.landRun, Shown());
        EngineHost.Release(KeyCode.LeftArrow);
        EngineHost.Frames(20);
        Assert.True(player.IsTouchingCeiling());
        Assert.Same(shapes.stopLeft, Shown());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DeathHidesTheShapeAndPlaysTheDeathSoundThenTheRespawnSoundLeadsTheRespawnThatShowsItLevel()
    {
        Scene();
        Audio(1f);
        NewTrail trail = ShapeTrail();
        // The killer at (3, 2) is above the floor, so the player dies during the jump rather than
        // while running.
        Level.Killer(null, new Vector3(3f, 2f, 0f), Vector3.one);
        float killedAt = 0f, respawnedAt = 0f;
        player.Killed += () => killedAt = Time.time;
        player.Respawned += () => respawnedAt = Time.time;
        EngineHost.Frames(40);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(8);
        Jump();
        RunUntil(player.IsDead);
        EngineHost.Frame();
        Assert.Null(Shown());
        Assert.NotEqual(0f, Tilt());
        // Clip, pitch, volume and playing state are compared as one array, so a failure shows
        // every value together.
        Assert.Equal(new object[] { audio.deathClip, 0.5f, 0.1f, true }, new object[] { audio.death.clip, audio.death.pitch, audio.death.volume, audio.death.isPlaying });
        EngineHost.Frames(20);
        Assert.NotEmpty(Lit(trail, ""));
        // About 20 frames after death, every enabled shape-trail renderer is fully transparent.
        Assert.All(Lit(trail, ""), r => Assert.Equal(0f, r.sharedMaterial.color.a));

        // Stops on whichever comes first, respawn or the death source switching to the respawn
        // clip. The next lines require the sound to come first.
        RunUntil(() => respawnedAt > 0f || audio.death.clip == audio.respawnClip);
        float respawnSoundAt = Time.time;
        Assert.Equal(new object[] { 1f, 0.05f, true }, new object[] { audio.death.pitch, audio.death.volume, audio.death.isPlaying });
        RunUntil(() => respawnedAt > 0f);
        // With timeUntilRespawn 1, the respawn sound starts about 0.75 s after the kill and the
        // respawn itself about 1 s after it.
        Assert.InRange(respawnSoundAt - killedAt, 0.73f, 0.78f);
        Assert.InRange(respawnedAt - killedAt, 0.98f, 1.03f);
        Assert.Equal(0f, Tilt());
        Assert.Same(shapes.idle, Shown());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void MirrorDeathKeepsTheShapePlayingAndItsSoundOutlivesTheLevel()
    {
        MirrorModeManager.mirrorModeActive = true;
        Scene();
        Audio(1f);
        // Death reads this camera zone for a mirror death.
        GameObject zone = Level.Inactive("MirrorDeathZone", null, Vector3.zero, typeof(CameraZone));
        Globals.death.mirrorDeathCamera = Level.Active(zone).GetComponent<CameraZone>();
        // A killer at (3, 0) on the run path kills the player without a jump.
        Level.Killer(null, new Vector3(3f, 0f, 0f), Vector3.one);
        EngineHost.Frames(40);
        EngineHost.Hold(KeyCode.RightArrow);
        RunUntil(player.IsDead);
        EngineHost.Frame();
        Assert.Same(shapes.idle, Shown());
        AudioSource sound = audio.death;
        // On a mirror death the sound source is moved to the scene root and gets GlobalsSounds, so
        // it is not destroyed with the player.
        Assert.Null(sound.transform.parent);
        Assert.NotNull(sound.GetComponent<GlobalsSounds>());
        Assert.Equal(new object[] { audio.mirrorDeathClip, 1f, 0.7f, true }, new object[] { sound.clip, sound.pitch, sound.volume, sound.isPlaying });

        // A mirror death loads Level_Menu. The player is destroyed, but the sound keeps playing
        // until it ends within 120 frames.
        RunUntil(() => Application.loadedLevelName == "Level_Menu");
        EngineHost.Frame();
        Assert.True(player == null);
        Assert.True(sound != null && sound.isPlaying);
        RunUntil(() => sound == null, 120);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AShortHopUnderACeilingAfterALongJumpKeepsTheRunVolume()
    {
        Scene();
        Audio();
        // The ceiling's underside is at y = 0.8, low enough to cut the jump started at x > 5
        // short.
        Box("Ceiling", 6f, 1.3f, 4f, 1f);
        EngineHost.Frames(40);
        // A first jump and landing before running; the run volume is then checked on the later
        // short hop.
        Jump();
        EngineHost.Frames(5);
        RunUntil(player.IsOnGround);
        EngineHost.Hold(KeyCode.RightArrow);
        RunUntil(() => player.transform.position.x > 5f);
        float before = audio.run.volume, least = before;
        int air = 0;
        Jump();
        // The increment steps a frame after each check. Over 20 frames it counts airborne frames
        // and keeps the lowest run volume seen in the air.
        for (int i = 0; i < 20; i++, EngineHost.Frame()) if (!player.IsOnGround()) { air++; least = Mathf.Min(least, audio.run.volume); }
        Assert.InRange(air, 3, 11);
        // The short hop, 3 to 11 airborne frames, must not pull the run volume more than 0.02
        // below its level before the jump.
        Assert.Equal(before, least, 0.02f);
        Assert.True(audio.run.isPlaying);
    }

    [Fact]
    public void AWallContactSoundsOnceAndStoppingByAWallSkipsTheStopSoundWhileTheRunFadesOut()
    {
        Scene();
        Audio();
        // The wall's face is at x = 3.5, a short run from the spawn.
        Box("Wall", 4f, 1f, 1f, 4f);
        EngineHost.Frames(40);
        EngineHost.Hold(KeyCode.RightArrow);
        RunUntil(player.IsTouchingWallRight);
        EngineHost.Frames(2);
        Assert.True(audio.land_wall.isPlaying);
        EngineHost.Frames(30);
        // Staying pressed against the wall for 30 more frames does not replay the wall sound.
        Assert.False(audio.land_wall.isPlaying);
        Assert.False(audio.runStop.isPlaying);
        float runVolume = audio.run.volume;
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Frames(3);
        Assert.False(audio.runStop.isPlaying);
        EngineHost.Frames(27);
        // After stopping at the wall, no stop sound plays, and 30 frames later the run volume has
        // faded by 0.375.
        Assert.Equal(runVolume - 0.375f, audio.run.volume, 0.02f);

        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Frames(30);
        EngineHost.Release(KeyCode.LeftArrow);
        EngineHost.Frames(8);
        // A normal stop away from the wall plays the stop sound.
        Assert.True(audio.runStop.isPlaying);
        Assert.False(audio.land_wall.isPlaying);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TrailPartsTakeTheShapeColourFadeAndComeBackToTheirPool()
    {
        // Starting at x = -18 leaves room for 270 frames of running on the floor, which ends at x
        // = 20.
        Scene(-18f);
        shapes.startColor = new Color(0.2f, 0.4f, 0.6f);
        PlayerTrailEffect trail = Trail();
        EngineHost.Frames(40);
        var litFrames = new Dictionary<Renderer, int>();
        int spawned = 0;
        EngineHost.Hold(KeyCode.RightArrow);
        for (int i = 0; i < 270; i++)
        {
            EngineHost.Frame();
            Renderer[] lit = Lit(trail, "Part");
            // Renderers that went dark are dropped from the counts, so a pooled part that lights
            // again counts as a new spawn.
            foreach (Renderer r in litFrames.Keys.Except(lit).ToArray()) litFrames.Remove(r);
            foreach (Renderer r in lit)
            {
                litFrames[r] = litFrames.TryGetValue(r, out int n) ? n + 1 : 1;
                spawned += litFrames[r] == 1 ? 1 : 0;
                Color c = r.material.color;
                // The first two lit frames are skipped. After that, a part must carry the shape's
                // colour and be nearly transparent (alpha ≤ 0.09).
                if (litFrames[r] < 3) continue;
                Assert.Equal(new Color(0.2f, 0.4f, 0.6f), new Color(c.r, c.g, c.b));
                Assert.InRange(c.a, 0f, 0.09f);
            }
        }
        // 60 to 90 spawns over the run, which ends with the player between x = 15 and 18.
        Assert.InRange(spawned, 60, 90);
        Assert.InRange(player.transform.position.x, 15f, 18f);
        Assert.NotEmpty(Lit(trail, "Part"));
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Frames(30);
        // Within 30 frames of stopping, every part has gone back to the pool and is unlit.
        Assert.Empty(Lit(trail, "Part"));
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(5f, float.NaN, false, 1f, 0.5f)]
    [InlineData(5f, float.NaN, true, 1f, -0.5f)]
    [InlineData(30f, float.NaN, false, 0.5f, 1f)]
    [InlineData(60f, float.NaN, false, 0f, -1f)]
    [InlineData(-5f, 5f, false, 1f, 0f)]
    public void SharedSoundTakesVolumeAndPanFromItsNearestEmitters(float x1, float x2, bool mirrored, float volume, float pan)
    {
        MirrorModeManager.mirrorModeActive = mirrored;
        Scene();
        GameObject go = Level.Inactive("SharedSound", Globals.Instance().musicLayersNode.transform, Vector3.zero, typeof(AudioSource), typeof(SharedSound));
        go.GetComponent<AudioSource>().volume = 0.6f;
        go.GetComponent<SharedSound>().globalSoundName = "jumpBlock";
        Level.Active(go);
        // The emitter at x = 1 is named "other", so it must not affect the "jumpBlock" sound.
        foreach (float x in new[] { x1, x2, 1f })
        {
            if (float.IsNaN(x)) continue;
            GameObject e = Level.Inactive("Emitter", null, new Vector3(x, 1f, 0f), typeof(SharedSoundEmitter));
            e.GetComponent<SharedSoundEmitter>().globalSoundName = x == 1f ? "other" : "jumpBlock";
            Level.Active(e);
        }
        EngineHost.Frames(2);
        Vector3 cam = Globals.Camera.transform.position;
        // The camera is moved to x = 0 after startup, and one more frame lets the sound recompute
        // from there.
        Globals.Camera.transform.position = new Vector3(0f, 1f, cam.z);
        EngineHost.Frame();
        AudioSource source = go.GetComponent<AudioSource>();
        // The expected volume is scaled by the source's starting volume of 0.6.
        Assert.Equal(0.6f * volume, source.volume, 0.001f);
        Assert.Equal(pan, source.panStereo, 0.001f);
    }

    [Fact]
    public void FlyRotationLeansWithTheStickUpToItsLimitLevelsAtAWallAndHandsBackToTheSpin()
    {
        Scene();
        // The float zone spans x 4..16. The wall inside it has its face at x = 14.5.
        FloatZone(10f, 7f, 12f, 16f);
        Box("Wall", 15f, 7f, 1f, 16f);
        EngineHost.Frames(40);
        EngineHost.Hold(KeyCode.RightArrow);
        RunUntil(() => player.FloatZoneIsActive() && !player.IsOnGround());
        shapes.SetFlyRotationActive(true);
        EngineHost.Frames(15);
        // Holding right with fly rotation on leans the shape about -28.45 degrees after 15 frames.
        // Against the wall it levels to 0, and holding left leans it about +28.45.
        Assert.Equal(-28.45f, Tilt(), 0.2f);
        Assert.Same(shapes.jumpFromSquare, Shown());
        RunUntil(player.IsTouchingWallRight);
        EngineHost.Frames(15);
        Assert.Equal(0f, Tilt(), 0.2f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Frames(15);
        Assert.Equal(28.45f, Tilt(), 0.2f);
        // With fly rotation off, the jump spin takes over again, and moving left turns the tilt
        // anticlockwise by more than 5 degrees in 5 frames.
        shapes.SetFlyRotationActive(false);
        EngineHost.Frames(2);
        float tilt = Tilt();
        EngineHost.Frames(5);
        Assert.True(Tilt() > tilt + 5f, "spins anticlockwise moving left: " + tilt + " -> " + Tilt());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void GateHackBreakdownWobblesThePitchDownFadesOutThenStopsAndRestoresThePitch()
    {
        GateHackAudioBreakdown breakdown = Make("Breakdown", Vector3.zero, typeof(GateHackAudioBreakdown)).GetComponent<GateHackAudioBreakdown>();
        List<AudioSource> sources = new[] { "A", "B" }.Select(n => Source(breakdown.transform, n, 10f)).ToList();
        sources.ForEach(a => a.Play());
        breakdown.SetAudioSources(sources);
        breakdown.StartBreakDown();
        EngineHost.Seconds(1f);
        float pitch = sources[0].pitch;
        // After 1 s both sources are at volume 0.2, with pitch between 0 and 1 and still changing
        // from frame to frame.
        Assert.All(sources, a => Assert.Equal(0.2f, a.volume, 0.01f));
        Assert.All(sources, a => Assert.InRange(a.pitch, 0f, 1f));
        EngineHost.Frame();
        Assert.NotEqual(pitch, sources[0].pitch);
        Assert.True(sources[0].isPlaying);
        EngineHost.Seconds(1.05f);
        // By about 2.05 s both sources have stopped, with pitch back at 1 and volume near zero.
        Assert.All(sources, a => Assert.False(a.isPlaying));
        Assert.All(sources, a => Assert.Equal(1f, a.pitch));
        Assert.All(sources, a => Assert.InRange(a.volume, 0f, 0.01f));
        Assert.Empty(EngineHost.Errors);
    }

    static PlayerSpriteState Sprites(Transform parent, string name, int frames, float lockTime = -1f)
    {
        GameObject go = Level.Inactive(name, parent, parent.position, typeof(PlayerSpriteState));
        // Each frame is a child renderer named name plus its index, for example Run0 to Run2.
        for (int i = 0; i < frames; i++)
            Level.Active(Level.Inactive(name + i, go.transform, parent.position, typeof(MeshRenderer))).GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        // A state with more than one frame ping-pongs; a single frame does not loop. A lockTime of
        // -1 is the default passed for unlocked states.
        go.GetComponent<PlayerSpriteState>().loopType = frames > 1 ? PlayerSpriteState.LoopType.pingpong : PlayerSpriteState.LoopType.dont;
        go.GetComponent<PlayerSpriteState>().lockTime = lockTime;
        return Level.Active(go).GetComponent<PlayerSpriteState>();
    }

    [Fact]
    public void OldSpriteVisualShowsOneFrameForGroundRunAndAirPingPongsTheRunFacesTheWayAndHoldsALockedState()
    {
        Scene();
        GameObject go = Level.Inactive("Sprites", player.transform, player.transform.position, typeof(OLDVisualPlayerSprites));
        OLDVisualPlayerSprites sprites = go.GetComponent<OLDVisualPlayerSprites>();
        sprites.idleSpriteState = Sprites(go.transform, "Idle", 1);
        sprites.runSpriteState = Sprites(go.transform, "Run", 3);
        sprites.jumpSpriteState = Sprites(go.transform, "Jump", 1);
        sprites.hackingSpriteState = Sprites(go.transform, "Hack", 1, 0.5f);
        sprites.hackingCompleteState = Sprites(go.transform, "HackDone", 1);
        sprites.respawnSpriteState = Sprites(go.transform, "Respawn", 1);
        sprites.inUse = sprites.flipToFacing = true;
        Level.Active(go);
        Func<string> lit = () => string.Join(",", Lit(go.transform, "").Select(r => r.name));
        EngineHost.Frames(40);
        Assert.Equal("Idle0", lit());

        EngineHost.Hold(KeyCode.RightArrow);
        var frames = new List<string>();
        for (int i = 0; i < 100; i++)
        {
            EngineHost.Frame();
            // Records a frame only when the lit renderer names change, so the list is the sequence
            // of frames shown.
            if (frames.LastOrDefault() != lit()) frames.Add(lit());
        }
        // The run steps through its three frames and back again: 0, 1, 2, 1, 0, 1.
        Assert.Equal(new[] { "Run0", "Run1", "Run2", "Run1", "Run0", "Run1" }, frames);
        // Facing right flips the texture (x scale -1); facing left keeps scale 1.
        Assert.Equal(-1f, Lit(go.transform, "Run")[0].material.mainTextureScale.x);
        Jump();
        EngineHost.Frames(3);
        Assert.Equal("Jump0", lit());
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Frames(3);
        Assert.Equal(1f, Lit(go.transform, "Jump")[0].material.mainTextureScale.x);
        EngineHost.Release(KeyCode.LeftArrow);
        RunUntil(player.IsOnGround);
        EngineHost.Frames(20);
        Assert.Equal("Idle0", lit());

        // The hacking state locks for its 0.5 s lockTime. It still shows at 0.45 s, and the idle
        // frame is back by 0.55 s.
        sprites.SetVisualState(VisualPlayer.VisualState.hacking);
        Assert.True(sprites.StateIsLocked());
        EngineHost.Seconds(0.45f);
        Assert.Equal("Hack0", lit());
        EngineHost.Seconds(0.1f);
        Assert.Equal("Idle0", lit());
        Assert.Empty(EngineHost.Errors);
    }
}
