/*
 * Looking state that halts the NavMesh agent and sets its look target to the parent's point of
 * highest aggression. While active it listens for the parent being aggravated and for a point's
 * aggression dropping to zero. It replaces the target only with a point of equal or higher
 * aggression, and searches again when the current target is zeroed. If no point can be fetched, it
 * calls ForceRelaxEntity with a value just below this state's threshold.
 */
using Calsavia.ProjectLight.Enemy.Entities;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BaseLookState : AggressiveEntityState
    {
        public override StateType StateType
        {
            get
            {
                return StateType.LOOKING;
            }
        }

        public override bool CanEnterState(BaseEntityState previousState)
        {
            return true;
        }

        public override bool CanExitState(BaseEntityState potentialNextState)
        {
            return true;
        }

        private Vector3 m_LookTarget;
        public Vector3 LookTarget { get { return m_LookTarget; } set { m_LookTarget = value; } }

        /// <summary>
        /// Aggression of the current look target; reset on exit so the next entry accepts any
        /// point.
        /// </summary>
        private float m_Aggression = 0;

        private bool m_IsRotating;

        protected override void OnAwake()
        {
            base.OnAwake();
        }

        protected override void OnStart()
        {
        }

        protected override void OnStateEntered(BaseEntityState previous)
        {
            Parent.NavAgent.isStopped = true;
            Parent.NavAgent.velocity = Vector3.zero;
            m_IsRotating = true;
            Parent.AddOnEntityAggravatedListener(UpdateLookTarget);
            Parent.AddOnPointAggressionZeroedListener(OnLookTargetAggressionZeroed);

            // Picks a target at entry instead of waiting for the first aggravation event.
            UpdateLookTarget();
        }

        protected override void OnStateExited(BaseEntityState next)
        {
            Parent.NavAgent.isStopped = false;
            Parent.RemoveOnEntityAggravatedListener(UpdateLookTarget);
            Parent.RemoveOnPointAggressionZeroedListener(OnLookTargetAggressionZeroed);
            m_Aggression = 0;
        }

        protected override void UpdateState()
        {

        }

        private void UpdateLookTarget()
        {
            Vector3 newLookTarget = Vector3.zero;
            try
            {
                // If this throws InvalidOperationException, ForceRelaxEntity gets the threshold
                // times 0.999, for example 0.4995 for 0.5, and the look target stays unchanged.
                newLookTarget = Parent.GetHighestAggressionPoint();
            }
            catch(System.InvalidOperationException)
            {
                Parent.ForceRelaxEntity((AlertnessTreshold * 0.999f)); //0.999 is once again a constant that i just chose for no explicit reason
                return;
            }
            UpdateLookTarget(Parent, newLookTarget, Parent.GetAggressionForPoint(newLookTarget));
        }

        protected virtual void UpdateLookTarget(AggressiveEntity entity, Vector3 point, float aggression)
        {
            // A point replaces the target only if its aggression is at least as high, so ties go
            // to the newer point.
            if(aggression >= m_Aggression)
            {
                m_LookTarget = point;
                // True when the angle to the point exceeds one frame's turn: at 120 degrees per
                // second and 0.02 s, anything over 2.4 degrees.
                m_IsRotating = Vector3.Angle(transform.forward, point - transform.position) > Parent.NavAgent.angularSpeed * Time.deltaTime;
                m_Aggression = aggression;
            }
        }

        protected virtual void OnLookTargetAggressionZeroed(AggressiveEntity entity, Vector3 point)
        {
            // Vector3 equality in Unity is approximate; zeroing of any other point is ignored.
            if(point == m_LookTarget)
            {
                m_Aggression = 0;
                //find the new max aggrpoint
                UpdateLookTarget();
            }
        }
    }
}
