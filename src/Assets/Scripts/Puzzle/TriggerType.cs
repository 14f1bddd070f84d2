// How a trigger activates its listeners, and how a listener combines its triggers.
namespace Calsavia.ProjectLight.Puzzle
{
    public enum TriggerType
    {
        HOLD,
        HOLD_RELEASED,
        PRESS,
        RELEASE
    }

    public enum TriggerCombination
    {
        ALL,
        ANY,
        SOME,
        SIMULTANEOUS
    }
}
