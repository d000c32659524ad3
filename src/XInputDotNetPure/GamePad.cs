using System;
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
    /// <summary>
    /// Controls to gamepad.
    /// </summary>
    /// <remarks>
    /// XInput only use 4 gamepad.
    /// You must choose one of 'One', 'Two', 'Three' and 'Four'.
    /// </remarks>
    public class GamePad
    {
        /// <summary>
        /// Get state of gamepad
        /// </summary>
        /// <param name="playerIndex">Choice gamepad.</param>
        /// <returns>State of gamepad.</returns>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            // The native call writes into this unmanaged buffer, which is sized to RawState.
            IntPtr statePtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GamePadState.RawState)));
            uint errorCode = Imports.XInputGamePadGetState((uint)playerIndex, statePtr);
            var rawState = (GamePadState.RawState)Marshal.PtrToStructure(statePtr, typeof(GamePadState.RawState));
            // PtrToStructure has already copied the data into rawState, so the buffer can be
            // released here.
            Marshal.FreeHGlobal(statePtr);

            // The first argument is true only when the native call returned 0; any other code
            // still yields a state built from the buffer.
            return new GamePadState(errorCode == 0, rawState);
        }

        /// <summary>
        /// Set vibration of gamepad.
        /// </summary>
        /// <param name="playerIndex">Choice gamepad.</param>
        /// <param name="leftMotor">Left motor speed.</param>
        /// <param name="rightMotor">Right motor speed.</param>
        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            Imports.XInputGamePadSetState((uint)playerIndex, leftMotor, rightMotor);
        }
    }
}
