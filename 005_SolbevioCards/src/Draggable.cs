/*
 * Lets a card or tent be picked up, dragged and dropped with the mouse. LeftMouseDown stores the
 * press time, the cursor's offset from the object and the grab position, and lifts the object to
 * drag depth. UpdateMove then follows the cursor, and LeftMouseUp picks the drop spot and passes
 * it to ReleaseCard, which sets board depth and raises onMove and onRelease. Small, quick motions
 * count as a click and leave the object at its grab position. Click timing and movement flags are
 * static and shared by all instances, and each instance registers with DraggableManager while
 * enabled.
 */
using Solbevio.Audio;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections.Generic;
using UnityEngine;
using Solbevio.InputSystem;
using UnityEngine.Events;
using Solbevio.Data;
using SFX = Solbevio.Audio.SFX;
using Solbevio.UI;

namespace Solbevio.Cards
{
    public class Draggable : MonoBehaviour
    {

        //* Field and Properties

        [HeaderAttribute("State")]
        [SerializeField] private bool m_isHovered;

        /// <summary>
        /// Grid-snapped positions are shifted back by this offset, scaled by the object's local
        /// scale, both on drop and while dragging.
        /// </summary>
        [SerializeField] private Vector3 m_gridOffset;

        [SerializeField] private Color m_hoverColor = Color.white;
        /// <summary>
        /// Fully transparent white, used to hide the indicator when it is turned off.
        /// </summary>
        private Color m_invisible = new Color(1.0f, 1.0f, 1.0f, 0.0f);

        /// <summary>
        /// Set through SetEnabled, and set back to true by ReleaseCard; it is one of the inputs to
        /// the Enabled property.
        /// </summary>
        private bool m_enabled = true;

        [HeaderAttribute("Design")]
        [SerializeField] private float m_releaseDepth;
        /// <summary>
        /// m_dragDepth is the z the object sits at while held; m_releaseDepth above is the board z
        /// used for resting, for the pick offset and for drop positions.
        /// </summary>
        [SerializeField] private float m_dragDepth;
        /// <summary>
        /// With the grid off, this is the minimum distance the object must move in one UpdateMove
        /// before onMove fires.
        /// </summary>
        [SerializeField] private float m_moveInvokeOffset;
        [SerializeField] private Color m_interactionColor;
        /// <summary>
        /// Colour set by ShowStackHoverIndicator; turning it off falls back to the interaction
        /// colour rather than hiding the indicator.
        /// </summary>
        [SerializeField] private Color m_stackHoverColor;

        [HeaderAttribute("References")]
        [SerializeField] private Card m_card;
        [SerializeField] private Rigidbody2D m_objectToMove;
        [SerializeField] private SpriteRenderer m_hoverIndicator;
        [SerializeField] private CardAudioPlayer m_audioPlayer;
        [SerializeField] private Collider2D m_collider2D;
        [SerializeField] private Tent m_tent;
        [HideInInspector] public UnityEvent onHover;
        [HideInInspector] public UnityEvent onUnhover;
        [HideInInspector] public UnityEvent onGrab;
        [HideInInspector] public UnityEvent onMove;
        [HideInInspector] public UnityEvent<bool> onRelease;
        [HideInInspector] public UnityEvent onRightClick;

        /// <summary>
        /// m_chanceToPlaySolbevioAudio is a probability in 0..1, taken from SFX.Delay in Awake,
        /// that a drop also plays the fighter's sound. For example, 0.25 passes when Random.Range
        /// draws 0.25 or less, so about one drop in four.
        /// </summary>
        [HeaderAttribute("Audio")]
        private float m_chanceToPlaySolbevioAudio;

