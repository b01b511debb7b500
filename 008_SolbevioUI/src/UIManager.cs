/*
 * Coordinates the game's UI panels from one scene-wide singleton. It holds serialized references
 * to each panel and shows or hides groups of them as play moves between the hub, a route, the map,
 * capture, evolution, card inspection and knockout screens. Panel events are passed outward
 * through public Action fields. Before a full-screen sequence hides the default panels,
 * StoreUIStates records whether recipes, stores and stack PC were open, and RestoreUIState reopens
 * them afterwards. The pause menu, Stackpedia and saving coordinate through global flags such as
 * IsMenuOpen.MENU_OPEN, IsSaveLoading.IS_GAME_SAVING and CanSaveGame.CAN_SAVE, and pause or resume
 * GameTime around them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using JetBrains.Annotations;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.InputSystem;
using Solbevio.Localization;
using LocalizationManager = Solbevio.Localization.LocalizationManager;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Solbevio.UI
{
    /// <summary>
    /// The pointer handler interfaces keep IsCursorOverUI current. ISaveAndLoad persists the three
    /// panel "was showing" flags so a loaded game reopens the same side panels.
    /// </summary>
    public class UIManager : Singleton<UIManager>, IPointerEnterHandler, IPointerExitHandler, ISaveAndLoad
    {
        [SerializeField]
        private RectTransform m_mainCanvasRectTransform;
        /// <summary>
        /// Cached in OnAwake from m_mainCanvasRectTransform. HideUI flips its enabled flag to hide
        /// or show the whole main canvas at once.
        /// </summary>
        private Canvas m_mainCanvas;

        /// <summary>
        /// Resized, moved and rescaled every frame in Update so it always matches the main canvas.
        /// </summary>
        [SerializeField]
        private RectTransform m_worldCanvasRectTransform;

        [Header("Components")]
        [SerializeField]
        private HoverHintManager m_hoverHint;
        [SerializeField]
        private Button m_openStackpediaSystemMenuButton;
        [SerializeField]
        private Button m_saveSystemMenuButton;
        [SerializeField]
        private Toggle m_skipTutorialSystemMenuToggle;
        [SerializeField]
        private Transform m_actionButtonsParent;
        [SerializeField]
        private GameObject m_storeActionButtonGO;
        /// <summary>
        /// The two quit labels: SetSaveButtonState picks this term while saving is allowed and
        /// m_quitText while it is blocked.
        /// </summary>
        [SerializeField]
        private LocalizedString m_quitAndSaveText;
        [SerializeField]
        private LocalizedString m_quitText;
        [SerializeField]
        private Localize m_quitGameLocalize;
        /// <summary>
        /// Looked up by HighlightType. SetHighlightReference can append new entries at runtime, so
        /// the list can grow beyond what is set up in the inspector.
        /// </summary>
        [SerializeField]
        private List<HighlightRectReference> m_highlightRectReferences;

        [Header("UIs")]
        [SerializeField]
        private TimeUI m_timeUI;
        [SerializeField]
        private RecipesUI m_recipesUI;
        [SerializeField]
        private TrainerBattleUI m_trainerBattleUI;
        [SerializeField]
        private StoresUI m_storesUI;
        [SerializeField]
        private ActionButtonsUI m_actionButtonsUI;
        [SerializeField]
        private DialogUI m_dialogUI;
        /// <summary>
        /// A second DialogUI instance, exposed separately as PopUpUI so pop-ups and dialogs can be
        /// driven independently.
        /// </summary>
        [SerializeField]
        private DialogUI m_popUpUI;
        [SerializeField]
        private ExploreUI m_exploreUI;
        [SerializeField]
        private APBarUI m_apBarUI;
        [SerializeField]
        private MapUI m_mapUI;
        [SerializeField]
        private InspectCardUI m_inspectCardUI;
        [SerializeField]
        private CaptureUI m_captureSuccessUI;
        [SerializeField]
        private EvolutionUI m_evolutionUI;
        [SerializeField]
        private StackPcUI m_stackPcUI;
        [SerializeField]
        private OptionsUI m_optionsUI;
        [SerializeField]
        private SaveSlotsUI m_saveSlotsUI;
        [SerializeField]
        private WishlistUI m_wishlistUI;
        [SerializeField]
        private PreparationUI m_preparationUI;
        [SerializeField]
        private PauseUI m_pauseUI;
        [SerializeField]
        private MissionCompleteUI m_missionCompleteUi;
        /// <summary>
        /// Same component type as m_missionCompleteUi, triggered by ShowGymVictoryUI instead of
        /// ShowMissionCompleteUI.
        /// </summary>
        [SerializeField]
        private MissionCompleteUI m_gymVictoryUI;
        [SerializeField]
        private Stackpedia m_stackpedia;
        [SerializeField]
        private KnockedOutUI m_knockedOutUI;
        [SerializeField]
        private RouteMechanicsUI m_routeMechanicsUI;
        /// <summary>
        /// Activated when the control scheme switches to gamepad and deactivated on keyboard and
        /// mouse; see OnChangeControlScheme.
        /// </summary>
        [SerializeField]
        private GameObject m_gamepadModeUI;
        [Header("Auto Save")]
        [SerializeField]
        private GameObject m_autoSaveUI;
        [Header("Temporary")]
        [SerializeField]
        private GameObject m_placeholderNightUIOverlay;

        #region Properties

        /// <summary>
        /// Read-through accessors: none of these cache anything, so each read reflects the child
        /// UI's current state.
        /// </summary>
        public bool BackpackOpen => m_exploreUI.BackpackOpen;
        public StackPcUI StackPcUI => m_stackPcUI;
        public RecipesUI RecipesUI => m_recipesUI;
        public TrainerBattleUI TrainerBattleUI => m_trainerBattleUI;
        public StoresUI StoresUI => m_storesUI;
        public DialogUI PopUpUI => m_popUpUI;
        public DialogUI DialogUI => m_dialogUI;
        public MapUI MapUI => m_mapUI;
        public ExploreUI ExploreUI => m_exploreUI;
        public APBarUI APBarUI => m_apBarUI;
        public PauseUI PauseUI => m_pauseUI;
        public OptionsUI OptionsUI => m_optionsUI;
        public SaveSlotsUI SaveSlotsUI => m_saveSlotsUI;
        public WishlistUI WishlistUI => m_wishlistUI;
        public Stackpedia Stackpedia => m_stackpedia;
        public InspectCardUI InspectCardUI => m_inspectCardUI;
        public EvolutionUI EvolutionCardUI => m_evolutionUI;
        public CaptureUI CaptureCardUI => m_captureSuccessUI;
        public PreparationUI PreparationUI => m_preparationUI;
        public KnockedOutUI KnockedOutUI => m_knockedOutUI;
        public RouteMechanicsUI RouteMechanicsUI => m_routeMechanicsUI;
        public ActionButtonsUI ActionButtonsUI => m_actionButtonsUI;
        /// <summary>
        /// The current and previous explore button states are read from the explore button.
        /// LoadExploreButtonState writes the same pair back.
        /// </summary>
        public ExploreButtonState ExploreButtonState => m_exploreUI.ExploreButtonUI.State;
        public ExploreButtonState ExploreButtonLastState => m_exploreUI.ExploreButtonUI.LastState;
        public ExploreButtonState ExploreButtonStateBeforeRift => m_exploreUI.BeforeRift;
        public int CurrentBackpackSlotAmount => m_exploreUI.CurrentBackpackSlotAmount;
        public int CurrentBackpackSlotCapacity => m_exploreUI.CurrentBackpackSlotCapacity;
        public ExploreButtonState ExploreState => m_exploreUI.State;
        public HoverHintManager HoverHint => m_hoverHint;
        public TimeUI TimeUI => m_timeUI;
        /// <summary>
        /// True between OnPointerEnter and OnPointerExit on this object; nothing else changes it.
        /// </summary>
        public bool IsCursorOverUI => m_isCursorOverUI;
        public bool IsInCaptureSuccessUI => m_captureSuccessUI.IsActive;
        public List<CardSlot> BackPackSlots => m_exploreUI.CardSlots;
        public List<CardSlot> StackPCSlots => m_stackPcUI.CardSlots;
        #endregion

        #region Events

        /// <summary>
        /// Event fields are always invoked with ?. so an event with no subscribers is simply
        /// skipped.
        /// </summary>
        public Action OnChangeTutorialSkip;
        public Action onEndCaptureSequence;
        public Action onEndMissionCompleteSequence;
        public Action onEndEvolutionSequence;
        public Action onStartExplore;
        public Action onEnterSootRift;
        public Action onContinueExplore;
        public Action onReturnToHub;
        public Action onCancelKeepExploring;
        public Action onOpenMap;
        public Action onCloseMap;
        public Action OnQuitGame;
        public Action OnSave;
        public Action OnResetSave;
        public Action OnStartEvolutionInspect;
        public Action OnEndEvolutionInspect;
        public Action<Action> OnStartAutofill;
        /// <summary>
        /// Carries the InspectCard arguments unchanged and in the same order: card transform, card,
        /// equipments, abilities, forget-ability flag, new ability and ability book card.
        /// </summary>
        public Action<Transform, ICard, List<EquipmentConfigAndLevel>, List<AbilityConfig>, bool, AbilityConfig, CardDataConfig> OnInspectCardBegin;
        public Action OnOpenAnyUI;
        public Action OnCloseEveryUI;
        public Action OnInspectCardStartFinished;
        public Action OnInspectCardFinished;
        public Action OnInspectUnfocus;
        public Action OnKnockoutUIStarted;
        public Action OnKnockoutUIFinished;
        public Action<CardBehavior> onHoldCard;
        /// <summary>
        /// These queue notifications pass an Action to their subscribers; the manager itself never
        /// runs the action.
        /// </summary>
        public Action<Action> OnNotifyToEnterToQueueEvolution;
        public Action<Action> OnNotifyToEnterToQueueKnockedOut;
        public Action<Action> OnNotifyToEnterToQueueInspect;

        #endregion Events

        /// <summary>
        /// One cached WaitForSeconds reused by every WaitSaving run. It gives each manual save a
        /// minimum wait of 1.5 seconds before the saving flag is checked.
        /// </summary>
        private WaitForSeconds l_saveFakeDelay = new WaitForSeconds(1.5f);
        private bool m_isCursorOverUI;
        /// <summary>
        /// Captured when the pause menu opens. HideOnGameMenu resumes time only if time was running
        /// at that moment, so closing the menu never unpauses a game that was already paused.
        /// </summary>
        private bool m_wasTimePausedBeforeMenu;
        //serialized only for debug
        [SerializeField]
        private bool m_recipesUIWasShowing;
        [SerializeField]
        private bool m_storesUIWasShowing;
        [SerializeField]
        private bool m_stackPCUIWasShowing;
        /// <summary>
        /// Scratch value used by Update to copy the main canvas position and override its z before
        /// assigning it.
        /// </summary>
        private Vector3 l_canvasPosition;
        /// <summary>
        /// Holds the distinct keys that currently block saving. Saving is re-enabled only when the
        /// last key is removed.
        /// </summary>
        List<string> l_key = new List<string>();
        #region Initialization
        /// <summary>
        /// The capture and evolution UIs are hidden up front, so they begin hidden whatever state
        /// they were saved in within the scene.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            m_captureSuccessUI.Hide();
            m_evolutionUI.Hide();

            m_mainCanvas = m_mainCanvasRectTransform.GetComponent<Canvas>();
        }

        /// <summary>
        /// Listeners are attached only after the base Start finishes. AddEventListeners also reads
        /// GameDataManager.Instance and calls into child UIs.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();
            AddEventListeners();
        }

        /// <summary>
        /// When the localization manager reports itself spawned, its language-change event is wired
        /// to the recipes panel so recipe texts update on a language switch.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(LocalizationManager))
            {
                LocalizationManager _localization = (LocalizationManager)p_class;
                _localization.OnLanguageChanged += this.RecipesUI.HandleLanguageChanged;
            }
        }

        private void AddEventListeners()
        {
            // Whenever any UI reports opening, a visible hover popup is force-hidden so it cannot
            // linger over the new panel.
            OnOpenAnyUI += HoverPopupTarget.ForceHide;

            m_recipesUI.onClickRecipe.AddListener(RecipeClickEventListeners);
            m_recipesUI.onHoverRecipe.AddListener(RecipeHoverEventListeners);
            m_recipesUI.onUnhoverRecipe.AddListener(RecipeUnhoverEventListeners);

            m_captureSuccessUI.onEnd.AddListener(CaptureSuccessEndEventListeners);
            m_evolutionUI.onEnd.AddListener(EvolutionEndEventListeners);

            m_exploreUI.onStartExplore += StartExploreEventListeners;
            m_exploreUI.onEnterSootRift += EnterSootRift;
            m_exploreUI.onContinueExplore += ContinueExploreEventListeners;
            m_exploreUI.onReturnToHub += ReturnToHubEventListeners;
            m_exploreUI.onCancelKeepExploring += CancelKeepExploringEventListeners;
            m_exploreUI.OnStartAutofill += StartAutofill;

            // The inspect UI is initialized here, once, during listener setup rather than in its
            // own lifecycle.
            m_inspectCardUI.Initialize();

            // The AP text and recipe list are refreshed once before subscribing to
            // GameDataManager, so they match data that existed before the subscriptions. A null
            // recipe is passed for this initial refresh.
            RefreshApText();

            RefreshRecipesList(null);
            GameDataManager.Instance.OnAddApPoints += RefreshApText;
            GameDataManager.Instance.OnAddRecipe += RefreshRecipesList;
            GameDataManager.Instance.OnAddEqualRecipe += RefreshRecipesList;
        }

        /// <summary>
        /// Input and Steam overlay subscriptions are paired with OnDisable, so a disabled manager
        /// stops reacting to control scheme changes and overlay toggles.
        /// </summary>
        private void OnEnable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(OnChangeControlScheme);
            SteamManager.OnSteamOverlay += CheckSteamOverlay;
        }

        private void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(OnChangeControlScheme);
            SteamManager.OnSteamOverlay -= CheckSteamOverlay;
        }
        #endregion
        #region activation
        /// <summary>
        /// Mirrors the main canvas onto the world canvas each frame: size, position and scale are
        /// copied, but z is always forced to -5 whatever the main canvas z is.
        /// </summary>
        private void Update()
        {
            m_worldCanvasRectTransform.sizeDelta = m_mainCanvasRectTransform.sizeDelta;
            l_canvasPosition = m_mainCanvasRectTransform.position;
            l_canvasPosition.z = -5;
            m_worldCanvasRectTransform.position = l_canvasPosition;
            m_worldCanvasRectTransform.localScale = m_mainCanvasRectTransform.localScale;
        }

        /// <summary>
        /// Opening the Steam overlay opens the pause menu, subject to ShowOnGameMenu's own guards.
        /// Closing the overlay (false) does nothing.
        /// </summary>
        private void CheckSteamOverlay(bool _active)
        {
            if (_active) ShowOnGameMenu();
        }

        /// <summary>
        /// Reopens the panels that were open before the map or a full-screen sequence. Recipes and
        /// stores stay hidden in gamepad mode, and stores also stay hidden while exploring. The map
        /// is hidden and the action buttons are re-enabled.
        /// </summary>
        public void ChangeToGameStartUI()
        {
            m_timeUI.Show();
            m_exploreUI.Show();

            if (m_recipesUIWasShowing && InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_recipesUI.Show();
            if (m_storesUIWasShowing && !IsExploring.EXPLORING &&
                InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
            {
                m_storesUI.Show();
            }

            m_mapUI.Hide();
            SetActionButtons(true);
        }

        public void SetActionButtons(bool p_state)
        {
            m_actionButtonsParent.gameObject.SetActive(p_state);
        }

        public void GameMenuSetTutorial()
        {
            OnChangeTutorialSkip?.Invoke();
        }
        #region Hub Methods

        /// <summary>
        /// Records the side panel states before hiding them, so a later restore can reopen exactly
        /// what was visible when the map opened.
        /// </summary>
        public void ChangeToMapUI()
        {
            StoreUIStates();

            m_timeUI.Hide();
            m_storesUI.Hide();
            m_exploreUI.Hide();
            m_recipesUI.Hide();
            m_stackPcUI.Hide();
            m_preparationUI.Hide();
            m_mapUI.Show();

            m_actionButtonsParent.gameObject.SetActive(false);
        }

        public void HideMapUI(bool p_resume = false)
        {
            m_mapUI.Hide(p_resume);
        }
        #endregion
        #region Recipes
        private void RecipeClickEventListeners(RecipeEntry entry)
        {
        }

        private void RecipeHoverEventListeners(RecipeEntry entry)
        {
            // Hover shows the recipe hint and unhover hides the hint window, so the hint follows
            // the pointer across recipe entries.
            m_hoverHint.ShowRecipeHint(entry.RecipeConfig);
        }

        private void RecipeUnhoverEventListeners(RecipeEntry entry)
        {
            m_hoverHint.HideWindow();
        }

        #endregion

        #region Capture
        /// <summary>
        /// Only clears the default UI. The capture UI's own onEnd later calls
        /// CaptureSuccessEndEventListeners, which restores the panels.
        /// </summary>
        public void ShowCaptureCompleteUI()
        {
            HideDefaultUI();
        }

        /// <summary>
        /// Panels are restored before the end event fires, so subscribers already see the normal UI
        /// when they run.
        /// </summary>
        private void CaptureSuccessEndEventListeners()
        {
            RestoreUIState();
            onEndCaptureSequence?.Invoke();
        }
        #endregion

        #region Evolution

        /// <summary>
        /// Mirrors the capture flow: restore the stored panels first, then announce that the
        /// evolution sequence ended.
        /// </summary>
        private void EvolutionEndEventListeners()
        {
            RestoreUIState();
            onEndEvolutionSequence?.Invoke();
        }

        #endregion

        #region Explore Events

        /// <summary>
        /// These handlers relay the explore UI's events unchanged to the public events of the same
        /// name.
        /// </summary>
        private void StartExploreEventListeners()
        {
            onStartExplore?.Invoke();
        }

        private void EnterSootRift()
        {
            onEnterSootRift?.Invoke();
        }

        private void ContinueExploreEventListeners()
        {
            onContinueExplore?.Invoke();
        }

        private void ReturnToHubEventListeners()
        {
            onReturnToHub?.Invoke();
        }

        private void CancelKeepExploringEventListeners()
        {
            onCancelKeepExploring?.Invoke();
        }
        #endregion

        #region Methods

        private void RefreshRecipesList(RecipeConfig recipeConfig)
        {
            m_recipesUI.RefreshRecipesList(recipeConfig);
        }

        /// <summary>
        /// A toggle request is ignored while the panel's show or hide animation is running, so
        /// rapid presses cannot start overlapping transitions.
        /// </summary>
        public void ToggleRecipesWindow()
        {
            if (m_recipesUI.EnableDisableAnimations.Animating) return;

            m_recipesUI.ToggleWindow();
        }

        public void ToggleStoresWindow()
        {
            if (m_storesUI.EnableDisableAnimations.Animating) return;

            m_storesUI.ToggleWindow();
        }

        /// <summary>
        /// Closes whichever of recipes and stores is open. Nothing happens if either is still
        /// animating, so the two panels are never toggled out of step.
        /// </summary>
        public void ToggleWindowReturnFromUIGamepad()
        {
            if (m_recipesUI.EnableDisableAnimations.Animating) return;
            if (m_storesUI.EnableDisableAnimations.Animating) return;

            if (m_recipesUI.IsActive) m_recipesUI.ToggleWindow();
            if (m_storesUI.IsActive) m_storesUI.ToggleWindow();
        }

        public void SetActionApCost(int p_cost)
        {
            m_exploreUI.SetActionApCost(p_cost);
        }

        private void RefreshApText()
        {
            m_exploreUI.RefreshApText();
        }

        /// <summary>
        /// [Button] exposes this method as a button in the inspector, so it can be triggered from
        /// the editor.
        /// </summary>
        [Button]
        public void ShowGymVictoryUI()
        {
            HideDefaultUI();
            m_gymVictoryUI.TriggerMissionCompleteUI();
        }

        [Button]
        public void ShowMissionCompleteUI()
        {
            HideDefaultUI();
            m_missionCompleteUi.TriggerMissionCompleteUI();
        }

        [Button]
        public void ToggleWishlistUI()
        {
            SetWishlistUIState(!m_wishlistUI.IsActive);
        }

        public void NotifyToEnterToQueueEvolution(Action p_action)
        {
            OnNotifyToEnterToQueueEvolution?.Invoke(p_action);
        }

        /// <summary>
        /// The default panels are hidden (and their states stored) before the evolution UI shows.
        /// p_onEnd and the rarity, NORMAL by default, are passed straight to the evolution UI.
        /// </summary>
        public void ShowEvolutionUI(Transform p_target, BattleCardDataConfig p_baseCardDataConfig, BattleCardDataConfig p_evolvedCardDataConfig, Action p_onEnd, CardRarity p_cardRarity = CardRarity.NORMAL)
        {
            HideDefaultUI();
            m_evolutionUI.Show(p_target, p_baseCardDataConfig, p_evolvedCardDataConfig, p_cardRarity, p_onEnd);
        }
        #region Inspect Must Triggered
        public void SetEvolutionInspectCard()
        {
            OnStartEvolutionInspect?.Invoke();
        }

        public void SetEndEvolutionInspectCard()
        {
            OnEndEvolutionInspect?.Invoke();
        }
        #endregion
        /// <summary>
        /// StoreUIStates must run before any Hide call; otherwise the flags would record every
        /// panel as closed and nothing would be restored later. Stack PC is hidden only if open,
        /// and the action buttons are turned off last.
        /// </summary>
        private void HideDefaultUI()
        {
            StoreUIStates();
            m_recipesUI.Hide();
            m_storesUI.Hide();
            m_exploreUI.Hide();
            m_hoverHint.HideWindow();
            if (m_stackPcUI.IsOpen)
            {
                m_stackPcUI.Hide();
            }
            m_mapUI.Hide();
            m_preparationUI.Hide();

            m_actionButtonsParent.gameObject.SetActive(false);
        }
        #endregion

        #region Area
        /// <summary>
        /// First-free-slot queries are answered by the owning UI; the backpack uses the explore UI
        /// and the stack PC uses its own slots.
        /// </summary>
        public CardSlot GetFirstAvailableBackpackSlot(CardBehavior p_cardBehavior)
        {
            return m_exploreUI.GetFirstAvailableSlot(p_cardBehavior);
        }

        public CardSlot GetFirstAvailableStackPCSlot(CardBehavior p_cardBehavior)
        {
            return m_stackPcUI.GetFirstAvailableSlot(p_cardBehavior);
        }

        //For gamepad
        public void UpdateFighterBehaviorsInTeam(List<CardBehavior> p_fighterBehaviorsInTeam)
        {
            m_exploreUI.UpdateFighterBehaviorsInTeam(p_fighterBehaviorsInTeam);
        }

        //Pre Battle Autofill Behavior
        public void LockSolbeviosOnBackpack()
        {
            // Marks every backpack slot holding a card whose config tag includes the Solbevio flag
            // for autofill. With slots [Solbevio card, empty, other card], only the first slot is
            // marked.
            for (int i = 0; i < BackPackSlots.Count; i++)
            {
                if (BackPackSlots[i].CardBehavior != null && BackPackSlots[i].CardBehavior.Config.Tag.HasFlag(CardTag.Solbevio))
                {
                    BackPackSlots[i].SetAutoFill();
                }
            }
        }

        /// <summary>
        /// Update-or-insert by type: the first entry with a matching type gets the new rect and is
        /// returned. Otherwise a new entry is appended and returned. Later entries with the same
        /// type are never updated.
        /// </summary>
        public HighlightRectReference SetHighlightReference(HighlightType p_highlightType, RectTransform p_rectTransform)
        {
            for (int i = 0; i < m_highlightRectReferences.Count; i++)
            {
                if (m_highlightRectReferences[i].type == p_highlightType)
                {
                    m_highlightRectReferences[i].rectTransform = p_rectTransform;
                    return m_highlightRectReferences[i];
                }
            }

            HighlightRectReference _highlight = new HighlightRectReference(p_highlightType, p_rectTransform);
            m_highlightRectReferences.Add(_highlight);
            return _highlight;
        }

        /// <summary>
        /// Returns the first entry whose type matches, or null when no entry has that type, so
        /// callers must handle null.
        /// </summary>
        public HighlightRectReference GetRectTransformToHighlight(HighlightType p_highlightType)
        {
            for (int i = 0; i < m_highlightRectReferences.Count; i++)
            {
                if (m_highlightRectReferences[i].type == p_highlightType)
                {
                    return m_highlightRectReferences[i];
                }
            }

            return null;
        }

        public CardSlot GetSlotForAutofill(CardBehavior p_cardBehavior)
        {
            return m_exploreUI.GetSlotForAutofill(p_cardBehavior);
        }

        /// <summary>
        /// Relays the explore UI's autofill request together with the callback to run after
        /// autofill.
        /// </summary>
        private void StartAutofill(Action p_afterAutoFill)
        {
            OnStartAutofill?.Invoke(p_afterAutoFill);
        }

        public void ShowBackpack()
        {
            m_exploreUI.ShowBackpack();
        }

        public bool CanUpgradeBackpack(BackpackUpgradeType p_upgradeType, int p_amountToIncrease)
        {
            return m_exploreUI.CanUpgradeBackpack(p_upgradeType, p_amountToIncrease);
        }

        public void UpgradeBackpack(BackpackUpgradeType p_upgradeType, int p_amountToIncrease)
        {
            m_exploreUI.UpgradeBackpack(p_upgradeType, p_amountToIncrease);
        }

        public void HideBackpack()
        {
            m_exploreUI.HideBackpack();
        }

        public void OpenMap()
        {
            onOpenMap?.Invoke();
        }

        public void CloseMap()
        {
            onCloseMap?.Invoke();
        }

        public void ToggleContinueExploringButton(bool p_enabled)
        {
            m_exploreUI.ToggleContinueExplorationButton(p_enabled);
        }

        /// <summary>
        /// Each highlight call is skipped while the explore UI GameObject is inactive, so highlight
        /// requests made during full-screen sequences have no effect.
        /// </summary>
        public void ShowBackpackHighlights(CardBehavior p_cardBehavior, bool p_homogen)
        {
            if (m_exploreUI.gameObject.activeSelf)
            {
                m_exploreUI.HighlightAvailableSlotsForCard(p_cardBehavior, p_homogen);
            }
        }

        public void HideBackpackHighlights()
        {
            if (m_exploreUI.gameObject.activeSelf)
            {
                m_exploreUI.DisableSlotHighlights();
            }
        }

        public void UpdateBackpackHighlightsForCard(ICard p_card, bool p_homogeneous)
        {
            if (m_exploreUI.gameObject.activeSelf)
            {
                m_exploreUI.UpdateHighlightForHoveredCard(p_card, p_homogeneous);
            }
        }

        public List<(ICard, GameObject)> GetCardsGOsFromBackpackSlots()
        {
            return m_exploreUI.GetCardsGOsFromBackpackSlots();
        }

        /// <summary>
        /// The preparation screen type is chosen by priority: wiped out, then no AP, then rock
        /// slide, then a normal return. For example, noAP and rockSlide both true gives NoAPLeft.
        /// Action buttons are hidden first in every case.
        /// </summary>
        public void PrepareToReturnToHub(bool p_wipedOut, bool p_noAPPoints, bool p_rockSlide)
        {
            m_actionButtonsParent.gameObject.SetActive(false);
            m_exploreUI.ShowReturnToHubPreparation(false);

            if (p_wipedOut)
            {
                PreparationUI.SetupPreparationUI(PreparationUIType.GameOver);
                PreparationUI.Show(true);
                return;
            }
            else if (p_noAPPoints)
            {
                PreparationUI.SetupPreparationUI(PreparationUIType.NoAPLeft);
            }
            else if (p_rockSlide)
            {
                PreparationUI.SetupPreparationUI(PreparationUIType.RockSlide);
            }
            else
            {
                PreparationUI.SetupPreparationUI(PreparationUIType.ReturnToHub);
            }

            PreparationUI.Show(true);
        }

        /// <summary>
        /// Side panels reopen only if recorded as open and the input mode is not gamepad. Stores
        /// also stay closed while exploring. The explore UI and action buttons are always shown.
        /// The flags are left unchanged, so a second call reopens the same panels.
        /// </summary>
        public void RestoreUIState()
        {
            if (m_recipesUIWasShowing && InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_recipesUI.Show();
            if (m_storesUIWasShowing && !IsExploring.EXPLORING &&
                InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_storesUI.Show();
            if (m_stackPCUIWasShowing && InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_stackPcUI.Show();

            m_exploreUI.Show();

            m_actionButtonsParent.gameObject.SetActive(true);
        }

        #endregion

        #region Hub

        /// <summary>
        /// The recipes flag is overwritten with the panel's current state, while the stores flag
        /// keeps the value from the last StoreUIStates or Load. The store button and stores toggle
        /// command are re-enabled for the hub.
        /// </summary>
        public void ShowHubBoardUI()
        {
            m_recipesUIWasShowing = m_recipesUI.IsActive;

            m_storeActionButtonGO.SetActive(true);
            m_actionButtonsParent.gameObject.SetActive(true);

            InputManager.EnableCommand(InputManager.Command.StoresToggle);

            if (m_recipesUIWasShowing && InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_recipesUI.Show();
            if (m_storesUIWasShowing && InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                m_storesUI.Show();

            m_exploreUI.Show();
            m_exploreUI.ChangeToHubMode();
            m_timeUI.Show();
        }

        #endregion

        #region Route

        /// <summary>
        /// On a route, the store action button, the stores toggle command, the stores panel and the
        /// stack PC are all hidden or disabled. Recipes reopen whenever their flag is set, and the
        /// explore UI switches to route mode.
        /// </summary>
        public void ShowRouteBoardUI()
        {
            m_storeActionButtonGO.SetActive(false);

            m_actionButtonsParent.gameObject.SetActive(true);

            InputManager.DisableCommand(InputManager.Command.StoresToggle);

            m_storesUI.Hide();
            m_timeUI.Show();

            if (m_recipesUIWasShowing)
                m_recipesUI.Show();
            m_stackPcUI.Hide();
            m_exploreUI.ChangeToRouteMode();
            m_exploreUI.Show();
        }

        #endregion
        /// <summary>
        /// Show and Hide are thin public aliases for RestoreUIState and HideDefaultUI.
        /// </summary>
        public void Show()
        {
            RestoreUIState();
        }

        public void Hide()
        {
            HideDefaultUI();
        }

        #endregion
        #region Pause Menu
        /// <summary>
        /// Uses the same guards as the pause menu apart from the rift check. It opens the pause
        /// menu first, then the Stackpedia on its tutorial tab.
        /// </summary>
        public void OpenStackpediaViaHintBTN()
        {
            if (!IsSaveLoading.IS_GAME_LOADED || IsMenuOpen.MENU_OPEN ||
                MapUI.gameObject.activeSelf || OptionsUI.IsActive || Stackpedia.Open || QueueGlobal.IsQueueRunning
                || IsMapOpen.MAP_OPEN)
                return;

            ShowOnGameMenu();

            m_stackpedia.OpenClose(true, null);
            m_stackpedia.ShowTutorialTab();
        }
        /// <summary>
        /// Refuses to open before a game is loaded, while another menu, the map, options or
        /// Stackpedia is up, while the queue runs, or while leaving a rift. MENU_OPEN is set before
        /// the show animation starts, and the pause buttons become interactive only when that
        /// animation completes.
        /// </summary>
        public void ShowOnGameMenu()
        {
            if (!IsSaveLoading.IS_GAME_LOADED || IsMenuOpen.MENU_OPEN ||
                MapUI.gameObject.activeSelf || OptionsUI.IsActive || Stackpedia.Open || QueueGlobal.IsQueueRunning
                || IsMapOpen.MAP_OPEN || IsExploring.LEAVING_RIFT)
                return;

            Prompt.Instance.Hide(false);
            // A time scale of exactly 0 counts as already paused; any other value is treated as
            // running.
            m_wasTimePausedBeforeMenu = GameTime.TimeScale == 0;

            // In gamepad mode, backpack, stores, recipes and stack PC are closed so they do not
            // stay open behind the pause menu.
            if (InputManager.InGamepadMode)
            {
                if (BackpackOpen)
                {
                    HideBackpack();
                }
                if (StoresUI.IsActive)
                {
                    StoresUI.Hide();
                }
                if (RecipesUI.IsActive)
                {
                    RecipesUI.Hide();
                }
                if (StackPcUI.IsOpen)
                {
                    StackPcUI.Hide();
                }
            }

            IsMenuOpen.MENU_OPEN = true;
            m_pauseUI.Show(true, () =>
            {
                m_pauseUI.SetAllButtonsState(true);
            });
            GameTime.ForcePause(true);
        }

        /// <summary>
        /// Refuses to close while the map, options or Stackpedia is open, while a save is in
        /// progress, or when the menu is not open. Buttons are disabled at once, and MENU_OPEN is
        /// cleared and time resumed only when the hide animation finishes.
        /// </summary>
        public void HideOnGameMenu()
        {
            if (MapUI.gameObject.activeSelf || OptionsUI.IsActive || !IsMenuOpen.MENU_OPEN || IsSaveLoading.IS_GAME_SAVING || Stackpedia.Open)
                return;

            m_pauseUI.SetAllButtonsState(false);
            Prompt.Instance.Hide(true);

            m_pauseUI.Hide(true, () =>
            {
                IsMenuOpen.MENU_OPEN = false;
                if (!m_wasTimePausedBeforeMenu)
                    GameTime.Resume();
                GameMenuSetTutorial();
            });
        }

        public void OpenStackpedia()
        {
            OpenStackpedia(false, false);
        }

        /// <summary>
        /// The Stackpedia reopens on the page and entry it last showed rather than resetting to the
        /// start.
        /// </summary>
        public void OpenStackpedia(bool p_fromInspect, bool p_fromCapture)
        {
            m_stackpedia.OpenClose(true, null, p_fromInspect, p_fromCapture);

            m_stackpedia.SetPage(m_stackpedia.CurrentPage, false);
            m_stackpedia.SetContent(m_stackpedia.CurrentEntry);
        }

        /// <summary>
        /// Resumes time once the close animation ends unless the pause menu is still open, then
        /// reports whether every panel is now shut.
        /// </summary>
        public void CloseStackpedia()
        {
            m_stackpedia.OpenClose(false, () =>
            {
                if (!IsMenuOpen.MENU_OPEN)
                    GameTime.Resume();
                CheckIfEveryUIClosed();
            }, false, false);
        }

        /// <summary>
        /// OnCloseEveryUI fires only when all nine listed panels and the prompt are closed; one
        /// open panel suppresses it.
        /// </summary>
        public void CheckIfEveryUIClosed()
        {
            if (!Stackpedia.Open && !RecipesUI.IsActive && !StoresUI.IsActive &&
                !ExploreUI.BackpackOpen && !InspectCardUI.IsActive && !StackPcUI.IsOpen
                && !PauseUI.IsActive && !OptionsUI.IsActive && !Prompt.Instance.Showing)
            {
                OnCloseEveryUI?.Invoke();
            }
        }

        /// <summary>
        /// Waits the fixed 1.5-second delay, then keeps the pause canvas non-interactive until the
        /// saving flag clears. After that it restores the buttons, waits one more frame, plays the
        /// save sound and runs the callback.
        /// </summary>
        private IEnumerator WaitSaving(Action p_afterAction)
        {
            yield return l_saveFakeDelay;

            m_pauseUI.SetCanvasInteractableState(false);
            while (IsSaveLoading.IS_GAME_SAVING)
            {
                yield return null;
            }

            m_pauseUI.SetCanvasInteractableState(true);
            m_pauseUI.TriggerSavingAnimationState(false);
            m_pauseUI.SetAllButtonsState(true);
            yield return null;
            AudioManager.Instance.Play(SFX.Save);
            p_afterAction?.Invoke();
        }

        public void GameMenuResetSave()
        {
            OnResetSave?.Invoke();
        }

        /// <summary>
        /// If saving is disallowed or already running, the callback still runs at once without a
        /// save, so callers always continue. Otherwise the saving flag is set before OnSave fires.
        /// Nothing in this class clears it; WaitSaving polls until it is false.
        /// </summary>
        public void GameMenuSave(Action p_afterAction = null)
        {
            if (!CanSaveGame.CAN_SAVE || IsSaveLoading.IS_GAME_SAVING)
            {
                p_afterAction?.Invoke();
                return;
            }

            IsSaveLoading.IS_GAME_SAVING = true;
            m_pauseUI.SetCanvasInteractableState(false);
            m_pauseUI.TriggerSavingAnimationState(true);
            m_pauseUI.SetAllButtonsState(false);

            OnSave?.Invoke();

            StartCoroutine(WaitSaving(p_afterAction));
        }

        /// <summary>
        /// The pause canvas is made non-interactive before OnQuitGame fires, so no further menu
        /// input is accepted during the quit.
        /// </summary>
        public void GameMenuQuit()
        {
            m_pauseUI.SetCanvasInteractableState(false);

            OnQuitGame?.Invoke();
        }
        #endregion
        #region Get Transform
        public RectTransform GetAdventurePointsRT()
        {
            return m_exploreUI.ApIconRT;
        }

        public Vector3 GetBackpackButtonWorldPosition()
        {
            return m_exploreUI.GetBackpackButtonWorldPosition();
        }

        public Vector3 GetContinueExploringButtonWorldPosition()
        {
            return m_exploreUI.GetContinueExploringButtonWorldPosition();
        }
        #endregion
        /// <summary>
        /// Called by the EventSystem through IPointerEnterHandler and IPointerExitHandler;
        /// UsedImplicitly marks them as used through that path.
        /// </summary>
        [UsedImplicitly]
        public void OnPointerEnter(PointerEventData p_eventData)
        {
            m_isCursorOverUI = true;
        }

        [UsedImplicitly]
        public void OnPointerExit(PointerEventData p_eventData)
        {
            m_isCursorOverUI = false;
        }

        /// <summary>
        /// If the menu button is not assigned, the method returns early and
        /// CanAccessStackpedia.CAN_ACCESS is also left unchanged.
        /// </summary>
        public void SetStackpediaAccessible(bool p_state)
        {
            if (m_openStackpediaSystemMenuButton == null)
                return;

            CanAccessStackpedia.CAN_ACCESS = p_state;
            m_openStackpediaSystemMenuButton.interactable = p_state;
        }

        /// <summary>
        /// Saving is blocked by named keys. Disabling "A" and then "B" stores [A, B] and blocks
        /// saving. Enabling "A" leaves [B], so it returns early and saving stays blocked. Enabling
        /// "B" empties the list, re-enables saving and switches the quit label. Disabling the same
        /// key twice stores it once.
        /// </summary>
        public void SetSaveButtonState(bool p_state, string p_key)
        {
            if (!p_state && !l_key.Contains(p_key))
            {
                l_key.Add(p_key);
            }

            if (p_state)
            {
                l_key.Remove(p_key);
                if (l_key.Count > 0)
                {
                    return;
                }
            }

            CanSaveGame.CAN_SAVE = p_state;
            PauseUI.SetSaveButtonState(p_state);
            PauseUI.SetQuitGameLocalizedText(p_state ? m_quitAndSaveText.mTerm : m_quitText.mTerm);
        }

        /// <summary>
        /// Inspector button that logs every key currently blocking saving.
        /// </summary>
        [Button]
        void DebugSaveButtonQueue()
        {
            for (int i = 0; i < l_key.Count; i++)
            {
                Debug.Log(l_key[i]);
            }
        }

        public void SetCanChangeSkipTutorial(bool p_state)
        {
            OptionsUI.SetCanToggleTutorial(p_state);
        }

        /// <summary>
        /// Shows or hides only the explore UI, without touching the stored panel flags.
        /// </summary>
        public void SetExploreUIState(bool p_state)
        {
            if (p_state)
            {
                m_exploreUI.Show();
            }
            else
            {
                m_exploreUI.Hide();
            }
        }

        public void LoadExploreButtonState(ExploreButtonState p_state, ExploreButtonState p_lastState)
        {
            m_exploreUI.ExploreButtonUI.SetStates(p_state, p_lastState);
        }

        /// <summary>
        /// The stores flag is updated only outside exploration. Hiding panels during an expedition
        /// therefore keeps the hub-time stores state for the later restore.
        /// </summary>
        private void StoreUIStates()
        {
            m_recipesUIWasShowing = m_recipesUI.IsActive;
            m_stackPCUIWasShowing = StackPcUI.IsOpen;

            if (!IsExploring.EXPLORING)
            {
                m_storesUIWasShowing = m_storesUI.IsActive;
            }
        }

        #region Card Inspect Features
        public void AddInspectDoQueue(Action p_action)
        {
            OnNotifyToEnterToQueueInspect?.Invoke(p_action);
        }

        /// <summary>
        /// The time scale is recorded before the forced pause, so NotifyFinishCardInspect can tell
        /// whether the game was running. The stack PC is hidden before the begin event fires.
        /// </summary>
        public void InspectCard(Transform p_cardTransform, ICard p_cardData, List<EquipmentConfigAndLevel> p_equipments, List<AbilityConfig> p_abilities, bool p_showForgetAbility, AbilityConfig p_newAbility, CardDataConfig p_abilityBookCard)
        {
            CameraFocus.INSPECTING = true;
            m_inspectCardUI.lastTimeScale = GameTime.TimeScale;
            GameTime.ForcePause(true);
            m_inspectCardUI.Show(true);
            m_stackPcUI.Hide();
            OnInspectCardBegin?.Invoke(p_cardTransform, p_cardData, p_equipments, p_abilities, p_showForgetAbility, p_newAbility, p_abilityBookCard);
        }

        /// <summary>
        /// Relayed unchanged to subscribers through TryRespawnBookCard, with the card config and
        /// position.
        /// </summary>
        public Action<CardDataConfig, Vector3> OnTryRespawnBookCard;
        public void TryRespawnBookCard(CardDataConfig p_cardData, Vector3 p_cardPosition)
        {
            OnTryRespawnBookCard?.Invoke(p_cardData, p_cardPosition);
        }

        /// <summary>
        /// Time resumes only if it was running when inspection began and the Stackpedia is closed.
        /// For example, a recorded lastTimeScale of 0 leaves the game paused. Going to the
        /// Stackpedia fires OnInspectCardFinished immediately and skips OnInspectUnfocus. Otherwise
        /// both fire after the hide animation.
        /// </summary>
        public void NotifyFinishCardInspect(bool p_toStackpedia = false)
        {
            if (m_inspectCardUI.lastTimeScale > 0 && !Stackpedia.Open)
            {
                GameTime.Resume();
            }
            OnInspectCardStartFinished?.Invoke();
            if (!p_toStackpedia)
            {
                m_inspectCardUI.Hide(true, () =>
                {
                    OnInspectCardFinished?.Invoke();
                    OnInspectUnfocus?.Invoke();
                });
            }
            else
            {
                m_inspectCardUI.Hide(true);
                OnInspectCardFinished?.Invoke();
            }
        }
        #endregion
        #region WishList management
        /// <summary>
        /// The wishlist shows or hides through its animated path, because true is passed to Show
        /// and Hide.
        /// </summary>
        public void SetWishlistUIState(bool p_state)
        {
            if (p_state)
            {
                m_wishlistUI.Show(true);
            }
            else
            {
                m_wishlistUI.Hide(true);
            }
        }
        #endregion
        #region KnockedOut
        public void NotifyToEnterToQueueKnockedOut(Action p_action)
        {
            OnNotifyToEnterToQueueKnockedOut?.Invoke(p_action);
        }
        /// <summary>
        /// Like the other full-screen sequences, the knockout screen first hides the default panels
        /// and stores their states.
        /// </summary>
        public void ShowKnockedOutUI(Transform p_target)
        {
            HideDefaultUI();
            KnockedOutUI.ShowKnockedOutUI(p_target);
        }
        #endregion

        /// <summary>
        /// Toggles the main canvas: an enabled canvas is disabled, and a disabled one is enabled.
        /// </summary>
        public void HideUI()
        {
            if (m_mainCanvas.enabled)
            {
                m_mainCanvas.enabled = false;
                return;
            }
            m_mainCanvas.enabled = true;
        }

        /// <summary>
        /// Switching to gamepad shows the gamepad UI and closes stores, recipes, stack PC and
        /// backpack. Keyboard and mouse only hides the gamepad UI. Navigation is refreshed after
        /// every scheme change.
        /// </summary>
        private void OnChangeControlScheme(InputModeGlobal.InputMode mode)
        {
            if (mode == InputModeGlobal.InputMode.GAMEPAD)
            {
                m_gamepadModeUI.SetActive(true);

                StoresUI.Hide();
                m_recipesUI.Hide();
                m_stackPcUI.Hide();
                HideBackpack();
            }
            else if (mode == InputModeGlobal.InputMode.KEYBOARD_MOUSE)
            {
                m_gamepadModeUI.SetActive(false);
            }

            GameUINavigationManager.Instance.RefreshNavigation();
        }

        #region AutoSave
        public void ShowAutoSaveUI()
        {
            StartCoroutine(AutoSaveRoutine());
        }

        /// <summary>
        /// The indicator stays visible for at least three seconds, then until the saving flag
        /// clears. Each ShowAutoSaveUI call starts its own routine.
        /// </summary>
        private IEnumerator AutoSaveRoutine()
        {
            m_autoSaveUI.SetActive(true);
            yield return new WaitForSeconds(3f);
            while (IsSaveLoading.IS_GAME_SAVING)
            {
                yield return null;
            }
            m_autoSaveUI.SetActive(false);
        }
        #endregion
        public int LoadOrder => 10;

        /// <summary>
        /// StoreUIStates runs first, so the saved flags match the panels open at save time. The
        /// three keys must match the ones used in Load.
        /// </summary>
        public void Save()
        {
            StoreUIStates();

            SaveHandlerManager.Instance.Save("UI_MANAGER_WAS_SHOWING_RECIPES_UI",
                m_recipesUIWasShowing);
            SaveHandlerManager.Instance.Save("UI_MANAGER_WAS_SHOWING_STORES_UI",
                m_storesUIWasShowing);
            SaveHandlerManager.Instance.Save("UI_MANAGER_WAS_SHOWING_STACKPC_UI",
                m_stackPCUIWasShowing);
        }

        /// <summary>
        /// The flags are loaded by ref and then applied with the same rules as RestoreUIState.
        /// Stack PC additionally stays hidden while exploring. When it is shown, its
        /// WaitLoadToValidateSetFree coroutine starts. The method yields one frame at the end.
        /// </summary>
        public IEnumerator Load()
        {
            SaveHandlerManager.Instance.Load("UI_MANAGER_WAS_SHOWING_RECIPES_UI",
                ref m_recipesUIWasShowing);
            SaveHandlerManager.Instance.Load("UI_MANAGER_WAS_SHOWING_STORES_UI",
                ref m_storesUIWasShowing);
            SaveHandlerManager.Instance.Load("UI_MANAGER_WAS_SHOWING_STACKPC_UI",
                ref m_stackPCUIWasShowing);

            if (!m_recipesUIWasShowing || InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
                m_recipesUI.Hide();
            else
                m_recipesUI.Show();

            if (!m_storesUIWasShowing || IsExploring.EXPLORING ||
                InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
                m_storesUI.Hide();
            else
                m_storesUI.Show();

            if (!m_stackPCUIWasShowing || IsExploring.EXPLORING ||
                InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
            {
                m_stackPcUI.Hide();
            }
            else
            {
                m_stackPcUI.Show();
                StartCoroutine(m_stackPcUI.WaitLoadToValidateSetFree());
            }

            yield return null;
        }
    }
}
