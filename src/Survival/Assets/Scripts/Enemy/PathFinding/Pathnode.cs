/*
 * A node in a doubly linked path whose position is its transform's position. In the editor it adds
 * itself to the nearest parent PuzzleManager's node list if it is not already there, and it draws
 * a sphere and a line to the next node.
 */
using Calsavia.Collections;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;

namespace Calsavia.ProjectLight.Enemy.PathFinding {
    /// <summary>
    /// Makes Awake, Start and gizmo drawing run in the editor as well as in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class Pathnode : MonoBehaviour{
        
        [Header("references to other nodes in the sequence")]
        [SerializeField]
        private Pathnode m_Next;
        [SerializeField]
        private Pathnode m_Previous;
        /// <summary>
        /// The nearest PuzzleManager on this object or its parents; null if there is none.
        /// </summary>
        private PuzzleManager m_Parent;

        [Header("Values for editor visibility")]
        [SerializeField]
        private Color m_NodeColor = Color.yellow;
        [SerializeField]
        [Range(0f, 1f)]
        private float m_Size = 0.3f;
        [SerializeField]
        private bool m_Render = true;

        public Pathnode GetNext() {
            return m_Next;
        }

        /// <summary>
        /// Only this node's link changes; the other node's previous link is not updated.
        /// </summary>
        public void SetNext(Pathnode node) {
            m_Next = node;
        }

        public Pathnode GetPrevious() {
            return m_Previous;
        }

        public void SetPrevious(Pathnode node) {
            m_Previous = node;
        }

        private void Awake() {
            m_Parent = GetComponentInParent<PuzzleManager>();
        }

        private void Start() {
            //possibly null. In that case, Parent manager will set it's children once awake is done.
            if (!m_Parent) {
                m_Parent = GetComponentInParent<PuzzleManager>();
            }

            // Registration happens only in edit mode and only when a manager was found.
            if (Application.isPlaying || !m_Parent) {
                return;
            }

            // A linear search keeps the node from being added to the manager's list twice.
            Pathnode[] allPaths = m_Parent.GetAllPathnodes();
            bool isInList = false;

            for (int i = 0; i < allPaths.Length; i++) {
                if (allPaths[i] == this) {
                    isInList = true;
                    break;
                }
            }

            if (!isInList) {
                m_Parent.AddPathNode(this);
            }
        }

        private void OnDrawGizmos() {
            if (m_Render) {
                Gizmos.color = m_NodeColor;
                // Passes the node itself to DrawSphere, relying on the implicit conversion to its
                // position.
                Gizmos.DrawSphere(this, m_Size);
                if (GetNext()) {
                    Gizmos.DrawLine(transform.position, GetNext().transform.position);
                }
            }
        }

        /// <summary>
        /// Lets a node be used wherever a Vector3 is expected; converting a null node throws.
        /// </summary>
        public static implicit operator Vector3(Pathnode toCast) {
            return toCast.transform.position;
        }
    }
}
