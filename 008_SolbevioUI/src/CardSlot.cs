/*
 * Drives one UI slot that holds a stack of cards. Callers first run PrepareCardToBeReceived for
 * each card, which hides the card object and appends it to m_cardsStackedGOs, then
 * ProcessCardReceived, which draws the CardBehavior on the slot's own images and fires
 * onReceiveCard. Removal goes the other way: RemoveCard re-shows every stacked object, fires
 * onRemoveCard with the head object and clears the list, while RightButtonClick and
 * RemoveSpecificCard take out one card. CanReceiveCard and CanReceiveCardIfEmpty decide drops from
 * tags, lock and autofill state, and capacity, and the pointer and select handlers share static
 * hover and selection references across every instance.
 */
#region Header
using NaughtyAttributes;
using Solbevio.Cards;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Solbevio.Audio;
using Solbevio.VFX.Animation;
using Debug = UnityEngine.Debug;
using Solbevio.Interfaces;
using UnityEngine.EventSystems;
using Solbevio.Save;
using UnityEngine.InputSystem;
using TMPro;
using Solbevio.InputSystem;
using Solbevio.Localization;
using UnityEngine.Events;
using FMODUnity;
#endregion

namespace Solbevio.UI
{
    /// <summary>
    /// Deriving from Selectable lets gamepad navigation select the slot, while the pointer
    /// interfaces give mouse hover and press handling.
    /// </summary>
    public class CardSlot : Selectable, ICardSlot, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
    {
        #region Variables

        [Header("Design")]
        [SerializeField] private bool m_solbevioOnly;
        /// <summary>
        /// Exempts the slot from the Usable check in both CanReceive methods and makes
        /// ScrollNextFrame ask StackPcUI for the index.
        /// </summary>
        [SerializeField] private bool m_isStackPCSlot;
        /// <summary>
        /// Flags mask tested with HasFlag against the incoming card's Tag; HasFlag is true only
        /// when every bit of that Tag is set here.
        /// </summary>
        [SerializeField] private CardTag m_tagsAllowed;
        [SerializeField] private Color m_highlightAcceptColor;
        [SerializeField] private Color m_highlightDenyColor;
        /// <summary>
        /// Added to the parent's position to form DropPosition, where auto-removed cards are
        /// placed.
        /// </summary>
        [SerializeField] private Vector2 m_removeSingleCardOffset;
        /// <summary>
        /// Backpack slots take their capacity from UIManager instead of m_maxCapacity and subscribe
        /// to explore-button state changes in Start.
        /// </summary>
        [SerializeField] private bool m_isBackpackSlot;
        /// <summary>
        /// ChangeCardGraphics sizes the main art rect with this unless the config reports
        /// placeholder art; empty slots also get this size.
        /// </summary>
        [SerializeField] private Vector2 m_standardCardSlotImageSize;
        [SerializeField] private Vector2 m_placeholderCardSlotImageSize;
        [SerializeField] private float m_removeSingleCardStackRange = 3;
        /// <summary>
        /// Seconds WaitToHover waits before playing the hover animation when the pointer leaves
        /// while that animation is still running.
        /// </summary>
        [SerializeField] private float m_timingToHover;
        /// <summary>
        /// Only non-backpack slots use this as MaxCapacity, which is why the inspector hides it for
        /// backpack slots.
        /// </summary>
        [SerializeField][HideIf("m_isBackpackSlot")] private int m_maxCapacity = 6;
        /// <summary>
        /// Read by ChangeCardGraphics when a card is set; ProcessCardReceived then calls
        /// UpdateCapacityText, which sets the same object from !SolbevioOnly.
        /// </summary>
        [SerializeField] private bool m_showCardStackCount = true;

        [Header("References")]
        [SerializeField] private Image m_cardPlaceholder;
        [SerializeField] private GameObject m_cardGroup;
        [SerializeField] private CanvasGroup m_cardCanvasGroup;
        [SerializeField] private Image m_cardBorder;
        [SerializeField] private Image m_cardFoilBorder;
        [SerializeField] private Image m_cardBackground1;
        [SerializeField] private Image m_cardBackground2;
        [SerializeField] private Image m_cardBorderEffect;
        [SerializeField] private Image m_cardMainArt;
        [SerializeField] private Image m_cardNameContainer;
        [SerializeField] private Image m_cardNameContainerShadow;
        [SerializeField] private Image m_cardAddOnMainArt;
        [SerializeField] private TextMeshProUGUI m_cardNameTMP;
        [SerializeField] private TextMeshProUGUI m_stackCountTMP;
        /// <summary>
        /// Its active state mirrors Locked; each path that changes the autofill flags, except
        /// SetAutoFill and SetReservedForAutofill, refreshes it.
        /// </summary>
        [SerializeField] private GameObject m_lockedGO;
        [SerializeField] private GameObject m_stackCountGO;
        [SerializeField] private GameObject m_unconsciousGraphicsGO;
        /// <summary>
        /// IsNewIndicatorOn reads this object's active state; hovering a slot or gamepad-selecting
        /// a filled slot turns it off.
        /// </summary>
        [SerializeField] private GameObject m_newIndicator;
        [SerializeField] private GameObject m_shinyVFX;
        [SerializeField] private UICardGoldenVFXBehavior m_goldenVFX;