        public bool IsHovered { get { return m_isHovered; } }
        private Stackable Stackable { get { return m_card.Stackable; } }
        /// <summary>
        /// Null-safe through the held card's behaviour, so these return false when nothing is held.
        /// </summary>
        private bool CardHeldIsTrainer { get { return Singleton<DraggableManager>.Instance.HeldCard?.CardBehavior != null && Singleton<DraggableManager>.Instance.HeldCard.CardBehavior.Tag.HasFlag(CardTag.Trainer); } }
        private bool CardHeldIsSolbevio { get { return Singleton<DraggableManager>.Instance.HeldCard?.CardBehavior != null && Singleton<DraggableManager>.Instance.HeldCard.CardBehavior.Tag.HasFlag(CardTag.Solbevio); } }
        public bool IsWildSolbevio { get { return m_card?.CardBehavior != null && m_card.CardBehavior.Tag.HasFlag(CardTag.WildSolbevio); } }
        private bool IsGym { get { return m_card?.CardBehavior != null && m_card.CardBehavior.Tag.HasFlag(CardTag.Gym); } }
        public bool IsTrainerOpponent { get { return m_card?.CardBehavior != null && m_card.CardBehavior.Tag.HasFlag(CardTag.TrainerOpponent); } }
        /// <summary>
        /// Reads TrainerComponent with no null check. IsValidStacking only reaches it after the gym
        /// or trainer-opponent tag check has passed.
        /// </summary>
        private bool IsTrainerOpponentFighting { get { return m_card.TrainerComponent.IsFighting;  } }
        public bool CardLocked { get { return m_cardLocked; } }
        /// <summary>
        /// Drag input is accepted only when gameplay input is on, the map and wishlist are closed,
        /// and the card is not disabled, locked or fighting.
        /// </summary>
        public bool Enabled { get { return InputManager.GameplayInputs.InGame.enabled && !Utilities.IsMapOpen.MAP_OPEN && m_enabled && !m_cardLocked && !Singleton<UIManager>.Instance.WishlistUI.IsActive && !IsFighting; } }
        public bool IsFighting { get { return m_card?.Fighter != null && m_card.Fighter.IsFighting; } }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, this is true when the behaviour config marks
        /// the card not draggable, or when route mechanics report it frozen.
        /// </summary>
        public bool NotDraggable { get { return m_card?.CardBehavior != null && m_card.CardBehavior.Config.NotDraggable || m_card != null && m_card.RouteMechanicsBehavior.IsFrozen; } }
        public Collider2D Collider { get { return m_collider2D; } }
        public Card Card { get => m_card; }
        //*Field and Proeprties

        //* Card Behaviors
        public static float clickTime { get; private set; } = 0f;
        /// <summary>
        /// A release or move within 0.15 s of the press and under 0.2 world units from the grab
        /// position counts as a click. For example, 0.1 s and 0.05 units keeps the object where it
        /// was grabbed.
        /// </summary>
        public static float clickTimeLimit { get; private set; } = 0.15f;
        public static float distanceLimitToConsiderClick { get; private set; } = 0.2f;
        /// <summary>
        /// beforeClickTime becomes true on the first UpdateMove outside the click window, and
        /// startToMove once the drag distance reaches the limit. Either flag lets UpdateMove move
        /// the object, and both are cleared on press and on release.
        /// </summary>
        public static bool beforeClickTime { get; private set; } = false;
        public static bool startToMove { get; private set; } = false;

        private Card m_previousCardHeld;
        /// <summary>
        /// The object's position at the start of the current UpdateMove, used to measure how far it
        /// moved that frame.
        /// </summary>
        private Vector3 m_previousPosition;
        /// <summary>
        /// The cursor-to-object offset in x and y, captured at press so the object keeps its grip
        /// point instead of snapping its pivot under the cursor.
        /// </summary>
        private Vector3 m_pickOffset;
        private bool m_cardLocked = false;
        /// <summary>
        /// Local scale captured at press; LeftMouseUp uses it to scale the grid offset.
        /// </summary>
        private Vector3 m_originalScale;
        /// <summary>
        /// Holds the object's x and y right after the press move, not the raw cursor position;
        /// click checks measure distance from it.
        /// </summary>
        private Vector2 m_initialMousePosition;
        //* Card Behaviors

        //* Local Variables
        private bool l_isInViewport;
        /// <summary>
        /// Scratch values reused across calls; each method writes them before reading them.
        /// </summary>
        private Vector3 l_position;
        private Vector3 l_targetPos;
        private Vector3 l_viewportPos;
        private Card l_tempCard;
        private List<Stackable> l_tempStackables = new List<Stackable>();
        private Vector3 l_newPos = Vector3.zero;
        //* Local Variables
        private void Awake()
        {
            m_chanceToPlaySolbevioAudio = SFX.Delay;

            // Starts with the indicator disabled and transparent.
            ShowHoverIndicator(false);
        }

        private void OnEnable()
        {
            Singleton<DraggableManager>.Instance.SubscribeDraggable(this);
        }

        private void OnDisable()
        {
            // Uses ?. on Instance, so it does nothing when the manager instance is null.
            Singleton<DraggableManager>.Instance?.UnsubscribeDraggable(this);
        }

