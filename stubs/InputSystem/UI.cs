// Stand-in for the Unity Input System (UnityEngine.InputSystem.UI): not Unity's code; the scene's UI input module. It
// holds the actions asset it is given and, while enabled, turns its move and submit actions into the event system's
// navigation moves and submits (to the selected object). Pointer input reaches the event system from the host.
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        private InputActionReference m_move;
        private InputActionReference m_submit;

        public InputActionAsset actionsAsset { get; set; }

        public InputActionReference move { get => m_move; set => Swap(ref m_move, value); }
        public InputActionReference submit { get => m_submit; set => Swap(ref m_submit, value); }

        private void OnEnable()
        {
            Hook(m_move, true);
            Hook(m_submit, true);
        }

        private void OnDisable()
        {
            Hook(m_move, false);
            Hook(m_submit, false);
        }

        private void Swap(ref InputActionReference p_field, InputActionReference p_value)
        {
            if (isActiveAndEnabled) Hook(p_field, false);
            p_field = p_value;
            if (isActiveAndEnabled) Hook(p_field, true);
        }

        // The module enables the actions it is given, as Unity's does, and listens to them.
        private void Hook(InputActionReference p_reference, bool p_on)
        {
            InputAction l_action = p_reference?.action;
            if (l_action == null) return;
            if (p_on)
            {
                l_action.performed += OnAction;
                l_action.Enable();
            }
            else
            {
                l_action.performed -= OnAction;
            }
        }

        private void OnAction(InputAction.CallbackContext p_context)
        {
            EventSystem l_events = EventSystem.current;
            if (l_events == null) return;
            if (p_context.action == m_move?.action)
                l_events.Move(p_context.ReadValue<Vector2>());
            else if (p_context.action == m_submit?.action)
                l_events.Submit();
        }
    }
}
