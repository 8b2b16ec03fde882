// Stand-in for UnityEngine.Input, KeyCode and Touch (see README): state set by the start and tests.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        // A press or release counts as "this frame" in the first frame that asks after it was set.
        class KeyState { public bool held; public int downFrame = int.MinValue, upFrame = int.MinValue; public bool downPending, upPending; }

        static readonly Dictionary<KeyCode, KeyState> s_Keys = new Dictionary<KeyCode, KeyState>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Touch[] s_Touches = new Touch[0];

        static Input() { EngineLoop.onReset += Clear; }

        static void Clear()
        {
            s_Keys.Clear();
            s_Axes.Clear();
            s_Touches = new Touch[0];
            mousePosition = Vector3.zero;
        }

        static KeyState State(KeyCode key)
        {
            if (!s_Keys.TryGetValue(key, out KeyState s)) s_Keys[key] = s = new KeyState();
            int f = Time.frameCount;
            if (s.downPending) { s.downPending = false; s.downFrame = f; }
            if (s.upPending) { s.upPending = false; s.upFrame = f; }
            return s;
        }

        public static void SetKey(KeyCode key, bool down)
        {
            KeyState s = State(key);
            if (down == s.held) return;
            s.held = down;
            if (down) s.downPending = true; else s.upPending = true;
        }

        public static bool GetKey(KeyCode key) => State(key).held;
        public static bool GetKeyDown(KeyCode key) => State(key).downFrame == Time.frameCount;

        /// <summary>
        /// Settable here and reset to zero by Clear, unlike Unity's Input.mousePosition, which is
        /// read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
    }
}
