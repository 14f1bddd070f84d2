/*
 * Roaming state that sends the NavMesh agent to random points around the entity, optionally
 * pausing for a random time on entry and at each arrival. A target is picked by turning the
 * current facing by a random yaw and going a random distance. Once the entity is at least the
 * roaming radius from where the state was entered, it heads back to that point instead.
 */
using UnityEngine;
using UnityEngine.AI;

using Calsavia.ProjectLight.Enemy.Entities;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BaseRoamingState : BaseEntityState
    {
        public override StateType StateType
        {
            get
            {
                return StateType.ROAMING;
            }
        }

        [Header("fields about waiting")]
        [SerializeField]
        protected bool m_ShouldWaitAtTarget = true;
        [SerializeField]
        protected float m_MinWaitTime;
        [SerializeField]
        protected float m_MaxWaitTime = 1.0f;

        [Header("fields about roam target selection")]
        [SerializeField]
        private float m_MinDistance = 2.0f;
        [SerializeField]
        private float m_MaxDistance = 20.0f;
        [SerializeField]
        private float m_MinAngle;
        [SerializeField]
        private float m_MaxAngle = 180.0f;
        [SerializeField]
        private float m_MaxRoamingDistance = 20f;

        protected bool m_IsMoving;
        protected Vector3 m_StartPosition;

        protected override void OnAwake()
        {
        }

        protected override void OnStart()
        {
        }

        protected override void OnStateEntered(BaseEntityState previous)
        {
            if (m_ShouldWaitAtTarget)
            {
                // EnterState has already enabled updating, so this hard wait disables it again
                // until the random delay ends.
                Wait(Random.Range(m_MinWaitTime,m_MaxWaitTime),true);
            }
            m_StartPosition = transform.position;
        }

        protected override void OnStateExited(BaseEntityState next)
        {
            m_IsMoving = false;
        }

        protected override void UpdateState()
        {
            // With no trip active a new random destination is set; otherwise reaching the stopping
            // distance ends the trip and may start a wait.
            if (!m_IsMoving)
            {
                Parent.NavAgent.SetDestination(GetRandomDestination());
                m_IsMoving = true;
            }
            else if ((Parent.NavAgent.destination - transform.position).sqrMagnitude <= Parent.NavAgent.stoppingDistance * Parent.NavAgent.stoppingDistance)
            {
                m_IsMoving = false;
                if (m_ShouldWaitAtTarget)
                {
                    Wait(Random.Range(m_MinWaitTime, m_MaxWaitTime), true);
                }
            }
        }

        protected Vector3 GetRandomDestination()
        {
            // Squared comparison: with a radius of 20, distance squared of 400 or more sends the
            // entity back.
            if((transform.position - m_StartPosition).sqrMagnitude >= m_MaxRoamingDistance * m_MaxRoamingDistance)
            {
                return m_StartPosition;
            }

            float distance = Random.Range(m_MinDistance, m_MaxDistance);
            float angle = Random.Range(m_MinAngle, m_MaxAngle);
            Vector3 desiredDirection = transform.forward;
            // Positive yaw turns right, so the default 0 to 180 degree range covers straight ahead
            // through right to behind; facing (0,0,1) with 90 degrees and distance 10 gives a
            // target at position plus (10,0,0).
            desiredDirection = Quaternion.Euler(0, angle, 0) * desiredDirection;

            desiredDirection *= distance;
            return desiredDirection + transform.position;
        }
    }
}
