// Stand-in for UnityEngine.Input and KeyCode. There is no device here: nothing is pressed and every
// axis reads 0, unless a caller (the player program or a test) sets a key, button, mouse button or
// axis with the Set* methods. A press set before a frame reads as "down" during that frame only.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Delete = 127,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        /// <summary>The touches of this frame: none, unless a caller sets them.</summary>
        public static Touch[] touches { get; set; } = new Touch[0];

        // Held controls, each with the frame in which it went down.
        static readonly Dictionary<string, int> held = new Dictionary<string, int>();
        static readonly Dictionary<string, int> released = new Dictionary<string, int>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        static Input()
        {
            Engine.WorldReset += () =>
            {
                held.Clear();
                released.Clear();
                touches = new Touch[0];
                axes.Clear();
            };
        }

        static void Set(string control, bool down)
        {
            if (!down && held.Remove(control))
                released[control] = Time.frameCount + 1;
            else if (!held.ContainsKey(control))
                held[control] = Time.frameCount + 1;
        }

        static bool IsHeld(string control) => held.ContainsKey(control);
        static bool WentDown(string control) => held.TryGetValue(control, out int frame) && frame == Time.frameCount;

        /// <summary>Presses (true) or releases (false) a key for the frames that follow.</summary>
        public static void SetKey(KeyCode key, bool down) => Set("key:" + key, down);

        /// <summary>Presses or releases a virtual button ("Bomb", "Submit", ...).</summary>
        public static void SetButton(string buttonName, bool down) => Set("button:" + buttonName, down);

        /// <summary>Presses or releases a mouse button (0 is the left one).</summary>
        public static void SetMouseButton(int button, bool down) => Set("mouse:" + button, down);

        /// <summary>Sets a virtual axis ("Steer", "Accelerate", ...); 0 lets it go.</summary>
        public static void SetAxis(string axisName, float value) => axes[axisName] = value;

        public static bool GetKey(KeyCode key) => IsHeld("key:" + key);
        public static bool GetKeyDown(KeyCode key) => WentDown("key:" + key);
        public static bool GetKeyUp(KeyCode key) => released.TryGetValue("key:" + key, out int frame) && frame == Time.frameCount;
        public static bool GetButton(string buttonName) => IsHeld("button:" + buttonName);
        public static bool GetButtonDown(string buttonName) => WentDown("button:" + buttonName);
        public static bool GetMouseButton(int button) => IsHeld("mouse:" + button);
        public static bool GetMouseButtonDown(int button) => WentDown("mouse:" + button);
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0f;
    }
}
