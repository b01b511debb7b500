/*
 * Moves a card in a jump tween to a destination and, on the way, tries to pre-attach it to a
 * nearby stack of the same config or to a storage card that will take it. Animate is the core. It
 * lifts the card visually and calls PreStackToSimilar, which may pick a stack and retarget the
 * jump to the stack's aligned position. It then either finishes at once, when the card is already
 * near its parent, or runs AnimateJumpTween. Two placement helpers choose the destination first:
 * one picks a random point in a ring, the other aims into the widest angular gap between nearby
 * cards. Those helpers set m_canStackToStorage for PreStackToSimilar to read, and m_animating is
 * true from the start of Animate until its callback chain ends.
 */
using System;
using System.Collections.Generic;
using LZTween;
using Solbevio.Interfaces;
using UnityEngine;

namespace Solbevio.Cards
{
    public class CardJumpAnimation
    {
        #region Properties

        #region Fields

        private bool m_animating;
        /// <summary>
        /// Only colliders on the CardDrag layer count as possible stacks; m_autoStackRange is the
        /// search radius, 2 with the parameterless constructor.
        /// </summary>
        private readonly LayerMask m_stackableLayer = LayerMask.GetMask("CardDrag");
        /// <summary>
        /// If a pre-stacked card is already closer than this to its parent, Animate skips the tween
        /// and settles the card immediately.
        /// </summary>
        private const float m_minDistanceToAnimate = 0.2f;
        private bool m_canStackToStorage = true;

        private float m_autoStackRange;

        #endregion

        #region Getters

        public bool GetAnimating => m_animating;

        #endregion

        #endregion

        #region Constructor

        public CardJumpAnimation()
        {
            m_autoStackRange = 2f;
        }
        public CardJumpAnimation(float p_autoStackRange)
        {
            m_autoStackRange = p_autoStackRange;
        }

        #endregion

        #region Methods

        #region Animation

        /// <summary>
        /// Searches around the destination when p_stackOnDestination is set, otherwise around the
        /// start point. Callbacks are appended in order, so the caller's callback runs first, then
        /// the storage notification, then m_animating is cleared. In the immediate path that last
        /// step is done directly instead.
        /// </summary>
        public void Animate(Card p_card, Vector3 p_from, Vector3 p_to, Action<Card> p_callback = null, bool p_stackOnDestination = false)
        {
            m_animating = true;

            // Collision stays off during the jump. It is turned back on only if the card ends
            // without a parent; otherwise UpdateStack is called with the head of the stack.
            p_card.PhysicalCollision.Active = false;
            p_card.Graphics.SortingToTop();

            p_card.TransformAnimator.AnimateTilt();
            p_card.TransformAnimator.AnimateFlip();

            bool l_goingToStorage;
            Stackable l_storageStackable;
            bool l_possibleStack = PreStackToSimilar(p_card, p_stackOnDestination ? p_to : p_from, out l_goingToStorage, out l_storageStackable);

            // A successful pre-attach overrides the requested destination with the card's slot
            // position in the stack.
            if(l_possibleStack)
                p_to = p_card.Stackable.AlignedPosition;

            if (l_goingToStorage)
                p_callback += _ => l_storageStackable.onReceiveStackable?.Invoke(p_card.Stackable);

            if(l_possibleStack
                && p_card.Stackable.Parent != null 
                && Vector3.Distance(p_card.transform.position, p_card.Stackable.Parent.transform.position) < m_minDistanceToAnimate)
            {
                if (p_card != null && p_card.Graphics != null)
                {
                    p_card.Graphics.SortingToDefault();
                    
                    if(p_card.Stackable.Parent != null)
                        p_card.UpdateStack(p_card.Stackable.GetHeadOfStack());
                    else
                        p_card.PhysicalCollision.Active = true;

                    p_callback?.Invoke(p_card);
                }

                m_animating = false;
                return;
            }

            p_callback += _ => m_animating = false;

            AnimateJumpTween(p_card, p_from, p_to, p_callback);
        }

