/*
 * Tracks which registered draggable lies under the pointer each frame, picks it up and drops it on
 * mouse input, and moves the held one. Update runs HandleRaycastInput and then UpdateMove, so
 * hover and pickup-all stacking are settled before the held card moves. The raycast stores its
 * result in l_tempDraggable, and the click and shortcut handlers read that field later. Draggables
 * register through SubscribeDraggable into two lists kept index-aligned. Most drops go through
 * VerifyLeftMouseUp, which clears the held state and sends null through onHoldCard; pause and
 * inspect UI events force such a drop. Cards removed from backpack or stack slots can pass
 * straight into the hand through HoldBackpackCard.
 */
using Solbevio.InputSystem;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;
using NaughtyAttributes;
using Solbevio.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Solbevio.Cards
{
    public class DraggableManager : Singleton<DraggableManager>
    {
        [SerializeField, ReadOnly] private Draggable m_hoveredDraggable = null;
        [SerializeField, ReadOnly] private Draggable m_heldDraggable = null;
        [SerializeField, ReadOnly] private Card m_heldCard = null;
        /// <summary>
        /// Paired by index with m_draggablesColliders. A collider's index there gives its draggable
        /// here. This holds only while Subscribe and Unsubscribe add and remove both entries
        /// together.
        /// </summary>
        [SerializeField, ReadOnly] private List<Draggable> m_draggables = new List<Draggable>();
        [SerializeField, ReadOnly] private List<Collider2D> m_draggablesColliders = new List<Collider2D>();

        /// <summary>
        /// Set true by the pickup-all input and false when it is released. While true,
        /// HandleRaycastInput pulls matching nearby cards into the held stack.
        /// </summary>
        private bool m_holdingPickUpAllInput = false;

        /// <summary>
        /// Scratch values that are overwritten on each use. l_tempDraggable and l_lastDraggable are
        /// the exception, because they carry meaning from one frame to the next.
        /// </summary>
        private Vector2 l_mousePosition;
        private Ray l_ray;
        private RaycastHit2D l_hit;
        /// <summary>
        /// The draggable found under the pointer by the last raycast, or null when the raycast is
        /// blocked. The click, sell, backpack and middle-click handlers act on it. HoldBackpackCard
        /// also overwrites it.
        /// </summary>
        [SerializeField, ReadOnly] private Draggable l_tempDraggable = null;
        /// <summary>
        /// The draggable hovered before the current one. It is unhovered on the next hover change
        /// or when the pointer leaves all draggables.
        /// </summary>
        [SerializeField, ReadOnly] private Draggable l_lastDraggable = null;
        private Collider2D[] l_tempOverlapHit;
        private Vector3 l_tempPos;

        public Card HeldCard { get => m_heldCard; }
        public Draggable HeldDraggable { get => m_heldDraggable; }

        protected override void OnAwake()
        {
            base.OnAwake();

            InputManager.ON_MOUSE_MIDDLE_CLICK.AddListener(VerifyMiddleMouseDown);
            InputManager.ON_MOUSE_LEFT_CLICK.AddListener(VerifyLeftMouseDown);
            InputManager.ON_MOUSE_LEFT_RELEASE.AddListener(OnLeftMouseUp);
            InputManager.ON_MOUSE_RIGHT_CLICK.AddListener(VerifyRightMouseDown);
            InputManager.ON_PICKUP_ALL_INPUT.AddListener(() => { m_holdingPickUpAllInput = true; });
            InputManager.ON_PICKUP_ALL_RELEASED_INPUT.AddListener(() => { m_holdingPickUpAllInput = false; });
        }

        /// <summary>
        /// Acts only when the spawned manager is the UIManager. It then hooks pause and inspect
        /// events so that opening them drops what is held.
        /// </summary>
        protected override void CheckManagerSpawned(System.Type p_managerType, Singleton p_class)
        {
            if (p_managerType == typeof(UIManager))
            {
                UIManager.Instance.PauseUI.OnUIWindowStateChanged += HandleOptionsUIStateChanged;
                UIManager.Instance.PauseUI.OnUIWindowEnabled += HandleOptionsUIEnabled;

                UIManager.Instance.InspectCardUI.ForgetAbilityOpened += HandleInspectUIEnabled;
            }
        }

        /// <summary>
        /// Forces a drop whatever p_state is, but only when a Card is held. A held draggable
        /// without a Card stays held here, unlike in HandleInspectUIEnabled.
        /// </summary>
        private void HandleOptionsUIStateChanged(bool p_state)
        {
            if (m_heldCard != null)
            {
                VerifyLeftMouseUp(true);
                return;
            }
        }

        private void HandleOptionsUIEnabled()
        {
            if (m_heldCard != null)
            {
                VerifyLeftMouseUp(true);
                return;
            }
        }

        private void HandleInspectUIEnabled()
        {
            if (m_heldCard != null || m_heldDraggable != null)
            {
                VerifyLeftMouseUp(true);
                return;
            }
        }

        /// <summary>
        /// Waits for the base Start before subscribing, so UIManager.Instance and its slot lists
        /// are expected to exist by then. Both slot kinds route removals to HoldBackpackCard.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();

            for (int i = 0; i < UIManager.Instance.BackPackSlots.Count; i++)
            {
                UIManager.Instance.BackPackSlots[i].onRemoveCard += HoldBackpackCard;
            }

            for (int i = 0; i < UIManager.Instance.StackPCSlots.Count; i++)
            {
                UIManager.Instance.StackPCSlots[i].onRemoveCard += HoldBackpackCard;
            }
        }

        private void Update()
        {
            HandleRaycastInput();
            UpdateMove();
        }

        public void SubscribeDraggable(Draggable p_draggable)
        {
            m_draggables.Add(p_draggable);
            m_draggablesColliders.Add(p_draggable.Collider);
        }

        public void UnsubscribeDraggable(Draggable p_draggable)
        {
            m_draggablesColliders.Remove(p_draggable.Collider);
            m_draggables.Remove(p_draggable);
        }

        /// <summary>
        /// With p_releasePack false, a held draggable whose Card is null is kept and the method
        /// returns. Otherwise it always forces a drop.
        /// </summary>
        public void ReleaseHeldDraggable(bool p_releasePack = true)
        {
            if (!p_releasePack)
            {
                if (m_heldDraggable?.Card == null)
                {
                    return;
                }
            }

            VerifyLeftMouseUp(true);
        }

        public void ReleaseHeldDraggableIfIsThis(Draggable p_draggable)
        {
            if (p_draggable == null)
            {
                return;
            }

            if (m_heldDraggable == p_draggable)
            {
                ReleaseHeldDraggable();
            }
        }

        public bool IsHoldingDraggable(Draggable p_draggable)
        {
            return m_heldDraggable == p_draggable;
        }

        public bool IsHoveringDraggable(Draggable p_draggable)
        {
            return m_hoveredDraggable == p_draggable;
        }

        public bool IsHoldingCard(Card p_card)
        {
            return m_heldCard == p_card;
        }

        public bool IsHoldingAnyDraggable()
        {
            return m_heldDraggable != null;
        }

        /// <summary>
        /// Publishes the held flags, finds the draggable under the pointer, runs pickup-all
        /// stacking, then updates hover state.
        /// </summary>
        private void HandleRaycastInput()
        {
            HeldDraggableGlobal.HELD_DRAGGABLE = m_heldDraggable != null;
            HeldDraggableGlobal.HELD_SOLBEVIO = m_heldCard?.CardBehavior != null && m_heldCard.CardBehavior.Tag.HasFlag(CardTag.Solbevio);

            // && binds tighter than ||, so the pointer over UI blocks the raycast only while the
            // inspect UI is closed. The capture UI, a camera transition or CardHover.BLOCKED block
            // it in every case.
            if (EventSystem.current.IsPointerOverGameObject() && !UIManager.Instance.InspectCardUI.IsActive || UIManager.Instance.CaptureCardUI.IsActive || MainCamera.TRANSITION_ANIMATING || CardHover.BLOCKED)
            {
                l_tempDraggable = null;
            }
            else
            {
                l_mousePosition = Input.mousePosition;
                l_tempDraggable = null;

                // Skips the raycast when either pointer coordinate is not finite, which leaves the
                // candidate null.
                if (float.IsFinite(l_mousePosition.x) && float.IsFinite(l_mousePosition.y))
                {
                    l_ray = MainCamera.CAMERA.ScreenPointToRay(l_mousePosition);
                    // Casts 10 units along the camera ray against the CardDrag layer only. When
                    // nothing is hit, the collider is null and Contains fails, so the candidate
                    // stays null.
                    l_hit = Physics2D.Raycast(l_ray.origin, l_ray.direction, 10f, LayerMask.GetMask("CardDrag"));
                    if (m_draggablesColliders.Contains(l_hit.collider))
                    {
                        l_tempDraggable = m_draggables[m_draggablesColliders.IndexOf(l_hit.collider)];
                    }
                }
            }

            // Each frame that pickup-all is held, this gathers CardDrag colliders within radius 1
            // of the held draggable. A registered card other than the held one is attached to the
            // held stack when it shares the held card's Config, is not already in its stack, and
            // sits in a homogenous stack. If any attach, DragGrabEvent fires and the method
            // returns, so hover is not updated that frame.
            if (!MainCamera.TRANSITION_ANIMATING && m_holdingPickUpAllInput && m_heldDraggable != null && HeldDraggableGlobal.HELD_DRAGGABLE)
            {
                l_tempOverlapHit = Physics2D.OverlapCircleAll(m_heldDraggable.transform.position, 1f, LayerMask.GetMask("CardDrag"));
                bool l_overlapSuccess = false;
                int l_index = 0;
                for (int i = 0; i < l_tempOverlapHit.Length; i++)
                {
                    if (m_draggablesColliders.Contains(l_tempOverlapHit[i]))
                    {
                        l_index = m_draggablesColliders.IndexOf(l_tempOverlapHit[i]);
                        if (m_draggables[l_index] != m_heldDraggable)
                        {
                            if (m_heldDraggable.Card?.CardBehavior?.Config != null)
                            {
                                if (m_draggables[l_index].Card?.CardBehavior != null && m_draggables[l_index].Card.CardBehavior.Config == m_heldDraggable.Card.CardBehavior.Config && !m_draggables[l_index].Card.Stackable.IsInStackOf(m_heldDraggable.Card.Stackable) && m_draggables[l_index].Card.Stackable.IsHomogenousStack())
                                {
                                    l_overlapSuccess = true;
                                    m_draggables[l_index].Card.Stackable.AttachToStackableIfPossible(m_heldDraggable.Card.Stackable);
                                    m_draggables[l_index].Card.Draggable.ShowHoverIndicator(false);
                                }
                            }
                        }
                    }
                }

                if (l_overlapSuccess)
                {
                    m_heldDraggable.Card.DragGrabEvent();
                    return;
                }
            }

            if (l_tempDraggable != null)
            {
                // Hover changes only while nothing is held. A disabled draggable can still be
                // hovered when its card's Fighter is fighting.
                if (l_tempDraggable != m_hoveredDraggable)
                {
                    if (m_heldDraggable == null)
                    {
                        if (l_tempDraggable.Enabled || (l_tempDraggable.Card?.Fighter != null && l_tempDraggable.Card.Fighter.IsFighting))
                        {
                            // Hover shifts through two fields. For A then B then C: at B, l_last
                            // becomes A. At C, A is unhovered, l_last becomes B and C is hovered.
                            if (l_lastDraggable != null)
                            {
                                l_lastDraggable.SetUnhover();
                            }

                            l_lastDraggable = m_hoveredDraggable;
                            m_hoveredDraggable = l_tempDraggable;
                            m_hoveredDraggable.SetHover(!UIManager.Instance.InspectCardUI.IsActive);
                        }
                    }
                }
            }
            else
            {
                if (m_hoveredDraggable != null)
                {
                    // A local, so that the raycast candidate stays null: a click or shortcut
                    // just after the pointer left a card does not reach that card.
                    Draggable l_leftDraggable = m_hoveredDraggable;
                    m_hoveredDraggable = null;

                    // While something is held, the old hover's visuals are left for the held
                    // draggable to manage. l_lastDraggable is still unhovered.
                    if (m_heldDraggable == null)
                    {
                        l_leftDraggable.SetUnhover();
                    }

                    if (l_lastDraggable != null)
                    {
                        l_lastDraggable.SetUnhover();
                        l_lastDraggable = null;
                    }
                }
            }
        }

        /// <summary>
        /// True only when p_draggable is the current raycast candidate. A null argument never
        /// matches, because of the null check.
        /// </summary>
        public bool CheckWithIsTheSameDraggable(Draggable p_draggable)
        {
            if (l_tempDraggable != null && l_tempDraggable == p_draggable)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sells the hovered card's stack only if it has physical collision, nothing is held, the
        /// inspect UI is closed and exploring is off.
        /// </summary>
        public void VerifySellShortcut()
        {
            if (l_tempDraggable != null && l_tempDraggable.Card != null && l_tempDraggable.Card.PhysicalCollision != null && m_heldDraggable == null && !UIManager.Instance.InspectCardUI.IsActive && !IsExploring.EXPLORING)
            {
                l_tempDraggable.Card.TrySellStack();
            }
        }

        /// <summary>
        /// Like the sell shortcut, but it requires the explore UI to be open rather than exploring
        /// to be off.
        /// </summary>
        public void VerifyPutInBackpackShortcut()
        {
            if (l_tempDraggable != null && l_tempDraggable.Card != null && l_tempDraggable.Card.PhysicalCollision != null && m_heldDraggable == null && !UIManager.Instance.InspectCardUI.IsActive && UIManager.Instance.ExploreUI.IsActive)
            {
                l_tempDraggable.Card.TryPutInBackpack();
            }
        }

        /// <summary>
        /// Toggles the hovered card's movement lock under the same hover and hold checks, with the
        /// map closed.
        /// </summary>
        private void VerifyMiddleMouseDown()
        {
            if (l_tempDraggable != null && l_tempDraggable.Card != null && l_tempDraggable.Card.PhysicalCollision != null && m_heldDraggable == null && !UIManager.Instance.InspectCardUI.IsActive && !IsMapOpen.MAP_OPEN)
            {
                l_tempDraggable.Card.PhysicalCollision.ToggleMovementLock();
            }
        }

        /// <summary>
        /// A frozen route card uses up the click to unfreeze itself before any draggable checks.
        /// Wild, trainer-opponent, disabled or NotDraggable candidates are ignored. Otherwise the
        /// candidate becomes held, gets LeftMouseDown, every registered draggable refreshes its
        /// interactable state, and onHoldCard reports the card's behavior.
        /// </summary>
        private void VerifyLeftMouseDown()
        {
            if (l_tempDraggable != null && m_heldDraggable == null && !UIManager.Instance.InspectCardUI.IsActive && !IsInDialog.IN_DIALOG)
            {
                if (l_tempDraggable.Card != null && l_tempDraggable.Card.RouteMechanicsBehavior != null && l_tempDraggable.Card.RouteMechanicsBehavior.IsFrozen)
                {
                    l_tempDraggable.Card.RouteMechanicsBehavior.ClickToUnfreeze();
                    return;
                }

                if (l_tempDraggable.IsWildSolbevio || l_tempDraggable.IsTrainerOpponent || !l_tempDraggable.Enabled || l_tempDraggable.NotDraggable)
                {
                    return;
                }

                m_heldDraggable = l_tempDraggable;
                m_heldCard = m_heldDraggable.Card;
                m_heldDraggable.LeftMouseDown();

                UpdateInteractable();

                UIManager.Instance.onHoldCard?.Invoke(m_heldCard?.CardBehavior);
            }
        }

        private void OnLeftMouseUp()
        {
            VerifyLeftMouseUp(false);
        }

        /// <summary>
        /// p_forcedDrop is true for UI- and API-driven drops and false for a real mouse release. A
        /// held single card over the tent is sent there. SetRecentlyDropped runs before the
        /// references are cleared. UpdateInteractable runs after, so every draggable sees nothing
        /// held.
        /// </summary>
        private void VerifyLeftMouseUp(bool p_forcedDrop)
        {
            if (m_heldDraggable != null)
            {
                m_heldDraggable.LeftMouseUp(p_forcedDrop);

                if (m_heldDraggable?.Card != null && m_heldDraggable.Card.IsOverTent && m_heldDraggable.Card.Stackable.StackCount() == 1)
                {
                    CardCreator.Instance.Tent.MoveStackToTent();
                }

                m_heldDraggable?.SetUnhover();
                m_heldDraggable?.Card?.PhysicalCollision?.SetRecentlyDropped();
                m_heldDraggable = null;
                m_heldCard = null;

                UpdateInteractable();

                UIManager.Instance.onHoldCard?.Invoke(null);
            }
        }

        private void VerifyRightMouseDown()
        {
            if (l_tempDraggable != null && !UIManager.Instance.InspectCardUI.IsActive)
            {
                l_tempDraggable.RightMouseDown();
            }
        }

        /// <summary>
        /// Each registered draggable recomputes its own interactable state. This is called after
        /// every pickup and drop.
        /// </summary>
        private void UpdateInteractable()
        {
            for (int i = 0; i < m_draggables.Count; i++)
            {
                m_draggables[i].UpdateInteractable();
            }
        }

        /// <summary>
        /// Moves the held draggable only while it is enabled. During a tutorial camera transition
        /// it is released directly, which skips the unhover, tent, recently-dropped and
        /// UpdateInteractable steps that VerifyLeftMouseUp runs.
        /// </summary>
        private void UpdateMove()
        {
            if (m_heldDraggable != null && m_heldDraggable.Enabled)
            {
                m_heldDraggable.UpdateMove();

                if (Tutorial.DISPLAYING && MainCamera.TRANSITION_ANIMATING)
                {
                    m_heldDraggable.LeftMouseUp(false);
                    m_heldDraggable = null;
                    m_heldCard = null;
                    UIManager.Instance.onHoldCard?.Invoke(null);
                }
            }
        }

        /// <summary>
        /// Handles a card leaving a backpack or stack slot. For an auto-removal, or when the mouse
        /// is not down, the card stays on the board. For a manual removal it is first placed at the
        /// slot's drop position with z 0, and then the card and its stack play appear animations.
        /// </summary>
        private void HoldBackpackCard(ICardSlot p_slot, GameObject p_go, bool p_playSFX, bool p_isAutoRemove)
        {
            if (p_go == null)
            {
                return;
            }

            l_tempDraggable = p_go.GetComponentInChildren<Draggable>();
            if (l_tempDraggable == null)
            {
                return;
            }

            if (p_isAutoRemove || !InputManager.IsMouseDown())
            {
                if (!p_isAutoRemove)
                {
                    l_tempPos = p_slot.DropPosition;
                    l_tempPos.z = 0f;
                    p_go.transform.position = l_tempPos;
                }

                l_tempDraggable.Card.PlayAppearAnimation();

                l_tempDraggable.Card.Stackable.ExecuteToStackTopToBottom((Stackable p_card) => {
                    p_card.Card.PlayAppearAnimation();
                });

                return;
            }

            // With the mouse down, the removed card replaces any hover and becomes held, and
            // onHoldCard reports it.
            m_hoveredDraggable?.SetUnhover();
            m_hoveredDraggable = null;

            m_heldDraggable = l_tempDraggable;
            m_heldCard = m_heldDraggable.Card;

            UIManager.Instance.onHoldCard?.Invoke(m_heldCard.CardBehavior);

            if (m_heldDraggable == null)
            {
                return;
            }

            m_heldDraggable.Card.Graphics.SortingToTop();
            // LeftMouseDown runs only when the appear animation calls back. It uses whatever is
            // held at that moment, so a drop in between skips it through the null check.
            m_heldDraggable.Card.PlayAppearAnimation(true, () => {
                m_heldDraggable?.LeftMouseDown();
            });

            // The rest of the stack animates with the same first argument as the held card but
            // without a callback. UpdateInteractable then refreshes all draggables for the new
            // held state.
            m_heldCard.Stackable.ExecuteToStackTopToBottom((Stackable p_card) => { p_card.Card.PlayAppearAnimation(true); }, false);

            UpdateInteractable();
        }
    }
}
