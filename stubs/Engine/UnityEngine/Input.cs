// Stand-in for the engine's Input and Touch: there is no device, so nothing is pressed until the host or a test feeds
// input through the Set*/Press* members; a press or release counts as "down"/"up" during the frame it was fed in.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();
        private static readonly Dictionary<int, (bool held, int frame)> s_buttons = new Dictionary<int, (bool, int)>();
        private static readonly Dictionary<KeyCode, int> s_keysDown = new Dictionary<KeyCode, int>();
        private static Touch[] s_touches = new Touch[0];

        /// <summary>A setting: the physical orientation of the device (Unknown on a desktop).</summary>
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Unknown;

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int _index) { return s_touches[_index]; }

        public static float GetAxis(string _axisName) { return s_axes.TryGetValue(_axisName, out float value) ? value : 0f; }

        public static bool GetMouseButton(int _button) { return s_buttons.TryGetValue(_button, out var state) && state.held; }
        public static bool GetMouseButtonUp(int _button) { return s_buttons.TryGetValue(_button, out var state) && !state.held && state.frame == Time.frameCount; }

        public static bool GetKeyDown(KeyCode _key) { return s_keysDown.TryGetValue(_key, out int frame) && frame == Time.frameCount; }

        #region Feeding input (host and tests)

        /// <summary>Sets the touches on the screen from now on (none clears them).</summary>
        public static void SetTouches(params Touch[] _touches) { s_touches = (Touch[])_touches.Clone(); }

        /// <summary>Sets an axis ("Mouse X", "Mouse Y", "Mouse ScrollWheel", ...) until it is set again.</summary>
        public static void SetAxis(string _axisName, float _value) { s_axes[_axisName] = _value; }

        /// <summary>Presses or releases a mouse button; a release reads as "up" during the current frame.</summary>
        public static void SetMouseButton(int _button, bool _held) { s_buttons[_button] = (_held, Time.frameCount); }

        /// <summary>Presses a key: it reads as "down" during the current frame.</summary>
        public static void PressKey(KeyCode _key) { s_keysDown[_key] = Time.frameCount; }

        /// <summary>Back to no input at all.</summary>
        public static void ResetInput()
        {
            s_axes.Clear();
            s_buttons.Clear();
            s_keysDown.Clear();
            s_touches = new Touch[0];
            deviceOrientation = DeviceOrientation.Unknown;
        }

        #endregion
    }
}
