// A trigger the player enters to start a camera sequence: the camera moves along its sequence points until a CameraSequenceEnd.
using System.Linq;
using UnityEngine;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight
{
    /// <summary>
    /// OnTriggerEnter only fires when this collider or the entering one is a trigger.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    public class CameraSequenceTrigger : MonoBehaviour, Debuggable
    {
        [Header("Sequence points, the camera goes to the one closest to the player")]
        [SerializeField]
        private Transform[] m_Sequencepoints;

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

        /// <summary>
        /// True while this sequence drives the camera; cleared by SetActive(false) or by the camera
        /// through Interrupt.
        /// </summary>
        private bool m_Active;
        /// <summary>
        /// The point picked in the last active FixedUpdate, null until then.
        /// </summary>
        private Transform m_LastSequencepoint;
        private CameraController m_Camera;

        public bool GetActive()
        {
            return m_Active;
        }

        public GameObject GetPlayer()
        {
            return Singleton<Toolbox>.Instance.m_Player;
        }

        public Transform GetLastSequencepoint()
        {
            // Falls back to the trigger's own transform before any point has been picked.
            return m_LastSequencepoint ? m_LastSequencepoint : transform;
        }

        //Switches the sequence off, camera back to the given offset, or on again
        public void ToggleEnabled(Vector3 offset, bool lookAtPlayer, bool followPlayer, Transform offsetTransform)
        {
            // Turning off needs a CameraController on the main camera. If SetActive fails, the
            // sequence stays active and the offset is left unchanged.
            if (m_Active)
            {
                if (SetActive(false))
                    m_Camera.SetOffset(offset, followPlayer, lookAtPlayer, offsetTransform);
            }
            else
                SetActive(true);
        }

        //Called by the camera when something else takes it over
        public void Interrupt()
        {
            m_Active = false;
            // Clears only the local flag; the camera's IsSequence and CurrentSequence are left to
            // the camera.
            this.LOG(name + ": sequence interrupted");
        }

        #region triggers and utility
        void OnTriggerEnter(Collider col)
        {
            // Ignored while already active, so walking back in does not restart it. The
            // PlayerController must sit on the collider's own object, since GetComponent does not
            // search parents.
            if (!m_Active && col.GetComponent<PlayerController>())
                SetActive(true);
        }

        void FixedUpdate()
        {
            // With no points, an active sequence leaves the camera where it is.
            if (!m_Active || m_Sequencepoints.Length == 0)
                return;

            Vector3 player = GetPlayer().transform.position;
            // Sorts by squared distance, which keeps the same order as distance without square
            // roots: points 3 and 4 units away give 9 and 16, so the first wins. OrderBy is
            // stable, so on a tie the earlier array entry is taken.
            m_LastSequencepoint = m_Sequencepoints.OrderBy(x => (x.position - player).sqrMagnitude).First();

            m_Camera.UpdateSequencePosition(m_LastSequencepoint.position);
            // Aims along the unnormalized vector from the camera to the player.
            m_Camera.UpdateSequenceRotation(player - m_Camera.transform.position);
        }

        private bool SetActive(bool active)
        {
            // Fetched each time, as the main camera may change between activations.
            m_Camera = UnityEngine.Camera.main.GetComponent<CameraController>();
            if (!m_Camera)
                return false;

            // Another sequence that owns the camera is interrupted first, so only one sequence
            // drives it.
            if (active && m_Camera.IsSequence && m_Camera.CurrentSequence != this)
                m_Camera.InterruptSequenceMovement();

            m_Active = active;
            m_Camera.IsSequence = active;
            // Set only when activating; turning off leaves CurrentSequence pointing at this
            // trigger.
            if (active)
                m_Camera.CurrentSequence = this;

            this.LOG(name + (active ? ": sequence started" : ": sequence ended"));
            return true;
        }
        #endregion
    }
}
