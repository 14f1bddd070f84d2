/*
 * Pins the main camera to a fixed position and look-at point, both stored relative to this object,
 * once the player touches it or Activate is called.
 */
using UnityEngine;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight
{
    public class CameraOverrideTrigger : MonoBehaviour
    {
        [Header("Override variables")]
        [SerializeField]
        private Vector3 m_Position;
        [SerializeField]
        private Vector3 m_LookAt;

        /// <summary>
        /// Cyan marks the camera position and white marks the look-at point.
        /// </summary>
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;

            Gizmos.DrawSphere(transform.position + m_Position, 0.3f);

            Gizmos.color = Color.white;

            Gizmos.DrawSphere(transform.position + m_LookAt, 0.3f);
        }

        /// <summary>
        /// Offsets are added to transform.position only, so rotating or scaling this object does
        /// not move them.
        /// </summary>
        private Vector3 Offset { get { return transform.position + m_Position; } }
        private Vector3 LookAt { get { return transform.position + m_LookAt; } }



        private void OnTriggerEnter(Collider other)
        {
            if(other.GetComponent<PlayerController>())
            {
                Activate();
            }
        }

        /// <summary>
        /// Public so the override can also be triggered without a collision; it looks up the
        /// controller on the main camera each call.
        /// </summary>
        public void Activate()
        {
            CameraController c = UnityEngine.Camera.main.GetComponent<CameraController>();

            if (c)
            {
                c.SetOverrideOffset(Offset, LookAt);
            }
            else
                Debug.LogWarning("Camera override trigger couldn't find any camera controller attached to main camera!");
        }
    }
}
