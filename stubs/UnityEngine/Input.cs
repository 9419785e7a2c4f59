// Stand-in for the Unity engine's legacy Input: keys, mouse position and buttons that the host sets for a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        /// <summary>
        /// This is always 0 in this stub, so touch input never occurs. Unity reports the current
        /// number of touches on touch devices.
        /// </summary>
        public static int touchCount => 0;
        public static bool anyKey => _held.Count > 0;
        public static bool anyKeyDown => _down.Count > 0;

        public static bool GetKey(KeyCode key) => _held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
        public static bool GetMouseButton(int button) => _held.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => _down.Contains(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => _up.Contains(KeyCode.Mouse0 + button);

        /// <summary>The host presses a key (or mouse button) from the next frame on.</summary>
        internal static void Press(KeyCode key)
        {
            if (_held.Add(key)) _down.Add(key);
        }

        internal static void Release(KeyCode key)
        {
            if (_held.Remove(key)) _up.Add(key);
        }

        internal static void EndFrame()
        {
            _down.Clear();
            _up.Clear();
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            _held.Clear();
            EndFrame();
        }
    }
}
