/*
 * Releases husks held by a PlayerHuskController when an object carrying one enters this trigger
 * collider. It can release all of them, the current one, one assigned husk, or the last two
 * together.
 */
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Player;
using UnityEngine;

namespace Calsavia.ProjectLight.Puzzle
{
    [RequireComponent(typeof(Collider))]
    public class HuskReleaseTrigger : MonoBehaviour
    {
        [Header("Disable functionality on enter?")]
        [SerializeField]
        private bool m_DisableOnEnter;

        [Header("Release options")]
        [SerializeField]
        private bool m_ReleaseAll;
        [SerializeField]
        private bool m_ReleaseCurrent;
        [SerializeField]
        private Husk m_SpecifiedRelease;
        private bool m_Active = true;

        private void OnTriggerEnter(Collider col)
        {
            // The inactive flag only blocks later entries when m_DisableOnEnter is set; otherwise
            // every entry releases again.
            if (m_DisableOnEnter && !m_Active)
            {
                //ignores when not active
                return;
            }

            PlayerHuskController ctrl = col.GetComponent<PlayerHuskController>();
            if (ctrl)
            {
                // Release-all takes precedence and returns early, so the current and specified
                // options are skipped in that case.
                if (m_ReleaseAll)
                {
                    m_Active = false;
                    ctrl.ReleaseAllHusks();
                    return;
                }
                if (m_ReleaseCurrent)
                {
                    ctrl.ReleaseCurrentHusk();
                }
                if (m_SpecifiedRelease)
                {
                    ctrl.ReleaseHusk(m_SpecifiedRelease, true);
                }

                m_Active = false;
            }
        }
    }
}
