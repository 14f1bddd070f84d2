/*
 * Patrol state that walks the NavMesh agent along a chain of path nodes, each giving the next
 * through GetNext. The start node is set in the inspector or, if missing, found at wake as the
 * node closest to the entity. Patrol resumes from whichever node was current when the state was
 * last left. On reaching a node the agent heads for the next one and, if enabled, stops for a hard
 * timed wait; a stop-wait listener then restarts the agent.
 */
using Calsavia.ProjectLight.Enemy.PathFinding;
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BasePatrolState : BaseEntityState
    {
        [Header("fields that shouldn't be modified in game")]
        [SerializeField]
        private Pathnode m_StartNode;
        private Pathnode m_CurrentNode;

        [Header("General pathing variables")]
        [SerializeField]
        private bool m_WaitOnNodeChange = true;
        [SerializeField, Range(0f, 10f)]
        private float m_WaitNodeTime = 0.5f;

        public override StateType StateType
        {
            get
            {
                return StateType.PATROLLING;
            }
        }

        protected override void OnAwake()
        {
            if (!m_StartNode)
            {
                m_StartNode = Parent.Parent.GetNodeClosestTo(transform.position);
            }
            m_CurrentNode = m_StartNode;
        }

        protected override void OnStart()
        {
        }

        protected override void OnStateEntered(BaseEntityState previous)
        {
            Parent.NavAgent.isStopped = false;
            // A Pathnode is used where a Vector3 is expected, so an implicit conversion to a
            // position applies here and in UpdateState.
            Parent.NavAgent.SetDestination(m_CurrentNode);
            if (DisplayDebug)
            {
                print("start patrol");
            }

        }

        protected override void OnStateExited(BaseEntityState next)
        {
            Parent.NavAgent.isStopped = false;
            if (DisplayDebug)
            {
                print("stop patrol");
            }
        }

        protected override void UpdateState()
        {
            // Arrival means being within the agent's stopping distance, compared squared.
            if ((transform.position - m_CurrentNode).sqrMagnitude < Parent.NavAgent.stoppingDistance * Parent.NavAgent.stoppingDistance)
            {
                if (DisplayDebug)
                {
                    print("arrived at node");
                }
                // The current node advances and the new destination is set in one expression.
                Parent.NavAgent.SetDestination(m_CurrentNode = m_CurrentNode.GetNext());
                if (m_WaitOnNodeChange)
                {
                    // The listener is added before Wait so it runs when the wait ends; Wait is
                    // hard by default, which disables this state so UpdateState cannot fire again
                    // or start a second wait meanwhile.
                    Parent.NavAgent.isStopped = true;
                    AddStopWaitListener(OnStopOnNodeStop);
                    Wait(m_WaitNodeTime);
                }
            }
        }

        private void OnStopOnNodeStop(bool wasInterrupted)
        {
            // One-shot: removed on its first call, so each arrival registers a fresh listener.
            RemoveStopWaitListener(OnStopOnNodeStop);
            Parent.NavAgent.isStopped = false;
        }
    }
}
