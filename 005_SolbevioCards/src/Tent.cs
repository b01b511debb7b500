/*
 * Runs a tent on the board that a dragged card stack can be dropped into. A stack hands its list
 * to OpenTent, and MoveStackToTent then animates each live card into the tent and stores it in the
 * stack PC window. Grabbing or releasing the tent always closes it, and a grab released quickly
 * counts as a click that toggles that window. The m_isOpen flag guards OpenTent and CloseTent, so
 * repeated calls to either do nothing until the state flips.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Rendering;

namespace Solbevio.Cards
{
    public class Tent : MonoBehaviour, IInstance
    {
        /// <summary>
        /// Holds the stack passed to OpenTent by reference. MoveCardOnStackToTent reads it later,
        /// so whatever the caller does to that list afterwards shows up here.
        /// </summary>
        [SerializeField]
        private List<Stackable> m_toReceiveStack = new List<Stackable>();

        [Header("State")]

        [SerializeField]
        private bool m_isOpen = false; 

        [Header("Design")]

        [SerializeField]
        private float m_createCardMinOffset;

        [SerializeField]
        private float m_createCardMaxOffset;

        /// <summary>
        /// Largest grab-to-release time, in seconds, that still counts as a click. With 0.2, a grab
        /// at 10.0 and a release at 10.15 gives 0.15, so HandleClick runs.
        /// </summary>
        [SerializeField]
        private float m_clickTimeLimit;

        [SerializeField] 
        private AnimationCurve m_moveToTheCenter;

        [SerializeField] 
        private AnimationCurve m_moveToTheSideCurve;

        [Header("References")]

        [SerializeField] 
        private Draggable m_draggable;

        [SerializeField] 
        private CardCollision m_collision;

        [SerializeField]
        private TentDataConfig m_tentConfig;

        [SerializeField] 
        private SpriteRenderer m_coverSpriteRenderer;

        [SerializeField] 
        private Sprite m_openCoverSprite;

        [SerializeField] 
        private Sprite m_closedCoverSprite;

        [SerializeField] 
        private RectTransform m_tentText;

        [SerializeField]
        private Vector3 m_openCoverTextScale;

        [SerializeField]
        private Vector3 m_closedCoverTextScale; 

        [SerializeField]
        private Vector3 m_openCoverTextPosition;

        [SerializeField]
        private Vector3 m_closedCoverTextPosition;

        [SerializeField]
        private SortingGroup m_sortingGroup;

        [SerializeField]
        private SpriteRenderer m_hoverIndicator;

        [SerializeField]
        private CardWobbleEffectBehaviour m_wobbleEffect;

        [SerializeField]
        private GameObject m_newIndicator;

        [Header("Animations")]

        [SerializeField]
        private ObjectAnimationBehaviour m_storeCardOnTentAnimation;

        [SerializeField]
        private ObjectAnimationBehaviour m_removeCardFromTentAnimation;

        [SerializeField]
        private ObjectAnimationBehaviour m_openCloseAnimations;

        // Animation values
        [Header("Animation Settings")]
        [SerializeField]
        private float m_moveToSideDuration = 0.3f;

        [SerializeField]
        private float m_moveToCenterDuration = 0.2f;

        [SerializeField]
        private float m_moveDelay = 0.2f;

        /// <summary>
        /// World-space offset from the tent where each stored card pauses before it slides to the
        /// tent's centre.
        /// </summary>
        [SerializeField]
        private Vector3 m_sideOffset = new Vector3(1.5f, 0f, 0f);

        /// <summary>
        /// Time.time recorded on grab and compared on release to detect a click.
        /// </summary>
        private float m_clickTime;

        private Card l_tempCard;

        [Header("Debug")]
        [SerializeField]
        private ScriptableObject m_debugCardToRemoveFromTent;

        /// <summary>
        /// World-space bounds of the cover sprite, taken from whichever sprite (open or closed) is
        /// currently assigned.
        /// </summary>
        public Bounds TentSpriteBounds {
            get { return m_coverSpriteRenderer.bounds; }
        }

        private void Start()
        {
            AddEventListeners();
            // Registers this tent with the board manager so other code can reach it through that
            // singleton.
            Singleton<CardsInBoardManager>.Instance.SetTent(this);
        }

        private void AddEventListeners()
        {
            m_draggable.onGrab.AddListener(HandleDraggableGrab);
            m_draggable.onRelease.AddListener(HandleDraggableRelease);
            m_draggable.onHover.AddListener(HandleDraggableHover);
            m_draggable.onUnhover.AddListener(HandleDraggableUnhover);

            // Keeps the "new" badge in step with the stack PC window's slots.
            Singleton<UIManager>.Instance.StackPcUI.OnUpdateNewIndicator += HandleUpdateNewIndicator;
        }

        private void HandleDraggableHover()
        {
            m_draggable.ShowHoverIndicator(true);
            Singleton<UIManager>.Instance.HoverHint.ShowTentHint(m_tentConfig);
        }

        private void HandleDraggableUnhover()
        {
            m_draggable.ShowHoverIndicator(false);
            Singleton<UIManager>.Instance.HoverHint.HideWindow();
        }
        
        /// <summary>
        /// Handles the Tents behaviour when draggable is grabbed
        /// </summary>
        private void HandleDraggableGrab()
        {
            m_collision.Active = false;
            // Stores the grab time; HandleDraggableRelease compares against it to tell a click
            // from a drag.
            m_clickTime = Time.time;
            m_sortingGroup.enabled = true;
            m_wobbleEffect.OnStartGrab(false);
            // A stack that opened the tent is dropped from the open state as soon as the tent
            // itself is picked up.
            CloseTent();
        }
    
        /// <summary>
        /// Handles the Tents behaviour when draggable is released
        /// </summary>
        private void HandleDraggableRelease(bool p_forcedDrop)
        {
            m_collision.Active = true;
            m_sortingGroup.enabled = false;
            m_wobbleEffect.OnReleaseGrab(true);
            // A release within m_clickTimeLimit seconds of the grab toggles the PC window.
            // CloseTent still runs after it.
            if (Time.time - m_clickTime < m_clickTimeLimit)
                HandleClick();
            CloseTent();
        }

        private void HandleClick()
        {
            Singleton<UIManager>.Instance.StackPcUI.TogglePC();
        }

        private void HandleUpdateNewIndicator()
        {
            // Shows the badge only while at least one slot in the PC window is flagged as new.
            m_newIndicator.gameObject.SetActive(Singleton<UIManager>.Instance.StackPcUI.IsAnySlotWithNewIndicator());
        }
    
        public void OpenTent(List<Stackable> p_stack)
        {
            // The guard stops a second stack hovering over an already open tent from replaying the
            // sound and animation.
            if (!m_isOpen)
            {
                Singleton<AudioManager>.Instance.Play(SFX.TentOpen, gameObject.transform.position);
                m_isOpen = true;
                // Collision stays off while the tent is open and is turned back on by CloseTent.
                m_collision.Active = false;
                m_toReceiveStack.Clear();
                m_toReceiveStack = p_stack;
                m_coverSpriteRenderer.sprite = m_openCoverSprite;
                m_tentText.localPosition = m_openCoverTextPosition;
                m_tentText.localScale = m_openCoverTextScale;
                m_draggable.ShowStackHoverIndicator(true);
                m_openCloseAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            }
        }

        public void MoveStackToTent()
        {
            StartCoroutine(MoveCardOnStackToTent());
        }

        private IEnumerator MoveCardOnStackToTent()
        {
            m_draggable.ShowInteractionIndicator(false);
            // The tent can't be dragged while cards fly in. Each MoveCardToTent turns it back on
            // once its card reaches the centre.
            m_draggable.enabled = false; // Disable interaction while processing
            // Cards are started one after another, m_moveDelay apart, and their movements overlap.
            // With three cards and 0.2 they start at 0, 0.2 and 0.4 seconds. Null or inactive
            // entries are skipped without a wait.
            for (int i = 0; i < m_toReceiveStack.Count; i++)
            {
                if (m_toReceiveStack[i] != null && m_toReceiveStack[i].gameObject.activeSelf)
                {
                    StartCoroutine(MoveCardToTent(m_toReceiveStack[i].Card));
                    yield return new WaitForSeconds(m_moveDelay);
                }
            }
        }

        private IEnumerator MoveCardToTent(Card p_card)
        {
            // The card can't be grabbed mid-flight. The store-animation callback turns its
            // dragging back on.
            p_card.Draggable.enabled = false;
            Singleton<AudioManager>.Instance.Play(SFX.TentInsert, transform.position);
            Vector3 l_startPos = p_card.transform.position;
            Vector3 l_tentSidePosition = transform.position + m_sideOffset;
            float l_timeCounter = 0f;

            m_sortingGroup.enabled = true;
            // Move to side phase
            while (l_timeCounter < m_moveToSideDuration)
            {
                l_timeCounter += Time.deltaTime;
                p_card.transform.position = Vector3.Lerp(
                    l_startPos, 
                    l_tentSidePosition, 
                    m_moveToTheSideCurve.Evaluate(l_timeCounter / m_moveToSideDuration));
                yield return null;
            }
            p_card.transform.position = l_tentSidePosition;

            // Move to center phase
            Vector3 l_tentPosition = transform.position;
            l_timeCounter = 0f;
            // The sorting group is on only for the side phase and is turned off before the card
            // slides into the centre.
            m_sortingGroup.enabled = false;
            while (l_timeCounter < m_moveToCenterDuration)
            {
                l_timeCounter += Time.deltaTime;
                p_card.transform.position = Vector3.Lerp(
                    l_tentSidePosition, 
                    l_tentPosition, 
                    m_moveToTheCenter.Evaluate(l_timeCounter / m_moveToCenterDuration));
                yield return null;
            }
            p_card.transform.position = l_tentPosition;

            // Storing waits for the entry animation to finish. The callback files the card in the
            // PC window and opens that window if it is closed.
            m_storeCardOnTentAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                p_card.PutOnStackPC(true);
                if (!Singleton<UIManager>.Instance.StackPcUI.IsOpen)
                    Singleton<UIManager>.Instance.StackPcUI.TogglePC();
                // Only the first card's callback actually closes the tent; for later cards
                // m_isOpen is already false. Passing true hides the hover indicator instead of
                // showing the interaction indicator.
                CloseTent(true);
        
                p_card.Draggable.enabled = true;
            });
            // Runs as soon as the movement ends, without waiting for the store animation.
            m_draggable.enabled = true; // Re-enable interaction
        }

        public void CloseTent(bool p_closedViaAnim = false)
        {
            if (m_isOpen)
            {
                Singleton<AudioManager>.Instance.Play(SFX.TentClose, gameObject.transform.position);
                m_isOpen = false;
                m_collision.Active = true;
                m_coverSpriteRenderer.sprite = m_closedCoverSprite;
                m_tentText.localPosition = m_closedCoverTextPosition;
                m_tentText.localScale = m_closedCoverTextScale;
                // Closing from the store animation hides the hover indicator. Any other close
                // shows the interaction indicator.
                if (p_closedViaAnim) m_draggable.ShowHoverIndicator(false);
                else m_draggable.ShowInteractionIndicator(true);
                m_openCloseAnimations.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT);
            }
        }

        public void StoreCard(ScriptableObject p_storedCard)
        {
        }

        /// <summary>
        /// Remove Card (Designed primarily for debugging)
        /// </summary>
        public void RemoveCard(ScriptableObject p_removedCard)
        {   
            // The argument must be a BattleCardDataConfig, or the cast throws
            // InvalidCastException. The new card spawns at the tent's position, spread between the
            // min and max offsets.
            CardCreator.Instance.Create((BattleCardDataConfig)p_removedCard, transform.position, m_createCardMinOffset, m_createCardMaxOffset);
        }

        #region IInstance Implementation
        public void ResetInstance()
        {
        }

        
        public GameObject GetPrefab()
        {
            return gameObject;
        }

        public void Despawn()
        {
            // Dragging is turned off before the object goes back to the instantiator.
            m_draggable.SetEnabled(false);
            InstantiatorManager.Instance.Destroy(this, gameObject);
        }

        #endregion

        // Debugging
        [Button]
        private void DebugRemoveCardFromTent()
        {
            // Runs from the inspector button. It spawns the debug card that is assigned in the
            // inspector.
            RemoveCard(m_debugCardToRemoveFromTent);
        }
    }
}
