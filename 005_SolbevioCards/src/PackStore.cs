/*
 * Runs one store tile on the board: it turns dropped or held-to-pay money into packs and, when its
 * config matches the sell-store config, turns dropped card stacks into money and adventure points.
 * The StoreDroppable events feed ShowHoverHint, HideHoverHint and DropEventListener, which routes
 * a drop to SpendForPack or SellStack. The hold-to-buy path runs
 * HandleClickStarted/HandleClickFinished, then the fill coroutines, then SpentTroughtClick.
 * SpentTroughtClick and ShowPaymentHighlights both depend on GetTotalAvailableMoney to rebuild the
 * money lists first. Whether the store is usable comes from the serialized unlock flag and the
 * badge count compared against the config. The static fields s_boughtFirstPack, SellStore,
 * CurrentlySelectedStore and the two events are shared by every PackStore.
 */
using FMODUnity;
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Boards;
using Solbevio.Data;
using Solbevio.InputSystem;
using Solbevio.Localization;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using Range = Solbevio.Utilities.Range;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Solbevio.VFX.Animation;
using Solbevio.Interfaces;

namespace Solbevio.Cards
{
    public class PackStore : MonoBehaviour
    {
        [Header("State")]
        [SerializeField] private float m_leaveHoverTiming;

        [Header("Design")]
        [SerializeField] private StoreDataConfig m_storeDataConfig;
        /// <summary>
        /// Offset from the store's position where money spawns when CreateMoney gets no explicit
        /// position. This covers change from purchases and sale proceeds.
        /// </summary>
        [SerializeField] private Vector3 m_cardSpawnOffset;
        /// <summary>
        /// Added after the random x offset, so a pack lands at store position + (random x, 0, 0) +
        /// this offset.
        /// </summary>
        [SerializeField] private Vector3 m_packSpawnOffset;
        /// <summary>
        /// Debounce window for hover enter/exit. Only the last request made within this time is
        /// applied.
        /// </summary>
        [SerializeField] private float m_hoverStabilizeDelay = 0.01f;
        /// <summary>
        /// Inclusive min/max for the random horizontal pack offset in CreatePack. By default the
        /// offset is anywhere from -1.5 to 1.5.
        /// </summary>
        [SerializeField] private Vector2 m_packSpawnXRange = new Vector2(-1.5f, 1.5f);
        /// <summary>
        /// Randomized again after every adventure point spawned, so the gap between points varies.
        /// </summary>
        [SerializeField] private Range m_apSpawnInterval;
        /// <summary>
        /// Gates the money branch of DropEventListener, and Awake uses it to decide whether the
        /// cost text starts visible.
        /// </summary>
        [SerializeField] private bool m_acceptMoney;
        /// <summary>
        /// Gates the sell branch of DropEventListener. UpdateSellStoreElements changes the
        /// droppable's flags but not this field.
        /// </summary>
        [SerializeField] private bool m_acceptSellable;

        [field: SerializeField] public StoreID StoreID { get; private set; }
        public StoreDataConfig StoreDataConfig => m_storeDataConfig;

        [Header("References")]
        [SerializeField] private PackStoreUIGraphics m_packStoreUIGraphics;
        public PackStoreUIGraphics PackStoreUIGraphics => m_packStoreUIGraphics;
        [SerializeField] private StoreDroppable m_storeDroppable;
        [SerializeField] private TextMeshProUGUI m_costTMP;
        [SerializeField] private TextMeshProUGUI m_titleTMP;
        [SerializeField] private AdventurePoint m_adventurePointPrefab;
        [SerializeField] private ExploreUI m_exploreUI;
        /// <summary>
        /// Compared with Equals against the active config to decide whether this instance acts as
        /// the sell store.
        /// </summary>
        [SerializeField] private StoreDataConfig m_sellStoreConfig;
        [SerializeField] private Image m_titleBGImage;

        [Header("Responsiviness")]
        [SerializeField] private float m_standardPackTitleYPosition;
        [SerializeField] private float m_sellPackTitleYPosition;

        public bool AcceptSellable => m_acceptSellable;
        public bool IsHovered { get; private set; }
        /// <summary>
        /// True only when all three hold. For example, with the flag set, a config needing 3 badges
        /// and 2 badges earned, this is false. It also reads false whenever no config is assigned.
        /// </summary>
        public bool Unlocked => m_unlocked && 
            m_storeDataConfig != null && 
            m_currentBadgeAmount >= m_storeDataConfig.amountOfBadgesToUnlock;

        [Header("Buy trought click")]
        [SerializeField] private bool m_enableClickToBuy;
        /// <summary>
        /// Curves map normalized hold time to the progress image's fill amount. The times are
        /// clamped to at least 0.01 seconds where they are used.
        /// </summary>
        [SerializeField] private AnimationCurve m_buyFillCurve;
        [SerializeField] private AnimationCurve m_buyUnfillCurve;
        [SerializeField] private float m_buyFillAnimationTime;
        [SerializeField] private float m_buyUnfillAnimationTime;
        [SerializeField] private GameObject m_fillElementsParent;
        [SerializeField] private Image m_progressFillImage;

        [Header("Animations")]
        [SerializeField] private UIAnimationBehaviour m_hoverAnimation;
        [SerializeField] private UIAnimationBehaviour m_blinkAnimation;
        [SerializeField] private UIAnimationBehaviour m_cannotBuyAnimation;
        [SerializeField] private UIAnimationBehaviour m_titleFocusAnimations;
        [SerializeField] private AnimShaderBehavior m_gamepadOutlineAnim;