        /// <summary>
        /// Runs only the move: it does no stack search and does not set or clear m_animating
        /// itself. When the tween completes, a card left without a parent has its movement reset
        /// and its collision restored, while a parented card is updated against the head of its
        /// stack. The callback runs last.
        /// </summary>
        public void AnimateJumpTween(Card p_card, Vector3 p_from, Vector3 p_to, Action<Card> p_callback)
        {
            Tween<Vector3> l_tween = p_card.TransformAnimator.AnimateMoveDynamic(p_from, p_to);
            l_tween.onComplete += () =>
            {
                if(p_card.Stackable.Parent == null)
                    p_card.TransformAnimator.ResetMovement();

                if (p_card != null && p_card.Graphics != null)
                {
                    p_card.Graphics.SortingToDefault();

                    if (p_card.Stackable.Parent != null)
                        p_card.UpdateStack(p_card.Stackable.GetHeadOfStack());
                    else
                        p_card.PhysicalCollision.Active = true;

                    p_callback?.Invoke(p_card);
                }
            };
        }

        #endregion
        #region Position

        public void AnimateToRandomPositionAround(Card p_card, float p_minOffset, float p_maxOffset, Action<Card> p_callback = null, bool p_canStackToStorage = true)
        {
            m_canStackToStorage = p_canStackToStorage;
            
            var l_emptyPosition = RandomPositionAround(p_card.transform.position, p_minOffset, p_maxOffset);

            Animate(p_card, p_card.transform.position, l_emptyPosition, p_callback);
        }

        /// <summary>
        /// Static, so every instance shares them. Angles gathered within 0.3 seconds of the last
        /// reset stay in the list, and each chosen spawn angle is added to it, so several cards
        /// placed in quick succession fan out into different gaps.
        /// </summary>
        private static float l_lastTime = +0f;
        private static List<float> l_angles = new();
        /// <summary>
        /// Looks for cards within p_maxOffset and sends this card p_maxOffset away along the middle
        /// of the widest empty arc between them. When nothing is near, it falls back to a random
        /// ring position.
        /// </summary>
        public void AnimateToEmptySpotIfAny(Card p_card, float p_minOffset, float p_maxOffset, Action<Card> p_callback = null, bool p_canStackToStorage = true)
        {
            m_canStackToStorage = p_canStackToStorage;

            Collider2D[] l_items = Physics2D.OverlapCircleAll(p_card.transform.position, p_maxOffset, LayerMask.GetMask("CardDrag"));

            if (l_items.Length == 0)
            {
                AnimateToRandomPositionAround(p_card, p_minOffset, p_maxOffset, p_callback, p_canStackToStorage);
                return;
            }

            bool l_allItemsAreClose = false;

            Vector2 l_center = p_card.transform.position;
            if (Time.time - l_lastTime > 0.3f)
            {
                l_angles.Clear();
                l_lastTime = Time.time;
            }

            for (int i = 0; i < l_items.Length; i++)
            {
                Vector2 l_dir = l_items[i].transform.position - (Vector3)l_center;

                // Colliders within 0.5 of the centre, including the card's own, give no useful
                // direction and are left out of the angle list; duplicates are skipped by exact
                // value.
                if (l_dir.magnitude > 0.5)
                {
                    float l_angle = Mathf.Atan2(l_dir.y, l_dir.x);
                    if (!l_angles.Contains(l_angle))
                    {
                        l_angles.Add(l_angle);
                    }
                }

                // l_allItemsAreClose becomes true once any collider is more than 0.5 away. If none
                // is, there are no angles to work with and the random fallback is used.
                if (l_dir.magnitude > 0.5f)
                    l_allItemsAreClose = true;
            }

            // Find the biggest gap between angles
            if (!l_allItemsAreClose)
            {
                AnimateToRandomPositionAround(p_card, p_minOffset, p_maxOffset, p_callback, p_canStackToStorage);
                return;
            }

            l_angles.Sort();

            float l_bestGap = 0f;
            float l_bestAngle = 0f;

            // Angles from Atan2 are sorted within -π to π, and the last angle wraps to the first
            // plus 2π. With one neighbour at angle a, the single gap is 2π and the card goes to a
            // + π, directly opposite. With neighbours at -π/2 and π/2, both gaps are π, and the
            // first one, centred on 0, wins because the comparison is strict.
            for (int i = 0; i < l_angles.Count; i++)
            {
                float l_a = l_angles[i];
                float l_b = l_angles[(i + 1) % l_angles.Count];

                if (i == l_angles.Count - 1)
                    l_b += Mathf.PI * 2f;

                float l_gap = l_b - l_a;

                if (l_gap > l_bestGap)
                {
                    l_bestGap = l_gap;
                    l_bestAngle = l_a + l_gap * 0.5f;
                }
            }

            // A jitter of up to 0.1 radians either way, plus recording the result, keeps the next
            // quick call from choosing the exact same direction.
            l_bestAngle += UnityEngine.Random.Range(-0.1f, 0.1f);
            l_angles.Add(l_bestAngle);

            Vector2 l_dirSpawn = new Vector2(Mathf.Cos(l_bestAngle), Mathf.Sin(l_bestAngle));

            // The target is built from Vector2 values, so its z is 0.
            Animate(p_card, p_card.transform.position, l_center + l_dirSpawn * p_maxOffset, p_callback);
        }

