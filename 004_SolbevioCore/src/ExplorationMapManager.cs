/*
 * Runs the exploration map: it opens and closes the map, tracks which point the player stands on,
 * decides which points can be travelled to, animates travel and unlocks, and saves map state.
 * Start subscribes to card, board, badge and exploration events, hooks each point's click and soot
 * events, enables the hub and default points and places the player. m_currentPoint indexes
 * m_points and is read by almost every handler, from found cards and rituals to route lookup.
 * Opening the map refreshes reachability, then MapAnimationsSequence plays queued soot and unlock
 * animations before handing control back. Choosing a point animates a walk or teleport, calls
 * SetPlayerPosition, then asks ExplorationManager to explore it.
 */
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.Core
{
    public class ExplorationMapManager : Singleton<ExplorationMapManager>, ISaveAndLoad
    {
        /// <summary>
        /// A point's index in this list is its ID: m_currentPoint, GetPointID and the save keys
        /// EXPLORATION_MAP_POINT_{i} all use it, so the order must stay the same between saving and
        /// loading.
        /// </summary>
        [SerializeField] List<ExplorationPointBehaviour> m_points = new();
        /// <summary>
        /// Route state is saved under EXPLORATION_MAP_ROUTE_{i} by index, so UpdateRoutes or any
        /// reordering changes which saved data each route gets.
        /// </summary>
        [SerializeField] List<ExplorationRouteBehaviour> m_routes = new();
        /// <summary>
        /// Filled without duplicates by HandlePointBecameSoot. Points in this list but not in
        /// m_knownSootPoints are the ones whose soot animation is still to play.
        /// </summary>
        [SerializeField] List<ExplorationPointBehaviour> m_sootPoints = new();
        /// <summary>
        /// A soot point is added only when its entry animation completes in PlayAnimSootPoints.
        /// After that, GetNewSootPoints no longer counts it.
        /// </summary>
        [SerializeField] List<ExplorationPointBehaviour> m_knownSootPoints = new();
        [SerializeField] GameObject m_mapPanel = null;
        [SerializeField] Transform m_background = null;
        [SerializeField] ExplorationPlayerBehaviour m_explorationPlayer = null;
        /// <summary>
        /// Index into m_points of the player's point. Start sets it to the hub unless state was
        /// loaded, and SetPlayerPosition and Load also set it.
        /// </summary>
        int m_currentPoint;
        ExplorationPointBehaviour m_hubPoint;
        ExplorationPointBehaviour m_selectedExplorationPoint;
        /// <summary>
        /// Set when a trip starts and cleared only when the map closes, so OnGoToExplorationButton
        /// ignores further choices until then. It is saved and loaded.
        /// </summary>
        bool m_exploring;
        bool m_loaded;
        /// <summary>
        /// Set by the static end-game event. Start consumes it to put the player on the hub even
        /// when a saved point was loaded.
        /// </summary>
        bool m_pendingHubReset;

        [Header("Animations")]
        [SerializeField] float m_playerMoveDuration = 1.5f;
        /// <summary>
        /// Queue of route/card pairs filled by AddRouteCardToEnable. It is saved, replayed by
        /// PlayAnimRoutesEnabling the next time the map opens, and then cleared.
        /// </summary>
        public List<(RouteDataConfig, CardDataConfig)> m_routesToEnable = new();
        /// <summary>
        /// Applied as the camera stage limits while the map is open. Closing the map restores the
        /// current board's limits.
        /// </summary>
        [SerializeField] Vector2 m_mapCameraLimits;
        /// <summary>
        /// Seconds waited before each camera focus in the unlock animations. Half of it is also
        /// waited after each soot animation.
        /// </summary>
        private float l_camMovementSpeed = 1f;
        /// <summary>
        /// Cached 0.25 s wait that every step of AnimatePlayerTeleport yields.
        /// </summary>
        private WaitForSeconds l_camMoveSpeed = new(0.25f);
 

        private void OnEnable()
        {
            // The event is static, so it is hooked on enable rather than through an instance in
            // Start. The handler only sets a flag, which Start reads.
            ExplorationManager.OnEndGameReturnToHub += HandleOnEndGameReturnToHub;
        }

        private void OnDisable()
        {
            ExplorationManager.OnEndGameReturnToHub -= HandleOnEndGameReturnToHub;
        }

        private void HandleOnEndGameReturnToHub()
        {
            m_pendingHubReset = true;
        }

        public List<ExplorationRouteBehaviour> Routes => m_routes;
        public List<ExplorationPointBehaviour> Points => m_points;
        public int BadgeCount => BadgesManager.Instance.BadgesCount;
        /// <summary>
        /// True from the start of MapAnimationsSequence until its final camera callback.
        /// OnGoToExplorationButton refuses travel while it is true.
        /// </summary>
        public bool Animating { get; private set; }

        protected override IEnumerator Start()
        {
            yield return base.Start();

            // These handlers all act on m_points[m_currentPoint], so rituals, captures and created
            // cards are credited to whichever point the player currently stands on.
            CardCreator.Instance.onAddCardToBoard += VerifyStackaRitual;
            CardsInBoardManager.Instance.OnCaptured += VerifyStackaCapture;
            ExplorationManager.Instance.onReturnToHub += ResetMap;
            ExplorationManager.Instance.onCompleteRouteTask += AddRouteCardToEnable;
            CardCreator.Instance.onCreateCard += OnCreateCard;
            BadgesManager.Instance.onAddBadge += VerifyRouteBadges;

            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(ChangeInputMode);

            // Closes the map at startup with p_resumeGame false, so in-game inputs and GameTime
            // are left alone. The panel is not active at this point, so no sound plays.
            ToggleOpenMap(false, false, false);
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i].OnClick += HandleExplorationPointClicked;
                m_points[i].OnPointWillBecomeSoot += HandlePointBecameSoot;
                // The hub is enabled, and m_currentPoint is set to it only when Load has not
                // already supplied a saved index.
                if (m_points[i].RouteData == ExplorationManager.Instance.HubRoute)
                {
                    m_points[i].EnablePoint(true);

                    if (!m_loaded)
                        m_currentPoint = i;
                    m_hubPoint = m_points[i];
                }
                else
                {
                    // Default routes start enabled and reachable. Every non-hub point, default or
                    // not, then fills its cards to find, passing m_loaded.
                    if (ExplorationManager.Instance.IsDefaultRoute(m_points[i].RouteData))
                    {
                        m_points[i].EnablePoint(false, true);
                        m_points[i].CanMoveToByRoute = true;
                        m_points[i].CanMoveTo();
                    }

                    m_points[i].PopulateCardsToBeFound(m_loaded);
                }
            }

            // A pending end-game return wins over any loaded point.
            if (m_pendingHubReset)
            {
                m_pendingHubReset = false;
                m_currentPoint = GetPointID(m_hubPoint);
            }

            // Besides moving the player, SetPlayerPosition recomputes CanMoveToByRoute for every
            // point, which depends on the current point.
            SetPlayerPosition(m_points[m_currentPoint]);
            for (int i = 0; i < m_routes.Count; i++)
            {
                m_routes[i].OnUnblockRoute += OnUnblockRoute;
            }
            UpdateMap();
            // The lambda reads m_selectedExplorationPoint when the button is clicked, not when it
            // is subscribed, so it always travels to the latest selection.
            UIManager.Instance.MapUI.OnGoToRouteButtonClicked += () => OnGoToExplorationButton(m_selectedExplorationPoint);
        }

        protected override void OnDestroy()
        {
            // Only the static control-scheme listener added in Start is removed before the
            // singleton teardown.
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(ChangeInputMode);
            base.OnDestroy();
        }

        /// <summary>
        /// Acts only while the map UI is active. Gamepad mode gets UI navigation plus the system
        /// menu with in-game inputs off, and other modes get in-game inputs with keyboard commands
        /// and UI navigation off.
        /// </summary>
        void ChangeInputMode(InputModeGlobal.InputMode p_mode)
        {
            if (UIManager.Instance.MapUI.isActiveAndEnabled)
            {
                if (p_mode == InputModeGlobal.InputMode.GAMEPAD)
                {
                    InputManager.DisableInGameInputs();
                    InputManager.EnableCommand(InputManager.Command.SystemMenu);

                    if (!InputManager.IsEnableUINavigation)
                    {
                        InputManager.EnableUINavigationInputs();
                    }
                }
                else
                {
                    if (InputManager.IsEnableUINavigation)
                    {
                        InputManager.DisableUINavigationInputs();
                    }

                    InputManager.EnableInGameInputs();
                    InputManager.DisableKeyboardCommands();
                }
            }
        }

        void VerifyStackaRitual(Card p_card, Boards.Board p_board)
        {
            // Only cards added to the current board count toward the current point's ritual check.
            if (p_board == Boards.Board.Current)
            {
                m_points[m_currentPoint].VerifyStackaRitual(p_card);
            }
        }

        void VerifyStackaCapture(Combat.Fighter p_fighter)
        {
            m_points[m_currentPoint].VerifyStackaCapture(p_fighter);
        }

        public void HandleBackgroundClicked()
        {
            // Does nothing when nothing is selected or while the go-to button is animating.
            // Otherwise it hides the button, unselects every selected point and clears the
            // selection. The gamepad hover loop also calls it when the cursor leaves a point.
            if (m_selectedExplorationPoint != null && !UIManager.Instance.MapUI.IsAnimatingGoToRouteButton)
            {
                UIManager.Instance.MapUI.SetGoToRouteButtonState(false);

                for (int i = 0; i < m_points.Count; i++)
                {
                    if (m_points[i].IsSelected)
                    {
                        m_points[i].UnselectRoute();
                    }
                }

                m_selectedExplorationPoint = null;
            }
        }

        void HandleExplorationPointClicked(ExplorationPointBehaviour p_clickedExplorationPoint)
        {
            // The clicked point's IsSelected is read here, so a click that deselects it clears the
            // selection. The loop then unselects every other point, leaving the clicked one as the
            // only selection.
            m_selectedExplorationPoint = p_clickedExplorationPoint.IsSelected ? p_clickedExplorationPoint : null;

            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i] != p_clickedExplorationPoint && m_points[i].IsSelected)
                {
                    m_points[i].UnselectRoute();
                }
            }
        }

        Vector3 l_tempPosition;
        public void SetMapPosition(Vector2 p_position)
        {
            // Keeps the map's own z and replaces only x and y.
            l_tempPosition.z = this.transform.position.z;
            l_tempPosition.x = p_position.x;
            l_tempPosition.y = p_position.y;

            this.transform.position = l_tempPosition;
        }

        public Vector2 GetMapPosition()
        {
            return transform.position;
        }

        public void ToggleOpenMap(bool p_open, bool p_showGameUI, bool p_resumeGame = true)
        {
            if (p_open)
            {
                // Opening refreshes the character before anything else.
                UpdateCharacter();
                for (int i = 0; i < m_points.Count; i++)
                {
                    // Reachability is computed first because VerifyIfPointIsVisible reads the
                    // CanMoveToByRoute value that CanTakeRouteToPoint writes. The route output is
                    // discarded.
                    CanTakeRouteToPoint(m_points[i], out l_route);
                    VerifyIfPointIsVisible(m_points[i]);
                }

                CameraBehaviour.Instance.StageLimits = m_mapCameraLimits;
                // Board colliders are turned off so clicks reach the map instead of the board.
                BoardManager.Instance.SetEnabledBoardCollidersState(false);

                GameTime.Pause(true);
                ScreenText.Instance.Hide();

                #region Camera and UI
                // The map is placed at the current board's position before the camera switches to
                // the map background.
                this.transform.position = Boards.Board.Current.transform.position;
                CameraBehaviour.Instance.ChangeBoard(m_background, null, true);
                UIManager.Instance.ChangeToMapUI();
                #endregion

                // In-game inputs stay off here. The final camera callback of MapAnimationsSequence
                // turns inputs back on for the active control scheme.
                InputManager.DisableInGameInputs();
                StartCoroutine(MapAnimationsSequence());
                // The handle is kept so that closing the map can stop this endless loop.
                m_manageGamepadHoverCoroutine = StartCoroutine(ManageMapHover());
            }
            else
            {
                if (InputManager.IsEnableUINavigation)
                {
                    InputManager.DisableUINavigationInputs();
                }

                // Fallback orthographic size used when there is no camera or no current board to
                // measure.
                float l_orthoSize = 6f;
                if (CameraBehaviour.Instance != null && Boards.Board.Current != null)
                {
                    CameraBehaviour.Instance.StageLimits = Boards.Board.Current.Limits;
                    l_orthoSize = CameraBehaviour.Instance.CalcultateMaxOrthoSize();
                }

                BoardManager.Instance.SetEnabledBoardCollidersState(true);

                m_selectedExplorationPoint = null;
                UIManager.Instance.MapUI.SetGoToRouteButtonState(false);
                // Closing always clears m_exploring, which lets the player travel again next time
                // the map opens.
                m_exploring = false;

                // With p_resumeGame false, GameTime stays paused and in-game inputs stay off.
                // Start calls it this way.
                if (p_resumeGame)
                {
                    InputManager.EnableInGameInputs();
                    InputManager.EnableKeyboardCommands();
                    GameTime.Resume();
                }

                if (p_showGameUI)
                {
                    UIManager.Instance.ChangeToGameStartUI();
                }
                else
                {
                    UIManager.Instance.HideMapUI(p_resumeGame);
                }

                // The camera refocus on the board is skipped during a tutorial or a camera
                // transition.
                if (!Tutorial.DISPLAYING && !MainCamera.TRANSITION_ANIMATING && CameraBehaviour.Instance != null && Boards.Board.Current != null)
                {
                    CameraBehaviour.Instance.FocusOn(Boards.Board.Current.gameObject.transform.position, l_orthoSize, null, true);
                }

                // Null when the map was never opened or was already closed.
                if (m_manageGamepadHoverCoroutine != null)
                {
                    StopCoroutine(m_manageGamepadHoverCoroutine);
                    m_manageGamepadHoverCoroutine = null;
                }
            }

            // The sound plays only when the panel actually changes state, so closing an already
            // closed map is silent.
            if (p_open != m_mapPanel.activeInHierarchy)
            {
                AudioManager.Instance.Play(SFX.OpenCloseMap);
            }

            m_mapPanel.SetActive(p_open);
            IsMapOpen.MAP_OPEN = p_open;
        }

        Coroutine m_manageGamepadHoverCoroutine;
        Vector2 l_mouseWorldPos;
        ExplorationPointBehaviour l_hoveredPoint;
        ExplorationPointBehaviour l_newHoveredPoint;
        /// <summary>
        /// Scratch fields shared by the coroutines. l_wait is set true before a camera focus and
        /// cleared in its callback while the coroutine polls it. l_route receives
        /// CanTakeRouteToPoint's output, which OnGoToExplorationButton reads right after the call.
        /// </summary>
        IEnumerator l_cardAnim;
        bool l_wait;
        ExplorationRouteBehaviour l_route;
        ExplorationRouteBehaviour l_routePos;
        Card l_animCard;
        Vector3 l_toPos;
        CardJumpAnimation l_jumpAnimation;
        /// <summary>
        /// Loops once per frame until it is stopped on close, and acts only in gamepad mode. It
        /// finds which point's collider lies under the cursor, gives that point hover and clicks
        /// it, and turns leaving a point into a background click.
        /// </summary>
        IEnumerator ManageMapHover()
        {
            l_hoveredPoint = null;
            l_newHoveredPoint = null;

            while (true)
            {
                yield return null;

                if (InputManager.InGamepadMode)
                {
                    bool l_foundPoint = false;
                    for (int i = 0; i < m_points.Count; i++)
                    {
                        l_mouseWorldPos = MainCamera.CAMERA.ScreenToWorldPoint(InputManager.CursorPosition);

                        // A point matches only when the single collider OverlapPoint returns at
                        // the cursor is that point's own collider.
                        if (Physics2D.OverlapPoint(l_mouseWorldPos) == m_points[i].Collider)
                        {
                            l_newHoveredPoint = m_points[i];
                            l_foundPoint = true;
                            break;
                        }
                    }

                    // l_newHoveredPoint is not reset when nothing is found. After a point hovered
                    // for several frames is left, it still holds that point, so the else branch
                    // handles the leave; after a one-frame hover it keeps its null from the
                    // hand-off, so the first branch does.
                    if (l_newHoveredPoint != l_hoveredPoint)
                    {
                        if (l_hoveredPoint != null)
                        {
                            l_hoveredPoint.SetHover(false);
                        }

                        l_hoveredPoint = l_newHoveredPoint;
                        l_newHoveredPoint = null;

                        if (l_hoveredPoint != null)
                        {
                            l_hoveredPoint.SetHover(true);
                            // Hovering also clicks the point, so with a gamepad the selection
                            // follows the cursor without a button press.
                            l_hoveredPoint.ClickRoute();
                        }
                        else
                        {
                            HandleBackgroundClicked();
                        }
                    }
                    else if (!l_foundPoint)
                    {
                        if(l_hoveredPoint != null)
                        {
                            l_hoveredPoint.SetHover(false);
                            l_hoveredPoint = null;

                            HandleBackgroundClicked();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts soot points not yet known. For example, with soot points [A, B, C] and known [A],
        /// it returns 2.
        /// </summary>
        public int GetNewSootPoints()
        {
            int l_count = 0;
            for (int i = 0; i < m_sootPoints.Count; ++i)
            {
                if (!m_knownSootPoints.Contains(m_sootPoints[i]))
                {
                    ++l_count;
                }
            }
            return l_count;
        }

        IEnumerator MapAnimationsSequence()
        {
            Animating = true;

            // The close button stays disabled until the final camera callback below.
            UIManager.Instance.MapUI.CloseMapButton.interactable = false;

            #region Soot Points
            // Soot animations play before route unlocks, and each one runs to completion before
            // the next step starts.
            if(GetNewSootPoints() > 0)
                yield return StartCoroutine(PlayAnimSootPoints());
            #endregion

            #region Routes
            if(m_routesToEnable.Count > 0)
                yield return StartCoroutine(PlayAnimRoutesEnabling());
            #endregion

            // Refreshes every point and route once after all animations, before the camera focuses
            // on the player.
            UpdateMap();

            /// <summary> Focus in on player position </summary>
            CameraBehaviour.Instance.FocusOn(m_explorationPlayer.transform.position, 7, delegate
            {
                // Runs when the camera reaches the player. It restores the close button and sets
                // inputs the same way ChangeInputMode does for the current scheme, then clears
                // Animating.
                UIManager.Instance.MapUI.CloseMapButton.interactable = true;

                if (InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                {
                    InputManager.EnableInGameInputs();
                }
                else if(!InputManager.IsEnableUINavigation)
                {
                    InputManager.EnableUINavigationInputs();
                }

                InputManager.DisableKeyboardCommands();
                InputManager.EnableCommand(InputManager.Command.SystemMenu);
                Animating = false;
            }, true);
        }

        void UpdateCharacter()
        {
            m_explorationPlayer.SetupPlayer();
        }

        /// <summary>
        /// For each queued pair, an End unlocker reveals the point whose RouteData matches, and any
        /// other unlocker opens the first blocked route that accepts that route data. Each reveal
        /// waits, focuses the camera with size 7 and acts in the focus callback. Only the first
        /// match per entry is used.
        /// </summary>
        IEnumerator PlayAnimRoutesEnabling()
        {
            for (int i = 0; i < m_routesToEnable.Count; i++)
            {
                if (m_routesToEnable[i].Item1.routeUnlocker != RouteUnlocker.End)
                {
                    for (int j = 0; j < m_routes.Count; ++j)
                    {
                        if (m_routes[j].IsBlocked && m_routes[j].CanUnlockRoute(m_routesToEnable[i].Item1))
                        {

                            yield return new WaitForSeconds(l_camMovementSpeed);
                            l_wait = true;
                            CameraBehaviour.Instance.FocusOn(m_routes[j].BlockerPosition, 7, delegate
                            {
                                l_wait = false;
                                // The callback reads j. It still holds this route's index, because
                                // the coroutine waits on l_wait and then breaks before j can
                                // change.
                                m_routes[j].UnlockRoute();
                            }, true);

                            while (l_wait)
                            {
                                yield return null;
                            }

                            break;
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < m_points.Count; ++j)
                    {
                        if (m_points[j].RouteData == m_routesToEnable[i].Item1)
                        {
                            yield return new WaitForSeconds(l_camMovementSpeed);
                            l_wait = true;
                            CameraBehaviour.Instance.FocusOn(m_points[j].transform.position, 7, delegate
                            {
                                l_wait = false;
                                // The point is enabled and its reachability recomputed before its
                                // unlock animation plays, and the map refreshes when that
                                // animation ends.
                                m_points[j].EnablePoint(false);
                                CanTakeRouteToPoint(m_points[j], out l_route);
                                m_points[j].TriggerPointUnlockedAnimation(() => UpdateMap());
                            }, true);

                            while (l_wait)
                            {
                                yield return null;
                            }

                            break;
                        }
                    }
                }
            }

            // Cleared only after every entry has played, including entries restored by Load.
            m_routesToEnable.Clear();

            // CanMoveTo is re-evaluated on every point now that routes and points may have
            // unlocked.
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i].CanMoveTo();
            }

            yield return new WaitForSeconds(l_camMovementSpeed);
            // This callback restores inputs but leaves Animating alone. MapAnimationsSequence
            // resumes after this coroutine returns and clears it in its own final callback.
            CameraBehaviour.Instance.FocusOn(m_explorationPlayer.transform.position, 7, delegate
            {
                if (InputModeGlobal.CURRENT_INPUT_MODE != InputModeGlobal.InputMode.GAMEPAD)
                {
                    InputManager.EnableInGameInputs();
                }
                else if (!InputManager.IsEnableUINavigation)
                {
                    InputManager.EnableUINavigationInputs();
                }

                InputManager.EnableCommand(InputManager.Command.SystemMenu);
                InputManager.DisableKeyboardCommands();
            }, true);
        }

        /// <summary>
        /// For each soot point not yet known, it waits, focuses the camera, plays the sound and the
        /// entry animation, then waits half a step and for the camera callback before moving on.
        /// </summary>
        IEnumerator PlayAnimSootPoints()
        {
            for (int i = 0; i < m_sootPoints.Count; ++i)
            {
                if (!m_knownSootPoints.Contains(m_sootPoints[i]))
                {
                    // Copied into a local declared inside the loop, so each lambda below captures
                    // its own point.
                    ExplorationPointBehaviour l_sootPoint = m_sootPoints[i];
                    yield return new WaitForSeconds(l_camMovementSpeed);
                    l_wait = true;
                    CameraBehaviour.Instance.FocusOn(l_sootPoint.transform.position, 7, delegate
                    {
                        l_wait = false;
                        UpdateMap();
                    }, true);

                    AudioManager.Instance.Play(SFX.SootRouteAppear);
                    // The point turns to soot and becomes known only when the entry animation
                    // reports completion.
                    yield return l_sootPoint.BecameSootAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                    {
                        l_sootPoint.TurnSoot();
                        m_knownSootPoints.Add(m_sootPoints[i]);
                    });
                    yield return new WaitForSeconds(l_camMovementSpeed / 2);

                    while (l_wait)
                    {
                        yield return null;
                    }
                }
            }
        }

        /// <summary>
        /// The Button attribute from NaughtyAttributes exposes this in the inspector. Points are
        /// refreshed before routes.
        /// </summary>
        [Button]
        public void UpdateMap()
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i].UpdatePoint();
            }

            for (int i = 0; i < m_routes.Count; i++)
            {
                m_routes[i].UpdateRoute();
            }
        }

        public void OnGoToExplorationButton(ExplorationPointBehaviour p_explorationPoint)
        {
            // Each guard silently ignores the request: no point, a trip already running,
            // animations playing, or the point the player is already on.
            if (p_explorationPoint == null)
                return;

            if (m_exploring)
                return;

            if (Animating)
                return;

            if (p_explorationPoint == m_points[m_currentPoint])
                return;


            // && short-circuits, so CanTakeRouteToPoint runs only when CanMoveTo() is true. A null
            // route, returned on the debug path and the two hub paths when no route connects the
            // points, leads to a teleport instead of a walk.
            if (p_explorationPoint.CanMoveTo() && CanTakeRouteToPoint(p_explorationPoint, out l_route))
            {
                m_exploring = true;

                if (l_route != null)
                {
                    StartCoroutine(AnimatePlayerMovement(l_route, p_explorationPoint));
                }
                else
                {
                    StartCoroutine(AnimatePlayerTeleport(p_explorationPoint));
                }

                // Hidden once a trip starts.
                UIManager.Instance.ToggleContinueExploringButton(false);
            }
        }

        private IEnumerator OnSelectPoint()
        {
            // By now SetPlayerPosition has already moved m_currentPoint to the destination, so
            // exploration starts there.
            yield return new WaitForSeconds(0.1f);
            ExplorationManager.Instance.StartPointExploration(m_points[m_currentPoint]);
        }

        /// <summary>
        /// The rules are checked in order, and all but the debug one also write
        /// p_explorationPoint.CanMoveToByRoute. p_route is always filled by GetRoute first, even
        /// when it ends up unused.
        /// </summary>
        private bool CanTakeRouteToPoint(ExplorationPointBehaviour p_explorationPoint, out ExplorationRouteBehaviour p_route)
        {
            p_route = GetRoute(p_explorationPoint);

            // CODE ONLY EXECUTED IN DEBUG MODE
            if (p_explorationPoint.DebugEnabled)
            {
                return true;
            }

            // From the hub a default route always returns true, but it is reachable only with
            // enough badges and, when it needs one, a completed Great Odem totem. For example, a
            // route needing 3 badges with 2 earned sets CanMoveToByRoute to false yet still
            // returns true.
            if (m_points[m_currentPoint] == m_hubPoint && ExplorationManager.Instance.IsDefaultRoute(p_explorationPoint.RouteData))
            {
                p_explorationPoint.CanMoveToByRoute = BadgesManager.Instance.BadgesCount >= p_explorationPoint.RouteData.badgesToUnlock && (!p_explorationPoint.RouteData.unlockWithOdem || SootManager.Instance.GreatOdemTotemCompleted);
                return true;
            }

            // From the hub, routes already enabled by ExplorationManager are enabled and marked
            // reachable.
            if (m_points[m_currentPoint] == m_hubPoint && ExplorationManager.Instance.AlreadyEnabledRoutes.Contains(p_explorationPoint.RouteData))
            {
                p_explorationPoint.EnablePoint(false);
                p_explorationPoint.CanMoveToByRoute = true;
                return true;
            }

            // Away from these hub cases, the current point must hold the target's route card.
            // Otherwise the target is unreachable even when a route connects them.
            if (!m_points[m_currentPoint].HasCard(p_explorationPoint.RouteData))
            {
                p_explorationPoint.CanMoveToByRoute = false;
                return false;
            }

            else if (p_route != null)
            {
                // With the card, a route joining the two points must exist and be unblocked.
                if (p_route.IsBlocked)
                {
                    p_explorationPoint.CanMoveToByRoute = false;
                    return false;
                }

                p_explorationPoint.CanMoveToByRoute = true;
                return true;
            }

            p_explorationPoint.CanMoveToByRoute = false;
            return false;
        }

        private void VerifyIfPointIsVisible(ExplorationPointBehaviour p_explorationPoint)
        {
            // Only points flagged hideIfLocked are affected. The point and the first route whose
            // PointB is that point are shown or hidden according to the CanMoveToByRoute value
            // computed beforehand.
            if (p_explorationPoint.RouteData.hideIfLocked)
            {
                p_explorationPoint.gameObject.SetActive(p_explorationPoint.CanMoveToByRoute);
                for (int i = 0; i < m_routes.Count; i++)
                {
                    if (m_routes[i].PointB == p_explorationPoint)
                    {
                        m_routes[i].gameObject.SetActive(p_explorationPoint.CanMoveToByRoute);
                        break;
                    }
                }
            }
        }

        private ExplorationRouteBehaviour GetRoute(ExplorationPointBehaviour p_explorationPoint)
        {
            // Returns the first route that HasPoints reports as joining the target and the current
            // point, or null when none does.
            for (int i = 0; i < m_routes.Count; ++i)
            {
                if (m_routes[i].HasPoints(p_explorationPoint, m_points[m_currentPoint]))
                {
                    return m_routes[i];
                }
            }
            return null;
        }

        private void SetPlayerPosition(ExplorationPointBehaviour p_explorationPoint)
        {
            // Moves the player marker, updates the index, then recomputes reachability for every
            // point, because the rules in CanTakeRouteToPoint depend on the current point.
            m_explorationPlayer.SetPlayerPosition(p_explorationPoint.GetCenterPosition());
            m_currentPoint = GetPointID(p_explorationPoint);

            for (int i = 0; i < m_points.Count; ++i)
            {
                CanTakeRouteToPoint(m_points[i], out l_routePos);
            }
        }

        private int GetPointID(ExplorationPointBehaviour p_explorationPoint)
        {
            // Linear search by reference. It returns -1 when the point is not in m_points.
            for (int i = 0; i < m_points.Count; ++i)
            {
                if (m_points[i] == p_explorationPoint)
                {
                    return i;
                }
            }
            return -1;
        }

        private void OnUnblockRoute(ExplorationRouteBehaviour p_route)
        {
            // Both ends of the newly unblocked route are re-checked before the map refresh, and
            // PointB then shows its arrow.
            CanTakeRouteToPoint(p_route.PointA, out l_routePos);
            CanTakeRouteToPoint(p_route.PointB, out l_routePos);
            UpdateMap();
            p_route.PointB.SetArrowState(true);
        }

        private void AddRouteCardToEnable(CardDataConfig p_card, RouteDataConfig p_route, Vector3 p_position)
        {
            // A null card is ignored.
            if (p_card == null)
                return;

            // Soot-themed routes that don't use the default corruption level open the soot-rift
            // preparation instead of being queued, and nothing happens when a rift is already
            // being explored.
            if (!p_route.m_useDefaultRoutesCorruptionLevel && p_route.wallsTheme == Environment.Soot)
            {
                if (IsExploring.SOOT_RIFT)
                    return;

                IsExploring.ENTERING_RIFT = true;
                UIManager.Instance.ExploreUI.SetStateBeforeSoot();
                ExplorationManager.Instance.currentSootRoute = p_route;
                UIManager.Instance.ExploreUI.ShowExplorePreparation(false, p_sootRift: true);
            }
            else
            {
                // All other routes are queued for the next map opening. End-unlocker routes also
                // show the continue button, and the card then flies toward that button.
                m_routesToEnable.Add((p_route, p_card));

                if (p_route.routeUnlocker == RouteUnlocker.End)
                {
                    UIManager.Instance.ToggleContinueExploringButton(true);
                }

                StartCoroutine(AnimCardToMap(p_card, p_position));
            }
        }

        IEnumerator AnimCardToMap(CardDataConfig p_card, Vector3 p_position)
        {
            // Waits one frame, then reads the continue button's world position as the card's
            // target.
            yield return null;
            l_toPos = UIManager.Instance.GetContinueExploringButtonWorldPosition();
            yield return AnimCardToPoint(p_card, p_position, l_toPos);
        }

        IEnumerator AnimCardToPoint(CardDataConfig p_card, Vector3 p_position, Vector3 p_toPosition)
        {
            yield return null;

            // The target z is zeroed so the card tweens in the z = 0 plane.
            p_toPosition.z = 0;

            l_animCard = CardCreator.Instance.Create(p_card, p_position, 0f, 0f, false);
            // A temporary card, excluded from saves, that only exists for the flight and despawns
            // when the tween ends.
            l_animCard.DontSave = true;

            l_jumpAnimation = new CardJumpAnimation();
            l_jumpAnimation.AnimateJumpTween(l_animCard, p_position, p_toPosition, (Card p_animCard) => { p_animCard.Despawn(); });
        }

        private void VerifyRouteBadges(int p_badges)
        {
            for (int i = 0; i < m_points.Count; i++)
            {
                // Points with no badge requirement (0) are skipped. For example, a point needing 2
                // badges is enabled once p_badges reaches 2, unless it also needs a Great Odem
                // totem that isn't completed yet.
                if (m_points[i].RouteData.badgesToUnlock > 0 && m_points[i].RouteData.badgesToUnlock <= p_badges)
                {
                    if (!m_points[i].RouteData.unlockWithOdem || SootManager.Instance.GreatOdemTotemCompleted)
                    {
                        m_points[i].EnablePoint(false, false);
                    }
                }
            }
        }

        public void CompleteRouteChallenge(RouteDataConfig p_route)
        {
            // Completes the challenge on every point with this route, not just the first.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i].RouteData == p_route)
                {
                    m_points[i].CompleteChallenge();
                }
            }
        }

        public bool IsRouteChallengeCompleted(RouteDataConfig p_route)
        {
            // Reports the first matching point, or false when no point uses the route.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i].RouteData == p_route)
                {
                    return m_points[i].IsChallengeCompleted();
                }
            }

            return false;
        }

        private void ResetMap()
        {
            // The player always returns to the hub and every route resets.
            SetPlayerPosition(m_hubPoint);
            for (int i = 0; i < m_routes.Count; i++)
            {
                m_routes[i].ResetRoute();
            }


            // When all enabled routes count as initial, the queue and point states are kept as
            // they are.
            if (ExplorationManager.Instance.AllEnabledRoutesAsInitial)
                return;


            m_routesToEnable.Clear();

            // Otherwise the hub and default points reset enabled (true), with default points also
            // made reachable, and all other points reset as disabled.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i] == m_hubPoint)
                {
                    m_points[i].ResetPoint(true);
                }
                else if (ExplorationManager.Instance.IsDefaultRoute(m_points[i].RouteData))
                {
                    m_points[i].ResetPoint(true);
                    m_points[i].CanMoveToByRoute = true;
                    m_points[i].CanMoveTo();
                }
                else
                {
                    m_points[i].ResetPoint(false);
                }
            }
        }

        void OnCreateCard(Card p_card)
        {
            // Every created card, wherever it is created, is recorded as found at the current
            // point.
            m_points[m_currentPoint].AddCardFound(p_card.CardBehavior.Config);
        }

        #region Events
        public RarityChances GetPointRarityChances(RouteDataConfig p_route)
        {
            // Returns the first matching point's chances, or default(RarityChances) when no point
            // uses the route.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i].RouteData == p_route)
                {
                    return m_points[i].GetRarityChances();
                }
            }

            return default;
        }

        public void CreateEventCard(RouteDataConfig p_route, Vector3 p_position)
        {
            // Every point with this route creates an event card at the same position.
            for (int i = 0; i < m_points.Count; i++)
            {
                if (m_points[i].RouteData == p_route)
                {
                    m_points[i].CreateEventCard(p_position);
                }
            }
        }
        #endregion

        public void UpdateRoutes(List<ExplorationRouteBehaviour> p_newRoutes)
        {
            // Replaces the contents in place, so the list returned by Routes stays the same
            // object.
            m_routes.Clear();
            m_routes.AddRange(p_newRoutes);
        }

        /// <summary>
        /// Walks the player along the route's spline over m_playerMoveDuration, then snaps the
        /// player to the destination and starts its exploration. A null route skips straight to
        /// that final step.
        /// </summary>
        IEnumerator AnimatePlayerMovement(ExplorationRouteBehaviour p_travelRoute, ExplorationPointBehaviour p_destinationPoint)
        {
            if (p_travelRoute != null)
            {
                p_travelRoute.SetRouteExplored();

                // When the player stands on PointB, the spline is walked in reverse.
                bool l_isMovingForwardOnSpline = p_travelRoute.PointA == m_points[m_currentPoint];

                float l_timeCounter = 0;
                UnityEngine.U2D.Spline l_routeSpline = p_travelRoute.Spline;
                Transform l_routeTransform = p_travelRoute.transform;

                int l_totalSegments = l_routeSpline.GetPointCount() - 1;

                while (l_timeCounter < m_playerMoveDuration)
                {
                    l_timeCounter += Time.deltaTime;
                    // The normalized time is clamped, so the last frame lands exactly on the
                    // spline's end.
                    float l_normalizedTime = Mathf.Clamp01(l_timeCounter / m_playerMoveDuration);

                    // The time is scaled to the segment count. With 4 spline points there are 3
                    // segments, so t = 0.5 moving forward gives 1.5, which is segment 1 at u =
                    // 0.5.
                    float l_splineParam = (l_isMovingForwardOnSpline ? l_normalizedTime : 1.0f - l_normalizedTime) * l_totalSegments;
                    // Clamping to the last segment handles t = 1. The value 3.0 becomes segment 2
                    // at u = 1, which is the final point, instead of indexing past the end.
                    int l_segmentIndexValue = Mathf.Clamp(Mathf.FloorToInt(l_splineParam), 0, l_totalSegments - 1);
                    float l_intersectionParam = l_splineParam - l_segmentIndexValue;

                    Vector3 l_currentPoint = l_routeSpline.GetPosition(l_segmentIndexValue);
                    // The spline's tangents are relative offsets, so they are added to their
                    // points to form the Bézier control points.
                    Vector3 l_currentPointRightTangent = l_currentPoint + l_routeSpline.GetRightTangent(l_segmentIndexValue);
                    Vector3 l_nextPoint = l_routeSpline.GetPosition(l_segmentIndexValue + 1);
                    Vector3 l_nextPointLeftTangent = l_nextPoint + l_routeSpline.GetLeftTangent(l_segmentIndexValue + 1);
                    // This is the cubic Bézier of the segment: start point, start's right handle,
                    // end's left handle, end point, evaluated at u.
                    Vector3 l_pointOnThisIteration = Mathf.Pow(1 - l_intersectionParam, 3) * l_currentPoint +
                        3f * Mathf.Pow(1 - l_intersectionParam, 2) * l_intersectionParam * l_currentPointRightTangent +
                        3f * (1 - l_intersectionParam) * Mathf.Pow(l_intersectionParam, 2) * l_nextPointLeftTangent +
                        Mathf.Pow(l_intersectionParam, 3) * l_nextPoint;

                    // Spline positions are local to the route, so they are converted to world
                    // space before moving the player.
                    Vector3 l_worldPoint = l_routeTransform.TransformPoint(l_pointOnThisIteration);
                    m_explorationPlayer.SetPlayerPosition(l_worldPoint);
                    yield return null;
                }
            }

            SetPlayerPosition(p_destinationPoint);
            StartCoroutine(OnSelectPoint());
        }

        IEnumerator AnimatePlayerTeleport(ExplorationPointBehaviour p_destinationPoint)
        {
            // Six 0.25 s waits make the teleport last about 1.5 s before exploration is triggered.
            // The player's index changes only after the camera has reached the destination.
            CameraBehaviour.Instance.FocusOn(m_explorationPlayer.transform.position);
            yield return l_camMoveSpeed;

            AudioManager.Instance.Play(SFX.CharDisappearMap);
            m_explorationPlayer.TeleportAnimation.PlayEnteryAnimations();

            yield return l_camMoveSpeed;

            yield return l_camMoveSpeed;

            CameraBehaviour.Instance.FocusOn(p_destinationPoint.transform.position);
            yield return l_camMoveSpeed;

            yield return l_camMoveSpeed;

            SetPlayerPosition(p_destinationPoint);

            m_explorationPlayer.TeleportAnimation.PlayLeaveAnimations();
            AudioManager.Instance.Play(SFX.CharAppearMap);

            yield return l_camMoveSpeed;

            StartCoroutine(OnSelectPoint());
        }

        void HandlePointBecameSoot(ExplorationPointBehaviour p_explorationPoint)
        {
            // Keeps m_sootPoints free of duplicates when a point reports soot more than once.
            if (!m_sootPoints.Contains(p_explorationPoint))
            {
                m_sootPoints.Add(p_explorationPoint);
            }
        }

        public void CleanRoutePointSoot(RouteDataConfig p_route)
        {
            for (int i = 0; i < m_points.Count; ++i)
            {
                // Cleans soot on every point whose RouteData equals the route.
                if (m_points[i].RouteData.Equals(p_route))
                {
                    m_points[i].CleanSoot();
                }
            }
        }

        public void DisableRoutePoint(RouteDataConfig p_routeDataConfig)
        {
            for (int i = 0; i < m_points.Count; ++i)
            {
                // Only the first matching point is hidden.
                if (m_points[i].RouteData.Equals(p_routeDataConfig))
                {
                    m_points[i].gameObject.SetActive(false);
                    break;
                }
            }

            // hides every route with the unlocked point
            for (int i = 0; i < m_routes.Count; ++i)
            {
                // Any route with this route data at either end is hidden.
                if (m_routes[i].PointA.RouteData.Equals(p_routeDataConfig) || m_routes[i].PointB.RouteData.Equals(p_routeDataConfig))
                {
                    m_routes[i].gameObject.SetActive(false);
                }
            }
        }

        #region Save & Load
        /// <summary>
        /// Position of the map among the save participants' load order.
        /// </summary>
        public int LoadOrder => 3;

        public void Save()
        {
            // Point and route states are keyed by list index, so the inspector order must match
            // between save and load.
            SaveHandlerManager.Instance.Save("EXPLORATION_MAP_EXPLORING", m_exploring);
            SaveHandlerManager.Instance.Save("EXPLORATION_MAP_CURRENT_POINT", m_currentPoint);
            SaveHandlerManager.Instance.Save("EXPLORATION_MAP_ROUTES_TO_ENABLE", m_routesToEnable);

            for (int i = 0; i < m_points.Count; i++)
            {
                m_points[i].Save($"EXPLORATION_MAP_POINT_{i}");
            }

            for (int i = 0; i < m_routes.Count; i++)
            {
                m_routes[i].Save($"EXPLORATION_MAP_ROUTE_{i}");
            }

        }

        public IEnumerator Load()
        {
            // Only when a save exists does it set m_loaded and restore state. Without one, nothing
            // changes and Start treats the map as fresh.
            if (SaveHandlerManager.Instance.HasKey("EXPLORATION_MAP_EXPLORING"))
            {
                m_loaded = true;
                SaveHandlerManager.Instance.Load("EXPLORATION_MAP_EXPLORING", ref m_exploring);
                SaveHandlerManager.Instance.Load("EXPLORATION_MAP_CURRENT_POINT", ref m_currentPoint);
                SaveHandlerManager.Instance.Load("EXPLORATION_MAP_ROUTES_TO_ENABLE", ref m_routesToEnable);

                for (int i = 0; i < m_points.Count; i++)
                {
                    m_points[i].Load($"EXPLORATION_MAP_POINT_{i}");
                }

                for (int i = 0; i < m_routes.Count; i++)
                {
                    m_routes[i].Load($"EXPLORATION_MAP_ROUTE_{i}");
                }
            }

            // Yields one frame in either case.
            yield return null;
        }
        #endregion
    }
}
