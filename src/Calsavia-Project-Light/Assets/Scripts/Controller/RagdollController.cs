/*
 * Switches a character between animation-driven and physics-driven states. Awake gathers the child
 * colliders on the layers in m_LayersToLookFor, along with the Rigidbody on each collider's
 * object. Start builds one RagdollPart per configured name using the same layer filter, then
 * applies the initial inactive state. ToggleActive flips all gathered bodies and colliders
 * together and sets the root Rigidbody, root Collider and Animator the opposite way.
 * RagdollPart.SetActive flips only the pieces under one named child and leaves the root and
 * Animator alone. Parts are found by exact name or by their position in m_PartNames.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calsavia.ProjectLight.Controller
{
    /// <summary>
    /// Controller for the ragdoll on the Husk gameobject.
    /// Contains the toggles to turn on and off the physics/ragdoll for this object.
    /// </summary>
    public class RagdollController : MonoBehaviour
    {
        /// <summary>
        /// Only colliders whose GameObject layer is in this mask count as ragdoll pieces, both here
        /// and inside each RagdollPart.
        /// </summary>
        [SerializeField]
        private LayerMask m_LayersToLookFor;
        /// <summary>
        /// Names of child transforms; each becomes one RagdollPart in the same order, so a name's
        /// index here is the index TogglePart(int, bool) takes.
        /// </summary>
        [SerializeField]
        private string[] m_PartNames;

        /// <summary>
        /// Initial state applied in Start; false means the Animator drives the character.
        /// </summary>
        private bool m_Active = false;

        /// <summary>
        /// Components on this GameObject itself, which are always switched opposite to the ragdoll
        /// pieces.
        /// </summary>
        private Animator m_Animator;
        private Rigidbody m_Body;
        private Collider m_Collider;

        /// <summary>
        /// Parallel lists: for each matched collider, the Rigidbody from the same GameObject is
        /// added at the same position.
        /// </summary>
        private List<Rigidbody> m_Rigidbodies = new List<Rigidbody>();
        private List<Collider> m_Colliders = new List<Collider>();

        private List<RagdollPart> m_Parts = new List<RagdollPart>();

        private void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_Body = GetComponent<Rigidbody>();
            m_Collider = GetComponent<Collider>();

            // GetComponentsInChildren also returns colliders on this GameObject and skips inactive
            // children because includeInactive defaults to false, so only the layer mask filters
            // the result here.
            Collider[] tmpcolliders = GetComponentsInChildren<Collider>();
            for (int i = 0; i < tmpcolliders.Length; i++)
            {
                if (IsLayerInMask(tmpcolliders[i].gameObject.layer, m_LayersToLookFor))
                {
                    m_Colliders.Add(tmpcolliders[i]);
                    m_Rigidbodies.Add(tmpcolliders[i].GetComponent<Rigidbody>());
                }
            }
        }

        private void Start()
        {
            // Start runs after Awake, so the lists are filled before this first toggle; with
            // m_Active false the pieces become kinematic and the Animator stays on.
            ToggleActive(m_Active);

            if (m_PartNames.Length > 0)
            {
                for (int i = 0; i < m_PartNames.Length; i++)
                {
                    // RagdollPart searches the hierarchy under transform; a name that matches
                    // nothing still adds an entry with no bodies, which keeps indices aligned with
                    // m_PartNames.
                    m_Parts.Add(new RagdollPart(transform, m_PartNames[i], m_LayersToLookFor));
                }
            }
        }

        private bool IsLayerInMask(int layer, LayerMask mask)
        {
            // OR-ing the layer's bit into the mask leaves it unchanged only when that bit is
            // already set: layer 8 against a mask that holds bit 8 compares equal and gives true,
            // otherwise false.
            return mask == (mask | (1 << layer));
        }

        /// <summary>
        /// Toggles the ragdoll mode on or off.
        /// True: on
        /// False: off
        /// </summary>
        /// <param name="state"></param>
        public void ToggleActive(bool state)
        {
            // With state true the pieces simulate and collide while the root body turns kinematic
            // with collision detection off, its collider off and the Animator off; false restores
            // the reverse, so root and pieces never act at the same time.
            ToggleRigidbodies(state);
            ToggleColliders(state);
            m_Animator.enabled = !state;
        }

        private void ToggleRigidbodies(bool state)
        {
            foreach (Rigidbody body in m_Rigidbodies)
            {
                body.detectCollisions = state;
                body.isKinematic = !state;
            }

            m_Body.detectCollisions = !state;
            m_Body.isKinematic = state;
        }

        private void ToggleColliders(bool state)
        {
            foreach (Collider col in m_Colliders)
            {
                col.enabled = state;
            }

            m_Collider.enabled = !state;
        }

        /// <summary>
        /// Toggles a certain part to a certain state. 
        /// True: on
        /// False: off
        /// </summary>
        /// <param name="name">Name of the part</param>
        /// <param name="state">State to set the part to</param>
        public void TogglePart(string name, bool state)
        {
            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (m_Parts[i].GetName().Equals(name))
                {
                    // Stops at the first part whose stored name matches exactly, with
                    // case-sensitive comparison, so a duplicate name only ever reaches the earlier
                    // part.
                    m_Parts[i].SetActive(state);
                    return;
                }
            }
            Debug.LogWarning("Couldn't find ragdollpart with name: " + name);
        }

        /// <summary>
        /// Toggles a certain part to a certain state.
        /// True: on
        /// False: off
        /// </summary>
        /// <param name="index">Index of the part</param>
        /// <param name="state">State to set the part to</param>
        public void TogglePart(int index, bool state)
        {
            // Indices follow m_PartNames order because Start adds one part per name.
            if (index >= 0 && index < m_Parts.Count)
            {
                m_Parts[index].SetActive(state);
            }
            else
            {
                Debug.LogWarning("Ragdollpart at index: " + index + " does not exist");
            }
        }
    }

    /// <summary>
    /// Holds the bodies and colliders under one named child transform so that subset can be
    /// switched on its own.
    /// </summary>
    public class RagdollPart
    {
        private string m_ParentName = "ParentName";

        private List<Rigidbody> m_Rigidbodies = new List<Rigidbody>();
        private List<Collider> m_Colliders = new List<Collider>();

        public RagdollPart(Transform root, string parentname, LayerMask layersToLookFor)
        {
            // The assignment stores the name before Setup runs, so GetName returns it even if the
            // lookup fails.
            Setup(root, m_ParentName = parentname, layersToLookFor);
        }

        public void Setup(Transform root, string parentname, LayerMask layersToLookFor)
        {
            // System.Array.Find returns the first transform in the root's hierarchy, root
            // included, whose name matches exactly, or null when none does.
            Transform parent = System.Array.Find(root.GetComponentsInChildren<Transform>(), x => x.name == parentname);
            if (!parent)
            {
                Debug.LogWarning("Couldn't find ragdollpart with name: " + parentname);
                return;
            }
            Collider[] tmpcolliders = parent.GetComponentsInChildren<Collider>();
            for (int i = 0; i < tmpcolliders.Length; i++)
            {
                if (IsLayerInMask(tmpcolliders[i].gameObject.layer, layersToLookFor))
                {
                    m_Colliders.Add(tmpcolliders[i]);
                    m_Rigidbodies.Add(tmpcolliders[i].GetComponent<Rigidbody>());
                }
            }
        }

        private bool IsLayerInMask(int layer, LayerMask mask)
        {
            return mask == (mask | (1 << layer));
        }

        /// <summary>
        /// Uses the same switching as the controller's piece toggle, limited to this part; the root
        /// body, root collider and Animator are not touched.
        /// </summary>
        public void SetActive(bool state)
        {
            foreach (Rigidbody body in m_Rigidbodies)
            {
                body.detectCollisions = state;
                body.isKinematic = !state;
            }

            foreach (Collider col in m_Colliders)
            {
                col.enabled = state;
            }
        }

        public string GetName()
        {
            return m_ParentName;
        }
    }
}
