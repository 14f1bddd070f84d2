/*
 * Drives a Rigidbody player character. Unless a load or pause is in progress, Update raycasts for
 * ground and slope, reads a PlayerInputHandler and dispatches husk, podium and throw actions. It
 * then runs wall strafing or block push/pull through UpdateStrafing before UpdateMovement turns
 * input into velocity. GetModifier classifies the frame into a State via SetState, GetAcceleration
 * reads that State, and Move writes the Rigidbody velocity and a 0–1 speed fraction. Strafe and
 * push/pull share flags and the wall normal, and two coroutines raise m_AdjustingPosition, which
 * CanMove and CanDoAction check to freeze control; getters and the Step animation event feed
 * animation, sound and effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calsavia.ProjectLight.Controller;
using Calsavia.ProjectLight.Enemy.Entities;
using Calsavia.ProjectLight.Event;
using Calsavia.ProjectLight.Game;
using Calsavia.ProjectLight.Puzzle;
using UnityEngine;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Start fetches PlayerInputHandler, PlayerHuskController, PlayerThrowableController,
    /// PlayerSoulsController and RagdollController with GetComponent and later dereferences them
    /// directly, so besides the required collider and Rigidbody those components have to sit on the
    /// same GameObject; a main camera carrying a CameraController is also expected.
    /// </summary>
    [RequireComponent(typeof(CapsuleCollider), typeof(Rigidbody))]
    public class PlayerController : MonoBehaviour
    {
        #region Movement Variables
        /// <summary>
        /// Written by SetState, mostly through GetModifier once per UpdateMovement;
        /// GetAcceleration, UpdateMovement and Step branch on it. Serialized, so it appears in the
        /// Inspector.
        /// </summary>
        [Header("Current movement state")]
        [SerializeField]
        private State m_State;
        /// <summary>
        /// When true, push/pull reads GetLocalMovementVector and snaps it against world axes, the
        /// push/pull animation direction uses GetLocalDirection if m_RotateBlock is also on, and
        /// the stop-strafe test compares local input with Vector3.forward instead of with the wall.
        /// </summary>
        [SerializeField]
        private bool m_LocalInputDirection;

        [Header("Movement and rotation variables")]
        [SerializeField][Range(0f, 20f)] private float m_RotationSpeed = 6f;
        /// <summary>
        /// Default acceleration in speed units per second; GetAcceleration replaces it only in the
        /// STRAFING and PUSHPULL states.
        /// </summary>
        [SerializeField][Range(0f, 100f)] private float m_AccelerationAmount = 10f;
        /// <summary>
        /// Target speed is m_BaseSpeed times the state modifier; Start also fixes m_MaxSpeed to
        /// m_BaseSpeed * m_RunSpeedModifier (4 * 2.5 = 10 by default), so later Inspector edits do
        /// not move that cap.
        /// </summary>
        [SerializeField][Range(0f, 20f)] private float m_BaseSpeed = 4f;
        /// <summary>
        /// Serves three roles: acceleration in the STRAFING state, the per-second rate for the
        /// three animation blend values, and the Lerp factor that relaxes them toward zero.
        /// </summary>
        [SerializeField][Range(0f, 10f)] private float m_StrafeAcceleration = 1f;
        /// <summary>
        /// In PUSHPULL, GetAcceleration picks this while m_MovingBlock is true (input along the
        /// push axis) and m_BlockStopAcceleration otherwise.
        /// </summary>
        [SerializeField][Range(0f, 100f)] private float m_BlockAcceleration = 50f;
        [SerializeField][Range(0f, 100f)] private float m_BlockStopAcceleration = 50f;

        [Header("Movement modifier variables")]
        [SerializeField][Range(0f, 5f)] private float m_CrouchSpeedModifier = 0.6f;
        /// <summary>
        /// Besides scaling running speed, this sets the m_MaxSpeed cap and so the denominator of
        /// the 0–1 speed fraction.
        /// </summary>
        [SerializeField][Range(0f, 5f)] private float m_RunSpeedModifier = 2.5f;
        [SerializeField][Range(0f, 1f)] private float m_StrafeSpeedModifier = 0.2f;
        [SerializeField][Range(0f, 1f)] private float m_PushPullSpeedModifier = 0.2f;
        /// <summary>
        /// Returned by GetModifier when the player is airborne or the input state reports falling.
        /// </summary>
        [SerializeField][Range(0f, 5f)] private float m_FallingSpeedModifier = 1f;

        [Header("Wall/block variables")]
        [SerializeField]
        private bool m_RotateBlock = true;
        /// <summary>
        /// Distance along the surface normal from the block center (block) or from the hit point
        /// (wall) at which MoveToObject places the player.
        /// </summary>
        [SerializeField][Range(-10f, 10f)] private float m_BlockOffset = 1f;
        [SerializeField][Range(-10f, 10f)] private float m_WallOffset = 1f;

        /// <summary>
        /// Input whose angle to the into-wall direction reaches this value ends a strafe; with 90,
        /// input at right angles to that direction or pointing away from the wall qualifies.
        /// </summary>
        [Header("Input variables")]
        [SerializeField][Range(0f, 180f)] private float m_TryStopStrafeInputAngle = 90f;
        
        /// <summary>
        /// Length of the forward ray in CheckIsOutOfWallToStrafe; when it hits nothing the strafe
        /// ends.
        /// </summary>
        [Header("Raycast variables")]
        [SerializeField][Range(0f, 10f)] private float m_MaxRaycastRangeCanMove = 1f;
        /// <summary>
        /// ~0 selects every layer. The ground mask serves GroundCheck, the wall mask the strafe and
        /// block rays, and the fall-distance ray uses both.
        /// </summary>
        [SerializeField] private LayerMask m_GroundMask = ~0;
        [SerializeField] private LayerMask m_WallMask = ~0;

        /// <summary>
        /// When enabled, Step spawns m_RunningEffect or m_WalkingEffect at every counted footstep.
        /// </summary>
        [Header("Soundwave variables")]
        [SerializeField]
        private bool m_SpawnEffectOnStep = false;
        /// <summary>
        /// Step takes the spawn rotation from this prefab even when spawning m_WalkingEffect, so it
        /// needs to be assigned whenever m_SpawnEffectOnStep is on.
        /// </summary>
        [SerializeField]
        private GameObject m_RunningEffect;
        [SerializeField]
        private GameObject m_WalkingEffect;
        /// <summary>
        /// Spawned at each counted footstep while m_InRubble is set.
        /// </summary>
        [SerializeField]
        private GameObject m_BoneSmokeEffect;
        [SerializeField]
        [Range(0f, 100f)]
        private float m_WalkingSoundIntensity = 10f;
        /// <summary>
        /// Passed to PuzzleManager.CURRENT.PlaySound on running steps; m_BlockSoundIntensity is
        /// used the same way for PUSHPULL steps.
        /// </summary>
        [SerializeField]
        [Range(0f, 100f)]
        private float m_RunningSoundIntensity = 20f;
        [SerializeField]
        [Range(0f, 100f)]
        private float m_BlockSoundIntensity = 10f;

        /// <summary>
        /// The spawned ParticleSystem's shape module is pointed at m_CharacterRenderer, so the
        /// prefab must carry a ParticleSystem on its root.
        /// </summary>
        [Header("Death variables")]
        [SerializeField]
        private GameObject m_DeathEffectPrefab;
        /// <summary>
        /// Placed at the collider center when the player dies.
        /// </summary>
        [SerializeField]
        private GameObject m_DeathExplosionPrefab;
        [SerializeField]
        private SkinnedMeshRenderer m_CharacterRenderer;

        /// <summary>
        /// Time constant for easing m_WalkingAngle: the Lerp factor is dt / m_AngleTime, so 1 at 60
        /// fps closes about 1/60 of the remaining gap per frame; 0 divides to infinity, which
        /// Mathf.Lerp clamps to 1, snapping instantly.
        /// </summary>
        [Header("Walking angle variables")]
        [SerializeField]
        [Range(0f, 10f)]
        private float m_AngleTime = 1f;

        /// <summary>
        /// Ground tilt, in degrees from straight up, at or above which the player slides instead of
        /// walking; smaller nonzero tilts count as walkable slopes.
        /// </summary>
        [Header("Slope variables")]
        [SerializeField]
        [Range(10f, 90f)]
        private float m_SlopeAngle = 60f;
        /// <summary>
        /// Scales m_SlopeVelocity to form the sliding target velocity.
        /// </summary>
        [SerializeField]
        [Range(0f, 50f)]
        private float m_MaxSlopeSpeed = 20f;
        /// <summary>
        /// Per-second Lerp rate toward the sliding target; 5 at 60 fps closes about 8% of the gap
        /// each frame.
        /// </summary>
        [SerializeField]
        [Range(0f, 50f)]
        private float m_SlopeAcceleration = 5f;

        /// <summary>
        /// If the distance measured when falling began reaches this, landing freezes control for
        /// half a second through StopOnLanding.
        /// </summary>
        [Header("Air variables")]
        [SerializeField]
        [Range(0f, 100f)]
        private float m_FallStopDistance = 10f;
        /// <summary>
        /// Length of the downward ray cast when the FALLING state is entered; no ground within it
        /// triggers PlayerDeath.
        /// </summary>
        [SerializeField]
        [Range(0f, 100f)]
        private float m_FallKillDistance = 20f;
        
        // Internal movement variables
        private Vector3 m_StrafeInput = Vector3.zero;
        /// <summary>
        /// Direction toward the last non-floor obstacle touched (negated contact normal), cleared
        /// when that object is left; push/pull halts input heading into it.
        /// </summary>
        private Vector3 m_CollisionDir = Vector3.zero;

        /// <summary>
        /// Last non-zero movement input; drives the deceleration direction, the facing while speed
        /// is nonzero, and the sharp-turn test.
        /// </summary>
        private Vector3 m_LastInput = Vector3.zero;

        /// <summary>
        /// Length in seconds of the window opened when new input arrives.
        /// </summary>
        private readonly float m_InputGraceTime = 0.1f;

        /// <summary>
        /// Input direction captured when the grace window opened.
        /// </summary>
        private Vector3 m_GraceInput = Vector3.zero;

        /// <summary>
        /// A direction change sharper than this many degrees cuts current speed to 20%.
        /// </summary>
        private readonly float m_MaxInputAngle = 110f;

        // Components
        private Rigidbody m_Body;
        private CapsuleCollider m_Collider;
        private PlayerInputHandler m_Input;
        private PlayerHuskController m_HuskController;
        /// <summary>
        /// Its enabled flag doubles as throw mode; Start disables it, and many checks read it
        /// instead of a separate flag.
        /// </summary>
        private PlayerThrowableController m_RockController;
        private PlayerSoulsController m_SoulController;
        private RagdollController m_Ragdoll;

        // Block movement variables
        private bool m_CanMoveBlock = false;
        private bool m_IsPushPull = false;
        /// <summary>
        /// True while push/pull input runs along the push axis; it turns Rigidbody gravity off in
        /// Update and selects m_BlockAcceleration.
        /// </summary>
        private bool m_MovingBlock = false;
        private MovableBlockController m_Block;
        /// <summary>
        /// Set on grab so the approach coroutine starts only once per grab; TriggerStopPushPull
        /// clears it.
        /// </summary>
        private bool m_MovedToBlock = false;
        private bool m_BlockRotating = false;
        /// <summary>
        /// Latched when a sideways snap starts a block rotation; it blocks CanMove and CanDoAction
        /// until cleared.
        /// </summary>
        private bool m_StartedRotation = false;
        /// <summary>
        /// True while the player is parented to the block for a rotation; both unparenting paths
        /// move the player back under the base scene object.
        /// </summary>
        private bool m_IsReparented = false;
        
        // Strafe variables
        private bool m_IsStrafing = false;
        private GameObject m_StrafedObject;
        /// <summary>
        /// Guards the wall approach coroutine and start event so they run once per strafe;
        /// TriggerStopStrafe resets it.
        /// </summary>
        private bool m_RotatedToWall;
        /// <summary>
        /// Raised by MoveToObject and StopOnLanding; while true the player can neither move nor
        /// act.
        /// </summary>
        private bool m_AdjustingPosition = false;
        /// <summary>
        /// Surface normal of the wall or block face in use; the player faces its negation while
        /// strafing or pushing/pulling.
        /// </summary>
        private Vector3 m_StrafeWallNormal;
        private Vector3 m_StrafeHitPoint;

        /// <summary>
        /// Animation blend values clamped to [-1, 1]: push/pull axis, strafe side, and block
        /// rotation respectively.
        /// </summary>
        private float m_StrafeVertical = 0f;
        private float m_StrafeHorizontal = 0f;
        private float m_BlockRotation = 0f;

        /// <summary>
        /// +1 for a 270-degree snap, -1 for a 90-degree snap; fixed when a rotation starts.
        /// </summary>
        private int m_RotationDirection = 0;

        // Walking angle variables
        private float m_WalkingAngle = 0f;
        /// <summary>
        /// Target for m_WalkingAngle: the angle between the facing and the ground normal, 90 on
        /// flat ground.
        /// </summary>
        private float m_ToWalkingAngle = 0f;

        // "Inside" variables
        private GameObject m_CollidedObject;

        // Speed variables
        private float m_MaxSpeed;
        /// <summary>
        /// Speed as a fraction of m_MaxSpeed in [0, 1], written by Move.
        /// </summary>
        private float m_PerMoveSpeed;
        /// <summary>
        /// Scalar speed ramped by acceleration in UpdateMovement and clamped to [0, m_MaxSpeed] by
        /// Move.
        /// </summary>
        private float m_CurrentSpeed;
        private MovementState m_CurMov;
        private float m_InputGraceTimer;
        /// <summary>
        /// m_IsInputGrace marks an open grace window; m_GraceActive tells the next UpdateMovement
        /// to cut speed after a sharp turn inside it.
        /// </summary>
        private bool m_IsInputGrace;
        private bool m_GraceActive;

        // Air variables
        private bool m_InAir = true;
        /// <summary>
        /// Previous frame's m_InAir, used to catch the landing frame.
        /// </summary>
        private bool m_WasInAir = false;
        /// <summary>
        /// Distance from the collider center to the ground below, measured once when the FALLING
        /// state is entered.
        /// </summary>
        private float m_FallDistance = 0f;
        /// <summary>
        /// Latched by SetState after measuring a fall so each airborne spell measures once; Update
        /// clears it on the first grounded frame.
        /// </summary>
        private bool m_HasSetDistance = false;
        private RaycastHit m_GroundHit;

        // Slope variables
        private bool m_OnSlope = false;
        /// <summary>
        /// m_OnMovementSlope means tilted but below m_SlopeAngle, so walking continues with input
        /// tilted to the surface.
        /// </summary>
        private bool m_OnMovementSlope;
        private RaycastHit m_SlopeHit;
        /// <summary>
        /// Ground normal with its y negated: the horizontal part points downhill and the vertical
        /// part down; a normal of (0.87, 0.5, 0) gives (0.87, -0.5, 0).
        /// </summary>
        private Vector3 m_SlopeVelocity = Vector3.zero;

        // Dead
        private bool m_Dead = false;

        #region Enemy check variables
        /// <summary>
        /// True between entering and leaving a trigger carrying both DefaultTrigger and
        /// SoundEmitterTriggerListener.
        /// </summary>
        private bool m_InRubble;
        #endregion
        #endregion

        private void Awake()
        {
            // Registers this GameObject as the player in Awake, which runs before any Start, so
            // Start methods elsewhere can read it.
            Singleton<Toolbox>.Instance.m_Player = gameObject;
        }

        // Use this for initialization
        private void Start()
        {
            m_Body = GetComponent<Rigidbody>();
            m_Collider = GetComponent<CapsuleCollider>();
            m_Input = GetComponent<PlayerInputHandler>();
            // The camera receives GetPosition as a delegate, so it reads the Rigidbody position
            // each time it needs the focus.
            Camera.main.GetComponent<CameraController>().AddFocusPoint(GetPosition);
            m_HuskController = GetComponent<PlayerHuskController>();
            m_RockController = GetComponent<PlayerThrowableController>();
            m_SoulController = GetComponent<PlayerSoulsController>();
            m_Ragdoll = GetComponent<RagdollController>();
            m_RockController.enabled = false;
            m_MaxSpeed = m_BaseSpeed * m_RunSpeedModifier;
            m_CurMov = m_Input.GetCurrentMovementState();
            Singleton<EventManager>.Instance.ActivateAmbienceEvent();
            Cursor.visible = false;
        }

        #region Update methods
        // Update is called once per frame
        private void Update()
        {
            // Prevent movement loading additive scene or loading checkpoint
            if (Singleton<Toolbox>.Instance.m_IsAdditiveLoading || Singleton<Toolbox>.Instance.m_LoadedCheckpoint)
            {
                // Gravity stays off and the frame is skipped while loading; the useGravity
                // assignment below restores it on the first normal frame.
                m_Body.useGravity = false;
                return;
            }

            // Halting all movement
            if (Singleton<Toolbox>.Instance.GetPaused())
                return;

            // Checking if grounded
            m_InAir = !GroundCheck((m_Collider.height / 2f) * 1.1f, out m_GroundHit);
            // Ground rays run from the collider center for 1.1 times half the height, reaching a
            // tenth past the bottom; with height 2 that is 1.1 units. Once grounded, the latch is
            // cleared so the next fall is measured again.
            if (m_HasSetDistance)
            {
                m_HasSetDistance = m_InAir;
            }

            // Gravity is off only while the block is being moved along its push axis.
            m_Body.useGravity = !m_MovingBlock;

            // Checking if on slopes
            if (GroundCheck((m_Collider.height / 2f) * 1.1f, out m_SlopeHit))
            {
                // Same cast as the grounded check, kept in m_SlopeHit. When it misses, the slope
                // flags keep their previous values.
                m_ToWalkingAngle = Vector3.Angle(transform.forward, m_SlopeHit.normal);
                m_SlopeVelocity = new Vector3(m_SlopeHit.normal.x, -m_SlopeHit.normal.y, m_SlopeHit.normal.z);
                // Tilt from straight up decides the mode: with the default 60, a 30-degree normal
                // makes a walkable slope, 60 or more a slide, and flat ground (0) neither.
                float angle = Vector3.Angle(Vector3.up, m_SlopeHit.normal);
                m_OnSlope = angle >= m_SlopeAngle;
                m_OnMovementSlope = angle > 0 && angle < m_SlopeAngle && !m_OnSlope;
            }

            // Handle movement and action
            if (!m_InAir && !m_OnSlope)
            {
                // Grounded, non-sliding frame: refresh the input state, age the grace window, then
                // resolve strafing before actions and movement.
                m_CurMov = m_Input.GetCurrentMovementState();

                // Handling input grace time behaviour
                UpdateInputGrace();

                // Passed by ref to UpdateStrafing, which may replace it with a snapped push
                // direction or zero before UpdateMovement sees it.
                Vector3 movementVector = m_Input.GetMovementVector();

                m_WalkingAngle = Mathf.Lerp(m_WalkingAngle, m_ToWalkingAngle, 1f / m_AngleTime * Time.deltaTime);
                
                // Handle strafe movement
                UpdateStrafing(ref movementVector);

                // Actions need the player free: not rotating a block, adjusting, busy with a husk
                // action, airborne, throwing, sliding or pushing/pulling.
                if (CanDoAction())
                {
                    if (m_HuskController.HasHusk() && m_Input.WasHuskSwapPressed())
                    {
                        if (m_IsPushPull)
                        {
                            TriggerStopPushPull();
                        }

                        m_HuskController.Swap();
                    }

                    // The same interact press is also checked for podiums below, so one press can
                    // reach both the husk controller and a podium.
                    if (!m_HuskController.IsActionActive() && m_Input.WasInteractPressed())
                    {
                        m_HuskController.Interact();
                    }

                    if (m_HuskController.HasPossesedHusks() && m_HuskController.CanChangeSelected())
                    {
                        if (m_Input.WasHuskNextPressed() || m_Input.WasHuskPreviousPressed())
                        {
                            // Next wins when both are pressed in the same frame: +1 selects
                            // forward, -1 backward.
                            int i = m_Input.WasHuskNextPressed() ? 1 : -1;

                            m_HuskController.SelectHusk(i);
                        }
                    }

                    if (m_Input.WasInteractPressed())
                    {
                        // GetPodium returns a single object; each as-cast yields null unless it is
                        // of that type, and only an active podium responds.
                        SoulPodium podium = m_SoulController.GetPodium() as SoulPodium;
                        EyeDoorPodium doorPodium = m_SoulController.GetPodium() as EyeDoorPodium;

                        if (podium)
                        {
                            if (podium.Active)
                            {
                                podium.Activate();
                                m_SoulController.ObtainSoul(false, podium.SoulInstance);
                            }
                        }
                        else if(doorPodium && doorPodium.Active)
                        {
                            doorPodium.Activate();
                        }
                    }

                    // CanDoAction is false while throw mode is on, so here this toggle can only
                    // turn it on; turning it off is handled by the else branch.
                    if (m_Input.WasActivateThrowPressed() && !IsStrafing)
                    {
                        m_RockController.enabled = !m_RockController.enabled;
                    }
                }
                else if(m_RockController.enabled)
                {
                    // Throw mode can be left only between throws.
                    if (!m_RockController.Throwing && m_Input.WasActivateThrowPressed())
                    {
                        m_RockController.enabled = false;
                    }
                }

                // CanMove is looser than CanDoAction: strafing, push/pull and throw mode still
                // allow movement.
                if (CanMove())
                {
                    UpdateMovement(movementVector);

                    // Facing is skipped in throw mode and during block rotation. Priority: into
                    // the wall while strafing or pushing/pulling, then the last input while speed
                    // is nonzero, then the current input.
                    if (!m_RockController.enabled && !m_BlockRotating)
                    {
                        Vector3 directionVector = movementVector;

                        if (IsStrafing || IsPushPull)
                        {
                            directionVector = -m_StrafeWallNormal;
                        }
                        else if (m_LastInput != Vector3.zero && !Mathf.Approximately(m_PerMoveSpeed, 0f))
                        {
                            directionVector = m_LastInput;
                        }
                        else if (!Mathf.Approximately(m_Body.velocity.sqrMagnitude, 0f))
                        {
                            directionVector = movementVector;
                        }
                        
                        // Rotation is only attempted for a non-zero direction not already matched
                        // by the facing.
                        if(directionVector != Vector3.zero && Vector3.Angle(transform.forward, directionVector) > 0f)
                        {
                            RotateNoY(directionVector);
                        }
                    }
                }
                else if (!m_InAir)
                {
                    // Blocked on the ground: speed and the whole velocity, vertical included, are
                    // zeroed.
                    m_CurrentSpeed = 0f;
                    m_Body.velocity = Vector3.zero;
                }
            }
            else
            {
                if(m_OnSlope)
                {
                    // Sliding: velocity eases toward the downhill vector scaled by
                    // m_MaxSlopeSpeed, and the player turns to face downhill.
                    m_Body.velocity = Vector3.Lerp(m_Body.velocity, m_SlopeVelocity * m_MaxSlopeSpeed, m_SlopeAcceleration * Time.deltaTime);
                    RotateNoY(m_SlopeVelocity);
                }
                else if(m_InAir)
                {
                    // Entering FALLING measures the drop once, or kills the player when no ground
                    // is in range.
                    SetState(State.FALLING);
                }

                // Player is falling while pushpulling -- stop!
                if (IsPushPull)
                {
                    // The block is stopped before release, since TriggerStopPushPull clears
                    // m_Block.
                    m_Block.Velocity = Vector3.zero;
                    TriggerStopPushPull();
                }
            }

            // Check if we reached ground after falling to stop moving for a while
            if (m_WasInAir && !m_InAir && m_FallDistance >= m_FallStopDistance)
            {
                // True only on the first grounded frame after air time, so one pause starts per
                // landing.
                StartCoroutine(StopOnLanding(.5f));
            }

            m_WasInAir = m_InAir;
        }

        /// <summary>
        /// Updates all strafe-related info in the update loop,
        /// checks if the player is able to perform an action on a movable block or wall,
        /// checks if the player should start strafing..
        /// </summary>
        /// <param name="movementVector"></param>
        private void UpdateStrafing(ref Vector3 movementVector)
        {
            // Check in front if there is a block to do a push/pull action
            if (!IsStrafing && !IsPushPull && !m_Input.IsSprintActive() && !m_RockController.enabled)
            {
                // Contact detection runs only when free of strafe, push/pull, sprint and throw
                // mode.
                Vector3 pos = m_Collider.bounds.center;
                Vector3 forward = Vector3.zero;
                forward.y = 0;

                // Rays are one collider diameter long.
                float dist = m_Collider.radius * 2f;
                RaycastHit hit;

                float rayAngle = 45f;

                // Three rays: along the input (or the facing if there is none), then 45 degrees to
                // one side, then +90 from that, which is 45 degrees to the other side. The first
                // ray whose target qualifies starts the contact and ends the loop.
                for (int i = 0; i < 3; i++)
                {
                    switch (i)
                    {
                        case 0:
                            forward = movementVector == Vector3.zero ? transform.forward : movementVector;
                            break;
                        case 1:
                            forward = Quaternion.Euler(0, -rayAngle, 0) * forward;
                            break;
                        case 2:
                            forward = Quaternion.Euler(0, rayAngle * 2, 0) * forward;
                            break;
                    }

                    Debug.DrawRay(pos, forward * dist, Color.cyan);
                    if (Physics.Raycast(pos, forward, out hit, dist, m_WallMask, QueryTriggerInteraction.Ignore))
                    {
                        if (hit.transform)
                        {
                            MovableBlockController movable = hit.transform.GetComponent<MovableBlockController>();
                            // Plain surfaces start a strafe at once; a movable block also needs
                            // interact held, otherwise the next ray is tried.
                            if(!movable || (movable && m_Input.IsInteractActive()))
                            {
                                // trigger strafe
                                TriggerStrafe(hit.normal, hit.point, hit.transform.gameObject, movable);
                                break;
                            }
                        }
                    }
                }
            }
            
            // Strafe upkeep in this order: stop on away input, stop when the wall runs out, update
            // the side blend, then look for a new wall along the velocity. Later steps still run
            // in a frame where an earlier one stopped the strafe.
            if (IsStrafing && !IsPushPull)
            {
                CheckIsTryingToStopStrafing(movementVector);

                CheckIsOutOfWallToStrafe();
                
                UpdateStrafeDir(movementVector);

                CheckforNewWall();

            }
            else if (IsPushPull && m_Input.IsInteractActive())
            {
                // Push/pull continues only while interact is held.
                if (m_Block)
                {
                    // m_CanMoveBlock becomes true when the approach coroutine ends; until then the
                    // block is held still.
                    if (m_CanMoveBlock)
                    {
                        if (movementVector != Vector3.zero)
                        {
                            // Rotate the block to the stick direction
                            if (m_RotateBlock)
                            {
                                float snapAngle = 0;
                                
                                // Local mode snaps the local input against world axes; otherwise
                                // the world input is snapped against the player's own axes. Either
                                // way the result is 0, 90, 180, 270, or -1 for no input.
                                if (m_LocalInputDirection)
                                {
                                    movementVector = m_Input.GetLocalMovementVector();
                                    snapAngle = GetSnappedAngleWorld(movementVector);
                                }
                                else
                                    snapAngle = GetSnappedAngle(movementVector);
                                
                                // toDir is the facing turned by the snap: 0 pushes forward, 180
                                // pulls back, 90 and 270 point sideways.
                                Vector3 toDir = transform.forward;
                                toDir = Quaternion.AngleAxis(snapAngle, Vector3.up) * toDir;

                                // Only sideways snaps start a rotation: 270 gives direction +1, 90
                                // gives -1. The choice stays latched until input stops, the player
                                // is unparented, or the grab ends.
                                bool isRightAngle = Mathf.Approximately(270f, snapAngle);
                                bool isLeftAngle = Mathf.Approximately(90f, snapAngle);

                                if (!m_StartedRotation)
                                {
                                    m_BlockRotating = isRightAngle || isLeftAngle;

                                    if (m_BlockRotating)
                                    {
                                        m_StartedRotation = true;
                                        
                                        m_RotationDirection = isRightAngle ? 1 : -1;
                                    }
                                }

                                // The rotation steps only once speed has dropped below 0.2 and
                                // neither the block nor the player is touching anything.
                                if (m_StartedRotation && (m_CurrentSpeed < 0.2f && !m_Block.GetCollidedObject() && !m_CollidedObject))
                                {
                                    // only rotate the block when characters's speed is low
                                    
                                    if (!m_IsReparented)
                                    {
                                        // Parenting with the world position kept makes
                                        // RotateAround on the block carry the player along.
                                        transform.SetParent(m_Block.transform, true);
                                        m_IsReparented = true;
                                    }

                                    // The blend value leads: until its magnitude passes 0.85 the
                                    // rotation step is zero. With m_StrafeAcceleration 1 that
                                    // takes about 0.85 s of held input; then the block turns at
                                    // m_RotationSpeed * 10 degrees per second, 60 by default.
                                    m_Block.Rotating = Mathf.Abs(m_BlockRotation) > 0.85f;

                                    UpdateBlockRotationDir(m_RotationDirection);

                                    // Strafe and push blends are zeroed so only the rotation blend
                                    // drives the animation.
                                    m_StrafeHorizontal = 0;
                                    m_StrafeVertical = 0;

                                    m_Block.transform.RotateAround(m_Block.Center, Vector3.up,
                                        Mathf.Abs(m_BlockRotation) > 0.85f ? (m_RotationDirection * m_RotationSpeed * 10) * Time.deltaTime : 0);
                                }
                                else
                                {
                                    // Leaving a rotation: unparent back under the base scene
                                    // object (the scene root when it is missing) and re-read the
                                    // face normal, since the block's faces have turned.
                                    if (m_IsReparented)
                                    {
                                        m_StartedRotation = false;

                                        Transform baseScene = Singleton<Toolbox>.Instance.m_BaseSceneObject ? Singleton<Toolbox>.Instance.m_BaseSceneObject.transform : null; 

                                        transform.SetParent(baseScene, true);
                                        m_IsReparented = false;

                                        RaycastHit hit;
                                        if (Physics.Raycast(m_Collider.bounds.center, transform.forward, out hit, 2f, m_WallMask, QueryTriggerInteraction.Ignore))
                                        {
                                            m_StrafeWallNormal = hit.normal;
                                        }
                                    }

                                    // Outside a rotation, movement is forced onto the snapped
                                    // direction, so push/pull travels along four directions
                                    // relative to the facing.
                                    m_BlockRotation = Mathf.Lerp(m_BlockRotation, 0f, m_StrafeAcceleration * Time.deltaTime);

                                    movementVector = toDir.normalized;
                                }
                            }

                            // When the block or the player reports a collision direction and the
                            // push heads into it by the 90-degree test, input, speed and velocity
                            // are zeroed and the player is eased to a point one unit from the
                            // block center along the refreshed normal.
                            Vector3 collisionDir = m_Block.GetCollisionDir();
                            if (collisionDir != Vector3.zero || m_CollisionDir != Vector3.zero)
                            {
                                if (Vector3.Angle(movementVector, collisionDir) < 90 || Vector3.Angle(movementVector, m_CollisionDir) < 90)
                                {
                                    // Stop and reset position
                                    RaycastHit hitInfo;
                                    if (Physics.Raycast(m_Collider.bounds.center, transform.forward, out hitInfo, 2f, m_WallMask, QueryTriggerInteraction.Ignore))
                                    {
                                        m_StrafeWallNormal = hitInfo.normal;
                                    }

                                    movementVector = Vector3.zero;
                                    m_CurrentSpeed = 0f;
                                    m_Body.velocity = Vector3.zero;

                                    // m_StrafeWallNormal is a unit hit normal, so this is one unit
                                    // out regardless of m_BlockOffset; center (0,0,0) with normal
                                    // (0,0,-1) gives (0, y, -1).
                                    Vector3 pos = m_Block.Center + m_StrafeWallNormal;
                                    pos.y = transform.position.y;

                                    // Lerp the position
                                    transform.position = Vector3.Lerp(transform.position, pos, 10 * Time.deltaTime);
                                }
                            }
                        }
                        else
                        {
                            // No input: an unfinished rotation is cancelled and the rotation blend
                            // relaxes.
                            if (m_StartedRotation)
                            {
                                m_StartedRotation = false;
                                m_Block.Rotating = false;
                            }

                            m_BlockRotation = Mathf.Lerp(m_BlockRotation, 0, m_StrafeAcceleration * Time.deltaTime);
                        }

                        // Without block rotation, sideways snaps only push the rotation blend (270
                        // toward -1, 90 toward +1); other input, including none, relaxes it.
                        if (!m_RotateBlock)
                        {
                            float snapAngle = GetSnappedAngle(movementVector);

                            int dir = 0;

                            bool isRightAngle = Mathf.Approximately(270f, snapAngle);
                            bool isLeftAngle = Mathf.Approximately(90f, snapAngle);

                            if (isRightAngle)
                            {
                                dir = 1;
                            }
                            else if (isLeftAngle)
                            {
                                dir = -1;
                            }
                            else
                            {
                                m_BlockRotation = Mathf.Lerp(m_BlockRotation, 0, m_StrafeAcceleration * Time.deltaTime);
                            }

                            UpdateBlockRotationDir(dir);
                        }

                        // Direction code for the push/pull blend; local only when both local input
                        // and block rotation are on.
                        int dirAngle = m_LocalInputDirection && m_RotateBlock ? m_CurMov.GetLocalDirection() : m_CurMov.GetDirection();

                        // Update the block anim
                        UpdatePushPullDir(dirAngle, movementVector);

                        // The block copies the player's velocity so both move together.
                        m_Block.Velocity = m_Body.velocity;
                    }
                    else
                    {
                        m_Block.Velocity = Vector3.zero;
                    }

                    // Handle when block reaches void 
                    if (m_Block)
                    {
                        // A block that lost ground or is no longer grabbable is released and set
                        // falling; a local copy is kept because TriggerStopPushPull clears
                        // m_Block.
                        if (!m_Block.Grounded || !m_Block.Grabbable)
                        {
                            MovableBlockController block = m_Block;
                            TriggerStopPushPull();
                            block.SetFalling(true);
                        }
                    }

                    // m_Block is checked again because the step above may have released it. The
                    // grab also ends when the centers are more than 2 units apart, compared
                    // squared (4) to avoid a square root, or when airborne.
                    if (m_Block)
                    {
                        Vector3 blockDir = m_Block.Center - m_Collider.bounds.center;
                        float dist = 2f;
                        if (m_InAir || blockDir.sqrMagnitude > dist * dist)
                        {
                            TriggerStopPushPull();
                        }
                    }
                }
            }
            else if (IsPushPull && !m_Input.IsInteractActive())
            {
                // Releasing interact ends push/pull.
                TriggerStopPushPull();
            }
            else
            {
                // With no contact, all three blends relax toward zero.
                m_StrafeVertical = Mathf.Lerp(m_StrafeVertical, 0f, m_StrafeAcceleration * Time.deltaTime);
                m_StrafeHorizontal = Mathf.Lerp(m_StrafeHorizontal, 0f, m_StrafeAcceleration * Time.deltaTime);
                m_BlockRotation = Mathf.Lerp(m_BlockRotation, 0f, m_StrafeAcceleration * Time.deltaTime);
            }
        }

        /// <summary>
        /// Move a bit more towards the desired direction period
        /// Between -1, 0, and 1 to blend animation 0 to 1 
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="movement"></param>
        private void UpdatePushPullDir(int dir, Vector3 movement)
        {
            // Only the parity of dir and the value 2 matter: even codes move along the push axis,
            // 2 lowering the blend and other even codes raising it at m_StrafeAcceleration per
            // second; odd codes count as sideways and clear m_MovingBlock, so gravity returns. No
            // input relaxes the blend.
            if (movement != Vector3.zero)
            {
                if (dir % 2 == 0)
                {
                    m_MovingBlock = true;

                    if (dir == 2)
                    {
                        m_StrafeVertical -= m_StrafeAcceleration * Time.deltaTime;
                    }
                    else
                    {
                        m_StrafeVertical += m_StrafeAcceleration * Time.deltaTime;
                    }
                }
                else
                {
                    m_MovingBlock = false;
                }
            }
            else
            {
                m_StrafeVertical = Mathf.Lerp(m_StrafeVertical, 0, m_StrafeAcceleration * Time.deltaTime);
                m_MovingBlock = false;
            }

            m_StrafeVertical = Mathf.Clamp(m_StrafeVertical, -1, 1);
        }

        /// <summary>
        /// Which direction the player is strafing
        /// Between -1, 0 and 1 to blend animation 0 to 1 
        /// </summary>
        /// <param name="movement"></param>
        private void UpdateStrafeDir(Vector3 movement)
        {
            // The side comes from m_StrafeInput, written by UpdateMovement in the previous frame;
            // the argument is only checked for zero. Input to the right of the facing raises the
            // blend, otherwise it falls: with rate 1 at 60 fps about 0.017 per frame.
            if (movement != Vector3.zero)
            {
                int dir = 0;
                Vector3 right = transform.right;

                dir = Vector3.Angle(m_StrafeInput, right) < 90f ? 1 : 3;

                if (dir % 2 != 0)
                {
                    if (dir == 1)
                    {
                        m_StrafeHorizontal += m_StrafeAcceleration * Time.deltaTime;
                    }
                    else
                    {
                        m_StrafeHorizontal -= m_StrafeAcceleration * Time.deltaTime;
                    }
                }
            }
            else
            {
                m_StrafeHorizontal = Mathf.Lerp(m_StrafeHorizontal, 0, m_StrafeAcceleration * Time.deltaTime);
            }

            m_StrafeHorizontal = Mathf.Clamp(m_StrafeHorizontal, -1, 1);
        }

        /// <summary>
        /// Move towards the desired block rotation.
        /// </summary>
        /// <param name="dir"></param>
        private void UpdateBlockRotationDir(int dir)
        {
            // Direction +1 lowers the blend, -1 raises it and 0 leaves it; rate 1 and dt 0.02 with
            // +1 moves 0.5 to 0.48.
            m_BlockRotation -= m_StrafeAcceleration * dir * Time.deltaTime;
            m_BlockRotation = Mathf.Clamp(m_BlockRotation, -1, 1);
        }

        /// <summary>
        /// Start strafing an object or push/pull a block
        /// </summary>
        /// <param name="wallNormal"></param>
        /// <param name="wallpoint"></param>
        /// <param name="strafedObject"></param>
        /// <param name="movable"></param>
        public void TriggerStrafe(Vector3 wallNormal, Vector3 wallpoint, GameObject strafedObject, MovableBlockController movable)
        {
            // Stop the character from strafing against an enemy

            Entity enemy = strafedObject.GetComponent<Entity>();

            // Enemies are ignored entirely. Otherwise the normal and point are stored, and
            // strafing is set only for surfaces without a MovableBlockController.
            if (enemy == null)
            {
                m_StrafeWallNormal = wallNormal;
                m_StrafeHitPoint = wallpoint;
                m_IsStrafing = !movable;

                if (movable)
                {
                    // A block that is not grabbable starts nothing; a grabbable one is grabbed at
                    // once, while m_CanMoveBlock waits for the approach coroutine.
                    if (movable.Grabbable)
                    {
                        if (!m_MovedToBlock)
                        {
                            StartCoroutine(MoveToObject(movable, Vector3.zero, m_StrafeWallNormal, m_BlockOffset, .5f));
                            m_MovedToBlock = true;
                        }

                        this.m_Block = movable;
                        m_Block.SetGrabbed(true);
                        m_IsPushPull = true;
                    }
                }
                else
                {
                    // A wall already approached in this strafe, as when CheckforNewWall switches
                    // walls, only swaps the object and normal, without a new approach or start
                    // event.
                    m_StrafedObject = strafedObject;

                    if (!m_RotatedToWall)
                    {
                        Singleton<EventManager>.Instance.PlayerWallstrafeStart(this.transform.position);
                        StartCoroutine(MoveToObject(null, m_StrafeHitPoint, m_StrafeWallNormal, m_WallOffset, .5f));
                        m_RotatedToWall = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stop strafing
        /// </summary>
        public void TriggerStopStrafe()
        {
            // Also clears m_CanMoveBlock and m_StartedRotation, but leaves any grabbed block and
            // the parenting to TriggerStopPushPull.
            m_StartedRotation = false;
            m_CanMoveBlock = false;
            m_RotatedToWall = false;
            m_IsStrafing = false;
            m_StrafedObject = null;
        }

        /// <summary>
        /// Stop pushpull action
        /// </summary>
        public void TriggerStopPushPull()
        {
            // m_Block is dereferenced; it is set together with m_IsPushPull on grab and cleared
            // together with it here.
            m_CanMoveBlock = false;
            if (m_IsReparented)
            {
                Transform baseScene = Singleton<Toolbox>.Instance.m_BaseSceneObject ? Singleton<Toolbox>.Instance.m_BaseSceneObject.transform : null;
                
                transform.SetParent(baseScene, true);
                m_IsReparented = false;
            }

            m_Block.Rotating = false;
            m_MovingBlock = false;
            m_MovedToBlock = false;
            m_IsPushPull = false;
            m_BlockRotating = false;
            m_StartedRotation = false;
            m_Block.SetGrabbed(false);
            m_Block = null;
        }

        #endregion Update methods

        #region Interactions

        private IEnumerator MoveToObject(MovableBlockController block, Vector3 point, Vector3 normal, float offset, float time)
        {
            // Target: the block center (the point is ignored) or the hit point, pushed out along
            // the normal by offset and kept at the player's height; center (0,0,0), normal
            // (0,0,-1), offset 1 gives (0, y, -1). For time seconds the position eases in at 10 *
            // dt per frame while the facing turns toward -normal, so the target may not be reached
            // exactly.
            m_AdjustingPosition = true;
            float timer = 0;

            // Negative durations become zero, which skips the loop.
            time = Mathf.Clamp(time, 0f, Mathf.Infinity);
            Vector3 to = block ? block.Center + (normal * offset) : point + (normal * offset);
            to.y = this.transform.position.y;


            while (timer < time)
            {
                timer += Time.deltaTime;

                LerpPosition(to);
                SlerpRotation(-normal);

                yield return null;
            }

            // Whichever of this and StopOnLanding finishes first clears the shared flag.
            m_AdjustingPosition = false;
            // The object-to-bool conversion makes this true only for a live block, so a wall
            // approach leaves it false.
            m_CanMoveBlock = block;
        }

        /// <summary>
        /// Checks whether player tryes to stop strafing or not.
        /// </summary>
        /// <param name="movementVector"></param>
        private void CheckIsTryingToStopStrafing(Vector3 movementVector)
        {
            // World mode ignores zero input and measures against the into-wall direction; local
            // mode measures the local input against Vector3.forward.
            if (!m_LocalInputDirection)
            {
                // Stop strafe
                float angle = Vector3.Angle(movementVector, -m_StrafeWallNormal);
                if (movementVector != Vector3.zero
                    && angle >= m_TryStopStrafeInputAngle)
                {
                    TriggerStopStrafe();
                }
            }
            else
            {
                // Stop strafe
                if (Vector3.Angle(m_Input.GetLocalMovementVector(), Vector3.forward) >= m_TryStopStrafeInputAngle)
                {
                    TriggerStopStrafe();
                }
            }
        }
        /// <summary>
        /// Updates wall strafing state.
        /// </summary>
        private void CheckIsOutOfWallToStrafe()
        {
            // Check in front if there is wall to do action
            RaycastHit wallHit;
            // No wall straight ahead within m_MaxRaycastRangeCanMove, such as past an edge, ends
            // the strafe.
            if (!Physics.Raycast(m_Collider.bounds.center, transform.forward, out wallHit, m_MaxRaycastRangeCanMove, m_WallMask, QueryTriggerInteraction.Ignore))
            {
                // Stop strafe
                TriggerStopStrafe();
            }
        }

        /// <summary>
        /// Checks wheter a new wall detected to strafe or not.
        /// </summary>
        private void CheckforNewWall()
        {
            // Looks along the horizontal velocity, 1.4 radii out, for a different object. A wall
            // found there keeps the strafe going on the new surface; a grabbable block switches to
            // push/pull without the interact check used in UpdateStrafing.
            Vector3 velo = m_Body.velocity;
            velo.y = 0;
            if (m_StrafedObject && !Mathf.Approximately(velo.sqrMagnitude, 0f))
            {
                RaycastHit hitInfo;
                if (Physics.Raycast(m_Collider.bounds.center, velo.normalized, out hitInfo, m_Collider.radius * 1.4f, m_WallMask, QueryTriggerInteraction.Ignore) &&
                    hitInfo.transform.gameObject != m_StrafedObject)
                {
                    TriggerStrafe(hitInfo.normal, hitInfo.point, hitInfo.transform.gameObject, hitInfo.transform.GetComponent<MovableBlockController>());
                }
            }
        }
        #endregion Interactions

        #region Helper methods
        /// <summary>
        /// Updates input grace timer.
        /// </summary>
        private void UpdateInputGrace()
        {
            // Runs before UpdateMovement, so m_LastInput is the previous frame's input. A turn
            // beyond m_MaxInputAngle inside the window closes it and flags the next UpdateMovement
            // to cut speed; otherwise it closes after m_InputGraceTime. UpdateMovement opens a new
            // window on the next non-zero input.
            if (m_IsInputGrace)
            {
                m_InputGraceTimer += Time.deltaTime;
                if (Vector3.Angle(m_LastInput, m_GraceInput) > m_MaxInputAngle)
                {
                    InterruptGraceTimer();
                    m_GraceActive = true;
                }
                else
                {
                    if(m_InputGraceTimer >= m_InputGraceTime)
                    {
                        InterruptGraceTimer();
                    }
                }
            }
        }

        /// <summary>
        /// Stopping input grace timer.
        /// </summary>
        private void InterruptGraceTimer()
        {
            m_InputGraceTimer = 0;
            m_IsInputGrace = false;
        }

        /// <summary>
        /// Returns angle between four sides 0, 90, 180 and 270 in local space.
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        private float GetSnappedAngle(Vector3 vec)
        {
            // -1 marks no input. Within 45 degrees of the facing gives 0, 135 or more gives 180,
            // and the sides split by the right axis: input along -transform.right is 90 from
            // forward and 180 from right, so 270.
            if (vec == Vector3.zero)
            {
                return -1f;
            }
            Vector3 forward = transform.forward;
            Vector3 right = transform.right;
            float angle = Vector3.Angle(forward, vec);

            if (angle <= 45f)
            {
                return 0f;
            }
            else if (angle >= 135f)
            {
                return 180;
            }
            else
            {
                return Vector3.Angle(vec, right) < 90f ? 90f : 270;
            }
        }

        /// <summary>
        /// Returns angle between four sides 0, 90, 180 and 270 in world space.
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        private float GetSnappedAngleWorld(Vector3 vec)
        {
            // Same bands against world forward and right, so the result ignores the player's
            // facing.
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
            else if (angle >= 135f)
            {
                return 180f;
            }
            else
            {
                return Vector3.Angle(vec, right) < 90f ? 90f : 270f;
            }
        }
        #endregion helper methods

        #region Getters
        public bool IsStrafing { get { return m_IsStrafing; } }
        public bool IsPushPull { get { return m_IsPushPull; } }
        public bool IsAdjustingPosition { get { return m_AdjustingPosition; } }
        /// <summary>
        /// Returns the Rigidbody position; registered as the camera focus in Start.
        /// </summary>
        public Vector3 GetPosition()
        {
            return m_Body.position;
        }
        public Vector3 CurrentVelocity { get { return m_Body.velocity; } }

        public bool IsInAir { get { return m_InAir; } }
        /// <summary>
        /// Speed fraction as a percentage: speed 5 under a cap of 10 gives 50.
        /// </summary>
        public float PerMovement { get { return m_PerMoveSpeed * 100f; } }
        public float PushPullAnimValue { get { return m_StrafeVertical; } }
        public float StrafeAnimValue { get { return m_StrafeHorizontal; } }
        public float BlockRotationAnimValue { get { return m_BlockRotation; } }
        /// <summary>
        /// The object-to-bool conversion makes this true while a live block is grabbed.
        /// </summary>
        public bool HasMovable { get { return m_Block; } }

        /// <summary>
        /// Shifted so flat ground reads 0; facing up a 20-degree incline the normal leans back,
        /// giving 110 and so 20 once eased, and facing downhill gives -20.
        /// </summary>
        public float WalkingAngle { get { return m_WalkingAngle - 90f; } }

        public bool IsThrowActive { get { return m_RockController.enabled; } }
        public float ThrowDistance { get { return m_RockController.GetAimPerDistance(); } }

        public float FallDistance { get { return m_FallDistance; } }

        public bool IsSliding { get { return m_OnSlope && !m_OnMovementSlope; } }

        public bool IsDead { get { return m_Dead; } }

        /// <summary>
        /// Returns wether player is grounded or not.
        /// </summary>
        /// <param name="distance"></param>
        /// <param name="hitInfo"></param>
        /// <returns></returns>
        private bool GroundCheck(float distance, out RaycastHit hitInfo)
        {
            // Tries a straight ray from the collider center, then eight parallel rays from points
            // 0.3 units out: right, left, forward, back and both diagonal pairs. The first hit
            // wins and fills hitInfo; false only when all nine miss, in which case hitInfo holds
            // the last miss.
            bool rayHit = false;
            float offset = 0.3f;
            Vector3 pos = m_Collider.bounds.center;
            Vector3 offsetVector = Vector3.zero;
            Vector3 dir = Vector3.down;
            if (Physics.Raycast(pos, dir, out hitInfo, distance, m_GroundMask, QueryTriggerInteraction.Ignore))
            {
                // Straight ray
                return true;
            }

            for (int i = 0; i < 8; i++)
            {
                switch (i)
                {
                    case 0:
                        offsetVector = transform.right * offset;
                        break;
                    case 1:
                        offsetVector *= -1;
                        break;
                    case 2:
                        offsetVector = transform.forward * offset;
                        break;
                    case 3:
                        offsetVector *= -1;
                        break;
                    case 4:
                        offsetVector = Quaternion.AngleAxis(45f, Vector3.up) * transform.forward * offset;
                        break;
                    case 5:
                        offsetVector *= -1;
                        break;
                    case 6:
                        offsetVector = Quaternion.AngleAxis(-45f, Vector3.up) * transform.forward * offset;
                        break;
                    case 7:
                        offsetVector *= -1;
                        break;
                }

                rayHit = Physics.Raycast(pos + offsetVector, dir, out hitInfo, distance, m_GroundMask, QueryTriggerInteraction.Ignore);
                Debug.DrawRay(pos + offsetVector, dir, rayHit ? Color.green : Color.red);
                if (rayHit)
                {
                    break;
                }
            }

            return rayHit;
        }


        /// <summary>
        /// Pausing and landing player after a fall.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        private IEnumerator StopOnLanding(float time)
        {
            // Freezes movement and actions through m_AdjustingPosition for time seconds of scaled
            // time.
            m_AdjustingPosition = true;
            yield return new WaitForSeconds(time);
            m_AdjustingPosition = false;
        }

        #endregion Getters

        #region Permission methods

        /// <summary>
        /// Checking if the player can move or not.
        /// </summary>
        /// <returns></returns>
        private bool CanMove()
        {
            // Slope is not checked here because Update only calls this on non-sliding ground.
            return !m_StartedRotation && !m_AdjustingPosition && !m_HuskController.IsActionActive() && !m_InAir;
        }

        /// <summary>
        /// Checking if the player can do an action.
        /// </summary>
        /// <returns></returns>
        private bool CanDoAction()
        {
            return !m_StartedRotation && !m_AdjustingPosition && !m_HuskController.IsActionActive() && !m_InAir && !m_RockController.enabled && !m_OnSlope && !m_IsPushPull;
        }

        #endregion Permission methods

        #region Lerp methods
        private void LerpPosition(Vector3 newpos)
        {
            // Closes 10 * dt of the remaining gap per call: about 17% per frame at 60 fps.
            transform.position = Vector3.Lerp(transform.position, newpos, 10 * Time.deltaTime);
        }

        private void SlerpRotation(Vector3 direction)
        {
            // Turns toward the direction at m_RotationSpeed * dt per call; 6 at 60 fps is 10% of
            // the remaining angle per frame.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(direction), m_RotationSpeed * Time.deltaTime);
        }
        #endregion Lerp methods

        #region Movement methods

        /// <summary>
        /// Returns player speed modifier according to its state.
        /// </summary>
        /// <returns></returns>
        private float GetModifier()
        {
            // Classifies the frame in priority order, storing the result through SetState before
            // returning: climbing, airborne or falling, strafing or push/pull, running (a movement
            // speed value of 2 while actions are allowed), crouching, throw mode, moving above 0.2
            // speed, else IDLE. The result scales m_BaseSpeed; THROWING returns 0, so the target
            // speed is zero.
            State state = State.IDLE;
            float modifier = 1f;

            if (m_CurMov.IsClimbing())
            {
                state = State.CLIMBING;
                SetState(State.CLIMBING);
                return modifier;
            }
            else if (m_InAir || m_CurMov.IsFalling())
            {
                state = State.FALLING;
                SetState(State.FALLING);
                return modifier = m_FallingSpeedModifier;
            }
            else if (m_CurMov.IsStrafing() || m_IsPushPull)
            {
                // Strafe and push/pull share this branch; a held wall object tells them apart.
                if(m_StrafedObject)
                {
                    state = State.STRAFING;
                    SetState(State.STRAFING);
                    return modifier = m_StrafeSpeedModifier;
                }
                else
                {
                    state = State.PUSHPULL;
                    SetState(State.PUSHPULL);
                    return modifier = m_PushPullSpeedModifier;
                }
            }
            else if (m_CurMov.GetMovementSpeed() == 2 && CanDoAction())
            {
                state = State.RUNNING;
                SetState(State.RUNNING);
                return modifier = m_RunSpeedModifier;
            }
            else if (m_CurMov.IsCrouching() && CanDoAction())
            {
                state = State.CROUCHING;
                SetState(State.CROUCHING);
                return modifier = m_CrouchSpeedModifier;
            }
            else if (m_RockController.enabled)
            {
                state = State.THROWING;
                SetState(State.THROWING);
                return 0;
            }
            else if (m_CurrentSpeed > 0.2f)
            {
                state = State.MOVING;
                SetState(State.MOVING);
                return modifier;
            }


            SetState(state);
            return modifier;
        }

        private float GetAcceleration()
        {
            // Reads m_State as just set by GetModifier; only STRAFING and PUSHPULL override the
            // default.
            float a = m_AccelerationAmount;
            switch (m_State)
            {
                case State.IDLE:
                    break;
                case State.MOVING:
                    break;
                case State.RUNNING:
                    break;
                case State.STRAFING:
                    return a = m_StrafeAcceleration;
                case State.CLIMBING:
                    break;
                case State.CROUCHING:
                    break;
                case State.PUSHPULL:
                    return a = m_MovingBlock ? m_BlockAcceleration : m_BlockStopAcceleration;
                case State.THROWING:
                    break;
                case State.CARRYING:
                    break;
                case State.FALLING:
                    break;
                default:
                    break;
            }
            return a;
        }

        // Used to modify movement direction on stick change freezes
        private void UpdateMovement(Vector3 movementVector)
        {
            // GetModifier runs first because it sets m_State, which GetAcceleration and the
            // branches below read.
            float modifier = GetModifier();
            float a = GetAcceleration();

            // Changing between wall strafe and simple circumvention
            if (m_State.Equals(State.STRAFING) && !m_Input.IsSprintActive())
            {
                // Strafe input is rotated by the rotation taking up onto the wall normal, then
                // flattened: with normal (0,0,-1), input (0,0,1) becomes (0,1,0) and flattens to
                // zero, while (1,0,0) stays along the wall. The result is stored for
                // UpdateStrafeDir.
                movementVector = Quaternion.FromToRotation(Vector3.up, m_StrafeWallNormal) * movementVector;
                movementVector.y = 0f;
                m_StrafeInput = movementVector = movementVector.normalized;

                // Check if next strafe is elsewhere
                Vector3 pos = m_Collider.bounds.center;
                Vector3 forward = transform.forward;
                float dist = m_Collider.radius * 2f;
                RaycastHit hit;
                // A movable block straight ahead during a strafe replaces the strafe with block
                // contact; a grabbable block starts push/pull without the interact check.
                if (Physics.Raycast(pos, forward, out hit, dist, m_WallMask, QueryTriggerInteraction.Ignore) && hit.transform)
                {
                    MovableBlockController movable = hit.transform.GetComponent<MovableBlockController>();
                    if (movable)
                    {
                        // Trigger new strafe
                        TriggerStopStrafe();
                        TriggerStrafe(hit.normal, hit.point, hit.transform.gameObject, movable);
                    }
                }
            }
            else if (m_State.Equals(State.STRAFING) && m_Input.IsSprintActive())
            {
                // Sprinting ends a strafe.
                TriggerStopStrafe();
            }

            // In the moment of change the input direction
            if (m_LastInput != Vector3.zero && movementVector != Vector3.zero)
            {
                // A sharp turn, or one flagged inside the grace window, keeps only 20% of the
                // speed: 10 becomes 2.
                if (Vector3.Angle(movementVector, m_LastInput) > m_MaxInputAngle || m_GraceActive)
                {
                    m_GraceActive = false;
                    m_CurrentSpeed *= 0.2f;
                }
            }

            // Create movement vector
            if (m_State.Equals(State.THROWING))
            {
                // Throw mode zeroes input, so the player decelerates to a stop.
                movementVector = Vector3.zero;
            }
            else if(m_OnMovementSlope && !IsStrafing && !IsPushPull)
            {
                // On a walkable slope the input is tilted by the ground normal, but Move keeps the
                // body's own vertical velocity, so only the horizontal part of the tilt takes
                // effect.
                movementVector = Quaternion.FromToRotation(Vector3.up, m_SlopeHit.normal) * movementVector;
            }

            // Built from the speed before this frame's ramp.
            Vector3 desiredVelocity = movementVector * m_CurrentSpeed;

            // Deacceleration on no input
            if (movementVector == Vector3.zero)
            {
                // No input: coast along the last input while speed drops by a * dt, floored at 0.
                if (m_CurrentSpeed > 0f)
                {
                    m_CurrentSpeed = Mathf.Max(m_CurrentSpeed - a * Time.deltaTime, 0f);
                    desiredVelocity = m_LastInput * m_CurrentSpeed;
                }
            }
            else
            {
                m_LastInput = movementVector;

                // Starts a grace window on the first input after the previous window closed.
                if(!m_IsInputGrace)
                {
                    m_IsInputGrace = true;
                    m_GraceInput = movementVector;

                }

                // checking if currentSpeed is above baseSpeed or not.
                if (m_CurrentSpeed < m_BaseSpeed * modifier)
                {
                    // Ramp toward m_BaseSpeed * modifier: running at 4 * 2.5 = 10 with a of 10
                    // takes one second from rest; at or above the target speed drops by the same
                    // step, so it hovers within a * dt of it.
                    m_CurrentSpeed += a * Time.deltaTime;
                }
                else
                {
                    m_CurrentSpeed -= a * Time.deltaTime;
                }
            }

            Move(desiredVelocity);
        }

        /// <summary>
        /// Moving player to given direction.
        /// </summary>
        /// <param name="movementVector"></param>
        private void Move(Vector3 movementVector)
        {
            // Only horizontal velocity is set; the vertical component is kept from physics. The
            // fraction is taken before the clamp and clamped itself: speed 12 under a cap of 10
            // gives 1, and speed is then cut to 10.
            m_Body.velocity = new Vector3(movementVector.x, m_Body.velocity.y, movementVector.z);

            Debug.DrawRay(transform.position, movementVector.normalized * 2, Color.red);
            m_PerMoveSpeed = Mathf.Clamp(m_CurrentSpeed / m_MaxSpeed, 0f, 1f);
            m_CurrentSpeed = Mathf.Clamp(m_CurrentSpeed, 0f, m_MaxSpeed);
        }

        private void Rotate(Vector3 movementVector)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(movementVector), Time.deltaTime * m_RotationSpeed);
        }

        /// <summary>
        /// Flattens the direction so only yaw changes.
        /// </summary>
        private void RotateNoY(Vector3 movementvector)
        {
            movementvector.y = 0;
            Rotate(movementvector);
        }

        private void SetState(State newstate)
        {
            // Only a change of state does anything, and only FALLING has behavior: the first time
            // per airborne spell it casts down from the collider center over ground and wall
            // layers, storing the distance from the center, or calls PlayerDeath(1f) when nothing
            // lies within m_FallKillDistance.
            if (m_State != newstate)
            {
                switch (m_State = newstate)
                {
                    case State.IDLE:
                        break;
                    case State.MOVING:
                        break;
                    case State.RUNNING:
                        break;
                    case State.STRAFING:
                        break;
                    case State.CLIMBING:
                        break;
                    case State.CROUCHING:
                        break;
                    case State.PUSHPULL:
                        break;
                    case State.THROWING:
                        break;
                    case State.CARRYING:
                        break;
                    case State.FALLING:
                        if(!m_HasSetDistance)
                        {
                            RaycastHit hit;
                            if (Physics.Raycast(m_Collider.bounds.center, Vector3.down, out hit, m_FallKillDistance, m_GroundMask | m_WallMask, QueryTriggerInteraction.Ignore))
                            {
                                // Ground 12 units below the collider center gives 12, which
                                // reaches the default stop distance of 10.
                                m_FallDistance = (hit.point - m_Collider.bounds.center).magnitude;
                            }
                            else
                            {
                                GameStateController.INSTANCE.PlayerDeath(1f);
                            }

                            m_HasSetDistance = true;
                        }

                        break;
                }
            }
        }

        private void OnCollisionStay(Collision collision)
        {
            // Only the first contact is read. Contacts whose normal is at least 10 degrees from up
            // count as obstacles, except the grabbed block; a wall normal of (-1,0,0) records a
            // collision direction of (1,0,0).
            Vector3 dirToCollision = collision.contacts[0].normal;
            if (Vector3.Angle(dirToCollision, Vector3.up) >= 10f)
            {
                // Checking if block is collided
                if (m_Block && collision.gameObject == m_Block.gameObject)
                {
                    return;
                }
                
                if (m_CollisionDir != -dirToCollision)
                {
                    m_CollisionDir = -dirToCollision;
                }
                m_CollidedObject = collision.gameObject;
            }
        }

        private void OnCollisionExit(Collision collision)
        {
            // Clears only when leaving the recorded obstacle; leaving other objects keeps it.
            if (m_CollidedObject && collision.gameObject == m_CollidedObject)
            {
                m_CollidedObject = null;
                m_CollisionDir = Vector3.zero;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // Rubble is a trigger carrying both DefaultTrigger and SoundEmitterTriggerListener;
            // entering raises the sound-trap event, leaving only clears the flag.
            if (other.GetComponent<DefaultTrigger>() && other.GetComponent<SoundEmitterTriggerListener>())
            {
                m_InRubble = true;
                Singleton<EventManager>.Instance.PlayerEnterSoundTrap(m_Collider.bounds.center);
            }
        }
        private void OnTriggerExit(Collider other)
        {
            if (other.GetComponent<DefaultTrigger>() && other.GetComponent<SoundEmitterTriggerListener>())
            {
                m_InRubble = false;
            }
        }
        #endregion


        #region Death Methods

        private void SetEnabled(bool state)
        {
            // false means death: husk and throw controllers off, ragdoll on, and this component
            // disabled so Update stops. The death particles and the explosion are spawned for
            // either value; Kill passes false.
            m_Dead = !state;

            m_HuskController.enabled = state;
            m_RockController.enabled = state;

            m_Ragdoll.ToggleActive(!state);

            // Pointing the particle shape at the character renderer makes the effect emit from the
            // character's mesh.
            GameObject instance = Instantiate(m_DeathEffectPrefab);
            ParticleSystem pSystem = instance.GetComponent<ParticleSystem>();
            ParticleSystem.ShapeModule shape = pSystem.shape;
            shape.skinnedMeshRenderer = m_CharacterRenderer;

            GameObject puffInstance = Instantiate(m_DeathExplosionPrefab);
            puffInstance.transform.position = m_Collider.bounds.center;

            this.enabled = state;
        }

        public void Kill()
        {
            SetEnabled(false);
        }

        #endregion

        #region Animation Events
        /// <summary>
        /// Animation event triggered at every step -- executed multiple times.
        /// Therefore check on the time weight.
        /// </summary>
        /// <param name="animEvent"></param>
        public void Step(AnimationEvent animEvent)
        {
            // Only clips weighted above 0.5 in the blend and only grounded steps count, so weaker
            // clips in a blend are ignored.
            if (animEvent.animatorClipInfo.weight > 0.5f && !IsInAir)
            {
                // Each state maps to its footstep events; IDLE, CLIMBING, THROWING, CARRYING and
                // FALLING emit none.
                switch (m_State)
                {
                    case State.IDLE:
                        break;
                    case State.MOVING:
                        Singleton<EventManager>.Instance.PlayerWalkStep(this.transform.position);
                        break;
                    case State.RUNNING:
                        Singleton<EventManager>.Instance.PlayerRunStep(this.transform.position);
                        break;
                    case State.STRAFING:
                        Singleton<EventManager>.Instance.PlayerWalkStep(this.transform.position);
                        Singleton<EventManager>.Instance.PlayerWallStrafeStep(this.transform.position);
                        break;
                    case State.CLIMBING:
                        break;
                    case State.CROUCHING:
                        Singleton<EventManager>.Instance.PlayerCrouchStep(this.transform.position);
                        break;
                    case State.PUSHPULL:
                        Singleton<EventManager>.Instance.PlayerWalkStep(this.transform.position);
                        break;
                    case State.THROWING:
                        break;
                    case State.CARRYING:
                        break;
                    case State.FALLING:
                        break;
                    default:
                        break;
                }

                if (m_SpawnEffectOnStep)
                {
                    // Spawned ahead of the player by the speed fraction along the velocity
                    // direction and half a unit up; at fraction 0.5 that is 0.5 units ahead. Each
                    // instance is destroyed after 3 seconds.
                    Vector3 pos = transform.position + (m_Body.velocity.normalized * m_PerMoveSpeed) + new Vector3(0, .5f, 0);
                    GameObject toSpawn = m_State.Equals(State.RUNNING) ? m_RunningEffect : m_WalkingEffect;
                    GameObject fxInstance = Instantiate(toSpawn, pos, m_RunningEffect.transform.rotation);
                    Destroy(fxInstance, 3f);
                }

                if (m_InRubble)
                {
                    // Rubble steps add the trap event and bone smoke at the same offset.
                    Singleton<EventManager>.Instance.PlayerTrapStep(m_Collider.bounds.center);
                    Vector3 pos = transform.position + (m_Body.velocity.normalized * m_PerMoveSpeed) + new Vector3(0, .5f, 0);
                    GameObject fxInstance = Instantiate(m_BoneSmokeEffect, pos, Quaternion.identity);
                    Destroy(fxInstance, 3f);
                }

                if (PuzzleManager.CURRENT)
                {
                    // Only running and push/pull steps reach the puzzle manager; every other state
                    // leaves intensity at 0.
                    float intensity = 0f;
                    if (m_State.Equals(State.RUNNING))
                    {
                        intensity = m_RunningSoundIntensity;
                    }
                    else if(m_State.Equals(State.PUSHPULL))
                    {
                        intensity = m_BlockSoundIntensity;
                    }

                    if(intensity > 0f)
                    {
                        PuzzleManager.CURRENT.PlaySound(intensity, gameObject);
                    }
                }
                else
                {
                    Debug.LogWarning("There is no current puzzlemanager!");
                }
            }
        }
        #endregion
    }
}
