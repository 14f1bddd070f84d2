// Stand-in for Unity's Input and Cursor (plain: a keyboard and mouse whose state the host sets); see README.md.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Before = new HashSet<KeyCode>();

        // Edges compare the state the host set with the state at the end of the previous frame.
        static Input()
        {
            Engine.AfterFrame += () =>
            {
                s_Before.Clear();
                s_Before.UnionWith(s_Down);
                mouseScrollDelta = Vector2.zero;
            };
        }

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key) && !s_Before.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !s_Down.Contains(key) && s_Before.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // Host side: set before a frame; the mouse scroll lasts one frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                s_Down.Add(key);
            }
            else
            {
                s_Down.Remove(key);
            }
        }

        public static void SetMousePosition(Vector3 position) { mousePosition = position; }
    }

    public static class Cursor
    {
        private static bool s_Visible = true;

        // With no screen to show it, each change is logged.
        public static bool visible
        {
            get { return s_Visible; }
            set
            {
                if (value != s_Visible)
                {
                    Debug.Log(value ? "Cursor shown" : "Cursor hidden");
                }
                s_Visible = value;
            }
        }
    }
}