        /// <summary>
        /// Serialized starting state that TryUpdateAvailability brings back in line with the badge
        /// count.
        /// </summary>
        [SerializeField] private bool m_unlocked;
        /// <summary>
        /// Passed to CardCreator.CreatePack on each pack and then incremented, so it counts the
        /// packs this instance has created.
        /// </summary>
        private int m_packCount;
        /// <summary>
        /// Set only by OnBadgeSpawned and starts at 0, so a store needing any badges reads as
        /// locked until the first call.
        /// </summary>
        private int m_currentBadgeAmount;
        private Coroutine m_hoverDebounceCoroutine;
        private Coroutine m_purchaseRoutine;
        /// <summary>
        /// Static across all stores. The very first pack any store creates passes true as
        /// CreatePack's last argument, and every later one passes false.
        /// </summary>
        public static bool s_boughtFirstPack;
        /// <summary>
        /// Assigned in Setup to whichever instance receives the sell-store config.
        /// </summary>
        public static PackStore SellStore;
        /// <summary>
        /// Shared by the fill and unfill coroutines. Releasing mid-fill drains from the reached
        /// time, and pressing again mid-drain resumes from there instead of from zero.
        /// </summary>
        private float m_currentPurchaseTime;
        private bool m_isHoldingClick;
        private bool m_titleFocused;
        private Coroutine m_waitToHoverCoroutine;

        /// <summary>
        /// Scratch fields reused across calls. Their values only matter inside the method that last
        /// wrote them.
        /// </summary>
        private int l_stackCount;
        private int l_totalMoney;
        private int l_moneyToGet;
        private Vector3 l_packOffset;
        private AdventurePoint l_ap;
        private Vector3 l_soundPos;
        private List<Stackable> l_stackables = new List<Stackable>();
        private List<Stackable> l_moneyCards = new List<Stackable>();
        private List<Stackable> l_cardsToSell = new List<Stackable>();

        /// <summary>
        /// Static events: OnGainMoney receives the total earned from a sale, and OnBuyPack fires
        /// once per created pack.
        /// </summary>
        public static Action<int> OnGainMoney;
        public static Action OnBuyPack;


        public bool AnimatingHover => m_hoverAnimation.Animating;

        #region ValueSlots
        /// <summary>
        /// Rebuilt from scratch by every GetTotalAvailableMoney call. SpentTroughtClick consumes
        /// from these lists and ShowPaymentHighlights simulates over them, so both call it first.
        /// </summary>
        private List<StorageCard> m_storageMoneyCards = new List<StorageCard>();
        private List<Card> m_looseMoneyCards = new List<Card>();
        private List<Card> m_stackedMoneyCards = new List<Card>();
        private List<Card> m_backpackMoneyCards = new List<Card>();
        /// <summary>
        /// Board cards whose interaction indicator is currently on. ClearPaymentHighlights turns
        /// them off and empties this list.
        /// </summary>
        private List<Card> m_highlightedCards = new List<Card>();
        /// <summary>
        /// Only Backpack changes how ConsumeMoneyFromList removes a card, and only Board cards are
        /// collected by SimulateHighlightForList. Storage money goes through its own methods.
        /// </summary>
        private enum MoneySourceType
        {
            Storage,
            Backpack,
            Board
        }
        /// <summary>
        /// Pairs a stored entry with its container so ConsumeStorageMoney can call RemoveData on
        /// the right Storage.
        /// </summary>
        private struct StorageCard
        {
            public Storage Storage;
            public Storage.StoredCardData StoredCardData;
        }
        #endregion

        /// <summary>
        /// Sets the cost text visibility from m_acceptMoney before ChangeCost fills it. Setup can
        /// later override the visibility for the sell store.
        /// </summary>
        private void Awake()
        {
            m_costTMP.gameObject.SetActive(m_acceptMoney);

            ChangeCost();

            AddEventListeners();
        }

        /// <summary>
        /// Registered once in Awake, so they persist across enable/disable cycles, unlike the
        /// OnEnable subscriptions.
        /// </summary>
        private void AddEventListeners()
        {
            m_storeDroppable.onHover.AddListener(ShowHoverHint);
            m_storeDroppable.onUnhover.AddListener(HideHoverHint);
            m_storeDroppable.onReceiveCard.AddListener(DropEventListener);
        }

        private void OnEnable()
        {
            // Store availability is re-evaluated every time the stores UI opens. The store's
            // config is applied whenever its graphics raise OnSetup.
            Singleton<UIManager>.Instance.StoresUI.OnOpenStores += TryUpdateAvailability;
            m_packStoreUIGraphics.OnSetup += Setup;
        }

        private void OnDisable()
        {
            // Unsubscribing skips the UIManager when its instance is gone, but always detaches
            // from the graphics.
            if (Singleton<UIManager>.Instance != null)
            {
                Singleton<UIManager>.Instance.StoresUI.OnOpenStores -= TryUpdateAvailability;
            }

            m_packStoreUIGraphics.OnSetup -= Setup;
            // Resets focus so the next TriggerTitleFocusAnimation(true) after re-enabling plays
            // its entry animation instead of being treated as a repeat.
            m_titleFocused = false;
        }

        /// <summary>
        /// Compares against the static selection, so at most one store reports true at a time.
        /// </summary>
        [ShowNativeProperty] public bool Selected => CurrentlySelectedStore == this;

        public static PackStore CurrentlySelectedStore { get; set; }

