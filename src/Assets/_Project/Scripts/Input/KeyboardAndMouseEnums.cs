// The mouse axes of the keyboard and mouse, and when the cursor is shown.
namespace Calsavia.Input.Internal.KeyboardAndMouse
{
    public enum PhysicalAxis
    {
        MOUSE_HORIZONTAL,
        MOUSE_VERTICAL,
        MOUSE_WHEEL
    }

    public enum ShowCursorState
    {
        NEVER,
        ALWAYS,
        SHOW_ON_ACTIVITY,
        Show = ALWAYS,
        Hide = NEVER
    }
}
