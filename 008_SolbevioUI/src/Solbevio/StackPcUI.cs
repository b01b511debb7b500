/*
 * Runs the stack PC panel, a list of card slots that opens and closes with animations, remembers
 * where cards left, can be re-sorted by several keys, and has a set-free slot that turns a card
 * into reward drops. Start wires each slot's removal, switch and new-indicator events and empties
 * every slot. Show subscribes to slot selection and Hide unsubscribes. A card arriving in the
 * set-free slot opens a yes/no prompt: confirming despawns the card and raises OnSetFree once per
 * drop, while cancelling sends a right-click to that slot. After each sort, OrderTransformsByList
 * rebuilds gamepad navigation and the sibling order from m_cardSlots.
 */
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Interfaces;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio
{
    public class StackPcUI : MonoBehaviour
    {
#region private serializable

        /// <summary>
        /// Initial capacity of the Stack_PC. Important: serialized to facilitate player increasing its size in the future.
        /// </summary>
        [SerializeField] private List<CardSlot> m_cardSlots = new List<CardSlot>();

        /// <summary>
        /// Its onReceiveCard starts the set-free prompt. The card being freed is read from
        /// CardsGOs[0] of this slot.
        /// </summary>
        [SerializeField] private CardSlot m_setFreeSlot;

        /// <summary>
        /// Shown only while ValidateSetFree finds more than one Solbevio and one selected. It is
        /// also hidden after a confirmed set-free.
        /// </summary>
        [SerializeField] private GameObject m_setFreePNL;

        /// <summary>
        /// Scroller that contains the rest of the UI. When receive a card with a hold we disable scrolling.
        /// </summary>
        [SerializeField] private ScrollRect m_scrollView;

        [SerializeField] private Solbevio.Adaptors.LocalizedString m_confirmationText;

        [SerializeField] private UIAnimationBehaviour m_enableDisableAnimations;

        /// <summary>
        /// Gives, for a card's level, the array of random drops that setting that card free
        /// produces.
        /// </summary>
        [SerializeField] private DropsByLevelPatternConfig m_setFreeRewards;

        [SerializeField] private Button m_closeStackPCButton;

        [SerializeField] private Button m_orderByElemetBTN;

        [SerializeField] private Button m_orderByCaughtBTN;

        [SerializeField] private Button m_orderByRarityBTN;

        [SerializeField] private Button m_orderByLevelBTN;

        /// <summary>
        /// Hold-to-free control. It is hidden while the prompt is open, shown again on cancel, and
        /// otherwise follows whether the selected slot holds a card.
        /// </summary>
        [SerializeField] private HoldInputFill m_freeStackHolder;

#endregion

#region public members

        /// <summary>
        /// Raised once per drop with the drop, the set-free slot's drop position, and two floats
        /// that are always passed as 0 here.
        /// </summary>
        public Action<RandomRewardBase, Vector3, float, float> OnSetFree;

#endregion

#region private members

        private bool m_isOpen;

        private Vector3 l_soundPos;

        [SerializeField] private ScrollToSelection m_scroller;

        /// <summary>
        /// Event to update Yellow indicator on all the cards when we got a new indicator
        /// </summary>
        public Action OnUpdateNewIndicator;

        /// <summary>
        /// Referece of the selected slot to free
        /// </summary>
        private CardSlot m_slotSelectedToFree;

        /// <summary>
        /// Solbevio Card to be freed - cached for performance.
        /// </summary>
        private ICard l_setFreeCard;

        /// <summary>
        /// Randomized drops for level of set pc pattern
        /// </summary>
        private RandomCard[] l_dropsForLevel;

        /// <summary>
        /// Simple index iteration variable.
        /// </summary>
        private int l_slotIndex;

        /// <summary>
        /// Simple check if slot search was found a match.
        /// </summary>
        private bool l_found;

#endregion

#region public members

        public bool IsOpen
        {
            get
            {
                return m_isOpen;
            }
        }

        /// <summary>
        /// True while the entry or leave animation runs. TogglePC ignores input during that time,
        /// so a toggle cannot start in the middle of an animation.
        /// </summary>
        public bool IsPcPanelAnimating
        {
            get
            {
                return m_enableDisableAnimations.Animating;
            }
        }

    public List<CardSlot> CardSlots
    {
      get
      {
        return m_cardSlots;
      }
    }

        public Vector3 SetFreeSlotDropPosition
        {
            get { return m_setFreeSlot.DropPosition; }
        }

#endregion

#region private coachable properties

        /// <summary>
        /// Position for playing SFX
        /// </summary>
        private Vector3 SoundPos
        {
            get
            {
                // Recomputed on every read from the current transform position with z forced to 0,
                // reusing l_soundPos rather than allocating.
                l_soundPos = transform.position;
                l_soundPos.z = 0;
                return l_soundPos;
            }
        }

#endregion

#region Unity Methods

        void Start()
        {
            m_closeStackPCButton.onClick.AddListener(() =>
            {
                Hide();
            });

            // Each slot gets its handlers before RemoveCard empties it, so every slot starts empty
            // whatever it held in the scene.
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_scroller != null)
                {
                    m_cardSlots[i].SetScroller(m_scroller);
                }

                m_cardSlots[i].onRemoveCard += OnRemoveCard;
                m_cardSlots[i].onTrySwitchCard += TrySwitchCards;
                m_cardSlots[i].OnNewIndicatorUpdated += NewIndicatorUpdated;

                m_cardSlots[i].RemoveCard();
            }

            m_setFreeSlot.onReceiveCard += SetFreePrompt;
            m_setFreeSlot.RemoveCard();

            PlayerSolbevioCount.OnChangeSolbevioCount += ValidateSetFree;

            InputManager.ON_OPEN_STACK_PC.AddListener(TogglePC);
            InputManager.RETURN_FROM_UI_GAMEPAD.AddListener(OnReturnFromUIGamepad);

            // While a card is held, VerifyHoldCard locks vertical scrolling, and clearing the held
            // card unlocks it.
            UIManager.Instance.onHoldCard+= VerifyHoldCard;
            
            // Resets the entry animation to its starting state, so the first Show plays it from
            // the beginning.
            m_enableDisableAnimations.SetAnimationsToInitial(UIAnimationType.ENTRY);
        }

        private void OnDestroy()
        {
            // Show adds CheckOnSelect, so it is removed here too in case the panel is destroyed
            // while open.
            CardSlot.OnSelectCardSlot -= CheckOnSelect;

            PlayerSolbevioCount.OnChangeSolbevioCount -= ValidateSetFree;
            InputManager.ON_OPEN_STACK_PC.RemoveListener(TogglePC);
            InputManager.RETURN_FROM_UI_GAMEPAD.RemoveListener(OnReturnFromUIGamepad);

            // UIManager.Instance may already be gone during teardown, hence the check before
            // unsubscribing.
            if (UIManager.Instance != null)
                UIManager.Instance.onHoldCard -= VerifyHoldCard;
        }

        private void OnReturnFromUIGamepad()
        {
            // Closes only if open and no prompt is showing, so backing out of the set-free prompt
            // does not also close the panel.
            if (IsOpen && !Prompt.Instance.Showing)
                Hide();
        }

    #endregion

    #region Open/Close

        public void Show(bool p_playSound = true)
        {
            // Added before the early return below, so the handler is attached even when the panel
            // does not open. Hide removes it.
            CardSlot.OnSelectCardSlot += CheckOnSelect;

            // The panel only opens when not exploring and once a tent has been created.
            if (IsExploring.EXPLORING || !IsTentCreated.TENT_CREATED)
                return;

            if (p_playSound)
                AudioManager.Instance.Play(SFX.TentOpenUI, SoundPos, false);

            // Marked open before the entry animation starts. Hide clears the flag only after the
            // leave animation finishes, so IsOpen stays true while the panel closes.
            m_isOpen = true;
            // Gamepad focus moves to the first slot only once the entry animation has completed.
            m_enableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, () =>
            {
                if (InputManager.InGamepadMode)
                    SelectFirstSlot();
            });

            UIManager.Instance.OnOpenAnyUI?.Invoke();

            // In gamepad mode, opening the PC closes the backpack, stores and recipes panels if
            // they are open.
            if (InputManager.InGamepadMode)
            {
                if (UIManager.Instance.BackpackOpen)
                    UIManager.Instance.HideBackpack();

                if (UIManager.Instance.StoresUI.IsActive)
                    UIManager.Instance.StoresUI.Hide(false);

                if (UIManager.Instance.RecipesUI.IsActive)
                    UIManager.Instance.RecipesUI.Hide(false);
            }

            // Navigation and sibling order are rebuilt on every open from the current m_cardSlots
            // order.
            OrderTransformsByList();
        }

        public void Hide(bool p_playSound = true)
        {
            CardSlot.OnSelectCardSlot -= CheckOnSelect;

            // Hide on a closed panel only drops the selection handler and returns.
            if (!m_isOpen)
                return;

            if (p_playSound)
                AudioManager.Instance.Play(SFX.TentCloseUI, SoundPos, false);

            m_enableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
            {
                m_isOpen = false;
                // The check for all UIs being closed is skipped while the map UI is active.
                if (!UIManager.Instance.MapUI.isActiveAndEnabled)
                    UIManager.Instance.CheckIfEveryUIClosed();
            });
        }

        public void TogglePC()
        {
            // Ignored during an animation, while a card is being inspected, or while the menu is
            // open.
            if (IsPcPanelAnimating || UIManager.Instance.InspectCardUI.IsActive || IsMenuOpen.MENU_OPEN)
                return;

            if (m_isOpen)
                Hide();
            else
                Show();

            // The visibility of the set-free panel is rechecked on every accepted toggle, both
            // opening and closing.
            ValidateSetFree();
        }

    public void SelectFirstSlot()
    {
      if (m_cardSlots.Count > 0)
      {
        m_cardSlots[0].Select();
      }
    }

    private void NewIndicatorUpdated()
    {
      OnUpdateNewIndicator?.Invoke();
    }

    public bool IsAnySlotWithNewIndicator()
    {
      for (int i = 0; i < m_cardSlots.Count; i++)
      {
        if (m_cardSlots[i].IsNewIndicatorOn)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Will send Card To Set Free Slot
    /// </summary>
    public void SetFreeSelected()
    {
      // Needs a selected slot whose top card exists; TipOfStackGO.Item1 is that card.
      if (CardSlot.SelectedCardSlot != null && CardSlot.SelectedCardSlot.TipOfStackGO.Item1 != null)
      {
        m_slotSelectedToFree = CardSlot.SelectedCardSlot;
        // The top card is moved into the set-free slot, then the source slot is emptied.
        // m_slotSelectedToFree only holds a value for these three lines.
        CardSlot.SelectedCardSlot.TipOfStackGO.Item1.PutCardInBackpack(m_setFreeSlot, false, true, false);
        m_slotSelectedToFree.RemoveCard();
        m_slotSelectedToFree = null;
      }
    }

        private void SetFreePrompt(CardSlot p_slot, int p_count, bool p_playSound)
        {
            // Cards whose battle config sets PreventSetFree skip the prompt and go straight to the
            // cancel path.
            l_setFreeCard = m_setFreeSlot.CardsGOs[0].Item1;
            if (l_setFreeCard.CardBehavior.Config is BattleCardDataConfig { PreventSetFree: true })
            {
                CancelSetFree();
                return;
            }

            // Hidden while the prompt is open; CancelSetFree shows it again.
            m_freeStackHolder.gameObject.SetActive(false);

            Prompt.Instance.SetText(m_confirmationText.ToString());
            Prompt.Instance.SetAnswerTextsToYesNo();
            Prompt.Instance.SetCallbacks(ConfirmSetFree, CancelSetFree);
            Prompt.Instance.SetConfirmButtonActive(true);
            Prompt.Instance.Show();
        }

        private void ConfirmSetFree()
        {
            AudioManager.Instance.Play(SFX.SetSolbevioFree, SoundPos, false);

            m_setFreePNL.SetActive(false);

            // The card is read from the slot before RemoveCard runs, and its level is read before
            // Despawn. The rewards come from the card's level, e.g. a level-5 card yields whatever
            // array GetDropsForLevel(5) returns.
            l_setFreeCard = m_setFreeSlot.CardsGOs[0].Item1;
            m_setFreeSlot.RemoveCard(false, true);

            l_dropsForLevel = m_setFreeRewards.GetDropsForLevel(l_setFreeCard.Level);

            // destroy card
            l_setFreeCard.Despawn();

            Prompt.Instance.Hide(true);

            // Each drop is raised separately at the same drop position. An empty drops array
            // raises nothing.
            for (int i = 0; i < l_dropsForLevel.Length; i++)
            {
                OnSetFree?.Invoke(l_dropsForLevel[i], m_setFreeSlot.DropPosition, 0, 0);
            }
        }

        /// <summary>
        /// Prompt cancels setting a card free. Executed when the player declines or the card cannot be set free.
        /// </summary>
        private void CancelSetFree()
        {
            m_freeStackHolder.gameObject.SetActive(true);

            // A synthetic right-button pointer-down is sent to the set-free slot, so the slot's
            // own right-click handling deals with the card still in it.
            m_setFreeSlot.OnPointerDown(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current)
            {
                button = UnityEngine.EventSystems.PointerEventData.InputButton.Right
            });

            Prompt.Instance.Hide(true);
        }

        private void CheckOnSelect()
        {
            if (m_freeStackHolder?.gameObject == null)
                return;
            // The hold control is shown only when the newly selected slot has a top card, and
            // hidden in every other case.
            if (CardSlot.SelectedCardSlot != null && CardSlot.SelectedCardSlot.TipOfStackGO.Item1 != null)
            {
                m_freeStackHolder.gameObject.SetActive(true);
                return;
            }
            m_freeStackHolder.gameObject.SetActive(false);
        }

        /// <summary>
        /// Order Slots by First those with cards with most recent caught change, then by null.
        /// </summary>
        public void OrderSlotsByLastCaptured()
        {
            // Filled slots come first, because true sorts above false in descending order, then
            // they are ordered by CardID descending. Example: slots with IDs 3, empty, 7 become 7,
            // 3, empty.
            m_cardSlots = m_cardSlots.OrderByDescending((p_slot) => p_slot?.CardBehavior != null).ThenByDescending(p_slot => p_slot?.CardBehavior?.CardID).ToList();

            OrderTransformsByList();
        }

        /// <summary>
        /// Order Slots by First those with cards sorted by their element, then by null.
        /// </summary>
        public void OrderSlotsByElement()
        {
            // Sorting by last captured first makes that order the tiebreak, because LINQ OrderBy
            // is stable. Slots with the same element keep their highest-CardID-first order.
            OrderSlotsByLastCaptured();

            m_cardSlots = m_cardSlots.OrderByDescending((p_slot) => p_slot?.CardBehavior != null).ThenBy(p_slot => p_slot?.CardBehavior?.Config?.Element).ToList();

            OrderTransformsByList();
        }
        /// <summary>
        /// Order Slots by First those with cards sorted by their rarity, then by null.
        /// </summary>
        public void OrderSlotsByRarity()
        {
            // Same two-pass scheme: rarity descending, with ties in CardID-descending order.
            OrderSlotsByLastCaptured();

            m_cardSlots = m_cardSlots.OrderByDescending((p_slot) => p_slot?.CardBehavior != null).ThenByDescending(p_slot => p_slot?.CardBehavior?.CardRarity).ToList();

            OrderTransformsByList();
        }

        /// <summary>
        /// Order Slots by First those with cards sorted by level (if no caught card, then by last caught card).
        /// </summary>
        public void OrderSlotsByLevel()
        {
            OrderSlotsByLastCaptured();

            // A single key: FighterData level descending, with null levels sorting last. The
            // previous call supplies the order among equal levels.
            m_cardSlots = m_cardSlots.OrderByDescending((p_slot) => p_slot?.FighterData?.level).ToList();

            OrderTransformsByList();
        }

    /// <summary>
    /// After changing order in Slots we order Siblings on Transform Changed.
    /// </summary>
    private void OrderTransformsByList()
    {
            // Navigation treats the slots as a grid xColumns wide. Indices up to xColumns point up
            // to the element order button. Indices in the last xColumns positions point down to
            // it. The rest link left, right, and to the slots xColumns away above and below.
            int xColumns = 4;
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                // Navigation is a struct, so each change is made on a copy and then assigned back
                // to the selectable.
                Navigation navigation;
                if (i <= xColumns)
                {
                    navigation = m_cardSlots[i].navigation;
                    navigation.selectOnUp = m_orderByElemetBTN;
                    if (i > 0)
                    {
                        navigation.selectOnLeft = m_cardSlots[i - 1];
                    }
                    navigation.selectOnRight = m_cardSlots[i + 1];
                    navigation.selectOnDown = m_cardSlots[i + xColumns];
                    m_cardSlots[i].navigation = navigation;
                }
                else if (i >= m_cardSlots.Count - xColumns)
                {
                    navigation = m_cardSlots[i].navigation;
                    navigation.selectOnUp = m_cardSlots[i - xColumns];
                    navigation.selectOnDown = m_orderByElemetBTN;
                    navigation.selectOnLeft = m_cardSlots[i - 1];
                    if (i < m_cardSlots.Count - 1)
                    {
                        navigation.selectOnRight = m_cardSlots[i + 1];
                    }

                    m_cardSlots[i].navigation = navigation;
                }
                else
                {
                    navigation = m_cardSlots[i].navigation;
                    navigation.selectOnLeft = m_cardSlots[i - 1];
                    navigation.selectOnRight = m_cardSlots[i + 1];
                    navigation.selectOnUp = m_cardSlots[i - xColumns];
                    navigation.selectOnDown = m_cardSlots[i + xColumns];
                    m_cardSlots[i].navigation = navigation;
                }

                // The up target of all four order buttons is set to the first slot, repeated on
                // every pass of the loop.
                navigation = m_orderByElemetBTN.navigation;
                navigation.selectOnUp = m_cardSlots[0];
                m_orderByElemetBTN.navigation = navigation;

                navigation = m_orderByCaughtBTN.navigation;
                navigation.selectOnUp = m_cardSlots[0];
                m_orderByCaughtBTN.navigation = navigation;

                navigation = m_orderByRarityBTN.navigation;
                navigation.selectOnUp = m_cardSlots[0];
                m_orderByRarityBTN.navigation = navigation;

                navigation = m_orderByLevelBTN.navigation;
                navigation.selectOnUp = m_cardSlots[0];
                m_orderByLevelBTN.navigation = navigation;

                // Moving each slot to the last sibling position, in list order, leaves the
                // transform children in the same order as m_cardSlots.
                m_cardSlots[i].transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Returns the index for a specific slot or -1 if not found.
        /// </summary>
        public int GetIndexBySlot(CardSlot p_slot)
        {
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i] == p_slot)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Valid if there's Stacks in PC to activate set free option.
        /// </summary>
        private void ValidateSetFree()
        {
            if (m_setFreePNL == null)
                return;

            // Set-free is offered only when the Solbevio count exceeds one and a Solbevio is
            // selected.
            m_setFreePNL.SetActive(PlayerSolbevioCount.COUNT > 1 && IsSolbevioSelected.SELECTED);
        }

        /// <summary>
        /// Coroutine that polls once per frame until the game has finished loading, then validates
        /// once.
        /// </summary>
        public IEnumerator WaitLoadToValidateSetFree()
        {
            while (!IsSaveLoading.IS_GAME_LOADED)
            {
                yield return null;
            }

            ValidateSetFree();
        }

        private void VerifyHoldCard(CardBehavior p_behavior)
        {
            // A null card clears every slot's remembered card and spot, with -1 meaning no spot,
            // and re-enables vertical scrolling. Any held card disables it.
            if (p_behavior == null)
            {
                for (int i = 0; i < m_cardSlots.Count; i++)
                {
                    m_cardSlots[i].LastCard = null;
                    m_cardSlots[i].LastSpot = -1;
                }

                m_scrollView.vertical = true;
                return;
            }

            m_scrollView.vertical = false;
        }

        private void OnRemoveCard(ICardSlot p_cardSlot, GameObject p_gameObject, bool p_playSFX, bool p_isAutoRemove)
        {
            // Records the card leaving the slot and the slot's sibling index, so TrySwitchCards
            // can later return the card to the spot it came from.
            p_cardSlot.LastCard = p_cardSlot.CardsGOs.Count > 0 ? p_cardSlot.CardsGOs[0].Item1 : null;
            p_cardSlot.LastSpot = p_cardSlot.SiblingIndex;
        }

        /// <summary>
        /// Try to put the card in the first slot available
        /// </summary>
        private void TrySwitchCards(CardSlot p_cardSlot, GameObject p_cardGo, ICard p_card)
        {
            // Looks for an empty slot that last held this same card. If one is found, the two
            // slots swap sibling positions and the card goes back into the empty slot. Example:
            // target at sibling 7, and the empty slot remembers spot 5. The empty slot moves to 7
            // and the target moves to 5.
            l_found = false;
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].IsEmpty && m_cardSlots[i].LastCard == p_card)
                {
                    l_slotIndex = p_cardSlot.transform.GetSiblingIndex();
                    m_cardSlots[i].transform.SetSiblingIndex(l_slotIndex);
                    p_cardSlot.transform.SetSiblingIndex(m_cardSlots[i].LastSpot);
                    p_card.PutCardInBackpack(m_cardSlots[i], false, false, false);
                    l_found = true;
                    break;
                }
            }

            // With no such slot, the target slot is emptied and the card is placed into it.
            if (!l_found)
            {
                p_cardSlot.RemoveCard(true, true);
                p_card.PutCardInBackpack(p_cardSlot);
            }
        }

        public CardSlot GetFirstAvailableSlot(CardBehavior p_cardBehavior)
        {
            // Returns the first slot in current list order that accepts the card, so the result
            // follows the last sort; null if none accepts it.
            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (m_cardSlots[i].CanReceiveCard(p_cardBehavior))
                {
                    return m_cardSlots[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A single list reused by every call: callers get the same instance, which the next call
        /// clears.
        /// </summary>
        private List<ICard> l_cards = new List<ICard>();

        public List<ICard> CardsOnStackPC()
        {
            l_cards.Clear();

            for (int i = 0; i < m_cardSlots.Count; i++)
            {
                if (!m_cardSlots[i].IsEmpty)
                {
                    // Only the first card of each non-empty slot is collected.
                    l_cards.Add(m_cardSlots[i].CardsGOs[0].Item1);
                }
            }
            return l_cards;
        }

#endregion
  }
}
