// Stand-in for the Unity engine's Input: the host (runner or test) sets what is held, where the
// mouse is and the touches before a frame; "down" and "up" are the changes since the last frame.
// The first touch is mirrored to the mouse's position; live touches hold one mouse button, as the
// engine's touch-to-mouse simulation does: one touch the left, two the right, three the middle.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { A, C, L, S, U, V, Y, Z, Delete, Escape, UpArrow, DownArrow, LeftArrow, RightArrow, LeftShift, LeftControl }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static readonly bool[] HeldMouse = new bool[3];
        static readonly bool[] lastMouse = new bool[3];
        public static float ScrollWheel;
        public static readonly List<Touch> Touches = new List<Touch>();

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; }
        public static int touchCount => Touches.Count;
        public static Touch GetTouch(int index) => Touches[index];

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
        public static bool GetMouseButton(int button) => HeldMouse[button];
        public static bool GetMouseButtonDown(int button) => HeldMouse[button] && !lastMouse[button];
        public static bool GetMouseButtonUp(int button) => !HeldMouse[button] && lastMouse[button];
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? ScrollWheel : 0;

        /// <summary>As the engine does by default, the first touch moves the mouse, and the live
        /// touches hold one button until they end: one the left (0), two the right (1), three the
        /// middle (2).</summary>
        internal static void BeginFrame()
        {
            if (Touches.Count == 0) return;
            mousePosition = Touches[0].position;
            int live = Touches.FindAll(t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled).Count;
            HeldMouse[0] = live == 1;
            HeldMouse[1] = live == 2;
            HeldMouse[2] = live == 3;
        }

        /// <summary>Touches that ended this frame are gone in the next.</summary>
        internal static void EndFrame()
        {
            HeldMouse.CopyTo(lastMouse, 0);
            ScrollWheel = 0;
            Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
        }

        internal static void Reset()
        {
            HeldKeys.Clear(); Touches.Clear(); ScrollWheel = 0;
            for (int i = 0; i < 3; i++) HeldMouse[i] = lastMouse[i] = false;
        }
    }
}
