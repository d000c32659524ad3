/*
 * Checks beat-driven float mechanics, in which the player rises to the ceiling and drops back to
 * the floor as listened beats arrive. The mechanics covered are float zones and blocks, a global
 * float zone tied to a key, jump blocks and pads, and a music double jump. Scene puts the player
 * between a floor and a ceiling. Listener and Beats create BeatListeners with chosen step IDs, and
 * Sync makes AudioSync objects with a one-second silent clip. ToStep runs time to just past a
 * given step, so assertions line up with beats. FloorY and CeilingY are the player heights
 * expected when resting on either surface.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class FloatZoneTests : World
{
    /// <summary>
    /// 60 / 140 is 0.4286 s, and halving it gives 0.2143 s per step; step 8, for example, falls at
    /// about 1.714 s.
    /// </summary>
    const float Step = 60f / 140f / 2f;
    // Standing on the floor (top -0.5) and touching the ceiling (bottom 5.5).
    const float FloorY = 0.0125f, CeilingY = 4.9875f;
    MyCharacterController player;
    /// <summary>
    /// Levels root created by Scene and used as the parent by Obj and the box builders.
    /// </summary>
    Transform level;

    // Beat clock, camera and the player spawned at x between a floor (top y = -0.5) and a ceiling (bottom y = 5.5);
    // solid3D makes the player's 3D box collide with the 3D blocks.
    void Scene(float x = 0f, bool solid3D = false)
    {
        Level.BeatMaster();
        Level.ColorSystems();
        player = Level.Player(new Vector3(x, FloorY, 0f));
        // The first child's 3D box is a trigger unless solid3D is set; only the float block test
        // sets it.
        player.transform.GetChild(0).GetComponent<BoxCollider>().isTrigger = !solid3D;
        Level.Camera(player.gameObject).transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        level = Level.Levels(new Vector3(x, 0.5f, 0f)).transform;
        Level.Active(Level.Box("Floor", level, new Vector3(0f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.Active(Level.Box("Ceiling", level, new Vector3(0f, 6f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.LevelsManager();
    }

    GameObject Obj(string name, Vector3 pos, params Type[] types)
    {
        GameObject go = Level.Inactive(name, level, pos, types);
        // Only objects that have a renderer get the block material.
        if (go.GetComponent<Renderer>()) go.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        return go;
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        BeatListener l = go.GetComponent<BeatListener>() ?? go.AddComponent<BeatListener>();
        // Replaces any earlier ID list; with no ids, the listener has an empty list.
        l.beatIds = new List<int>(ids);
        return l;
    }

    BeatListener Listener(params int[] ids)
    {
        // An empty call stands in where a test wants that beat never to arrive.
        return Beats(Level.Active(Obj("Beat", Vector3.zero)), ids);
    }

    AudioSync Sync(string name)
    {
        GameObject go = Obj(name, Vector3.zero, typeof(AudioSource), typeof(AudioSync));
        // 44100 samples at 44100 Hz make a one-second mono clip.
        go.GetComponent<AudioSource>().clip = AudioClip.Create(name, 44100, 1, 44100, false);
        go.GetComponent<AudioSource>().playOnAwake = false;
        return Level.Active(go).GetComponent<AudioSync>();
    }

    // Runs until just after global step n.
    static void ToStep(float n)
    {
        // Subtracting Time.time makes n an absolute step from the start. ToStep(8), for example,
        // runs until 8 * 0.2143 + 0.06 = 1.774 s.
        EngineHost.Seconds(n * Step + 0.06f - Time.time);
    }

    [Fact]
    public void FloatZoneFloatsThePlayerInsideUpToTheCeilingUntilItsBeatTurnsItOff()
    {
        Scene();
        // Spans y -0.5 to 5.5, floor to ceiling, around the player; it floats the player from the
        // start, before its beat.
        GameObject go = Level.Box("FloatZone", level, new Vector3(0f, 2.5f, 0f), new Vector3(4f, 6f, 1f), "Default", typeof(BeatListener), typeof(FloatZone));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        Beats(go, 8);
        FloatZone zone = go.GetComponent<FloatZone>();
        zone.floatZoneBorder = Level.Active(Obj("Border", Vector3.zero, typeof(MeshRenderer))).GetComponent<Renderer>();
        Level.Active(go);
        EngineHost.Seconds(1.5f);
        Assert.True(player.FloatZoneIsActive());
        Assert.True(player.IsTouchingCeiling());
        Assert.Equal(CeilingY, player.transform.position.y, 2);
        Assert.False(zone.floatZoneBorder.enabled);
        ToStep(8);
        // On step 8 the zone, its renderer and the float end together, while the border renderer
        // turns on.
        Assert.False(zone.IsActive());
        Assert.False(go.GetComponent<Renderer>().enabled);
        Assert.True(zone.floatZoneBorder.enabled);
        EngineHost.Seconds(0.6f);
        Assert.True(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void StopFloatZoneTriggerTurnsTheZoneOffOnItsBeatOnceEnteredThenSwitchesTheMusic()
    {
        Scene();
        GameObject go = Level.Box("FloatZone", level, new Vector3(0f, 2.5f, 0f), new Vector3(4f, 6f, 1f), "Default", typeof(FloatZone));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        FloatZone zone = Level.Active(go).GetComponent<FloatZone>();
        // Two AudioSources, split below into the close-walls and end sounds.
        GameObject stop = Level.Box("Stop", level, new Vector3(0f, 2.5f, 0f), new Vector3(1f, 6f, 1f), "Default", typeof(AudioSource), typeof(AudioSource), typeof(StopFloatZoneTrigger));
        stop.GetComponent<BoxCollider2D>().isTrigger = true;
        StopFloatZoneTrigger trigger = stop.GetComponent<StopFloatZoneTrigger>();
        trigger.floatZone = zone;
        trigger.beat1 = Listener(8);
        trigger.beat2 = Listener(4, 12);
        trigger.closeWallsSound = stop.GetComponents<AudioSource>()[0];
        trigger.endSound = stop.GetComponents<AudioSource>()[1];
        trigger.endSoundReverseLayer = Level.MusicLayer(level, 5, 10f).GetComponent<AudioSyncLayer>();
        trigger.musicLayerMenu = Level.MusicLayer(level, 6, 10f).GetComponent<AudioSyncLayer>();
        trigger.musicLayer4 = Level.MusicLayer(level, 4, 10f).GetComponent<AudioSyncLayer>();
        trigger.musicLayer4.GetComponent<AudioSource>().Play();
        // Both sounds share a ten-second clip (441000 samples), so the end sound is still playing
        // at step 12.
        trigger.endSound.clip = trigger.closeWallsSound.clip = AudioClip.Create("end", 441000, 1, 44100, false);
        trigger.endSound.Play();
        Level.Active(stop);
        EngineHost.Seconds(8 * Step - 0.05f);
        Assert.True(trigger.endSound.isPlaying);
        Assert.True(zone.IsActive());
        Assert.Equal(CeilingY, player.transform.position.y, 2);
        ToStep(8);
        // beat1's step 8 turns the zone off.
        Assert.False(zone.IsActive());
        EngineHost.Seconds(0.6f);
        Assert.True(player.IsOnGround());
        ToStep(12);
        // beat2's step 12 switches the sounds: close-walls starts, the end sound stops, the menu
        // layer plays and layer 4 stops.
        Assert.True(trigger.closeWallsSound.isPlaying);
        Assert.False(trigger.endSound.isPlaying);
        Assert.True(trigger.musicLayerMenu.GetComponent<AudioSource>().isPlaying);
        Assert.False(trigger.musicLayer4.GetComponent<AudioSource>().isPlaying);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void FloatBlockFloatsThePlayerStandingOnItOnOneBeatAndDropsItOnTheNext()
    {
        Scene(0f, true);
        // Placed in the floor under the player; solid3D lets the player's 3D box rest on the
        // block's 3D collider.
        GameObject go = Level.Box("FloatBlock", level, new Vector3(0f, -1f, 0f), Vector3.one, "Default", typeof(BoxCollider), typeof(BeatListener), typeof(FloatBlock));
        Beats(go, 4, 10);
        Level.Active(go);
        ToStep(4);
        Assert.True(player.FloatZoneIsActive());
        EngineHost.Seconds(1f);
        Assert.Equal(CeilingY, player.transform.position.y, 2);
        ToStep(10);
        Assert.False(player.FloatZoneIsActive());
        EngineHost.Seconds(0.6f);
        Assert.Equal(FloorY, player.transform.position.y, 2);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Seconds(0.5f);
        EngineHost.Release(KeyCode.LeftArrow);
        // After walking off the block, the float stays off through step 20.
        ToStep(20);
        Assert.False(player.FloatZoneIsActive());
        Assert.Empty(EngineHost.Errors);
    }

    // A key idling in place (GlobalFloatZone swings its float offset).
    GateKey Key()
    {
        GameObject go = Obj("Key", new Vector3(20f, 3f, 0f), typeof(GateKey));
        GateKey key = go.GetComponent<GateKey>();
        key.disableIdleMove = true;
        key.gfxRotationNode = Level.Active(Level.Inactive("Rotation", go.transform, go.transform.position));
        key.gfxColorNode = Level.Active(Level.Inactive("Color", go.transform, go.transform.position, typeof(MeshRenderer)));
        key.gfxColorNode.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        key.collectedLoopSound = Sync("Loop").gameObject;
        return Level.Active(go).GetComponent<GateKey>();
    }

    [Fact]
    public void GlobalFloatZoneFloatsThePlayerBetweenItsOnAndOffBeatsUntilTheKeyIsUsed()
    {
        Scene();
        GameObject go = Obj("GlobalFloatZone", Vector3.zero, typeof(GlobalFloatZone));
        GlobalFloatZone zone = go.GetComponent<GlobalFloatZone>();
        zone.onBeat = Listener(4);
        zone.offBeat = Listener(12);
        zone.soonOffBeat = Listener(10);
        zone.terminateBeat = Listener();
        zone.key = Key();
        Level.Active(go);
        ToStep(4);
        Assert.True(zone.IsActive());
        Assert.True(player.FloatZoneIsActive());
        EngineHost.Seconds(1.5f);
        Assert.Equal(CeilingY, player.transform.position.y, 2);
        // The key's float offset swings to -0.6 while the zone is on, even though its own idle
        // move is disabled.
        Assert.Equal(-0.6f, zone.key.floatOffset.y, 2);
        ToStep(12);
        Assert.False(player.FloatZoneIsActive());
        EngineHost.Seconds(0.7f);
        Assert.Equal(FloorY, player.transform.position.y, 2);
        zone.key.UseKey(Level.Active(Obj("KeyHole", new Vector3(20f, 20f, 0f))));
        ToStep(21);
        // After UseKey, the zone is still off at step 21 and the player stays on the floor.
        Assert.False(zone.IsActive());
        Assert.Equal(FloorY, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void GlobalFloatZoneTurnsItselfOffWhenNoOffBeatComes()
    {
        Scene();
        GameObject go = Obj("GlobalFloatZone", Vector3.zero, typeof(GlobalFloatZone));
        GlobalFloatZone zone = go.GetComponent<GlobalFloatZone>();
        zone.onBeat = Listener(4);
        // The three beats share one empty listener, so only the on beat ever arrives.
        zone.offBeat = zone.soonOffBeat = zone.terminateBeat = Listener();
        zone.key = Key();
        Level.Active(go);
        ToStep(4);
        EngineHost.Seconds(2.3f);
        Assert.True(zone.IsActive());
        EngineHost.Seconds(0.1f);
        // It switches off on its own between 2.3 and 2.4 s after ToStep(4), whose end is about
        // 0.917 s into the run.
        Assert.False(zone.IsActive());
        Assert.False(player.FloatZoneIsActive());
        Assert.Empty(EngineHost.Errors);
    }

    JumpBlock Pad(float y, GlobalFloatZoneFromPad zone, params int[] beats)
    {
        GameObject go = Level.Box("JumpBlock", level, new Vector3(0f, y, 0f), Vector3.one, "Default", typeof(BeatListener), typeof(JumpBlock));
        Beats(go, beats).GetComponent<JumpBlock>().floatZonePad = zone;
        // A pad above the origin pushes down and one below pushes up, so pads at -1 and 6 face
        // each other.
        go.GetComponent<JumpBlock>().jumpDir = new Vector2(0f, y > 0f ? -1f : 1f);
        return Level.Active(go).GetComponent<JumpBlock>();
    }

    [Fact]
    public void JumpBlocksWithAGlobalFloatZoneFromPadFlipThePlayerToTheCeilingAndBack()
    {
        Scene();
        GameObject go = Obj("FloatFromPad", Vector3.zero, typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(GlobalFloatZoneFromPad));
        GlobalFloatZoneFromPad zone = go.GetComponent<GlobalFloatZoneFromPad>();
        zone.beatUp = go.GetComponents<AudioSource>()[0];
        zone.beatDown = go.GetComponents<AudioSource>()[1];
        zone.clap = go.GetComponents<AudioSource>()[2];
        zone.airborne = Sync("Airborne");
        zone.modnetDown = Sync("ModnetDown");
        zone.gravityUp = Sync("GravityUp");
        zone.gravityDown = Sync("GravityDown");
        Pad(-1f, zone, 4, 5, 6);
        // The ceiling pad listens to steps 10 to 12 and is also the zone's final jump.
        zone.finalJump = Pad(6f, zone, 10, 11, 12);
        Level.Active(go);
        ToStep(6);
        Assert.True(zone.IsON());
        Assert.True(player.FloatZoneIsActive());
        // At step 6 the floor pad's beats have turned the zone on. The down-side beat and gravity
        // sources are muted and gravityUp is not.
        Assert.True(zone.beatDown.mute);
        Assert.True(zone.gravityDown.GetAudioSource().mute);
        Assert.False(zone.gravityUp.GetAudioSource().mute);
        EngineHost.Seconds(1f);
        Assert.Equal(CeilingY, player.transform.position.y, 2);
        Assert.True(zone.airborne.GetAudioSource().mute);
        ToStep(12);
        Assert.False(zone.IsON());
        Assert.False(player.FloatZoneIsActive());
        // At step 12 the mutes swap to the down side and the player falls back to the floor.
        Assert.True(zone.beatUp.mute);
        Assert.False(zone.beatDown.mute);
        Assert.False(zone.gravityDown.GetAudioSource().mute);
        EngineHost.Seconds(0.6f);
        Assert.Equal(FloorY, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(true, 4.2f)]
    [InlineData(false, 2.4f)]
    public void JumpPadThatIsOnRaisesTheJumpOfThePlayerInside(bool on, float height)
    {
        Scene();
        GameObject go = Obj("JumpPad", Vector3.zero, typeof(MeshRenderer), typeof(JumpPad));
        // A 3D trigger box, created as a trigger before activation.
        go.AddComponent<BoxCollider>().isTrigger = true;
        go.GetComponent<JumpPad>().startOn = on;
        go.GetComponent<JumpPad>().triggeredGfx = Obj("Triggered", Vector3.zero);
        go.GetComponent<JumpPad>().turnedOnGfx = Level.Active(Obj("TurnedOn", Vector3.zero));
        Level.Active(go);
        EngineHost.Seconds(0.6f);
        Assert.Equal(on, go.GetComponent<JumpPad>().triggeredGfx.activeSelf);
        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frame();
        EngineHost.Release(KeyCode.Space);
        float top = 0f;
        // Records the peak height above FloorY over 40 frames after a one-frame tap of Space; it
        // is 4.2 with the pad on and 2.4 with it off, to one decimal.
        for (int i = 0; i < 40; i++, EngineHost.Frame()) top = Mathf.Max(top, player.transform.position.y - FloorY);
        Assert.Equal(height, top, 1);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void MusicDoubleJumpBoostsThePlayerUpOnItsBeat()
    {
        Scene();
        GameObject go = Obj("MusicDoubleJump", Vector3.zero, typeof(MusicDoubleJump));
        MusicDoubleJump jump = go.GetComponent<MusicDoubleJump>();
        jump.preJumpBeat = Listener(4);
        jump.jumpBeat = Listener(6);
        jump.preJumpSound = Sync("PreJump");
        jump.jumpSound = Sync("Jump");
        Level.Active(go);
        ToStep(4);
        Assert.True(jump.preJumpSound.GetAudioSource().isPlaying);
        Assert.False(jump.jumpSound.GetAudioSource().isPlaying);
        // Stops 0.02 s before step 6, about 1.266 s, so the 30 sampled frames include the jump
        // beat.
        EngineHost.Seconds(6 * Step - 0.02f - Time.time);
        float top = 0f;
        for (int i = 0; i < 30; i++, EngineHost.Frame()) top = Mathf.Max(top, player.transform.position.y - FloorY);
        Assert.True(jump.jumpSound.GetAudioSource().isPlaying);
        // The beat lifts the standing player about 0.25 above FloorY.
        Assert.Equal(0.25f, top, 1);
        Assert.Empty(EngineHost.Errors);
    }
}
