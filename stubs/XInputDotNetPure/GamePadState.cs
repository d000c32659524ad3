// Stand-in for XInputDotNetPure's GamePadState (library not available here): a pad's state built
// from XInput's raw XINPUT_STATE layout; sticks scaled to -1..1, buttons from the button bits.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("Game")]

namespace XInputDotNetPure
{
    public enum ButtonState
    {
        Pressed,
        Released
    }

    /// <summary>
    /// Only Start, Back, A, B, X and Y are carried here, while XInputDotNetPure's GamePadButtons
    /// also has LeftStick, RightStick, LeftShoulder, RightShoulder and Guide; their bits in
    /// wButtons are dropped.
    /// </summary>
    public struct GamePadButtons
    {
        public ButtonState Start, Back, A, B, X, Y;
    }

    public struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;
    }

    public struct GamePadThumbSticks
    {
        public struct StickValue
        {
            public float X, Y;
        }

        public StickValue Left, Right;
    }

    /// <summary>
    /// Unlike the library's GamePadState, this one has no Triggers property, so the trigger bytes
    /// read into RawState never reach a caller.
    /// </summary>
    public struct GamePadState
    {
        // XINPUT_STATE: packet number, then XINPUT_GAMEPAD.
        [StructLayout(LayoutKind.Sequential)]
        public struct RawState
        {
            public uint dwPacketNumber;
            public ushort wButtons;
            public byte bLeftTrigger;
            public byte bRightTrigger;
            public short sThumbLX;
            public short sThumbLY;
            public short sThumbRX;
            public short sThumbRY;
        }

        // XINPUT_GAMEPAD button bits.
        public const ushort DPadUp = 0x0001, DPadDown = 0x0002, DPadLeft = 0x0004, DPadRight = 0x0008,
            StartButton = 0x0010, BackButton = 0x0020, AButton = 0x1000, BButton = 0x2000, XButton = 0x4000, YButton = 0x8000;

        bool isConnected;
        uint packetNumber;
        GamePadButtons buttons;
        GamePadDPad dPad;
        GamePadThumbSticks thumbSticks;

        internal GamePadState(bool isConnected, RawState rawState)
        {
            this.isConnected = isConnected;
            packetNumber = rawState.dwPacketNumber;
            ushort b = rawState.wButtons;
            buttons = new GamePadButtons
            {
                Start = Button(b, StartButton), Back = Button(b, BackButton),
                A = Button(b, AButton), B = Button(b, BButton), X = Button(b, XButton), Y = Button(b, YButton)
            };
            dPad = new GamePadDPad
            {
                Up = Button(b, DPadUp), Down = Button(b, DPadDown), Left = Button(b, DPadLeft), Right = Button(b, DPadRight)
            };
            thumbSticks = new GamePadThumbSticks
            {
                Left = Stick(rawState.sThumbLX, rawState.sThumbLY),
                Right = Stick(rawState.sThumbRX, rawState.sThumbRY)
            };
        }

        static ButtonState Button(ushort buttons, ushort bit)
        {
            return (buttons & bit) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }

        static GamePadThumbSticks.StickValue Stick(short x, short y)
        {
            // -32768 would give slightly below -1, so clamp.
            return new GamePadThumbSticks.StickValue
            {
                X = System.Math.Max(-1f, x / (float)short.MaxValue),
                Y = System.Math.Max(-1f, y / (float)short.MaxValue)
            };
        }

        public bool IsConnected { get { return isConnected; } }
        public uint PacketNumber { get { return packetNumber; } }
        public GamePadButtons Buttons { get { return buttons; } }
        public GamePadDPad DPad { get { return dPad; } }
        public GamePadThumbSticks ThumbSticks { get { return thumbSticks; } }
    }
}
