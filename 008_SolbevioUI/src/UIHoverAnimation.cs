/*
 * Drives hover feedback for a UI element. Explicit hover calls and event-system select/deselect
 * all route into SetHover, which records the hover state, requests an entry or leave animation,
 * fires the inspector events and can play hover audio through AudioManager. An animation starts
 * only when the animator is idle and showing the opposite state. When one finishes, its callback
 * compares the stored hover flag and, after m_transitionDelay, plays the opposite animation if the
 * hover state changed meanwhile. Click audio is played separately through PlayClick.
 */
using FMODUnity;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Solbevio.UI
{
    public class UIHoverAnimation : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public bool CanPlaySound { get; set; } = true;

        [SerializeField] float m_transitionDelay = 0.1f;
        [SerializeField] private EventReference m_clickAudio;
        [SerializeField, ShowIf(nameof(m_playHoverAudio))] private EventReference m_hoverEnterAudio;
        [SerializeField, ShowIf(nameof(m_playHoverAudio))] private EventReference m_hoverExitAudio;
        [SerializeField] protected bool m_isMenu;
        [SerializeField] bool m_is3DAudio;
        [SerializeField] bool m_isCanvasOverlay;

        [SerializeField] bool m_useLocalPos;
        [SerializeField] RectTransform m_3dSoundOrigin;
        [SerializeField] bool m_playHoverAudio = true;
        [SerializeField] bool m_playClickAudio = true;
        [SerializeField] private UnityEvent OnHoverEnter;
        [SerializeField] private UnityEvent OnHoverExit;

        private Vector3 l_soundPos;
        /// <summary>
        /// Recomputed on every read. It uses the local or world position of m_3dSoundOrigin,
        /// falling back to this transform. Overlay canvases treat that point as screen coordinates
        /// and convert it through Camera.main. Otherwise depth is flattened, so a world position of
        /// (120, 40, 5) becomes (120, 40, 0).
        /// </summary>
        protected Vector3 SoundPos
        {
            get
            {
                if (m_useLocalPos)
                {
                    l_soundPos = m_3dSoundOrigin == null ? transform.localPosition : m_3dSoundOrigin.localPosition;
                }
                else
                {
                    l_soundPos = m_3dSoundOrigin == null ? transform.position : m_3dSoundOrigin.position;
                }
                if (m_isCanvasOverlay)
                {
                    l_soundPos = Camera.main.ScreenToWorldPoint(l_soundPos);
                }
                else
                {
                    l_soundPos.z = 0;
                }
                return l_soundPos;
            }
        }

        [SerializeField] UIAnimationBehaviour m_hoverAnimations;

        private bool m_isHovered;
        private Coroutine m_transitionCoroutine;

        public void HoverEnter()
        {
            SetHover(true);
        }

        public void HoverExit()
        {
            SetHover(false);
        }
        /// <summary>
        /// The hover flag is set before HandleAnimation so that completion callbacks see the latest
        /// state. Hover audio also requires the component to be enabled, while the animation and
        /// events run regardless.
        /// </summary>
        private void SetHover(bool p_state)
        {
            if (p_state)
            {
                m_isHovered = true;
                HandleAnimation(UIAnimationType.ENTRY);
                OnHoverEnter?.Invoke();
                if (m_playHoverAudio && enabled && CanPlaySound)
                {
                    if (m_is3DAudio)
                    {
                        AudioManager.Instance.Play(m_hoverEnterAudio, SoundPos, m_isMenu);
                    }
                    else
                    {
                        AudioManager.Instance.Play(m_hoverEnterAudio, m_isMenu);
                    }
                }
            }
            else
            {
                m_isHovered = false;
                HandleAnimation(UIAnimationType.LEAVE);
                OnHoverExit?.Invoke();
                if (m_playHoverAudio && enabled && CanPlaySound)
                {
                    if (m_is3DAudio)
                    {
                        AudioManager.Instance.Play(m_hoverExitAudio, SoundPos, m_isMenu);
                    }
                    else
                    {
                        AudioManager.Instance.Play(m_hoverExitAudio, m_isMenu);
                    }
                }
            }
        }
        public void PlayClick()
        {
            // Unlike hover audio, click audio is not gated on the component being enabled.
            if (!m_playClickAudio || !CanPlaySound) return;
            if (m_is3DAudio)
            {
                AudioManager.Instance.Play(m_clickAudio, SoundPos, m_isMenu);
            }
            else
            {
                AudioManager.Instance.Play(m_clickAudio, m_isMenu);
            }
        }
        private void HandleAnimation(UIAnimationType p_targetAnimation)
        {
            // Cancels any pending delayed transition so that an animation scheduled for an older
            // hover state does not run after the state has changed again.
            if (m_transitionCoroutine != null)
            {
                StopCoroutine(m_transitionCoroutine);
                m_transitionCoroutine = null;
            }
            if (m_hoverAnimations != null)
            {
                if (p_targetAnimation == UIAnimationType.ENTRY)
                {
                    // A request made while the animator is busy is dropped rather than queued. The
                    // running animation's callback catches up instead. For example, after an enter
                    // followed by a quick exit, the exit is ignored; when the entry finishes,
                    // m_isHovered is false, so LEAVE is scheduled after the delay.
                    if (!m_hoverAnimations.Animating && m_hoverAnimations.m_currentState == UIAnimationType.LEAVE)
                    {
                        m_hoverAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                        {
                            if (!m_isHovered)
                            {
                                m_transitionCoroutine = StartCoroutine(WaitAndAnimate(UIAnimationType.LEAVE));
                            }
                        });
                    }
                }
                else
                {
                    // This mirrors the entry branch: a leave that completes while the element is
                    // hovered again schedules ENTRY.
                    if (!m_hoverAnimations.Animating && m_hoverAnimations.m_currentState == UIAnimationType.ENTRY)
                    {
                        m_hoverAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                        {
                            if (m_isHovered)
                            {
                                m_transitionCoroutine = StartCoroutine(WaitAndAnimate(UIAnimationType.ENTRY));
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Waits m_transitionDelay seconds (0.1 by default) and then retries through
        /// HandleAnimation, which re-checks the animator's state before playing anything.
        /// </summary>
        private IEnumerator WaitAndAnimate(UIAnimationType p_animationType)
        {
            yield return new WaitForSeconds(m_transitionDelay);
            HandleAnimation(p_animationType);
            m_transitionCoroutine = null;
        }

        /// <summary>
        /// Keyboard or gamepad selection gets the same animation, events and audio as hovering.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            SetHover(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            SetHover(false);
        }
    }
}