        /// <summary>
        /// Applies a new config and refreshes everything derived from it. TryUpdateAvailability
        /// must come after the assignment because it reads the config's badge requirement.
        /// UpdateSellStoreElements runs after it, so the sell store ends with click-to-buy off even
        /// if Unlock just turned it on.
        /// </summary>
        private void Setup(StoreDataConfig p_storeConfig)
        {
            m_storeDataConfig = p_storeConfig;
            m_fillElementsParent.SetActive(false);
            ChangeCost();
            TryUpdateAvailability();
            UpdateSellStoreElements();
            
            if (m_storeDataConfig.Equals(m_sellStoreConfig))
            {
                SellStore = this;
            }
            m_titleFocused = false;
        }

        private void UpdateSellStoreElements()
        {
            bool l_isSellStore = m_storeDataConfig.Equals(m_sellStoreConfig);
            // For the sell store, the cost text is hidden, the title background shown, and the
            // droppable switched from accepting money to accepting sellable cards.
            m_costTMP.gameObject.SetActive(!l_isSellStore);
            m_titleBGImage.enabled = l_isSellStore;
            m_storeDroppable.AcceptMoney = !l_isSellStore;
            m_storeDroppable.AcceptSellable = l_isSellStore;

            if (l_isSellStore)
            {
                // First, we disable the click gesture to buy.
                m_enableClickToBuy = false;
            }
            // Keeps the title's x and swaps only its y between the two configured positions.
            m_titleTMP.rectTransform.anchoredPosition = new Vector2(m_titleTMP.rectTransform.anchoredPosition.x,
                l_isSellStore ? m_sellPackTitleYPosition : m_standardPackTitleYPosition);
        }

        private void ShowHoverHint()
        {
            // The hint needs pack data, but payment highlights are still attempted.
            // ShowPaymentHighlights itself returns for locked or sell stores.
            if (m_storeDataConfig.packData != null)
            {
                Singleton<UIManager>.Instance.HoverHint.ShowStoreHint(m_storeDataConfig, Unlocked);
            }

            ShowPaymentHighlights();
        }

        private void HideHoverHint()
        {
            Singleton<UIManager>.Instance.HoverHint.HideWindow();
            ClearPaymentHighlights();
        }

        /// <summary>
        /// A drop buys only when money is accepted, the dropped card is tagged Money and the whole
        /// stack is money. Any other drop, including money on a store with m_acceptMoney off, falls
        /// to the sell branch. That branch needs m_acceptSellable and a stack head with no
        /// CardTask, or a null head.
        /// </summary>
        private void DropEventListener(Card p_cardReceived)
        {
            if (m_acceptMoney && 
                p_cardReceived.CardBehavior.Config.Tag.HasFlag(CardTag.Money) &&
                p_cardReceived.Stackable.StackHasOnlyMoney())
            {
                m_blinkAnimation.PlayAnimations(UIAnimationType.ENTRY);
                // Availability is refreshed before spending so SpendForPack's Unlocked check uses
                // the current badge count.
                TryUpdateAvailability();
                SpendForPack(p_cardReceived.Stackable);
            }
            else
            {
                if (m_acceptSellable && p_cardReceived.Stackable.GetHeadOfStack()?.CardTask == null)
                {
                    m_blinkAnimation.PlayAnimations(UIAnimationType.ENTRY);
                    SellStack(p_cardReceived.Stackable);
                }
            }
        }

        // Here, we cover the dropping of a card that has money in it.
        private void SpendForPack(Stackable p_stackable)
        {
            // A locked store leaves the dropped cards untouched.
            if (!Unlocked) { return; }
            
            l_stackables.Clear();
            ForceLeaveAnimations();

            // GetAllInStack replaces the list, so the Clear above empties the previous list rather
            // than this one.
            l_stackables = p_stackable.GetAllInStack(); // Load Stack to list

            l_moneyCards.Clear();
            // Walks the stack backwards, so l_moneyCards holds the money cards in reverse stack
            // order.
            for (int i = l_stackables.Count - 1; i >= 0; i--)
            {
                if (l_stackables[i].Card.CardBehavior.Tag.HasFlag(CardTag.Money))
                {
                    l_moneyCards.Add(l_stackables[i]);
                }
            }

            //Sum all cards
            int l_totalMoney = 0;
            for (int i = 0; i < l_moneyCards.Count; i++)
            {
                l_totalMoney += l_moneyCards[i].CardBehavior.Config.Value;
            }

            //If we dont have enough money to buy, just return
            if (l_totalMoney < m_storeDataConfig.price)
            {
                return;
            }

            // How many packs we can make?
            int l_packAmount = l_totalMoney / m_storeDataConfig.price;
            // What will sobre :D 
            int l_remaining = l_totalMoney - (l_packAmount * m_storeDataConfig.price);

            // Here, we get rid of all to avoid losing money, but will spawn the money of the remaining at the end.
            for (int i = l_moneyCards.Count - 1; i >= 0; i--)
            {
                ConsumeCard(l_moneyCards[i]);
            }

            // Spawns the packs
            for (int i = 0; i < l_packAmount; i++)
            {
                CreatePack();
            }

            // Spawn Remaining money if that happen, if no, just continue
            if (l_remaining > 0)
            {
                CreateMoney(l_remaining);
            }
        }

