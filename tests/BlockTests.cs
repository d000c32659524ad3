/*
 * Exercises the game's beat-driven level pieces (blocks, movers, lasers, teleporters, audio blends
 * and more) by building small scenes in code and running simulated time. Each test first calls
 * Scene to create the beat clock, player, camera and floor. It then builds its pieces with helpers
 * such as Obj, Level.Box or Laser, which leave objects inactive so their fields can be set before
 * Level.Active wakes them. Time moves only through EngineHost: Seconds runs for a relative span,
 * while ToStep turns a global step number into an absolute time so that asserts land just after a
 * given beat. Pieces learn their beats from BeatListener ids set with Beats, and most tests end by
 * asserting that EngineHost recorded no errors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit tests that share the player and level root set by Scene; each test builds its own scene
/// and then drives it frame by frame through EngineHost.
/// </summary>
public class BlockTests : World
{
    /// <summary>
    /// One global step is 60 / 140 / 2 ≈ 0.2143 s. ToStep and the tests' "n * Step" expressions
    /// turn step numbers into seconds: step 4 ≈ 0.857 s, step 8 ≈ 1.714 s, step 14 = 3.0 s.
    /// </summary>
    const float Step = 60f / 140f / 2f;
    /// <summary>
    /// Set by Scene; the tests read the player's position, velocity, ground contact and death state
    /// from it.
    /// </summary>
    MyCharacterController player;
    /// <summary>
    /// Root that Obj and the other helpers parent their pieces under; set by Scene.
    /// </summary>
    Transform level;

    // Beat clock, colour systems, camera, and the player spawned at x on a floor whose top is y = -0.5
    // (control is back after about 0.47 s); solid3D makes the player's 3D box collide with the 3D blocks.
    void Scene(float x = 0f, bool solid3D = false, float y = 0.5f)
    {
        Level.BeatMaster();
        Level.ColorSystems();
        player = Level.Player(new Vector3(x, 0.0125f, 0f));
        // Child 0 carries the player's 3D box. As a trigger it passes through 3D colliders, so the
        // warp, teleport, speed and touch tests pass solid3D to make it collide.
        player.transform.GetChild(0).GetComponent<BoxCollider>().isTrigger = !solid3D;
        Level.Camera(player.gameObject).transform.GetChild(0).GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        // The level root is placed at (x, y); every object built by Obj becomes its child.
        level = Level.Levels(new Vector3(x, y, 0f)).transform;
        // The floor goes active at once, while test pieces are built inactive and activated later.
        Level.Active(Level.Box("Floor", level, new Vector3(0f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.LevelsManager();
    }

    GameObject Obj(string name, Vector3 pos, params Type[] types)
    {
        // Unity delays Awake and OnEnable until an object is active, so building it inactive lets
        // callers fill its fields before the components first run.
        GameObject go = Level.Inactive(name, level, pos, types);
        // Objects without a Renderer, such as empty markers and listener holders, skip the
        // material.
        if (go.GetComponent<Renderer>()) go.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        return go;
    }

    GameObject Point(Vector3 pos)
    {
        // An active empty object whose position serves as a target, pivot or start point for
        // movers, teleports and scrollers.
        return Level.Active(Obj("Point", pos));
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        // Reuses a listener already on the object, else adds one. The id list is replaced, not
        // appended to. Calling it with no ids, as the Never and NoBeat objects do, gives a
        // listener with an empty list.
        BeatListener l = go.GetComponent<BeatListener>() ?? go.AddComponent<BeatListener>();
        l.beatIds = new List<int>(ids);
        return l;
    }

    // Runs until just after global step n.
    static void ToStep(float n)
    {
        // The target is absolute: n * Step + 0.06 minus the current Time.time. For example,
        // ToStep(6) from t = 1.0 runs about 0.346 s, ending near 1.346 s, whatever time earlier
        // calls have already used.
        EngineHost.Seconds(n * Step + 0.06f - Time.time);
    }

    [Fact]
    public void BeatBlockIsAWallUntilItsBeatThenPassableAndKillsThePlayerInsideWhenItTurnsSolid()
    {
        Scene();
        // A beat block at x = 4 in the player's path, listening to steps 6 and 14.
        BeatBlock block = Level.BeatBlock(level, new Vector3(4f, 0.0125f, 0f), 6, 14);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1.2f);
        // After 1.2 s of holding right, the player has been stopped at x = 3, short of the block,
        // so the block acts as a wall before step 6.
        Assert.Equal(3f, player.transform.position.x, 2);
        Assert.False(block.GetComponent<Collider2D>().isTrigger);
        // At step 6 (≈1.29 s) the block turns into a hidden trigger that the player can walk into.
        ToStep(6);
        Assert.True(block.GetComponent<Collider2D>().isTrigger);
        Assert.False(block.GetComponent<Renderer>().enabled);
        while (player.transform.position.x < 4f) EngineHost.Frame();
        // Releasing here leaves the player standing inside the block's space.
        EngineHost.Release(KeyCode.RightArrow);
        // Stops 0.05 s before step 14 (3.0 − 0.05 = 2.95 s) to show that standing inside the
        // passable block is harmless until then.
        EngineHost.Seconds(14 * Step - 0.05f - Time.time);
        Assert.False(player.IsDead());
        // Step 14 makes the block solid again with the player inside it, which kills the player.
        ToStep(14);
        Assert.False(block.GetComponent<Collider2D>().isTrigger);
        Assert.True(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void BeatBlockArmsItsKillerBlockWhileOffAndIgnoresBeatsAfterItsStopBeat()
    {
        Scene();
        // Placed at y = 4, clear of the player, and listening to steps 4 and 8.
        BeatBlock block = Level.BeatBlock(level, new Vector3(4f, 4f, 0f), 4, 8);
        // Deactivated so the fields below are in place when it is enabled again.
        block.gameObject.SetActive(false);
        // The killer sits on the player at the origin. Moved to the Default layer, it starts
        // harmless, so only the block's beat can make it deadly.
        block.killerBlockOnEnable = Level.Killer(level, Vector3.zero, Vector3.one).gameObject;
        block.killerBlockOnEnable.layer = LayerMask.NameToLayer("Default");
        // The stop listener fires at step 6, between the block's steps 4 and 8.
        block.optionalStopBeat = Beats(Level.Active(Obj("Stop", Vector3.zero)), 6);
        block.resetOnDeath = true;
        Level.Active(block.gameObject);
        // Runs to 0.05 s before step 4, measured from the current time.
        EngineHost.Seconds(4 * Step - 0.05f);
        Assert.False(player.IsDead());
        Assert.False(block.killerBlockOnEnable.GetComponent<Renderer>().enabled);
        // At step 4 the block switches off and shows its killer, which kills the player standing
        // under it.
        ToStep(4);
        Assert.True(block.killerBlockOnEnable.GetComponent<Renderer>().enabled);
        Assert.True(player.IsDead());
        // Step 8 would turn the block solid, but the stop beat at 6 has passed, so the block stays
        // a trigger.
        ToStep(8);
        Assert.True(block.GetComponent<Collider2D>().isTrigger);
        // With resetOnDeath set, respawning makes the block solid again and hides the killer.
        player.RespawnPlayerCharacter(Vector3.zero, false);
        Assert.False(block.GetComponent<Collider2D>().isTrigger);
        Assert.False(block.killerBlockOnEnable.GetComponent<Renderer>().enabled);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Builds a ScaleBeatBlock on the given steps, with a child Killer box as its killerBlock. Both
    /// objects go live only after startSmall and stayKillerInSmallSize are set.
    /// </summary>
    ScaleBeatBlock ScaleBlock(Vector3 pos, bool startSmall, bool stayKiller, params int[] beats)
    {
        GameObject go = Obj("ScaleBlock", pos, typeof(BeatListener), typeof(ScaleBeatBlock));
        Beats(go, beats);
        // The killer is a unit box at the same position, parented under the scale block, so it
        // follows the block's transform.
        GameObject killer = Level.Box("KillerBlock", go.transform, pos, Vector3.one, "Default", typeof(Killer));
        killer.GetComponent<BoxCollider2D>().isTrigger = true;
        ScaleBeatBlock block = go.GetComponent<ScaleBeatBlock>();
        // The killer is marked active now but only runs once its still-inactive parent is
        // activated below.
        block.killerBlock = Level.Active(killer);
        block.startSmall = startSmall;
        block.stayKillerInSmallSize = stayKiller;
        Level.Active(go);
        return block;
    }

    [Fact]
    public void ScaleBeatBlockKillsWhileScalingButNotAtRest()
    {
        // The player starts at x = −3, away from the block at x = 3.
        Scene(-3f);
        // The block starts small, does not stay a killer, and scales on steps 4 and 12.
        ScaleBeatBlock block = ScaleBlock(new Vector3(3f, 0f, 0f), true, false, 4, 12);
        GameObject killer = block.killerBlock;
        // While it grows at step 4, its killer is on the Killer layer and visible.
        ToStep(4);
        Assert.Equal(LayerMask.NameToLayer("Killer"), killer.layer);
        Assert.True(killer.GetComponent<Renderer>().enabled);
        // 0.4 s later it rests at full size, x scale 4.5, and the killer drops back to Default, so
        // touching it is harmless.
        EngineHost.Seconds(0.4f);
        Assert.False(block.GetIsSmall());
        Assert.Equal(4.5f, block.transform.localScale.x, 3);
        Assert.Equal(LayerMask.NameToLayer("Default"), killer.layer);
        // The player walks right to x = 1.5 and stops there.
        EngineHost.Hold(KeyCode.RightArrow);
        while (player.transform.position.x < 1.5f) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        // The player is still alive just before step 12 (≈2.57 s).
        EngineHost.Seconds(12 * Step - 0.05f - Time.time);
        Assert.False(player.IsDead());
        // Scaling at step 12 arms the killer again, and 0.05 s later the player is dead.
        ToStep(12);
        EngineHost.Seconds(0.05f);
        Assert.True(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(false, false)]
    [InlineData(true, true)]
    public void SmallScaleBeatBlockAtRestKillsOnlyWhenItStaysAKiller(bool stayKiller, bool dead)
    {
        Scene();
        // The block sits on the player at the origin. Its only step, 15, comes at ≈3.21 s, so it
        // never scales within the 1 s run, and death depends only on stayKillerInSmallSize.
        ScaleBlock(new Vector3(0f, 0f, 0f), true, stayKiller, 15);
        EngineHost.Seconds(1f);
        Assert.Equal(dead, player.IsDead());
    }

    /// <summary>
    /// A jump pad in the floor line at (x, −1) on the given steps, with separate success and
    /// failure sounds. The test reads the pad's children 0 and 1 as those two sounds.
    /// </summary>
    JumpBlock Pad(float x, params int[] beats)
    {
        GameObject go = Level.Box("JumpBlock", level, new Vector3(x, -1f, 0f), Vector3.one, "Default", typeof(BeatListener), typeof(JumpBlock));
        Beats(go, beats);
        go.GetComponent<JumpBlock>().jumpSoundSuccessPrefab = Beep();
        go.GetComponent<JumpBlock>().jumpSoundFailurePrefab = Beep();
        return Level.Active(go).GetComponent<JumpBlock>();
    }

    // A sound prefab whose copies play only when told to.
    GameObject Beep()
    {
        // The clip is 44100 samples at 44100 Hz in one channel, which is one second long, so a
        // copy that has started is still playing when the test checks isPlaying.
        AudioSource s = Sound().GetComponent<AudioSource>();
        s.clip = AudioClip.Create("s", 44100, 1, 44100, false);
        s.playOnAwake = false;
        return s.gameObject;
    }

    [Theory]
    [InlineData(0f, true)]
    [InlineData(3f, false)]
    public void JumpBlockLaunchesThePlayerOnItsPadOnTheThirdBeat(float playerX, bool launched)
    {
        // With playerX = 0 the player stands on the pad; with 3 it stands on the floor beside it.
        Scene(playerX);
        // The pad listens to steps 4, 6 and 8; the launch comes on step 8.
        JumpBlock pad = Pad(0f, 4, 6, 8);
        // Two beats in, the player is still grounded.
        ToStep(6);
        Assert.True(player.IsOnGround());
        ToStep(8);
        // Exactly one sound plays: success when the player is on the pad, failure otherwise.
        Assert.Equal(launched, pad.transform.GetChild(0).GetComponent<AudioSource>().isPlaying);
        Assert.Equal(!launched, pad.transform.GetChild(1).GetComponent<AudioSource>().isPlaying);
        float top = player.transform.position.y;
        // Tracks the highest y over the next 40 frames.
        for (int i = 0; i < 40; i++, EngineHost.Frame()) top = Mathf.Max(top, player.transform.position.y);
        // A launch peaks between 3.5 and 4.1. Otherwise the player stays at floor height, 0.0125.
        Assert.Equal(launched, top > 3.5f);
        if (launched) Assert.InRange(top, 3.5f, 4.1f);
        else Assert.InRange(top, 0f, 0.02f);
    }

    [Fact]
    public void CeilingWarpBlockFliesTheStandingPlayerToTheCeilingAgainstGravity()
    {
        // solid3D lets the player's 3D box meet the warp block's 3D BoxCollider.
        Scene(0f, true);
        // The ceiling is centred at y = 6 and is 1 high, so its underside is at 5.5.
        Level.Active(Level.Box("Ceiling", level, new Vector3(0f, 6f, 0f), new Vector3(10f, 1f, 1f), "Default"));
        GameObject zone = Level.Active(Obj("CameraZone", Vector3.zero, typeof(CameraZone)));
        // The warp block sits in the floor line under the player and listens to steps 4, 6 and 8.
        GameObject go = Level.Box("CeilingWarp", level, new Vector3(0f, -1f, 0f), Vector3.one, "Default", typeof(BoxCollider), typeof(BeatListener), typeof(CeilingWarpBlock));
        Beats(go, 4, 6, 8);
        go.GetComponent<CeilingWarpBlock>().cameraZone = zone.GetComponent<CameraZone>();
        Level.Active(go);
        // 0.1 s after step 8, the player rises at exactly 12 units/s.
        ToStep(8);
        EngineHost.Seconds(0.1f);
        Assert.Equal(12f, player.GetVelocity().y, 3);
        bool touched = false;
        // Polls for up to 60 frames, stopping at the first ceiling contact.
        for (int i = 0; i < 60 && !touched; i++, EngineHost.Frame()) touched = player.IsTouchingCeiling();
        Assert.True(touched);
        // 4.9875 = 5.5 − 0.5125, the same gap the player keeps above a surface as at rest on the
        // floor (top −0.5, player at 0.0125).
        Assert.Equal(5.5f - 0.5125f, player.transform.position.y, 2);
        // A second later the player is still pressed against the ceiling.
        EngineHost.Seconds(1f);
        Assert.True(player.IsTouchingCeiling());
        Assert.Empty(EngineHost.Errors);
    }

    // A mover from x=2 to x=8 under the player of Scene(2f).
    Mover Rail(params int[] beats)
    {
        // The rail is an active empty object at the origin. The mover box is its child on the
        // Mover layer, 2 wide and 0.5 high, centred at (2, −0.5).
        GameObject rail = Level.Active(Obj("Rail", Vector3.zero));
        GameObject go = Level.Box("Mover", rail.transform, new Vector3(2f, -0.5f, 0f), new Vector3(2f, 0.5f, 1f), "Mover", typeof(BeatListener), typeof(Mover));
        Beats(go, beats);
        Mover mover = go.GetComponent<Mover>();
        mover.target1 = Point(new Vector3(2f, -0.5f, 0f));
        mover.target2 = Point(new Vector3(8f, -0.5f, 0f));
        // terminateBeat gets a listener with no ids.
        mover.terminateBeat = Beats(Level.Active(Obj("Never", Vector3.zero)), new int[0]);
        // The mover is left inactive so callers can set more fields, such as touchMover, before
        // activating it.
        mover.objectToMoveGfx = go.GetComponent<Renderer>();
        return mover;
    }

    [Fact]
    public void MoverCarriesThePlayerStandingOnItToItsOtherTargetOnTheBeat()
    {
        Scene(2f);
        // The mover moves on step 4. Step 20 (≈4.29 s) falls after the test ends.
        Mover mover = Rail(4, 20);
        GameObject go = Level.Active(mover.gameObject);
        // Just before step 4, the player has not moved from x = 2.
        EngineHost.Seconds(4 * Step - 0.05f - Time.time);
        Assert.Equal(2f, player.transform.position.x, 2);
        EngineHost.Seconds(1f);
        // A second in, the mover runs at 3 units/s with the player exactly over it. At that speed
        // the 6 units from x = 2 to 8 take 2 s.
        Assert.Equal(3f, mover.GetGroundVelocity().x, 2);
        Assert.Equal(player.transform.position.x, go.transform.position.x, 2);
        // Step 4 (≈0.857 s) plus 2 s of travel ends near 2.86 s. This check comes at about 3.11 s,
        // with mover and player both at x = 8.
        EngineHost.Seconds(1.3f);
        Assert.Equal(8f, go.transform.position.x, 3);
        Assert.Equal(8f, player.transform.position.x, 2);
        Assert.True(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void TouchMoverCarriesThePlayerStandingOnItAndGoesBackWhenLeft()
    {
        Scene(2f);
        // The mover has no beats; it is driven only by the player standing on it.
        Mover mover = Rail();
        mover.touchMover = true;
        Level.Active(mover.gameObject);
        EngineHost.Seconds(1f);
        // A second in, the mover is part way along the 2..8 rail.
        Assert.InRange(mover.transform.position.x, 3.5f, 5f);
        EngineHost.Seconds(1.5f);
        Assert.Equal(8f, mover.transform.position.x, 3);
        Assert.Equal(8f, player.transform.position.x, 2);
        // The player walks off past x = 10, beyond target2 at 8.
        EngineHost.Hold(KeyCode.RightArrow);
        while (player.transform.position.x < 10f) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        // Left alone for 3 s, the mover is back at target1, x = 2.
        EngineHost.Seconds(3f);
        Assert.Equal(2f, mover.transform.position.x, 3);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Builds a swapper whose visible parts are children. The root MeshRenderer is hidden, an Anim
    /// child with a 1 s clip named swap shows the block, and an Active child renderer serves as
    /// activeBlock.
    /// </summary>
    Swapper SwapBlock(Vector3 pos, GameObject partner)
    {
        // Only a swapper given a partner starts on the Swapper layer; a swapper without one starts
        // on Default.
        GameObject go = Level.Box("Swapper", level, pos, Vector3.one, partner ? "Swapper" : "Default", typeof(AudioSource), typeof(Swapper));
        go.GetComponent<MeshRenderer>().enabled = false;
        GameObject anim = Level.Inactive("Anim", go.transform, pos, typeof(Animation), typeof(MeshRenderer));
        anim.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        anim.GetComponent<Animation>().clip = new AnimationClip { name = "swap", length = 1f };
        Swapper swapper = go.GetComponent<Swapper>();
        swapper.animationObject = Level.Active(anim).GetComponent<Animation>();
        swapper.activeBlock = Level.Active(Level.Inactive("Active", go.transform, pos, typeof(MeshRenderer))).GetComponent<Renderer>();
        swapper.swapAudio = go.GetComponent<AudioSource>();
        // A null partner leaves secondSwapper unset, as for the swapper built first in the test.
        swapper.secondSwapper = partner;
        return Level.Active(go).GetComponent<Swapper>();
    }

    [Fact]
    public void SwapperTouchedFadesOutAfterItsSwapTimeAndMakesItsPartnerSolid()
    {
        // With y = 3, the asserts below find the player standing on the first swapper (top 1.5) at
        // 2.0125 instead of on the floor.
        Scene(0f, false, 3f);
        // The second swapper is built first so the first one can take it as its partner.
        Swapper second = SwapBlock(new Vector3(4f, 1f, 0f), null);
        Swapper first = SwapBlock(new Vector3(0f, 1f, 0f), second.gameObject);
        EngineHost.Seconds(0.5f);
        // The materials are captured after both swappers have started and are read again later to
        // follow the _Opacity fade.
        Material firstMaterial = first.animationObject.GetComponent<Renderer>().sharedMaterial;
        Material secondMaterial = second.animationObject.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(2.0125f, player.transform.position.y, 3);
        Assert.True(first.IsEnabled());
        Assert.False(second.IsEnabled());
        // The inactive partner shows at opacity 0.2.
        Assert.Equal(0.2f, secondMaterial.GetFloat("_Opacity"), 3);
        Assert.True(first.activeBlock.enabled);
        // The first swapper is still enabled 1.7 s in.
        EngineHost.Seconds(1.2f);
        Assert.True(first.IsEnabled());
        // By 2.3 s it has faded, moved to the Player layer, and handed the Swapper layer and full
        // opacity to its partner.
        EngineHost.Seconds(0.6f);
        Assert.False(first.IsEnabled());
        Assert.Equal(LayerMask.NameToLayer("Player"), first.gameObject.layer);
        Assert.InRange(firstMaterial.GetFloat("_Opacity"), 0f, 0.2f);
        Assert.True(second.IsEnabled());
        Assert.Equal(LayerMask.NameToLayer("Swapper"), second.gameObject.layer);
        Assert.Equal(1f, secondMaterial.GetFloat("_Opacity"));
        // With the first swapper gone, the player falls to the floor at 0.0125.
        EngineHost.Seconds(0.5f);
        Assert.Equal(0.0125f, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    GameObject Sound()
    {
        // An active object with an AudioSource; the teleport and warper setups use it directly as
        // their sound prefab.
        return Level.Active(Obj("Sound", Vector3.zero, typeof(AudioSource)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TeleportBlockCarriesTheGroundedPlayerAndTheCameraToItsTargetAfterItsBeats(bool sounds)
    {
        Scene(0f, true);
        // The basement top is at −7.5 + 0.5 = −7, below the target at (0, −6).
        Level.Active(Level.Box("Basement", level, new Vector3(0f, -7.5f, 0f), new Vector3(6f, 1f, 1f), "Default"));
        // The teleport block sits in the floor line under the player, with both 2D and 3D
        // colliders.
        GameObject go = Obj("TeleportBlock", new Vector3(0f, -1f, 0f), typeof(BoxCollider2D), typeof(BoxCollider), typeof(LineRenderer), typeof(BeatListener), typeof(TeleportBlock));
        Beats(go, 4);
        TeleportBlock block = go.GetComponent<TeleportBlock>();
        // The mover object is placed at z = −1.
        block.moverObject = Level.Active(Obj("Mover", new Vector3(0f, 0f, -1f), typeof(MeshRenderer)));
        block.target = Point(new Vector3(0f, -6f, 0f));
        // moveTime is 1 s. With moveBeatCount 12 after step 4, control returns at step 16, as
        // asserted below.
        block.moveTime = 1f;
        block.moveBeatCount = 12;
        // When sounds is true, both prefab fields share one object; otherwise they stay unset, and
        // the run must still log no errors.
        if (sounds) block.teleportBeatSoundPrefab = block.teleportStartSoundPrefab = Sound();
        Level.Active(go);
        CameraScript cam = Globals.Camera.GetComponent<CameraScript>();
        // At step 4 the player is frozen, the mover is shown, and the camera follows some other
        // object, kept in camTarget.
        ToStep(4);
        Assert.Empty(EngineHost.Errors);
        Assert.True(player.IsLogicPause());
        Assert.True(block.moverObject.GetComponent<Renderer>().enabled);
        GameObject camTarget = cam.targetObject;
        Assert.NotSame(player.gameObject, camTarget);
        // 1.5 s later the mover and the camera target are at the target's y = −6, while the player
        // has not left x = 0 and is still above 0.
        EngineHost.Seconds(1.5f);
        Assert.Equal(-6f, block.moverObject.transform.position.y, 3);
        Assert.Equal(new Vector3(0f, -6f, 0f), camTarget.transform.position);
        Assert.Equal(0f, player.transform.position.x, 3);
        Assert.True(player.transform.position.y > 0f);
        // At step 16 control returns and the camera follows the player again.
        ToStep(16);
        Assert.False(player.IsLogicPause());
        Assert.Same(player.gameObject, cam.targetObject);
        // −6.4875 = −7 + 0.5125: the player has landed on the basement.
        EngineHost.Seconds(0.3f);
        Assert.Equal(-6.4875f, player.transform.position.y, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(true, 18f)]
    [InlineData(false, 8f)]
    public void SpeedBlockRaisesThePlayersSpeedWhileRunningOnItWhenActive(bool active, float speed)
    {
        Scene(0f, true);
        // The boost components are added straight onto the player object.
        SpeedBoostManager boost = player.gameObject.AddComponent<SpeedBoostManager>();
        player.gameObject.AddComponent<SpeedBoostFSMValue>();
        // Feet is a second 3D collider on the player, created at its position and moved away
        // later.
        GameObject feet = Level.Active(Level.Inactive("Feet", player.transform, player.transform.position, typeof(BoxCollider)));
        // The block spans x = 1 to 59 in the floor line, ahead of the player at 0.
        GameObject go = Level.Box("SpeedBlock", level, new Vector3(30f, -1f, 0f), new Vector3(58f, 1f, 1f), "Default", typeof(BoxCollider), typeof(SpeedBlock));
        go.GetComponent<SpeedBlock>().startActive = active;
        Level.Active(go);
        // After settling for 0.5 s, 1.5 s of running reaches speed 18 on an active block and 8
        // otherwise, with speed scale 1 or 0 to match.
        EngineHost.Seconds(0.5f);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1.5f);
        Assert.Equal(speed, player.GetVelocity().x, 2);
        Assert.Equal(active ? 1f : 0f, boost.GetSpeedScale());
        // One of the player's two colliders leaves the block: the other still holds the boost.
        feet.transform.localPosition = new Vector3(0f, 3f, 0f);
        // The speed holds 0.2 s after Feet is lifted 3 units.
        EngineHost.Seconds(0.2f);
        Assert.Equal(speed, player.GetVelocity().x, 2);
        // After the player has stopped running for 0.6 s, the scale is back to 0.
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(0.6f);
        Assert.Equal(0f, boost.GetSpeedScale());
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Shared by the LaserBeam and LaserBeamSegment setups. It is built once from the Standard
    /// shader and compared by reference in Assert.Same.
    /// </summary>
    static readonly Material offMaterial = new Material(Shader.Find("Standard")) { name = "Off" };

    // A laser: a killer trigger with its glow as child 0.
    GameObject Laser(Vector3 pos, Type laser, params Type[] more)
    {
        // Level.Box adds the extra types, such as a BeatListener. Killer and the laser type are
        // added after the collider is made a trigger.
        GameObject go = Level.Box("Laser", level, pos, Vector3.one, "Default", more);
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        go.AddComponent<Killer>();
        go.AddComponent(laser);
        // The glow child is activated now; the laser root stays inactive until the caller has
        // configured it.
        Level.Active(Level.Inactive("Glow", go.transform, pos, typeof(MeshRenderer)));
        return go;
    }

    [Fact]
    public void LaserBeamsArmAndDisarmTheirKillersOnTheBeat()
    {
        Scene(0f);
        // The armed laser sits on the player at the origin, listens to step 4, and starts
        // disabled.
        GameObject armed = Laser(Vector3.zero, typeof(LaserBeam), typeof(BeatListener));
        Beats(armed, 4);
        LaserBeam beam = armed.GetComponent<LaserBeam>();
        beam.startEnabled = false;
        beam.useKillerLayer = true;
        beam.offMaterial = offMaterial;
        // The second laser at x = 6 has no listener of its own. It shares the armed one's and
        // starts on the Killer layer.
        GameObject disarmed = Laser(new Vector3(6f, 0f, 0f), typeof(LaserBeam));
        disarmed.GetComponent<LaserBeam>().sharedBeatListener = armed;
        disarmed.GetComponent<LaserBeam>().useKillerLayer = true;
        disarmed.GetComponent<LaserBeam>().offMaterial = offMaterial;
        disarmed.layer = LayerMask.NameToLayer("Killer");
        Level.Active(armed);
        Level.Active(disarmed);
        // Runs to 0.05 s before step 4, measured from the current time.
        EngineHost.Seconds(4 * Step - 0.05f);
        Assert.False(player.IsDead());
        // While off, the laser shows offMaterial and no glow.
        Assert.Same(offMaterial, armed.GetComponent<Renderer>().sharedMaterial);
        Assert.False(armed.transform.GetChild(0).GetComponent<Renderer>().enabled);
        // Step 4 arms it: the player dies, the laser moves to the Killer layer, and the glow is
        // on.
        ToStep(4);
        Assert.True(player.IsDead());
        Assert.Equal(LayerMask.NameToLayer("Killer"), armed.layer);
        Assert.True(armed.transform.GetChild(0).GetComponent<Renderer>().enabled);
        // On the same beat, the sharing laser takes the off look (offMaterial, no glow) while its
        // layer stays Killer.
        Assert.Equal(LayerMask.NameToLayer("Killer"), disarmed.layer);
        Assert.Same(offMaterial, disarmed.GetComponent<Renderer>().sharedMaterial);
        Assert.False(disarmed.transform.GetChild(0).GetComponent<Renderer>().enabled);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void LaserBeamWithScaleSequenceTogglesItsLasersInTurnAndRestoresThemOnItsLastBeat()
    {
        Scene(0f);
        // Laser a starts enabled at x = 6; b starts disabled over the player at x = 0.
        GameObject a = Laser(new Vector3(6f, 0f, 0f), typeof(LaserBeamWithScale));
        GameObject b = Laser(Vector3.zero, typeof(LaserBeamWithScale));
        b.GetComponent<LaserBeamWithScale>().startEnabled = false;
        GameObject seq = Obj("Sequence", Vector3.zero, typeof(BeatListener), typeof(LaserBeamWithScaleSequence));
        // The sequence steps on 4, 6 and 8.
        Beats(seq, 4, 6, 8);
        seq.GetComponent<LaserBeamWithScaleSequence>().lasers = new List<LaserBeamWithScale> { a.GetComponent<LaserBeamWithScale>(), b.GetComponent<LaserBeamWithScale>() };
        Level.Active(a);
        Level.Active(b);
        Level.Active(seq);
        // Step 4 turns both lasers off, and the player is still alive.
        ToStep(4);
        Assert.False(a.GetComponent<Renderer>().enabled);
        Assert.False(b.GetComponent<Renderer>().enabled);
        Assert.False(player.IsDead());
        // Step 6 turns b on, killing the player standing in it.
        ToStep(6);
        Assert.True(b.GetComponent<Renderer>().enabled);
        Assert.True(player.IsDead());
        // Step 8 returns both lasers to their start: a on, with x scale 1.5, and b off.
        ToStep(8);
        Assert.True(a.GetComponent<Renderer>().enabled);
        Assert.False(b.GetComponent<Renderer>().enabled);
        Assert.Equal(1.5f, a.transform.localScale.x, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void JumperGfxArmsTheCylinderKillerAtEachEndOfItsJump()
    {
        Scene(0f);
        GameObject go = Obj("Jumper", Vector3.zero, typeof(BeatListener), typeof(JumperGFX));
        Beats(go, 4, 12);
        JumperGFX jumper = go.GetComponent<JumperGFX>();
        GameObject anim = Level.Active(Obj("Anim", Vector3.zero, typeof(Animation)));
        jumper.animation = anim.GetComponent<Animation>();
        // The jump animation is a 1 s clip named jump.
        jumper.animation.clip = new AnimationClip { name = "jump", length = 1f };
        // The up cylinder at (4, 4) and the down cylinder on the player both start harmless on the
        // Default layer.
        Killer up = Level.Killer(level, new Vector3(4f, 4f, 0f), Vector3.one);
        Killer down = Level.Killer(level, Vector3.zero, Vector3.one);
        up.gameObject.layer = down.gameObject.layer = LayerMask.NameToLayer("Default");
        jumper.killerUp = up;
        jumper.killerDown = down;
        jumper.cylinderUp = up.GetComponent<Renderer>();
        jumper.cylinderDown = down.GetComponent<Renderer>();
        // The fly killer starts at (0, 10); its two targets share that height at x = 4 and x = 0.
        jumper.flyKiller = Level.Killer(level, new Vector3(0f, 10f, 0f), Vector3.one).gameObject;
        jumper.flyTargetUpMovement = Point(new Vector3(4f, 10f, 0f));
        jumper.flyTargetDownMovement = Point(new Vector3(0f, 10f, 0f));
        Level.Active(go);
        // The first beat jumps from down to up: the departing cylinder (down, under the player) arms first.
        ToStep(4);
        Assert.Equal(LayerMask.NameToLayer("Killer"), down.gameObject.layer);
        Assert.Equal(LayerMask.NameToLayer("Default"), up.gameObject.layer);
        Assert.True(player.IsDead());
        // 0.2 s after the beat, the departing killer is disarmed and the fly killer is stretched
        // to y scale 3 at the up side, x = 4.
        EngineHost.Seconds(0.2f);
        Assert.Equal(LayerMask.NameToLayer("Default"), down.gameObject.layer);
        Assert.Equal(3f, jumper.flyKiller.transform.localScale.y);
        Assert.Equal(4f, jumper.flyKiller.transform.position.x);
        // 0.45 s after the beat, the landing cylinder (up) is armed and shown, while down is
        // hidden.
        EngineHost.Seconds(0.25f);
        Assert.Equal(LayerMask.NameToLayer("Killer"), up.gameObject.layer);
        Assert.True(up.GetComponent<Renderer>().enabled);
        Assert.False(down.GetComponent<Renderer>().enabled);
        // Step 12 mirrors this: up arms first, the fly killer returns to x = 0, and down arms on
        // landing.
        ToStep(12);
        Assert.Equal(LayerMask.NameToLayer("Killer"), up.gameObject.layer);
        EngineHost.Seconds(0.2f);
        Assert.Equal(LayerMask.NameToLayer("Default"), up.gameObject.layer);
        Assert.Equal(0f, jumper.flyKiller.transform.position.x);
        EngineHost.Seconds(0.25f);
        Assert.Equal(LayerMask.NameToLayer("Killer"), down.gameObject.layer);
        Assert.Empty(EngineHost.Errors);
    }

    static AnimationCurve Linear()
    {
        // A straight line from (0, 0) to (1, 1) with slope 1 at both keys, so it returns its input
        // on 0..1; for example, 0.5 gives 0.5.
        return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
    }

    [Fact]
    public void BeatDrivenPiecesStepScaleSpawnSwingAndScrollOnTheirBeats()
    {
        // The player starts at x = −20, left of the pieces built here.
        Scene(-20f);
        GameObject path = Level.Active(Obj("Path", Vector3.zero));
        // The path nodes are children in this order: (0, 3), (3, 3), (3, 6).
        foreach (Vector3 p in new[] { new Vector3(0f, 3f, 0f), new Vector3(3f, 3f, 0f), new Vector3(3f, 6f, 0f) })
            Level.Active(Level.Inactive("Node", path.transform, p));
        // The snake starts 0.1 along the first edge and steps on 4, 6 and 8.
        GameObject snake = Obj("Snake", new Vector3(0.1f, 3f, 0f), typeof(BeatListener), typeof(Snake));
        Beats(snake, 4, 6, 8).GetComponent<Snake>().pathParent = path.transform;
        GameObject away = Obj("Away", Vector3.zero, typeof(BeatListener), typeof(MoveSnakeAwayOnBeat));
        // On step 14 the snake is sent to moveAwayTarget at (0, 30).
        Beats(away, 14).GetComponent<MoveSnakeAwayOnBeat>().snake = snake.transform;
        away.GetComponent<MoveSnakeAwayOnBeat>().moveAwayTarget = Point(new Vector3(0f, 30f, 0f)).transform;

        GameObject mover = Obj("ScaleMover", Vector3.zero, typeof(BeatListener), typeof(ScaleBeatMover));
        // The scale mover grows to (3, 3, 1) on step 4 and travels between (10, 10) and (20, 10)
        // on steps 6 and 15.
        ScaleBeatMover scaleMover = Beats(mover, 4).GetComponent<ScaleBeatMover>();
        scaleMover.targetScale = new Vector3(3f, 3f, 1f);
        scaleMover.moveSpeed = 20f;
        scaleMover.killerBlock = Level.Killer(level, new Vector3(10f, 10f, 0f), Vector3.one).gameObject;
        scaleMover.objectInterpolateGfx = Level.Active(Obj("Gfx", Vector3.zero));
        Level.Active(Level.Inactive("Mesh", scaleMover.objectInterpolateGfx.transform, Vector3.zero, typeof(MeshRenderer)));
        scaleMover.target1 = Point(new Vector3(10f, 10f, 0f)).transform;
        scaleMover.target2 = Point(new Vector3(20f, 10f, 0f)).transform;
        scaleMover.startMoveBeatListener = Beats(Level.Active(Obj("MoveBeat", Vector3.zero)), 6, 15);
        // firstMoveBeatListener gets a listener with no ids.
        scaleMover.firstMoveBeatListener = Beats(Level.Active(Obj("NoBeat", Vector3.zero)));

        GameObject system = Obj("Transport", Vector3.zero, typeof(BeatListener), typeof(TransportSystem));
        // The template is itself a TransportBlock on a kinematic body, with two targets at x = 30,
        // y = 20 and 21.
        GameObject template = Obj("TransportBlock", Vector3.zero, typeof(MeshRenderer), typeof(Rigidbody), typeof(TransportBlock));
        template.GetComponent<Rigidbody>().isKinematic = true;
        TransportBlock transport = template.GetComponent<TransportBlock>();
        transport.transportSystem = system.GetComponent<TransportSystem>();
        transport.moveSpeed = 10f;
        transport.targets.Add(Point(new Vector3(30f, 20f, 0f)));
        transport.targets.Add(Point(new Vector3(30f, 21f, 0f)));
        // The transport system steps on 4 and 14, starts blocks at (28, 20), and colours them from
        // the list, red then blue.
        TransportSystem transportSystem = Beats(system, 4, 14).GetComponent<TransportSystem>();
        transportSystem.startPosition = Point(new Vector3(28f, 20f, 0f));
        transportSystem.transportBlockTemplate = Level.Active(template);
        transportSystem.colors = new List<Color> { Color.red, Color.blue };

        GameObject warper = Obj("Warper", new Vector3(40f, 10f, 0f), typeof(MeshRenderer), typeof(Warper));
        warper.GetComponent<Warper>().warpSoundPrefab = Level.Active(Obj("Sound", Vector3.zero, typeof(AudioSource)));

        GameObject scroll = Obj("CameraScroll", Vector3.zero, typeof(BeatListener), typeof(CameraScroll));
        CameraScroll cameraScroll = Beats(scroll, 8).GetComponent<CameraScroll>();
        cameraScroll.speed = 4f;
        cameraScroll.cameraTarget = Level.Active(Obj("ScrollTarget", Vector3.zero));
        cameraScroll.killerLeft = Level.Killer(level, new Vector3(-30f, 0f, 0f), new Vector3(2f, 10f, 1f));
        cameraScroll.killerRight = Level.Killer(level, new Vector3(-10f, 0f, 0f), new Vector3(2f, 10f, 1f));
        // Both scroll killers start inactive.
        cameraScroll.killerLeft.gameObject.SetActive(false);
        cameraScroll.killerRight.gameObject.SetActive(false);
        // Everything is activated together, once all fields are in place.
        foreach (GameObject go in new[] { snake, away, mover, system, warper, scroll }) Level.Active(go);

        ToStep(4);
        // The snake advances 1.5 per step along the path: 0.1 → 1.6 at step 4.
        Assert.Equal(new Vector3(1.6f, 3f, 0f), snake.transform.position);
        Assert.True(scaleMover.objectInterpolateGfx.transform.GetChild(0).GetComponent<Renderer>().enabled);
        // Any TransportBlock other than the template is the block spawned at step 4.
        GameObject spawned = Array.Find(UnityEngine.Object.FindObjectsOfType<TransportBlock>(), b => b != transport).gameObject;
        Assert.Equal(Color.red, spawned.GetComponent<Renderer>().material.color);
        ToStep(6);
        // At step 6 a 1.5 step would reach 3.1, but the snake stops at the corner node (3, 3). At
        // step 8 it turns up to (3, 4.5).
        Assert.Equal(new Vector3(3f, 3f, 0f), snake.transform.position);
        Assert.Equal(new Vector3(3f, 3f, 1f), mover.transform.localScale);
        Assert.False(scaleMover.GetIsSmall());
        // The spawned block has travelled near its second target at y = 21 and gone inactive.
        Assert.False(spawned.activeSelf);
        Assert.InRange(spawned.transform.position.y, 20.7f, 21f);
        ToStep(8);
        Assert.Equal(new Vector3(3f, 4.5f, 0f), snake.transform.position);
        // Step 8 hands the camera to the scroll target and turns on the left killer.
        Assert.Same(cameraScroll.cameraTarget, Globals.Camera.GetComponent<CameraScript>().targetObject);
        Assert.True(cameraScroll.killerLeft.gameObject.activeSelf);
        Vector3 scrollStart = cameraScroll.cameraTarget.transform.position;
        // 0.6 s later the scale mover has reached target2, (20, 10).
        EngineHost.Seconds(0.6f);
        Assert.Equal(new Vector3(20f, 10f, 0f), mover.transform.position);
        Assert.Equal(2f, cameraScroll.killerRight.transform.localScale.x);
        // In those 0.6 s the scroll target moved right by between 0.3 and 0.6.
        Assert.InRange(cameraScroll.cameraTarget.transform.position.x - scrollStart.x, 0.3f, 0.6f);
        // By now the warper has swung away from its start at x = 40.
        float swing = warper.transform.position.x - 40f;
        Assert.NotEqual(0f, swing);
        // DoWarp then lifts the warper to y = 15 within 0.4 s.
        warper.GetComponent<Warper>().DoWarp();
        EngineHost.Seconds(0.4f);
        Assert.Equal(15f, warper.transform.position.y, 3);
        // Step 14 sends the snake to its away target and reactivates the spawned block with the
        // next colour, blue.
        ToStep(14);
        Assert.Equal(new Vector3(0f, 30f, 0f), snake.transform.position);
        Assert.True(spawned.activeSelf);
        Assert.Equal(Color.blue, spawned.GetComponent<Renderer>().material.color);
        // A beat reset half way back to target1 leaves the mover resting there.
        ToStep(15);
        EngineHost.Seconds(0.2f);
        // The reset comes 0.2 s into the move that step 15 started.
        Globals.beatMaster.ResetGlobalBeat();
        EngineHost.Seconds(0.1f);
        Assert.Equal(new Vector3(10f, 10f, 0f), mover.transform.position);
        // Once it rests, the mover reports no ground velocity.
        Assert.Equal(Vector3.zero, scaleMover.GetGroundVelocity());
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Like Obj, but adds a 3D BoxCollider set as a trigger.
    /// </summary>
    GameObject Trigger3D(string name, Vector3 pos, params Type[] types)
    {
        GameObject go = Obj(name, pos, types);
        go.AddComponent<BoxCollider>().isTrigger = true;
        return go;
    }

    [Fact]
    public void TeleportersCarryThePlayerAlongAndTheFlipTurnsItsLevelOver()
    {
        Scene(0f);
        // Two linked beat teleporters: A on the player at the origin, B at x = 10.
        GameObject a = Trigger3D("BeatTeleporterA", Vector3.zero, typeof(MeshRenderer), typeof(BeatTeleporter));
        GameObject b = Trigger3D("BeatTeleporterB", new Vector3(10f, 0.0125f, 0f), typeof(MeshRenderer), typeof(BeatTeleporter));
        a.GetComponent<BeatTeleporter>().otherTeleporter = b;
        b.GetComponent<BeatTeleporter>().otherTeleporter = a;
        // A trigger at x = 12 records every 2D collider that enters it.
        GameObject events = Level.Box("Events", level, new Vector3(12f, 1f, 0f), new Vector3(1f, 4f, 1f), "Default", typeof(CollisionEvents));
        events.GetComponent<BoxCollider2D>().isTrigger = true;
        List<Collider2D> entered = new List<Collider2D>();
        events.GetComponent<CollisionEvents>().onTriggerEnter += c => entered.Add(c);
        // A plain teleporter at x = 14 sends whatever enters it to (50, 1).
        GameObject teleporter = Trigger3D("Teleporter", new Vector3(14f, 0f, 0f), typeof(Teleporter));
        teleporter.GetComponent<Teleporter>().target = Point(new Vector3(50f, 1f, 0f)).transform;
        // The follower is kinematic and is given a velocity of 5 along x.
        GameObject follower = Obj("Follower", Vector3.zero, typeof(Rigidbody), typeof(TeleportFollow));
        follower.GetComponent<Rigidbody>().isKinematic = true;
        follower.GetComponent<Rigidbody>().velocity = new Vector3(5f, 0f, 0f);

        // The flip level is at (50, 0). Its children in order are the floor at y = −1, the ceiling
        // at y = 4, and PlayerPos.
        GameObject flipLevel = Level.Active(Obj("FlipLevel", new Vector3(50f, 0f, 0f)));
        Level.Active(Level.Box("FlipFloor", flipLevel.transform, new Vector3(50f, -1f, 0f), new Vector3(6f, 1f, 1f), "Default"));
        Level.Active(Level.Box("FlipCeiling", flipLevel.transform, new Vector3(50f, 4f, 0f), new Vector3(6f, 1f, 1f), "Default"));
        GameObject flip = Obj("Flip", Vector3.zero, typeof(UpDownFlip));
        flip.GetComponent<UpDownFlip>().flipBeat = Beats(Level.Active(Obj("FlipBeat", Vector3.zero)), 14);
        flip.GetComponent<UpDownFlip>().levelToFlip = flipLevel.transform;
        flip.GetComponent<UpDownFlip>().playerPosInsideLevel = Level.Active(Level.Inactive("PlayerPos", flipLevel.transform, Vector3.zero)).transform;
        foreach (GameObject go in new[] { a, b, events, teleporter, follower, flip }) Level.Active(go);

        // Within 0.6 s, A has carried the player to B's x = 10, and the follower's velocity has
        // been zeroed.
        EngineHost.Seconds(0.6f);
        Assert.Equal(10f, player.transform.position.x, 3);
        Assert.Equal(Vector3.zero, follower.GetComponent<Rigidbody>().velocity);
        // Walking right for 0.6 s passes the events trigger exactly once, entered by the player's
        // child 0 collider.
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.6f);
        EngineHost.Release(KeyCode.RightArrow);
        Assert.Equal(player.transform.GetChild(0).GetComponent<Collider2D>(), Assert.Single(entered));
        // The teleporter at 14 then puts the player in the flip level, standing on its floor (top
        // −0.5) at 0.0125.
        EngineHost.Seconds(0.5f);
        Assert.InRange(player.transform.position.x, 50f, 52f);
        Assert.Equal(0.0125f, player.transform.position.y, 2);
        // Step 14 mirrors the level about its y = 0, moving the ceiling from 4 to −4. The player
        // then stands on the ceiling's top, −3.5, at −3.5 + 0.5125 = −2.9875.
        ToStep(14);
        Assert.Equal(-4f, flipLevel.transform.GetChild(1).position.y, 3);
        Assert.Equal(-2.9875f, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    GameObject Pad3D(string name, Vector3 pos, params Type[] types)
    {
        // A solid unit box on Default with an added 3D BoxCollider for the player's solid 3D box.
        // The given types are added after the box is built.
        GameObject go = Level.Box(name, level, pos, Vector3.one, "Default", typeof(BoxCollider));
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    [Fact]
    public void TouchPiecesAnswerThePlayerStandingOnThem()
    {
        // The player starts at x = 0.5, on the border between the touch sequence pad (−0.5..0.5)
        // and the switch pad (0.5..1.5).
        Scene(0.5f, true);
        GameObject touch = Pad3D("TouchSequence", new Vector3(0f, -1f, 0f), typeof(TouchSequence));
        TouchSequence sequence = touch.GetComponent<TouchSequence>();
        sequence.beatCount = 2;
        sequence.markerSpeed = 0f;
        sequence.sequenceMarker = Level.Active(Obj("Marker", Vector3.zero));
        // The fired block is a BeatBlock at (3, 3), listed as the sequence's only block.
        BeatBlock fired = Level.BeatBlock(level, new Vector3(3f, 3f, 0f));
        sequence.blocks.Add(fired.gameObject);
        GameObject sw = Pad3D("BeatSwitch", new Vector3(1f, -1f, 0f), typeof(BeatSwitchOLD));
        // The switch's OnBeat is subscribed to its listener's onBeat event for step 2.
        Beats(sw, 2).onBeat += sw.GetComponent<BeatSwitchOLD>().OnBeat;
        GameObject rail = Level.Active(Obj("Rail", Vector3.zero));
        // The lift sits in the floor line at x = 5 and moves between y = −1 and y = 2.
        GameObject lift = Level.Box("TouchMover", rail.transform, new Vector3(5f, -1f, 0f), Vector3.one, "Default", typeof(BoxCollider), typeof(Rigidbody), typeof(TouchMover));
        lift.GetComponent<Rigidbody>().isKinematic = true;
        TouchMover mover = lift.GetComponent<TouchMover>();
        mover.objectToMoveGfx = lift.GetComponent<Renderer>();
        mover.target1 = Point(new Vector3(5f, -1f, 0f));
        mover.target2 = Point(new Vector3(5f, 2f, 0f));
        foreach (GameObject go in new[] { touch, sw, lift }) Level.Active(go);

        // At step 6 the marker sits over the fired block, at x = 3.
        ToStep(6);
        Assert.Equal(3f, sequence.sequenceMarker.transform.position.x);
        // By step 8 the block has fired into a trigger, the marker is back on the pad, and the
        // switch's red channel matches the Wall material's.
        ToStep(8);
        Assert.True(fired.GetComponent<Collider2D>().isTrigger);
        Assert.Equal(touch.transform.position, sequence.sequenceMarker.transform.position);
        Assert.Equal(((Material)Resources.Load("Materials/Wall")).color.r, sw.GetComponent<Renderer>().material.color.r, 3);
        // Walking onto the lift at x = 5 raises it to y = 2 within 1.3 s, with the player on its
        // top at 2.5 + 0.5125 = 3.0125.
        EngineHost.Hold(KeyCode.RightArrow);
        while (player.transform.position.x < 5f) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(1.3f);
        Assert.Equal(2f, lift.transform.position.y, 3);
        Assert.Equal(3.0125f, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void BeatBlockGroupsSwitchTheirChildrenAndTheConveyorSphereKills()
    {
        Scene(0f);
        GameObject collection = Obj("Collection", Vector3.zero, typeof(BeatBlockCollection));
        BeatBlock[] pair = { Level.BeatBlock(collection.transform, new Vector3(-4f, 4f, 0f)), Level.BeatBlock(collection.transform, new Vector3(-3f, 4f, 0f)) };
        // The two blocks lose their own listeners so only the collection drives them. Destroy
        // takes effect at the end of the frame, before any beat.
        foreach (BeatBlock b in pair) UnityEngine.Object.Destroy(b.GetComponent<BeatListener>());
        // The collection's OnBeat is subscribed to its listener's onBeat event for steps 4 and 8.
        Beats(collection, 4, 8).onBeat += collection.GetComponent<BeatBlockCollection>().OnBeat;
        GameObject chain = Obj("Chain", Vector3.zero, typeof(BeatListener), typeof(BeatBlockSequence));
        // The chain has three plain boxes at x = 5, 6 and 7 as children, and its own listener on
        // steps 4, 6 and 8.
        Beats(chain, 4, 6, 8);
        chain.GetComponent<BeatBlockSequence>().isMaterialMaster = true;
        for (int i = 0; i < 3; i++)
            Level.Active(Level.Box("Link", chain.transform, new Vector3(5f + i, 4f, 0f), Vector3.one, "Default"));
        // A second sequence with one child and no listener.
        GameObject chain2 = Obj("Chain2", Vector3.zero, typeof(BeatBlockSequence));
        GameObject link2 = Level.Active(Level.Box("Link", chain2.transform, new Vector3(5f, 8f, 0f), Vector3.one, "Default"));
        GameObject conveyor = Obj("Conveyor", Vector3.zero, typeof(BeatListener), typeof(SphereConveyor));
        // The conveyor's children are Track (0) and Sphere (1), both at x = −4. Step 10 starts it,
        // and startFastTransBeat gets an empty listener.
        Level.Active(Level.Inactive("Track", conveyor.transform, new Vector3(-4f, 0f, 0f)));
        Level.Active(Level.Inactive("Sphere", conveyor.transform, new Vector3(-4f, 0f, 0f), typeof(MeshRenderer)));
        SphereConveyor sphere = conveyor.GetComponent<SphereConveyor>();
        sphere.moveDir = Vector3.right;
        sphere.beatStarted = Beats(conveyor, 10);
        sphere.startFastTransBeat = Beats(Level.Active(Obj("NoBeat", Vector3.zero)));
        foreach (GameObject go in new[] { collection, chain, chain2, conveyor }) Level.Active(go);

        // Half a second in, the sequences have turned their children into passable BeatBlocks, and
        // link2 carries exactly one BeatBlock.
        EngineHost.Seconds(0.5f);
        BeatBlock[] links = chain.GetComponent<BeatBlockSequence>().GetBeatBlocks().ToArray();
        Assert.Equal(3, links.Length);
        Assert.All(links, l => Assert.True(l.GetComponent<Collider2D>().isTrigger));
        Assert.True(link2.GetComponent<Collider2D>().isTrigger);
        Assert.Single(link2.GetComponents<BeatBlock>());
        // Step 4 reaches the pair through the collection.
        ToStep(4);
        Assert.All(pair, b => Assert.True(b.GetComponent<Collider2D>().isTrigger));
        // 0.3 s after step 4, the chain links are solid.
        EngineHost.Seconds(0.3f);
        Assert.All(links, l => Assert.False(l.GetComponent<Collider2D>().isTrigger));
        // The collection is deactivated before step 8, and its pair is still triggers after that
        // beat.
        collection.GetComponent<BeatBlockCollection>().DeactivateCollection();
        ToStep(6);
        ToStep(8);
        Assert.All(links, l => Assert.True(l.GetComponent<Collider2D>().isTrigger));
        Assert.All(pair, b => Assert.True(b.GetComponent<Collider2D>().isTrigger));
        Assert.False(player.IsDead());
        // By step 8 the sphere (child 1) has reached x = −1.6.
        Assert.Equal(-1.6f, conveyor.transform.GetChild(1).position.x, 3);
        // After step 10 starts the conveyor, the sphere kills the player within 0.8 s.
        ToStep(10);
        EngineHost.Seconds(0.8f);
        Assert.True(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void MoveToLaserMoverAndHoldMoverGoBetweenTheirTargets()
    {
        Scene(-20f);
        // MoveTo starts at x = 0, goes to x = 3 and then x = 6, waits 0.5 s at each, and moves
        // back from both.
        GameObject moveTo = Obj("MoveTo", new Vector3(0f, 5f, 0f), typeof(Rigidbody), typeof(MoveTo));
        moveTo.GetComponent<Rigidbody>().isKinematic = true;
        MoveTo to = moveTo.GetComponent<MoveTo>();
        to.target1 = Point(new Vector3(3f, 5f, 0f));
        to.target2 = Point(new Vector3(6f, 5f, 0f));
        to.waitTime = 0.5f;
        to.moveBack1 = to.moveBack2 = true;
        GameObject laser = Obj("LaserMover", Vector3.zero, typeof(LaserMover));
        LaserMover laserMover = laser.GetComponent<LaserMover>();
        laserMover.jumpType = LaserMover.JumpType.jumpB;
        // The laser mover's jumpB listener fires on steps 4 and 15.
        laserMover.jumpBeatB = Beats(Level.Active(Obj("JumpB", Vector3.zero)), 4, 15);
        laserMover.target1 = Point(new Vector3(0f, 8f, 0f));
        laserMover.target2 = Point(new Vector3(4f, 8f, 0f));
        laserMover.moveSpeed = 8f;
        // The hold mover starts at target1, (0, 12).
        GameObject hold = Obj("HoldMover", new Vector3(0f, 12f, 0f), typeof(LineRenderer), typeof(HoldMover));
        hold.GetComponent<HoldMover>().target1 = Point(new Vector3(0f, 12f, 0f));
        hold.GetComponent<HoldMover>().target2 = Point(new Vector3(0f, 15f, 0f));
        foreach (GameObject go in new[] { moveTo, laser, hold }) Level.Active(go);

        // 3 units at moveSpeed 3 take 1 s of music: half way after 0.5 s, within one physics step.
        EngineHost.Seconds(0.5f);
        Assert.InRange(moveTo.transform.position.x, 1.44f, 1.56f);
        // The laser mover waits at target1 until its first jump step.
        Assert.Equal(new Vector3(0f, 8f, 0f), laser.transform.position);
        // SendMessage calls MoveTo2 on the hold mover by name.
        hold.SendMessage("MoveTo2");
        // 0.6 s after step 4, the laser is at target2 (4 units at moveSpeed 8 take 0.5 s), and the
        // hold mover sits at target2 with the moverCharged colour.
        ToStep(4);
        EngineHost.Seconds(0.6f);
        Assert.Equal(new Vector3(4f, 8f, 0f), laser.transform.position);
        Assert.Equal(new Vector3(0f, 15f, 0f), hold.transform.position);
        Assert.Equal(((Material)Resources.Load("Materials/Mechanisms/Blocks/moverCharged")).color, hold.GetComponent<Renderer>().material.color);
        // At target1 after 1 s, on after the 0.5 s wait, at target2 from 2.5 s to 3 s.
        EngineHost.Seconds(2.75f - Time.time);
        Assert.Equal(6f, moveTo.transform.position.x, 3);
        // Step 15 sends the laser back to target1.
        ToStep(15);
        EngineHost.Seconds(0.6f);
        Assert.Equal(new Vector3(0f, 8f, 0f), laser.transform.position);
        // Leaving target2 at 3 s, MoveTo covers the 3 units back in 1 s and reaches target1 at 4
        // s, so 4.25 s falls within its 0.5 s wait there.
        EngineHost.Seconds(4.25f - Time.time);
        Assert.Equal(3f, moveTo.transform.position.x, 3);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ChasersExpandersAudioBlendsAndLaserHelpersDoTheirSmallEffects()
    {
        Scene(0f);
        // The chaser sits at (10, 5) with a killer child in killer material and a pivot at (14,
        // 5).
        GameObject chase = Obj("ChaseKiller", new Vector3(10f, 5f, 0f), typeof(ChaseKiller));
        chase.GetComponent<ChaseKiller>().killer = Level.Active(Level.Inactive("Killer", chase.transform, chase.transform.position, typeof(MeshRenderer)));
        chase.GetComponent<ChaseKiller>().killer.GetComponent<Renderer>().sharedMaterial = Level.killerMaterial;
        chase.GetComponent<ChaseKiller>().targetPivot = Point(new Vector3(14f, 5f, 0f));
        chase.GetComponent<ChaseKiller>().startTime = 0.5f;
        chase.GetComponent<ChaseKiller>().moveSpeed = 8f;
        GameObject noise = Obj("NoiseChaser", new Vector3(-20f, 0f, 0f), typeof(NoiseChaser));
        // The noise chaser's template is built by Obj but never activated.
        noise.GetComponent<NoiseChaser>().killerTemplate = Obj("NoiseKiller", new Vector3(0f, -50f, 0f), typeof(MeshRenderer));
        GameObject expand = Obj("ExpandBox", new Vector3(0f, 20f, 0f), typeof(MeshRenderer), typeof(ExpandBox));
        expand.GetComponent<ExpandBox>().expandCurve = Linear();
        // The blend box holds two AudioSources, is 4 wide on x, and sits beside the player.
        GameObject blend = Obj("AudioBlendBox", new Vector3(1f, 0f, 0f), typeof(AudioSource), typeof(AudioSource), typeof(AudioBlendBox), typeof(BlendBox));
        blend.transform.localScale = new Vector3(4f, 1f, 1f);
        blend.GetComponent<AudioBlendBox>().volumeCurve = Linear();
        // The blend sphere at (1, 0), scaled 4, drives both the source's volume (0.8 at rest) and
        // the low-pass cutoff through the linear curve.
        GameObject sphere = Obj("AudioBlendSphere", new Vector3(1f, 0f, 0f), typeof(SphereCollider), typeof(AudioSource), typeof(AudioLowPassFilter), typeof(AudioBlendSphere));
        sphere.GetComponent<SphereCollider>().isTrigger = true;
        sphere.transform.localScale = new Vector3(4f, 4f, 4f);
        AudioBlendSphere blendSphere = sphere.GetComponent<AudioBlendSphere>();
        blendSphere.setVolume = blendSphere.setLowPassFilter = true;
        blendSphere.audioSource = sphere.GetComponent<AudioSource>();
        blendSphere.audioSource.volume = 0.8f;
        blendSphere.lowPassFilter = sphere.GetComponent<AudioLowPassFilter>();
        blendSphere.lowPassBlendCurve01 = Linear();
        // The segment is a 3D trigger on the player at the origin.
        GameObject segment = Trigger3D("Segment", Vector3.zero, typeof(MeshRenderer), typeof(LaserBeamSegment));
        segment.GetComponent<LaserBeamSegment>().offMaterial = offMaterial;
        GameObject swipeLaser = Laser(new Vector3(10f, 10f, 0f), typeof(LaserBeamWithScale));
        GameObject swipeSeq = Obj("SwipeSequence", Vector3.zero, typeof(BeatListener), typeof(LaserBeamWithScaleSequence));
        // The swipe laser's sequence steps on 15, and the toggle's listener fires on step 4.
        Beats(swipeSeq, 15).GetComponent<LaserBeamWithScaleSequence>().lasers = new List<LaserBeamWithScale> { swipeLaser.GetComponent<LaserBeamWithScale>() };
        GameObject toggle = Obj("Toggle", Vector3.zero, typeof(ToggleLaserBeamSeqBeforeSwipe));
        toggle.GetComponent<ToggleLaserBeamSeqBeforeSwipe>().listener = Beats(Level.Active(Obj("ToggleBeat", Vector3.zero)), 4);
        toggle.GetComponent<ToggleLaserBeamSeqBeforeSwipe>().laserSequenceToToggle = new List<LaserBeamWithScaleSequence> { swipeSeq.GetComponent<LaserBeamWithScaleSequence>() };
        foreach (GameObject go in new[] { chase, noise, expand, blend, sphere, segment, swipeLaser, swipeSeq, toggle }) Level.Active(go);

        // Half a second in, the expand box has scale (8, 8, 1).
        EngineHost.Seconds(0.5f);
        Assert.Equal(new Vector3(8f, 8f, 1f), expand.transform.localScale);
        // Both box sources are at 0.25, the sphere's volume is half its 0.8, and the cutoff is
        // near 11000 Hz.
        Assert.All(blend.GetComponents<AudioSource>(), a => Assert.Equal(0.25f, a.volume, 2));
        Assert.Equal(0.4f, blendSphere.audioSource.volume, 2);
        Assert.InRange(blendSphere.lowPassFilter.cutoffFrequency, 10900f, 11200f);
        Assert.False(segment.GetComponent<Renderer>().enabled);
        Assert.False(chase.GetComponent<ChaseKiller>().killer.activeSelf);
        // SendMessage starts the chaser's killer by method name.
        chase.SendMessage("OnStartKiller");
        expand.GetComponent<ExpandBox>().StartExpand();
        // 0.25 s later the killer shows at about half alpha, and the expand box has shrunk to
        // between 2.5 and 3 on x.
        EngineHost.Seconds(0.25f);
        Assert.True(chase.GetComponent<ChaseKiller>().killer.activeSelf);
        Assert.InRange(chase.GetComponent<ChaseKiller>().killer.GetComponent<Renderer>().material.color.a, 0.4f, 0.6f);
        Assert.InRange(expand.transform.localScale.x, 2.5f, 3f);
        // The toggle on step 4 has turned the swipe sequence's laser off.
        ToStep(4);
        Assert.False(swipeLaser.GetComponent<Renderer>().enabled);
        // 0.8 s later the chaser is at x = 14 with its killer hidden, and the noise chaser has
        // moved right at 5 units/s from −20, within ±0.2.
        EngineHost.Seconds(0.8f);
        Assert.Equal(14f, chase.transform.position.x, 3);
        Assert.False(chase.GetComponent<ChaseKiller>().killer.activeSelf);
        Assert.InRange(noise.transform.position.x, -20f + 5f * Time.time - 0.2f, -20f + 5f * Time.time + 0.2f);
        Assert.False(player.IsDead());
        // Putting the segment in use kills the player standing in it within 0.1 s.
        segment.GetComponent<LaserBeamSegment>().SetSegmentInUse(true);
        EngineHost.Seconds(0.1f);
        Assert.True(player.IsDead());
        // Respawned away from the segment, its exit arrives after the respawn; walking back in kills again.
        player.RespawnPlayerCharacter(new Vector3(-3f, 0f, 0f), true);
        player.ResumeAfterDeath();
        EngineHost.Seconds(0.1f);
        EngineHost.Hold(KeyCode.RightArrow);
        while (player.transform.position.x < -0.5f && !player.IsDead()) EngineHost.Frame();
        // After the loop, 0.1 s more leaves the player dead again.
        EngineHost.Seconds(0.1f);
        Assert.True(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }
}