        /// <summary>
        /// Both stacking and unstacking re-apply the movement lock to a locked card; neither of
        /// them clears it.
        /// </summary>
        public void OnStack(Stackable p_stackable)
        {
            if (p_stackable.Card.Draggable.CardLocked)
            {
                p_stackable.Card.PhysicalCollision.SetMovementLock(true);
            }
        }
        public void OnUnstack(Stackable p_stackable)
        {
            if (p_stackable.Card.Draggable.CardLocked)
            {
                p_stackable.Card.PhysicalCollision.SetMovementLock(true);
            }
        }

        public void SetEnabled(bool p_enabled)
        {
            m_enabled = p_enabled;
        }

        public void SetHover(bool p_showHoverIndicator = true)
        {
            // Hover is ignored when the object is outside the camera view: viewport x and y must
            // lie in 0..1 and z must be positive, meaning in front of the camera. For example,
            // viewport (1.2, 0.5, 10) returns without changing any state.
            l_viewportPos = MainCamera.CAMERA.WorldToViewportPoint(transform.position);
            l_isInViewport = l_viewportPos.x >= 0 && l_viewportPos.x <= 1 && l_viewportPos.y >= 0 && l_viewportPos.y <= 1 && l_viewportPos.z > 0;

            if (!l_isInViewport)
            {
                return;
            }

            m_isHovered = true;
            ShowHoverIndicator(p_showHoverIndicator);
            onHover?.Invoke();
        }

        /// <summary>
        /// Unlike SetHover, unhover applies whatever the object's viewport position.
        /// </summary>
        public void SetUnhover(bool p_showHoverIndicator = false)
        {
            m_isHovered = false;
            ShowHoverIndicator(p_showHoverIndicator);
            onUnhover?.Invoke();
        }

        /// <summary>
        /// Toggles the lock for the whole stack based on this card's current state, so a mixed
        /// stack becomes uniformly locked or unlocked, subject to SetCardLock's own filters.
        /// </summary>
        public void MiddleMouseDown()
        {
            if (Stackable == null)
            {
                return;
            }

            l_tempStackables = Stackable.GetAllInStack();
            bool setLock = !m_cardLocked;
            for (int i = 0; i < l_tempStackables.Count; i++)
            {
                l_tempStackables[i].Card.Draggable.SetCardLock(setLock);
            }
        }

        public void SetCardLock(bool p_locked)
        {
            // Lock changes are ignored for wild Solbevio, trainer opponents, and while the map is
            // open or gameplay input is off.
            if (!IsWildSolbevio && !IsTrainerOpponent && InputManager.GameplayInputs.InGame.enabled && !Utilities.IsMapOpen.MAP_OPEN)
            {
                m_cardLocked = p_locked;
            }
        }

        public void LeftMouseDown()
        {
            // Wild Solbevio and trainer opponents cannot be picked up.
            if (!IsWildSolbevio && !IsTrainerOpponent && Enabled)
            {
                clickTime = Time.time;

                m_originalScale = m_objectToMove.transform.localScale;

                // The offset is measured at release depth and its z is dropped, so subtracting it
                // later shifts only x and y. For example, cursor (2, 3) with the object at (1.5,
                // 3.2) gives an offset of (0.5, -0.2).
                m_pickOffset = ScreenToBoardPosition(Input.mousePosition, m_releaseDepth) - transform.position;
                m_pickOffset.z = 0;

                // Lifts the object to drag depth, placed under the cursor minus the offset.
                l_position = ScreenToBoardPosition(Input.mousePosition, m_dragDepth) - m_pickOffset;
                MoveTo(l_position);

                m_initialMousePosition = l_position;

                if (m_card != null)
                {
                    m_audioPlayer?.Play(SFX.CardPickUp);
                    if (SFX.ShouldPlayCardSoundOnPickUp)
                    {
                        m_audioPlayer?.Play(m_card.CardAudio);
                    }
                }
                else if (m_tent != null)
                {
                    m_audioPlayer?.Play(SFX.TentPickUp);
                }
                // Cleared so that UpdateMove holds the object still until the press leaves the
                // click window.
                beforeClickTime = false;
                startToMove = false;
                onGrab?.Invoke();
                // onMove fires at once, so listeners see the lift before any drag happens.
                onMove?.Invoke();
            }
        }

