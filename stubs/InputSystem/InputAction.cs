// Stand-in for the Unity Input System (InputAction): not Unity's code; an action reads its bound controls and raises started/performed/canceled as they change.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.InputSystem.Utilities;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button,
        PassThrough,
    }

    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    /// <summary>
    /// Button: started when a bound control moves off zero, performed when it crosses the press point (0.5),
    /// canceled when it drops under the release point. Value: started and performed on the first non-zero value,
    /// performed on each change, canceled back at zero. PassThrough: performed on every change.
    /// With a "Hold(duration=…)" interaction: started on press, performed once held for the duration, canceled on release.
    /// Among several bindings the most actuated control drives the action.
    /// </summary>
    public sealed class InputAction
    {
        /// <summary>
        /// These are fixed here, while Unity reads the press point, the release threshold (a
        /// fraction of the press point) and the default hold time from InputSettings, whose
        /// defaults are 0.5, 0.75 and 0.4.
        /// </summary>
        private const float c_pressPoint = 0.5f;
        private const float c_releasePoint = c_pressPoint * 0.75f;
        private const float c_defaultHoldTime = 0.4f;

        internal readonly List<InputBinding> m_bindings = new List<InputBinding>();
        private readonly float m_holdTime = -1f;
        private InputActionPhase m_phase = InputActionPhase.Disabled;
        private object m_value;
        private float m_magnitude;
        private InputControl m_control;
        private float m_holdStart;

        /// <summary>
        /// Unlike Unity's constructor, this one takes no processors or expectedControlType
        /// arguments.
        /// </summary>
        public InputAction(string p_name = null, InputActionType p_type = default, string p_binding = null, string p_interactions = null)
        {
            name = p_name;
            type = p_type;
            interactions = p_interactions ?? "";
            if (p_binding != null) m_bindings.Add(new InputBinding { path = p_binding, action = p_name });
            if (interactions.StartsWith("Hold", StringComparison.Ordinal))
            {
                m_holdTime = c_defaultHoldTime;
                int l_at = interactions.IndexOf("duration=", StringComparison.Ordinal);
                if (l_at >= 0)
                {
                    string l_number = interactions.Substring(l_at + "duration=".Length).TrimEnd(')').Split(',')[0];
                    m_holdTime = float.Parse(l_number, CultureInfo.InvariantCulture);
                }
            }
            else if (interactions != "")
            {
                // Only Hold is handled here. Unity also accepts its other interactions, such as
                // Tap, SlowTap, MultiTap and Press, but these throw in this stub.
                throw new NotSupportedException("Interaction not supported by the stand-in: " + interactions);
            }
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public InputActionType type { get; }
        public string interactions { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public ReadOnlyArray<InputBinding> bindings => new ReadOnlyArray<InputBinding>(m_bindings.ToArray());
        public bool enabled => m_phase != InputActionPhase.Disabled;
        public InputActionPhase phase => m_phase;
        public InputControl activeControl => m_phase == InputActionPhase.Started || m_phase == InputActionPhase.Performed ? m_control : null;

        public void Enable()
        {
            if (enabled) return;
            m_phase = InputActionPhase.Waiting;
            m_control = null;
            InputSystem.s_enabledActions.Add(this);
            if (type == InputActionType.Value)
            {
                // Value actions check their controls' current state at the next update.
                m_value = null;
                m_magnitude = 0f;
            }
            else
            {
                // Buttons already held when the action is enabled do not trigger it.
                Read(null, out m_value, out m_magnitude, out InputControl l_control);
            }
        }

        public void Disable()
        {
            if (!enabled) return;
            InputSystem.s_enabledActions.Remove(this);
            bool l_inProgress = m_phase == InputActionPhase.Started || m_phase == InputActionPhase.Performed;
            m_phase = InputActionPhase.Disabled;
            if (l_inProgress) Fire(canceled, InputActionPhase.Canceled);
            m_control = null;
        }

        /// <summary>The value of the control that drives the action now; default while the action is disabled.</summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return new CallbackContext(this, m_phase, m_control, enabled ? m_value : null).ReadValue<TValue>();
        }

        public bool IsPressed() => enabled && m_magnitude >= c_pressPoint;

        public override string ToString() => (actionMap != null ? actionMap.name + "/" : "") + name;

        /// <summary>Reads the bound controls after p_changed changed (null: on the update's tick) and raises the callbacks that the change calls for.</summary>
        internal void Evaluate(InputControl p_changed)
        {
            Read(p_changed, out object l_value, out float l_magnitude, out InputControl l_control);
            bool l_changed = l_magnitude != m_magnitude || !Equals(l_value, m_value);
            m_value = l_value;
            m_magnitude = l_magnitude;

            if (m_holdTime >= 0f)
            {
                EvaluateHold(l_changed, l_control);
                return;
            }
            if (!l_changed) return;

            switch (type)
            {
                case InputActionType.PassThrough:
                    m_control = l_control;
                    Fire(performed, InputActionPhase.Performed);
                    if (enabled) m_phase = InputActionPhase.Waiting;
                    break;
                case InputActionType.Value:
                    if (l_magnitude > 0f)
                    {
                        m_control = l_control;
                        if (m_phase == InputActionPhase.Waiting && !Fire(started, InputActionPhase.Started)) return;
                        if (!Fire(performed, InputActionPhase.Performed)) return;
                        m_phase = InputActionPhase.Started;
                    }
                    else if (m_phase != InputActionPhase.Waiting)
                    {
                        Cancel();
                    }
                    break;
                default:
                    if (m_phase == InputActionPhase.Waiting && l_magnitude > 0f)
                    {
                        m_control = l_control;
                        if (!Fire(started, InputActionPhase.Started)) return;
                    }
                    if (m_phase == InputActionPhase.Started && l_magnitude >= c_pressPoint)
                    {
                        Fire(performed, InputActionPhase.Performed);
                    }
                    else if ((m_phase == InputActionPhase.Started && l_magnitude == 0f) || (m_phase == InputActionPhase.Performed && l_magnitude < c_releasePoint))
                    {
                        Cancel();
                    }
                    break;
            }
        }

        private void EvaluateHold(bool p_changed, InputControl p_control)
        {
            if (m_phase == InputActionPhase.Waiting)
            {
                if (!p_changed || m_magnitude < c_pressPoint) return;
                m_control = p_control;
                m_holdStart = InputSystem.s_time;
                Fire(started, InputActionPhase.Started);
            }
            else if (m_magnitude < c_releasePoint)
            {
                Cancel();
            }
            else if (m_phase == InputActionPhase.Started && InputSystem.s_time - m_holdStart >= m_holdTime)
            {
                Fire(performed, InputActionPhase.Performed);
            }
        }

        private void Cancel()
        {
            Fire(canceled, InputActionPhase.Canceled);
            if (enabled) m_phase = InputActionPhase.Waiting;
            m_control = null;
        }

        /// <summary>Sets the phase and calls each listener (an exception is logged, and the others still run); false if a listener disabled the action.</summary>
        private bool Fire(Action<CallbackContext> p_event, InputActionPhase p_phase)
        {
            if (enabled) m_phase = p_phase;
            if (p_event != null)
            {
                CallbackContext l_context = new CallbackContext(this, p_phase, m_control, m_value);
                foreach (Action<CallbackContext> l_listener in p_event.GetInvocationList())
                {
                    try
                    {
                        l_listener(l_context);
                    }
                    catch (Exception l_exception)
                    {
                        Debug.LogException(l_exception);
                    }
                }
            }
            return enabled;
        }

        /// <summary>Finds the most actuated bound control (or composite); ties go to the one that just changed.</summary>
        private void Read(InputControl p_changed, out object p_value, out float p_magnitude, out InputControl p_control)
        {
            p_value = null;
            p_magnitude = -1f;
            p_control = null;
            InputActionAsset l_asset = actionMap?.asset;
            for (int l_i = 0; l_i < m_bindings.Count; l_i++)
            {
                InputBinding l_binding = m_bindings[l_i];
                if (l_binding.isPartOfComposite) continue;
                if (l_binding.isComposite)
                {
                    ReadComposite(l_i, l_asset, p_changed, out object l_value, out float l_magnitude, out InputControl l_control);
                    Consider(l_value, l_magnitude, l_control, p_changed, ref p_value, ref p_magnitude, ref p_control);
                    continue;
                }
                if (l_asset != null && l_asset.bindingMask.HasValue && !l_asset.bindingMask.Value.Matches(l_binding)) continue;
                foreach (InputControl l_control in InputSystem.FindControls(l_binding.path, l_asset?.devices))
                {
                    Consider(l_control.ReadValueAsObject(), l_control.EvaluateMagnitude(), l_control, p_changed, ref p_value, ref p_magnitude, ref p_control);
                }
            }
            if (p_magnitude < 0f) p_magnitude = 0f;
        }

        private void Consider(object p_value, float p_magnitude, InputControl p_control, InputControl p_changed, ref object p_bestValue, ref float p_best, ref InputControl p_bestControl)
        {
            bool l_related = p_changed != null && p_control != null && (IsWithin(p_control, p_changed) || IsWithin(p_changed, p_control));
            bool l_better = p_magnitude > p_best || (p_magnitude == p_best && l_related) || (type == InputActionType.PassThrough && l_related);
            if (!l_better) return;
            p_bestValue = p_value;
            p_best = p_magnitude;
            p_bestControl = p_control;
        }

        private static bool IsWithin(InputControl p_control, InputControl p_ancestor)
        {
            for (InputControl l_control = p_control; l_control != null; l_control = l_control.parent)
            {
                if (l_control == p_ancestor) return true;
            }
            return false;
        }

        /// <summary>"2DVector" (parts up/down/left/right, normalized) and "1DAxis" (parts negative/positive) composites; the control is the most actuated part.</summary>
        private void ReadComposite(int p_index, InputActionAsset p_asset, InputControl p_changed, out object p_value, out float p_magnitude, out InputControl p_control)
        {
            Dictionary<string, float> l_parts = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            float l_strongest = -1f;
            p_control = null;
            for (int l_i = p_index + 1; l_i < m_bindings.Count && m_bindings[l_i].isPartOfComposite; l_i++)
            {
                InputBinding l_part = m_bindings[l_i];
                if (p_asset != null && p_asset.bindingMask.HasValue && !p_asset.bindingMask.Value.Matches(l_part)) continue;
                foreach (InputControl l_control in InputSystem.FindControls(l_part.path, p_asset?.devices))
                {
                    float l_magnitude = l_control.EvaluateMagnitude();
                    l_parts.TryGetValue(l_part.name, out float l_previous);
                    l_parts[l_part.name] = Math.Max(l_previous, l_magnitude);
                    if (l_magnitude > l_strongest || (l_magnitude == l_strongest && p_changed != null && IsWithin(p_changed, l_control)))
                    {
                        l_strongest = l_magnitude;
                        p_control = l_control;
                    }
                }
            }
            float Part(string p_name) => l_parts.TryGetValue(p_name, out float l_value) ? l_value : 0f;

            switch (m_bindings[p_index].path)
            {
                // The result is always a normalized direction, as in Unity's default
                // DigitalNormalized mode. Unity's Analog and Digital modes are not offered, and a
                // path that carries parameters, such as a mode, reaches the default case and
                // throws.
                case "2DVector":
                case "Dpad":
                    float l_x = Part("right") - Part("left");
                    float l_y = Part("up") - Part("down");
                    p_magnitude = (float)Math.Sqrt(l_x * l_x + l_y * l_y);
                    p_value = p_magnitude > 0f ? new Vector2(l_x / p_magnitude, l_y / p_magnitude) : new Vector2(0f, 0f);
                    if (p_magnitude > 1f) p_magnitude = 1f;
                    break;
                case "1DAxis":
                    // This matches Unity's 1DAxis defaults (a range of -1 to 1, with neither side
                    // winning when both are pressed). Unity's minValue, maxValue and whichSideWins
                    // parameters are not read.
                    float l_axis = Part("positive") - Part("negative");
                    p_value = l_axis;
                    p_magnitude = Math.Abs(l_axis);
                    break;
                default:
                    // Unity's other composites, such as 3DVector and the button-with-modifier
                    // ones, throw here.
                    throw new NotSupportedException("Composite not supported by the stand-in: " + m_bindings[p_index].path);
            }
        }

        public struct CallbackContext
        {
            private readonly object m_value;

            internal CallbackContext(InputAction p_action, InputActionPhase p_phase, InputControl p_control, object p_value)
            {
                action = p_action;
                phase = p_phase;
                control = p_control;
                m_value = p_value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public InputControl control { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (m_value == null) return default;
                if (m_value is TValue l_value) return l_value;
                throw new InvalidOperationException("Cannot read value of type '" + typeof(TValue).Name + "' from action '" + action + "', whose value is a '" + m_value.GetType().Name + "'");
            }

            public object ReadValueAsObject() => m_value;

            public override string ToString() => "{ action=" + action + " phase=" + phase + " control=" + control + " value=" + m_value + " }";
        }
    }
}
