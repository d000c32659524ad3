/*
 * Drives the game frame by frame to check dying and respawning. The tests cover the death fade,
 * respawn at the current savepoint, savepoint numbering and reselection, spawn points, hazards,
 * audio death mods and a death glitch effect. Each test builds a scene with Level.Build or the
 * local Scene helper, then advances simulated time through EngineHost. Its assertions read player
 * state, the Globals singletons and component fields. Run steps frames until a condition holds and
 * fails once a frame budget runs out. Scene stores the level root in the shared levels field, and
 * later placement in that test parents objects under it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DeathTests : World
{
    /// <summary>
    /// Root object made by Scene; it stays null in tests built with Level.Build, and none of those
    /// read it.
    /// </summary>
    GameObject levels;

    // Records the calls Death makes on its registered mods.
    class ProbeMod : AudioDeathMod
    {
        /// <summary>
        /// One entry per callback, so repeated updates show up as runs of "update" that the order
        /// test collapses.
        /// </summary>
        public readonly List<string> calls = new List<string>();
        /// <summary>
        /// Arguments of each UpdateDeathMod call; the order test expects 24 to 26 of them, strictly
        /// increasing and ending at 1.
        /// </summary>
        public readonly List<float> fractions = new List<float>();
        public override void StartDeathMod() { calls.Add("start"); }
        public override void UpdateDeathMod(float fraction) { calls.Add("update"); fractions.Add(fraction); }
        public override void EndDeathMod() { calls.Add("end"); }
        public override void EndDeathModFinished() { calls.Add("finished"); }
    }

    /// <summary>Beat clock, player, camera, death, spawn at (0,1), a floor (top y=-0.5) from x=-6 to 44, savepoints at the given x.</summary>
    MyCharacterController Scene(params float[] savepointXs)
    {
        Level.BeatMaster();
        MyCharacterController player = Level.Player(new Vector3(0f, 1f, 0f));
        Level.Camera(player.gameObject);
        Level.Death();
        levels = Level.Levels(new Vector3(0f, 1f, 0f));
        Level.Active(Level.Box("Floor", levels.transform, new Vector3(19f, -1f, 0f), new Vector3(50f, 1f, 1f), "Default"));
        // Each savepoint sits at y 1.5, and its x is the key SavepointAt uses to find it again.
        foreach (float x in savepointXs) Level.Savepoint(levels, new Vector3(x, 1.5f, 0f));
        Level.LevelsManager();
        Level.ColorSystems();
        return player;
    }

    /// <summary>
    /// The budget is maxSeconds * 60 frames, for example 480 frames for the default 8 seconds or 15
    /// frames for 0.25. The condition is checked before each frame, so a condition that is already
    /// true costs no frames.
    /// </summary>
    static void Run(Func<bool> done, float maxSeconds = 8f)
    {
        for (int i = 0; !done(); i++)
        {
            Assert.True(i < maxSeconds * 60, "condition not reached");
            EngineHost.Frame();
        }
    }

    static Savepoint SavepointAt(float x)
    {
        // Single throws when no savepoint or more than one has exactly this x, so callers must
        // pass the same float they gave Scene.
        return UnityEngine.Object.FindObjectsOfType<Savepoint>().Single(s => s.transform.position.x == x);
    }

    static bool Shown(MyCharacterController player)
    {
        // Inactive children count too; with no renderers at all, both Shown and Hidden return
        // true.
        return player.visualPlayer.GetComponentsInChildren<Renderer>(true).All(r => r.enabled);
    }

    static bool Hidden(MyCharacterController player)
    {
        return player.visualPlayer.GetComponentsInChildren<Renderer>(true).All(r => !r.enabled);
    }

    static T Mod<T>(float volume, bool mute) where T : Component
    {
        // Left inactive so the caller can set the mod's fields first and then activate it with
        // Level.Active.
        GameObject go = Level.Inactive(typeof(T).Name, null, Vector3.zero, typeof(AudioSource), typeof(T));
        go.GetComponent<AudioSource>().volume = volume;
        go.GetComponent<AudioSource>().mute = mute;
        return go.GetComponent<T>();
    }

    [Fact]
    public void KillerDeathFadesAndRespawnsAtTheLastSavepoint()
    {
        MyCharacterController player = Level.Build();
        int kills = 0;
        float killedAt = 0f, respawnedAt = 0f;
        player.Killed += () => { kills++; killedAt = Time.time; };
        player.Respawned += () => respawnedAt = Time.time;
        EngineHost.Seconds(0.6f);
        EngineHost.Hold(KeyCode.RightArrow);
        // Savepoint 10 is the first one to the right of the spawn, so reaching checkpoint 1 means
        // it has been saved.
        Run(() => Globals.levelsManager.GetCurrentCheckPoint() == 1);
        Assert.Same(SavepointAt(10f), Globals.levelsManager.GetSavepoint());
        AudioSource chime = SavepointAt(10f).GetComponentInChildren<AudioSource>();
        bool chimeAtSave = chime.isPlaying, chimeOnBeat = false;
        int beats = 0;
        // The chime state is sampled only on the first beat after saving; the test expects silence
        // at the save and sound on that beat.
        Globals.beatMaster.onBeat += i => { if (beats++ == 0) chimeOnBeat = chime.isPlaying; };
        Run(() => beats > 0);
        Assert.False(chimeAtSave);
        Assert.True(chimeOnBeat);

        Run(player.IsDead);
        Assert.InRange(player.transform.position.x, 19f, 19.6f);
        float last = -1f;
        // Each frame until the Respawned event, the death value must not drop and the player must
        // stay hidden; the loop ends with the value at 80.
        while (respawnedAt == 0f)
        {
            EngineHost.Frame();
            float value = Globals.colorChangeSystem.GetDeathValue();
            Assert.True(value >= last);
            last = value;
            Assert.True(Hidden(player));
        }
        Assert.Equal(80f, last);
        Assert.InRange(respawnedAt - killedAt, 0.47f, 0.52f);
        Assert.Equal(10f, player.transform.position.x);
        Assert.InRange(player.transform.position.y, 0f, 0.02f);
        Assert.True(player.IsDead());
        Assert.True(Hidden(player));

        // Within 15 frames, the player is alive and visible again and the death value is back to
        // 0.
        Run(() => !player.IsDead(), 0.25f);
        Assert.True(Shown(player));
        Assert.Equal(0f, Globals.colorChangeSystem.GetDeathValue());
        Assert.Equal(1, kills);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void LevelsManagerNumbersTheSpawnPointZeroAndSavepointsByX()
    {
        // The savepoints are given out of order; the IDs follow x, so -3, 10 and 30 get 1, 2 and
        // 3, and the spawn point keeps 0.
        Scene(30f, -3f, 10f);
        Assert.Equal(0, levels.GetComponentInChildren<SpawnPoint>().GetGlobalSavepointID());
        Assert.Equal(new[] { 1, 2, 3 }, new[] { -3f, 10f, 30f }.Select(x => SavepointAt(x).GetGlobalSavepointID()));
        // Before any savepoint is reached, the current savepoint is the spawn point.
        Assert.IsType<SpawnPoint>(Globals.levelsManager.GetSavepoint());
    }

    [Theory]
    [InlineData(false, 1)]
    [InlineData(true, 2)]
    public void WalkingBackIntoAnEarlierSavepointMakesItCurrentUnlessItSavesOnce(bool onlySaveOnce, int expected)
    {
        MyCharacterController player = Scene(10f, 30f);
        SavepointAt(10f).onlySaveOnce = onlySaveOnce;
        // The marker is built inactive so its savepoint and flat scale curve are set before it
        // starts.
        GameObject marker = Level.Inactive("Marker", levels.transform, new Vector3(10f, 1.5f, 0f), typeof(SavepointGfx));
        marker.GetComponent<SavepointGfx>().savepoint = SavepointAt(10f);
        marker.GetComponent<SavepointGfx>().scaleCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        Level.Active(marker);
        EngineHost.Seconds(0.6f);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(() => Globals.levelsManager.GetCurrentCheckPoint() == 1);
        EngineHost.Seconds(0.3f);
        // Once savepoint 10 is active, the marker sits raised at y 10.5 with a y scale of 5, up
        // from its resting y of 1.5.
        Assert.Equal(10.5f, marker.transform.position.y, 3);
        Assert.Equal(5f, marker.transform.localScale.y, 3);
        Run(() => Globals.levelsManager.GetCurrentCheckPoint() == 2);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Hold(KeyCode.LeftArrow);
        // Walking left from savepoint 30 to below x 8 passes back over savepoint 10.
        Run(() => player.transform.position.x < 8f);
        EngineHost.Seconds(0.3f);
        Assert.Equal(expected, Globals.levelsManager.GetCurrentCheckPoint());
        // With onlySaveOnce false, savepoint 10 becomes current again and the marker stays raised
        // at 10.5. With true, checkpoint 2 stays current and the marker drops back to 1.5.
        Assert.Equal(expected == 1 ? 10.5f : 1.5f, marker.transform.position.y, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void WithoutSpawnOnGroundThePlayerRespawnsAtTheSavepointItself()
    {
        MyCharacterController player = Scene(10f);
        SavepointAt(10f).spawnPlayerOnGround = false;
        Vector3 respawn = Vector3.zero;
        player.Respawned += () => respawn = player.transform.position;
        EngineHost.Seconds(0.6f);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(() => Globals.levelsManager.GetCurrentCheckPoint() == 1);
        // The key is released so that the respawn position is not moved by walking.
        EngineHost.Release(KeyCode.RightArrow);
        player.Kill();
        Run(() => !player.IsDead());
        // The respawn lands exactly on the savepoint's own position, 1.5 above x 10, instead of on
        // the floor. The player then falls and is grounded within half a second.
        Assert.Equal(new Vector3(10f, 1.5f, 0f), respawn);
        EngineHost.Seconds(0.5f);
        Assert.True(player.IsOnGround());
    }

    [Fact]
    public void DeathModsRunInOrderAndASecondKillIsIgnored()
    {
        MyCharacterController player = Level.Build();
        ProbeMod probe = Level.Active(new GameObject("Probe")).AddComponent<ProbeMod>();
        AudioDeathMute mute = Mod<AudioDeathMute>(1f, false);
        AudioDeathDownSample down = Mod<AudioDeathDownSample>(0.8f, true);
        // The down mod starts at volume 0.8 and muted. During death the test expects it unmuted at
        // 0.8 * 0.5 = 0.4.
        down.deathVolumeScale = 0.5f;
        down.unmuteOnDeath = true;
        GlobalAudioDeathDownSample global = Mod<GlobalAudioDeathDownSample>(1f, false);
        // The curve runs from 1 down to 0 over half a second, and the global downsample is
        // expected back at 1 by then.
        global.fadeBackCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f));
        foreach (Component c in new Component[] { mute, down, global }) Level.Active(c.gameObject);
        float killedAt = 0f, respawnedAt = 0f;
        Vector3 respawn = Vector3.zero;
        player.Killed += () => killedAt = Time.time;
        player.Respawned += () => { respawnedAt = Time.time; respawn = player.transform.position; };
        EngineHost.Seconds(0.6f);

        player.Kill();
        EngineHost.Seconds(0.25f);
        // A second Kill and a direct StartDeath during the death are both ignored. Respawn still
        // comes about 0.5 s after the first kill, at x 0 and not at (30, 5).
        player.Kill();
        Globals.death.StartDeath(new Vector3(30f, 5f, 0f));
        Assert.True(mute.GetComponent<AudioSource>().mute);
        Assert.False(down.GetComponent<AudioSource>().mute);
        Assert.Equal(0.4f, down.GetComponent<AudioSource>().volume, 3);
        // Both downsample fields read 76 during the death.
        Assert.Equal(76, down.downsample);
        Assert.Equal(76, global.downsample);

        Run(() => probe.calls.Contains("end"));
        // A StartDeath right after the end phase is ignored as well. The mute stays on, the down
        // mod is back at 0.8 and downsample 1, and the global mod is part way through its
        // fade-back.
        Globals.death.StartDeath(new Vector3(30f, 5f, 0f));
        Assert.True(mute.GetComponent<AudioSource>().mute);
        Assert.Equal(0.8f, down.GetComponent<AudioSource>().volume, 3);
        Assert.Equal(1, down.downsample);
        Assert.InRange(global.downsample, 2, 75);

        Run(() => probe.calls.Contains("finished"));
        // Only after the finished phase do the mute and down sources return to their starting mute
        // states.
        Assert.False(mute.GetComponent<AudioSource>().mute);
        Assert.True(down.GetComponent<AudioSource>().mute);
        EngineHost.Seconds(0.5f);
        Assert.Equal(1, global.downsample);

        // Collapses consecutive duplicates, so any number of updates counts as one phase.
        string[] phases = probe.calls.Where((c, i) => i == 0 || c != probe.calls[i - 1]).ToArray();
        Assert.Equal(new[] { "start", "update", "end", "finished" }, phases);
        Assert.InRange(probe.fractions.Count, 24, 26);
        Assert.Equal(1f, probe.fractions.Last());
        Assert.True(probe.fractions.Zip(probe.fractions.Skip(1), (a, b) => a < b).All(b => b));
        Assert.InRange(respawnedAt - killedAt, 0.47f, 0.52f);
        Assert.Equal(0f, respawn.x);
        Assert.InRange(respawn.y, 0f, 0.02f);
        Assert.False(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(-1, 38)]
    [InlineData(0, 38)]
    [InlineData(1, 1)]
    public void DownSampleAppliesOnlyWhileItsBeatLayerPlays(int beatLayer, int expected)
    {
        MyCharacterController player = Level.Build();
        AudioDeathDownSample down = Mod<AudioDeathDownSample>(1f, false);
        down.beatLayer = beatLayer;
        // With a scale of 0.5, the expected 38 is 76 * 0.5, where 76 is the value the order test
        // sees with the default scale.
        down.downSampleScale = 0.5f;
        Level.Active(down.gameObject);
        EngineHost.Seconds(0.6f);
        player.Kill();
        EngineHost.Frame();
        // Layers -1 and 0 give the scaled downsample, while layer 1 leaves it at 1 in this scene.
        Assert.Equal(expected, down.downsample);
    }

    [Fact]
    public void KillerKillsOnlyWhileEnabledAndAgainAfterARespawn()
    {
        MyCharacterController player = Scene();
        // The hazard trigger spans x 2 to 4 and starts disabled, so the player can walk into it
        // and stand there alive.
        GameObject box = Level.Box("Hazard", levels.transform, new Vector3(3f, 0.5f, 0f), new Vector3(2f, 2f, 1f), "Default", typeof(Killer));
        box.GetComponent<BoxCollider2D>().isTrigger = true;
        Killer killer = Level.Active(box).GetComponent<Killer>();
        killer.SetKillerEnabled(false);
        int kills = 0;
        player.Killed += () => kills++;
        EngineHost.Seconds(0.6f);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(() => player.transform.position.x >= 3f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(0.3f);
        Assert.False(player.IsDead());
        Assert.InRange(player.transform.position.x, 3f, 3.6f);

        // Enabling the killer while the player is already inside kills on the next frame.
        killer.SetKillerEnabled(true);
        EngineHost.Frame();
        Assert.True(player.IsDead());
        Run(() => !player.IsDead());
        Assert.Equal(0f, player.transform.position.x);
        EngineHost.Hold(KeyCode.RightArrow);
        Run(player.IsDead, 2f);
        // After respawning at x 0, walking right kills the player at x 1.4 to 1.7, within a
        // 2-second budget, for a total of 2 kills.
        Assert.InRange(player.transform.position.x, 1.4f, 1.7f);
        Assert.Equal(2, kills);
    }

    [Fact]
    public void SpawnPointDropsThePlayerAndHandsBackControlAfterLanding()
    {
        MyCharacterController player = Scene();
        SpawnPoint spawn = levels.GetComponentInChildren<SpawnPoint>();
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frame();
        // After one frame the player is placed at y 0.5, the spawn point's renderer is off and the
        // black screen is up.
        Assert.Equal(new Vector3(0f, 0.5f, 0f), player.transform.position);
        Assert.False(spawn.GetComponent<Renderer>().enabled);
        Assert.True(spawn.blackScreen.enabled);
        float landedAt = -1f;
        Run(() =>
        {
            if (landedAt < 0f && player.IsOnGround()) landedAt = Time.time;
            return player.transform.position.x > 0f;
        }, 1f);
        Assert.False(spawn.blackScreen.enabled);
        Assert.False(spawn.invisibleFloor.activeSelf);
        // The player lands 0.1 to 0.3 s in, but holding right moves it only from about 0.45 s,
        // when the black screen and invisible floor are gone.
        Assert.InRange(landedAt, 0.1f, 0.3f);
        Assert.InRange(Time.time, 0.45f, 0.52f);
    }

    [Fact]
    public void SpawnPointThatDoesNotSpawnKeepsControlAndShowsItselfThroughTheCamera()
    {
        MyCharacterController player = Scene();
        SpawnPoint spawn = levels.GetComponentInChildren<SpawnPoint>();
        spawn.dontSpawn = true;
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.7f);
        // With dontSpawn set, the black screen reaches x scale 35 and the camera follows the spawn
        // point. By 1.7 s the black screen is off, and the held key has not moved the player from
        // x 0.
        Assert.Equal(35f, spawn.blackScreen.transform.localScale.x);
        Assert.True(spawn.blackScreen.enabled);
        Assert.Same(spawn.gameObject, Globals.Camera.GetComponent<CameraScript>().targetObject);
        EngineHost.Seconds(1f);
        Assert.False(spawn.blackScreen.enabled);
        Assert.Equal(0f, player.transform.position.x);
    }

    [Theory]
    [InlineData(-10f, -5f, true)]
    [InlineData(5f, 10f, false)]
    public void GlitchShowsOnDeathByHowFarThePlayerIsBetweenTheMarkers(float leftX, float rightX, bool shown)
    {
        MyCharacterController player = Level.Build();
        GameObject go = Level.Inactive("Glitch", null, Vector3.zero, typeof(MeshRenderer), typeof(GlitchyDeathEffect));
        go.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        GlitchyDeathEffect glitch = go.GetComponent<GlitchyDeathEffect>();
        glitch.leftBlendPos = Level.Active(new GameObject("Left")).transform;
        glitch.leftBlendPos.position = new Vector3(leftX, 0f, 0f);
        glitch.rightBlendPos = Level.Active(new GameObject("Right")).transform;
        glitch.rightBlendPos.position = new Vector3(rightX, 0f, 0f);
        // A chance of 1 makes the outcome depend only on where the markers are. With the player at
        // 0, markers to its left show the glitch and markers to its right do not.
        glitch.maxChanceForGlitch = 1f;
        Level.Active(go);
        EngineHost.Seconds(0.6f);
        Assert.False(go.GetComponent<Renderer>().enabled);
        player.Kill();
        EngineHost.Frame();
        Assert.Equal(shown, go.GetComponent<Renderer>().enabled);
        Assert.Equal(player.transform.position.x, go.transform.position.x);
        // The colour check also runs when the glitch stays hidden; it is hidden again once the
        // player respawns.
        Assert.Contains(go.GetComponent<Renderer>().material.color, new[] { Color.red, Color.green, Color.blue });
        Run(() => !player.IsDead());
        Assert.False(go.GetComponent<Renderer>().enabled);
    }
}
