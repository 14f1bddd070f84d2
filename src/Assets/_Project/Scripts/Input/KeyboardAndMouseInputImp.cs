/*
 * Implements the keyboard-and-mouse device on Unity's UnityEngine.Input API. Button indices 0 to 2
 * are the mouse buttons, and indices from 3 up map through INTEGER_TO_KEYCODE_REGISTER to keys,
 * giving 18 physical buttons. There are no virtual buttons, and the physical axes read mouse
 * position and the wheel. GET_INSTANCE reuses the registered instance or creates one under the
 * shared parent, and LateUpdate raises events before saving the mouse position that the next
 * frame's deltas are measured from. IsCursorVisible applies cursor changes filtered by the
 * ShowCursor policy.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Calsavia.Input.Internal.KeyboardAndMouse
{
    public class KeyboardAndMouseInputImp : BaseInputImp
    {
        /// <summary>
        /// The base registry enforces this limit: a second instance makes the constructor throw,
        /// which is why GET_INSTANCE looks up the existing one first.
        /// </summary>
        public static readonly int MAX_INSTANCE_COUNT = 1;
        public static readonly int PHYSICAL_AXIS_COUNT = 3;
        public static readonly int VIRTUAL_BUTTON_COUNT = 0;
        public static readonly int VIRTUAL_AXIS_COUNT = 100;
        /// <summary>
        /// A key's position in this array plus 3 is its button index, since the mouse buttons take
        /// indices 0 to 2.
        /// </summary>
        public static readonly KeyCode[] INTEGER_TO_KEYCODE_REGISTER = new KeyCode[]
            {
                KeyCode.W,
                KeyCode.S,
                KeyCode.A,
                KeyCode.D,
                KeyCode.E,
                KeyCode.Q,
                KeyCode.I,
                KeyCode.C,
                KeyCode.LeftShift,
                KeyCode.LeftControl,
                KeyCode.Escape,
                KeyCode.Return,
                KeyCode.Space,
                KeyCode.Tab,
                KeyCode.Backspace
            };

        public static KeyboardAndMouseInputImp GET_INSTANCE()
        {
            // Returns the registered keyboard instance if there is one. Otherwise AddComponent
            // creates it, and its constructor registers it for later calls.
            var retval = INPUT_INSTANCES.FirstOrDefault(x => x.Type == InputType.KEYBOARD) as KeyboardAndMouseInputImp;
            if (retval == null)
            {
                var gameObject = new GameObject("Keyboard Controller");
                gameObject.transform.SetParent(GET_PARENT().transform);
                retval = gameObject.AddComponent<KeyboardAndMouseInputImp>();
            }

            return retval;
        }

        public static int GET_REGISTER_INDEX_FOR_KEYCODE(KeyCode code)
        {
            for (int i = 0; i < INTEGER_TO_KEYCODE_REGISTER.Length; i++)
            {
                if (INTEGER_TO_KEYCODE_REGISTER[i] == code)
                {
                    // KeyCode.W at position 0 gives 3 and KeyCode.Backspace at position 14 gives
                    // 17. Codes not in the array throw.
                    return i + 3;
                }
            }
            throw new ArgumentException("keycode " + code + " isn't in the register");
        }

        private Vector2 m_OldMousePos;

        private ShowCursorState m_ShowCursor;

        public override int MaxInstanceCount
        {
            get
            {
                return MAX_INSTANCE_COUNT;
            }
        }

        public override int PhysicalButtonCount
        {
            get
            {
                // 15 keys plus 3 mouse buttons gives 18.
                return INTEGER_TO_KEYCODE_REGISTER.Length + 3;
            }
        }

        public override int PhysicalAxisCount
        {
            get
            {
                return PHYSICAL_AXIS_COUNT;
            }
        }

        public override int VirtualButtonCount
        {
            get
            {
                return VIRTUAL_BUTTON_COUNT;
            }
        }

        public override InputType Type
        {
            get
            {
                return InputType.KEYBOARD;
            }
        }

        public bool IsCursorVisible
        {
            get
            {
                return Cursor.visible;
            }
            set
            {
                // NEVER lets only hiding through, ALWAYS lets only showing through, and
                // SHOW_ON_ACTIVITY allows both; any other state ignores the write. The getter
                // reads Unity's current Cursor.visible, not the requested value.
                if ((ShowCursor == ShowCursorState.NEVER && !value)
                    || (ShowCursor == ShowCursorState.ALWAYS && value)
                    || (ShowCursor == ShowCursorState.SHOW_ON_ACTIVITY))
                {
                    Cursor.visible = value;
                }
            }
        }

        public ShowCursorState ShowCursor
        {
            get
            {
                return m_ShowCursor;
            }
            set
            {
                m_ShowCursor = value;
            }
        }

        protected override bool GetIsPhysicalButtonDown(int buttonIndex)
        {
            // Indices 0 to 2 go straight to Unity's mouse buttons (0 left, 1 right, 2 middle).
            // Higher indices subtract 3 to reach the key array.
            if (buttonIndex < 3)
            {
                return UnityEngine.Input.GetMouseButton(buttonIndex);
            }
            else
            {
                return UnityEngine.Input.GetKey(INTEGER_TO_KEYCODE_REGISTER[buttonIndex - 3]);
            }
        }

        protected override float GetPhysicalAxisCurrentState(int axisIndex)
        {
            // Horizontal and vertical report the absolute mouse position in pixels. The wheel and
            // any other value report 0 here, so the wheel shows up only as a delta.
            switch ((PhysicalAxis)axisIndex)
            {
                case PhysicalAxis.MOUSE_HORIZONTAL:
                    return UnityEngine.Input.mousePosition.x;

                case PhysicalAxis.MOUSE_VERTICAL:
                    return UnityEngine.Input.mousePosition.y;

                default:
                    return 0;
            }
        }

        protected override bool GetIsVirtualButtonDown(int buttonIndex)
        {
            return false;
        }

        protected override ButtonStateChange GetPhysicalButtonDelta(int buttonIndex)
        {
            if (buttonIndex < 3)
            {
                // Up is checked before Down, so a click that starts and ends in the same frame
                // reports RELEASED. Keys below follow the same order.
                if (UnityEngine.Input.GetMouseButtonUp(buttonIndex))
                {
                    return ButtonStateChange.RELEASED;
                }
                else if (UnityEngine.Input.GetMouseButtonDown(buttonIndex))
                {
                    return ButtonStateChange.PRESSED;
                }
                else
                {
                    return ButtonStateChange.NO_CHANGE;
                }
            }
            else
            {
                KeyCode key = INTEGER_TO_KEYCODE_REGISTER[buttonIndex - 3];
                if (UnityEngine.Input.GetKeyUp(key))
                {
                    return ButtonStateChange.RELEASED;
                }
                else if (UnityEngine.Input.GetKeyDown(key))
                {
                    return ButtonStateChange.PRESSED;
                }
                else
                {
                    return ButtonStateChange.NO_CHANGE;
                }
            }
        }

        protected override float GetPhysicalAxisDelta(int axisIndex)
        {
            switch ((PhysicalAxis)axisIndex)
            {
                case PhysicalAxis.MOUSE_HORIZONTAL:
                    // Measured against the position saved in the previous LateUpdate, so this is
                    // the movement over one frame in pixels.
                    return UnityEngine.Input.mousePosition.x - m_OldMousePos.x;

                case PhysicalAxis.MOUSE_VERTICAL:
                    return UnityEngine.Input.mousePosition.y - m_OldMousePos.y;

                case PhysicalAxis.MOUSE_WHEEL:
                    // Unity's scroll delta is already per frame, so no stored value is needed.
                    return UnityEngine.Input.mouseScrollDelta.y;

                default:
                    break;
            }

            return 0;
        }

        protected override ButtonStateChange GetVirtualButtonDelta(int buttonIndex)
        {
            return ButtonStateChange.NO_CHANGE;
        }

        protected override void LateUpdate()
        {
            // Calls base first, so events are raised while m_OldMousePos still holds last frame's
            // position; only then is it updated for the next frame.
            base.LateUpdate();
            m_OldMousePos = UnityEngine.Input.mousePosition;
        }

    }
}
