/*
 * Drives a possessed husk under its current order. With FOLLOW, each frame decides whether to
 * follow the player and whether to run. Every switch is scheduled through Invoke after a random
 * delay, and each scheduled method checks the distance again when it runs, so a switch is dropped
 * if the player has already moved back across the threshold. IsInvoking checks keep each switch
 * from being scheduled more than once. STAY stops the agent in place.
 */
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Player;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.EntityState {
    public class PossessedHuskState : BaseEntityState {

        [SerializeField]
        private Husk.HuskOrder m_CurrentOrder = Husk.HuskOrder.FOLLOW;
        public Husk.HuskOrder CurrentOrder { get { return m_CurrentOrder; } }

        public override StateType StateType {
            get {
                return StateType.SPECIAL;
            }
        }

        [Header("movement speeds")]
        [SerializeField]
        private float m_RunSpeed;
        [SerializeField]
        private float m_WalkSpeed;

        [Header("settings for start/stop running")]
        [SerializeField]
        private float m_RunDistanceTreshold;

        [Header("how close to the player should the husk be when switching between follow and stay in follow state")]
        [SerializeField]
        private float m_FollowDistanceTreshold = 5;

        [Header("how long should the husk continue before switching between follow and stay in follow state?")]
        [SerializeField]
        private float m_MinDelaySwitchFollow = 0.4f;
        [SerializeField]
        private float m_MaxDelaySwitchFollow = 1.6f;

        [Header("local debug variables, don't touch")]
        [SerializeField]
        private bool m_IsFollowing = false;
        [SerializeField]
        private bool m_IsRunning = false;
        public bool IsRunning { get { return m_IsRunning; } }

        /// <summary>
        /// Set in OnAwake; anything that uses Parent before then gets null.
        /// </summary>
        private Husk m_ParentHusk;
        public Husk Parent { get { return m_ParentHusk; } }

        protected override void OnAwake() {
            m_ParentHusk = GetComponent<Husk>();
        }

        /// <summary>
        /// All threshold checks compare this squared distance against the squared thresholds, so no
        /// square root is needed.
        /// </summary>
        private float SqrdDistanceToPlayer { get {
            return (transform.position - Parent.Player.transform.position).sqrMagnitude;
        } }
        private float GetRandTime() {
            return Random.Range(m_MinDelaySwitchFollow, m_MaxDelaySwitchFollow);
        }

        private void OnDrawGizmosSelected() {
            if(DisplayDebug) {
                // Draws the follow threshold circle in green and the run threshold circle in red.
                HelperFunctions.GizmosDrawCircleSegment(transform, m_FollowDistanceTreshold, 360, 16, Color.green);
                HelperFunctions.GizmosDrawCircleSegment(transform, m_RunDistanceTreshold, 360, 16, Color.red);
            }
        }

        protected override void OnStart() {
            
        }

        protected override void OnStateEntered(BaseEntityState previous) {
            
        }

        protected override void OnStateExited(BaseEntityState next) {
            
        }
        
        protected override void UpdateState() {

            // Only FOLLOW has per-frame logic; under any other order this method does nothing.
            if(m_CurrentOrder == Husk.HuskOrder.FOLLOW) {

                //update following bool, used later
                if(m_IsFollowing) {
                    // The destination is refreshed every frame so the husk keeps tracking the
                    // moving player.
                    Parent.NavAgent.SetDestination(Parent.Player.transform.position);
                    //if player is close enough to husk, invoke stop following
                    if(SqrdDistanceToPlayer < m_FollowDistanceTreshold * m_FollowDistanceTreshold && !IsInvoking("StopFollowing")) {
                        Invoke("StopFollowing", GetRandTime());
                    }
                }

                //if already stopped and player is too far away, start following again
                else if(!m_IsFollowing && SqrdDistanceToPlayer > m_FollowDistanceTreshold * m_FollowDistanceTreshold && !IsInvoking("StartFollowing")) {
                    Invoke("StartFollowing", GetRandTime());
                }

                // Running is decided separately from following, so the husk can change speed even
                // while it stands still.
                if(m_IsRunning) {
                    //if player close enough to husk, invoke stop running
                    if(SqrdDistanceToPlayer < m_RunDistanceTreshold * m_RunDistanceTreshold && !IsInvoking("StopRunning")) {
                        Invoke("StopRunning", GetRandTime());
                    }
                }

                else if(SqrdDistanceToPlayer > m_RunDistanceTreshold * m_RunDistanceTreshold && !IsInvoking("StartRunning")) {
                    Invoke("StartRunning", GetRandTime());
                }
            }
        }

        private void StartFollowing() {
            //start following only if is in correct range
            if(SqrdDistanceToPlayer > m_FollowDistanceTreshold * m_FollowDistanceTreshold) {
                print("start following");
                m_IsFollowing = true;
                Parent.NavAgent.isStopped = false;
            }
        }

        private void StopFollowing() {
            //stop following only if is in correct range
            if(SqrdDistanceToPlayer < m_FollowDistanceTreshold * m_FollowDistanceTreshold) {
                print("stop following");
                m_IsFollowing = false;
                // isStopped halts the agent but keeps its destination; setting it back to false
                // lets the agent move again.
                Parent.NavAgent.isStopped = true;
            }
        }
        
        private void StopRunning() {
            if(SqrdDistanceToPlayer < m_RunDistanceTreshold * m_RunDistanceTreshold) {
                print("stop running");
                // Walking speed is set directly on the agent and stays until StartRunning changes
                // it.
                Parent.NavAgent.speed = m_WalkSpeed;
                m_IsRunning = false;
            } 
        }

        private void StartRunning() {
            if(SqrdDistanceToPlayer > m_RunDistanceTreshold * m_RunDistanceTreshold) {
                print("start running");
                Parent.NavAgent.speed = m_RunSpeed;
                m_IsRunning = true;
            }
        }
        
        public void SetCurrentOrder(Husk.HuskOrder order) {
            m_CurrentOrder = order;
            // STAY stops the agent and sets its destination to where the husk is now; any other
            // order lets the agent move again. m_IsFollowing and m_IsRunning keep their values.
            Parent.NavAgent.isStopped = order == Husk.HuskOrder.STAY;
            if(order == Husk.HuskOrder.STAY) Parent.NavAgent.SetDestination(transform.position);
        }

        /// <summary>
        /// Touching the player calls the stop methods at once, but they still apply only when the
        /// player is within their threshold.
        /// </summary>
        private void OnCollisionEnter(Collision collision) {
            if(collision.gameObject.GetComponent<PlayerController>()) {
                if(IsRunning) StopRunning();
                if(m_IsFollowing) StopFollowing();
            }
        }
    }
}
