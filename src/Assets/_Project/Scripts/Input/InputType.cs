// The kinds of input device.
namespace Calsavia.Input
{
    public enum InputType
    {
        KEYBOARD,
        XINPUT
    }
}
