/*
 * Roaming for the husk that pauses its nav agent while the player is within a set distance. When
 * the player is farther away it goes back to the base roaming loop: pick a random destination and,
 * on arrival, optionally wait for a random time. m_Stopped records that this class paused the
 * agent, so isStopped is changed only when the player enters or leaves that distance, and exiting
 * the state clears both.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState {
    public class HuskRoamState : BaseRoamingState {

        private bool m_Stopped;
        public bool IsStopped { get { return m_Stopped; } }

        [SerializeField]
        private float m_PlayerProximityStoppingDistance = 10;

        protected override void OnStateExited(BaseEntityState next) {
            base.OnStateExited(next);
            Parent.NavAgent.isStopped = false;
            m_Stopped = false;
        }

        protected override void UpdateState() {
            bool isCloseToPlayer = (Parent.Player.transform.position - transform.position).sqrMagnitude <= m_PlayerProximityStoppingDistance * m_PlayerProximityStoppingDistance;
            if(isCloseToPlayer) {
                if(!m_Stopped) {
                    Parent.NavAgent.isStopped = true;
                    m_Stopped = true;
                    if(DisplayDebug) print("husk was close to player: stop it");
                }
                // While the player is near, the roaming logic below is skipped entirely.
                return;
            }

            if(m_Stopped) {
                Parent.NavAgent.isStopped = false;
                m_Stopped = false;
                if(DisplayDebug) print("husk was stopped bc player proximity, and was now allowed to resume");
            }

            // m_IsMoving is false at first and after each arrival, which makes the next frame
            // choose a new random destination.
            if(!m_IsMoving) {
                if(DisplayDebug) print("we aren't moving yo!");
                Parent.NavAgent.SetDestination(GetRandomDestination());
                m_IsMoving = true;
            }

            else if((Parent.NavAgent.destination - transform.position).sqrMagnitude <= Parent.NavAgent.stoppingDistance * Parent.NavAgent.stoppingDistance) {
                m_IsMoving = false;
                if(m_ShouldWaitAtTarget) {
                    // Waits a random time between the minimum and maximum wait time.
                    Wait(Random.Range(m_MinWaitTime, m_MaxWaitTime), true);
                }
            }
        }

    }
}
