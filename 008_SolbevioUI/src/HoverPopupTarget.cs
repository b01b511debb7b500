using Solbevio.Adaptors;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.UI
{
    /// <summary>
    /// Shows a small text popup while the pointer is over this element, only while enabled. One
    /// popup shows at a time, and ForceHide hides it when another window opens.
    /// </summary>
    public class HoverPopupTarget : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private static HoverPopupTarget CURRENT;

        [Header("References")]
        [SerializeField] private UIAnimationBehaviour m_popupAnimation;
        [SerializeField] private TextMeshProUGUI m_popupText;

        [Header("State")]
        [SerializeField] private bool m_enabled = true;

        private bool m_showing = false;

        /// <summary>
        /// The text the popup shows.
        /// </summary>
        public LocalizedString Text
        {
            set
            {
                if (m_popupText != null)
                {
                    m_popupText.text = value;
                }
            }
        }

        /// <summary>
        /// Hides the popup that is showing, if any.
        /// </summary>
        public static void ForceHide()
        {
            if (CURRENT != null)
            {
                CURRENT.Hide();
            }
        }

        /// <summary>
        /// A disabled target shows nothing, and hides its popup if it is showing.
        /// </summary>
        public void Enable(bool p_enable)
        {
            m_enabled = p_enable;
            if (!m_enabled)
            {
                Hide();
            }
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            if (m_enabled)
            {
                Show();
            }
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            Hide();
        }

        public void ForceLeave()
        {
            Hide();
        }

        /// <summary>
        /// Shows the popup without a pointer over the target, as on a gamepad press.
        /// </summary>
        public void ShowPopupAnim()
        {
            if (m_enabled)
            {
                Show();
            }
        }

        private void OnDisable()
        {
            Hide();
        }

        private void Show()
        {
            if (CURRENT != null && CURRENT != this)
            {
                CURRENT.Hide();
            }
            CURRENT = this;

            if (m_showing) return;
            m_showing = true;
            if (m_popupAnimation != null)
            {
                m_popupAnimation.PlayAnimations(UIAnimationType.ENTRY);
            }
        }

        private void Hide()
        {
            if (CURRENT == this)
            {
                CURRENT = null;
            }

            if (!m_showing) return;
            m_showing = false;
            if (m_popupAnimation != null)
            {
                m_popupAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }
        }
    }
}
