// Stand-in for the Unity Input System (UnityEngine.InputSystem.Controls): not Unity's code; axes, buttons, keys and 2D vectors that hold fed state.
using System;

namespace UnityEngine.InputSystem.Controls
{
    /// <summary>A float control. Its value is set by the host, or computed from other controls when m_source is set.</summary>
    public class AxisControl : InputControl<float>
    {
        internal float m_value;
        internal Func<float> m_source;
        internal bool m_isDelta;

        public AxisControl(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
        }

        public override float ReadValue() => m_source != null ? m_source() : m_value;

        public override float EvaluateMagnitude() => Math.Abs(ReadValue());
    }

    public class ButtonControl : AxisControl
    {
        public const float DefaultPressPoint = 0.5f;

        private bool m_wasPressed;
        private int m_pressedUpdate = -1;
        private int m_releasedUpdate = -1;

        public ButtonControl(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
        }

        /// <summary>
        /// The press point is fixed at 0.5 here. In the Input System it comes from the control's
        /// pressPoint or from InputSettings.defaultButtonPressPoint.
        /// </summary>
        public bool isPressed => ReadValue() >= DefaultPressPoint;
        public bool wasPressedThisFrame => m_pressedUpdate == InputSystem.s_updateCount;
        public bool wasReleasedThisFrame => m_releasedUpdate == InputSystem.s_updateCount;

        internal void RecordChange()
        {
            bool l_pressed = isPressed;
            if (l_pressed == m_wasPressed) return;
            m_wasPressed = l_pressed;
            if (l_pressed)
            {
                m_pressedUpdate = InputSystem.s_updateCount;
            }
            else
            {
                m_releasedUpdate = InputSystem.s_updateCount;
            }
        }
    }

    public class KeyControl : ButtonControl
    {
        public KeyControl(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
        }
    }

    /// <summary>A 2D control made of the axes x and y.</summary>
    public class Vector2Control : InputControl<Vector2>
    {
        public Vector2Control(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
            x = new AxisControl("x", this);
            y = new AxisControl("y", this);
        }

        public AxisControl x { get; }
        public AxisControl y { get; }

        public override Vector2 ReadValue() => new Vector2(x.ReadValue(), y.ReadValue());

        public override float EvaluateMagnitude()
        {
            Vector2 l_value = ReadValue();
            return (float)Math.Sqrt(l_value.x * l_value.x + l_value.y * l_value.y);
        }

        internal virtual void SetValue(Vector2 p_value)
        {
            x.m_value = p_value.x;
            y.m_value = p_value.y;
        }
    }

    /// <summary>A d-pad: four buttons; x and y are computed from them.</summary>
    public class DpadControl : Vector2Control
    {
        public DpadControl(string p_name, InputControl p_parent) : base(p_name, p_parent)
        {
            up = new ButtonControl("up", this);
            down = new ButtonControl("down", this);
            left = new ButtonControl("left", this);
            right = new ButtonControl("right", this);
            x.m_source = () => right.ReadValue() - left.ReadValue();
            y.m_source = () => up.ReadValue() - down.ReadValue();
        }

        public ButtonControl up { get; }
        public ButtonControl down { get; }
        public ButtonControl left { get; }
        public ButtonControl right { get; }

        internal override void SetValue(Vector2 p_value)
        {
            right.m_value = Math.Max(p_value.x, 0f);
            left.m_value = Math.Max(-p_value.x, 0f);
            up.m_value = Math.Max(p_value.y, 0f);
            down.m_value = Math.Max(-p_value.y, 0f);
        }
    }
}
