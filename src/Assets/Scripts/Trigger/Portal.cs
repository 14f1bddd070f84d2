/*
 * Enables this object's collider and renderer while the listener is active and disables both while
 * it is inactive.
 */
using UnityEngine;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Puzzle
{
    [RequireComponent(typeof(Renderer), typeof(Collider))]
    public class Portal : TriggerListener
    {
        private Collider m_Col;
        private Renderer m_Renderer;

        protected override void OnAwake()
        {
            // Cached in OnAwake, which runs before the base Awake's first SetActive call that
            // needs them.
            m_Col = GetComponent<Collider>();
            m_Renderer = GetComponent<Renderer>();
        }

        protected override void OnSetActive(bool active)
        {
            if (Debug)
            {
                print("disable stuff yo");
            }
            m_Col.enabled = active;
            m_Renderer.enabled = active;
        }
    }
}