        public void LeftMouseUp(bool p_forcedDrop = false)
        {
            if (!IsWildSolbevio && !IsTrainerOpponent && Enabled)
            {

                // This first release spot keeps the pick offset so it can be tested as a click
                // against the grab position.
                l_targetPos = ScreenToBoardPosition(Input.mousePosition, m_releaseDepth) - m_pickOffset;

                if (Vector2.Distance(m_initialMousePosition, l_targetPos) < distanceLimitToConsiderClick && Time.time - clickTime < clickTimeLimit)
                {
                    // A click puts the object back where it was grabbed, skipping clamping and
                    // grid snapping.
                    l_targetPos = m_initialMousePosition;
                }
                else
                {
                    // With the grid on, the raw cursor point is snapped, so the pick offset is not
                    // applied.
                    l_targetPos = ScreenToBoardPosition(Input.mousePosition, m_releaseDepth) - (IsGridEnable.IS_GRID_ENABLE ? Vector3.zero : m_pickOffset);

                    // Clamping in viewport space keeps the drop inside the visible screen; a
                    // cursor past the right edge ends up at viewport x = 1.
                    l_viewportPos = MainCamera.CAMERA.WorldToViewportPoint(l_targetPos);
                    l_viewportPos.x = Mathf.Clamp01(l_viewportPos.x);
                    l_viewportPos.y = Mathf.Clamp01(l_viewportPos.y);
                    l_targetPos = MainCamera.CAMERA.ViewportToWorldPoint(l_viewportPos);

                    if (IsGridEnable.IS_GRID_ENABLE)
                    {
                        // Snaps down to the grid on x and up one cell on y. With GRID_SIZE 1,
                        // (3.7, 2.4) becomes (3, 3). C# % keeps the sign of the dividend, so a
                        // negative x moves toward zero: -3.7 gives -3.
                        l_targetPos.x = l_targetPos.x - (l_targetPos.x % IsGridEnable.GRID_SIZE);
                        l_targetPos.y = (l_targetPos.y - l_targetPos.y % IsGridEnable.GRID_SIZE) + IsGridEnable.GRID_SIZE;
                        // Uses the scale stored at press, whereas UpdateMove reads the current
                        // scale.
                        l_targetPos.x -= m_gridOffset.x * m_originalScale.x;
                        l_targetPos.y -= m_gridOffset.y * m_originalScale.y;
                    }
                }
                ReleaseCard(l_targetPos, p_forcedDrop);

                if (m_card != null)
                {
                    m_audioPlayer?.Play(SFX.CardDrop);
                }
                else if (m_tent != null)
                {
                    m_audioPlayer?.Play(SFX.TentDrop);
                }
                beforeClickTime = false;
                startToMove = false;
            }
            else
            {
                // When dragging is not allowed, listeners are still told of a move and a release,
                // but the object stays put and no drop sound plays.
                onMove?.Invoke();
                onRelease?.Invoke(p_forcedDrop);
            }
        }

        public void RightMouseDown()
        {
            onRightClick?.Invoke();
        }

