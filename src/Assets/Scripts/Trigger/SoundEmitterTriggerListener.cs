/*
 * When the listener becomes active, it emits a sound of m_Intensity through the nearest
 * PuzzleManager above it in the hierarchy; deactivation is silent.
 */
using UnityEngine;
using Calsavia.ProjectLight.Event;

namespace Calsavia.ProjectLight.Puzzle
{
    public class SoundEmitterTriggerListener : TriggerListener
    {
        [Header("fields for the sound emitter")]
        [SerializeField]
        [Range(0, 100)]
        private float m_Intensity;

        private PuzzleManager m_Parent;
        /// <summary>
        /// Looked up lazily and cached; if no manager exists above it, the lookup repeats on every
        /// access.
        /// </summary>
        public PuzzleManager Parent
        {
            get
            {
                if (m_Parent)
                {
                    return m_Parent;
                }
                else
                {
                    return m_Parent = GetComponentInParent<PuzzleManager>();
                }
            }
        }

        private void OnDrawGizmos()
        {
            HelperFunctions.GizmosDrawCircleSegment(transform, m_Intensity, 360, 16, Color.blue);
        }

        protected override void OnSetActive(bool active)
        {
            // The starting state counts as well: a listener that starts active emits once from
            // Awake.
            if (active)
            {
                if (Debug)
                {
                    print("emit sound aaaahh!!!");
                }
                Parent.PlaySound(m_Intensity, gameObject);
            }
        }
    }
}