        /// <summary>
        /// Sells every sellable card in the stack. Optionally spawns the proceeds at p_soldPosition
        /// instead of the store's default spot.
        /// </summary>
        public void SellStack(Stackable p_stackable, Transform p_soldPosition = null)
        {
            // The sell sound depends only on whether the passed card is sellable, not on the rest
            // of the stack.
            if(p_stackable.CardBehavior.Config.Sellable)
            {
                p_stackable.PlaySellSound();
            }
            
            // Runs the lambda over the stack starting from its head. Each card is deactivated
            // first, and non-sellable ones get default sorting back, since SellCard later
            // reactivates them instead of consuming them.
            p_stackable.GetHeadOfStack().ExecuteToStack(p_stackableToDisable =>
            {
                p_stackableToDisable.Deactivate();
                if (!p_stackableToDisable.CardBehavior.Config.Sellable)
                {
                    p_stackableToDisable.Card.Graphics.SortingToDefault();
                }
            });

            l_cardsToSell = p_stackable.GetAllInStack();

            l_totalMoney = 0;
            for (int i = 0; i < l_cardsToSell.Count; i++)
            {
                // Each card adds its sale value, which is 0 for non-sellable cards. For example,
                // two sellable cards priced 2 and 3 plus one unsellable card yield one money card
                // worth 5.
                SellCard(l_cardsToSell[i], out l_moneyToGet);
                l_totalMoney += l_moneyToGet;
            }

            // Money and the OnGainMoney event appear only when something earned value.
            if (l_totalMoney > 0)
            {
                CreateMoney(l_totalMoney, p_soldPosition);
                OnGainMoney?.Invoke(l_totalMoney);
            }

            // Drops any hover state after the stack disappears from under the cursor.
            ForceLeaveAnimations();
        }

        /// <summary>
        /// A card with Equipment sells for that equipment's value at its current level. Otherwise
        /// the rarity manager prices it from config and rarity. Adventure points always come from
        /// the rarity manager.
        /// </summary>
        private void SellCard(Stackable p_stackable, out int p_money)
        {
            p_money = 0;

            if (p_stackable.CardBehavior.Config.Sellable)
            {
                if(p_stackable.Card.Equipment != null)
                    p_money = p_stackable.Card.Equipment.ValueAtCurrentLevel;
                else
                    p_money = Singleton<CardRarityManager>.Instance.GetCardPrice(p_stackable.CardBehavior.Config, p_stackable.Card.Rarity);

                EarnAp(Singleton<CardRarityManager>.Instance.GetCardAP(p_stackable.CardBehavior.Config, p_stackable.Card.Rarity));

                ConsumeCard(p_stackable);
            }
            else
            {
                // Non-sellable cards stay on the board and are reactivated after the deactivation
                // pass in SellStack.
                p_stackable.Activate();
            }
        }

        private void CreateMoney(int p_value, Transform p_soldPosition = null)
        {
            // With no sold position, money spawns at the store's position plus m_cardSpawnOffset.
            Singleton<CardCreator>.Instance.CreateMoney(
                p_value,
                p_soldPosition == null ? transform.position + m_cardSpawnOffset : p_soldPosition.position);
        }

        /// <summary>
        /// Stores the new badge total, re-runs the graphics setup when a config exists, then
        /// re-checks lock state against the new count.
        /// </summary>
        public void OnBadgeSpawned(int p_currentAmount)
        {
            m_currentBadgeAmount = p_currentAmount;
            if (m_storeDataConfig != null)
            {
                m_packStoreUIGraphics.Setup(m_storeDataConfig);
            }

            TryUpdateAvailability();
        }

        /// <summary>
        /// Only flips the flag on a mismatch. With 2 badges needed and 1 earned, an unlocked store
        /// locks. Once it reaches 2, a locked store unlocks. It dereferences the config, so one
        /// must be assigned.
        /// </summary>
        private void TryUpdateAvailability()
        {
            if (m_unlocked && m_currentBadgeAmount < m_storeDataConfig.amountOfBadgesToUnlock)
            {
                Lock();
            }
            else if (!m_unlocked && m_currentBadgeAmount >= m_storeDataConfig.amountOfBadgesToUnlock)
            {
                Unlock();
            }

            // The graphics receive the combined Unlocked value, not just the flag.
            m_packStoreUIGraphics.Unlocked = Unlocked;
            m_packStoreUIGraphics.UpdateUnlocked(m_storeDataConfig);
            ChangeCost();
        }

        private void Lock()
        {
            m_unlocked = false;
            m_enableClickToBuy = false;
        }

        private void Unlock()
        {
            m_unlocked = true;
            m_enableClickToBuy = true;
        }

        /// <summary>
        /// Locked stores show "?" instead of the price. Unlocked stores show the price prefixed
        /// with a dollar sign.
        /// </summary>
        private void ChangeCost()
        {
            m_costTMP.text = Unlocked ? $"${m_storeDataConfig.price}" : "?";
        }

        /// <summary>
        /// Detaches the card from its stack and keeps it drawn on top with its layer locked during
        /// the sold animation. Its collider is disabled so it can't be grabbed or dropped on while
        /// despawning. The despawn callback releases the layer lock.
        /// </summary>
        private void ConsumeCard(Stackable p_stackable)
        {
            p_stackable.RemoveFromMiddleStack(true);
            p_stackable.Graphics.SortingToTop();
            p_stackable.Graphics.IsLayerChangeLocked = true;
            p_stackable.Card.PhysicalCollision.Collider.enabled = false;
            p_stackable.Card.Despawn(p_stackable.Card.SoldAnim, () => p_stackable.Graphics.IsLayerChangeLocked = false, false);
        }

        private void CreatePack()
        {
            l_packOffset = Vector3.zero;
            // Only x is randomized. The rest of the offset comes from m_packSpawnOffset.
            l_packOffset.x = UnityEngine.Random.Range(m_packSpawnXRange.x, m_packSpawnXRange.y);
            l_packOffset += m_packSpawnOffset;

            Singleton<CardCreator>.Instance.CreatePack(
                m_storeDataConfig.packData,
                transform.position + l_packOffset,
                m_packCount, false, !s_boughtFirstPack);

            // Set after the call, so only the very first pack is created with the first-pack
            // argument true.
            s_boughtFirstPack = true;

            m_packCount++;
            OnBuyPack?.Invoke();
        }

