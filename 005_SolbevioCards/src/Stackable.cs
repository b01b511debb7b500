/*
 * Links cards into stacks as a doubly linked chain: Parent points toward the head and Child toward
 * the tip, and most walks along those links stop after about a hundred hops. Attaching either
 * appends the incoming stack under the target's tip, or, in lift mode, animates the incoming cards
 * into place and hangs the whole target stack under the incoming tip. CanStackTo gates
 * AttachToStackableIfPossible, AttachToStackableNoEvent and PreAttachToStackable. Attach, detach
 * and middle removal end in StackUpdated, which notifies every card and refreshes the head's task
 * speed. Each frame a card drags its child to the parent offset, or trails its child while the tip
 * is fighting.
 */
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.InputSystem;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using LZTween;
using UnityEngine;
using UnityEngine.Events;

namespace Solbevio.Cards
{
    public class Stackable : MonoBehaviour, IDroppable
    {
        /// <summary>
        /// Read-only from outside; SetCanStack is the public way to change m_canStack, which
        /// CanStackTo reads first.
        /// </summary>
        public bool GetCanStack { get => m_canStack; private set => m_canStack = value; }
        /// <summary>
        /// Subtracted by MoveTo and MoveAnimatedTo, so every placed card ends 0.001 lower in z than
        /// its aligned position. SetZ also uses its z as the per-card step.
        /// </summary>
        private readonly Vector3 m_clickOrderOffset = new Vector3(0, 0, 0.001f);

        [Header("Design")]
        [SerializeField] private float m_offsetFromParent;
        /// <summary>
        /// FollowParent does nothing while the card is within this distance of its aligned spot, so
        /// tiny drifts cause no movement.
        /// </summary>
        [SerializeField] private float m_displacementUpdateDistance = 0.01f;
        /// <summary>
        /// Below this distance a following card stops its tween and jumps into place. With the
        /// defaults, a displacement of 0.015 is past the 0.01 update threshold but under 0.02, so
        /// it snaps at once.
        /// </summary>
        [SerializeField] private float m_snapDistance = 0.02f;
        /// <summary>
        /// Used as the tween duration passed to TweenManager by MoveAnimatedTo.
        /// </summary>
        [SerializeField] private float m_followParentDelay;
        /// <summary>
        /// CanStackTo compares the two stacks' combined card count with this, unless the target
        /// card has a StorageComponent, which raises the limit to 99.
        /// </summary>
        [SerializeField] private int m_maxStackSize;
        [SerializeField] private EaseType m_followEaseType;

        [Header("References")]
        [SerializeField] private Card m_card;
        [SerializeField] private Rigidbody2D m_objectToMove;
        [SerializeField] private CardGraphics m_graphics;
        /// <summary>
        /// Consulted when a Solbevio head is usable or the target allows disabled Solbevio;
        /// m_inactiveStackDataConfig decides otherwise.
        /// </summary>
        [SerializeField] private StackDataConfig m_solbevioStackDataConfig;
        [SerializeField] private StackDataConfig m_inactiveStackDataConfig;

        private bool m_canStack = true;
        /// <summary>
        /// Checked on the target side in CanStackTo: when false, nothing can stack onto this card.
        /// ResetInstance sets it back to true.
        /// </summary>
        private bool m_canBeStacked = true;

        private Stackable m_parent;
        private Stackable m_child;
        /// <summary>
        /// Reused across calls, so GetFightersInStack returns the same list object each time; its
        /// contents change on the next call.
        /// </summary>
        private List<Fighter> l_tempFightersList = new List<Fighter>();
        private List<Fighter> l_tempFighters = new List<Fighter>();
        private List<TeamMemberHouse> l_tempHousesInStack = new List<TeamMemberHouse>();

        [SerializeField] private List<CardDataConfig> m_backpackUpgraders = new List<CardDataConfig>();
        private List<Stackable> l_tempStack2 = new List<Stackable>();

        public Stackable Parent { get => m_parent; set => m_parent = value; }
        public Stackable Child { get => m_child; set => m_child = value; }
        [SerializeField] private CardAudioPlayer m_audioPlayer;
        public Card Card => m_card;
        public CardBehavior CardBehavior => m_card.CardBehavior;
        public CardGraphics Graphics => m_graphics;
        /// <summary>
        /// Drops the cached task once its GameObject is deactivated, so callers get null instead of
        /// a task that is no longer running.
        /// </summary>
        public CardTask CardTask
        {
            get
            {
                if (m_cardTask != null)
                {
                    if (!m_cardTask.gameObject.activeSelf)
                    {
                        m_cardTask = null;
                    }
                }
                return m_cardTask;
            }
        }

        /// <summary>
        /// Same rule as CardTask: a capture task whose GameObject is inactive is cleared and
        /// reported as null.
        /// </summary>
        public CaptureTask CaptureTask
        {
            get
            {
                if (m_captureTask != null)
                {
                    if (!m_captureTask.gameObject.activeSelf)
                    {
                        m_captureTask = null;
                    }
                }
                return m_captureTask;
            }
        }
        /// <summary>
        /// For a head it is the card's own position. Otherwise it is the parent's position shifted
        /// by m_offsetFromParent on y; MoveTo later removes the z step.
        /// </summary>
        public Vector3 AlignedPosition
        {
            get
            {
                if (!Parent)
                {
                    return transform.position;
                }
                return Parent.transform.position + new Vector3(0, m_offsetFromParent, 0);
            }
        }

        public float OffsetFromParent => m_offsetFromParent;

        /// <summary>
        /// Invoked with the new head and whether a task may start. AttachToStackable raises it
        /// directly; lift mode raises it only when an event source was passed.
        /// </summary>
        [HideInInspector] public UnityEvent<Stackable, bool> onStackedToHead;
        [HideInInspector] public UnityEvent<Stackable, bool> onUnstackedFromHead;
        [HideInInspector] public UnityEvent<Stackable> onReceiveStackable;
        [HideInInspector] public UnityEvent<Stackable> onReleaseStackable;
        /// <summary>
        /// Invoked on every card of the stack, tip first, whenever StackUpdated runs.
        /// </summary>
        public Action OnStackUpdated;

