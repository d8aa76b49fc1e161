// Stand-in for UnityEngine.Input and UnityEngine.KeyCode (Unity engine): keys and pointer read from the host's input state.
using System;

namespace UnityEngine
{
    // Unity's names and numeric values.
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Semicolon = 59, LeftBracket = 91, Backslash = 92, RightBracket = 93,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }

    public static class Input
    {
        static readonly KeyCode[] allKeys = (KeyCode[])Enum.GetValues(typeof(KeyCode));

        public static bool GetKey(KeyCode key) => Host.KeyHeld(key);
        public static bool GetKeyDown(KeyCode key) => Host.KeyDown(key);
        public static bool GetMouseButtonDown(int button) => Host.KeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => Host.KeyUp(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => Host.PointerPosition;
        /// <summary>
        /// Always zero here, while Unity reports the scroll wheel.
        /// </summary>
        public static Vector2 mouseScrollDelta => Vector2.zero;
        public static bool anyKey => Array.Exists(allKeys, k => k != KeyCode.None && Host.KeyHeld(k));
        public static bool anyKeyDown => Array.Exists(allKeys, k => k != KeyCode.None && Host.KeyDown(k));

        // The default Input Manager axes: a/d and the arrows for Horizontal, s/w and the arrows for Vertical.
        public static float GetAxisRaw(string axisName)
        {
            switch (axisName)
            {
                case "Horizontal": return Axis(KeyCode.A, KeyCode.LeftArrow, KeyCode.D, KeyCode.RightArrow);
                case "Vertical": return Axis(KeyCode.S, KeyCode.DownArrow, KeyCode.W, KeyCode.UpArrow);
                default: return 0f;
            }
        }
        /// <summary>
        /// Returns the raw -1, 0 or 1, while Unity's GetAxis smooths keyboard axes by sensitivity
        /// and gravity, so its values ramp between them.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);

        static float Axis(KeyCode neg, KeyCode neg2, KeyCode pos, KeyCode pos2) =>
            (Host.KeyHeld(pos) || Host.KeyHeld(pos2) ? 1f : 0f) - (Host.KeyHeld(neg) || Host.KeyHeld(neg2) ? 1f : 0f);
    }
}
