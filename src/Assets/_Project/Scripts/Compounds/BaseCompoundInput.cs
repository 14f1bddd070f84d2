/*
 * Merges one or two LightInputClass inputs into one input object. The second input is built only
 * when XInputInputImp.GET_FIRST_CONNECTED() returns zero or more. Button queries and Debug report
 * true when any input does, and MovementVector combines every input's vector. Every input's
 * implementation sends its button and axis events to OnButtonInput and OnAxisInput. These show the
 * cursor for mouse activity and hide it for other activity, through the first keyboard-and-mouse
 * implementation among the inputs and within its ShowCursor policy.
 */
using UnityEngine;
using Calsavia.Input;
using Calsavia.Input.Internal;
using System.Linq;
using Calsavia.Input.Internal.KeyboardAndMouse;
using System;

namespace Calsavia.ProjectLight.Input
{
    public class BaseCompoundInputclass
    {
        /// <summary>
        /// Holds one entry per device source and does not change after construction. Every query
        /// below walks it in order, so the parameterless input is always asked first.
        /// </summary>
        private LightInputClass[] _inputs;

        public BaseCompoundInputclass()
        {
            // A result of -1 or lower gives a maxIndex of 0 or less, so only the parameterless
            // input is created. A result of 0 builds a second input with index 1.
            int maxIndex = Calsavia.Input.Internal.XInput.XInputInputImp.GET_FIRST_CONNECTED() + 1;

            if (maxIndex > 0)
            {
                _inputs = new[] { new LightInputClass(), new LightInputClass(maxIndex) };
            }
            else
            {
                _inputs = new[] { new LightInputClass() };
            }

            foreach (var item in _inputs)
            {
                // Subscribing here makes every event raised in the implementations' LateUpdate
                // reach the cursor handlers below.
                item.InputImp.AddOnAxisInputListener(OnAxisInput);
                item.InputImp.AddOnButtonInputListener(OnButtonInput);
            }
        }

        public bool Debug
        {
            get
            {
                // The getter is true if any input has debugging on, while the setter switches all
                // of them together.
                foreach (var item in _inputs)
                {
                    if (item.Debug)
                    {
                        return true;
                    }
                }

                return false;
            }
            set
            {
                foreach (var item in _inputs)
                {
                    item.Debug = value;
                }
            }
        }

        public Vector2 MovementVector
        {
            get
            {
                return HelperFunctions.SUM(_inputs.Select(x => x.MovementVector));
            }
        }

        private KeyboardAndMouseInputImp getKeyboardInputImp()
        {
            // The as-cast turns non-keyboard implementations into null, so this yields the first
            // keyboard-and-mouse implementation, or null when no input uses one.
            return _inputs.Select(x => x.InputImp as KeyboardAndMouseInputImp).FirstOrDefault(x => x != null);
        }

        public void SetCursorVisibility(ShowCursorState showCursor)
        {
            var keyboardImp = getKeyboardInputImp();
            // Writes only on change. The stored ShowCursor then filters every later
            // IsCursorVisible write.
            if (keyboardImp.ShowCursor != showCursor)
            {
                keyboardImp.ShowCursor = showCursor;
            }
        }

        public bool IsButtonDown(Action ac)
        {
            // Uses any-of semantics: it returns true at the first input that reports the action,
            // so activity on either device counts. The next two methods follow the same rule.
            foreach (var item in _inputs)
            {
                if (item.IsButtonDown(ac))
                {
                    return true;
                }
            }
            return false;
        }

        public bool WasButtonPressed(Action ac)
        {
            foreach (var item in _inputs)
            {
                if (item.WasButtonPressed(ac))
                {
                    return true;
                }
            }
            return false;
        }

        public bool WasButtonReleased(Action ac)
        {
            foreach (var item in _inputs)
            {
                if (item.WasButtonReleased(ac))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnButtonInput(BaseInputImp source, Calsavia.Input.Internal.Type type, int index, ButtonStateChange delta)
        {
            var keyboardImp = getKeyboardInputImp();
            // Mouse buttons occupy indices 0 to 2 of the keyboard implementation, so only a mouse
            // click shows the cursor. A key press or any button from another device hides it, as
            // far as ShowCursor allows.
            keyboardImp.IsCursorVisible = source is KeyboardAndMouseInputImp && index < 3;
        }

        private void OnAxisInput(BaseInputImp source, Calsavia.Input.Internal.Type type, int index, float delta)
        {
            var keyboardImp = getKeyboardInputImp();
            if (source is KeyboardAndMouseInputImp)
            {
                // The physical axes of the keyboard implementation are mouse movement and the
                // wheel, so any of them shows the cursor.
                if (type == Calsavia.Input.Internal.Type.PHYSICAL)
                {
                    keyboardImp.IsCursorVisible = true;
                }
                else if (type == Calsavia.Input.Internal.Type.VIRTUAL)
                {
                    // The index is relative to the virtual range, which is what GetVirtualAxis
                    // expects. The button on the side of the delta decides the outcome: for an
                    // axis whose negative button is 3 (W), a delta of -1 tests 3 < 3, which is
                    // false, and hides the cursor.
                    var axis = keyboardImp.GetVirtualAxis(index);
                    if (delta < 0 && axis.NegativeButtonIndex < 3
                        || delta > 0 && axis.PositiveButtonIndex < 3)
                    {
                        keyboardImp.IsCursorVisible = true;
                    }
                    else
                    {
                        keyboardImp.IsCursorVisible = false;
                    }
                }
            }
            else
            {
                // Activity from any other device hides the cursor.
                keyboardImp.IsCursorVisible = false;
            }
        }
    }

}