        [Header("Anim")]
        [SerializeField] private AnimationCurve m_easeOutCurve;
        private Tween<Vector3> m_moveTween;

        private CardTask m_cardTask;
        private CaptureTask m_captureTask;

        [SerializeField] private Collider2D m_collider;

        public void PlaySellSound() => m_audioPlayer?.Play(SFX.CardSell);

        /// <summary>
        /// Collider is re-enabled each time the object is enabled, undoing Deactivate.
        /// </summary>
        private void OnEnable()
        {
            m_collider.enabled = true;
        }

        private void Update()
        {
            // Runs every frame, so the stack layout is maintained continuously rather than only
            // after attach or detach.
            HandleMovement();
        }

        /// <summary>
        /// Set by the attach paths. While false, FollowParent leaves this card where it is even
        /// when it has a parent.
        /// </summary>
        public bool m_followParent;

        private Stackable l_tipTemp;
        /// <summary>
        /// Each card moves its neighbour, not itself. With a fighting tip, every non-tip card
        /// trails its child, so the stack follows the tip. Otherwise each card pulls its child, so
        /// the head drives the layout.
        /// </summary>
        private void HandleMovement()
        {
            l_tipTemp = GetTipOfStack();
            if (l_tipTemp.Card.Fighter != null && l_tipTemp.Card.Fighter.IsFighting)
            {
                if (this != l_tipTemp)
                {
                    FollowChild();
                }
            }
            else
            {
                if (Child != null)
                {
                    Child.FollowParent();
                }
            }
        }

