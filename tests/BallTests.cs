/*
 * Play-mode tests of the reflection ball and the blocks it meets. Each test builds a small scene
 * from Level helpers, steps the engine with EngineHost, and checks positions, colours, sounds and
 * timings. Scene sets up the clock, player and floor, and Block, TriggerWithChild and Emitter add
 * the pieces. Emit fires a ball and finds the new PlayerReflectionBullet by comparing instances
 * before and after. Watch and Wrap turn frame-by-frame readings into change lists and grid
 * offsets. Distances and times are traced at the 7 units a second that one test asserts for a
 * ball.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BallTests : World
{
    /// <summary>
    /// Set by Scene; the receiver test never calls Scene, so there it stays null.
    /// </summary>
    MyCharacterController player;

    // Beat clock, camera and the player standing at (playerX, 0) on a floor.
    void Scene(float playerX = 0f)
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(playerX, 0.0125f, 0f));
        Level.Camera(player.gameObject);
        // The floor is centred under the player and is 20 units wide, one unit below the player's
        // feet.
        Level.Active(Level.Box("Floor", null, new Vector3(playerX, -1f, 0f), new Vector3(20f, 1f, 1f), "Default"));
        EngineHost.Frames(5);
    }

    // An inactive grey block with a 3D box collider and the given components.
    static GameObject Block(string name, Vector3 pos, params Type[] types)
    {
        // Built inactive so each test can set fields, trigger flags or scale before Level.Active
        // lets the components start.
        GameObject go = Level.Inactive(name, null, pos, typeof(BoxCollider), typeof(MeshRenderer));
        // Each block gets its own material in Color.gray, the off colour that the switch and
        // hold-switch asserts compare against.
        go.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Standard")) { color = Color.gray };
        foreach (Type t in types) go.AddComponent(t);
        return go;
    }

    // A trigger block with a renderer-only child block.
    static GameObject TriggerWithChild(string name, Vector3 pos, Type type)
    {
        GameObject go = Block(name, pos, type);
        go.GetComponent<Collider>().isTrigger = true;
        // The child is activated while its parent is still inactive, so it shows as soon as the
        // parent does. The blocks under test then work by toggling its activeSelf.
        Level.Active(Level.Inactive("Child", go.transform, pos + Vector3.up, typeof(MeshRenderer))).GetComponent<Renderer>().sharedMaterial = Level.blockMaterial;
        return Level.Active(go);
    }

    static BallEmitter Emitter(Vector3 pos, float yaw = 0f)
    {
        GameObject go = Level.Inactive("Emitter", null, pos, typeof(BallEmitter));
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        return Level.Active(go).GetComponent<BallEmitter>();
    }

    static PlayerReflectionBullet Emit(BallEmitter emitter)
    {
        // Single throws unless EmitBall creates exactly one new bullet during the call itself.
        PlayerReflectionBullet[] before = UnityEngine.Object.FindObjectsOfType<PlayerReflectionBullet>();
        emitter.EmitBall();
        return UnityEngine.Object.FindObjectsOfType<PlayerReflectionBullet>().Single(b => !before.Contains(b));
    }

    static Color ColorOf(GameObject go) { return go.GetComponent<Renderer>().material.color; }

    // The values a reading takes over the frames, each change once.
    static List<T> Watch<T>(Func<T> value, int frames)
    {
        var seen = new List<T>();
        T last = value();
        for (int i = 0; i < frames; i++)
        {
            EngineHost.Frame();
            // Reads the value twice on a changed frame, so the reading has to stay the same within
            // one frame.
            if (!value().Equals(last)) seen.Add(last = value());
        }
        return seen;
    }

    /// <summary>
    /// Reduces an x offset modulo 1.5 into -0.75..0.75. For example, 2.0 gives 2.0 - 1.5 * 1 = 0.5,
    /// and -1.0 gives -1.0 + 1.5 = 0.5. The value 1.5 is the 7 units a second of a ball times the
    /// 3/14 s beat step used in BeatClockTests.
    /// </summary>
    static float Wrap(float d) { return d - 1.5f * Mathf.Round(d / 1.5f); }

    [Fact]
    public void EmittedBallFliesBouncesOffASwitchAndIsCollectedByItsEmitterAtARemover()
    {
        Scene();
        // The switch sits at x=4 in the ball's lane at y=5, and the trigger remover sits mirrored
        // at x=-4.
        GameObject sw = Level.Active(Block("Switch", new Vector3(4f, 5f, 0f), typeof(Switch)));
        GameObject remover = Block("Remover", new Vector3(-4f, 5f, 0f), typeof(BulletRemover));
        remover.GetComponent<Collider>().isTrigger = true;
        Level.Active(remover);
        PlayerReflectionBullet ball = Emit(Emitter(new Vector3(0f, 5f, 0f)));
        // Set so that the respawn at the end runs the position-reset path on a ball that is
        // already gone.
        ball.resetPosOnPlayerDeath = true;
        int returned = 0;
        ball.BallReturned += b => returned++;
        // A ball from an emitter starts as a World ball with a red child.
        Assert.Equal(PlayerReflectionBullet.BallType.World, ball.GetBallType());
        Assert.Equal(Color.red, ColorOf(ball.transform.GetChild(0).gameObject));
        float start = Time.time;
        while (ball.GetVelocity().x > 0f && Time.time < start + 1f) EngineHost.Frame();
        // The switch face is at 4 - 0.5 = 3.5. At 7 units a second from x=0, the ball reaches it
        // in about 0.5 s.
        Assert.InRange(Time.time - start, 0.4f, 0.5f);
        Assert.InRange(ball.transform.position.x, 3f, 3.5f);
        Assert.Equal(Color.green, ColorOf(sw));
        float x = ball.transform.position.x;
        EngineHost.Seconds(0.3f);
        // 0.3 s leftward at 7 units a second is 2.1 units, checked to one decimal.
        Assert.Equal(x - 2.1f, ball.transform.position.x, 1);
        // Keeps the last position seen before the ball is destroyed; a destroyed Unity object
        // converts to false.
        while (ball && Time.time < start + 3f) { x = ball.transform.position.x; EngineHost.Frame(); }
        Assert.False(ball);
        // The remover's face is at -4 + 0.5 = -3.5, so the ball is collected just inside it.
        Assert.InRange(x, -3.5f, -3f);
        Assert.Equal(1, returned);
        // A respawn no longer resets the destroyed ball (Unity throws on a destroyed object's transform).
        Vector3 left = ball.transform.position;
        player.RespawnPlayerCharacter(Vector3.zero, true);
        Assert.Equal(left, ball.transform.position);
        Assert.Empty(EngineHost.Errors);
    }

    [Theory]
    [InlineData(0f)]
    [InlineData(180f)]
    public void BallsEmittedAtOtherTimesAndPlacesRunOnTheSameMusicGrid(float yaw)
    {
        // The player and its floor are put 20 units left of the emitters.
        Scene(-20f);
        PlayerReflectionBullet a = Emit(Emitter(new Vector3(0f, 5f, 0f), yaw));
        EngineHost.Seconds(0.37f);
        PlayerReflectionBullet b = Emit(Emitter(new Vector3(0.4f, 6f, 0f), yaw));
        // Just after the second emission, the two balls' offsets modulo one step's travel differ
        // by more than 0.15.
        Assert.True(Mathf.Abs(Wrap(a.transform.position.x - b.transform.position.x)) > 0.15f);
        EngineHost.Seconds(0.7f);
        // After 0.7 s more, the offsets agree within 0.05, so both balls now sit on the same grid.
        Assert.InRange(Wrap(a.transform.position.x - b.transform.position.x), -0.05f, 0.05f);
        // A yaw of 180 reverses the flight, with the same speed of 7 to three decimals.
        Assert.Equal(yaw == 0f ? 7f : -7f, b.GetVelocity().x, 3);
    }

    [Theory]
    [InlineData(PlayerReflectionBullet.BallType.World, 0f, true)]
    [InlineData(PlayerReflectionBullet.BallType.World, 0.6f, false)]
    [InlineData(PlayerReflectionBullet.BallType.Green, 0.6f, false)]
    public void WorldBallKillsThePlayerOthersAreCollectedFartherOutButOnlyAfterLeavingThePlayer(PlayerReflectionBullet.BallType type, float dy, bool kills)
    {
        Scene();
        // The wall's face is at x=2.5. Scaled 4 high, it covers y -2..2, so a ball at dy 0 or 0.6
        // bounces back toward the player.
        GameObject wall = Block("Wall", new Vector3(3f, 0f, 0f));
        wall.transform.localScale = new Vector3(1f, 4f, 1f);
        Level.Active(wall);
        BallEmitter emitter = Emitter(Vector3.zero);
        PlayerReflectionBullet ball = Emit(emitter);
        // Re-spawns the emitted ball at the player, dy higher, flying right, with the chosen type
        // and this emitter.
        ball.SpawnBullet(player.transform.position + Vector3.up * dy, Vector3.right, type, emitter);
        float start = Time.time;
        EngineHost.Seconds(0.2f);
        // For the first 0.2 s the ball starts inside or next to the player, yet it neither kills
        // nor gets collected.
        Assert.True(ball && !player.IsDead());
        while (ball && !player.IsDead() && Time.time < start + 1f) EngineHost.Frame();
        Assert.Equal(kills, player.IsDead());
        // A World ball survives killing the player; other types are destroyed when collected.
        Assert.Equal(type == PlayerReflectionBullet.BallType.World, (bool)ball);
        // Going out to x=2.5 and back takes 5/7, about 0.71 s. An end between 0.5 and 0.7 s
        // therefore means the hit comes before the ball is back at its spawn point.
        if (kills || !ball) Assert.InRange(Time.time - start, 0.5f, 0.7f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SwitchFlipsOnEachHitUnlessLockedOnUntilUnlocked(bool lockedOn)
    {
        Scene();
        // The switch is at x=2 and the wall at x=-2, both in the ball's lane. The second switch at
        // y=9 is out of the lane and never hit.
        GameObject go = Block("Switch", new Vector3(2f, 5f, 0f), typeof(Switch));
        go.GetComponent<Switch>().lockedOnState = lockedOn;
        Level.Active(go);
        GameObject on = Block("SwitchOn", new Vector3(0f, 9f, 0f), typeof(Switch));
        on.GetComponent<Switch>().startOn = true;
        Level.Active(on);
        Level.Active(Block("Wall", new Vector3(-2f, 5f, 0f)));
        Emit(Emitter(new Vector3(0f, 5f, 0f)));
        List<Color> seen = Watch(() => ColorOf(go), 150);
        // Unlocked, the switch flips on each of three hits (green, gray, green). Locked on, it
        // turns green once and stays green.
        Assert.Equal(lockedOn ? new[] { Color.green } : new[] { Color.green, Color.gray, Color.green }, seen);
        // Unlocking turns the switch off at once, and the ball's next hit lights it again.
        go.GetComponent<Switch>().OnUnlockAndTurnOff();
        Assert.Equal(Color.gray, ColorOf(go));
        Assert.Equal(new[] { Color.green }, Watch(() => ColorOf(go), 60));
        // startOn lights a switch that no ball has touched.
        Assert.Equal(Color.green, ColorOf(on));
        on.GetComponent<Switch>().OnUnlockAndTurnOff();
        Assert.Equal(Color.gray, ColorOf(on));
    }

    /// <summary>
    /// A Bullet that is not a PlayerReflectionBullet, so the receivers below get a non-ball.
    /// </summary>
    class Shot : Bullet { }

    [Fact]
    public void ReceiversIgnoreABulletThatIsNoBall()
    {
        // Needs no Scene, since the hits are called directly with a default RaycastHit.
        GameObject go = Level.Active(Block("Receiver", Vector3.zero, typeof(BallHitReturn), typeof(HoldSwitch), typeof(Shot)));
        Shot shot = go.GetComponent<Shot>();
        EngineHost.Frame();
        Color off = ColorOf(go);
        go.GetComponent<BallHitReturn>().BulletHit(new RaycastHit(), shot);
        // Checks the onlyPlayerBalls branch as well as the default one.
        go.GetComponent<BallHitReturn>().onlyPlayerBalls = true;
        go.GetComponent<BallHitReturn>().BulletHit(new RaycastHit(), shot);
        go.GetComponent<HoldSwitch>().BulletHit(new RaycastHit(), shot);
        Assert.Equal(off, ColorOf(go));
        // The shot is neither held nor returned, so it stays where it was built.
        Assert.Equal(Vector3.zero, shot.transform.position);
    }

    [Fact]
    public void OnOffBlockTogglesItsChildOncePerPassOfABall()
    {
        Scene();
        // The trigger is at x=2 between walls at -2 and 5, so the ball passes through it in both
        // directions.
        GameObject go = TriggerWithChild("OnOff", new Vector3(2f, 5f, 0f), typeof(OnOffBlock));
        GameObject child = go.transform.GetChild(0).gameObject;
        Level.Active(Block("WallL", new Vector3(-2f, 5f, 0f)));
        Level.Active(Block("WallR", new Vector3(5f, 5f, 0f)));
        EngineHost.Frame();
        Emit(Emitter(new Vector3(0f, 5f, 0f)));
        // The first pass switches the child off within 20 frames and starts the block's sound.
        Assert.Equal(new[] { false }, Watch(() => child.activeSelf, 20));
        Assert.True(go.GetComponentInChildren<AudioSource>().isPlaying);
        // Each later pass toggles the child once, whichever way the ball moves.
        Assert.Equal(new[] { true, false, true }, Watch(() => child.activeSelf, 180));
    }

    [Fact]
    public void BlockEmitterShowsItsBlockForAWhileWhenABallPassesThrough()
    {
        Scene();
        GameObject go = TriggerWithChild("BlockEmitter", new Vector3(2f, 5f, 0f), typeof(BlockEmitter));
        GameObject child = go.transform.GetChild(0).gameObject;
        EngineHost.Frame();
        Assert.False(child.activeSelf);
        PlayerReflectionBullet ball = Emit(Emitter(new Vector3(0f, 5f, 0f)));
        while (!child.activeSelf && Time.time < 1f) EngineHost.Frame();
        float shown = Time.time;
        // The trigger's face is at 2 - 0.5 = 1.5, so the ball shows the block while between 1 and
        // 2.
        Assert.InRange(ball.transform.position.x, 1f, 2f);
        Assert.True(go.GetComponentInChildren<AudioSource>().isPlaying);
        while (child.activeSelf && Time.time < 2f) EngineHost.Frame();
        // The block stays shown for about 0.6 s, checked to one decimal.
        Assert.Equal(0.6f, Time.time - shown, 1);
        EngineHost.Seconds(1f);
        // With no wall, the ball does not come back, so the block stays hidden.
        Assert.False(child.activeSelf);
    }

    [Fact]
    public void HoldSwitchHoldsOneBallUntilItIsCollectedThenTakesTheNext()
    {
        Scene();
        GameObject go = Block("Hold", new Vector3(3f, 5f, 0f), typeof(HoldSwitch));
        // Hides the held ball's renderer and light, as asserted below.
        go.GetComponent<HoldSwitch>().hideBallWhenHit = true;
        Level.Active(go);
        Level.Active(Block("Wall", new Vector3(-3f, 5f, 0f)));
        BallEmitter emitter = Emitter(new Vector3(0f, 5f, 0f));
        PlayerReflectionBullet first = Emit(emitter);
        EngineHost.Seconds(1f);
        // A held ball sits at the switch's x and y, pulled 0.4 toward negative z.
        Vector3 held = new Vector3(3f, 5f, -0.4f);
        // A lit hold switch is a quarter of the way from gray to white.
        Color lit = Color.Lerp(Color.gray, Color.white, 0.25f);
        Assert.Equal(held, first.transform.position);
        Assert.Equal(lit, ColorOf(go));
        Assert.False(first.GetComponentInChildren<Renderer>().enabled);
        Assert.False(first.GetComponentInChildren<Light>().enabled);
        PlayerReflectionBullet second = Emit(emitter);
        EngineHost.Seconds(0.6f);
        // While one ball is held, the second bounces off the switch instead of being caught.
        Assert.True(second.GetVelocity().x < 0f);
        Assert.Equal(held, first.transform.position);
        // Collecting destroys the held ball on the next frame and turns the switch gray.
        first.CollectBall();
        EngineHost.Frame();
        Assert.False(first);
        Assert.Equal(Color.gray, ColorOf(go));
        // The second ball, bouncing between the wall at -3 and the switch, is caught within 1.5 s.
        EngineHost.Seconds(1.5f);
        Assert.Equal(held, second.transform.position);
        Assert.Equal(lit, ColorOf(go));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DirectionHoldsTheBallThenSendsItAlongItsRightAxis()
    {
        Scene();
        GameObject go = Block("Direction", new Vector3(3f, 5f, 0f), typeof(Direction));
        // A 90 degree turn about z points the block's right axis along +y.
        go.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
        Level.Active(go);
        PlayerReflectionBullet ball = Emit(Emitter(new Vector3(0f, 5f, 0f)));
        while (ball.GetVelocity().x > 1f && Time.time < 1f) EngineHost.Frame();
        Vector3 turned = ball.transform.position;
        // The ball is stopped on the block's centre line with its speed already set to 7 upward.
        Assert.Equal(3f, turned.x, 3);
        Assert.InRange(turned.y, 5.55f, 5.7f);
        Assert.Equal(7f, ball.GetVelocity().y, 4);
        EngineHost.Seconds(0.15f);
        // It is held still for at least 0.15 s before it moves.
        Assert.Equal(turned, ball.transform.position);
        EngineHost.Seconds(0.35f);
        Assert.Equal(3f, ball.transform.position.x, 3);
        // 0.35 s at 7 units a second would be 2.45 units. The 1.3..2.2 range allows for part of
        // that time still being held.
        Assert.InRange(ball.transform.position.y, turned.y + 1.3f, turned.y + 2.2f);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BounceMoverCoastsOutToItsTargetAtMostAndComesBack(bool body)
    {
        Scene();
        // An empty object whose position is the mover's farthest point.
        GameObject target = Level.Active(Level.Inactive("Target", null, new Vector3(1.2f, 5f, 0f)));
        GameObject go = Block("Mover", new Vector3(0f, 5f, 0f), typeof(LineRenderer), typeof(BounceMover));
        // The same motion is checked with a kinematic Rigidbody on the mover.
        if (body) go.AddComponent<Rigidbody>().isKinematic = true;
        go.GetComponent<BounceMover>().target = target;
        BounceMover mover = Level.Active(go).GetComponent<BounceMover>();
        EngineHost.Frame();
        mover.Bounce();
        float far = 0f;
        // Tracks the largest x over 90 frames of the bounce.
        for (int i = 0; i < 90; i++) { EngineHost.Frame(); far = Mathf.Max(far, go.transform.position.x); }
        // The mover reaches x=1.2 to four decimals and never passes it.
        Assert.Equal(1.2f, far, 4);
        // By the end of the 90 frames it is on its way back.
        Assert.InRange(go.transform.position.x, 0.1f, 1.1f);
        EngineHost.Seconds(0.6f);
        // 0.6 s later it is exactly back at its start.
        Assert.Equal(new Vector3(0f, 5f, 0f), go.transform.position);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void BounceSoundWaitsForTheNextBeatAndComesFromTheWallsMaterialSound(bool material)
    {
        Scene();
        GameObject wall = Block("Wall", new Vector3(2f, 5f, 0f));
        if (material)
        {
            // A one-second clip on a child of the wall. It does not play on awake and has
            // playDefaultSound off, so it sounds only when a ball bounces.
            GameObject sound = Level.Inactive("Sound", wall.transform, wall.transform.position, typeof(AudioSource), typeof(MaterialSoundReflectionBall));
            sound.GetComponent<AudioSource>().clip = AudioClip.Create("s", 44100, 1, 44100, false);
            sound.GetComponent<AudioSource>().playOnAwake = false;
            sound.GetComponent<MaterialSoundReflectionBall>().playDefaultSound = false;
            Level.Active(sound);
        }
        Level.Active(wall);
        PlayerReflectionBullet ball = Emit(Emitter(new Vector3(0f, 5f, 0f)));
        AudioSource own = ball.GetComponent<AudioSource>();
        while (ball.GetVelocity().x > 0f) EngineHost.Frame();
        bool beat = false;
        // Subscribed only after the bounce, so the flag marks the first high-res beat after it.
        Globals.beatMaster.onHighResBeat += () => beat = true;
        // Before that beat, neither the ball's own source nor the wall's sound is playing.
        while (!beat) { Assert.False(own.isPlaying || (material && wall.GetComponentInChildren<AudioSource>().isPlaying)); EngineHost.Frame(); }
        // On the beat, the ball plays its own sound only when the wall has no material sound;
        // otherwise the wall's source plays instead.
        Assert.Equal(!material, own.isPlaying);
        if (material) Assert.True(wall.GetComponentInChildren<AudioSource>().isPlaying);
    }
}
