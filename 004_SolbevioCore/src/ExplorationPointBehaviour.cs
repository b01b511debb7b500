/*
 * Drives one clickable point on the exploration map. It works out whether the point is a hub, a
 * blocker or a default point from its route config, and styles its sprites, colours and scale to
 * match. It reports mouse hover and clicks, plus a gamepad hold-to-confirm, to the map UI. It also
 * keeps per-point progress: enabled, visited, reachable, the cards to be found with their found
 * flags, and the ritual and capture chain. That progress is written and read under keys that start
 * with a caller-supplied index. The point can carry one timed event, whose countdown coroutine
 * runs on the EventsManager. Soot works in two steps: SetSoot marks the point as about to become
 * soot and picks a rift card, then TurnSoot clears that mark and ends the event.
 */
using FMODUnity;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Solbevio.InputSystem;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Solbevio.Core
{
    /// <summary>
    /// Implements the pointer enter, exit and down handlers so Unity's EventSystem routes hover and
    /// clicks on this object to SetHover and ClickRoute.
    /// </summary>
    public class ExplorationPointBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        public bool Visited => m_visited;
        public bool PointWillBecomeSoot => m_willBecomeSoot;
        /// <summary>
        /// Not stored here: every read asks ExplorationManager about this route config, so it
        /// reflects the shared corruption state of that config.
        /// </summary>
        public bool PointIsSoot => Singleton<ExplorationManager>.Instance.IsRouteCorrupted(m_routeDataConfig);
        /// <summary>
        /// True from the moment SetSoot runs until TurnSoot clears the pending flag, and from then
        /// on for as long as the manager reports the route corrupted.
        /// </summary>
        public bool WillBecomeSootOrIsSoot => m_willBecomeSoot || PointIsSoot;

        public bool IsSelected => m_isSelected;

        [HeaderAttribute("State")]
        [SerializeField] bool m_isSelected = default;
        /// <summary>
        /// When set, OnEnable asks the map manager to disable this route once the game has ended.
        /// </summary>
        [SerializeField] bool m_hideAfterGameEnd = default;
        /// <summary>
        /// Overwritten by SetupExplorationPointType in Start and UpdatePoint, so the inspector
        /// value only holds until one of those runs.
        /// </summary>
        [SerializeField] ExplorationPointType m_explorationPointType = default;

        [HeaderAttribute("Config")]
        [SerializeField] RouteDataConfig m_routeDataConfig = default;
        /// <summary>
        /// Suppresses the hover flag, audio, hint and animation, but leaving the point still hides
        /// the route hint.
        /// </summary>
        [SerializeField] bool m_hoverDisabled = default;
        /// <summary>
        /// Seconds the gamepad submit must be held. At zero the hold loop never runs, so the hold
        /// confirms on its first frame.
        /// </summary>
        [SerializeField] float m_holdDuration = 1f;
        [SerializeField] string m_gizmoDebugColor = "red";
        [SerializeField] float m_gizmoDebugPosition = 0.25f;
        /// <summary>
        /// Set by SetSoot and cleared by TurnSoot, CleanSoot and ResetPoint. While it is set,
        /// SetupExplorationPointVisuals leaves the soot objects as they are.
        /// </summary>
        [SerializeField] bool m_willBecomeSoot = default;

        [HeaderAttribute("Connections")]
        public List<ExplorationPointBehaviour> ConnectedPoints;

        [HeaderAttribute("Colors")]
        [SerializeField] Color m_canMoveToColor = default;
        [SerializeField] Color m_cannotMoveToColor = default;
        [SerializeField] Color m_defaultBGColor = default;
        [SerializeField] Color m_blockerColor = default;
        [SerializeField] Color m_blockerBGColor = default;
        [SerializeField] Color m_hubColor = default;
        [SerializeField] Color m_hubBGColor = default;
        [SerializeField] Color m_sootColor = default;

        [HeaderAttribute("Scales")]
        [SerializeField] Vector3 m_defaultRouteScale = default;
        [SerializeField] Vector3 m_blockerRouteScale = default;
        [SerializeField] Vector3 m_biggerRouteScale = default;

        [HeaderAttribute("Sprites")]
        [SerializeField] Sprite m_hubBorderSprite = default;
        [SerializeField] Sprite m_hubBGSprite = default;
        [SerializeField] Sprite m_defaultBorderSprite = default;
        [SerializeField] Sprite m_defaultBGSprite = default;
        [SerializeField] Sprite m_blockerBorderSprite = default;
        [SerializeField] Sprite m_blockerBGSprite = default;

        [HeaderAttribute("Animations")]
        [SerializeField] ObjectAnimationBehaviour m_hoverAnimations = default;
        [SerializeField] ObjectAnimationBehaviour m_cannotMoveToAnimations = default;
        /// <summary>
        /// The enable/disable animation plays ENTRY or EXIT, and the loop animation starts only
        /// from its completion callback.
        /// </summary>
        [SerializeField] ObjectAnimationBehaviour m_arrowEnableDisableAnimations = default;
        [SerializeField] ObjectAnimationBehaviour m_arrowLoopAnimations = default;
        [SerializeField] ObjectAnimationBehaviour m_blockerRemovedAnimation = default;
        [SerializeField] ObjectAnimationBehaviour m_routeUnlockedAnimation = default;
        [SerializeField] ObjectAnimationBehaviour m_routeSelectedAnimation = default;
        [SerializeField] ObjectAnimationBehaviour m_becameSootAnimation = default;

        [HeaderAttribute("References")]
        [SerializeField] SpriteRenderer m_mainArtRenderer = default;
        [SerializeField] CircleCollider2D m_collider = default;
        [SerializeField] SpriteRenderer m_borderRenderer = default;
        [SerializeField] SpriteRenderer m_bgRenderer = default;
        /// <summary>
        /// The route config that defines the hub. A point whose own config equals it becomes a Hub,
        /// and ShowInitialRouteLink looks for routes between it and this point.
        /// </summary>
        [SerializeField] RouteDataConfig m_hubRouteConfig = default;
        [SerializeField] SpriteRenderer m_nameSignImage = default;
        [SerializeField] GameObject m_legendarySolbevioIcon = default;
        [SerializeField] TextMeshPro m_routeNameText = default;
        [SerializeField] GameObject m_nameSignParent = default;
        /// <summary>
        /// The "_Progress" float on this sprite's material drives the fill while the gamepad submit
        /// is held. It runs from 0 (empty) to 1 (complete).
        /// </summary>
        [SerializeField] SpriteRenderer m_holdGamepadSprite = default;

        [HeaderAttribute("Soot")]
        [SerializeField] GameObject m_sootAuraGO = default;
        [SerializeField] GameObject m_sootIconGO = default;

        [HeaderAttribute("Event")]
        [SerializeField] GameObject m_eventGO = default;

        [HeaderAttribute("Debug")]
        [SerializeField] private string m_gizmoDebugName = default;

        /// <summary>
        /// Scratch map rebuilt by PopulateCardsToBeFound. It keeps the highest chance seen for each
        /// card.
        /// </summary>
        Dictionary<CardDataConfig, float> l_cardsPerChance = new Dictionary<CardDataConfig, float>();
        /// <summary>
        /// Replaced by each recipe-result lookup in PopulateCardsToBeFound. It is not merged.
        /// </summary>
        Dictionary<CardDataConfig, float> l_cardsThatSpawn = new Dictionary<CardDataConfig, float>();
        /// <summary>
        /// Ordered card list paired with a found flag. It is shown in the route hint, updated by
        /// AddCardFound, and saved and loaded with the point.
        /// </summary>
        List<(CardDataConfig, bool)> m_cardsToBeFound = new List<(CardDataConfig, bool)>();

        bool m_hovered = default;
        /// <summary>
        /// Set by EnablePoint and ResetPoint. CanMoveTo requires it for non-debug, non-blocker
        /// points.
        /// </summary>
        bool m_enabled = default;
        bool m_visited = default;
        /// <summary>
        /// Once true, every later EnablePoint call takes the hub branch and leaves the point
        /// disabled.
        /// </summary>
        bool m_hub = default;
        /// <summary>
        /// Once true, later EnablePoint calls keep taking the initial-route branch.
        /// </summary>
        bool m_initialRoute = default;
        /// <summary>
        /// Cached result of the last CanMoveTo that reached the final check. This cached value is
        /// what Save writes.
        /// </summary>
        bool m_canMoveTo = default;
        bool m_challengeCompleted = default;

        /// <summary>
        /// The seen flag becomes true whenever the point is visited and is never cleared here.
        /// Ritual-completed and captured are set only by the two Verify methods.
        /// </summary>
        bool m_stackaSeen = default;
        bool m_stackaRitualCompleted = default;
        bool m_stackaCaptured = default;

        /// <summary>
        /// Set only by DebugEnablePoint. It makes CanMoveTo return true for every point, blockers
        /// included.
        /// </summary>
        bool m_debugEnabled = default;

        /// <summary>
        /// Raised for accepted clicks and also for refused ones, apart from refusals ignored while
        /// the refusal animation is playing.
        /// </summary>
        public System.Action<ExplorationPointBehaviour> OnClick = default;
        public System.Action<ExplorationPointBehaviour> OnPointWillBecomeSoot = default;

        public bool DebugEnabled => m_debugEnabled;

        /// <summary>
        /// Set from outside. CanMoveTo combines it with m_enabled.
        /// </summary>
        public bool CanMoveToByRoute { get; set; }
        public RouteDataConfig RouteData => m_routeDataConfig;
        public ExplorationPointType ExplorationPointType => m_explorationPointType;
        public ObjectAnimationBehaviour BecameSootAnimation => m_becameSootAnimation;

        public CircleCollider2D Collider => m_collider;
        public bool Hovered => m_hovered;

        /// <summary>
        /// Rift card cached by GetSootRift, cleared by CleanSoot, and saved and restored as a
        /// SaveReference.
        /// </summary>
        public CardDataConfig LastSootRift { get; set; }

        /// <summary>
        /// Null means the point has no event. HasActiveEvent and most event methods test exactly
        /// this.
        /// </summary>
        EventDataBehavior m_eventDataBehavior = default;

        /// <summary>
        /// Seconds left on the event. EventTimer counts it down with GameTime's delta, and it is
        /// saved as a float.
        /// </summary>
        float m_eventTimer = 0;
        /// <summary>
        /// Set when an event should end while the player is on this point's board. The end is then
        /// deferred to the next OnChangeBoard or TurnSoot.
        /// </summary>
        bool m_eventMarkedToEnd = default;
        /// <summary>
        /// Started on the EventsManager instance, so deactivating this point's GameObject does not
        /// stop it. It must be stopped through that same instance.
        /// </summary>
        Coroutine m_eventTimerCoroutine = default;
        public bool HasActiveEvent => m_eventDataBehavior != null;

        Coroutine m_holdClickCoroutine = default;
        /// <summary>
        /// True while the gamepad submit is held on this hovered point. A repeated submit does not
        /// restart the hold.
        /// </summary>
        bool m_holdingClick = default;
        /// <summary>
        /// Fill value at the moment a reset begins, used as the start of the fade.
        /// </summary>
        float l_initial = default;

        /// <summary>
        /// FMOD event references played at the point's position when hover starts and ends.
        /// </summary>
        [SerializeField] EventReference m_paperHoverOn;
        [SerializeField] EventReference m_paperHoverOff;

        /// <summary>
        /// The type must be set before the visuals, because SetupExplorationPointVisuals switches
        /// on it.
        /// </summary>
        private void Start()
        {
            SetupExplorationPointType();
            SetupExplorationPointVisuals();
            Singleton<BoardManager>.Instance.OnChangeBoard += OnChangeBoard;
        }

        private void OnEnable()
        {
            // Rewinds the selected and arrow animations each time the object is enabled, then
            // replays the arrow entry only if the point is currently reachable.
            m_routeSelectedAnimation.SetInitialTransforms();
            m_arrowEnableDisableAnimations.SetInitialTransforms();
            if (CanMoveTo()) SetArrowState(true);

            // Every enabled point listens to submit. The hovered check in the handlers picks the
            // one that reacts, and OnDisable removes the listeners again.
            InputManager.ON_UI_SUBIMIT.AddListener(ListenGamepadHoldClick);
            InputManager.ON_UI_SUBIMIT_RELEASE.AddListener(ReleasedClick);
            m_holdGamepadSprite.material.SetFloat("_Progress", 0);


            // For points flagged to hide after the game ends, the point asks the map manager to
            // disable this route whenever it is re-enabled after the ending.
            if (m_hideAfterGameEnd && Singleton<GameDataManager>.Instance.HasGameEnded)
            {
                Singleton<ExplorationMapManager>.Instance.DisableRoutePoint(m_routeDataConfig);
            }
        }

        private void OnDisable()
        {
            InputManager.ON_UI_SUBIMIT.RemoveListener(ListenGamepadHoldClick);
            InputManager.ON_UI_SUBIMIT_RELEASE.RemoveListener(ReleasedClick);
        }

        /// <summary>
        /// Ignored outside gamepad mode, while the map animates, or when this point is not hovered.
        /// Only the first press starts a hold or a refusal, because later presses find
        /// m_holdingClick already true.
        /// </summary>
        private void ListenGamepadHoldClick()
        {
            if (!InputManager.InGamepadMode) return;
            if (Singleton<ExplorationMapManager>.Instance.Animating) return;

            if (m_hovered)
            {
                if (!m_holdingClick)
                {
                    if (CanMoveTo())
                    {
                        if (m_holdClickCoroutine != null) StopCoroutine(m_holdClickCoroutine);
                        m_holdClickCoroutine = StartCoroutine(HoldGamepadClick());
                    }
                    else
                    {
                        Singleton<AudioManager>.Instance.Play(SFX.CannotFollowRoute);
                        m_cannotMoveToAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, null);
                    }
                }
                m_holdingClick = true;
            }
        }

        /// <summary>
        /// Releasing before the hold completes replaces the hold coroutine with the fade-back,
        /// which cancels the confirmation. A release on a non-hovered point is ignored.
        /// </summary>
        private void ReleasedClick()
        {
            if (!InputManager.InGamepadMode) return;

            if (m_hovered)
            {
                if (m_holdingClick)
                {
                    if (m_holdClickCoroutine != null) StopCoroutine(m_holdClickCoroutine);
                    m_holdClickCoroutine = StartCoroutine(ResetHoldGamepadClick());
                }
                m_holdingClick = false;
            }
        }

        /// <summary>
        /// Ramps the fill from 0 toward 1 with Time.deltaTime. For example, with a 1-second
        /// duration at 60 frames per second each frame adds about 0.0167. Losing hover mid-hold
        /// switches to the fade-back and exits without confirming.
        /// </summary>
        private IEnumerator HoldGamepadClick()
        {
            for (float l_time = 0; l_time < m_holdDuration; l_time += Time.deltaTime)
            {
                m_holdGamepadSprite.material.SetFloat("_Progress", l_time / m_holdDuration);

                if (!m_hovered)
                {
                    m_holdingClick = false;
                    m_holdClickCoroutine = StartCoroutine(ResetHoldGamepadClick());
                    yield break;
                }
                yield return null;
            }
            m_holdGamepadSprite.material.SetFloat("_Progress", 1f);

            // A completed hold triggers the map UI's go-to-explore button, then resets the fill
            // and clears the hold state.
            Singleton<UIManager>.Instance.MapUI.ClickGoToExploreButton();
            m_holdingClick = false;
            m_holdGamepadSprite.material.SetFloat("_Progress", 0);
            m_holdClickCoroutine = null;
        }

        /// <summary>
        /// Fades the fill from its current value to 0 over 0.2 seconds. For example, a release at
        /// 0.5 shows about 0.25 after 0.1 seconds. The final assignment forces an exact 0, because
        /// the loop stops before the lerp reaches 1.
        /// </summary>
        private IEnumerator ResetHoldGamepadClick()
        {
            l_initial = m_holdGamepadSprite.material.GetFloat("_Progress");
            for (float l_time = 0; l_time < .2f; l_time += Time.deltaTime)
            {
                m_holdGamepadSprite.material.SetFloat("_Progress",
                    Mathf.Lerp(l_initial, 0, l_time / .2f));
                yield return null;
            }
            m_holdGamepadSprite.material.SetFloat("_Progress", 0);
            m_holdClickCoroutine = null;
        }

        /// <summary>
        /// Turning on plays the enable entry, and the loop starts only once that finishes. Turning
        /// off plays the exit and then stops every coroutine on the loop animation behaviour.
        /// </summary>
        public void SetArrowState(bool p_state)
        {
            if (p_state)
            {
                m_arrowEnableDisableAnimations
                    .PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY,
                    () =>
                    {
                        m_arrowLoopAnimations
                        .PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                    });
            }
            else
            {
                m_arrowEnableDisableAnimations
                    .PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT,
                    () =>
                    {
                        m_arrowLoopAnimations.StopAllCoroutines();
                    });
            }
        }

        public void SetVisited(bool p_state)
        {
            m_visited = p_state;
            // The seen flag is sticky: SetVisited(false), including the call from ResetPoint, does
            // not clear it.
            m_stackaSeen = m_stackaSeen || m_visited;
        }

        /// <summary>
        /// The hub check comes first, so the hub config counts as a hub even if it has an unlocker.
        /// Any other route whose unlocker is not None becomes a Blocker.
        /// </summary>
        void SetupExplorationPointType()
        {
            // Hub definition
            if (m_routeDataConfig.Equals(m_hubRouteConfig))
            {
                m_explorationPointType = ExplorationPointType.Hub;
                return;
            }

            // Blocker definition
            if (m_routeDataConfig.routeUnlocker.Equals(RouteUnlocker.None))
            {
                m_explorationPointType = ExplorationPointType.Default;
                return;
            }

            m_explorationPointType = ExplorationPointType.Blocker;
        }

        private void SetupExplorationPointVisuals()
        {
            switch (m_explorationPointType)
            {
                case ExplorationPointType.Default:
                    m_borderRenderer.sprite = m_defaultBorderSprite;
                    // Visited or reachable points get the can-move colour. The CanMoveTo call here
                    // also refreshes the cached m_canMoveTo.
                    m_borderRenderer.color = (m_visited || CanMoveTo()) ? m_canMoveToColor : m_cannotMoveToColor;
                    m_bgRenderer.sprite = m_defaultBGSprite;
                    m_bgRenderer.color = m_defaultBGColor;
                    m_nameSignImage.color = m_routeDataConfig.nameSignColor;

                    transform.localScale = m_routeDataConfig.isRouteBiggerOnMap ? m_biggerRouteScale : m_defaultRouteScale;
                    // The legendary icon shows only when the route has a ritual card, the point
                    // has been seen, and the stacka has not been captured.
                    m_legendarySolbevioIcon.SetActive(m_routeDataConfig.m_stackaRitualCardDataConfig != null
                        && m_stackaSeen && !m_stackaCaptured);
                    break;

                case ExplorationPointType.Blocker:
                    m_borderRenderer.sprite = m_blockerBorderSprite;
                    m_borderRenderer.color = m_blockerColor;
                    m_bgRenderer.sprite = m_blockerBGSprite;
                    m_bgRenderer.color = m_blockerBGColor;
                    m_nameSignImage.color = m_blockerColor;

                    transform.localScale = m_blockerRouteScale;
                    m_legendarySolbevioIcon.SetActive(false);
                    break;

                case ExplorationPointType.Hub:
                    m_borderRenderer.sprite = m_hubBorderSprite;
                    m_borderRenderer.color = m_hubColor;
                    m_bgRenderer.sprite = m_hubBGSprite;
                    m_bgRenderer.color = m_hubBGColor;
                    m_nameSignImage.color = m_hubColor;

                    transform.localScale = m_defaultRouteScale;
                    m_legendarySolbevioIcon.SetActive(false);
                    break;
            }

            m_routeNameText.text = m_routeDataConfig.FormatedRouteName;
            // Only blockers hide the name sign.
            m_nameSignParent.SetActive(!m_explorationPointType.Equals(ExplorationPointType.Blocker));

            // A settled soot point gets soot colours, aura and icon, hides the event marker, and
            // snaps the became-soot animation to its end pose. A point that is neither soot nor
            // pending clears all of that and shows the event marker when an event exists. A
            // pending point matches neither branch.
            if (PointIsSoot && !m_willBecomeSoot)
            {
                m_nameSignImage.color = m_sootColor;
                m_borderRenderer.color = m_sootColor;
                m_sootAuraGO.SetActive(true);
                m_sootIconGO.SetActive(true);
                m_eventGO.SetActive(false);
                m_becameSootAnimation.SetFinalTransforms();
            }
            else
            {
                if (!m_willBecomeSoot && !PointIsSoot)
                {
                    m_sootAuraGO.SetActive(false);
                    m_sootIconGO.SetActive(false);
                    m_becameSootAnimation.SetInitialTransforms();
                    m_eventGO.SetActive(m_eventDataBehavior != null);
                }
            }
        }

        /// <summary>
        /// The rift is picked before listeners are told, so LastSootRift is already set when
        /// OnPointWillBecomeSoot runs. The event then ends as not completed, and that end is
        /// deferred if the player is on this board.
        /// </summary>
        public void SetSoot()
        {
            GetSootRift();
            m_willBecomeSoot = true;

            OnPointWillBecomeSoot?.Invoke(this);
            TryToEndEvent(false);
        }

        /// <summary>
        /// Fetched lazily, so repeated calls return the same card until CleanSoot or Load replaces
        /// it. A null from SootManager leaves it null, and the next call asks again.
        /// </summary>
        public CardDataConfig GetSootRift()
        {
            if (LastSootRift == null)
            {
                LastSootRift = Singleton<SootManager>.Instance.GetPossibleSootRift();
            }
            return LastSootRift;
        }

        /// <summary>
        /// Ends the event immediately, even when the player is on this board, unlike TryToEndEvent.
        /// </summary>
        public void TurnSoot()
        {
            m_willBecomeSoot = false;
            EndEvent();
        }

        /// <summary>
        /// Clears only this point's rift and pending flag. The corruption state held by
        /// ExplorationManager is left unchanged.
        /// </summary>
        public void CleanSoot()
        {
            LastSootRift = null;
            m_willBecomeSoot = false;
        }

        /// <summary>
        /// Debug flags win first. Then any unlocker other than None refuses, so blockers are never
        /// reachable outside debug. Otherwise both m_enabled and CanMoveToByRoute must be true: for
        /// example, enabled with CanMoveToByRoute false gives false. The early returns leave the
        /// cached m_canMoveTo untouched.
        /// </summary>
        public bool CanMoveTo()
        {
            if ((Singleton<DebugManager>.Instance != null && Singleton<DebugManager>.Instance.enableRoutes) || m_debugEnabled)
                return true;

            if (m_routeDataConfig.routeUnlocker != RouteUnlocker.None)
                return false;

            m_canMoveTo = m_enabled && CanMoveToByRoute;
            return m_canMoveTo;
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            SetHover(true);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            SetHover(false);
        }

        /// <summary>
        /// Only the left button selects. Right and middle presses are ignored.
        /// </summary>
        public void OnPointerDown(PointerEventData p_eventData)
        {

            if (p_eventData.button == PointerEventData.InputButton.Left)
            {
                ClickRoute();
            }
        }

        /// <summary>
        /// Hiding the hint runs before the hover-disabled check, so even a hover-disabled point
        /// hides the hint when left. The hint gets the card list, the route catalogue, the soot
        /// state and the event description.
        /// </summary>
        public void SetHover(bool p_state)
        {
            if (!p_state)
                Singleton<UIManager>.Instance.MapUI.HideRouteHint();

            if (m_hoverDisabled)
                return;

            if (p_state)
            {
                m_hovered = true;
                Singleton<AudioManager>.Instance.Play(m_paperHoverOn, transform.position);
                Singleton<UIManager>.Instance.MapUI.ShowRouteHint(m_routeDataConfig, m_cardsToBeFound,
                    Singleton<CardCreator>.Instance.RouteCatalogue, PointIsSoot, GetEventDescription());
                m_hoverAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            }
            else
            {
                m_hovered = false;
                Singleton<AudioManager>.Instance.Play(m_paperHoverOff, transform.position);
                m_hoverAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT);
            }
        }

        /// <summary>
        /// Ignored while the map animates. Acceptance needs a reachable, non-hub point, and the
        /// selected animation is not restarted if it is already playing.
        /// </summary>
        public void ClickRoute()
        {
            if (Singleton<ExplorationMapManager>.Instance.Animating)
                return;

            if (CanMoveTo() && !m_hub)
            {
                Singleton<AudioManager>.Instance.Play(SFX.RouteSelect, transform.position);
                m_isSelected = true;
                if (!m_routeSelectedAnimation.Animating)
                    m_routeSelectedAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                Singleton<UIManager>.Instance.MapUI.SetGoToRouteButtonState(true);
                OnClick?.Invoke(this);
            }
            else
            {
                // While the refusal animation is still playing, the whole refusal is skipped,
                // including the sound, the button update and OnClick.
                if (!m_cannotMoveToAnimations.Animating)
                {
                    Singleton<AudioManager>.Instance.Play(SFX.CannotFollowRoute, transform.position);
                    Singleton<UIManager>.Instance.MapUI.SetGoToRouteButtonState(false);
                    m_cannotMoveToAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                    OnClick?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// The exit animation is skipped while the selected animation is still playing.
        /// </summary>
        public void UnselectRoute()
        {
            m_isSelected = false;
            if (!m_routeSelectedAnimation.Animating)
                m_routeSelectedAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT);
        }

        /// <summary>
        /// Three branches, each sticky through its flag. A hub is marked and left disabled. An
        /// initial route is enabled, and its link to the hub shows only if the badge count meets
        /// the route's requirement and, for Odem routes, the great totem is done. For example,
        /// needing 3 badges with 2 keeps the link hidden. Any other point registers with
        /// ExplorationManager and plays its arrow.
        /// </summary>
        [Button(null, EButtonEnableMode.Always)]
        public void EnablePoint(bool p_hub = false, bool p_initialPoint = false)
        {
            if (p_hub || m_hub)
            {
                m_enabled = false;
                m_hub = true;
            }
            else if (p_initialPoint || m_initialRoute)
            {
                m_initialRoute = true;
                m_enabled = true;
                ShowInitialRouteLink(Singleton<BadgesManager>.Instance.BadgesCount >= m_routeDataConfig.badgesToUnlock &&
                    (!m_routeDataConfig.unlockWithOdem || Singleton<SootManager>.Instance.GreatOdemTotemCompleted));
            }
            else
            {
                Singleton<ExplorationManager>.Instance.SetAsAlreadyEnabled(m_routeDataConfig);
                m_enabled = true;
                m_arrowEnableDisableAnimations
                    .PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY,
                    () =>
                    {
                        m_arrowLoopAnimations
                        .PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
                    });
            }
            // Refreshes the cached reachability after the branch has changed m_enabled.
            CanMoveTo();
        }

        /// <summary>
        /// Toggles every map route that joins the hub config and this point's config, in either
        /// direction, comparing configs with ==.
        /// </summary>
        void ShowInitialRouteLink(bool p_show)
        {
            for (int i = 0; i < Singleton<ExplorationMapManager>.Instance.Routes.Count; i++)
            {
                if ((Singleton<ExplorationMapManager>.Instance.Routes[i].PointA.m_routeDataConfig == m_hubRouteConfig
                    && Singleton<ExplorationMapManager>.Instance.Routes[i].PointB.m_routeDataConfig == m_routeDataConfig)
                    || (Singleton<ExplorationMapManager>.Instance.Routes[i].PointA.m_routeDataConfig == m_routeDataConfig
                    && Singleton<ExplorationMapManager>.Instance.Routes[i].PointB.m_routeDataConfig == m_hubRouteConfig))
                    Singleton<ExplorationMapManager>.Instance.Routes[i].gameObject.SetActive(p_show);
            }
        }

        /// <summary>
        /// The debug flag is set before EnablePoint, so that call's CanMoveTo already returns true.
        /// </summary>
        public void DebugEnablePoint()
        {
            m_debugEnabled = true;
            EnablePoint();
            CanMoveToByRoute = true;
        }

        /// <summary>
        /// Inspector button that reloads the icon from the config, then re-derives the type and
        /// visuals in that order.
        /// </summary>
        [Button(null, EButtonEnableMode.Always)]
        public void UpdatePoint()
        {
            m_mainArtRenderer.sprite = m_routeDataConfig.icon;
            SetupExplorationPointType();
            SetupExplorationPointVisuals();
        }

        /// <summary>
        /// Clears enabled state, cached reachability, the pending soot flag and visited. Hub and
        /// initial-route flags, cards, challenge, stacka progress, events and LastSootRift are
        /// kept. A blocker's removed animation is rewound so it can play again.
        /// </summary>
        public void ResetPoint(bool p_enabled = false)
        {
            m_enabled = p_enabled;
            m_canMoveTo = false;
            m_willBecomeSoot = false;
            SetVisited(false);
            if (m_explorationPointType.Equals(ExplorationPointType.Blocker))
            {
                m_blockerRemovedAnimation.SetInitialTransforms();
            }
        }

        /// <summary>
        /// Uses the main art renderer's world bounds centre, which may differ from the transform
        /// position.
        /// </summary>
        public Vector3 GetCenterPosition()
        {
            return m_mainArtRenderer.bounds.center;
        }

        /// <summary>
        /// Collects every pack reward that is a CardDataConfig, keeping each card's highest chance.
        /// For cards flagged ListResultsOnMapUI, it also adds their Solbevio, Egg and Berry recipe
        /// results. Ritual and stacka cards are added at chance 1. The result is sorted by chance,
        /// highest first.
        /// </summary>
        public void PopulateCardsToBeFound(bool p_load)
        {
            l_cardsPerChance.Clear();
            for (int i = 0; i < m_routeDataConfig.initialPacks.Length; i++)
            {
                for (int j = 0; j < m_routeDataConfig.initialPacks[i].packCards.Length; j++)
                {
                    if (m_routeDataConfig.initialPacks[i].packCards[j].rewardData is CardDataConfig)
                    {
                        TryAddCard(m_routeDataConfig.initialPacks[i].packCards[j].rewardData as CardDataConfig, m_routeDataConfig.initialPacks[i].packCards[j].chance);
                        if ((m_routeDataConfig.initialPacks[i].packCards[j].rewardData as CardDataConfig).ListResultsOnMapUI)
                        {
                            // Recipe results are added only when they are Solbevio, Egg or Berry
                            // cards.
                            l_cardsThatSpawn = Singleton<CardTaskManager>.Instance.GetRecipesResultsWithCard(m_routeDataConfig.initialPacks[i].packCards[j].rewardData as CardDataConfig);
                            foreach (var l_card in l_cardsThatSpawn)
                            {
                                if (l_card.Key.Tag == CardTag.Solbevio || l_card.Key.Tag == CardTag.Egg || l_card.Key.Tag == CardTag.Berry)
                                {
                                    TryAddCard(l_card.Key, l_card.Value);
                                }
                            }
                        }
                    }
                }
            }

            if (m_routeDataConfig.m_stackaRitualCardDataConfig != null)
                TryAddCard(m_routeDataConfig.m_stackaRitualCardDataConfig, 1);

            if (m_routeDataConfig.m_stackaCardDataConfig != null)
                TryAddCard(m_routeDataConfig.m_stackaCardDataConfig, 1);

            var l_orderedList = new List<KeyValuePair<CardDataConfig, float>>(l_cardsPerChance);
            // List.Sort is not stable, so cards with equal chances may come out in any order.
            l_orderedList.Sort((pair1, pair2) => pair2.Value.CompareTo(pair1.Value));

            // When loading, the entries already loaded keep their found flags and position, and
            // only cards missing from the list are appended. Otherwise the list is rebuilt with
            // every card unfound.
            if (p_load)
            {
                for (int i = 0; i < l_orderedList.Count; i++)
                {
                    bool l_found = false;
                    for (int j = 0; j < m_cardsToBeFound.Count; j++)
                    {
                        if (m_cardsToBeFound[j].Item1 == l_orderedList[i].Key)
                        {
                            l_found = true;
                            break;
                        }
                    }

                    if (!l_found)
                    {
                        m_cardsToBeFound.Add((l_orderedList[i].Key, false));
                    }
                }
            }
            else
            {
                m_cardsToBeFound.Clear();
                for (int i = 0; i < l_orderedList.Count; i++)
                {
                    m_cardsToBeFound.Add((l_orderedList[i].Key, false));
                }
            }
        }

        /// <summary>
        /// Keeps the maximum chance per card. For example, an existing 0.4 stays when 0.2 arrives,
        /// and becomes 0.6 when 0.6 arrives.
        /// </summary>
        private void TryAddCard(CardDataConfig p_card, float p_chance)
        {
            if (l_cardsPerChance.ContainsKey(p_card))
            {
                if (l_cardsPerChance[p_card] < p_chance)
                {
                    l_cardsPerChance[p_card] = p_chance;
                }
            }
            else
            {
                l_cardsPerChance.Add(p_card, p_chance);
            }
        }

        /// <summary>
        /// Flags only the first matching entry. Cards not in the list are ignored. The tuple is
        /// written back whole because list elements are value-tuple copies.
        /// </summary>
        public void AddCardFound(CardDataConfig p_card)
        {
            for (int i = 0; i < m_cardsToBeFound.Count; i++)
            {
                if (m_cardsToBeFound[i].Item1 == p_card)
                {
                    m_cardsToBeFound[i] = (p_card, true);
                    return;
                }
            }
        }

        /// <summary>
        /// True if the given route's routeCard is anywhere in this point's list, whether or not it
        /// has been found.
        /// </summary>
        public bool HasCard(RouteDataConfig p_route)
        {
            for (int i = 0; i < m_cardsToBeFound.Count; i++)
            {
                if (m_cardsToBeFound[i].Item1 == p_route.routeCard)
                {
                    return true;
                }
            }
            return false;
        }

        public void CompleteChallenge()
        {
            m_challengeCompleted = true;
        }

        public bool IsChallengeCompleted()
        {
            return m_challengeCompleted;
        }

        /// <summary>
        /// Plays the sound at once. The callback runs only after the removed animation completes.
        /// </summary>
        public void TriggerBlockerRemovedAnimation(Action p_afterAction)
        {
            Singleton<AudioManager>.Instance.Play(SFX.BlockerRemoved);
            m_blockerRemovedAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                p_afterAction?.Invoke();
            });
        }


        /// <summary>
        /// Does nothing without a ritual card or after capture. Before the ritual is completed it
        /// creates the ritual card. Afterwards it creates the stacka card in the next frame,
        /// unpacified, at NORMAL rarity and at the route's stacka level.
        /// </summary>
        public void SpawnStackaRitual(Vector3 p_position)
        {
            if (m_routeDataConfig.m_stackaRitualCardDataConfig == null) return;
            if (m_stackaCaptured) return;

            if (m_stackaRitualCompleted)
            {
                Singleton<CardCreator>.Instance.CreateInNextFrame(m_routeDataConfig.m_stackaCardDataConfig,
                    p_pacified: false,
                    p_creatorPosition: p_position,
                    p_rarity: CardRarity.NORMAL,
                    p_level: m_routeDataConfig.m_stackaLevel);
            }
            else
            {
                Singleton<CardCreator>.Instance.Create(m_routeDataConfig.m_stackaRitualCardDataConfig, p_position);
            }
        }

        /// <summary>
        /// Any card whose config is a StackaCardDataConfig completes the ritual. The specific
        /// config is not compared.
        /// </summary>
        public void VerifyStackaRitual(Card p_card)
        {
            if (m_routeDataConfig.m_stackaRitualCardDataConfig == null) return;
            if (m_stackaCaptured) return;
            if (p_card.CardBehavior.Config is StackaCardDataConfig)
            {
                m_stackaRitualCompleted = true;
            }
        }

        public void VerifyStackaCapture(Fighter p_fighter)
        {
            if (m_routeDataConfig.m_stackaRitualCardDataConfig == null) return;
            if (m_stackaCaptured) return;
            // Capture counts only when the fighter's config is the stacka card's defaultSolbevio.
            if (p_fighter.ICard.CardBehavior.Config == m_routeDataConfig.m_stackaCardDataConfig.defaultSolbevio)
            {
                m_stackaCaptured = true;
            }
        }

        /// <summary>
        /// Plays the unlock sound at once and calls the callback after the unlocked animation
        /// completes.
        /// </summary>
        public void TriggerPointUnlockedAnimation(Action p_afterAction = null)
        {
            Singleton<AudioManager>.Instance.Play(SFX.RouteUnlock);
            m_routeUnlockedAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                p_afterAction?.Invoke();
            });
        }

        /// <summary>
        /// Refused when an event already exists, when the route is soot, or while the player is on
        /// this point's board.
        /// </summary>
        public bool CanAddEventToPoint()
        {
            if (HasActiveEvent) return false;
            if (PointIsSoot) return false;
            if (Board.Current.routeDataConfig == m_routeDataConfig) return false;
            return true;
        }

        /// <summary>
        /// The timer starts at the config's time limit, and the countdown coroutine runs on
        /// EventsManager.
        /// </summary>
        public void AddEvent(EventDataBehavior p_eventData)
        {
            m_eventDataBehavior = p_eventData;
            m_eventTimer = p_eventData.Config.m_timeLimit;
            Singleton<EventsManager>.Instance.AddActiveEvent(m_eventDataBehavior);

            m_eventTimerCoroutine = Singleton<EventsManager>.Instance.StartCoroutine(EventTimer());
        }

        /// <summary>
        /// Every subscribed point receives each board change, but only points with an event react.
        /// When the player leaves this point's board for another route, a Solbevio event ends as
        /// completed and a Chest event ends as not completed. Because the current board is still
        /// this route, those calls only mark the end, and the check below then ends the event in
        /// the same call.
        /// </summary>
        private void OnChangeBoard(RouteDataConfig p_nextRoute)
        {
            if (!HasActiveEvent) return;

            if (Board.Current.routeDataConfig == m_routeDataConfig && p_nextRoute != m_routeDataConfig)
            {
                if (m_eventDataBehavior.Config.m_type == EventDataConfig.EventType.Solbevio)
                {
                    TryToEndEvent(true);
                }

                if (m_eventDataBehavior.Config.m_type == EventDataConfig.EventType.Chest)
                {
                    TryToEndEvent(false);
                }
            }

            // Also ends any event that was marked earlier, for example by the timer running out,
            // on whatever board change comes next.
            if (m_eventMarkedToEnd)
            {
                EndEvent();
            }
        }

        /// <summary>
        /// A completed mission removes the event config from EventsManager's pool. Ending is
        /// deferred while the player is on this point's board.
        /// </summary>
        public void TryToEndEvent(bool p_missionCompleted)
        {
            if (!HasActiveEvent) return;

            if (p_missionCompleted)
                Singleton<EventsManager>.Instance.RemoveEventFromPool(m_eventDataBehavior.Config);

            if (Board.Current.routeDataConfig == m_routeDataConfig)
                m_eventMarkedToEnd = true;
            else
                EndEvent();
        }

        /// <summary>
        /// Stops the timer on EventsManager, where it was started, and clears the marked flag and
        /// the event reference.
        /// </summary>
        private void EndEvent()
        {
            m_eventMarkedToEnd = false;
            if (m_eventTimerCoroutine != null) Singleton<EventsManager>.Instance.StopCoroutine(m_eventTimerCoroutine);
            m_eventTimerCoroutine = null;
            Singleton<EventsManager>.Instance.RemoveActiveEvent(m_eventDataBehavior);
            m_eventDataBehavior = null;
        }

        /// <summary>
        /// Counts down with GameTime's delta and publishes the remaining time truncated to whole
        /// seconds: for example, 12.7 shows as 12. Running out ends the event as not completed,
        /// which is deferred if the player is on this board.
        /// </summary>
        private IEnumerator EventTimer()
        {
            while (m_eventTimer > 0)
            {
                m_eventTimer -= Singleton<GameTime>.Instance.GetDeltaTime();

                if (m_eventDataBehavior != null)
                {
                    m_eventDataBehavior.TimeLeft = (int)m_eventTimer;
                }
                yield return null;
            }

            if (m_eventDataBehavior != null)
            {
                m_eventDataBehavior.TimeLeft = 0;
            }

            TryToEndEvent(false);
            yield return null;
        }

        RarityChances l_rarityChances;
        /// <summary>
        /// The base chances come from the route. An active event adds its bonuses on top and can
        /// force the first Solbevio's rarity. The force flags are cleared first and set only when
        /// an event is active.
        /// </summary>
        public RarityChances GetRarityChances()
        {
            l_rarityChances.foilChance = m_routeDataConfig.foilCardChance;
            l_rarityChances.foilSolbevioChance = m_routeDataConfig.foilSolbevioChance;
            l_rarityChances.shinyChance = m_routeDataConfig.shinySolbevioChance;
            l_rarityChances.goldenChance = m_routeDataConfig.goldenSolbevioChance;
            l_rarityChances.forceFirstSolbevioAsFoil = false;
            l_rarityChances.forceFirstSolbevioAsShiny = false;
            l_rarityChances.forceFirstSolbevioAsGolden = false;

            if (m_eventDataBehavior != null)
            {
                l_rarityChances.forceFirstSolbevioAsFoil = m_eventDataBehavior.ForceSolbevioAsFoil();
                l_rarityChances.forceFirstSolbevioAsShiny = m_eventDataBehavior.ForceSolbevioAsShiny();
                l_rarityChances.forceFirstSolbevioAsGolden = m_eventDataBehavior.ForceSolbevioAsGolden();
                // The event's foil bonus is added to both foil chances. For example, route values
                // of 0.05 and 0.1 with an event bonus of 0.1 give 0.15 and 0.2.
                l_rarityChances.foilChance += m_eventDataBehavior.FoilChance();
                l_rarityChances.foilSolbevioChance += m_eventDataBehavior.FoilChance();
                l_rarityChances.shinyChance += m_eventDataBehavior.ShinyChance();
                l_rarityChances.goldenChance += m_eventDataBehavior.GoldenChance();

            }
            return l_rarityChances;
        }

        /// <summary>
        /// Without an event this does nothing. Otherwise the event creates its initial card at the
        /// given position.
        /// </summary>
        public void CreateEventCard(Vector3 p_position)
        {
            if (m_eventDataBehavior == null) return;

            m_eventDataBehavior.CreateInitialCardConfig(p_position);
        }

        string l_desc = string.Empty;
        private string GetEventDescription()
        {
            // With no event the description stays empty.
            l_desc = string.Empty;
            if (m_eventDataBehavior != null)
            {
                l_desc = Singleton<EventsManager>.Instance.GetEventDescription(m_eventDataBehavior.Config, m_routeDataConfig.FormatedRouteName, m_eventDataBehavior.TimeLeft);
                // Strips the "- <route name> " fragment that the shared description embeds, since
                // the hint is already shown on this route; a description without it stays whole.
                int l_at = l_desc.IndexOf("- " + m_routeDataConfig.FormatedRouteName + " ", System.StringComparison.Ordinal);
                l_desc = l_at < 0 ? l_desc : l_desc.Remove(l_at, ("- " + m_routeDataConfig.FormatedRouteName + " ").Length);
            }
            return l_desc;
        }

        #region SaveLoad

        /// <summary>
        /// Every key is the caller's index plus a suffix, so Load must be called with the same
        /// index. The cached m_canMoveTo is written, not a fresh CanMoveTo result. The event and
        /// rift are stored as references, which hold null when absent.
        /// </summary>
        public void Save(string p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_ENABLED", m_enabled);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_IS_HUB", m_hub);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_CAN_MOVE_TO", m_canMoveTo);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_CARDS_TO_BE_FOUND", m_cardsToBeFound);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_CHALLENGE_COMPLETED", m_challengeCompleted);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_VISITED", m_visited);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_STACKA_SEEN", m_stackaSeen);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_STACKA_RITUAL_COMPLETED", m_stackaRitualCompleted);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_STACKA_CAPTURED", m_stackaCaptured);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_EVENT_DATA", new SaveReference(m_eventDataBehavior?.Config));
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_EVENT_TIMER", m_eventTimer);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_EVENT_MARKED_TO_END", m_eventMarkedToEnd);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_index}_LAST_RIFT", new SaveReference(LastSootRift));
        }

        /// <summary>
        /// Scratch references filled by Load, then resolved into the event and the rift card.
        /// </summary>
        SaveReference l_event;
        SaveReference l_lastRift;
        /// <summary>
        /// Restores the fields, then rebuilds the event through EventsManager. The timer restarts
        /// only for events not already marked to end, so a marked event waits for the next board
        /// change. A null saved rift leaves the current LastSootRift unchanged. Finally the loaded
        /// card list is passed to the Stackpedia.
        /// </summary>
        public void Load(string p_index)
        {
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_ENABLED", ref m_enabled);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_IS_HUB", ref m_hub);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_CAN_MOVE_TO", ref m_canMoveTo);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_CARDS_TO_BE_FOUND", ref m_cardsToBeFound);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_CHALLENGE_COMPLETED", ref m_challengeCompleted);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_VISITED", ref m_visited);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_STACKA_SEEN", ref m_stackaSeen);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_STACKA_RITUAL_COMPLETED", ref m_stackaRitualCompleted);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_STACKA_CAPTURED", ref m_stackaCaptured);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_EVENT_DATA", ref l_event);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_EVENT_TIMER", ref m_eventTimer);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_EVENT_MARKED_TO_END", ref m_eventMarkedToEnd);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_index}_LAST_RIFT", ref l_lastRift);

            if (l_event?.Reference != null)
            {
                m_eventDataBehavior = Singleton<EventsManager>.Instance.LoadEvent(l_event.Reference as EventDataConfig, this);
                if (!m_eventMarkedToEnd)
                    m_eventTimerCoroutine = Singleton<EventsManager>.Instance.StartCoroutine(EventTimer());
            }

            if (l_lastRift?.Reference != null)
            {
                LastSootRift = l_lastRift.Reference as CardDataConfig;
            }

            Singleton<UIManager>.Instance.Stackpedia.TryRecoupHabitat(m_routeDataConfig, m_cardsToBeFound);
        }

        #endregion SaveLoad
    }
}
