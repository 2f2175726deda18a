// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keys, mouse, axes, touches and typed text as the host sets them (Engine.SetKey, SetMouseButton,
    /// SetMousePosition, SetAxis, SetTouches, SetInputString); "down" and "up" compare with the state at the end
    /// of the frame before, and the typed text is the frame's only.
    /// </summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_keysBefore = new HashSet<KeyCode>();
        static readonly bool[] s_buttons = new bool[3];
        static readonly bool[] s_buttonsBefore = new bool[3];
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        static Touch[] s_touches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }

        /// <summary>The characters typed in this frame ('\b' a backspace, '\n' the return key).</summary>
        public static string inputString { get; internal set; } = string.Empty;

        public static bool GetKey(KeyCode key)
        {
            return s_keys.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_keys.Contains(key) && !s_keysBefore.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return !s_keys.Contains(key) && s_keysBefore.Contains(key);
        }

        public static bool GetMouseButton(int button)
        {
            return button >= 0 && button < s_buttons.Length && s_buttons[button];
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetMouseButton(button) && !s_buttonsBefore[button];
        }

        public static bool GetMouseButtonUp(int button)
        {
            return button >= 0 && button < s_buttons.Length && !s_buttons[button] && s_buttonsBefore[button];
        }

        public static float GetAxis(string axisName)
        {
            float value;
            return s_axes.TryGetValue(axisName, out value) ? value : 0f;
        }

        public static int touchCount
        {
            get { return s_touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_touches.Clone(); }
        }

        internal static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed)
                s_keys.Add(key);
            else
                s_keys.Remove(key);
        }

        internal static void SetMouseButton(int button, bool pressed)
        {
            s_buttons[button] = pressed;
        }

        internal static void SetAxis(string axisName, float value)
        {
            s_axes[axisName] = value;
        }

        internal static void SetTouches(Touch[] touches)
        {
            s_touches = touches == null ? new Touch[0] : (Touch[])touches.Clone();
        }

        /// <summary>At the end of a frame: what is held now is what "down" and "up" compare with next frame.</summary>
        internal static void EndFrame()
        {
            s_keysBefore.Clear();
            s_keysBefore.UnionWith(s_keys);
            s_buttons.CopyTo(s_buttonsBefore, 0);
            inputString = string.Empty;
        }
    }

    /// <summary>One finger on the screen.</summary>
    public struct Touch
    {
        public Vector2 position { get; set; }

        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0,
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
        D = 100,
        E = 101,
        H = 104,
        Q = 113,
        S = 115,
        W = 119,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F9 = 290,
        F10 = 291,
        LeftShift = 304,
        LeftAlt = 308
    }
}
