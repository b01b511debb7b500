/*
 * Drives the exploration HUD: the compass explore button, an optional return-to-base button, the
 * AP counter, and a backpack of card slots that the player fills before setting out. Button
 * presses go through ExploreButton and HubButton. These check global busy flags and the compass
 * state held by ExploreButtonUI, then open a preparation step, start exploring, enter a soot rift
 * or return to base through the public callbacks. Most slot, AP and preparation changes end in
 * ValidateBackpack, which decides whether the compass can be confirmed and which hint it shows.
 * Backpack size comes from settings or saved values, and UpdateBackpackSlotAmount turns those
 * counts into active slots, layout and gamepad navigation.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using NaughtyAttributes;

using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;
using Solbevio.Save;
using Solbevio.InputSystem;

using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Solbevio.UI
{
    /// <summary>
    /// Persists only the three backpack size counts through ISaveAndLoad; slot contents are not
    /// saved here.
    /// </summary>
    public class ExploreUI : MonoBehaviour, ISaveAndLoad
    {
        public bool IsAlreadyExploring { get { return m_isAlreadyExploring; } }
        public int CurrentBackpackSolbevioSlotAmount { get { return m_currentBackpackSolbevioSlotAmount; } }
        public int CurrentBackpackSlotAmount { get { return m_currentBackpackSlotAmount; } }
        public int CurrentBackpackSlotCapacity { get { return m_currentBackpackSlotCapacity; } }
        public UIAnimationBehaviour CloseExploreButtonAnimation { get { return m_closeExploreButtonAnimation; } }
        public UIAnimationBehaviour ApBlinkAnimation { get { return m_apBlinkAnimation; } }
        public ExploreButtonState State { get { return m_exploreButtonUI.State; } }
        /// <summary>
        /// Open means the backpack object is active and its horizontal scale is above zero, so an
        /// active backpack collapsed to zero width counts as closed.
        /// </summary>
        public bool BackpackOpen { get { return m_backpack.activeSelf && m_backpack.transform.localScale.x > 0; } }
        /// <summary>
        /// Rebuilt from m_cardSlots on every access and filtered by activeSelf, so indexes taken
        /// from it refer to visible slots only and can differ from indexes into m_cardSlots.
        /// </summary>
        private List<CardSlot> ActiveCardSlots => m_cardSlots.FindAll(p_slot => p_slot.gameObject.activeSelf);
        public List<CardSlot> CardSlots => m_cardSlots;
        public ExploreButtonUI ExploreButtonUI => m_exploreButtonUI;
        public bool IsActive => m_prtALL.activeInHierarchy;
        public ExploreButtonState BeforeRift => m_stateBeforeRift;
        public RectTransform ApIconRT => m_apIconRT;

        /// <summary>
        /// Raised for listeners outside this class; StartExplore and ReturnToHub update
        /// m_isAlreadyExploring before raising theirs, while the others only forward the event.
        /// </summary>
        public System.Action onStartExplore;
        public System.Action onContinueExplore;
        public System.Action onReturnToHub;
        public System.Action onCancelKeepExploring;
        public System.Action onEnterSootRift;
        public System.Action onExploreWithGamepad;

        [SerializeField] private float m_timingBetweenCardSlots;

        /// <summary>
        /// All slots, in the list order that drives activation, appearance, autofill and first-slot
        /// selection; SolbevioOnly slots and general slots are mixed in one list.
        /// </summary>
        [SerializeField] private List<CardSlot> m_cardSlots = new List<CardSlot>();

        [Header("Design")]
        private static float m_timingToAppearCards = 0.05f;

        [Header("References")]
        [SerializeField] private bool m_isAlreadyExploring;
        [SerializeField] private GameObject m_prtALL;
        [SerializeField] private GameObject m_exploreButtonGroup;
        [SerializeField] private GameObject m_returnToHubButton;
        [SerializeField] private ExploreButtonUI m_exploreButtonUI;
        [SerializeField] private TextMeshProUGUI m_apCostTMP;
        [SerializeField] private HoverPopupTarget m_exploreHoverHint;
        [SerializeField] private HoverPopupTarget m_compassHoverHint;

        [Header("Backpack references")]
        [SerializeField] private GameObject m_backpackButtonGroup;
        [SerializeField] private RectTransform m_backpackSlotsRectTransform;
        [SerializeField] private RectTransform m_backpackScrollSlotsRectTransform;
        [SerializeField] private ScrollRect m_backpackScrollRect;
        [SerializeField] private GameObject m_backpack;
        [SerializeField] private GamepadOnlyElement m_gamepadOverlay;

        [Header("Backpack Settings")]
        [SerializeField] private GeneralGameSettingsConfig m_backpackSettings;
        [SerializeField] private float m_backpackSlotsYSizeFor6Slots;
        [SerializeField] private float m_backpackSlotsYSizeForMoreThan6Slots;
        [SerializeField] private float m_backpackScrollYSizeForMoreThan6Slots;

        /// <summary>
        /// These three counts start from m_backpackSettings unless Load found saved values first,
        /// and UpgradeBackpack adds to them.
        /// </summary>
        [SerializeField] private int m_currentBackpackSolbevioSlotAmount;
        [SerializeField] private int m_currentBackpackSlotAmount;
        [SerializeField] private int m_currentBackpackSlotCapacity;
        /// <summary>
        /// Shared buffer returned by GetCardsGOsFromBackpackSlots; it is cleared and refilled on
        /// each call, so callers all hold the same list instance.
        /// </summary>
        private List<(ICard, GameObject)> l_cardsGOs = new List<(ICard, GameObject)>();

        [Header("Hints")]
        [SerializeField] private LocalizedString m_newBackpackNoSolbevioHint;
        [SerializeField] private LocalizedString m_forceReturnToHubHint;
        [SerializeField] private LocalizedString m_newBackpackNoApHint;
        [SerializeField] private LocalizedString m_missingRouteCardHint;

        [Header("Ap references")]
        [SerializeField] private GameObject m_apGroup;
        [SerializeField] private UIAnimationBehaviour m_apBlinkAnimation;
        [SerializeField] private RectTransform m_apIconRT;
        [SerializeField] private TextMeshProUGUI m_currentApTMP;
        [SerializeField] private Sprite m_apIcon;

        [Header("Prompts")]
        [SerializeField] private LocalizedString m_newReturnToHubPrompt;
        [SerializeField] private LocalizedString m_newContinueExplorePrompt;

        [Header("Buttons")]
        [SerializeField] private Button m_exploreButton;
        [SerializeField] private Button m_closeExploreButton;
        [SerializeField] private Button m_backpackButton;
        [SerializeField] private Button m_returnToHubBtn;

        [Header("Animations")]
        [SerializeField] private UIAnimationBehaviour m_receivedApAnimation;
        [SerializeField] private UIAnimationBehaviour m_backpackOpenCloseAnimations;
        [SerializeField] private UIAnimationBehaviour m_backpackClickAnimation;
        [SerializeField] private UIAnimationBehaviour m_closeExploreButtonAnimation;

        /// <summary>
        /// One WaitForSeconds instance is reused for every card delay; the delay is static because
        /// an instance field initializer cannot read another instance field.
        /// </summary>
        private WaitForSeconds l_cardAppearTiming = new WaitForSeconds(m_timingToAppearCards);

        /// <summary>
        /// AP needed to confirm the current action; compared against the player's AP in
        /// ValidateBackpack and forced to 0 for a return to base.
        /// </summary>
        private int m_actionApCost;

        private bool m_initialized;
        /// <summary>
        /// Set only by ShowReturnToHubPreparation and cleared by both preparation resets; while
        /// true, confirming returns to base and skips the busy checks.
        /// </summary>
        private bool m_forceReturnToHub;
        /// <summary>
        /// Set when a soot rift preparation is shown, so the next accepted ExploreButton press
        /// enters the rift instead of exploring.
        /// </summary>
        private bool m_enterSootRift;

        /// <summary>
        /// Public flag; while true, a CONFIRM press in ExploreButton does not start exploring.
        /// </summary>
        public bool animatingAutofill;

        /// <summary>
        /// Scratch slot reused by the highlight methods to avoid a local per iteration; it holds no
        /// state between calls.
        /// </summary>
        private CardSlot l_slot;
        /// <summary>
        /// Tells Initialize that Load already filled the counts, so the starting values from
        /// settings must not overwrite them.
        /// </summary>
        private bool m_loaded;

        [SerializeField] private ScrollToSelection m_scroller;

        /// <summary>
        /// Scratch results of the last ValidateBackpack run; only l_interactable is used after the
        /// method returns.
        /// </summary>
        private bool l_hasAp;
        private bool l_hasConsciousSolbevio;
        private bool l_interactable;

        /// <summary>
        /// Compass state captured by SetStateBeforeSoot and restored by RetrieveStateBeforeSoot
        /// around a soot rift.
        /// </summary>
        private ExploreButtonState m_stateBeforeRift;

        [SerializeField] private EventReference m_openBackpackSound;
        [SerializeField] private EventReference m_closeBackpackSound;

        private Vector3 l_backpackSoundPos;

        private Coroutine m_appearCardsCoroutine;

        public System.Action<System.Action> OnStartAutofill;

        private System.Action m_afterAutofill;
        /// <summary>
        /// Stored by reference from UpdateFighterBehaviorsInTeam; GetSlotForAutofill checks it so
        /// that team members are not removed from slots.
        /// </summary>
        private List<CardBehavior> m_fighterBehaviorsInTeam = new List<CardBehavior>();

        /// <summary>
        /// Scratch values reused by the position helpers and TrySwitchCards.
        /// </summary>
        private Vector3 l_screenPos;
        private int l_slotIndex;
        private bool l_found;

        private void Awake()
        {
            // Initialize can already have run through ShowExploreButtons if that was called before
            // Awake; the flag prevents subscribing slot events twice.
            if (!m_initialized) Initialize();

            // Lets a switch to CONFIRM while exploring trigger autofill; see OnChangeExploreState.
            m_exploreButtonUI.OnChangeState += OnChangeExploreState;

            SetupButtonListeners();

            // Puts the compass into EXPLORE, closes the backpack and resumes GameTime, so every
            // instance starts outside preparation.
            HideExplorePreparation();
        }

        private void Start()
        {
            // Subscribed in Start rather than Awake so that UIManager.Instance has had its own
            // Awake first.
            UIManager.Instance.onHoldCard += VerifyHoldCard;

            ValidateBackpack();
        }

        private void OnEnable()
        {
            // Re-applies slot counts each time the object is enabled, because the resize and
            // appear coroutines are skipped while it is inactive.
            UpdateBackpackSlotAmount();
        }

        private void SetupButtonListeners()
        {
            m_exploreButton.onClick.AddListener(() => ExploreButton());
            InputManager.ON_OPEN_BACKPACK.AddListener(ToggleBackpackAndAnim);
            // The gamepad back action closes the backpack only when it is open and the pause menu
            // is not on top; otherwise the backpack ignores it.
            InputManager.RETURN_FROM_UI_GAMEPAD.AddListener(() => 
            {
                // When in Backpack
                if (m_backpack.activeSelf && !UIManager.Instance.PauseUI.IsActive) 
                {
                    ToggleBackpackAndAnim();
                }
            });

            m_backpackButton.onClick.AddListener(() => { ToggleBackpackAndAnim(); });
            // Cancelling closes the preparation step, forces the explore hint closed and plays the
            // compass leave animation if it was in the hovered state.
            m_closeExploreButton.onClick.AddListener(() =>
            {
                CancelButton();
                m_exploreHoverHint.ForceLeave();

                if (m_exploreButtonUI.hoverUnhoverCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
                {
                    m_exploreButtonUI.hoverUnhoverCompassAnimation.PlayAnimations(UIAnimationType.LEAVE);
                }
            });
            m_returnToHubBtn.onClick.AddListener(HubButton);

        }

        public void ExploreWithGamepad()
        {
            onExploreWithGamepad?.Invoke();
        }

        public void ReturnToHUBWithGamepad()
        {
            // Acts only while exploring in gamepad mode and only when the return button is visible
            // and interactable, mirroring what a mouse click could reach.
            if (IsExploring.EXPLORING && InputManager.InGamepadMode && m_returnToHubBtn.isActiveAndEnabled && m_returnToHubBtn.interactable)
            {
                HubButton();
            }
        }

        private void ToggleBackpackAndAnim()
        {
            ToggleBackpack();
            m_backpackClickAnimation.PlayAnimations(UIAnimationType.ENTRY);
        }
 
        /// <summary>
        /// Hooks every slot's receive, remove and switch events into this class, applies the
        /// starting counts unless a load happened, then lays out slots, shows AP and enters hub
        /// mode. m_initialized is set last, after ChangeToHubMode has already run ValidateBackpack.
        /// </summary>
        private void Initialize()
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_scroller != null) m_cardSlots[i].SetScroller(m_scroller);

                m_cardSlots[i].onReceiveCard += AddCardToBackpack;
                m_cardSlots[i].onRemoveCard += RemoveCardFromBackpack;
                m_cardSlots[i].onTrySwitchCard += TrySwitchCards;
            }

            if (!m_loaded)
            {
                m_currentBackpackSolbevioSlotAmount = m_backpackSettings.StartingSolbevioBackpackSlotAmount;
                m_currentBackpackSlotAmount = m_backpackSettings.StartingBackpackSlotAmount;
                m_currentBackpackSlotCapacity = m_backpackSettings.StartingBackpackSlotCapacity;
            }
            
            UpdateBackpackSlotAmount();
            RefreshApText();
            ChangeToHubMode();

            m_initialized = true;
        }

        /// <summary>
        /// Returns the position among visible slots only, or -1 when the slot is hidden or not in
        /// the list.
        /// </summary>
        public int GetIndexBySlot(CardSlot p_slot)
        {
            for (int i = 0; i < ActiveCardSlots.Count; i++)
            {
                if (ActiveCardSlots[i] == p_slot) return i;
            }

            return -1;
        }

        /// <summary>
        /// Checks the new total against the configured maximum, inclusive. Example: 4 current
        /// slots, +2, maximum 6 gives 6 &lt;= 6, true; +3 gives 7, false. An upgrade type not
        /// listed returns false.
        /// </summary>
        public bool CanUpgradeBackpack(BackpackUpgradeType p_upgradeType, int p_amountToIncrease)
        {
            bool l_canUpgrade = false;

            switch (p_upgradeType)
            {
                case BackpackUpgradeType.SOLBEVIO_SLOT_AMOUNT:
                    l_canUpgrade = m_currentBackpackSolbevioSlotAmount + p_amountToIncrease <= m_backpackSettings.MaxBackpackSolbevioSlotAmount;
                    break;

                case BackpackUpgradeType.SLOT_AMOUNT:
                    l_canUpgrade = CurrentBackpackSlotAmount + p_amountToIncrease <= m_backpackSettings.MaxBackpackSlotAmount;
                    break;

                case BackpackUpgradeType.SLOT_CAPACITY:
                    l_canUpgrade = CurrentBackpackSlotCapacity + p_amountToIncrease <= m_backpackSettings.MaxBackpackSlotCapacity;
                    break;
            }

            return l_canUpgrade;
        }

        /// <summary>
        /// Searches visible slots only; a hidden slot holding the card reports false and p_slot
        /// stays null.
        /// </summary>
        public bool IsInBackpack(CardBehavior p_card, out CardSlot p_slot)
        {
            p_slot = null;

            for (int i = 0; i < ActiveCardSlots.Count; i++)
            {
                if (ActiveCardSlots[i].CardBehavior == p_card)
                {
                    p_slot = ActiveCardSlots[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does not check limits itself; call CanUpgradeBackpack first. Capacity upgrades change no
        /// slot visibility, so only the amount cases re-run UpdateBackpackSlotAmount, while every
        /// case refreshes capacity texts.
        /// </summary>
        public void UpgradeBackpack(BackpackUpgradeType p_upgradeType, int p_amountToIncrease)
        {
            switch (p_upgradeType)
            {
                case BackpackUpgradeType.SOLBEVIO_SLOT_AMOUNT:
                    m_currentBackpackSolbevioSlotAmount += p_amountToIncrease;
                    UpdateBackpackSlotAmount();
                    break;

                case BackpackUpgradeType.SLOT_AMOUNT:
                    m_currentBackpackSlotAmount += p_amountToIncrease;
                    UpdateBackpackSlotAmount();
                    break;

                case BackpackUpgradeType.SLOT_CAPACITY:
                    m_currentBackpackSlotCapacity += p_amountToIncrease;
                    break;
            }

            UpdateBackpackSlotsCapacityText();
            StartCoroutine(ScrollBackpackToTheTop());
        }

        /// <summary>
        /// Solbevio-only slots and general slots are counted separately, each activated in list
        /// order up to its own limit. Example: with a Solbevio limit of 2 and a general limit of 4,
        /// the first 2 Solbevio-only slots and the first 4 general slots are shown and every other
        /// slot is hidden.
        /// </summary>
        private void UpdateBackpackSlotAmount()
        {
            int l_amountOfNonSolbevioSlots = 0;
            int l_amountOfSolbevioSlots = 0;

            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].SolbevioOnly)
                {
                    if (l_amountOfSolbevioSlots < CurrentBackpackSolbevioSlotAmount)
                    {
                        l_amountOfSolbevioSlots++;
                        m_cardSlots[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        m_cardSlots[i].gameObject.SetActive(false);
                    }
                }
            }

            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (!m_cardSlots[i].SolbevioOnly)
                {
                    if (l_amountOfNonSolbevioSlots < CurrentBackpackSlotAmount)
                    {
                        l_amountOfNonSolbevioSlots++;
                        m_cardSlots[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        m_cardSlots[i].gameObject.SetActive(false);
                    }
                }
            }
            
            // StartCoroutine is not allowed on an inactive object, so resizing is skipped there;
            // OnEnable runs this method again later.
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateBackpackScrollRectSize(l_amountOfNonSolbevioSlots + l_amountOfSolbevioSlots));
            }
            AppearCards();
            // Navigation runs after activation because it reads ActiveCardSlots, which depends on
            // the activeSelf values just set.
            SetupNavigation();
        }

        /// <summary>
        /// Wires visible slots as a three-column grid: left and right step by one, up and down by
        /// three. Example with 7 slots at index 4: left 3, right 5, up 1, and no down because 7 is
        /// out of range. Unset directions stay null under explicit mode, so the selection stops at
        /// the edges.
        /// </summary>
        private void SetupNavigation()
        {
            int l_activeSlots = ActiveCardSlots.Count;

            for (int i = 0; i < l_activeSlots; i++)
            {
                CardSlot slot = ActiveCardSlots[i];
                Navigation l_navigation = new Navigation();
                l_navigation.mode = Navigation.Mode.Explicit;

                if (i > 0)
                {
                    l_navigation.selectOnLeft = ActiveCardSlots[i - 1];
                }

                if (i < l_activeSlots - 1)
                {
                    l_navigation.selectOnRight = ActiveCardSlots[i + 1];
                }

                int l_upPos = i - 3;
                if (l_upPos >= 0)
                {
                    l_navigation.selectOnUp = ActiveCardSlots[l_upPos];
                }

                int l_downPos = i + 3;
                if (l_downPos < l_activeSlots)
                {
                    l_navigation.selectOnDown = ActiveCardSlots[l_downPos];
                }

                slot.navigation = l_navigation;
            }
        }

        /// <summary>
        /// Waits one frame before resizing. Up to 6 slots use the 6-slot height for both rects; 7
        /// or more switch each rect to its own larger-layout height. Example: 6 slots give both the
        /// same height, 7 give different ones.
        /// </summary>
        private IEnumerator UpdateBackpackScrollRectSize(int p_slotsAmount)
        {
            yield return null;

            m_backpackSlotsRectTransform.sizeDelta = new Vector2(m_backpackSlotsRectTransform.sizeDelta.x, p_slotsAmount <= 6 ? m_backpackSlotsYSizeFor6Slots : m_backpackSlotsYSizeForMoreThan6Slots);
            m_backpackScrollSlotsRectTransform.sizeDelta = new Vector2(m_backpackScrollSlotsRectTransform.sizeDelta.x, p_slotsAmount <= 6 ? m_backpackSlotsYSizeFor6Slots : m_backpackScrollYSizeForMoreThan6Slots);

            yield return null;
        }

        /// <summary>
        /// Any change to slot contents can add or remove the conscious Solbevio the compass needs,
        /// so the backpack is revalidated.
        /// </summary>
        private void AddCardToBackpack(CardSlot p_cardSlot, int p_stackSize, bool p_playSFX)
        {
            if (p_playSFX) AudioManager.Instance.Play(SFX.AddRemoveFromBackpack, BackpackSoundPos);
            ValidateBackpack();
        }

        private void RemoveCardFromBackpack(ICardSlot p_cardSlot, GameObject p_gameObject, bool p_playSFX, bool p_isAutoRemove)
        {
            // Records the slot's first remaining card, or null when the slot is now empty, and the
            // slot's sibling position; TrySwitchCards uses both to find where a dragged card came
            // from.
            p_cardSlot.LastCard = p_cardSlot.CardsGOs.Count > 0 ? p_cardSlot.CardsGOs[0].Item1 : null;
            p_cardSlot.LastSpot = p_cardSlot.SiblingIndex;

            if (p_playSFX) AudioManager.Instance.Play(SFX.AddRemoveFromBackpack, BackpackSoundPos);
            ValidateBackpack();
        }

        /// <summary>
        /// Scans every slot, including hidden ones, and marks highlighted slots as externally
        /// controlled until DisableSlotHighlights clears that mark.
        /// </summary>
        public void HighlightAvailableSlotsForCard(CardBehavior p_cardBehavior, bool p_homogenous)
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                l_slot = m_cardSlots[i];
                if (l_slot.CanReceiveCard(p_cardBehavior))
                {
                    l_slot.Highlight(p_homogenous);
                    l_slot.HighlightsControlledExternally = true;
                }
            }
        }

        /// <summary>
        /// First visible slot in list order that accepts the card; null when none does.
        /// </summary>
        public CardSlot GetFirstAvailableSlot(CardBehavior p_cardBehavior)
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].gameObject.activeSelf && m_cardSlots[i].CanReceiveCard(p_cardBehavior))
                {
                    return m_cardSlots[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Entering CONFIRM during exploration asks the autofill listener to place Solbevios, so a
        /// route confirmation starts with a filled team.
        /// </summary>
        private void OnChangeExploreState(ExploreButtonState p_state)
        {
            if (p_state == ExploreButtonState.CONFIRM && IsExploring.EXPLORING)
            {
                AutofillBackpackWithSolbevios();
            }
        }

        public void DisableSlotHighlights()
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                l_slot = m_cardSlots[i];

                l_slot.DisableHighlight();
                l_slot.HighlightsControlledExternally = false;
            }
        }

        public void UpdateHighlightForHoveredCard(ICard p_card, bool p_homogenous)
        {
            l_slot = CardSlot.SlotHovered;
            if (l_slot != null)
            {
                l_slot.Highlight(l_slot.CanReceiveCard(p_card.CardBehavior) && p_homogenous);
            }
        }

        /// <summary>
        /// Recomputes whether the explore button can be pressed. While XP or evolution is playing
        /// the button state is left untouched and only the flag is cleared. During exploration a
        /// forced return to base is always allowed; otherwise a conscious Solbevio is needed and a
        /// soot rift must not be in progress. At base both enough AP and a conscious Solbevio are
        /// required.
        /// </summary>
        public void ValidateBackpack()
        {
            // With a cost of 0, as set for a return to base, this is true whenever AP is
            // non-negative.
            l_hasAp = GameDataManager.Instance.AdventurePoints >= m_actionApCost;

            l_hasConsciousSolbevio = false;
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].ContainsConsciousSolbevio())
                {
                    l_hasConsciousSolbevio = true;
                    break;
                }
            }

            // While XP or evolution plays, the compass state and hint are left as they are; only
            // the cached flag is cleared.
            if (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING)
            {
                l_interactable = false;
                return;
            }
            else if (IsExploring.EXPLORING)
            {
                // A forced return shows its own hint; otherwise the only blocker while exploring
                // is the missing conscious Solbevio.
                m_exploreHoverHint.Text = m_forceReturnToHub == true ? m_forceReturnToHubHint : m_newBackpackNoSolbevioHint;

                l_interactable = (m_forceReturnToHub || l_hasConsciousSolbevio) && !IsExploringSootRift();
            }
            else
            {
                // At base a lack of AP is reported before a missing Solbevio, because it is
                // checked first.
                m_exploreHoverHint.Text = l_hasAp == false ? m_newBackpackNoApHint : m_newBackpackNoSolbevioHint;

                l_interactable = l_hasAp && l_hasConsciousSolbevio;
            }

            // Holds when the compass is confirming, or was confirming and dropped to
            // REQUIREMENT_NOT_MET; it then moves between those two states as l_interactable
            // changes.
            if (m_exploreButtonUI.State == ExploreButtonState.CONFIRM
                || (m_exploreButtonUI.State == ExploreButtonState.REQUIREMENT_NOT_MET && m_exploreButtonUI.LastState == ExploreButtonState.CONFIRM)
            )
            {
                m_exploreHoverHint.Enable(!l_interactable && !IsExploringSootRift());
                m_exploreButtonUI.ChangeExploreButtonState(l_interactable ? ExploreButtonState.CONFIRM : ExploreButtonState.REQUIREMENT_NOT_MET, l_interactable, ExploreButtonState.NONE);
            }
            else
            {
                // Outside confirmation a DISABLED compass stays DISABLED, and anything else
                // returns to EXPLORE with the new interactable flag.
                m_exploreButtonUI.ChangeExploreButtonState(m_exploreButtonUI.State == ExploreButtonState.DISABLED ? ExploreButtonState.DISABLED : ExploreButtonState.EXPLORE, l_interactable);

                // While exploring, a compass still not in EXPLORE here can only be DISABLED, which
                // shows the missing-route hint unless a soot rift is running.
                if (IsExploring.EXPLORING && m_exploreButtonUI.State != ExploreButtonState.EXPLORE)
                {
                    m_exploreHoverHint.Text = m_missingRouteCardHint;
                    m_exploreHoverHint.Enable(!IsExploringSootRift());
                }
                else
                {
                    m_exploreHoverHint.Enable(false);
                }
            }

            // In EXPLORE the hint follows l_interactable, overriding the hint enable set in the
            // branch above.
            if (m_exploreButtonUI.State == ExploreButtonState.EXPLORE)
            {
                m_exploreHoverHint.Enable(!l_interactable && !IsExploringSootRift());
            }
        }

        private bool IsExploringSootRift()
        {
            // A soot rift blocks the compass only when it is not the default kind of rift.
            return IsExploring.SOOT_RIFT && !IsExploring.SOOT_RIFT_DEFAULT;
        }

        private void ValidateRouteExploreButton(bool p_hide)
        {
            if (p_hide)
            {
                // Forcing a pointer exit closes a compass hint that is already open before its
                // enabled state changes.
                m_compassHoverHint.OnPointerExit(null);
            }

            // The compass hint is only available while the compass is DISABLED.
            m_compassHoverHint.Enable(m_exploreButtonUI.State == ExploreButtonState.DISABLED);
        }

        public List<(ICard, GameObject)> GetCardsGOsFromBackpackSlots()
        {
            l_cardsGOs.Clear();

            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                // Slots with no card list or an empty one add nothing, so the result holds only
                // actual card entries, in slot order.
                if (m_cardSlots[i].CardsGOs != null && m_cardSlots[i].CardsGOs.Count > 0)
                {
                    l_cardsGOs.AddRange(m_cardSlots[i].CardsGOs);
                }
            }

            return l_cardsGOs;
        }

        /// <summary>
        /// Resets preparation, shows the explore and backpack groups, hides the return button and
        /// clears both pending actions, so the next press starts a fresh exploration.
        /// </summary>
        public void ChangeToHubMode()
        {
            HideExplorePreparation();

            m_exploreButtonGroup.SetActive(true);
            m_backpackButtonGroup.SetActive(true);
            m_returnToHubButton.SetActive(false);

            m_forceReturnToHub = false;
            m_enterSootRift = false;
        }

        public void ChangeToRouteMode()
        {
            m_exploreButtonGroup.SetActive(true);
            m_returnToHubButton.SetActive(true);
            m_backpackButtonGroup.SetActive(true);

            // Cancelling is offered only while a confirmation is pending, using the same test as
            // ValidateBackpack.
            bool l_canCancel = m_exploreButtonUI.State == ExploreButtonState.CONFIRM || (m_exploreButtonUI.State == ExploreButtonState.REQUIREMENT_NOT_MET && m_exploreButtonUI.LastState == ExploreButtonState.CONFIRM);
            m_closeExploreButtonAnimation.PlayAnimations(l_canCancel ? UIAnimationType.ENTRY : UIAnimationType.LEAVE);

            m_enterSootRift = false;
        }

        private void StartExplore()
        {
            m_isAlreadyExploring = true;
            onStartExplore?.Invoke();
        }

        private void ReturnToHub()
        {
            m_isAlreadyExploring = false;
            onReturnToHub?.Invoke();
        }

        private void CancelKeepExploring()
        {
            onCancelKeepExploring?.Invoke();
        }

        private void EnterSootRift()
        {
            onEnterSootRift?.Invoke();

            // After the rift callback the compass is held in REQUIREMENT_NOT_MET and not
            // interactable, so it cannot be pressed again during the rift.
            m_exploreButtonUI.ChangeExploreButtonState(ExploreButtonState.REQUIREMENT_NOT_MET, false, ExploreButtonState.NONE);
        }

        public void Show()
        {
            m_prtALL.SetActive(true);
            AppearCards();
        }

        public void Hide()
        {
            m_prtALL.SetActive(false);
        }

        public void HideShow()
        {
            m_prtALL.SetActive(!m_prtALL.activeInHierarchy);
        }

        public void ShowBackpack()
        {
            // In gamepad mode, other panels that share navigation are closed before the backpack
            // opens, and navigation is rebuilt for the new layout.
            if (InputManager.InGamepadMode)
            {
                if (UIManager.Instance.StackPcUI.IsOpen)
                {
                    UIManager.Instance.StackPcUI.Hide(true);
                }

                if (UIManager.Instance.StoresUI.IsActive)
                {
                    UIManager.Instance.StoresUI.Hide(true);
                }

                if (UIManager.Instance.RecipesUI.IsActive)
                {
                    UIManager.Instance.RecipesUI.Hide(true);
                }

                GameUINavigationManager.Instance.RefreshNavigation();
            }

            AudioManager.Instance.Play(m_openBackpackSound, BackpackSoundPos);

            m_backpack.SetActive(true);
            AppearCards();

            m_backpackOpenCloseAnimations.PlayAnimations(UIAnimationType.ENTRY);

            // ScrollBackpackToTheTop is a coroutine and needs this object active.
            if (gameObject.activeSelf)
            {
                StartCoroutine(ScrollBackpackToTheTop());
            }
            UIManager.Instance.OnOpenAnyUI?.Invoke();
        }

        public void HideBackpack()
        {
            AudioManager.Instance.Play(m_closeBackpackSound, BackpackSoundPos);

            // The backpack is deactivated only in the leave animation's completion callback, so it
            // stays visible and active while the animation plays.
            m_backpackOpenCloseAnimations.PlayAnimations(UIAnimationType.LEAVE, delegate
            {
                HideCards();
                m_backpack.SetActive(false);
                GameUINavigationManager.Instance.RefreshNavigation();
                // The all-closed check is skipped while the map is shown.
                if (!UIManager.Instance.MapUI.isActiveAndEnabled)
                {
                    UIManager.Instance.CheckIfEveryUIClosed();
                }
            });
        }

        /// <summary>
        /// Checks run in a fixed order. An active soot rift blocks everything; a pending forced
        /// return runs before the busy checks; a pending rift entry runs before the pause check.
        /// Then missing requirements play the refusal animation, EXPLORE opens preparation, and
        /// CONFIRM starts the exploration.
        /// </summary>
        public void ExploreButton()
        {
            if (IsExploringSootRift())
            {
                return;
            }

            if (m_forceReturnToHub)
            {
                m_gamepadOverlay.enabled = false;
                UIManager.Instance.SetExploreUIState(false);
                ReturnToHub();
                return;
            }

            if (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING
            || IsAnimating.IS_ANIMATING 
            || Tutorial.DISPLAYING
            || QueueGlobal.IsQueueRunning
            || IsAnimating.IS_ANIMATING_CAPTURE
            || IsMenuOpen.MENU_OPEN
            ) return;

            if (m_enterSootRift)
            {
                // The global rift flag is set before the callback so that listeners already see
                // the rift as active.
                IsExploring.SOOT_RIFT = true;
                EnterSootRift();
                return;
            }

            if (UIManager.Instance.PauseUI.IsActive) return;

            if (!m_exploreButtonUI.MetAllRequirement || m_exploreButtonUI.State.Equals(ExploreButtonState.DISABLED))
            {
                // On gamepad there is no hover, so the reason is shown by opening the hint popup
                // directly.
                if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
                {
                    m_exploreHoverHint.ShowPopupAnim();
                }
                m_exploreButtonUI.cannotUseCompassAnimation.PlayAnimations(UIAnimationType.ENTRY);
                return;
            }

            if (m_exploreButtonUI.State == ExploreButtonState.EXPLORE && m_exploreButtonUI.MetAllRequirement)
            {
                ShowExplorePreparation();
            }
            else if (!animatingAutofill && m_exploreButtonUI.State == ExploreButtonState.CONFIRM)
            {
                // On gamepad the backpack is closed at once, without the leave animation, before
                // exploring starts.
                if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
                {
                    m_gamepadOverlay.enabled = false;
                    HideCards();
                    m_backpack.SetActive(false);
                    GameUINavigationManager.Instance.RefreshNavigation();
                    if (!UIManager.Instance.MapUI.isActiveAndEnabled)
                    {
                        UIManager.Instance.CheckIfEveryUIClosed();
                    }
                }

                StartExplore();
                // Simulates the cancel button so its listener tears down preparation and resumes
                // GameTime after the start callback.
                m_closeExploreButton.onClick.Invoke();
            }
        }

        public void SetStateBeforeSoot()
        {
            m_stateBeforeRift = m_exploreButtonUI.State;
        }

        public void RetrieveStateBeforeSoot()
        {
            // Restores the compass state captured before the rift, then revalidates because slots
            // or AP may have changed meanwhile.
            m_exploreButtonUI.SetStates(m_stateBeforeRift, ExploreButtonState.DISABLED);
            ValidateBackpack();
        }

        public void CancelButton()
        {
            HideExplorePreparation();
        }

        public void HubButton()
        {
            // Returning is refused while XP, queues, capture animations or menus are busy; the
            // request is then dropped, not queued.
            if (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING
            || QueueGlobal.IsQueueRunning
            || IsAnimating.IS_ANIMATING_CAPTURE
            || IsMenuOpen.MENU_OPEN
            ) return;
            PromptReturnToHub();
        }

        /// <summary>
        /// Pauses GameTime until HideExplorePreparation resumes it. The preparation panel type is
        /// chosen in order: soot rift, then route discovered while exploring, then start of an
        /// adventure. The compass is set to CONFIRM, and ValidateBackpack may then lower it to
        /// REQUIREMENT_NOT_MET.
        /// </summary>
        public void ShowExplorePreparation(bool p_canCancel, bool p_sootRift = false)
        {
            GameTime.Pause(true);
            m_forceReturnToHub = false;
            ShowExploreButtons(p_canCancel);
            if (p_sootRift)
            {
                // Marks the rift as a forced-return case and arms m_enterSootRift, so the next
                // accepted press goes through EnterSootRift.
                IsPauseEnabled.FORCE_RETURN_TO_HUB = true;
                UIManager.Instance.PreparationUI.SetupPreparationUI(PreparationUIType.SootRift);
                m_enterSootRift = true;
            }
            else if(IsExploring.EXPLORING)
            {
                UIManager.Instance.PreparationUI.SetupPreparationUI(PreparationUIType.RouteDiscovered);
            }
            else
            {
                UIManager.Instance.PreparationUI.SetupPreparationUI(PreparationUIType.StartAdventure);
            }
            UIManager.Instance.PreparationUI.Show();
            m_exploreButtonUI.ChangeExploreButtonState(ExploreButtonState.CONFIRM, m_exploreButtonUI.openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY));
            ValidateBackpack();
        }

        public void ShowReturnToHubPreparation(bool p_canCancel)
        {
            // A zero cost makes the AP check pass and hides the AP group in ShowExploreButtons;
            // m_forceReturnToHub makes ValidateBackpack treat the compass as usable.
            m_actionApCost = 0;
            m_forceReturnToHub = true;
            IsPauseEnabled.FORCE_RETURN_TO_HUB = true;
            m_returnToHubButton.SetActive(false);
            ShowExploreButtons(p_canCancel);
            // The compass is set to CONFIRM and interactable after ShowExploreButtons has already
            // validated, so this state stands until the next validation.
            m_exploreButtonUI.ChangeExploreButtonState(ExploreButtonState.CONFIRM, true);
        }

        private void ShowExploreButtons(bool p_canCancel)
        {
            if (!m_initialized) Initialize();

            // The AP group appears only when the action costs AP. Example: cost 2 shows it, cost 0
            // hides it.
            m_apGroup.SetActive(m_actionApCost == 0 ? false : true);
            ValidateBackpack();

            m_exploreButtonGroup.SetActive(true);
            m_backpackButtonGroup.SetActive(true);

            ShowBackpack();

            if (p_canCancel)
            {
                m_closeExploreButtonAnimation.PlayAnimations(UIAnimationType.ENTRY);
            }
            else
            {
                m_closeExploreButtonAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }
        }

        /// <summary>
        /// AP is part of the explore requirement, so the text refresh also revalidates the compass.
        /// </summary>
        public void RefreshApText()
        {
            m_currentApTMP.text = GameDataManager.Instance.AdventurePoints.ToString();
            ValidateBackpack();
        }

        private void ContinueExploringConfirm()
        {
            Prompt.Instance.Hide();
            onContinueExplore?.Invoke();
        }

        private void ContinueExploringCancel()
        {
            Prompt.Instance.Hide();
            CancelKeepExploring();
        }

        /// <summary>
        /// Only stores the cost and its label; the compass is re-evaluated on the next
        /// ValidateBackpack call.
        /// </summary>
        public void SetActionApCost(int p_cost)
        {
            m_actionApCost = p_cost;
            m_apCostTMP.text = m_actionApCost.ToString();
        }

        private void ShowExplorePreparation()
        {
            ShowExplorePreparation(true);
        }

        private void HideExplorePreparation()
        {
            // Pairs with GameTime.Pause in ShowExplorePreparation; it also runs from Awake and
            // ChangeToHubMode, where no pause was set.
            GameTime.Resume();
            m_exploreButtonGroup.SetActive(true);
            m_closeExploreButtonAnimation.PlayAnimations(UIAnimationType.LEAVE);
            m_backpack.SetActive(false);
            ScreenText.Instance.Hide();

            m_exploreButtonUI.ChangeExploreButtonState(ExploreButtonState.EXPLORE, m_exploreButtonUI.openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY));
            ValidateBackpack();
        }

        /// <summary>
        /// Sounds play at the backpack's x and y with z forced to 0.
        /// </summary>
        private Vector3 BackpackSoundPos
        {
            get
            {
                l_backpackSoundPos = m_backpack.transform.position;
                l_backpackSoundPos.z = 0;
                return l_backpackSoundPos;
            }
        }

        public void ToggleBackpack()
        {
            // Decides by activeSelf alone, not BackpackOpen, so scale plays no part in whether it
            // opens or closes.
            if (m_backpack.activeSelf)
            {
                HideBackpack();
            }
            else
            {
                ShowBackpack();
            }
        }

        /// <summary>
        /// Waits a frame so that layout changes from the same frame apply first; 1 is the top of a
        /// vertical ScrollRect.
        /// </summary>
        private IEnumerator ScrollBackpackToTheTop()
        {
            yield return null;
            m_backpackScrollRect.verticalNormalizedPosition = 1f;
            yield return null;
        }

        private void AppearCards()
        {
            if (gameObject.activeInHierarchy)
            {
                // A running appear sequence is stopped before a new one starts, so two sequences
                // never animate the same slots.
                if (m_appearCardsCoroutine != null)
                {
                    StopCoroutine(m_appearCardsCoroutine);
                }
                m_appearCardsCoroutine = StartCoroutine(AppearCardsCoroutine());
            }
        }

        /// <summary>
        /// First pass shows empty slots and hides occupied cards; after one delay, the second pass
        /// plays each occupied card's appear animation with a delay after each. Example with 3
        /// occupied slots: about 0.05 s plus 3 × 0.05 s, so 0.2 s before the first slot is
        /// selected.
        /// </summary>
        private IEnumerator AppearCardsCoroutine()
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].gameObject.activeSelf)
                {
                    if (m_cardSlots[i].IsEmpty)
                    {
                        m_cardSlots[i].ShowCard();
                    }
                    else
                    {
                        m_cardSlots[i].HideCard();
                    }
                }
            }

            yield return l_cardAppearTiming;

            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].gameObject.activeSelf)
                {
                    if (m_cardSlots[i].IsEmpty)
                    {
                        m_cardSlots[i].ShowCard();
                    }
                    else
                    {
                        m_cardSlots[i].TriggerAppearAnimation();
                        yield return l_cardAppearTiming;
                    }

                }
            }

            SelectFirstCardSlot();
        }

        public void SelectFirstCardSlot()
        {
            // Selects the first listed slot only while the backpack is open; the slot's own active
            // state is not checked.
            if (m_cardSlots.Count > 0 && BackpackOpen)
            {
                m_cardSlots[0].Select();
            }
        }

        private void HideCards()
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                m_cardSlots[i].HideCard();
            }
        }

        private void PromptReturnToHub()
        {
            // In gamepad mode, game inputs are swapped for UI navigation so that the prompt can be
            // answered with the pad.
            if (InputManager.InGamepadMode)
            {
                InputManager.DisableInGameInputs();
                InputManager.EnableUINavigationInputs();

            }

            Prompt.Instance.SetText(m_newReturnToHubPrompt);
            Prompt.Instance.SetAnswerTextsToYesNo();
            Prompt.Instance.SetCallbacks(ConfirmReturnToHubPrompt, () => Prompt.Instance.Hide());
            Prompt.Instance.Show();
        }

        public void UpdateFighterBehaviorsInTeam(List<CardBehavior> p_fighterBehaviorsInTeam)
        {
            m_fighterBehaviorsInTeam = p_fighterBehaviorsInTeam;
        }

        /// <summary>
        /// Only forwards to the OnStartAutofill listener together with the completion action; with
        /// no listener, nothing happens and p_action is not called.
        /// </summary>
        public void AutofillBackpackWithSolbevios(System.Action p_action = null)
        {
            OnStartAutofill?.Invoke(p_action);
        }

        public void ResetBackpackSlotsAutofillState()
        {
            // Runs on every slot, hidden ones included.
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                m_cardSlots[i].ClearAutoFillState();
            }
        }

        /// <summary>
        /// Reservation order: first a free Solbevio-only slot, then a free general slot, then an
        /// occupied slot that would accept the card if it were empty. A slot is reserved as it is
        /// handed out, so repeated calls in one autofill pass never return the same slot twice.
        /// Returns null when no active slot qualifies.
        /// </summary>
        public CardSlot GetSlotForAutofill(CardBehavior p_cardBehavior)
        {
            // First, find a Solbevio Only slot
            for (int i = 0; i < ActiveCardSlots.Count; i++)
            {
                if (ActiveCardSlots[i].SolbevioOnly && ActiveCardSlots[i].CanReceiveCard(p_cardBehavior) && !ActiveCardSlots[i].ReservedForAutofill)
                {
                    ActiveCardSlots[i].SetReservedForAutofill();
                    return ActiveCardSlots[i];
                }
            }

            // Second, if there are none Solbevio Only slots, put in a any slot
            for (int i = 0; i < ActiveCardSlots.Count; i++)
            {
                if (!ActiveCardSlots[i].SolbevioOnly && ActiveCardSlots[i].CanReceiveCard(p_cardBehavior) && !ActiveCardSlots[i].ReservedForAutofill)
                {
                    ActiveCardSlots[i].SetReservedForAutofill();
                    return ActiveCardSlots[i];
                }
            }

            for (int i = 0; i < ActiveCardSlots.Count; i++)
            {
                if (!ActiveCardSlots[i].CanReceiveCard(p_cardBehavior) && ActiveCardSlots[i].CanReceiveCardIfEmpty(p_cardBehavior))
                {
                    // An occupied slot is emptied only if it holds no Solbevio, or holds one that
                    // is not in the current fighter team, so a team member is never evicted to
                    // make room.
                    if (!ActiveCardSlots[i].ContainsSolbevio(out CardBehavior l_containedSolbevio) || (ActiveCardSlots[i].ContainsSolbevio(out CardBehavior l_teamSolbevio) && !m_fighterBehaviorsInTeam.Contains(l_teamSolbevio)))
                    {
                        // The slot is emptied first, so it is free when the autofilled card
                        // arrives.
                        ActiveCardSlots[i].RemoveCard(true, true);
                        ActiveCardSlots[i].SetReservedForAutofill();
                        return ActiveCardSlots[i];
                    }
                }
            }

            return null;
        }

        private void ConfirmReturnToHubPrompt()
        {
            Prompt.Instance.Hide();
            // In gamepad mode confirming returns to base directly; otherwise confirming raises
            // onCancelKeepExploring.
            if (InputManager.InGamepadMode)
            {
                ReturnToHub();
            }
            else
            onCancelKeepExploring?.Invoke();
        }

        public void ToggleContinueExplorationButton(bool p_enabled)
        {
            // Enabling sets EXPLORE and disabling sets DISABLED; the compass hint is then closed
            // and re-enabled only for the DISABLED case.
            m_exploreButtonUI.ChangeExploreButtonState(p_enabled ? ExploreButtonState.EXPLORE : ExploreButtonState.DISABLED, p_enabled);
            ValidateRouteExploreButton(true);
        }

        public Vector3 GetContinueExploringButtonWorldPosition()
        {
            // WorldToScreenPoint returns a Vector2, so z is 0 here and ScreenToWorldPoint receives
            // a depth of 0 from the camera.
            l_screenPos = RectTransformUtility.WorldToScreenPoint(MainCamera.CAMERA, m_exploreButtonGroup.transform.position);
            return MainCamera.CAMERA.ScreenToWorldPoint(new Vector3(l_screenPos.x, l_screenPos.y, l_screenPos.z));
        }

        public Vector3 GetBackpackButtonWorldPosition()
        {
            l_screenPos = RectTransformUtility.WorldToScreenPoint(MainCamera.CAMERA, m_backpackButtonGroup.transform.position);
            return MainCamera.CAMERA.ScreenToWorldPoint(new Vector3(l_screenPos.x, l_screenPos.y, l_screenPos.z));
        }

        public void PlayReceivedApAnimation()
        {
            m_receivedApAnimation.PlayAnimations(UIAnimationType.ENTRY);
        }

        private void VerifyHoldCard(CardBehavior p_behavior)
        {
            // A null card means nothing is held any more, so each slot forgets its last card and
            // sets its spot to -1, and a later drop cannot match a stale origin.
            if (p_behavior == null)
            {
                for (int i = 0; i < m_cardSlots.Count; i++)
                {
                    m_cardSlots[i].LastCard = null;
                    m_cardSlots[i].LastSpot = -1;
                }
            }
        }

        public void ClickCompass()
        {
            ValidateBackpack();

            // Promoting EXPLORE to CONFIRM first makes ExploreButton take its start branch, so a
            // compass click skips the preparation step.
            if (m_exploreButtonUI.State == ExploreButtonState.EXPLORE && m_exploreButtonUI.MetAllRequirement)
            {
                m_exploreButtonUI.ChangeExploreButtonState(ExploreButtonState.CONFIRM, m_exploreButtonUI.openCloseCompassAnimation.m_currentState.Equals(UIAnimationType.ENTRY));
            }

            ExploreButton();
        }

        private void TrySwitchCards(CardSlot p_cardSlot, GameObject p_cardGo, ICard p_card)
        {
            l_found = false;

            // Looks for the empty slot the card came from. Example: a card from slot A at sibling
            // 2 is dropped on slot B at sibling 5. A moves to 5, B moves to 2, and the card goes
            // into A, so it lands where it was dropped and B's occupant takes its old place.
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].IsEmpty && m_cardSlots[i].LastCard == p_card)
                {
                    l_slotIndex = p_cardSlot.transform.GetSiblingIndex();
                    m_cardSlots[i].transform.SetSiblingIndex(l_slotIndex);
                    p_cardSlot.transform.SetSiblingIndex(m_cardSlots[i].LastSpot);
                    p_card.PutCardInBackpack(m_cardSlots[i]);
                    l_found = true;
                    break;
                }
            }

            if (!l_found)
            {
                // Without a matching origin, the target slot is emptied and the card is placed
                // into it.
                p_cardSlot.RemoveCard(true, true);
                p_card.PutCardInBackpack(p_cardSlot);
            }
        }

        public void UpdateBackpackSlotsCapacityText()
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                m_cardSlots[i].UpdateCapacityText();
            }
        }

        /// <summary>
        /// Load order 0 for the save system.
        /// </summary>
        public int LoadOrder => 0;

        public void Save()
        {
            SaveHandlerManager.Instance.Save("EXPLORE_UI_BACKPACK_SOLBEVIO_SLOT_AMOUNT", m_currentBackpackSolbevioSlotAmount);
            SaveHandlerManager.Instance.Save("EXPLORE_UI_BACKPACK_SLOT_AMOUNT", m_currentBackpackSlotAmount);
            SaveHandlerManager.Instance.Save("EXPLORE_UI_BACKPACK_SLOT_CAPACITY", m_currentBackpackSlotCapacity);
        }

        public IEnumerator Load()
        {
            // Only the slot amount key is tested, and then all three values are read together.
            if (SaveHandlerManager.Instance.HasKey("EXPLORE_UI_BACKPACK_SLOT_AMOUNT"))
            {
                m_loaded = true;
                SaveHandlerManager.Instance.Load("EXPLORE_UI_BACKPACK_SOLBEVIO_SLOT_AMOUNT", ref m_currentBackpackSolbevioSlotAmount);
                SaveHandlerManager.Instance.Load("EXPLORE_UI_BACKPACK_SLOT_AMOUNT", ref m_currentBackpackSlotAmount);
                SaveHandlerManager.Instance.Load("EXPLORE_UI_BACKPACK_SLOT_CAPACITY", ref m_currentBackpackSlotCapacity);
            }
            // The counts are applied one frame after loading; if Initialize runs later, m_loaded
            // stops it from resetting them to the starting values.
            yield return null;
            UpdateBackpackSlotAmount();
        }
    }
}
