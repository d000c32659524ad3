// Stand-in for InControl's InputDevice (library not available here): the base of every device the
// input manager can attach.
namespace InControl
{
    public class InputDevice
    {
    }
}
