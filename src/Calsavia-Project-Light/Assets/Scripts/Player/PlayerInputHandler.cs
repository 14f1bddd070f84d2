/*
 * Wraps the project's compound input source for the player. Button queries pass straight through
 * to BaseCompoundInputclass, and stick input is turned into camera-relative or local direction
 * vectors. GetCurrentMovementState builds a MovementState from that input plus the
 * PlayerController's air and strafe flags, at most once per frame. LateUpdate clears that cache
 * and remembers the last nonzero movement direction.
 */
using Calsavia.ProjectLight.Input;
using UnityEngine;

namespace Calsavia.ProjectLight.Player
{
    [RequireComponent(typeof(PlayerController))]
    public class PlayerInputHandler : MonoBehaviour
    {
        public Vector3 LastMovementVector { get; private set; }
        public bool IsCrouchActive()
        {
            return m_IsCrouchActive;
        }

        public bool IsInteractActive()
        {
            return m_Input.IsButtonDown(Action.INTERACT);
        }

        public bool WasInteractPressed()
        {
            return m_Input.WasButtonPressed(Action.INTERACT);
        }

        public bool WasActivateThrowPressed()
        {
            return m_Input.WasButtonPressed(Action.ACTIVATE_THROW);
        }

        public bool WasThrowRockPressed()
        {
            // The left mouse button counts as a throw press in addition to the mapped action.
            return m_Input.WasButtonPressed(Action.THROW_ROCK) || UnityEngine.Input.GetMouseButtonDown(0);
        }

        public bool WasHuskPossessPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_POSSESS);
        }

        public bool WasHuskStayPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_STAY);
        }

        public bool WasHuskFollowPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_FOLLOW);
        }

        public bool WasHuskSwapPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_SWAP);
        }

        public bool WasHuskNextPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_NEXT);
        }

        public bool WasHuskPreviousPressed()
        {
            return m_Input.WasButtonPressed(Action.HUSK_PREVIOUS);
        }

        public bool IsSprintActive()
        {
            return m_Input.IsButtonDown(Action.SPRINT);
        }

        [SerializeField]
        [Range(0f, 20f)]
        private float m_FallSpeedTreshold = 5f;

        private MovementState m_CurrentMovementState;
        private bool m_HasUpdatedMovementStateThisFrame;
        private bool m_IsCrouchActive;

        private PlayerController m_PlayerController;

        private BaseCompoundInputclass m_Input;

        private void Awake()
        {
            m_Input = new BaseCompoundInputclass();
            m_PlayerController = GetComponent<PlayerController>();
        }

        /// <summary>
        /// Classifies camera-relative movement against the player's facing: within 45 degrees of
        /// forward gives 4, 135 or more gives 2, and the sides split on the right axis. For
        /// example, movement 60 degrees from forward toward transform.right is 30 degrees from
        /// right, so 1; the mirrored case gives 3.
        /// </summary>
        private int GetDirection()
        {
            Vector3 movement = GetMovementVector();
            Vector3 front = transform.forward;
            Vector3 right = transform.right;
            float angle = Vector3.Angle(movement, front);
            if (angle <= 45f)
            {
                return 4;
            }
            if (angle >= 135f)
            {
                return 2;
            }
            return (Vector3.Angle(movement, right) < 90f) ? 1 : 3;
        }

        /// <summary>
        /// Same buckets as GetDirection, but it uses raw stick input against world forward and
        /// right, so neither camera nor player rotation affects it.
        /// </summary>
        private int GetLocalDirection()
        {
            Vector3 movement = GetLocalMovementVector();
            Vector3 front = Vector3.forward;
            Vector3 right = Vector3.right;
            float angle = Vector3.Angle(movement, front);
            if (angle <= 45f)
            {
                return 4;
            }
            if (angle >= 135f)
            {
                return 2;
            }
            return (Vector3.Angle(movement, right) < 90f) ? 1 : 3;
        }

        /// <summary>
        /// The flag makes repeated calls within one frame share a single computation; LateUpdate
        /// resets it.
        /// </summary>
        public MovementState GetCurrentMovementState()
        {
            if (!m_HasUpdatedMovementStateThisFrame)
            {
                UpdateMovementState();
            }
            return m_CurrentMovementState;
        }

        private void UpdateMovementState()
        {
            Vector2 movementVector = m_Input.MovementVector;
            if (m_PlayerController.IsInAir)
            {
                m_CurrentMovementState = MovementState.FALLING;
            }
            bool isIdle = (movementVector == Vector2.zero);
            // 0 when there is no input, 2 when sprint is held, 1 otherwise.
            int speed = isIdle ? 0 : (IsSprintActive() ? 2 : 1);
            int direction = GetDirection();
            int localDirection = GetLocalDirection();
            bool isCrouching = IsCrouchActive();
            bool isStrafing = m_PlayerController.IsStrafing;
            bool isInAir = m_PlayerController.IsInAir;
            m_CurrentMovementState = new MovementState(speed, direction, localDirection, isCrouching, isStrafing, false, isInAir);
        }

        /// <summary>
        /// Stick y maps along the camera's forward and x along its right. Zeroing y after mixing
        /// flattens a pitched camera onto the ground plane, and normalizing gives length 1, or zero
        /// for no input. Example: input (0, 1) with the camera looking down and ahead gives the
        /// camera forward with its downward part removed, scaled back to length 1.
        /// </summary>
        public Vector3 GetMovementVector()
        {
            Vector3 movementVector = m_Input.MovementVector;
            Vector3 forward = Camera.main.transform.forward;
            Vector3 right = Camera.main.transform.right;
            movementVector = forward * movementVector.y + right * movementVector.x;
            movementVector.y = 0f;
            return movementVector.normalized;
        }

        public Vector3 GetLocalMovementVector()
        {
            // Stick x goes to world x and stick y to world z, normalized, with no camera mapping.
            Vector3 movementVector = Vector3.zero;
            movementVector.x = m_Input.MovementVector.x;
            movementVector.z = m_Input.MovementVector.y;
            return movementVector.normalized;
        }

        private void LateUpdate()
        {
            Vector3 movementVector = GetMovementVector();
            // A zero vector keeps the previous value, so LastMovementVector holds the last
            // direction the player pushed.
            LastMovementVector = (movementVector != Vector3.zero) ? movementVector : LastMovementVector;
            // LateUpdate runs after every Update, so all Update calls in a frame share the state
            // computed by the first query.
            m_HasUpdatedMovementStateThisFrame = false;
        }
    }
}
