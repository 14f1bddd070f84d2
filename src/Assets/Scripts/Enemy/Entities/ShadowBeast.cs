/*
 * Sets up an aggressive enemy with two target detectors, sight and hearing, and reacts to its own
 * state changes. Sounds the hearing detector reports aggravate the entity at the sound's source.
 * Entering searching or chasing raises the NavMesh agent's acceleration, and entering search or
 * attack fires global events. When the attached BaseAttackState reports a player kill, the nearest
 * player ragdoll body is parented to the jaw point. OnAwake wires all listeners, so the hearing
 * detector and attack state must be on this object.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Game;
using Calsavia.ProjectLight.Player;
using System;
using System.Linq;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    public class ShadowBeast : AggressiveEntity
    {
        private HearingTargetDetector m_HearingTargetDetector;
        private VisualTargetDetector m_VisualtargetDetector;
        [SerializeField]
        private float m_MaxPounceDistance;

        [SerializeField]
        private Transform m_JawAttachPoint;

        /// <summary>
        /// States read the pounce distance as the attack range; BaseAttackState compares squared
        /// distances against it.
        /// </summary>
        public override float MaxAttackrange
        {
            get
            {
                return m_MaxPounceDistance;
            }
        }

        public override BaseTargetDetector PrimaryTargetDetector
        {
            get
            {
                return m_VisualtargetDetector;
            }
        }

        /// <summary>
        /// Must match the cases in GetTargetDetector: indices 0 and 1 are valid, any other index
        /// throws.
        /// </summary>
        public override int TargetDectorCount
        {
            get
            {
                return 2;
            }
        }

        public override BaseTargetDetector GetTargetDetector(int index)
        {
            switch(index)
            {
                case 0:
                    return m_VisualtargetDetector;
                case 1:
                    return m_HearingTargetDetector;
            }
            throw new IndexOutOfRangeException("index " + index + " was out of range");
        }

        protected override void OnAwake()
        {
            // The base wake runs first so the entity is set up before listeners are registered on
            // it.
            base.OnAwake();
            m_HearingTargetDetector = GetComponent<HearingTargetDetector>();
            m_VisualtargetDetector = GetComponent<VisualTargetDetector>();

            m_HearingTargetDetector.AddHearSoundListener(HearSound);
            AddStateEnteredListener(OnStateEntered);
            AddStateExitedListener(OnStateExited);
            GetComponent<BaseAttackState>().AddPlayerKilledEventListener(OnPlayerKilled);

        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
        }

        protected override void OnOnDestroy()
        {
            base.OnOnDestroy();
        }

        private void OnStateEntered(Entity entity, BaseEntityState previous)
        {
            // The branch follows CurrentStateType, not the previous state passed in.
            if (CurrentStateType == StateType.SEARCHING || CurrentStateType == StateType.CHASING)
            {
                NavAgent.acceleration = 50;
                if (CurrentStateType == StateType.SEARCHING)
                {
                    EventManager.Instance.EnemyOnSearchEvent();
                }
            }
            else if (CurrentStateType == StateType.ATTACKING)
            {
                EventManager.Instance.BatBeastLaunch(transform.position);
            }
        }

        private void OnStateExited(Entity entity, BaseEntityState next)
        {
            if (CurrentStateType == StateType.ATTACKING)
            {
                // Acceleration goes back to 8 only when the state reads ATTACKING during this
                // callback; other exits keep the raised value.
                NavAgent.acceleration = 8;
            }
        }

        private void HearSound(GameObject source, float intensity, float rawIntensity)
        {
            // Only negative intensity is rejected; values above 1 pass through to AggravateEntity.
            if (intensity < 0)
            {
                throw new ArgumentOutOfRangeException("intensity is not supposed to be able to be outside of interval [0, 1]");
            }
            AggravateEntity(source.transform.position, intensity);
            return;
        }

        private void OnPlayerKilled()
        {
            try
            {
                // Takes every Rigidbody under the player except ones carrying a PlayerController,
                // picks the closest to this beast by squared distance, and reparents it to the
                // jaw. If there is no such body, First throws InvalidOperationException.
                Toolbox.Instance.m_Player.GetComponentsInChildren<Rigidbody>()
                    .Where(x => x.GetComponent<PlayerController>() == false)
                    .OrderBy(x => (x.transform.position - transform.position).sqrMagnitude)
                    .First().transform.SetParent(m_JawAttachPoint);
            }
            catch (Exception e)
            {
                // The two expected exception types are logged as warnings; any other exception is
                // caught without a log.
                if(e is NullReferenceException)
                {
                    Debug.LogWarning("something is wrong with ragdoll attach to beast. Check it out when time is available");
                }
                else if(e is InvalidOperationException)
                {
                    Debug.LogWarning("invalidoperationexception while trying to attach ragdoll to beast. Probably because player hasn't been ragdolled properly");
                }
            }
        }
    }
}
