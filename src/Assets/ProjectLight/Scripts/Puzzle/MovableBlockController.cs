/*
 * Drives a pushable block. Four downward rays decide whether it is grounded, and from that whether
 * the player can grab it. Rigidbody constraints and gravity are switched when the block is
 * grabbed, released or falling. While a grabbed block moves, dust particles play and block sounds
 * start and stop through EventManager. Update refreshes m_Grounded and m_Grabbable, and SetGrabbed
 * and the collision callbacks read them, so a grab request only succeeds after an Update has found
 * the block grounded and still. The collision callbacks also record the last wall-like object
 * touched and the direction to it.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Player;

namespace Calsavia.ProjectLight.Puzzle
{
    /// <summary>
    /// The Animator is also fetched in Awake and used by SetGrabbed.
    /// </summary>
    [RequireComponent(typeof(Rigidbody), typeof(Collider))]
    public class MovableBlockController : MonoBehaviour
    {
        /// <summary>
        /// `new` hides the inherited Component.rigidbody and Component.collider members so these
        /// fields can take those names.
        /// </summary>
        private new Rigidbody rigidbody;
        private new Collider collider;
        private GameObject m_CollidedObject;
        /// <summary>
        /// -1 selects every layer. This mask filters both the grounding rays and the dust placement
        /// ray.
        /// </summary>
        [SerializeField] private LayerMask m_Mask = -1;

        private bool m_IsFalling;
        private bool m_Rotating;
        private bool m_Grabbed;
        private bool m_Grabbable;
        private bool m_Grounded;
        private bool m_StartedMoving;

        private Transform m_EffectParent;
        /// <summary>
        /// Negated contact normal of the current wall-like contact, or zero when none is recorded.
        /// </summary>
        private Vector3 m_CollisionDir = Vector3.zero;
        private List<ParticleSystem> m_DustEffects = new List<ParticleSystem>();
        private Animator m_Anim;

        private IEnumerator m_FreezeRoutine;

        void Awake()
        {
            rigidbody = GetComponent<Rigidbody>();
            collider = GetComponent<Collider>();
            m_Anim = GetComponent<Animator>();
            // transform.Find searches direct children only. Update later moves this transform when
            // dust starts.
            m_EffectParent = transform.Find("EffectParent");

            // GetComponentsInChildren includes this GameObject itself. Any system already playing
            // is stopped so dust shows only during a grabbed move.
            ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem particle in particles)
            {
                m_DustEffects.Add(particle);
                if(particle.isPlaying)
                    particle.Stop();
            }
        }

        void Start()
        {
            // Only rotation is locked at start, leaving position free so the block can fall under
            // gravity.
            rigidbody.constraints = RigidbodyConstraints.FreezeRotationX
                                  | RigidbodyConstraints.FreezeRotationY
                                  | RigidbodyConstraints.FreezeRotationZ;
        }

        void Update()
        {
            // block is grounded when any of the four rays below hits a flat surface
            int raycount = 0;
            RaycastHit hit;
            Vector3 dirvec = Vector3.zero;
            float d = 0.2f;
            // Rays reach 5% past the bottom of the bounds, e.g. a block 2 units tall gets length
            // 1.05, reaching 0.05 below its base.
            float length = collider.bounds.size.y / 2f * 1.05f;
            for (int i = 0; i < 4; i++)
            {
                switch (i)
                {
                    case 0:
                        dirvec = Vector3.forward;
                        break;
                    case 1:
                        dirvec = Vector3.back;
                        break;
                    case 2:
                        dirvec = Vector3.right;
                        break;
                    case 3:
                        dirvec = Vector3.left;
                        break;
                }
                
                // Each origin sits 0.2 units from the bounds centre along one horizontal axis, so
                // the rays sample four points under the block.
                Vector3 origin = collider.bounds.center + dirvec * d;
                Debug.DrawRay(origin, Vector3.down * length);
                if (Physics.Raycast(origin, Vector3.down, out hit, length, m_Mask, QueryTriggerInteraction.Ignore))
                {
                    // Only near-flat hits count: a slope normal tilted 10 degrees or more from up
                    // is ignored.
                    if (Vector3.Angle(Vector3.up, hit.normal) < 10f)
                    {
                        raycount++;
                    }
                }
            }
            
            m_Grounded = raycount > 0;

            // An angularVelocity.sqrMagnitude below 1 means the block spins slower than 1 rad/s.
            m_Grabbable = m_Grounded && !m_IsFalling && rigidbody.angularVelocity.sqrMagnitude < 1f;

            // A velocity.sqrMagnitude above 0.1 means a speed of about 0.32 units/s. The Rotating
            // flag counts as movement even at zero velocity.
            bool playerInteracts = ((rigidbody.velocity.sqrMagnitude > 0.1f || m_Rotating) && !m_IsFalling);

            if (playerInteracts && m_Grabbed)
            {
                // m_StartedMoving latches, so the sound, effect placement and particle start run
                // once per stretch of movement rather than every frame.
                if (!m_StartedMoving)
                {
                    m_StartedMoving = true;
                    EventManager.Instance.BlockInteractionLoop(transform, rigidbody);

                    RaycastHit groundHit;
                    // Places the effect parent at the ground under the centre and tilts its up
                    // axis to the ground normal, keeping its forward direction.
                    if (Physics.Raycast(Center, Vector3.down, out groundHit, 1.5f, m_Mask, QueryTriggerInteraction.Ignore))
                    {
                        m_EffectParent.transform.position = groundHit.point;
                        m_EffectParent.transform.rotation = Quaternion.LookRotation(m_EffectParent.transform.forward, groundHit.normal);
                    }

                   m_DustEffects.ToList().ForEach(x => x.Play());
                }
            }
            else if (m_StartedMoving)
            {
                // Reached when movement stops, the block is released or it starts falling. This
                // ends the sound and the dust once.
                m_StartedMoving = false;
                EventManager.Instance.StopBlocksound();
                m_DustEffects.ToList().ForEach(x => x.Stop());
            }
        }

        /// <summary>
        /// A grab request is turned into a release when the last Update found the block not
        /// grabbable. The final state goes to both Animator bools.
        /// </summary>
        public void SetGrabbed(bool state)
        {
            if (state)
            {
                state = m_Grabbable;
            }

            m_Anim.SetBool("IsReady", state);
            m_Anim.SetBool("IsActive", state);

            // The assignment stores the final state before testing it. Grabbed blocks keep X/Z
            // free so they can be pushed, while height and rotation stay locked.
            if ((m_Grabbed = state))
            {
                rigidbody.constraints = RigidbodyConstraints.FreezePositionY
                                      | RigidbodyConstraints.FreezeRotationX
                                      | RigidbodyConstraints.FreezeRotationY
                                      | RigidbodyConstraints.FreezeRotationZ;
            }
            else
            {
                // A released block on the ground is frozen entirely. One released in the air is
                // left fully free so it can fall and tumble.
                if (m_Grounded)
                {
                    rigidbody.constraints = RigidbodyConstraints.FreezeRotationX
                                          | RigidbodyConstraints.FreezePositionX
                                          | RigidbodyConstraints.FreezeRotationY
                                          | RigidbodyConstraints.FreezePositionY
                                          | RigidbodyConstraints.FreezeRotationZ
                                          | RigidbodyConstraints.FreezePositionZ;
                }
                else
                {
                    rigidbody.constraints = RigidbodyConstraints.None;
                }
            }

            // Gravity is off only while grabbed, because Y is frozen then.
            rigidbody.useGravity = !state;
        }

        // Setter and Getter
        public Vector3 Velocity { get { return rigidbody.velocity; } set { rigidbody.velocity = value; } }
        public Vector3 GetCollisionDir() { return m_CollisionDir; }
        public GameObject GetCollidedObject() { return m_CollidedObject; }
        /// <summary>
        /// This overwrites any constraints SetGrabbed set, so when both are called, the later call
        /// decides the constraints.
        /// </summary>
        public void SetFalling(bool state)
        {
            m_IsFalling = state;
            rigidbody.constraints = !m_IsFalling
                ? RigidbodyConstraints.FreezeRotationX
                | RigidbodyConstraints.FreezePositionX
                | RigidbodyConstraints.FreezeRotationY
                | RigidbodyConstraints.FreezePositionY
                | RigidbodyConstraints.FreezeRotationZ
                | RigidbodyConstraints.FreezePositionZ
                : RigidbodyConstraints.None;
        }
        public bool Rotating { get { return m_Rotating; } set { m_Rotating = value; } }
        public bool Grounded { get { return m_Grounded; } }
        public bool Grabbable { get { return m_Grabbable; } }

        // Collision checking
        void OnCollisionEnter(Collision col)
        {
            // Landing on anything other than the player clears the flag directly, without calling
            // SetFalling, so the constraints are left unchanged here.
            if (m_IsFalling && col.gameObject.tag != "Player")
            {
                m_IsFalling = false;
                EventManager.Instance.BlockLandingSound(col.contacts[0].point);
            }
            else if (col.gameObject.tag == "Player")
            {
                // A player bump on a block that is resting, grounded, not grabbed and not falling
                // re-freezes it in place through both setters.
                if (rigidbody.velocity.sqrMagnitude < 0.01f)
                {
                    if (rigidbody.angularVelocity.sqrMagnitude < 0.01f
                        && !m_Grabbed
                        && !m_IsFalling
                        && m_Grounded)
                    {
                        SetGrabbed(false);
                        SetFalling(false);
                    }
                }
            }

            Vector3 normal = col.contacts[0].normal;
            // The floor (normal up, 0 degrees) is ignored. A side wall (about 90 degrees) is
            // recorded.
            if (col.gameObject.tag != "Player" && Vector3.Angle(normal, Vector3.up) >= 10f)
            {
                // The same object hit again keeps its first recorded direction.
                if (m_CollidedObject && col.gameObject == m_CollidedObject) return;
                m_CollidedObject = col.gameObject;
                if (-normal != m_CollisionDir) 
                    m_CollisionDir = -normal;
            }
        }

        void OnCollisionStay(Collision collision)
        {
            // Runs every physics step while the player stays in contact, releasing and re-freezing
            // a grabbable block that was knocked loose.
            if (collision.gameObject.CompareTag("Player"))
            {
                // if a block cannot be grabbed, because of a slope or something, it moves like a projectile when hit
                // this sets it back immediatly.
                if (!m_Grabbed && m_Grabbable)
                {
                    SetGrabbed(false);
                }
            }
        }

        void OnCollisionExit(Collision col)
        {
            if (col.gameObject.tag != "Player")
            {
                // Only leaving the recorded object clears the record. Other contacts ending do not
                // reset it.
                if (m_CollidedObject && col.gameObject == m_CollidedObject)
                {
                    m_CollidedObject = null;
                    m_CollisionDir = Vector3.zero;
                }
            }
        }


        /// <summary>
        /// World-space centre of the collider bounds, used as the origin of the dust placement ray.
        /// </summary>
        public Vector3 Center { get { return collider.bounds.center; } }
    }
}
