/*
 * Tests of the global beat clock and its listeners. GlobalBeatMaster raises numbered steps every
 * Step seconds, counting from 0, and BeatListener objects fire on chosen step ids and layers.
 * Scene builds the clock, player, camera and floor. Listener, Source and Sync make listener
 * objects, 10-second clips and AudioSync players, and Zone turns a listener into a trigger around
 * the player. Most tests run frames to just before a step and then just past it (3.5 then 4.5
 * steps for step 4) and compare mute, play and volume flags.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class BeatClockTests : World
{
    /// <summary>
    /// Step is 3/14, about 0.214 s, so 16 steps take about 3.43 s. Frame is the 1/60 s slack given
    /// to an event landing in the frame after it was due.
    /// </summary>
    const float Step = 3f / 14f, Frame = 1f / 60f;
    /// <summary>
    /// xUnit's test output, used to log step and music times.
    /// </summary>
    readonly ITestOutputHelper o;
    public BeatClockTests(ITestOutputHelper o) { this.o = o; }

    MyCharacterController player;

    GlobalBeatMaster Scene()
    {
        GlobalBeatMaster master = Level.BeatMaster();
        player = Level.Player(Vector3.zero);
        Level.Camera(player.gameObject);
        Level.Active(Level.Box("Floor", null, new Vector3(0f, -1f, 0f), new Vector3(20f, 1f, 1f), "Default"));
        return master;
    }

    /// <summary>
    /// beatIds are the step ids the listener fires on. The tests pass layer -1 for listeners that
    /// fire without any layer being activated.
    /// </summary>
    static GameObject Listener(string name, int beatLayer, params int[] beatIds)
    {
        GameObject go = Level.Inactive(name, null, Vector3.zero, typeof(BeatListener));
        go.GetComponent<BeatListener>().beatIds = new List<int>(beatIds);
        go.GetComponent<BeatListener>().beatLayer = beatLayer;
        return go;
    }

    static AudioSource Source(GameObject go, bool mute = false)
    {
        AudioSource s = go.AddComponent<AudioSource>();
        // A 10-second, 44.1 kHz mono clip, long enough not to end during a test.
        s.clip = AudioClip.Create(go.name, 44100 * 10, 1, 44100, false);
        // Off by default, so only the component under test starts playback.
        s.playOnAwake = false;
        s.mute = mute;
        return s;
    }

    static AudioSync Sync(string name, bool mute = false, bool play = false)
    {
        GameObject go = Level.Inactive(name, null, Vector3.zero, typeof(AudioSync));
        // With play set, the source starts as soon as Sync activates the object.
        Source(go, mute).playOnAwake = play;
        return Level.Active(go).GetComponent<AudioSync>();
    }

    [Fact]
    public void ListenerFiresOnSteps0And8InTimeWithTheMusic()
    {
        GlobalBeatMaster master = Scene();
        // Layer 0's source gives the music time that the listener's fire times are compared
        // against.
        AudioSource music = master.musicLayers[0].GetComponent<AudioSource>();
        GameObject go = Listener("Beat", -1, 0, 8);
        AudioSource hit = Source(go);
        // With AudioSync and StartSoundOnBeat on the listener, its source starts on the listener's
        // steps.
        go.AddComponent<AudioSync>();
        go.AddComponent<StartSoundOnBeat>();
        Level.Active(go);
        var fired = new List<float>();
        float drift = 0f;
        var steps = new List<int>();
        var highRes = new List<int>();
        master.onBeat += i => { steps.Add(i); o.WriteLine("step " + i + " at music time " + music.time + " (due " + i * Step + ")"); };
        master.onHighResBeat += () => highRes.Add(steps.Count);
        go.GetComponent<BeatListener>().onBeat += () => { fired.Add(music.time); drift = Mathf.Max(drift, Mathf.Abs(Globals.musicTimeSinceLevelLoad - music.time)); };
        // That is 3.408 s, past step 15 at 3.214 s but short of the step due at 3.429 s.
        EngineHost.Seconds(16 * Step - 0.02f);
        o.WriteLine("listener fired at music time " + string.Join(", ", fired) + "; steps " + string.Join(",", steps));
        int[] all = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
        Assert.Equal(all, steps);
        // Each entry is the step count at the moment a high-res beat fires, so 0..15 means the
        // k-th high-res beat comes after exactly k steps.
        Assert.Equal(all, highRes);
        Assert.Equal(2, fired.Count);
        Assert.InRange(fired[0], 0f, Frame + 1e-4f);
        // Step 8 is due at 8 * 3/14, about 1.714 s of music time, and is allowed one frame late.
        Assert.InRange(fired[1], 8 * Step, 8 * Step + Frame + 1e-4f);
        // The global music clock stays within 1e-4 s of layer 0's playback time.
        Assert.True(drift < 1e-4f);
        Assert.True(hit.isPlaying);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ResetGlobalBeatRestartsStepsListenersAndClipSwitcher()
    {
        GlobalBeatMaster master = Scene();
        GameObject go = Listener("Beat", -1, 0, 4);
        // Three one-sample clips; GetCurrentClip follows the listener's steps 0 and 4.
        BeatAudioClipSwitcher switcher = go.AddComponent<BeatAudioClipSwitcher>();
        switcher.clips = new List<AudioClip> { AudioClip.Create("a", 1, 1, 44100, false), AudioClip.Create("b", 1, 1, 44100, false), AudioClip.Create("c", 1, 1, 44100, false) };
        switcher.beatListener = go.GetComponent<BeatListener>();
        Level.Active(go);
        int resets = 0;
        var beats = new List<KeyValuePair<int, float>>();
        master.onBeatReset += () => resets++;
        master.onBeat += i => beats.Add(new KeyValuePair<int, float>(i, Globals.musicTimeSinceLevelLoad));
        // 6.5 steps pass steps 0 to 6. The listener has fired at 0 and 4, which leaves clip b.
        EngineHost.Seconds(6.5f * Step);
        Assert.Equal("b", switcher.GetCurrentClip().name);
        float t = Globals.musicTimeSinceLevelLoad;
        beats.Clear();
        master.ResetGlobalBeat();
        Assert.Equal(1, resets);
        // The reset returns the switcher to a at once, not on the next step.
        Assert.Equal("a", switcher.GetCurrentClip().name);
        EngineHost.Frame();
        // Step 0 after the reset keeps a.
        Assert.Equal("a", switcher.GetCurrentClip().name);
        EngineHost.Seconds(4 * Step);
        // One frame plus 4 steps reaches step 4 of the new count, which brings b back.
        Assert.Equal("b", switcher.GetCurrentClip().name);
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, beats.ConvertAll(b => b.Key));
        // The k-th step after the reset comes within one frame after k * Step from the reset's
        // music time.
        for (int k = 0; k < beats.Count; k++) Assert.InRange(beats[k].Value - t, k * Step, k * Step + Frame + 1e-4f);
    }

    [Fact]
    public void ListenerOnALayerWaitsUntilTheLayerIsActivated()
    {
        GlobalBeatMaster master = Scene();
        BeatListener listener = Level.Active(Listener("Beat", 1, 0)).GetComponent<BeatListener>();
        GameObject off = Listener("Off", -1, 0);
        // Starts switched off until ActivateListener is called.
        off.GetComponent<BeatListener>().startActive = false;
        BeatListener inactive = Level.Active(off).GetComponent<BeatListener>();
        int fired = 0, layerSet = -1, offFired = 0;
        listener.onBeat += () => fired++;
        inactive.onBeat += () => offFired++;
        master.newLayerSet += n => layerSet = n;
        // Neither listener fires during 17 steps: one waits for layer 1, the other for activation.
        EngineHost.Seconds(17 * Step);
        Assert.Equal(0, fired);
        Assert.Equal(0, offFired);
        inactive.ActivateListener();
        Assert.False(master.GetBeatLayer(1));
        master.ActivateBeatLayer(1);
        Assert.Equal(1, layerSet);
        Assert.Equal(1, master.GetCurrentBeatLayer());
        // Activating layer 1 leaves layer 0 active too.
        Assert.True(master.GetBeatLayer(0) && master.GetBeatLayer(1));
        EngineHost.Seconds(16 * Step);
        // 16 more steps hold one step with id 0, so each listener fires once.
        Assert.Equal(1, fired);
        Assert.Equal(1, offFired);
    }

    [Fact]
    public void LayerSwitchStopsTheOtherLayerAndTheClockFollowsTheNewOne()
    {
        GlobalBeatMaster master = Scene();
        GameObject layer1 = Level.MusicLayer(master.transform, 1, 300f);
        // Half pitch makes layer 1's music run at half the real time.
        layer1.GetComponent<AudioSync>().overrideStartPitch = 0.5f;
        master.musicLayers.Add(layer1);
        // Layer 0 is set to stop when another layer becomes current.
        master.musicLayers[0].GetComponent<AudioSyncLayer>().stopOnDifferentLayer = true;
        AudioSource music0 = master.musicLayers[0].GetComponent<AudioSource>(), music1 = layer1.GetComponent<AudioSource>();
        // After one second only layer 0 is playing.
        EngineHost.Seconds(1f);
        Assert.True(music0.isPlaying);
        Assert.False(music1.isPlaying);
        // The layer is activated and started, then the clock is reset to run from it.
        master.ActivateBeatLayer(1);
        layer1.GetComponent<AudioSyncLayer>().Play();
        master.ResetGlobalBeat();
        Assert.False(music0.isPlaying);
        Assert.Same(layer1, master.GetActiveMusicLayer());
        float t = Globals.musicTimeSinceLevelLoad;
        int beats = 0;
        master.onBeat += i => beats++;
        EngineHost.Seconds(2f);
        o.WriteLine("after the switch: 2 s of frames, music time " + (Globals.musicTimeSinceLevelLoad - t) + ", layer 1 time " + music1.time + ", steps " + beats);
        Assert.Equal(0.5f, music1.pitch);
        // After the switch, the global music time matches layer 1's playback time.
        Assert.Equal(music1.time, Globals.musicTimeSinceLevelLoad - t, 4);
        // Two seconds of frames at pitch 0.5 give one second of music.
        Assert.Equal(1f, music1.time, 2);
        // Steps fall at 0, 0.214, 0.429, 0.643 and 0.857 s of music; the next, at 1.071 s, is not
        // reached, so the count is 5.
        Assert.Equal(5, beats);
    }

    [Fact]
    public void AudioSyncFadesInOnPlayOutOnMuteAndMutesAtOnceWithoutFadeTime()
    {
        Scene();
        GameObject go = Level.Inactive("Sound", null, Vector3.zero, typeof(AudioSync));
        // Two sources at different volumes show that each fades toward its own volume.
        AudioSource a = Source(go), b = Source(go);
        a.volume = 0.8f;
        b.volume = 0.4f;
        AudioSync sync = go.GetComponent<AudioSync>();
        sync.fadeInTime = 1f;
        sync.fadeOutTime = 0.5f;
        Level.Active(go);
        EngineHost.Frame();
        sync.Play();
        Assert.True(a.isPlaying && b.isPlaying);
        // Play starts the fade from zero.
        Assert.Equal(0f, a.volume);
        EngineHost.Frames(30);
        // 30 frames are 0.5 s of the 1 s fade-in, so each source is at half its volume: 0.4 of 0.8
        // and 0.2 of 0.4.
        Assert.Equal(0.4f, a.volume, 3);
        Assert.Equal(0.2f, b.volume, 3);
        EngineHost.Frames(30);
        Assert.Equal(0.8f, a.volume, 3);
        Assert.False(sync.IsFadingOrFadedOut());
        sync.Mute();
        EngineHost.Frames(15);
        // 15 frames are half of the 0.5 s fade-out, which takes a from 0.8 to 0.4.
        Assert.Equal(0.4f, a.volume, 3);
        EngineHost.Frames(15);
        Assert.Equal(0f, b.volume);
        // A faded mute leaves the mute flag off and the sources playing, with only the volume at
        // zero.
        Assert.True(sync.IsFadingOrFadedOut() && !a.mute && a.isPlaying);
        sync.UnMute();
        EngineHost.Frames(60);
        // UnMute fades back in over the same second.
        Assert.Equal(0.4f, b.volume, 3);
        sync.fadeOutTime = 0f;
        // With no fade-out time, Mute sets the sources' mute flags at once.
        sync.Mute();
        Assert.True(a.mute && b.mute);
        sync.Stop();
        Assert.False(a.isPlaying || b.isPlaying);
    }

    [Fact]
    public void BeatDrivenMuteComponentsActOnTheirBeat()
    {
        Scene();
        GameObject initial = Listener("Initial", -1, 4);
        InitialMuteSystem ims = initial.AddComponent<InitialMuteSystem>();
        // InitialMuteSystem gets three bare sources that it mutes and unmutes on step 4.
        ims.bassTrigger = Source(new GameObject("Bass"));
        ims._1Layer = Source(new GameObject("Layer1"));
        ims._1LayerNoGravity = Source(new GameObject("NoGravity"));
        Level.Active(initial);
        GameObject unmute = Listener("UnMute", -1, 4);
        AudioSource unmuted = Source(unmute, true);
        unmute.AddComponent<UnMuteOnBeat>();
        Level.Active(unmute);
        GameObject mute = Listener("Mute", -1, 4);
        AudioSource muted = Source(mute);
        mute.AddComponent<MuteSoundOnBeat>();
        Level.Active(mute);
        // The source starts muted.
        AudioSync viaSync = Sync("ViaSync", true);
        // Driven by another object's listener, this MuteSoundOnBeat unmutes through its AudioSync
        // rather than muting.
        MuteSoundOnBeat msb = viaSync.gameObject.AddComponent<MuteSoundOnBeat>();
        msb.targetListener = mute.GetComponent<BeatListener>();
        msb.useAudioSync = msb.unmuteInstead = true;
        msb.audioSync = viaSync;
        GameObject disable = Listener("Disable", -1, 4);
        GameObject target = new GameObject("Target");
        disable.AddComponent<OnBeatDisable>().gameObjectToDisable = target;
        Level.Active(disable);
        GameObject start = Listener("Start", -1, 4);
        AudioSource started = Source(start, true);
        start.AddComponent<AudioSync>();
        // The source starts muted, and unMuteOnPlay clears that when step 4 starts it.
        start.AddComponent<StartSoundOnBeat>().unMuteOnPlay = true;
        Level.Active(start);
        GameObject fsm = Listener("Fsm", -1, 4);
        // The FSM components are checked only by the absence of errors.
        fsm.AddComponent<BeatListenerFSM>().beatIds = new List<int> { 4 };
        fsm.AddComponent<GlobalBeatFSMEvents>();
        Level.Active(fsm);
        // 3.5 steps is about 0.75 s, before step 4 at about 0.857 s.
        EngineHost.Seconds(3.5f * Step);
        Assert.True(ims.bassTrigger.mute && ims._1Layer.mute && !ims._1LayerNoGravity.mute);
        Assert.True(unmuted.mute && !muted.mute && viaSync.GetAudioSource().mute && target.activeSelf && !started.isPlaying);
        // 4.5 steps is past step 4, so every component has acted once.
        EngineHost.Seconds(Step);
        Assert.True(!ims.bassTrigger.mute && !ims._1Layer.mute && ims._1LayerNoGravity.mute);
        Assert.True(!unmuted.mute && muted.mute && !viaSync.GetAudioSource().mute && !target.activeSelf);
        Assert.True(started.isPlaying && !started.mute);
        Assert.Empty(EngineHost.Errors);
    }

    static GameObject Zone(string name, params System.Type[] types)
    {
        GameObject go = Listener(name, -1, 4);
        // A 4 by 4 box centred on the origin, where Scene puts the player, so the player is inside
        // each zone from the start.
        go.transform.localScale = new Vector3(4f, 4f, 1f);
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        foreach (System.Type t in types) go.AddComponent(t);
        return go;
    }

    [Fact]
    public void PlayerZonesMuteUnmuteAndStopOnEntryBeatsAndDeath()
    {
        Scene();
        // Plays from activation; the zone below mutes it when the player is found inside.
        AudioSync once = Sync("Once", false, true);
        GameObject z = Zone("TriggerSync", typeof(TriggerAudioSync));
        z.GetComponent<TriggerAudioSync>().mute = true;
        z.GetComponent<TriggerAudioSync>().sync = once;
        Level.Active(z);
        StopBeat3D stop = Zone("Stop3D", typeof(StopBeat3D)).GetComponent<StopBeat3D>();
        stop.layer1Variation = Sync("Variation", false, true);
        stop.beat3D = Sync("Beat3D", false, true);
        stop.layer1Lasers = Sync("Lasers", false, true);
        Level.Active(stop.gameObject);
        Enable4on4Trigger e44 = Zone("4on4", typeof(Enable4on4Trigger)).GetComponent<Enable4on4Trigger>();
        // beat1 is the zone's own step-4 listener, and beat2 fires on step 8.
        e44.beat1 = e44.GetComponent<BeatListener>();
        e44.beat2 = Level.Active(Listener("Beat2", -1, 8)).GetComponent<BeatListener>();
        e44.layer1 = Sync("L1");
        e44.beatKey = Sync("Key", true);
        e44.beat3D = Sync("3D", true);
        e44.fadeInBeatSound = Sync("FadeIn", false, true);
        Level.Active(e44.gameObject);
        AudioLevel1CLimaxEnabler climax = Zone("Climax", typeof(AudioLevel1CLimaxEnabler)).GetComponent<AudioLevel1CLimaxEnabler>();
        climax.climaxSound = Sync("ClimaxSound", true);
        Level.Active(climax.gameObject);
        NearScalerKeyMuteTrigger near = Zone("Near", typeof(NearScalerKeyMuteTrigger)).GetComponent<NearScalerKeyMuteTrigger>();
        near.audioToMute = Source(new GameObject("NearSound"));
        Level.Active(near.gameObject);
        MuteBeatInBallsSection balls = Zone("Balls", typeof(MuteBeatInBallsSection)).GetComponent<MuteBeatInBallsSection>();
        balls.beatToMute = Source(new GameObject("BallsBeat"));
        balls.beatToUNMute = Source(new GameObject("BallsOther"), true);
        Level.Active(balls.gameObject);
        ScaleBeatBlockSoundBox box = Zone("SoundBox", typeof(ScaleBeatBlockSoundBox)).GetComponent<ScaleBeatBlockSoundBox>();
        box.muteBeat = box.GetComponent<BeatListener>();
        box.unmuteBeat = e44.beat2;
        box.audioToMute = new List<AudioSource> { Source(new GameObject("BoxMute")) };
        box.audioToUnmute = new List<AudioSource> { Source(new GameObject("BoxUnmute"), true) };
        Level.Active(box.gameObject);
        // Entry effects show before step 4, while the effects tied to step 4 have not happened
        // yet.
        EngineHost.Seconds(3.5f * Step);
        Assert.True(once.GetAudioSource().mute && !stop.beat3D.GetAudioSource().isPlaying && !stop.layer1Lasers.GetAudioSource().isPlaying);
        Assert.True(climax.climaxSound.GetAudioSource().mute && !near.audioToMute.mute && !balls.beatToMute.mute && !box.audioToMute[0].mute);
        EngineHost.Seconds(Step);
        // At step 4 the 4on4 trigger mutes layer 1, unmutes the key and 3D beats, and starts the
        // fade-in sound.
        Assert.True(e44.layer1.GetAudioSource().mute && !e44.beatKey.GetAudioSource().mute && !e44.beat3D.GetAudioSource().mute);
        Assert.True(!climax.climaxSound.GetAudioSource().mute && near.audioToMute.mute);
        Assert.True(balls.beatToMute.mute && !balls.beatToUNMute.mute && box.audioToMute[0].mute && !box.audioToUnmute[0].mute);
        Assert.True(e44.fadeInBeatSound.GetAudioSource().isPlaying);
        // 8.5 steps is past step 8, where beat2 stops the fade-in sound and makes the sound box
        // swap its mute and unmute lists back.
        EngineHost.Seconds(4 * Step);
        Assert.False(e44.fadeInBeatSound.GetAudioSource().isPlaying);
        Assert.True(!box.audioToMute[0].mute && box.audioToUnmute[0].mute);
        // A death and respawn undo the balls section's swap.
        player.Kill();
        player.RespawnPlayerCharacter(Vector3.zero, false);
        Assert.True(!balls.beatToMute.mute && balls.beatToUNMute.mute);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void KeyCollectMutesAndRespawnUnmutesUnlessTheKeyIsHeld()
    {
        Scene();
        GameObject key = Level.Inactive("Key", null, Vector3.zero, typeof(GateKey));
        GateKey k = key.GetComponent<GateKey>();
        // One Gfx child serves as every graphics node of the key.
        k.gfxNode = k.gfxColorNode = k.gfxRotationNode = k.saveRotationNode = Level.Active(Level.Inactive("Gfx", key.transform, Vector3.zero));
        k.collectedLoopSound = new GameObject("Loop");
        // Only attaches a source to the loop object; the return value is not needed.
        Source(k.collectedLoopSound);
        k.pickUpSound = k.pickUpSoundMirror = Source(new GameObject("PickUp"));
        var controls = new List<ControlAudioSyncOnKeyCollect>();
        // Two controls that differ only in dontUnmuteIfKey.
        foreach (bool keepIfKey in new[] { false, true })
        {
            GameObject go = Level.Inactive("Control", null, Vector3.zero, typeof(ControlAudioSyncOnKeyCollect));
            ControlAudioSyncOnKeyCollect c = go.GetComponent<ControlAudioSyncOnKeyCollect>();
            c.audioSync = Sync("KeySound" + keepIfKey, false, true);
            c.key = k;
            c.muteOnCollect = c.unmuteOnRespawn = true;
            c.dontUnmuteIfKey = keepIfKey;
            controls.Add(Level.Active(go).GetComponent<ControlAudioSyncOnKeyCollect>());
        }
        // The key is at the player's position, so it is collected once it starts.
        Level.Active(key);
        EngineHost.Seconds(1.5f);
        Assert.True(player.HasKey());
        Assert.True(controls.TrueForAll(c => c.audioSync.GetAudioSource().mute));
        // A save point passed to the key keeps it held through the respawn below.
        k.SavePointActivated(Level.Inactive("Save", null, Vector3.zero, typeof(Savepoint)).GetComponent<Savepoint>());
        player.Kill();
        player.RespawnPlayerCharacter(Vector3.zero, false);
        Assert.True(player.HasKey());
        // On respawn, the plain control unmutes, while the one set not to unmute while the key is
        // held stays muted.
        Assert.False(controls[0].audioSync.GetAudioSource().mute);
        Assert.True(controls[1].audioSync.GetAudioSource().mute);
        Assert.Empty(EngineHost.Errors);
    }
}