        /// <summary>
        /// The coroutine runs on the UIManager, so its lifetime follows the UIManager's GameObject
        /// rather than this store's. Zero or negative amounts spawn nothing.
        /// </summary>
        private void EarnAp(int p_amount)
        {
            if (p_amount > 0)
            {
                Singleton<UIManager>.Instance.StartCoroutine(SpawnApsCoroutine(p_amount));
            }
        }

        /// <summary>
        /// Spawns one adventure point per unit, parented to this store. Each point travels from the
        /// store's RectTransform to the adventure-point counter and grants exactly 1 point when it
        /// arrives.
        /// </summary>
        private IEnumerator SpawnApsCoroutine(int p_amount)
        {
            for (int i = 0; i < p_amount; i++)
            {
                l_ap = Singleton<InstantiatorManager>.Instance.Instantiate<AdventurePoint>(m_adventurePointPrefab, transform);

                l_ap.Initialize(
                    GetComponent<RectTransform>(),
                    Singleton<UIManager>.Instance.GetAdventurePointsRT());

                l_ap.onReachTarget.AddListener(ReceiveAp);

                // Also waits after the last spawn, which only delays the coroutine's end.
                yield return new WaitForSeconds(m_apSpawnInterval.Randomize());
            }
        }
        
        /// <summary>
        /// Plays the coin sound at the counter's position with z flattened to 0, adds a single
        /// point, and plays the explore UI's receive animation.
        /// </summary>
        private void ReceiveAp()
        {
            l_soundPos = Singleton<UIManager>.Instance.GetAdventurePointsRT().position;
            l_soundPos.z = 0;
            Singleton<AudioManager>.Instance?.Play(SFX.Coin, l_soundPos, false);

            Singleton<GameDataManager>.Instance.AddAdventurePoints(1);
            Singleton<UIManager>.Instance.ExploreUI.PlayReceivedApAnimation();
        }

        /// <summary>
        /// Restarting the debounce means the latest request wins. An enter followed by an exit
        /// within m_hoverStabilizeDelay applies only the exit.
        /// </summary>
        public void PlayHoverEnterAnimation()
        {
            if (m_hoverDebounceCoroutine != null)
            {
                StopCoroutine(m_hoverDebounceCoroutine);
            }

            m_hoverDebounceCoroutine = StartCoroutine(DebounceHover(true));
        }

        public void PlayHoverExitAnimation()
        {
            if (m_hoverDebounceCoroutine != null)
            {
                StopCoroutine(m_hoverDebounceCoroutine);
            }

            m_hoverDebounceCoroutine = StartCoroutine(DebounceHover(false));
        }

        private IEnumerator DebounceHover(bool p_state)
        {
            yield return new WaitForSeconds(m_hoverStabilizeDelay);
            // Cleared before applying so ForceLeaveAnimations and ForceEnterAnimations don't stop
            // a coroutine that has already finished.
            m_hoverDebounceCoroutine = null;

            if (p_state)
            {
                ApplyHoverEnterAnimation();
            }
            else
            {
                ApplyHoverExitAnimation();
            }
        }

        /// <summary>
        /// Marks the store hovered, shows payment highlights and restarts the entry animation. If
        /// the pointer left while entry was playing, the completion callback schedules a LEAVE
        /// after m_leaveHoverTiming so the tile doesn't stay raised.
        /// </summary>
        private void ApplyHoverEnterAnimation()
        {
            IsHovered = true;
            ShowPaymentHighlights();

            if (m_hoverAnimation != null)
            {
                if (m_hoverAnimation.Animating)
                {
                    m_hoverAnimation.StopAllAnimations();
                }

                m_hoverAnimation.PlayAnimations(UIAnimationType.ENTRY, () =>
                {
                    if (!IsHovered)
                    {
                        if (m_waitToHoverCoroutine != null) { StopCoroutine(m_waitToHoverCoroutine); }
                        m_waitToHoverCoroutine = StartCoroutine(WaitToHover(UIAnimationType.LEAVE));
                    }
                });
            }
        }

        /// <summary>
        /// Mirror of the enter path. If hover came back during the leave animation, the callback
        /// schedules an ENTRY after m_leaveHoverTiming.
        /// </summary>
        private void ApplyHoverExitAnimation()
        {
            IsHovered = false;
            ClearPaymentHighlights();

            if (m_hoverAnimation != null)
            {
                if (m_hoverAnimation.Animating)
                {
                    m_hoverAnimation.StopAllAnimations();
                }

                m_hoverAnimation.PlayAnimations(UIAnimationType.LEAVE, () =>
                {
                    if (IsHovered)
                    {
                        if (m_waitToHoverCoroutine != null) { StopCoroutine(m_waitToHoverCoroutine); }
                        m_waitToHoverCoroutine = StartCoroutine(WaitToHover(UIAnimationType.ENTRY));
                    }
                });
            }
        }

        /// <summary>
        /// Plays the requested hover animation after the delay, without re-checking IsHovered.
        /// </summary>
        private IEnumerator WaitToHover(UIAnimationType p_hoverAnimType)
        {
            yield return new WaitForSeconds(m_leaveHoverTiming);
            m_waitToHoverCoroutine = null;
            m_hoverAnimation.PlayAnimations(p_hoverAnimType);
        }

