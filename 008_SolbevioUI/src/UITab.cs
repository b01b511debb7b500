/*
 * A tab that switches between a default and a selected sprite and plays hover entry and leave
 * animations through a UIAnimationBehaviour. Clicks are passed to onClick with the tab itself, so
 * an owner can choose which tab to select. Hover changes that arrive while an animation is playing
 * are ignored at first; once the animation ends, its callback compares IsHovered with the finished
 * state and, after m_leaveHoverTiming, plays the opposite animation to catch up.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Solbevio.UI
{
    public class UITab : MonoBehaviour
    {
        [Header("State")]
        [SerializeField] private bool m_isSelected;
        [SerializeField] private float m_leaveHoverTiming;
        public bool IsHovered { get; private set; }
        
        [Header("Animations")]
        [SerializeField] protected UIAnimationBehaviour m_hoverUnhoverAnimations;
        
        [Header("References")]
        [SerializeField] private GameObject m_defaultSprite;
        [SerializeField] private GameObject m_selectedSprite;
        
        public Action<UITab> onClick;
        
        public virtual void Select()
        {
            m_isSelected = true;
            m_defaultSprite.SetActive(false);
            m_selectedSprite.SetActive(true);
        }

        /// <summary>
        /// A tab deselected while in the ENTRY state plays LEAVE, so it goes back to its resting
        /// hover pose.
        /// </summary>
        public virtual void Deselect()
        {
            m_isSelected = false;
            m_defaultSprite.SetActive(true);
            m_selectedSprite.SetActive(false);
            if (m_hoverUnhoverAnimations != null && m_hoverUnhoverAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                m_hoverUnhoverAnimations.PlayAnimations(UIAnimationType.LEAVE);
            }
        }

        public virtual void OnClick()
        {
            onClick?.Invoke(this);
        }

        public virtual void OnHoverEntry()
        {
            IsHovered = true;
            // Runs only while idle, in the LEAVE state and not selected; if the pointer has
            // already left when ENTRY ends, LEAVE follows after the delay.
            if (m_hoverUnhoverAnimations != null && !m_hoverUnhoverAnimations.Animating && m_hoverUnhoverAnimations.m_currentState == UIAnimationType.LEAVE && !m_isSelected)
            {
                m_hoverUnhoverAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    if (!IsHovered)
                    {
                        StartCoroutine(WaitToHover(UIAnimationType.LEAVE));
                    }
                });
            }
        }

        public virtual void OnHoverExit()
        {
            IsHovered = false;
            // Mirrors OnHoverEntry: if the pointer came back during LEAVE, ENTRY is replayed after
            // the delay.
            if (m_hoverUnhoverAnimations != null && !m_hoverUnhoverAnimations.Animating && m_hoverUnhoverAnimations.m_currentState == UIAnimationType.ENTRY && !m_isSelected)
            {
                m_hoverUnhoverAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                {
                    if (IsHovered)
                    {
                        StartCoroutine(WaitToHover(UIAnimationType.ENTRY));
                    }
                });
            }
        }
        
        /// <summary>
        /// Plays the given animation after m_leaveHoverTiming without checking IsHovered again.
        /// </summary>
        protected virtual IEnumerator WaitToHover(UIAnimationType p_hoverAnimType)
        {
            yield return new WaitForSeconds(m_leaveHoverTiming);
            m_hoverUnhoverAnimations.PlayAnimations(p_hoverAnimType);
        }
    }
}
