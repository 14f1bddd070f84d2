// The player's movement and action states.
namespace Calsavia.ProjectLight.Player
{
    public enum State
    {
        IDLE,
        MOVING,
        RUNNING,
        STRAFING,
        CLIMBING,
        CROUCHING,
        PUSHPULL,
        THROWING,
        CARRYING,
        FALLING
    }
}