        /// <summary>
        /// Cancels both pending hover coroutines so a delayed enter can't replay after a purchase
        /// or sale. Plays LEAVE on the title and hover animations. It leaves payment highlights in
        /// place.
        /// </summary>
        private void ForceLeaveAnimations()
        {
            IsHovered = false;
            m_titleFocused = false;

            if (m_hoverDebounceCoroutine != null)
            {
                StopCoroutine(m_hoverDebounceCoroutine);
                m_hoverDebounceCoroutine = null;
            }

            if (m_waitToHoverCoroutine != null)
            {
                StopCoroutine(m_waitToHoverCoroutine);
                m_waitToHoverCoroutine = null;
            }

            m_titleFocusAnimations?.PlayAnimations(UIAnimationType.LEAVE);

            m_hoverAnimation.PlayAnimations(UIAnimationType.LEAVE);
        }

        /// <summary>
        /// Shows the hover entry state immediately, skipping the debounce. It does not set payment
        /// highlights.
        /// </summary>
        public void ForceEnterAnimations()
        {
            IsHovered = true;

            if (m_hoverDebounceCoroutine != null)
            {
                StopCoroutine(m_hoverDebounceCoroutine);
                m_hoverDebounceCoroutine = null;
            }

            if (m_waitToHoverCoroutine != null)
            {
                StopCoroutine(m_waitToHoverCoroutine);
                m_waitToHoverCoroutine = null;
            }

            m_hoverAnimation.PlayAnimations(UIAnimationType.ENTRY);
        }


        public void HandleClickStarted()
        {
            // Ignored while click-to-buy is off or the store is locked.
            if (!m_enableClickToBuy || !Unlocked)
                return;

            m_isHoldingClick = true;
            m_fillElementsParent.SetActive(true);

            // Any running fill or unfill is stopped, and the fill resumes from the current
            // m_currentPurchaseTime.
            if (m_purchaseRoutine != null)
                StopCoroutine(m_purchaseRoutine);

            m_purchaseRoutine = StartCoroutine(FillPurchaseRoutine());
        }

        public void HandleClickFinished()
        {
            // If the store locked during the hold, release returns here and no unfill starts.
            if (!m_enableClickToBuy || !Unlocked)
                return;

            m_isHoldingClick = false;

            if (m_purchaseRoutine != null)
                StopCoroutine(m_purchaseRoutine);

            m_purchaseRoutine = StartCoroutine(UnfillPurchaseRoutine());
        }

        /// <summary>
        /// Advances the shared time until it reaches the fill time, clamped to at least 0.01
        /// seconds so the division stays valid. With a 1 second fill, holding 0.5 seconds evaluates
        /// the curve at 0.5. On completion it resets the time and visuals before attempting the
        /// purchase.
        /// </summary>
        private IEnumerator FillPurchaseRoutine()
        {
            float l_animationTime = Mathf.Max(0.01f, m_buyFillAnimationTime);

            while (m_currentPurchaseTime < l_animationTime)
            {
                m_currentPurchaseTime += Time.deltaTime;

                float l_normalized = m_currentPurchaseTime / l_animationTime;
                float l_curveValue = m_buyFillCurve.Evaluate(l_normalized);

                m_progressFillImage.fillAmount = l_curveValue;

                yield return null;
            }

            m_currentPurchaseTime = 0;
            m_progressFillImage.fillAmount = 0;
            m_fillElementsParent.SetActive(false);
            SpentTroughtClick();
        }

        /// <summary>
        /// Drains the progress at a rate that makes a full bar empty in the unfill time. With a 1
        /// second fill and 0.25 second unfill the rate is 4, so 0.5 seconds of progress drains in
        /// 0.125 seconds. The fill scales down from the amount shown at release. If the time is
        /// already 0 the loop is skipped, so the division by the start time never runs.
        /// </summary>
        private IEnumerator UnfillPurchaseRoutine()
        {
            float l_buyAnimTime = Mathf.Max(0.01f, m_buyFillAnimationTime);
            float l_unfillTime = Mathf.Max(0.01f, m_buyUnfillAnimationTime);

            float l_unfillRate = l_buyAnimTime / l_unfillTime;

            float l_startPurchaseTime = m_currentPurchaseTime;
            float l_startFillAmount = m_progressFillImage.fillAmount;

            while (m_currentPurchaseTime > 0)
            {
                m_currentPurchaseTime -= Time.deltaTime * l_unfillRate;

                float l_normalized = m_currentPurchaseTime / l_startPurchaseTime;
                float l_curveValue = m_buyUnfillCurve.Evaluate(l_normalized);

                m_progressFillImage.fillAmount = l_startFillAmount * l_curveValue;

                yield return null;
            }

            m_currentPurchaseTime = 0;
            m_progressFillImage.fillAmount = 0;
            m_fillElementsParent.SetActive(false);
        }

