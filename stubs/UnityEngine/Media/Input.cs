// Stand-in for Unity's Input (UnityEngine engine stand-in): mouse and touches as fed by the host through EngineLoop.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly bool[] MouseButtons = new bool[3];
        private static readonly List<Touch> Touches = new List<Touch>();

        public static Vector3 mousePosition { get; internal set; }

        public static bool anyKey => MouseButtons[0] || MouseButtons[1] || MouseButtons[2];

        public static int touchCount => Touches.Count;

        public static Touch[] touches => Touches.ToArray();

        public static Touch GetTouch(int index) => Touches[index];

        public static bool GetMouseButton(int button) => MouseButtons[button];

        internal static void SetMouseButton(int button, bool down) => MouseButtons[button] = down;

        internal static void SetTouches(Touch[] touches)
        {
            Touches.Clear();
            Touches.AddRange(touches);
        }

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            System.Array.Clear(MouseButtons);
            Touches.Clear();
        }
    }
}
