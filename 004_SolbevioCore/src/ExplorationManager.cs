/*
 * Runs the exploration side of the game. It subscribes to UI, team, route-mechanics, task, soot
 * and game-time events, starts route explorations picked on the map, and drains an adventure-point
 * bar while the current board is not the hub. It sends the team back to the hub when the bar runs
 * out with no points left, the team is wiped out, a rock slide fires or exploration is cancelled.
 * It also runs soot rifts, from entering one to closing it when its totem count reaches zero,
 * which brings back a filtered set of cards and spawns rewards. Routes are corrupted on a day
 * interval, and the state is saved and loaded through ISaveAndLoad. When the game ends it
 * autofills the backpack, moves the kept cards to the hub board, saves and loads the credits
 * scene.
 */
using System.Collections;
using System.Collections.Generic;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using Solbevio.VFX.Animation;
using UnityEngine;
using UnityEngine.SceneManagement;
using NaughtyAttributes;
using Solbevio.Boards;
using Solbevio.Save;

namespace Solbevio.Core
{
    public class ExplorationManager : Singleton<ExplorationManager>, ISaveAndLoad
    {
        [Header("Design")]
        
        [SerializeField] private int m_exploreApCost;
        /// <summary>
        /// Only displayed, through SetActionApCost(true). This manager never deducts it.
        /// </summary>
        [SerializeField] private int m_continueExploreApCost;
        [SerializeField] private RouteDataConfig m_hubRoute;
        /// <summary>
        /// When false, SetAsAlreadyEnabled records nothing.
        /// </summary>
        [SerializeField] private bool m_allEnabledRoutesAsInitial;
        /// <summary>
        /// Only read by IsDefaultRoute.
        /// </summary>
        [SerializeField] private List<RouteDataConfig> m_defaultRoutes = new List<RouteDataConfig>();
        /// <summary>
        /// Pool of candidate routes for corruption. VerifySootRoutes fills it without duplicates,
        /// and CorruptRoutes removes each entry it picks or finds already corrupted.
        /// </summary>
        [ReadOnly]
        [SerializeField] List<RouteDataConfig> m_pointsToCorrupt = new List<RouteDataConfig>();
        /// <summary>
        /// Routes currently corrupted. A route leaves this list when the team returns to it from a
        /// soot rift.
        /// </summary>
        [ReadOnly]
        [SerializeField] List<RouteDataConfig> m_corruptedPoints = new List<RouteDataConfig>();
        /// <summary>
        /// Saved and loaded with the game. SetAsAlreadyEnabled adds entries without duplicates.
        /// </summary>
        List<RouteDataConfig> m_alreadyEnabledPoints = new List<RouteDataConfig>();

        /// <summary>
        /// Longest time, in unscaled seconds, that a return to the hub waits for an XP or evolution
        /// animation to end.
        /// </summary>
        [SerializeField] float m_returnToHubXpWaitTimeout = 5f;

        /// <summary>
        /// Snapshot of the team on the current board, taken by StartAutofill when an autofill
        /// begins.
        /// </summary>
        List<CardBehavior> l_teamInCurrentBoard = new List<CardBehavior>();

        
        /// <summary>
        /// Action to tell route and use or not control means
        /// </summary>
        public System.Action<RouteDataConfig, bool, bool, bool, List<Card>> onStartExplore;
        /// <summary>
        /// Forwarded from CardTaskManager, except for a completed task with a null route inside a
        /// soot rift.
        /// </summary>
        public System.Action<CardDataConfig, RouteDataConfig, Vector3> onCompleteRouteTask;
        public System.Action onReturnToHub;
        public System.Action<RouteDataConfig> onCloseRift;
        /// <summary>
        /// Raised on every frame that the low-AP condition holds while the bar drains, not only
        /// once.
        /// </summary>
        public System.Action onLowAP;
        /// <summary>
        /// Static event raised only by LoadReturnToHub, when a save made during the end-game return
        /// is loaded.
        /// </summary>
        public static System.Action OnEndGameReturnToHub;
        
        public RouteDataConfig HubRoute => m_hubRoute;
        public List<RouteDataConfig> AlreadyEnabledRoutes => m_alreadyEnabledPoints;
        public bool AllEnabledRoutesAsInitial => m_allEnabledRoutesAsInitial;
        public List<RouteDataConfig> CorruptedPoints => m_corruptedPoints;

        /// <summary>
        /// Cards kept when a soot rift closes. VerifySootTotems fills this list, SootRiftReward
        /// respawns its cards, and SaveGameAndGoToCredits replaces it.
        /// </summary>
        List<Card> l_cardsToBring = new List<Card>();
        List<Card> l_cardsToSave = new List<Card>();
        List<Card> l_tempCardsToSave = new List<Card>();
        List<Pack> l_packsToSave = new List<Pack>();
        List<Pack> l_tempPacksToSave = new List<Pack>();

        /// <summary>
        /// Set by TryToExplore and cleared when the first route's start sequence has run. Only
        /// while it is true is the explore cost deducted.
        /// </summary>
        private bool m_firstRoute;
        /// <summary>
        /// Set on every forced return. While it is true, the AP bar loop neither shows nor drains
        /// the bar, and OpenMap fades to the hub instead of opening the map. It is cleared only
        /// when TryToExplore starts a new exploration, and a saved true value makes Load queue
        /// LoadReturnToHub.
        /// </summary>
        private bool m_forceReturnToHub;
        private bool m_endGameReturn;

        /// <summary>
        /// Route of the soot rift being entered or closed. Rift rewards and the route card to
        /// despawn come from this route.
        /// </summary>
        public RouteDataConfig currentSootRoute;
        /// <summary>
        /// Position of the card from the last completed route task. Rift reward cards and packs
        /// spawn here.
        /// </summary>
        public Vector3 routeCardLastPosition;
        /// <summary>
        /// Route of the board the team was on when it entered the rift. The team returns to this
        /// route after the rift closes.
        /// </summary>
        private RouteDataConfig m_previousSootRoute;
        /// <summary>
        /// True when the save held an AP amount. The AP loop then keeps the loaded currentAPAmount
        /// for one drain cycle instead of resetting it.
        /// </summary>
        private bool m_loadedAp;
        [SerializeField] private APConfig m_apConfig;
        [SerializeField] private float currentAPAmount;

