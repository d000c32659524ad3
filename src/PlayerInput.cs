using UnityEngine;
using XInputDotNetPure;

/// <summary>
/// The game's input: the keyboard, or the first XInput pad when one is connected. Sticks give
/// -1..1 with up and right positive; the keyboard wins over the pad.
/// </summary>
public static class PlayerInput
{
    // Stick values this close to the centre count as zero.
    private const float deadZone = 0.2f;

    private static GamePadState pad;
    private static GamePadState previousPad;
    private static int padFrame = -1;

    /// <summary>
    /// Reads the pad once per frame and keeps the previous reading, so a button press can be told
    /// from a held button.
    /// </summary>
    private static GamePadState GetPad()
    {
        if (padFrame != Time.frameCount)
        {
            previousPad = pad;
            pad = GamePad.GetState(PlayerIndex.One);
            padFrame = Time.frameCount;
        }
        return pad;
    }

    private static float KeyAxis(KeyCode negative, KeyCode negativeAlt, KeyCode positive, KeyCode positiveAlt)
    {
        float value = 0.0f;
        if (Input.GetKey(negative) || Input.GetKey(negativeAlt))
            value -= 1.0f;
        if (Input.GetKey(positive) || Input.GetKey(positiveAlt))
            value += 1.0f;
        return value;
    }

    private static float StickAxis(float value)
    {
        if (!GetPad().IsConnected || Mathf.Abs(value) < deadZone)
            return 0.0f;
        return value;
    }

    public static float GetHorizontalStick()
    {
        float keys = KeyAxis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
        if (keys != 0.0f)
            return keys;
        return StickAxis(GetPad().ThumbSticks.Left.X);
    }

    public static float GetVerticalStick()
    {
        float keys = KeyAxis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
        if (keys != 0.0f)
            return keys;
        return StickAxis(GetPad().ThumbSticks.Left.Y);
    }

    public static bool GetKeyJumpDown()
    {
        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
            return true;

        GamePadState state = GetPad();
        return state.IsConnected && state.Buttons.A == ButtonState.Pressed && previousPad.Buttons.A != ButtonState.Pressed;
    }

    /// <summary>
    /// True while quit is held: FadeAndQuit fades out as long as it stays down.
    /// </summary>
    public static bool GetQuitDown()
    {
        if (Input.GetKey(KeyCode.Escape))
            return true;

        GamePadState state = GetPad();
        return state.IsConnected && state.Buttons.Back == ButtonState.Pressed;
    }
}
