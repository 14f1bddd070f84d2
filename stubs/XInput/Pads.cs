// Stand-in for the XInput pad device (plain: the host sets each pad's state); see README.md.
using System;
using UnityEngine;

namespace XInputDevice
{
    [Flags]
    public enum PadButton
    {
        None = 0,
        A = 1,
        B = 2,
        X = 4,
        Y = 8,
        LeftShoulder = 16,
        RightShoulder = 32,
        Back = 64,
        Start = 128,
        LeftStick = 256,
        RightStick = 512,
        DPadUp = 1024,
        DPadDown = 2048,
        DPadLeft = 4096,
        DPadRight = 8192
    }

    // Per pad index 0..3; none connected until the host says so.
    public static class Pads
    {
        public const int COUNT = 4;
        public static readonly bool[] Connected = new bool[COUNT];
        public static readonly PadButton[] Buttons = new PadButton[COUNT];
        public static readonly Vector2[] LeftStick = new Vector2[COUNT];
        public static readonly Vector2[] RightStick = new Vector2[COUNT];
        public static readonly float[] LeftTrigger = new float[COUNT];
        public static readonly float[] RightTrigger = new float[COUNT];
    }
}
