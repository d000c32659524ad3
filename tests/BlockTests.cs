using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BlockTests : World
{
    const float Step = 60f / 140f / 2f;
    MyCharacterController player;
    Transform level;

    // Beat clock, colour systems, camera, and the player spawned at x on a floor whose top is y = -0.5
    // (control is back after about 0.47 s); solid3D makes the player's 3D box collide with the 3D blocks.
    void Scene(float x = 0f, bool solid3D = false, float y = 0.5f)
    {
        Level.BeatMaster();
        Level.ColorSystems();
        player = Level.Player(new Vector3(x, 0.0125f, 0f));
        player.transform.GetChild(0).GetComponent<BoxCollider>().isTrigger = !solid3D;
        Level.Camera(player.gameObject);
        level = Level.Levels(new Vector3(x, y, 0f)).transform;
        Level.Active(Level.Box("Floor", level, new Vector3(0f, -1f, 0f), new Vector3(60f, 1f, 1f), "Default"));
        Level.LevelsManager();
    }

    GameObject Obj(string name, Vector3 pos, params Type[] types)
    {
        return Level.Inactive(name, level, pos, types);
    }

    GameObject Point(Vector3 pos)
    {
        return Level.Active(Obj("Point", pos));
    }

    static BeatListener Beats(GameObject go, params int[] ids)
    {
        BeatListener l = go.GetComponent<BeatListener>() ?? go.AddComponent<BeatListener>();
        l.beatIds = new List<int>(ids);
        return l;
    }

    // Runs until just after global step n.
    static void ToStep(float n)
    {
        EngineHost.Seconds(n * Step + 0.03f - Time.time);
    }

    [Fact]
    public void BeatBlockIsAWallUntilItsBeatThenPassableAndKillsThePlayerInsideWhenItTurnsSolid()
    {
        Scene();
        BeatBlock block = Level.BeatBlock(level, new Vector3(4f, 0.0125f, 0f), 6, 14);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1.2f);
        Assert.Equal(3f, player.transform.position.x, 2);
        Assert.False(block.GetComponent<Collider2D>().isTrigger);
        ToStep(6);
        Assert.True(block.GetComponent<Collider2D>().isTrigger);
        Assert.False(block.GetComponent<Renderer>().enabled);
        while (player.transform.position.x < 4f) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(14 * Step - 0.05f - Time.time);
        Assert.False(player.IsDead());
        ToStep(14);
        Assert.False(block.GetComponent<Collider2D>().isTrigger);
        Assert.True(player.IsDead());
        Assert.Empty(EngineHost.Errors);
    }

    ScaleBeatBlock ScaleBlock(Vector3 pos, bool startSmall, bool stayKiller, params int[] beats)
    {
        GameObject go = Obj("ScaleBlock", pos, typeof(BeatListener), typeof(ScaleBeatBlock));
        Beats(go, beats);
        GameObject killer = Level.Box("KillerBlock", go.transform, pos, Vector3.one, "Default", typeof(Killer));
        killer.GetComponent<BoxCollider2D>().isTrigger = true;
        ScaleBeatBlock block = go.GetComponent<ScaleBeatBlock>();
        block.killerBlock = Level.Active(killer);
        block.startSmall = startSmall;
        block.stayKillerInSmallSize = stayKiller;
        Level.Active(go);
        return block;
    }

    [Fact]
    public void ScaleBeatBlockKillsWhileScalingButNotAtRest()
    {
        Scene(-3f);
        ScaleBeatBlock block = ScaleBlock(new Vector3(3f, 0f, 0f), true, false, 4, 12);
        GameObject killer = block.killerBlock;
        ToStep(4);
        Assert.Equal(LayerMask.NameToLayer("Killer"), killer.layer);
        Assert.True(killer.GetComponent<Renderer>().enabled);
        EngineHost.Seconds(0.4f);
        Assert.False(block.GetIsSmall());
        Assert.Equal(4.5f, block.transform.localScale.x, 3);
        Assert.Equal(LayerMask.NameToLayer("Default"), killer.layer);
        EngineHost.Hold(KeyCode.RightArrow);
        while (player.transform.position.x < 1.5f) EngineHost.Frame();
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(12 * Step - 0.05f - Time.time);
        Assert.False(player.IsDead());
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
        ScaleBlock(new Vector3(0f, 0f, 0f), true, stayKiller, 15);
        EngineHost.Seconds(1f);
        Assert.Equal(dead, player.IsDead());
    }

    JumpBlock Pad(float x, params int[] beats)
    {
        GameObject go = Level.Box("JumpBlock", level, new Vector3(x, -1f, 0f), Vector3.one, "Default", typeof(BeatListener), typeof(JumpBlock));
        Beats(go, beats);
        return Level.Active(go).GetComponent<JumpBlock>();
    }

    [Theory]
    [InlineData(0f, true)]
    [InlineData(3f, false)]
    public void JumpBlockLaunchesThePlayerOnItsPadOnTheThirdBeat(float playerX, bool launched)
    {
        Scene(playerX);
        Pad(0f, 4, 6, 8);
        ToStep(6);
        Assert.True(player.IsOnGround());
        ToStep(8);
        float top = player.transform.position.y;
        for (int i = 0; i < 40; i++, EngineHost.Frame()) top = Mathf.Max(top, player.transform.position.y);
        Assert.Equal(launched, top > 3.5f);
        if (launched) Assert.InRange(top, 3.5f, 4.1f);
        else Assert.InRange(top, 0f, 0.02f);
    }

    [Fact]
    public void CeilingWarpBlockFliesTheStandingPlayerToTheCeilingAgainstGravity()
    {
        Scene(0f, true);
        Level.Active(Level.Box("Ceiling", level, new Vector3(0f, 6f, 0f), new Vector3(10f, 1f, 1f), "Default"));
        GameObject zone = Level.Active(Obj("CameraZone", Vector3.zero, typeof(CameraZone)));
        GameObject go = Level.Box("CeilingWarp", level, new Vector3(0f, -1f, 0f), Vector3.one, "Default", typeof(BoxCollider), typeof(BeatListener), typeof(CeilingWarpBlock));
        Beats(go, 4, 6, 8);
        go.GetComponent<CeilingWarpBlock>().cameraZone = zone.GetComponent<CameraZone>();
        Level.Active(go);
        ToStep(8);
        EngineHost.Seconds(0.1f);
        Assert.Equal(12f, player.GetVelocity().y, 3);
        bool touched = false;
        for (int i = 0; i < 60 && !touched; i++, EngineHost.Frame()) touched = player.IsTouchingCeiling();
        Assert.True(touched);
        Assert.Equal(5.5f - 0.5125f, player.transform.position.y, 2);
        EngineHost.Seconds(1f);
        Assert.True(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void MoverCarriesThePlayerStandingOnItToItsOtherTargetOnTheBeat()
    {
        Scene(2f);
        GameObject rail = Level.Active(Obj("Rail", Vector3.zero));
        GameObject go = Level.Box("Mover", rail.transform, new Vector3(2f, -0.5f, 0f), new Vector3(2f, 0.5f, 1f), "Mover", typeof(BeatListener), typeof(Mover));
        Beats(go, 4, 20);
        Mover mover = go.GetComponent<Mover>();
        mover.target1 = Point(new Vector3(2f, -0.5f, 0f));
        mover.target2 = Point(new Vector3(8f, -0.5f, 0f));
        mover.terminateBeat = Beats(Level.Active(Obj("Never", Vector3.zero)), new int[0]);
        mover.objectToMoveGfx = go.GetComponent<Renderer>();
        Level.Active(go);
        EngineHost.Seconds(4 * Step - 0.05f - Time.time);
        Assert.Equal(2f, player.transform.position.x, 2);
        EngineHost.Seconds(1f);
        Assert.Equal(3f, mover.GetGroundVelocity().x, 2);
        Assert.Equal(player.transform.position.x, go.transform.position.x, 2);
        EngineHost.Seconds(1.3f);
        Assert.Equal(8f, go.transform.position.x, 3);
        Assert.Equal(8f, player.transform.position.x, 2);
        Assert.True(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    Swapper SwapBlock(Vector3 pos, GameObject partner)
    {
        GameObject go = Level.Box("Swapper", level, pos, Vector3.one, partner ? "Swapper" : "Default", typeof(AudioSource), typeof(Swapper));
        go.GetComponent<MeshRenderer>().enabled = false;
        GameObject anim = Level.Inactive("Anim", go.transform, pos, typeof(Animation), typeof(MeshRenderer));
        anim.GetComponent<MeshRenderer>().sharedMaterial = Level.blockMaterial;
        anim.GetComponent<Animation>().clip = new AnimationClip { name = "swap", length = 1f };
        Swapper swapper = go.GetComponent<Swapper>();
        swapper.animationObject = Level.Active(anim).GetComponent<Animation>();
        swapper.activeBlock = Level.Active(Level.Inactive("Active", go.transform, pos, typeof(MeshRenderer))).GetComponent<Renderer>();
        swapper.swapAudio = go.GetComponent<AudioSource>();
        swapper.secondSwapper = partner;
        return Level.Active(go).GetComponent<Swapper>();
    }

    [Fact]
    public void SwapperTouchedFadesOutAfterItsSwapTimeAndMakesItsPartnerSolid()
    {
        Scene(0f, false, 3f);
        Swapper second = SwapBlock(new Vector3(4f, 1f, 0f), null);
        Swapper first = SwapBlock(new Vector3(0f, 1f, 0f), second.gameObject);
        EngineHost.Seconds(0.5f);
        Material firstMaterial = first.animationObject.GetComponent<Renderer>().sharedMaterial;
        Material secondMaterial = second.animationObject.GetComponent<Renderer>().sharedMaterial;
        Assert.Equal(2.0125f, player.transform.position.y, 3);
        Assert.True(first.IsEnabled());
        Assert.False(second.IsEnabled());
        Assert.Equal(0.2f, secondMaterial.GetFloat("_Opacity"), 3);
        Assert.True(first.activeBlock.enabled);
        EngineHost.Seconds(1.2f);
        Assert.True(first.IsEnabled());
        EngineHost.Seconds(0.6f);
        Assert.False(first.IsEnabled());
        Assert.Equal(LayerMask.NameToLayer("Player"), first.gameObject.layer);
        Assert.InRange(firstMaterial.GetFloat("_Opacity"), 0f, 0.2f);
        Assert.True(second.IsEnabled());
        Assert.Equal(LayerMask.NameToLayer("Swapper"), second.gameObject.layer);
        Assert.Equal(1f, secondMaterial.GetFloat("_Opacity"));
        EngineHost.Seconds(0.5f);
        Assert.Equal(0.0125f, player.transform.position.y, 2);
        Assert.Empty(EngineHost.Errors);
    }

    GameObject Sound()
    {
        return Level.Active(Obj("Sound", Vector3.zero, typeof(AudioSource)));
    }

    [Fact]
    public void TeleportBlockCarriesTheGroundedPlayerAndTheCameraToItsTargetAfterItsBeats()
    {
        Scene(0f, true);
        Level.Active(Level.Box("Basement", level, new Vector3(0f, -7.5f, 0f), new Vector3(6f, 1f, 1f), "Default"));
        GameObject go = Obj("TeleportBlock", new Vector3(0f, -1f, 0f), typeof(BoxCollider2D), typeof(BoxCollider), typeof(LineRenderer), typeof(BeatListener), typeof(TeleportBlock));
        Beats(go, 4);
        go.GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        TeleportBlock block = go.GetComponent<TeleportBlock>();
        block.moverObject = Level.Active(Obj("Mover", new Vector3(0f, 0f, -1f), typeof(MeshRenderer)));
        block.target = Point(new Vector3(0f, -6f, 0f));
        block.moveTime = 1f;
        block.moveBeatCount = 12;
        block.teleportBeatSoundPrefab = block.teleportStartSoundPrefab = Sound();
        Level.Active(go);
        CameraScript cam = Globals.Camera.GetComponent<CameraScript>();
        ToStep(4);
        Assert.Empty(EngineHost.Errors);
        Assert.True(player.IsLogicPause());
        Assert.True(block.moverObject.GetComponent<Renderer>().enabled);
        GameObject camTarget = cam.targetObject;
        Assert.NotSame(player.gameObject, camTarget);
        EngineHost.Seconds(1.5f);
        Assert.Equal(-6f, block.moverObject.transform.position.y, 3);
        Assert.Equal(new Vector3(0f, -6f, 0f), camTarget.transform.position);
        Assert.Equal(0f, player.transform.position.x, 3);
        Assert.True(player.transform.position.y > 0f);
        ToStep(16);
        Assert.False(player.IsLogicPause());
        Assert.Same(player.gameObject, cam.targetObject);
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
        SpeedBoostManager boost = player.gameObject.AddComponent<SpeedBoostManager>();
        GameObject go = Level.Box("SpeedBlock", level, new Vector3(30f, -1f, 0f), new Vector3(58f, 1f, 1f), "Default", typeof(BoxCollider), typeof(SpeedBlock));
        go.GetComponent<SpeedBlock>().startActive = active;
        Level.Active(go);
        EngineHost.Seconds(0.5f);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(1.5f);
        Assert.Equal(speed, player.GetVelocity().x, 2);
        Assert.Equal(active ? 1f : 0f, boost.GetSpeedScale());
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(0.6f);
        Assert.Equal(0f, boost.GetSpeedScale());
        Assert.Empty(EngineHost.Errors);
    }
}
