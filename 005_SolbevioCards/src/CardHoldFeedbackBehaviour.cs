/*
 * Shows a press-and-hold progress ring on a hovered card for the sell and backpack shortcuts, and
 * asks DraggableManager to carry out the action once the fill completes. Key presses from
 * InputManager start a hold only when the card is hovered, nothing is held, and at least one card
 * in its stack qualifies. The card then pushes a visual-only hold to each eligible stack sibling.
 * One coroutine handle is shared by the fill and empty animations, so only one of them runs at a
 * time. m_isHolding and m_currentHoldType tie a release to the hold that started it. A key
 * release, a grab, or losing the draggable during the fill empties the ring and releases the
 * siblings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using Solbevio.InputSystem;
using Solbevio.Utilities;
using Solbevio.UI;

namespace Solbevio.Cards
{
    public class CardHoldFeedbackBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Picks the icon, the color, the eligibility test and which DraggableManager verify call
        /// runs when the fill completes.
        /// </summary>
        public enum HoldActionType
        {
            Sell,
            Backpack
        }

        [Header("References")]
        [SerializeField] private Draggable m_draggable;
        [SerializeField] private SpriteRenderer m_fillRenderer;
        [SerializeField] private SpriteRenderer m_iconRenderer;
        [SerializeField] private ObjectAnimationBehaviour m_showHideAnimation;
        [SerializeField] private ObjectAnimationBehaviour m_holdCompleteAnimation;
        [SerializeField] private SpriteRenderer m_colorFeedbackRenderer;

        [Header("Assets")]
        [SerializeField] private Sprite m_sellSprite;
        [SerializeField] private Sprite m_backpackSprite;

        [Header("Colors")]
        [SerializeField] private Color m_sellColor = Color.white;
        [SerializeField] private Color m_backpackColor = Color.white;

        [Header("Design")]
        [SerializeField] private float m_fillDuration = 0.5f;
        [SerializeField] private float m_emptyDuration = 0.2f;
        [SerializeField] private float m_colorFadeDuration = 0.15f;
        /// <summary>
        /// Alpha given to the tint overlay. For example, 0.5 shows the sell or backpack color at
        /// half opacity.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float m_colorFeedbackAlpha = 0.5f;

        /// <summary>
        /// Last progress written to the shader, from 0 to 1. EmptyCoroutine starts from it;
        /// FillCoroutine also reads it, but ApplyVisualHold has already reset it to 0.
        /// </summary>
        private float m_currentFill = 0f;
        /// <summary>
        /// Set only by StartHold on the card that owns the hold. Siblings driven through
        /// StartVisualHold never set it, so their input and grab handlers ignore the hold.
        /// </summary>
        private bool m_isHolding = false;
        private HoldActionType m_currentHoldType;
        private Coroutine m_fillCoroutine;
        private Coroutine m_colorCoroutine;

        /// <summary>
        /// Siblings that this card started a visual hold on, kept so ReleaseHold can end them. The
        /// list is rebuilt on every StartHold.
        /// </summary>
        private readonly List<CardHoldFeedbackBehaviour> m_activeVisualSiblings = new List<CardHoldFeedbackBehaviour>();

        private void OnEnable()
        {
            m_showHideAnimation.SetInitialTransforms();

            // The overlay stays hidden until StartColorFeedback activates it.
            m_colorFeedbackRenderer.gameObject.SetActive(false);

            // These are static events, so every enabled card hears every shortcut; the hover check
            // in each handler decides which card reacts.
            InputManager.ON_SELL_SHORTCUT_STARTED.AddListener(HandleOnSellPress);
            InputManager.ON_SELL_SHORTCUT_RELEASE.AddListener(HandleOnSellRelease);

            InputManager.ON_PUT_IN_BACKPACK_SHORTCUT_STARTED.AddListener(HandleOnBackpackPress);
            InputManager.ON_PUT_IN_BACKPACK_SHORTCUT_RELEASE.AddListener(HandleOnBackpackRelease);

            // Grabbing the card cancels a hold that is in progress.
            m_draggable.onGrab.AddListener(HandleOnGrab);
        }

        private void OnDisable()
        {
            InputManager.ON_SELL_SHORTCUT_STARTED.RemoveListener(HandleOnSellPress);
            InputManager.ON_SELL_SHORTCUT_RELEASE.RemoveListener(HandleOnSellRelease);

            InputManager.ON_PUT_IN_BACKPACK_SHORTCUT_STARTED.RemoveListener(HandleOnBackpackPress);
            InputManager.ON_PUT_IN_BACKPACK_SHORTCUT_RELEASE.RemoveListener(HandleOnBackpackRelease);

            m_draggable.onGrab.RemoveListener(HandleOnGrab);

            // Stops the fill so a disabled card cannot reach the completion step that calls
            // DraggableManager.
            StopFill();
        }

        // ------------------------

        private void HandleOnSellPress()
        {
            // Sell is refused while IsExploring.EXPLORING is set. Backpack, by contrast, requires
            // the explore UI to be active.
            if (IsExploring.EXPLORING)
                return;

            if (!IsHovered())
                return;

            // One sellable card anywhere in the stack is enough to start the hold.
            if (!HasAnySellableInStack()) return;

            StartHold(HoldActionType.Sell);
        }

        /// <summary>
        /// Scans the stack and returns at the first Sellable config; an empty stack gives false.
        /// </summary>
        private bool HasAnySellableInStack()
        {
            List<Stackable> stack = m_draggable.Card.Stackable.GetAllInStack();

            for (int i = 0; i < stack.Count; i++)
            {
                if (stack[i].CardBehavior.Config.Sellable) return true;
            }

            return false;
        }

        private void HandleOnSellRelease()
        {
            // A release of the other shortcut is ignored. For example, letting go of the backpack
            // key while a sell hold fills leaves the sell hold running.
            if (!m_isHolding || m_currentHoldType != HoldActionType.Sell)
                return;

            ReleaseHold();
        }

        // -------------------------

        private void HandleOnBackpackPress()
        {
            // Cards in a fight cannot start a backpack hold.
            if (m_draggable.Card.IsFighting)
                return;

            if (!IsHovered())
                return;

            // This null check also protects HasAnyBackpackEligibleInStack and StartHold, which use
            // UIManager.Instance without checking it.
            if (UIManager.Instance == null || !UIManager.Instance.ExploreUI.IsActive)
                return;

            if (!HasAnyBackpackEligibleInStack()) return;

            StartHold(HoldActionType.Backpack);
        }

        private bool HasAnyBackpackEligibleInStack()
        {
            List<Stackable> stack = m_draggable.Card.Stackable.GetAllInStack();
            for (int i = 0; i < stack.Count; i++)
            {
                // A card counts as eligible when UIManager finds a free backpack slot for it.
                if (UIManager.Instance.GetFirstAvailableBackpackSlot(stack[i].CardBehavior) != null) return true;
            }
            return false;
        }

        private void HandleOnBackpackRelease()
        {
            if (!m_isHolding || m_currentHoldType != HoldActionType.Backpack)
                return;

            ReleaseHold();
        }

        // ------------------------

        private void HandleOnGrab()
        {
            if (!m_isHolding)
                return;

            ReleaseHold();
        }

        // ------------------------

        private bool IsHovered()
        {
            // True only when this draggable is under the pointer and no draggable is held, so a
            // hold cannot start during a drag.
            return DraggableManager.Instance != null
                   && DraggableManager.Instance.IsHoveringDraggable(m_draggable)
                   && !DraggableManager.Instance.IsHoldingAnyDraggable();
        }

        /// <summary>
        /// The flags are set before the visuals start so the release handlers recognise the hold.
        /// Siblings get p_childStack true, so their fills skip the drag check and never trigger the
        /// action.
        /// </summary>
        private void StartHold(HoldActionType p_type)
        {
            m_isHolding = true;
            m_currentHoldType = p_type;

            ApplyVisualHold(p_type);

            // Cascada visual a todos los siblings del stack
            m_activeVisualSiblings.Clear();
            List<Stackable> stack = m_draggable.Card.Stackable.GetAllInStack();
            for (int i = 0; i < stack.Count; i++)
            {
                CardHoldFeedbackBehaviour sibling = stack[i].Card.HoldFeedback;
                // Skips cards without this component and skips this card itself.
                if (sibling == null || sibling == this)
                    continue;

                // Applies the same test as the press handlers, per sibling. In a stack where only
                // one sibling is sellable, only that sibling shows the ring.
                bool isEligible = p_type == HoldActionType.Sell
                    ? stack[i].CardBehavior.Config.Sellable
                    : UIManager.Instance.GetFirstAvailableBackpackSlot(stack[i].CardBehavior) != null;

                if (!isEligible) continue;

                m_activeVisualSiblings.Add(sibling);
                sibling.StartVisualHold(p_type, p_childStack: true);
            }
        }

        /// <summary>
        /// Empties the ring from wherever it stopped. For example, releasing at 0.6 fill with
        /// m_emptyDuration 0.2 empties in 0.12 s.
        /// </summary>
        private void ReleaseHold()
        {
            m_isHolding = false;
            StopFill();
            m_fillCoroutine = StartCoroutine(EmptyCoroutine());

            for (int i = 0; i < m_activeVisualSiblings.Count; i++)
            {
                // The null test uses Unity's null, so siblings destroyed during the hold are
                // skipped.
                if (m_activeVisualSiblings[i] != null)
                    m_activeVisualSiblings[i].ReleaseVisualHold();
            }
            m_activeVisualSiblings.Clear();
        }

        // ------------------------

        /// <summary>
        /// Visual-only activation. Called by a parent card on its eligible stack siblings.
        /// Skips logic coroutine and input verification.
        /// </summary>
        public void StartVisualHold(HoldActionType p_type, bool p_childStack = false)
        {
            // Does not set m_isHolding, so this card's own release and grab handlers ignore the
            // hold; only the parent's ReleaseHold ends it.
            ApplyVisualHold(p_type, p_childStack);
        }

        public void ReleaseVisualHold()
        {
            // Does the same as ReleaseHold's visual part, but leaves flags and siblings untouched.
            StopFill();
            m_fillCoroutine = StartCoroutine(EmptyCoroutine());
        }

        private void ApplyVisualHold(HoldActionType p_type, bool p_childStack = false)
        {
            m_iconRenderer.sprite = p_type == HoldActionType.Sell ? m_sellSprite : m_backpackSprite;
            m_iconRenderer.color = p_type == HoldActionType.Sell ? m_sellColor : m_backpackColor;

            // Stops any running show/hide animation first, so an EXIT still in progress does not
            // compete with this ENTRY.
            m_showHideAnimation.StopAllCoroutines();
            m_showHideAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            Color feedbackColor = p_type == HoldActionType.Sell ? m_sellColor : m_backpackColor;
            feedbackColor.a = m_colorFeedbackAlpha;
            StartColorFeedback(feedbackColor);

            // The fill always restarts from 0. A new hold during an empty animation therefore
            // takes the full m_fillDuration.
            StopFill();
            SetFill(0f);
            m_fillCoroutine = StartCoroutine(FillCoroutine(p_type, p_childStack));
        }

        private void StopFill()
        {
            if (m_fillCoroutine != null)
            {
                StopCoroutine(m_fillCoroutine);
                m_fillCoroutine = null;
            }
        }

        // ------------------------

        private void SetFill(float p_value)
        {
            m_currentFill = p_value;
            // The ring's shader reads its progress from the "_Progress" float.
            m_fillRenderer.material.SetFloat("_Progress", m_currentFill);
        }

        private IEnumerator FillCoroutine(HoldActionType p_type, bool p_childStack = false)
        {
            float startFill = m_currentFill;
            // Duration scales with the fill that remains; because the start is always 0 here, it
            // equals m_fillDuration. A duration of 0 skips the loop and completes at once.
            float duration = (1f - startFill) * m_fillDuration;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;

                // On the last frame elapsed / duration can pass 1, but Mathf.Lerp clamps t, so the
                // fill never overshoots.
                SetFill(Mathf.Lerp(startFill, 1f, elapsed / duration));

                yield return null;
                // Only the parent checks that the same draggable is still the active one; siblings
                // just fill.
                if(!p_childStack)
                {
                    if(!DraggableManager.Instance.CheckWithIsTheSameDraggable(m_draggable))
                    {
                        // ReleaseHold starts the empty coroutine, and this one exits at once so the
                        // lines below never run after a cancel.
                        ReleaseHold();
                        yield break;
                    }
                }
            }

            // onHoldComplete
            if (!p_childStack)
            {
                // Only the explicit parent executes the logic
                if (p_type == HoldActionType.Sell)
                {
                    DraggableManager.Instance.VerifySellShortcut();
                }
                else if (p_type == HoldActionType.Backpack)
                {
                    DraggableManager.Instance.VerifyPutInBackpackShortcut();
                }
            }

            // Clearing m_isHolding here means the key release that follows does not start the
            // empty animation.
            SetFill(1f);
            m_fillCoroutine = null;
            m_isHolding = false;
            StopColorFeedback();
            m_holdCompleteAnimation?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
        }

        private IEnumerator EmptyCoroutine()
        {
            float startFill = m_currentFill;
            // Empty time is proportional to the current fill: 0.6 × 0.2 gives 0.12 s, and a fill
            // of 0 skips the loop.
            float duration = startFill * m_emptyDuration;
            float elapsed = 0f;

            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                SetFill(Mathf.Lerp(startFill, 0f, elapsed / duration));
                yield return null;
            }

            SetFill(0f);
            m_fillCoroutine = null;
            StopColorFeedback();
            // The exit animation runs only after the ring reaches 0.
            m_showHideAnimation.StopAllCoroutines();
            m_showHideAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT);
        }

        private void StartColorFeedback(Color p_targetColor)
        {
            // The overlay is optional; when it is null, both start and stop do nothing.
            if (m_colorFeedbackRenderer == null)
                return;

            if (m_colorCoroutine != null)
                StopCoroutine(m_colorCoroutine);
            
            m_colorFeedbackRenderer.gameObject.SetActive(true);
            // Fades from the overlay's current color, so interrupting a fade-out continues from
            // where it was.
            m_colorCoroutine = StartCoroutine(FadeColorCoroutine(m_colorFeedbackRenderer.color, p_targetColor));
        }

        private void StopColorFeedback()
        {
            if (m_colorFeedbackRenderer == null)
                return;

            if (m_colorCoroutine != null)
                StopCoroutine(m_colorCoroutine);

            // Keeps the RGB values and fades only alpha to 0; the overlay is then deactivated when
            // the fade ends.
            Color alpha = m_colorFeedbackRenderer.color;
            alpha.a = 0f;

            m_colorCoroutine = StartCoroutine(FadeColorCoroutine(m_colorFeedbackRenderer.color, alpha, true));
        }

        private IEnumerator FadeColorCoroutine(Color p_from, Color p_to, bool p_disableOnEnd = false)
        {
            float elapsed = 0f;

            // When m_colorFadeDuration is 0 the loop is skipped and the target color is applied at
            // once.
            while (elapsed < m_colorFadeDuration)
            {
                elapsed += Time.deltaTime;
                m_colorFeedbackRenderer.color = Color.Lerp(p_from, p_to, elapsed / m_colorFadeDuration);
                yield return null;
            }

            m_colorFeedbackRenderer.color = p_to;
            m_colorCoroutine = null;

            if (p_disableOnEnd)
                m_colorFeedbackRenderer.gameObject.SetActive(false);
        }

        /// <summary>
        /// Inspector buttons call StartHold and ReleaseHold directly, skipping the hover and
        /// eligibility checks.
        /// </summary>
        [Button] private void DebugShowSell() => StartHold(HoldActionType.Sell);
        [Button] private void DebugShowBackpack() => StartHold(HoldActionType.Backpack);
        [Button] private void DebugRelease() => ReleaseHold();
    }
}
