/*
 * Switches the main camera's offset and follow/look behaviour when the player enters or leaves
 * this trigger volume. Each OffsetInformation holds one serialized set of settings: the entry set
 * is applied on enter and the exit set on exit. Both go through ApplyOffset, which first cancels
 * any running camera sequence and then hands the settings and this trigger's transform to
 * CameraController.SetOffset.
 */
using System;
using UnityEngine;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight
{
    /// <summary>
    /// Read-only bundle of settings edited in the inspector, one instance per trigger direction.
    /// </summary>
    [System.Serializable]
    public class OffsetInformation
    {
        [Header("Offset information")]
        [SerializeField]
        private Vector3 m_NewOffset = Vector3.zero;

        [Header("Behaviour information")]
        [SerializeField]
        private bool m_FollowPlayer = true;
        [SerializeField]
        private bool m_LookAtPlayer = true;
        

        
        public Vector3 Offset { get { return m_NewOffset; } }

        public bool FollowPlayer { get { return m_FollowPlayer; } }
        
        public bool LookAtPlayer { get { return m_LookAtPlayer; } }
    }


    [RequireComponent(typeof(Collider))]
    public class CameraAreaTrigger : MonoBehaviour, Debuggable
    {
        [Header("Enter offset information")]
        [SerializeField]
        private OffsetInformation m_EntryInformation = new OffsetInformation();

        [Header("Exit offset information")]
        [SerializeField]
        private OffsetInformation m_ExitInformation = new OffsetInformation();



        [Header("Display debug information?")]
        [SerializeField]
        private bool m_Debug = true;

        public bool Debug
        {
            get { return m_Debug; }
            set { m_Debug = value; }
        }



        /// <summary>
        /// Reacts only to colliders carrying a PlayerController; if the main camera has no
        /// CameraController, nothing happens.
        /// </summary>
        private void OnTriggerEnter(Collider col)
        {
            if (col.GetComponent<PlayerController>())
            {
                CameraController camera = UnityEngine.Camera.main.GetComponent<CameraController>();

                if (camera)
                {
                    ApplyOffset(camera, m_EntryInformation);
                }
            }
        }


        private void OnTriggerExit(Collider col)
        {
            if (col.GetComponent<PlayerController>())
            {
                CameraController camera = UnityEngine.Camera.main.GetComponent<CameraController>();

                if (camera)
                {
                    ApplyOffset(camera, m_ExitInformation);   
                }
            }
        }



        /// <summary>
        /// The sequence is interrupted first so the controller's FixedUpdate goes back to following
        /// focus points with the new settings; this trigger's transform becomes the anchor for any
        /// static position or look-at.
        /// </summary>
        private void ApplyOffset(CameraController camera, OffsetInformation information)
        {
            if (camera.IsSequence)
                camera.InterruptSequenceMovement();

            camera.SetOffset(information.Offset, information.FollowPlayer, information.LookAtPlayer, transform);
        }
    }
}
