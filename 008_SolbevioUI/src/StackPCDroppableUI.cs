/*
 * Tracks, in one static flag shared by every instance, whether the pointer is over any of these
 * elements, and exposes it read-only as StackPCHovered.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.UI
{
    public class StackPCDroppableUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public static bool StackPCHovered => m_stackPCBtnHovered;
        private static bool m_stackPCBtnHovered;

        private void OnDisable()
        {
            // Clears the flag so a disabled element does not leave it set.
            m_stackPCBtnHovered = false;
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            m_stackPCBtnHovered = true;
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            m_stackPCBtnHovered = false;
        }
    }
}
