// Stand-in for InControl's InputManager (library not available here): keeps the attached devices
// and the device managers; the host calls Update to let the managers poll their devices.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace InControl
{
    public static class InputManager
    {
        static readonly List<InputDevice> devices = new List<InputDevice>();
        static readonly List<InputDeviceManager> deviceManagers = new List<InputDeviceManager>();

        public static readonly ReadOnlyCollection<InputDevice> Devices = devices.AsReadOnly();

        public static void AttachDevice(InputDevice inputDevice)
        {
            if (!devices.Contains(inputDevice))
                devices.Add(inputDevice);
        }

        public static void DetachDevice(InputDevice inputDevice)
        {
            devices.Remove(inputDevice);
        }

        // Adds one manager of type T; a second call for the same type does nothing.
        public static void AddDeviceManager<T>() where T : InputDeviceManager, new()
        {
            foreach (InputDeviceManager manager in deviceManagers)
            {
                if (manager is T)
                    return;
            }
            deviceManagers.Add(new T());
        }

        public static void Update(ulong updateTick, float deltaTime)
        {
            // A copy, so a manager may add another one while updating.
            foreach (InputDeviceManager manager in deviceManagers.ToArray())
                manager.Update(updateTick, deltaTime);
        }
    }
}
