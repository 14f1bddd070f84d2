/*
 * Sets the enabled flag of each listed behaviour, renderer and collider to the listener's state.
 */
using UnityEngine;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Puzzle
{
    public class DoorClass : TriggerListener
    {
        [Header("these will be disabled when the door activates (opens)")]
        [SerializeField]
        private Behaviour[] m_ToDisable;
        [SerializeField]
        private Renderer[] m_RenderersToDisable;
        [SerializeField]
        private Collider[] m_CollidersToDisable;

        protected override void OnSetActive(bool active)
        {
            // Every listed component follows the new state directly; this also runs once from
            // Awake with the starting state.
            foreach(Behaviour b in m_ToDisable)
            {
                b.enabled = active;
            }
            foreach(Renderer r in m_RenderersToDisable)
            {
                r.enabled = active;
            }
            foreach (Collider c in m_CollidersToDisable)
            {
                c.enabled = active;
            }
        }
    }
}
