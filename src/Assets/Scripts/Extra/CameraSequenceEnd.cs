/*
 * Marks the end of a camera sequence owned by a CameraSequenceTrigger found among its parents. On
 * entry while the sequence is inactive, or on exit beyond this end while it is active, it calls
 * the parent's ToggleEnabled with an end offset and look/follow flags. The play-mode checks are
 * needed because the component also runs in the editor.
 */
using UnityEngine;

namespace Calsavia.ProjectLight
{
    [RequireComponent(typeof(Collider))]
    [ExecuteInEditMode]
    public class CameraSequenceEnd : MonoBehaviour
    {
        [SerializeField]
        private bool m_UseClosestSequencepoint = false;

        private CameraSequenceTrigger m_Parent;

        #region End Sequence variables
        [Header("Camera end offset")]
        [SerializeField]
        private Vector3 m_EndOffset = new Vector3(10f, 10f, 10f);
        #endregion
        #region End sequence bools
        [Header("End sequence options")]
        [SerializeField]
        private bool m_LookAtPlayer = true; //If the camera does look at the player in the end position
        [SerializeField]
        private bool m_FollowPlayer = true; //If the camera is tied to the player position in the end position
        #endregion

        /// <summary>
        /// When no parent is found, the m_Parent checks in the trigger callbacks make them return
        /// early.
        /// </summary>
        void Start()
        {
            if (!Application.isPlaying)
                return;

            m_Parent = GetComponentInParent<CameraSequenceTrigger>();

            if (!m_Parent)
            {
                Debug.LogError("Camera sequence end: " + name + " is not parented to a camera sequence trigger!");
                this.enabled = false;
                return;
            }
        }

        void OnTriggerEnter(Collider col)
        {
            if (!Application.isPlaying || !m_Parent)
                return;

            if (m_Parent.GetActive())
                return;

            if (col.GetComponent<Player.PlayerController>())
                ToggleStandardOptions();
        }



        /// <summary>
        /// The exit counts only when the player is farther from the parent than this end is. With
        /// the parent at the origin and the end at (0,0,8), the threshold is 64, so an exit at
        /// (0,0,9) (81) toggles and one at (0,0,7) (49) does not.
        /// </summary>
        void OnTriggerExit(Collider col)
        {
            if (!Application.isPlaying || !m_Parent)
                return;
            float sqrPlayerDistance = (m_Parent.GetPlayer().transform.position - m_Parent.transform.position).sqrMagnitude;
            float sqrDistTrigger = (transform.position - m_Parent.transform.position).sqrMagnitude;
            if (m_Parent.GetActive() && col.gameObject.GetComponent<Player.PlayerController>() && sqrPlayerDistance > sqrDistTrigger)
            {
                ToggleStandardOptions();
            }
        }

        /// <summary>
        /// The offset is either the vector from the last sequence point to the player or
        /// m_EndOffset; the look flag is passed before the follow flag.
        /// </summary>
        private void ToggleStandardOptions()
        {
            m_Parent.ToggleEnabled(m_UseClosestSequencepoint ? m_Parent.GetLastSequencepoint().position - m_Parent.GetPlayer().transform.position : m_EndOffset, m_LookAtPlayer, m_FollowPlayer, transform);
        }
    }
}
