/*
 * Xunit tests that drive the player through simulated gamepads and Xbox One devices alongside the
 * keyboard. Each test builds a level with Scene or creates objects directly. It sets raw pad
 * states through Pad, advances the engine by frames or seconds, and then checks velocity, jump
 * count, fade value or the attached device list. Pads, Xbox One connections and the fade value are
 * static state that outlives a test, so the explicit Dispose clears them before the next test
 * runs.
 */
using System;
using InControl;
using UnityEngine;
using XInputDotNetPure;
using Xunit;

public class PadInputTests : World, IDisposable
{
    MyCharacterController player;

    /// <summary>
    /// Clears a pad from every PlayerIndex slot and disconnects Xbox One slots 1 to 8. One
    /// InputManager update and one engine frame then let the input layers see the removals, before
    /// the fade is reset and Dispose() is called.
    /// </summary>
    void IDisposable.Dispose()
    {
        foreach (PlayerIndex slot in Enum.GetValues(typeof(PlayerIndex))) Imports.RemovePad(slot);
        for (uint i = 1; i <= 8; i++) XboxOneInputDevice.SetConnected(i, false);
        InputManager.Update(0, 0f);
        EngineHost.Frame();
        PlayerInput.GetHorizontalStick();
        FadeAndQuit.fadeValue = 0f;
        Dispose();
    }

    /// <summary>
    /// A 40-wide floor of height 1 centred at y=-1, so its top is at -0.5; the 30 frames let the
    /// player land before any input.
    /// </summary>
    void Scene()
    {
        Level.BeatMaster();
        player = Level.Player(new Vector3(0f, 1f, 0f));
        Level.Camera(player.gameObject);
        Level.Active(Level.Box("Floor", null, new Vector3(0f, -1f, 0f), new Vector3(40f, 1f, 1f), "Default"));
        EngineHost.Frames(30);
    }

    /// <summary>
    /// The stick value x, from -1 to 1, is scaled by 32768 and clamped: x=1 gives 32767 instead of
    /// overflowing the short, and x=-1 gives -32768. y is scaled by 32767. Each call replaces the
    /// whole pad state, so leaving buttons at 0 releases every button.
    /// </summary>
    static void Pad(PlayerIndex slot, float x, float y = 0f, ushort buttons = 0)
    {
        Imports.SetPadState(slot, new GamePadState.RawState { sThumbLX = (short)Mathf.Clamp(x * 32768f, -32768f, 32767f), sThumbLY = (short)(y * 32767f), wButtons = buttons });
    }

    /// <summary>
    /// Full right stick gives velocity 8; a held Left Arrow overrides it to -8 even though the
    /// stick is still full right. Holding A for 60 frames counts only one jump, and a new press
    /// after one released frame counts a second.
    /// </summary>
    [Fact]
    public void PadStickRunsThePlayerAPressJumpsOnceAndTheKeyboardWins()
    {
        Scene();
        int jumps = 0;
        player.jump += () => jumps++;
        Pad(PlayerIndex.One, 1f);
        EngineHost.Frames(30);
        Assert.Equal(8f, player.GetVelocity().x);
        Assert.InRange(player.transform.position.x, 3f, 4f);

        EngineHost.Hold(KeyCode.LeftArrow);
        EngineHost.Frames(20);
        Assert.Equal(-8f, player.GetVelocity().x);
        EngineHost.Release(KeyCode.LeftArrow);

        Pad(PlayerIndex.One, 0f, 0f, GamePadState.AButton);
        EngineHost.Frames(60);
        Assert.Equal(1, jumps);
        Assert.True(player.IsOnGround());
        // Releases A for exactly one frame so that the next state counts as a new press.
        Pad(PlayerIndex.One, 0f);
        EngineHost.Frame();
        Pad(PlayerIndex.One, 0f, 0f, GamePadState.AButton);
        EngineHost.Frames(3);
        Assert.Equal(2, jumps);
        Assert.False(player.IsOnGround());
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Case one (0.15, -0.1) lies inside the dead zone: no speed and no vertical reading. Case two
    /// (-1, 1) gives -8 and vertical 1. Case three is full tilt on pad Two and is ignored. Removing
    /// the pad must stop the player.
    /// </summary>
    [Theory]
    [InlineData(PlayerIndex.One, 0.15f, -0.1f, 0f, 0f)]
    [InlineData(PlayerIndex.One, -1f, 1f, -8f, 1f)]
    [InlineData(PlayerIndex.Two, 1f, 1f, 0f, 0f)]
    public void OnlyTheFirstPadOutsideTheDeadZoneSteers(PlayerIndex slot, float x, float y, float speed, float vertical)
    {
        Scene();
        Pad(slot, x, y);
        EngineHost.Frames(30);
        Assert.Equal(speed, player.GetVelocity().x, 0.01f);
        Assert.Equal(vertical, PlayerInput.GetVerticalStick(), 0.001f);
        Imports.RemovePad(slot);
        EngineHost.Frames(30);
        Assert.Equal(0f, player.GetVelocity().x);
    }

    /// <summary>
    /// Back held for 1 s should give fade 0.7 and volume 0.3, with no quit yet; the quit is
    /// expected only after the second second.
    /// </summary>
    [Fact]
    public void HoldingThePadsBackButtonFadesOutAndQuits()
    {
        Make("FadeAndQuit", Vector3.zero, typeof(FadeAndQuit));
        FadeAndQuit.fadeValue = 0f;
        Pad(PlayerIndex.One, 0f, 0f, GamePadState.BackButton);
        EngineHost.Seconds(1f);
        Assert.Equal(0.7f, FadeAndQuit.fadeValue, 0.02f);
        Assert.Equal(0.3f, AudioListener.volume, 0.02f);
        Assert.False(EngineHost.QuitRequested);
        EngineHost.Seconds(1f);
        Assert.True(EngineHost.QuitRequested);
    }

    /// <summary>
    /// Slot 2 connects before the manager is added, so the device is found when the manager is
    /// added. Slot 5 appears only on the next Update, and each Update gets a higher tick. Dropping
    /// slot 2 must leave the remaining device connected.
    /// </summary>
    [Fact]
    public void XboxOnePadsAttachWhenTheyConnectAndDetachWhenTheyGo()
    {
        XboxOneInputDevice.SetConnected(2, true);
        InputManager.AddDeviceManager<XboxOneInputDeviceManager>();
        Assert.Single(InputManager.Devices);
        XboxOneInputDevice.SetConnected(5, true);
        InputManager.Update(1, 0.016f);
        Assert.Equal(2, InputManager.Devices.Count);
        XboxOneInputDevice.SetConnected(2, false);
        InputManager.Update(2, 0.016f);
        Assert.True(((XboxOneInputDevice)Assert.Single(InputManager.Devices)).IsConnected);
        XboxOneInputDevice.SetConnected(5, false);
        InputManager.Update(3, 0.016f);
        Assert.Empty(InputManager.Devices);
    }
}
