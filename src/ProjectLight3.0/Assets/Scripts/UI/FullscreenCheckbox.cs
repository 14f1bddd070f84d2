// A checkbox that switches full screen.
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
    public class FullscreenCheckbox : Checkbox
    {
        public void SetStandard(SettingsSaveData data)
        {
            // Goes through the override, so applying saved settings both sets the box and switches
            // Screen.fullScreen, without firing m_InteractEvents.
            SetChecked(data.m_Fullscreen);
        }

        protected override void SetChecked(bool state)
        {
            base.SetChecked(state);
            Screen.fullScreen = state;
        }
    }
}
