// Stand-in for XInputDotNetPure's Imports, i.e. the native XInput library (not available here): a
// pad device whose state the host sets. GetState copies the pad's raw state into the caller's buffer
// (0 = ERROR_SUCCESS) or reports ERROR_DEVICE_NOT_CONNECTED when no pad is plugged into that slot;
// SetState records the motor speeds.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace XInputDotNetPure
{
    public static class Imports
    {
        const uint ERROR_SUCCESS = 0;
        const uint ERROR_DEVICE_NOT_CONNECTED = 1167;

        static readonly Dictionary<uint, GamePadState.RawState> pads = new Dictionary<uint, GamePadState.RawState>();
        static readonly Dictionary<uint, float[]> motors = new Dictionary<uint, float[]>();

        public static uint XInputGamePadGetState(uint playerIndex, IntPtr state)
        {
            GamePadState.RawState raw;
            bool connected = pads.TryGetValue(playerIndex, out raw);
            // A missing pad still leaves a defined (zeroed) buffer behind.
            Marshal.StructureToPtr(connected ? raw : default(GamePadState.RawState), state, false);
            return connected ? ERROR_SUCCESS : ERROR_DEVICE_NOT_CONNECTED;
        }

        public static void XInputGamePadSetState(uint playerIndex, float leftMotor, float rightMotor)
        {
            motors[playerIndex] = new float[] { leftMotor, rightMotor };
        }

        // For the host and tests: plug a pad with this state into a slot; the packet number counts
        // the changes, as XInput's does.
        public static void SetPadState(PlayerIndex playerIndex, GamePadState.RawState rawState)
        {
            GamePadState.RawState old;
            uint packet = pads.TryGetValue((uint)playerIndex, out old) ? old.dwPacketNumber + 1 : 1;
            rawState.dwPacketNumber = packet;
            pads[(uint)playerIndex] = rawState;
        }

        public static void RemovePad(PlayerIndex playerIndex)
        {
            pads.Remove((uint)playerIndex);
        }

        // The motor speeds last set for a slot (0, 0 if never set).
        public static void GetMotors(PlayerIndex playerIndex, out float leftMotor, out float rightMotor)
        {
            float[] m;
            bool set = motors.TryGetValue((uint)playerIndex, out m);
            leftMotor = set ? m[0] : 0f;
            rightMotor = set ? m[1] : 0f;
        }
    }
}