        protected override IEnumerator Start()
        {
            // Subscriptions wait for the base Start so that the other managers' singletons can be
            // read.
            yield return base.Start();

            UIManager.Instance.OnStartAutofill += StartAutofill;
            UIManager.Instance.onStartExplore += TryToExplore;
            UIManager.Instance.onEnterSootRift += EnterSootRift;
            TeamManager.Instance.onWipedOut += WipedOutEventListener;
            UIManager.Instance.onReturnToHub += ReturnToHubEventListener;
            RouteMechanicsManager.Instance.OnRockSlide += RockSlideReturnToHub;
            UIManager.Instance.onCancelKeepExploring += CancelKeepExploringEventListener;
            UIManager.Instance.onOpenMap += OpenMap;
            UIManager.Instance.onCloseMap += CloseMapReturnToExplore;
            CardTaskManager.Instance.onCompleteRouteTask += CompleteRouteTask;
            SootManager.Instance.OnChangeSootRoutes += VerifySootRoutes;

            // Shows the regular explore cost on the action button when the scene starts.
            SetActionApCost(false);
            
            SootManager.Instance.ForceSoot();
            
            GameTime.Instance.onPreEndDay += AddToDayCounter;
            CardsInBoardManager.Instance.OnGameEnded += HandleGameEnded;
        }


        protected override void CheckManagerSpawned(System.Type p_managerType, Singleton p_class)
        {
            // The AP drain loop reads UIManager.Instance on every frame, so it starts only when
            // UIManager is reported as spawned.
            base.CheckManagerSpawned(p_managerType, p_class);

            if (p_managerType == typeof(UIManager))
            {
                StartCoroutine(LerpDecreasingPointsEverySecond());
            }
        }

        /// <summary>
        /// Decrease HUB Points every Second
        /// </summary>
        IEnumerator LerpDecreasingPointsEverySecond ()
        {
            // Nothing runs until the save has loaded, so a loaded currentAPAmount and m_loadedAp
            // are in place. Each frame then takes one of three branches: away from the hub with
            // the bar hidden, it shows the bar; away with the bar shown, it drains; at the hub
            // with the bar shown, it hides it.
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }
            
            while (true)
            {
                if (Board.Current != Board.Hub && !UIManager.Instance.APBarUI.Showing && !m_forceReturnToHub)
                {
                    // With no loaded amount the bar first shows 1. On the next pass the drain
                    // branch replaces that value with the full bar size.
                    if (!m_loadedAp)
                    {
                        currentAPAmount = 1;
                    }

                    UIManager.Instance.APBarUI.ShowAPBar(currentAPAmount);
                }
                else if (Board.Current != Board.Hub && UIManager.Instance.APBarUI.Showing && !m_forceReturnToHub)
                {
                    // Each pass of this loop drains one full bar and then either spends one
                    // adventure point to refill it or forces a return to the hub.
                    while (Board.Current != Board.Hub)
                    {
                        if (!m_loadedAp)
                        {
                            currentAPAmount = m_apConfig.APBarSize;
                        }
                        
                        float startValue = currentAPAmount;
                        float endValue = 0;
                        // The drain takes amount divided by rate. For example, a bar size of 60 at
                        // 2 per second lasts 30 seconds, and a loaded amount of 30 lasts 15
                        // seconds.
                        float duration = currentAPAmount / m_apConfig.APAmountDecreasePerSecond;
                        float elapsed = 0f;
                        float cooldown = 0f;

                        while (elapsed < duration)
                        {
                            // While XP or evolution is in progress, the drain freezes and the
                            // cooldown is held at 1. Draining resumes only after 1 second of game
                            // delta time has passed once the flag clears.
                            if (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING)
                            {
                                cooldown = 1f;
                            }
                            else
                            {
                                if (cooldown > 0f)
                                {
                                    cooldown -= GameTime.DeltaTime;
                                }
                                else
                                {
                                    elapsed += GameTime.DeltaTime;
                                    float t = elapsed / duration;

                                    currentAPAmount = Mathf.Lerp(startValue, endValue, t);
                                    UIManager.Instance.APBarUI.SetCurrentAPPoints(currentAPAmount);
                                    
                                    // Low AP is raised only when no adventure points remain to
                                    // refill the bar and the slider is at or below
                                    // LowApPercentage.
                                    if (GameDataManager.Instance.AdventurePoints <= 0 && UIManager.Instance.APBarUI.SliderValue <= m_apConfig.LowApPercentage)
                                    {
                                        onLowAP?.Invoke();
                                    }
                                }
                            }

                            // Reaching the hub during a drain hides the bar and stops the lerp.
                            // The check below then leaves the drain loop.
                            if (Board.Current == Board.Hub)
                            {
                                UIManager.Instance.APBarUI.HideAPBar();
                                break;
                            }

                            yield return null;
                        }

                        if (Board.Current == Board.Hub)
                        {
                            // Clearing m_loadedAp here means the next exploration starts from a
                            // fresh bar.
                            m_loadedAp = false;
                            UIManager.Instance.APBarUI.HideAPBar();
                            break;
                        }

                        // From here on every cycle starts at the full bar size, because the loaded
                        // amount is used only once.
                        m_loadedAp = false;
                        // Each refilled bar costs exactly one adventure point, and the bar
                        // restarts at the full size on the next pass.
                        if (GameDataManager.Instance.AdventurePoints > 0)
                        {
                            PlayCoinSound();
                            GameDataManager.Instance.AddAdventurePoints(-1);
                            currentAPAmount = endValue;
                            UIManager.Instance.APBarUI.SetCurrentAPPoints(currentAPAmount);
                            UIManager.Instance.APBarUI.TriggerLostApAnimation();
                        }
                        else
                        {
                            // The force flag is set before the return starts, so the outer
                            // branches stop showing or draining the bar while the return coroutine
                            // runs.
                            m_forceReturnToHub = true;
                            PrepareReturnToHub(false, true);
                            UIManager.Instance.APBarUI.HideAPBar();
                            break;
                        }
                    }
                }
                else if (Board.Current == Board.Hub && UIManager.Instance.APBarUI.Showing)
                {
                    UIManager.Instance.APBarUI.HideAPBar();
                }

                yield return null;
            }
        }

        private void PlayCoinSound()
        {
            // The sound plays at the adventure-points HUD element, with its depth set to 0.
            Vector3 pos = UIManager.Instance.GetAdventurePointsRT().position;
            pos.z = 0;
            AudioManager.Instance?.Play(SFX.Coin, pos);
        }

        void TryToExplore()
        {
            // During an exploration this only reopens the map and checks no cost. Outside one,
            // nothing happens when points are below m_exploreApCost.
            if (IsExploring.EXPLORING)
            {
                Explore();
                return;
            }

            if (GameDataManager.Instance.AdventurePoints >= m_exploreApCost)
            {
                // Marks the first route so its start deducts the cost, and clears any forced
                // return left from the previous trip.
                m_firstRoute = true;
                m_forceReturnToHub = false;
                Explore();
            }
        }

