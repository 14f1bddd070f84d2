/*
 * Drives an Animator's bool and time parameters from the listener's state and reports door opening
 * and closing to the EventManager. A separate close trigger can force the inactive state. On
 * closing, the time parameter receives how long it stayed open, capped at m_MaxTime.
 */
using Calsavia.ProjectLight.Event;
using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    [RequireComponent(typeof(Animator))]
    public class AnimatorTriggerListener : TriggerListener
    {
        [SerializeField]
        private TriggerData m_CloseDoorTrigger;

        private float m_StartOpenTime;

        private Animator m_Ani;

        [Header("Animator parameters")]
        [SerializeField]
        private string m_ActiveName = "IsActive";
        [SerializeField]
        private string m_TimeName = "IsActive_Time";
        [SerializeField]
        private float m_MaxTime = 4;
        [SerializeField]
        private bool m_LockOnAnimationComplete = true;

        #region unity events

        protected override void OnAwake()
        {
            m_Ani = GetComponent<Animator>();
            // Runs before the base Awake's first SetActive, so IsActive here is still the
            // serialized starting value; a door starting open counts its open time from Awake.
            if (IsActive)
            {
                m_StartOpenTime = Time.time;
            }
            if (m_CloseDoorTrigger.Trigger)
            {
                m_CloseDoorTrigger.Trigger.AddListener(OnCloseDoorTriggerActivated);
            }
        }

        #endregion

        #region puzzle logic

        //listener to "close door trigger"
        private void OnCloseDoorTriggerActivated(Trigger t, bool active)
        {
            if (active)
            {
                // Calls SetActive directly, bypassing the combination logic, so the close happens
                // whatever the other triggers' states are.
                SetActive(false);

                if (m_CloseDoorTrigger.StopListening)
                {
                    t.RemoveListener(OnCloseDoorTriggerActivated);
                }
            }
        }

        public void Open()
        {
            // Lock stops the combined triggers but leaves the close-trigger subscription in place.
            if (m_LockOnAnimationComplete)
            {
                Lock();
            }
        }

        protected override void OnSetActive(bool active)
        {
            // Closing acts only while the animator bool is still set. For example, opened at 10s
            // and closed at 16s with m_MaxTime 4, the time sent is 4.
            if (IsActive && !active && m_Ani.GetBool(m_ActiveName))
            {
                float time = Mathf.Min(Time.time - m_StartOpenTime, m_MaxTime);

                Singleton<EventManager>.Instance.DoorClose(transform.position, time);
                
                m_Ani.SetFloat(m_TimeName, time);
                m_Ani.SetBool(m_ActiveName, active);
            }
            else if(!IsActive && active)
            {
                // Opening happens only from the inactive state and restarts the open-time count.
                m_StartOpenTime = Time.time;

                Singleton<EventManager>.Instance.DoorOpen(transform.position);

                m_Ani.SetBool(m_ActiveName, active);
            }
        }

        #endregion
    }
}
