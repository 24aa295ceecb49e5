// Stand-in for the game engine's Input (UnityEngine): keys, mouse, axes and touches as the host sets them; "down"/"up" last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> nextDown = new HashSet<KeyCode>(), nextUp = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(), deltas = new Dictionary<string, float>(), nextDeltas = new Dictionary<string, float>();
        static Vector3 lastMouse;
        static bool freshTouches;

        /// <summary>
        /// The pointer position can be set here, while Unity's Input.mousePosition is read-only and
        /// comes from the device.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static bool touchSupported { get; set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Touch[] touches { get; private set; } = new Touch[0];
        public static int touchCount { get { return touches.Length; } }

        public static bool GetKey(KeyCode key) { return held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // "Mouse ..." axes are per-frame deltas (Mouse X/Y follow the pointer unless set); other axes keep their value.
        public static float GetAxis(string axisName)
        {
            // An axis name that was never set reads 0 here, unlike Unity, which throws an
            // ArgumentException for an axis that is not set up. Set values also come back exactly
            // as given, without Unity's smoothing.
            if (deltas.TryGetValue(axisName, out float d)) return d;
            return axes.TryGetValue(axisName, out float v) ? v : 0f;
        }

        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && held.Add(key)) nextDown.Add(key);
            if (!pressed && held.Remove(key)) nextUp.Add(key);
        }
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
        public static void SetAxis(string name, float value)
        {
            if (name.StartsWith("Mouse ")) nextDeltas[name] = value;
            else axes[name] = value;
        }
        public static void SetTouches(Touch[] value)
        {
            touches = value ?? new Touch[0];
            freshTouches = true;
        }

        internal static void BeginFrame()
        {
            // Mouse simulation: the first finger moves the pointer and holds the left button.
            if (simulateMouseWithTouches && freshTouches && touches.Length > 0)
            {
                mousePosition = touches[0].position;
                if (touches[0].phase == TouchPhase.Began) SetKey(KeyCode.Mouse0, true);
                if (touches[0].phase == TouchPhase.Ended || touches[0].phase == TouchPhase.Canceled) SetKey(KeyCode.Mouse0, false);
            }
            down.Clear(); down.UnionWith(nextDown); nextDown.Clear();
            up.Clear(); up.UnionWith(nextUp); nextUp.Clear();
            deltas.Clear();
            Vector3 move = (mousePosition - lastMouse) * 0.1f;
            lastMouse = mousePosition;
            deltas["Mouse X"] = move.x;
            deltas["Mouse Y"] = move.y;
            foreach (var kv in nextDeltas) deltas[kv.Key] = kv.Value;
            nextDeltas.Clear();
            if (!freshTouches)
            {
                var left = new List<Touch>();
                foreach (Touch t in touches)
                    if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
                        left.Add(new Touch { fingerId = t.fingerId, position = t.position, phase = TouchPhase.Stationary });
                touches = left.ToArray();
            }
            freshTouches = false;
        }

        internal static void Reset()
        {
            held.Clear(); down.Clear(); up.Clear(); nextDown.Clear(); nextUp.Clear();
            axes.Clear(); deltas.Clear(); nextDeltas.Clear();
            mousePosition = lastMouse = Vector3.zero;
            touches = new Touch[0];
            touchSupported = false;
            simulateMouseWithTouches = true;
        }
    }
}
