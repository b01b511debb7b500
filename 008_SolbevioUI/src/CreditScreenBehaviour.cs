/*
 * Runs the credits scene: Start picks title or credits music from CreditValues.FROM_MENU, plays
 * the fade's LEAVE animations and starts CreditsAnim. That coroutine scrolls m_textParent upward
 * at m_textmoveSpeed units per second through m_creditSteps, firing each step's background
 * animations at set fractions of its duration and its exitEvent when it ends. After the last step
 * it waits three seconds, then either returns to the menu itself or shows a prompt and waits for a
 * key before loading the end screen. Both exits fade in, stop all music, load a scene and clear
 * FROM_MENU.
 */
using System;
using System.Collections;
using I2.Loc;
using LZTween;
using NaughtyAttributes;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Solbevio.Audio;
using Solbevio.Save;
using Solbevio.Utilities;
using Random = UnityEngine.Random;

namespace Solbevio.UI
{
    public class CreditScreenBehaviour : MonoBehaviour
    {
        [SerializeField] private AspectRatioFitter m_ratioFitter;
        [SerializeField] private Button            m_backBTN;
        [SerializeField] private UIAnimationBehaviour m_backBTNAnim;
        [SerializeField] private UIAnimationBehaviour m_fadeAnim;
        [SerializeField] private UIAnimationBehaviour movePanelTopToCenter;
        [SerializeField] private VerticalLayoutGroup  m_textverticalLayout;
        [SerializeField] private RectTransform        m_textParent;
        [SerializeField] private CanvasGroup          m_textParentCanvasGroup;
        [SerializeField] private CreditStep[]         m_creditSteps;
        [SerializeField] private float                m_textmoveSpeed = 25;
        [SerializeField] private float                m_delayToStart  = 1.5f;
        [SerializeField] private TextMeshProUGUI      m_textFinalThanks;
        [SerializeField] private UIAnimationBehaviour m_clickToContinueAnim;

        /// <summary>
        /// Index of the active step; the scroll loop ends once it reaches m_creditSteps.Length.
        /// </summary>
        private int m_currentCredit;

        [System.Serializable]
        public class AnimTime
        {
            /// <summary>
            /// Compared with l_time / duration, so with percent 0.5 and a 8 s step the animation
            /// plays once 4 s have passed.
            /// </summary>
            public float                  percent;
            public UIAnimationBehaviour bgAnim;
        }

        [System.Serializable]
        public class CreditStep
        {
            public RectTransform textRect;
            /// <summary>
            /// Overwritten at runtime with the step's measured scroll time, so any inspector value
            /// is replaced.
            /// </summary>
            public float         duration;
            /// <summary>
            /// Index of the next bgAnim entry to fire; entries are checked in array order, at most
            /// one per frame, so an entry waits until every earlier one has fired.
            /// </summary>
            public int           currentAnim;
            public AnimTime[]    bgAnim;
            public UnityEvent    exitEvent;
        }

        /// <summary>
        /// Seconds spent in the current step, reset to 0 at each step boundary.
        /// </summary>
        [SerializeField, ReadOnly] private float   l_time;
        /// <summary>
        /// Working copy of the scrolled position, advanced each frame and written back to
        /// m_textParent.
        /// </summary>
        private                            Vector2 l_tempPosition;

        public bool IsRunningOnSteamDeck()
        {
            return SteamManager.Initialized && Steamworks.SteamUtils.IsSteamRunningOnSteamDeck();
        }

        private void Start()
        {
            if (IsRunningOnSteamDeck())
            {
                // 1.6 is the 16:10 shape of the Steam Deck screen.
                m_ratioFitter.aspectRatio = 1.6f;
            }

            EventSystem.current.SetSelectedGameObject(null);
            if (CreditValues.FROM_MENU)
            {
                AudioManager.Instance.PlayMusic(MusicID.TITLE);
            }
            else
            {
                AudioManager.Instance.PlayMusic(MusicID.CREDITS);
            }

            m_fadeAnim.PlayAnimations(UIAnimationType.LEAVE, () =>
            {
                if (CreditValues.FROM_MENU)
                {
                    // Only when the credits were opened from the menu do the back button appear
                    // and the final thanks text get hidden.
                    m_backBTNAnim.PlayEnteryAnimations();
                    m_textFinalThanks.enabled = false;
                }
            });
            StartCoroutine(CreditsAnim());
        }

