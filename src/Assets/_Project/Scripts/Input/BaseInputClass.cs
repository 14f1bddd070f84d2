/*
 * Base for input wrappers that bind to one BaseInputImp, which is either the keyboard-and-mouse
 * singleton or an XInput instance chosen by type or by explicit index. It exposes a nesting enable
 * switch and a Debug flag that is forwarded to that implementation.
 */
using Calsavia.Input.Internal;
using Calsavia.Input.Internal.KeyboardAndMouse;
using Calsavia.Input.Internal.XInput;
using UnityEngine;

namespace Calsavia.Input
{
    public abstract class BaseInputClass
    {
        public abstract int RequiredAxises { get; }

        public abstract int RequiredButtons { get; }

        public abstract BaseInputImp InputImp { get; protected set; }

        protected BaseInputClass(InputType type)
        {
            switch (type)
            {
                case InputType.KEYBOARD:
                    InputImp = KeyboardAndMouseInputImp.GET_INSTANCE();
                    break;
                case InputType.XINPUT:
                    InputImp = XInputInputImp.GET_INSTANCE(XInputInputImp.GET_FIRST_CONNECTED());
                    break;
                // Any other InputType leaves InputImp unassigned here.
                default:
                    break;
            }
        }

        protected BaseInputClass(int index)
        {
            InputImp = XInputInputImp.GET_INSTANCE(index);
        }

        /// <summary>
        /// Counts outstanding disable requests, and input counts as enabled only at zero.
        /// </summary>
        private int m_EnableInput;

        public bool EnableInput
        {
            get { return m_EnableInput == 0; }
            set
            {
                if (!value)
                {
                    m_EnableInput++;
                }
                else
                {
                    // Enabling never drops the count below zero. For example, false, false, true
                    // leaves 1 and input stays disabled; one more true brings it to 0.
                    m_EnableInput = Mathf.Max(0, m_EnableInput - 1);
                }
            }
        }

        public bool Debug
        {
            get
            {
                return InputImp.Debug;
            }
            set
            {
                InputImp.Debug = value;
            }
        }
    }
}
