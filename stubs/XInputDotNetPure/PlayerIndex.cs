// Stand-in for XInputDotNetPure's PlayerIndex (library not available here): the four XInput pad slots.
namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One = 0,
        Two,
        Three,
        Four
    }
}