        /// <summary>
        /// UpdateCapacityText draws the current count in this colour and the slash and maximum in
        /// m_maxCapacityTextAmountColor.
        /// </summary>
        [SerializeField] private Color m_currentCapacityTextColor;
        [SerializeField] private Color m_maxCapacityTextAmountColor;

        /// <summary>
        /// Shown or hidden from the p_corrupted argument of ProcessCardReceived.
        /// </summary>
        [SerializeField] private GameObject m_sootIcon;
        /// <summary>
        /// Only the SelectedCardSlot keeps this on: OnSelect turns off the previous slot's
        /// indicator before taking over the static reference.
        /// </summary>
        [SerializeField] private Image m_selectedIndicator;

        [Header("Solbevio related")]
        [SerializeField] private GameObject m_solbevioData;
        [SerializeField] private GameObject m_level;
        [SerializeField] private Image m_elementIcon;
        [SerializeField] private TextMeshProUGUI m_levelText;
        [SerializeField] private TextMeshProUGUI m_lifeAmountText;
        [SerializeField] private TextMeshProUGUI m_attackAmountText;
        /// <summary>
        /// Searched in order by GetSpriteIndexByElement to pick the element icon of a Solbevio
        /// card.
        /// </summary>
        [SerializeField] private List<ElementIcon> m_elementIconList;

        [Header("Animations")]
        [SerializeField] private bool m_isHovered;
        /// <summary>
        /// Same guard for the deny animation; OnPointerExit clears it only when m_isHovered was
        /// false.
        /// </summary>
        [SerializeField] private bool m_isHoveredCannotUse;
        [SerializeField] private UIAnimationBehaviour m_putOnBackpackAnimation;
        [SerializeField] private UIAnimationBehaviour m_backpackSlotAppearAnimation;

        [SerializeField] private UIAnimationBehaviour m_hoverCanPutOnSlotAnimation;
        [SerializeField] private UIAnimationBehaviour m_hoverCannotPutOnSlotAnimation;
        [SerializeField] private UIAnimationBehaviour m_notEnoughSlotsAnimation;

        /// <summary>
        /// Played after the put-on animation finishes, and only when more than one card is stacked.
        /// </summary>
        [SerializeField] private UIAnimationBehaviour m_increaseSlotAmountAnimation;

        /// <summary>
        /// Invoked at the end of ProcessCardReceived with this slot, the current stack size and the
        /// play-SFX flag.
        /// </summary>
        public Action<CardSlot, int, bool> onReceiveCard;
        /// <summary>
        /// Both static events start with an empty handler, so invoking them never meets a null
        /// delegate.
        /// </summary>
        public static event Action<CardSlot> onSlotHovered = (slot) => { };
        public static event Action<CardSlot> onSlotUnhovered = (slot) => { };

        /// <summary>
        /// Drag-layer child of the card that was at the bottom of the stack; OnPointerDown forwards
        /// the press to it so the drag carries on with that card.
        /// </summary>
        private GameObject m_headOfStackDragGO;
        private CardBehavior m_cardBehavior;
        /// <summary>
        /// Set only by the FighterData overload of ProcessCardReceived and cleared when the slot
        /// empties; while non-null it blocks stacking and makes ContainsSolbevio true.
        /// </summary>
        private FighterData m_fighterData;
        private bool m_fighterOwnedByPlayer;
        private bool m_fighterUsable;

        private bool m_highlightsControlledExternally;
        [SerializeField, ReadOnly]
        private bool m_currentlyAutoFilled;
        private Camera m_camera;

        // Events
        public event Action<ICardSlot, GameObject, bool, bool> onRemoveCard;
        /// <summary>
        /// Fired for each card taken off the top by RightButtonClick, while that card is still in
        /// the list.
        /// </summary>
        public event System.Action<ICardSlot, ICard> onRemoveSingleCard;
        public System.Action OnNewIndicatorUpdated;

        /// <summary>
        /// Static, so across all slots only one counts as hovered; any slot's pointer exit or
        /// disable sets it to null.
        /// </summary>
        private static CardSlot m_slotHovered;
        [SerializeField, ReadOnly]
        private bool m_reservedForAutofill;
        /// <summary>
        /// Scratch vector for the auto-remove position, reused for every card in RemoveCard's loop.
        /// </summary>
        private Vector3 l_autoRemovePos;
        public Action<CardSlot, GameObject, ICard> onTrySwitchCard;
        [Header("Navigation")]
        [SerializeField] ScrollToSelection m_scroller;

        #endregion

        #region Properties

        public bool SolbevioOnly => m_solbevioOnly;
        /// <summary>
        /// Only autofilled slots lock, and only while the explore button is in CONFIRM; leaving
        /// that state clears the autofill flags in OnChangeExploreState.
        /// </summary>
        [ShowNativeProperty] public bool Locked => m_currentlyAutoFilled && UIManager.Instance.ExploreState == ExploreButtonState.CONFIRM;
        public bool ReservedForAutofill => m_reservedForAutofill;
        public bool CurrentAutofill => m_currentlyAutoFilled;
        public bool IsStackPcSlot => m_isStackPCSlot;
        public bool IsBackpackSlot => m_isBackpackSlot;