        private void EnterSootRift()
        {
            // The current board's route is stored before the rift starts so that VerifySootTotems
            // can return to it.
            SootManager.Instance.ResetSootTotemCount();
            m_previousSootRoute = Board.Current.routeDataConfig;
            IsExploring.PURIFICATION_STARTED = false;
            StartPointExploration(currentSootRoute, true, false);
        }

        void Explore()
        {
            OpenMap();
        }

        /// <summary>
        /// Get selected route and explore it
        /// </summary>
        /// <param name="p_selectedPoint"></param>
        public void StartPointExploration(ExplorationPointBehaviour p_selectedPoint)
        {
            // A route whose walls use the Soot theme is entered as a soot rift.
            StartPointExploration(p_selectedPoint.RouteData, p_selectedPoint.RouteData.wallsTheme == Environment.Soot);
        }
        
        Coroutine l_startPointExplorationCoroutine;

        /// <summary>
        /// Get selected route and explore it
        /// </summary>
        /// <param name="p_route"></param>
        void StartPointExploration(RouteDataConfig p_route, bool p_sootRift, bool p_returningFromSoot = false, List<Card> p_cardsToBring = null)
        {
            // A second call stops the earlier start sequence, so only the latest route's sequence
            // continues.
            if (l_startPointExplorationCoroutine != null)
            {
                StopCoroutine(l_startPointExplorationCoroutine);
            }

            l_startPointExplorationCoroutine = StartCoroutine(StartPointExplorationCoroutine(p_route, p_sootRift, p_returningFromSoot, p_cardsToBring));
        }

        /// <summary>
        /// Coroutine to get selected route and explore it
        /// </summary>
        /// <param name="p_route"></param>
        IEnumerator StartPointExplorationCoroutine(RouteDataConfig p_route, bool p_sootRift, bool p_returningFromSoot = false, List<Card> p_cardsToBring = null)
        {
            // Shared start sequence for map picks, rift entries and rift returns. It deducts AP,
            // raises onStartExplore, closes the map and switches the camera board.
            IsExploring.EXPLORING = true;

            // Returning from a rift uncorrupts that route, cleans its map point and restores the
            // explore UI state saved before the rift.
            if (p_returningFromSoot)
            {
                m_corruptedPoints.Remove(p_route);
                ExplorationMapManager.Instance.CleanRoutePointSoot(p_route);
                UIManager.Instance.ExploreUI.RetrieveStateBeforeSoot();
            }
            
            // This is read after the removal above, so a route just cleared by a rift counts as
            // uncorrupted.
            IsExploring.CORRUPTED = IsRouteCorrupted(p_route);
            SootManager.Instance.SetSootRift(p_sootRift, p_route);
            
            if(m_firstRoute)
            {
                GameDataManager.Instance.AddAdventurePoints(-m_exploreApCost);
            }

            // The map is attached to the camera from before onStartExplore until about 0.2 seconds
            // after it, so it follows the camera during that window.
            ExplorationMapManager.Instance.transform.SetParent(CameraBehaviour.Instance.CameraTransform);
            
            yield return null;

            onStartExplore?.Invoke(p_route, m_firstRoute, p_returningFromSoot, p_sootRift, p_cardsToBring);

            for (float l_time = 0f; l_time <= 0.2f; l_time += Time.deltaTime)
            {
                yield return null;
            }

            ExplorationMapManager.Instance.transform.SetParent(null);

            // Only routes picked from the map close it. A return from a rift never opened the map.
            if (!p_returningFromSoot)
            {
                CloseMap();
            }
            
            // Later routes in the same exploration cost no adventure points.
            m_firstRoute = false;

            // The camera changes board only once the global queue, the camera focus lock and the
            // tutorial are all idle.
            while (QueueGlobal.IsQueueRunning || CameraFocus.LOCKED || Tutorial.DISPLAYING)
            {
                yield return null;
            }

            CameraBehaviour.Instance.ChangeBoard(Board.Current.transform, null);
        }

        /// <summary>
        /// Listen for all team fainted
        /// </summary>
        void WipedOutEventListener()
        {
            // The wiped-out flag sends the return through the prompt path in PrepareToReturnToHub.
            if (IsExploring.EXPLORING)
            {
                m_forceReturnToHub = true;
                PrepareReturnToHub(true, false);
            }
        }

        void ReturnToHubEventListener()
        {
            // Unlike the forced paths, this checks no exploring state, leaves m_forceReturnToHub
            // unchanged and takes the plain fade return.
            PrepareReturnToHub(false, false);
        }

        /// <summary>
        /// Listen for cancel keep exploring
        /// </summary>
        void CancelKeepExploringEventListener()
        {
            // The cancelled flag picks the prompt path, but UIManager.PrepareToReturnToHub then
            // receives all three of its flags as false.
            if (IsExploring.EXPLORING)
            {
                m_forceReturnToHub = true;
                PrepareReturnToHub(false, false, false, true);
            }
        }

        /// <summary>
        /// Listen for rock slide
        /// </summary>
        public void RockSlideReturnToHub()
        {
            // Public so that it can be called directly as well as through the OnRockSlide event.
            if (IsExploring.EXPLORING)
            {
                m_forceReturnToHub = true;
                PrepareReturnToHub(false, false, true);
            }
        }

        void PrepareReturnToHub(bool p_wipedOut, bool p_noAdventurePoints, bool p_rockSlide = false, bool p_cancelledExploration = false)
        {
            StartCoroutine(PrepareReturnToHubCoroutine(p_wipedOut, p_noAdventurePoints, p_rockSlide, p_cancelledExploration));
        }

        IEnumerator PrepareReturnToHubCoroutine(bool p_wipedOut, bool p_noAdventurePoints, bool p_rockSlide, bool p_cancelledExploration)
        {
            // Wait for any in-progress evolution/XP animation to finish before returning
            float l_safetyTimeout = m_returnToHubXpWaitTimeout;
            // Unscaled time is used, so the wait still counts down with the game paused. With the
            // default of 5, the return proceeds after at most 5 real seconds even if the flag
            // stays set.
            while (IsReceivingXpOrEvolving.IS_RECEIVING_XP_OR_EVOLVING && l_safetyTimeout > 0f)
            {
                l_safetyTimeout -= Time.unscaledDeltaTime;
                yield return null;
            }

            // Every return pauses game time, resets the action cost and leaves any soot rift
            // before choosing a path.
            GameTime.ForcePause(true);
            UIManager.Instance.TimeUI.Refresh(false);
            SetActionApCost(false);
            SootManager.Instance.SetSootRift(false, null);
            

            // Only a plain return, with all flags false, fades straight back. Wipe-out, no points,
            // rock slide and cancel instead enable in-game inputs without keyboard commands and
            // let the UI prompt the return.
            if (!p_wipedOut && !p_noAdventurePoints && !p_rockSlide && !p_cancelledExploration)
            {
                StartCoroutine(ReturnToHubFade());
                TeamManager.Instance.EndCombats();
            }
            else
            {
                InputManager.EnableInGameInputs();
                InputManager.DisableKeyboardCommands(); 
                if(InputManager.InGamepadMode)
                {
                    InputManager.EnableInputsPrepareToReturnToHUB(true);
                }
                
                UIManager.Instance.PrepareToReturnToHub(p_wipedOut, p_noAdventurePoints, p_rockSlide);
                TeamManager.Instance.EndCombats();
            }
        }

