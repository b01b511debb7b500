/*
 * Runs the game's tutorial. It keeps one runtime TutorialStep for each step config in the
 * catalogue and listens to game events such as day start, combat, captures, cards and packs
 * appearing, board changes, low AP and intro hooks. For each event it picks the eligible steps
 * whose trigger matches. A matching step is force-completed when the tutorial is skipped and the
 * step allows it; otherwise it is queued, and the single ProcessTutorial coroutine plays queued
 * steps one at a time, moving the camera, showing dialog or pop-up instructions, and routing their
 * highlight and lock callbacks back here. Locks are BlockElements sets: SetBlocks applies them to
 * input commands and UI windows and records them into currentBlocks, which is saved with the step
 * list and the skip flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using Solbevio.UI;
using UnityEngine;
namespace Solbevio.Core
{
    /// <summary>
    /// Acts as a singleton and as a save participant. The skip flag lives in the static Tutorial
    /// class and is read everywhere, while per-step progress and the accumulated locks are held
    /// here.
    /// </summary>
    public class TutorialManager : Singleton<TutorialManager>, ISaveAndLoad
    {
        [Header("References")]
        [SerializeField] GameInitializer m_gameInitializer = null;
        /// <summary>
        /// Master list of step configs. InitializeTutorialSteps builds m_tutorial from it.
        /// </summary>
        [SerializeField] TutorialCatalogueConfig m_tutorialCatalogue = null;

        [Header("Settings")]
        [SerializeField] BlockElements m_allUnblocked = null;
        /// <summary>
        /// Latest recorded value of every lock field, built up by AddBlocksToCurrentBlocks. It is
        /// reapplied on control-scheme changes, board input setup and skip changes, it is read by
        /// UnblockKeyboardInputs after each dialog, and it is saved under "TUTORIAL_BLOCKS".
        /// </summary>
        public BlockElements currentBlocks = null;

        [Header("Info")]
        [SerializeField, ReadOnly] List<TutorialStep> m_tutorial = new List<TutorialStep>();
        /// <summary>
        /// Ordered intro steps. Index 0 is the welcome step queued by TriggerTrainerChoiceSteps,
        /// and SetBeforeSolbevioChoiceBlocks replays locks only from index 1 onward.
        /// </summary>
        [SerializeField] private List<TutorialStepConfig> m_introSteps = null;
        [SerializeField] private TutorialStepConfig m_trainerChoiceStep = null;
        [SerializeField] private TutorialStepConfig m_solbevioChoiceStep = null;
        /// <summary>
        /// Set only while ProcessTutorial is handling a step and cleared when it finishes. The
        /// highlight helpers read its trigger card, pack and focus offset, so highlight requests
        /// arriving outside a step fall back to defaults or find nothing.
        /// </summary>
        [SerializeField, ReadOnly] private TutorialStep m_currentStep = null;
        /// <summary>
        /// Steps waiting for the runner, in trigger order. A step in here is excluded from
        /// GetEligibleSteps, so the same step cannot be queued twice.
        /// </summary>
        Queue<TutorialStep> m_queue = new Queue<TutorialStep>();
        /// <summary>
        /// True after a zoom highlight moved the camera. UnzoomHighlightCameraIfNeeded uses it to
        /// unfocus exactly once before a non-zoom highlight.
        /// </summary>
        private bool m_highlightCameraZoomed = false;
        /// <summary>
        /// Card currently framed by a card zoom. A repeat request for the same card only resizes
        /// the mask instead of moving the camera again.
        /// </summary>
        private Card m_highlightZoomedCard = null;
        private TutorialInstructionPosition m_currentInstructionPosition = TutorialInstructionPosition.CENTER;
        /// <summary>
        /// Bounds of the last bounds zoom. Together with m_hasActiveBounds it lets an identical
        /// repeat request return early.
        /// </summary>
        private Bounds m_highlightActiveBounds;
        private bool m_hasActiveBounds = false;

        /// <summary>
        /// Scratch list reused by InitializeTutorialSteps to avoid allocating on each call.
        /// </summary>
        private List<TutorialStepConfig> l_tempExistingConfigs = new List<TutorialStepConfig>();

        /// <summary>
        /// Raised at the end of every OnChangeTutorialSkip with the new skip value, whether or not
        /// the locks changed.
        /// </summary>
        public System.Action<bool> OnTutorialSkipChanged = null;

        /// <summary>
        /// Raised by the end-game return to the hub and consumed in Start. A flag raised after
        /// Start has run is not checked again by this code.
        /// </summary>
        private bool m_pendingEndGameCardCheck = false;
        /// <summary>
        /// Makes the recipe and store windows open only the first time skip is turned on outside
        /// exploration. Load sets it when the save says the tutorial was skipped, so a loaded
        /// skipped game does not open them again.
        /// </summary>
        private bool m_tutorialAlreadySkipped = false;

        /// <summary>
        /// Mirrors the current step's HoldsPreviousFocus while that step is shown, and is reset to
        /// false when the step ends.
        /// </summary>
        public bool DisplayingStepThatHoldsPreviousFocus { get; private set; }

        /// <summary>
        /// The base Start must finish before the step list is built. The list must exist before the
        /// pending end-game check, because that check runs GetEligibleSteps over m_tutorial.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();
            InitializeTutorialSteps();
            if (m_pendingEndGameCardCheck)
            {
                m_pendingEndGameCardCheck = false;
                CheckCardsInBoardForPendingTriggers();
            }
        }
        /// <summary>
        /// Adds a fresh, not-done entry for each catalogue config that has no entry yet. Existing
        /// entries, such as those restored by Load, keep their done flags. When the counts are
        /// equal the list is taken as complete and nothing is scanned.
        /// </summary>
        void InitializeTutorialSteps()
        {
            if (m_tutorial.Count == m_tutorialCatalogue.Steps.Count)
                return;

            // Collects the configs already present so each catalogue config is added at most once.
            // For example, three loaded entries and a catalogue of five add only the two missing
            // configs.
            l_tempExistingConfigs.Clear();
            for (int i = 0; i < m_tutorial.Count; i++)
                l_tempExistingConfigs.Add(m_tutorial[i].config);

            for (int i = 0; i < m_tutorialCatalogue.Steps.Count; i++)
            {
                if (!l_tempExistingConfigs.Contains(m_tutorialCatalogue.Steps[i]))
                {
                    m_tutorial.Add(new TutorialStep()
                    {
                        config = m_tutorialCatalogue.Steps[i],
                        isBeingDisplayed = false,
                        done = false
                    });
                }
            }
        }
        /// <summary>
        /// Extra margin for the combat-arena zoom, passed to OrthoToFitBounds. With 0.6 the fitted
        /// orthographic size is multiplied by 1.6.
        /// </summary>
        [Tooltip("Extra camera margin (as a percentage) when zooming on the combat arena highlight. Higher = camera further away.")]
        [SerializeField] private float m_arenaCameraMargin = 0.6f;
        /// <summary>
        /// Vertical nudge for card-style focuses. It is added when the first or current window is a
        /// pop-up at the upper centre and subtracted otherwise. With a focus offset y of 0 and the
        /// default of 1, a top pop-up gives +1 and any other window gives -1.
        /// </summary>
        [Tooltip("Automatic Y offset added when zooming into a card, so the card sits above the dialog balloon.")]
        [SerializeField] private float m_cardZoomYOffset = 1f;
        #region Events
        /// <summary>
        /// Hooks the UI events once UIManager has spawned, because its windows may not exist when
        /// OnEnable runs. OnDisable removes these same handlers through UIManager.Instance.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(UIManager))
            {
                UIManager uiManager = p_class as UIManager;

                // The dialog window and the pop-up window share the same start and end handlers,
                // so both pause game time and lock keyboard commands while open.
                uiManager.OnChangeTutorialSkip += OnChangeTutorialSkip;

                uiManager.DialogUI.OnStartDialog += OnStartDialog;
                uiManager.PopUpUI.OnStartDialog += OnStartDialog;

                uiManager.DialogUI.OnEndDialog += OnEndDialog;
                uiManager.PopUpUI.OnEndDialog += OnEndDialog;
            }
        }
        /// <summary>
        /// Subscribes to every game event that can trigger a step. The singletons are dereferenced
        /// without null checks, so they must already exist when this component is enabled.
        /// </summary>
        void OnEnable()
        {
            GameTime.Instance.onStartDay += OnDayPass;
            BoardManager.Instance.OnInitializeInputs += LoadBlocks;
            BoardManager.Instance.OnChangeBoardEnd += BoardChanged;

            CardsInBoardManager.Instance.OnCombatStart += OnStartBattle;
            CardsInBoardManager.Instance.OnStackaAppear += OnStackaAppear;
            CardsInBoardManager.Instance.OnUnlockAbility += OnLearnAbility;
            CardsInBoardManager.Instance.OnCaptured += OnCaptureSolbevio;
            CardsInBoardManager.Instance.OnLevelCapReached += OnLevelCapReached;
            CardsInBoardManager.Instance.OnEvolve += OnEvolveSolbevio;
            CardsInBoardManager.Instance.OnLevelUp += OnLevelUpSolbevio;
            CardsInBoardManager.Instance.OnAddStatusEffect += OnApplyStatusEffectToSolbevio;
            CardsInBoardManager.Instance.OnDefeatOpponent += OnDefeatGymLeader;
            CardsInBoardManager.Instance.OnWildSolbevioDefeated += OnDefeatWildSolbevio;
            CardsInBoardManager.Instance.OnLoseBattle += OnLoseBattle;

            CardCreator.Instance.onCreateCard += CardCreated;
            CardCreator.Instance.OnCardEndedJumpAnim += OnCardEndedJumpAnim;
            CardCreator.Instance.OnCreatePack += PackCreated;
            CardCreator.Instance.OnFinishOpeningPack += PackFinished;

            DialogUI.OnTryReleaseDraggable += OnTryReleaseDraggableFromDialog;

            ExplorationManager.Instance.onLowAP += OnAPLow;

            m_gameInitializer.OnStartIntroStep += OnStartIntroStep;
            m_gameInitializer.OnStartPackIntroStep += OnStartPackIntroStep;

            // Static event, subscribed without an instance.
            ExplorationManager.OnEndGameReturnToHub += HandleOnEndGameReturnToHub;

            // Listens for control-scheme changes and applies the current scheme immediately, so
            // the first lock state does not wait for a change.
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(CheckInput);
            CheckInput(InputManager.CurrentInputMode);
        }
        /// <summary>
        /// Mirrors OnEnable and CheckManagerSpawned. Each singleton is null-checked before
        /// unsubscribing, so disabling still works when those managers no longer exist.
        /// </summary>
        void OnDisable()
        {
            if (GameTime.Instance != null)
                GameTime.Instance.onStartDay -= OnDayPass;

            if (BoardManager.Instance != null)
            {
                BoardManager.Instance.OnInitializeInputs -= LoadBlocks;
                BoardManager.Instance.OnChangeBoardEnd -= BoardChanged;
            }

            if (UIManager.Instance != null)
            {
                UIManager.Instance.OnChangeTutorialSkip -= OnChangeTutorialSkip;

                UIManager.Instance.DialogUI.OnStartDialog -= OnStartDialog;
                UIManager.Instance.PopUpUI.OnStartDialog -= OnStartDialog;

                UIManager.Instance.DialogUI.OnEndDialog -= OnEndDialog;
                UIManager.Instance.PopUpUI.OnEndDialog -= OnEndDialog;
            }

            if (CardsInBoardManager.Instance != null)
            {
                CardsInBoardManager.Instance.OnCombatStart -= OnStartBattle;
                CardsInBoardManager.Instance.OnStackaAppear -= OnStackaAppear;
                CardsInBoardManager.Instance.OnUnlockAbility -= OnLearnAbility;
                CardsInBoardManager.Instance.OnCaptured -= OnCaptureSolbevio;
                CardsInBoardManager.Instance.OnLevelCapReached -= OnLevelCapReached;
                CardsInBoardManager.Instance.OnEvolve -= OnEvolveSolbevio;
                CardsInBoardManager.Instance.OnLevelUp -= OnLevelUpSolbevio;
                CardsInBoardManager.Instance.OnAddStatusEffect -= OnApplyStatusEffectToSolbevio;
                CardsInBoardManager.Instance.OnDefeatOpponent -= OnDefeatGymLeader;
                CardsInBoardManager.Instance.OnWildSolbevioDefeated -= OnDefeatWildSolbevio;
                CardsInBoardManager.Instance.OnLoseBattle -= OnLoseBattle;
            }

            if (CardCreator.Instance != null)
            {
                CardCreator.Instance.onCreateCard -= CardCreated;
                CardCreator.Instance.OnCreatePack -= PackCreated;
                CardCreator.Instance.OnFinishOpeningPack -= PackFinished;
                CardCreator.Instance.OnCardEndedJumpAnim -= OnCardEndedJumpAnim;
            }

            if (m_gameInitializer != null)
            {
                m_gameInitializer.OnStartIntroStep -= OnStartIntroStep;
                m_gameInitializer.OnStartPackIntroStep -= OnStartPackIntroStep;
            }

            ExplorationManager.OnEndGameReturnToHub -= HandleOnEndGameReturnToHub;

            if (ExplorationManager.Instance != null)
                ExplorationManager.Instance.onLowAP -= OnAPLow;

            DialogUI.OnTryReleaseDraggable -= OnTryReleaseDraggableFromDialog;

            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(CheckInput);
            // Stops the tutorial runner and any highlight, store or trigger-wait routine started
            // by this component.
            StopAllCoroutines();
        }
        /// <summary>
        /// Reapplies either the all-unblocked set or the recorded locks with force, so this refresh
        /// never writes back into currentBlocks. On a gamepad, camera movement is enabled after
        /// that whatever the locks say.
        /// </summary>
        private void CheckInput(Utilities.InputModeGlobal.InputMode p_mode)
        {
            SetBlocks(Tutorial.SKIPPED ? m_allUnblocked : currentBlocks, true);

            if (p_mode == Utilities.InputModeGlobal.InputMode.GAMEPAD)
                InputManager.EnableCommand(InputManager.Command.MoveCamera);
        }
        /// <summary>
        /// Runs when the board sets up its inputs. During the intro the recorded locks are applied
        /// even if the tutorial is skipped, and they are applied without force so they are recorded
        /// again.
        /// </summary>
        void LoadBlocks()
        {
            SetBlocks((Tutorial.SKIPPED && !Tutorial.IN_INTRO) ? m_allUnblocked : currentBlocks);
        }
        #endregion

        #region Process
        /// <summary>
        /// The single step runner. It keeps dequeuing until the queue is empty, so steps triggered
        /// while it runs are played in the same run. At the end it releases the QueueManager slot
        /// and clears m_tutorialCoroutine, which lets AddStepToQueue start a new run.
        /// </summary>
        IEnumerator ProcessTutorial()
        {
            #region Pre-Tutorial
            // Records the control scheme at the moment the run starts, for other code that reads
            // Tutorial.GAMEPAD_TUTORIAL.
            Tutorial.GAMEPAD_TUTORIAL = InputManager.CurrentInputMode == InputModeGlobal.InputMode.GAMEPAD;
            if (InputManager.CurrentInputMode == InputModeGlobal.InputMode.GAMEPAD)
                GameUINavigationManager.Instance.RefreshNavigation();

            while (m_queue.Count > 0)
            {
                // A step can open the wishlist screen at its end (see Post-Tutorial), so the next
                // step waits here until that screen is closed.
                while (UIManager.Instance.WishlistUI.IsActive)
                    yield return null;

                // Marking the step as displayed removes it from GetEligibleSteps, so the events
                // fired during this step cannot queue it again.
                m_currentStep = m_queue.Dequeue();
                DisplayingStepThatHoldsPreviousFocus = m_currentStep.config.HoldsPreviousFocus;
                m_currentStep.isBeingDisplayed = true;
                Tutorial.DISPLAYING = true;

                // Stackpedia entries unlock when the step starts, before any delay or dialog.
                if (m_currentStep.config.UnlocksStackpediaEntries.Count > 0)
                    Stackpedia.OnUnlockTutorialEntries?.Invoke(m_currentStep.config.UnlocksStackpediaEntries);

                if (UIManager.Instance.InspectCardUI.IsActive)  //  Dont close draggable ui when opening dialog, let the player rearrange the backpack order
                    UIManager.Instance.InspectCardUI.FinishCardInspect(false);

                // Drops anything the player is dragging, so no card stays attached to the cursor
                // behind the dialog.
                DraggableManager.Instance.ReleaseHeldDraggable(true);

                // Applied without force, so these before-step locks are also recorded into
                // currentBlocks.
                SetBlocks(m_currentStep.config.BlockElementsBeforeStepStarts);

                if (IsMapOpen.MAP_OPEN)
                    UIManager.Instance.CloseMap();

                // Accumulates Time.deltaTime frame by frame, so the delay runs on scaled frame
                // time. A delay of zero skips the loop.
                float l_time = 0;
                while (l_time < m_currentStep.config.DelayAfterTriggering)
                {
                    yield return null;
                    l_time += Time.deltaTime;
                }

                // The camera, an open card inspection or a dialog of the game's own (the end of
                // the game, the out-of-cards rescue) must settle before any focus or dialog starts.
                while (UIManager.Instance.InspectCardUI.IsActive || CameraFocus.LOCKED || IsInDialog.IN_DIALOG)
                    yield return null;
                #endregion
                #region Dialog
                // Only steps that are tied to a card, pack or fighter and ask for focus move the
                // camera. The runner waits for any camera lock or transition to end, waits one
                // more frame, then focuses on the trigger transform with the adjusted offset.
                if (m_currentStep.config.IsTriggerCardPackOrFighterRelated && m_currentStep.config.FocusCameraOnTrigger)
                {
                    while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
                        yield return null;

                    //  Wait another frame to give time for deactivating the previous draggable
                    yield return null;

                    Vector3 l_offset = m_currentStep.config.FocusOffset;
                    // The vertical nudge applies only when the step has a trigger card; pack steps
                    // use FocusOffset unchanged. The first instruction decides the side, since the
                    // camera moves before any window opens.
                    if (m_currentStep.triggerCard != null)
                    {
                        var firstInst = m_currentStep.config.Instructions.Count > 0 ? m_currentStep.config.Instructions[0] : null;
                        bool popupTop = firstInst != null && firstInst.Type == TutorialWindowType.POP_UP && firstInst.Position == TutorialInstructionPosition.UPPER_CENTER;
                        l_offset.y += popupTop ? m_cardZoomYOffset : -m_cardZoomYOffset;
                    }

                    CameraBehaviour.Instance.FocusOn(m_currentStep.triggerTransform, true, l_offset);

                    while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
                        yield return null;
                }
                //  Wait until player has closed stackedia if open before playing dialog responsible for triggering the sttepj (stackedia opens automatically and we dont want any dialogs behind it)
                while (Stackpedia.Open)
                    yield return null;

                // Plays each instruction in order. Each one sets the position used by later
                // highlight offsets, applies and records its own locks, closes the map and the
                // card inspection again, and then opens its window.
                for (int i = 0; i < m_currentStep.config.Instructions.Count; i++)
                {
                    m_currentInstructionPosition = m_currentStep.config.Instructions[i].Position;

                    SetBlocks(m_currentStep.config.Instructions[i].BlockElements);

                    if (IsMapOpen.MAP_OPEN)
                        UIManager.Instance.CloseMap();

                    if (UIManager.Instance.InspectCardUI.IsActive)  //  Dont close draggable ui when opening dialog, let the player rearrange the backpack order
                        UIManager.Instance.InspectCardUI.FinishCardInspect(false);

                    // Steps flagged to focus the camera skip every per-instruction delay, even
                    // when they are not trigger-related and the camera never moved.
                    if (!m_currentStep.config.FocusCameraOnTrigger)
                        yield return new WaitForSeconds(m_currentStep.config.Instructions[i].DelayBeforeShowing);

                    // The highlight and lock callbacks are subscribed only while this window is
                    // open, so dialogs opened by other game code do not drive tutorial highlights.
                    // The dialog window is always centred and receives the step's dialog
                    // parameter.
                    if (m_currentStep.config.Instructions[i].Type == TutorialWindowType.DIALOG)
                    {
                        UIManager.Instance.DialogUI.OnSetBlock += SetBlocksFromDialog;
                        UIManager.Instance.DialogUI.OnSetHighlight += SetHighlightFromDialog;
                        UIManager.Instance.DialogUI.OnTryUndoHighlight += RemoveHighlightFromDialog;

                        UIManager.Instance.DialogUI.StartDialog(m_currentStep.config.Instructions[i].Text, TutorialInstructionPosition.CENTER, m_currentStep.dialogParam);

                        // Waits on the shared in-dialog flag rather than on this window, so a
                        // dialog opened by other code in the meantime also keeps the step waiting.
                        while (IsInDialog.IN_DIALOG)
                            yield return null;

                        UIManager.Instance.DialogUI.OnSetBlock -= SetBlocksFromDialog;
                        UIManager.Instance.DialogUI.OnSetHighlight -= SetHighlightFromDialog;
                        UIManager.Instance.DialogUI.OnTryUndoHighlight -= RemoveHighlightFromDialog;
                        continue;
                    }
                    // Pop-ups use the instruction's own position and receive no dialog parameter.
                    if (m_currentStep.config.Instructions[i].Type == TutorialWindowType.POP_UP)
                    {
                        UIManager.Instance.PopUpUI.OnSetBlock += SetBlocksFromDialog;
                        UIManager.Instance.PopUpUI.OnSetHighlight += SetHighlightFromDialog;
                        UIManager.Instance.PopUpUI.OnTryUndoHighlight += RemoveHighlightFromDialog;

                        UIManager.Instance.PopUpUI.StartDialog(m_currentStep.config.Instructions[i].Text, m_currentStep.config.Instructions[i].Position);

                        while (IsInDialog.IN_DIALOG)
                            yield return null;

                        UIManager.Instance.PopUpUI.OnSetBlock -= SetBlocksFromDialog;
                        UIManager.Instance.PopUpUI.OnSetHighlight -= SetHighlightFromDialog;
                        UIManager.Instance.PopUpUI.OnTryUndoHighlight -= RemoveHighlightFromDialog;
                        continue;
                    }
                }

                // Returns the camera after a trigger focus and waits for the transition routine
                // before the step ends.
                if (m_currentStep.config.IsTriggerCardPackOrFighterRelated && m_currentStep.config.FocusCameraOnTrigger)
                {
                    CameraBehaviour.Instance.Unfocus(null);
                    yield return CameraBehaviour.Instance.CurrentTransitionRoutine;
                }

                // Optionally re-zooms the camera either at the position it had before focusing or
                // where it stands now, using the configured zoom.
                if (m_currentStep.config.SetCameraZoomAfterTutorial)
                {
                    CameraBehaviour.Instance.Unfocus(m_currentStep.config.CameraZoomAfterTutorialReturnToLastPosition ? CameraBehaviour.Instance.PreFocusPosition : CameraBehaviour.Instance.CameraTransform.position, m_currentStep.config.CameraZoomAfterTutorial, null);
                    yield return CameraBehaviour.Instance.CurrentTransitionRoutine;
                }

                // A step with this end condition stays current, blocking the queue, until a
                // solbevio is selected.
                while (m_currentStep.config.EndCondition == TutorialEndCondition.FINISH_SOLBEVIO_CHOICE && !IsSolbevioSelected.SELECTED)
                    yield return null;

                // When the tutorial is skipped and the step allows it, the full unlock is forced
                // and not recorded, so currentBlocks keeps the tutorial locks for the case where
                // skip is turned off later. Otherwise the end locks are applied and recorded.
                if (m_currentStep.config.UnblockAllAfterStepEndIfTutorialSkipped && Tutorial.SKIPPED)
                    SetBlocks(m_allUnblocked, true);
                else
                    SetBlocks(m_currentStep.config.BlockElementsAfterStepEnd);

                if (IsMapOpen.MAP_OPEN)
                    UIManager.Instance.CloseMap();

                // The completion callback runs before the step is marked done, so code in that
                // callback still sees the step as not completed.
                m_currentStep.onComplete?.Invoke();
                m_currentStep.done = true;

                #endregion
                #region Post-Tutorial
                // Waits half a second of scaled frame time after the step ends, then pauses game
                // time and shows the wishlist. The next loop iteration waits for it to close.
                if (m_currentStep.config.ShouldOpenWishlistScreen)
                {
                    float l_elapsed = 0;
                    while (l_elapsed < 0.5f)
                    {
                        yield return null;
                        l_elapsed += Time.deltaTime;
                    }
                    GameTime.Pause(true);
                    UIManager.Instance.SetWishlistUIState(true);
                }

                if (m_currentStep.config.ShouldUnlockEvents)
                    EventsManager.Instance.UnlockEvents();

                // Soot is unlocked with the badge count at this moment.
                if (m_currentStep.config.ShouldUnlockSoot)
                    SootManager.Instance.UnlockSoot(BadgesManager.Instance.BadgesCount);

                // Clears every display flag so eligibility and focus-holding checks treat the step
                // as finished.
                m_currentStep.isBeingDisplayed = false;
                m_currentStep = null;
                Tutorial.DISPLAYING = false;
                DisplayingStepThatHoldsPreviousFocus = false;
                if (InputManager.CurrentInputMode == InputModeGlobal.InputMode.GAMEPAD)
                    GameUINavigationManager.Instance.RefreshNavigation();

                #endregion

                //  Wait one frame to process the next step (if any) on the queue
                yield return null;
            }

            // Releases the global queue slot that the queued start of this run occupied.
            QueueManager.Instance.RemoveCurrentQueueAction();
            m_tutorialCoroutine = null;
        }
        #endregion
        #region External Checks
        /// <summary>
        /// Applies every lock the trainer-choice step would apply while running, in the order the
        /// runner uses: before-start, then each instruction, then each dialog line that carries
        /// locks. The step is not displayed or marked done, and its end locks are left to
        /// SetAfterTrainerChoiceBlocks.
        /// </summary>
        public void SetBeforeTrainerChoiceBlocks()
        {
            TutorialStep l_trainerChoiceStep = GetStep(m_trainerChoiceStep);
            if (l_trainerChoiceStep == null)
                return;

            SetBlocks(l_trainerChoiceStep.config.BlockElementsBeforeStepStarts);

            for (int i = 0; i < l_trainerChoiceStep.config.Instructions.Count; i++)
            {
                SetBlocks(l_trainerChoiceStep.config.Instructions[i].BlockElements);
                for (int j = 0; j < l_trainerChoiceStep.config.Instructions[i].Text.Dialogs.Count; j++)
                {
                    if (l_trainerChoiceStep.config.Instructions[i].Text.Dialogs[j].hasBlocks)
                        SetBlocks(l_trainerChoiceStep.config.Instructions[i].Text.Dialogs[j].blocks);
                }
            }
        }
        /// <summary>
        /// Queues the welcome (the first intro step) and the trainer-choice step. Neither has a
        /// trigger of its own: they open the intro when it is not skipped.
        /// </summary>
        public void TriggerTrainerChoiceSteps()
        {
            // Requires at least one intro step; indexing an empty list throws.
            TriggerStep(m_introSteps[0]);
            TriggerStep(m_trainerChoiceStep);
        }
        /// <summary>
        /// Applies and records only the end locks of the trainer-choice step; it does not mark the
        /// step done.
        /// </summary>
        public void SetAfterTrainerChoiceBlocks()
        {
            TutorialStep l_trainerChoiceStep = GetStep(m_trainerChoiceStep);
            if (l_trainerChoiceStep == null)
                return;

            SetBlocks(l_trainerChoiceStep.config.BlockElementsAfterStepEnd);
        }

        /// <summary>
        /// Replays the locks of the intro steps from index 1 onward. Index 0 is never replayed.
        /// Every step except the solbevio-choice one is also marked done.
        /// </summary>
        public void SetBeforeSolbevioChoiceBlocks()
        {
            for (int i = 1; i < m_introSteps.Count; i++)
            {
                // Intro configs that have no runtime entry are skipped.
                TutorialStep l_introStep = GetStep(m_introSteps[i]);
                if (l_introStep == null)
                    continue;

                SetBlocks(l_introStep.config.BlockElementsBeforeStepStarts);

                for (int j = 0; j < l_introStep.config.Instructions.Count; j++)
                {
                    SetBlocks(l_introStep.config.Instructions[j].BlockElements);
                    for (int k = 0; k < l_introStep.config.Instructions[j].Text.Dialogs.Count; k++)
                    {
                        if (l_introStep.config.Instructions[j].Text.Dialogs[k].hasBlocks)
                            SetBlocks(l_introStep.config.Instructions[j].Text.Dialogs[k].blocks);
                    }
                }
                // The solbevio-choice step keeps its end locks and its done flag for
                // SetAfterSolbevioChoiceBlocks.
                if (l_introStep.config != m_solbevioChoiceStep)
                {
                    SetBlocks(l_introStep.config.BlockElementsAfterStepEnd);
                    // Unlike the runner, this applies the full unlock without force, so it is also
                    // recorded into currentBlocks.
                    if (l_introStep.config.UnblockAllAfterStepEndIfTutorialSkipped && Tutorial.SKIPPED)
                        SetBlocks(m_allUnblocked);
                    l_introStep.done = true;
                }
            }
        }
        /// <summary>
        /// Applies the end locks of the solbevio-choice step, forces the full unlock when skipped
        /// and allowed, and marks the step done, finishing what SetBeforeSolbevioChoiceBlocks left
        /// open.
        /// </summary>
        public void SetAfterSolbevioChoiceBlocks()
        {
            TutorialStep l_solbevioChoiceStep = GetStep(m_solbevioChoiceStep);
            if (l_solbevioChoiceStep == null)
                return;

            SetBlocks(l_solbevioChoiceStep.config.BlockElementsAfterStepEnd);
            if (l_solbevioChoiceStep.config.UnblockAllAfterStepEndIfTutorialSkipped && Tutorial.SKIPPED)
                SetBlocks(m_allUnblocked, force: true);

            l_solbevioChoiceStep.done = true;
        }
        #endregion

        #region Tutorial Skip Events & Callbacks
        /// <summary>
        /// Skip changes only affect locks once a solbevio has been picked. Before that the intro
        /// keeps control.
        /// </summary>
        void OnChangeTutorialSkip()
        {
            if (IsSolbevioSelected.SELECTED)
            {
                // Forced, so switching skip on and off swaps between the full unlock and the
                // recorded locks without changing currentBlocks.
                SetBlocks(Tutorial.SKIPPED ? m_allUnblocked : currentBlocks, force: true);

                // Opens the recipe and store windows the first time skip is turned on while not
                // exploring. The flag keeps later toggles from reopening them.
                if (Tutorial.SKIPPED && !IsExploring.EXPLORING && !m_tutorialAlreadySkipped)
                {
                    m_tutorialAlreadySkipped = true;
                    UIManager.Instance.RecipesUI.Show(true);
                    UIManager.Instance.StoresUI.Show(true);
                }
            }

            OnTutorialSkipChanged?.Invoke(Tutorial.SKIPPED);
        }
        /// <summary>
        /// A dialog can ask to drop the held draggable; the request is passed straight to the
        /// draggable manager.
        /// </summary>
        private void OnTryReleaseDraggableFromDialog()
        {
            DraggableManager.Instance.ReleaseHeldDraggable(true);
        }
        /// <summary>
        /// Every dialog or pop-up start forces game time to pause and disables the keyboard
        /// commands.
        /// </summary>
        private void OnStartDialog()
        {
            GameTime.ForcePause(true);

            BlockKeyboardInputs();
        }
        /// <summary>
        /// Restores the keys before resuming time, so input is already in its tutorial state when
        /// the game runs again.
        /// </summary>
        private void OnEndDialog()
        {
            UnblockKeyboardInputs();

            GameTime.Resume();
        }
        private void BlockKeyboardInputs()
        {
            InputManager.DisableKeyboardCommands();
        }
        /// <summary>
        /// Re-enables each keyboard command only when the tutorial is skipped or the recorded lock
        /// allows it; camera movement is also allowed on a gamepad. The system menu and left click
        /// are enabled unconditionally at the end, so the system menu ends enabled after every
        /// dialog whatever its recorded lock says.
        /// </summary>
        private void UnblockKeyboardInputs()
        {
            if (Tutorial.SKIPPED || currentBlocks.EscPauseGameState)
                InputManager.EnableCommand(InputManager.Command.SystemMenu);
            if (Tutorial.SKIPPED || currentBlocks.BackpackKeyState)
                InputManager.EnableCommand(InputManager.Command.BackpackToggle);
            if (Tutorial.SKIPPED || currentBlocks.RecipeBookKeyState)
                InputManager.EnableCommand(InputManager.Command.RecipesToggle);
            if (Tutorial.SKIPPED || currentBlocks.FastForwardKeyState)
                InputManager.EnableCommand(InputManager.Command.FastForward);
            if (Tutorial.SKIPPED || currentBlocks.StoresKeyState)
                InputManager.EnableCommand(InputManager.Command.StoresToggle);
            if (Tutorial.SKIPPED || currentBlocks.TimePauseKeyState)
                InputManager.EnableCommand(InputManager.Command.Pause);
            if (Tutorial.SKIPPED || currentBlocks.StackPCKeyState)
                InputManager.EnableCommand(InputManager.Command.StackPCToggle);
            if (Tutorial.SKIPPED || currentBlocks.MoveCameraState || InputManager.InGamepadMode)
                InputManager.EnableCommand(InputManager.Command.MoveCamera);

            InputManager.EnableCommand(InputManager.Command.SystemMenu);
            InputManager.EnableCommand(InputManager.Command.LeftClick);
        }
        /// <summary>
        /// Dialog lines can carry their own locks; they are applied and recorded like instruction
        /// locks.
        /// </summary>
        private void SetBlocksFromDialog(BlockElements p_blocks)
        {
            SetBlocks(p_blocks);
        }
        /// <summary>
        /// Mask padding for each highlight kind, passed to ReverseMask.SetImageSize. The rock-slide
        /// bar gets a wide horizontal pad (120) and a thin vertical one (10).
        /// </summary>
        private Vector2 l_cardHighlightPadding = new Vector2(25f, 25f);
        private Vector2 l_clockHighlightPadding = new Vector2(15f, 15f);
        private Vector2 l_rockSlideHighlightPadding = new Vector2(120f, 10f);
        private Vector2 l_combatHighlightPadding = new Vector2(20f, 20f);
        /// <summary>
        /// Store configs used to find the matching PackStore when highlighting or un-highlighting
        /// the sell store and the starter store.
        /// </summary>
        [SerializeField] private StoreDataConfig m_sellStoreConfig = null;
        [SerializeField] private StoreDataConfig m_dawnOfAdventureConfig = null;

        List<Card> l_tempHighlightTagCards = new List<Card>();

        /// <summary>
        /// The window chosen by the latest highlight or removal call. The store coroutines read
        /// this field when they resume, so a later highlight call changes which window they mask.
        /// </summary>
        DialogUI l_tempHighlightDialogUI = null;
        HighlightRectReference l_tempHighlightRef = null;
        Card l_tempHighlightCard = null;
        Fighter l_tempHighlightFighter = null;
        CombatGraphics l_tempHighlightGraphics = null;
        Bounds l_tempArenaBounds;
        /// <summary>
        /// Entry point for the highlight callback from the open window. It picks the dialog or
        /// pop-up window, and ignores a NONE request when the current step keeps its highlight. Any
        /// non-zoom request first returns a previously zoomed camera, and the highlight type then
        /// decides how the mask is framed.
        /// </summary>
        private void SetHighlightFromDialog(TutorialWindowType p_windowType, HighlightType p_highlightType, CardDataConfig p_cardOverride, CardTag p_cardTag)
        {
            l_tempHighlightDialogUI = null;
            if (p_windowType == TutorialWindowType.DIALOG)
                l_tempHighlightDialogUI = UIManager.Instance.DialogUI;
            else if (p_windowType == TutorialWindowType.POP_UP)
                l_tempHighlightDialogUI = UIManager.Instance.PopUpUI;

            if (l_tempHighlightDialogUI == null) return;

            if (p_highlightType == HighlightType.NONE && m_currentStep != null && m_currentStep.config.KeepHighlightAfterStep) return;

            //  When a non-zoom highlight is requested, undo any camera zoom from a previous highlight so the new highlight starts with a neutral camera.
            if (!IsZoomHighlight(p_highlightType))
                UnzoomHighlightCameraIfNeeded();

            switch (p_highlightType)
            {
                case HighlightType.NONE:
                    l_tempHighlightDialogUI.ReverseMask.TurnOff();
                    break;

                case HighlightType.PACK:
                    // Uses the current step's trigger pack, so PACK is only valid during a step
                    // started by a pack trigger. The mask is set after the camera settles.
                    HighlightBoundsAfterSettle(m_currentStep.triggerPack.Bounds, default, l_tempHighlightDialogUI);
                    break;

                case HighlightType.CARD:
                    // Card and price highlights frame the resolved card without moving the camera;
                    // if no card resolves, the mask is left as it is.
                    l_tempHighlightCard = ResolveHighlightCard(p_cardOverride, p_cardTag);
                    if (l_tempHighlightCard != null)
                        HighlightBoundsAfterSettle(l_tempHighlightCard.Bounds, l_cardHighlightPadding, l_tempHighlightDialogUI);
                    break;

                case HighlightType.CARD_PRICE:
                    l_tempHighlightCard = ResolveHighlightCard(p_cardOverride, p_cardTag);
                    if (l_tempHighlightCard != null)
                        HighlightBoundsAfterSettle(l_tempHighlightCard.PriceBounds, default, l_tempHighlightDialogUI);
                    break;

                case HighlightType.CARD_ZOOM:
                    ZoomAndHighlightCard(ResolveHighlightCard(p_cardOverride, p_cardTag), l_tempHighlightDialogUI);
                    break;

                case HighlightType.LAST_CAPTURED_SOLBEVIO:
                    // Uses the card stored by the last capture event, which may differ from the
                    // current step's trigger card.
                    ZoomAndHighlightCard(m_lastCapturedSolbevio, l_tempHighlightDialogUI);
                    break;

                case HighlightType.ATTACK_SPEED_BAR:
                    l_tempHighlightGraphics = ResolveTriggerFighterGraphics();
                    if (l_tempHighlightGraphics != null)
                        ZoomAndHighlightBounds(l_tempHighlightGraphics.TurnBarBounds, l_tempHighlightDialogUI, p_orthoOverride: -1f);
                    break;

                case HighlightType.KO_TIMER:
                    l_tempHighlightFighter = ResolveTriggerFighter();
                    if (l_tempHighlightFighter != null && l_tempHighlightFighter.UnconsciousController != null)
                        ZoomAndHighlightBounds(l_tempHighlightFighter.UnconsciousController.ClockBounds, l_tempHighlightDialogUI, p_orthoOverride: -1f);
                    break;

                case HighlightType.STATUS_EFFECT_ICON:
                    l_tempHighlightGraphics = ResolveTriggerFighterGraphics();

                    Bounds l_bounds = new Bounds();
                    // The status-effect icon is highlighted only when the trigger fighter
                    // currently reports icon bounds.
                    if (l_tempHighlightGraphics != null && l_tempHighlightGraphics.TryGetStatusEffectIconBounds(out l_bounds))
                        ZoomAndHighlightBounds(l_bounds, l_tempHighlightDialogUI, p_orthoOverride: -1f);
                    break;

                case HighlightType.COMBAT_ARENA:
                    l_tempHighlightFighter = ResolveTriggerFighter();
                    if (l_tempHighlightFighter != null && l_tempHighlightFighter.CombatArena != null)
                    {
                        l_tempArenaBounds = l_tempHighlightFighter.CombatArena.Bounds;
                        // The arena is enlarged by 25% and the camera is fitted to it. With
                        // extents (4, 2) and a 16:9 camera, the enlarged extents are (5, 2.5); the
                        // width gives 5 / 1.78 = 2.81, which is larger than 2.5, and the default
                        // margin makes the result 2.81 × 1.6 ≈ 4.5.
                        l_tempArenaBounds.size *= 1.25f;
                        ZoomAndHighlightBounds(l_tempArenaBounds, l_tempHighlightDialogUI,
                            p_orthoOverride: OrthoToFitBounds(l_tempArenaBounds, m_arenaCameraMargin));
                    }
                    break;

                case HighlightType.CLOCK:
                    // Fixed UI elements are framed through a rect looked up by highlight type,
                    // with a type-specific padding.
                    l_tempHighlightRef = UIManager.Instance.GetRectTransformToHighlight(p_highlightType);
                    l_tempHighlightDialogUI.ReverseMask.SetImageSize(l_tempHighlightRef.rectTransform, l_clockHighlightPadding);
                    break;

                case HighlightType.ROCKSLIDE_BAR:
                    l_tempHighlightRef = UIManager.Instance.GetRectTransformToHighlight(p_highlightType);
                    l_tempHighlightDialogUI.ReverseMask.SetImageSize(l_tempHighlightRef.rectTransform, l_rockSlideHighlightPadding);
                    break;

                case HighlightType.STORES_SELL:
                case HighlightType.DAWN_OF_ADVENTURE_STORE:
                    // The stores must be opened and hovered before their items can be framed, so
                    // the request goes through a coroutine.
                    StartCoroutine(WaitToHighlightUntilStoreIsOpenAndHovered(p_highlightType));
                    break; 
                case HighlightType.TENT:
                    // Without a tent on the board the request is ignored. Eligibility already
                    // filters out steps that need a tent, but a tent can disappear after a step
                    // was queued.
                    if (CardCreator.Instance.Tent == null) break;

                    Vector3 l_offset = m_currentStep.config.FocusOffset;
                    bool popupTop = p_windowType == TutorialWindowType.POP_UP && m_currentInstructionPosition == TutorialInstructionPosition.UPPER_CENTER;
                    l_offset.y += popupTop ? m_cardZoomYOffset : -m_cardZoomYOffset;
                    // The mask is sized in the focus-completed callback, so it frames the tent
                    // only after the camera has arrived.
                    CameraBehaviour.Instance.FocusOn(CardCreator.Instance.Tent.transform, true, l_offset, () =>
                    {
                        l_tempHighlightDialogUI.ReverseMask.SetImageSize(CardCreator.Instance.Tent.TentSpriteBounds);
                    });
                    break;

                default:
                    // All other types are plain UI rects looked up by type, with no padding.
                    l_tempHighlightRef = UIManager.Instance.GetRectTransformToHighlight(p_highlightType);
                    l_tempHighlightDialogUI.ReverseMask.SetImageSize(l_tempHighlightRef.rectTransform);
                    break;
            }
        }
        private IEnumerator WaitToHighlightUntilStoreIsOpenAndHovered(HighlightType p_highlightType)
        {   //  To highlight items in the shop when this window is open we need the shop to be open too
            // ANIMATING_HIGHLIGHT stays true for the whole sequence, which makes
            // WaitToRemoveHighlightFromStore wait until the highlight is in place before it
            // reverses it.
            Tutorial.ANIMATING_HIGHLIGHT = true;
            yield return null;

            UIManager.Instance.StoresUI.Show(true);
            while (UIManager.Instance.StoresUI.Animating)
                yield return null;

            yield return null;
            // Forces the store panel into its hovered state and waits until it reports being
            // hovered, since items only become frameable then.
            UIManager.Instance.StoresUI.ForceSetHover(true);

            while (!UIManager.Instance.StoresUI.CurrentlyHovered)
                yield return null;

            yield return null;
            //  If it is hovered check what we are trying to highlight and trigger its hover animation -> we cant force the hover where we want so we do this instead.
            PackStore l_store = null;
            if (p_highlightType == HighlightType.STORES_SELL)
            {
                l_store = GetPackStoreByConfig(m_sellStoreConfig);
            }
            else if (p_highlightType == HighlightType.DAWN_OF_ADVENTURE_STORE)
            {
                l_store = GetPackStoreByConfig(m_dawnOfAdventureConfig);
            }

            // If no instantiated store uses the config, the hover animation is skipped but the
            // rect is still framed.
            if (l_store != null)
            {
                l_store.PlayHoverEnterAnimation();
                while (l_store.AnimatingHover)
                    yield return null;
            }

            l_tempHighlightRef = UIManager.Instance.GetRectTransformToHighlight(p_highlightType);
            l_tempHighlightDialogUI.ReverseMask.SetImageSize(l_tempHighlightRef.rectTransform);
            Tutorial.ANIMATING_HIGHLIGHT = false;
        }

        /// <summary>
        /// Resolution order: the card of the override config if one is on the board, then the first
        /// board card with the tag, then the current step's trigger card. Returns null when none
        /// apply, or when there is no current step for the last fallback.
        /// </summary>
        private Card ResolveHighlightCard(CardDataConfig p_override, CardTag p_tag)
        {   //  Used by cards, price and zoom highlights.
            if (p_override != null)
            {
                Card l_overrideCard = CardsInBoardManager.Instance.GetCard(p_override, true);
                if (l_overrideCard != null) return l_overrideCard;
            }

            if (p_tag != CardTag.None)
            {
                l_tempHighlightTagCards = CardsInBoardManager.Instance.GetCards(p_tag, true);
                if (l_tempHighlightTagCards.Count > 0) return l_tempHighlightTagCards[0];
            }

            return m_currentStep?.triggerCard;
        }

        /// <summary>
        /// These types move the camera themselves; every other type unzooms first. TENT also moves
        /// the camera but is not in this set, so a zoomed camera is first released and then
        /// refocused on the tent.
        /// </summary>
        private static bool IsZoomHighlight(HighlightType p_type)
        {
            return p_type == HighlightType.CARD_ZOOM
                || p_type == HighlightType.LAST_CAPTURED_SOLBEVIO
                || p_type == HighlightType.ATTACK_SPEED_BAR
                || p_type == HighlightType.KO_TIMER
                || p_type == HighlightType.STATUS_EFFECT_ICON
                || p_type == HighlightType.COMBAT_ARENA;
        }
        /// <summary>
        /// Returns null outside a step or when the step has no trigger card.
        /// </summary>
        private Fighter ResolveTriggerFighter()
        {
            if (m_currentStep?.triggerCard == null) return null;
            return m_currentStep.triggerCard.Fighter;
        }
        private CombatGraphics ResolveTriggerFighterGraphics()
        {
            l_tempHighlightFighter = ResolveTriggerFighter();
            if (l_tempHighlightFighter == null) return null;
            return l_tempHighlightFighter.Graphics;
        }

        /// <summary>
        /// One slot shared by the card zoom, bounds zoom and settle routines. Starting any of them
        /// stops the one in flight, so only the newest highlight places the mask.
        /// </summary>
        Coroutine m_zoomHighlightRoutine = null;

        private void ZoomAndHighlightCard(Card p_card, DialogUI p_dialogUI)
        {
            if (p_card == null || p_dialogUI == null)
                return;

            // The same card is already framed, so only the mask is refreshed and the camera stays
            // still.
            if (m_highlightZoomedCard == p_card)
            {
                p_dialogUI.ReverseMask.SetImageSize(p_card.Bounds, l_cardHighlightPadding);
                return;
            }

            if (m_zoomHighlightRoutine != null)
                StopCoroutine(m_zoomHighlightRoutine);

            m_zoomHighlightRoutine = StartCoroutine(ZoomAndHighlightCardRoutine(p_card, p_dialogUI));
        }

        /// <summary>
        /// Records the zoom state before the camera moves, so a repeated request during the move
        /// already sees this card. The mask is hidden while the camera travels, the routine waits
        /// one frame so the focus has begun before checking its lock, then waits for it to settle
        /// and one more frame before framing the card.
        /// </summary>
        private IEnumerator ZoomAndHighlightCardRoutine(Card p_card, DialogUI p_dialogUI)
        {
            m_highlightCameraZoomed = true;
            m_highlightZoomedCard = p_card;
            m_hasActiveBounds = false;

            Vector3 l_offset = m_currentStep != null ? m_currentStep.config.FocusOffset : Vector3.zero;
            bool popupTop = p_dialogUI == UIManager.Instance.PopUpUI && m_currentInstructionPosition == TutorialInstructionPosition.UPPER_CENTER;
            l_offset.y += popupTop ? m_cardZoomYOffset : -m_cardZoomYOffset;
            p_dialogUI.ReverseMask.TurnOff();

            Tutorial.ANIMATING_HIGHLIGHT = true;
            CameraBehaviour.Instance.FocusOn(p_card.transform, true, l_offset);

            yield return null;
            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
                yield return null;

            //  Give the camera more settled frames so SetImageSize uses the final framed position, not a mid-transition one.
            yield return null;
            p_dialogUI.ReverseMask.SetImageSize(p_card.Bounds, l_cardHighlightPadding);

            Tutorial.ANIMATING_HIGHLIGHT = false;
            m_zoomHighlightRoutine = null;
        }
        /// <summary>
        /// Orthographic size is half the visible height, so half the width is divided by the aspect
        /// ratio to compare it in height units. The larger of the two fits the whole box and is
        /// then widened by the margin. A 16:9 aspect is assumed when no camera exists.
        /// </summary>
        private float OrthoToFitBounds(Bounds p_bounds, float p_extraPercent)
        {
            float l_aspect = MainCamera.CAMERA != null ? MainCamera.CAMERA.aspect : 16f / 9f;
            float l_halfHeight = p_bounds.extents.y;
            float l_halfWidth = p_bounds.extents.x / l_aspect;
            return Mathf.Max(l_halfHeight, l_halfWidth) * (1f + p_extraPercent);
        }
        private void ZoomAndHighlightBounds(Bounds p_bounds, DialogUI p_dialogUI, float p_orthoOverride = -1f)
        {
            if (p_dialogUI == null) return;
            // An identical bounds request while already zoomed returns without moving the camera.
            // Bounds compare by value.
            if (m_highlightCameraZoomed && m_hasActiveBounds && m_highlightActiveBounds == p_bounds) return;

            if (m_zoomHighlightRoutine != null) StopCoroutine(m_zoomHighlightRoutine);
            m_zoomHighlightRoutine = StartCoroutine(ZoomAndHighlightBoundsRoutine(p_bounds, p_dialogUI, p_orthoOverride));
        }

        private IEnumerator ZoomAndHighlightBoundsRoutine(Bounds p_bounds, DialogUI p_dialogUI, float p_orthoOverride)
        {
            m_highlightCameraZoomed = true;
            m_highlightZoomedCard = null;
            m_highlightActiveBounds = p_bounds;
            m_hasActiveBounds = true;

            Vector3 l_offset = m_currentStep != null ? m_currentStep.config.FocusOffset : Vector3.zero;
            // Any positive override wins; otherwise the step's combat zoom is used, or 3 outside a
            // step.
            float l_ortho = p_orthoOverride > 0f ? p_orthoOverride : (m_currentStep != null ? m_currentStep.config.CombatHighlightZoom : 3f);

            p_dialogUI.ReverseMask.TurnOff();

            Tutorial.ANIMATING_HIGHLIGHT = true;
            CameraBehaviour.Instance.FocusOn(p_bounds.center + l_offset, l_ortho, null);

            yield return null;
            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
                yield return null;

            p_dialogUI.ReverseMask.SetImageSize(p_bounds, l_combatHighlightPadding);

            Tutorial.ANIMATING_HIGHLIGHT = false;
            m_zoomHighlightRoutine = null;
        }
        /// <summary>
        /// Frames bounds without moving the camera, only waiting for any camera transition to
        /// finish. It shares the routine slot, so it cancels a zoom routine still in flight.
        /// </summary>
        private void HighlightBoundsAfterSettle(Bounds p_bounds, Vector2 p_padding, DialogUI p_dialogUI)
        {
            if (p_dialogUI == null) return;

            if (m_zoomHighlightRoutine != null)
                StopCoroutine(m_zoomHighlightRoutine);

            m_zoomHighlightRoutine = StartCoroutine(HighlightBoundsAfterSettleRoutine(p_bounds, p_padding, p_dialogUI));
        }

        private IEnumerator HighlightBoundsAfterSettleRoutine(Bounds p_bounds, Vector2 p_padding, DialogUI p_dialogUI)
        {
            p_dialogUI.ReverseMask.TurnOff();
            Tutorial.ANIMATING_HIGHLIGHT = true;
            yield return null;

            while (CameraFocus.LOCKED || MainCamera.TRANSITION_ANIMATING)
                yield return null;

            p_dialogUI.ReverseMask.SetImageSize(p_bounds, p_padding);
            Tutorial.ANIMATING_HIGHLIGHT = false;
            m_zoomHighlightRoutine = null;
        }

        /// <summary>
        /// Clears the zoom state before unfocusing, so repeated calls unfocus only once.
        /// </summary>
        private void UnzoomHighlightCameraIfNeeded()
        {
            if (!m_highlightCameraZoomed) return;
            m_highlightCameraZoomed = false;
            m_highlightZoomedCard = null;
            m_hasActiveBounds = false;
            CameraBehaviour.Instance.Unfocus(null);
        }

        /// <summary>
        /// Removal only does work for the two store highlights. Other highlights are left until the
        /// next highlight call replaces or turns off the mask.
        /// </summary>
        private void RemoveHighlightFromDialog(TutorialWindowType p_windowType, HighlightType p_highlightType, CardDataConfig p_cardOverride, CardTag p_cardTag)
        {
            l_tempHighlightDialogUI = null;
            if (p_windowType == TutorialWindowType.DIALOG)
                l_tempHighlightDialogUI = UIManager.Instance.DialogUI;
            else if (p_windowType == TutorialWindowType.POP_UP)
                l_tempHighlightDialogUI = UIManager.Instance.PopUpUI;

            if (l_tempHighlightDialogUI == null) return;

            if (p_highlightType == HighlightType.STORES_SELL || p_highlightType == HighlightType.DAWN_OF_ADVENTURE_STORE)
                StartCoroutine(WaitToRemoveHighlightFromStore(p_highlightType));
        }

        private IEnumerator WaitToRemoveHighlightFromStore(HighlightType p_highlightType)
        {
            // Waits for any highlight animation, including a store-open sequence still running,
            // then holds the flag itself while it hides the mask and plays the store's hover-exit
            // animation.
            while (Tutorial.ANIMATING_HIGHLIGHT)
                yield return null;

            Tutorial.ANIMATING_HIGHLIGHT = true;

            l_tempHighlightDialogUI.ReverseMask.TurnOff();

            PackStore l_store = null;
            if (p_highlightType == HighlightType.STORES_SELL)
            {
                l_store = GetPackStoreByConfig(m_sellStoreConfig);
            }
            else if (p_highlightType == HighlightType.DAWN_OF_ADVENTURE_STORE)
            {
                l_store = GetPackStoreByConfig(m_dawnOfAdventureConfig);
            }

            if (l_store != null)
            {
                l_store.PlayHoverExitAnimation();
                while (l_store.AnimatingHover)
                    yield return null;
            }

            Tutorial.ANIMATING_HIGHLIGHT = false;
        }
        PackStore l_tempPackStore = null;
        /// <summary>
        /// Linear search over the instantiated store roots by config reference; returns null when
        /// none matches. Every root is expected to carry a PackStore component.
        /// </summary>
        private PackStore GetPackStoreByConfig(StoreDataConfig p_config)
        {
            for (int i = 0; i < UIManager.Instance.StoresUI.InstantiatedStoreRoots.Count; i++)
            {
                l_tempPackStore = UIManager.Instance.StoresUI.InstantiatedStoreRoots[i].GetComponent<PackStore>();

                if (l_tempPackStore.StoreDataConfig == p_config)
                    return l_tempPackStore;
            }
            return null;
        }

        /// <summary>
        /// True only when every prerequisite config's step is done; an empty prerequisite list
        /// passes.
        /// </summary>
        private bool StepPassedPreRequisites(TutorialStep p_step)
        {
            for (int i = 0; i < p_step.config.PreRequisites.Count; i++)
            {
                if (!GetStep(p_step.config.PreRequisites[i]).done)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// True when any dialog line in the step highlights the tent. Instructions without text or
        /// dialog lists are skipped.
        /// </summary>
        private bool StepRequiresTent(TutorialStep p_step)
        {
            for (int i = 0; i < p_step.config.Instructions.Count; i++)
            {
                var inst = p_step.config.Instructions[i];
                if (inst?.Text?.Dialogs == null) continue;
                for (int j = 0; j < inst.Text.Dialogs.Count; j++)
                {
                    if (inst.Text.Dialogs[j].hasHighlight && inst.Text.Dialogs[j].highlight == HighlightType.TENT)
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches by config reference and returns null for a config with no runtime entry.
        /// </summary>
        private TutorialStep GetStep(TutorialStepConfig p_stepConfig)
        {
            for (int i = 0; i < m_tutorial.Count; i++)
            {
                if (m_tutorial[i].config == p_stepConfig)
                    return m_tutorial[i];
            }
            return null;
        }
        /// <summary>
        /// A config with no runtime entry is never eligible, because the eligible list never
        /// contains null.
        /// </summary>
        public bool IsStepEligible(TutorialStepConfig p_stepConfig)
        {
            return GetEligibleSteps().Contains(GetStep(p_stepConfig));
        }
        List<TutorialStep> l_tempSteps = new List<TutorialStep>();
        /// <summary>
        /// Returns a step only when it is not queued, not already listed, not done, not shown and
        /// not current, when all its prerequisites are done, and when a tent exists if the step
        /// needs one. The shared buffer is returned and the next call clears and refills it, so
        /// callers must finish with the result before calling again.
        /// </summary>
        private List<TutorialStep> GetEligibleSteps()
        {
            l_tempSteps.Clear();
            for (int i = 0; i < m_tutorial.Count; i++)
            {
                if (m_tutorial[i] == null || m_tutorial[i].config == null)
                {
                    Debug.Log($"Tutorial {i} on the list is Null.");
                    continue;
                }

                // The check against l_tempSteps keeps a step listed once, even if the same entry
                // appears twice in m_tutorial.
                if (m_queue.Contains(m_tutorial[i]) || l_tempSteps.Contains(m_tutorial[i]) || m_tutorial[i].done || m_tutorial[i].isBeingDisplayed || m_currentStep == m_tutorial[i])
                    continue;

                if (!StepPassedPreRequisites(m_tutorial[i]))
                    continue;

                if (StepRequiresTent(m_tutorial[i]) && CardCreator.Instance.Tent == null)
                    continue;

                l_tempSteps.Add(m_tutorial[i]);
            }
            return l_tempSteps;
        }
        /// <summary>
        /// A config with no runtime entry counts as completed.
        /// </summary>
        public bool IsStepCompleted(TutorialStepConfig p_stepConfig)
        {
            for (int i = 0; i < m_tutorial.Count; i++)
            {
                if (m_tutorial[i].config == p_stepConfig)
                    return m_tutorial[i].done ? true : false;
            }

            return true;
        }
        /// <summary>
        /// Completes a step without showing it: it marks the step done, runs its Stackpedia, events
        /// and soot unlocks, and folds all its locks into currentBlocks without applying them. The
        /// locks take effect at the next reapplication of currentBlocks (control-scheme change,
        /// board input setup, skip toggle). The completion callback and the wishlist screen are not
        /// part of this path.
        /// </summary>
        private void ForceCompleteStep(TutorialStep p_step)
        {
            p_step.done = true;

            if (p_step.config.UnlocksStackpediaEntries.Count > 0)
                Stackpedia.OnUnlockTutorialEntries?.Invoke(p_step.config.UnlocksStackpediaEntries);

            if (p_step.config.ShouldUnlockEvents)
                EventsManager.Instance.UnlockEvents();

            if (p_step.config.ShouldUnlockSoot)
                SootManager.Instance.UnlockSoot(BadgesManager.Instance.BadgesCount);

            // Locks are folded in the same order the runner applies them, so a later field in that
            // order overwrites an earlier one.
            AddBlocksToCurrentBlocks(p_step.config.BlockElementsBeforeStepStarts);
            for (int i = 0; i < p_step.config.Instructions.Count; i++)
            {
                AddBlocksToCurrentBlocks(p_step.config.Instructions[i].BlockElements);
                for (int j = 0; j < p_step.config.Instructions[i].Text.Dialogs.Count; j++)
                {
                    if (p_step.config.Instructions[i].Text.Dialogs[j].hasBlocks)
                        AddBlocksToCurrentBlocks(p_step.config.Instructions[i].Text.Dialogs[j].blocks);
                }
            }
            AddBlocksToCurrentBlocks(p_step.config.BlockElementsAfterStepEnd);
        }
        /// <summary>
        /// Only raises the flag; Start runs the actual board scan.
        /// </summary>
        private void HandleOnEndGameReturnToHub()
        {
            m_pendingEndGameCardCheck = true;
        }
        /// <summary>
        /// Scans the cards already on the board for card-appear triggers. The eligible list is
        /// copied because RemoveAt would otherwise change the shared buffer. Each card starts at
        /// most one step and each step is removed once matched, so one step cannot be triggered by
        /// two cards.
        /// </summary>
        private void CheckCardsInBoardForPendingTriggers()
        {
            List<Card> l_cards = CardsInBoardManager.Instance.GetCards(false);
            List<TutorialStep> l_eligibleSteps = new List<TutorialStep>(GetEligibleSteps());

            for (int i = 0; i < l_cards.Count; i++)
            {
                for (int j = 0; j < l_eligibleSteps.Count; j++)
                {
                    if (AppearCardTriggerConditions(l_cards[i], l_eligibleSteps[j]))
                    {
                        if (Tutorial.SKIPPED && l_eligibleSteps[j].config.SkippableBySetting)
                        {
                            ForceCompleteStep(l_eligibleSteps[j]);
                        }
                        else
                        {
                            l_eligibleSteps[j].triggerTransform = l_cards[i].transform;
                            l_eligibleSteps[j].triggerCard = l_cards[i];
                            TriggerStep(l_eligibleSteps[j], null, p_useQueue: true);
                        }
                        l_eligibleSteps.RemoveAt(j);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// The config must have a runtime entry, because the private overload dereferences the
        /// looked-up step.
        /// </summary>
        public void TriggerStep(TutorialStepConfig p_step, System.Action p_onComplete = null, int p_dialogParam = int.MinValue, bool p_useQueue = true)
        {
            TriggerStep(GetStep(p_step), p_onComplete, p_dialogParam, p_useQueue);
        }
        private void TriggerStep(TutorialStep p_step, System.Action p_onComplete = null, int p_dialogParam = int.MinValue, bool p_useQueue = true)
        {
            // The dialog parameter is stored even when the step is only deferred. int.MinValue is
            // the default when no parameter is given.
            p_step.dialogParam = p_dialogParam;
            // A step tied to a card while a board is active is deferred until that card's board is
            // the current one; all others go straight to the queue.
            if (p_step.triggerCard != null && Board.Current != null)
                StartCoroutine(ManageTriggerStep(p_step, p_onComplete, p_useQueue));
            else
                AddStepToQueue(p_step, p_onComplete, p_useQueue);
        }
        CardInBoard l_tempCardInBoard = null;
        /// <summary>
        /// Waits one frame, then waits until the trigger card's board is current. The wait has no
        /// timeout, so the step stays unqueued until that board is shown. A card not tracked by the
        /// board manager skips the wait.
        /// </summary>
        private IEnumerator ManageTriggerStep(TutorialStep p_step, System.Action p_onComplete = null, bool p_useQueue = true)
        {
            yield return null;

            l_tempCardInBoard = CardsInBoardManager.Instance.GetCardInBoard(p_step.triggerCard);

            while (l_tempCardInBoard != null && l_tempCardInBoard.board != null && Board.Current != l_tempCardInBoard.board)
                yield return null;

            // Drops the request when the step was completed or shown during the wait.
            if (p_step.done || p_step.isBeingDisplayed) yield break;
            AddStepToQueue(p_step, p_onComplete, p_useQueue);
        }
        /// <summary>
        /// Set on every capture event and read by the LAST_CAPTURED_SOLBEVIO highlight.
        /// </summary>
        Card m_lastCapturedSolbevio = null;
        Coroutine m_tutorialCoroutine = null;
        /// <summary>
        /// Stores the completion callback, overwriting any earlier one, and enqueues the step. When
        /// no run exists, the runner starts either at once or through the global QueueManager. A
        /// run already in progress picks the step up from the queue.
        /// </summary>
        private void AddStepToQueue(TutorialStep p_step, System.Action p_onComplete, bool p_useQueue = true)
        {
            p_step.onComplete = p_onComplete;

            m_queue.Enqueue(p_step);
            if (!p_useQueue)
            {
                if (m_tutorialCoroutine == null)
                    m_tutorialCoroutine = StartCoroutine(ProcessTutorial());
            }
            else
            {
                if (m_tutorialCoroutine == null)
                    QueueManager.Instance.AddToQueue(() => m_tutorialCoroutine = StartCoroutine(ProcessTutorial()));
            }
        }
        List<TutorialStep> l_tempEligibleSteps3 = new List<TutorialStep>();
        /// <summary>
        /// Pack intro hooks trigger every eligible step with the matching trigger and record the
        /// pack for the PACK highlight. They do not check the skip setting.
        /// </summary>
        private void OnStartPackIntroStep(TutorialTrigger p_introStep, Pack p_pack)
        {
            l_tempEligibleSteps3 = GetEligibleSteps();

            for (int i = 0; i < l_tempEligibleSteps3.Count; i++)
            {
                if (l_tempEligibleSteps3[i].config.Trigger == p_introStep)
                {
                    l_tempEligibleSteps3[i].triggerPack = p_pack;
                    TriggerStep(l_tempEligibleSteps3[i], null, p_useQueue: true);
                }
            }
        }
        /// <summary>
        /// Intro hooks trigger every eligible step with the matching trigger, with no skip check
        /// and no trigger card.
        /// </summary>
        private void OnStartIntroStep(TutorialTrigger p_introStep)
        {
            l_tempEligibleSteps3 = GetEligibleSteps();

            for (int i = 0; i < l_tempEligibleSteps3.Count; i++)
            {
                if (l_tempEligibleSteps3[i].config.Trigger == p_introStep)
                    TriggerStep(l_tempEligibleSteps3[i], null, p_useQueue: true);
            }
        }
        List<TutorialStep> l_tempEligibleSteps2 = new List<TutorialStep>();
        /// <summary>
        /// Ignores day starts caused by loading a save. Only DAY_PASS steps whose day number equals
        /// the current day fire; for example, a step set for day 3 fires at the start of day 3 and
        /// at no other day.
        /// </summary>
        private void OnDayPass(bool p_loaded)
        {
            if (p_loaded) return;

            l_tempEligibleSteps2 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps2.Count; i++)
            {
                if (l_tempEligibleSteps2[i].config.Trigger == TutorialTrigger.DAY_PASS && l_tempEligibleSteps2[i].config.DayNumber == GameTime.Instance.CurrentDay)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps2[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps2[i]);
                    else
                        TriggerStep(l_tempEligibleSteps2[i], null, p_useQueue: true);
                }
            }
        }
        List<TutorialStep> l_tempEligibleSteps4 = new List<TutorialStep>();
        /// <summary>
        /// Status-effect steps use the affected fighter as trigger, so the camera and fighter
        /// highlights point at it. A fighter whose ICard is not a Card leaves the trigger card
        /// null, and the step is then queued without waiting for a board.
        /// </summary>
        private void OnApplyStatusEffectToSolbevio(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.STATUS_EFFECT_APPLIED)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Only LEVEL_UP steps set for exactly the reached level fire.
        /// </summary>
        private void OnLevelUpSolbevio(Fighter p_fighter, int p_level)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger != TutorialTrigger.LEVEL_UP || p_level != l_tempEligibleSteps4[i].config.Level)
                    continue;

                if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                    ForceCompleteStep(l_tempEligibleSteps4[i]);
                else
                {
                    l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                    l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                    TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                }
            }
        }
        /// <summary>
        /// Evolve steps take the evolved fighter as trigger.
        /// </summary>
        private void OnEvolveSolbevio(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.EVOLVE)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Battle-start steps take the fighter reported by the combat start as trigger.
        /// </summary>
        private void OnStartBattle(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.START_BATTLE)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Called from outside this class. Only steps whose trainer card config matches the rival's
        /// config fire, with the rival card as trigger.
        /// </summary>
        public void OnStartTrainerBattle(Card p_rivalTrainer)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.START_TRAINER_BATTLE && p_rivalTrainer.CardBehavior.Config == l_tempEligibleSteps4[i].config.TriggerTrainerCard)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_rivalTrainer;
                        l_tempEligibleSteps4[i].triggerTransform = p_rivalTrainer.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// GO_TO_ROUTE steps fire on their own route, and also whenever the new board has no route
        /// or is the hub, so every eligible route step fires on a return to the hub. No trigger
        /// card is set, so these steps go straight to the queue.
        /// </summary>
        private void BoardChanged(RouteDataConfig p_route)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.GO_TO_ROUTE)
                {
                    if (p_route == null || p_route == ExplorationManager.Instance.HubRoute || p_route == l_tempEligibleSteps4[i].config.Route)
                    {
                        if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                            ForceCompleteStep(l_tempEligibleSteps4[i]);
                        else
                            TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        private void OnCaptureSolbevio(Fighter p_fighter)
        {
            // Stored before triggering, so a highlight in the triggered step already finds the
            // captured card.
            m_lastCapturedSolbevio = p_fighter.ICard as Card;
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.CAPTURE_SOLBEVIO)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Level-cap steps take the fighter that reached the cap as trigger.
        /// </summary>
        private void OnLevelCapReached(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.REACH_LEVEL_CAP)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Low-AP steps have no trigger object and go straight to the queue.
        /// </summary>
        private void OnAPLow()
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.LOW_AP)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                }
            }
        }
        /// <summary>
        /// Steps for this appearance take the fighter that appeared as trigger.
        /// </summary>
        private void OnStackaAppear(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.STACKA_APPEAR)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Ability steps take the fighter that learned the ability as trigger.
        /// </summary>
        private void OnLearnAbility(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.LEARN_ABILITY)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;

                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Steps for a defeated wild solbevio take the defeated fighter as trigger.
        /// </summary>
        private void OnDefeatWildSolbevio(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.WILD_SOLBEVIO_DEFEATED)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Only steps whose gym leader card config matches the defeated card fire, with that card
        /// as trigger.
        /// </summary>
        private void OnDefeatGymLeader(Card p_card)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.DEFEAT_GYM_LEADER && p_card.CardBehavior.Config == l_tempEligibleSteps4[i].config.GymLeaderCard)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_card;
                        l_tempEligibleSteps4[i].triggerTransform = p_card.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Lost-battle steps take the reported fighter as trigger.
        /// </summary>
        private void OnLoseBattle(Fighter p_fighter)
        {
            l_tempEligibleSteps4 = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps4.Count; i++)
            {
                if (l_tempEligibleSteps4[i].config.Trigger == TutorialTrigger.LOSE_BATTLE)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps4[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps4[i]);
                    else
                    {
                        l_tempEligibleSteps4[i].triggerCard = p_fighter.ICard as Card;
                        l_tempEligibleSteps4[i].triggerTransform = p_fighter.transform;
                        TriggerStep(l_tempEligibleSteps4[i], null, p_useQueue: true);
                    }
                }
            }
        }
        List<TutorialStep> l_tempEligibleSteps = new List<TutorialStep>();
        /// <summary>
        /// Cards created while a save is still loading are ignored. Steps that wait for the appear
        /// animation are left for OnCardEndedJumpAnim, so each card-appear step fires from exactly
        /// one of the two handlers.
        /// </summary>
        private void CardCreated(Card p_card)
        {
            if (IsSaveLoading.IS_GAME_LOADED == false) return;
            l_tempEligibleSteps = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps.Count; i++)
            {
                if (AppearCardTriggerConditions(p_card, l_tempEligibleSteps[i]))
                {
                    if (l_tempEligibleSteps[i].config.WaitForAppearAnim) continue;

                    if (Tutorial.SKIPPED && l_tempEligibleSteps[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps[i]);
                    else
                    {
                        l_tempEligibleSteps[i].triggerTransform = p_card.transform;
                        l_tempEligibleSteps[i].triggerCard = p_card;
                        TriggerStep(l_tempEligibleSteps[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Handles only the card-appear steps that wait for the jump animation, using the card that
        /// finished it as trigger.
        /// </summary>
        private void OnCardEndedJumpAnim(Card p_card, bool p_value)
        {
            l_tempEligibleSteps = GetEligibleSteps();
            for (int j = 0; j < l_tempEligibleSteps.Count; j++)
            {
                if (AppearCardTriggerConditions(p_card, l_tempEligibleSteps[j]))
                {
                    if (!l_tempEligibleSteps[j].config.WaitForAppearAnim) continue;

                    if (Tutorial.SKIPPED && l_tempEligibleSteps[j].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps[j]);
                    else
                    {
                        l_tempEligibleSteps[j].triggerTransform = p_card.transform;
                        l_tempEligibleSteps[j].triggerCard = p_card;
                        TriggerStep(l_tempEligibleSteps[j], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Four card-appear rules: an exact config match, a card carrying the step's tag, any card
        /// with a nonzero value that is neither a blueprint nor an egg, and any blueprint. The null
        /// check catches a missing card config or a missing step or config.
        /// </summary>
        private bool AppearCardTriggerConditions(Card p_card, TutorialStep p_step)
        {
            if (p_card?.CardBehavior?.Config == null || p_step?.config?.Trigger == null)
                return false;

            if (p_step.config.Trigger == TutorialTrigger.CARD_APPEAR && p_card.CardBehavior.Config == p_step.config.TriggerCard)
                return true;

            // Enum HasFlag with a zero flag value is always true, so a step whose tag is None
            // matches every card.
            if (p_step.config.Trigger == TutorialTrigger.CARD_WITH_TAG_APPEAR && p_card.CardBehavior.Tag.HasFlag(p_step.config.TriggerCardTag))
                return true;

            if (p_step.config.Trigger == TutorialTrigger.CARD_WITH_VALUE_APPEAR && p_card.CardBehavior.Config.Value != 0 && !p_card.CardBehavior.Tag.HasFlag(CardTag.Blueprint) && !p_card.CardBehavior.Tag.HasFlag(CardTag.Egg))
                return true;

            if (p_step.config.Trigger == TutorialTrigger.BLUEPRINT_CARD_APPEAR && p_card.CardBehavior.Tag.HasFlag(CardTag.Blueprint))
                return true;

            return false;
        }
        /// <summary>
        /// Pack steps fire only for their configured pack and record it for focus and the PACK
        /// highlight. No trigger card is set here.
        /// </summary>
        private void PackCreated(Pack p_pack)
        {
            l_tempEligibleSteps = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps.Count; i++)
            {
                if (l_tempEligibleSteps[i].config.Trigger == TutorialTrigger.PACK_APPEAR && l_tempEligibleSteps[i].config.TriggerPack == p_pack.PackDataConfig)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps[i]);
                    else
                    {
                        l_tempEligibleSteps[i].triggerPack = p_pack;
                        l_tempEligibleSteps[i].triggerTransform = p_pack.transform;
                        TriggerStep(l_tempEligibleSteps[i], null, p_useQueue: true);
                    }
                }
            }
        }
        /// <summary>
        /// Fires the steps tied to finishing the opening of that pack, with no trigger object.
        /// </summary>
        private void PackFinished(Pack p_pack)
        {
            l_tempEligibleSteps = GetEligibleSteps();
            for (int i = 0; i < l_tempEligibleSteps.Count; i++)
            {
                if (l_tempEligibleSteps[i].config.Trigger == TutorialTrigger.FINISH_OPENING_PACK && l_tempEligibleSteps[i].config.TriggerPack == p_pack.PackDataConfig)
                {
                    if (Tutorial.SKIPPED && l_tempEligibleSteps[i].config.SkippableBySetting)
                        ForceCompleteStep(l_tempEligibleSteps[i]);
                    else
                        TriggerStep(l_tempEligibleSteps[i], null, p_useQueue: true);
                }
            }
        }
        #endregion

        #region Blocks
        /// <summary>
        /// Copies only the fields whose Set flag is on, so currentBlocks holds the latest value
        /// given for each field and keeps older values for fields a set leaves untouched.
        /// </summary>
        void AddBlocksToCurrentBlocks(BlockElements p_blocks)
        {
            if (p_blocks.SetCardHover)
                currentBlocks.BlockCardHoverState = p_blocks.BlockCardHoverState;
            if (p_blocks.SetHoverHint)
                currentBlocks.HoverHintState = p_blocks.HoverHintState;
            if (p_blocks.SetEscPauseGame)
                currentBlocks.EscPauseGameState = p_blocks.EscPauseGameState;
            if (p_blocks.SetCameraControls)
                currentBlocks.CameraControlsState = p_blocks.CameraControlsState;
            if (p_blocks.SetBackpackKey)
                currentBlocks.BackpackKeyState = p_blocks.BackpackKeyState;
            if (p_blocks.SetRecipeBookKey)
                currentBlocks.RecipeBookKeyState = p_blocks.RecipeBookKeyState;
            if (p_blocks.SetFastForwardKey)
                currentBlocks.FastForwardKeyState = p_blocks.FastForwardKeyState;
            if (p_blocks.SetStoresKey)
                currentBlocks.StoresKeyState = p_blocks.StoresKeyState;
            if (p_blocks.SetTimePauseKey)
                currentBlocks.TimePauseKeyState = p_blocks.TimePauseKeyState;
            if (p_blocks.SetStackPCKey)
                currentBlocks.StackPCKeyState = p_blocks.StackPCKeyState;
            if (p_blocks.SetInspectKey)
                currentBlocks.InspectKeyState = p_blocks.InspectKeyState;
            if (p_blocks.SetClickKey)
                currentBlocks.ClickKeyState = p_blocks.ClickKeyState;
            if (p_blocks.SetCardLockKey)
                currentBlocks.CardLockKeyState = p_blocks.CardLockKeyState;
            if (p_blocks.SetMoveCamera)
                currentBlocks.MoveCameraState = p_blocks.MoveCameraState;
            if (p_blocks.SetStackpediaAccessible)
                currentBlocks.StackpediaAccessible = p_blocks.StackpediaAccessible;
            if (p_blocks.SetSaveButton)
                currentBlocks.SaveButtonState = p_blocks.SaveButtonState;
            if (p_blocks.SetExploreButton)
                currentBlocks.ExploreButtonState = p_blocks.ExploreButtonState;
            if (p_blocks.SetStore)
                currentBlocks.StoreState = p_blocks.StoreState;
            if (p_blocks.SetRecipeBook)
                currentBlocks.RecipeBookState = p_blocks.RecipeBookState;
            if (p_blocks.SetShortcutTip)
                currentBlocks.ShortcutTipState = p_blocks.ShortcutTipState;
            if (p_blocks.SetBackpack)
                currentBlocks.BackpackState = p_blocks.BackpackState;
            if (p_blocks.SetTimeUI)
                currentBlocks.TimeUIState = p_blocks.TimeUIState;
            if (p_blocks.SetStackPC)
                currentBlocks.StackPCState = p_blocks.StackPCState;
        }
        /// <summary>
        /// Applies each field whose Set flag is on to the live game, then records the set unless
        /// forced. A forced call therefore changes what the player can do without changing what a
        /// later reapplication of currentBlocks restores.
        /// </summary>
        void SetBlocks(BlockElements p_blocks, bool force = false)
        {
            if (p_blocks.SetCardHover)
                CardHover.BLOCKED = p_blocks.BlockCardHoverState;
            // Inverted: a true HoverHintState allows hints, whereas BlockCardHoverState is written
            // to the block flag directly.
            if (p_blocks.SetHoverHint)
                CanShowHoverHint.BLOCKED = !p_blocks.HoverHintState;
            if (p_blocks.SetEscPauseGame)
            {
                if (p_blocks.EscPauseGameState)
                    InputManager.EnableCommand(InputManager.Command.SystemMenu);
                else
                    InputManager.DisableCommand(InputManager.Command.SystemMenu);
            }
            if (p_blocks.SetCameraControls)
            {
                if (p_blocks.CameraControlsState)
                    CameraBehaviour.Instance.EnableInputs();
                else
                    CameraBehaviour.Instance.DisableInputs();
            }
            if (p_blocks.SetBackpackKey)
            {
                if (p_blocks.BackpackKeyState)
                    InputManager.EnableCommand(InputManager.Command.BackpackToggle);
                else
                    InputManager.DisableCommand(InputManager.Command.BackpackToggle);

                // Key locks also set the window-open flags, so these windows stay blocked even
                // when opened by means other than the key.
                CanOpenUIWindow.BACKPACK_BLOCKED = !p_blocks.BackpackKeyState;
            }
            if (p_blocks.SetRecipeBookKey)
            {
                if (p_blocks.RecipeBookKeyState)
                    InputManager.EnableCommand(InputManager.Command.RecipesToggle);
                else
                    InputManager.DisableCommand(InputManager.Command.RecipesToggle);

                CanOpenUIWindow.RECIPES_BLOCKED = !p_blocks.RecipeBookKeyState;
            }
            if (p_blocks.SetFastForwardKey)
            {
                if (p_blocks.FastForwardKeyState)
                    InputManager.EnableCommand(InputManager.Command.FastForward);
                else
                    InputManager.DisableCommand(InputManager.Command.FastForward);
            }
            if (p_blocks.SetStoresKey)
            {
                if (p_blocks.StoresKeyState)
                    InputManager.EnableCommand(InputManager.Command.StoresToggle);
                else
                    InputManager.DisableCommand(InputManager.Command.StoresToggle);

                CanOpenUIWindow.STORE_BLOCKED = !p_blocks.StoresKeyState;
            }
            if (p_blocks.SetTimePauseKey)
            {
                if (p_blocks.TimePauseKeyState)
                    InputManager.EnableCommand(InputManager.Command.Pause);
                else
                    InputManager.DisableCommand(InputManager.Command.Pause);
            }
            if (p_blocks.SetStackPCKey)
            {
                if (p_blocks.StackPCKeyState)
                    InputManager.EnableCommand(InputManager.Command.StackPCToggle);
                else
                    InputManager.DisableCommand(InputManager.Command.StackPCToggle);

                CanOpenUIWindow.STACK_PC_BLOCKED = !p_blocks.StackPCKeyState;
            }
            if (p_blocks.SetInspectKey)
            {
                if (p_blocks.InspectKeyState)
                    InputManager.EnableCommand(InputManager.Command.RightClick);
                else
                    InputManager.DisableCommand(InputManager.Command.RightClick);
            }
            if (p_blocks.SetClickKey)
            {
                if (p_blocks.ClickKeyState)
                    InputManager.EnableCommand(InputManager.Command.LeftClick);
                else
                    InputManager.DisableCommand(InputManager.Command.LeftClick);
            }
            if (p_blocks.SetCardLockKey)
            {
                if (p_blocks.CardLockKeyState)
                    InputManager.EnableCommand(InputManager.Command.MiddleClick);
                else
                    InputManager.DisableCommand(InputManager.Command.MiddleClick);
            }
            if (p_blocks.SetMoveCamera)
            {
                if (p_blocks.MoveCameraState)
                    InputManager.EnableCommand(InputManager.Command.MoveCamera);
                else
                    InputManager.DisableCommand(InputManager.Command.MoveCamera);
            }
            if (p_blocks.SetStackpediaAccessible)
            {
                UIManager.Instance.SetStackpediaAccessible(p_blocks.StackpediaAccessible);
            }
            if (p_blocks.SetSaveButton)
            {
                UIManager.Instance.SetSaveButtonState(p_blocks.SaveButtonState, "TUTORIAL");
            }
            if (p_blocks.SetExploreButton)
            {
                UIManager.Instance.SetExploreUIState(p_blocks.ExploreButtonState);
            }
            if (p_blocks.SetStore)
            {
                // Showing the stores is honoured only on the hub board; elsewhere the request is
                // ignored but, unless forced, still recorded.
                if (p_blocks.StoreState && !UIManager.Instance.StoresUI.IsActive)
                {
                    //  Only show shop at City 
                    if (BoardManager.Instance.GetCurrentBoardCode() == BoardName.HUB)
                        UIManager.Instance.StoresUI.Show(true);
                }
                else if (!p_blocks.StoreState && UIManager.Instance.StoresUI.IsActive)
                {
                    UIManager.Instance.StoresUI.Hide();
                }
            }
            if (p_blocks.SetRecipeBook)
            {
                // Opening the recipe book also hides the StackPC window.
                if (p_blocks.RecipeBookState && !UIManager.Instance.RecipesUI.IsActive)
                {
                    UIManager.Instance.RecipesUI.Show(true);
                    UIManager.Instance.StackPcUI.Hide(false);
                }
                else if (!p_blocks.RecipeBookState && UIManager.Instance.RecipesUI.IsActive)
                {
                    UIManager.Instance.RecipesUI.Hide();
                }
            }
            if (p_blocks.SetShortcutTip)
            {
                UIManager.Instance.SetActionButtons(p_blocks.ShortcutTipState);
            }
            if (p_blocks.SetBackpack)
            {
                if (p_blocks.BackpackState && !UIManager.Instance.ExploreUI.BackpackOpen)
                {
                    UIManager.Instance.ShowBackpack();
                }
                else if (!p_blocks.BackpackState && UIManager.Instance.ExploreUI.BackpackOpen)
                {
                    UIManager.Instance.HideBackpack();
                }
            }
            if (p_blocks.SetTimeUI)
            {
                if (p_blocks.TimeUIState && !UIManager.Instance.TimeUI.gameObject.activeSelf)
                {
                    UIManager.Instance.TimeUI.Show();
                }
                else if (!p_blocks.TimeUIState && UIManager.Instance.TimeUI.gameObject.activeSelf)
                {
                    UIManager.Instance.TimeUI.Hide();
                }
            }

            // Only unforced calls are recorded into currentBlocks.
            if (!force)
                AddBlocksToCurrentBlocks(p_blocks);
        }
        #endregion

        #region LoadAndSave
        /// <summary>
        /// Load priority reported to the save system.
        /// </summary>
        public int LoadOrder => 0;
        /// <summary>
        /// Saves the skip flag, the full step list with its done flags, and the recorded locks
        /// under three keys that Load reads back.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save<bool>("SKIP_TUTORIAL", Tutorial.SKIPPED);
            SaveHandlerManager.Instance.Save<List<TutorialStep>>("TUTORIAL", m_tutorial);
            SaveHandlerManager.Instance.Save<BlockElements>("TUTORIAL_BLOCKS", currentBlocks);
        }
        /// <summary>
        /// Restores the same three keys in place; the step list is replaced and
        /// InitializeTutorialSteps adds only configs it lacks. The options text is refreshed once
        /// its UI exists, and a saved skip marks the first-skip windows as already handled.
        /// </summary>
        public IEnumerator Load()
        {
            SaveHandlerManager.Instance.Load<bool>("SKIP_TUTORIAL", ref Tutorial.SKIPPED);

            SaveHandlerManager.Instance.Load<List<TutorialStep>>("TUTORIAL", ref m_tutorial);
            SaveHandlerManager.Instance.Load<BlockElements>("TUTORIAL_BLOCKS", ref currentBlocks);

            StartCoroutine(WaitUIManagerToUpdateSkip());

            if (Tutorial.SKIPPED) m_tutorialAlreadySkipped = true;

            yield return null;
        }
        /// <summary>
        /// Polls every frame until both UIManager and its options window exist, then refreshes the
        /// skip-tutorial text to match the loaded flag.
        /// </summary>
        IEnumerator WaitUIManagerToUpdateSkip()
        {
            while (UIManager.Instance?.OptionsUI == null)
                yield return null;

            UIManager.Instance.OptionsUI.UpdateSkipTutorialUIText();
            yield return null;
        }
        #endregion
    }
}