        /// <summary>
        /// Returns true after pre-attaching the card to the tip of the first suitable stack found.
        /// Only components whose exact type is Stackable are considered, and stacks that are
        /// despawning or have a missing card, tip or tip behaviour are skipped. A storage that can
        /// auto-store the card accepts it whatever its config; otherwise the tip must share the
        /// card's config and pass CanStackTo. For a fighter card not owned by the player, the first
        /// valid non-storage stack ends the search with false.
        /// </summary>
        private bool PreStackToSimilar(Card p_card, Vector3 p_creatorPosition, out bool p_goingToStorage, out Stackable p_storageStackable)
        {
            Collider2D[] l_items = GetAllCollidersAround(p_creatorPosition);

            p_goingToStorage = false;
            p_storageStackable = null;

            if (p_card?.CardBehavior == null)
                return false;

            for (int i = 0; i < l_items.Length; i++)
            {
                IDroppable l_droppable = l_items[i].GetComponent<IDroppable>();

                if (l_droppable != null && l_droppable.GetType() == typeof(Stackable))
                {
                    Stackable l_stackable = (Stackable)l_droppable;

                    Stackable l_stackableTip = l_stackable.GetTipOfStack();

                    if(l_stackable.Card == null || l_stackableTip == null || l_stackableTip.Card == null || l_stackableTip.CardBehavior == null)
                        continue;

                    if (l_stackable.Card.Despawning || l_stackableTip.Card.Despawning)
                        continue;

                    // if the card is a storage, save the reference
                    p_goingToStorage = m_canStackToStorage && l_stackable.Card.StorageComponent != null
                        && l_stackable.Card.StorageComponent.CanAutoStoreCard(p_card);

                    if (p_goingToStorage)
                        p_storageStackable = l_stackable;
                    else if (p_card.Fighter != null && !p_card.OwnedByPlayer)
                        return false;

                    // && binds tighter than ||, so this reads: not the card's own stack, and
                    // either a storage or a matching config that can stack.
                    if (l_stackable != p_card.Stackable && (p_goingToStorage || l_stackableTip.CardBehavior.Config == p_card.CardBehavior.Config
                        && p_card.Stackable.CanStackTo(l_stackableTip)))
                    {
                        p_card.Stackable.PreAttachToStackable(l_stackableTip);
                        return true;
                    }
                }
            }

            return false;
        }

        public Collider2D[] GetAllCollidersAround(Vector3 p_creatorPosition)
        {
            return Physics2D.OverlapCircleAll(p_creatorPosition, m_autoStackRange, m_stackableLayer);
        }

        /// <summary>
        /// With a near-zero range the point lies in a square of half-width p_minOffset. Otherwise a
        /// point in a square of half-width max − min is pushed outward by p_minOffset along its own
        /// direction. For example, with min 1, max 3 and a random offset of (1.2, −0.5), whose
        /// length is 1.3, the result lies 2.3 from the creator. The creator's z is kept.
        /// </summary>
        private Vector3 RandomPositionAround(Vector3 p_creatorPosition, float p_minOffset, float p_maxOffset)
        {
            float l_range = p_maxOffset - p_minOffset;

            Vector3 l_position;

            if (l_range < 0.01f)
            {
                l_position = p_creatorPosition + new Vector3(UnityEngine.Random.Range(-p_minOffset, p_minOffset),
                    UnityEngine.Random.Range(-p_minOffset, p_minOffset));
            }
            else
            {
                l_position = p_creatorPosition + new Vector3(
                    UnityEngine.Random.Range(-l_range, l_range),
                    UnityEngine.Random.Range(-l_range, l_range),
                    0f
                );

                l_position += (l_position - p_creatorPosition).normalized * p_minOffset;
            }

            l_position.z = p_creatorPosition.z;

            return l_position;
        }

        #endregion
        #region setters
        public void SetAutoStackRange(float p_range)
        {
            m_autoStackRange = p_range;
        }

        #endregion

        #endregion
    }
}
