// The kind of state an entity is in.
namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public enum StateType
    {
        NO_STATE,
        IDLE,
        PATROLLING,
        ROAMING,
        LOOKING,
        SEARCHING,
        CHASING,
        ATTACKING,
        SPECIAL
    }
}