        #region ClickToPurchasePack
        /// <summary>
        /// Buys one pack from every money source the player holds. It rebuilds the lists, checks
        /// the total against the price, consumes cards in priority order until the price is
        /// covered, and returns any overshoot as change.
        /// </summary>
        public void SpentTroughtClick()
        {
            if (!Unlocked)
                return;

            ClearPaymentHighlights();

            // GetTotalAvailableMoney must run here because the consume steps below read the lists
            // it fills.
            if (GetTotalAvailableMoney() < m_storeDataConfig.price)
            {
                m_cannotBuyAnimation.PlayEnteryAnimations();
                return;
            }
            
            m_blinkAnimation.PlayEnteryAnimations();

            int l_currentBalance = 0;
            int l_targetCost = m_storeDataConfig.price;

            // Sorted by ascending depth. The consume loops walk from the end, so the most deeply
            // stacked money cards are taken first.
            m_stackedMoneyCards.Sort((a, b) => GetStackDepth(a.Stackable).CompareTo(GetStackDepth(b.Stackable)));

            // Board (Loose) -> Board (Stacked) -> Storage -> Backpack
            // It will consume cards from these sources only if the card above are somehow empty.
            l_currentBalance += ConsumeMoneyFromList(m_looseMoneyCards, ref l_targetCost, MoneySourceType.Board);
            if (l_targetCost > 0) l_currentBalance += ConsumeMoneyFromList(m_stackedMoneyCards, ref l_targetCost, MoneySourceType.Board);
            if (l_targetCost > 0) l_currentBalance += ConsumeStorageMoney(m_storageMoneyCards, ref l_targetCost);
            if (l_targetCost > 0) l_currentBalance += ConsumeMoneyFromList(m_backpackMoneyCards, ref l_targetCost, MoneySourceType.Backpack);

            // Each list's last card may overshoot the price. For example, price 5 with loose cards
            // worth 3 and 3 consumes 6, and 1 comes back as change.
            int l_changeMoney = l_currentBalance - m_storeDataConfig.price;

            CreatePack();
            if (l_changeMoney > 0)
            {
                CreateMoney(l_changeMoney);
            }

            // Highlights were cleared at the start, so they are rebuilt for the next purchase
            // while the pointer stays over the store.
            if(IsHovered)
                ShowPaymentHighlights();

        }

        /// <summary>
        /// Counts Parent links up to the top. A loose card gives 0, and a card resting on two
        /// others gives 2.
        /// </summary>
        private int GetStackDepth(Stackable p_stackable)
        {
            int l_depth = 0;
            Stackable l_current = p_stackable;
            while (l_current.Parent != null)
            {
                l_depth++;
                l_current = l_current.Parent;
            }
            return l_depth;
        }

        /// <summary>
        /// Rebuilds all four money lists and returns their combined value. It scans storages'
        /// stored entries, backpack slots, then board money cards. Board cards are split into loose
        /// ones and ones in stacks of more than one card.
        /// </summary>
        private int GetTotalAvailableMoney()
        {
            int l_total = 0;

            m_storageMoneyCards.Clear();
            m_looseMoneyCards.Clear();
            m_stackedMoneyCards.Clear();
            m_backpackMoneyCards.Clear();

            List<Card> l_storages = Singleton<CardsInBoardManager>.Instance.GetStoragesCards(true);

            for (int i = 0; i < l_storages.Count; i++)
            {
                Storage l_storage = l_storages[i].StorageComponent;

                for (int j = 0; j < l_storage.StoredCardDatasRef.Count; j++)
                {
                    Storage.StoredCardData l_data = l_storage.StoredCardDatasRef[j];

                    if (l_data.CardDataConfig.Tag.HasFlag(CardTag.Money))
                    {
                        m_storageMoneyCards.Add(new StorageCard { Storage = l_storage, StoredCardData = l_data });
                        l_total += l_data.CardDataConfig.Value;
                    }
                }
            }

            List<(ICard, GameObject)> l_backpackCards = Singleton<UIManager>.Instance.GetCardsGOsFromBackpackSlots();

            for (int i = 0; i < l_backpackCards.Count; i++)
            {
                Card l_card = l_backpackCards[i].Item1 as Card;
                if (l_card != null && l_card.CardBehavior != null && l_card.CardBehavior.Tag.HasFlag(CardTag.Money))
                {
                    m_backpackMoneyCards.Add(l_card);
                    l_total += l_card.CardBehavior.Config.Value;
                }
            }

            List<Card> l_boardCards = Singleton<CardsInBoardManager>.Instance.GetCards(CardTag.Money, true);

            for (int i = 0; i < l_boardCards.Count; i++)
            {
                Card l_card = l_boardCards[i];

                // A card already counted from the backpack is skipped so its value isn't added
                // twice.
                if (!m_backpackMoneyCards.Contains(l_card))
                {
                    if (l_card.Stackable.StackCount() > 1)
                    {
                        m_stackedMoneyCards.Add(l_card);
                    }
                    else
                    {
                        m_looseMoneyCards.Add(l_card);
                    }

                    l_total += l_card.CardBehavior.Config.Value;
                }
            }

            return l_total;
        }

        /// <summary>
        /// Consumes from the end of the list until the target is covered, lowering the target by
        /// each card's full value. It returns the total consumed, which can exceed the target.
        /// Backpack cards are first removed from every backpack slot.
        /// </summary>
        private int ConsumeMoneyFromList(List<Card> p_list, ref int p_targetAmount, MoneySourceType p_source)
        {
            int l_consumed = 0;

            for (int i = p_list.Count - 1; i >= 0; i--)
            {
                if (p_targetAmount <= 0) break;

                Card l_card = p_list[i];
                int l_val = l_card.CardBehavior.Config.Value;

                if (p_source == MoneySourceType.Backpack)
                {
                    List<CardSlot> l_backpackSlots = Singleton<UIManager>.Instance.BackPackSlots;
                    for (int j = 0; j < l_backpackSlots.Count; j++)
                    {
                        l_backpackSlots[j].RemoveSpecificCard(l_card);
                    }
                }

                ConsumeCard(l_card.Stackable);

                l_consumed += l_val;
                p_targetAmount -= l_val;
            }

            return l_consumed;
        }

