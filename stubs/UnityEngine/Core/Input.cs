// Stand-in for UnityEngine.Input (Unity engine): keyboard and mouse state set by the host; down/up edges and mouse deltas last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        public static Vector3 mousePosition { get; private set; }

        public static bool anyKey => s_Held.Count > 0;

        public static bool anyKeyDown => s_Down.Count > 0;

        public static bool GetKey(KeyCode key) => s_Held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => s_Down.Contains(key);

        public static bool GetKeyUp(KeyCode key) => s_Up.Contains(key);

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);

        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static float GetAxis(string axisName) => s_Axes.TryGetValue(axisName, out float value) ? value : 0f;

        /// <summary>Host: presses (true) or releases (false) a key; the edge shows in the next frame only.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!pressed && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        /// <summary>Host: presses or releases a mouse button (0 left, 1 right, 2 middle).</summary>
        public static void SetMouseButton(int button, bool pressed) => SetKey(KeyCode.Mouse0 + button, pressed);

        /// <summary>Host: moves the mouse (pixels); "Mouse X"/"Mouse Y" get the move times Unity's 0.1 sensitivity for the next frame.</summary>
        public static void SetMousePosition(Vector3 position)
        {
            SetAxis("Mouse X", GetAxis("Mouse X") + (position.x - mousePosition.x) * 0.1f);
            SetAxis("Mouse Y", GetAxis("Mouse Y") + (position.y - mousePosition.y) * 0.1f);
            mousePosition = position;
        }

        /// <summary>Host: the value of an axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel") for the next frame.</summary>
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;

        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            s_Axes.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            s_Held.Clear();
            mousePosition = Vector3.zero;
        }
    }
}