        IEnumerator ReturnToHubFade()
        {
            // Scaled Time.deltaTime drives both waits. onReturnToHub fires 0.5 seconds after the
            // fade starts, and the fade-out begins 0.15 seconds later.
            UIScreenFade.Instance.Show(0.5f);
            float l_time = 0f;

            while (l_time < 0.5f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }

            onReturnToHub?.Invoke();
            UIManager.Instance.APBarUI.HideAPBar();

            l_time = 0f;

            while (l_time < 0.15f)
            {
                yield return null;
                l_time += Time.deltaTime;
            }

            UIScreenFade.Instance.FadeOut(0.5f);
        }

        Coroutine l_autofillRoutine;

        /// <summary>
        /// Start autofill backpack and return to hub when over
        /// </summary>
        public void StartAutofill(System.Action p_afterAction)
        {
            // Only one autofill runs at a time, and a second call while one is running is ignored.
            // SaveGameAndGoToCredits waits for this field to become null before starting its own
            // autofill.
            if (l_autofillRoutine != null)
            {
                return;
            }

            l_teamInCurrentBoard = CardsInBoardManager.Instance.GetTeamInCurrentBoard();

            UIManager.Instance.LockSolbeviosOnBackpack();
            UIManager.Instance.UpdateFighterBehaviorsInTeam(l_teamInCurrentBoard);
            l_autofillRoutine = StartCoroutine(AnimCardToBackpack(l_teamInCurrentBoard, p_afterAction));
        }

        /// <summary>
        /// Coroutine that animate card to backpack
        /// </summary>
        IEnumerator AnimCardToBackpack(List<CardBehavior> p_teamInCurrentBoard, System.Action p_afterAction)
        {
            // Cards are moved one at a time, and each jump must finish before the next starts.
            // Cards that are missing, inactive or have no free slot are skipped and stay on the
            // board.
            UIManager.Instance.ExploreUI.animatingAutofill = true;

            for (int i = 0; i < p_teamInCurrentBoard.Count; i++)
            {
                Card l_card = CardsInBoardManager.Instance.GetCard(p_teamInCurrentBoard[i]);

                if (l_card == null || !l_card.gameObject.activeInHierarchy)
                {
                    continue;
                }

                CardSlot l_slotForAutofill = UIManager.Instance.GetSlotForAutofill(l_card.CardBehavior);
                if (l_slotForAutofill == null)
                {
                    continue;
                }

                // The card is unstacked and its combat ended before it leaves the board, so it
                // does not drag a stack or a fight with it.
                l_card.Stackable.RemoveFromStack();
                l_card.Fighter?.EndCombat();

                Vector3 l_from = l_card.transform.position;
                Vector3 l_worldTargetPos = UIManager.Instance.GetBackpackButtonWorldPosition();
                l_worldTargetPos.z = 0;
                bool l_finished = false;
                
                CardJumpAnimation l_jumpAnimation = new CardJumpAnimation();
                // When the jump lands, the callback resets combat graphics, slots the card and
                // opens the backpack if it is closed. The flag it sets releases the WaitUntil
                // below.
                l_jumpAnimation.AnimateJumpTween(l_card, l_from, l_worldTargetPos, p_card =>
                {
                    l_card.Fighter?.CombatGraphics.Reset();
                    l_card.PutCardInBackpack(l_slotForAutofill);
                    if (!UIManager.Instance.BackpackOpen)
                    {
                        UIManager.Instance.ShowBackpack();
                    }
                    l_finished = true;
                });

                yield return new WaitUntil (() => l_finished);
            }

            // The callback runs before l_autofillRoutine is cleared, so a StartAutofill call made
            // inside it returns without doing anything.
            p_afterAction?.Invoke();
            UIManager.Instance.ExploreUI.animatingAutofill = false;
            l_autofillRoutine = null;
        }

        /// <summary>
        /// Set REST button AP Cost according to bool
        /// </summary>
        public void SetActionApCost(bool p_continue)
        {
            // true shows the continue cost and false shows the regular explore cost. Only the
            // displayed value changes here.
            UIManager.Instance.SetActionApCost(p_continue ? m_continueExploreApCost : m_exploreApCost);
        }

        /// <summary>
        /// Check if route is a default route
        /// </summary>
        public bool IsDefaultRoute(RouteDataConfig p_route)
        {
            // Membership test against the designer list, by reference.
            return m_defaultRoutes.Contains(p_route);
        }

        /// <summary>
        /// Inspector button that opens the exploration map from the editor.
        /// </summary>
        [Button]
        void DebugOpenExplorationMap()
        {
            Explore();
        }

        
        
        
        /// <summary>
        /// SOOT RIFT
        /// </summary>
        void CompleteRouteTask(CardDataConfig p_routeCard, RouteDataConfig p_route, Vector3 p_position)
        {
            // Inside a rift, a completed task with no route counts as a totem check and is not
            // forwarded. Any other task records its card position for rift rewards and is
            // forwarded.
            if (IsExploring.SOOT_RIFT && p_route == null)
            {
                VerifySootTotems();
                return;
            }

            routeCardLastPosition = p_position;
            
            onCompleteRouteTask?.Invoke(p_routeCard, p_route, p_position);
        }

        List<Card> l_cards;
        List<Card> l_tempCards;