        public List<(ICard, GameObject)> CardsGOs => m_cardsStackedGOs;
        /// <summary>
        /// The last entry is the top of the stack; an empty list gives a (null, null) pair instead
        /// of throwing.
        /// </summary>
        public (ICard, GameObject) TipOfStackGO => m_cardsStackedGOs is
            {
                Count: > 0
            } ? m_cardsStackedGOs.Last() : (null, null);
        public CardBehavior CardBehavior => m_cardBehavior;
        public FighterData FighterData => m_fighterData;

        /// <summary>
        /// Ordered bottom to top: index 0 is the head used for drags and full removal, and the last
        /// entry is the card a right-click takes.
        /// </summary>
        private List<(ICard, GameObject)> m_cardsStackedGOs = new();

        public float RemoveSingleCardStackRange => m_removeSingleCardStackRange;
        public int CardCount => m_cardsStackedGOs.Count;
        /// <summary>
        /// Every backpack slot reads the same UIManager capacity, so all of them change together.
        /// </summary>
        public int MaxCapacity => m_isBackpackSlot ? UIManager.Instance.CurrentBackpackSlotCapacity : m_maxCapacity;
        /// <summary>
        /// For example, a maximum of 6 with 4 cards stacked gives 2.
        /// </summary>
        public int RemainingCapacity => MaxCapacity - m_cardsStackedGOs.Count;
        public bool IsEmpty => m_cardsStackedGOs.Count == 0;
        public bool HighlightsControlledExternally { get => m_highlightsControlledExternally; set => m_highlightsControlledExternally = value; }
        public ICard LastCard { get; set; }
        public int LastSpot { get; set; }
        public int SiblingIndex => transform.GetSiblingIndex();
        public Vector3 Position => transform.position;
        /// <summary>
        /// Built from the parent's position, not the slot's own; RemoveCard then sets z to 0.
        /// </summary>
        public Vector3 DropPosition => transform.parent.position + (Vector3)m_removeSingleCardOffset;
        public bool IsNewIndicatorOn => m_newIndicator.activeSelf;
        public static CardSlot SlotHovered => m_slotHovered;
        public bool HaveHouse { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Backpack slots follow explore-button changes from here so their lock graphic keeps up
        /// with the state. Copying both background materials gives this slot its own instances, so
        /// setting _CardTex later does not change other images that share the material asset.
        /// </summary>
        private void Start()
        {
            m_camera = Camera.main;

            if (m_isBackpackSlot)
            {
                UIManager.Instance.ExploreUI.ExploreButtonUI.OnChangeState += OnChangeExploreState;
            }

            // This is done so the cards don't show whatever they layed out during edit
            if (!Application.isPlaying) return;

            m_cardBackground1.material = new Material(m_cardBackground1.material);
            m_cardBackground2.material = new Material(m_cardBackground2.material);
        }

        /// <summary>
        /// Each enable restarts the background coroutine and refreshes the card name for the
        /// current language; OnDisable removes the localization and submit listeners added here.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();

            if (!Application.isPlaying) return;

            StartCoroutine(TryAssignBgMaterial());
            ChangedLanguage();
            I2.Loc.LocalizationManager.OnLocalizeEvent += ChangedLanguage;
            InputManager.ON_UI_SUBIMIT.AddListener(HandleGamepadClickInput);
        }

        protected override void OnDisable()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent -= ChangedLanguage;
            InputManager.ON_UI_SUBIMIT.RemoveListener(HandleGamepadClickInput);
            m_selectedIndicator?.gameObject.SetActive(false);

            // Clears the static references so no other code keeps pointing at a disabled slot.
            if (SelectedCardSlot == this)
                SelectedCardSlot = null;

            m_slotHovered = null;

            base.OnDisable();
        }

        /// <summary>
        /// Every enabled slot hears the submit event, so the SelectedCardSlot check limits the
        /// action to one slot, where submit takes the top card as a right-click would.
        /// </summary>
        private void HandleGamepadClickInput()
        {
            if (Locked)
                return;

            // Fazer com que apenas funcione no slot selecionado, esse botão só funciona com ele sendo pressionado
            if (!InputManager.InGamepadMode)
                return;

            if (SelectedCardSlot == this &&
                CardsGOs.Count > 0)
                RightButtonClick();
        }

        /// <summary>
        /// Re-reads Name so a language change updates the shown card name; an empty slot keeps its
        /// text.
        /// </summary>
        private void ChangedLanguage()
        {
            if (m_cardBehavior != null)
                m_cardNameTMP.text = m_cardBehavior.Name;
        }

        /// <summary>
        /// OnNewIndicatorUpdated fires after every call, even when the state was already the same.
        /// </summary>
        private void SetNewIndicator(bool p_state)
        {
            if (m_newIndicator == null)
                return;

            m_newIndicator.SetActive(p_state);
            OnNewIndicatorUpdated?.Invoke();
        }

