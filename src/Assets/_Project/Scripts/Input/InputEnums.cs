// A button's change this frame, and whether an index is a physical or a virtual button/axis.
namespace Calsavia.Input.Internal
{
    public enum ButtonStateChange
    {
        NO_CHANGE,
        PRESSED,
        RELEASED
    }

    public enum Type
    {
        NONE,
        PHYSICAL,
        VIRTUAL
    }
}
