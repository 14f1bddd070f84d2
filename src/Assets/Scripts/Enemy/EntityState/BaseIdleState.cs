/*
 * State of type IDLE whose hooks are all empty, so no state logic runs while it is active.
 */
using UnityEngine;
using UnityEngine.AI;

using Calsavia.ProjectLight.Enemy.Entities;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BaseIdleState : BaseEntityState
    {
        public override StateType StateType
        {
            get
            {
                return StateType.IDLE;
            }
        }

        protected override void OnAwake()
        {
        }

        protected override void OnStart()
        {
        }

        protected override void OnStateEntered(BaseEntityState previous)
        {
        }


        protected override void OnStateExited(BaseEntityState next)
        {
        }

        protected override void UpdateState()
        {
            
        }
    }
}
