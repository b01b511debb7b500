/*
 * Coordinates the hub board and two alternating route boards as a Unity singleton. It subscribes
 * to capture, evolution, mission, trainer-battle, knockout and exploration events and turns each
 * into a camera focus sequence: game time is paused and in-game input disabled, and both come back
 * when the camera unfocuses. Many of these sequences are pushed onto QueueManager and close
 * themselves with RemoveCurrentQueueAction. Board switches go through ChangeBoard, which sets up
 * the target board and moves the camera, then FinishChangeBoard, which populates the route and
 * brings carried cards across. Board.Current, the board trackers and the lists of temporarily
 * hidden cards and packs are shared by these paths, and Save/Load persist the board, day time,
 * explored routes and hidden cards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Interfaces;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solbevio.Core
{
    /// <summary>
    /// Holds serialized references to the hub and two route boards; at runtime only one route board
    /// is in use at a time, and the other is reused for the next route entered.
    /// </summary>
    public class BoardManager : Singleton<BoardManager>, ISaveAndLoad
    {
        #region Serialized Fields

        [Header("References")] 
        [SerializeField] private GameInitializer m_gameInitializer;
        /// <summary>
        /// The hub board; it is the default Board.Current set in OnAwake and the board ChangeBoard
        /// restores when m_nextRoute is null.
        /// </summary>
        [SerializeField] private Board m_hubBoard;
        /// <summary>
        /// Route boards A and B alternate: each fresh route entry picks whichever of the two was
        /// not used last, as chosen in ChangeBoard.
        /// </summary>
        [SerializeField] private Board m_routeBoardA;
        [SerializeField] private Board m_routeBoardB;
        [SerializeField] private TrainerBattleAnimator m_trainerBattleAnimator;
        [SerializeField] private InspectCardUI m_inspectCardUI;
        [SerializeField] private PauseUI m_pauseUI;
        /// <summary>
        /// Seconds waited before a completed mission is focused, and also the delay handed to
        /// MissionManager when rewarding is re-enabled after a capture focus.
        /// </summary>
        [SerializeField] private float m_missionCompleteDelay = .4f;
        [SerializeField] private EventReference m_timeInputsSound;
        /// <summary>
        /// Fallback route used by Load when the saved board reference does not resolve to a
        /// RouteDataConfig.
        /// </summary>
        [SerializeField] private RouteDataConfig m_hubRoute;
        
        #endregion
        
        #region Public Fields

        /// <summary>
        /// Invoked at the end of InitializeInputs, after the input listeners are added and in-game
        /// inputs are enabled.
        /// </summary>
        public Action OnInitializeInputs;
        /// <summary>
        /// Raised by ChangeBoard before the camera moves; the argument is the target route, or null
        /// when going back to the hub.
        /// </summary>
        public Action<RouteDataConfig> OnChangeBoard;
        /// <summary>
        /// Raised from the camera callback right after FinishChangeBoard, with the routeDataConfig
        /// of the board that is now current.
        /// </summary>
        public Action<RouteDataConfig> OnChangeBoardEnd;
        /// <summary>
        /// Raised at the start of FinishChangeBoard, before the route is populated; a null argument
        /// means the hub.
        /// </summary>
        public Action<RouteDataConfig> OnFinishChangeBoard;

        public GameInitializer        GameInitializer => m_gameInitializer;
        /// <summary>
        /// True while completed missions are still waiting in m_completedMissionsQueue for their
        /// sequence to be shown.
        /// </summary>
        public bool                   HasMissionOnQueue => m_completedMissionsQueue.Count > 0;

        /// <summary>
        /// Invoked from MissionCompleteSequence right after the camera is asked to focus on the
        /// mission, before the mission's own animation is triggered.
        /// </summary>
        public Action OnShowingMissionCompleteFinished;

        #endregion
        
        #region Private Fields
        
        /// <summary>
        /// Missions waiting for their complete sequence; FocusOnMissionComplete refuses a mission
        /// already in it, and ProcessMissionQueue drains it one mission at a time.
        /// </summary>
        private Queue<Mission> m_completedMissionsQueue = new Queue<Mission>();
        /// <summary>
        /// Routes whose first-exploration packs have been spawned; PrepareRoute adds to it,
        /// FinishChangeBoard uses it to tell a first visit, and it is saved and loaded as a whole.
        /// </summary>
        private List<RouteDataConfig> m_exploredRoutes = new List<RouteDataConfig>();
        /// <summary>
        /// Target of the pending board change; null stands for the hub, and ChangeBoard reads it to
        /// choose between the route and hub branches.
        /// </summary>
        private RouteDataConfig m_nextRoute;
        /// <summary>
        /// The route board picked by the last ChangeBoard into a route; it stays set after
        /// returning to the hub, which is what makes the next route use the other board.
        /// </summary>
        private Board m_routeBoardInUse;
        /// <summary>
        /// Both trackers are recreated in Initialize; every switch marks one of them as current and
        /// the other as secondary.
        /// </summary>
        private BoardTracker m_hubTracker;
        private BoardTracker m_routeTracker;
        /// <summary>
        /// Cards and packs hidden during a battle by TemporarilyDeactivateCards; ReactivateCards
        /// shows them again and empties both lists, and Save writes them out so they survive a
        /// reload.
        /// </summary>
        private List<Pack> m_temporarilyVanishedPacks = new List<Pack>();
        private List<Card> m_temporarilyVanishedCards = new List<Card>();
        /// <summary>
        /// Cached yield instructions: 0.3 s before StartBattle prepares the focus and 0.35 s before
        /// CallBattleUI shows the gym battle UI.
        /// </summary>
        private WaitForSeconds m_waitToStart = new WaitForSeconds(.3f);
        private WaitForSeconds m_waitToCallBattleUI = new WaitForSeconds(.35f);
        /// <summary>
        /// Set by Load when the save holds CURRENT_BOARD, which makes InitializeGame skip the
        /// fresh-game setup.
        /// </summary>
        private bool m_loaded;
        /// <summary>
        /// False while a route board is current; EndFocusOnCaptureRoutine passes its inverse to
        /// MissionManager.EnableRewarding.
        /// </summary>
        private bool m_isInHub = true;
        /// <summary>
        /// True while ProcessMissionQueue runs, so FocusOnMissionComplete only enqueues instead of
        /// queuing another processing pass.
        /// </summary>
        private bool m_isProcessingMissionQueue;
        /// <summary>
        /// Set when a mission's sequence starts and cleared by HandleFinishedGivingRewards;
        /// ProcessMissionQueue waits on it before taking the next mission.
        /// </summary>
        private bool m_isMissionAnimationPlaying;
        private Vector3 l_playerInitialPosition;
        private Vector3 l_opponentInitialPosition;
        private Vector3 l_arenaCenter;
        /// <summary>
        /// GameTime.TimeScale captured at battle start and on trainer defeat; UnfocusBattle
        /// restores it, or pauses again when it was zero or less.
        /// </summary>
        private float m_preBattleTimeScale;
        /// <summary>
        /// Coroutine of CallBattleUI for a gym leader; StartBattle yields on it so the battle UI
        /// has finished before the battle unfocuses.
        /// </summary>
        private Coroutine l_tempGymAnimRoutine;
        /// <summary>
        /// Config of a gym leader whose defeat is being finished; while it is non-null,
        /// TrainerDefeated routes other defeats through WaitToUnfocusGymLeaderAfter.
        /// </summary>
        private CardDataConfig l_tempGynLeaderConfig;
        /// <summary>
        /// Duration of the knocked-out time slowdown; the camera move in
        /// FocusOnPlayerKnockedOutCard takes this minus 0.25 s.
        /// </summary>
        [SerializeField] private float m_knockedOutSlowdownTime;
        [SerializeField] private AnimationCurve m_knockedOutSlowdownCurve;
        [SerializeField] private AnimationCurve m_knockoutCameraCurve;
        [SerializeField] private ScreenShakeProfile m_knockoutScreenShakeProfile;
        /// <summary>
        /// l_toPos, l_animCard and l_jumpAnimation hold the target, the fake card and the tween of
        /// the compass jump in AnimateSolbevioCardToCompass.
        /// </summary>
        private Vector3 l_toPos;
        private Card l_animCard;
        private CardJumpAnimation l_jumpAnimation;
        /// <summary>
        /// Mission whose sequence ProcessMissionQueue is showing; reset to null at the start of
        /// each processing pass.
        /// </summary>
        private Mission currentMission;
        private Vector3 l_missionPos;
        /// <summary>
        /// Callback handed to CameraBehaviour.Unfocus: the caller's action followed by unblocking
        /// card hover and re-enabling in-game inputs.
        /// </summary>
        private Action OnEndUnfocus;
        /// <summary>
        /// Audio picked by ChangeBoard for the target board: from the route's walls theme, or the
        /// hub IDs when m_nextRoute is null.
        /// </summary>
        private AmbienceID l_ambienceID;
        private MusicID l_musicID;
        /// <summary>
        /// Working values for PrepareRoute, BringHousedSolbevioToHub, SaveTemporarilyVanish and
        /// Load, kept as fields; each of those methods assigns them before reading them.
        /// </summary>
        private Vector3 l_position;
        private CardDataConfig l_possibleRift;
        private float marginX;
        private float marginY;
        private ExplorationPointBehaviour l_point;
        private List<TeamMemberHouse> l_houses;
        private List<(ICard, GameObject)> l_backpackedCardsGOs;
        private int l_vanishCardsCount;
        private int l_vanishedPack;
        private SaveReference l_reference;
        private RouteDataConfig l_route;
        private int l_currentDay;
        private float l_elapsedSecondsInDay;
        private string l_board;
        #endregion

        #region Unity Events

        /// <summary>
        /// Publishes the three boards through Board's static fields and keeps an existing
        /// Board.Current, defaulting it to the hub only when it is unset.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            // Static flags persist across scene loads, so the tent flag is reset on every awake.
            IsTentCreated.TENT_CREATED = false;
            if (Board.Current == null)
            {
                Board.Current = m_hubBoard;
            }
            
            Board.Hub = m_hubBoard;
            Board.RouteA = m_routeBoardA;
            Board.RouteB = m_routeBoardB;

            CardCreator.Instance.CreateCardsParents(m_hubBoard.transform.position, m_routeBoardA.transform.position, m_routeBoardB.transform.position);
        }

        protected override IEnumerator Start()
        {
            // Waits for the base singleton's Start to finish before choosing between fresh and
            // loaded initialization.
            yield return base.Start();
            InitializeGame();
        }
        
        #endregion
        
        #region Private Methods
        
        private void InitializeGame()
        {
            // A loaded save has already run Initialize from Load, so start only marks a Solbevio
            // as selected.
            if (!m_loaded)
            {
                // A fresh game always begins in the hub, whatever Board.Current held after
                // OnAwake.
                m_gameInitializer.Initialize();
                Board.Current = m_hubBoard;
                Initialize(ExplorationManager.Instance.HubRoute);
            }
            else
            {
                IsSolbevioSelected.SELECTED = true;
            }
        }

        /// <summary>
        /// Sets up Board.Current for p_config and builds new trackers, then branches. The hub route
        /// marks the hub tracker current and plays hub ambience. Any other route, which only
        /// arrives here from Load, goes through ChangeBoard with p_loaded true, so Board.Current is
        /// reused as the route board instead of picking A or B. Music, camera limits, event
        /// listeners and inputs are then set up the same way for either branch.
        /// </summary>
        private void Initialize(RouteDataConfig p_config)
        {
            Board.Current.Setup(p_config, ExplorationMapManager.Instance.GetPointRarityChances(p_config), p_config == ExplorationManager.Instance.HubRoute);
            
            // The trackers are created only here, so ChangeBoard and FinishChangeBoard need
            // Initialize to have run first.
            m_hubTracker = new BoardTracker();
            m_routeTracker = new BoardTracker();

            if (p_config == ExplorationManager.Instance.HubRoute)
            {
                AudioManager.Instance.PlayAmbience(AmbienceID.HUB);
                m_isInHub = true;
                m_hubTracker.DefineAsCurrentBoard();
            }
            else
            {
                m_nextRoute = p_config;
                ChangeBoard(true);
                UIManager.Instance.SetExploreUIState(true);
            }
            
            // Music depends on the route's walls theme and on whether ExplorationManager reports
            // the route as corrupted.
            AudioManager.Instance?.PlayMusic(EnvironmentInfo.GetEnvironmentMusic(p_config.wallsTheme, ExplorationManager.Instance.IsRouteCorrupted(p_config)));

            // This runs after the ChangeBoard branch, so the limits taken from Board.Current are
            // the ones left in place.
            CameraBehaviour.Instance.StageLimits = Board.Current.Limits;
            CameraBehaviour.Instance.CalcultateMaxOrthoSize();

            AddEventListeners();
            InitializeInputs();
        }

        protected override void OnDestroy()
        {
            RemoveEventListener();
        }

        /// <summary>
        /// Connects the handlers below to static task and trainer events and to instance events on
        /// the other singletons; each handler starts or ends one of the focus sequences.
        /// </summary>
        private void AddEventListeners()
        {
            CaptureTask.onStartCompleteCapture             += OnStartCapture;
            CaptureTask.onCompleteCapture                  += FocusOnCapture;
            CardCreator.Instance.onEvolveSolbevio          += FocusOnEvolution;
            CardCreator.Instance.onOutOfCardsEvent         += OutOfCardsEvent;
            MissionManager.Instance.onCompleteMission      += FocusOnMissionComplete;
            CardCreator.Instance.onRevealBlueprint         += RevealBlueprintEventListener;
            CardCreator.Instance.OnLoadTemporarilyDeactivateCards   += TemporarilyDeactivateCards;
            // Every card that ends its jump animation is checked in VerifyFriendlySolbevio for a
            // player-owned fighter.
            CardCreator.Instance.OnCardEndedJumpAnim += VerifyFriendlySolbevio;
            CardCreator.Instance.OnStackaCreated += HandleStackaCreated;
            
            ExplorationManager.Instance.onStartExplore     += StartExploreEventListener;
            ExplorationManager.Instance.onReturnToHub      += ReturnToHubEventListener;
            
            UIManager.Instance.OnInspectCardBegin      += FocusOnInspectedCard;
            UIManager.Instance.OnInspectUnfocus        += UnfocusInspectedCard;
            UIManager.Instance.onEndCaptureSequence    += EndFocusOnCapture;
            UIManager.Instance.onEndEvolutionSequence  += EndFocusOnEvolution;
            UIManager.Instance.OnKnockoutUIFinished    += HandleKnockoutFinished;
            // Three UI events share NotifyToEnterToQueue, which puts the given action on
            // QueueManager.
            UIManager.Instance.OnNotifyToEnterToQueueEvolution += NotifyToEnterToQueue;
            UIManager.Instance.OnNotifyToEnterToQueueKnockedOut  += NotifyToEnterToQueue;
            UIManager.Instance.OnNotifyToEnterToQueueInspect  += NotifyToEnterToQueue;
            UIManager.Instance.OnInspectCardFinished += HandleInspectFinished;
            
            TeamManager.Instance.onWipedOut              += ReactivateCards;
            TeamManager.Instance.OnPlayerKnockedOut      += HandlePlayerKnockedOut;
            Trainer.onWillStartCombat                    += StartTrainerCombatEventListener;
            Trainer.onTrainerDefeated                    += TrainerDefeated;
            GameTime.Instance.onPreEndDay                += PreEndDayEventListener;
        }

        /// <summary>
        /// Defers the Stacka reveal into QueueManager; StackaCreated ends by removing the current
        /// queue action.
        /// </summary>
        private void HandleStackaCreated(Card p_trainerCard, Card p_stackaCard)
        {
            QueueManager.Instance.AddToQueue(() =>
            {
                StartCoroutine(StackaCreated(p_trainerCard, p_stackaCard));
            });
        }

        private void VerifyFriendlySolbevio(Card p_card, bool p_fromPack)
        {
            // Friendly-Solbevio focus is skipped while loading and before a Solbevio has been
            // selected, so cards restored from a save trigger nothing.
            if (!IsSaveLoading.IS_GAME_LOADED || !IsSolbevioSelected.SELECTED)
            {
                return;
            }
            
            // Only cards whose fighter belongs to the player start the focus; the queued call
            // passes false for p_releasePack.
            if (p_card.Fighter != null && p_card.Fighter.OwnedByPlayer)
            {
                QueueManager.Instance.AddToQueue(() =>
                {
                    OnStartFriendlySolbevio(p_card, false);
                });
            }
        }

        /// <summary>
        /// Waits one frame and then for any camera transition, hides the UI and focuses on the
        /// Stacka card. The trainer battle UI appears after 1 s and stays for 4.5 s, so the queue
        /// is held for two waits totalling 5.5 s of WaitForSeconds time. The UI is then restored
        /// and the camera unfocused, and the queue action is removed only when that unfocus
        /// completes.
        /// </summary>
        private IEnumerator StackaCreated(Card p_trainerCard, Card p_stackaCard)
        {
            yield return null;
            
            while (MainCamera.TRANSITION_ANIMATING)
            {
                yield return null;
            }
            
            UIManager.Instance.Hide();
            
            // Passes false to GameTime.Pause and skips the time UI refresh.
            PrepareForFocus(false, false);
            CameraBehaviour.Instance.FocusOn(p_stackaCard.transform);
            yield return new WaitForSeconds(1);
            UIManager.Instance.TrainerBattleUI.Show(p_trainerCard.CardBehavior.Config, p_stackaCard.CardBehavior.Config);
            yield return new WaitForSeconds(4.5f);
            UIManager.Instance.Show();
            
            Unfocus(() =>
            {
                QueueManager.Instance.RemoveCurrentQueueAction();
            });
        }

        /// <summary>
        /// UIManager may already be destroyed when this runs from OnDestroy, so its unsubscription
        /// is null-guarded. The static CaptureTask and Trainer events are removed here because
        /// static events keep references to their handlers past this object's lifetime.
        /// </summary>
        private void RemoveEventListener()
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.ExploreUI.onExploreWithGamepad -= HandleTryToExploreInput;    
            }
            
            CaptureTask.onStartCompleteCapture -= OnStartCapture;
            CaptureTask.onCompleteCapture      -= FocusOnCapture;
            Trainer.onWillStartCombat          -= StartTrainerCombatEventListener;
            Trainer.onTrainerDefeated          -= TrainerDefeated;
        }

        /// <summary>
        /// Forwards TeamManager's knockout event to the knockout focus sequence.
        /// </summary>
        private void HandlePlayerKnockedOut(Transform p_target)
        {
            FocusOnPlayerKnockedOutCard(p_target);
        }

        /// <summary>
        /// Subscribes the gamepad explore button and the InputManager command events, then enables
        /// in-game inputs and raises OnInitializeInputs. When a forced return to the hub is
        /// pending, keyboard commands are turned back off afterwards.
        /// </summary>
        private void InitializeInputs()
        {
            UIManager.Instance.ExploreUI.onExploreWithGamepad += HandleTryToExploreInput;
            
            InputManager.ON_TIME_ACCELERATED.AddListener(HandleTimeAcceleratedInput);
            InputManager.ON_TIME_PAUSED.AddListener(HandlePauseInput);
            InputManager.ON_RECIPES_WINDOW_TOGGLED.AddListener(HandleRecipesWindowInput);
            InputManager.RETURN_FROM_UI_GAMEPAD.AddListener(HandleReturnFromUIGamepadInput);
            InputManager.ON_STORES_WINDOW_TOGGLED.AddListener(HandleStoresWindowInput);
            InputManager.ON_SYSTEM_MENU_TOGGLED.AddListener(HandleMenuInput);
            
            InputManager.EnableInGameInputs();
            
            OnInitializeInputs?.Invoke();
            
            if (IsPauseEnabled.FORCE_RETURN_TO_HUB)
            {
                InputManager.DisableKeyboardCommands();
            }
        }
        
        /// <summary>
        /// The compass is ignored while XP or evolution, any animation, a tutorial, the queue, a
        /// capture animation or a menu is active; otherwise it is clicked on ExploreUI.
        /// </summary>
        public void HandleTryToExploreInput()
        {
            if (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING || IsAnimating.IS_ANIMATING
                                                                    || Tutorial.DISPLAYING || QueueGlobal.IsQueueRunning ||
                                                                    IsAnimating.IS_ANIMATING_CAPTURE
                                                                    || IsMenuOpen.MENU_OPEN)
            {
                return;
            }

            UIManager.Instance.ExploreUI.ClickCompass();
        }

        /// <summary>
        /// Menu toggle priority is as follows. Nothing happens during a dialog. An open card
        /// inspection is closed first, an open pause menu is hidden next, and otherwise the in-game
        /// menu is shown. One press does only one of these.
        /// </summary>
        private void HandleMenuInput()
        {
            if (IsInDialog.IN_DIALOG)
            {
                return;
            }

            if (UIManager.Instance.InspectCardUI.IsActive)
            {
                UIManager.Instance.InspectCardUI.FinishCardInspect(false);
            }
            else if (UIManager.Instance.PauseUI.IsActive)
            {
                UIManager.Instance.HideOnGameMenu();
            }
            else
            {
                UIManager.Instance.ShowOnGameMenu();
            }
        }

        private void HandleTimeAcceleratedInput()
        {
            // Blocked while the inspect or pause UI is open; the sound plays only when GameTime
            // reports that the speed toggle took effect.
            if (!m_inspectCardUI.IsActive && !m_pauseUI.IsActive)
            {
                if (GameTime.Instance.ToggleTimeAccelerateSpeed())
                {
                    AudioManager.Instance.Play(m_timeInputsSound, UIManager.Instance.ActionButtonsUI.SoundPos);
                }
            }
        }

        private void HandlePauseInput()
        {
            // Unlike the other toggles, this is also blocked while either UI is still animating.
            if (!m_inspectCardUI.IsActive && !m_inspectCardUI.Animating && !m_pauseUI.IsActive && !m_pauseUI.Animating)
            {
                if (GameTime.Instance.ToggleTimePauseSpeed())
                {
                    AudioManager.Instance.Play(m_timeInputsSound, UIManager.Instance.ActionButtonsUI.SoundPos);
                }
            }
        }

        private void HandleRecipesWindowInput()
        {
            if (!m_inspectCardUI.IsActive && !m_pauseUI.IsActive)
            {
                UIManager.Instance.ToggleRecipesWindow();
            }
        }
        
        private void HandleStoresWindowInput()
        {
            // The stores window is unavailable during exploration; FinishChangeBoard also disables
            // the StoresToggle command on route boards.
            if (!m_inspectCardUI.IsActive && !m_pauseUI.IsActive && !IsExploring.EXPLORING)
            {
                UIManager.Instance.ToggleStoresWindow();
            }
        }

        private void HandleReturnFromUIGamepadInput()
        {
            if (!m_inspectCardUI.IsActive && !m_pauseUI.IsActive)
            {
                UIManager.Instance.ToggleWindowReturnFromUIGamepad();
            }
        }
        
        /// <summary>
        /// A random mission is created just before each day ends.
        /// </summary>
        private void PreEndDayEventListener()
        {
            MissionManager.Instance.CreateRandomMission();
        }
        
        /// <summary>
        /// p_firstRoute separates leaving the hub from moving between routes; only the latter runs
        /// CompleteRoute first. ChangeBoard gets p_loaded false, so a fresh route board is picked.
        /// </summary>
        private void StartExploreEventListener(RouteDataConfig p_selectedPoint, bool p_firstRoute, bool p_returningFromSoot, bool p_enteringSootRift, List<Card> p_cardsToBring = null)
        {
            m_nextRoute = p_selectedPoint;

            if (!p_firstRoute)
            {
                CompleteRoute();
            }
            
            ChangeBoard(false, p_returningFromSoot, p_enteringSootRift, p_cardsToBring);
        }

        private void ReturnToHubEventListener()
        {
            ReturnToHub();
        }

        /// <summary>
        /// Maps Board.Current to a BoardName; any board other than route A or B, including a null
        /// one, reports HUB.
        /// </summary>
        public BoardName GetCurrentBoardCode()
        {
            if (Board.Current == m_routeBoardA)
            {
                return BoardName.A;
            }

            if (Board.Current == m_routeBoardB)
            {
                return BoardName.B;
            }

            return BoardName.HUB;
        }
        
        /// <summary>
        /// StartExploreEventListener runs this before ChangeBoard when moving between routes. It
        /// ends running team combats, turns off keyboard commands and refreshes the time UI.
        /// </summary>
        public void CompleteRoute()
        {
            TeamManager.Instance.EndCombats();
            
            InputManager.DisableKeyboardCommands();
            
            UIManager.Instance.TimeUI.Refresh(false);
        }

        /// <summary>
        /// A revealed blueprint adds its recipe to GameDataManager.
        /// </summary>
        private void RevealBlueprintEventListener(BlueprintCardDataConfig p_blueprintCardDataConfig)
        {
            GameDataManager.Instance.AddNewRecipe(p_blueprintCardDataConfig.recipeRevealed);
        }

        /// <summary>
        /// The battle start is queued; its sequence removes the queue action once UnfocusBattle's
        /// camera callback runs.
        /// </summary>
        private void StartTrainerCombatEventListener(Trainer p_playerTrainer, Trainer p_opponentTrainer)
        {
            QueueManager.Instance.AddToQueue(() =>
            {
                AnimateStartTrainerBattle(p_playerTrainer, p_opponentTrainer);
            });
        }

        private void AnimateStartTrainerBattle(Trainer p_playerTrainer, Trainer p_opponentTrainer)
        {
            // Recorded so UnfocusBattle can restore the same speed; both trainer cards are then
            // fixed in place and locked from inspection for the whole battle.
            m_preBattleTimeScale = GameTime.TimeScale;
            
            l_playerInitialPosition = p_playerTrainer.Card.transform.position;
            l_opponentInitialPosition = p_opponentTrainer.Card.transform.position;
            l_arenaCenter = l_playerInitialPosition + (l_opponentInitialPosition - l_playerInitialPosition);
            
            p_playerTrainer.Card.PhysicalCollision.SetDisplaceable(false);
            p_playerTrainer.Card.InspectLocked = true;
            p_opponentTrainer.Card.PhysicalCollision.SetDisplaceable(false);
            p_opponentTrainer.Card.InspectLocked = true;

            // With an eligible start dialog, the camera focuses on the opponent and the tutorial
            // step plays. StartBattle then begins from the step's end callback with p_focus false,
            // so the camera stays on the opponent instead of moving to the arena.
            if (p_opponentTrainer.TrainerTeamConfig.dialogOnStart != null && 
                TutorialManager.Instance.IsStepEligible(p_opponentTrainer.TrainerTeamConfig.dialogOnStart))
            {
                CameraBehaviour.Instance.FocusOn(p_opponentTrainer.Card.transform, true, Vector3.zero, () =>
                {
                    TutorialManager.Instance.TriggerStep(p_opponentTrainer.TrainerTeamConfig.dialogOnStart, () =>
                    {
                        StartCoroutine(StartBattle(p_playerTrainer, p_opponentTrainer, false, () =>
                        {
                            QueueManager.Instance.RemoveCurrentQueueAction();
                        }));
                    }, int.MinValue, false);
                });
            }
            else
            {
                StartCoroutine(StartBattle(p_playerTrainer, p_opponentTrainer, true, () =>
                {
                    QueueManager.Instance.RemoveCurrentQueueAction();
                }));
            }
            
            // These lines run right after the branch, before StartBattle has passed its first 0.3
            // s wait, so input, UI and time are already off during the dialog or the wait.
            InputManager.DisableInGameInputs();
            
            UIManager.Instance.Hide();
            
            GameTime.Pause();

            // Other cards and packs are hidden only when the opponent's first team entry is not a
            // battle card config; TrainerDefeated reactivates them under the matching condition.
            if (p_opponentTrainer.TrainerTeamConfig != null)
            {
                if (p_opponentTrainer.TrainerTeamConfig.team[0] != null && !(p_opponentTrainer.TrainerTeamConfig.team[0].m_cardDataConfig is BattleCardDataConfig))
                {
                    TemporarilyDeactivateCards();
                }
            }
        }

        /// <summary>
        /// Restores the time speed recorded before the battle; a recorded value of 0 or less
        /// re-pauses instead. It then refreshes the time UI, shows the UI and asks the camera to
        /// unfocus, and the chain runs p_onEnd first, then unblocks card hover and enables inputs
        /// with p_key.
        /// </summary>
        private void UnfocusBattle(Action p_onEnd = null, string p_key = null)
        {
            if (m_preBattleTimeScale <= 0)
            {
                GameTime.Pause(true);
            }
            else
            {
                GameTime.SetTimeSpeed(m_preBattleTimeScale);
            }
            
            UIManager.Instance.TimeUI.Refresh(false);
            
            UIManager.Instance.Show();

            // Assigning first and then adding builds a fresh chain on each call; when p_onEnd is
            // null the chain is just the cleanup step, since combining a null delegate yields the
            // other one.
            OnEndUnfocus = p_onEnd;
            OnEndUnfocus += () =>
            {
                CardHover.BLOCKED = false;
                EnableInGameInputs(p_key);
            };
            
            CameraBehaviour.Instance.Unfocus(OnEndUnfocus);
        }

        /// <summary>
        /// Waits 0.3 s, prepares the focus and, when p_focus is set, moves the camera to
        /// l_arenaCenter. TrainerBattleAnimator reports through its callback, so the coroutine
        /// polls l_finished each frame until it fires. For a gym leader the callback also starts
        /// CallBattleUI, which is awaited. Inspection is then unlocked and the battle unfocused
        /// with p_onEnd.
        /// </summary>
        private IEnumerator StartBattle(Trainer p_playerTrainer, Trainer p_opponentTrainer, bool p_focus, Action p_onEnd)
        {
            bool l_finished = false;
            bool l_gymBattle = false;
            
            yield return m_waitToStart;

            PrepareForFocus(false, false);
            if (p_focus)
            {
                CameraBehaviour.Instance.FocusOn(l_arenaCenter);
            }

            m_trainerBattleAnimator.StartBattle(p_playerTrainer, p_opponentTrainer, () =>
            {
                TutorialManager.Instance.OnStartTrainerBattle(p_opponentTrainer.Card);
                
                // Gym-tagged opponents switch to gym battle music; a gym leader also changes the
                // music state and gets the trainer battle UI through CallBattleUI.
                if (p_opponentTrainer.Card.CardBehavior.Tag.HasFlag(CardTag.Gym))
                {
                    AudioManager.Instance.PlayMusic(MusicID.GYM_BATTLE);
                }
                
                if (p_opponentTrainer.IsGymLeader)
                {
                    AudioManager.Instance.ChangeState(MusicID.GYM_BATTLE, 1);
                    l_tempGymAnimRoutine = StartCoroutine(CallBattleUI(p_opponentTrainer.Card));
                    l_gymBattle = true;
                    
                    // Unfocus(null) passes no callback, so nothing is re-enabled here;
                    // PrepareForFocus runs again to keep hover blocked, inputs off and time paused
                    // while CallBattleUI waits.
                    CameraBehaviour.Instance.Unfocus(null);
                    PrepareForFocus(false, false);
                }
                
                l_finished = true;
            });

            while (!l_finished)
            {
                yield return null;
            }

            // Yielding a Coroutine waits until CallBattleUI has finished, including its 4.5 s
            // display.
            if (l_gymBattle)
            {
                yield return l_tempGymAnimRoutine;
            }
            
            p_playerTrainer.Card.InspectLocked = false;
            p_opponentTrainer.Card.InspectLocked = false;

            UnfocusBattle(p_onEnd);
        }

        /// <summary>
        /// Waits 0.35 s plus one frame and any open dialog, then shows the player's trainer card
        /// against p_opponent for 4.5 s before asking UIManager to check whether every UI is
        /// closed.
        /// </summary>
        private IEnumerator CallBattleUI(Card p_opponent)
        {
            yield return m_waitToCallBattleUI;
            yield return null;

            while (IsInDialog.IN_DIALOG)
            {
                yield return null;
            }
            
            UIManager.Instance.TrainerBattleUI.Show(CardCreator.Instance.TrainerCard.CardBehavior.Config, p_opponent.CardBehavior.Config);
            yield return new WaitForSeconds(4.5f);
            UIManager.Instance?.CheckIfEveryUIClosed();
        }

        /// <summary>
        /// Reverses TemporarilyDeactivateCards: each hidden card and pack is activated and plays
        /// its appear animation. A card's paused task is resumed by a coroutine once the task
        /// object is active. Both lists are emptied afterwards, so a second call does nothing.
        /// </summary>
        private void ReactivateCards()
        {
            for (int i = 0; i < m_temporarilyVanishedCards.Count; i++)
            {
                m_temporarilyVanishedCards[i].gameObject.SetActive(true);
                m_temporarilyVanishedCards[i].PlayAppearAnimation(false);
                
                if (m_temporarilyVanishedCards[i].Stackable.CardTask != null)
                {
                    StartCoroutine(WaitCardActivationToResumeTask(m_temporarilyVanishedCards[i].Stackable.CardTask));
                }
            }
            
            for (int i = 0; i < m_temporarilyVanishedPacks.Count; i++)
            {
                m_temporarilyVanishedPacks[i].gameObject.SetActive(true);
                m_temporarilyVanishedPacks[i].PlayAppearAnimation(false);
            }

            m_temporarilyVanishedCards.Clear();
            m_temporarilyVanishedPacks.Clear();
        }
        
        /// <summary>
        /// Waits frame by frame until the task's GameObject is active in the hierarchy, itself and
        /// all parents, before forcing it to resume; a null task ends at once.
        /// </summary>
        private IEnumerator WaitCardActivationToResumeTask(CardTask p_task)
        {
            if (p_task == null)
            {
                yield break;
            }

            while (!p_task.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            
            p_task.ForceResume();
            
            yield return null;
        }
        
        /// <summary>
        /// Same wait for capture tasks, used by PrepareRoute when returning from a soot rift.
        /// </summary>
        private IEnumerator WaitCardActivationToResumeTask(CaptureTask p_task)
        {
            if (p_task == null)
            {
                yield break;
            }

            while (!p_task.gameObject.activeInHierarchy)
            {
                yield return null;
            }
            
            p_task.ForceResume();
            
            yield return null;
        }
        
        /// <summary>
        /// Clears both lists and replaces them with the given ones. When an argument is null,
        /// CardsInBoardManager supplies the battle cards or board packs instead. The given lists
        /// are stored by reference, not copied. Each card's task is paused before its object is
        /// deactivated; packs are only deactivated.
        /// </summary>
        private void TemporarilyDeactivateCards(List<Card> p_cardsToDeactivate = null, List<Pack> p_packsToDeactivate = null)
        {
            m_temporarilyVanishedCards.Clear();
            m_temporarilyVanishedPacks.Clear();
            
            m_temporarilyVanishedCards = p_cardsToDeactivate == null ? CardsInBoardManager.Instance.GetCardsToDeactivateInBattle() : p_cardsToDeactivate;
            for (int i = 0; i < m_temporarilyVanishedCards.Count; i++)
            {
                if (m_temporarilyVanishedCards[i].Stackable.CardTask != null)
                {
                    m_temporarilyVanishedCards[i].Stackable.CardTask.Pause();
                }
                
                m_temporarilyVanishedCards[i].gameObject.SetActive(false);
            }
            
            m_temporarilyVanishedPacks = p_packsToDeactivate == null ? CardsInBoardManager.Instance.GetPacksInBoard() : p_packsToDeactivate;
            for (int i = 0; i < m_temporarilyVanishedPacks.Count; i++)
            {
                m_temporarilyVanishedPacks[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Records the time scale for UnfocusBattle, fixes the defeated card in place and restores
        /// hidden cards when the trainer is an ally or fought without battle cards. Gym leaders get
        /// a focused defeat with an optional dialog, then WaitToUnfocusGymLeader. Other trainers
        /// with battle-card teams get the camera and a pause. Their defeat then runs through
        /// TrainerBattleAnimator, or through WaitToUnfocusGymLeaderAfter while a gym leader config
        /// is still held.
        /// </summary>
        private void TrainerDefeated(Trainer p_trainer)
        {
            m_preBattleTimeScale = GameTime.TimeScale;
            p_trainer.Card.PhysicalCollision.SetDisplaceable(false);

            if (p_trainer.IsAlly || p_trainer.TrainerTeamConfig.team[0].m_cardDataConfig is not BattleCardDataConfig)
            {
                ReactivateCards();                
            }
            
            // Gym leader path: UI, time and inputs go off before focusing; the dialog, when
            // eligible, runs after the camera arrives and before the unfocus coroutine starts.
            if (p_trainer.TrainerTeamConfig.isGymLeader)
            {
                UIManager.Instance.Hide();
                GameTime.Pause(true);
                InputManager.DisableInGameInputs();
                
                CameraBehaviour.Instance.FocusOn(p_trainer.Card.transform, true, Vector3.zero, () =>
                {
                    if (p_trainer.TrainerTeamConfig.dialogOnDefeated != null && 
                        TutorialManager.Instance.IsStepEligible(p_trainer.TrainerTeamConfig.dialogOnDefeated))
                    {
                        TutorialManager.Instance.TriggerStep(p_trainer.TrainerTeamConfig.dialogOnDefeated, () =>
                        {
                            StartCoroutine(WaitToUnfocusGymLeader(p_trainer));
                        });
                    }
                    else
                    {
                        StartCoroutine(WaitToUnfocusGymLeader(p_trainer));
                    }
                });
            }
            else
            {
                // Only battle-card teams get the camera focus and the pause; for other teams only
                // the defeat animation below runs.
                if (p_trainer.TrainerTeamConfig.team[0].m_cardDataConfig is BattleCardDataConfig)
                {
                    if (p_trainer.TrainerTeamConfig.dialogOnDefeated != null && 
                        TutorialManager.Instance.IsStepEligible(p_trainer.TrainerTeamConfig.dialogOnDefeated))
                    {
                        TutorialManager.Instance.TriggerStep(p_trainer.TrainerTeamConfig.dialogOnDefeated, () =>
                        {
                            CameraBehaviour.Instance.FocusOn(p_trainer.transform.position);
                            UIManager.Instance.Hide();
                            GameTime.Pause(true);
                            InputManager.DisableInGameInputs();
                        });
                    }
                    else
                    {
                        CameraBehaviour.Instance.FocusOn(p_trainer.transform.position);
                        UIManager.Instance.Hide();
                        GameTime.Pause(true);
                        InputManager.DisableInGameInputs();
                    }
                }

                // l_tempGynLeaderConfig is set by the gym leader coroutines; a defeat arriving
                // then waits out the camera focus time instead of starting its own defeat
                // animation.
                if (l_tempGynLeaderConfig != null)
                {
                    StartCoroutine(WaitToUnfocusGymLeaderAfter(p_trainer, p_trainer.TrainerTeamConfig.team[0].m_cardDataConfig is BattleCardDataConfig));
                }
                else
                {
                    // UnfocusBattle is passed as the end callback only for battle-card teams,
                    // matching the pause applied above; other teams pass null.
                    m_trainerBattleAnimator.StartOpponentDefeat(p_trainer, p_trainer.TrainerTeamConfig.team[0].m_cardDataConfig is BattleCardDataConfig ? () =>
                    {
                        UnfocusBattle();
                    } : null);
                }
            }
        }
        
        /// <summary>
        /// Finishes the trainer's defeat and holds its config, then waits for CameraBehaviour's
        /// focus time. It unfocuses when the team used battle cards, calls Trainer.DefeatedEnd with
        /// the held config and clears it.
        /// </summary>
        private IEnumerator WaitToUnfocusGymLeaderAfter(Trainer p_trainer, bool p_isBattleCard)
        {
            p_trainer.FinishDefeated();
            l_tempGynLeaderConfig = p_trainer.Card.CardBehavior.Config;
            for (float l_time = 0; l_time < CameraBehaviour.Instance.GetFocusObjectTime; l_time += Time.deltaTime)
            {
                yield return null;
            }

            if (p_isBattleCard)
            {
                UnfocusBattle();
            }
            Trainer.DefeatedEnd(l_tempGynLeaderConfig);
            l_tempGynLeaderConfig = null;
        }
        
        /// <summary>
        /// Waits a frame on each side of the current camera transition, switches back to the
        /// board's environment music and waits for dialogs and tutorials to close. It then queues
        /// the gym victory UI, finishes the defeat and calls Trainer.DefeatedEnd. After the
        /// trainer's defeat coroutine ends, it unfocuses, waits the camera focus time plus 0.2 s
        /// and removes the current queue action.
        /// </summary>
        private IEnumerator WaitToUnfocusGymLeader(Trainer p_trainer)
        {
            yield return null;
            yield return CameraBehaviour.Instance.CurrentTransitionRoutine;
            yield return null;
            AudioManager.Instance.PlayMusic(EnvironmentInfo.GetEnvironmentMusic(Board.Current.routeDataConfig.wallsTheme, ExplorationManager.Instance.IsRouteCorrupted(Board.Current.routeDataConfig)));
            while (IsInDialog.IN_DIALOG || Tutorial.DISPLAYING)
            {
                yield return null;
            }

            QueueManager.Instance.AddToQueue(() =>
            {
                UIManager.Instance.ShowGymVictoryUI();
            });
            p_trainer.FinishDefeated();
            // Storing the config here makes any TrainerDefeated that arrives afterwards take the
            // WaitToUnfocusGymLeaderAfter path.
            l_tempGynLeaderConfig = p_trainer.Card.CardBehavior.Config;
            Trainer.DefeatedEnd(l_tempGynLeaderConfig);
            yield return null;
            while (p_trainer.DefeatCoroutine != null)
            {
                yield return null;
            }

            UnfocusBattle();
            for (float l_time = 0; l_time < CameraBehaviour.Instance.GetFocusObjectTime + .2f; l_time += Time.deltaTime)
            {
                yield return null;
            }
            QueueManager.Instance.RemoveCurrentQueueAction();
        }

        /// <summary>
        /// Shared entry point for UI events whose action must run through QueueManager.
        /// </summary>
        public void NotifyToEnterToQueue(Action p_action)
        {
            QueueManager.Instance.AddToQueue(p_action);
        }

        /// <summary>
        /// Pauses and blocks input, focuses the camera on the evolving card and hands p_onEnd to
        /// the evolution UI; the UI's onEndEvolutionSequence later triggers EndFocusOnEvolution.
        /// </summary>
        private void FocusOnEvolution(BattleCardDataConfig p_baseCardDataConfig, BattleCardDataConfig p_evolvedCardDataConfig, Transform p_target, Action p_onEnd, CardRarity p_cardRarity)
        {
            PrepareForFocus(false, false);
            CameraBehaviour.Instance.FocusOn(p_target);
            UIManager.Instance.ShowEvolutionUI(p_target, p_baseCardDataConfig, p_evolvedCardDataConfig, p_onEnd, p_cardRarity);
        }
        
        /// <summary>
        /// Pauses and animates the general time scale along m_knockedOutSlowdownCurve over
        /// m_knockedOutSlowdownTime. The camera moves to the card at proximity 1.75 along
        /// m_knockoutCameraCurve for 0.25 s less than the slowdown; with a 1 s slowdown the move
        /// takes 0.75 s. The knocked-out UI opens on arrival, and HandleKnockoutFinished ends the
        /// sequence.
        /// </summary>
        private void FocusOnPlayerKnockedOutCard(Transform p_target)
        {
            PrepareForFocus(false, false);
            GameTime.Pause();
            GameTime.Instance.AnimateGeneralTimeScale(m_knockedOutSlowdownCurve, m_knockedOutSlowdownTime);
            CameraBehaviour.Instance.FocusOn(p_target.position, 1.75f, () =>
            {
               UIManager.Instance.ShowKnockedOutUI(p_target);
            }, false, true, m_knockoutCameraCurve, m_knockedOutSlowdownTime - .25f);
        }

        /// <summary>
        /// Runs as a queued action. While exploring, a card that CardsInBoardManager places on the
        /// hub board is only marked captured, and the queue action is removed at once with no
        /// focus. Otherwise rewarding is disabled, the card is fixed and made unstackable, and the
        /// capture focus runs with p_captureOnly equal to the exploring flag.
        /// </summary>
        private void OnStartFriendlySolbevio(Card p_card, bool p_releasePack)
        {
            bool l_isExploring = IsExploring.EXPLORING;
            
            if (l_isExploring)
            {
                if (CardsInBoardManager.Instance.GetCardInBoard(p_card).board == m_hubBoard)
                {
                    p_card.Fighter.NotifyCaptured();
                    QueueManager.Instance.RemoveCurrentQueueAction();
                    return;
                }
            }
            
            MissionManager.Instance.EnableRewarding(false, 0, false);
            
            p_card.PhysicalCollision.SetDisplaceable(false);
            p_card.Stackable.SetCanStack(false);
            
            PrepareForFocus(false, false, p_releasePack);
            FocusOnCapture(p_card, l_isExploring);
        }

        /// <summary>
        /// Start of a capture: rewarding is turned off and the focus prepared; the camera focus
        /// itself waits for onCompleteCapture.
        /// </summary>
        private void OnStartCapture(Card p_card)
        {
            MissionManager.Instance.EnableRewarding(false, 0);
            PrepareForFocus(false, false);
        }
        
        /// <summary>
        /// Completed captures are queued and shown with p_captureOnly true.
        /// </summary>
        private void FocusOnCapture(Card p_card)
        {
            QueueManager.Instance.AddToQueue(() =>
            {
                FocusOnCapture(p_card, true);
            });
        }

        /// <summary>
        /// Resets the card's sorting, focuses the camera on it and opens the capture-complete UI
        /// before building the capture card UI.
        /// </summary>
        private void FocusOnCapture(Card p_card, bool p_captureOnly)
        {
            p_card.Graphics.SortingToDefault();
            CameraBehaviour.Instance.FocusOn(p_card.transform, false);
            UIManager.Instance.ShowCaptureCompleteUI();
            ShowCaptureUI(p_card, p_captureOnly);
        }

        /// <summary>
        /// Creates a tent at the origin when none exists and the capture is capture-only. The
        /// capture sound starts only if not already playing, with both parameters set to 1, and the
        /// temper loop stops. The capture UI's start callback begins the card's inspect mode. Its
        /// finish callback ends it, notifies the fighter, stops the sound and continues to
        /// AfterCapture.
        /// </summary>
        private void ShowCaptureUI(Card p_card, bool p_captureOnly)
        {
            if (CardCreator.Instance.Tent == null & p_captureOnly)
            {
                CardCreator.Instance.CreateTent(new Vector3());
            }

            if (!p_card.AudioPlayer.IsPlayingCapture)
            {
                p_card.AudioPlayer.Play(CardAudioID.CAPTURE_SEQUENCE);
                p_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "CaptureBarProgress", 1f);
                p_card.AudioPlayer.SetParam(CardAudioID.CAPTURE_SEQUENCE, "Captured", 1);
            }
                
            p_card.AudioPlayer.Stop(CardAudioID.TEMPER_LOOP);
            
            UIManager.Instance.CaptureCardUI.StaticHint.ShowBattleCardHint(p_card.Fighter.GetFighterData(), p_card.Fighter.OwnedByPlayer, p_card.Element);
            UIManager.Instance.CaptureCardUI.Show(p_card.transform, p_card.CardBehavior.Config, p_card.Rarity, p_captureOnly, () =>
            {
                p_card.StartCaptureInspectCard();
            }, () =>
            {
                p_card.FinishCaptureInspectCard();
                p_card.Fighter.NotifyCaptured();
                
                p_card.AudioPlayer.Stop(CardAudioID.CAPTURE_SEQUENCE);
                
                AfterCapture(p_card);
            });
        }

        /// <summary>
        /// In the hub the captured card stays where it is; on a route it is sent to the hub through
        /// AnimateSolbevioCardToCompass.
        /// </summary>
        private void AfterCapture(Card p_card)
        {
            if (Board.Current == m_hubBoard)
            {
                return;
            }
            
            StartCoroutine(AnimateSolbevioCardToCompass(p_card, p_card.CardBehavior.Config, p_card.transform.position));
        }

        /// <summary>
        /// Locks inspection and waits 0.25 s, then until Stackpedia, the camera focus lock and
        /// tutorials are all clear, before moving the real card to the hub at the tent's position.
        /// A fake, unsaved copy jumps from the capture position to the continue-exploring button
        /// with z forced to 0. When it lands it is despawned, and if the stack PC UI has a free
        /// slot, the real card goes on the stack PC 0.25 s later.
        /// </summary>
        private IEnumerator AnimateSolbevioCardToCompass(Card p_card, CardDataConfig p_cardData, Vector3 p_position)
        {
            p_card.InspectLocked = true;
            yield return new WaitForSeconds(.25f);
            while (Stackpedia.Open || CameraFocus.LOCKED || Tutorial.DISPLAYING)
            {
                yield return null;
            }
            
            CardCreator.Instance.SetCardToHub(p_card);
            p_card.transform.position = CardsInBoardManager.Instance.GetTent().transform.position;
            p_card.InspectLocked = false;

            l_toPos = UIManager.Instance.GetContinueExploringButtonWorldPosition();
            l_toPos.z = 0;
            
            l_animCard = CardCreator.Instance.CreateFake(p_cardData, true, p_position, 0);
            l_animCard.InspectLocked = true;
            l_animCard.DontSave = true;
            l_jumpAnimation = new CardJumpAnimation();
            l_jumpAnimation.AnimateJumpTween(l_animCard, p_position, l_toPos, p_animCard =>
            {
                p_animCard.Despawn();
                
                if (UIManager.Instance.StackPcUI.GetFirstAvailableSlot(p_card.CardBehavior) != null)
                {
                    l_animCard.InspectLocked = false;
                    StartCoroutine(PutSolbevioInTent(p_card));
                }
            });
        }
        
        private IEnumerator PutSolbevioInTent(Card p_card)
        {
            yield return new WaitForSeconds(.25f);
            p_card.PutOnStackPC(true);
        }
        
        private void EndFocusOnCapture()
        {
            StartCoroutine(EndFocusOnCaptureRoutine());
        }

        /// <summary>
        /// Starts the unfocus, which removes the queue action when done, and waits for the camera
        /// transition. When a tutorial step holds the previous focus, it unlocks CameraFocus and
        /// waits for the tutorial. Rewarding is re-enabled last, with m_missionCompleteDelay and
        /// the route flag, so mission rewards come after the capture view.
        /// </summary>
        private IEnumerator EndFocusOnCaptureRoutine()
        {
            Unfocus(() =>
            {
                QueueManager.Instance.RemoveCurrentQueueAction();
            });

            yield return CameraBehaviour.Instance.CurrentTransitionRoutine;
            
            if (TutorialManager.Instance.DisplayingStepThatHoldsPreviousFocus)
            {
                CameraFocus.LOCKED = false;
                while (Tutorial.DISPLAYING)
                {
                    yield return null;
                }
            }
            
            MissionManager.Instance.EnableRewarding(true, m_missionCompleteDelay, !m_isInHub);
        }

        /// <summary>
        /// Focuses on the card at proximity 5, then starts the dialog; EndOutOfCardsEvent
        /// unsubscribes itself, so it handles only this dialog's end.
        /// </summary>
        private void OutOfCardsEvent(Card p_card, DialogConfig p_config)
        {
            CameraBehaviour.Instance.FocusOn(p_card.transform, 5f, () =>
            {
                UIManager.Instance.DialogUI.OnEndDialog += EndOutOfCardsEvent;
                UIManager.Instance.DialogUI.StartDialog(p_config, p_card.Bounds);
            }, true);
        }

        private void EndOutOfCardsEvent()
        {
            UIManager.Instance.DialogUI.OnEndDialog -= EndOutOfCardsEvent;
            
            CardCreator.Instance.EndOutOfCardsEvent();
        }

        /// <summary>
        /// Unfocus resets the time speed and Resume runs immediately, before the camera finishes;
        /// the queue action is removed only when the camera does.
        /// </summary>
        private void EndFocusOnEvolution()
        {
            Unfocus(() =>
            {
                QueueManager.Instance.RemoveCurrentQueueAction();
            });
            
            GameTime.Resume();
        }

        /// <summary>
        /// Ignores a mission already waiting. Otherwise it sets the global animating flag and
        /// enqueues the mission, and, unless a processing pass is running, queues one that first
        /// closes any open inspection.
        /// </summary>
        private void FocusOnMissionComplete(Mission p_mission)
        {
            if (!m_completedMissionsQueue.Contains(p_mission))
            {
                IsAnimating.IS_ANIMATING = true;
                m_completedMissionsQueue.Enqueue(p_mission);

                if (!m_isProcessingMissionQueue)
                {
                    QueueManager.Instance.AddToQueue(() =>
                    {
                        if (UIManager.Instance.InspectCardUI.IsActive)
                        {
                            m_inspectCardUI.ForceCloseInspection();
                        }
                        
                        StartCoroutine(ProcessMissionQueue());
                    });
                }
            }
        }

        /// <summary>
        /// Drains m_completedMissionsQueue one mission at a time, and missions completed meanwhile
        /// join the same pass. A head equal to the mission just shown is dropped without replaying.
        /// Each sequence waits for the save to finish loading, runs MissionCompleteSequence, then
        /// waits until HandleFinishedGivingRewards clears m_isMissionAnimationPlaying. For a queue
        /// of [M1, M2], M1 is shown, its rewards finish, then M2. When the queue is empty, the
        /// flags are cleared and the queue action removed.
        /// </summary>
        private IEnumerator ProcessMissionQueue()
        {
            currentMission = null;
            m_isProcessingMissionQueue = true;

            while (m_completedMissionsQueue.Count > 0)
            {
                if (m_completedMissionsQueue.Peek() == currentMission)
                {
                    m_completedMissionsQueue.Dequeue();
                }
                else
                {
                    currentMission = m_completedMissionsQueue.Dequeue();
                    m_isMissionAnimationPlaying = true;
                    
                    while (!IsSaveLoading.IS_GAME_LOADED)
                    {
                        yield return null;
                    }
                    yield return StartCoroutine(MissionCompleteSequence(currentMission));
                    yield return new WaitUntil(() => !m_isMissionAnimationPlaying);
                }
            }

            IsAnimating.IS_ANIMATING = false;
            m_isProcessingMissionQueue = false;
            
            QueueManager.Instance.RemoveCurrentQueueAction();
        }

        /// <summary>
        /// Stores the mission position and disables dragging of its card. It waits three frames,
        /// then while the capture success UI shows, then m_missionCompleteDelay seconds. The focus
        /// is prepared with defaults, which refresh the time UI and pass true to GameTime.Pause.
        /// The camera focuses at proximity 1.75 and opens the mission UI on arrival. The coroutine
        /// returns right after attaching two self-removing handlers, without waiting for them.
        /// </summary>
        private IEnumerator MissionCompleteSequence(Mission p_mission)
        {
            l_missionPos = p_mission.transform.position;
            p_mission.Card.Draggable.enabled = false;
            yield return null;
            yield return null;
            yield return null;
            while(UIManager.Instance.IsInCaptureSuccessUI)
            {
                yield return null;
            }
            
            for (var i = 0f; i < m_missionCompleteDelay; i += Time.deltaTime)
            {
                yield return null;   
            }
            
            PrepareForFocus();
            
            CameraBehaviour.Instance.FocusOn(l_missionPos, 1.75f, () =>
            {
                UIManager.Instance.ShowMissionCompleteUI();
            }, false);

            OnShowingMissionCompleteFinished?.Invoke();
            
            p_mission.TriggerCompletedMissionAnimation();

            p_mission.OnFinishedGivingRewards += HandleFinishedGivingRewards;
            p_mission.OnZoomOutForRewards += HandleZoomOutForRewards;
        }

        /// <summary>
        /// Hides the preparation UI body now and focuses after three frames.
        /// </summary>
        public void FocusOnProfessorAssistantMission(Card p_card)
        {
            UIManager.Instance.PreparationUI.SetBodyVisibilityState(false);
            StartCoroutine(WaitToFocusProfessorAssistantMission(p_card));
        }
        
        /// <summary>
        /// Focuses on the card, or on the board centre when the card is null, at proximity 2. After
        /// 0.5 s card hover is unblocked and the queue action removed while the camera stays
        /// focused.
        /// </summary>
        private IEnumerator WaitToFocusProfessorAssistantMission(Card p_card)
        {
            yield return null;
            yield return null;
            yield return null;
            PrepareForFocus();
            CameraBehaviour.Instance.FocusOn(p_card == null ? Board.Current.transform.position : p_card.transform.position, 2, null, true);
            for (var l_time = 0f; l_time < .5f; l_time += Time.deltaTime)
            {
                yield return null;
            }
            CardHover.BLOCKED = false;
            QueueManager.Instance.RemoveCurrentQueueAction();
        }

        public void UnfocusProfessorAssistantMission()
        {
            StartCoroutine(WaitToUnfocusProfessorAssistantMission());
        }
        
        /// <summary>
        /// Waits for tutorials to close and then 1 s more, unfocuses with the input key "mission",
        /// and removes the queue action 0.6 s later.
        /// </summary>
        private IEnumerator WaitToUnfocusProfessorAssistantMission()
        {
            while (Tutorial.DISPLAYING)
            {
                yield return null;
            }
            
            for (var l_time = 0f; l_time < 1f; l_time += Time.deltaTime)
            {
                yield return null;
            }
            
            Unfocus("mission", false);
            
            for (var l_time = 0f; l_time < .6f; l_time += Time.deltaTime)
            {
                yield return null;
            }
            
            QueueManager.Instance.RemoveCurrentQueueAction();
        }

        /// <summary>
        /// The mission's zoom-out unsubscribes itself and unfocuses, with time resumed only once
        /// the camera has returned.
        /// </summary>
        private void HandleZoomOutForRewards(Mission p_mission)
        {
            p_mission.OnZoomOutForRewards -= HandleZoomOutForRewards;
            UnfocusResume("mission");
        }

        /// <summary>
        /// Restores the UI state and releases ProcessMissionQueue's wait so the next mission can
        /// start.
        /// </summary>
        private void HandleFinishedGivingRewards(Mission p_mission)
        {
            p_mission.OnFinishedGivingRewards -= HandleFinishedGivingRewards;
            UIManager.Instance.RestoreUIState();
            m_isMissionAnimationPlaying = false;
        }

        /// <summary>
        /// Shared start of the focus sequences: closes inspection, blocks card hover, releases any
        /// held draggable with p_releasePack, disables in-game inputs and pauses time, passing
        /// p_showPreparationUIOnPause to GameTime.Pause.
        /// </summary>
        private void PrepareForFocus(bool p_refreshTimeUI = true, bool p_showPreparationUIOnPause = true, bool p_releasePack = false)
        {
            if (UIManager.Instance.InspectCardUI.IsActive)
            {
                UIManager.Instance.InspectCardUI.ForceCloseInspection();
            }
            
            CardHover.BLOCKED = true;
            DraggableManager.Instance.ReleaseHeldDraggable(p_releasePack);
            InputManager.DisableInGameInputs();
            GameTime.Pause(p_showPreparationUIOnPause);
            
            if (p_refreshTimeUI)
            {
                UIManager.Instance.TimeUI.Refresh(false);
            }
        }

        private void Unfocus(Action p_onEnd)
        {
            Unfocus(p_onEnd, null);
        }

        private void Unfocus(string p_key = null, bool p_waitForDialogToEnd = false)
        {
            Unfocus(null, p_key, p_waitForDialogToEnd);
        }
        
        private void UnfocusResume(string p_key = null)
        {
            UnfocusResume(null, p_key);
        }

        /// <summary>
        /// Resets time speed with SetTimeSpeed's default, refreshes the time UI and shows the UI
        /// before the camera moves. Hover and inputs come back only in the camera's end callback,
        /// after p_onEnd has run.
        /// </summary>
        private void Unfocus(Action p_onEnd, string p_key = null, bool p_waitForDialogToEnd = false)
        {
            GameTime.SetTimeSpeed();
            UIManager.Instance.TimeUI.Refresh(false);
            
            UIManager.Instance.Show();
            
            OnEndUnfocus = p_onEnd;
            OnEndUnfocus += () =>
            {
                CardHover.BLOCKED = false;
                EnableInGameInputs(p_key);
            };
            
            CameraBehaviour.Instance.Unfocus(OnEndUnfocus, p_waitForDialogToEnd);
        }
        
        /// <summary>
        /// Unlike Unfocus, this leaves time paused until the camera finishes, then resumes it after
        /// re-enabling inputs.
        /// </summary>
        private void UnfocusResume(Action p_onEnd, string p_key = null)
        {
            UIManager.Instance.Show();
            
            OnEndUnfocus = p_onEnd;
            OnEndUnfocus += () =>
            {
                CardHover.BLOCKED = false;
                EnableInGameInputs(p_key);
                GameTime.Resume();
            };
            
            CameraBehaviour.Instance.Unfocus(OnEndUnfocus);
        }

        private void EnableInGameInputs(string p_Key)
        {
            InputManager.EnableInGameInputs(p_Key);
        }

        /// <summary>
        /// Clearing m_nextRoute makes ChangeBoard take the hub branch. RouteMechanicsManager hears
        /// about the hub route first, and the forced-return flag is cleared so FinishChangeBoard
        /// re-enables inputs and resumes time.
        /// </summary>
        private void ReturnToHub()
        {
            m_nextRoute = null;
            RouteMechanicsManager.Instance.BoardChanged(m_hubBoard.routeDataConfig, false);
            IsPauseEnabled.FORCE_RETURN_TO_HUB = false;
            
            ChangeBoard();
        }
        
        /// <summary>
        /// First half of a board switch. A non-null m_nextRoute sets up a route board; a null one
        /// sets the hub board back up. Mechanics, ambience and music are then switched, inputs and
        /// time stopped, Board.Current activated and the camera moved. FinishChangeBoard runs in
        /// the camera's callback.
        /// </summary>
        private void ChangeBoard(bool p_loaded = false, bool p_returningFromSoot = false, bool p_enteringSootRift = false, List<Card> p_cardsToBring = null)
        {
            if (m_nextRoute != null)
            {
                m_isInHub = false;
                m_hubTracker.DefineAsSecondaryBoard();
                // With p_loaded, the board Load put in Board.Current is kept. Otherwise the
                // opposite of the last board is used: null or B gives A, and A gives B, so
                // successive routes use A, B, A.
                m_routeBoardInUse = p_loaded ? Board.Current : m_routeBoardInUse != m_routeBoardA ? m_routeBoardA : m_routeBoardB;
                m_routeBoardInUse.Setup(m_nextRoute, ExplorationMapManager.Instance.GetPointRarityChances(m_nextRoute), m_nextRoute == ExplorationManager.Instance.HubRoute);
                CameraBehaviour.Instance.StageLimits = m_nextRoute.boardLimits;
                MissionManager.Instance.EnableRewarding(false, 0);
            }
            else
            {
                m_routeTracker.DefineAsSecondaryBoard();
                m_hubBoard.Setup(ExplorationManager.Instance.HubRoute, ExplorationMapManager.Instance.GetPointRarityChances(ExplorationManager.Instance.HubRoute), true);
                CameraBehaviour.Instance.StageLimits = ExplorationManager.Instance.HubRoute.boardLimits;
            }
            
            RouteMechanicsManager.Instance.BoardChanged(m_nextRoute, p_loaded);

            OnChangeBoard?.Invoke(m_nextRoute);
            
            l_musicID = m_nextRoute != null ? EnvironmentInfo.GetEnvironmentMusic(m_nextRoute.wallsTheme, ExplorationManager.Instance.IsRouteCorrupted(m_nextRoute)) : MusicID.HUB;
            l_ambienceID = m_nextRoute != null ? EnvironmentInfo.GetEnvironmentAmbience(m_nextRoute.wallsTheme) : AmbienceID.HUB;
            
            AudioManager.Instance.PlayAmbience(l_ambienceID);
            
            // Ambience always switches, but music is not started on day 0.
            if (GameTime.Instance.CurrentDay != 0)
            {
                AudioManager.Instance.PlayMusic(l_musicID);
            }
            
            InputManager.DisableInGameInputs();
            GameTime.ForcePause();
            
            // Board.Current changes only now, so GetCurrentBoardCode on the next lines reads the
            // new board.
            Board.Current = m_nextRoute == null ? m_hubBoard : m_routeBoardInUse;
            Board.Current.gameObject.SetActive(true);
            CardCreator.Instance.StartChangeBoard(GetCurrentBoardCode());

            // The switch completes asynchronously; FinishChangeBoard and OnChangeBoardEnd run only
            // once the camera has moved to the new board.
            CameraBehaviour.Instance.ChangeBoard(Board.Current.transform, () =>
            {
                FinishChangeBoard(m_nextRoute, p_loaded, p_enteringSootRift, p_returningFromSoot, p_cardsToBring);

                OnChangeBoardEnd?.Invoke(Board.Current.routeDataConfig);
            });
        }

        /// <summary>
        /// A fresh entry, neither loaded nor returning from soot, spawns packs, initial cards, an
        /// event card, an optional Stacka ritual and, on corrupted routes, a soot rift at random
        /// positions. Returning from soot only resumes tasks and restores unconscious fighters on
        /// the cards already present. A loaded board gets nothing.
        /// </summary>
        private void PrepareRoute(RouteDataConfig p_routeDataConfig, bool p_loaded, bool p_returningFromSoot, bool p_firstTime)
        {
            if (!p_loaded && !p_returningFromSoot)
            {
                l_point = null;
                // Finds the exploration map point for this route; l_point stays null when none
                // matches, which skips the ritual and the point's own rift below.
                for (int i = 0; i < ExplorationMapManager.Instance.Points.Count; i++)
                {
                    if (ExplorationMapManager.Instance.Points[i].RouteData == p_routeDataConfig)
                    {
                        l_point = ExplorationMapManager.Instance.Points[i];
                        break;
                    }
                }

                // Spawn offsets are drawn within ±80% of boardLimits.x and ±75% of boardLimits.y
                // around the board's position; for limits (10, 8) that is x in [-8, 8] and y in
                // [-6, 6] from the centre.
                marginX = p_routeDataConfig.boardLimits.x * .8f;
                marginY = p_routeDataConfig.boardLimits.y * .75f;
                
                // A first visit with first-exploration packs spawns those instead of initialPacks
                // and records the route as explored. A route with an empty firstExplorationPacks
                // is never recorded, so it gets initialPacks and counts as first-time on every
                // entry.
                if (p_firstTime && p_routeDataConfig.firstExplorationPacks.Length > 0)
                {
                    m_exploredRoutes.Add(p_routeDataConfig);
                    for (int i = 0; i < p_routeDataConfig.firstExplorationPacks.Length; i++)
                    {
                        l_position = new Vector3(m_routeBoardInUse.transform.position.x + Random.Range(-marginX, marginX), m_routeBoardInUse.transform.position.y + Random.Range(-marginY, marginY));
                        CardCreator.Instance.CreatePack(p_routeDataConfig.firstExplorationPacks[i], l_position);
                    }
                }
                else
                {
                    for (int i = 0; i < p_routeDataConfig.initialPacks.Length; i++)
                    {
                        l_position = new Vector3(m_routeBoardInUse.transform.position.x + Random.Range(-marginX, marginX), m_routeBoardInUse.transform.position.y + Random.Range(-marginY, marginY));
                        CardCreator.Instance.CreatePack(p_routeDataConfig.initialPacks[i], l_position);
                    }    
                }
                
                // Initial cards go through CreateInNextFrame, while packs are created at once.
                for (int i = 0; i < p_routeDataConfig.initialCards.Length; i++)
                {
                    l_position = new Vector3(m_routeBoardInUse.transform.position.x + Random.Range(-marginX, marginX), m_routeBoardInUse.transform.position.y + Random.Range(-marginY, marginY));
                    CardCreator.Instance.CreateInNextFrame(p_routeDataConfig.initialCards[i], false, l_position, 0, 2);
                }
                
                l_position = new Vector3(m_routeBoardInUse.transform.position.x + Random.Range(-marginX, marginX), m_routeBoardInUse.transform.position.y + Random.Range(-marginY, marginY));
                ExplorationMapManager.Instance.CreateEventCard(p_routeDataConfig, l_position);

                // The ritual spawns at the board's own position rather than at a random offset.
                if (p_routeDataConfig.m_stackaRitualCardDataConfig != null && l_point != null)
                {
                    l_point.SpawnStackaRitual(new Vector3(m_routeBoardInUse.transform.position.x, m_routeBoardInUse.transform.position.y));
                }
                
                // Rift choice: the map point's own soot rift first, then SootManager's candidate;
                // when both give null, no rift card is created.
                if (ExplorationManager.Instance.IsRouteCorrupted(p_routeDataConfig))
                {
                    l_possibleRift = null;
                    
                    if (l_point != null)
                    {
                        l_possibleRift = l_point.GetSootRift();
                    }
                    
                    if (l_possibleRift == null)
                    {
                        l_possibleRift = SootManager.Instance.GetPossibleSootRift();
                    }
                    
                    if (l_possibleRift != null)
                    {
                        l_position = new Vector3(m_routeBoardInUse.transform.position.x + Random.Range(-marginX, marginX), m_routeBoardInUse.transform.position.y + Random.Range(-marginY, marginY));
                        CardCreator.Instance.CreateInNextFrame(l_possibleRift, false, l_position, 0, 2);
                    }
                }
            }
            else if (!p_loaded)
            {
                // For each card on the board, card and capture tasks are resumed once the card is
                // active. Fighters without a capture task that are unconscious re-trigger that
                // state.
                List<Card> l_cards = CardsInBoardManager.Instance.GetCards();
                
                for (int i = 0; i < l_cards.Count; i++)
                {
                    if (l_cards[i].Stackable.CardTask != null)
                    {
                        StartCoroutine(WaitCardActivationToResumeTask(l_cards[i].Stackable.CardTask));
                    }

                    if (l_cards[i].Stackable.CaptureTask != null)
                    {
                        StartCoroutine(WaitCardActivationToResumeTask(l_cards[i].Stackable.CaptureTask));
                    }
                    else if (l_cards[i].Fighter != null)
                    {
                        if (l_cards[i].Fighter.Unconscious)
                        {
                            l_cards[i].Fighter.TriggerUnconscious();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Second half of a board switch, run from the camera callback. Inputs and time come back
        /// unless a forced return to the hub is pending, and time stays paused when returning from
        /// soot. The route is populated and persistent cards brought over. Trackers, UI, the stores
        /// command and rewarding are then set for the route or the hub.
        /// </summary>
        private void FinishChangeBoard(RouteDataConfig p_route, bool p_loaded, bool p_enteringSootRift, bool p_returningFromSoot, List<Card> p_cardsToBring)
        {
            UIManager.Instance.PreparationUI.SetBodyVisibilityState(false);
            
            OnFinishChangeBoard?.Invoke(p_route);

            if (!IsPauseEnabled.FORCE_RETURN_TO_HUB)
            {
                InputManager.EnableInGameInputs();
                
                if (!p_returningFromSoot)
                {
                    GameTime.Resume();
                }
            }

            if (p_route != null)
            {
                // A visit counts as first-time while the route is not yet in m_exploredRoutes.
                PrepareRoute(p_route, p_loaded, p_returningFromSoot, !m_exploredRoutes.Contains(p_route));
            }

            // Both hidden lists are emptied here without reactivating their entries.
            m_temporarilyVanishedCards.Clear();
            m_temporarilyVanishedPacks.Clear();
            
            CardCreator.Instance.FinishChangeBoard();
            
            // Badges, the trainer card, backpack cards and any p_cardsToBring follow the player to
            // Board.Current.
            CardCreator.Instance.BringBadgesToCurrentBoard(Board.Current.transform.position);
            CardCreator.Instance.BringTrainerCardToCurrentBoard(Board.Current.transform.position);
            CardCreator.Instance.BringCardsToCurrentBoard(UIManager.Instance.GetCardsGOsFromBackpackSlots());

            if (p_cardsToBring != null)
            {
                for (int i = 0; i < p_cardsToBring.Count; i++)
                {
                    CardCreator.Instance.BringCardToCurrentBoard(p_cardsToBring[i], Board.Current.transform.position, false);
                }
            }

            if (Board.Current == m_routeBoardInUse)
            {
                // Route board: route tracker current, stores toggle off, route UI unless returning
                // from soot, backpack shown outside tutorial input mode, and rewarding on with the
                // route flag.
                m_routeTracker.DefineAsCurrentBoard();

                InputManager.DisableCommand(InputManager.Command.StoresToggle);
                
                if (!p_returningFromSoot)
                {
                    UIManager.Instance.ShowRouteBoardUI();
                }
                
                if (InputManager.CurrentInputMode != InputModeGlobal.InputMode.TUTORIAL)
                {
                    UIManager.Instance.ShowBackpack();
                }
                
                MissionManager.Instance.EnableRewarding(true, 0, true);
            }
            else
            {
                // Hub: the last route board is deactivated and every housed Solbevio, backpacked
                // ones included, is brought to the hub; the exploring flags are then reset.
                m_hubTracker.DefineAsCurrentBoard();
                m_routeBoardInUse?.gameObject.SetActive(false);
                
                InputManager.EnableCommand(InputManager.Command.StoresToggle);
                
                UIManager.Instance.ShowHubBoardUI();
                if (InputManager.CurrentInputMode != InputModeGlobal.InputMode.TUTORIAL)
                {
                    UIManager.Instance.ShowBackpack();
                }
                
                MissionManager.Instance.EnableRewarding(true);
                
                BringHousedSolbevioToHub(true);
                
                m_isInHub = true;
                IsExploring.EXPLORING = false;
                IsExploring.CORRUPTED = false;
            }
            
            UIManager.Instance.ExploreUI.ValidateBackpack();
            
            if (p_route != null)
            {
                // Backpack slots reset their autofill state only on arrival at a route.
                UIManager.Instance.ExploreUI.ResetBackpackSlotsAutofillState();
            }
            
            CardCreator.Instance.CurrentBoardPosition = Board.Current.transform.position;

            if (!p_enteringSootRift)
            {
                // The unused route board is unloaded except when entering a soot rift.
                CardCreator.Instance.UnloadUnusedRouteBoard();    
            }

            RouteMechanicsManager.Instance.FinishedChangeBoard(p_route, p_returningFromSoot);

            IsExploring.ENTERING_RIFT = false;
        }

        /// <summary>
        /// Ends the queue action held by the card inspection.
        /// </summary>
        private void HandleInspectFinished()
        {
            QueueManager.Instance.RemoveCurrentQueueAction();
        }

        /// <summary>
        /// After the camera unfocuses, the queue action is removed, UI and inputs are restored and
        /// WaitToAutofill is started.
        /// </summary>
        private void HandleKnockoutFinished()
        {
            CameraBehaviour.Instance.Unfocus(() =>
            {
                QueueManager.Instance.RemoveCurrentQueueAction();
                UIManager.Instance.RestoreUIState();
                InputManager.EnableInGameInputs();
                StartCoroutine(WaitToAutofill());
            });
        }

        /// <summary>
        /// Waits a frame and then until the queue stops running, then another frame and until no
        /// tutorial is shown, before ExplorationManager starts autofill with null.
        /// </summary>
        private IEnumerator WaitToAutofill()
        {
            yield return null;
            while (QueueGlobal.IsQueueRunning)
            {
                yield return null;
            }
            yield return null;
            while (Tutorial.DISPLAYING)
            {
                yield return null;
            }
            ExplorationManager.Instance.StartAutofill(null);
        }

        /// <summary>
        /// Moves each owner of each team house to the hub board. With p_includeBackpacked false,
        /// owners whose GameObject sits in a backpack slot are skipped; the only call here passes
        /// true, so all owners move.
        /// </summary>
        private void BringHousedSolbevioToHub(bool p_includeBackpacked)
        {
            l_houses = TeamManager.Instance.Houses;
            l_backpackedCardsGOs = UIManager.Instance.GetCardsGOsFromBackpackSlots();

            for (int i = 0; i < l_houses.Count; i++)
            {
                if (l_houses[i].Owners.Count > 0)
                {
                    for (int j = 0; j < l_houses[i].Owners.Count; j++)
                    {
                        if (p_includeBackpacked || (!p_includeBackpacked && !l_backpackedCardsGOs.Any(go => go.Item2 == l_houses[i].Owners[j].gameObject)))
                        {
                            CardCreator.Instance.BringCardToHub(l_houses[i].Owners[j], m_hubBoard.transform.position);
                        }
                    }
                }
            }
        }
        
        private void FocusOnInspectedCard(Transform p_cardTransform, ICard p_cardBehaviour, List<EquipmentConfigAndLevel> p_equipments, List<AbilityConfig> p_abilities, bool p_showForgetAbility, AbilityConfig p_newAbility, CardDataConfig p_abilityBookCard)
        {
            // Stacka cards use the inspect UI's Stacka proximity; a null card behaviour or config
            // falls back to the normal proximity.
            float l_proximity = p_cardBehaviour?.CardBehavior?.Config is StackaCardDataConfig ? m_inspectCardUI.CameraProximityDuringInspectStacka : m_inspectCardUI.CameraProximityDuringInspect;
            CameraBehaviour.Instance.FocusOn(p_cardTransform, l_proximity, null, true);
        }

        /// <summary>
        /// Inputs and the inspecting flag come back only after the camera has unfocused.
        /// </summary>
        private void UnfocusInspectedCard()
        {
            CameraBehaviour.Instance.Unfocus(() =>
            {
                InputManager.EnableInGameInputs();
                CameraFocus.INSPECTING = false;
            });
        }

        /// <summary>
        /// Only boards whose own GameObject is active get their colliders changed; inactive boards
        /// keep their earlier state.
        /// </summary>
        public void SetEnabledBoardCollidersState(bool p_state)
        {
            if (m_hubBoard.gameObject.activeSelf)
            {
                m_hubBoard.SetCollidersState(p_state);    
            }

            if (m_routeBoardA.gameObject.activeSelf)
            {
                m_routeBoardA.SetCollidersState(p_state);
            }

            if (m_routeBoardB.gameObject.activeSelf)
            {
                m_routeBoardB.SetCollidersState(p_state);
            }
        }

        /// <summary>
        /// Runs on the last route board used, even while the hub is current.
        /// </summary>
        public void PlayBoardThunder()
        {
            m_routeBoardInUse.RunThunderPost();
        }
        #endregion

        // Save & Load
        public int LoadOrder => 4;

        /// <summary>
        /// Writes the current board's route, which route board is in use, the day and seconds
        /// elapsed in it, the explored routes and the hidden cards. CURRENT_BOARD is "B" whenever
        /// route board A is not in use, including before any route; Load reads it only when the
        /// saved route is not the hub. The day is also mirrored to PlayerPrefs under the save
        /// index.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save("CURRENT_BOARD_CONFIG", new SaveReference(Board.Current.routeDataConfig));
            SaveHandlerManager.Instance.Save("CURRENT_BOARD", m_routeBoardInUse == m_routeBoardA ? "A" : "B");
            SaveHandlerManager.Instance.Save("CURRENT_DAY", GameTime.Instance.CurrentDay);
            SaveHandlerManager.Instance.Save("ELAPSED_SECONDS", GameTime.Instance.ElapsedSecondsInDay);
            SaveHandlerManager.Instance.Save("EXPLORED_ROUTES", m_exploredRoutes);

            SaveTemporarilyVanish();
            
            PlayerPrefs.SetInt(SaveHandlerManager.Instance.m_saveIndex + "CURRENT_DAY", GameTime.Instance.CurrentDay);
        }

        /// <summary>
        /// Hidden cards and packs are written under contiguous indexes, since the counter grows
        /// only for saved entries. Cards [c0, null, c2] become TEMPORARY_CARD_*_0 and _1 with a
        /// count of 2. Null cards, cards without a config, and null or empty packs are skipped.
        /// </summary>
        private void SaveTemporarilyVanish()
        {
            l_vanishCardsCount = 0;
            if (m_temporarilyVanishedCards != null)
            {
                for (int i = 0; i < m_temporarilyVanishedCards.Count; i++)
                {
                    if (m_temporarilyVanishedCards[i] == null || m_temporarilyVanishedCards[i].CardBehavior.Config == null)
                    {
                        continue;
                    }
                            
                    SaveHandlerManager.Instance.Save($"TEMPORARY_CARD_CONFIG_{l_vanishCardsCount}", new SaveReference(m_temporarilyVanishedCards[i].CardBehavior.Config));
                    SaveHandlerManager.Instance.Save($"TEMPORARY_CARD_POSITION_{l_vanishCardsCount}", m_temporarilyVanishedCards[i].transform.position);
                    m_temporarilyVanishedCards[i].Save($"TEMPORARY_CARD_{l_vanishCardsCount}");
                    l_vanishCardsCount++;
                }
            }
            
            SaveHandlerManager.Instance.Save("TEMPORARY_CARDS_COUNT", l_vanishCardsCount);
            l_vanishedPack = 0;
            if (m_temporarilyVanishedPacks != null)
            {
                for (int i = 0; i < m_temporarilyVanishedPacks.Count; i++)
                {
                    if (m_temporarilyVanishedPacks[i] == null || m_temporarilyVanishedPacks[i].IsEmpty)
                    {
                        continue;
                    }
                            
                    // Each pack saves its config, its position and its m_packCards list, then its
                    // own state under TEMPORARY_PACK_n.
                    SaveHandlerManager.Instance.Save($"TEMPORARY_PACK_CONFIG_{l_vanishedPack}", new SaveReference(m_temporarilyVanishedPacks[i].PackDataConfig));
                    SaveHandlerManager.Instance.Save($"TEMPORARY_PACK_POSITION_{l_vanishedPack}", m_temporarilyVanishedPacks[i].transform.position);
                    SaveHandlerManager.Instance.Save($"TEMPORARY_PACK_CARDS_{l_vanishedPack}", m_temporarilyVanishedPacks[i].m_packCards);
                    m_temporarilyVanishedPacks[i].Save($"TEMPORARY_PACK_{l_vanishedPack}");
                    l_vanishedPack++;
                }
            }
            SaveHandlerManager.Instance.Save("TEMPORARY_PACKS_COUNT", l_vanishedPack);
        }

        /// <summary>
        /// Acts only when the save contains CURRENT_BOARD. It reads the route, day time, board
        /// letter and explored routes, falling back to m_hubRoute when the reference is missing or
        /// not a RouteDataConfig. Board.Current becomes the hub for the hub route, otherwise A for
        /// "A" and B for anything else. Initialize then builds the board, GameTime restores the
        /// saved day and second, and time is force-paused.
        /// </summary>
        public IEnumerator Load()
        {
            if (SaveHandlerManager.Instance.HasKey("CURRENT_BOARD"))
            {
                m_loaded = true;

                SaveHandlerManager.Instance.Load("CURRENT_BOARD_CONFIG", ref l_reference);
                SaveHandlerManager.Instance.Load("CURRENT_DAY", ref l_currentDay);
                SaveHandlerManager.Instance.Load("ELAPSED_SECONDS", ref l_elapsedSecondsInDay);
                SaveHandlerManager.Instance.Load("CURRENT_BOARD", ref l_board);
                SaveHandlerManager.Instance.Load("EXPLORED_ROUTES", ref m_exploredRoutes);
                
                l_route = (l_reference?.Reference as RouteDataConfig);
                if (l_route == null)
                {
                    l_route = m_hubRoute;
                }
                Board.Current = l_route == ExplorationManager.Instance.HubRoute ? m_hubBoard : (l_board == "A" ? m_routeBoardA : m_routeBoardB);
                // The day-night cycle is marked as loaded before Initialize and GameTime start.
                DayNightCycle.Instance.loaded = true;
                
                Initialize(l_route);
                GameTime.Instance.Initialize(true, l_currentDay, l_elapsedSecondsInDay);
                GameTime.ForcePause();
            
                // Camera inputs are enabled and the game-start walls turned off for the loaded
                // state.
                CameraBehaviour.Instance.EnableInputs();
                m_gameInitializer.SetGameStartWallsState(false);
            }
            
            yield return null;
        }
    }
}
