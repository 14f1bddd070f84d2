// The hover state of a UI element.
namespace Calsavia.ProjectLight.UI
{
    public enum State
    {
        NONE,
        HOVERED
    }
}
