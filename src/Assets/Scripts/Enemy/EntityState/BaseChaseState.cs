/*
 * Chase state that keeps steering the NavMesh agent toward the latest fresh, clear sighting from
 * the parent's target detectors, and points every detector's focus at that spot. It may be entered
 * while parent alertness is strictly above the threshold and may always be left.
 */
using UnityEngine;
using UnityEngine.AI;

using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BaseChaseState : AggressiveEntityState
    {
        public override StateType StateType
        {
            get
            {
                return StateType.CHASING;
            }
        }

        public override bool CanEnterState(BaseEntityState previousState)
        {
            bool canEnter = Parent.Alertness > AlertnessTreshold;
            if(canEnter && DisplayDebug)
            {
                print("should enter chasestate");
            }
            return canEnter;
        }

        public override bool CanExitState(BaseEntityState potentialNextState)
        {
            return true;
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
            // No new destination is issued while a path is still being computed.
            if(Parent.NavAgent.pathPending)
            {
                return;
            }


            for(int i=0;i < TargetDetectorCount; ++i)
            {
                BaseTargetDetector td = GetTargetDetector(i);
                // Detectors are checked in index order and the first fresh one with a clear path
                // wins, so index 0 has priority; if none qualifies, the previous destination
                // stays.
                if (td.FramesSinceLastUpdate <= 1 && td.HasClearPath)
                {
                    SetTarget(td.LastPerceivedPosition);
                    break;
                }
            }
        }

        private void SetTarget(Vector3 targetPos)
        {
            Parent.NavAgent.SetDestination(targetPos);
            for (int i = 0; i < TargetDetectorCount; ++i)
            {
                BaseTargetDetector td = GetTargetDetector(i);
                // Every detector turns its focus to the point, not just the one that saw the
                // target.
                td.SetFocusPoint(targetPos, Space.World);
            }
        }
    }
}
