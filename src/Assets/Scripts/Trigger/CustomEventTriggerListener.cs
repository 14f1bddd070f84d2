/*
 * Forwards each state change of the listener to a serializable boolean event; other code
 * subscribes and unsubscribes through RegisterForTrigger and UnRegisterForTrigger.
 */
using UnityEngine;
using Calsavia.ProjectLight.Event;
using UnityEngine.Events;

namespace Calsavia.ProjectLight.Puzzle
{
    public class CustomEventTriggerListener : TriggerListener
    {
        [SerializeField]
        private BooleanEvent m_Events;
        
        public void RegisterForTrigger(UnityAction<bool> ua) 
        {
            m_Events.AddListener(ua);
        }

        public void UnRegisterForTrigger(UnityAction<bool> ua)
        {
            m_Events.RemoveListener(ua);
        }

        protected override void OnSetActive(bool active)
        {

            m_Events.Invoke(active);
        }

    }
}