        /// <summary>
        /// Waits for the save to load, then hides both backgrounds for a frame, sets the card's
        /// background texture when a card with a config is present, and shows them again a frame
        /// later.
        /// </summary>
        public IEnumerator TryAssignBgMaterial()
        {
            // Polls once per frame until IsSaveLoading.IS_GAME_LOADED is true.
            while (!IsSaveLoading.IS_GAME_LOADED)
                yield return null;

            m_cardBackground1.gameObject.SetActive(false);
            m_cardBackground2.gameObject.SetActive(false);
            yield return null;
            if (m_cardBehavior != null && m_cardBehavior.Config != null)
            {
                m_cardBackground1.material.SetTexture(Shader.PropertyToID("_CardTex"), m_cardBehavior.Config.BGArtTexture);
                m_cardBackground2.material.SetTexture(Shader.PropertyToID("_CardTex"), m_cardBehavior.Config.BGArtTexture);
            }

            yield return null;
            m_cardBackground1.gameObject.SetActive(true);
            m_cardBackground2.gameObject.SetActive(true);
        }

        /// <summary>
        /// Only sets the flag; m_lockedGO keeps its state until a later call refreshes it.
        /// </summary>
        public void SetAutoFill()
        {
            m_currentlyAutoFilled = true;
        }

        /// <summary>
        /// With both flags cleared Locked is false, so the lock graphic is hidden.
        /// </summary>
        public void ClearAutoFillState()
        {
            m_reservedForAutofill = false;
            m_currentlyAutoFilled = false;

            m_lockedGO.SetActive(Locked);
        }

        /// <summary>
        /// Any state other than CONFIRM drops autofill reservations; in CONFIRM the flags stay and
        /// Locked turns true for autofilled slots.
        /// </summary>
        private void OnChangeExploreState(ExploreButtonState p_state)
        {
            if (p_state != ExploreButtonState.CONFIRM)
            {
                m_reservedForAutofill = false;
                m_currentlyAutoFilled = false;
            }

            m_lockedGO.SetActive(Locked);
        }

        /// <summary>
        /// Runs before ProcessCardReceived for each card, so the count used by UpdateCapacityText
        /// and onReceiveCard already includes it; the card object stays hidden while the slot draws
        /// it. A null object is ignored.
        /// </summary>
        public void PrepareCardToBeReceived(GameObject p_cardGO, ICard p_card)
        {
            if (p_cardGO == null)
                return;

            p_card.ResetRotation();

            p_card.UnlockCard();
            // Appended at the end, so it becomes the new top of the stack.
            m_cardsStackedGOs.Add((p_card, p_cardGO));

            p_cardGO.SetActive(false);
        }

        /// <summary>
        /// Stores the behaviour, redraws, refreshes the count, then sets the autofill flag and
        /// clears any reservation before notifying listeners and refreshing the lock. The lock
        /// refresh comes after the flag because Locked reads m_currentlyAutoFilled. p_currentHealth
        /// is only shown for Solbevio cards.
        /// </summary>
        public void ProcessCardReceived(CardBehavior p_cardBehavior, bool p_playSFX = true, bool p_isAutoFill = false, int p_currentHealth = 0, bool p_shouldSetNewIndicator = false, bool p_corrupted = false)
        {
            m_cardBehavior = p_cardBehavior;

            ChangeCardGraphics(p_cardBehavior, p_currentHealth);

            UpdateCapacityText();

            m_currentlyAutoFilled = p_isAutoFill;
            m_reservedForAutofill = false;

            // The count already includes the card added by PrepareCardToBeReceived; a third card
            // stacked reports 3.
            onReceiveCard?.Invoke(this, m_cardsStackedGOs.Count, p_playSFX);

            m_lockedGO.SetActive(Locked);

            SetNewIndicator(p_shouldSetNewIndicator);

            if (m_sootIcon != null)
                m_sootIcon.SetActive(p_corrupted);
        }

        /// <summary>
        /// Builds rich text such as 3/6: the count in the current-capacity colour, a slash at 80%
        /// size and the maximum in the max colour, both colours as RGBA hex.
        /// </summary>
        public void UpdateCapacityText()
        {
            m_stackCountGO.gameObject.SetActive(!SolbevioOnly);
            m_stackCountTMP.text = $"<color=#{ColorUtility.ToHtmlStringRGBA(m_currentCapacityTextColor)}>{m_cardsStackedGOs.Count}</color>"
            + $"<size=80%><color=#{ColorUtility.ToHtmlStringRGBA(m_maxCapacityTextAmountColor)}>/</color></size>"
            + $"<color=#{ColorUtility.ToHtmlStringRGBA(m_maxCapacityTextAmountColor)}>{MaxCapacity}</color>";
        }


        /// <summary>
        /// The fighter fields must be set before the inner call, because ChangeCardGraphics reads
        /// m_fighterData for a SOLBEVIO card's level and attack.
        /// </summary>
        public void ProcessCardReceived(FighterData p_fighterData, bool p_ownedByPlayer, bool p_usable, bool p_playSFX, bool p_isAutoFill,int p_currentHealth, bool p_shouldSetNewIndicator = false, bool p_corrupted = false)
        {
            m_fighterData = p_fighterData;
            m_fighterOwnedByPlayer = p_ownedByPlayer;
            m_fighterUsable = p_usable;
            ProcessCardReceived(p_fighterData.cardBehavior, p_playSFX, p_isAutoFill,p_currentHealth, p_shouldSetNewIndicator, p_corrupted);
        }

