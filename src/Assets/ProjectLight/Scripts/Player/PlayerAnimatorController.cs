/*
 * Copies the player's movement and action state into Animator parameters on every physics step and
 * exposes one-shot triggers for husk and throw animations. MovementState is an immutable snapshot
 * of movement flags. FixedUpdate reads one snapshot from the input handler and further values from
 * PlayerController, then writes them under parameter names held in serialized strings. Awake
 * caches the three sibling components, so it must run before the first FixedUpdate. While the game
 * is paused nothing is written, so the Animator keeps the last values it received.
 */
using UnityEngine;

namespace Calsavia.ProjectLight.Player
{
    /// <summary>
    /// Its fields are readonly and set only in the constructor, so one instance can be shared by
    /// many callers without any of them changing it.
    /// </summary>
    public class MovementState
    {
        /// <summary>
        /// Preset with zero speed and direction where only the falling flag is true, the last
        /// constructor argument.
        /// </summary>
        public static readonly MovementState FALLING = new MovementState(0, 0, 0, false, false, false, true);
        /// <summary>
        /// Preset with zero speed and direction where only the climbing flag is true, the
        /// second-to-last argument.
        /// </summary>
        public static readonly MovementState CLIMBING = new MovementState(0, 0, 0, false, false, true, false);

        private readonly int _movementSpeed;
        private readonly int _direction;
        private readonly int _localdirection;
        private readonly bool _isCrouching;
        private readonly bool _isStrafing;
        private readonly bool _isClimbing;
        private readonly bool _isFalling;

        /// <summary>
        /// The four bools are positional in the order crouching, strafing, climbing, falling, so
        /// swapping two of them compiles but produces the wrong state.
        /// </summary>
        public MovementState(int movementSpeed, int direction, int localdirection, bool crouching, bool strafing, bool climbing, bool falling)
        {
            _movementSpeed = movementSpeed;
            _direction = direction;
            _localdirection = localdirection;
            _isCrouching = crouching;
            _isStrafing = strafing;
            _isClimbing = climbing;
            _isFalling = falling;
        }

        public int GetMovementSpeed ()
        {
            return _movementSpeed;
        }

        public int GetDirection ()
        {
            return _direction;
        }

        public int GetLocalDirection()
        {
            return _localdirection;
        }

        public bool IsCrouching()
        {
            return _isCrouching;
        }

        public bool IsStrafing()
        {
            return _isStrafing;
        }

        public bool IsFalling()
        {
            return _isFalling;
        }

        public bool IsClimbing()
        {
            return _isClimbing;
        }
    }

    /// <summary>
    /// When this component is added in the editor, Unity also adds any of these three that are
    /// missing, so the GetComponent calls in Awake find them on the same GameObject.
    /// </summary>
    [RequireComponent(typeof(Animator), typeof(PlayerInputHandler), typeof(PlayerController))]
    public class PlayerAnimatorController : MonoBehaviour
    {
        private Animator         m_Animator;
        private PlayerInputHandler m_PlayerInput;
        private PlayerController m_PlayerController;

        /// <summary>
        /// Each string must match a parameter name in the Animator Controller exactly. If a name
        /// does not match, Unity logs a warning and the Set call changes nothing.
        /// </summary>
        [SerializeField] private string m_MovementSpeedName     = "movementSpeed";
        [SerializeField] private string m_StrafeDirectionName   = "strafeDirection";
        [SerializeField] private string m_IsCrouchingName       = "crouching";
        [SerializeField] private string m_IsStrafingName        = "strafing";
        [SerializeField] private string m_IsClimbingName        = "climbing";
        [SerializeField] private string m_IsFallingName         = "falling";
        [SerializeField] private string m_RocksInHandsName      = "HoldingRocks";
        
        [SerializeField] private string m_PushPull              = "PushPull";
        [SerializeField] private string m_StrafeLR              = "StrafeLR";
        [SerializeField] private string m_BlockRotation         = "BlockRotation";
        [SerializeField] private string m_Movable               = "Movable";

