// Stand-in for the Unity Input System (InputSystem, and InputHost for the host): not Unity's code; a device list and an event queue that InputSystem.Update() applies once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds the devices (a keyboard and a mouse from the start; gamepads when the host adds them) and the queue of
    /// state changes that the host sends through InputHost. The engine loop calls Update() at the start of each frame:
    /// it applies the queued changes in order and raises the actions' callbacks, as Unity does before Update.
    /// </summary>
    public static class InputSystem
    {
        private static readonly List<InputDevice> s_devices = new List<InputDevice>();
        private static readonly Queue<(InputControl control, Action apply)> s_queue = new Queue<(InputControl control, Action apply)>();
        internal static readonly List<InputAction> s_enabledActions = new List<InputAction>();
        internal static int s_updateCount;
        internal static float s_time;
        private static int s_lastDeviceId;

        static InputSystem()
        {
            AddDevice<Keyboard>();
            AddDevice<Mouse>();
        }

        public static ReadOnlyArray<InputDevice> devices => new ReadOnlyArray<InputDevice>(s_devices.ToArray());

        /// <summary>Adds a device (e.g. a Gamepad or a DualShockGamepad) and makes it the current one of its type.</summary>
        public static TDevice AddDevice<TDevice>(string p_name = null) where TDevice : InputDevice, new()
        {
            TDevice l_device = new TDevice();
            string l_name = p_name ?? typeof(TDevice).Name;
            for (int l_i = 1; s_devices.Any(p_device => p_device.name == l_name); l_i++)
            {
                l_name = (p_name ?? typeof(TDevice).Name) + l_i;
            }
            l_device.name = l_name;
            l_device.deviceId = ++s_lastDeviceId;
            l_device.added = true;
            s_devices.Add(l_device);
            l_device.MakeCurrent();
            return l_device;
        }

        /// <summary>Removes a device; actions that it was driving are canceled.</summary>
        public static void RemoveDevice(InputDevice p_device)
        {
            if (!s_devices.Remove(p_device)) return;
            p_device.added = false;
            Keyboard.ClearCurrent(p_device);
            Mouse.ClearCurrent(p_device);
            Gamepad.ClearCurrent(p_device);
            EvaluateActions(null);
        }

        /// <summary>The first control at a path such as "&lt;Keyboard&gt;/space", "&lt;Gamepad&gt;/dpad/up" or "/Mouse/position"; null if none.</summary>
        public static InputControl FindControl(string p_path) => FindControls(p_path, null).FirstOrDefault();

        /// <summary>Applies the changes queued since the last update, raising the actions' callbacks; then runs timed interactions.</summary>
        public static void Update()
        {
            EnsureStarted();
            s_updateCount++;
            s_time = Time.unscaledTime;
            foreach (InputDevice l_device in s_devices.ToArray())
            {
                if (l_device.ResetDeltas())
                {
                    l_device.RecordButtonChanges();
                    EvaluateActions(null);
                }
            }
            while (s_queue.Count > 0)
            {
                (InputControl l_control, Action l_apply) = s_queue.Dequeue();
                if (!l_control.device.added) continue;
                l_apply();
                l_control.device.MakeCurrent();
                l_control.device.RecordButtonChanges();
                EvaluateActions(l_control);
            }
            EvaluateActions(null);
        }

        internal static void EnsureStarted()
        {
        }

        internal static void Queue(InputControl p_control, Action p_apply)
        {
            s_queue.Enqueue((p_control, p_apply));
        }

        internal static IEnumerable<InputControl> FindControls(string p_path, ReadOnlyArray<InputDevice>? p_devices)
        {
            int l_slash = p_path.IndexOf('/', 1);
            string l_devicePart = l_slash < 0 ? p_path : p_path.Substring(0, l_slash);
            string l_rest = l_slash < 0 ? "" : p_path.Substring(l_slash + 1);
            bool l_byLayout = l_devicePart.StartsWith("<", StringComparison.Ordinal);
            string l_deviceName = l_byLayout ? l_devicePart.Trim('<', '>') : l_devicePart.TrimStart('/');
            foreach (InputDevice l_device in s_devices.ToArray())
            {
                if (p_devices.HasValue && !p_devices.Value.Contains(l_device)) continue;
                bool l_matches = l_byLayout ? l_device.IsOfLayout(l_deviceName) : string.Equals(l_device.name, l_deviceName, StringComparison.OrdinalIgnoreCase);
                if (!l_matches) continue;
                InputControl l_control = l_rest == "" ? l_device : l_device.TryGetChildControl(l_rest);
                if (l_control != null) yield return l_control;
            }
        }

        private static void EvaluateActions(InputControl p_changed)
        {
            foreach (InputAction l_action in s_enabledActions.ToArray())
            {
                if (l_action.enabled) l_action.Evaluate(p_changed);
            }
        }
    }

    /// <summary>
    /// Not part of Unity: the host's way to feed device state. Each call is queued and takes effect at the next
    /// InputSystem.Update(), i.e. in the next frame. Paths are binding paths ("&lt;Mouse&gt;/leftButton",
    /// "&lt;Gamepad&gt;/buttonSouth"); a bare name is a keyboard key ("space", "escape", "a", "f1").
    /// </summary>
    public static class InputHost
    {
        public static void Press(string p_path) => Set(p_path, 1f);

        public static void Release(string p_path) => Set(p_path, 0f);

        /// <summary>Sets a button or axis; a delta axis (the mouse scroll) adds up within a frame.</summary>
        public static void Set(string p_path, float p_value)
        {
            if (!(Find(p_path) is AxisControl l_axis) || l_axis.m_source != null) throw new ArgumentException("Not a button or axis that can be set: " + p_path);
            InputSystem.Queue(l_axis, () => l_axis.m_value = l_axis.m_isDelta ? l_axis.m_value + p_value : p_value);
        }

        /// <summary>Sets a 2D control: a stick, the d-pad, the mouse position.</summary>
        public static void Set(string p_path, Vector2 p_value)
        {
            if (!(Find(p_path) is Vector2Control l_vector)) throw new ArgumentException("Not a 2D control: " + p_path);
            InputSystem.Queue(l_vector, () => l_vector.SetValue(p_value));
        }

        public static void MovePointer(Vector2 p_position) => Set("<Mouse>/position", p_position);

        public static void Scroll(float p_delta) => Set("<Mouse>/scroll/y", p_delta);

        private static InputControl Find(string p_path)
        {
            string l_path = p_path.Contains("/") ? p_path : "<Keyboard>/" + p_path;
            InputControl l_control = InputSystem.FindControl(l_path);
            if (l_control == null) throw new ArgumentException("No control at " + l_path);
            return l_control;
        }
    }
}