        /// <summary>
        /// With a config it copies name, colours, art, borders and rarity effects; with a null
        /// behaviour only the part after the config block runs, which hides the card group, the
        /// stack count and the Solbevio data. The put-on animation plays either way.
        /// </summary>
        private void ChangeCardGraphics(CardBehavior p_cardBehavior, int p_currentHealth)
        {
            if (p_cardBehavior?.Config != null)
            {
                m_cardNameTMP.text = p_cardBehavior.Name;
                m_cardNameTMP.color = p_cardBehavior.Config.CardBase.NameColor;

                m_cardBackground1.material.SetTexture(Shader.PropertyToID("_CardTex"), p_cardBehavior.Config.BGArtTexture);
                m_cardBackground2.material.SetTexture(Shader.PropertyToID("_CardTex"), p_cardBehavior.Config.BGArtTexture);

                // The config picks the main art from the card's rarity.
                m_cardMainArt.sprite = p_cardBehavior.Config.MainArt(p_cardBehavior.CardRarity);

                m_cardBorder.sprite = p_cardBehavior.Config.CardBase.Border;

                if (m_cardFoilBorder != null)
                {
                    m_cardFoilBorder.sprite = p_cardBehavior.Config.CardBase.Border;
                }

                m_cardNameContainer.sprite = p_cardBehavior.Config.CardBase.NameContainer;
                m_cardNameContainerShadow.sprite = p_cardBehavior.Config.CardBase.NameContainer;

                if (m_goldenVFX != null)
                {
                    m_goldenVFX.ActiveGolden(p_cardBehavior.CardRarity == CardRarity.GOLDEN);
                }

                if (m_shinyVFX != null)
                {
                    // Shown for every rarity except NORMAL and FOIL, so a GOLDEN card gets both
                    // the golden and the shiny effect.
                    m_shinyVFX.SetActive(p_cardBehavior.CardRarity is not (CardRarity.NORMAL or CardRarity.FOIL));
                }

                if (m_cardFoilBorder != null)
                {
                    // The foil border object is shown for FOIL rarity only.
                    m_cardFoilBorder.gameObject.SetActive(p_cardBehavior.CardRarity.Equals(CardRarity.FOIL));
                }

                if (p_cardBehavior.Config.AddOnMainArtTexture != null)
                {
                    m_cardAddOnMainArt.gameObject.SetActive(true);
                    m_cardAddOnMainArt.sprite = p_cardBehavior.Config.AddOnMainArt();
                }
                else
                {
                    m_cardAddOnMainArt?.gameObject.SetActive(false);
                }

                // The border effect image draws only when a sprite is already assigned to it.
                m_cardBorderEffect.enabled = m_cardBorderEffect.sprite != null;

                // Needs the Tag to equal Solbevio exactly, unlike the HasFlag test in
                // ContainsConsciousSolbevio; the level and attack come from m_fighterData.
                if (p_cardBehavior.Tag.Equals(CardTag.Solbevio))
                {
                    m_levelText.text = m_fighterData.level.ToString();
                    m_lifeAmountText.text = p_currentHealth.ToString();
                    m_attackAmountText.text = m_fighterData.attributes.attack.ToString();
                    m_elementIcon.sprite = m_elementIconList[GetSpriteIndexByElement(p_cardBehavior.Config.Element)].sprite;

                    // For a SOLBEVIO card the border depends on HaveHouse, so set HaveHouse before
                    // the card is received.
                    m_cardBorder.sprite = HaveHouse ? p_cardBehavior.Config.CardBase.Border : p_cardBehavior.Config.CardBase.NoHouseBorder;

                    if (m_cardFoilBorder != null)
                    {
                        m_cardFoilBorder.sprite = HaveHouse ? p_cardBehavior.Config.CardBase.Border : p_cardBehavior.Config.CardBase.NoHouseBorder;
                    }
                }
            }

            // The placeholder size needs both a config and its placeholder flag; an empty slot
            // falls back to the standard size.
            m_cardMainArt.rectTransform.sizeDelta = p_cardBehavior?.Config != null && p_cardBehavior.Config.IsUsingPlaceholderArt
                ? this.m_placeholderCardSlotImageSize
                : this.m_standardCardSlotImageSize;

            m_solbevioData.SetActive(p_cardBehavior != null && p_cardBehavior.Tag.Equals(CardTag.Solbevio));

            m_cardGroup.gameObject.SetActive(p_cardBehavior != null);
            m_stackCountGO.SetActive(p_cardBehavior != null && m_showCardStackCount);

            // If the accept animation is in its entry state when a card lands, it plays the leave
            // animation and clears m_isHovered, so the next drag can highlight again.
            if (m_hoverCanPutOnSlotAnimation.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                m_isHovered = false;
                m_hoverCanPutOnSlotAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }

            // The put-on animation plays on every call; the count-increase animation follows only
            // once the stack holds two or more cards.
            m_putOnBackpackAnimation.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    if (CardsGOs.Count > 1)
                    {
                        m_increaseSlotAmountAnimation.PlayAnimations(UIAnimationType.ENTRY);
                    }
                }
            );
        }

        /// <summary>
        /// Asks the first non-null card from the bottom of the stack to show its hint and stops
        /// there; an empty slot shows nothing.
        /// </summary>
        private void ShowHoverHint()
        {
            if (!IsEmpty)
            {
                for (int i = 0; i < m_cardsStackedGOs.Count; i++)
                {
                    ICard card = m_cardsStackedGOs[i].Item1;
                    if (card != null)
                    {
                        card.SetupHintUI(false);
                        break;
                    }
                }
            }
        }

        public void ShowUnconsciousGraphics(bool p_show)
            => m_unconsciousGraphicsGO.SetActive(p_show);

        /// <summary>
        /// Reserved slots refuse cards until ProcessCardReceived, RemoveCard, ClearAutoFillState, a
        /// non-CONFIRM explore state, or RemoveSpecificCard emptying the stack clears the flag.
        /// </summary>
        public void SetReservedForAutofill()
        {
            m_reservedForAutofill = true;
        }

        /// <summary>
        /// Releases the whole stack: each card object is re-shown, placed, unlocked and refreshed.
        /// The list is cleared only after onRemoveCard gets the head object, so listeners still see
        /// the cards; p_onRemoved then runs on an empty slot.
        /// </summary>
        public void RemoveCard(bool p_playSFX = true, bool p_isAutoRemove = false, Action p_onRemoved = null)
        {
            this.m_cardBehavior = null;
            m_cardGroup.gameObject.SetActive(false);
            m_stackCountGO.SetActive(false);
            ShowUnconsciousGraphics(false);

            for (int i = 0; i < m_cardsStackedGOs.Count; i++)
            {
                // Each card after the first is attached to the card below it, chaining the
                // released stack under the head card.
                if (i > 0)
                    this.m_cardsStackedGOs[i].Item1.AttachTo(m_cardsStackedGOs[i - 1].Item1);

                // Autoremove não necessita da position do mouse
                if (p_isAutoRemove)
                {
                    // Every card gets the same point, DropPosition with z set to 0.
                    l_autoRemovePos = DropPosition;
                    l_autoRemovePos.z = 0;
                    this.m_cardsStackedGOs[i].Item1.Transform.position = l_autoRemovePos;
                }
                else
                {
                    // Manual removal places each card at the cursor's world point, using the
                    // camera cached in Start.
                    this.m_cardsStackedGOs[i].Item2.transform.position =
                    this.m_camera.ScreenToWorldPoint(InputManager.CursorPosition);
                }

                this.m_cardsStackedGOs[i].Item2.SetActive(true);
                this.m_cardsStackedGOs[i].Item1.UpdateCurrentBoard();
                this.m_cardsStackedGOs[i].Item1.UnlockCard();
                this.m_cardsStackedGOs[i].Item1.UpdateGraphics();
            }

            m_fighterData = null;
            m_fighterUsable = false;
            m_fighterOwnedByPlayer = false;

            // Passes the head object, or null when the stack was already empty.
            onRemoveCard?.Invoke(this, this.m_cardsStackedGOs.Count > 0 ? this.m_cardsStackedGOs[0].Item2 : null, p_playSFX, p_isAutoRemove);
            // All single-card subscribers are dropped here, so each new fill has to subscribe
            // again.
            onRemoveSingleCard = null;

            m_reservedForAutofill = false;
            m_currentlyAutoFilled = false;

            m_lockedGO.SetActive(Locked);

            m_cardsStackedGOs.Clear();

            p_onRemoved?.Invoke();
        }

        /// <summary>
        /// Plays the accept or deny hover animation once per hover, since the two flags block
        /// repeats until OnPointerExit clears them. Once the accept state is on, a later call for a
        /// refused card does nothing.
        /// </summary>
        public void Highlight(bool p_canReceiveCard)
        {
            if (m_isHovered == false)
            {
                if (p_canReceiveCard)
                {
                    m_isHovered = true;

                    m_hoverCanPutOnSlotAnimation.PlayAnimations(UIAnimationType.ENTRY);
                }
                else
                {
                    if (!m_isHoveredCannotUse)
                    {
                        m_isHoveredCannotUse = true;

                        m_hoverCannotPutOnSlotAnimation.PlayAnimations(UIAnimationType.ENTRY);
                    }
                }
            }
        }

        /// <summary>
        /// Used by OnPointerExit when the accept animation is still running, so the new animation
        /// starts m_timingToHover seconds later.
        /// </summary>
        private IEnumerator WaitToHover(UIAnimationType p_hoverAnimType)
        {
            yield return new WaitForSeconds(m_timingToHover);

            m_hoverCanPutOnSlotAnimation.PlayAnimations(p_hoverAnimType);
        }

        public void DisableHighlight()
        {
        }

        /// <summary>
        /// Checks in order: active object, not locked or reserved, usability for Solbevio-only
        /// slots, allowed tag, then for a filled slot the same config, free capacity and no
        /// fighter. For example, with a maximum of 6, a slot holding 5 cards of config A accepts
        /// another A card, refuses it at 6, and refuses any card of config B.
        /// </summary>
        public bool CanReceiveCard(CardBehavior p_cardBehavior)
        {
            if (!gameObject.activeSelf)
                return false;

            if (Locked || m_reservedForAutofill)
            {
                return false;
            }

            if (SolbevioOnly && !m_isStackPCSlot && !p_cardBehavior.Usable)
            {
                return false;
            }

            if (m_tagsAllowed.HasFlag(p_cardBehavior.Tag))
            {
                if (!IsEmpty)
                    return m_cardBehavior?.Config == p_cardBehavior.Config
                    && m_cardsStackedGOs.Count < MaxCapacity
                    // if we have a solbevio slotted (even if a full stack of 6 solbevio, you shouldn't be able to stack it)
                    && m_fighterData == null;

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same gates as CanReceiveCard without the stack checks, so a slot holding another config
        /// can still answer true.
        /// </summary>
        public bool CanReceiveCardIfEmpty(CardBehavior p_cardBehavior)
        {
            if (!gameObject.activeSelf)
                return false;

            if (Locked || m_reservedForAutofill)
            {
                return false;
            }

            if (SolbevioOnly && !m_isStackPCSlot && !p_cardBehavior.Usable)
            {
                return false;
            }

            return m_tagsAllowed.HasFlag(p_cardBehavior.Tag);
        }

        /// <summary>
        /// The out value is the current behaviour even when false is returned; the result depends
        /// only on m_fighterData being set.
        /// </summary>
        public bool ContainsSolbevio(out CardBehavior p_card)
        {
            p_card = m_cardBehavior;

            return m_fighterData != null;
        }

        /// <summary>
        /// True for a usable fighter card with the Solbevio tag bit whose unconscious overlay is
        /// hidden; the overlay is the only sign of consciousness read here.
        /// </summary>
        public bool ContainsConsciousSolbevio()
        {
            return m_cardBehavior != null && m_fighterUsable && m_cardBehavior.Tag.HasFlag(CardTag.Solbevio) &&
                 !m_unconsciousGraphicsGO.activeSelf;
        }

        /// <summary>
        /// Takes over the static hovered slot, tells listeners, turns off the new marker and shows
        /// the bottom card's hint.
        /// </summary>
        public void OnPointerEnter(PointerEventData p_eventData)
        {
            m_slotHovered = this;
            onSlotHovered?.Invoke(this);
            if (m_newIndicator != null && m_newIndicator.activeSelf)
            {
                SetNewIndicator(false);
            }

            ShowHoverHint();
        }

        /// <summary>
        /// The static hovered slot is set to null whichever slot held it.
        /// </summary>
        public void OnPointerExit(PointerEventData p_eventData)
        {
            m_slotHovered = null;
            onSlotUnhovered?.Invoke(this);
            if (m_isHovered == true)
            {
                m_isHovered = false;

                // If the accept animation is still playing, the leave animation waits
                // m_timingToHover seconds instead of starting at once.
                if (m_hoverCanPutOnSlotAnimation.Animating)
                    StartCoroutine(WaitToHover(UIAnimationType.LEAVE));
                else
                    m_hoverCanPutOnSlotAnimation.PlayAnimations(UIAnimationType.LEAVE);
            }
            else if (m_isHoveredCannotUse)
                m_isHoveredCannotUse = false;

            // Hint hiding is skipped when no UIManager instance exists.
            if (UIManager.Instance != null)
            {
                UIManager.Instance.HoverHint.HideWindow();
            }
        }

        /// <summary>
        /// A left press lifts the whole stack and hands the same press to the bottom card's drag
        /// child, so dragging continues from this click; a right press takes only the top card.
        /// Locked or empty slots ignore presses.
        /// </summary>
        public void OnPointerDown(PointerEventData p_eventData)
        {
            if (Locked)
                return;

            if (m_cardsStackedGOs.Count > 0)
            {
                switch (p_eventData.button)
                {
                    case PointerEventData.InputButton.Left:
                        {
                            // Captured before RemoveCard, which clears the list.
                            l_headOfStackGO = m_cardsStackedGOs[0].Item2;

                            this.RemoveCard();
                            // Looks up the CardDrag-layer child on that card object, which
                            // RemoveCard has made active again.
                            m_headOfStackDragGO = l_headOfStackGO.transform.FindChildWithLayer(LayerMask.NameToLayer("CardDrag")).gameObject;

                            ExecuteEvents.Execute<IPointerDownHandler>(
                            m_headOfStackDragGO, p_eventData,
                            ExecuteEvents.pointerDownHandler);
                            break;
                        }

                    case PointerEventData.InputButton.Right:
                        {
                            RightButtonClick();
                            break;
                        }

                    default:
                        break;
                }
            }
        }

        private GameObject l_headOfStackGO;

        private GameObject l_tipCardGO;
        private Vector3 l_finalPos;

        /// <summary>
        /// Moves the top card to the camera's x and y with z 0, updates its board, notifies
        /// onRemoveSingleCard, shows it and removes it from the list.
        /// </summary>
        private void RightButtonClick()
        {
            l_tipCardGO = this.m_cardsStackedGOs.Last().Item2;

            l_finalPos = this.m_camera.transform.position;
            l_finalPos.z = 0f;
            // Shifts x by a random amount within ±0.1, so cards removed one after another land at
            // slightly different x.
            l_finalPos.x += UnityEngine.Random.Range(-0.1f, 0.1f);

            l_tipCardGO.transform.position = l_finalPos;

            m_cardsStackedGOs.Last().Item1.UpdateCurrentBoard();

            // Listeners get the card while it is still the last entry in the list.
            onRemoveSingleCard?.Invoke(this, m_cardsStackedGOs.Last().Item1);

            l_tipCardGO.SetActive(true);
            m_cardsStackedGOs.RemoveAt(m_cardsStackedGOs.Count - 1);

            UpdateCapacityText();

            // Emptying by right-click still runs RemoveCard, which resets graphics, fighter data
            // and autofill flags and fires onRemoveCard with a null head.
            if (m_cardsStackedGOs.Count == 0)
            {
                RemoveCard(false);
            }
        }

        /// <summary>
        /// Returns the index of the first icon entry whose element equals p_element.
        /// </summary>
        private int GetSpriteIndexByElement(Element p_element)
        {
            for (int i = 0; i < m_elementIconList.Count; i++)
            {
                if (m_elementIconList[i].element.Equals(p_element))
                {
                    return i;
                }
            }

            return int.MaxValue;
        }

        public void TriggerAppearAnimation() => m_backpackSlotAppearAnimation.PlayAnimations(UIAnimationType.ENTRY);

        /// <summary>
        /// Fades the whole card visual through the canvas group alpha without changing the stack;
        /// the Button attribute also exposes it in the inspector.
        /// </summary>
        [Button]
        public void HideCard() => m_cardCanvasGroup.alpha = 0;

        [Button]
        public void ShowCard() => m_cardCanvasGroup.alpha = 1;

        /// <summary>
        /// Removes the first entry holding p_card wherever it sits in the stack and re-shows its
        /// object without moving it. When the stack becomes empty it resets the same state
        /// RemoveCard does, but fires no event and leaves onRemoveSingleCard in place.
        /// </summary>
        public void RemoveSpecificCard(ICard p_card)
        {
            for (int i = 0; i < m_cardsStackedGOs.Count; i++)
            {
                if (m_cardsStackedGOs[i].Item1 == p_card)
                {
                    m_cardsStackedGOs[i].Item2.SetActive(true);
                    m_cardsStackedGOs.RemoveAt(i);
                    UpdateCapacityText();
                    if (m_cardsStackedGOs.Count == 0)
                    {
                        this.m_cardBehavior = null;
                        m_cardGroup.gameObject.SetActive(false);
                        m_stackCountGO.SetActive(false);
                        ShowUnconsciousGraphics(false);

                        m_fighterData = null;
                        m_fighterUsable = false;
                        m_fighterOwnedByPlayer = false;

                        m_reservedForAutofill = false;
                        m_currentlyAutoFilled = false;

                        m_lockedGO.SetActive(Locked);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// OnSelect scrolls with this scroller in gamepad mode; with null, no scrolling happens.
        /// </summary>
        public void SetScroller(ScrollToSelection p_scroller)
        {
            m_scroller = p_scroller;
        }

        /// <summary>
        /// Static, so across all instances only one slot is selected; OnSelect, OnDeselect and
        /// OnDisable keep it current.
        /// </summary>
        public static CardSlot SelectedCardSlot;
        public static Action OnSelectCardSlot;
        /// <summary>
        /// Moves the selection indicator from the previous selected slot to this one. In gamepad
        /// mode it also scrolls the list and, for a filled slot, turns off the new marker and shows
        /// the hint as OnPointerEnter does; OnSelectCardSlot fires in every mode.
        /// </summary>
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);

            SelectedCardSlot?.m_selectedIndicator?.gameObject.SetActive(false);
            SelectedCardSlot = this;

            if (InputManager.InGamepadMode)
            {
                if (m_scroller != null)
                {
                    StartCoroutine(ScrollNextFrame());
                }
                m_selectedIndicator?.gameObject.SetActive(true);
                if (m_cardsStackedGOs.Count > 0)
                {
                    if (m_newIndicator != null && m_newIndicator.activeSelf)
                    {
                        SetNewIndicator(false);
                    }

                    ShowHoverHint();
                }
            }

            OnSelectCardSlot?.Invoke();
        }

        /// <summary>
        /// Hides the hint window and gives up the static selection only if this slot still holds
        /// it.
        /// </summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            UIManager.Instance.HoverHint.HideWindow();
            if (SelectedCardSlot == this)
                SelectedCardSlot = null;

            m_selectedIndicator?.gameObject.SetActive(false);
        }

        /// <summary>
        /// Waits one frame, then gets this slot's index from StackPcUI for stack PC slots or
        /// ExploreUI for backpack slots; any other slot passes -1 to the scroller.
        /// </summary>
        private IEnumerator ScrollNextFrame()
        {
            yield return null;
            int _index = -1;
            if (m_isStackPCSlot)
            {
                _index = UIManager.Instance.StackPcUI.GetIndexBySlot(this);
            }
            else if (m_isBackpackSlot)
            {
                _index = UIManager.Instance.ExploreUI.GetIndexBySlot(this);
            }

            m_scroller.ScrollToIndex(_index);
        }
        #endregion
    }
}
