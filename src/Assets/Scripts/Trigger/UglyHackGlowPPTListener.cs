/*
 * Sets the renderer material's _GlowStrength to 10 while active and 0 while inactive.
 */
using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    public class UglyHackGlowPPTListener : TriggerListener
    {
        private Renderer m_Renderer;

        protected override void OnAwake()
        {
            base.OnAwake();
            m_Renderer = GetComponent<Renderer>();
        }

        protected override void OnSetActive(bool active)
        {
            // Renderer.material gives this renderer its own material instance, so other users of
            // the shared material keep their glow.
            m_Renderer.material.SetFloat("_GlowStrength", (active) ? 10f : 0);
        }
    }
}
