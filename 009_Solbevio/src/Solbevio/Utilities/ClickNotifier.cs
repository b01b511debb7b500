using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Solbevio.Utilities
{
    public class ClickNotifier : MonoBehaviour
    {
        [SerializeField] private UnityEvent OnClick;

        RaycastHit2D[] l_hits;
        Vector2 l_mousePosition;

        void Update()
        {
            // Only the press runs the check, so one full click on this object invokes
            // OnClick once.
            if (Input.GetMouseButtonDown(0))
            {
                // Check if the mouse is not over a UI element
                if (EventSystem.current != null && !EventSystem.current.IsPointerOverGameObject())
                {
                    // Convert mouse position to world space
                    l_mousePosition = (Vector2)Camera.main.ScreenToWorldPoint(Input.mousePosition);

                    // Perform the raycast
                    l_hits = Physics2D.RaycastAll(l_mousePosition, Vector2.zero);

                    // Check if any of the rays hit this object
                    for (int i = 0; i < l_hits.Length; i++)
                    {
                        // A zero direction makes RaycastAll a point test at the cursor; any
                        // overlapping collider can come first, so all hits are checked.
                        if (l_hits[i].collider != null && l_hits[i].collider.gameObject == this.gameObject)
                        {
                            OnClick.Invoke();
                            // OnClick fires at most once per mouse event, even if several hits
                            // belong to this object.
                            break;
                        }
                    }
                }
            }
        }
    }
}
