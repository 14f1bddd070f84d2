// The game's actions and movement read from the keyboard and mouse or from one pad.
using System.Linq;
using Calsavia.Input;
using Calsavia.Input.Internal;
using Calsavia.Input.Internal.KeyboardAndMouse;
using Calsavia.Input.Internal.XInput;
using UnityEngine;
using XInputDevice;

namespace Calsavia.ProjectLight.Input
{
    /// <summary>
    /// Reads the game's Actions and a movement vector from one device: the keyboard constructor
    /// maps keys and builds WASD virtual axes, the pad constructor maps pad buttons and the left
    /// stick. Each Action is looked up by its enum value in m_Buttons.
    /// </summary>
    public class LightInputClass : BaseInputClass
    {
        // One key and one pad button per Action, in the Action's order.
        private static readonly KeyCode[] ACTION_KEYS = new KeyCode[]
            {
                KeyCode.Escape, KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Return, KeyCode.Backspace,
                KeyCode.E, KeyCode.Q, KeyCode.Space, KeyCode.E, KeyCode.E, KeyCode.E,
                KeyCode.C, KeyCode.Tab, KeyCode.LeftControl, KeyCode.LeftShift
            };
        /// <summary>
        /// Indexed by (int)Action like the key array, so both must keep the enum's order and its 17
        /// entries. Several actions share E on the keyboard or X on the pad, so one press reports
        /// all of them.
        /// </summary>
        private static readonly PadButton[] ACTION_PAD_BUTTONS = new PadButton[]
            {
                PadButton.Start, PadButton.DPadUp, PadButton.DPadDown, PadButton.DPadLeft, PadButton.DPadRight, PadButton.A, PadButton.B,
                PadButton.X, PadButton.Y, PadButton.A, PadButton.X, PadButton.X, PadButton.X,
                PadButton.B, PadButton.RightShoulder, PadButton.LeftShoulder, PadButton.LeftStick
            };

        /// <summary>
        /// The register index of each Action's key or button on the chosen device, indexed by
        /// (int)Action.
        /// </summary>
        private int[] m_Buttons;
        private int m_HorizontalAxis;
        private int m_VerticalAxis;

        /// <summary>
        /// One horizontal and one vertical axis.
        /// </summary>
        public override int RequiredAxises { get { return 2; } }

        /// <summary>
        /// One button per Action, 17 in all.
        /// </summary>
        public override int RequiredButtons { get { return ACTION_KEYS.Length; } }

        public override BaseInputImp InputImp { get; protected set; }

        public LightInputClass() : base(InputType.KEYBOARD)
        {
            // Keys are turned into register indexes once here, so each query is an array read.
            m_Buttons = ACTION_KEYS.Select(KeyboardAndMouseInputImp.GET_REGISTER_INDEX_FOR_KEYCODE).ToArray();
            // GetKeyAxis uses InputImp, so the base constructor must have set it before these
            // calls. The negative key comes first: A/D for horizontal and S/W for vertical.
            m_HorizontalAxis = GetKeyAxis(KeyCode.A, KeyCode.D);
            m_VerticalAxis = GetKeyAxis(KeyCode.S, KeyCode.W);
        }

        // A pad by player number: the first connected pad's index + 1, as BaseCompoundInputclass passes it.
        public LightInputClass(int player) : base(player - 1)
        {
            // GET_REGISTER_INDEX_FOR_BUTTON throws ArgumentException for any button missing from
            // XInputInputImp's register.
            m_Buttons = ACTION_PAD_BUTTONS.Select(XInputInputImp.GET_REGISTER_INDEX_FOR_BUTTON).ToArray();
            // Physical axes 0 and 1 of XInputInputImp are the left stick's x and y.
            m_HorizontalAxis = 0;
            m_VerticalAxis = 1;
        }

        // The keyboard's virtual axis for these keys, added once to the shared keyboard input.
        private int GetKeyAxis(KeyCode negative, KeyCode positive)
        {
            // Reuses an equal virtual axis if the keyboard input already has one, so several
            // keyboard instances share it. Virtual axis i is addressed after all physical axes:
            // with 3 physical axes and none virtual, A/D becomes index 3 and S/W index 4.
            var axis = new VirtualAxis(KeyboardAndMouseInputImp.GET_REGISTER_INDEX_FOR_KEYCODE(negative),
                KeyboardAndMouseInputImp.GET_REGISTER_INDEX_FOR_KEYCODE(positive));
            int i = 0;
            while (i < InputImp.VirtualAxisCount && !InputImp.GetVirtualAxis(i).Equals(axis))
            {
                i++;
            }
            // i equals the count only when no match was found, and then the new axis lands at
            // exactly index i.
            if (i == InputImp.VirtualAxisCount)
            {
                InputImp.AddVirtualAxis(axis);
            }
            return InputImp.PhysicalAxisCount + i;
        }

        public Vector2 MovementVector
        {
            get
            {
                // Disabled input reads as no movement rather than the device's state.
                if (!EnableInput)
                {
                    return Vector2.zero;
                }
                // The two axes are combined as read, with no normalizing here.
                return new Vector2(InputImp.GetAxisCurrentState(m_HorizontalAxis), InputImp.GetAxisCurrentState(m_VerticalAxis));
            }
        }

        public bool IsButtonDown(Action action)
        {
            // The && skips the device query entirely while input is disabled.
            return EnableInput && InputImp.GetIsButtonDown(m_Buttons[(int)action]);
        }

        public bool WasButtonPressed(Action action)
        {
            // Reports PRESSED only on the frame the state changed, not while held.
            return EnableInput && InputImp.GetButtonDelta(m_Buttons[(int)action]) == ButtonStateChange.PRESSED;
        }

        public bool WasButtonReleased(Action action)
        {
            return EnableInput && InputImp.GetButtonDelta(m_Buttons[(int)action]) == ButtonStateChange.RELEASED;
        }
    }
}