        public void BackToMenu()
        {
            EventSystem.current.SetSelectedGameObject(null);
            // Disabling the button stops repeated clicks from starting the fade and scene load
            // again.
            m_backBTN.interactable = false;
            m_fadeAnim.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                AudioManager.Instance.StopAllMusic();
                SceneManager.LoadScene("SCN_Menu");
            });

            CreditValues.FROM_MENU = false;
        }

        public void GoToEndScreen()
        {
            m_fadeAnim.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                AudioManager.Instance.StopAllMusic();
                SceneManager.LoadScene("SCN_EndScreen");
            });

            CreditValues.FROM_MENU = false;
        }

        private IEnumerator CreditsAnim()
        {
            movePanelTopToCenter.PlayEnteryAnimations();
            yield return new WaitForSeconds(m_delayToStart);
            // The start position is captured only after the delay, so the scroll continues from
            // wherever the text sits then.
            l_tempPosition = m_textParent.anchoredPosition;
            yield return null;

            // Forcing the layout pass and waiting a frame gives the text rects their final
            // positions before distances are measured.
            m_textverticalLayout.CalculateLayoutInputVertical();
            m_textverticalLayout.SetLayoutVertical();
            yield return null;

            m_textParentCanvasGroup.alpha = 1;
            m_creditSteps[m_currentCredit].currentAnim = 0;
            // Duration is the distance from the step's textRect to this object, both in the text
            // parent's parent space, over the speed; 500 units at 25 units per second gives 20 s.
            m_creditSteps[m_currentCredit].duration = Vector2.Distance(m_textParent.parent.InverseTransformPoint(m_creditSteps[m_currentCredit].textRect.position), m_textParent.parent.InverseTransformPoint(transform.position)) / m_textmoveSpeed;

            l_time = 0;

            while (m_currentCredit < m_creditSteps.Length)
            {
                l_tempPosition.y += m_textmoveSpeed * Time.deltaTime;
                m_textParent.anchoredPosition = l_tempPosition;
                l_time += Time.deltaTime;

                float currentAnimPercent = l_time / m_creditSteps[m_currentCredit].duration;

                if (m_creditSteps[m_currentCredit].currentAnim < m_creditSteps[m_currentCredit].bgAnim.Length
                 && currentAnimPercent >= m_creditSteps[m_currentCredit].bgAnim[m_creditSteps[m_currentCredit].currentAnim].percent)
                {
                    m_creditSteps[m_currentCredit].bgAnim[m_creditSteps[m_currentCredit].currentAnim].bgAnim.PlayEnteryAnimations();
                    m_creditSteps[m_currentCredit].currentAnim++;
                }

                // Resetting l_time to 0 drops any overshoot past the duration.
                if (l_time >= m_creditSteps[m_currentCredit].duration)
                {
                    l_time = 0;
                    m_creditSteps[m_currentCredit].exitEvent?.Invoke();

                    m_currentCredit++;

                    if (m_currentCredit < m_creditSteps.Length)
                    {
                        m_creditSteps[m_currentCredit].currentAnim = 0;
                        // The next textRect has already scrolled, so this measures only the
                        // distance still left to travel.
                        m_creditSteps[m_currentCredit].duration = Vector2.Distance(m_textParent.parent.InverseTransformPoint(m_creditSteps[m_currentCredit].textRect.position), m_textParent.parent.InverseTransformPoint(transform.position)) / m_textmoveSpeed;
                    }
                }

                yield return null;
            }

            float l_waitTime;

            // If the fade is still animating, even a menu visit falls through to the
            // click-to-continue branch.
            if (CreditValues.FROM_MENU && m_fadeAnim.Animating == false)
            {
                l_waitTime = 0f;

                while (l_waitTime < 3f)
                {
                    // Yielding before adding deltaTime means the wait spans about three seconds of
                    // rendered frames.
                    yield return null;
                    l_waitTime += Time.deltaTime;
                }

                BackToMenu();
            }
            else
            {
                l_waitTime = 0f;

                while (l_waitTime < 3f)
                {
                    yield return null;
                    l_waitTime += Time.deltaTime;
                }

                m_clickToContinueAnim.PlayEnteryAnimations();

                while (true)
                {
                    // Input.anyKeyDown is true in the frame any key or mouse button is pressed;
                    // breaking after GoToEndScreen ends the coroutine.
                    if (Input.anyKeyDown)
                    {
                        GoToEndScreen();
                        break;
                    }

                    yield return null;
                }
            }
        }
    }
}
