/*
 * TriggerData records, for each watched Trigger, whether it counts as activated and when,
 * translating raw on and off by the trigger's type. TriggerListener subscribes to its triggers in
 * Awake and updates their data on each change. It then combines them according to m_Combination
 * and toggles itself through SetActive, which subclasses implement in OnSetActive. Being triggered
 * means having moved away from the starting state.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    [Serializable]
    public class TriggerData
    {
        [SerializeField]
        private Trigger m_Trigger;
        [SerializeField]
        private bool m_StopListening;

        private bool m_IsActive;
        private float m_ActivationTime;

        public Trigger Trigger
        {
            get
            {
                return m_Trigger;
            }
        }

        public TriggerType Type
        {
            get
            {
                return m_Trigger.Type;
            }
        }
        public bool StopListening
        {
            get
            {
                return m_StopListening;
            }
        }
        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
        }
        public float ActivationTime
        {
            get
            {
                return m_ActivationTime;
            }
        }

        public void SetActivated(bool active)
        {
            // The time is stamped on the edge that counts as activation: rising edges for HOLD and
            // PRESS, falling edges for HOLD_RELEASED and RELEASE.
            if (active != (m_Trigger.Type == TriggerType.HOLD_RELEASED || m_Trigger.Type == TriggerType.RELEASE))
                m_ActivationTime = Time.time;

            switch (m_Trigger.Type)
            {
                case TriggerType.HOLD:
                    m_IsActive = active;
                    break;
                case TriggerType.HOLD_RELEASED:
                    m_IsActive = !active;
                    break;
                case TriggerType.PRESS:
                    // PRESS and RELEASE latch: once true, m_IsActive stays true, since nothing
                    // here resets it.
                    m_IsActive = (active) ? true : m_IsActive;
                    break;
                case TriggerType.RELEASE:
                    m_IsActive = (!active) ? true : m_IsActive;
                    break;
                default:
                    break;
            }
        }
    }

    public abstract class TriggerListener : MonoBehaviour
    {
        [SerializeField]
        private bool m_Debug;

        [SerializeField]
        private bool m_IsActive = true;

        [SerializeField]
        private TriggerData[] m_Triggers;

        [Header("these are settings for the requirements")]
        [SerializeField]
        private TriggerCombination m_Combination;
        /// <summary>
        /// Used only by SIMULTANEOUS: the largest allowed spread, in seconds, between the earliest
        /// and latest activation times.
        /// </summary>
        [SerializeField]
        private float m_MaxActivationTimeDelta;
        /// <summary>
        /// Used only by SOME, as the minimum count of activated triggers.
        /// </summary>
        [SerializeField]
        private int m_TriggersRequired;
        /// <summary>
        /// Once triggered, the listener never returns to its starting state through trigger
        /// changes.
        /// </summary>
        [SerializeField]
        private bool m_StayTriggered;

        /// <summary>
        /// The starting value of m_IsActive; "triggered" means the current state differs from it.
        /// </summary>
        private bool m_StartedAsActive;

        public bool Debug
        {
            get
            {
                return m_Debug;
            }
            set
            {
                m_Debug = value;
            }
        }

        public bool IsActive
        {
            get
            {
                return m_IsActive;
            }
        }

        /// <summary>
        /// Unsubscribes from every watched trigger, which freezes the current state; nothing here
        /// subscribes them again.
        /// </summary>
        public void Lock()
        {

            foreach (TriggerData t in m_Triggers)
            {
                t.Trigger.RemoveListener(OnTriggerActivated);
            }
        }

        private void Awake()
        {
            OnAwake();

            m_StartedAsActive = m_IsActive;
            // The flag is inverted before SetActive so that OnSetActive sees a real transition and
            // applies the starting state. For example, when starting true, OnSetActive(true) runs
            // while IsActive is still false.
            m_IsActive = !m_IsActive;
            SetActive(m_StartedAsActive);
            foreach (TriggerData t in m_Triggers)
            {
                t.Trigger.AddListener(OnTriggerActivated);
            }
        }

        private void Start()
        {
            OnStart();
        }

        private void OnTriggerActivated(Trigger t, bool active)
        {
            if (Debug)
            {
                print("(" + name + ") omg trigger activated! name is " + t + " and it is " + active);
            }

            // First throws if the trigger is not in m_Triggers.
            TriggerData td = m_Triggers.First(x => x.Trigger == t);
            td.SetActivated(active);

            if (td.StopListening)
            {
                td.Trigger.RemoveListener(OnTriggerActivated);
            }


            //get wether we should be triggered activated etc.
            bool shouldBeTriggered = GetShouldBeTriggered();
            //whether we are already triggered
            bool isTriggered = m_IsActive != m_StartedAsActive;

            if (Debug)
            {
                print("shouldbetriggered: " + shouldBeTriggered + ", istriggered: " + isTriggered + ", staytriggered: " + m_StayTriggered);
            }

            // The state changes only when the desired and current states differ. A triggered
            // listener with m_StayTriggered set ignores the request to untrigger.
            if (shouldBeTriggered != isTriggered)
            {
                if ((isTriggered) ? !m_StayTriggered : true)
                {
                    // Toggling is enough because there are only two states: untriggered equals
                    // m_StartedAsActive and triggered is its opposite.
                    SetActive(!m_IsActive);
                }
            }
        }

        private bool GetShouldBeTriggered()
        {
            bool shouldBe = false;

            bool[] stateBools = m_Triggers.Select(x => x.IsActive).ToArray();
            switch (m_Combination)
            {
                case TriggerCombination.SIMULTANEOUS:
                    // Min and Max throw on an empty m_Triggers, and a trigger that was never
                    // activated has time 0. For example, times 2.0 and 2.3 with a delta of 0.5
                    // pass.
                    float min = m_Triggers.Min(x => x.ActivationTime);
                    float max = m_Triggers.Max(x => x.ActivationTime);

                    shouldBe = stateBools.All(x => x) && max - min <= m_MaxActivationTimeDelta;
                    break;
                case TriggerCombination.ALL:
                    shouldBe = stateBools.All(x => x);
                    break;
                case TriggerCombination.ANY:
                    shouldBe = stateBools.Any(x => x);
                    break;
                case TriggerCombination.SOME:
                    shouldBe = stateBools.Count(x => x) >= m_TriggersRequired;
                    break;
                default:
                    break;
            }

            return shouldBe;
        }

        protected void SetActive(bool active)
        {
            if (Debug)
            {
                print("setactive " + active);
            }
            OnSetActive(active);
            // Stored after OnSetActive so an override can compare the old IsActive with the new
            // value.
            m_IsActive = active;
        }
        protected abstract void OnSetActive(bool active);

        protected virtual void OnAwake() { }
        protected virtual void OnStart() { }
    }
}
