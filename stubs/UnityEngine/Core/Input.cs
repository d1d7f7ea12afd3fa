// Stand-in for UnityEngine's Input and KeyCode (engine not present): the keyboard that EngineHost presses, latched once per frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Host calls to Press, Release and Type change live state, and Latch at each frame start
    /// copies it into the frame sets and text that GetKey, GetKeyDown and inputString read, so a
    /// key pressed and released between two latches still reads as held and down for that one
    /// frame.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();          // host's keyboard now
        static readonly HashSet<KeyCode> s_pressedSince = new HashSet<KeyCode>();  // pressed since the last latch
        static HashSet<KeyCode> s_frameHeld = new HashSet<KeyCode>();
        static HashSet<KeyCode> s_frameDown = new HashSet<KeyCode>();
        static string s_pendingText = "";

        public static bool GetKey(KeyCode key) { return s_frameHeld.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_frameDown.Contains(key); }
        public static string inputString { get; private set; } = "";

        internal static void Press(KeyCode key)
        {
            if (s_held.Add(key))
            {
                s_pressedSince.Add(key);
            }
        }

        internal static void Release(KeyCode key)
        {
            s_held.Remove(key);
        }

        internal static void Type(string text)
        {
            s_pendingText += text;
        }

        /// <summary>Start of frame: a key pressed and released between two frames still counts as down for one frame.</summary>
        internal static void Latch()
        {
            HashSet<KeyCode> held = new HashSet<KeyCode>(s_held);
            held.UnionWith(s_pressedSince);
            HashSet<KeyCode> down = new HashSet<KeyCode>(s_pressedSince);
            s_frameHeld = held;
            s_frameDown = down;
            s_pressedSince.Clear();
            inputString = s_pendingText;
            s_pendingText = "";
        }

        internal static void Clear()
        {
            s_held.Clear();
            s_pressedSince.Clear();
            s_frameHeld = new HashSet<KeyCode>();
            s_frameDown = new HashSet<KeyCode>();
            s_pendingText = "";
            inputString = "";
        }
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Equals = 61,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325
    }
}
