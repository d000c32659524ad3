/*
 * Drives the camera scripts through a simulated engine host. Each test builds a small level with
 * Scene, feeds keyboard input and frame or time steps, then reads the camera's offset, position,
 * orthographic size and viewport. The x and y of the camera offset shift the view from the player,
 * and its z is used as the orthographic size. Zones blend the camera between the default offset
 * and their own target. Most tests end by checking that the host reported no errors.
 */
using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CameraTests : World
{
    readonly ITestOutputHelper log;
    public CameraTests(ITestOutputHelper log) { this.log = log; }

    /// <summary>
    /// Set by Scene, which each test calls first.
    /// </summary>
    MyCharacterController player;
    CameraScript cam;

    // Player at x=0 on a floor (top y=-0.5) from x=-6 to 44, the camera following it with offset (0,2) and zoom 8.
    void Scene()
    {
        player = Level.Player(new Vector3(0f, 1f, 0f));
        Level.Active(Level.Box("Floor", null, new Vector3(19f, -1f, 0f), new Vector3(50f, 1f, 1f), "Default"));
        cam = Level.Camera(player.gameObject);
        cam.defaultOffset = new Vector3(0f, 2f, 8f);
    }

    CameraZone Zone(Vector3 position, Vector3 size, Vector3 target)
    {
        // The object is created inactive so that the collider and zone settings are in place
        // before Unity runs the components' Awake and OnEnable on activation.
        GameObject go = Level.Inactive("CameraZone", null, position, typeof(BoxCollider2D), typeof(CameraZone));
        go.GetComponent<BoxCollider2D>().isTrigger = true;
        // With the box collider's default unit size, the scale is the zone's extent: a size of
        // (20,6,1) at x=20 covers x from 10 to 30.
        go.transform.localScale = size;
        CameraZone zone = go.GetComponent<CameraZone>();
        zone.activateUsingTrigger = true;
        zone.zoneTarget = target;
        zone.blendInTime = zone.blendOutTime = 1f;
        return Level.Active(go).GetComponent<CameraZone>();
    }

    void Follows(Vector3 offset)
    {
        // Camera x and y must equal the player's position plus the offset to four decimals. The
        // camera's z stays at -10 whatever the offset's z, and that z must instead match the
        // orthographic size.
        Assert.Equal(offset, cam.GetCurrentOffset());
        Assert.Equal(player.transform.position.x + offset.x, cam.transform.position.x, 4);
        Assert.Equal(player.transform.position.y + offset.y, cam.transform.position.y, 4);
        Assert.Equal(-10f, cam.transform.position.z);
        Assert.Equal(offset.z, cam.GetComponent<Camera>().orthographicSize, 1);
    }

    [Fact]
    public void CameraFollowsWithOffsetAndZoomAZoneBlendsInAndOutAndParallaxTrailsAtItsFraction()
    {
        Scene();
        Zone(new Vector3(20f, 1f, 0f), new Vector3(20f, 6f, 1f), new Vector3(0f, 4f, 12f));
        GameObject bg = Level.Active(Level.Inactive("Background", null, new Vector3(2f, 5f, 20f), typeof(Parallax)));
        bg.GetComponent<Parallax>().followCamFractionX = 0.5f;
        EngineHost.Frame();
        // One frame in, the size is 10 − 2/3 ≈ 9.33, not the zoom of 8 that Follows confirms a
        // second later, so the size eases toward its target.
        Assert.Equal(10f - 2f / 3f, cam.GetComponent<Camera>().orthographicSize, 4);
        EngineHost.Seconds(1f);
        Follows(new Vector3(0f, 2f, 8f));
        float camStartX = cam.transform.position.x;

        // The player runs right until the offset's y leaves 2, which marks the start of the
        // blend-in. At that point the player must be at x 9.5 to 9.7, just short of the zone's
        // left edge at 10.
        EngineHost.Hold(KeyCode.RightArrow);
        while (cam.GetCurrentOffset().y == 2f) EngineHost.Frame();
        log.WriteLine("zone entered at player x " + player.transform.position.x);
        Assert.InRange(player.transform.position.x, 9.5f, 9.7f);
        EngineHost.Seconds(0.5f);
        // The blend follows the sine ease 2 + 2·(sin(−π/2 + π·t) + 1)/2 at t = 31/60 of the
        // one-second blend-in. Since sin(π/60) ≈ 0.052, this gives y ≈ 3.05.
        Assert.Equal(2f + 2f * (Mathf.Sin(-Mathf.PI / 2f + Mathf.PI * 31f / 60f) + 1f) / 2f, cam.GetCurrentOffset().y, 4);
        EngineHost.Seconds(0.55f);
        Follows(new Vector3(0f, 4f, 12f));
        // With followCamFractionX 0.5, the background moves half as far as the camera in x from
        // its start at 2. Its y stays at 5 because no y fraction is set.
        Assert.Equal(2f + 0.5f * (cam.transform.position.x - camStartX), bg.transform.position.x, 3);
        Assert.Equal(5f, bg.transform.position.y);

        while (cam.GetCurrentOffset().y == 4f) EngineHost.Frame();
        // The blend-out starts once the offset's y leaves 4, with the player at x 30.5 to 30.7,
        // near the zone's right edge at 30.
        log.WriteLine("zone left at player x " + player.transform.position.x);
        Assert.InRange(player.transform.position.x, 30.5f, 30.7f);
        EngineHost.Release(KeyCode.RightArrow);
        EngineHost.Seconds(1.05f);
        Follows(new Vector3(0f, 2f, 8f));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void LockedAxesHoldTheCameraAndEaseBackWhenUnlockedAndAZoneLockTargetPinsItsHeight()
    {
        Scene();
        EngineHost.Seconds(0.5f);
        cam.SetXAxisLock(true);
        float lockedX = cam.transform.position.x;
        EngineHost.Hold(KeyCode.RightArrow);
        EngineHost.Seconds(0.5f);
        Assert.Equal(lockedX, cam.transform.position.x);
        cam.SetXAxisLock(false);
        EngineHost.Frame();
        // One frame after unlocking, the camera still trails the player by 3 to 4.5 units, then
        // eases onto it within 0.5 s.
        float gap = player.transform.position.x - cam.transform.position.x;
        Assert.InRange(gap, 3f, 4.5f);
        EngineHost.Seconds(0.5f);
        Assert.Equal(player.transform.position.x, cam.transform.position.x, 4);
        EngineHost.Release(KeyCode.RightArrow);

        CameraZone zone = Zone(new Vector3(40f, 1f, 0f), Vector3.one, new Vector3(0f, 2f, 8f));
        // The lock target sits at y=7, so at a full lock fraction the camera's y is 7 plus the
        // offset's 2, giving 9. Blending out returns the fraction to 0, clears lockTargetY and
        // puts the camera back at the player's y + 2.
        zone.lockTargetY = Level.Active(Level.Inactive("LockY", null, new Vector3(0f, 7f, 0f))).transform;
        EngineHost.Frame();
        zone.EnableBlendIn();
        EngineHost.Seconds(1.05f);
        Assert.Equal(1f, cam.GetLockFraction());
        Assert.Equal(9f, cam.transform.position.y, 4);
        zone.EnableBlendOut();
        EngineHost.Seconds(1.05f);
        Assert.Equal(0f, cam.GetLockFraction());
        Assert.Null(cam.lockTargetY);
        Assert.Equal(player.transform.position.y + 2f, cam.transform.position.y, 4);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ANeverFinishingZoneStillBlendsBackToTheDefaultAndDropsItsLockWhenLeft()
    {
        Scene();
        CameraZone zone = Zone(new Vector3(40f, 1f, 0f), Vector3.one, new Vector3(0f, 4f, 12f));
        // Even with neverFinishBlend set, the test expects the target offset after the blend-in,
        // and the default offset with the lock target cleared after the blend-out.
        zone.neverFinishBlend = true;
        zone.lockTargetY = Level.Active(Level.Inactive("LockY", null, new Vector3(0f, 7f, 0f))).transform;
        EngineHost.Frame();
        zone.EnableBlendIn();
        EngineHost.Seconds(1.05f);
        Assert.Equal(new Vector3(0f, 4f, 12f), cam.GetCurrentOffset());
        zone.EnableBlendOut();
        EngineHost.Seconds(1.05f);
        Assert.Equal(new Vector3(0f, 2f, 8f), cam.GetCurrentOffset());
        Assert.Null(cam.lockTargetY);
    }

    /// <summary>
    /// At 2560×1080, 16:9 gives a width of 1080·16/9 = 1920 px: 0.75 of the screen, centred at x
    /// 0.125. At 1280×1024, 16:10 gives a height of 800 px: 0.78125, centred at y 0.109375.
    /// 1920×1200 is exactly 16:10 and keeps the full rect.
    /// </summary>
    [Theory]
    [InlineData(2560, 1080, 0.125f, 0f, 0.75f, 1f)]
    [InlineData(1280, 1024, 0f, 0.109375f, 1f, 0.78125f)]
    [InlineData(1920, 1200, 0f, 0f, 1f, 1f)]
    public void ScreenSizeLetterboxesTheCameraToTheNearestOf16By9And16By10(int width, int height, float x, float y, float w, float h)
    {
        Scene();
        EngineHost.Frame();
        Assert.Equal(new Rect(0f, 0f, 1f, 1f), Camera.main.rect);
        Screen.SetResolution(width, height, true);
        EngineHost.Frame();
        Rect rect = Camera.main.rect;
        Assert.Equal(x, rect.x, 5);
        Assert.Equal(y, rect.y, 5);
        Assert.Equal(w, rect.width, 5);
        Assert.Equal(h, rect.height, 5);
    }

    [Fact]
    public void WindowIsPutBackWhereTheUserLeftItAfterAFullscreenSpell()
    {
        Scene();
        WindowPosUtility.Handle window = WindowPosUtility.GetHandle();
        Assert.NotEqual(IntPtr.Zero, window.GetPtr());
        EngineHost.Frame();
        Screen.fullScreen = false;
        EngineHost.Frames(3);
        Assert.False(Screen.fullScreen);
        // The window is placed at (300,200) while windowed, then moved to (0,0) while fullscreen.
        // Leaving fullscreen must restore (300,200), not the position set during fullscreen.
        WindowPosUtility.SetPosition(window, 300, 200);
        EngineHost.Frames(2);
        Screen.fullScreen = true;
        EngineHost.Frame();
        Assert.Equal(1920, Screen.width);
        WindowPosUtility.SetPosition(window, 0, 0);
        Screen.fullScreen = false;
        EngineHost.Frames(2);
        int px, py;
        WindowPosUtility.GetPosition(window, out px, out py);
        log.WriteLine("window at " + px + "," + py + ", size " + Screen.width + "x" + Screen.height);
        Assert.Equal(300, px);
        Assert.Equal(200, py);
        Assert.False(Screen.fullScreen);
        Assert.Empty(EngineHost.Errors);
    }
}
