/*
 * Builds a carousel of store cards from StoresCatalogueConfig, one prefab per catalogue entry,
 * with entry 0 pinned to slot 1 and the rest cycling through slots 0, 2, 3, 4 and 5, where 0 and 5
 * are tilted outer neighbours. Awake instantiates, snaps every card into place, sets the arrow
 * buttons and wires pointer hover on a trigger area that slides a panel up and down. Next and
 * Previous change m_currentIndex first and then run a slide coroutine that rebuilds the old index,
 * tweens each card from its old slot to its new one and finally snaps everything through
 * ForceImmediatePositions. In loop mode indices wrap modulo the carousel count; in linear mode
 * they stop at both ends.
 */
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class StoresUI : UIWindow
    {
        /// <summary>
        /// Catalogue entry 0 is the fixed store, shown at slot 1; carousel entries start at index
        /// 1.
        /// </summary>
        private const int FIXED_STORE_INDEX = 0;
        private const int FIXED_STORE_SLOT = 1;
        private const int FIRST_CAROUSEL_INDEX = 1;

        [SerializeField] private bool m_focusAlsoTriggerStoreHover;
        public List<RectTransform> InstantiatedStoreRoots => m_instantiatedRoots;
        public bool FocusAlsoTriggerStoreHover => m_focusAlsoTriggerStoreHover;
        /// <summary>
        /// True as soon as any card exists, since the fixed store at index 0 is always active.
        /// </summary>
        public bool IsSellStoreVisible => m_instantiatedRoots.Count > 0;

        [Header("Configs")]
        [SerializeField] private bool isLoopEnabled = true;

        [Header("References")]
        [SerializeField] private StoresCatalogueConfig storesCatalogueConfig;
        [SerializeField] private Button btnNext;
        [SerializeField] private Button btnPrevious;
        [SerializeField] private GameObject storePrefab;
        [SerializeField] private RectTransform storesContainer;

        [Header("Positions")]
        [SerializeField] private RectTransform[] slotPositions = new RectTransform[6];

        [Header("Animation")]
        [SerializeField] private float slideDuration = 0.3f;
        /// <summary>
        /// Z tilt in degrees: slot 0 gets the positive angle and slot 5 the negated one.
        /// </summary>
        [SerializeField] private float hiddenRotationAngle = 15f;
        [SerializeField] private AnimationCurve movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] private AnimationCurve rotationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        [Header("Hide")]
        [SerializeField] private GameObject hoverTriggerArea;
        [SerializeField] private RectTransform objectToMoveY;
        /// <summary>
        /// objectToMoveY's local Y moves to targetYPosition when hovered and back to
        /// originalYPosition after hideDelay.
        /// </summary>
        [SerializeField] private float targetYPosition;
        [SerializeField] private float originalYPosition;

        [Header("Hover Settings")]
        [SerializeField] private float hoverInterval = 0.5f;
        [SerializeField] private float moveYDuration = 0.2f;
        [SerializeField] private float hideDelay = 2f;

        [SerializeField, NaughtyAttributes.ReadOnly] private List<PackStoreUIGraphics> m_instantiatedStores = new List<PackStoreUIGraphics>();
        [SerializeField, NaughtyAttributes.ReadOnly] private List<RectTransform> m_instantiatedRoots = new List<RectTransform>();

        public Action OnOpenStores;

        /// <summary>
        /// The catalogue index shown on the inner-left slot (relative index 1); cards at relative 1
        /// to 3 are fully visible.
        /// </summary>
        private int m_currentIndex = FIRST_CAROUSEL_INDEX;
        /// <summary>
        /// The count includes the fixed store, so the carousel holds m_allStores.Count - 1 cards.
        /// </summary>
        private List<StoreDataConfig> m_allStores => storesCatalogueConfig.allStores;
        private bool m_isAnimating = false;
        private Coroutine m_hoverCoroutine;
        private Coroutine m_hideCoroutine;
        private Coroutine m_moveCoroutine;

        public Action OnFinishInstantiateStores;

        /// <summary>
        /// Only linear slides are tracked here, so a new linear slide can stop the previous one.
        /// </summary>
        private Coroutine l_movePackAnimCoroutine;
        public bool IsAnimatingLoop => m_isAnimating;

        public Action OnTryNavigateStores;
        public Action OnTryEndNavigateStores;

        /// <summary>
        /// Order matters: positioning and button state index m_instantiatedRoots, which
        /// InstantiateStores fills. OnFinishInstantiateStores is raised inside Awake, so only
        /// handlers assigned before then receive it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InstantiateStores();
            ForceImmediatePositions();
            UpdateCarouselState();
            SetupHoverEvents();
        }

        private void SetupHoverEvents()
        {
            // Without both the trigger area and the moving panel, hover does nothing; an
            // EventTrigger is added if the area lacks one.
            if (hoverTriggerArea == null || objectToMoveY == null) return;
            
            var eventTrigger = hoverTriggerArea.GetComponent<EventTrigger>();
            if (eventTrigger == null)
                eventTrigger = hoverTriggerArea.AddComponent<EventTrigger>();

            var pointerEnter = new EventTrigger.Entry { eventID = EventTriggerType.PointerEnter };
            pointerEnter.callback.AddListener((data) => OnHoverEnter());
            eventTrigger.triggers.Add(pointerEnter);

            var pointerExit = new EventTrigger.Entry { eventID = EventTriggerType.PointerExit };
            pointerExit.callback.AddListener((data) => OnHoverExit());
            eventTrigger.triggers.Add(pointerExit);
        }

        /// <summary>
        /// Lets code outside pointer input open or close the panel, as Show does in gamepad mode.
        /// </summary>
        public void ForceSetHover(bool p_state)
        {
            if (p_state) OnHoverEnter();
            else OnHoverExit();
        }

        /// <summary>
        /// Cancels a pending hide so re-entering within hideDelay keeps the panel open, and
        /// replaces any running move so two moves never write localPosition at once.
        /// </summary>
        private void OnHoverEnter()
        {
            if (m_hideCoroutine != null)
            {
                StopCoroutine(m_hideCoroutine);
                m_hideCoroutine = null;
            }
            if (m_moveCoroutine != null) StopCoroutine(m_moveCoroutine);
            m_moveCoroutine = StartCoroutine(MoveYRoutine(targetYPosition, true));
        }

        /// <summary>
        /// Each exit restarts the hideDelay wait; an opening move already running is left to
        /// finish.
        /// </summary>
        private void OnHoverExit()
        {
            if (m_hideCoroutine != null)
                StopCoroutine(m_hideCoroutine);
            
            m_hideCoroutine = StartCoroutine(HideRoutine());
        }

        /// <summary>
        /// Set only when a move finishes, so it reflects the panel's settled position, not the
        /// pointer, and keeps its old value while moving.
        /// </summary>
        public bool CurrentlyHovered { get; private set; }

        private System.Collections.IEnumerator HideRoutine()
        {
            yield return new WaitForSeconds(hideDelay);
            // After delay, animate Y back to original
            if (m_moveCoroutine != null) StopCoroutine(m_moveCoroutine);
            m_moveCoroutine = StartCoroutine(MoveYRoutine(originalYPosition, false));
        }

        /// <summary>
        /// Starts from the current position, so a move that interrupts another continues from
        /// wherever the panel is. With moveYDuration 0.2 and 0.05 s frames, t runs 0.25, 0.5, 0.75,
        /// 1.0; a zero duration skips the loop and jumps straight to the end.
        /// </summary>
        private System.Collections.IEnumerator MoveYRoutine(float p_targetY, bool p_open)
        {
            float l_elapsedTime = 0f;
            Vector3 l_startPos = objectToMoveY.localPosition;
            Vector3 l_endPos = new Vector3(l_startPos.x, p_targetY, l_startPos.z);

            while (l_elapsedTime < moveYDuration)
            {
                l_elapsedTime += Time.deltaTime;
                float t = l_elapsedTime / moveYDuration;
                objectToMoveY.localPosition = Vector3.LerpUnclamped(l_startPos, l_endPos, movementCurve.Evaluate(t));
                yield return null;
            }
            // Snaps to the exact target after the last eased step.
            objectToMoveY.localPosition = l_endPos;
            CurrentlyHovered = p_open;
        }

        /// <summary>
        /// Runs Next at once and then every hoverInterval until StopHover; StartHoverPrevious does
        /// the same with Previous.
        /// </summary>
        public void StartHoverNext()
        {
            StartHover(Next);
        }

        public void StartHoverPrevious()
        {
            StartHover(Previous);
        }

        public void StopHover()
        {
            if (m_hoverCoroutine != null)
            {
                StopCoroutine(m_hoverCoroutine);
                m_hoverCoroutine = null;
            }
        }

        private void StartHover(System.Action p_action)
        {
            // Stopping first keeps at most one repeating routine alive.
            StopHover();
            m_hoverCoroutine = StartCoroutine(HoverRoutine(p_action));
        }

        /// <summary>
        /// Next and Previous return early while a slide runs, so a tick that lands mid-slide is
        /// dropped rather than queued.
        /// </summary>
        private System.Collections.IEnumerator HoverRoutine(System.Action p_action)
        {
            while (true)
            {
                p_action.Invoke();
                yield return new WaitForSeconds(hoverInterval);
            }
        }

        /// <summary>
        /// Cards are created in catalogue order, so index i in both lists matches allStores[i].
        /// Entries 0 and 1 are then registered as the sell and buy highlight targets, which needs
        /// at least two stores or the indexing throws.
        /// </summary>
        private void InstantiateStores()
        {
            foreach (var l_storeData in m_allStores)
            {
                GameObject l_packInstance = Instantiate(storePrefab, storesContainer);
                RectTransform l_rootRect = l_packInstance.GetComponent<RectTransform>();
                PackStoreUIGraphics l_packUI = l_packInstance.GetComponentInChildren<PackStoreUIGraphics>();

                l_packUI.Setup(l_storeData);
                m_instantiatedStores.Add(l_packUI);
                m_instantiatedRoots.Add(l_rootRect);
            }
            
            Singleton<UIManager>.Instance.SetHighlightReference(Solbevio.SO.HighlightType.STORES_SELL, m_instantiatedStores[0].FrontImageRect);
            Singleton<UIManager>.Instance.SetHighlightReference(Solbevio.SO.HighlightType.STORES_BUY, m_instantiatedStores[1].FrontImageRect);

            OnFinishInstantiateStores?.Invoke();
        }

        /// <summary>
        /// The check on m_isAnimating blocks both modes. Loop mode scrolls only when more than 3
        /// carousel cards exist, since 3 fill the inner slots. With 6 stores, index 5 wraps to 1.
        /// </summary>
        [NaughtyAttributes.Button]
        public void Next()
        {
            if (m_isAnimating) return;
            var storeCount = m_allStores.Count - 1;
            if (isLoopEnabled)
            {
                if (storeCount > 3)
                {
                    m_currentIndex++;
                    if (m_currentIndex >= m_allStores.Count)
                        m_currentIndex = FIRST_CAROUSEL_INDEX;
                    StartCoroutine(SlideItemsLoop(1));
                }
            }
            else
            {
                // Avoid overscrolling the last pack
                if (m_currentIndex < m_allStores.Count - 3)
                {
                    m_currentIndex++;
                    if (l_movePackAnimCoroutine != null)
                        StopCoroutine(l_movePackAnimCoroutine);
                    l_movePackAnimCoroutine = StartCoroutine(SlideItemsLinear(1));
                }
            }
        }

        [NaughtyAttributes.Button]
        public void Previous()
        {
            if (m_isAnimating) return;
            var storeCount = m_allStores.Count - 1;

            if (isLoopEnabled)
            {
                if (storeCount > 3)
                {
                    m_currentIndex--;
                    // With 6 stores, index 1 wraps back to 5.
                    if (m_currentIndex < FIRST_CAROUSEL_INDEX) // Because the store at position 0 is fixed, the next pack is at the end of the array.
                        m_currentIndex = m_allStores.Count - 1;
                    StartCoroutine(SlideItemsLoop(-1));
                }
            }
            else
            {
                // Avoid overscrolling the first pack
                if (m_currentIndex > FIRST_CAROUSEL_INDEX)
                {
                    m_currentIndex--;
                    if (l_movePackAnimCoroutine != null)
                        StopCoroutine(l_movePackAnimCoroutine);
                    l_movePackAnimCoroutine = StartCoroutine(SlideItemsLinear(-1));
                }
            }
        }


        /// <summary>
        /// Reads m_currentIndex, so it has to run after the index changes; the slide coroutines
        /// call it first thing. Both arrows are disabled when all carousel cards fit, and in linear
        /// mode the arrow at a reached end is disabled and hover-scroll stopped.
        /// </summary>
        private void UpdateCarouselState()
        {
            var storeCount = m_allStores.Count - 1;
            if (isLoopEnabled)
            {
                if (storeCount <= 3)
                {
                    btnPrevious.interactable = false;
                    btnNext.interactable = false;
                    StopHover();
                    return;
                }

                btnPrevious.interactable = true;
                btnNext.interactable = true;
            }
            else
            {
                if (storeCount <= 3)
                {
                    btnPrevious.interactable = false;
                    btnNext.interactable = false;
                    return;
                }
                btnPrevious.interactable = m_currentIndex > FIRST_CAROUSEL_INDEX;
                btnNext.interactable = m_currentIndex < m_allStores.Count - 3;

                // Stop hover when sum or rest at edge limits, to not cause problems
                if (!btnPrevious.interactable || !btnNext.interactable)
                    StopHover();
            }
        }
        /// <summary>
        /// Snaps every card to its final slot, rotation, visibility and edge flags, both at
        /// start-up and at the end of each slide. In loop mode cards at relative 0 to 4 are shown
        /// and the rest hidden: with 8 stores and index 1, store 7 sits outside left and stores 5
        /// and 6 are hidden.
        /// </summary>
        private void ForceImmediatePositions()
        {
            if (m_instantiatedRoots.Count == 0) return;

            if (m_instantiatedRoots.Count > 0)
            {
                m_instantiatedRoots[FIXED_STORE_INDEX].localPosition = GetPositionForSlot(FIXED_STORE_SLOT);
                m_instantiatedRoots[FIXED_STORE_INDEX].localRotation = Quaternion.identity;
                m_instantiatedRoots[FIXED_STORE_INDEX].gameObject.SetActive(true);
            }

            if (isLoopEnabled)
            {
                for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
                {
                    int l_relativeIndex = GetRelativeIndex(i, m_currentIndex);

                    if (l_relativeIndex >= 0 && l_relativeIndex <= 4)
                    {
                        int l_slot = GetCarouselSlot(l_relativeIndex);
                        m_instantiatedRoots[i].localPosition = GetPositionForSlot(l_slot);
                        m_instantiatedRoots[i].localRotation = GetRotationForSlot(l_slot);
                        m_instantiatedRoots[i].gameObject.SetActive(true);
                        UpdateStoreFlags(i, l_relativeIndex);
                    }
                    else
                    {
                        m_instantiatedRoots[i].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
                {
                    m_instantiatedRoots[i].localPosition = GetTargetPositionLinear(i, m_currentIndex);
                    m_instantiatedRoots[i].localRotation = GetTargetRotationLinear(i, m_currentIndex);
                    UpdateStoreVisibilityLinear(i);
                }
            }
        }
        private Vector3 GetTargetPositionLinear(int p_index, int p_currentIndex)
        {
            if (p_index == FIXED_STORE_INDEX) return GetPositionForSlot(FIXED_STORE_SLOT);

            // The index m_currentIndex maps to relative 1; clamping parks off-screen cards on the
            // outer slots.
            int l_relativeIndex = p_index - p_currentIndex + 1;

            // Clamp so any extra indices beyond Previous/Left doesn't break visually
            if (l_relativeIndex < 0) l_relativeIndex = 0;
            // Clamp so any extra indices beyond Right still stays within bounds
            if (l_relativeIndex > 4) l_relativeIndex = 4;

            int l_slot = GetCarouselSlot(l_relativeIndex);
            return GetPositionForSlot(l_slot);
        }

        private Quaternion GetTargetRotationLinear(int p_index, int p_currentIndex)
        {
            if (p_index == FIXED_STORE_INDEX) return Quaternion.identity;

            // Same offset as the position; cards at relative 0 or below get slot 0's left tilt.
            int l_relativeIndex = p_index - p_currentIndex + 1;
            if (l_relativeIndex <= 0) return GetRotationForSlot(0); // rotate left
            if (l_relativeIndex >= 4) return GetRotationForSlot(4); // rotate right
            return Quaternion.identity;
        }

        /// <summary>
        /// Flags are cleared before being set, so a card that leaves an edge loses its neighbour
        /// flag. Cards at relative 0 to 4 stay active.
        /// </summary>
        private void UpdateStoreVisibilityLinear(int p_index)
        {
            if (p_index == FIXED_STORE_INDEX)
            {
                m_instantiatedStores[p_index].IsPreviousPackInCarousel = false;
                m_instantiatedStores[p_index].IsNextPackInCarousel = false;
                m_instantiatedRoots[p_index].gameObject.SetActive(true);
                return;
            }

            int l_relativeIndex = p_index - m_currentIndex + 1;
            bool l_isVisible = l_relativeIndex >= 0 && l_relativeIndex <= 4;

            m_instantiatedStores[p_index].IsPreviousPackInCarousel = false;
            m_instantiatedStores[p_index].IsNextPackInCarousel = false;

            if (l_isVisible)
            {
                if (l_relativeIndex == 0) m_instantiatedStores[p_index].IsPreviousPackInCarousel = true;
                if (l_relativeIndex == 4) m_instantiatedStores[p_index].IsNextPackInCarousel = true;
            }

            m_instantiatedRoots[p_index].gameObject.SetActive(l_isVisible);
        }

        // Flow is: Left 0: rot left, 1: inner left, 2: center, 3: inner right, 4: rot right
        public bool IsStoreVisible(int p_index)
        {
            // Counts only relative 1 to 3, the inner slots; the outer neighbours are active but
            // not counted.
            if (p_index == FIXED_STORE_INDEX) return true;

            int l_relativeIndex = isLoopEnabled
                ? GetRelativeIndex(p_index, m_currentIndex)
                : p_index - m_currentIndex + 1; // Linear: 0 = Left, 1 = Inner left...

            return l_relativeIndex >= 1 && l_relativeIndex <= 3;
        }

        /// <summary>
        /// Returns -1 for the fixed store or an empty carousel. The double modulo keeps the
        /// difference in 0..count-1 even when it is negative, since C# % keeps the sign. With 5
        /// carousel cards, card 0 and current 2 give (-2 % 5 + 5) % 5 = 3, so relative 4, outside
        /// right. A difference of count - 1 is placed outside left instead.
        /// </summary>
        private int GetRelativeIndex(int p_index, int p_currentIndex)
        {
            if (p_index == FIXED_STORE_INDEX) return -1;

            int l_carouselCount = m_allStores.Count - 1;
            if (l_carouselCount <= 0) return -1;

            int l_carouselIndex = p_index - FIRST_CAROUSEL_INDEX;
            int l_currentCarouselIndex = p_currentIndex - FIRST_CAROUSEL_INDEX;

            int l_diff = ((l_carouselIndex - l_currentCarouselIndex) % l_carouselCount + l_carouselCount) % l_carouselCount;

            if (l_diff == l_carouselCount - 1)
                return 0; // Outside to left

            return l_diff + 1; // Shifted inside
        }

        /// <summary>
        /// Maps relative positions onto slots, skipping slot 1 used by the fixed store; -1 ends up
        /// on slot 0 through the clamp in GetPositionForSlot.
        /// </summary>
        private int GetCarouselSlot(int p_relativeIndex)
        {
            // Slot 1 is the fixed one
            switch (p_relativeIndex)
            {
                case 0: return 0;           // Outside left
                case 1: return 2;           // Inner left
                case 2: return 3;           // Center
                case 3: return 4;           // Inner right
                case 4: return 5;           // Outside right
                default: return -1;
            }
        }

        /// <summary>
        /// Converts the marker's world position into storesContainer space, where the cards'
        /// localPosition lives.
        /// </summary>
        private Vector3 GetPositionForSlot(int p_slot)
        {
            int l_clampedSlot = Mathf.Clamp(p_slot, 0, 5);
            return storesContainer.InverseTransformPoint(slotPositions[l_clampedSlot].position);
        }

        private Quaternion GetRotationForSlot(int p_slot)
        {
            if (p_slot <= 0) return Quaternion.Euler(0, 0, hiddenRotationAngle); // rotate left
            if (p_slot >= 5) return Quaternion.Euler(0, 0, -hiddenRotationAngle); // rotate right
            return Quaternion.identity; // none on center
        }

        private void UpdateStoreFlags(int p_index, int p_relativeIndex)
        {
            m_instantiatedStores[p_index].IsPreviousPackInCarousel = false;
            m_instantiatedStores[p_index].IsNextPackInCarousel = false;

            if (p_relativeIndex == 0)
            {
                m_instantiatedStores[p_index].IsPreviousPackInCarousel = true;
            }
            else if (p_relativeIndex == 4)
            {
                m_instantiatedStores[p_index].IsNextPackInCarousel = true;
            }
        }

        /// <summary>
        /// The index has already moved, so subtracting the direction recovers the old one. Cards
        /// outside 0 to 4 both before and after are disabled and skipped; clamping lets a card
        /// entering from beyond an edge start from the outer slot.
        /// </summary>
        private System.Collections.IEnumerator SlideItemsLinear(int p_direction)
        {
            m_isAnimating = true;
            UpdateCarouselState();

            int l_preCheckCurrentIndex = m_currentIndex - p_direction;

            if (m_instantiatedRoots.Count > 0)
            {
                m_instantiatedRoots[FIXED_STORE_INDEX].localPosition = GetPositionForSlot(FIXED_STORE_SLOT);
                m_instantiatedRoots[FIXED_STORE_INDEX].localRotation = Quaternion.identity;
                m_instantiatedRoots[FIXED_STORE_INDEX].gameObject.SetActive(true);
            }

            Vector3[] l_startPositions = new Vector3[m_instantiatedRoots.Count];
            Vector3[] l_targetPositions = new Vector3[m_instantiatedRoots.Count];
            Quaternion[] l_startRotations = new Quaternion[m_instantiatedRoots.Count];
            Quaternion[] l_targetRotations = new Quaternion[m_instantiatedRoots.Count];

            for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
            {
                int l_preRelativeIndex = i - l_preCheckCurrentIndex + 1;
                int l_postRelativeIndex = i - m_currentIndex + 1;

                bool l_wasVisible = l_preRelativeIndex >= 0 && l_preRelativeIndex <= 4;
                bool l_isVisible = l_postRelativeIndex >= 0 && l_postRelativeIndex <= 4;

                if (!l_wasVisible && !l_isVisible)
                {
                    m_instantiatedRoots[i].gameObject.SetActive(false);
                    continue;
                }

                m_instantiatedRoots[i].gameObject.SetActive(true);

                int l_preRelForSlot = Mathf.Clamp(l_preRelativeIndex, 0, 4);
                int l_postRelForSlot = Mathf.Clamp(l_postRelativeIndex, 0, 4);

                l_startPositions[i] = GetPositionForSlot(GetCarouselSlot(l_preRelForSlot));
                l_targetPositions[i] = GetPositionForSlot(GetCarouselSlot(l_postRelForSlot));
                l_startRotations[i] = GetRotationForSlot(GetCarouselSlot(l_preRelForSlot));
                l_targetRotations[i] = GetRotationForSlot(GetCarouselSlot(l_postRelForSlot));

                m_instantiatedRoots[i].localPosition = l_startPositions[i];
                m_instantiatedRoots[i].localRotation = l_startRotations[i];
            }

            float l_elapsedTime = 0f;

            while (l_elapsedTime < slideDuration)
            {
                l_elapsedTime += Time.deltaTime;
                // Clamped to 1 so the last frame reaches the end of each curve.
                float l_t = Mathf.Clamp01(l_elapsedTime / slideDuration);
                float l_curveT = movementCurve.Evaluate(l_t);
                float l_curveRot = rotationCurve.Evaluate(l_t);

                for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
                {
                    if (m_instantiatedRoots[i].gameObject.activeSelf)
                    {
                        m_instantiatedRoots[i].localPosition = Vector3.LerpUnclamped(l_startPositions[i], l_targetPositions[i], l_curveT);
                        m_instantiatedRoots[i].localRotation = Quaternion.LerpUnclamped(l_startRotations[i], l_targetRotations[i], l_curveRot);
                    }
                }
                yield return null;
            }

            // The final snap sets rotation, visibility and flags for every card.
            ForceImmediatePositions();
            m_isAnimating = false;
        }

        /// <summary>
        /// Same tween as the linear slide, but relative indices come from GetRelativeIndex, and the
        /// old index is wrapped the same way Next and Previous wrap.
        /// </summary>
        private System.Collections.IEnumerator SlideItemsLoop(int p_direction)
        {
            m_isAnimating = true;
            UpdateCarouselState();

            int l_total = m_allStores.Count;
            int l_preCheckCurrentIndex = m_currentIndex - p_direction;

            if (l_preCheckCurrentIndex < FIRST_CAROUSEL_INDEX) l_preCheckCurrentIndex = l_total - 1;
            if (l_preCheckCurrentIndex >= l_total) l_preCheckCurrentIndex = FIRST_CAROUSEL_INDEX;

            Vector3[] l_startPositions = new Vector3[m_instantiatedRoots.Count];
            Vector3[] l_targetPositions = new Vector3[m_instantiatedRoots.Count];
            Quaternion[] l_startRotations = new Quaternion[m_instantiatedRoots.Count];
            Quaternion[] l_targetRotations = new Quaternion[m_instantiatedRoots.Count];

            for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
            {
                int l_preRelativeIndex = GetRelativeIndex(i, l_preCheckCurrentIndex);
                int l_postRelativeIndex = GetRelativeIndex(i, m_currentIndex);


                bool l_wasVisible = l_preRelativeIndex >= 0 && l_preRelativeIndex <= 4;
                bool l_isVisible = l_postRelativeIndex >= 0 && l_postRelativeIndex <= 4;

                if (!l_wasVisible && !l_isVisible)
                {
                    m_instantiatedRoots[i].gameObject.SetActive(false);
                    continue;
                }

                m_instantiatedRoots[i].gameObject.SetActive(true);

                // Handle wraparound overshoot
                if ((p_direction > 0 && l_preRelativeIndex == 0 && l_postRelativeIndex == 4) ||
                    (p_direction < 0 && l_preRelativeIndex == 4 && l_postRelativeIndex == 0))
                {
                    // Prevent overshoot relocation
                    int l_hiddenSlot = p_direction > 0 ? 5 : 0;

                    l_startPositions[i] = GetPositionForSlot(l_hiddenSlot);
                    l_targetPositions[i] = GetPositionForSlot(l_hiddenSlot);
                    l_startRotations[i] = GetRotationForSlot(l_hiddenSlot);
                    l_targetRotations[i] = GetRotationForSlot(l_hiddenSlot);

                    m_instantiatedRoots[i].localPosition = l_startPositions[i];
                    m_instantiatedRoots[i].localRotation = l_startRotations[i];
                    continue;
                }

                // Cards not shown before enter from slot 5 when moving next and from slot 0 when
                // moving back; cards leaving head to the opposite outer slot.
                int l_startSlot = l_wasVisible ? GetCarouselSlot(l_preRelativeIndex) : (p_direction > 0 ? 5 : 0);
                int l_targetSlot = l_isVisible ? GetCarouselSlot(l_postRelativeIndex) : (p_direction > 0 ? 0 : 5);

                l_startPositions[i] = GetPositionForSlot(l_startSlot);
                l_targetPositions[i] = GetPositionForSlot(l_targetSlot);
                l_startRotations[i] = GetRotationForSlot(l_startSlot);
                l_targetRotations[i] = GetRotationForSlot(l_targetSlot);

                m_instantiatedRoots[i].localPosition = l_startPositions[i];
                m_instantiatedRoots[i].localRotation = l_startRotations[i];
            }

            if (m_instantiatedRoots.Count > 0)
            {
                m_instantiatedRoots[FIXED_STORE_INDEX].localPosition = GetPositionForSlot(FIXED_STORE_SLOT);
                m_instantiatedRoots[FIXED_STORE_INDEX].localRotation = Quaternion.identity;
                m_instantiatedRoots[FIXED_STORE_INDEX].gameObject.SetActive(true);
            }

            float l_elapsedTime = 0f;
            while (l_elapsedTime < slideDuration)
            {
                l_elapsedTime += Time.deltaTime;
                float l_t = Mathf.Clamp01(l_elapsedTime / slideDuration);
                float l_curveT = movementCurve.Evaluate(l_t);
                float l_curveRot = rotationCurve.Evaluate(l_t);

                for (int i = FIRST_CAROUSEL_INDEX; i < m_instantiatedRoots.Count; i++)
                {
                    if (m_instantiatedRoots[i].gameObject.activeSelf)
                    {
                        m_instantiatedRoots[i].localPosition = Vector3.LerpUnclamped(l_startPositions[i], l_targetPositions[i], l_curveT);
                        m_instantiatedRoots[i].localRotation = Quaternion.LerpUnclamped(l_startRotations[i], l_targetRotations[i], l_curveRot);
                    }
                }
                yield return null;
            }

            // Snapping hides any card that has moved past relative 4.
            ForceImmediatePositions();
            m_isAnimating = false;
        }

        /// <summary>
        /// OnOpenStores fires in every input mode. In gamepad mode the carousel resets to the first
        /// card, the panel is forced open and the backpack, stack and recipes panels are closed.
        /// </summary>
        public override void Show(bool p_playSound = true, Action p_afterAction = null)
        {
            base.Show(p_playSound, p_afterAction);
            OnOpenStores?.Invoke();
            if (InputManager.InGamepadMode)
            {
                m_currentIndex = FIRST_CAROUSEL_INDEX;
                ForceImmediatePositions();
                ForceSetHover(true);
                OnTryNavigateStores?.Invoke();

                if (Singleton<UIManager>.Instance.StackPcUI.IsOpen)
                {
                    Singleton<UIManager>.Instance.StackPcUI.Hide(false);
                }

                if (Singleton<UIManager>.Instance.BackpackOpen)
                {
                    Singleton<UIManager>.Instance.HideBackpack();
                }

                if (Singleton<UIManager>.Instance.RecipesUI)
                    Singleton<UIManager>.Instance.RecipesUI.Hide(false);
            }
        }

        /// <summary>
        /// m_isActive is read after base.ToggleWindow runs, so the branches follow the new state.
        /// Closing in gamepad mode raises OnTryEndNavigateStores.
        /// </summary>
        public override void ToggleWindow()
        {
            base.ToggleWindow();
            
            if(m_isActive) OnOpenStores?.Invoke();
            
            if (m_isActive && InputManager.InGamepadMode)
            {
                m_currentIndex = FIRST_CAROUSEL_INDEX;
                ForceImmediatePositions();
                ForceSetHover(true);
                OnTryNavigateStores?.Invoke();

                if (Singleton<UIManager>.Instance.StackPcUI.IsOpen)
                {
                    Singleton<UIManager>.Instance.StackPcUI.Hide(false);
                }

                if (Singleton<UIManager>.Instance.BackpackOpen)
                {
                    Singleton<UIManager>.Instance.HideBackpack();
                }

                if (Singleton<UIManager>.Instance.RecipesUI.IsActive)
                    Singleton<UIManager>.Instance.RecipesUI.Hide(false);
            }
            else if (InputManager.InGamepadMode)
            {
                OnTryEndNavigateStores?.Invoke();
            }
        }

        /// <summary>
        /// In gamepad mode, closing also raises OnTryEndNavigateStores after the base hide.
        /// </summary>
        public override void Hide(bool p_playSound = true, Action p_action = null)
        {
            base.Hide(p_playSound, p_action);

            if (InputManager.InGamepadMode)
            {
                OnTryEndNavigateStores?.Invoke();
            }
        }
    }
}
