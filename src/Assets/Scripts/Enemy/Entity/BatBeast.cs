/*
 * Specialises the aggressive entity with a single hearing detector, turning each heard sound into
 * aggravation at the source's position with the heard intensity. State listeners registered in
 * Awake start a repeating Bark, which fires a sonar pulse, on moving into attacking, chasing or
 * searching from any other state. They cancel it on leaving those states for a non-barking one.
 * Entering attacking sets NavAgent acceleration to 100, and leaving it sets 8. When the attack
 * state reports a kill, the player's nearest non-controller rigidbody is parented to the jaw.
 */
using Calsavia.ProjectLight.Enemy.EntityState;
using Calsavia.ProjectLight.Enemy.Utilities.TargetDetection;
using Calsavia.ProjectLight.Player;
using System;
using System.Linq;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.Entities
{
    public class BatBeast : AggressiveEntity
    {
        #region variables
        [Header("bark fields")]
        [SerializeField] [Range(0.1f, 1)] private float m_BarkInterval = 0.4f;

        [Header("attack fields")]
        [SerializeField] private float m_MaxPounceDistance = 5f;

        /// <summary>
        /// The only detector; both GetTargetDetector(0) and PrimaryTargetDetector return it.
        /// </summary>
        private HearingTargetDetector m_TargetDetector;

        [SerializeField] private string m_BarkTriggerName;
        [SerializeField] private string m_AttackAnimatorTrigger;
        [SerializeField] private Transform m_JawAttachPoint = null;
        private float m_LastRotation;

        #endregion

        #region overrides

        public override float MaxAttackrange
        { get { return m_MaxPounceDistance; } }

        public override BaseTargetDetector PrimaryTargetDetector
        {
            get { return m_TargetDetector; }
        }

        public override int TargetDectorCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Any index other than 0 throws, matching TargetDectorCount of 1.
        /// </summary>
        public override BaseTargetDetector GetTargetDetector(int index)
        {
            if (index == 0) return m_TargetDetector;
            else throw new IndexOutOfRangeException("index " + index + " was out of range");
        }

        /// <summary>
        /// Runs inside Entity.Awake, so the detector and listeners are in place before Entity.Start
        /// runs OnStart and enters the default state.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            m_TargetDetector = GetComponent<HearingTargetDetector>();
            m_TargetDetector.AddHearSoundListener(HearSound);
            AddStateEnteredListener(OnStateEntered);
            AddStateExitedListener(OnStateExited);
        }

        protected override void OnStart()
        {
            base.OnStart();
            GetComponent<BaseAttackState>().AddPlayerKilledEventListener(OnPlayerKilled);
        }

        private void OnStateEntered(Entity entity, BaseEntityState previous)
        {
            // Checking the previous state keeps a second InvokeRepeating from stacking when moving
            // between two barking states, e.g. chasing to searching.
            if (!ShouldBarkInState(previous) && ShouldBarkInState(CurrentStateType))
            {
                InvokeRepeating("Bark", m_BarkInterval, m_BarkInterval);
            }
            if (CurrentStateType == StateType.ATTACKING)
            {
                NavAgent.acceleration = 100;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            UpdatedMovementAngle();
        }

        /// <summary>
        /// Vector3.Angle is unsigned, so the angle to -right sets the sign: it goes negative when
        /// that angle exceeds 90, i.e. the steering target lies to the right.
        /// </summary>
        private void UpdatedMovementAngle()
        {
            //set movement rotation here
            Vector3 targetDir = NavAgent.steeringTarget - transform.position;
            float rotation = Vector3.Angle(transform.forward, targetDir);

            float rightAnglePos = Vector3.Angle(-transform.right, targetDir);
            if (rightAnglePos > 90) rotation = -rotation;

            float data = (rotation - m_LastRotation) / (Time.deltaTime * NavAgent.angularSpeed);
            m_LastRotation = rotation;
        }

        private void OnStateExited(Entity entity, BaseEntityState next)
        {
            // CurrentStateType is still the exited state here, because Entity.EnterState raises
            // the exited event before replacing m_CurrentState.
            if (CurrentStateType == StateType.ATTACKING)
            {
                NavAgent.acceleration = 8;
            }

            // next is dereferenced directly; Entity.EnterState substitutes the default state for
            // null or throws before raising this event.
            if (ShouldBarkInState(CurrentStateType) && !ShouldBarkInState(next.StateType))
            {
                CancelInvoke("Bark");
            }
        }

        private void HearSound(GameObject source, float intensity, float rawIntensity)
        {
            // Only negative intensity is rejected; values above 1 reach AggravateEntity, where
            // alertness clamps but point aggression does not.
            if (intensity < 0) throw new ArgumentOutOfRangeException("intensity is not supposed to be able to be outside of interval [0, 1]");
            AggravateEntity(source.transform.position, intensity);
        }

        private void Bark()
        {
            m_TargetDetector.PerformSonar();
        }

        private bool ShouldBarkInState(BaseEntityState state)
        {
            return state != null && ShouldBarkInState(state.StateType);
        }

        private bool ShouldBarkInState(StateType state)
        {
            return state == StateType.ATTACKING || state == StateType.CHASING || state == StateType.SEARCHING;
        }

        private void OnPlayerKilled()
        {
            try
            {
                // Picks the player's child rigidbody closest to this entity, skipping any carrying
                // PlayerController; First throws InvalidOperationException when none remain.
                Rigidbody firstRigidbody = Singleton<Toolbox>.Instance.m_Player.GetComponentsInChildren<Rigidbody>()
                    .Where(x => x.GetComponent<PlayerController>() == null).OrderBy(x => (x.transform.position - transform.position).sqrMagnitude).First();
                firstRigidbody.transform.SetParent(m_JawAttachPoint);
            }
            catch (Exception e)
            {
                // Only null-reference and invalid-operation exceptions log a warning; any other
                // exception is caught with no output.
                if (e is System.NullReferenceException) Debug.LogWarning("something is wrong with ragdoll attach to beast. Check it out when time is available");
                else if (e is System.InvalidOperationException) Debug.LogWarning("invalidoperationexception while trying to attach ragdoll to beast. Probably because player hasn't been ragdolled properly");
            }
        }

        #endregion
    }
}
