/*
 * Drives an orthographic board camera: panning by mouse drag, keys or gamepad stick, stepped zoom
 * toward the cursor, jumps between neighbouring cards, screen shake, and scripted focus and
 * unfocus transitions. Input arrives through InputManager events subscribed in OnEnable. Update
 * turns the stored input into a target position, and LateUpdate clamps the final position every
 * frame so the view stays inside the stage box around m_centralPosition. Zoom animates the
 * orthographic size with a tween. The FocusOn and Unfocus methods run the Transition coroutine and
 * set CameraFocus.LOCKED, which stops free movement and zoom until a transition unlocks it. Many
 * l_ fields are scratch values shared across methods, and m_viewHalfWidth and m_viewHalfHeight
 * must be refreshed through SetViewDimensionsForOrthoSize before ConfinedToLimits reads them.
 */
using LZTween;
using NaughtyAttributes;
using Solbevio.Cards;
using Solbevio.InputSystem;
using Solbevio.UI;
using Solbevio.Utilities;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Core
{
    /// <summary>
    /// Singleton component; OnAwake also publishes its camera as MainCamera.CAMERA for other code.
    /// </summary>
    public class CameraBehaviour : Singleton<CameraBehaviour>
    {
        [Header("Design")]
        [SerializeField] private float m_zoomIntensity;
        [SerializeField]
        private float m_zoomIntensityMidifierGamepad;
        [SerializeField] private float m_zoomAnimationDuration;
        [SerializeField] private float m_moveLerpIntensity;
        [SerializeField] private float m_focusObjectTime;
        [SerializeField] private float m_moveGamepadSpeed = 6;
        [SerializeField] float m_moveKeyboardSmoothTime = 0.1f;
        /// <summary>
        /// Factor the gamepad speed formula blends toward as the orthographic size approaches
        /// m_maxOrthoSize.
        /// </summary>
        [SerializeField] float m_gamepadCamSpeedPercentWhenMaxZoom = 0.7f;
        float m_currentGamepadCamSpeedPercent = 1; // De 0 até 1
        /// <summary>
        /// Player-chosen pan speed read from PlayerPrefs "CAMERA_SPEED", defaulting to 1; it scales
        /// both keyboard and gamepad panning.
        /// </summary>
        float m_currentCamSpeedModifier = 1;
        [SerializeField] float m_gamepadPreciseMovementInputMultiplier = 0.05f;
        [SerializeField] float m_preciseMovementMultiplier = 0.2f;
        [SerializeField] private AnimationCurve m_focusCurve;
        /// <summary>
        /// Z forced onto the camera every LateUpdate and during zoom tweens.
        /// </summary>
        [SerializeField] private float m_cameraZ = -10;
        [SerializeField] private float m_minOrthoSize;
        [SerializeField] private float m_maxOrthoSize;
        /// <summary>
        /// Zoom-in floor used instead of m_minOrthoSize while IsMapOpen.MAP_OPEN is set.
        /// </summary>
        [SerializeField] private float m_mapMinOrthoSize;

        /// <summary>
        /// When set, the view half extents are fixed at m_useCameraCenterToLimitSize instead of
        /// following the real visible area, so limits act on a fixed box around the camera centre.
        /// </summary>
        [SerializeField] private bool m_useCameraCenterToLimit = false;
        [SerializeField, ShowIf("m_useCameraCenterToLimit")]
        float m_useCameraCenterToLimitSize = 2;

        [Header("Reference")]
        [SerializeField] Camera m_mainCamera;
        /// <summary>
        /// Centre of the stage box that limits are measured from; ChangeBoard moves it to the new
        /// board.
        /// </summary>
        [SerializeField] private Vector3 m_centralPosition;

        [Header("Keyboard Move")]
        [SerializeField] private float m_moveKeyboardSpeed;

        /// <summary>
        /// Last stick or key values from the input events; they are cleared on a control-scheme
        /// change and at the end of each transition.
        /// </summary>
        Vector2 m_moveCameraInput, m_moveCameraPreciseInput;

        /// <summary>
        /// Running zoom tween; it is stopped before a new zoom step starts one.
        /// </summary>
        Tween<float> m_zoomTween;
        Vector2 m_startOfMovePosition;
        Vector2 m_startOfMoveCursorPosition;
        /// <summary>
        /// m_targetZoomPosition is where the current zoom tween ends, and a non-zero z marks it as
        /// set. m_preFocusPosition is the camera position saved by each FocusOn and restored by
        /// Unfocus.
        /// </summary>
        Vector3 m_targetZoomPosition, m_preFocusPosition;
        /// <summary>
        /// Half extents of the stage box; m_originalStageLimits keeps the unscaled value that
        /// SetHorizontalLimitScale scales from.
        /// </summary>
        [SerializeField, ReadOnly] private Vector3 m_stageLimits;
        private Vector3 m_originalStageLimits;
        float m_targetOrthoSize, m_preFocusOrthoSize, m_screenRatio, m_viewHalfHeight, m_viewHalfWidth;
        /// <summary>
        /// m_isMoving is true during a mouse drag; m_zooming is true from a zoom step until its
        /// tween completes.
        /// </summary>
        bool m_isMoving, m_zooming;
        Coroutine m_shakeCoroutine;
        bool m_movementsEnabled;
        Card l_neighborCard;
        bool m_preciseMove;

        /// <summary>
        /// Per-frame scratch fields shared by the methods below, not state that outlives a call.
        /// </summary>
        float l_noiseX, l_noiseY, l_currentIntensity, l_elapsedTime;
        float l_screenToWorldUnits;
        Vector2 l_offset, l_limits, l_position, l_velocityMove;
        Vector3 l_lerpPosition;
        float l_formerSize, l_zoomedSize, l_deltaSizeX, l_deltaSizeY, l_initialSize, l_minOrthoSize;
        Vector2 l_mouseOffsetFromCenter;
        Vector2 l_rawPosition;
        Vector3 l_resultPosition;
        Vector3 l_initialPosition, l_finalPosition;
        Vector3 l_lowerLimits, l_higherLimits;

        public float GetFocusObjectTime => m_focusObjectTime;

        public Vector3 StageLimits
        {
            get { return m_stageLimits; }
            // Setting the limits also resets the baseline, so any earlier horizontal scale is
            // dropped.
            set { m_stageLimits = value; m_originalStageLimits = value; }
        }
        public Vector3 PreFocusPosition
        {
            get { return m_preFocusPosition; }
        }
        public Transform CameraTransform
        {
            get
            {
                return m_mainCamera.transform;
            }
        }

        [Header("Test")]
        [SerializeField] ScreenShakeProfile l_testShake;

        /// <summary>
        /// Scales only the x limit from the baseline, e.g. original 20 with scale 0.5 gives 10. The
        /// clamp keeps the scale in 0..1, so the limit can shrink but never grow past the original.
        /// </summary>
        public void SetHorizontalLimitScale(float p_scale)
        {
            m_stageLimits.x = m_originalStageLimits.x * Mathf.Clamp01(p_scale);
        }

        /// <summary>
        /// Captures the starting size as the zoom target and reads the screen aspect ratio; in this
        /// class the ratio is assigned only here.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            m_targetOrthoSize = m_mainCamera.orthographicSize;
            m_screenRatio = (float)Screen.width / Screen.height;
            SetViewDimensionsForOrthoSize(m_mainCamera.orthographicSize); // To prevent going beyond the limits on start
            MainCamera.CAMERA = m_mainCamera;
        }

        /// <summary>
        /// Reads the saved speed, then subscribes every handler; OnDisable removes the same set so
        /// a disabled camera ignores input.
        /// </summary>
        private void OnEnable()
        {
            SetCameraSpeedModifier();
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(CheckControlScheme);
            InputManager.ON_ZOOM.AddListener(Zoom);
            InputManager.ON_MOUSE_LEFT_CLICK.AddListener(TryStartMoving);
            InputManager.ON_MOUSE_LEFT_RELEASE.AddListener(StopMoving);

            InputManager.ON_MOVE_CAMERA.AddListener(UpdateMoveInput);
            InputManager.ON_MOVE_CAMERA_PRECISE.AddListener(UpdatePreciseMoveInput);

            InputManager.ON_NAVIGATE_THROUGH_CARDS.AddListener(NavigateThroughCardsInput);

            OptionsUI.OnChangeCameraSpeed += SetCameraSpeedModifier;
        }
        private void OnDisable()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(CheckControlScheme);
            InputManager.ON_ZOOM.RemoveListener(Zoom);
            InputManager.ON_MOUSE_LEFT_CLICK.RemoveListener(TryStartMoving);
            InputManager.ON_MOUSE_LEFT_RELEASE.RemoveListener(StopMoving);

            InputManager.ON_MOVE_CAMERA.RemoveListener(UpdateMoveInput);
            InputManager.ON_MOVE_CAMERA_PRECISE.RemoveListener(UpdatePreciseMoveInput);

            InputManager.ON_NAVIGATE_THROUGH_CARDS.RemoveListener(NavigateThroughCardsInput);

            OptionsUI.OnChangeCameraSpeed -= SetCameraSpeedModifier;
        }
        void SetCameraSpeedModifier() { m_currentCamSpeedModifier = PlayerPrefs.GetFloat("CAMERA_SPEED", 1); }

        /// <summary>
        /// Gamepad mode bypasses the EnableInputs/DisableInputs flag.
        /// </summary>
        bool MovementsEnabled { get { return m_movementsEnabled || InputManager.InGamepadMode; } }

        public void EnableInputs()
        {
            m_movementsEnabled = true;
        }
        public void DisableInputs()
        {
            m_movementsEnabled = false;
        }

        /// <summary>
        /// Ends any drag and drops stick input so the camera does not keep moving on a stale value
        /// after switching devices.
        /// </summary>
        void CheckControlScheme(InputModeGlobal.InputMode i)
        {
            StopMoving();
            m_moveCameraInput = Vector2.zero;
        }

        /// <summary>
        /// Scroll zoom runs first; Zoom applies its own lock and UI checks.
        /// </summary>
        private void Update()
        {
            if (!Mathf.Approximately(InputManager.CurrentScrollValue, 0))
            {
                ManageZoom(InputManager.CurrentScrollValue);
            }

            if (!CameraFocus.LOCKED)
            {
                // Movement on Tutorial stage happens in specific states
                if (Tutorial.DISPLAYING && !(Tutorial.DISPLAYING && InputManager.InGamepadMode)) return;

                if (IsMenuOpen.MENU_OPEN || Stackpedia.Open || UIManager.Instance.InspectCardUI.IsActive) return;

                // Moves while dragging or while either stick or key input is non-zero.
                if (m_isMoving || m_moveCameraInput != Vector2.zero || m_moveCameraPreciseInput != Vector2.zero)
                {
                    // With no stick or key input, a drag is not applied while a draggable is held,
                    // so dragging a card does not pan the board.
                    if (m_moveCameraInput == Vector2.zero && m_moveCameraPreciseInput == Vector2.zero && DraggableManager.Instance.IsHoldingAnyDraggable())
                    {
                        return;
                    }
                    UpdateMove();
                }
                else l_position = ConfinedToLimits(l_position, GetViewLimits());
                // Keeps easing toward l_position while SmoothDamp still reports speed, so key and
                // stick motion coasts to rest after input stops.
                if (l_velocityMove.magnitude != 0) // Ou seja, depois de uma interpolação em X segundos até a posição final
                {
                    l_lerpPosition = Vector2.SmoothDamp(CameraTransform.position, l_position, ref l_velocityMove, m_moveKeyboardSmoothTime);
                    l_lerpPosition.z = CameraTransform.position.z;
                    CameraTransform.position = l_lerpPosition;
                }
            }
        }
        /// <summary>
        /// Runs after movement, zoom tweens, shakes and transitions. It re-derives half extents
        /// from the real size and clamps the final position, so even focus targets end up inside
        /// the limits.
        /// </summary>
        private void LateUpdate()
        {
            SetViewDimensionsForOrthoSize(m_mainCamera.orthographicSize);
            Vector3 l_confinedPosition = ConfinedToLimits(CameraTransform.position, GetViewLimits());
            l_confinedPosition.z = m_cameraZ;
            CameraTransform.position = l_confinedPosition;
        }

        /// <summary>
        /// Only the sign of the scroll is used: 120 becomes 1 and -0.3 becomes -1, so each scroll
        /// event is one zoom step.
        /// </summary>
        void ManageZoom(float p_scrollValue)
        {
            p_scrollValue = p_scrollValue < 0 ? -1 : 1;

            Zoom(p_scrollValue);
        }

        // CAMERA MOVEMENT
        void UpdateMoveInput(Vector2 p_move)
        {
            // While movement is disabled, the incoming value is dropped and the stored one is left
            // unchanged.
            if (!MovementsEnabled) return;

            m_moveCameraInput = p_move;
        }
        void UpdatePreciseMoveInput(Vector2 p_move)
        {
            if (!MovementsEnabled) return;

            m_moveCameraPreciseInput = p_move;
        }

        /// <summary>
        /// Navega por cartas próximas do tabuleiro atual
        /// </summary>
        void NavigateThroughCardsInput(Vector2 p_dir)
        {
            if (UIManager.Instance.CaptureCardUI.IsActive || UIManager.Instance.EvolutionCardUI.IsActive || 
                UIManager.Instance.KnockedOutUI.IsActive || UIManager.Instance.MapUI.isActiveAndEnabled || 
                Stackpedia.Open || UIManager.Instance.PauseUI.IsActive || UIManager.Instance.InspectCardUI.IsActive || 
                UIManager.Instance.PopUpUI.IsActive || UIManager.Instance.DialogUI.IsActive || QueueGlobal.IsQueueRunning) 
                return;

            if (!MovementsEnabled) return;

            l_neighborCard = CardsInBoardManager.Instance.GetNeighbor(CameraTransform.position, p_dir);
            if (l_neighborCard != null)
            {
                if (l_neighborCard.Stackable.Child != null || l_neighborCard.Stackable.Parent != null)
                {
                    FocusOn(l_neighborCard.Graphics.NameTransform().position, m_mainCamera.orthographicSize, null, true, true, null, 0.1f);
                }
                else
                {
                    FocusOn(l_neighborCard.transform.position, m_mainCamera.orthographicSize, null, true, true, null, 0.1f);
                }
            }
        }

        bool IsPreciseMove { get { return InputManager.IsPreciseCameraModifierPressed; } }

        /// <summary>
        /// A new shake replaces any running one; the new shake takes the camera's current position
        /// as its base.
        /// </summary>
        public void Screenshake(ScreenShakeProfile p_profile)
        {
            if (m_shakeCoroutine != null) StopCoroutine(m_shakeCoroutine);
            m_shakeCoroutine = StartCoroutine(ShakeCoroutine(p_profile));
        }
        /// <summary>
        /// A random Perlin seed per axis gives each shake its own pattern. Noise in 0..1 is mapped
        /// to -1..1 and scaled by intensity times the curve at elapsed/duration. For example,
        /// intensity 0.5, curve 1 and noise 0.75 give 0.5 * 0.5 = 0.25 units. The base position is
        /// restored when the shake ends.
        /// </summary>
        IEnumerator ShakeCoroutine(ScreenShakeProfile p_profile)
        {
            Vector2 l_perlinSeed = new Vector2(UnityEngine.Random.value * 100f, UnityEngine.Random.value * 100f);
            Vector3 l_initialPosition = m_mainCamera.transform.position;

            l_elapsedTime = 0f;

            while (l_elapsedTime < p_profile.duration)
            {
                l_elapsedTime += Time.deltaTime;

                l_currentIntensity = p_profile.intensity * p_profile.intensityCurve.Evaluate(l_elapsedTime / p_profile.duration);

                l_noiseX = Mathf.PerlinNoise(l_perlinSeed.x, Time.time * p_profile.speed) * 2 - 1;
                l_noiseY = Mathf.PerlinNoise(l_perlinSeed.y, Time.time * p_profile.speed) * 2 - 1;

                Vector3 offset = new Vector3(l_noiseX, l_noiseY, 0) * l_currentIntensity;
                m_mainCamera.transform.position = l_initialPosition + offset;

                yield return null; // Espera um frame
            }

            m_mainCamera.transform.position = l_initialPosition;
            m_shakeCoroutine = null;
        }

        #region Moving

        /// <summary>
        /// CameraMoveEnabler decides whether this click may start a drag; dragging is mouse-only,
        /// so gamepad mode never starts one.
        /// </summary>
        void TryStartMoving()
        {
            if (!MovementsEnabled) return;

            CameraMoveEnabler.Instance.VerifyMouseDown();

            if (CameraMoveEnabler.CAN_MOVE && !InputManager.InGamepadMode)
            {
                StartMoving();
            }
        }
        /// <summary>
        /// Anchors the drag: later frames offset from these two positions, not from the previous
        /// frame.
        /// </summary>
        void StartMoving()
        {
            m_startOfMovePosition = CameraTransform.position;
            m_startOfMoveCursorPosition = InputManager.CursorPosition;
            m_isMoving = true;
        }
        /// <summary>
        /// Returns without moving during dialogs.
        /// </summary>
        void UpdateMove()
        {
            if (IsInDialog.IN_DIALOG) return;

            // In gamepad mode, stick input is cleared while menus or card popups are open, so
            // reading a menu does not pan the board.
            if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
            {
                // Impede inputs de camera durante leitura de menu caso esteja em gamepad
                if (GameUINavigationManager.Instance.GetAnyUIOpened || UIManager.Instance.CaptureCardUI.IsActive || UIManager.Instance.EvolutionCardUI.IsActive || UIManager.Instance.KnockedOutUI.IsActive)
                {
                    m_moveCameraInput = Vector2.zero;
                }
            }

            if (m_isMoving)
            {
                // A drag cancels any key or stick easing.
                l_velocityMove = Vector2.zero;
                // Converts pixels to world units, e.g. size 5 and height 1000 give 0.01 units per
                // pixel. A 200 px cursor move then shifts the camera 2 units the opposite way, so
                // the board follows the cursor.
                l_screenToWorldUnits = m_mainCamera.orthographicSize * 2 / Screen.height;
                l_offset = (InputManager.CursorPosition - m_startOfMoveCursorPosition) * l_screenToWorldUnits;
                l_limits = GetViewLimits();

                l_position = ConfinedToLimits((m_startOfMovePosition - l_offset), l_limits);
                // Closes only m_moveLerpIntensity of the gap each frame, which smooths the drag.
                l_lerpPosition = Vector2.Lerp(CameraTransform.position, l_position, m_moveLerpIntensity);
                l_lerpPosition.z = CameraTransform.position.z;
                CameraTransform.position = l_lerpPosition;
            }
            else
            {
                // Key and stick movement starts from the real camera position, not the last
                // target.
                l_position.x = CameraTransform.position.x;
                l_position.y = CameraTransform.position.y;

                if (InputManager.InGamepadMode)
                {
                    // Stick speed scales with zoom through m_currentGamepadCamSpeedPercent;
                    // precise input adds a much smaller share,
                    // m_gamepadPreciseMovementInputMultiplier of the same speed.
                    l_position += m_moveCameraInput * m_moveGamepadSpeed * m_currentCamSpeedModifier * m_currentGamepadCamSpeedPercent * Time.deltaTime;
                    l_position += m_moveCameraPreciseInput * m_moveGamepadSpeed * m_currentCamSpeedModifier * Time.deltaTime * m_gamepadPreciseMovementInputMultiplier * m_currentGamepadCamSpeedPercent;
                }
                else
                {
                    // Holding the precise modifier on keyboard multiplies speed by
                    // m_preciseMovementMultiplier, e.g. 0.2 for a fifth of normal speed.
                    l_position += m_moveCameraInput * m_moveKeyboardSpeed * m_currentCamSpeedModifier * Time.deltaTime * (IsPreciseMove ? m_preciseMovementMultiplier : 1);
                }

                l_limits = GetViewLimits();
                l_position = ConfinedToLimits(l_position, l_limits);

                // Starts a SmoothDamp only from rest; once velocity is non-zero, the branch in
                // Update carries it on.
                if (l_velocityMove.magnitude == 0) // Ou seja, depois de uma interpolação em X segundos até a posição final
                {
                    l_lerpPosition = Vector2.SmoothDamp(CameraTransform.position, l_position, ref l_velocityMove, m_moveKeyboardSmoothTime);
                    l_lerpPosition.z = CameraTransform.position.z;
                    CameraTransform.position = l_lerpPosition;
                }
            }
        }
        void StopMoving()
        {
            // A release always ends the drag; while inputs are disabled it is not passed to the
            // enabler.
            m_isMoving = false;
            if (!MovementsEnabled) return;

            // Lets CameraMoveEnabler track the release that matches the press it saw in
            // TryStartMoving.
            CameraMoveEnabler.Instance.VerifyMouseUp();

        }

        #endregion

        #region Zoom

        /// <summary>
        /// Rejected while inputs are disabled, the camera is locked, the cursor is over UI, a
        /// dialog is open or the intro runs. A positive direction shrinks the size and zooms in.
        /// For example, target 8 with intensity 1 gives 7, clamped between the active minimum and
        /// m_maxOrthoSize.
        /// </summary>
        void Zoom(float p_direction)
        {
            if (!MovementsEnabled || CameraFocus.LOCKED || UIManager.Instance.IsCursorOverUI || IsInDialog.IN_DIALOG || Tutorial.IN_INTRO) return;
            p_direction = p_direction < 0 ? -1 : 1;


            l_minOrthoSize = IsMapOpen.MAP_OPEN ? m_mapMinOrthoSize : m_minOrthoSize;
            l_formerSize = m_targetOrthoSize;
            if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.GAMEPAD)
            {
                l_zoomedSize = m_targetOrthoSize - p_direction * (m_zoomIntensity * m_zoomIntensityMidifierGamepad);
            }
            else
            {
                l_zoomedSize = m_targetOrthoSize - p_direction * m_zoomIntensity;
            }

            m_targetOrthoSize = Mathf.Clamp(l_zoomedSize, l_minOrthoSize, m_maxOrthoSize);
            // Half extents are set for the target size so the limits below describe the view after
            // the zoom.
            SetViewDimensionsForOrthoSize(m_targetOrthoSize);

            // At a size bound the clamp leaves the size unchanged, so no tween or shift happens.
            if (l_formerSize != m_targetOrthoSize)
            {
                // Trying to set the camera in a position of minimal possible conflicting behaviour between zoomPosition and mouse offset from center
                l_deltaSizeX = Mathf.Min(m_viewHalfWidth - l_formerSize * m_screenRatio, 1);
                l_deltaSizeY = Mathf.Min(m_viewHalfHeight - l_formerSize, 1);

                // Maps the cursor to -1..1 from centre, with +1 at the left or bottom edge and -1
                // at the right or top edge.
                l_mouseOffsetFromCenter = new Vector2((0.5f - InputManager.CursorPosition01.x) * 2, (0.5f - InputManager.CursorPosition01.y) * 2);
                l_offset = new Vector3(l_deltaSizeX * l_mouseOffsetFromCenter.x, l_deltaSizeY * l_mouseOffsetFromCenter.y);
                l_limits = GetViewLimits();

                // During a running zoom, builds on the previous target instead of the
                // half-animated position, so fast scrolling accumulates shifts.
                l_rawPosition = m_zooming && m_targetZoomPosition.z != 0 ? m_targetZoomPosition : CameraTransform.position;
                l_resultPosition = ConfinedToLimits(l_rawPosition + l_offset, l_limits);
                m_targetZoomPosition = l_resultPosition;
                m_zooming = true;

                // The tween blends from the actual current size and position, so interrupted zooms
                // continue without a jump.
                l_initialSize = m_mainCamera.orthographicSize;
                l_initialPosition = CameraTransform.position;
                m_zoomTween?.Stop();

                m_zoomTween = TweenManager.TweenPercentage0to1(m_mainCamera.gameObject, m_zoomAnimationDuration,
                    step =>
                    {
                        m_mainCamera.orthographicSize = Mathf.Lerp(l_initialSize, m_targetOrthoSize, step);
                        // A drag takes precedence over the zoom's position blend; only the size
                        // keeps animating.
                        if (!m_isMoving)
                        {
                            l_finalPosition = Vector3.Lerp(l_initialPosition, m_targetZoomPosition, step);
                            l_finalPosition.z = m_cameraZ;
                            m_mainCamera.transform.position = l_finalPosition;
                        }
                        // Ties stick speed to zoom. With min 5, max 15 and factor 0.7, size 10
                        // gives 10/5 * 0.85 = 1.7, and size 5 gives 1.
                        m_currentGamepadCamSpeedPercent = m_mainCamera.orthographicSize / m_minOrthoSize * Mathf.LerpUnclamped(1f, m_gamepadCamSpeedPercentWhenMaxZoom, Mathf.InverseLerp(m_minOrthoSize, m_maxOrthoSize, m_mainCamera.orthographicSize));
                    }).SetOnCompleted(() => m_zooming = false);
            }
        }
        #endregion

        #region Platform

        /// <summary>
        /// Keeps the view rectangle (centre ± half extents) inside central ± limits, each axis on
        /// its own. The upper edge is tested first, so if the view is wider than the box it sits
        /// against the upper edge: limit 10, half width 12 and x 0 give x = -2. The z value passes
        /// through unchanged.
        /// </summary>
        Vector3 ConfinedToLimits(Vector3 p_originalPosition, Vector3 p_limits)
        {
            l_resultPosition = p_originalPosition;
            l_lowerLimits = -p_limits + m_centralPosition;
            l_higherLimits = p_limits + m_centralPosition;

            if (p_originalPosition.x + m_viewHalfWidth > l_higherLimits.x)
            {
                l_resultPosition.x = l_higherLimits.x - m_viewHalfWidth;
            }
            else if (p_originalPosition.x - m_viewHalfWidth < l_lowerLimits.x)
            {
                l_resultPosition.x = l_lowerLimits.x + m_viewHalfWidth;
            }

            if (p_originalPosition.y + m_viewHalfHeight > l_higherLimits.y)
            {
                l_resultPosition.y = l_higherLimits.y - m_viewHalfHeight;
            }
            else if (p_originalPosition.y - m_viewHalfHeight < l_lowerLimits.y)
            {
                l_resultPosition.y = l_lowerLimits.y + m_viewHalfHeight;
            }

            return l_resultPosition;
        }
        /// <summary>
        /// For example, size 5 at 16:9 gives half height 5 and half width 8.89.
        /// </summary>
        void SetViewDimensionsForOrthoSize(float p_orthographicSize)
        {
            m_viewHalfHeight = m_useCameraCenterToLimit ? m_useCameraCenterToLimitSize : p_orthographicSize;
            m_viewHalfWidth = m_useCameraCenterToLimit ? m_useCameraCenterToLimitSize : m_viewHalfHeight * m_screenRatio;
        }
        /// <summary>
        /// Widens the stage box by half of each view half extent, e.g. x limit 20 and half width
        /// 8.89 give 24.44. The view edge may therefore pass m_stageLimits by that margin. The
        /// Vector2 becomes a Vector3 with z 0 when passed on.
        /// </summary>
        Vector2 GetViewLimits()
        {
            return new Vector2(m_stageLimits.x + m_viewHalfWidth * 0.5f, m_stageLimits.y + m_viewHalfHeight * 0.5f);
        }
        #endregion

        #region Focus

        /// <summary>
        /// Handoff from the Transform overloads to Transition, which reads it at its start and
        /// clears it. StartCoroutine runs Transition up to its first yield right away, so the value
        /// is consumed within the same call.
        /// </summary>
        Transform l_tempTransform;
        Vector3 l_endPosition;
        /// <summary>
        /// Zooms fully in, using the map floor when the map is open. The offset sets the first
        /// target, but once Transition tracks the transform it uses the transform's own position.
        /// </summary>
        public void FocusOn(Transform p_target, bool p_unlockOnComplete = true, Vector3 p_offset = default, Action p_onComplete = null)
        {
            if (p_target != null)
            {
                l_tempTransform = p_target;
                FocusOn(p_target.position + p_offset, IsMapOpen.MAP_OPEN ? m_mapMinOrthoSize : m_minOrthoSize, p_onComplete, p_unlockOnComplete);
            }
        }
        /// <summary>
        /// Does not unlock on completion, so the camera stays locked until a later call unlocks it.
        /// </summary>
        public void FocusOn(Vector3 p_position)
        {
            FocusOn(p_position, IsMapOpen.MAP_OPEN ? m_mapMinOrthoSize : m_minOrthoSize, null, false);
        }

        public void FocusOn(Transform p_target, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete = true)
        {
            if (p_target != null)
            {
                l_tempTransform = p_target;
                FocusOn(p_target.position, p_orthoSize, p_onComplete, p_unlockOnComplete);
            }
        }
        /// <summary>
        /// Each focus overwrites the saved pre-focus position and size, so Unfocus returns to the
        /// state before the latest focus.
        /// </summary>
        public void FocusOn(Vector3 p_position, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete = true)
        {
            CameraFocus.LOCKED = true;
            m_preFocusPosition = CameraTransform.position;
            m_preFocusOrthoSize = m_mainCamera.orthographicSize;
            StartTransition(p_position, p_orthoSize, p_onComplete, p_unlockOnComplete);
        }

        public void FocusOn(Transform p_target, bool p_unlockOnComplete, Vector3 p_offset, bool p_useUnscaledTime)
        {
            if (p_target != null)
            {
                l_tempTransform = p_target;
                FocusOn(p_target.position + p_offset, IsMapOpen.MAP_OPEN ? m_mapMinOrthoSize : m_minOrthoSize, null, p_unlockOnComplete, p_useUnscaledTime);
            }
        }
        /// <summary>
        /// Same as the single-position overload, with a choice of unscaled time for paused scenes.
        /// </summary>
        public void FocusOn(Vector3 p_position, bool p_useUnscaledTime)
        {
            FocusOn(p_position, IsMapOpen.MAP_OPEN ? m_mapMinOrthoSize : m_minOrthoSize, null, false, p_useUnscaledTime);
        }

        public void FocusOn(Transform p_target, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete, bool p_useUnscaledTime)
        {
            if (p_target != null)
            {
                l_tempTransform = p_target;
                FocusOn(p_target.position, p_orthoSize, p_onComplete, p_unlockOnComplete, p_useUnscaledTime);
            }
        }
        public void FocusOn(Vector3 p_position, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete, bool p_useUnscaledTime)
        {
            CameraFocus.LOCKED = true;
            m_preFocusPosition = CameraTransform.position;
            m_preFocusOrthoSize = m_mainCamera.orthographicSize;
            StartTransition(p_position, p_orthoSize, p_onComplete, p_unlockOnComplete, p_useUnscaledTime);
        }

        public void FocusOn(Vector3 p_position, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete, bool p_useUnscaledTime, AnimationCurve p_curve)
        {
            CameraFocus.LOCKED = true;
            m_preFocusPosition = CameraTransform.position;
            m_preFocusOrthoSize = m_mainCamera.orthographicSize;
            StartTransition(p_position, p_orthoSize, p_onComplete, p_unlockOnComplete, p_useUnscaledTime, p_curve);
        }

        /// <summary>
        /// A non-positive duration falls back to m_focusObjectTime inside Transition.
        /// </summary>
        public void FocusOn(Vector3 p_position, float p_orthoSize, Action p_onComplete, bool p_unlockOnComplete, bool p_useUnscaledTime, AnimationCurve p_curve, float p_duration)
        {
            CameraFocus.LOCKED = true;
            m_preFocusPosition = CameraTransform.position;
            m_preFocusOrthoSize = m_mainCamera.orthographicSize;
            StartTransition(p_position, p_orthoSize, p_onComplete, p_unlockOnComplete, p_useUnscaledTime, p_curve, p_duration);
        }
        #endregion

        #region Unfocus
        /// <summary>
        /// Moves to an explicit view without touching the saved pre-focus state, and unlocks at the
        /// end by default.
        /// </summary>
        public void Unfocus(Vector3 p_position, float p_orthoSize, Action p_onEnd)
        {
            CameraFocus.LOCKED = true;
            StartTransition(p_position, p_orthoSize, p_onEnd);
        }
        /// <summary>
        /// Returns to the position and size saved by the last FocusOn.
        /// </summary>
        public void Unfocus(Action p_onEnd)
        {
            CameraFocus.LOCKED = true;
            StartTransition(m_preFocusPosition, m_preFocusOrthoSize, p_onEnd, true);
        }
        public void Unfocus(Action p_onEnd, bool p_waitForDialogToEnd)
        {
            CameraFocus.LOCKED = true;
            StartTransition(m_preFocusPosition, m_preFocusOrthoSize, p_onEnd, true, false, null, -1f, p_waitForDialogToEnd);
        }
        #endregion

        /// <summary>
        /// Exposes the running transition so callers can yield on it.
        /// </summary>
        public Coroutine CurrentTransitionRoutine => l_currentRoutine;

        Coroutine l_currentRoutine;
        /// <summary>
        /// Only one transition runs at a time. A stopped one never reaches its end, so its callback
        /// is skipped and it does not restore the lock flag.
        /// </summary>
        private void StartTransition(Vector3 targetPos, float targetSize, Action p_onComplete = null, bool p_unlockOnComplete = true, bool p_useUnscaledTime = false, AnimationCurve p_customCurve = null, float p_customDuration = -1, bool p_waitForDialogToEnd = false)
        {
            if (l_currentRoutine != null) StopCoroutine(l_currentRoutine);
            l_currentRoutine = StartCoroutine(Transition(targetPos, targetSize, p_onComplete, p_unlockOnComplete, p_useUnscaledTime, p_customCurve, p_customDuration, p_waitForDialogToEnd));
        }

        float l_time, l_curveValue, l_startOrtho;
        Vector3 l_startPos = Vector3.zero, l_endPos;
        AnimationCurve l_curveToUse;
        /// <summary>
        /// Duration falls back to m_focusObjectTime and the curve to m_focusCurve. Unscaled time
        /// lets the transition advance when timeScale is 0. For example, with duration 0.5, after
        /// 0.25 s both size and position use the curve value at 0.5.
        /// </summary>
        private IEnumerator Transition(Vector3 targetPos, float targetSize, Action p_onComplete = null, bool p_unlockOnComplete = true, bool p_useUnscaledTime = false, AnimationCurve p_customCurve = null, float p_customDuration = -1, bool p_waitForDialogToEnd = false)
        {
            MainCamera.TRANSITION_ANIMATING = true;
            l_time = 0f;
            l_startPos = CameraTransform.position;
            l_startOrtho = m_mainCamera.orthographicSize;
            // Taking and clearing the shared field keeps a later Vector3 focus from inheriting
            // this follow target.
            Transform l_followTarget = l_tempTransform;
            l_tempTransform = null;

            l_endPos.x = targetPos.x;
            l_endPos.y = targetPos.y;
            // Z comes from the saved pre-focus position, which Unfocus does not update.
            l_endPos.z = m_preFocusPosition.z;

            float l_duration = p_customDuration > 0 ? p_customDuration : m_focusObjectTime;
            l_curveToUse = p_customCurve != null ? p_customCurve : m_focusCurve;

            while (l_time < l_duration)
            {
                l_time += p_useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                l_curveValue = l_curveToUse.Evaluate(Mathf.Clamp01(l_time / l_duration));

                m_mainCamera.orthographicSize = Mathf.Lerp(l_startOrtho, targetSize, l_curveValue);               
                // A followed transform is re-read every frame, so the transition ends on a moving
                // target.
                if (l_followTarget != null)
                {
                    l_endPos.x = l_followTarget.position.x;
                    l_endPos.y = l_followTarget.position.y;
                }
                CameraTransform.position = Vector3.Lerp(l_startPos, l_endPos, l_curveValue);

                m_currentGamepadCamSpeedPercent = m_mainCamera.orthographicSize / m_minOrthoSize * Mathf.LerpUnclamped(1f, m_gamepadCamSpeedPercentWhenMaxZoom, Mathf.InverseLerp(m_minOrthoSize, m_maxOrthoSize, m_mainCamera.orthographicSize));

                yield return null;
            }

            // The curve at 1 need not equal 1, so the exact final size and position are applied
            // after the loop.
            m_mainCamera.orthographicSize = targetSize;
            if (l_followTarget != null)
            {
                l_endPos.x = l_followTarget.position.x;
                l_endPos.y = l_followTarget.position.y;
            }
            CameraTransform.position = l_endPos;
            m_currentGamepadCamSpeedPercent = m_mainCamera.orthographicSize / m_minOrthoSize * Mathf.LerpUnclamped(1f, m_gamepadCamSpeedPercentWhenMaxZoom, Mathf.InverseLerp(m_minOrthoSize, m_maxOrthoSize, m_mainCamera.orthographicSize));
            l_tempTransform = null;

            // Syncs zoom target, smoothing target and velocity with the new view so Update does
            // not pull the camera back to where it was.
            m_targetOrthoSize = targetSize;
            l_position = CameraTransform.position;
            l_velocityMove = Vector2.zero;
            m_moveCameraInput = Vector2.zero;  // Corrige “coasting” no consumo da transição
            m_moveCameraPreciseInput = Vector2.zero;

            // Unlocks before the callback so the callback sees free movement.
            if (p_unlockOnComplete)
            {
                CameraFocus.LOCKED = false;
            }

            p_onComplete?.Invoke();

            MainCamera.TRANSITION_ANIMATING = false;
        }

        /// <summary>
        /// Recentres the limit box on the new board and recomputes the maximum size. Then it
        /// focuses there over 0.1 s, zooming fully out when p_setOrthoSize is set and keeping the
        /// current size otherwise.
        /// </summary>
        public void ChangeBoard(Transform p_boardT, Action p_onComplete, bool p_setOrthoSize = true)
        {
            m_centralPosition = p_boardT.position;
            CalcultateMaxOrthoSize();
            if (p_boardT != null)
            {
                FocusOn(p_boardT.position, p_setOrthoSize ? m_maxOrthoSize : m_mainCamera.orthographicSize, p_onComplete, true, false, null, 0.1f);
            }
        }
        /// <summary>
        /// The maximum size is half the x stage limit, e.g. 20 gives 10.
        /// </summary>
        public float CalcultateMaxOrthoSize()
        {
            m_maxOrthoSize = StageLimits.x * 0.5f;
            return m_maxOrthoSize;
        }

        /// <summary>
        /// Inspector button from NaughtyAttributes that plays l_testShake.
        /// </summary>
        [Button(enabledMode: EButtonEnableMode.Always)]
        void TestShake()
        {
            Screenshake(l_testShake);
        }
    }
}
