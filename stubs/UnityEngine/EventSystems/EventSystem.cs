// Stand-in for UnityEngine.EventSystems.EventSystem (Unity's UI event system): not Unity's code; it keeps the selected object and the UI object under the pointer and sends select, pointer and submit events to their handlers.
// The input module's part (pointer moves, presses, submit) is fed by the host through PointerMove, PointerDown, PointerUp, Click and Submit;
// the navigate and submit actions through InputSystemUIInputModule (Move, Submit).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> s_systems = new List<EventSystem>();

        private GameObject m_selected;
        private bool m_selecting;
        private readonly List<GameObject> m_hovered = new List<GameObject>();
        private PointerEventData m_pointer;

        public static EventSystem current => s_systems.Count > 0 ? s_systems[0] : null;

        public GameObject firstSelectedGameObject { get; set; }
        public GameObject currentSelectedGameObject => m_selected;
        public bool alreadySelecting => m_selecting;

        protected override void OnEnable() { s_systems.Add(this); }
        protected override void OnDisable() { s_systems.Remove(this); }
        protected override void Start()
        {
            if (firstSelectedGameObject != null)
                SetSelectedGameObject(firstSelectedGameObject);
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object and selects the new one, calling their handlers.</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            m_selecting = true;
            if (selected != m_selected)
            {
                ExecuteEvents.Execute(m_selected, pointer, ExecuteEvents.deselectHandler);
                m_selected = selected;
                ExecuteEvents.Execute(m_selected, pointer, ExecuteEvents.selectHandler);
            }
            m_selecting = false;
        }

        public bool IsPointerOverGameObject()
        {
            GameObject over = m_pointer?.pointerEnter;
            return over != null && over.activeInHierarchy;
        }

        private PointerEventData Pointer => m_pointer ??= new PointerEventData(this);

        /// <summary>Host: the pointer moved to position, over the UI object target (null: over none).</summary>
        public void PointerMove(GameObject target, Vector2 position)
        {
            PointerEventData data = Pointer;
            data.position = position;
            if (target != data.pointerEnter)
                ChangeHover(data, target);
            foreach (GameObject go in m_hovered.ToArray())
                ExecuteEvents.Execute(go, data, ExecuteEvents.pointerMoveHandler);
        }

        // Exits the old object and its parents up to the parent shared with the new one, then enters the new ones.
        private void ChangeHover(PointerEventData data, GameObject target)
        {
            var next = new List<GameObject>();
            for (Transform t = target == null ? null : target.transform; t != null; t = t.parent)
                next.Add(t.gameObject);
            int common = m_hovered.FindIndex(next.Contains);
            int exits = common < 0 ? m_hovered.Count : common;
            for (int i = 0; i < exits; i++)
                ExecuteEvents.Execute(m_hovered[i], data, ExecuteEvents.pointerExitHandler);
            data.pointerEnter = target;
            int enters = common < 0 ? next.Count : next.IndexOf(m_hovered[common]);
            for (int i = 0; i < enters; i++)
                ExecuteEvents.Execute(next[i], data, ExecuteEvents.pointerEnterHandler);
            m_hovered.Clear();
            m_hovered.AddRange(next);
        }

        /// <summary>Host: a button pressed over the object under the pointer.</summary>
        public void PointerDown(PointerEventData.InputButton button)
        {
            PointerEventData data = Pointer;
            data.button = button;
            GameObject over = data.pointerEnter;
            // A press elsewhere than the selected object clears the selection; a Selectable selects itself on press.
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_selected)
                SetSelectedGameObject(null, data);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler)
                ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
        }

        /// <summary>Host: the button released; a click if it is over the object that took the press.</summary>
        public void PointerUp(PointerEventData.InputButton button)
        {
            PointerEventData data = Pointer;
            data.button = button;
            GameObject press = data.pointerPress;
            ExecuteEvents.Execute(press, data, ExecuteEvents.pointerUpHandler);
            if (press != null && press == ExecuteEvents.GetEventHandler<IPointerClickHandler>(data.pointerEnter))
                ExecuteEvents.Execute(press, data, ExecuteEvents.pointerClickHandler);
            data.pointerPress = null;
        }

        public void Click(PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            PointerDown(button);
            PointerUp(button);
        }

        /// <summary>The input module's navigate action: a move along the vector's dominant axis, sent to the selected object.</summary>
        public bool Move(Vector2 moveVector)
        {
            if (moveVector.sqrMagnitude <= 0f)
                return false;
            MoveDirection dir = Mathf.Abs(moveVector.x) > Mathf.Abs(moveVector.y)
                ? (moveVector.x > 0f ? MoveDirection.Right : MoveDirection.Left)
                : (moveVector.y > 0f ? MoveDirection.Up : MoveDirection.Down);
            return ExecuteEvents.Execute(m_selected, new AxisEventData(this) { moveVector = moveVector, moveDir = dir }, ExecuteEvents.moveHandler);
        }

        /// <summary>Host: the submit action, sent to the selected object.</summary>
        public bool Submit() => ExecuteEvents.Execute(m_selected, new BaseEventData(this), ExecuteEvents.submitHandler);
    }
}
