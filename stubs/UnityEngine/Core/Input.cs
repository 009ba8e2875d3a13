// Stand-in for Unity's legacy input (UnityEngine.Input, KeyCode, Touch, TouchPhase; engine not available here).
// The player drives it through the public setters below; presses and releases are queued and applied at the start of
// the next frame (one transition per key per frame), and the Down/Up edges last for that one frame.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

    /// <summary>
    /// Unity's Touch also carries fingerId, tapCount, pressure, radius, type and other fields; this
    /// stub keeps only position, deltaPosition, deltaTime and phase.
    /// </summary>
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        static Vector3 s_MousePosition;
        static Vector3 s_LastFrameMouse;
        static Vector2 s_MouseDelta;
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly List<KeyValuePair<KeyCode, bool>> s_Pending = new List<KeyValuePair<KeyCode, bool>>();
        static float s_PendingScroll;
        static Vector2 s_Scroll;
        static readonly StringBuilder s_PendingString = new StringBuilder();
        static string s_InputString = "";
        static Touch[] s_Touches = new Touch[0];
        static bool s_ResetThisFrame;

        // ---------------------------------------------------------------- Unity API

        public static Vector3 mousePosition => s_MousePosition;

        public static Vector2 mouseScrollDelta => s_ResetThisFrame ? Vector2.zero : s_Scroll;

        /// <summary>
        /// Nothing in this stub appends to the pending text, so this is always empty, whereas Unity
        /// returns the characters typed during the frame.
        /// </summary>
        public static string inputString => s_InputString;

        public static bool GetKey(KeyCode key) => !s_ResetThisFrame && s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => !s_ResetThisFrame && s_Down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_ResetThisFrame && s_Up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));
        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));
        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        public static float GetAxis(string axisName)
        {
            if (s_ResetThisFrame) return 0f;
            switch (axisName)
            {
                case "Mouse X": return s_MouseDelta.x * 0.1f;
                case "Mouse Y": return s_MouseDelta.y * 0.1f;
                case "Mouse ScrollWheel": return s_Scroll.y * 0.1f;
                // Unity smooths keyboard axes by their gravity and sensitivity, so GetAxis ramps
                // towards -1 or 1; this stub jumps straight to -1, 0 or 1 as the keys are held,
                // like Unity's GetAxisRaw.
                case "Horizontal": return Axis(KeyCode.RightArrow, KeyCode.D) - Axis(KeyCode.LeftArrow, KeyCode.A);
                case "Vertical": return Axis(KeyCode.UpArrow, KeyCode.W) - Axis(KeyCode.DownArrow, KeyCode.S);
                default: throw new ArgumentException("Input Axis " + axisName + " is not setup.");
            }
        }

        /// <summary>
        /// The touch array is only ever set to an empty array, so this stub always reports 0
        /// touches, and GetTouch always throws.
        /// </summary>
        public static int touchCount => s_ResetThisFrame ? 0 : s_Touches.Length;

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        /// <summary>Zeroes the axes and buttons for the rest of this frame.</summary>
        public static void ResetInputAxes()
        {
            s_ResetThisFrame = true;
            s_MouseDelta = Vector2.zero;
        }

        // ---------------------------------------------------------------- setters for the player and tests

        public static void SetMousePosition(float x, float y) => s_MousePosition = new Vector3(x, y, 0f);

        public static void PressMouseButton(int button) => PressKey(MouseKey(button));

        public static void ReleaseMouseButton(int button) => ReleaseKey(MouseKey(button));

        public static void PressKey(KeyCode key) => s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, true));

        public static void ReleaseKey(KeyCode key) => s_Pending.Add(new KeyValuePair<KeyCode, bool>(key, false));

        /// <summary>Scroll wheel movement (mouseScrollDelta.y) seen during the next frame.</summary>
        public static void SetScroll(float y) => s_PendingScroll += y;

        // ---------------------------------------------------------------- frame hooks

        internal static void BeginFrame()
        {
            var touched = new HashSet<KeyCode>();
            var remaining = new List<KeyValuePair<KeyCode, bool>>();
            foreach (var ev in s_Pending)
            {
                if (touched.Contains(ev.Key)) { remaining.Add(ev); continue; }
                if (ev.Value)
                {
                    if (s_Held.Add(ev.Key)) { s_Down.Add(ev.Key); touched.Add(ev.Key); }
                }
                else
                {
                    if (s_Held.Remove(ev.Key)) { s_Up.Add(ev.Key); touched.Add(ev.Key); }
                }
            }
            s_Pending.Clear();
            s_Pending.AddRange(remaining);

            s_Scroll = new Vector2(0f, s_PendingScroll);
            s_PendingScroll = 0f;
            s_InputString = s_PendingString.ToString();
            s_PendingString.Clear();
            s_MouseDelta = new Vector2(s_MousePosition.x - s_LastFrameMouse.x, s_MousePosition.y - s_LastFrameMouse.y);
            s_LastFrameMouse = s_MousePosition;
        }

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Scroll = Vector2.zero;
            s_InputString = "";
            s_MouseDelta = Vector2.zero;
            s_ResetThisFrame = false;
        }

        internal static void Reset()
        {
            s_MousePosition = Vector3.zero;
            s_LastFrameMouse = Vector3.zero;
            s_MouseDelta = Vector2.zero;
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Pending.Clear();
            s_PendingScroll = 0f;
            s_Scroll = Vector2.zero;
            s_PendingString.Clear();
            s_InputString = "";
            s_Touches = new Touch[0];
            s_ResetThisFrame = false;
        }

        static KeyCode MouseKey(int button) => KeyCode.Mouse0 + button;

        static float Axis(KeyCode a, KeyCode b) => GetKey(a) || GetKey(b) ? 1f : 0f;
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39,
        LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
        Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
        LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
        A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
        N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
        LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
        Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263,
        Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269,
        KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
        F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293,
        F13 = 294, F14 = 295, F15 = 296,
        Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
        RightAlt = 307, LeftAlt = 308, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310,
        LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
    }
}
