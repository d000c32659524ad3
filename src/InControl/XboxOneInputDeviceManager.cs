/*
 * Tracks eight Xbox One controller slots and attaches or detaches each one with InputManager when
 * its connection state changes. The constructor creates one device per slot and runs Update once,
 * so pads that are already connected are attached at once. Later Update calls compare each
 * device's IsConnected with the cached flag.
 */
using System.Collections.Generic;

namespace InControl
{
    public class XboxOneInputDeviceManager : InputDeviceManager
    {
        const int maxDevices = 8;
        /// <summary>
        /// Last known connection state per slot; index i holds the device created with index i+1.
        /// </summary>
        bool[] deviceConnected = new bool[maxDevices];

        public XboxOneInputDeviceManager()
        {
            for (uint deviceIndex = 1; deviceIndex <= maxDevices; deviceIndex++)
            {
                devices.Add(new XboxOneInputDevice(deviceIndex));
            }

            Update(0, 0f);
        }


        public override void Update(ulong updateTick, float deltaTime)
        {
            for (int i = 0; i < maxDevices; i++)
            {
                var device = (XboxOneInputDevice)devices[i];
                // Acting only on changes keeps InputManager from getting repeated attach or detach
                // calls.
                if (device.IsConnected != deviceConnected[i])
                {
                    if (device.IsConnected)
                    {
                        InputManager.AttachDevice(device);
                    }
                    else
                    {
                        InputManager.DetachDevice(device);
                    }

                    deviceConnected[i] = device.IsConnected;
                }
            }
        }


        public override void Destroy()
        {
        }


        public static bool CheckPlatformSupport(ICollection<string> errors)
        {
            // Returns false on any other platform without adding entries to errors.
            if (UnityEngine.Application.platform != UnityEngine.RuntimePlatform.XboxOne)
            {
                return false;
            }

            return true;
        }


        internal static bool Enable()
        {
            var errorLog = new List<string>();
            if (CheckPlatformSupport(errorLog))
            {
                InputManager.AddDeviceManager<XboxOneInputDeviceManager>();
                return true;
            }
            else
            {
                foreach (var error in errorLog)
                {
                    Logger.LogError(error);
                }

                return false;
            }
        }
    }
}
