/*
 * Tests of MyCharacterController walking, jumping, collisions, respawning, pausing, forced
 * movement and gravity in levels made of axis-aligned boxes. Scene places the player above a
 * 40-wide floor; Ceiling and Platform add a ceiling or a beat-driven moving platform. Near
 * compares positions within 0.001, and Hold presses a key for a fixed number of frames. Most
 * checks compare the player's y with Rest, or count the Killed, PreRespawned and Respawned events.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PlayerTests : World
{
    // Floor top at y=-0.5: a one-unit player rests 0.5125 above it.
    const float Rest = 0.0125f;

    /// <summary>
    /// Passing floor=false leaves the level without a floor, so the moving platform is the only
    /// ground.
    /// </summary>
    static MyCharacterController Scene(Vector3 start, bool floor = true)
    {
        Level.BeatMaster();
        MyCharacterController player = Level.Player(start);
        Level.Camera(player.gameObject);
        if (floor) Level.Active(Level.Box("Floor", null, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
        return player;
    }

    /// <summary>
    /// A box of height 1 centred at bottom+0.5 has its underside at bottom. For example,
    /// Ceiling(2f) spans y 2 to 3.
    /// </summary>
    static void Ceiling(float bottom)
    {
        Level.Active(Level.Box("Ceiling", null, new Vector3(0f, bottom + 0.5f, 0f), new Vector3(40f, 1f, 1f), "Default"));
    }

    /// <summary>A platform on the "Mover" layer going from x=0 to x=6 at 3 units/s from the first beat.</summary>
    static Mover Platform()
    {
        // A 3-wide box on the "Mover" layer, parented to a "Track" object and starting at x=0, so
        // at first it spans x -1.5 to 1.5.
        GameObject go = Level.Box("Mover", new GameObject("Track").transform, new Vector3(0f, -1f, 0f), new Vector3(3f, 1f, 1f), "Mover", typeof(BeatListener), typeof(Mover));
        go.GetComponent<BeatListener>().beatIds.Add(0);
        Mover mover = go.GetComponent<Mover>();
        mover.target1 = Make("Target1", new Vector3(0f, -1f, 0f));
        mover.target2 = Make("Target2", new Vector3(6f, -1f, 0f));
        mover.objectToMoveGfx = go.GetComponent<MeshRenderer>();
        // terminateBeat is a BeatListener with no beat ids added.
        mover.terminateBeat = Make("Never", Vector3.zero, typeof(BeatListener)).GetComponent<BeatListener>();
        return Level.Active(go).GetComponent<Mover>();
    }

    /// <summary>
    /// Distance is checked in all three axes, but the message prints only x and y.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.001f, "expected " + expected + ", was (" + actual.x + ", " + actual.y + ")");
    }

    /// <summary>
    /// The key is released only after the frames have run, so it is down for exactly that many
    /// frames.
    /// </summary>
    static void Hold(KeyCode key, int frames)
    {
        EngineHost.Hold(key);
        EngineHost.Frames(frames);
        EngineHost.Release(key);
    }

    /// <summary>
    /// The wall at x=4, 1 wide, has its left face at 3.5, so a player of half-width 0.5 stops at
    /// x=3. The killer box is centred at x=-4 and sits on the floor.
    /// </summary>
    [Fact]
    public void PlayerWalksJumpsLandsStopsAtWallAndDiesOnKiller()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        Level.Active(Level.Box("Wall", null, new Vector3(4f, 1f, 0f), new Vector3(1f, 4f, 1f), "Default"));
        Level.Killer(null, new Vector3(-4f, -0.25f, 0f), new Vector3(1f, 0.5f, 1f));
        int killed = 0;
        p.Killed += () => killed++;
        EngineHost.Frames(30);
        Assert.True(p.IsOnGround());
        Near(new Vector3(0f, Rest, 0f), p.transform.position);

        // Twelve frames of Right Arrow should move the player between 1 and 1.5 along the floor
        // without lifting it.
        Hold(KeyCode.RightArrow, 12);
        Assert.InRange(p.transform.position.x, 1f, 1.5f);
        Assert.Equal(Rest, p.transform.position.y, 0.001f);

        float top = 0f;
        bool left = false;
        EngineHost.Hold(KeyCode.Space);
        // Tracks the highest y reached and whether the player left the ground at least once while
        // Space stays held for 60 frames.
        for (int i = 0; i < 60; i++)
        {
            EngineHost.Frame();
            top = Mathf.Max(top, p.transform.position.y);
            left |= !p.IsOnGround();
        }
        EngineHost.Release(KeyCode.Space);
        Assert.True(left);
        Assert.InRange(top, 2.2f, 2.5f);
        Assert.True(p.IsOnGround());
        Assert.Equal(Rest, p.transform.position.y, 0.001f);

        Hold(KeyCode.RightArrow, 60);
        Assert.Equal(3f, p.transform.position.x, 0.001f);

        // Ninety frames of walking left reach the killer; Killed must fire once and the player
        // stays dead between -4 and -3.
        Hold(KeyCode.LeftArrow, 90);
        Assert.True(p.IsDead());
        Assert.Equal(1, killed);
        Assert.InRange(p.transform.position.x, -4f, -3f);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Ten more tiles overlap the Scene floor, making eleven. The walls at x=±2, 1 wide, have faces
    /// at ±1.5, so the player should stop at ±1.
    /// </summary>
    [Fact]
    public void ElevenFloorTilesUnderfootStillLetWallsStopThePlayer()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        for (int i = 0; i < 10; i++) Level.Active(Level.Box("Tile" + i, null, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
        Level.Active(Level.Box("WallR", null, new Vector3(2f, 1f, 0f), new Vector3(1f, 4f, 1f), "Default"));
        Level.Active(Level.Box("WallL", null, new Vector3(-2f, 1f, 0f), new Vector3(1f, 4f, 1f), "Default"));
        EngineHost.Frames(30);
        Hold(KeyCode.RightArrow, 30);
        Assert.Equal(1f, p.transform.position.x, 0.001f);
        Hold(KeyCode.LeftArrow, 60);
        Assert.Equal(-1f, p.transform.position.x, 0.001f);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// The trigger box at (2, 2) must not count as ground: snapping from (2, 5) reaches the floor
    /// at y=Rest. Without snapping the point comes back unchanged. At x=30, past the floor's end at
    /// 20, there is no ground and the point stays where it was.
    /// </summary>
    [Fact]
    public void RespawnPlacesOnGroundUnderThePointAfterPreRespawnedAndStaysDeadUntilResumed()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        GameObject trigger = Level.Box("Trigger", null, new Vector3(2f, 2f, 0f), Vector3.one, "Default");
        trigger.GetComponent<BoxCollider2D>().isTrigger = true;
        Level.Active(trigger);
        var events = new List<string>();
        p.PreRespawned += () => events.Add("pre@" + p.transform.position.x);
        p.Respawned += () => events.Add("re@" + p.transform.position.x);
        p.Killed += () => events.Add("killed");
        EngineHost.Frames(30);

        Near(new Vector3(2f, Rest, 0f), p.GetProperGroundSpawnPos(new Vector3(2f, 5f, 0f), true));
        Near(new Vector3(2f, 5f, 0f), p.GetProperGroundSpawnPos(new Vector3(2f, 5f, 0f), false));
        Near(new Vector3(30f, 5f, 0f), p.GetProperGroundSpawnPos(new Vector3(30f, 5f, 0f), true));

        // The second Kill must add no event. "pre@0" shows PreRespawned fires before the player is
        // moved, and "re@2" shows Respawned fires after.
        p.Kill();
        p.Kill();
        p.RespawnPlayerCharacter(new Vector3(2f, 5f, 0f), true);
        Assert.Equal(new[] { "killed", "pre@0", "re@2" }, events);
        Near(new Vector3(2f, Rest, 0f), p.transform.position);
        // A respawn without ground snapping at (-2, 5) must leave the player dead and still in
        // place for 10 frames, ignoring Right Arrow and gravity.
        p.RespawnPlayerCharacter(new Vector3(-2f, 5f, 0f), false);
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(10);
        Assert.True(p.IsDead());
        Near(new Vector3(-2f, 5f, 0f), p.transform.position);

        // Right Arrow is still held from before, so after resuming the player lands and walks past
        // x=2 through the trigger. A fresh Kill must count again.
        p.ResumeAfterDeath();
        EngineHost.Frames(60);
        Assert.False(p.IsDead());
        Assert.True(p.IsOnGround());
        Assert.True(p.transform.position.x > 2f);
        p.Kill();
        Assert.Equal(2, events.FindAll(e => e == "killed").Count);
    }

    /// <summary>
    /// While the move is forced, the held Left Arrow and Space are ignored: the player reaches x=3,
    /// stays grounded and faces right. Once the move stops, the held Left Arrow takes over and
    /// turns the player left.
    /// </summary>
    [Fact]
    public void ForceMoveWalksToTheTargetOverInputAndJumps()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        EngineHost.Frames(30);
        p.ForceMoveTo(3f);
        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Hold(KeyCode.Space);
        EngineHost.Frames(60);
        Assert.True(p.IsForceMoveActive());
        Assert.Equal(3f, p.transform.position.x, 0.01f);
        Assert.True(p.IsOnGround());
        Assert.Equal(1f, p.GetFacing());

        p.StopForceMoveTo();
        EngineHost.Frames(30);
        Assert.False(p.IsForceMoveActive());
        Assert.True(p.transform.position.x < 1f);
        Assert.Equal(-1f, p.GetFacing());
    }

    /// <summary>
    /// The pause starts three frames after spawning at y=3, while the player is still falling.
    /// Pausing logic must freeze both gravity and input, and after resuming the still-held Right
    /// Arrow takes effect.
    /// </summary>
    [Fact]
    public void PausedLogicFreezesThePlayerInTheAir()
    {
        MyCharacterController p = Scene(new Vector3(0f, 3f, 0f));
        EngineHost.Frames(3);
        p.PauseLogic();
        Vector3 at = p.transform.position;
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(30);
        Assert.True(p.IsLogicPause());
        Assert.Equal(at, p.transform.position);
        p.ResumeLogic();
        EngineHost.Frames(60);
        Assert.False(p.IsLogicPause());
        Assert.True(p.IsOnGround());
        Assert.True(p.transform.position.x > 1f);
    }

    /// <summary>
    /// With control paused, Right Arrow and Space are ignored but gravity still acts, so the player
    /// lands at x=0. Right Arrow stays held after the pause, so resuming moves the player right.
    /// </summary>
    [Fact]
    public void PausedControlIgnoresKeysButStillFalls()
    {
        MyCharacterController p = Scene(new Vector3(0f, 3f, 0f));
        p.PauseControl();
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Frames(60);
        Hold(KeyCode.Space, 10);
        Assert.True(p.IsOnGround());
        Near(new Vector3(0f, Rest, 0f), p.transform.position);

        p.ResumeControl();
        EngineHost.Frames(30);
        Assert.True(p.transform.position.x > 1f);
    }

    /// <summary>
    /// The test expects paused physics to hold the player at (0, 3), and the kill, respawn and
    /// resume sequence to free it so that it falls onto the floor at x=1.
    /// </summary>
    [Fact]
    public void PausedPhysicsHoldsThePlayerUntilRespawn()
    {
        MyCharacterController p = Scene(new Vector3(0f, 3f, 0f));
        p.SetPhysicsPaused(true);
        EngineHost.Frames(30);
        Near(new Vector3(0f, 3f, 0f), p.transform.position);
        p.Kill();
        p.RespawnPlayerCharacter(new Vector3(1f, 3f, 0f), false);
        p.ResumeAfterDeath();
        EngineHost.Frames(60);
        Near(new Vector3(1f, Rest, 0f), p.transform.position);
    }

    /// <summary>
    /// Without a floor, the player lands on the platform centred at x=0. The platform moves at 3
    /// units/s, so it needs 2 s to reach x=6. The first second's checks see a ground velocity of 3
    /// that is also the player's own velocity. After the jump the player keeps that speed in the
    /// air and lands at nearly the same offset. By 2.3 s the platform has stopped at 6, carrying
    /// the player there with zero velocity.
    /// </summary>
    [Fact]
    public void RidesAMoverAndLandsOnItAgainAfterAJump()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f), false);
        Mover mover = Platform();
        EngineHost.Seconds(1f);
        Assert.True(p.IsOnGround());
        Assert.Equal(3f, p.GetGroundVelocity().x, 0.01f);
        Assert.Equal(3f, p.GetVelocity().x, 0.01f);
        Assert.InRange(mover.transform.position.x, 2f, 4f);
        float offset = p.transform.position.x - mover.transform.position.x;
        Assert.InRange(offset, -1f, 1f);

        Hold(KeyCode.Space, 5);
        Assert.False(p.IsOnGround());
        Assert.Equal(3f, p.GetVelocity().x, 0.01f);
        EngineHost.Seconds(0.7f);
        Assert.True(p.IsOnGround());
        Assert.Equal(offset, p.transform.position.x - mover.transform.position.x, 0.05f);

        EngineHost.Seconds(0.6f);
        Assert.Equal(6f, mover.transform.position.x, 0.001f);
        Assert.Equal(6f + offset, p.transform.position.x, 0.05f);
        Assert.Equal(0f, p.GetVelocity().x, 0.01f);
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// The ceiling's underside is at y=2, so the player's centre can reach only 2-0.5125=1.4875.
    /// Contact must last exactly one frame without upward velocity. The i&gt;2 check skips the
    /// first frames, when the player is still on the floor at take-off.
    /// </summary>
    [Fact]
    public void JumpIntoACeilingStopsUnderItAndFallsBack()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        Ceiling(2f);
        EngineHost.Frames(30);
        EngineHost.Hold(KeyCode.Space);
        float top = 0f;
        int touched = 0, landed = -1;
        for (int i = 0; i < 60 && landed < 0; i++)
        {
            EngineHost.Frame();
            top = Mathf.Max(top, p.transform.position.y);
            if (p.IsTouchingCeiling()) { touched++; Assert.True(p.GetVelocity().y <= 0f); }
            if (i > 2 && p.IsOnGround()) landed = i;
        }
        Assert.Equal(1, touched);
        Assert.Equal(2f - 0.5125f, top, 0.001f);
        Assert.InRange(landed, 10, 30);
    }

    /// <summary>
    /// The ceiling's underside is at 12. Gravity of 50 pointing up should cap the rising speed at
    /// 20 and hold the player against the ceiling, which counts as touching but not as ground. A
    /// jump then pushes downward, and setting zero gravity makes the player fall back to the floor.
    /// </summary>
    [Fact]
    public void UpwardCustomGravityMakesTheCeilingTheGroundUntilCleared()
    {
        MyCharacterController p = Scene(new Vector3(0f, 1f, 0f));
        Ceiling(12f);
        EngineHost.Frames(30);
        p.SetCustomGravity(Vector2.up * 50f);
        float fastest = 0f;
        for (int i = 0; i < 60; i++) { EngineHost.Frame(); fastest = Mathf.Max(fastest, p.GetVelocity().y); }
        Assert.Equal(20f, fastest, 0.001f);
        Assert.True(p.IsTouchingCeiling());
        Assert.False(p.IsOnGround());
        Assert.Equal(12f - 0.5125f, p.transform.position.y, 0.001f);

        Hold(KeyCode.Space, 6);
        Assert.True(p.GetVelocity().y < 0f);
        Assert.True(p.transform.position.y < 11f);
        EngineHost.Frames(60);
        Assert.True(p.IsTouchingCeiling());

        p.SetCustomGravity(Vector2.zero);
        EngineHost.Frames(90);
        Assert.True(p.IsOnGround());
        Near(new Vector3(0f, Rest, 0f), p.transform.position);
    }
}
