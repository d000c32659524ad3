// Stand-in for InControl's XboxOneInputDevice (library not available here): an Xbox One pad slot.
// Its connection comes from the pad state the host sets through SetConnected.
using System.Collections.Generic;

namespace InControl
{
    public class XboxOneInputDevice : InputDevice
    {
        static readonly HashSet<uint> connectedPads = new HashSet<uint>();

        readonly uint deviceIndex;

        public XboxOneInputDevice(uint deviceIndex)
        {
            this.deviceIndex = deviceIndex;
        }

        public bool IsConnected
        {
            get { return connectedPads.Contains(deviceIndex); }
        }

        // For the host and tests: plug a pad into slot deviceIndex or pull it out.
        public static void SetConnected(uint deviceIndex, bool connected)
        {
            if (connected)
                connectedPads.Add(deviceIndex);
            else
                connectedPads.Remove(deviceIndex);
        }
    }
}