        /// <summary>
        /// Per-frame drag step. Inside the click window the target is the clamped grab position;
        /// outside it the cursor drives the target, with the same clamping and grid snapping as
        /// LeftMouseUp.
        /// </summary>
        public void UpdateMove()
        {
            m_previousPosition = m_objectToMove.transform.position;
            l_targetPos = ScreenToBoardPosition(Input.mousePosition, m_dragDepth) - m_pickOffset;

            if (Vector2.Distance(m_initialMousePosition, l_targetPos) < distanceLimitToConsiderClick && Time.time - clickTime < clickTimeLimit)
            {
                l_targetPos = m_initialMousePosition;
                l_viewportPos = MainCamera.CAMERA.WorldToViewportPoint(l_targetPos);
                l_viewportPos.x = Mathf.Clamp01(l_viewportPos.x);
                l_viewportPos.y = Mathf.Clamp01(l_viewportPos.y);
                l_targetPos = MainCamera.CAMERA.ViewportToWorldPoint(l_viewportPos);
            }
            else
            {
                // startToMove latches once the target is at least the click distance from the grab
                // point, and it stays true until the next press or release.
                if (!startToMove && Vector2.Distance(m_initialMousePosition, l_targetPos) >= distanceLimitToConsiderClick)
                {
                    startToMove = true;
                }
                // Reaching this branch means the click window has ended or the cursor moved far
                // enough, so movement is allowed from now on.
                if (!beforeClickTime)
                {
                    beforeClickTime = true;
                }

                l_targetPos = ScreenToBoardPosition(Input.mousePosition, m_dragDepth) - (IsGridEnable.IS_GRID_ENABLE ? Vector3.zero : m_pickOffset);

                l_viewportPos = MainCamera.CAMERA.WorldToViewportPoint(l_targetPos);
                l_viewportPos.x = Mathf.Clamp01(l_viewportPos.x);
                l_viewportPos.y = Mathf.Clamp01(l_viewportPos.y);
                l_targetPos = MainCamera.CAMERA.ViewportToWorldPoint(l_viewportPos);

                if (IsGridEnable.IS_GRID_ENABLE)
                {
                    l_targetPos.x = l_targetPos.x - (l_targetPos.x % IsGridEnable.GRID_SIZE);
                    l_targetPos.y = (l_targetPos.y - l_targetPos.y % IsGridEnable.GRID_SIZE) + IsGridEnable.GRID_SIZE;
                    l_targetPos.x -= m_gridOffset.x * m_objectToMove.transform.localScale.x;
                    l_targetPos.y -= m_gridOffset.y * m_objectToMove.transform.localScale.y;
                }
            }

            // Nothing moves until one of the flags is set, so a quick small press leaves the
            // object still.
            if (beforeClickTime || startToMove)
            {
                MoveTo(l_targetPos);
                // With the grid on, onMove fires on every step; with it off, only when the object
                // moved more than m_moveInvokeOffset this frame.
                if (IsGridEnable.IS_GRID_ENABLE || Vector3.Distance(m_previousPosition, m_objectToMove.transform.position) > m_moveInvokeOffset)
                {
                    onMove?.Invoke();
                }
            }
        }

        /// <summary>
        /// Shows the interaction colour when the held object can be stacked here; a tent also
        /// lights up for a held player-owned Solbevio card. Otherwise the indicator is hidden.
        /// </summary>
        public void UpdateInteractable()
        {
            if (CanStack())
            {
                ShowInteractionIndicator(true);
                return;
            }

            if (m_tent != null)
            {
                l_tempCard = Singleton<DraggableManager>.Instance.HeldCard;
                if (l_tempCard != null && l_tempCard.OwnedByPlayer)
                {
                    // Equals needs the tag to be exactly Solbevio, unlike the HasFlag checks
                    // elsewhere, so combined tags fail here.
                    if (l_tempCard.CardBehavior.Tag.Equals(CardTag.Solbevio))
                    {
                        ShowInteractionIndicator(true);
                        return;
                    }
                }
                ShowInteractionIndicator(false);
            }
            else
            {
                ShowInteractionIndicator(false);
            }
        }

        private bool CanStack()
        {
            // All of these must hold: something is held and it is not this card, no menu is open,
            // IsValidStacking passes, this card is not already in the held card's stack, and this
            // card is the tip of its stack. If the held card is trying to capture this one, it
            // must also be able to.
            return Singleton<DraggableManager>.Instance.IsHoldingAnyDraggable() && !Singleton<DraggableManager>.Instance.IsHoldingCard(m_card) && !IsMenuOpen.MENU_OPEN && IsValidStacking() && !m_card.IsInStackOf(Singleton<DraggableManager>.Instance.HeldCard) && m_card.IsTipOfStack && (!Singleton<DraggableManager>.Instance.HeldCard.IsTryingToCapture(m_card) || Singleton<DraggableManager>.Instance.HeldCard.CanCapture(m_card));
        }

        /// <summary>
        /// Any one of five routes makes a drop valid: ordinary stack rules, a usable Solbevio on a
        /// wild Solbevio, a Solbevio on a fighting card, a trainer on an idle gym or trainer
        /// opponent, or the held card's config matching this card's mission.
        /// </summary>
        public bool IsValidStacking()
        {
            if (Singleton<DraggableManager>.Instance.HeldCard == null || m_card == null)
            {
                return false;
            }

            bool isStackable = false;
            if (Singleton<DraggableManager>.Instance.HeldCard.Stackable != null && m_card.Stackable != null)
            {
                isStackable = Singleton<DraggableManager>.Instance.HeldCard.Stackable.CanStackTo(m_card.Stackable);
            }

            bool heldAndWildOk = IsWildSolbevio && CardHeldIsSolbevio && Singleton<DraggableManager>.Instance.HeldCard.Usable;
            bool canFightOk = CardHeldIsSolbevio && m_card != null && m_card.Fighter != null && m_card.IsFighting;
            bool isTrainerOpponentOk = CardHeldIsTrainer && ((IsGym && !IsTrainerOpponentFighting) || (IsTrainerOpponent && !IsTrainerOpponentFighting));
            bool isMissionOk = false ;

            if (m_card.Mission != null && m_card.Mission.MissionDataConfig != null && Singleton<DraggableManager>.Instance.HeldCard.CardBehavior != null) {
                 // Compares config references, so only the exact asset named by the mission
                 // matches.
                 isMissionOk = Singleton<DraggableManager>.Instance.HeldCard.CardBehavior.Config == m_card.Mission.MissionDataConfig.relatedCard ;
            }

            return isStackable || heldAndWildOk || isTrainerOpponentOk || isMissionOk || canFightOk;
        }

