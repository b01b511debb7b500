/*
 * Drives the map screen: opening and closing animations, a hover hint for one route, and the
 * go-to-route button. Show plays the overlay entry, then the close button and the sign. Hide plays
 * them back out and can resume GameTime once the overlay has left. ShowRouteHint and HideRouteHint
 * share m_isHoveringRoute, so a hover change made while the hint animation runs is replayed
 * afterwards. SetRouteTexts sorts the found cards into a card list and a creature list, then
 * restarts the carousel coroutine. The carousel cycles through the creature list and uses
 * SetupSolbevio and UpdateSolbevioListHighlight to swap the image and the highlighted name.
 */
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class MapUI : MonoBehaviour
    {
        [SerializeField]
        private Color m_highlightColor = Color.yellow;
        [SerializeField]
        private Color m_defaultColor = Color.white;

        /// <summary>
        /// Seconds WaitToHover waits before playing the hint animation that was missed while the
        /// opposite one was running.
        /// </summary>
        [SerializeField]
        private float m_hoverLeaveDelay = 0.1f;

        [Header("Design"),SerializeField]
        private float m_goToRouteButtonDelayTiming;
        [SerializeField]
        private float m_switchSolbevioTiming;
        [SerializeField]
        private Color m_routeCardsTitleColor;

        [Header("Components"), SerializeField]
        private Button m_goToExplorationButton;
        [SerializeField]
        private Button m_closeButton;
        [SerializeField]
        private Image m_routeImage;
        [SerializeField]
        private Image m_solbevioImage;
        [SerializeField]
        private TextMeshProUGUI m_routeNameText;
        [SerializeField]
        private TextMeshProUGUI m_solbevioNameText;
        [SerializeField]
        private TextMeshProUGUI m_routeSolbeviosText;
        [SerializeField]
        private TextMeshProUGUI m_routeCardsText;
        [SerializeField]
        private TextMeshProUGUI m_eventText;
        [SerializeField]
        private MultiElementSizeMatcher m_sizeMatcherRouteCardsFrame;
        [SerializeField]
        private MultiElementSizeMatcher m_sizeMatcherRouteSolbeviosFrame;
        [SerializeField]
        private HoverHintManager m_generalHoverHintManager;
        [SerializeField]
        private CanvasGroup m_routeSolbeviosListCanvasGroup;
        [SerializeField]
        private CanvasGroup m_routeSolbeviosPhotoCanvasGroup;

        [Header("Localization"), SerializeField]
        private LocalizedString m_cardsLocalizedString;
        [SerializeField]
        private LocalizedString m_solbeviosLocalizedString;
        [SerializeField]
        private LocalizedString m_newEventLocalizedString;

        [Header("Soot"), SerializeField]
        private Color m_standardTitleColor;
        [SerializeField]
        private Color m_sootTitleColor;
        [SerializeField]
        private GameObject m_sootIconGO;
        [SerializeField]
        private List<GameObject> m_sootLevelGameObjects;

        [Header("Animations"), SerializeField]
        private UIAnimationBehaviour m_overlayAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_signEntryLeaveAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_signLoopAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_closeMapButtonAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_goToRouteButtonEnableDisableAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_goToRouteButtonClickAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_routeHoverHintEnableDisableAnimations;
        [SerializeField]
        private UIAnimationBehaviour m_switchSolbevioAnimations;

        /// <summary>
        /// Handle of the running carousel, kept so that SetRouteTexts can stop the old carousel
        /// before it starts a new one.
        /// </summary>
        private Coroutine m_solbevioCarrouselCoroutine;
        /// <summary>
        /// Parallel lists with the same index: a creature entry and its display name. Both are
        /// rebuilt in SetRouteTexts. The bool in each pair chooses between the real name or art and
        /// "???" or black art.
        /// </summary>
        private List<(CardDataConfig, bool)> m_currentRouteSolbevios = new List<(CardDataConfig, bool)>();
        private List<string> m_currentRouteSolbevioNames = new List<string>();

        public bool IsAnimatingGoToRouteButton => m_goToRouteButtonEnableDisableAnimations.Animating;
        public Button CloseMapButton => m_closeButton;
        private StringBuilder l_stringCards = new StringBuilder();
        private int l_cardCount;
        /// <summary>
        /// Bottom padding for the cards frame size matcher: 150 when an event line is shown, 100
        /// otherwise.
        /// </summary>
        private Vector2 l_paddingWithEvent = new Vector2(0f, 150f);
        private Vector2 l_paddingWithoutEvent = new Vector2(0f, 100f);
        private string l_routeName;
        /// <summary>
        /// Set by SetRouteTexts and read frames later by AdjustDynamicLayouts to decide whether to
        /// position the event text.
        /// </summary>
        private bool l_showEvent;
        private StringBuilder l_stringEvents = new StringBuilder();

        private StringBuilder l_stringSolbevios = new StringBuilder();
        /// <summary>
        /// Latest pointer state over a route. Animation callbacks read it to decide whether to play
        /// the opposite hint animation.
        /// </summary>
        private bool m_isHoveringRoute;

        private void Awake()
        {
            m_goToExplorationButton.onClick.AddListener(ClickGoToExploreButton);
        }

        /// <summary>
        /// Invoked when go to exploration button is pressed.
        /// </summary>
        public Action OnGoToRouteButtonClicked;
        
        public void ClickGoToExploreButton()
        {
            // Close and go buttons are disabled first, so the map cannot be closed or the click
            // repeated during the click animation. The go button is hidden only when that
            // animation ends, while OnGoToRouteButtonClicked fires right away.
            m_closeButton.interactable = false;

            Singleton<AudioManager>.Instance.Play(SFX.FollowRoute);

            m_goToExplorationButton.interactable = false;

            m_goToRouteButtonClickAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                SetGoToRouteButtonState(false);
            });

            OnGoToRouteButtonClicked?.Invoke();
        }

        /// <summary>
        /// Acts only when the enable/disable animation is idle and in the opposite state. Repeated
        /// calls with the same value, or calls during an animation, are therefore dropped.
        /// Disabling still clears interactable in every case.
        /// </summary>
        public void SetGoToRouteButtonState(bool p_state)
        {
            if (p_state)
            {
                if (m_goToRouteButtonEnableDisableAnimations.m_currentState.Equals(UIAnimationType.LEAVE) && !m_goToRouteButtonEnableDisableAnimations.Animating)
                {
                    m_goToExplorationButton.interactable = true;
                    m_goToRouteButtonEnableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY);
                }
            }
            else
            {
                m_goToExplorationButton.interactable = false;
                if (m_goToRouteButtonEnableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && !m_goToRouteButtonEnableDisableAnimations.Animating)
                {
                    m_goToRouteButtonEnableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE);
                }
            }
        }

        public void Show()
        {
            // The object is activated before any animation, and the close button is re-enabled
            // because ClickGoToExploreButton leaves it disabled.
            gameObject.SetActive(true);
            m_closeButton.interactable = true;

            // Order: overlay entry first; then the close button and sign entry together; the sign
            // loop after the sign entry. An open card hover window is closed at the end.
            m_overlayAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                m_closeMapButtonAnimations.PlayAnimations(UIAnimationType.ENTRY);
                m_signEntryLeaveAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    m_signLoopAnimations.PlayEnteryAnimations();
                });

                if (m_generalHoverHintManager.IsCardUnderHover)
                {
                    m_generalHoverHintManager.HideWindow();
                }
            });
        }

        public void Hide(bool p_resume = false)
        {
            m_signEntryLeaveAnimations.PlayAnimations(UIAnimationType.LEAVE);
            m_closeMapButtonAnimations.PlayAnimations(UIAnimationType.LEAVE);
            // The go button and the route hint leave only if they are currently entered, which
            // avoids replaying a leave on hidden parts.
            if (m_goToRouteButtonEnableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                m_goToRouteButtonEnableDisableAnimations.PlayLeaveAnimations();
            }

            if (m_routeHoverHintEnableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                m_routeHoverHintEnableDisableAnimations.PlayLeaveAnimations();
            }

            // Deactivation and the optional GameTime.Resume wait until the overlay leave has
            // finished.
            m_overlayAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
            {
                gameObject.SetActive(false);
                if (p_resume)
                {
                    GameTime.Resume();
                }
            });
        }

        public void CloseMap()
        {
            Singleton<UIManager>.Instance.CloseMap();
        }


        public void ShowRouteHint(RouteDataConfig p_route, List<(CardDataConfig, bool)> p_foundCards, RouteCatalogueConfig p_catalogue, bool p_isSootRoute, string p_eventDescription)
        {
            m_isHoveringRoute = true;

            m_routeCardsText.color = p_isSootRoute ? m_sootTitleColor : m_standardTitleColor;

            m_sootIconGO.SetActive(p_isSootRoute);

            // For example, with SOOT_LEVEL 2 and four level objects, indices 0 and 1 are on and 2
            // and 3 are off. All are off on a non-soot route.
            for (int i = 0; i < m_sootLevelGameObjects.Count; i++)
            {
                m_sootLevelGameObjects[i].SetActive(p_isSootRoute && i < SootValues.SOOT_LEVEL);
            }

            // Routes with an unlocker other than None hide the creature list and photo.
            // SetRouteTexts shows the route description instead.
            m_routeSolbeviosListCanvasGroup.alpha = p_route.routeUnlocker.Equals(RouteUnlocker.None) ? 1 : 0;
            m_routeSolbeviosPhotoCanvasGroup.alpha = p_route.routeUnlocker.Equals(RouteUnlocker.None) ? 1 : 0;

            SetupRouteHintData(p_route);
            SetRouteTexts(p_route, p_foundCards, p_catalogue, p_eventDescription);
            // Layouts are resized a few frames later, after the new texts have been assigned.
            StartCoroutine(AdjustDynamicLayouts());

            // If the hint is busy or already shown, only its data is refreshed. If the pointer
            // left during the entry, the callback schedules a delayed leave.
            if (m_routeHoverHintEnableDisableAnimations != null
                && !m_routeHoverHintEnableDisableAnimations.Animating
                && m_routeHoverHintEnableDisableAnimations.m_currentState == UIAnimationType.LEAVE)
            {
                m_routeHoverHintEnableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    if (!m_isHoveringRoute)
                    {
                        StartCoroutine(WaitToHover(UIAnimationType.LEAVE));
                    }
                });
            }
        }

        public void HideRouteHint()
        {
            m_isHoveringRoute = false;

            if (m_routeHoverHintEnableDisableAnimations != null
                && !m_routeHoverHintEnableDisableAnimations.Animating
                && m_routeHoverHintEnableDisableAnimations.m_currentState == UIAnimationType.ENTRY)
            {
                // After leaving, the frames are reset to zero size. If the pointer came back
                // during the leave, an entry is replayed after the delay.
                m_routeHoverHintEnableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                {
                    StartCoroutine(ResetDynamicLayouts());
                    if (m_isHoveringRoute)
                    {
                        StartCoroutine(WaitToHover(UIAnimationType.ENTRY));
                    }
                });
            }
        }

        /// <summary>
        /// Plays the requested animation without checking the hover flag again, and refits the
        /// layouts for it.
        /// </summary>
        private IEnumerator WaitToHover(UIAnimationType p_hoverAnimType)
        {
            yield return new WaitForSeconds(m_hoverLeaveDelay);
            StartCoroutine(AdjustDynamicLayouts());
            m_routeHoverHintEnableDisableAnimations.PlayAnimations(p_hoverAnimType);
        }

        /// <summary>
        /// Waits two frames before fitting the frames to the new text, and two more before placing
        /// the event text below the resized cards text.
        /// </summary>
        private IEnumerator AdjustDynamicLayouts()
        {
            yield return null;
            yield return null;

            m_sizeMatcherRouteCardsFrame.UpdateAllTargetSizes();
            m_sizeMatcherRouteSolbeviosFrame.UpdateAllTargetSizes();

            yield return null;
            yield return null;

            if (l_showEvent)
            {
                SetEventsPosition();
            }
        }

        private void SetEventsPosition()
        {
            // The event text's y is set to the cards text's bottom edge. For example, a cards text
            // at y -20 with height 180 places the event text at y -200.
            float l_desiredPosition = m_routeCardsText.rectTransform.anchoredPosition.y - m_routeCardsText.rectTransform.rect.height;
            m_eventText.rectTransform.anchoredPosition = new Vector2(m_eventText.rectTransform.anchoredPosition.x, l_desiredPosition);
            m_eventText.enabled = true;
        }

        private IEnumerator ResetDynamicLayouts()
        {
            // Shrinks both frames to zero while the hint is hidden, so the next entry starts from
            // a collapsed frame.
            m_sizeMatcherRouteCardsFrame.UpdateAllTargetSizes(Vector2.zero);
            m_sizeMatcherRouteSolbeviosFrame.UpdateAllTargetSizes(Vector2.zero);

            yield return null;
            yield return null;
        }

        private void SetupRouteHintData(RouteDataConfig p_route)
        {
            // The name is assigned again in SetRouteTexts.
            m_routeImage.sprite = p_route.icon;
            m_routeNameText.text = p_route.FormatedRouteName;
        }

        private void SetRouteTexts(RouteDataConfig p_route, List<(CardDataConfig, bool)> p_foundCards, RouteCatalogueConfig p_catalogue, string p_eventDescription)
        {
            m_routeNameText.text = p_route.FormatedRouteName;
            // Every buffer, list and text is cleared so that nothing from the previously hovered
            // route remains.
            l_stringCards.Clear();
            m_currentRouteSolbevios.Clear();
            m_currentRouteSolbevioNames.Clear();
            m_routeSolbeviosText.text = "";
            m_routeCardsText.text = "";

            if (!string.IsNullOrEmpty(p_eventDescription))
            {
                l_stringEvents.Clear();

                // Event block: a blank line, the localized header, then the description.
                l_stringEvents.AppendLine("");
                l_stringEvents.AppendLine(m_newEventLocalizedString);
                l_stringEvents.AppendLine(p_eventDescription);

                m_eventText.text = l_stringEvents.ToString();
                m_sizeMatcherRouteCardsFrame.m_padding = l_paddingWithEvent;
                l_showEvent = true;
            }
            else
            {
                m_sizeMatcherRouteCardsFrame.m_padding = l_paddingWithoutEvent;
                m_eventText.enabled = false;
                l_showEvent = false;
            }

            // Locked routes show only their description. The creature lists were cleared above, so
            // a carousel that is still running ends at its next switch through its count check.
            if (!p_route.routeUnlocker.Equals(RouteUnlocker.None))
            {
                m_routeCardsText.text = p_route.routeDescription;
                return;
            }

            // With no found cards, the carousel stops and the creature image and name are blanked.
            // The list texts stay empty.
            if (p_foundCards.Count == 0)
            {
                if (m_solbevioCarrouselCoroutine != null)
                {
                    StopCoroutine(m_solbevioCarrouselCoroutine);
                }

                SetupSolbevio(-1);
                return;
            }

            l_stringCards.AppendLine($"<color=#{ColorUtility.ToHtmlStringRGB(m_routeCardsTitleColor)}>{m_cardsLocalizedString}</color>");
            l_cardCount = 0;
            for (int i = 0; i < p_foundCards.Count; i++)
            {
                if (p_foundCards[i].Item1 == null)
                {
                    continue;
                }

                // Creature and legendary cards go to the carousel. Route cards are listed under
                // the name of the route the catalogue maps them to. All other cards are listed and
                // counted.
                if (p_foundCards[i].Item1.Tag.HasFlag(CardTag.Solbevio) || p_foundCards[i].Item1.Tag.HasFlag(CardTag.Legendary))
                {
                    m_currentRouteSolbevios.Add(p_foundCards[i]);
                    m_currentRouteSolbevioNames.Add(p_foundCards[i].Item2 ? p_foundCards[i].Item1.NewCardName : "???");
                }
                else if (p_foundCards[i].Item1.Tag.HasFlag(CardTag.Route))
                {
                    l_routeName = p_catalogue.GetRouteByCard(p_foundCards[i].Item1)?.FormatedRouteName;
                    l_stringCards.AppendLine(@"\u2022 " + (p_foundCards[i].Item2 ? $"{l_routeName}" : "???"));
                }
                else
                {
                    l_stringCards.AppendLine(@"\u2022 " + (p_foundCards[i].Item2 ? $"{p_foundCards[i].Item1.NewCardName}" : "???"));
                    l_cardCount += 1;
                }
            }

            // The cards text is set only when at least one ordinary card exists. Found route cards
            // alone leave it empty. For example, two route cards and nothing else give a count of
            // 0.
            if (l_cardCount > 0)
            {
                m_routeCardsText.text = l_stringCards.ToString();
            }

            // Stopping the old carousel mid-switch could leave the switch animation half played,
            // so it is stopped and snapped to its final transforms.
            if (m_solbevioCarrouselCoroutine != null)
            {
                StopCoroutine(m_solbevioCarrouselCoroutine);
                m_switchSolbevioAnimations.StopAllAnimations();
                m_switchSolbevioAnimations.SetFinalTransforms();
            }

            // Unity cannot start a coroutine on an inactive GameObject, so the object is activated
            // first.
            gameObject.SetActive(true);
            m_solbevioCarrouselCoroutine = StartCoroutine(SolbeviosCarrousel());
        }

        /// <summary>
        /// Header, then one line per name. For example, with names A, B and C and index 1, B is
        /// bold in the highlight colour and A and C use the default colour. An index of -1
        /// highlights no name.
        /// </summary>
        private void UpdateSolbevioListHighlight(int p_activeIndex)
        {
            if(m_currentRouteSolbevioNames.Count == 0)
            {
                m_routeSolbeviosText.text = "";
                return;
            }

            l_stringSolbevios.Clear();

            l_stringSolbevios.AppendLine($"<color=#{ColorUtility.ToHtmlStringRGB(m_highlightColor)}>{m_solbeviosLocalizedString}</color>");

            for (int i = 0; i < m_currentRouteSolbevioNames.Count; i++)
            {
                if (i == p_activeIndex)
                {
                    l_stringSolbevios.AppendLine($"<b><color=#{ColorUtility.ToHtmlStringRGB(m_highlightColor)}>\\u2022 {m_currentRouteSolbevioNames[i]}</color></b>");
                }
                else
                {
                    l_stringSolbevios.AppendLine($"<color=#{ColorUtility.ToHtmlStringRGB(m_defaultColor)}>\\u2022 {m_currentRouteSolbevioNames[i]}</color>");
                }
            }

            m_routeSolbeviosText.text = l_stringSolbevios.ToString();
        }

        /// <summary>
        /// Cycles creatures endlessly; with one creature it shows it and stops. Time does not
        /// accumulate while a switch animation plays, so each creature stays fully visible for
        /// m_switchSolbevioTiming.
        /// </summary>
        private IEnumerator SolbeviosCarrousel()
        {
            if (m_currentRouteSolbevios.Count == 0)
            {
                SetupSolbevio(-1);
                UpdateSolbevioListHighlight(-1);
                yield break;
            }

            int l_currentSolbevioIndex = 0;
            SetupSolbevio(l_currentSolbevioIndex);
            UpdateSolbevioListHighlight(l_currentSolbevioIndex);

            if (m_currentRouteSolbevios.Count <= 1)
            {
                yield break;
            }

            float l_timeCounter = 0;

            while (true)
            {
                if (!m_switchSolbevioAnimations.Animating)
                {
                    l_timeCounter += Time.deltaTime;
                }
                yield return null;

                // The index wraps with the modulo; with three creatures it goes 0, 1, 2, 0. The
                // entry animation covers the swap: image and highlight change in its callback,
                // then the leave animation reveals them.
                if (l_timeCounter >= m_switchSolbevioTiming)
                {
                    l_timeCounter = 0;
                    // The list can become empty if SetRouteTexts cleared it while this coroutine
                    // kept running.
                    if (m_currentRouteSolbevios.Count > 0)
                    {
                        l_currentSolbevioIndex = (l_currentSolbevioIndex + 1) % m_currentRouteSolbevios.Count;
                    }
                    else
                    {
                        yield break;
                    }

                    m_switchSolbevioAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
                    {
                        SetupSolbevio(l_currentSolbevioIndex);
                        UpdateSolbevioListHighlight(l_currentSolbevioIndex);
                        m_switchSolbevioAnimations.PlayAnimations(UIAnimationType.LEAVE);
                    });
                }
            }
        }

        private void SetupSolbevio(int p_solbevioIndex)
        {
            // An index of -1, or any index out of range, hides the image and clears the name.
            if (m_currentRouteSolbevios.Count <= 0 || p_solbevioIndex < 0 || p_solbevioIndex >= m_currentRouteSolbevios.Count)
            {
                m_solbevioImage.enabled = false;
                m_solbevioNameText.text = "";
                return;
            }

            m_solbevioImage.enabled = true;

            (CardDataConfig, bool) l_solbevio = m_currentRouteSolbevios[p_solbevioIndex];

            m_solbevioImage.sprite = l_solbevio.Item1.MainArt(CardRarity.NORMAL);
            // Entries whose bool is false show "?" as the name and the normal art tinted black.
            m_solbevioNameText.text = l_solbevio.Item2 ? l_solbevio.Item1.NewCardName : "?";
            m_solbevioImage.color = l_solbevio.Item2 ? Color.white : Color.black;
        }
    }
}
