using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.UI
{
    /// <summary>
    /// Custom button class to add more graphics to be effected by the Colors struct normalColor, highlightedColor, pressedColor, selectedColor, disabledColor
    /// </summary>
    public class MultiGraphicButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public Graphic[] m_additionalGraphics;

        [SerializeField] private Graphic[] m_ignoredHoverGraphics;

        [SerializeField] private Button m_button;
        [SerializeField] private bool m_updateColors = true;
        [SerializeField] private UIAnimationBehaviour m_hoverAnimations;
        [SerializeField] private bool m_dontWaitToLeave;
        public float m_leaveHoverTiming;

        public bool IsHovered { get; private set; } = false;

        /// <summary>
        /// Handles mouse hover enter event, updates graphic color if interactable.
        /// </summary>
        public void OnPointerEnter(PointerEventData p_eventData)
        {
            // Pointer events on graphics in the ignored list do not change the hover state.
            if (m_button.interactable && !IsIgnoredGraphic(p_eventData.pointerEnter)) 
            { 
                SetHoverState(true);
            }
        }

        /// <summary>
        /// Despite the name, this plays either animation after m_leaveHoverTiming seconds.
        /// </summary>
        private IEnumerator WaitToHover(UIAnimationType p_hoverAnimType)
        {
            yield return new WaitForSeconds(m_leaveHoverTiming);

            m_hoverAnimations.PlayAnimations(p_hoverAnimType);

            yield break;
        }

        /// <summary>
        /// Handles mouse hover exit event, resets graphic color if interactable.
        /// </summary>
        public void OnPointerExit(PointerEventData p_eventData)
        {
            if (m_button.interactable && !IsIgnoredGraphic(p_eventData.pointerEnter)) 
            { 
                SetHoverState(false);
            }
        }

        private void SetHoverState(bool p_state)
        {
            if (p_state)
            {
                IsHovered = true;

                if (m_updateColors)
                {
                    UpdateGraphics(m_button.colors.highlightedColor);
                }

                if (m_hoverAnimations != null)
                {
                    // ENTRY starts only from a finished LEAVE state, so repeated enters do not
                    // restart it.
                    if (!m_hoverAnimations.Animating
                        && m_hoverAnimations.m_currentState == UIAnimationType.LEAVE)
                    {
                        m_hoverAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                        {
                            // No longer hovered, so play the LEAVE animation after the delay.
                            if(!IsHovered)
                            {
                                StartCoroutine(WaitToHover(UIAnimationType.LEAVE));
                            }
                        });
                    }
                }
            }
            else
            {
                IsHovered = false;

                if (m_updateColors)
                {
                    UpdateGraphics(m_button.colors.normalColor);
                }

                if (m_hoverAnimations != null)
                {
                    // When m_dontWaitToLeave is false, LEAVE is skipped while an animation is
                    // still playing, and the ENTRY callback handles it later.
                    if (m_dontWaitToLeave || (!m_dontWaitToLeave && !m_hoverAnimations.Animating))
                    {
                        if (m_hoverAnimations.m_currentState == UIAnimationType.ENTRY)
                        {
                            m_hoverAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                            {
                                // Hovered again, so play the ENTRY animation after the delay.
                                if (IsHovered)
                                {
                                    StartCoroutine(WaitToHover(UIAnimationType.ENTRY));
                                }
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles mouse click pressed event, updates graphic color if interactable.
        /// </summary>
        public void OnPointerDown(PointerEventData p_eventData)
        {
            if (m_button.interactable && m_updateColors)
            {
                UpdateGraphics(m_button.colors.pressedColor);
            }
        }

        /// <summary>
        /// Handles mouse click release event, reverts graphic color to highlighted.
        /// </summary>
        public void OnPointerUp(PointerEventData p_eventData)
        {
            if (m_button.interactable && m_updateColors)
            {
                // On release the highlighted color is used, even if the pointer has already left
                // the button.
                UpdateGraphics(m_button.colors.highlightedColor);
            }
        }

        /// <summary>
        /// Updates all additional graphics colors based on button state.
        /// </summary>
        private void UpdateGraphics(Color p_color)
        {
            // Every entry must be set; a null element throws an error.
            for (int i = 0; i < m_additionalGraphics.Length; i++)
            {
                m_additionalGraphics[i].color = p_color;
            }
        }

        /// <summary>
        /// Checks if the hovered graphic is in the ignored list.
        /// </summary>
        private bool IsIgnoredGraphic(GameObject p_target)
        {
            if (p_target == null || m_ignoredHoverGraphics == null) return false;

            Graphic targetGraphic = p_target.GetComponent<Graphic>();
            // Only a Graphic on the exact object under the pointer is matched, not on its parents.
            return targetGraphic != null && Array.Exists(m_ignoredHoverGraphics, g => g == targetGraphic);
        }

        public void OnSelect(BaseEventData p_eventData)
        {
            // Selection by gamepad or keyboard counts as hover and ignores the interactable state.
            SetHoverState(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            SetHoverState(false);
        }
    }
}
