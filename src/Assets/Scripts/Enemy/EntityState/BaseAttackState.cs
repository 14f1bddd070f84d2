/*
 * Attack state that moves the entity's body straight at the player, bypassing NavMesh pathing, and
 * kills the player on contact. It may be entered while any target detector has a fresh, clear
 * sighting within the parent's maximum attack range, and may be left once none does. A collision
 * with the Player-tagged object starts player death, raises the player-killed event and disables
 * both the entity and this state.
 */
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Game;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Enemy.EntityState
{
    public class BaseAttackState : AggressiveEntityState
    {
        private UnityEvent m_OnPlayerKilled = new UnityEvent();
        public override StateType StateType
        {
            get
            {
                return StateType.ATTACKING;
            }
        }

        public override bool CanEnterState(BaseEntityState previousState)
        {
            for(int i = 0;i < Parent.TargetDectorCount;++i)
            {
                BaseTargetDetector td = Parent.GetTargetDetector(i);
                // A detector counts only if it updated this frame or the one before and reports a
                // clear path; the first one also in range returns true.
                if(td.FramesSinceLastUpdate <=1 && td.HasClearPath)
                {
                    // Squared distances avoid a square root: with a range of 5 the limit is 25, so
                    // a sighting 4 units away (16) qualifies and one 6 away (36) does not.
                    if((transform.position - td.LastPerceivedPosition).sqrMagnitude < Parent.MaxAttackrange * Parent.MaxAttackrange)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public override bool CanExitState(BaseEntityState potentialNextState)
        {
            return !CanEnterState(null);
        }

        public void AddPlayerKilledEventListener(UnityAction ua)
        {
            m_OnPlayerKilled.AddListener(ua);
        }
        public void RemovePlayerKilledEvent(UnityAction ua)
        {
            m_OnPlayerKilled.RemoveListener(ua);
        }

        protected override void OnStart()
        {
        }

        protected override void OnStateEntered(BaseEntityState previous)
        {
            Parent.NavAgent.isStopped = true;
        }

        protected override void OnStateExited(BaseEntityState next)
        {
            // The body was moved directly during this state, so the agent is warped to the current
            // position before pathing resumes.
            Parent.NavAgent.Warp(transform.position);
            Parent.NavAgent.isStopped = false;
        }

        protected override void UpdateState()
        {
            Vector3 targetPos = Parent.Player.transform.position;
            Vector3 direction = targetPos - transform.position;
            // Inside the agent's stopping distance the body does not move.
            if(direction.sqrMagnitude < Mathf.Pow(Parent.NavAgent.stoppingDistance,2))
            {
                return;
            }

            // Step is speed times frame time, clamped to the remaining distance so it cannot
            // overshoot: speed 10 at 0.02 s gives 0.2, cut to 0.1 when the player is 0.1 away.
            float moveAmount = Time.deltaTime * Parent.NavAgent.speed;
            float dirMagnitude = direction.magnitude;
            if(moveAmount > dirMagnitude)
            {
                moveAmount = dirMagnitude;
            }
            direction *= 1 / dirMagnitude;


            Parent.Body.position += direction * moveAmount;
        }

        private void OnCollisionEnter(Collision collision)
        {

            // The enabled check limits kills to while this state is active, since Unity still
            // sends collision messages to disabled components.
            if (collision.gameObject.tag == "Player" && enabled == true)
            {
                Debug.Log("kill player");

                GameStateController.INSTANCE.PlayerDeath(1f);
                m_OnPlayerKilled.Invoke();
                GetComponent<Entities.Entity>().enabled = false;
                enabled = false;
            }
        }
    }
}
