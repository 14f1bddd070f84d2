// A UI element that pressing checks or unchecks.
using Calsavia.ProjectLight.Event;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
    public class Checkbox : BaseUIHover
    {
        [Header("Checked state")]
        [SerializeField] protected bool m_Checked;

        public bool GetChecked()
        {
            return m_Checked;
        }

        /// <summary>
        /// The flip goes through the virtual SetChecked, so a subclass applies its effect before
        /// the m_InteractEvents listeners run and read GetChecked.
        /// </summary>
        public override void OnPressed()
        {
            Singleton<EventManager>.Instance.OnUIElementPressed();
            SetChecked(!m_Checked);
            m_InteractEvents.Invoke();
        }

        /// <summary>
        /// Stores the flag without firing m_InteractEvents.
        /// </summary>
        protected virtual void SetChecked(bool state)
        {
            m_Checked = state;
        }
    }
}