        public void ReleaseCard(Vector3 p_position, bool p_forcedDrop)
        {
            // Plays the card's own audio when drop sounds are on, then rolls the chance for the
            // fighter's sound.
            if (m_card != null && SFX.ShouldPlayCardSoundOnDrop)
            {
                m_audioPlayer?.Play(m_card.CardAudio);
                if (m_card.Fighter != null && Random.Range(0f, 1f) <= m_chanceToPlaySolbevioAudio)
                {
                    m_card.Fighter.PlaySolbevioSound();
                }
            }

            // Clears the combat graphics and puts the graphics child back at local zero before the
            // object is positioned.
            if (m_card != null && m_card.Fighter != null && m_card.Fighter.CombatGraphics != null)
            {
                m_card.Fighter.CombatGraphics.Reset(true);
            }
            if (m_card != null && m_card.Graphics != null)
            {
                m_card.Graphics.ResetLocalPosition();
            }

            // Forces the drop onto board depth whatever z the caller passed; a click position from
            // LeftMouseUp arrives with z = 0.
            p_position = new Vector3(p_position.x, p_position.y, m_releaseDepth);
            // Re-enables dragging that SetEnabled(false) may have turned off.
            m_enabled = true;
            MoveTo(p_position);

            onMove?.Invoke();
            onRelease?.Invoke(p_forcedDrop);
        }

        public void ShowInteractionIndicator(bool p_show)
        {
            // Turning the indicator off both disables the renderer and makes it transparent.
            m_hoverIndicator.enabled = p_show;
            m_hoverIndicator.color = p_show ? m_interactionColor : m_invisible;
        }

        public void ShowStackHoverIndicator(bool p_show)
        {
            // Leaves the renderer's enabled state unchanged, so the colour shows only while the
            // interaction indicator is on.
            m_hoverIndicator.color = p_show ? m_stackHoverColor : m_interactionColor;
        }

        public void ShowHoverIndicator(bool p_show)
        {
            m_hoverIndicator.enabled = p_show;
            m_hoverIndicator.color = p_show ? m_hoverColor : m_invisible;
        }

        public void ShowHoverIndicator(bool p_show, Color p_color)
        {
            m_hoverIndicator.enabled = p_show;
            m_hoverIndicator.color = p_show ? p_color : m_invisible;
        }

        private void MoveTo(Vector3 p_position)
        {
            m_objectToMove.transform.position = p_position;
        }

        /// <summary>
        /// Converts a screen point to the world plane at the given z. ScreenToWorldPoint takes the
        /// distance from the camera, so a camera at z = -10 and a depth of 0 passes 10; the
        /// result's z is then set exactly to the depth.
        /// </summary>
        private Vector3 ScreenToBoardPosition(Vector2 p_screenPosition, float p_depth)
        {
            float cameraDistance = p_depth - MainCamera.CAMERA.transform.position.z;

            Vector3 pointInSpace = MainCamera.CAMERA.ScreenToWorldPoint(new Vector3(p_screenPosition.x, p_screenPosition.y, cameraDistance));

            pointInSpace.z = p_depth;

            return pointInSpace;
        }

        /// <summary>
        /// Changes only z, leaving x and y where they are.
        /// </summary>
        public void SetDepthToBoard()
        {
            m_objectToMove.transform.position = new Vector3(m_objectToMove.transform.position.x, m_objectToMove.transform.position.y, m_releaseDepth);
        }
        public void SetDepthToDrag()
        {
            m_objectToMove.transform.position = new Vector3(m_objectToMove.transform.position.x, m_objectToMove.transform.position.y, m_dragDepth);
        }

        #region ResetInstance Function
        public void ResetInstance()
        {

        }
        #endregion
    }
}