        /// <summary>
        /// Stored money has no board card to despawn, so each entry is just removed from its
        /// Storage, again from the end of the list with overshoot allowed.
        /// </summary>
        private int ConsumeStorageMoney(List<StorageCard> p_list, ref int p_targetAmount)
        {
            int l_consumed = 0;

            for (int i = p_list.Count - 1; i >= 0; i--)
            {
                if (p_targetAmount <= 0) break;

                StorageCard l_item = p_list[i];
                int l_val = l_item.StoredCardData.CardDataConfig.Value;

                l_item.Storage.RemoveData(l_item.StoredCardData);

                l_consumed += l_val;
                p_targetAmount -= l_val;
            }

            return l_consumed;
        }

        #endregion
        /// <summary>
        /// Marks the board money cards a purchase could use while hovering. Nothing is shown for
        /// locked or sell stores, or when total money is below the price.
        /// </summary>
        private void ShowPaymentHighlights()
        {
            ClearPaymentHighlights();


            if (!Unlocked || m_storeDataConfig == null)
            {
                return;
            }

            if (m_storeDataConfig.Equals(m_sellStoreConfig))
            {
                return;
            }

            if (GetTotalAvailableMoney() >= m_storeDataConfig.price)
            {
                int l_targetCost = m_storeDataConfig.price;


                m_stackedMoneyCards.Sort((a, b) =>
                    GetStackDepth(a.Stackable).CompareTo(GetStackDepth(b.Stackable))
                );

                // Storage value counts first, then loose and stacked board cards. Backpack cards
                // are not part of the simulation.
                SimulateHighlightForStorage(m_storageMoneyCards, ref l_targetCost);
                if (l_targetCost > 0) SimulateHighlightForList(m_looseMoneyCards, ref l_targetCost, MoneySourceType.Board);
                if (l_targetCost > 0) SimulateHighlightForList(m_stackedMoneyCards, ref l_targetCost, MoneySourceType.Board);


                for (int i = 0; i < m_highlightedCards.Count; i++)
                {
                    if (m_highlightedCards[i] != null && m_highlightedCards[i].Draggable != null)
                    {
                        m_highlightedCards[i].Draggable.ShowInteractionIndicator(true);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the list like ConsumeMoneyFromList but only lowers the target. Board cards reached
        /// before the target hits zero are added to the highlight list once each.
        /// </summary>
        private void SimulateHighlightForList(List<Card> p_list, ref int p_targetAmount, MoneySourceType p_source)
        {
            for (int i = p_list.Count - 1; i >= 0; i--)
            {
                if (p_targetAmount <= 0) break;

                Card l_card = p_list[i];
                int l_val = l_card.CardBehavior.Config.Value;

                if (p_source == MoneySourceType.Board && !m_highlightedCards.Contains(l_card))
                {
                    m_highlightedCards.Add(l_card);
                }

                p_targetAmount -= l_val;
            }
        }

        /// <summary>
        /// Storage entries lower the target without being highlighted, since they have no card on
        /// the board.
        /// </summary>
        private void SimulateHighlightForStorage(List<StorageCard> p_list, ref int p_targetAmount)
        {
            for (int i = p_list.Count - 1; i >= 0; i--)
            {
                if (p_targetAmount <= 0) break;
                p_targetAmount -= p_list[i].StoredCardData.CardDataConfig.Value;
            }
        }

        /// <summary>
        /// Turns off every recorded indicator and empties the list, skipping cards or Draggables
        /// that are null.
        /// </summary>
        private void ClearPaymentHighlights()
        {
            for (int i = 0; i < m_highlightedCards.Count; i++)
            {
                if (m_highlightedCards[i] != null && m_highlightedCards[i].Draggable != null)
                {
                    m_highlightedCards[i].Draggable.ShowInteractionIndicator(false);
                }
            }
            m_highlightedCards.Clear();
        }

        public void TriggerTitleFocusAnimation(bool p_state)
        {
            // Do not trigger the animation if the StoreUI is NOT visible (because of responsive and the opacity behavior)
            if (!Singleton<UIManager>.Instance.StoresUI.IsSellStoreVisible)
            {
                // Focus is reset even when nothing plays, so the next call once the sell store is
                // visible isn't treated as a repeat.
                m_titleFocused = false;
                return;
            }
            // If state is the same, will not trigger the animation
            if(m_titleFocused == p_state)
            {
                return;
            }

            m_titleFocused = p_state;
            m_titleFocusAnimations.PlayAnimations(p_state ? UIAnimationType.ENTRY : UIAnimationType.LEAVE);

            // The stores UI can make focus changes also drive the debounced hover animations.
            if (Singleton<UIManager>.Instance.StoresUI.FocusAlsoTriggerStoreHover)
            {
                if (p_state)
                {
                    PlayHoverEnterAnimation();
                }
                else
                {
                    PlayHoverExitAnimation();
                }
            }
        }

        /// <summary>
        /// Becomes the static selection, then shows the hint, highlights and hover entry. The
        /// gamepad outline plays only in gamepad mode.
        /// </summary>
        public void Select()
        {
            CurrentlySelectedStore = this;

            ShowHoverHint();
            PlayHoverEnterAnimation();

            if (InputManager.InGamepadMode)
            {
                m_gamepadOutlineAnim?.PlayAnimations(ShaderAnimationType.ENTRY);
            }
        }

        /// <summary>
        /// Clears the static selection regardless of which store held it. A hold in progress is
        /// released here, so the progress bar drains instead of completing a purchase.
        /// </summary>
        public void Deselect()
        {
            CurrentlySelectedStore = null;

            HideHoverHint();
            PlayHoverExitAnimation();

            if (m_isHoldingClick)
            {
                HandleClickFinished();
            }

            if (InputManager.InGamepadMode)
            {
                m_gamepadOutlineAnim?.PlayAnimations(ShaderAnimationType.LEAVE);
            }
        }
    }
}
