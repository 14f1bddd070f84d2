// A UI element holding a value that A/D (left/right) move in steps between a minimum and a maximum.
using System;
using UnityEngine;

namespace Calsavia.ProjectLight.UI
{
    public class Slider : BaseUIHover
    {
        [Header("Slider values")]
        [SerializeField] protected float m_MinValue = 0f;
        [SerializeField] protected float m_MaxValue = 1f;
        [SerializeField] protected float m_Step = 0.1f;

        protected float m_Value;

        public override void ChangeHorizontalValue(int delta)
        {
            // Moves on the grid of m_Step. With value 0.34, step 0.1 and delta 1, the result is
            // Round(3.4 + 1) * 0.1 = 0.4, so an off-grid value snaps to the grid; the clamp then
            // keeps the result within the limits.
            SetHorizontalValue(Mathf.Round(m_Value / m_Step + delta) * m_Step);
            // Listeners run on every change request, even when the clamp left the value unchanged.
            m_InteractEvents.Invoke();
        }

        public override void SetHorizontalValue(float val)
        {
            m_Value = Mathf.Clamp(val, m_MinValue, m_MaxValue);
        }

        public override float GetHorizontalValue()
        {
            return m_Value;
        }

        public override void SetDefaultValue(object var)
        {
            SetHorizontalValue(Convert.ToSingle(var));
        }
    }
}
