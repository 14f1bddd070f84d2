/*
 * Aims and throws rocks along a predicted 45-degree arc. Awake creates a trajectory line under the
 * player, a target marker and an empty aim transform. Each unpaused Update moves the aim point
 * from movement input or the mouse, derives the launch speed from the distance to it, redraws the
 * simulated arc with collision checks and turns the player toward the aim. A throw press stores
 * the launch force and starts ThrowRock, which plays the animation and after one second disables
 * the component, hiding the line and marker through OnDisable. The Throw animation event spawns
 * the rock using the stored force.
 */
using Calsavia.ProjectLight.Event;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calsavia.ProjectLight.Player
{
    [RequireComponent(typeof(PlayerInputHandler))]
    [RequireComponent(typeof(PlayerAnimatorController))]
    public class PlayerThrowableController : MonoBehaviour
    {
        [Header("Throw rock variables")]
        [SerializeField]
        private GameObject m_RockPrefab;

        [SerializeField]
        private GameObject m_RockTargetEffectPrefab;

        [SerializeField]
        private GameObject m_TrajectoryLinePrefab;

        [SerializeField]
        [Range(0f, 100f)]
        private float m_MinThrowRange = 20f;

        [SerializeField]
        [Range(0f, 100f)]
        private float m_MaxThrowRange = 30f;

        [SerializeField]
        [Range(0f, 30f)]
        private float m_AimSpeed = 0.5f;

        [SerializeField]
        [Range(0f, 30f)]
        private float m_MouseAimSpeed = 15f;

        [SerializeField]
        [Range(0f, 2f)]
        private float m_ForceMultiplier = 1f;

        [Header("Raycast variables")]
        [SerializeField]
        private LayerMask m_GroundMask;

        [SerializeField]
        private LayerMask m_WallMask;

        [Header("Trajectory variables")]
        [SerializeField]
        [Range(0, 200)]
        private int m_TrajectoryStepCount = 50;
        /// <summary>
        /// Angle about transform.right applied to transform.forward; the negative sign tilts the
        /// launch 45 degrees upward.
        /// </summary>
        private readonly float m_ThrowAngle = -45f;

        /// <summary>
        /// Launch speed; UpdateRockAim replaces it from the aim distance, and the start value is
        /// used only until then.
        /// </summary>
        private float m_ThrowForce = 20f;

        /// <summary>
        /// 0 at the minimum range and 1 at the maximum, read through GetAimPerDistance.
        /// </summary>
        private float m_AimPerDistance;

        /// <summary>
        /// Last landing point found by UpdateRockTrajectory; UpdateRockAim places the target marker
        /// here.
        /// </summary>
        private Vector3 m_HitPosition = Vector3.zero;
        private bool m_MovingAim;
        private Quaternion m_TargetEffectRotation;

        private bool m_Throwing;

        /// <summary>
        /// Force captured at the press and read later by the Throw animation event.
        /// </summary>
        private Vector3 m_CurrentThrowForce = Vector3.zero;

        private LineRenderer m_RockTrajectory;

        private PlayerAnimatorController m_Anim;
        private PlayerInputHandler m_Input;

        private GameObject m_TargetEffect;
        private Transform m_AimTransform;
        private Rigidbody m_Body;

        private void Awake()
        {
            m_RockTrajectory = Instantiate(m_TrajectoryLinePrefab, transform, false).GetComponent<LineRenderer>();
            m_TargetEffect = Instantiate(m_RockTargetEffectPrefab);
            m_AimTransform = new GameObject("Rock target transform").transform;

            m_Input = GetComponent<PlayerInputHandler>();
            m_Anim = GetComponent<PlayerAnimatorController>();
            m_Body = GetComponent<Rigidbody>();
        }

        private void Update()
        {
            if (Singleton<Toolbox>.Instance.GetPaused())
                return;

            if (m_Body)
            {
                // While the player moves faster than about 0.71 units per second and the aim is
                // not being steered, the aim snaps to the landing point of the default launch, so
                // it stays in front of the player.
                if (m_Body.velocity.sqrMagnitude > 0.5f && !m_MovingAim)
                {
                    Vector3 throwforce = Quaternion.AngleAxis(m_ThrowAngle, transform.right) * transform.forward * m_ThrowForce;
                    Vector3 position = UpdateRockTrajectory(m_RockTrajectory.transform.position, throwforce);
                    m_AimTransform.position = position;
                    m_TargetEffect.transform.position = position;
                }
            }

            ThrowUpdate();
        }

        private void OnEnable()
        {
            m_RockTrajectory.gameObject.SetActive(true);
            m_TargetEffect.SetActive(true);

            // Reparenting the marker and aim transform away from the player stops them turning
            // with the player; worldPositionStays keeps their positions.
            Transform parent = Singleton<Toolbox>.Instance.m_BaseSceneObject ? Singleton<Toolbox>.Instance.m_BaseSceneObject.transform : null;
            m_TargetEffect.transform.SetParent(parent, true);
            m_AimTransform.SetParent(parent, true);

            // Recomputing here places the aim at the current landing point each time the component
            // is enabled again after a throw.
            Vector3 throwforce = Quaternion.AngleAxis(m_ThrowAngle, transform.right) * transform.forward * m_ThrowForce;

            Vector3 position = UpdateRockTrajectory(m_RockTrajectory.transform.position, throwforce);
            m_AimTransform.position = position;
            m_TargetEffect.transform.position = position;
        }

        private void OnDisable()
        {
            // Skips the work if the line or marker has already been destroyed.
            if (m_RockTrajectory && m_TargetEffect)
            {
                m_RockTrajectory.gameObject.SetActive(false);
                m_TargetEffect.SetActive(false);
            }
        }

        public bool Throwing
        {
            get
            {
                return m_Throwing;
            }
        }

        private void ThrowUpdate()
        {
            if (m_RockPrefab)
            {
                // Aim freezes while a throw is in progress, so the player's facing stays fixed
                // during the animation.
                if (!m_Throwing)
                {
                    UpdateRockAim();
                }

                Vector3 throwforce = Quaternion.AngleAxis(m_ThrowAngle, transform.right) * transform.forward * m_ThrowForce;
                // The line is redrawn here only while the aim is moving; otherwise it keeps the
                // arc drawn last, here or in Update.
                if (this.m_MovingAim)
                {
                    UpdateRockTrajectory(m_RockTrajectory.transform.position, throwforce);
                }
                // Each frame closes a fraction 5 * deltaTime of the gap to the surface
                // orientation, about 8 percent at 60 frames per second.
                m_TargetEffect.transform.rotation = Quaternion.Slerp(m_TargetEffect.transform.rotation, m_TargetEffectRotation, 5f * Time.deltaTime);
                if (m_Input.WasThrowRockPressed() && !this.m_Throwing)
                {
                    m_CurrentThrowForce = throwforce;
                    StartCoroutine(ThrowRock(throwforce));
                }
            }
        }

        private void UpdateRockAim()
        {
            Vector3 movementVector = m_Input.GetMovementVector();
            // Holding the right mouse button switches to mouse aiming, which uses m_MouseAimSpeed.
            bool mouseAiming = UnityEngine.Input.GetMouseButton(1);
            if (movementVector != Vector3.zero || mouseAiming)
            {
                m_MovingAim = true;
                // Measured before the aim moves this frame, so the speed and ratio below follow
                // last frame's aim point.
                float DistanceRockToAim = Vector3.Distance(m_AimTransform.position, m_RockTrajectory.transform.position);
                Ray ray = Camera.main.ScreenPointToRay(UnityEngine.Input.mousePosition);
                RaycastHit hitInfo;
                // Without a mouse hit the goal is one unit beyond the aim in the camera-relative
                // input direction, so the aim keeps sliding while the stick is held.
                Vector3 endpoint = m_AimTransform.position + movementVector;

                // The ray is cast even without mouse aiming, but its hit is used only while the
                // right button is held.
                if (Physics.Raycast(ray, out hitInfo, 100f, m_WallMask | m_GroundMask, QueryTriggerInteraction.Ignore) && mouseAiming)
                {
                    endpoint = hitInfo.point;
                }
                float aimSpeed = mouseAiming ? m_MouseAimSpeed : m_AimSpeed;
                // The goal offset from the player goes through CLAMPMAGNITUDE with the minimum and
                // maximum range, and the aim approaches it at aimSpeed units per second.
                m_AimTransform.position = Vector3.MoveTowards(m_AimTransform.position, transform.position + (endpoint - transform.position).CLAMPMAGNITUDE(m_MinThrowRange, m_MaxThrowRange), aimSpeed * Time.deltaTime);
                m_TargetEffect.transform.position = m_HitPosition;
                // For a 45-degree launch on level ground the range is v squared over g, so v is
                // the square root of g times distance; with gravity -9.81 and 20 units this gives
                // about 14.0.
                m_ThrowForce = Mathf.Sqrt(Mathf.Abs(Physics.gravity.y * DistanceRockToAim));
                // Example: min 20, max 30 and a distance of 25 give 0.5.
                m_AimPerDistance = (DistanceRockToAim - m_MinThrowRange) / (m_MaxThrowRange - m_MinThrowRange);
                Vector3 direction = m_AimTransform.position - transform.position;
                // Flattened so the player only yaws toward the aim.
                direction.y = 0f;
                transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
            else
                m_MovingAim = false;
        }

        /// <summary>
        /// The one-second wait spans the throw animation, whose Throw event spawns the rock;
        /// disabling the component afterwards stops Update and runs OnDisable.
        /// </summary>
        private IEnumerator ThrowRock(Vector3 force)
        {
            m_Throwing = true;
            m_Anim.SetThrow();
            Singleton<EventManager>.Instance.PlayerThrowSound(this.transform.position);

            // Wait for the throw anim event
            yield return new WaitForSeconds(1f);
            m_Throwing = false; // stop actually throwing

            this.enabled = false; // stop the component / aim
        }

        public void Throw(AnimationEvent animEvent)
        {
            // Events from a clip at half weight or less are ignored, so a barely blended throw
            // clip does not spawn a rock.
            if (animEvent.animatorClipInfo.weight > 0.5f)
            {
                GameObject newrock = Instantiate(m_RockPrefab, m_RockTrajectory.transform.position, UnityEngine.Random.rotation);
                Rigidbody body = newrock.GetComponent<Rigidbody>();
                if (body)
                {
                    // An impulse changes velocity by force over mass, so with mass 1 and
                    // multiplier 1 the rock starts with the launch velocity the drawn arc assumed.
                    body.AddForce(m_CurrentThrowForce * m_ForceMultiplier, ForceMode.Impulse);
                }
                // Each rock is destroyed three seconds after spawning.
                Destroy(newrock, 3f);
            }
        }

        /// <summary>
        /// Steps a projectile under Physics.gravity from the given point and velocity, fills the
        /// line renderer and returns the landing point.
        /// </summary>
        private Vector3 UpdateRockTrajectory(Vector3 initialposition, Vector3 initialvelocity)
        {
            // A step of one over the speed moves the rock about one unit at first; at speed 20
            // each step is 0.05 seconds.
            float timestep = 1f / initialvelocity.magnitude;

            m_RockTrajectory.positionCount = m_TrajectoryStepCount;

            RaycastHit hitinfo;
            Vector3 lastposition = initialposition;
            Vector3 lastvelocity = initialvelocity;
            Vector3 previousposition = initialposition;
            for (int i = 0; i < m_TrajectoryStepCount; i++)
            {
                m_RockTrajectory.SetPosition(i, lastposition);
                // Exact displacement under constant gravity over one step, so the step size
                // changes only how the curve is sampled, not its shape.
                lastposition += lastvelocity * timestep + 0.5f * Physics.gravity * timestep * timestep;
                lastvelocity += Physics.gravity * timestep;
                // Each segment is checked with a 1.5-unit ray from the previous point, longer than
                // the roughly one-unit step; hits on objects tagged Player do not end the arc.
                if (Physics.Raycast(previousposition, (lastposition - previousposition).normalized * 1.5f, out hitinfo, 1.5f, m_WallMask | m_GroundMask, QueryTriggerInteraction.Ignore)
                    && !hitinfo.transform.CompareTag("Player"))
                {
                    // Keeps points 0 to i, so the line ends at the last sampled point before the
                    // hit.
                    m_RockTrajectory.positionCount = i + 1;
                    m_TargetEffectRotation = Quaternion.LookRotation(hitinfo.normal, Vector3.up);
                    // Lifts the landing point half a unit off the surface along its normal.
                    return m_HitPosition = hitinfo.point + hitinfo.normal * 0.5f;
                }
                previousposition = lastposition;
            }
            // Without a hit, the landing point is the last sampled point.
            return m_HitPosition = m_RockTrajectory.GetPosition(m_RockTrajectory.positionCount - 1);
        }

        public float GetAimPerDistance()
        {
            return m_AimPerDistance;
        }

        /// <summary>
        /// Snaps a direction to 0, 90, 180 or 270 degrees relative to the player's facing, with 90
        /// on the right side, and returns -1 for a zero vector. Example: a vector 100 degrees from
        /// forward and 10 from right snaps to 90.
        /// </summary>
        private float GetSnappedAngle(Vector3 vec)
        {
            if (vec == Vector3.zero)
            {
                return -1f;
            }
            Vector3 forward = this.transform.forward;
            Vector3 right = this.transform.right;
            float angle = Vector3.Angle(forward, vec);
            if (angle <= 45f)
            {
                return 0f;
            }
            if (angle >= 135f)
            {
                return 180f;
            }
            return (Vector3.Angle(vec, right) < 90f) ? 90f : 270f;
        }

        /// <summary>
        /// Same snapping, but against world forward and right instead of the player's axes.
        /// </summary>
        private float GetSnappedAngleWorld(Vector3 vec)
        {
            if (vec == Vector3.zero)
            {
                return -1f;
            }
            Vector3 forward = Vector3.forward;
            Vector3 right = Vector3.right;
            float angle = Vector3.Angle(forward, vec);
            if (angle <= 45f)
            {
                return 0f;
            }
            if (angle >= 135f)
            {
                return 180f;
            }
            return (Vector3.Angle(vec, right) < 90f) ? 90f : 270f;
        }
    }
}
