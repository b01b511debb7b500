// Stand-in for the Unity Input System (controls and devices): not Unity's code; controls hold the state that the host feeds in.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>A named node of a device: a key, a button, an axis, a stick. Children are found by name, as in a binding path.</summary>
    public abstract class InputControl
    {
        internal readonly List<InputControl> m_children = new List<InputControl>();

        protected InputControl(string p_name, InputControl p_parent)
        {
            name = p_name;
            parent = p_parent;
            if (p_parent == null)
            {
                device = (InputDevice)this;
            }
            else
            {
                device = p_parent.device;
                p_parent.m_children.Add(this);
                device.m_allControls.Add(this);
            }
        }

        public string name { get; internal set; }
        public InputControl parent { get; }
        public InputDevice device { get; }
        public string path => parent == null ? "/" + name : parent.path + "/" + name;

        public abstract object ReadValueAsObject();

        public abstract float EvaluateMagnitude();

        /// <summary>Finds a control below this one by a path of names such as "dpad/up" (names compare without case).</summary>
        public InputControl TryGetChildControl(string p_path)
        {
            InputControl l_control = this;
            foreach (string l_part in p_path.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                l_control = l_control.m_children.Find(p_child => string.Equals(p_child.name, l_part, StringComparison.OrdinalIgnoreCase));
                if (l_control == null) return null;
            }
            return l_control;
        }

        public override string ToString() => GetType().Name + ":" + path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        protected InputControl(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
        }

        public abstract TValue ReadValue();

        public override object ReadValueAsObject() => ReadValue();
    }

    /// <summary>A device: the root control. Devices are added with InputSystem.AddDevice.</summary>
    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> m_allControls = new List<InputControl>();

        public InputDevice() : base(null, null)
        {
        }

        public int deviceId { get; internal set; }
        public bool added { get; internal set; }

        public override object ReadValueAsObject() => null;

        public override float EvaluateMagnitude() => 0f;

        /// <summary>Makes this device the one that its type's static "current" returns, as input from it does.</summary>
        public virtual void MakeCurrent()
        {
        }

        /// <summary>True when the device's type or one of its base types is named p_layout (e.g. "Gamepad" for a DualShockGamepad).</summary>
        internal bool IsOfLayout(string p_layout)
        {
            for (Type l_type = GetType(); l_type != typeof(InputControl); l_type = l_type.BaseType)
            {
                if (string.Equals(l_type.Name, p_layout, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }

        /// <summary>Stamps the press and release of every button whose state changed, for wasPressedThisFrame/wasReleasedThisFrame.</summary>
        internal void RecordButtonChanges()
        {
            foreach (InputControl l_control in m_allControls)
            {
                if (l_control is ButtonControl l_button) l_button.RecordChange();
            }
        }

        /// <summary>Delta controls (the mouse scroll) go back to zero at the start of each update; true if one changed.</summary>
        internal bool ResetDeltas()
        {
            bool l_changed = false;
            foreach (InputControl l_control in m_allControls)
            {
                if (l_control is AxisControl l_axis && l_axis.m_isDelta && l_axis.m_value != 0f)
                {
                    l_axis.m_value = 0f;
                    l_changed = true;
                }
            }
            return l_changed;
        }
    }
}
