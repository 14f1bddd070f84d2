// A slider over the quality levels that applies the chosen one.
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
    public class GraphicsQualitySlider : Slider
    {
        public override void Awake()
        {
            base.Awake();
            m_MinValue = 0f;
            m_Step = 1f;
            m_MaxValue = QualitySettings.names.Length - 1;
        }

        // The saved quality level, else the current one.
        public void SetStandard(SettingsSaveData data)
        {
            SetHorizontalValue(data.HasSetQuality() ? data.m_Quality : QualitySettings.GetQualityLevel());
        }

        public override void SetHorizontalValue(float val)
        {
            base.SetHorizontalValue(val);
            QualitySettings.SetQualityLevel((int)m_Value);
        }
    }
}
