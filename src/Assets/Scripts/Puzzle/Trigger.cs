/*
 * Base for puzzle inputs. Subclasses report their state through TriggerTrigger, and registered
 * listeners receive the trigger and its new state only when that state changes.
 */
using Calsavia.ProjectLight.Event;
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Puzzle
{
    [Serializable]
    public class TriggerEvent : UnityEvent<Trigger, bool> { }

    public abstract class Trigger : MonoBehaviour
    {
        [Header("Trigger events")]
        [SerializeField]
        private TriggerEvent m_TriggerEvents;
        [Header("Trigger type")]
        [SerializeField]
        protected TriggerType m_Type;
        [SerializeField]
        private bool m_Debug;

        /// <summary>
        /// The last state sent to listeners. It starts false, so an initial TriggerTrigger(false)
        /// notifies nobody.
        /// </summary>
        protected bool m_IsActive;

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

        public void AddListener(UnityAction<Trigger, bool> a)
        {
            if (Debug)
            {
                print("added another listener yo");
            }
            m_TriggerEvents.AddListener(a);
        }

        public void RemoveListener(UnityAction<Trigger, bool> a)
        {
            if (Debug)
            {
                print("removed a listener yo");
            }
            m_TriggerEvents.RemoveListener(a);
        }

        protected void TriggerTrigger(bool active)
        {
            if (m_IsActive != active)
            {
                if (Debug)
                {
                    print("omg invoked yeah! (active: " + active + ")");
                }

                // m_IsActive is updated only after Invoke, so a call made during the invoke still
                // compares against the old state.
                m_TriggerEvents.Invoke(this, active);
                m_IsActive = active;
            }
        }

        public TriggerType Type
        {
            get
            {
                return m_Type;
            }
        }
    }
}