        /// <summary>
        /// These trigger names are used only by the Trigger methods below, not by FixedUpdate.
        /// </summary>
        [SerializeField] private string m_HuskPosses            = "huskInfuse";
        [SerializeField] private string m_HuskFollow            = "huskRecall";
        [SerializeField] private string m_HuskStop              = "huskStop";
        [SerializeField] private string m_HuskSwap              = "HuskSwap";

        [SerializeField] private string m_AimDistance           = "Aim_Distance";
        [SerializeField] private string m_Aiming                = "Aiming";
        [SerializeField] private string m_Throw                 = "Throw";

        [SerializeField] private string m_SlopeDegree           = "SlopeDegree";
        [SerializeField] private string m_Sliding               = "Sliding";
        [SerializeField] private string m_FallDistance          = "Fall_Distance";

        void Awake()
        {
            m_Animator = GetComponent<Animator>();
            m_PlayerController = GetComponent<PlayerController>();
            m_PlayerInput = GetComponent<PlayerInputHandler>();
        }

        void FixedUpdate()
        {
            // Returning here skips every parameter write for this step.
            if (Toolbox.Instance.GetPaused()) return;
            
            // Get the movement state
            MovementState movementState = m_PlayerInput.GetCurrentMovementState();

            // gets the value that Player Input tells the Character
            // which plays a transistion animation between idling characters
            m_Animator.SetFloat(m_MovementSpeedName, m_PlayerController.PerMovement);
            // Direction comes from the input snapshot, while the speed above comes from the
            // controller rather than from GetMovementSpeed.
            m_Animator.SetInteger(m_StrafeDirectionName, movementState.GetDirection());
            m_Animator.SetBool(m_IsCrouchingName, movementState.IsCrouching());
            // The strafing parameter is also true during push/pull, even when the snapshot reports
            // no strafing.
            m_Animator.SetBool(m_IsStrafingName, movementState.IsStrafing() || m_PlayerController.IsPushPull);

            m_Animator.SetFloat(m_FallDistance, m_PlayerController.FallDistance);
            m_Animator.SetBool(m_IsFallingName, movementState.IsFalling());
            
            m_Animator.SetFloat(m_PushPull, m_PlayerController.PushPullAnimValue);
            m_Animator.SetFloat(m_StrafeLR, m_PlayerController.StrafeAnimValue);
            m_Animator.SetFloat(m_BlockRotation, m_PlayerController.BlockRotationAnimValue);
            m_Animator.SetBool(m_Movable, m_PlayerController.HasMovable);

            // Aiming only reflects whether a throw is active. The Throw trigger itself is fired
            // separately through SetThrow.
            m_Animator.SetBool(m_Aiming, m_PlayerController.IsThrowActive);
            m_Animator.SetFloat(m_AimDistance, m_PlayerController.ThrowDistance);

            m_Animator.SetFloat(m_SlopeDegree, m_PlayerController.WalkingAngle);
            m_Animator.SetBool(m_Sliding, m_PlayerController.IsSliding);
        }

        /// <summary>
        /// An Animator trigger stays set until a transition consumes it, so a call made between
        /// physics steps is not lost.
        /// </summary>
        public void TriggerPosses()
        {
            m_Animator.SetTrigger(m_HuskPosses);
        }

        public void TriggerFollow()
        {
            m_Animator.SetTrigger(m_HuskFollow);
        }

        public void TriggerStop()
        {
            m_Animator.SetTrigger(m_HuskStop);
        }

        public void TriggerSwap()
        {
            m_Animator.SetTrigger(m_HuskSwap);
        }

        /// <summary>
        /// Fires the Throw trigger once per call. It is named Set but behaves like the Trigger
        /// methods above.
        /// </summary>
        public void SetThrow()
        {
            m_Animator.SetTrigger(m_Throw);
        }
    }
}
