// Stand-in for Unity's Input (engine not available here): key and button state as the host holds and releases
// keys; "Down"/"Up" last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds key state that the host sets, where NewFrame turns the held set into Down and Up sets
    /// that last one frame. KeyCode carries only some of Unity's members, with no JoystickButton4
    /// or JoystickButton5 between 3 and 6.
    /// </summary>
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton6 = 336, JoystickButton7
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> previous = new HashSet<KeyCode>();
        /// <summary>Virtual buttons of the input manager, by name, and the keys they read.</summary>
        static readonly Dictionary<string, KeyCode[]> buttons = new Dictionary<string, KeyCode[]>
        {
            { "Jump", new[] { KeyCode.Space } }, { "Submit", new[] { KeyCode.Return } },
            { "Cancel", new[] { KeyCode.Escape } }, { "Reset", new[] { KeyCode.R } },
        };

        /// <summary>Called by the host at the start of each frame: keys pressed or released since the last frame.</summary>
        internal static void NewFrame()
        {
            down.Clear(); up.Clear();
            foreach (KeyCode k in held) if (!previous.Contains(k)) down.Add(k);
            foreach (KeyCode k in previous) if (!held.Contains(k)) up.Add(k);
            previous.Clear(); previous.UnionWith(held);
        }
        internal static void Reset() { held.Clear(); down.Clear(); up.Clear(); previous.Clear(); }

        public static bool anyKey { get { return held.Count > 0; } }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetKey(string name) { return GetKey(KeyFromName(name)); }
        public static bool GetKeyDown(string name) { return GetKeyDown(KeyFromName(name)); }
        public static bool GetKeyUp(string name) { return GetKeyUp(KeyFromName(name)); }
        /// <summary>
        /// A button name missing from the table gives false here, where Unity throws an
        /// ArgumentException.
        /// </summary>
        public static bool GetButton(string name) { KeyCode[] keys; return buttons.TryGetValue(name, out keys) && keys.Length > 0 && System.Array.Exists(keys, GetKey); }
        public static bool GetButtonDown(string name) { KeyCode[] keys; return buttons.TryGetValue(name, out keys) && System.Array.Exists(keys, GetKeyDown); }

        /// <summary>Unity's key names: "left", "right", "up", "down", "space", "a".., "0"..; a name it does not know is an error.</summary>
        internal static KeyCode KeyFromName(string name)
        {
            // Knows fewer names than Unity, so "left shift" or "f1" throws here but not in Unity.
            switch (name)
            {
                case "left": return KeyCode.LeftArrow;
                case "right": return KeyCode.RightArrow;
                case "up": return KeyCode.UpArrow;
                case "down": return KeyCode.DownArrow;
                case "space": return KeyCode.Space;
                case "escape": return KeyCode.Escape;
                case "return": return KeyCode.Return;
                case "left alt": return KeyCode.LeftAlt;
            }
            if (name.Length == 1 && char.IsLetter(name[0])) return (KeyCode)char.ToLower(name[0]);
            if (name.Length == 1 && char.IsDigit(name[0])) return (KeyCode)name[0];
            throw new System.ArgumentException("Input Key named: " + name + " is unknown");
        }
    }
}
