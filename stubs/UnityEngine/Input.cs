// Plain stand-in for Unity's Input and KeyCode. There is no keyboard: the players press and release keys with
// the stand-in's own Input.PressKey and Input.ReleaseKey, which take effect from the next frame on.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        LeftBracket = 91,
        RightBracket = 93,
        A = 97,
        B = 98,
        C = 99,
        E = 101,
        I = 105,
        K = 107,
        R = 114,
        S = 115,
        V = 118,
        X = 120,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323
    }

    public static class Input
    {
        private static readonly List<(KeyCode key, bool down)> queued = new List<(KeyCode, bool)>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), pressedNow = new HashSet<KeyCode>(), releasedNow = new HashSet<KeyCode>();

        /// <summary>Where the pointer is, in screen pixels; the players set it.</summary>
        public static Vector3 mousePosition { get; set; }

        /// <summary>Stand-in only: the key goes down at the start of the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            queued.Add((key, true));
        }

        /// <summary>Stand-in only: the key comes up at the start of the next frame.</summary>
        public static void ReleaseKey(KeyCode key)
        {
            queued.Add((key, false));
        }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return pressedNow.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }

        /// <summary>Applies the queued presses and releases at the start of a frame; a key changes at most once a frame,
        /// so a press and release queued together span two frames.</summary>
        internal static void BeginFrame()
        {
            pressedNow.Clear();
            releasedNow.Clear();
            for (int i = 0; i < queued.Count; i++)
            {
                var (key, down) = queued[i];
                if (pressedNow.Contains(key) || releasedNow.Contains(key))
                    continue;
                queued.RemoveAt(i--);
                if (down && held.Add(key))
                    pressedNow.Add(key);
                else if (!down && held.Remove(key))
                    releasedNow.Add(key);
            }
        }

        internal static void Reset()
        {
            queued.Clear();
            held.Clear();
            pressedNow.Clear();
            releasedNow.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
