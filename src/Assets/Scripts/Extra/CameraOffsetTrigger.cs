/*
 * Applies one fixed set of camera settings when the player enters this volume. There is no exit
 * action, so the settings stay until another trigger changes them.
 */
using UnityEngine;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight
{
    [RequireComponent(typeof(Collider))]
    [ExecuteInEditMode]
    public class CameraOffsetTrigger : MonoBehaviour, Debuggable
    {
        [Header("Offset variables")]
        [SerializeField]
        private Vector3 m_NewOffset = Vector3.zero;

        [Header("Camera behaviour variables")]
        [SerializeField]
        private bool m_FollowPlayer = true;
        [SerializeField]
        private bool m_LookAtPlayer = true;

        #region inherited
        [Header("Should this trigger draw debug information?")]
        [SerializeField]
        private bool m_Debug = true;
        public bool Debug
        {
            get { return m_Debug; }
            set { m_Debug = value; }
        }
        #endregion
    

        #region triggers and utility
        /// <summary>
        /// A running camera sequence is interrupted before SetOffset so the controller goes back to
        /// normal following; this trigger's transform anchors any static position or look-at.
        /// </summary>
        void OnTriggerEnter(Collider col)
        {
            if (col.GetComponent<PlayerController>())
            {
                CameraController controller = UnityEngine.Camera.main.GetComponent<CameraController>();

                if (controller)
                {
                    if (controller.IsSequence)
                        controller.InterruptSequenceMovement();

                    controller.SetOffset(m_NewOffset, m_FollowPlayer, m_LookAtPlayer, transform);
                }
            }
        }
        #endregion
    }
}