        /// <summary>
        /// A locked card is placed directly. An unlocked one gets a new tween from its current
        /// position on each frame it is out of place. When already inside the snap distance, the
        /// tween is stopped and the card placed exactly.
        /// </summary>
        private void FollowParent()
        {
            if (m_followParent && Parent != null)
            {
                Vector3 l_alignedPosition = Parent.transform.position + new Vector3(0, OffsetFromParent, 0);
                float l_displacement = Vector3.Distance(transform.position, l_alignedPosition);
                if (l_displacement > m_displacementUpdateDistance)
                {
                    if (m_card.PhysicalCollision.MovementLocked)
                    {
                        MoveTo(l_alignedPosition);
                    }
                    else
                    {
                        MoveAnimatedTo(l_alignedPosition);
                    }

                    if (l_displacement < m_snapDistance)
                    {
                        m_moveTween?.Stop();
                        MoveTo(l_alignedPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of FollowParent: the card goes to its child's position minus the child's offset,
        /// with no tween, whenever it is more than 0.001 away.
        /// </summary>
        private void FollowChild()
        {
            if (Child != null)
            {
                Vector3 l_alignedPosition = Child.transform.position - new Vector3(0, Child.OffsetFromParent, 0);
                if (Vector3.Distance(transform.position, l_alignedPosition) > 0.001f)
                {
                    MoveTo(l_alignedPosition);
                }
            }
        }

        private Tween<Vector3> MoveAnimatedTo(Vector3 p_position)
        {
            // The tween is kept in m_moveTween so FollowParent, SnapToAlignedPosition, Detach and
            // OnDestroy can stop or kill it.
            m_moveTween = TweenManager.TweenPosition(m_objectToMove.gameObject, m_objectToMove.transform.position, p_position - m_clickOrderOffset, m_followParentDelay).SetEase(m_followEaseType);
            return m_moveTween;
        }

        private void MoveTo(Vector3 p_position)
        {
            m_objectToMove.transform.position = p_position - m_clickOrderOffset;
        }

        /// <summary>
        /// No-op for a head card. Otherwise any running tween is stopped first so it cannot pull
        /// the card away after the jump.
        /// </summary>
        public void SnapToAlignedPosition()
        {
            if (Parent == null)
            {
                return;
            }
            m_moveTween?.Stop();
            MoveTo(AlignedPosition);
        }

        /// <summary>
        /// Shifts the card by p_position steps of 0.001 in z relative to where it already is; it
        /// does not set an absolute depth.
        /// </summary>
        private void SetZ(int p_position)
        {
            m_objectToMove.transform.position -= new Vector3(0, 0, p_position * m_clickOrderOffset.z);
        }

        /// <summary>
        /// Links this card directly under p_other itself, not under its tip, after the same checks
        /// as CanStackTo. It raises no events and does not call StackUpdated. It only refreshes
        /// lock graphics and merges collisions on every card.
        /// </summary>
        public void PreAttachToStackable(Stackable p_other)
        {
            if (CanStackTo(p_other))
            {
                Parent = p_other;
                p_other.Child = this;
                m_followParent = true;

                m_card.PhysicalCollision.UpdateLockedGraphics();

                ExecuteToStack((p_stackable) =>
                {
                    p_stackable.Card.CombineStackCollisions();
                });
            }
        }

        public void AttachToStackableIfPossible(Stackable p_other)
        {
            if (CanStackTo(p_other))
            {
                AttachToStackable(p_other, true);
            }
        }

        /// <summary>
        /// Performs no CanStackTo check; callers that need it use AttachToStackableIfPossible.
        /// Returns early when both cards already share a head, which also blocks attaching into
        /// one's own stack.
        /// </summary>
        public void AttachToStackable(Stackable p_other, bool p_tryStartTask = true)
        {
            if (p_other == this || GetHeadOfStack() == p_other.GetHeadOfStack())
            {
                return;
            }

            // The field is read directly rather than through CardTask, so a cached task is stopped
            // even if its GameObject was deactivated.
            if (m_cardTask != null)
            {
                m_cardTask.Stop(false);
            }

            // targetTip is the head of the incoming stack (this card's stack), and targetHead is
            // the head of the stack being dropped onto.
            Stackable targetTip = GetHeadOfStack();
            Stackable targetHead = p_other.GetHeadOfStack();
            bool incomingCardIsSolbevio = targetTip.Card.CardBehavior.Tag.HasFlag(CardTag.Solbevio) || targetTip.Card.CardBehavior.Tag.HasFlag(CardTag.Trainer);
            bool baseCardIsSolbevio = targetHead.Card.CardBehavior.Tag.HasFlag(CardTag.Solbevio) || targetHead.Card.CardBehavior.Tag.HasFlag(CardTag.Trainer);
            bool baseCardIsFighting = targetHead.Card.IsFighting;
            // Lift mode: a plain card dropped on an idle Solbevio or Trainer slides under it and
            // becomes the new base. Every other case appends the incoming stack to the tip of the
            // target stack.
            bool requiresLiftModeStack = !incomingCardIsSolbevio && baseCardIsSolbevio && !baseCardIsFighting;
            // A movement lock on the target spreads to the incoming card, except when the target
            // is a storage card.
            if (p_other.Card.StorageComponent == null && p_other.Card.PhysicalCollision.MovementLocked)
            {
                Card.PhysicalCollision.SetMovementLock(true);
            }
            if (requiresLiftModeStack) // If incoming card is not a solbevio and base card is, and isn't fighting
            {
                // The base head is frozen and made non-interactive for the duration of the
                // animation. AnimateAndFinalizeStack turns its dragging and collider back on.
                if (targetHead.Card.Fighter != null && targetHead.Card.Fighter.MovementBehaviour != null)
                {
                    targetHead.Card.Fighter.MovementBehaviour.Stop();
                }
                if (targetHead.Card.PhysicalCollision != null)
                {
                    targetHead.Card.Draggable.SetEnabled(false);
                    targetHead.Card.PhysicalCollision.Collider.enabled = false;
                }
                Stackable l_incomingTip = GetTipOfStack();
                StartCoroutine(AnimateAndFinalizeStack(l_incomingTip, targetHead, targetTip, this));
            }
            else
            {
                // Append mode: the incoming head becomes the child of the target's current tip.
                // The incoming cards keep their own links, so the whole incoming stack moves
                // together.
                Stackable l_tipOfBaseCard = p_other.GetTipOfStack();
                l_tipOfBaseCard.Child = targetTip;
                targetTip.Parent = l_tipOfBaseCard;
                targetTip.m_followParent = true;
                onStackedToHead?.Invoke(p_other.GetHeadOfStack(), p_tryStartTask);
                m_card.Draggable.OnStack(p_other.GetHeadOfStack());
                // Raised on the card that directly received the incoming stack, which is the
                // target's former tip rather than its head.
                l_tipOfBaseCard.onReceiveStackable?.Invoke(this); // Send to p_other card than a card has attach to it
            }
            // Runs at once even in lift mode, before the coroutine has relinked the stacks. The
            // coroutine calls StackUpdated again when it finishes.
            StackUpdated();
        }

        /// <summary>
        /// Same linking as AttachToStackable but with CanStackTo applied. It raises no events,
        /// skips task stopping and StackUpdated, and returns true as soon as linking is scheduled.
        /// In lift mode, linking happens later in the coroutine.
        /// </summary>
        public bool AttachToStackableNoEvent(Stackable p_other)
        {
            if (p_other == this || GetHeadOfStack() == p_other.GetHeadOfStack())
            {
                return false;
            }

            if (!CanStackTo(p_other))
            {
                return false;
            }

            Stackable targetTip = GetHeadOfStack();
            Stackable targetHead = p_other.GetHeadOfStack();
            bool incomingCardIsSolbevio = targetTip.Card.CardBehavior.Tag.HasFlag(CardTag.Solbevio) || targetTip.Card.CardBehavior.Tag.HasFlag(CardTag.Trainer);
            bool baseCardIsSolbevio = targetHead.Card.CardBehavior.Tag.HasFlag(CardTag.Solbevio) || targetHead.Card.CardBehavior.Tag.HasFlag(CardTag.Trainer);

            // Unlike AttachToStackable, lift mode here does not depend on whether the base head is
            // fighting.
            if (!incomingCardIsSolbevio && baseCardIsSolbevio)
            {
                if (targetHead.Card.Fighter != null && targetHead.Card.Fighter.MovementBehaviour != null)
                {
                    targetHead.Card.Fighter.MovementBehaviour.Stop();
                }
                if (targetHead.Card.PhysicalCollision != null)
                {
                    targetHead.Card.Draggable.SetEnabled(false);
                    targetHead.Card.PhysicalCollision.Collider.enabled = false;
                    if (targetHead.Card.PhysicalCollision.MovementLocked)
                    {
                        m_card.PhysicalCollision.SetMovementLock(true);
                    }
                }
                Stackable l_incomingTip = GetTipOfStack();
                // A null event source makes the coroutine skip onStackedToHead and
                // onReceiveStackable.
                StartCoroutine(AnimateAndFinalizeStack(l_incomingTip, targetHead, targetTip, null));
            }
            else
            {
                Stackable l_tipOfBaseCard = p_other.GetTipOfStack();
                l_tipOfBaseCard.Child = targetTip;
                targetTip.Parent = l_tipOfBaseCard;
                targetTip.m_followParent = true;
            }

            return true;
        }

        /// <summary>
        /// Slides the incoming cards into a column ending one offset from the base head's spot,
        /// waits, then links the base head under the incoming tip and puts it back where it
        /// started. Other cards keep their place after the wait, so the base stack ends up hanging
        /// below the incoming stack.
        /// </summary>
        private System.Collections.IEnumerator AnimateAndFinalizeStack(Stackable p_incomingTip, Stackable p_targetHead, Stackable p_newHead, Stackable p_eventSource)
        {
            var l_headOriginalPosition = p_targetHead.transform.position;
            var l_stack = p_newHead.GetAllInStack();
            float delayPerCard = 0.01f;

            // Example with three incoming cards and offset d: the column starts at y minus 3d, and
            // card i sits at y minus 3d plus i times d. The incoming tip, i = 2, lands at y minus
            // d, exactly one offset from the base head's original y.
            Vector3 l_stackedTargetPosition = new Vector3(
                p_targetHead.transform.position.x,
                p_targetHead.transform.position.y - l_stack.Count * m_offsetFromParent,
                p_targetHead.transform.position.z + l_stack.Count * delayPerCard
            );

            // delayPerCard acts here as a z step: deeper cards get higher z. Each card is disabled
            // for input and collision while it tweens.
            for (int i = 0; i < l_stack.Count; i++)
            {
                Stackable l_attachedCard = l_stack[i];
                if (l_attachedCard.Card.PhysicalCollision != null)
                {
                    l_attachedCard.Card.Draggable.SetEnabled(false);
                    l_attachedCard.Card.PhysicalCollision.Collider.enabled = false;
                }

                Vector3 l_finalPosInBase = new Vector3(
                    l_stackedTargetPosition.x,
                    l_stackedTargetPosition.y + i * m_offsetFromParent,
                    l_stackedTargetPosition.z - i * delayPerCard
                );

                l_attachedCard.MoveAnimatedTo(l_finalPosInBase);
            }

            // The wait is 0.1 seconds per incoming card, for example 0.3 seconds for three cards.
            yield return new WaitForSeconds(0.1f * l_stack.Count);

            p_incomingTip.Child = p_targetHead;
            p_targetHead.Parent = p_incomingTip;

            // The base head is put back at its recorded position, not its aligned one.
            // FollowParent then keeps it there, since that position already matches the incoming
            // tip plus the offset.
            p_targetHead.MoveTo(l_headOriginalPosition);
            yield return null;
            if (p_targetHead.Card.PhysicalCollision != null)
            {
                p_targetHead.Card.Draggable.SetEnabled(true);
                p_targetHead.Card.PhysicalCollision.Collider.enabled = true;
            }
            p_targetHead.m_followParent = true;

            // The stack is read again after linking, so this covers both the incoming cards and
            // the former base stack.
            foreach (var card in p_newHead.GetAllInStack())
            {
                card.m_objectToMove?.WakeUp();

                card.Card.Draggable.SetEnabled(true);
                card.Card.PhysicalCollision.Collider.enabled = true;
            }

            if (p_eventSource != null)
            {
                onStackedToHead?.Invoke(p_newHead, true);
                p_targetHead.onReceiveStackable?.Invoke(p_eventSource);
            }
            StackUpdated();

            // One frame passes before checking the held card so every stack's update has run.
            // Cards inside the held card's stack then hide their interaction indicator.
            yield return null; // To make sure every stack has been updated
            if (DraggableManager.Instance.HeldCard != null)
            {
                if (IsInStackOf(DraggableManager.Instance.HeldCard.Stackable))
                {
                    Card.Draggable.ShowInteractionIndicator(false);
                }
            }
        }

        /// <summary>
        /// Scratch results of the last CanStackTo call, overwritten on every check.
        /// </summary>
        private bool l_combatValidated;
        private bool l_cardValidated;
        /// <summary>
        /// Checks run in order and the first failure wins. The size limit counts both whole stacks:
        /// storage allows 99, anything else m_maxStackSize. An exact match on the Solbevio tag
        /// returns from its own branch. A matching mission card returns true before the combat and
        /// usable checks.
        /// </summary>
        public bool CanStackTo(Stackable p_other)
        {
            if (Card.RouteMechanicsBehavior?.IsFrozen == true)
            {
                return false;
            }

            if (p_other?.Card.RouteMechanicsBehavior?.IsFrozen == true)
            {
                return false;
            }

            if (!m_canStack)
            {
                return false;
            }

            if (p_other?.Card == null)
            {
                return false;
            }

            if (!p_other.m_canBeStacked)
            {
                return false;
            }

            // Example: a storage target holding 60 cards with 40 incoming gives 100, which is over
            // 99, so the stack is refused.
            if (p_other.GetAllInStack().Count + GetAllInStack().Count > (p_other.Card.StorageComponent != null ? 99 : m_maxStackSize))
            {
                return false;
            }

            if (p_other.Card?.CardBehavior == null)
            {
                return false;
            }

            if (p_other == this)
            {
                return false;
            }

            if (Card?.CardBehavior?.Config == null)
            {
                return false;
            }

            // Unless this card's config is an XP card, a target whose fighter is playing an XP or
            // level-up animation refuses stacking.
            if (Card.CardBehavior.Config != null && !Card.CardBehavior.Config.IsXPCard)
            {
                if (p_other.Card.Fighter?.Graphics != null && p_other.Card.Fighter.Graphics.IsBusyAnimatingXpOrLevelUp)
                {
                    return false;
                }
            }

            Stackable l_headOfThis = GetHeadOfStack();

            // Refuses when the target card is this stack's own head.
            if (p_other.Card.CardBehavior == l_headOfThis.CardBehavior)
            {
                return false;
            }

            // Compared with ==, not HasFlag, so a head that carries Solbevio combined with another
            // flag skips this branch.
            if (l_headOfThis.CardBehavior?.Tag == CardTag.Solbevio)
            {
                // Solbevio onto Solbevio is allowed only while IsSolbevioSelected.SELECTED is set,
                // and never onto a fighting stack.
                if (p_other.GetHeadOfStack().CardBehavior?.Tag == CardTag.Solbevio && !IsSolbevioSelected.SELECTED)
                {
                    return false;
                }

                if (p_other.GetHeadOfStack().Card.IsFighting)
                {
                    return false;
                }

                // A usable Solbevio, or a target allowed to take disabled Solbevio, follows the
                // head's own rules or the Solbevio config. Otherwise only the inactive config
                // decides.
                if (l_headOfThis.Card.Usable || p_other.Card.CardBehavior.Config.CanStackDisabledSolbevio)
                {
                    return l_headOfThis.CardBehavior.CanStackUnderCardOrTag(p_other.CardBehavior.Config, p_other.CardBehavior.Tag) ||
                        m_solbevioStackDataConfig.CanStackUnderCardOrTag(p_other.CardBehavior);
                }
                else
                {
                    return m_inactiveStackDataConfig.CanStackUnderCardOrTag(p_other.CardBehavior);
                }
            }

            // Exact tag match. The stack is refused when the target is fighting and
            // IsAttachedToNotUsableInBattle finds a card in this stack without the
            // NotUsableInBattle flag.
            if (l_headOfThis.CardBehavior?.Tag == CardTag.NotUsableInBattle)
            {
                if (p_other.GetHeadOfStack().Card.IsFighting && IsAttachedToNotUsableInBattle(l_headOfThis))
                {
                    return false;
                }
            }

            if (p_other.Card?.Mission != null)
            {
                // A mission card whose related card equals this stack head's config accepts it
                // straight away, skipping the combat and Usable checks below.
                if (p_other.Card.Mission.MissionDataConfig?.relatedCard != null && l_headOfThis.CardBehavior != null && p_other.Card.Mission.MissionDataConfig.relatedCard == l_headOfThis.CardBehavior.Config)
                {
                    return true;
                }
            }


            bool l_otherHasFighter = p_other.GetHeadOfStack().Card.IsFighting;
            bool l_allInStackCanStackInCombat = true;

            // Against a fighting target, every card of the incoming stack must allow stacking in
            // combat. One missing behavior or disallowed config fails the whole stack.
            if (l_otherHasFighter)
            {
                List<Stackable> l_allStack = GetAllInStack();
                for (int i = 0; i < l_allStack.Count; i++)
                {
                    if (l_allStack[i].CardBehavior == null || !l_allStack[i].CardBehavior.Config.CanStackInCombat)
                    {
                        l_allInStackCanStackInCombat = false;
                        break;
                    }
                }
            }

            l_combatValidated = l_headOfThis.CardBehavior != null && (!l_otherHasFighter || l_allInStackCanStackInCombat);
            // Also requires the head's own stacking rules to accept the target's config or tag,
            // and both cards to share the same Usable state.
            l_cardValidated = l_headOfThis.CardBehavior != null && l_headOfThis.CardBehavior.CanStackUnderCardOrTag(p_other.CardBehavior.Config, p_other.CardBehavior.Tag) && l_headOfThis.Card.Usable == p_other.Card.Usable && l_combatValidated;

            return l_combatValidated && l_cardValidated;
        }

        /// <summary>
        /// Returns true as soon as any card in the stack lacks the NotUsableInBattle flag, and
        /// false when every card has it.
        /// </summary>
        private bool IsAttachedToNotUsableInBattle(Stackable p_stackable)
        {
            foreach (var l_stackable in p_stackable.GetAllInStack())
            {
                if(!l_stackable.Card.CardBehavior.Tag.HasFlag(CardTag.NotUsableInBattle))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The former head is captured before unlinking, because afterwards this card is its own
        /// head. Both stacks then receive StackUpdated, so each side refreshes its graphics and
        /// task speed.
        /// </summary>
        public void Detach(bool p_tryToStartTask = true)
        {
            if (Parent != null)
            {
                Parent.Card.PhysicalCollision.UpdateLockedGraphics();
                l_formerHeadOfStack = GetHeadOfStack();
                // Kills any follow tween so the detached card is not pulled back toward its old
                // parent.
                m_moveTween?.FullKill();
                Parent.Child = null;
                Parent = null;
                onUnstackedFromHead?.Invoke(l_formerHeadOfStack, p_tryToStartTask);
                m_card.Draggable.OnUnstack(l_formerHeadOfStack);
                l_formerHeadOfStack.onReleaseStackable?.Invoke(this);
                l_formerHeadOfStack.StackUpdated();
                StackUpdated();
            }
        }

        private Stackable l_formerChild;
        private Stackable l_formerHeadOfStack;
        /// <summary>
        /// Leaves this card alone. The part above stays together, and the part below stays linked
        /// to itself and becomes a separate stack under the former child.
        /// </summary>
        public void RemoveFromStack(bool p_tryToStartTask = true)
        {
            //Detaching parent
            if (Parent != null)
            {
                Detach(p_tryToStartTask);
                Card.Draggable.SetDepthToBoard();
            }

            //Manage all child in stack
            if (Child != null)
            {
                l_formerChild = Child;
                Child.Detach(p_tryToStartTask);
                l_formerChild.Card.Draggable.SetDepthToBoard();
            }
        }

        private Stackable l_parent;
        /// <summary>
        /// Pulls this card out and closes the gap. The cards below are reattached to the former
        /// parent with no events, provided CanStackTo allows it; otherwise they stay a separate
        /// stack.
        /// </summary>
        public void RemoveFromMiddleStack(bool p_tryToStartTask = true)
        {
            // Captured before Detach, which sets Parent to null.
            l_parent = Parent;

            //Detaching parent
            if (Parent != null)
            {
                Detach(p_tryToStartTask);
                Card.Draggable.SetDepthToBoard();
            }

            //Manage all child in stack
            if (Child != null)
            {
                l_formerChild = Child;
                // Unlinked by hand rather than through Detach, so the lower cards raise no unstack
                // events.
                Child.m_parent = null;
                l_formerChild.Card.Draggable.SetDepthToBoard();
                m_child = null;
                if (l_parent != null)
                {
                    l_formerChild.AttachToStackableNoEvent(l_parent);
                }
            }
            StackUpdated();
            Card?.CombineStackCollisions();
        }

        /// <summary>
        /// Unity does not start a coroutine on an inactive object, so the request is dropped in
        /// that case.
        /// </summary>
        public void UpdateCardLockNextFrame()
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(UpdateCardLockNextFrameCoroutine());
            }
        }

        private IEnumerator UpdateCardLockNextFrameCoroutine()
        {
            yield return null;

            // Every card in the stack, tip first, takes this card's movement lock state, not its
            // own.
            ExecuteToStack(
                (p_stackable) =>
                {
                    if (p_stackable.Card.AbilityBehaviour != null)
                    {
                        p_stackable.Card.AbilityBehaviour.OnUpdateGraphics?.Invoke();
                    }
                    p_stackable.Card.Graphics.SetLocked(m_card.PhysicalCollision.MovementLocked, p_stackable);
                }
            );
        }

        private Stackable l_head;
        /// <summary>
        /// Notifies the stack tip first through ExecuteToStack. The head's task speed is
        /// recalculated only when the head has an active task.
        /// </summary>
        private void StackUpdated()
        {
            if (Card.AbilityBehaviour != null)
            {
                Card.AbilityBehaviour.OnUpdateGraphics?.Invoke();
            }
            Card.PhysicalCollision.UpdateLockedGraphics();
            ExecuteToStack((p_stackable) =>
            {
                p_stackable.OnStackUpdated?.Invoke();
            });

            l_head = GetHeadOfStack();
            if (l_head?.CardTask != null)
            {
                CardTaskManager.Instance.UpdateTaskSpeed(l_head);
            }
        }

        /// <summary>
        /// Follows Parent links up to 101 hops; if the cap is hit, the card reached so far is
        /// returned as the head.
        /// </summary>
        public Stackable GetHeadOfStack()
        {
            Stackable head = this;
            Stackable parent = head.Parent;
            int l_count = 0;
            while (parent != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                head = parent;
                parent = parent.Parent;
            }
            return head;
        }

        private Stackable l_lastChild;
        /// <summary>
        /// Mirror of GetHeadOfStack along Child links, with the same hop cap. The result is stored
        /// in a field before returning.
        /// </summary>
        public Stackable GetTipOfStack()
        {
            l_lastChild = this;
            int l_count = 0;
            while (l_lastChild.Child != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                l_lastChild = l_lastChild.Child;
            }
            return l_lastChild;
        }

        private List<Stackable> l_tempStack;
        /// <summary>
        /// Scans head to tip and returns the first card's trainer component, or null if none has
        /// one.
        /// </summary>
        public Trainer GetTrainerInStack()
        {
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.TrainerComponent != null)
                {
                    return l_tempStack[i].Card.TrainerComponent;
                }
            }
            return null;
        }

        public Card GetTrainerCardInStack()
        {
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.TrainerComponent != null)
                {
                    return l_tempStack[i].Card;
                }
            }
            return null;
        }

        /// <summary>
        /// The returned list is shared and cleared on every call, so a caller that keeps it must
        /// copy it.
        /// </summary>
        public List<Fighter> GetFightersInStack()
        {
            l_tempFightersList.Clear();
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.Fighter != null)
                {
                    l_tempFightersList.Add(l_tempStack[i].Card.Fighter);
                }
            }
            return l_tempFightersList;
        }

