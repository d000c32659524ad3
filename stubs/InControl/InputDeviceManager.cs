// Stand-in for InControl's InputDeviceManager (library not available here): a source of devices
// that InputManager updates every tick.
using System.Collections.Generic;

namespace InControl
{
    public abstract class InputDeviceManager
    {
        protected List<InputDevice> devices = new List<InputDevice>();

        public abstract void Update(ulong updateTick, float deltaTime);

        public virtual void Destroy()
        {
        }
    }
}
