// A slider over the screen's resolutions that applies the chosen one.
using Calsavia.ProjectLight.Serializable;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
    public class ResolutionSlider : Slider
    {
        public override void Awake()
        {
            base.Awake();
            m_MinValue = 0f;
            m_Step = 1f;
            // The value is an index into Screen.resolutions, so the range ends at its last entry.
            m_MaxValue = Screen.resolutions.Length - 1;
        }

        // The saved resolution, else the current one.
        public void SetStandard(SettingsSaveData data)
        {
            int index = data.m_Resolution;
            if (!data.HasSetResolution())
            {
                Resolution[] resolutions = Screen.resolutions;
                // Without a saved choice it falls back to the last listed mode, and the loop
                // replaces that with the entry whose size matches the current screen; if several
                // entries share that size, the last one wins. For example, modes 1280x720,
                // 1920x1080 and 2560x1440 with a 1920x1080 screen give index 1.
                index = resolutions.Length - 1;
                for (int i = 0; i < resolutions.Length; i++)
                {
                    if (resolutions[i].width == Screen.width && resolutions[i].height == Screen.height)
                    {
                        index = i;
                    }
                }
            }
            SetHorizontalValue(index);
        }

        public override void SetHorizontalValue(float val)
        {
            base.SetHorizontalValue(val);
            // Guards the index: with no resolutions the maximum is -1 and the clamp leaves the
            // value at -1.
            if (m_Value >= 0f && m_Value < Screen.resolutions.Length)
            {
                Resolution resolution = Screen.resolutions[(int)m_Value];
                // Passes the current full-screen flag so that changing the resolution does not
                // toggle it.
                Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
            }
        }
    }
}
