// Input from one XInput pad, read each frame from the pad device.
using System;
using System.Linq;
using UnityEngine;
using XInputDevice;

namespace Calsavia.Input.Internal.XInput
{
    /// <summary>
    /// Input from one pad slot. Every query first calls Poll, which copies the pad's state once per
    /// frame and keeps the previous copy, so deltas compare the two snapshots. Buttons are
    /// addressed by their position in INTEGER_TO_BUTTON_REGISTER.
    /// </summary>
    public class XInputInputImp : BaseInputImp
    {
        /// <summary>
        /// At most one instance per pad slot that Pads reports.
        /// </summary>
        public static readonly int MAX_INSTANCE_COUNT = Pads.COUNT;
        public static readonly int PHYSICAL_AXIS_COUNT = 6;     // left x, left y, right x, right y, left trigger, right trigger
        /// <summary>
        /// There are no virtual buttons, so the virtual button queries return fixed values.
        /// </summary>
        public static readonly int VIRTUAL_BUTTON_COUNT = 0;
        /// <summary>
        /// A button's position here is its register index everywhere else, and LightInputClass
        /// stores these indexes. Reordering the list changes which button each stored index reads.
        /// </summary>
        public static readonly PadButton[] INTEGER_TO_BUTTON_REGISTER = new PadButton[]
            {
                PadButton.A,
                PadButton.B,
                PadButton.X,
                PadButton.Y,
                PadButton.LeftShoulder,
                PadButton.RightShoulder,
                PadButton.Back,
                PadButton.Start,
                PadButton.LeftStick,
                PadButton.RightStick,
                PadButton.DPadUp,
                PadButton.DPadDown,
                PadButton.DPadLeft,
                PadButton.DPadRight
            };

        public static XInputInputImp GET_INSTANCE(int index)
        {
            // Returns an existing instance already in INPUT_INSTANCES with this pad index, else
            // creates one under GET_PARENT's object.
            var retval = INPUT_INSTANCES.OfType<XInputInputImp>().FirstOrDefault(x => x.m_Index == index);
            if (retval == null)
            {
                var gameObject = new GameObject("XInput Controller " + index);
                gameObject.transform.SetParent(GET_PARENT().transform);
                retval = gameObject.AddComponent<XInputInputImp>();
                // Set after AddComponent, so anything the component runs during Awake still sees
                // index 0.
                retval.m_Index = index;
            }

            return retval;
        }

        public static int GET_FIRST_CONNECTED()
        {
            // Scans slots in order and returns the lowest connected one, or -1 when no pad is
            // connected.
            for (int i = 0; i < Pads.COUNT; i++)
            {
                if (Pads.Connected[i])
                {
                    return i;
                }
            }
            return -1;
        }

        public static int GET_REGISTER_INDEX_FOR_BUTTON(PadButton button)
        {
            // Any value not listed, such as None or a combination of buttons, gives -1 and throws.
            int index = Array.IndexOf(INTEGER_TO_BUTTON_REGISTER, button);
            if (index < 0)
            {
                throw new ArgumentException("button " + button + " isn't in the register");
            }
            return index;
        }

        private int m_Index;
        /// <summary>
        /// -1 can never equal Time.frameCount, so the first query always polls.
        /// </summary>
        private int m_Frame = -1;
        /// <summary>
        /// Flags value holding every button down at the last poll.
        /// </summary>
        private PadButton m_Buttons;
        private PadButton m_OldButtons;
        private float[] m_Axes = new float[PHYSICAL_AXIS_COUNT];
        private float[] m_OldAxes = new float[PHYSICAL_AXIS_COUNT];

        public override int MaxInstanceCount { get { return MAX_INSTANCE_COUNT; } }

        public override int PhysicalButtonCount { get { return INTEGER_TO_BUTTON_REGISTER.Length; } }

        public override int PhysicalAxisCount { get { return PHYSICAL_AXIS_COUNT; } }

        public override int VirtualButtonCount { get { return VIRTUAL_BUTTON_COUNT; } }

        public override InputType Type { get { return InputType.XINPUT; } }

        // Takes the pad's state once a frame, keeping the last frame's for the deltas.
        private void Poll()
        {
            // Polls at most once per frame, so all queries in a frame see one snapshot. The old
            // state is from the last frame that polled, so after frames without queries a delta
            // spans those frames.
            if (m_Frame == Time.frameCount)
            {
                return;
            }
            m_Frame = Time.frameCount;
            // The current values become the old ones before the pad is read again.
            m_OldButtons = m_Buttons;
            Array.Copy(m_Axes, m_OldAxes, m_Axes.Length);

            // An out-of-range index or an unplugged pad reads as no buttons and zero axes. Buttons
            // held at the moment of disconnecting therefore report RELEASED on the next poll.
            bool connected = m_Index >= 0 && m_Index < Pads.COUNT && Pads.Connected[m_Index];
            m_Buttons = connected ? Pads.Buttons[m_Index] : PadButton.None;
            Vector2 left = connected ? Pads.LeftStick[m_Index] : Vector2.zero;
            Vector2 right = connected ? Pads.RightStick[m_Index] : Vector2.zero;
            m_Axes[0] = left.x;
            m_Axes[1] = left.y;
            m_Axes[2] = right.x;
            m_Axes[3] = right.y;
            m_Axes[4] = connected ? Pads.LeftTrigger[m_Index] : 0f;
            m_Axes[5] = connected ? Pads.RightTrigger[m_Index] : 0f;
        }

        private bool IsDown(PadButton buttons, int buttonIndex)
        {
            // Tests the register entry's bit in the flags value.
            return (buttons & INTEGER_TO_BUTTON_REGISTER[buttonIndex]) != 0;
        }

        protected override bool GetIsPhysicalButtonDown(int buttonIndex)
        {
            Poll();
            return IsDown(m_Buttons, buttonIndex);
        }

        protected override float GetPhysicalAxisCurrentState(int axisIndex)
        {
            Poll();
            return m_Axes[axisIndex];
        }

        protected override ButtonStateChange GetPhysicalButtonDelta(int buttonIndex)
        {
            Poll();
            bool down = IsDown(m_Buttons, buttonIndex);
            // For example, A down in both snapshots gives NO_CHANGE; up in the old one and down
            // now gives PRESSED.
            if (down == IsDown(m_OldButtons, buttonIndex))
            {
                return ButtonStateChange.NO_CHANGE;
            }
            return down ? ButtonStateChange.PRESSED : ButtonStateChange.RELEASED;
        }

        protected override float GetPhysicalAxisDelta(int axisIndex)
        {
            Poll();
            // For example, a left stick x of 0.2 last poll and 0.5 now gives 0.3.
            return m_Axes[axisIndex] - m_OldAxes[axisIndex];
        }

        protected override bool GetIsVirtualButtonDown(int buttonIndex)
        {
            // This device has no virtual buttons to be down.
            return false;
        }

        protected override ButtonStateChange GetVirtualButtonDelta(int buttonIndex)
        {
            return ButtonStateChange.NO_CHANGE;
        }
    }
}
