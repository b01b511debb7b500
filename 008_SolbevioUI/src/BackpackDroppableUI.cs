/*
 * Tracks in one static flag whether the pointer is over the backpack button, set on pointer enter
 * and cleared on exit or disable, so other code can query BackpackHovered without a reference.
 */
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.UI
{
    public class BackpackDroppableUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Static, so shared by every instance; leaving any one of them clears it.
        /// </summary>
        private static bool m_backpackBtnHovered = false;

        //----------------------------------------------
        // Getter
        //----------------------------------------------
        public static bool BackpackHovered => m_backpackBtnHovered;

        //----------------------------------------------
        // Methods
        //----------------------------------------------
        private void OnDisable()
        {
            // Clears the flag when the button is disabled so a hidden button does not leave it
            // stuck true.
            m_backpackBtnHovered = false;
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            m_backpackBtnHovered = true;
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            m_backpackBtnHovered = false;
        }
    }
}