        public Fighter GetFighterInStack()
        {
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.Fighter != null)
                {
                    return l_tempStack[i].Card.Fighter;
                }
            }
            return null;
        }

        /// <summary>
        /// A stack with no fighters counts as all alive. Only fighters at zero or negative health
        /// make it false.
        /// </summary>
        public bool AllFighterInStackAreAlive()
        {
            bool l_result = true;
            l_tempFighters.Clear();
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.Fighter != null && l_tempStack[i].Card.Fighter.CurrentHealth <= 0)
                {
                    l_result = false;
                }
            }
            return l_result;
        }

        public List<TeamMemberHouse> GetHousesInStack()
        {
            l_tempHousesInStack.Clear();
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.HouseComponent != null)
                {
                    l_tempHousesInStack.Add(l_tempStack[i].Card.HouseComponent);
                }
            }
            return l_tempHousesInStack;
        }

        public TeamMemberHouse GetHouseInStack()
        {
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].Card.HouseComponent != null)
                {
                    return l_tempStack[i].Card.HouseComponent;
                }
            }
            return null;
        }

        private int l_count;
        /// <summary>
        /// Counts every card that has a Fighter, whatever its tag.
        /// </summary>
        public int GetSolbevioCount()
        {
            l_count = 0;
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i].m_card.Fighter != null)
                {
                    l_count++;
                }
            }
            return l_count;
        }

        /// <summary>
        /// The head, index 0, is left untouched. Card i moves i steps of 0.001 down in z from its
        /// current depth, so repeated calls keep shifting the cards.
        /// </summary>
        public void ReorderStackZ()
        {
            l_count = 0;
            l_tempStack = GetAllInStack();
            for (int i = l_tempStack.Count - 1; i > 0; i--)
            {
                l_tempStack[i].SetZ(i);
            }
        }

        /// <summary>
        /// Returns the first card from the head, other than this one, that has a Fighter.
        /// </summary>
        public Stackable GetOtherSolbevioInStack()
        {
            l_tempStack = GetAllInStack();
            for (int i = 0; i < l_tempStack.Count; i++)
            {
                if (l_tempStack[i] != this && l_tempStack[i].m_card.Fighter != null)
                {
                    return l_tempStack[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Matches each card's config against the serialized upgrader list and returns the first
        /// hit from the head.
        /// </summary>
        public Card GetBackpackUpgraderInStack()
        {
            l_tempStack2 = GetAllInStack();
            for (int i = 0; i < l_tempStack2.Count; i++)
            {
                if (m_backpackUpgraders.Contains(l_tempStack2[i].Card.CardBehavior.Config))
                {
                    return l_tempStack2[i].Card;
                }
            }
            return null;
        }

        /// <summary>
        /// Always returns a new list, ordered head to tip and holding at least this card. The hop
        /// cap limits it to 101 entries.
        /// </summary>
        public List<Stackable> GetAllInStack()
        {
            List<Stackable> l_stack = new List<Stackable>();
            Stackable l_parent = GetHeadOfStack();
            int l_count = 0;
            while (l_parent != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                l_stack.Add(l_parent);
                l_parent = l_parent.Child;
            }
            return l_stack;
        }

        private static Stackable l_tempTestStackable;
        /// <summary>
        /// Only the cards below p_stackable are searched, so a card is not in its own stack of
        /// itself, and cards above p_stackable are never found.
        /// </summary>
        public bool IsInStackOf(Stackable p_stackable)
        {
            l_tempTestStackable = null;
            l_tempTestStackable = p_stackable.Child;
            int l_count = 0;
            while (l_tempTestStackable != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }

                if (this == l_tempTestStackable)
                {
                    return true;
                }
                l_tempTestStackable = l_tempTestStackable.Child;
            }
            return false;
        }

        /// <summary>
        /// True only when every card has the same config as this card. With p_onlyOneSolbevio, a
        /// second Solbevio makes it false.
        /// </summary>
        public bool IsHomogenousStack(bool p_onlyOneSolbevio = false)
        {
            l_tempTestStackable = null;
            l_tempTestStackable = GetHeadOfStack();
            int l_count = 0;
            bool l_foundSolbevio = false;
            while (l_tempTestStackable != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                // Every card, the head included, is compared with this card's config. A card with
                // no config makes the stack non-homogeneous.
                if (l_tempTestStackable?.CardBehavior?.Config == null || CardBehavior.Config != l_tempTestStackable.CardBehavior.Config)
                {
                    return false;
                }

                if (l_tempTestStackable.CardBehavior.Tag.HasFlag(CardTag.Solbevio))
                {
                    if (l_foundSolbevio && p_onlyOneSolbevio)
                    {
                        return false;
                    }
                    l_foundSolbevio = true;
                }
                l_tempTestStackable = l_tempTestStackable.Child;
            }
            return true;
        }

        public bool IsAnyCardMarkedToDestroy()
        {
            l_tempTestStackable = null;
            l_tempTestStackable = GetHeadOfStack();
            int l_count = 0;
            while (l_tempTestStackable != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                // A card whose config is missing or differs from this card's config also returns
                // true, as does any card flagged IsMarkedToDestroy.
                if (l_tempTestStackable?.CardBehavior?.Config == null || CardBehavior.Config != l_tempTestStackable.CardBehavior.Config)
                {
                    return true;
                }
                if(l_tempTestStackable.Card.IsMarkedToDestroy)
                {
                    return true;
                }
                l_tempTestStackable = l_tempTestStackable.Child;
            }
            return false;
        }

        /// <summary>
        /// Starts at this card and walks toward the tip; cards above this one are not visited. The
        /// next card is read before the action runs, so the action may unlink the visited card.
        /// </summary>
        public void ExecuteToStackTopToBottom(Action<Stackable> p_action, bool p_selfAct = true)
        {
            if (p_selfAct)
            {
                p_action.Invoke(this);
            }

            Stackable l_current = Child;
            int l_count = 0;
            while (l_current != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                Stackable l_next = l_current;
                l_current = l_current.Child;
                p_action.Invoke(l_next);
            }
        }

        /// <summary>
        /// Visits the whole stack from tip to head. The parent is read before invoking, so the
        /// action may detach the current card without breaking the walk.
        /// </summary>
        public void ExecuteToStack(Action<Stackable> p_action)
        {
            Stackable l_current = GetTipOfStack();
            int l_count = 0;
            while (l_current != null)
            {
                if (l_count++ > 100)
                {
                    break;
                }
                Stackable l_next = l_current;
                l_current = l_current.Parent;
                p_action.Invoke(l_next);
            }
        }

        private Stackable l_tempNextStackable;
        private Stackable l_tempStackable;
        private List<Stackable> l_stackables;
        private int l_limit;
        /// <summary>
        /// Acts on the last p_nCards cards, tip first. Example: with five cards and p_nCards 2, the
        /// tip and its parent are visited; a count above the stack size visits all.
        /// </summary>
        public void ExecuteToTipOfStack(Action<Stackable> p_action, int p_nCards)
        {
            l_stackables = GetAllInStack();
            l_limit = l_stackables.Count < p_nCards ? l_stackables.Count : p_nCards;

            l_tempNextStackable = GetTipOfStack();
            for (int i = 0; l_tempNextStackable != null && i < l_limit; i++)
            {
                l_tempStackable = l_tempNextStackable;
                l_tempNextStackable = l_tempNextStackable.Parent;
                p_action.Invoke(l_tempStackable);
            }
        }

        /// <summary>
        /// Acts on the last p_nCards cards in head-to-tip order. With five cards and p_nCards 2,
        /// the start index is 5 minus 2, or 3, so cards 3 and 4 run; when p_nCards is at least the
        /// stack size, the start is index 0.
        /// </summary>
        public void ExecuteToTipOfStackTopToBottom(Action<Stackable> p_action, int p_nCards)
        {
            if (p_nCards == 0)
            {
                return;
            }

            l_stackables = GetAllInStack();
            int l_index = l_stackables.Count > p_nCards ? l_stackables.Count : p_nCards;
            l_stackables[l_index - p_nCards].ExecuteToStackTopToBottom(p_action);
        }

        private List<CardDataConfig> l_cardsDataCopy = new List<CardDataConfig>();
        private int l_remainingCards;
        private CardDataConfig l_cardDataConfig;
        /// <summary>
        /// Walks tip to head, and each entry of p_cardsData claims at most one card. Example: list
        /// [A, A, B] against head-to-tip [A, B, A, A] acts on the tip A, the next A and then B,
        /// after which nothing remains and the head A is skipped.
        /// </summary>
        public void ExecuteToTipOfStackForCardData(Action<Stackable> p_action, List<CardDataConfig> p_cardsData)
        {
            // The entries are copied so that removing matched entries leaves the caller's list
            // unchanged.
            l_cardsDataCopy.Clear();
            for (int i = 0; i < p_cardsData.Count; i++)
            {
                l_cardsDataCopy.Add(p_cardsData[i]);
            }

            l_stackables = GetAllInStack();
            l_remainingCards = p_cardsData.Count;
            for (int i = l_stackables.Count - 1; i >= 0; i--)
            {
                l_cardDataConfig = null;
                for (int j = 0; j < l_cardsDataCopy.Count; j++)
                {
                    if (l_cardsDataCopy[j] == l_stackables[i].CardBehavior.Config)
                    {
                        l_cardDataConfig = l_cardsDataCopy[j];
                        break;
                    }
                }

                if (l_cardDataConfig != null)
                {
                    p_action.Invoke(l_stackables[i]);
                    l_remainingCards--;
                    l_cardsDataCopy.Remove(l_cardDataConfig);
                    if (l_remainingCards == 0)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts this card and those below it, not the cards above, so it equals the full stack
        /// size only when called on the head.
        /// </summary>
        public int StackCount()
        {
            int l_count = 1;
            Stackable l_current = Child;
            int l_currentCount = 0;
            while (l_current != null)
            {
                if (l_currentCount++ > 100)
                {
                    break;
                }
                l_current = l_current.Child;
                l_count++;
            }
            return l_count;
        }

        /// <summary>
        /// This card always counts. Cards below it count only while active in the hierarchy.
        /// </summary>
        public int ActiveStackCount()
        {
            int l_count = 1;
            Stackable l_current = Child;
            int l_currentCount = 0;
            while (l_current != null)
            {
                if (l_currentCount++ > 100)
                {
                    break;
                }
                if (l_current.gameObject.activeInHierarchy)
                {
                    l_count++;
                }
                l_current = l_current.Child;
            }
            return l_count;
        }

        public void SetTask(CardTask p_cardTask)
        {
            m_cardTask = p_cardTask;
        }

        public void SetCaptureTask(CaptureTask p_captureTask)
        {
            m_captureTask = p_captureTask;
        }

        private List<Card> l_cards = new List<Card>();
        /// <summary>
        /// Collects the cards head to tip and lets CardTaskManager decide whether they hold every
        /// ingredient of the recipe.
        /// </summary>
        public bool CanExecuteTask(RecipeConfig p_recipeConfig)
        {
            l_cards.Clear();
            var l_allInStack = GetAllInStack();
            for (int i = 0; i < l_allInStack.Count; i++)
            {
                l_cards.Add(l_allInStack[i].Card);
            }

            return CardTaskManager.Instance.HasAllIngredientsForRecipe(l_cards, p_recipeConfig);
        }

        public void Activate()
        {
            m_collider.enabled = true;
        }

        public void Deactivate()
        {
            m_collider.enabled = false;
        }

        /// <summary>
        /// Unlinks both neighbours with no events, no StackUpdated and no move. The former child
        /// keeps its own children, and the former parent keeps the cards above it.
        /// </summary>
        private void DereferenceHierarchy()
        {
            if (Parent)
            {
                Parent.Child = null;
                Parent = null;
            }
            if (Child)
            {
                Child.Parent = null;
                Child = null;
            }
        }

        private static CardJumpAnimation l_cardJump;
        private static Vector3 l_jumpStartPosition;
        private static Card l_card;

        /// <summary>
        /// Static fields hold the card and animation between calls. The card is unlinked, then
        /// jumps from the slot's position to its current position while keeping its own z. When it
        /// lands it is reactivated, plays its appear animation, and then continues its fighter's XP
        /// queue.
        /// </summary>
        public static void DetachStackTipFromBackpack(ICardSlot p_slot, ICard p_card)
        {
            l_card = p_card as Card;
            l_card.Stackable.DereferenceHierarchy();
            l_cardJump = new CardJumpAnimation();
            l_cardJump.SetAutoStackRange(p_slot.RemoveSingleCardStackRange);
            l_jumpStartPosition = p_slot.Position;
            l_jumpStartPosition.z = l_card.transform.position.z;
            l_cardJump.Animate(l_card, l_jumpStartPosition, l_card.transform.position, (p_tipOfStackCard) =>
                        {
                            p_tipOfStackCard.gameObject.SetActive(true);
                            p_tipOfStackCard.PlayAppearAnimation(false, () =>
                            {
                                ProceedWithXpGains(p_card);
                            });
                        },
                p_stackOnDestination: true
            );
        }

        /// <summary>
        /// Does nothing unless the ICard is a Card with a Fighter.
        /// </summary>
        public static void ProceedWithXpGains(ICard p_card)
        {
            l_card = p_card as Card;
            if (l_card != null && l_card.Fighter != null)
            {
                l_card.Fighter.ProceedWithXpGainsQueue();
            }
        }

        public void SetCanStack(bool p_canStack)
        {
            m_canStack = p_canStack;
        }

        public void SetCanBeStacked(bool p_canBeStacked)
        {
            m_canBeStacked = p_canBeStacked;
        }

        private void OnDestroy()
        {
            DereferenceHierarchy();
            m_moveTween?.Stop();
        }

        /// <summary>
        /// Clears follow mode and restores m_canBeStacked, but leaves m_canStack as it was.
        /// Force-stops any cached task before the card leaves its stack.
        /// </summary>
        public void ResetInstance()
        {
            m_followParent = false;
            m_canBeStacked = true;
            if (m_cardTask != null)
            {
                m_cardTask.ForceStop();
            }
            RemoveFromStack();
        }

        private List<Stackable> l_allInStack = new List<Stackable>();
        /// <summary>
        /// Uses an exact tag comparison, so a card whose tag combines Money with another flag makes
        /// the result false.
        /// </summary>
        public bool StackHasOnlyMoney()
        {
            l_allInStack = GetAllInStack();
            for (int i = 0; i < l_allInStack.Count; i++)
            {
                if (!l_allInStack[i].Card.CardBehavior.Tag.Equals(CardTag.Money))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
