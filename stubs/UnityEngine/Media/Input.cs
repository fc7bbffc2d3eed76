// Stand-in for Unity's Input (UnityEngine engine stand-in): the mouse as fed by the host through EngineLoop; no touch screen.
using System;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly bool[] MouseButtons = new bool[3];

        public static Vector3 mousePosition { get; internal set; }

        public static bool anyKey => MouseButtons[0] || MouseButtons[1] || MouseButtons[2];

        public static int touchCount => 0;

        public static Touch[] touches => Array.Empty<Touch>();

        public static Touch GetTouch(int index) => throw new ArgumentOutOfRangeException(nameof(index));

        public static bool GetMouseButton(int button) => MouseButtons[button];

        internal static void SetMouseButton(int button, bool down) => MouseButtons[button] = down;

        internal static void Reset()
        {
            mousePosition = Vector3.zero;
            Array.Clear(MouseButtons);
        }
    }
}