        void VerifySootTotems()
        {
            // The rift closes only when no soot totems remain. Any other count leaves the board as
            // it is.
            if(SootManager.Instance.SootTotemCount == 0)
            {
                // SootRiftRewardAction removes itself on its first call, so it handles only the
                // next board change, the return to the previous route.
                BoardManager.Instance.OnFinishChangeBoard += SootRiftRewardAction;
                
                if (UIManager.Instance.InspectCardUI.IsActive)
                {
                    UIManager.Instance.InspectCardUI.ForceCloseInspection();
                }
                
                // The held card is dropped and inputs are disabled before leaving, so nothing is
                // moved mid-transition.
                DraggableManager.Instance.ReleaseHeldDraggable();
                InputManager.DisableInGameInputs();
                GameTime.ForcePause(true);
                
                IsExploring.LEAVING_RIFT = true;

                UIManager.Instance.Hide();
                
                // Cleared so that cards kept from an earlier rift are not carried again.
                l_cardsToBring.Clear();
                
                UIManager.Instance.ExploreUI.AutofillBackpackWithSolbevios(() =>
                {
                    // Runs once the backpack autofill ends. The cards still on the board are
                    // copied into l_cardsToBring for filtering.
                    l_tempCards = CardsInBoardManager.Instance.GetCards();
                    for (int i = 0; i < l_tempCards.Count; i++)
                    {
                        l_cardsToBring.Add(l_tempCards[i]);
                    }
                
                    // The loop runs backwards so RemoveAt does not skip entries. A card whose tag
                    // has none of the listed flags is despawned and dropped. For example, a card
                    // tagged only Equipment is kept.
                    for (int i = l_cardsToBring.Count - 1; i >= 0; i--)
                    {
                        if(!l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Solbevio) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Egg) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Cigogne) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Equipment) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Badge) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Player_Overworld) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.StackBadge) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.SootBreaker))
                        {
                            l_cardsToBring[i].Despawn();
                            l_cardsToBring.RemoveAt(i);
                        }
                    }
                    
                    // The trainer card stays hidden until SootRiftReward places it at the route
                    // card position.
                    CardCreator.Instance.TrainerCard.gameObject.SetActive(false);
                    
                    // Kept cards are purified and hidden. SootRiftReward reactivates them on the
                    // returned board.
                    for (int i = 0; i < l_cardsToBring.Count; i++)
                    {
                        l_cardsToBring[i].Purify(false);
                        l_cardsToBring[i].gameObject.SetActive(false);
                    }
                    
                    // Starts the previous route as a return from soot, which uncorrupts it and
                    // passes the kept cards to onStartExplore.
                    StartPointExploration(m_previousSootRoute, false, true, l_cardsToBring);
                });
            }
        }

        void SootRiftRewardAction(RouteDataConfig p_route)
        {
            // Unsubscribes first so that the reward runs once per rift.
            BoardManager.Instance.OnFinishChangeBoard -= SootRiftRewardAction;

            StartCoroutine(StartSootRiftReward());
        }

        IEnumerator StartSootRiftReward()
        {
            // Purifies every card on the returned board. The rift's own route card is locked
            // against dragging and stacking until it is despawned at the end of SootRiftReward.
            l_cards = CardsInBoardManager.Instance.GetCards();
            for (int i = 0; i < l_cards.Count; i++)
            {
                if (l_cards[i] == null)
                {
                    continue;
                }
                
                l_cards[i].Purify();

                if (l_cards[i].CardBehavior?.Config != null && currentSootRoute != null && l_cards[i].CardBehavior.Config == currentSootRoute.routeCard)
                {
                    l_cards[i].Draggable?.SetEnabled(false);
                    l_cards[i].Stackable?.SetCanBeStacked(false);
                }
            }

            yield return new WaitForSeconds(0.5f);

            // The reward waits at least 0.5 seconds and until the camera focus lock is released,
            // then focuses the camera on the route card's position.
            while (CameraFocus.LOCKED)
            {
                yield return null;
            }

            CameraBehaviour.Instance.FocusOn(routeCardLastPosition, 5, () =>
            {
                StartCoroutine(SootRiftReward());
            });
        }

        IEnumerator SootRiftReward()
        {
            // The trainer card and every kept card start at the route card position and jump to
            // random spots around it.
            CardCreator.Instance.TrainerCard.transform.position = routeCardLastPosition;
            CardCreator.Instance.TrainerCard.gameObject.SetActive(true);
            
            CardJumpAnimation l_jumpAnimation = new CardJumpAnimation();
            l_jumpAnimation.AnimateToRandomPositionAround(CardCreator.Instance.TrainerCard, 0, 2);
            
            for (int i = 0; i < l_cardsToBring.Count; i++)
            {
                l_cardsToBring[i].transform.position = routeCardLastPosition;

                // Cards sitting in the backpack stay hidden and cost only one frame. Each board
                // card waits 0.5 seconds after its jump.
                if (CardCreator.Instance.IsInBackpack(l_cardsToBring[i]))
                {
                    yield return null;
                }
                else
                {
                    l_cardsToBring[i].gameObject.SetActive(true);
                    l_jumpAnimation = new CardJumpAnimation();
                    l_jumpAnimation.AnimateToRandomPositionAround(l_cardsToBring[i], 0, 2);
                    yield return new WaitForSeconds(0.5f);
                }
            }
            
            // Rewards spawn at the route card position: the rift's pack when one is set, then each
            // reward card in order.
            if (currentSootRoute.m_sootRiftRewards != null)
            {
                CardCreator.Instance.CreatePack(currentSootRoute.m_sootRiftRewards, routeCardLastPosition);
            }
            
            if (currentSootRoute.m_sootRiftRewardsCards != null)
            {
                for (int i = 0; i < currentSootRoute.m_sootRiftRewardsCards.Length; i++)
                {
                    CardCreator.Instance.CreateReward(currentSootRoute.m_sootRiftRewardsCards[i], routeCardLastPosition);
                }
            }

            UIManager.Instance.Show();
            
            yield return new WaitForSeconds(0.5f);

            l_cards = CardsInBoardManager.Instance.GetCards();

            // Only the first card matching the rift's route card is despawned.
            for (int i = 0; i < l_cards.Count; i++)
            {
                if (l_cards[i].CardBehavior.Config == currentSootRoute.routeCard)
                {
                    l_cards[i].Despawn();
                    break;
                }
            }

            // Undoes the lock from VerifySootTotems: inputs, game time, the leaving flag and the
            // camera focus lock. onCloseRift is raised last.
            InputManager.EnableInGameInputs();
            GameTime.Resume();
            IsExploring.LEAVING_RIFT = false;
            CameraFocus.LOCKED = false;
            
            onCloseRift?.Invoke(currentSootRoute);
        }
        
        
        
        /// <summary>
        /// MAP
        /// </summary>
        void OpenMap()
        {
            // While a forced return is pending during exploration, opening the map fades back to
            // the hub instead.
            if (IsExploring.EXPLORING && m_forceReturnToHub)
            {
                StartCoroutine(ReturnToHubFade());
                return;
            }
            
            ExplorationMapManager.Instance.ToggleOpenMap(true, false, true);
        }
        void CloseMap()
        {
            ExplorationMapManager.Instance.ToggleOpenMap(false, !IsExploring.EXPLORING, true);
        }

        void CloseMapReturnToExplore()
        {
            CloseMap();
            if (IsExploring.EXPLORING)
            {
                // When exploring, closing the map brings the route board UI back.
                UIManager.Instance.ShowRouteBoardUI();
            }
        }
        
        /// <summary>
        /// CORRUPTED ROUTES
        /// </summary>
        public bool IsRouteCorrupted(RouteDataConfig p_route)
        {
            // Membership test against the currently corrupted routes.
            return m_corruptedPoints.Contains(p_route);
        }

        void VerifySootRoutes(SootManager.CorruptedRoutesConfig p_levelConfig)
        {
            // A target of zero returns at once and leaves the candidate pool and the day interval
            // unchanged.
            m_routesToCorrupt = p_levelConfig.RouteCountToCorrupt;
            
            if (m_routesToCorrupt == 0)
            {
                return;
            }
            
            // Adds the level's candidates to the pool, skipping any that are already in it.
            for (int i = 0; i < p_levelConfig.PossibleRoutesToCorrupt.Count; i++)
            {
                if (!m_pointsToCorrupt.Contains(p_levelConfig.PossibleRoutesToCorrupt[i]))
                {
                    m_pointsToCorrupt.Add(p_levelConfig.PossibleRoutesToCorrupt[i]);
                }
            }

            // Interval and counter both start at the level's interval. Routes are corrupted
            // immediately, and AddCorruptedPoint resets the counter for each route it adds.
            m_interval = m_dayCounter = p_levelConfig.DayIntervalToCorrupt;
            
            CorruptRoutes();
        }

        void AddToDayCounter()
        {
            // Called before each day ends. For example, with an interval of 3 and a counter reset
            // to 0, the third day's call reaches 3 and corrupts again. An interval of 0 corrupts
            // every day.
            m_dayCounter++;
            
            if (m_dayCounter >= m_interval)
            {
                CorruptRoutes();                
            }
        }

        void CorruptRoutes()
        {
            // Routes are added only up to the target count. Once the count is reached, further
            // calls do nothing.
            if (m_corruptedPoints.Count >= m_routesToCorrupt)
            {
                return;
            }
            
            // For example, a target of 3 with 1 route already corrupted picks 2 random routes,
            // stopping early if the pool empties.
            l_routesToCorrupt = m_routesToCorrupt - m_corruptedPoints.Count;
            
            while (l_routesToCorrupt > 0 && m_pointsToCorrupt.Count > 0)
            {
                l_rand = Random.Range(0, m_pointsToCorrupt.Count);

                // A pool entry that is already corrupted is discarded without counting toward the
                // routes still needed.
                if (m_corruptedPoints.Contains(m_pointsToCorrupt[l_rand]))
                {
                    m_pointsToCorrupt.RemoveAt(l_rand);
                    continue;
                }

                // The new-day flag is true only when an interval is configured.
                AddCorruptedPoint(m_pointsToCorrupt[l_rand], m_interval > 0);
                
                m_pointsToCorrupt.RemoveAt(l_rand);
                
                l_routesToCorrupt--;
            }
        }

        int l_rand;

        private int m_routesToCorrupt;
        private int m_interval;
        private int m_dayCounter;
        int l_routesToCorrupt;

        void AddCorruptedPoint(RouteDataConfig p_route, bool p_newDay)
        {
            // The counter restarts at each new corruption, so the day interval counts from the
            // latest one.
            m_dayCounter = 0;
            m_corruptedPoints.Add(p_route);

            // Puts soot on every map point bound to this route.
            for (int i = 0; i < ExplorationMapManager.Instance.Points.Count; i++)
            {
                if (ExplorationMapManager.Instance.Points[i].RouteData == p_route)
                {
                    ExplorationMapManager.Instance.Points[i].SetSoot();
                }
            }

            // Both conditions are evaluated. The new-event text appears only when a radio card
            // exists and the corruption came from an interval, while the radio effects below
            // always play.
            if (CardCreator.Instance.RadioCard != null & p_newDay)
            {
                ScreenText.Instance.DisplayNewEvent = true;
            }
            
            EventsManager.Instance.RadioEffects();
        }
        
        /// <summary>
        /// SAVE AND LOAD
        /// </summary>

        public int LoadOrder => 1;
        /// <summary>
        /// Writes the exploration flags, explore button states, soot routes as references, the
        /// corruption state and the AP amount. Load reads back the same keys.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save<bool>("EXPLORATION_FIRST_ROUTE", m_firstRoute);
            SaveHandlerManager.Instance.Save<bool>("EXPLORING", IsExploring.EXPLORING);
            SaveHandlerManager.Instance.Save<bool>("ENTERING_RIFT", IsExploring.ENTERING_RIFT);
            SaveHandlerManager.Instance.Save<ExploreButtonState>("EXPLORATION_BUTTON_STATE", UIManager.Instance.ExploreButtonState);
            SaveHandlerManager.Instance.Save<ExploreButtonState>("EXPLORATION_BUTTON_LAST_STATE", UIManager.Instance.ExploreButtonLastState);
            SaveHandlerManager.Instance.Save<ExploreButtonState>("EXPLORATION_BUTTON_STATE_BEFORE_RIFT", UIManager.Instance.ExploreButtonStateBeforeRift);
            SaveHandlerManager.Instance.Save<bool>("EXPLORATION_FORCE_RETURN_TO_HUB", m_forceReturnToHub);
            SaveHandlerManager.Instance.Save<bool>("EXPLORATION_ENDGAME_RETURN", m_endGameReturn);
            SaveHandlerManager.Instance.Save<SaveReference>("CURRENT_SOOT_ROUTE", new SaveReference(currentSootRoute));
            SaveHandlerManager.Instance.Save<SaveReference>("PREVIOUS_SOOT_ROUTE", new SaveReference(m_previousSootRoute));
            SaveHandlerManager.Instance.Save<Vector3>("SOOT_RIFT_CARD_POSITION", routeCardLastPosition);
            
            SaveHandlerManager.Instance.Save<List<RouteDataConfig>>("CORRUPTED_ROUTES", m_corruptedPoints);
            SaveHandlerManager.Instance.Save<List<RouteDataConfig>>("ROUTES_TO_CORRUPT", m_pointsToCorrupt);
            SaveHandlerManager.Instance.Save<int>("DAY_COUNTER", m_dayCounter);
            SaveHandlerManager.Instance.Save<int>("DAY_INTERVAL", m_interval);
            SaveHandlerManager.Instance.Save<int>("ROUTE_COUNT_TO_CORRUPT", m_routesToCorrupt);
            SaveHandlerManager.Instance.Save<float>("CURRENT_AP_AMOUNT", currentAPAmount);
            SaveHandlerManager.Instance.Save<List<RouteDataConfig>>("ALREADY_ENABLED_ROUTES", m_alreadyEnabledPoints);
            UIManager.Instance.APBarUI.Save();

            // Board contents are saved only inside a rift whose route does not use the default
            // corruption level.
            if (IsExploring.SOOT_RIFT)
            {
                if (!Board.Current.routeDataConfig.m_useDefaultRoutesCorruptionLevel)
                {
                    SaveLastRouteCards();
                }
            }
        }

        void SaveLastRouteCards()
        {
            // Copies the cards returned for the other board into l_cardsToSave before filtering.
            l_cardsToSave.Clear();
            l_tempCardsToSave.Clear();

            l_tempCardsToSave = CardsInBoardManager.Instance.GetCardsFromOtherBoard(true);

            for (int i = 0; i < l_tempCardsToSave.Count; i++)
            {
                l_cardsToSave.Add(l_tempCardsToSave[i]);
            }

            int l_cardCount = 0;
            
            if (l_cardsToSave != null)
            {
                for (int i = 0; i < l_cardsToSave.Count; i++)
                {
                    // Skips null cards, cards without a config and cards with a mission.
                    if(l_cardsToSave[i] == null || l_cardsToSave[i].CardBehavior.Config == null || l_cardsToSave[i].Mission != null)
                    {
                        continue;
                    }

                    // The whole tag is compared, so only cards tagged exactly Equipment that have
                    // a holder are skipped.
                    if (l_cardsToSave[i].CardBehavior.Tag == CardTag.Equipment && 
                        l_cardsToSave[i].GetComponentInChildren<Equipment>().EquipmentHolder != null)
                    {
                        continue;
                    }

                    // Keys use the count of saved cards, not the loop index, so indices stay
                    // contiguous. For example, if the second of 3 cards is skipped, keys _0 and _1
                    // are written and the count is 2.
                    SaveHandlerManager.Instance.Save(string.Format("SOOT_BOARD_CARD_CONFIG_{0}", l_cardCount), new SaveReference(l_cardsToSave[i].CardBehavior.Config));
                    SaveHandlerManager.Instance.Save(string.Format("SOOT_BOARD_CARD_POSITION_{0}", l_cardCount), l_cardsToSave[i].transform.position);

                    l_cardsToSave[i].Save(string.Format("SOOT_BOARD_CARD_{0}", l_cardCount));

                    l_cardCount++;
                }
            }
            
            // The count lets a reader find keys 0 to count minus 1.
            SaveHandlerManager.Instance.Save<int>("SOOT_BOARD_CARDS_COUNT", l_cardCount);
            
            l_packsToSave.Clear();
            l_tempPacksToSave.Clear();
            
            // Packs follow the same contiguous numbering as cards, skipping only null entries.
            l_tempPacksToSave = CardsInBoardManager.Instance.GetPacksFromOtherBoard(true);

            for (int i = 0; i < l_tempPacksToSave.Count; i++)
            {
                l_packsToSave.Add(l_tempPacksToSave[i]);
            }
            int l_packCount = 0;
            
            if (l_packsToSave != null)
            {
                for (int i = 0; i < l_packsToSave.Count; i++)
                {
                    if(l_packsToSave[i] == null)
                    {
                        continue;
                    }

                    SaveHandlerManager.Instance.Save(string.Format("SOOT_BOARD_PACK_CONFIG_{0}", l_packCount), new SaveReference(l_packsToSave[i].PackDataConfig));
                    SaveHandlerManager.Instance.Save(string.Format("SOOT_BOARD_PACK_POSITION_{0}", l_packCount), l_packsToSave[i].transform.position);
                    SaveHandlerManager.Instance.Save<RandomReward[]>(string.Format("SOOT_BOARD_PACK_CARDS_{0}", l_packCount), l_packsToSave[i].m_packCards);
                    l_packsToSave[i].Save(string.Format("SOOT_BOARD_PACK_{0}", l_packCount));
                    l_packCount++;
                }
            }
            
            SaveHandlerManager.Instance.Save<int>("SOOT_BOARD_PACKS_COUNT", l_packCount);
        }
        
        public IEnumerator Load()
        {
            // The button states are read into locals and applied later, because the applied state
            // depends on ENTERING_RIFT.
            ExploreButtonState l_state = default, l_lastState = default, l_stateBeforeRift = default;
            SaveReference l_ref = null;
            SaveHandlerManager.Instance.Load<bool>("EXPLORATION_FIRST_ROUTE", ref m_firstRoute);
            SaveHandlerManager.Instance.Load<bool>("EXPLORING", ref IsExploring.EXPLORING);
            SaveHandlerManager.Instance.Load<bool>("ENTERING_RIFT", ref IsExploring.ENTERING_RIFT);
            SaveHandlerManager.Instance.Load<ExploreButtonState>("EXPLORATION_BUTTON_STATE", ref l_state);
            SaveHandlerManager.Instance.Load<ExploreButtonState>("EXPLORATION_BUTTON_LAST_STATE", ref l_lastState);
            SaveHandlerManager.Instance.Load<ExploreButtonState>("EXPLORATION_BUTTON_STATE_BEFORE_RIFT", ref l_stateBeforeRift);
            SaveHandlerManager.Instance.Load<bool>("EXPLORATION_FORCE_RETURN_TO_HUB", ref m_forceReturnToHub);
            SaveHandlerManager.Instance.Load<bool>("EXPLORATION_ENDGAME_RETURN", ref m_endGameReturn);
            SaveHandlerManager.Instance.Load<List<RouteDataConfig>>("CORRUPTED_ROUTES", ref m_corruptedPoints);
            SaveHandlerManager.Instance.Load<List<RouteDataConfig>>("ROUTES_TO_CORRUPT", ref m_pointsToCorrupt);
            SaveHandlerManager.Instance.Load<int>("DAY_COUNTER", ref m_dayCounter);
            SaveHandlerManager.Instance.Load<int>("DAY_INTERVAL", ref m_interval);
            SaveHandlerManager.Instance.Load<int>("ROUTE_COUNT_TO_CORRUPT", ref m_routesToCorrupt);
            SaveHandlerManager.Instance.Load<List<RouteDataConfig>>("ALREADY_ENABLED_ROUTES", ref m_alreadyEnabledPoints);
            // A null reference leaves currentSootRoute as it was.
            SaveHandlerManager.Instance.Load("CURRENT_SOOT_ROUTE", ref l_ref);
            if (l_ref != null)
            {
                currentSootRoute = l_ref.Reference as RouteDataConfig;
            }

            SaveHandlerManager.Instance.Load("PREVIOUS_SOOT_ROUTE", ref l_ref);
            if (l_ref != null)
            {
                m_previousSootRoute = l_ref.Reference as RouteDataConfig;   
            }
            SaveHandlerManager.Instance.Load<Vector3>("SOOT_RIFT_CARD_POSITION", ref routeCardLastPosition);

            // The key's presence alone tells the AP loop to keep the loaded amount rather than
            // reset it.
            if(SaveHandlerManager.Instance.HasKey("CURRENT_AP_AMOUNT"))
            {
                m_loadedAp = true;
            }

            SaveHandlerManager.Instance.Load<float>("CURRENT_AP_AMOUNT", ref currentAPAmount);
            yield return UIManager.Instance.APBarUI.Load();

            if (SaveHandlerManager.Instance.HasKey("EXPLORATION_BUTTON_STATE"))
            {
                // A save taken while entering a rift restores the button state from before the
                // rift.
                if (IsExploring.ENTERING_RIFT)
                {
                    l_state = l_stateBeforeRift;
                }

                UIManager.Instance.LoadExploreButtonState(l_state, l_lastState);
            }

            // A pending forced return is replayed through LoadReturnToHub, queued with
            // SaveHandlerManager to run between load orders.
            if (m_forceReturnToHub)
            {
                SaveHandlerManager.Instance.AddActionBetweenLoadOrders(10, LoadReturnToHub);
            }
        }

        void LoadReturnToHub()
        {
            // Does nothing unless the loaded state is still exploring.
            if (!IsExploring.EXPLORING)
            {
                return;
            }

            // An end-game save returns with no prompt. The flag is cleared, then onReturnToHub and
            // OnEndGameReturnToHub are raised.
            if (m_endGameReturn)
            {
                m_endGameReturn = false;
                
                onReturnToHub?.Invoke();
                OnEndGameReturnToHub?.Invoke();
                return;
            }

            // Otherwise the return goes through the cancel path, which sets the force flag and
            // shows the return prompt.
            CancelKeepExploringEventListener();
        }

        public void SetAsAlreadyEnabled(RouteDataConfig routeDataConfig)
        {
            // Records routes only when m_allEnabledRoutesAsInitial is set, and ignores duplicates.
            if (!m_allEnabledRoutesAsInitial)
            {
                return;
            }
                
            if (!m_alreadyEnabledPoints.Contains(routeDataConfig))
            {
                m_alreadyEnabledPoints.Add(routeDataConfig);
            }
        }

        #region RESTART GAME AND GO TO CREDITS

        /// <summary>
        /// Handle game ended
        /// </summary>
        void HandleGameEnded()
        {
            // Runs the end-game sequence as a coroutine.
            StartCoroutine(SaveGameAndGoToCredits());
        }


        /// <summary>
        /// Save game and go to credits
        /// </summary>
        IEnumerator SaveGameAndGoToCredits()
        {
            // Waits for the global queue to drain plus two frames, then for any running autofill
            // to finish, before starting its own.
            while (QueueGlobal.IsQueueRunning)
            {
                yield return null;
            }

            yield return null;
            yield return null;

            bool l_endAutoFill = false;
            
            yield return new WaitUntil(() => l_autofillRoutine == null);
            
            StartAutofill(()=>
            {
                // The current board takes the hub's route data. The force and end-game flags are
                // set so that a load of the save below goes through LoadReturnToHub's end-game
                // branch.
                Board.Current.routeDataConfig = Board.Hub.routeDataConfig;
                
                m_forceReturnToHub = true;
                m_endGameReturn = true;
                TeamManager.Instance.EndCombats();
                GameTime.ForcePause(true);
                UIManager.Instance.TimeUI.Refresh(false);
                SetActionApCost(false);
                
                // The trainer card, badges and backpack contents are brought to the current board,
                // and every card now on it is gathered for filtering.
                CardCreator.Instance.SetIsInHub();
                CardCreator.Instance.BringTrainerCardToCurrentBoard(Vector3.zero);
                CardCreator.Instance.BringBadgesToCurrentBoard(Vector3.zero);
                
                CardCreator.Instance.BringCardsToCurrentBoard(UIManager.Instance.GetCardsGOsFromBackpackSlots());
                l_cardsToBring = CardsInBoardManager.Instance.GetCards();

                if (l_cardsToBring != null)
                {
                    for (int i = l_cardsToBring.Count - 1; i >= 0; i--)
                    {
                        // Entries without a card or behaviour are dropped before their tags are
                        // read.
                        if (l_cardsToBring[i]?.CardBehavior == null)
                        {
                            l_cardsToBring.RemoveAt(i);
                            continue;
                        }
                        
                        // Uses the same tag filter as a rift close without StackBadge, and only
                        // removes cards from the list, without despawning them. A card tagged only
                        // StackBadge is therefore not re-brought.
                        if(!l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Solbevio) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Egg) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Cigogne) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Equipment) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Badge) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.Player_Overworld) &&
                           !l_cardsToBring[i].CardBehavior.Tag.HasFlag(CardTag.SootBreaker))
                        {
                            l_cardsToBring.RemoveAt(i);
                        }
                    }

                    for (int i = 0; i < l_cardsToBring.Count; i++)
                    {
                        if (l_cardsToBring[i] == null)
                        {
                            continue;
                        }
                        
                        // Kept cards are purified and brought to the current board without the
                        // flag set at this call.
                        l_cardsToBring[i].Purify();
                        CardCreator.Instance.BringCardToCurrentBoard(l_cardsToBring[i], Vector3.zero, false);
                    }
                }

                CardCreator.Instance.UnloadUnusedRouteBoard();
                
                SootManager.Instance.SetSootRift(false, null);
                
                // Unblocks the coroutine once the board holds only the kept cards.
                l_endAutoFill = true;
            });
            
            yield return new WaitUntil(() => l_endAutoFill);
            
            // The game is saved before the credits load, so it holds the end-game return state.
            yield return SaveHandlerManager.Instance.SaveGame();

            // The credits scene loads when the 0.2 second fade has finished.
            UIScreenFade.Instance.Show(0.2f, () =>
            {
                SceneManager.LoadScene("SCN_Credits");
            });
        }

        /// <summary>
        /// Inspector button that fades and loads the credits scene without saving or moving any
        /// cards.
        /// </summary>
        [Button]
        void DebugGoToCredits()
        {
            UIScreenFade.Instance.Show(0.2f, () =>
            {
                SceneManager.LoadScene("SCN_Credits");
            });
        }

        #endregion
    }
}
