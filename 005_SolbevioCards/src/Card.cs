/*
 * Drives one board card by tying its serialized parts (dragging, stacking, fighter, graphics,
 * collision, soot, wobble and audio) to the game's managers and UI. DefineCardData builds the
 * card: it creates or re-initialises the CardBehavior, applies rarity, uses, graphics and combat
 * setup, subscribes the part events, plays the appear animation and decides the soot state. After
 * that, Draggable and Stackable events carry the runtime flow: hover builds hint windows, grab
 * detaches and pauses the stack task, move finds the best drop target, and release drops into UI
 * slots, stacks, captures, swaps fighters or starts combat. Removal goes through Despawn into
 * DespawnActions, and ResetInstance clears every attached component back to a blank card. Save
 * writes keys under a caller-given prefix. Load must run on each card before CreateLoadedStacks,
 * LoadFight and LoadTrainer, which take the full loaded card list and rely on the stack ID, place
 * and count fields that Load or SetStackParameters fill in.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using Solbevio.Adaptors;
using Solbevio.Save;
using Solbevio.Utilities;
using Solbevio.Boards;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.VFX.Animation;
using Solbevio.Combat;
using Solbevio.InputSystem;
using Solbevio.UI;

namespace Solbevio.Cards
{
    public partial class Card : MonoBehaviour, IInstance, ICard
    {
        /// <summary>
        /// Collaborators wired in the inspector. Most methods dereference m_stackable, m_draggable,
        /// m_cardGraphics, m_physicalCollision, m_sootBehaviour and m_wobbleEffectBehaviour without
        /// a null check, so a prefab lacking any of them fails on first use.
        /// </summary>
        [Header("References")]
        [SerializeField] Draggable m_draggable = null;
        [SerializeField] Stackable m_stackable = null;
        [SerializeField] AbilityBehaviour m_abilityBehaviour;
        [SerializeField] CardSootBehavior m_sootBehaviour;
        [SerializeField] CardGraphics m_cardGraphics = null;
        [SerializeField] CardCollision m_physicalCollision = null;
        /// <summary>
        /// Optional: a card with no fighter is a non-combat card, and every fighter-dependent path
        /// checks for null first. It is also saved with the card.
        /// </summary>
        [SerializeField][SaveSerializable] private Fighter m_fighter = null;
        [SerializeField] TransformAnimator m_transformAnimator = null;
        /// <summary>
        /// Stack rules swapped in by MakeInactive so that an inactive (grey) card accepts a
        /// restricted set of stacks.
        /// </summary>
        [SerializeField] StackDataConfig m_inactiveStackDataConfig = null;
        /// <summary>
        /// Layer mask for the overlap query in CheckStackValidCollision; only colliders on these
        /// layers can become drop targets.
        /// </summary>
        [SerializeField] LayerMask m_layer = 0;
        [SerializeField] Solbevio.Audio.CardAudioPlayer m_audioPlayer = null;
        [SerializeField] private EquipmentBehavior m_equipmentBehaviour = null;
        [SerializeField] private RouteMechanicsBehavior m_routeMechanicsBehavior = null;
        [SerializeField] private CardWobbleEffectBehaviour m_wobbleEffectBehaviour = null;
        [SerializeField] private AnimShaderBehavior m_midWobbleEffectBehaviour = null;
        [SerializeField] ObjectAnimationBehaviour m_appearAnim;
        [SerializeField] ExecuteInOrderAnim m_disappearAnim;
        [SerializeField] ObjectAnimationBehaviour m_alertAnim;
        [SerializeField] ObjectAnimationBehaviour m_missionCompletedAnimation;
        [SerializeField] ExecuteInOrderAnim m_soldAnim;
        [SerializeField] ObjectAnimationBehaviour m_leaderDefeatedAnimation;
        /// <summary>
        /// Tint applied to the owned house's hover indicator while this card is hovered, dragged or
        /// grabbed.
        /// </summary>
        [SerializeField] Color m_houseLinkColor;
        [SerializeField] ObjectAnimationBehaviour m_purificationAnim;
        [SerializeField] CardHoldFeedbackBehaviour m_holdFeedbackBehaviour;

        [Header("References VFX")]
        [SerializeField] private List<SpriteRenderer> m_dissolveRenderers = new List<SpriteRenderer>();

        [Header("Configs")]
        [SerializeField] DropsByLevelPatternConfig m_dropsByLevel = null;
        [SerializeField] DropsByLevelPatternConfig m_sootDropsByLevel = null;


        /// <summary>
        /// OnFinishAppearAnim is raised only by the appear animation started in DefineCardData, not
        /// by PlayAppearAnimation. onDespawn and onRevealBlueprint are cleared in DespawnActions,
        /// and ResetInstance treats a still-set onDespawn as a sign that despawn work has not yet
        /// run.
        /// </summary>
        public System.Action<Card> OnFinishAppearAnim;
        public System.Action<BlueprintCardDataConfig> onRevealBlueprint;
        public System.Action<Card, bool> onDespawn;

        /// <summary>
        /// Runtime components attached by other systems. ResetInstance destroys each one that is
        /// present and nulls the field.
        /// </summary>
        [SaveSerializable] private CardBehavior m_cardBehavior = null;
        [SaveSerializable] private Mission m_mission = null;
        [SaveSerializable] private Trainer m_trainerComponent = null;
        [SaveSerializable] private TeamMemberHouse m_houseComponent = null;
        [SaveSerializable] private Storage m_storageComponent = null;
        [SaveSerializable] private RadioComponent m_radioComponent = null;
        [SaveSerializable] private Trader m_traderComponent = null;
        [SaveSerializable] private RouteBlock m_routeBlockComponent = null;
        /// <summary>
        /// Drop target under the dragged card, recomputed on every move by
        /// CheckStackValidCollision. The previous value lets TryShowStackIndicator turn off
        /// indicators only when the target changes.
        /// </summary>
        private IDroppable m_droppableHovered = null;
        private IDroppable m_previousDroppableHovered = null;
        /// <summary>
        /// Uses left. Go through the RemainingUses property so that the structure-uses graphic
        /// refreshes.
        /// </summary>
        [SaveSerializable] private int m_remainingUses = 0;
        [SaveSerializable] private bool m_usable = true;
        [SaveSerializable] private bool m_isBeingCaptured = false;
        [SaveSerializable] private TeamMemberHouse m_ownedHouse = null;
        /// <summary>
        /// Stack ID is the instance ID of the head Stackable at save time, or 0 for a lone card.
        /// Place and count record where the card sat. CreateLoadedStacks regroups cards by matching
        /// these values.
        /// </summary>
        [SaveSerializable] private int m_stackID = 0;
        [SaveSerializable] private int m_stackPlace = 0;
        [SaveSerializable] private int m_stackCount = 0;
        [SaveSerializable] private CardRarity m_cardRarity = CardRarity.NORMAL;
        /// <summary>
        /// Egg data saved only when its CardDataConfig is set; ResetInstance clears it field by
        /// field.
        /// </summary>
        [SaveSerializable] private EggStats m_eggStats = default;

        /// <summary>
        /// If true, this card should not be saved
        /// </summary>
        public bool DontSave { get; set; } = false;
        public Solbevio.Audio.CardAudioPlayer AudioPlayer => m_audioPlayer;
        /// <summary>
        /// Set from the config in DefineCardData and played there and when inspecting.
        /// </summary>
        public FMODUnity.EventReference CardAudio { get; private set; }
        public CardHoldFeedbackBehaviour HoldFeedback => m_holdFeedbackBehaviour;

        /// <summary>
        /// True only while a lone egg card hovers a tent (set in TryShowStackIndicator).
        /// TryDropInUI ignores backpack and PC slots while this is set.
        /// </summary>
        private bool m_isOverTent = false;
        public bool IsOverTent => m_isOverTent;
        public bool CanFight => m_fighter != null && m_fighter.CanFight;
        public int CardID => m_cardBehavior.CardID;
        public bool InspectLocked { get; set; } = false;
        public CardRarity Rarity => m_cardRarity;
        public Bounds Bounds => m_cardGraphics.Bounds;
        public Bounds PriceBounds => m_cardGraphics.PriceBounds;
        /// <summary>
        /// A corrupted card always reports Soot, whatever its config says. A card without a
        /// behaviour reports None.
        /// </summary>
        public Element Element
        {
            get
            {
                if (Corrupted)
                {
                    return Element.Soot;
                }
                // Corrupted reads m_sootBehaviour directly, so this getter needs the soot
                // behaviour assigned even when the card behaviour is null.
                return m_cardBehavior != null ? m_cardBehavior.Config.Element : Element.None;
            }
        }
        public bool Despawning => m_despawning;
        public EggStats EggStatsValue => m_eggStats;
        /// <summary>
        /// True from the start of Despawn until the end of DespawnActions. It blocks inspecting and
        /// makes release interactions skip this card as a stack target.
        /// </summary>
        private bool m_despawning = false;
        public RouteMechanicsBehavior RouteMechanicsBehavior => m_routeMechanicsBehavior;
        /// <summary>
        /// Handle of the running HouseHoverUpdateCoroutine, kept so that hover and unhover can stop
        /// it; only one runs at a time.
        /// </summary>
        private Coroutine m_houseHoverCoroutine = null;

        #region ICard Getters
        /// <summary>
        /// Builds a new list on every call. Without a house component it returns an empty list,
        /// never null.
        /// </summary>
        public List<ICard> SolbeviosHoused => m_houseComponent != null ? m_houseComponent.Owners.ConvertAll(p_card => (ICard)p_card) : new List<ICard>();
        public CardGraphics Graphics => m_cardGraphics;
        public Draggable Draggable => m_draggable;
        public Stackable Stackable => m_stackable;
        public Fighter Fighter => m_fighter;
        public FighterData FighterData => m_fighter != null ? m_fighter.GetFighterData() : null;
        public Transform Transform => transform;

        #endregion

        public CardBehavior CardBehavior => m_cardBehavior;
        public AbilityBehaviour AbilityBehaviour { get => m_abilityBehaviour; set => m_abilityBehaviour = value; }
        public Storage StorageComponent
        {
            get => m_storageComponent;
            set => m_storageComponent = value;
        }
        public RadioComponent RadioComponent
        {
            get => m_radioComponent;
            set => m_radioComponent = value;
        }

        public EquipmentBehavior EquipmentBehavior => m_equipmentBehaviour;
        public CardCollision PhysicalCollision => m_physicalCollision;
        public TransformAnimator TransformAnimator => m_transformAnimator;
        /// <summary>
        /// Both read the Stackable links: StackCount delegates to the Stackable, and the tip is the
        /// card with no child above it.
        /// </summary>
        public int StackCount => m_stackable.StackCount();
        /// <summary>
        /// Shown read-only in the inspector; set by equipment code through the Equipment property
        /// and destroyed by ResetInstance.
        /// </summary>
        [SerializeField][ReadOnly] private Equipment m_equipment = null;
        public bool IsTipOfStack => m_stackable.Child == null;
        public bool IsFighting => m_fighter != null && m_fighter.IsFighting;
        /// <summary>
        /// Set while the all-knocked-out UI is showing. It stops EndCombatEventListener from
        /// re-enabling drag and displacement during that screen.
        /// </summary>
        private bool m_onKnockedOutScreen = false;
        public Mission Mission
        {
            get => m_mission;
            set => m_mission = value;
        }

        /// <summary>
        /// The setter takes the trainer's EquipmentBehavior in place of the serialized one and
        /// binds it back to the trainer. It dereferences the value, so assigning null fails.
        /// </summary>
        public Trainer TrainerComponent
        {
            get => m_trainerComponent;
            set
            {
                m_trainerComponent = value;
                m_equipmentBehaviour = m_trainerComponent.EquipmentBehavior;
                m_equipmentBehaviour?.SetTrainer(m_trainerComponent);
            }
        }

        public Trader TraderComponent
        {
            get => m_traderComponent;
            set => m_traderComponent = value;
        }
        public Equipment Equipment { get => m_equipment; set => m_equipment = value; }
        public TeamMemberHouse HouseComponent
        {
            get => m_houseComponent;
            set => m_houseComponent = value;
        }
        public RouteBlock RouteBlockComponent
        {
            get => m_routeBlockComponent;
            set => m_routeBlockComponent = value;
        }
        /// <summary>
        /// The setter refreshes the uses display. Load writes the field by ref first and then
        /// assigns it through this property so that the graphic updates.
        /// </summary>
        public int RemainingUses
        {
            get => m_remainingUses;
            set
            {
                m_remainingUses = value;
                Graphics.UpdateStructureUses();
            }
        }
        public bool IsBeingCaptured { get => m_isBeingCaptured; set => m_isBeingCaptured = value; }
        /// <summary>
        /// Pushes the flag to the card behaviour and the fighter when present, then refreshes the
        /// ability graphics. MakeActive and MakeInactive toggle it.
        /// </summary>
        public bool Usable
        {
            get => m_usable;
            set
            {
                m_usable = value;
                if (m_cardBehavior != null)
                {
                    m_cardBehavior.Usable = m_usable;
                }

                if (m_fighter != null)
                {
                    m_fighter.Usable = value;
                }
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Only forwards to the ability behaviour's graphics callback; it does nothing when either
        /// the behaviour or the callback is null.
        /// </summary>
        public void UpdateGraphics()
        {
            m_abilityBehaviour?.OnUpdateGraphics?.Invoke();
        }

        public bool FighterUsable => m_fighter != null && m_fighter.Usable;
        public bool OwnedByPlayer => m_fighter != null && m_fighter.OwnedByPlayer;
        /// <summary>
        /// Corrupted and Purified dereference m_sootBehaviour without a check. WillBeDestroyed
        /// checks it and also requires corruption before asking whether the soot would destroy this
        /// card.
        /// </summary>
        public bool Corrupted => m_sootBehaviour.Corrupted;
        /// <summary>
        /// True while the soot destruction manager is running a cooldown for this card's soot
        /// behaviour.
        /// </summary>
        public bool IsMarkedToDestroy => Singleton<SootDestructionCooldownManager>.Instance.IsRunningCooldownForBehavior(m_sootBehaviour);
        public bool WillBeDestroyed => m_sootBehaviour != null && Corrupted && m_sootBehaviour.VerifyDestroyCard(CardBehavior, out _);
        public bool Purified => m_sootBehaviour.Purified;
        /// <summary>
        /// Non-fighter cards report level 0.
        /// </summary>
        public int Level => m_fighter == null ? 0 : m_fighter.Level;

        //Animations
        public ObjectAnimationBehaviour AlertAnim => m_alertAnim;
        public ObjectAnimationBehaviour MissionCompletedAnimation => m_missionCompletedAnimation;
        public ObjectAnimationBehaviour LeaderDefeatedAnimation => m_leaderDefeatedAnimation;
        /// <summary>
        /// Flag tests on the behaviour tag. Cards with either flag still wobble, but grab and
        /// release return early, so they cannot be detached, tasked or dropped by the player.
        /// </summary>
        private bool IsWildSolbevio => CardBehavior.Tag.HasFlag(CardTag.WildSolbevio);
        private bool IsTrainerOpponent => CardBehavior.Tag.HasFlag(CardTag.TrainerOpponent);

        public ExecuteInOrderAnim DisappearAnim => m_disappearAnim;
        public ExecuteInOrderAnim SoldAnim => m_soldAnim;

        /// <summary>
        /// Static, so it is shared by every Card. TryPutInBackpack clears it at the start of each
        /// pass, and GetBackpackSlotForPass records slot reservations in it so that cards of one
        /// stack spread over slots without overfilling them.
        /// </summary>
        private static List<PendingBackpackSlot> l_pendingBackpackSlots = new List<PendingBackpackSlot>();

        #region Event Listeners
        /// <summary>
        /// Called at the end of DefineCardData. When CreateCardBehavior re-initialises an existing
        /// behaviour it calls RemoveEventListeners first, so repeated DefineCardData calls
        /// (evolution, rarity change) do not leave handlers subscribed twice.
        /// </summary>
        private void AddEventListeners()
        {
            if (m_draggable != null)
            {
                m_draggable.onHover?.AddListener(DragHoverEventListener);
                m_draggable.onUnhover?.AddListener(DragUnhoverEventListener);
                m_draggable.onGrab?.AddListener(DragGrabEventListener);
                m_draggable.onMove?.AddListener(DragMoveEventListener);
                m_draggable.onRelease?.AddListener(DragReleaseEventListener);
                m_draggable.onRightClick?.AddListener(DragRightClickEventListener);
            }

            if (m_stackable != null)
            {
                m_stackable.onStackedToHead?.AddListener(StackableStackEventListener);
                m_stackable.onUnstackedFromHead?.AddListener(StackableUnstackEventListener);
                // UpdateStackHint is hooked to four stack events through two overloads, so a
                // hovered card's hint is rebuilt whenever its stack changes.
                m_stackable.onStackedToHead?.AddListener(UpdateStackHint);
                m_stackable.onUnstackedFromHead?.AddListener(UpdateStackHint);
                m_stackable.onReceiveStackable?.AddListener(UpdateStackHint);
                m_stackable.onReleaseStackable?.AddListener(UpdateStackHint);
            }

            if (m_fighter != null)
            {
                m_fighter.onStartAttackAnimation?.AddListener(FighterStartAttackEventListener);
                m_fighter.onEndAttackAnimation?.AddListener(FighterEndAttackEventListener);
                // An enemy trainer taking ownership turns the card base red.
                m_fighter.onOwnedByTrainer += m_cardGraphics.ChangeCardBaseToRed;
                m_fighter.OnChangeAvailableAlternateRecipe += OnChangeAvailableAlternateRecipes;
                m_fighter.OnDamageTaken += HandleDamageTaken;
                m_fighter.OnDamageOpponent += HandleDamageOpponent;
                m_fighter.OnSolbevioKnockedOut += HandlePlayerKnockedOut;
                m_fighter.OnTryResetCold += HandleResetCold;
                m_fighter.OnTryResetHeat += HandleResetHeat;
                m_fighter.OnTryDecreaseHeat += HandleDecreaseHeat;
                m_fighter.OnTryUnstack += HandleTryUnstack;
                m_fighter.OnTryUnstackTrainer += HandleTryUnstackTrainer;

                // The three start-type XP and level events lock dragging. OnFillXpFinished unlocks
                // it only when no level-up follows, leaving the lock in place for the level-up
                // sequence.
                if (m_fighter.CombatGraphics != null)
                {
                    m_fighter.CombatGraphics.OnFillXpStarted += HandleXpFillStarted;
                    m_fighter.CombatGraphics.OnFillXpFinished += HandleXpFillFinished;
                    m_fighter.CombatGraphics.OnLevelUpStarted += HandleXpFillStarted;
                    m_fighter.CombatGraphics.OnXpReceivingBegin += HandleXpFillStarted;
                }
            }
        }
        
        /// <summary>
        /// Acts only when the whole team is knocked out. It lifts the card to the top sorting
        /// layer, freezes displacement and subscribes to the knockout UI, and
        /// HandleKnockoutUIFinished later removes both subscriptions and restores the card.
        /// </summary>
        private void HandlePlayerKnockedOut(Transform p_transform)
        {
            if (TeamManager.Instance.AreAllSolbeviosKnockedOut())
            {
                Graphics.SortingToTop();
                PhysicalCollision.SetDisplaceable(false);
                Draggable.ShowHoverIndicator(false);
                m_onKnockedOutScreen = true;
                UIManager.Instance.OnKnockoutUIStarted += HandleKnockoutUIStarted;
                UIManager.Instance.OnKnockoutUIFinished += HandleKnockoutUIFinished;
            }
        }

        /// <summary>
        /// Thin wrapper over the team manager query, so other code can ask through the card.
        /// </summary>
        public bool AreAllSolbeviosKnockedOut()
        {
            return TeamManager.Instance.AreAllSolbeviosKnockedOut();
        }

        /// <summary>
        /// While the knockout UI plays, the card tilts with the mouse; the finish handler turns
        /// this off again.
        /// </summary>
        private void HandleKnockoutUIStarted()
        {
            Graphics.SetRotateBasedOnMouseState(true);
        }

        private void HandleKnockoutUIFinished()
        {
            UIManager.Instance.OnKnockoutUIStarted -= HandleKnockoutUIStarted;
            UIManager.Instance.OnKnockoutUIFinished -= HandleKnockoutUIFinished;
            m_onKnockedOutScreen = false;
            Graphics.SortingToDefault();
            Graphics.SetRotateBasedOnMouseState(false);
        }

        /// <summary>
        /// Taking a hit plays the full bounce. Dealing a hit plays the smaller mid bounce and then
        /// releases any grab wobble without the child cascade.
        /// </summary>
        private void HandleDamageTaken(float p_damage)
        {
            PlayFullBounce();
        }

        private void HandleDamageOpponent(float p_damageAmount)
        {
            PlayMidBounce();
            m_wobbleEffectBehaviour.OnReleaseGrab(false);
        }

        public void PlayFullBounce()
        {
            m_wobbleEffectBehaviour.PlayFullBounceAnim();
        }

        public void PlayMidBounce()
        {
            m_midWobbleEffectBehaviour.PlayEnteryAnimations();
        }

        /// <summary>
        /// Locks dragging while XP fills or a level-up plays.
        /// </summary>
        private void HandleXpFillStarted()
        {
            Draggable.SetEnabled(false);
        }

        /// <summary>
        /// When a level-up follows the fill, dragging stays locked; otherwise it is unlocked.
        /// </summary>
        private void HandleXpFillFinished(bool p_willLevelUp)
        {
            Draggable.SetEnabled(!p_willLevelUp);
        }

		/// <summary>
		/// Mirrors AddEventListeners, so both must be edited together when a subscription is added.
		/// </summary>
		private void RemoveEventListeners()
        {
            if (m_draggable != null)
            {
                m_draggable.onHover?.RemoveListener(DragHoverEventListener);
                m_draggable.onUnhover?.RemoveListener(DragUnhoverEventListener);
                m_draggable.onGrab?.RemoveListener(DragGrabEventListener);
                m_draggable.onMove?.RemoveListener(DragMoveEventListener);
                m_draggable.onRelease?.RemoveListener(DragReleaseEventListener);
                m_draggable.onRightClick?.RemoveListener(DragRightClickEventListener);
            }

            if (m_stackable != null)
            {
                m_stackable.onStackedToHead?.RemoveListener(StackableStackEventListener);
                m_stackable.onUnstackedFromHead?.RemoveListener(StackableUnstackEventListener);
                m_stackable.onStackedToHead?.RemoveListener(UpdateStackHint);
                m_stackable.onUnstackedFromHead?.RemoveListener(UpdateStackHint);
                m_stackable.onReceiveStackable?.RemoveListener(UpdateStackHint);
                m_stackable.onReleaseStackable?.RemoveListener(UpdateStackHint);
            }

            if (m_fighter != null)
            {
                m_fighter.onStartAttackAnimation?.RemoveListener(FighterStartAttackEventListener);
                m_fighter.onEndAttackAnimation?.RemoveListener(FighterEndAttackEventListener);
                m_fighter.OnChangeAvailableAlternateRecipe -= OnChangeAvailableAlternateRecipes;
                m_fighter.OnDamageTaken -= HandleDamageTaken;
                m_fighter.OnDamageOpponent -= HandleDamageOpponent;
                m_fighter.OnTryResetCold -= HandleResetCold;
                m_fighter.OnTryResetHeat -= HandleResetHeat;
                m_fighter.OnTryDecreaseHeat -= HandleDecreaseHeat;
                m_fighter.OnTryUnstack -= HandleTryUnstack;
                m_fighter.OnTryUnstackTrainer -= HandleTryUnstackTrainer;

                if (m_fighter.CombatGraphics != null)
                {
                    m_fighter.CombatGraphics.OnFillXpStarted -= HandleXpFillStarted;
                    m_fighter.CombatGraphics.OnFillXpFinished -= HandleXpFillFinished;
                    m_fighter.CombatGraphics.OnLevelUpStarted -= HandleXpFillStarted;
                    m_fighter.CombatGraphics.OnXpReceivingBegin -= HandleXpFillStarted;
                }
            }
        }

        /// <summary>
        /// Pulls this card out of the middle of its stack.
        /// </summary>
        private void HandleTryUnstack()
        {
            m_stackable.RemoveFromMiddleStack(true);
        }

        /// <summary>
        /// Finds the trainer card anywhere in this stack and removes it. Nothing happens when the
        /// stack holds no trainer.
        /// </summary>
        private void HandleTryUnstackTrainer()
        {
            //Try to find the stackable with the trainer in the stack
            l_tempTrainerCard = m_stackable.GetTrainerCardInStack();

            l_tempTrainerCard?.Stackable.RemoveFromStack(true);
        }

        /// <summary>
        /// Scratch field reused by HandleTryUnstackTrainer.
        /// </summary>
        private Card l_tempTrainerCard;

        /// <summary>
        /// Drops the static CardSlot hover subscriptions; called from OnDisable and ResetInstance
        /// so a disabled or reset card stops reacting to slot hovers.
        /// </summary>
        private void RemoveExternalEventListeners()
        {
            CardSlot.onSlotHovered -= CardSlotHoverEventListener;
            CardSlot.onSlotUnhovered -= CardSlotUnhoverEventListener;
        }

        /// <summary>
        /// Route heat and cold handling lives in RouteMechanicsBehavior; these handlers only
        /// forward the fighter's requests.
        /// </summary>
        public void HandleResetCold()
        {
            m_routeMechanicsBehavior.ResetCold();
        }

        public void HandleResetHeat()
        {
            m_routeMechanicsBehavior.ResetHeat();
        }
        
        private void HandleDecreaseHeat(float p_amount)
        {
            m_routeMechanicsBehavior.DecreaseHeat(p_amount);
        }

        /// <summary>
        /// Flags the trainer and fighter as frozen, forces the draggable manager to drop this card
        /// if it is held, and then detaches it from its stack.
        /// </summary>
        public void AddFreezeEffects()
        {
            if (m_trainerComponent != null)
                m_trainerComponent.IsFrozen = true;
            
            if (m_fighter != null)
                m_fighter.IsFrozen = true;
            
            DraggableManager.Instance.ReleaseHeldDraggableIfIsThis(m_draggable);
            m_stackable.Detach(true);
        }
        
        /// <summary>
        /// Clears the frozen flags only; it does not reattach anything that AddFreezeEffects
        /// detached.
        /// </summary>
        public void RemoveFreezeEffects()
        {
            if (m_trainerComponent != null)
                m_trainerComponent.IsFrozen = false;
            
            if (m_fighter != null)
                m_fighter.IsFrozen = false;
        }

        #endregion

        /// <summary>
        /// Dragging starts disabled. On a fresh game the appear animation enables it when it ends;
        /// when a save is being loaded the animation is skipped and dragging is enabled at once.
        /// </summary>
        private void Start()
        {
            m_draggable.SetEnabled(false);
            if (!IsSaveLoading.IS_GAME_LOADED)
            {
                PlayAppearAnimation();
            }
            else
            {
                m_draggable.SetEnabled(true);
            }
        }

		/// <summary>
		/// Each time the object is enabled, the graphics are shrunk to 0.2 on x and y and the
		/// dissolve renderers are cleared.
		/// </summary>
		private void OnEnable()
		{
            Graphics.transform.localScale = new Vector3(0.2f, 0.2f, 1);
            ResetDissolveRenderers();
		}

        /// <summary>
        /// Null entries are skipped. Reading .material gives each renderer its own material
        /// instance, so the reset does not touch the shared asset.
        /// </summary>
        private void ResetDissolveRenderers()
        {
            for (int i = 0; i < m_dissolveRenderers.Count; i++)
            {
                if (m_dissolveRenderers[i] != null)
                {
                    m_dissolveRenderers[i].material.SetFloat("_Dissolve", 0);
                    m_dissolveRenderers[i].gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// p_reset chooses the EXIT set of animations over ENTRY. Either way, dragging is
        /// re-enabled and p_action runs when the animation ends. If m_appearAnim is null, neither
        /// happens.
        /// </summary>
        public void PlayAppearAnimation(bool p_reset = false, System.Action p_action = null)
        {
            if (!p_reset)
            {
                m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => 
                {
                    m_draggable.SetEnabled(true);
                    p_action?.Invoke();
                });
            }
            else
            {
                m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT, () => 
                {
                    m_draggable.SetEnabled(true);
                    p_action?.Invoke();
                });
            }
        }

        /// <summary>
        /// Only handled while the inspect UI shows this card's behaviour. Unequipping is allowed
        /// for a player-owned fighter or a card with no fighter, and refused for enemy fighters.
        /// </summary>
        public void HandleEquipmentSlotClicked(EquipmentSlot p_equipmentSlot, Vector3 p_slotUIPosition)
        {
            if (this.EquipmentBehavior != null && UIManager.Instance.InspectCardUI.CurrentCardBehaviour == CardBehavior)
            {
                // Reads as "fighter owned by player, or no fighter"; any other case returns
                // without unequipping.
                if (!(Fighter != null && Fighter.OwnedByPlayer || Fighter == null))
                {
                    return;
                }

                this.EquipmentBehavior.Unequip(p_equipmentSlot, p_slotUIPosition);
                UIManager.Instance.InspectCardUI.ReleaseEquipSlot(p_equipmentSlot);
            }
        }

        /// <summary>
        /// When the stack can run the newly available recipe, its task is stopped at once and
        /// restarted so that the manager can pick the new recipe.
        /// </summary>
        private void OnChangeAvailableAlternateRecipes(RecipeConfig p_recipe)
        {
            if (m_stackable.CanExecuteTask(p_recipe))
            {
                StopTask(m_stackable.GetHeadOfStack(), true);
                TryStartTask(m_stackable.GetHeadOfStack(), false);
            }
        }

        /// <summary>
        /// Checks, in order: despawning, global locks (inspect lock, open inspect, tutorial,
        /// capture, evolution and knockout UIs, running queue), fighter attack or defeat animation,
        /// status-effect animations, and a completed mission. Any hit returns false.
        /// </summary>
        private bool CanInspectCard()
        {
            if (Despawning)
            {
                return false;
            }
            if (InspectLocked || l_inspecting || UIManager.Instance.InspectCardUI.IsLocked || Tutorial.DISPLAYING || UIManager.Instance.CaptureCardUI.IsActive || UIManager.Instance.EvolutionCardUI.IsActive || UIManager.Instance.KnockedOutUI.IsActive || QueueGlobal.IsQueueRunning)
            {
                return false;
            }

            if (m_fighter != null)
            {
                if (m_fighter.IsAnimatingAttack || m_fighter.IsAnimatingDefeat)
                {
                    return false;
                }

                if (m_fighter.CombatGraphics != null)
                {
                    if (m_fighter.CombatGraphics.IsAnimatingNegativeStatusEffect || m_fighter.CombatGraphics.IsAnimatingPositiveStatusEffect)
                    {
                        return false;
                    }
                }
            }

            if(m_mission != null && m_mission.IsCompleted)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Polls CanInspectCard once per frame until it passes, then opens the inspect view.
        /// </summary>
        public IEnumerator WaitToOpenInspectCard(bool p_showForgetAbility = false, AbilityConfig p_newAbility = null, CardDataConfig p_abilityBookCard = null)
        {
            while (!CanInspectCard())
            {
                yield return null;
            }

            StartInspectCard(p_showForgetAbility, p_newAbility, p_abilityBookCard);
            yield return null;
        }

        /// <summary>
        /// The check runs now, but the body is queued in the UI and runs when the queue reaches it.
        /// It subscribes two UI events that StartFinishInspectCard and FinishInspectCard each
        /// remove when they fire.
        /// </summary>
        public void StartInspectCard(bool p_showForgetAbility = false, AbilityConfig p_newAbility = null, CardDataConfig p_abilityBookCard = null)
        {
            if (!CanInspectCard())
            {
                return;
            }

            UIManager.Instance.AddInspectDoQueue(delegate ()
            {
                // Stays true until FinishInspectCard. DespawnActions reads it to close the inspect
                // UI when an inspected card is removed.
                l_inspecting = true;
                HideHintUI();
                SetupHintUI(true);

                // Snaps the card to its aligned stack position before the UI captures its
                // transform, so the card does not slide while inspected.
                m_stackable.SnapToAlignedPosition();

                PhysicalCollision.SetDisplaceable(false);
                Graphics.SortingToTop();
                Draggable.ShowHoverIndicator(false);
                Graphics.SetRotateBasedOnMouseState(true);
                Graphics.SetupHouseHoverUnlink();

                UIManager.Instance.InspectCard(transform, this, GetEquipmentsData(), GetAbilitiesData(), p_showForgetAbility, p_newAbility, p_abilityBookCard);

                if (m_fighter != null)
                {
                    // When a fighter is present, CombatGraphics is used without a null check here.
                    m_fighter.CombatGraphics.HideStatusEffects();
                    m_fighter.PlaySolbevioSound();
                }

                m_audioPlayer.Play(CardAudio);

                UIManager.Instance.OnInspectCardStartFinished += StartFinishInspectCard;
                UIManager.Instance.OnInspectCardFinished += FinishInspectCard;
            });
        }

        /// <summary>
        /// Ends the mouse tilt and restores the standard house-hover setup once the opening
        /// animation completes.
        /// </summary>
        private void StartFinishInspectCard()
        {
            Graphics.SetRotateBasedOnMouseState(false);
            Graphics.SetupHouseHoverStandard();
            UIManager.Instance.OnInspectCardStartFinished -= StartFinishInspectCard;
        }

        /// <summary>
        /// Restores sorting. Displacement stays off while the fighter is in combat, and status
        /// effects hidden at the start are shown again.
        /// </summary>
        private void FinishInspectCard()
        {
            Graphics.SortingToDefault();
            if(m_fighter != null && m_fighter.IsFighting)
            {
                PhysicalCollision.SetDisplaceable(false);
            }
            else
            {
                PhysicalCollision.SetDisplaceable(true);
            }

            if(m_fighter != null)
            {
                m_fighter.CombatGraphics.ShowStatusEffects();
            }

            l_inspecting = false;

            UIManager.Instance.OnInspectCardFinished -= FinishInspectCard;
        }

        bool l_inspecting = false;

        /// <summary>
        /// Always returns the same list instance, cleared and refilled on each call. A caller that
        /// keeps the reference sees its contents replaced by the next call.
        /// </summary>
        private List<EquipmentConfigAndLevel> l_tempEquipments = new List<EquipmentConfigAndLevel>();
        private List<EquipmentConfigAndLevel> GetEquipmentsData()
        {
            if (this.EquipmentBehavior == null)
            {
                l_tempEquipments.Clear();
                return l_tempEquipments;
            }

            l_tempEquipments.Clear();
            for (int i = 0; i < this.EquipmentBehavior.CurrentEquipments.Count; i++)
            {
                l_tempEquipments.Add(new EquipmentConfigAndLevel { config = this.EquipmentBehavior.CurrentEquipments[i].Config, level = this.EquipmentBehavior.CurrentEquipments[i].Level });
            }
            return l_tempEquipments;
        }

        private List<AbilityConfig> l_tempAbilities = new List<AbilityConfig>();
        /// <summary>
        /// Same shared-list rule as GetEquipmentsData; with no ability behaviour or no equipped
        /// abilities, the list is returned empty.
        /// </summary>
        private List<AbilityConfig> GetAbilitiesData()
        {
            if (this.AbilityBehaviour == null || this.AbilityBehaviour.EquippedAbilities.Count == 0)
            {
                l_tempAbilities.Clear();
                return l_tempAbilities;
            }

            l_tempAbilities.Clear();
            for (int i = 0; i < this.AbilityBehaviour.EquippedAbilities.Count; i++)
            {
                l_tempAbilities.Add(this.AbilityBehaviour.EquippedAbilities[i].ability);
            }

            return l_tempAbilities;
        }

        /// <summary>
        /// Walks up the Child chain starting the grab wobble on each card. The visited set stops
        /// the walk if the links ever form a loop.
        /// </summary>
        private void OnStartGrabAsStackAsChild(HashSet<Card> visited = null)
        {
            if (visited == null)
            {
                visited = new HashSet<Card>();
            }

            if (!visited.Add(this))
            {
                return;
            }

            m_wobbleEffectBehaviour.OnStartGrab(PhysicalCollision.MovementLocked);

            if (this.Stackable.Child != null)
            {
                this.Stackable.Child.Card.OnStartGrabAsStackAsChild(visited);
            }
        }

        /// <summary>
        /// Recursive release along the Child chain; unlike the grab walk, it keeps no visited set.
        /// </summary>
        public void OnReleaseGrabAsStackAsChild()
        {
            m_wobbleEffectBehaviour.OnReleaseGrab(true);
            if (this.Stackable.Child != null)
            {
                this.Stackable.Child.Card.OnReleaseGrabAsStackAsChild();
            }
        }

        #region Draggable Event Listeners
        /// <summary>
        /// Hover shows the hover hint unless the inspect UI is open, shows the fighter link line,
        /// highlights the owned house and informs the mission. For a house with owners it
        /// (re)starts the slot-tracking coroutine.
        /// </summary>
        private void DragHoverEventListener()
        {
            if (!UIManager.Instance.InspectCardUI.IsActive)
            {
                SetupHintUI();
            }
            if (m_fighter != null)
            {
                m_fighter.ShowLinkLine();
            }
            if (m_ownedHouse != null)
            {
                m_ownedHouse.House.Draggable.ShowHoverIndicator(true, m_houseLinkColor);
            }
            if (Mission != null)
            {
                Mission.HandleHover();
            }
            if (m_houseComponent != null && m_houseComponent.Owners.Count > 0)
            {
                if (m_houseHoverCoroutine != null)
                {
                    StopCoroutine(m_houseHoverCoroutine);
                }
                m_houseHoverCoroutine = StartCoroutine(HouseHoverUpdateCoroutine());
            }
        }

        /// <summary>
        /// Hides what hover showed. The mission is told to unhover only when no card is held, so
        /// dragging another card over a mission keeps its link visible.
        /// </summary>
        private void DragUnhoverEventListener()
        {
            if (!UIManager.Instance.InspectCardUI.IsActive)
            {
                HideHintUI();
            }
            UIManager.Instance.HideBackpackHighlights();
            if (m_fighter != null)
            {
                m_fighter.HideLinkLine();
            }
            if (m_ownedHouse != null)
            {
                m_ownedHouse.House.Draggable.ShowHoverIndicator(false);
            }
            if (Mission != null && DraggableManager.Instance.HeldCard == null)
            {
                Mission.HandleUnhover();
            }
            if (m_houseComponent != null && m_houseHoverCoroutine != null)
            {
                StopCoroutine(m_houseHoverCoroutine);
                m_houseHoverCoroutine = null;
            }
            // While the "new" icon is on, every board card sharing this config is marked seen, so
            // the icon clears on all copies at once.
            if (m_cardGraphics.IsNewIconActive)
            {
                List<Card> l_cards = CardsInBoardManager.Instance.GetCards(m_cardBehavior.Config, false);

                for (int i = 0; i < l_cards.Count; i++)
                {
                    l_cards[i].Graphics.SetCardAsSeen();
                }
            }

            else
            {
                m_cardGraphics.SetCardAsSeen();
            }

            if(RadioComponent != null)
            {
                RadioComponent.StopNewEventEffects();
            }
        }

        /// <summary>
        /// Runs until stopped by unhover or by a new hover. l_prevSlot starts at -2, an index
        /// GetHoveredSlotIndex never returns, so the first frame always pushes a value even when
        /// nothing is hovered (-1).
        /// </summary>
        private IEnumerator HouseHoverUpdateCoroutine()
        {
            List<HouseSlotGraphic> l_slots = m_cardGraphics.HouseSlotGraphics;
            List<Card> l_owners = m_houseComponent.Owners;
            int l_prevSlot = -2;

            while (true)
            {
                int l_hoveredIndex = GetHoveredSlotIndex(l_slots, l_owners.Count);

                if (l_hoveredIndex != l_prevSlot)
                {
                    l_prevSlot = l_hoveredIndex;
                    m_houseComponent.SetLinkOverrideSlot(l_hoveredIndex);
                }

                yield return null;
            }
        }

        /// <summary>
        /// Only slots below both the owner count and the slot count are considered; among those
        /// flagged as hovered, the one nearest the cursor wins. Example: 2 owners and 4 slots check
        /// slots 0 and 1; with slot 1 hovered at distance 0.4, the result is 1, and with none
        /// hovered it is -1.
        /// </summary>
        private int GetHoveredSlotIndex(List<HouseSlotGraphic> p_slots, int p_ownerCount)
        {
            Vector2 l_mouseWorld = Camera.main.ScreenToWorldPoint(InputManager.CursorPosition);
            float l_closest = float.MaxValue;
            int l_closestIndex = -1;

            for (int i = 0; i < p_ownerCount && i < p_slots.Count; i++)
            {
                if (p_slots[i].Hovered)
                {
                    float l_dist = Vector2.Distance(l_mouseWorld, p_slots[i].transform.position);
                    if (l_dist < l_closest)
                    {
                        l_closest = l_dist;
                        l_closestIndex = i;
                    }
                }
            }

            return l_closestIndex;
        }

        /// <summary>
        /// Public entry that lets other code run the same grab logic as a real drag.
        /// </summary>
        public void DragGrabEvent()
        {
            DragGrabEventListener();
        }

        /// <summary>
        /// The wobble runs for every card that is not fighting, even wild and trainer-opponent
        /// cards, before their early return. For other cards, grabbing detaches the card from its
        /// parent, turns off its collider, raises the stack's sorting and makes sure the card's new
        /// substack has a task. That task is then paused for the drag and resumed on release.
        /// </summary>
        private void DragGrabEventListener()
        {
            if (!IsFighting)
            {
                if (m_wobbleEffectBehaviour != null)
                {
                    m_wobbleEffectBehaviour.OnStartGrab(m_physicalCollision.MovementLocked);
                    if (this.Stackable.Child != null)
                    {
                        this.Stackable.Child.Card.OnStartGrabAsStackAsChild();
                    }
                }
                if (IsTrainerOpponent || IsWildSolbevio)
                {
                    return;
                }

                UIManager.Instance.HideBackpackHighlights();
                
                TryUnstack();
                m_physicalCollision.Active = false;
                m_cardGraphics.RepositionShadowToDrag();
                StackSortingToTop();
                if (m_stackable.CardTask == null)
                {
                    TryStartTask(m_stackable);
                }
                if (m_fighter != null)
                {
                    m_fighter.BeingDragged = true;
                }
                PauseTask();
            }

            // Mission, sell-store and house-link effects apply even when the card is fighting.
            if (m_mission != null)
            {
                m_mission.HandleGrab();
            }

            if (PackStore.SellStore != null && m_cardBehavior.Config.Sellable)
            {
                PackStore.SellStore.TriggerTitleFocusAnimation(true);
            }

            if (m_ownedHouse != null)
            {
                StartCoroutine(RestoreHouseLinkIndicatorCoroutine());
            }
        }

        /// <summary>
        /// Waits one frame so the Draggable has time to restore its own hover indicator
        /// (OnDragGrab sets it to false, so we re-enable it after the event chain settles).
        /// </summary>
        private IEnumerator RestoreHouseLinkIndicatorCoroutine()
        {
            yield return null;

            // Re-checks both conditions after the frame wait, since the card may have been
            // released or unlinked in between.
            if (m_ownedHouse != null && DraggableManager.Instance.IsHoldingCard(this))
            {
                m_ownedHouse.House.Draggable.ShowHoverIndicator(true, m_houseLinkColor);
            }
        }

        /// <summary>
        /// Runs on every drag update: it recomputes the drop target and indicators, refreshes the
        /// backpack highlights for this stack, and keeps the fighter, mission and house links
        /// following the card.
        /// </summary>
        private void DragMoveEventListener()
        {
            if (m_wobbleEffectBehaviour != null)
            {
                m_wobbleEffectBehaviour.OnGrabbing();
            }
            TryShowStackIndicator();
            UIManager.Instance.UpdateBackpackHighlightsForCard(this, m_stackable.IsHomogenousStack(false));
            if (m_fighter != null)
            {
                m_fighter.ShowLinkLine();
            }
            if (Mission != null)
            {
                Mission.UpdateMissionLinkPosition();
            }
            if (m_ownedHouse != null)
            {
                m_ownedHouse.House.Draggable.ShowHoverIndicator(true, m_houseLinkColor);
            }
        }

        /// <summary>
        /// Mirrors grab: wobble release, then the wild and trainer-opponent early return. Otherwise
        /// it restores the collider, the shadow and the sorting, runs the drop interactions,
        /// resumes the stack task and lets queued XP gains continue.
        /// </summary>
        private void DragReleaseEventListener(bool p_forcedDrop)
        {
            if (m_wobbleEffectBehaviour != null)
            {
                m_wobbleEffectBehaviour.OnReleaseGrab(true);
                if (this.Stackable.Child != null)
                {
                    this.Stackable.Child.Card.OnReleaseGrabAsStackAsChild();
                }
            }
            if (IsTrainerOpponent || IsWildSolbevio)
            {
                return;
            }
            if (m_fighter != null)
            {
                m_fighter.HideLinkLine();
                m_fighter.BeingDragged = false;
            }

            
            m_physicalCollision.Active = true;
            m_cardGraphics.RepositionShadowToDefault();
            // Runs before ResumeTask, so a stack built by this drop already has its task settled
            // when the resume reaches the head.
            ExecuteCardReleaseInteractions(p_forcedDrop);
            StackSortingToDefault();
            ResumeTask();

            if (m_mission != null)
            {
                m_mission.HandleRelease();
            }

            if (this.Fighter != null)
            {
                Fighter.ProceedWithXpGainsQueue();
            }

            if (PackStore.SellStore != null && m_cardBehavior.Config.Sellable)
            {
                PackStore.SellStore.TriggerTitleFocusAnimation(false);
            }
        }

        /// <summary>
        /// Right-click opens inspect only when this card is not held, the inspect and pause UIs are
        /// closed, and no mouse button is down.
        /// </summary>
        private void DragRightClickEventListener()
        {
            if (DraggableManager.Instance.HeldCard != this && !UIManager.Instance.InspectCardUI.IsActive && !UIManager.Instance.PauseUI.IsActive && !InputManager.IsMouseDown())
            {
                StartInspectCard();
            }
        }

        /// <summary>
        /// Adapts the stack event signature to UpdateStack.
        /// </summary>
        private void StackableStackEventListener(Stackable p_headOfStack, bool p_tryStartTask)
        {
            UpdateStack(p_headOfStack, p_tryStartTask);
        }

        /// <summary>
        /// Does nothing while fighting. Otherwise it may re-check the head's task and then rebuilds
        /// the stack's collider.
        /// </summary>
        public void UpdateStack(Stackable p_headOfStack, bool p_tryStartTask = true)
        {
            if (!IsFighting)
            {
                if (p_tryStartTask)
                    VerifyCardTask(p_headOfStack);

                CombineStackCollisions();
            }
        }

        /// <summary>
        /// With a task already running, it asks for a recipe exactly one card longer; for example,
        /// with a 2-card recipe running it looks for a 3-card match, and if it finds one it
        /// restarts the task so that the longer recipe can take over. With no task it just tries to
        /// start one.
        /// </summary>
        private void VerifyCardTask(Stackable p_headOfStack)
        {
            if (p_headOfStack.CardTask != null)
            {
                if (p_headOfStack.CardTask.RecipeConfig?.recipe == null)
                {
                    l_longerRecipeConfig = null;
                }
                else
                {
                    l_longerRecipeConfig = Singleton<CardTaskManager>.Instance.FindMatchingRecipe(p_headOfStack, p_headOfStack.CardTask.RecipeConfig.recipe.Length + 1);
                }

                if (l_longerRecipeConfig != null)
                {
                    StopTask(p_headOfStack, false);
                    TryStartTask(p_headOfStack, false);
                }
            }
            else if (p_headOfStack.CardTask == null)
            {
                TryStartTask(p_headOfStack, false);
            }
        }

        /// <summary>
        /// Scratch result of the longer-recipe search in VerifyCardTask.
        /// </summary>
        private RecipeConfig l_longerRecipeConfig = null;

        /// <summary>
        /// Overload matching the stack events that carry a try-start flag; the flag is ignored.
        /// </summary>
        private void UpdateStackHint(Stackable p_stackable, bool p_tryStartTask)
        {
            UpdateStackHint(p_stackable);
        }

        /// <summary>
        /// Only the hovered card rebuilds its hint, so stack changes do not open hints for cards
        /// the cursor is not on.
        /// </summary>
        private void UpdateStackHint(Stackable p_stackable)
        {
            if (DraggableManager.Instance.IsHoveringDraggable(m_draggable))
            {
                SetupHintUI();
            }
        }

        /// <summary>
        /// The former head's task is stopped (and optionally restarted) when it has none or can no
        /// longer run its recipe without the removed cards. Both the remaining stack and this card
        /// then rebuild their colliders.
        /// </summary>
        private void StackableUnstackEventListener(Stackable p_formerHeadOfStack, bool p_tryStartTask)
        {
            if (p_formerHeadOfStack.CardTask == null || (p_formerHeadOfStack.CardTask != null && !p_formerHeadOfStack.CanExecuteTask(p_formerHeadOfStack.CardTask.RecipeConfig)))
            {
                StopTask(p_formerHeadOfStack);
                if (p_tryStartTask)
                    TryStartTask(p_formerHeadOfStack);
            }
            p_formerHeadOfStack.Card.CombineStackCollisions();
            CombineStackCollisions();
        }

        /// <summary>
        /// The slot indicator lights only when no card is held or the slot already holds this
        /// card's behaviour, and only when the slot accepts it and the stack is homogeneous.
        /// </summary>
        private void CardSlotHoverEventListener(CardSlot p_cardSlot)
        {
            if (!DraggableManager.Instance.IsHoldingAnyDraggable() || CardBehavior == p_cardSlot.CardBehavior)
            {
                if (p_cardSlot.CanReceiveCard(m_cardBehavior) && m_stackable.IsHomogenousStack(false))
                {
                    m_draggable.ShowInteractionIndicator(true);
                }
            }
        }

        private void CardSlotUnhoverEventListener(CardSlot p_cardSlot)
        {
            m_draggable.ShowInteractionIndicator(false);
        }
        #endregion

        #region Fighter Event Listeners
        /// <summary>
        /// During an attack animation the local graphics offset is reset and the collider is turned
        /// off so that the lunge does not push nearby cards; the end handler turns it back on.
        /// </summary>
        private void FighterStartAttackEventListener()
        {
            Graphics.ResetLocalPosition();
            m_physicalCollision.Active = false;

            m_wobbleEffectBehaviour.OnStartGrab(PhysicalCollision.MovementLocked);
        }

        private void FighterEndAttackEventListener()
        {
            Graphics.ResetLocalPosition();
            m_physicalCollision.Active = true;
        }
        #endregion

        /// <summary>
        /// Ends the cooldown of every equipped ability; it does nothing without an ability
        /// behaviour.
        /// </summary>
        public void ResetAbilitiesCooldown()
        {
            if (m_abilityBehaviour == null)
                return;

            for (int i = 0; i < m_abilityBehaviour.EquippedAbilities.Count; i++)
            {
                m_abilityBehaviour.EquippedAbilities[i].EndCooldown();
            }
        }

        /// <summary>
        /// Scratch list of configs in the stack, rebuilt by SetupHintUI.
        /// </summary>
        private List<CardDataConfig> l_cardsInStack = new List<CardDataConfig>();
        #region Card UI Methods
        /// <summary>
        /// For a card in a stack, the hover view shows a stack hint with the head task's progress,
        /// while inspecting falls back to the per-type hint. Cards with no config are left out of
        /// the stack list. A lone card always gets the per-type hint.
        /// </summary>
        public void SetupHintUI(bool p_isInspectingCard = false)
        {
            if (m_stackable.Child != null || m_stackable.Parent != null)
            {
                l_stackableList = m_stackable.GetAllInStack();
                l_cardsInStack.Clear();
                for (int i = 0; i < l_stackableList.Count; i++)
                {
                    if (l_stackableList[i].CardBehavior?.Config == null)
                        continue;

                    l_cardsInStack.Add(l_stackableList[i].CardBehavior.Config);
                }

                l_task = m_stackable.GetHeadOfStack().CardTask;
                // Without a head task, the hint receives null references and a total time of 0.
                l_progressReference = l_task != null ? l_task.ProgressReference : null;
                l_speedMultiplierReference = l_task != null ? l_task.SpeedMultiplier : null;
                l_taskTime = l_task != null ? l_task.TotalTime : 0;
                if (p_isInspectingCard)
                {
                    EnableHintBasedOnType(p_isInspectingCard);
                }
                else
                {
                    // The stack-hint path does not reach the corrupted-title update at the end of
                    // EnableHintBasedOnType.
                    UIManager.Instance.HoverHint.ShowStackHint(l_cardsInStack, l_progressReference, l_speedMultiplierReference, l_taskTime, Singleton<CardCreator>.Instance.RouteCatalogue);
                }
            }
            else
            {
                EnableHintBasedOnType(p_isInspectingCard);
            }
        }

        /// <summary>
        /// Scratch fields filled by SetupHintUI from the head task.
        /// </summary>
        private CardTask l_task;
        private FloatReference l_progressReference;
        private FloatReference l_speedMultiplierReference;
        private float l_taskTime;
        private List<CardDataConfig> l_tempCardsInStorage = new List<CardDataConfig>();

        /// <summary>
        /// Picks the first matching card kind in a fixed order: fighter, blueprint, house shown on
        /// hint, trader, mission, Professor tag, Route tag, equipment, trainer, storage, radio, and
        /// otherwise a regular card. Each branch fills the inspect window's static hint when
        /// inspecting and the hover hint otherwise.
        /// </summary>
        private void EnableHintBasedOnType(bool p_isInspectingCard)
        {
            if (m_fighter != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowBattleCardHint(m_fighter.GetFighterData(), m_fighter.OwnedByPlayer, Element, gameObject);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowBattleCardHint(m_fighter.GetFighterData(), m_fighter.OwnedByPlayer, Element, gameObject);
                }
            }
            else if (m_cardBehavior.Config is BlueprintCardDataConfig)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowBlueprintHint((BlueprintCardDataConfig)m_cardBehavior.Config);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowBlueprintHint((BlueprintCardDataConfig)m_cardBehavior.Config);
                }
            }
            else if (m_houseComponent != null && m_houseComponent.ShouldShowOnHint())
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowHouseHint(m_houseComponent.House.CardBehavior.Config, null);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowHouseHint(m_houseComponent.House.CardBehavior.Config, null);
                }
            }
            else if (m_traderComponent != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRegularCardHint(m_cardBehavior.Config, m_cardBehavior.Config.NewCardName, m_cardBehavior.Config.NewDescription, 0, m_traderComponent.TimeReference, m_traderComponent.CurrentStock, m_traderComponent.MaxStock, 0, m_traderComponent.GetDescription());
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRegularCardHint(m_cardBehavior.Config, m_cardBehavior.Config.NewCardName, m_cardBehavior.Config.NewDescription, 0, m_traderComponent.TimeReference, m_traderComponent.CurrentStock, m_traderComponent.MaxStock, 0, m_traderComponent.GetDescription());
                }
            }
            else if (m_mission != null && m_mission.MissionDataConfig != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowMissionHint(m_mission.MissionDataConfig, m_mission.TimeRemainingReference, m_mission.ProgressReference);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowMissionHint(m_mission.MissionDataConfig, m_mission.TimeRemainingReference, m_mission.ProgressReference);
                }
            }
            else if (m_cardBehavior.Tag == CardTag.Professor)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRegularCardHint(m_cardBehavior.Config, "", "", Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), null, m_remainingUses, Singleton<CardRarityManager>.Instance.GetCardUses(m_cardBehavior.Config, m_cardRarity), 0, "", CardsInBoardManager.Instance.CurrentSolbevioAmountForProfessorMission);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRegularCardHint(m_cardBehavior.Config, "", "", Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), null, m_remainingUses, Singleton<CardRarityManager>.Instance.GetCardUses(m_cardBehavior.Config, m_cardRarity), 0, "", CardsInBoardManager.Instance.CurrentSolbevioAmountForProfessorMission);
                }
            }
            else if (m_cardBehavior.Tag == CardTag.Route)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRouteCardHint(m_cardBehavior.Config, Singleton<CardCreator>.Instance.RouteCatalogue, Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity));
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRouteCardHint(m_cardBehavior.Config, Singleton<CardCreator>.Instance.RouteCatalogue, Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity));
                }
            }
            else if (this.Equipment != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRegularCardHint(m_cardBehavior.Config, this.Equipment.Config.DataInLevel(this.Equipment.Level).equipmentName, Singleton<ItemConfigsLocalizationManager>.Instance.GetDescription(new EquipmentConfigAndLevel { config = this.Equipment.Config, level = this.Equipment.Level }), Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity));
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRegularCardHint(m_cardBehavior.Config, this.Equipment.Config.DataInLevel(this.Equipment.Level).equipmentName, Singleton<ItemConfigsLocalizationManager>.Instance.GetDescription(new EquipmentConfigAndLevel { config = this.Equipment.Config, level = this.Equipment.Level }), Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity));
                }
            }
            else if (m_trainerComponent != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRegularCardHint(m_cardBehavior.Config, m_cardBehavior.Config.NewCardName, m_cardBehavior.Config.NewDescription, Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), m_trainerComponent.TaskSpeedReference);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRegularCardHint(m_cardBehavior.Config, m_cardBehavior.Config.NewCardName, m_cardBehavior.Config.NewDescription, Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), m_trainerComponent.TaskSpeedReference);
                }
            }
            else if (m_storageComponent != null)
            {
                // Copies the stored card data into a reused scratch list before handing it to the
                // hint.
                l_tempCardsInStorage.Clear();

                for (int i = 0; i < m_storageComponent.StoredCardDatas.Count; i++)
                {
                    l_tempCardsInStorage.Add(m_storageComponent.StoredCardDatas[i]);
                }
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowStorageHint(m_cardBehavior.Config, l_tempCardsInStorage);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowStorageHint(m_cardBehavior.Config, l_tempCardsInStorage);
                }
            }
            else if (m_radioComponent != null)
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRadioHint(m_cardBehavior.Config);
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRadioHint(m_cardBehavior.Config);
                }
            }
            else
            {
                if (p_isInspectingCard)
                {
                    UIManager.Instance.InspectCardUI.StaticHint.ShowRegularCardHint(m_cardBehavior.Config, "", "", Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), null, m_remainingUses, Singleton<CardRarityManager>.Instance.GetCardUses(m_cardBehavior.Config, m_cardRarity), 0, "");
                }
                else
                {
                    UIManager.Instance.HoverHint.ShowRegularCardHint(m_cardBehavior.Config, "", "", Singleton<CardRarityManager>.Instance.GetCardAP(CardBehavior.Config, Rarity), null, m_remainingUses, Singleton<CardRarityManager>.Instance.GetCardUses(m_cardBehavior.Config, m_cardRarity), 0, "");
                }
            }

            // Both hint windows get the soot state whichever one is showing. The remaining soot
            // time is passed only when the soot behaviour exists and has one.
            UIManager.Instance.HoverHint.SetTitleIsCorrupted(Corrupted, WillBeDestroyed, m_sootBehaviour != null && m_sootBehaviour.RemainingSootTime != null ? m_sootBehaviour.RemainingSootTime : null);
            UIManager.Instance.InspectCardUI.StaticHint.SetTitleIsCorrupted(Corrupted, WillBeDestroyed, m_sootBehaviour != null && m_sootBehaviour.RemainingSootTime != null ? m_sootBehaviour.RemainingSootTime : null);
        }

        /// <summary>
        /// Hides the hover hint window for this card's GameObject.
        /// </summary>
        private void HideHintUI()
        {
            UIManager.Instance.HoverHint.HideWindow(gameObject);
        }
        #endregion

        #region Card Parameters

        /// <summary>
        /// Changes the rarity of the Card.
        /// </summary>
        /// <param name="p_rarity">Desired Rarity.</param>
        /// <param name="p_attributes">Attributes that'll be changed in the FighterData.</param>
        public void ChangeCardRarity(CardRarity p_rarity, Attributes  p_attributes)
        {
            // Copies the attributes so that DefineCardData works on its own instance; null input
            // becomes a default Attributes.
            l_tempAttributes = p_attributes == null ? new Attributes() : new Attributes
            {
                attack = p_attributes.attack,
                combatSpeed = p_attributes.combatSpeed,
                health = p_attributes.health,
                criticalChance = p_attributes.criticalChance,
                defense = p_attributes.defense,
                taskSpeed = p_attributes.taskSpeed
            };

            // Rebuilds the card in place: same config, ownership and ID, no appear animation. A
            // card with no fighter passes int.MinValue as the evolution level.
            DefineCardData(m_cardBehavior.Config, OwnedByPlayer, l_tempAttributes, m_fighter == null ? int.MinValue : m_fighter.Level, false, m_cardBehavior.CardID, p_rarity);

            // For a player-owned battle card, the new rarity is also written to the Stackpedia
            // entry.
            if (OwnedByPlayer)
            {
                var behavior = m_cardBehavior?.Config as BattleCardDataConfig;
                if (behavior != null)
                    UIManager.Instance.Stackpedia.SetCapturedSolbevioRarity(behavior, p_rarity);
            }
        }

        private Attributes l_tempAttributes;

        /// <summary>
        /// Both soot helpers delegate to the equipment behaviour and need it assigned.
        /// </summary>
        public float GetSootDebuffDecreasePercentage()
        {
            return m_equipmentBehaviour.GetSootDebuffDecreasePercentage();
        }

        public int GetBonusDamageAgainstSoot(int p_amount)
        {
            return m_equipmentBehaviour.GetBonusDamageAgainstSoot(p_amount);
        }

        /// <summary>
        /// Same value as Corrupted.
        /// </summary>
        public bool IsInfected()
        {
            return m_sootBehaviour.Corrupted;
        }

        public bool IsInCurrentBoard()
        {
            return CardsInBoardManager.Instance.IsCardInCurrentBoard(this);
        }

        /// <summary>
        /// Puts the soot behaviour into its corrupted configuration, then raises the fighter's
        /// corruption event when there is a fighter.
        /// </summary>
        public void SetCorrupted()
        {
            m_sootBehaviour.SetConfig(this, true, false);
            if (m_fighter != null)
                m_fighter.OnCorrupted?.Invoke(m_fighter);
        }

        /// <summary>
        /// Plays the purification animation with dragging locked and sorting raised; it changes no
        /// soot state.
        /// </summary>
        public void PurifyStatusEffect()
        {
            Draggable.SetEnabled(false);
            Graphics.SortingToTop();
            m_purificationAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
            {
                Graphics.SortingToDefault();
                Draggable.SetEnabled(true);
            });
        }

        /// <summary>
        /// Returns at once for a clean card. With p_anim, the animation locks dragging while
        /// WaitPurification applies the purified state after 0.3 s; without it the state changes
        /// immediately. Both paths raise the fighter's OnPurified.
        /// </summary>
        public void Purify(bool p_anim = true)
        {
            if (!Corrupted)
                return;

            if (p_anim)
            {
                Draggable.SetEnabled(false);
                Graphics.SortingToTop();
                m_purificationAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    Graphics.SortingToDefault();
                    Draggable.SetEnabled(true);
                });
                StartCoroutine(WaitPurification());
            }
            else
            {
                m_sootBehaviour.SetConfig(this, false, true);
                if(m_fighter != null)
                    m_fighter.OnPurified?.Invoke(m_fighter);
            }
        }

        /// <summary>
        /// A single cached wait object, reused by every purification.
        /// </summary>
        private WaitForSeconds l_waitPurification = new WaitForSeconds(0.3f);
        private IEnumerator WaitPurification()
        {
            yield return l_waitPurification;

            m_sootBehaviour.SetConfig(this, false, true);
            if (m_fighter != null)
                m_fighter.OnPurified?.Invoke(m_fighter);
        }

        private Stackable l_headOfStack;

        /// <summary>
        /// True when the stack head has a task and the head card's config carries the SootRift
        /// flag.
        /// </summary>
        public bool IsPerformingPurificationTask()
        {
            l_headOfStack = m_stackable.GetHeadOfStack();
            return l_headOfStack.CardTask != null && l_headOfStack.Card.CardBehavior.Config.Tag.HasFlag(CardTag.SootRift);
        }

        /// <summary>
        /// Only a running PurefySoot task is stopped, and the head is then removed from its stack.
        /// </summary>
        public void FinishPurificationTask()
        {
            l_headOfStack = m_stackable.GetHeadOfStack();
            if (l_headOfStack.CardTask != null && l_headOfStack.CardTask.RecipeConfig.taskActionType == TaskActionType.PurefySoot)
            {
                l_headOfStack.CardTask.Stop(false, true);
                l_headOfStack.RemoveFromStack();
            }
        }

        /// <summary>
        /// Builds or rebuilds the card from a config. Order: rarity and its sound, behaviour, uses,
        /// graphics, audio, egg data, combat setup for fighters, blueprint reveal, event
        /// subscriptions, appear animation, soot state, route refresh. Element is read after the
        /// behaviour exists, so the graphics get the new config's element.
        /// </summary>
        public void DefineCardData(CardDataConfig p_cardConfig, bool p_pacified, Attributes p_baseAttributes, int p_levelThatEvolved = int.MinValue, bool p_anim = true, int p_cardID = -1, CardRarity p_rarity = CardRarity.NORMAL, bool p_forceSoot = false, EggStats p_eggStats = default, bool p_reward = false, bool p_loaded = false, bool p_hub = false)
        {
            m_cardRarity = p_rarity;
            if (p_rarity == CardRarity.SHINY)
            {
                Audio.AudioManager.Instance.Play(Audio.SFX.ShinyAppear, transform.position);
            }
            else if (p_rarity == CardRarity.FOIL)
            {
                Audio.AudioManager.Instance.Play(Audio.SFX.FoilAppear, transform.position);
            }
            // GOLDEN plays the same sound as SHINY.
            if(p_rarity == CardRarity.GOLDEN)
            {
                Audio.AudioManager.Instance.Play(Audio.SFX.ShinyAppear, transform.position);
            }

            CreateCardBehavior(p_cardConfig, p_pacified, p_cardID);
            // Set through the property so that the uses graphic refreshes for the new config and
            // rarity.
            RemainingUses = Singleton<CardRarityManager>.Instance.GetCardUses(p_cardConfig, p_rarity);
            m_cardGraphics.ChangeGraphics(m_cardBehavior.Config, p_rarity, Element);
            CardAudio = m_cardBehavior.Config.CardSound;
            m_eggStats = p_eggStats;
            
            if (m_fighter != null)
            {
                m_fighter.SolbevioAudio = m_cardBehavior.Config.SolbevioSound;
                // A non-battle behaviour is passed as null by the as-cast.
                SetupCombatParameters(m_cardBehavior as BattleCardBehavior, p_baseAttributes, p_levelThatEvolved, p_reward, p_loaded);
                // An unpacified card gets the red base. A pacified card with a house is made
                // active, and one without a house is made inactive (grey, restricted stacking).
                if (!p_pacified)
                {
                    m_cardGraphics.ChangeCardBaseToRed();
                }
                else if(m_ownedHouse != null)
                {
                    MakeActive();
                }
                else
                {
                    MakeInactive();
                }

                if (p_cardConfig is StackaCardDataConfig)
                {
                    // Clearing the delegate before adding keeps a single handler even when
                    // DefineCardData runs several times on the same card.
                    m_fighter.OnDefeatStacka = null;
                    m_fighter.OnDefeatStacka += Singleton<CardCreator>.Instance.CreateLegendarySolbevioToCapture;
                }
            }

            if (m_cardBehavior.Config is BlueprintCardDataConfig)
            {
                onRevealBlueprint?.Invoke((BlueprintCardDataConfig)m_cardBehavior.Config);
            }

            AddEventListeners();

            // The animation plays only when it is requested, exists and is not already running. In
            // every other case dragging is enabled immediately.
            if (p_anim && m_appearAnim != null && !m_appearAnim.Animating)
            {
                m_draggable.SetEnabled(false);
                m_appearAnim?.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    m_draggable.SetEnabled(true);
                    OnFinishAppearAnim?.Invoke(this);
                });
            }
            else
            {
                m_draggable.SetEnabled(true);
            }

            // Soot decision: forced soot wins. Otherwise the soot manager is asked only for fresh,
            // non-hub cards. Else the card is set clean while keeping its current Purified flag.
            if (p_forceSoot)
            {
                SetCorrupted();
            }
            else if (!p_loaded && !p_hub && SootManager.Instance.GetIsCardCorrupted(p_cardConfig))
            {
                SetCorrupted();
            }
            else
            {
                m_sootBehaviour.SetConfig(this, false, m_sootBehaviour.Purified);
            }

            // Re-runs the route behaviour's disable and enable handlers directly, so an active
            // behaviour picks up the new card data.
            if (RouteMechanicsBehavior.gameObject.activeInHierarchy)
            {
                RouteMechanicsBehavior.OnDisable();
                RouteMechanicsBehavior.OnEnable();
            }
            m_audioPlayer.Play(CardAudio);
        }

        /// <summary>
        /// A battle config reuses an existing BattleCardBehavior through Init, or makes a new one;
        /// an unpacified battle card is then made wild. For other configs, an existing behaviour is
        /// re-initialised and then replaced by a new CardBehavior. The re-init branches remove
        /// event listeners before DefineCardData adds them again.
        /// </summary>
        private void CreateCardBehavior(CardDataConfig p_cardDataConfig, bool p_pacified, int p_id = -1)
        {
            if (p_cardDataConfig is BattleCardDataConfig battleCardDataConfig)
            {
                if (m_cardBehavior is BattleCardBehavior)
                {
                    ((BattleCardBehavior)m_cardBehavior).Init(battleCardDataConfig, p_id, Rarity);
                    RemoveEventListeners();
                }
                else
                {
                    m_cardBehavior = new BattleCardBehavior(battleCardDataConfig, p_id, Rarity);
                }

                if (!p_pacified)
                {
                    ((BattleCardBehavior)m_cardBehavior).MakeWild(Singleton<CardCreator>.Instance.WildSolbevioDescription);
                }
            }
            else
            {
                if (m_cardBehavior != null)
                {
                    m_cardBehavior.Init(p_cardDataConfig, p_id, Rarity);
                    RemoveEventListeners();
                }
                m_cardBehavior = new CardBehavior(p_cardDataConfig, p_id, Rarity);
            }
        }

        /// <summary>
        /// Listeners are removed before being added, so repeated setup leaves exactly one
        /// subscription per fighter event.
        /// </summary>
        private void SetupCombatParameters(BattleCardBehavior p_cardBehavior, Attributes p_baseAttributes, int p_levelThatEvolved = int.MinValue, bool p_friendlyReward = false, bool p_loaded = false)
        {
            m_fighter.InitializeFighter(p_cardBehavior, this, p_baseAttributes, p_levelThatEvolved, p_friendlyReward, p_loaded);
            
            m_fighter.onEvolve.RemoveListener(EvolveEventListener);
            m_fighter.onStartCombat.RemoveListener(StartCombatEventListener);
            m_fighter.onEndCombat.RemoveListener(EndCombatEventListener);
            m_fighter.onEndUnconsciousness.RemoveListener(EndUnconsciousnessEventListener);

            m_fighter.onEvolve.AddListener(EvolveEventListener);
            m_fighter.onStartCombat.AddListener(StartCombatEventListener);
            m_fighter.onEndCombat.AddListener(EndCombatEventListener);
            m_fighter.onEndUnconsciousness.AddListener(EndUnconsciousnessEventListener);
        }

        /// <summary>
        /// Queues the evolution in the UI. When the creator's animation ends, the card is redefined
        /// with the new config, carrying over level, previous attributes, ID and rarity, and a
        /// player-owned fighter shows the evolution popup.
        /// </summary>
        private void EvolveEventListener(BattleCardDataConfig p_newCardDataConfig, int p_level, int p_xp, Attributes p_previousEvolutionAttributes)
        {
            System.Action l_onEnd = delegate ()
            {
                DefineCardData(p_newCardDataConfig, OwnedByPlayer, p_previousEvolutionAttributes, p_level, true, CardID, m_cardRarity);
                if (Fighter.OwnedByPlayer)
                {
                    Fighter.EvolutionPopUp();
                }
            };

            UIManager.Instance.NotifyToEnterToQueueEvolution(() =>
            {
                // StartEvolutionShowCard unsubscribes itself, so this subscription fires once per
                // evolution.
                UIManager.Instance.OnStartEvolutionInspect += StartEvolutionShowCard;
                Singleton<CardCreator>.Instance.EvolveSolbevio(CardBehavior.Config as BattleCardDataConfig, p_newCardDataConfig, Fighter.OwnedByPlayer, transform, l_onEnd, m_cardRarity);
            });
        }

        /// <summary>
        /// Unlocks the evolved form in the Stackpedia (and records it as captured when
        /// player-owned), lifts the card into the inspect presentation and shows its battle hint in
        /// the evolution UI. It then swaps its own subscription for the end-of-evolution one.
        /// </summary>
        public void StartEvolutionShowCard()
        {
            HideHintUI();
            SetupHintUI(true);

            UIManager.Instance.Stackpedia.Unlock(m_fighter.GetFighterData().cardBehavior.BattleCardDataConfig);
            if (m_fighter.OwnedByPlayer)
            {
                UIManager.Instance.Stackpedia.CapturedSolbevio(m_fighter.GetFighterData().cardBehavior.BattleCardDataConfig, m_fighter.ICard.Rarity, false);
            }

            PhysicalCollision.SetDisplaceable(false);
            Graphics.SortingToTop();
            Draggable.ShowHoverIndicator(false);
            Graphics.SetRotateBasedOnMouseState(true);

            // The fighter is dereferenced unchecked just above, so this check only guards the
            // status-effect hide.
            if (m_fighter != null)
            {
                m_fighter.CombatGraphics.HideStatusEffects();
            }

            m_appearAnim.PlayEnteryAnimations();
            UIManager.Instance.EvolutionCardUI.StaticHint.ShowBattleCardHint(m_fighter.GetFighterData(), m_fighter.OwnedByPlayer, Element, null);
            UIManager.Instance.OnStartEvolutionInspect -= StartEvolutionShowCard;
            UIManager.Instance.OnEndEvolutionInspect += FinishEvolutionInspectCard;
        }

        /// <summary>
        /// Restores the card after the evolution view and also removes the regular inspect
        /// handlers, in case they were still attached when the evolution began.
        /// </summary>
        private void FinishEvolutionInspectCard()
        {
            UIManager.Instance.InspectCardUI.StaticHint.HideWindow(null);
            m_draggable.SetEnabled(true);
            Graphics.SortingToDefault();
            Graphics.SetRotateBasedOnMouseState(false);
            PhysicalCollision.SetDisplaceable(true);
            if (m_fighter != null)
            {
                m_fighter.CombatGraphics.ShowStatusEffects();
            }

            UIManager.Instance.OnInspectCardStartFinished -= StartFinishInspectCard;
            UIManager.Instance.OnInspectCardFinished -= FinishInspectCard;
            UIManager.Instance.OnEndEvolutionInspect -= FinishEvolutionInspectCard;
        }

        /// <summary>
        /// Same presentation as evolution but for the capture UI. It subscribes nothing;
        /// FinishCaptureInspectCard must be called by the capture flow.
        /// </summary>
        public void StartCaptureInspectCard()
        {
            HideHintUI();
            SetupHintUI(true);

            PhysicalCollision.SetDisplaceable(false);
            Graphics.SortingToTop();
            Draggable.ShowHoverIndicator(false);
            Graphics.SetRotateBasedOnMouseState(true);
            if(m_fighter != null)
            {
                m_fighter.CombatGraphics.HideStatusEffects();
            }

            UIManager.Instance.CaptureCardUI.StaticHint.ShowBattleCardHint(m_fighter.GetFighterData(), m_fighter.OwnedByPlayer, Element, null);
        }

        /// <summary>
        /// Turns stacking back on if it was disabled, then undoes the capture presentation.
        /// </summary>
        public void FinishCaptureInspectCard()
        {
            if (!Stackable.GetCanStack)
            {
                Stackable.SetCanStack(true);
            }
            UIManager.Instance.InspectCardUI.StaticHint.HideWindow(null);
            m_draggable.SetEnabled(true);
            Graphics.SortingToDefault();
            Graphics.SetRotateBasedOnMouseState(false);
            PhysicalCollision.SetDisplaceable(true);
            if (m_fighter != null)
            {
                m_fighter.CombatGraphics.ShowStatusEffects();
            }
        }

        /// <summary>
        /// Locks the card, detaches any parent and child (pushing both back to board depth), stops
        /// movement and moves to the combat spot. Example: opponent at (4,0) and this card at (0,0)
        /// give a centre of (2,0).
        /// </summary>
        private void StartCombatEventListener(Fighter p_opponent)
        {
            m_physicalCollision.SetDisplaceable(false);
            m_draggable.SetEnabled(false);

            if (m_stackable.Parent != null)
            {
                m_stackable.Parent.Card.Draggable.SetDepthToBoard();
                m_stackable.Detach();
            }

            if (m_stackable.Child != null)
            {
                m_stackable.Child.Card.Draggable.SetDepthToBoard();
                m_stackable.Child.Detach();
            }

            m_fighter.MovementBehaviour.Stop();

            MoveToCombatPosition((p_opponent.transform.position + transform.position) / 2);
        }

        /// <summary>
        /// Stops this card's task without delay and removes it from its stack.
        /// </summary>
        public void RemoveCardsAttachedAndEndTasks()
        {
            m_stackable.CardTask?.Stop(false, true);
            m_stackable.RemoveFromStack();
        }

        /// <summary>
        /// A fighter swapped in takes the idle position of the ally it replaced. Otherwise the
        /// player side adds CombatPosition to the centre and the enemy side subtracts it, so the
        /// two sit mirrored. Example: centre (2,0) and CombatPosition (-1.5,0) put the player at
        /// (0.5,0) and the enemy at (3.5,0).
        /// </summary>
        private void MoveToCombatPosition(Vector3 p_center)
        {
            if (m_fighter.AllySwappedOut != null)
            {
                transform.position = m_fighter.AllySwappedOut.CombatIdlePosition;
            }
            else if (m_fighter.OwnedByPlayer)
            {
                transform.position = p_center + m_fighter.CombatPosition;
            }
            else
            {
                transform.position = p_center - m_fighter.CombatPosition;
            }
        }

        /// <summary>
        /// Skipped while the knockout screen is up, so the card stays locked until that UI
        /// finishes.
        /// </summary>
        private void EndCombatEventListener()
        {
            if (!m_onKnockedOutScreen)
            {
                m_physicalCollision.SetDisplaceable(true);
                m_draggable.SetEnabled(true);
            }
        }

        /// <summary>
        /// For wild cards, waking up ends in escape and despawn. With the animation, tasks and
        /// capture are stopped and the card is flagged despawning, then the escape VFX calls
        /// TryDrops and Despawn. Skipping the animation runs both directly.
        /// </summary>
        private void EndUnconsciousnessEventListener(bool p_skipAnimation)
        {
            //Only wild cards have fade away animation
            if (m_cardBehavior != null && m_cardBehavior.Tag.HasFlag(CardTag.WildSolbevio))
            {
                m_draggable.SetEnabled(false);
                PhysicalCollision.SetDisplaceable(false);
                m_audioPlayer.Stop(Audio.CardAudioID.SLEEP);

                if (!p_skipAnimation)
                {
                    if (m_stackable.CardTask != null)
                    {
                        m_stackable.CardTask.Stop(false, true);
                    }
                    if (m_stackable.CaptureTask != null)
                    {
                        m_stackable.CaptureTask.Stop(false);
                    }
                    m_despawning = true;
                    m_fighter.Graphics.PlayEscapeVFX(() => TryDrops(), () => Despawn(null, false, true));
                }
                else
                {
                    TryDrops();
                    Despawn(null, false, true);
                }
            }
        }

        /// <summary>
        /// Only a card with a parent is detached; a stack head keeps its children.
        /// </summary>
        private void TryUnstack()
        {
            if (m_stackable.Parent != null)
            {
                m_stackable.Detach();
            }
        }

        /// <summary>
        /// Scratch fields for the tent and card lookups in TryShowStackIndicator.
        /// </summary>
        private Tent l_tempTent;
        private Card l_card;

        /// <summary>
        /// Refreshes the drop target, lights the indicator for the new target, and turns off the
        /// one for the previous target only when the target changed. Target kinds are matched by
        /// exact runtime type, so subclasses of these droppables are not recognised.
        /// </summary>
        private void TryShowStackIndicator()
        {
            CheckStackValidCollision();
            if (m_droppableHovered != null)
            {
                if (m_droppableHovered.GetType() == typeof(Stackable))
                {
                    Stackable l_stackable = (Stackable)m_droppableHovered;
                    if (l_stackable.Card == null || l_stackable.Card.m_draggable == null)
                    {
                        return;
                    }
                    l_stackable.Card.m_draggable.ShowStackHoverIndicator(true);
                }
                else if (m_droppableHovered.GetType() == typeof(CombatArena))
                {
                    l_card = ((CombatArena)m_droppableHovered).GetHoveredAlly()?.ICard as Card;
                    if (l_card == null)
                    {
                        return;
                    }

                    l_card.Stackable.Card.m_draggable.ShowStackHoverIndicator(true);
                }
                else if (m_droppableHovered.GetType() == typeof(CombatArenaSlotDroppable))
                {
                    CombatArenaSlotDroppable slotDroppable = (CombatArenaSlotDroppable)m_droppableHovered;
                    slotDroppable.ShowHoverIndicator(true);
                    l_card = slotDroppable.Arena.GetFighterInSlot(slotDroppable.SlotIndex)?.ICard as Card;
                    if (l_card != null)
                    {
                        l_card.m_draggable.ShowStackHoverIndicator(true);
                    }
                }
                else if (m_droppableHovered.GetType() == typeof(TentDroppable) && CardSlot.SlotHovered == null && OwnedByPlayer)
                {
                    // Only a lone card whose tag is exactly Egg, owned by the player, opens the
                    // tent, and only while no card slot is hovered.
                    if (CardBehavior.Tag.Equals(CardTag.Egg) && Stackable.StackCount() == 1)
                    {
                        m_isOverTent = true;
                        l_tempTent = ((TentDroppable)m_droppableHovered).Tent;
                        l_tempTent.OpenTent(this.Stackable.GetAllInStack());
                    }
                }
            }
            // When the held card belongs to this card's stack, the interaction indicator is
            // cleared; otherwise the stack-hover indicator is cleared.
            if (m_previousDroppableHovered != null && m_droppableHovered != m_previousDroppableHovered && m_previousDroppableHovered.GetType() == typeof(Stackable))
            {
                Stackable l_stackable = (Stackable)m_previousDroppableHovered;
                if (DraggableManager.Instance.HeldDraggable != null && IsInStackOf(DraggableManager.Instance.HeldCard))
                {
                    l_stackable.Card.m_draggable.ShowInteractionIndicator(false);
                }
                else
                {
                    l_stackable.Card.m_draggable.ShowStackHoverIndicator(false);
                }
            }
            else if (m_previousDroppableHovered != null && m_droppableHovered != m_previousDroppableHovered && m_previousDroppableHovered.GetType() == typeof(CombatArena))
            {
                l_card = ((CombatArena)m_previousDroppableHovered).GetHoveredAlly()?.ICard as Card;
                if (l_card == null)
                {
                    return;
                }

                l_card.m_draggable.ShowInteractionIndicator(false);
            }
            else if (m_previousDroppableHovered != null && m_droppableHovered != m_previousDroppableHovered && m_previousDroppableHovered.GetType() == typeof(CombatArenaSlotDroppable))
            {
                CombatArenaSlotDroppable slotDroppable = (CombatArenaSlotDroppable)m_previousDroppableHovered;
                slotDroppable.ShowHoverIndicator(false);
                l_card = slotDroppable.Arena.GetFighterInSlot(slotDroppable.SlotIndex)?.ICard as Card;
                if (l_card != null)
                {
                    l_card.m_draggable.ShowInteractionIndicator(false);
                }
            }
            else if (m_previousDroppableHovered != null && m_droppableHovered != m_previousDroppableHovered && m_previousDroppableHovered.GetType() == typeof(TentDroppable))
            {
                m_isOverTent = false;
                l_tempTent = ((TentDroppable)m_previousDroppableHovered).Tent;
                l_tempTent.CloseTent();
            }

            // Remembered so that the next move can tell whether the target changed.
            m_previousDroppableHovered = m_droppableHovered;
        }

        /// <summary>
        /// Scratch state for the drop-target search; the offset's y is set to 0.6 at each search.
        /// </summary>
        Vector3 l_offsetToCheckCollider = new Vector3(0, 0, 0);
        private Dictionary<int, Stackable> l_foundStackables = new Dictionary<int, Stackable>();

        /// <summary>
        /// Overlaps a square box raised above the card by half the collider width, with sides of
        /// 0.6 times the collider width. Valid droppables are ranked by distance to a point 0.6
        /// below the box centre, and the nearest wins. Example: card at (0,0) with collider width 1
        /// gives a box centred at (0,0.5) of 0.6×0.6, with distances measured to (0,-0.1).
        /// </summary>
        private void CheckStackValidCollision()
        {
            l_offsetToCheckCollider.y = 0.6f;
            l_lastDistanceCheck = float.MaxValue;
            l_selectedCollider = -1;
            l_tempColliderPos = transform.position;
            l_tempColliderPos.y += m_physicalCollision.Collider.bounds.extents.x;
            l_tempSize.x = ((BoxCollider2D)m_physicalCollision.Collider).size.x * 0.6f;
            l_tempSize.y = l_tempSize.x;
            if (m_physicalCollision.Collider is BoxCollider2D)
            {
                l_stackableColliders = Physics2D.OverlapBoxAll(l_tempColliderPos, l_tempSize, 0, m_layer);

                for (int i = 0; i < l_stackableColliders.Length; i++)
                {
                    l_hasAnyCollision = false;
                    l_droppable = l_stackableColliders[i].GetComponent<IDroppable>();
                    l_hasAnyCollision = ValidateDroppable(l_droppable);
                    float l_distance = Vector3.Distance(l_stackableColliders[i].transform.position, l_tempColliderPos - l_offsetToCheckCollider);

                    if (l_hasAnyCollision && l_distance < l_lastDistanceCheck)
                    {
                        // The hovered target is overwritten only on improvement; if no candidate
                        // qualifies, the check below clears it.
                        m_droppableHovered = l_droppable;
                        l_lastDistanceCheck = l_distance;
                        l_selectedCollider = i;
                    }
                }
            }

            if (l_selectedCollider < 0)
            {
                m_droppableHovered = null;
            }
        }

        private Collider2D[] l_stackableColliders = default;
        private IDroppable l_droppable = default;
        private int l_selectedCollider = default;
        private float l_lastDistanceCheck = default;
        private Vector3 l_tempColliderPos = default;
        private Vector2 l_tempSize = default;
        private bool l_hasAnyCollision;

        /// <summary>
        /// Stack targets must be another stackable with no child and not already in this stack.
        /// Arenas need a config that allows stacking in combat, arena slots need a fighter, and
        /// tents always pass.
        /// </summary>
        private bool ValidateDroppable(IDroppable p_droppable)
        {
            if (p_droppable != null)
            {
                if (p_droppable.GetType() == typeof(Stackable))
                {
                    Stackable l_stackable = (Stackable)p_droppable;
                    if (l_stackable != m_stackable && l_stackable.Child == null && !l_stackable.IsInStackOf(m_stackable))
                    {
                        l_validStacking = l_stackable.Card.Draggable.IsValidStacking();
                        // && binds tighter than ||, so this passes for a valid stacking that is
                        // not a capture attempt, or for any target this card can capture.
                        if (l_validStacking && !IsTryingToCapture(l_stackable.Card) || CanCapture(l_stackable.Card))
                        {
                            return true;
                        }
                    }
                }
                else if (p_droppable.GetType() == typeof(CombatArena))
                {
                    if (m_cardBehavior.Config.CanStackInCombat)
                    {
                        return true;
                    }
                }
                else if (p_droppable.GetType() == typeof(CombatArenaSlotDroppable))
                {
                    if (m_fighter != null)
                    {
                        return true;
                    }
                }
                else if (p_droppable.GetType() == typeof(TentDroppable))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Scratch fields shared by ValidateDroppable and the release flow.
        /// </summary>
        private bool l_validStacking = false;

        private bool l_droppedInUI;
        private bool l_tryCapture;
        private bool l_reposition;
        private Vector3 l_repositionPos;
        private Stackable l_hoveredStackable;

        /// <summary>
        /// Forced drops do nothing. Otherwise UI drops are tried first. If the card missed a slot
        /// while over the backpack or PC it is moved to the reposition point. Otherwise it
        /// interacts with the hovered target, and a drop onto a stack can then start combat.
        /// </summary>
        private void ExecuteCardReleaseInteractions(bool p_forcedDrop)
        {
            if (p_forcedDrop)
            {
                return;
            }

            l_reposition = false;
            l_droppedInUI = TryDropInUI(out l_reposition, out l_repositionPos);
            l_hoveredStackable = null;

            if (!l_droppedInUI)
            {
                if (l_reposition)
                {
                    // Moves the card out from under the backpack or PC panel so that it is not
                    // left hidden behind the UI.
                    transform.position = l_repositionPos;
                    return;
                }

                if (m_droppableHovered != null)
                {
                    if (m_droppableHovered.GetType() == typeof(Stackable))
                    {
                        l_hoveredStackable = (Stackable)m_droppableHovered;
                        if (l_hoveredStackable == null || l_hoveredStackable.Card == null || l_hoveredStackable.Card.Despawning)
                        {
                            return;
                        }

                        // A capture device tries to capture the target card first; if the capture
                        // does not start, it simply stacks on the target.
                        l_tryCapture = m_cardBehavior.Tag.HasFlag(CardTag.CaptureDevice) && TryStartCapture(((Stackable)m_droppableHovered).Card);
                        if (!l_tryCapture)
                        {
                            AttachTo(((Stackable)m_droppableHovered).Card);
                        }
                    }
                    else if (m_droppableHovered.GetType() == typeof(CombatArena))
                    {
                        CombatArena l_combatArena = (CombatArena)m_droppableHovered;
                        // Dropping a combat-ready fighter on an arena with an allies list asks the
                        // arena to swap it in.
                        if (l_combatArena != null && Fighter != null && Fighter.CanFight && l_combatArena.allies != null)
                        {
                            l_combatArena.TrySwapFighter(Fighter);
                        }
                    }
                    else if (m_droppableHovered.GetType() == typeof(CombatArenaSlotDroppable))
                    {
                        CombatArenaSlotDroppable slotDroppable = (CombatArenaSlotDroppable)m_droppableHovered;
                        CombatArena combatArena = slotDroppable.Arena;
                        if (combatArena != null && Fighter != null && Fighter.CanFight)
                        {
                            // An occupied slot swaps fighters; an empty one lets the fighter join,
                            // provided the arena accepts more allies and has an enemy.
                            if (combatArena.IsSlotOccupied(slotDroppable.SlotIndex))
                            {
                                combatArena.TrySwapFighterInSlot(Fighter, slotDroppable.SlotIndex);
                            }
                            else if (combatArena.AcceptMoreAllies() && combatArena.enemy != null)
                            {
                                Fighter.JoinCombatAtSlot(combatArena.enemy, slotDroppable.SlotIndex);
                            }
                        }
                    }
                }

                // l_hoveredStackable is set only by the stack branch, so these combat starts
                // follow only a drop onto another card. Targets animating defeat or capture are
                // skipped, and a trainer only challenges TrainerOpponent or Gym cards.
                if (m_fighter != null && m_fighter.gameObject.activeSelf && l_hoveredStackable != null)
                {
                    if (l_hoveredStackable.Card.Fighter != null)
                    {
                        if (l_hoveredStackable.Card.Fighter.IsAnimatingDefeat || l_hoveredStackable.Card.Fighter.IsAnimatingCapture)
                        {
                            return;
                        }
                    }

                    m_fighter.TryStartCombat();
                }
                else if (m_trainerComponent != null && l_hoveredStackable != null)
                {
                    if (l_hoveredStackable.Card.m_cardBehavior.Tag.HasFlag(CardTag.TrainerOpponent) || l_hoveredStackable.Card.m_cardBehavior.Tag.HasFlag(CardTag.Gym))
                    {
                        m_trainerComponent.TryStartCombat(l_hoveredStackable.Card);
                    }
                }
            }
        }

        /// <summary>
        /// Sends the card to the first free Stack PC slot, when the slot accepts it and the stack
        /// is homogeneous.
        /// </summary>
        public void PutOnStackPC(bool p_shouldSetNewIndicator)
        {
            CardSlot l_slot = UIManager.Instance.GetFirstAvailableStackPCSlot(m_cardBehavior);
            if (l_slot != null && l_slot.CanReceiveCard(m_cardBehavior) && m_stackable.IsHomogenousStack(false))
            {
                PutCardInBackpack(l_slot, false, true, p_shouldSetNewIndicator);
            }
        }

        /// <summary>
        /// Slot priority: the hovered slot, then the first free backpack slot while the backpack is
        /// hovered, then the first free PC slot while the PC is hovered. None of these apply while
        /// the card is over a tent. Backpack and PC slots test homogeneity with different
        /// arguments.
        /// </summary>
        private bool TryDropInUI(out bool p_reposition, out Vector3 p_repositionPos)
        {
            l_droppedInUI = false;
            CardSlot l_slot = CardSlot.SlotHovered;

            //Just so there's any gap between hovering the filled slot and an empty one
            if (l_slot == null && BackpackDroppableUI.BackpackHovered)
            {
                l_slot = UIManager.Instance.GetFirstAvailableBackpackSlot(m_cardBehavior);
            }

            if (l_slot == null && StackPCDroppableUI.StackPCHovered)
            {
                l_slot = UIManager.Instance.GetFirstAvailableStackPCSlot(m_cardBehavior);
            }
            if (l_slot != null && !IsOverTent && !l_slot.IsStackPcSlot)
            {
                if (l_slot.CanReceiveCard(m_cardBehavior) && m_stackable.IsHomogenousStack(true))
                {
                    PutCardInBackpack(l_slot);
                    l_droppedInUI = true;
                }
                //Clicked on a filled slot outside of an Explore
                else if (!l_slot.IsEmpty && l_slot.CanReceiveCardIfEmpty(m_cardBehavior) && !l_slot.CurrentAutofill && m_stackable.IsHomogenousStack(true))
                {
                    // Dropping on a filled backpack slot that would accept this card if empty, and
                    // is not autofilled, asks the slot to switch cards.
                    l_slot.onTrySwitchCard?.Invoke(l_slot, gameObject, this);
                    l_droppedInUI = true;
                }

                else if (!l_slot.CanReceiveCard(m_cardBehavior) && m_stackable.IsHomogenousStack(true) && UIManager.Instance.GetFirstAvailableBackpackSlot(m_cardBehavior) != null)
                {
                    l_slot = UIManager.Instance.GetFirstAvailableBackpackSlot(m_cardBehavior);
                    PutCardInBackpack(l_slot);
                    l_droppedInUI = true;
                }
            }

            else if (l_slot != null && !IsOverTent && l_slot.IsStackPcSlot)
            {
                if (l_slot.CanReceiveCard(m_cardBehavior) && m_stackable.IsHomogenousStack(false))
                {
                    PutCardInBackpack(l_slot);
                    l_droppedInUI = true;
                }
            }

            else if (StoreDroppable.StoreHovered != null)
            {
                //If the card is storing another card, it cannot be sold
                if (m_storageComponent == null || m_storageComponent.StoredAmount <= 0)
                {
                    StoreDroppable l_store = StoreDroppable.StoreHovered;
                    if ((l_store.AcceptSellable && m_cardBehavior.Config.Sellable) || (l_store.AcceptMoney && m_cardBehavior.Tag.HasFlag(CardTag.Money)))
                    {
                        if(m_houseComponent != null)
                        {
                            m_houseComponent.Vacate();
                            m_houseComponent.Unlink();
                        }
                        l_store.ProcessCardReceived(this);
                        l_droppedInUI = true;
                    }
                }
                DragUnhoverEventListener();
            }

            // The reposition output depends only on where the card was released, not on whether
            // the drop succeeded; z is forced to 0 so that the card lands on the board plane.
            if ((l_slot != null && l_slot.IsBackpackSlot) || BackpackDroppableUI.BackpackHovered)
            {
                p_reposition = true;
                p_repositionPos = UIManager.Instance.BackPackSlots[0].DropPosition;
                p_repositionPos.z = 0;
            }
            else if ((l_slot != null && l_slot.IsStackPcSlot) || StackPCDroppableUI.StackPCHovered)
            {
                p_reposition = true;
                p_repositionPos = UIManager.Instance.StackPcUI.SetFreeSlotDropPosition;
                p_repositionPos.z = 0;
            }
            else
            {
                p_reposition = false;
                p_repositionPos = Vector3.zero;
            }
            return l_droppedInUI;
        }

        /// <summary>
        /// Same storage and house rules as a store drop, but the whole stack is sold from its
        /// head's position.
        /// </summary>
        public void TrySellStack()
        {
            //If the card is storing another card, it cannot be sold
            if (m_storageComponent == null || m_storageComponent.StoredAmount <= 0)
            {
                if (m_cardBehavior.Config.Sellable)
                {   
                    if(m_houseComponent != null)
                    {
                        m_houseComponent.Vacate();
                        m_houseComponent.Unlink();
                    }
                    
                    PackStore.SellStore.SellStack(Stackable, Stackable.GetHeadOfStack().Card.transform);
                }
            }
        }
        
        /// <summary>
        /// A config already seen in this pass reuses its reserved slot while capacity minus
        /// reserved count stays above 0; for example, with RemainingCapacity 3 and count 3 it
        /// returns null. Only the first entry for a config is checked. A new config takes the first
        /// backpack slot that is not reserved and accepts the card.
        /// </summary>
        private CardSlot GetBackpackSlotForPass(CardBehavior p_cardBehavior)
        {
            for (int i = 0; i < l_pendingBackpackSlots.Count; i++)
            {
                PendingBackpackSlot l_pending = l_pendingBackpackSlots[i];
                if (l_pending.config != p_cardBehavior.Config)
                    continue;

                if (l_pending.slot.RemainingCapacity - l_pending.count <= 0)
                    return null;

                l_pending.count++;
                l_pendingBackpackSlots[i] = l_pending;
                return l_pending.slot;
            }

            List<CardSlot> l_slots = UIManager.Instance.BackPackSlots;
            for (int i = 0; i < l_slots.Count; i++)
            {
                if (IsSlotPendingInPass(l_slots[i]))
                    continue;

                if (!l_slots[i].CanReceiveCard(p_cardBehavior) || !m_stackable.IsHomogenousStack(true))
                    continue;

                l_pendingBackpackSlots.Add(new PendingBackpackSlot { slot = l_slots[i], config = p_cardBehavior.Config, count = 1 });
                return l_slots[i];
            }

            return null;
        }

        /// <summary>
        /// Linear scan over the reservations of the current pass.
        /// </summary>
        private bool IsSlotPendingInPass(CardSlot p_slot)
        {
            for (int i = 0; i < l_pendingBackpackSlots.Count; i++)
            {
                if (l_pendingBackpackSlots[i].slot == p_slot)
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// One reservation: the slot, the config it holds in this pass, and how many cards are
        /// headed there.
        /// </summary>
        private struct PendingBackpackSlot
        {
            public CardSlot slot;
            public CardDataConfig config;
            public int count;
        }

        /// <summary>
        /// Reservations are cleared first, then each card of the stack gets a slot. Every card
        /// refreshes its lock graphics and collider. Cards given a slot are marked as dropped in
        /// UI, pulled out of the stack and jump to the backpack button, landing in the slot when
        /// the jump ends; the rest stay on the board.
        /// </summary>
        public void TryPutInBackpack()
        {
            List<Stackable> l_stackables = m_stackable.GetAllInStack();
            Vector3 l_buttonPosition = UIManager.Instance.GetBackpackButtonWorldPosition();
            l_buttonPosition.z = 0;

            l_pendingBackpackSlots.Clear();

            for (int i = 0; i < l_stackables.Count; i++)
            {
                CardSlot l_slot = GetBackpackSlotForPass(l_stackables[i].CardBehavior);
                Card l_card = l_stackables[i].Card;

                l_card.PhysicalCollision.UpdateLockedGraphics();
                l_card.CombineStackCollisions();

                if (l_slot == null)
                    continue;

                l_card.l_droppedInUI = true;
                l_stackables[i].RemoveFromMiddleStack(true);

                CardJumpAnimation l_cardJumpAnimation = new CardJumpAnimation();
                l_cardJumpAnimation.AnimateJumpTween(l_card, l_card.transform.position, l_buttonPosition, delegate (Card l_backToBackpackCard)
                {
                    l_card.PutCardInBackpack(l_slot);
                });
            }
        }

        /// <summary>
        /// Refused while a status-effect animation plays or the fighter is challenged to combat. A
        /// fighter always fills one unit; other stacks fill up to the slot's capacity. Example: 5
        /// cards into capacity 3 leaves 2, which goes to the next Explore slot (capacity 4 takes
        /// both) when the first slot was a backpack slot.
        /// </summary>
        public void PutCardInBackpack(ICardSlot p_slot, bool p_isAutoFill = false, bool p_callAction = true, bool p_shouldSetNewIndicator = false)
        {
            if (Fighter != null && Fighter.CombatGraphics != null)
            {
                if (Fighter.CombatGraphics.IsAnimatingNegativeStatusEffect || Fighter.CombatGraphics.IsAnimatingPositiveStatusEffect || m_fighter.ChallengedToCombat)
                {
                    return;
                }
            }
            // Fighter cards count as one, whatever the stack size.
            int l_stackCount = Fighter != null ? 1 : m_stackable.GetAllInStack().Count;
            int l_amountToFill = Fighter != null ? 1 : Mathf.Min(l_stackCount, p_slot.RemainingCapacity);
            int l_remainder = l_stackCount - l_amountToFill;

            FillBackpackSlot(p_slot, p_isAutoFill, p_callAction, p_shouldSetNewIndicator);
            DragUnhoverEventListener();

            if (l_remainder > 0 && p_slot is CardSlot l_initialSlot && l_initialSlot.IsBackpackSlot) //No not fill the second one if its an expand backpack slot
            {
                if (UIManager.Instance?.ExploreUI != null)
                {
                    int l_remainder2 = l_remainder;
                    while (l_remainder2 > 0)
                    {
                        CardSlot l_nextSlot = UIManager.Instance.ExploreUI.GetFirstAvailableSlot(m_cardBehavior);
                        if (l_nextSlot == null) break;

                        int l_amount2 = Mathf.Min(l_remainder2, l_nextSlot.RemainingCapacity);
                        if (l_amount2 <= 0) break;

                        FillBackpackSlot(l_nextSlot, p_isAutoFill, p_callAction, p_shouldSetNewIndicator);
                        l_remainder2 -= l_amount2;
                    }
                }
            }
        }

        /// <summary>
        /// The removal handler is attached only when the slot was empty, giving one subscription
        /// per occupied slot. Walking the stack up to the slot capacity (1 for fighters), the first
        /// card is detached and stacked onto the slot's current tip if any. Each card is handed to
        /// the slot and, when p_callAction is set, registered with the creator. The slot's state is
        /// then taken from that first card.
        /// </summary>
        private void FillBackpackSlot(ICardSlot p_slot, bool p_isAutoFill, bool p_callAction, bool p_shouldSetNewIndicator)
        {
            if (p_slot.IsEmpty)
            {
                p_slot.onRemoveSingleCard += HandleCardRemovedFromBackpack;
            }

            bool l_firstCard = true;
            Card l_firstSlotCard = null;
            m_stackable.ExecuteToTipOfStackTopToBottom(delegate (Stackable l_stackable)
            {
                if (l_firstCard)
                {
                    l_stackable.Detach();
                    l_firstCard = false;
                    l_firstSlotCard = l_stackable.Card;
                    if (!p_slot.IsEmpty)
                    {
                        if (p_slot.TipOfStackGO.Item1 is Card cardInSlot)
                        {
                            l_stackable.AttachToStackableIfPossible(cardInSlot.Stackable);
                        }
                    }
                }
                p_slot.PrepareCardToBeReceived(l_stackable.Card.gameObject, l_stackable.Card);
                if (p_callAction)
                {
                    AddCardOnBackpackAction(p_slot);
                }
            }, Fighter != null ? 1 : p_slot.RemainingCapacity);
            // Falls back to this card when no card was visited.
            Fighter l_fighter = l_firstSlotCard?.Fighter ?? m_fighter;
            CardBehavior l_cardBehavior = l_firstSlotCard?.CardBehavior ?? m_cardBehavior;
            bool l_corrupted = l_firstSlotCard?.Corrupted ?? Corrupted;

            p_slot.ShowUnconsciousGraphics(l_fighter != null && l_fighter.Unconscious);
            p_slot.HaveHouse = l_firstSlotCard != null ? l_firstSlotCard.m_ownedHouse != null : m_ownedHouse != null;

            if (l_fighter == null)
            {
                p_slot.ProcessCardReceived(l_cardBehavior, true, false, 0, p_corrupted: l_corrupted);
            }
            else
            {
                p_slot.ProcessCardReceived(l_fighter.GetFighterData(), l_fighter.OwnedByPlayer, l_fighter.Usable, true, p_isAutoFill, l_fighter.CurrentHealth, p_shouldSetNewIndicator, l_corrupted);
            }
        }

        /// <summary>
        /// Detaches the stack tip from the backpack slot that reported a removed card.
        /// </summary>
        private void HandleCardRemovedFromBackpack(ICardSlot p_slot, ICard p_card)
        {
            Stackable.DetachStackTipFromBackpack(p_slot, p_card);
        }

        #endregion
        #region Wobble / Grab Animation
        /// <summary>
        /// Clears the wobble rotation, resets the fighter's combat graphics and zeroes the
        /// graphics' local offset.
        /// </summary>
        public void ResetRotation()
        {
            m_wobbleEffectBehaviour.ResetRotation();
            if (Fighter != null && Fighter.CombatGraphics != null)
            {
                Fighter.CombatGraphics.Reset(true);
            }
            if (Graphics != null)
            {
                Graphics.ResetLocalPosition();
            }
        }
        #endregion
        /// <summary>
        /// Tests the 2D point against the graphics bounds with z taken as 0.
        /// </summary>
        public bool IsInPosition(Vector2 position)
        {
            return Bounds.Contains(position);
        }

        /// <summary>
        /// Asks the board manager to re-file this card under its current board.
        /// </summary>
        public void UpdateCurrentBoard()
        {
            Singleton<CardsInBoardManager>.Instance.UpdateBoardForCard(this);
        }

        #region Card Backpack & Filter Methods
        private void AddCardOnBackpackAction(ICardSlot p_slot)
        {
            Singleton<CardCreator>.Instance.AddCardToBackpack(this, p_slot);
        }
        #endregion
        #region Card Stack Methods
        /// <summary>
        /// Raises every card in the stack and refreshes each card's collision scale; the default
        /// version only restores sorting.
        /// </summary>
        private void StackSortingToTop()
        {
            m_stackable.ExecuteToStack(delegate (Stackable p_stackable)
            {
                p_stackable.Graphics.SortingToTop();
                p_stackable.Card.PhysicalCollision.UpdateScale();
            });
        }

        private void StackSortingToDefault()
        {
            m_stackable.ExecuteToStack(delegate (Stackable p_stackable)
            {
                p_stackable.Graphics.SortingToDefault();
            });
        }
        #endregion
        #region Card Task Methods
        /// <summary>
        /// Task control always goes through the CardTaskManager with the stack head.
        /// </summary>
        private void TryStartTask(Stackable p_headOfStack, bool p_load = false)
        {
            Singleton<CardTaskManager>.Instance.TryStartTask(p_headOfStack, p_load);
        }

        private bool l_canCapture = default;
        /// <summary>
        /// When the capture starts, the capture device turns off its collider and despawns with its
        /// disappear animation; the caller then skips stacking.
        /// </summary>
        private bool TryStartCapture(Card p_target)
        {
            l_canCapture = Singleton<CardTaskManager>.Instance.TryStartCapture(p_target, m_cardBehavior);

            if (l_canCapture)
            {
                m_physicalCollision.Active = false;
                Despawn(null, true);
            }

            return l_canCapture;
        }
        #endregion
        /// <summary>
        /// Drop table: a corrupted card uses the soot table at the next level, a purified card uses
        /// the regular table at the next level, and a clean card uses the regular table at its own
        /// level. Config drops are added on top. Needs a fighter for its level.
        /// </summary>
        private void TryDrops()
        {
            l_battleCardDataConfig = (BattleCardDataConfig)m_cardBehavior.Config;
            if (l_battleCardDataConfig != null)
            {
                if (Corrupted)
                {
                    l_dropsForLevel = m_sootDropsByLevel.GetDropsForNextLevel(m_fighter.Level);
                }
                else if (Purified)
                {
                    l_dropsForLevel = m_dropsByLevel.GetDropsForNextLevel(m_fighter.Level);
                }
                else
                {
                    l_dropsForLevel = m_dropsByLevel.GetDropsForLevel(m_fighter.Level);
                }

                for (int i = 0; i < l_dropsForLevel.Length; i++)
                {
                    Singleton<CardCreator>.Instance.TryCreate(l_dropsForLevel[i], transform.position, 0, 2);
                }
            }
            if (l_battleCardDataConfig.Drops != null)
            {
                for (int i = 0; i < l_battleCardDataConfig.Drops.Length; i++)
                {
                    Singleton<CardCreator>.Instance.TryCreate(l_battleCardDataConfig.Drops[i], transform.position, 0, 2);
                }
            }
        }

        /// <summary>
        /// Scratch fields used by TryDrops.
        /// </summary>
        private BattleCardDataConfig l_battleCardDataConfig = default;
        private RandomCard[] l_dropsForLevel = default;
        private int l_level = default;

        /// <summary>
        /// Holds the last unstore jump animation so that other code can inspect it.
        /// </summary>
        CardJumpAnimation l_cardJumpAnimation = null;
        public CardJumpAnimation GetJumpAnimation => l_cardJumpAnimation;

        /// <summary>
        /// Resets the stack, updates the collision scale and locks dragging while the card jumps to
        /// a free spot. When it lands, movement is reset, the entry animation plays and dragging is
        /// unlocked.
        /// </summary>
        public void UnstoreAnimation()
        {
            m_stackable.ResetInstance();
            PhysicalCollision.UpdateScale(false);
            m_draggable.SetEnabled(false);

            l_cardJumpAnimation = new CardJumpAnimation();
            l_cardJumpAnimation.AnimateToEmptySpotIfAny(this, 1.5f, 2, delegate (Card l_card)
            {
                UnstoreCardAction();
            }, false);
        }

        private void UnstoreCardAction()
        {
            TransformAnimator.ResetMovement();

            m_appearAnim.PlayEnteryAnimations();
            m_draggable.SetEnabled(true);
        }

        /// <summary>
        /// Clears only the wobble rotation, unlike ResetRotation.
        /// </summary>
        public void ResetWobble()
        {
            m_wobbleEffectBehaviour.ResetRotation();
        }

        private CardSlot l_tempCardSlot;

        #region Card Tasks Methods
        /// <summary>
        /// Pausing and resuming always target the head's task, so dragging any card in a stack
        /// affects the whole stack's task.
        /// </summary>
        private void PauseTask()
        {
            Stackable l_headOfStack = m_stackable.GetHeadOfStack();
            Singleton<CardTaskManager>.Instance.PauseTask(l_headOfStack);
        }

        private void ResumeTask()
        {
            Stackable l_headOfStack = m_stackable.GetHeadOfStack();
            Singleton<CardTaskManager>.Instance.ResumeTask(l_headOfStack);
        }

        private void StopTask(Stackable p_headOfStack, bool p_instant = false)
        {
            Singleton<CardTaskManager>.Instance.StopTask(p_headOfStack, p_instant);
        }
        #endregion
        /// <summary>
        /// For a head running a CardTaskRecipeConfig task only the active cards count; otherwise
        /// every card counts. Above one card, the head's collider grows to cover them and is the
        /// only active one. Example: 3 cards with an offset of -0.3 give
        /// ResizeColliderToNumberOfCards(3, 0.3). A lone card gets its own collider at size 1.
        /// </summary>
        public void CombineStackCollisions()
        {
            Stackable l_headOfStack = m_stackable.GetHeadOfStack();
            int count;
            if (l_headOfStack?.CardTask != null && l_headOfStack.CardTask.RecipeConfig is CardTaskRecipeConfig)
            {
                count = l_headOfStack.ActiveStackCount();
            }
            else
            {
                count = l_headOfStack.StackCount();
            }
            float l_offsetFromParent = Mathf.Abs(m_stackable.OffsetFromParent);
            if (count > 1)
            {
                l_headOfStack.Card.m_physicalCollision.ResizeColliderToNumberOfCards(count, l_offsetFromParent);
                l_headOfStack.ExecuteToStack(delegate (Stackable l_stackable)
                {
                    l_stackable.Card.m_physicalCollision.Active = l_stackable == l_headOfStack;
                });
            }
            else
            {
                m_physicalCollision.Active = true;
                m_physicalCollision.ResizeColliderToNumberOfCards(1, l_offsetFromParent);
            }
        }

        /// <summary>
        /// Expects a Card; any other ICard implementation fails the cast.
        /// </summary>
        public void AttachTo(ICard p_card)
        {
            m_stackable.AttachToStackableIfPossible(((Card)p_card).Stackable);
        }

        private List<Stackable> l_stackableList = default;
        /// <summary>
        /// Rebuilds this card's hint when any card in its stack is under the cursor.
        /// </summary>
        public void RefreshTaskHint()
        {
            l_stackableList = m_stackable.GetAllInStack();
            for (int i = 0; i < l_stackableList.Count; i++)
            {
                if (DraggableManager.Instance.IsHoveringDraggable(l_stackableList[i].Card.m_draggable))
                {
                    SetupHintUI();
                }
            }
        }

        public bool IsInStackOf(Card p_card)
        {
            return m_stackable.IsInStackOf(p_card.m_stackable);
        }

        /// <summary>
        /// True when this is a capture device aimed at a wild card, whatever the target's state.
        /// </summary>
        public bool IsTryingToCapture(Card p_prey)
        {
            return m_cardBehavior.Tag.HasFlag(CardTag.CaptureDevice) && p_prey.CardBehavior.Tag.HasFlag(CardTag.WildSolbevio);
        }

        /// <summary>
        /// Capture also needs the wild target to be unconscious and not already being captured.
        /// </summary>
        public bool CanCapture(Card p_prey)
        {
            if (p_prey == null)
            {
                return false;
            }
            else
            {
                return p_prey.m_cardBehavior.Tag.HasFlag(CardTag.WildSolbevio) && m_cardBehavior.Tag.HasFlag(CardTag.CaptureDevice) && p_prey.m_fighter.Unconscious && !p_prey.m_isBeingCaptured;
            }
        }

        #region Functional Methods
        /// <summary>
        /// Restores usability, the original base, the config's stacking rules and the config
        /// description.
        /// </summary>
        public void MakeActive()
        {
            Usable = true;
            m_cardGraphics.ChangeCardBaseToOriginal();
            m_cardBehavior.ChangeStackPossibilities(m_cardBehavior.Config);
            m_cardBehavior.SetDescription(m_cardBehavior.Config.NewDescription);
        }

        /// <summary>
        /// A null house makes the card inactive; a house makes it active.
        /// </summary>
        public void SetOwnedHouse(TeamMemberHouse p_house)
        {
            m_ownedHouse = p_house;
            if (p_house == null)
            {
                MakeInactive();
                return;
            }

            MakeActive();
        }

        /// <summary>
        /// Leaves the house if there is one, then takes the card out of the Explore backpack if it
        /// is there.
        /// </summary>
        public void TryUnlinkFromHouse()
        {
            m_ownedHouse?.RemoveFromHouse(this);
            TryRemoveFromBackpack();
        }

        /// <summary>
        /// Removes the card from its backpack slot if the Explore UI has it; p_onRemoved is passed
        /// through to the slot.
        /// </summary>
        public void TryRemoveFromBackpack(System.Action p_onRemoved = null)
        {
            if (UIManager.Instance.ExploreUI.IsInBackpack(m_cardBehavior, out l_tempCardSlot))
            {
                l_tempCardSlot?.RemoveCard(true, true, p_onRemoved);
            }
        }

        /// <summary>
        /// Only clears the movement lock on the collision.
        /// </summary>
        public void UnlockCard()
        {
            m_physicalCollision.SetMovementLock(false);
        }

        /// <summary>
        /// Makes the card unusable, greys it out and applies the inactive stack rules. It then
        /// removes the card from its stack, unless the head is running a CardTaskRecipeConfig task,
        /// in which case the stack is kept.
        /// </summary>
        public void MakeInactive()
        {
            Usable = false;
            m_cardGraphics.ChangeCardBaseToGrey();
            m_cardBehavior.ChangeStackPossibilities(m_inactiveStackDataConfig);
            CardTask l_taskHead = m_stackable.GetHeadOfStack()?.CardTask;
            if (l_taskHead != null && l_taskHead.RecipeConfig is CardTaskRecipeConfig)
            {
                return;
            }
            m_stackable.RemoveFromStack();
        }

        /// <summary>
        /// Plays the given animation list and then runs the despawn work; without an animation, the
        /// work runs at once.
        /// </summary>
        public void Despawn(ExecuteInOrderAnim p_despawnAnimation, System.Action p_endAction = null, bool p_defeated = false)
        {
            m_despawning = true;
            if(p_despawnAnimation != null)
            {
                p_despawnAnimation.PlayListCoroutine(delegate ()
                {
                    DespawnActions(p_endAction, true, p_defeated);
                });
            }
            else
            {
                DespawnActions(p_endAction, true, p_defeated);
            }
        }

        /// <summary>
        /// Destroys the mission through the instantiator and clears the reference.
        /// </summary>
        public void RemoveMissionFromCard()
        {
            if (Mission != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(Mission, Mission.gameObject);
                Mission = null;
            }
        }

        /// <summary>
        /// The disappear animation plays only when requested and while the object is active in the
        /// hierarchy; otherwise the despawn work runs immediately.
        /// </summary>
        public void Despawn(System.Action p_endAction = null, bool p_playDisappearAnimation = true, bool p_defeated = false)
        {
            m_despawning = true;
            if (p_playDisappearAnimation && gameObject.activeInHierarchy)
            {
                m_disappearAnim?.PlayListCoroutine(delegate ()
                {
                    DespawnActions(p_endAction, true, p_defeated);
                });
            }
            else
            {
                DespawnActions(p_endAction, true, p_defeated);
            }
        }

        /// <summary>
        /// Order: rebuild colliders, the end callback, the despawn event, notifying the creator,
        /// closing inspect if open, stopping tasks, leaving the house, and unequipping player-owned
        /// cards. It then clears the events and optionally destroys. m_despawning drops back to
        /// false at the end.
        /// </summary>
        private void DespawnActions(System.Action p_endAction, bool p_destroy = true, bool p_defeated = false)
        {
            CombineStackCollisions();
            if (p_endAction != null)
            {
                p_endAction.Invoke();
            }

            onDespawn?.Invoke(this, p_defeated);
            Singleton<CardCreator>.Instance.OnDespawnCard(this);

            if (l_inspecting)
            {
                UIManager.Instance.InspectCardUI.CloseSecondaryPanels();
                UIManager.Instance.NotifyFinishCardInspect();
            }

            if (m_stackable.CardTask != null)
            {
                m_stackable.CardTask.Stop(false, true);
            }

            if (m_stackable.CaptureTask != null)
            {
                m_stackable.CaptureTask.Stop(false);
            }
            if (m_ownedHouse != null)
            {
                m_ownedHouse.RemoveFromHouse(this);
            }

            if (OwnedByPlayer)
            {
                UnequipAll();
            }

            // Clearing onDespawn here is what tells ResetInstance that these actions already ran.
            onDespawn = null;
            onRevealBlueprint = null;
            if (p_destroy)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(this, gameObject);
            }
            m_despawning = false;
        }

        /// <summary>
        /// The card despawns when the task reports it is ready; the handler removes itself first,
        /// so it fires once.
        /// </summary>
        public void DespawnTaskWhenItsReady(CardTask p_targetTask)
        {
            p_targetTask.OnReadyToDespawn += HandleReadyToDespawn;
        }

        private void HandleReadyToDespawn(CardTask p_targetTask)
        {
            p_targetTask.OnReadyToDespawn -= HandleReadyToDespawn;
            PhysicalCollision.SetDisplaceable(true);
            Despawn();
        }

        /// <summary>
        /// Only the static slot subscriptions are removed on disable; part-level events stay until
        /// ResetInstance.
        /// </summary>
        private void OnDisable()
        {
            RemoveExternalEventListeners();
        }

        /// <summary>
        /// Clears the despawning flag when the instance is created.
        /// </summary>
        public void OnCreate()
        {
            m_despawning = false;
        }

        /// <summary>
        /// Returns the card to a blank state: pending despawn work runs without destroying, flags
        /// reset, the part components reset, and every attached runtime component (task, mission,
        /// trainer, trader, route block, equipment, house, storage) is destroyed and nulled.
        /// Abilities are forgotten, the behaviour is dropped, and graphics, soot and events are
        /// cleared.
        /// </summary>
        public void ResetInstance()
        {
            if(onDespawn != null)
            {
                DespawnActions(null, false);
            }
            DontSave = false;
            Usable = true;
            m_isBeingCaptured = false;
            if (Draggable != null)
            {
                Draggable.ResetInstance();
            }
            if (PhysicalCollision != null)
            {
                PhysicalCollision.ResetInstance();
            }
            if (Fighter != null)
            {
                Fighter.ResetInstance();
            }
            // The task is destroyed and cleared before Stackable.ResetInstance runs.
            if (m_stackable.CardTask != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(m_stackable.CardTask, m_stackable.CardTask.gameObject);
                m_stackable.SetTask(null);
            }
            if (Stackable != null)
            {
                Stackable.ResetInstance();
            }
            if (Mission != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(Mission, Mission.gameObject);
                Mission = null;
            }
            if (TrainerComponent != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(TrainerComponent, m_trainerComponent.gameObject);
                m_trainerComponent = null;
            }
            if (TraderComponent != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(m_traderComponent, m_traderComponent.gameObject);
                m_traderComponent = null;
            }
            if (RouteBlockComponent != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(RouteBlockComponent, RouteBlockComponent.gameObject);
                m_routeBlockComponent = null;
            }
            if (Equipment != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(Equipment, Equipment.gameObject);
                Equipment = null;
            }
            if(EquipmentBehavior != null)
            {
                EquipmentBehavior.ResetInstance();
            }
            if (HouseComponent != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(m_houseComponent, m_houseComponent.gameObject);
                m_houseComponent = null;
            }
            if (StorageComponent != null)
            {
                Singleton<InstantiatorManager>.Instance.Destroy(m_storageComponent, m_storageComponent.gameObject);
                m_storageComponent = null;
            }
            if (AbilityBehaviour != null)
            {
                m_abilityBehaviour.ForgetAllAbilities();
            }
            ResetRotation();
            m_cardBehavior = null;
            m_mission = null;
            m_trainerComponent = null;
            m_traderComponent = null;
            m_routeBlockComponent = null;
            m_physicalCollision.Collider.enabled = true;
            m_cardRarity = CardRarity.NORMAL;
            m_sootBehaviour.ResetInstance();
            // EggStats is a struct field, so its members are cleared in place.
            this.m_eggStats.CardDataConfig = null;
            this.m_eggStats.PassiveAbilities = null;
            this.m_eggStats.ActiveAbilities = null;
            RemoveEventListeners();
            RemoveExternalEventListeners();
            m_wobbleEffectBehaviour.ResetRotation();
            Graphics.ResetInstance();
            ResetDissolveRenderers();
            m_despawning = false;
        }

        /// <summary>
        /// Returns this card's own GameObject.
        /// </summary>
        public GameObject GetPrefab()
        {
            return gameObject;
        }

        /// <summary>
        /// Returns the card's saved place when it belongs to the given stack ID, or -1. ID 0 means
        /// the card was saved alone. Example: with m_stackID 123 and m_stackPlace 2,
        /// IsFromStack(123) gives 2 and IsFromStack(77) gives -1.
        /// </summary>
        private int IsFromStack(int p_index)
        {
            if (m_stackID == 0)
            {
                return -1;
            }

            if (m_stackID == p_index)
            {
                return m_stackPlace;
            }

            return -1;
        }

        private void UnequipAll()
        {
            if (this.EquipmentBehavior != null)
            {
                this.EquipmentBehavior.UnequipAll();
            }
        }

        /// <summary>
        /// Every value is written under p_index plus a suffix. The stack ID is the head's instance
        /// ID, used only as a grouping key shared by all cards of the stack within the same save.
        /// Only the head saves the task, keyed by that ID as a string, which is where
        /// CreateLoadedStacks reloads it.
        /// </summary>
        public void Save(string p_index)
        {
            m_stackCount = m_stackable.GetAllInStack().Count;
            m_stackPlace = m_stackable.StackCount();

            SaveHandlerManager.Instance.Save(p_index + "_ID", m_cardBehavior.CardID);
            SaveHandlerManager.Instance.Save(p_index + "_STACK_COUNT", m_stackCount);
            SaveHandlerManager.Instance.Save(p_index + "_STACK_PLACE", m_stackPlace);
            SaveHandlerManager.Instance.Save(p_index + "_RARITY", m_cardRarity);
            SaveHandlerManager.Instance.Save(p_index + "_LOCKED", m_physicalCollision.MovementLocked);

            if (m_stackCount > 1)
            {
                Stackable l_headOfStack = m_stackable.GetHeadOfStack();
                m_stackID = l_headOfStack.GetInstanceID();

                if (l_headOfStack == m_stackable)
                {
                    if (m_stackable.CardTask != null)
                    {
                        m_stackable.CardTask.Save(m_stackID.ToString());
                    }
                }

                SaveHandlerManager.Instance.Save(p_index + "_STACK_ID", m_stackID);
            }
            else
            {
                SaveHandlerManager.Instance.Save(p_index + "_STACK_ID", 0);
            }

            SaveHandlerManager.Instance.Save(p_index + "_REMAINING_USES", m_remainingUses);
            SaveHandlerManager.Instance.Save(p_index + "_USABLE", m_usable);
            SaveHandlerManager.Instance.Save(p_index + "_HAS_HOUSE", m_ownedHouse != null);
            SaveHandlerManager.Instance.Save(p_index + "_IS_TRAINER", m_trainerComponent != null);
            SaveHandlerManager.Instance.Save(p_index + "_IS_TRADER", m_traderComponent != null);

            // Exact tag comparison, so only cards tagged solely Equipment save their level here.
            if (m_cardBehavior.Tag == CardTag.Equipment)
            {
                SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_LEVEL", GetComponentInChildren<Equipment>().Level);
            }

            // Wild cards with a running capture save its progress and device ID; every other case
            // saves false.
            if (m_cardBehavior.Tag == CardTag.WildSolbevio)
            {
                CaptureTask l_captureTask = m_stackable.CaptureTask;
                if ((bool)l_captureTask)
                {
                    SaveHandlerManager.Instance.Save(p_index + "_IS_BEING_CAPTURED", true);
                    SaveHandlerManager.Instance.Save(p_index + "_IS_CAPTURED_PROGRESS", l_captureTask.Progress);
                    SaveHandlerManager.Instance.Save(p_index + "_CAPTURE_DEVICE", l_captureTask.CaptureDeviceId);
                }
                else
                {
                    SaveHandlerManager.Instance.Save(p_index + "_IS_BEING_CAPTURED", false);
                }
            }
            else
            {
                SaveHandlerManager.Instance.Save(p_index + "_IS_BEING_CAPTURED", false);
            }
            // Each equipped item is saved by config reference, level and rarity under its index,
            // with the count first so that Load knows how many to read.
            if(m_equipmentBehaviour?.CurrentEquipments != null)
            {
                SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_COUNT", m_equipmentBehaviour.CurrentEquipments.Count);
                for (int i = 0; i < m_equipmentBehaviour.CurrentEquipments.Count; i++)
                {
                    SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_" + i, new SaveReference(m_equipmentBehaviour.CurrentEquipments[i].Card.m_cardBehavior.Config));
                    SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_LEVEL_" + i, m_equipmentBehaviour.CurrentEquipments[i].Level);
                    SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_RARITY_" + i, m_equipmentBehaviour.CurrentEquipments[i].Card.Rarity);
                }
            }
            else
            {
                SaveHandlerManager.Instance.Save(p_index + "_EQUIPMENT_COUNT", 0);
            }
            // A house with ID 0 is given its instance ID on first save, so every card sharing the
            // house saves the same ID and Load can find one house for them. These writes reuse
            // m_stackCount and m_stackPlace, so after Save they hold the house's values; the
            // card's own values were written above.
            if (m_ownedHouse)
            {
                SaveHandlerManager.Instance.Save(p_index + "_HOUSE", new SaveReference(m_ownedHouse.House.m_cardBehavior.Config));
                if(m_ownedHouse.House.m_houseComponent.ID == 0)
                {
                    m_ownedHouse.House.m_houseComponent.ID = m_ownedHouse.House.GetInstanceID();
                }
                SaveHandlerManager.Instance.Save(p_index + "_HOUSE_ID", m_ownedHouse.House.m_houseComponent.ID);
                SaveHandlerManager.Instance.Save(p_index + "_HOUSE_POSITION", m_ownedHouse.House.transform.position);
                SaveHandlerManager.Instance.Save(p_index + "_HOUSE_LOCKED", m_ownedHouse.House.PhysicalCollision.MovementLocked);

                m_stackCount = m_ownedHouse.House.Stackable.GetAllInStack().Count;
                m_stackPlace = m_ownedHouse.House.Stackable.StackCount();
                SaveHandlerManager.Instance.Save(p_index + "HOUSE_STACK_COUNT", m_stackCount);
                SaveHandlerManager.Instance.Save(p_index + "HOUSE_STACK_PLACE", m_stackPlace);

                if (m_stackCount > 1)
                {
                    Stackable l_headOfStack = m_ownedHouse.House.Stackable.GetHeadOfStack();
                    m_stackID = l_headOfStack.GetInstanceID();
                    SaveHandlerManager.Instance.Save(p_index + "HOUSE_STACK_ID", m_stackID);
                }
                else
                {
                    SaveHandlerManager.Instance.Save(p_index + "HOUSE_STACK_ID", 0);
                }
            }
            // The fighter saves its config reference and then its own data under the same
            // sub-prefix.
            if (m_fighter)
            {
                SaveHandlerManager.Instance.Save(p_index + "_FIGHTER", new SaveReference(((CardBehavior)m_fighter.Behavior).Config));
                m_fighter.Save(p_index + "_FIGHTER");
            }
            if (m_abilityBehaviour != null)
            {
                m_abilityBehaviour.Save(p_index);
            }
            if (m_mission)
            {
                SaveHandlerManager.Instance.Save(p_index + "_MISSION", new SaveReference(m_mission.MissionDataConfig));
                m_mission.Save(p_index + "_MISSION");
            }
            if (m_trainerComponent)
            {
                m_trainerComponent.Save(p_index + "_TRAINER");
            }
            if (m_traderComponent)
            {
                m_traderComponent.Save(p_index + "_TRADER");
            }
            if (m_routeMechanicsBehavior)
            {
                m_routeMechanicsBehavior.Save(p_index);
            }
            if (m_eggStats.CardDataConfig != null)
            {
                SaveHandlerManager.Instance.Save(p_index + "_EGG_CONFIG", new SaveReference(m_eggStats.CardDataConfig));
                SaveHandlerManager.Instance.Save(p_index + "_EGG_ACTIVE_ABILITIES", m_eggStats.ActiveAbilities);
                SaveHandlerManager.Instance.Save(p_index + "_EGG_PASSIVE_ABILITIES", m_eggStats.PassiveAbilities);
            }
            if (m_storageComponent)
            {
                m_storageComponent.Save(p_index);
            }
            // Soot state is always saved, under its own suffix.
            m_sootBehaviour.Save(p_index + "_SOOT");
        }

        private SaveReference l_reference = null;
        /// <summary>
        /// Expects m_cardBehavior to be set already. Uses are loaded first; equipment cards are
        /// forced to 0. A card whose config has uses but none left is despawned and the rest is
        /// skipped. Example: config Uses 3 with 0 saved leads to despawn.
        /// </summary>
        public void Load(string p_index, Board p_board)
        {
            l_equipmentCount = 0;
            SaveHandlerManager.Instance.Load(p_index + "_REMAINING_USES", ref m_remainingUses);
            if(m_cardBehavior.Config.Tag.HasFlag(CardTag.Equipment))
            {
                m_remainingUses = 0;
            }
            RemainingUses = m_remainingUses;

            if (m_remainingUses <= 0 && m_cardBehavior.Config.Uses > 0)
            {
                Despawn(null, true);
            }
            else
            {
                if (m_cardBehavior.Config.Tag.HasFlag(CardTag.Badge))
                {
                    Singleton<CardCreator>.Instance.LoadedBadge(m_cardBehavior.Config);
                }
                SaveHandlerManager.Instance.Load(p_index + "_USABLE", ref m_usable);
                SaveHandlerManager.Instance.Load(p_index + "_EQUIPMENT_COUNT", ref l_equipmentCount);
                SaveHandlerManager.Instance.Load(p_index + "_HAS_HOUSE", ref l_hasHouse);
                SaveHandlerManager.Instance.Load(p_index + "_IS_TRAINER", ref l_isTrainer);
                SaveHandlerManager.Instance.Load(p_index + "_IS_TRADER", ref l_isTrader);
                SaveHandlerManager.Instance.Load(p_index + "_ID", ref l_id);
                SaveHandlerManager.Instance.Load(p_index + "_STACK_ID", ref m_stackID);
                SaveHandlerManager.Instance.Load(p_index + "_STACK_PLACE", ref m_stackPlace);
                SaveHandlerManager.Instance.Load(p_index + "_STACK_COUNT", ref m_stackCount);
                SaveHandlerManager.Instance.Load(p_index + "_LOCKED", ref l_locked);

                m_cardBehavior.SetID(l_id);
                m_cardBehavior.Usable = m_usable;

                m_physicalCollision.SetMovementLock(l_locked);

                // Each equipped item is recreated as a new card and equipped to this one. Only
                // FOIL among saved rarities is passed on to creation.
                for (int i = 0; i < l_equipmentCount; i++)
                {
                    CardRarity l_rarity = CardRarity.NORMAL;
                    SaveHandlerManager.Instance.Load(p_index + "_EQUIPMENT_" + i, ref l_reference);
                    SaveHandlerManager.Instance.Load(p_index + "_EQUIPMENT_LEVEL_" + i, ref l_equipmentLevel);
                    SaveHandlerManager.Instance.Load(p_index + "_EQUIPMENT_RARITY_" + i, ref l_rarity);

                    l_equipment = Singleton<CardCreator>.Instance.Create(l_reference.Reference as CardDataConfig, Vector3.zero, 0, 2, false, false, false, l_rarity == CardRarity.FOIL);

                    l_equipmentBehavior = l_equipment.GetComponentInChildren<Equipment>();
                    if (l_equipmentBehavior != null)
                    {
                        l_equipmentBehavior.SetLevel(l_equipmentLevel);
                        l_equipmentBehavior.EquipToCard(this);
                    }
                }
                // Cards that shared a house find the already-loaded one by ID. Otherwise the house
                // is created on the hub board at its saved position, taking its instance ID when
                // the saved ID is 0. Its lock and stack data are then restored before this card is
                // placed in it.
                if (l_hasHouse)
                {
                    SaveHandlerManager.Instance.Load(p_index + "_HOUSE", ref l_reference);
                    SaveHandlerManager.Instance.Load(p_index + "_HOUSE_ID", ref l_houseID);
                    SaveHandlerManager.Instance.Load(p_index + "_HOUSE_POSITION", ref l_housePos);
                    SaveHandlerManager.Instance.Load(p_index + "_HOUSE_LOCKED", ref l_locked);

                    l_house = null;
                    Singleton<CardCreator>.Instance.GetLoadedHouse(l_houseID, out l_house);

                    if (l_house == null)
                    {
                        l_house = Singleton<CardCreator>.Instance.CreateLoadedCard(l_reference.Reference as CardDataConfig, l_housePos, 0, 2, false, Board.Hub);
                        if (l_houseID == 0)
                        {
                            l_houseID = l_house.GetInstanceID();
                        }
                        l_house.m_houseComponent.ID = l_houseID;
                    }

                    SaveHandlerManager.Instance.Load(p_index + "HOUSE_STACK_COUNT", ref l_stackCount);
                    SaveHandlerManager.Instance.Load(p_index + "HOUSE_STACK_PLACE", ref l_stackPlace);
                    SaveHandlerManager.Instance.Load(p_index + "HOUSE_STACK_ID", ref l_stackID);
                    
                    l_house.PhysicalCollision.SetMovementLock(l_locked);
                    l_house.SetStackParameters(l_stackCount, l_stackPlace, l_stackID);
                    l_house.GetComponentInChildren<TeamMemberHouse>().Populate(this);
                }
                if (l_isTrainer)
                {
                    m_trainerComponent.Load(p_index + "_TRAINER");
                }
                if (l_isTrader)
                {
                    m_traderComponent.Load(p_index + "_TRADER");
                }

                if (m_mission)
                {
                    m_mission.Load(p_index + "_MISSION");
                }

                if (m_cardBehavior != null)
                {
                    if (m_cardBehavior.Tag == CardTag.Equipment)
                    {
                        SaveHandlerManager.Instance.Load(p_index + "_EQUIPMENT_LEVEL", ref l_equipmentLevel);
                        GetComponentInChildren<Equipment>()?.SetLevel(l_equipmentLevel);
                    }
                    // When a _FOIL key exists it alone decides, and _RARITY is not read; a false
                    // foil value leaves the rarity unchanged.
                    if (SaveHandlerManager.Instance.HasKey(p_index + "_FOIL"))
                    {
                        bool l_foil = false;
                        SaveHandlerManager.Instance.Load(p_index + "_FOIL", ref l_foil);
                        if (l_foil)
                        {
                            m_cardRarity = CardRarity.FOIL;
                        }
                    }
                    else if (SaveHandlerManager.Instance.HasKey(p_index + "_RARITY"))
                    {
                        SaveHandlerManager.Instance.Load(p_index + "_RARITY", ref m_cardRarity);
                        m_cardBehavior.SetRarity(m_cardRarity);
                    }
                    if (m_fighter)
                    {
                        // The object is activated before the fighter loads.
                        gameObject.SetActive(true);
                        m_fighter.Load(p_index + "_FIGHTER");
                        // An unconscious Stacka fires its defeat drop once if that has not
                        // happened yet, then despawns and ends the load. An unconscious
                        // soot-element battle card also despawns and stops loading.
                        if (m_cardBehavior.Config is StackaCardDataConfig && m_fighter.Unconscious)
                        {
                            if(!m_fighter.StackaDropped)
                            {
                                m_fighter.CallOnDefeatStacka();
                            }
                            Despawn(null, true);
                            return;
                        }
                        else if (m_cardBehavior.Config is BattleCardDataConfig l_battleConfig && l_battleConfig.Element.HasFlag(Element.Soot) && m_fighter.Unconscious)
                        {
                            Despawn(null, true);
                            return;
                        }
                        // For a player-owned fighter, the unregister event is raised, and the
                        // graphics are rebuilt when usable or set grey with the saved rarity when
                        // not.
                        if (m_fighter.OwnedByPlayer)
                        {
                            Singleton<CardCreator>.Instance.onUnregisterSolbevio?.Invoke(this);
                            if (m_usable)
                            {
                                m_cardGraphics.ChangeGraphics(m_cardBehavior.Config, m_cardRarity, Element);
                            }
                            else
                            {
                                m_cardGraphics.SetRarity(m_cardRarity);
                                m_cardGraphics.ChangeCardBaseToGrey();
                            }
                        }

                        if (m_cardBehavior.Tag.HasFlag(CardTag.WildSolbevio))
                        {
                            SaveHandlerManager.Instance.Load(p_index + "_IS_BEING_CAPTURED", ref m_isBeingCaptured);
                            SaveHandlerManager.Instance.Load(p_index + "_IS_CAPTURED_PROGRESS", ref l_progress);
                            // A save without the device key restores with the first device.
                            l_captureDeviceId = 0;
                            SaveHandlerManager.Instance.Load(p_index + "_CAPTURE_DEVICE", ref l_captureDeviceId);
                            // A capture in progress restarts from its saved progress and device,
                            // and the wake-up timer is cancelled so that the card stays
                            // capturable.
                            if (m_isBeingCaptured)
                            {
                                Singleton<CardTaskManager>.Instance.StartCaptureLoad(this, l_progress, l_captureDeviceId);
                                m_fighter.UnconsciousController.CancelUnconsciousController();
                            }
                        }
                    }
                    if (m_routeMechanicsBehavior)
                    {
                        m_routeMechanicsBehavior.Load(p_index);
                    }
                    
                    // l_reference is a field reused from the equipment and house loads, so it is
                    // cleared first and stays null when no egg key exists.
                    l_reference = null;
                    SaveHandlerManager.Instance.Load(p_index + "_EGG_CONFIG", ref l_reference);
                    if (l_reference != null)
                    {
                        m_eggStats.CardDataConfig = l_reference.Reference as CardDataConfig;
                        SaveHandlerManager.Instance.Load(p_index + "_EGG_ACTIVE_ABILITIES", ref m_eggStats.ActiveAbilities);
                        SaveHandlerManager.Instance.Load(p_index + "_EGG_PASSIVE_ABILITIES", ref m_eggStats.PassiveAbilities);
                    }
                    m_cardGraphics.SetRarity(m_cardRarity);
                    if (m_storageComponent)
                    {
                        m_storageComponent.Load(p_index);
                    }
                    if (m_abilityBehaviour != null)
                    {
                        m_abilityBehaviour.Load(p_index);
                    }
                    m_sootBehaviour.Load(p_index + "_SOOT");

                    // OwnedByPlayer needs a fighter, so reading m_fighter.Level here cannot hit a
                    // missing fighter.
                    if (OwnedByPlayer)
                    {
                        UIManager.Instance.Stackpedia.CheckRecoupSolbevio(m_cardBehavior.Config as BattleCardDataConfig, m_fighter.Level, Rarity);
                    }
                    UpdateGraphics();
                    if (m_fighter != null)
                    {
                        // Raising the health event with the loaded values refreshes any health
                        // display.
                        m_fighter.OnChangeHealth?.Invoke(m_fighter.CurrentHealth, m_fighter.CurrentMaxHealth);
                    }
                }
            }
        }

        /// <summary>
        /// Scratch fields filled by Load from the save.
        /// </summary>
        private bool l_hasHouse;
        private bool l_isTrainer;
        private bool l_locked;
        private bool l_isTrader;
        private Card l_equipment;
        private Card l_house;
        private Vector3 l_housePos;
        private float l_progress;
        private int l_captureDeviceId;
        private int l_equipmentCount;
        private int l_equipmentLevel = default;
        private int l_id;
        private int l_houseID;
        private int l_stackPlace;
        private int l_stackCount;
        private int l_stackID = 0;
        private Equipment l_equipmentBehavior;
        /// <summary>
        /// Runs after every card has loaded. Cards from this card's saved stack are collected by
        /// place, keeping the first card when two share a place, and each is attached onto the next
        /// place up. Example: places 0, 1 and 2 give a count of 3; j=3 is skipped, j=2 attaches
        /// place 1 onto 2, and j=1 attaches place 0 onto 1. The head's task is then started in load
        /// mode and its saved state reloaded.
        /// </summary>
        public void CreateLoadedStacks(List<Card> p_cards)
        {
            if (m_stackCount > 0)
            {
                l_foundStackables.Clear();
                for (int i = 0; i < p_cards.Count; i++)
                {
                    l_stackable = p_cards[i].m_stackable;
                    if (l_stackable != null)
                    {
                        l_place = l_stackable.Card.IsFromStack(m_stackID);

                        if (l_place > -1)
                        {
                            l_foundStackables.TryAdd(l_place, l_stackable);
                        }
                    }
                }

                // Only consecutive places link, so a gap in the saved places leaves the stack
                // split at that point.
                for (int j = l_foundStackables.Count; j >= 1; j--)
                {
                    if (l_foundStackables.ContainsKey(j) && l_foundStackables.ContainsKey(j - 1))
                    {
                        l_foundStackables[j - 1].AttachToStackable(l_foundStackables[j], false);
                    }
                }
                m_stackable.ReorderStackZ();
                TryStartTask(m_stackable.GetHeadOfStack(), true);
                if (m_stackable.CardTask != null)
                {
                    m_stackable.CardTask.Load(m_stackID.ToString());
                }
            }
        }

        /// <summary>
        /// Scratch fields used by CreateLoadedStacks.
        /// </summary>
        private Stackable l_stackable = null;
        private int l_place = default;
        /// <summary>
        /// Only a player fighter saved as fighting is handled. It looks for a conscious enemy card
        /// with the same combat ID, leaves the backpack if needed, then joins that enemy's arena or
        /// starts a new fight. With no such enemy, the fighter is marked as not fighting.
        /// </summary>
        public void LoadFight(List<Card> p_cards)
        {
            if (m_fighter != null && m_fighter.IsFighting && m_fighter.OwnedByPlayer)
            {
                l_startedCombat = false;
                for (int i = 0; i < p_cards.Count; i++)
                {
                    if (p_cards[i].m_cardBehavior != CardBehavior && p_cards[i].m_fighter != null && !p_cards[i].m_fighter.Unconscious && p_cards[i].m_fighter.CombatId == m_fighter.CombatId)
                    {
                        if (p_cards[i].m_fighter.OwnedByPlayer)
                        {
                            continue;
                        }

                        if (CardCreator.Instance.IsInBackpack(m_fighter.ICard as Card))
                        {
                            TryRemoveFromBackpack();
                        }

                        if (p_cards[i].m_fighter.CombatArena != null)
                        {
                            m_fighter.JoinCombat(p_cards[i].m_fighter);
                        }
                        else
                        {
                            m_fighter.StartCombat(p_cards[i].m_fighter);
                            p_cards[i].m_fighter.CombatGraphics.SetupAsEnemyFighter(p_cards[i].m_fighter);
                        }
                        l_startedCombat = true;
                        break;
                    }
                }

                if (!l_startedCombat)
                {
                    m_fighter.SetNotFighting();
                }
            }
        }

        private bool l_startedCombat = false;

        /// <summary>
        /// For an enemy trainer, fighters whose owner ID matches the trainer ID join its team, and
        /// the unconscious ones are collected and killed after the scan. Trainers whose gym ID
        /// matches are added as members too. The trainer is set fighting when anyone joined.
        /// </summary>
        public void LoadTrainer(List<Card> p_cards)
        {
            l_markToDie.Clear();
            if (m_trainerComponent != null && !m_trainerComponent.IsAlly)
            {
                bool l_addedTeamMember = false;
                for (int i = 0; i < p_cards.Count; i++)
                {
                    if (p_cards[i].m_fighter != null && p_cards[i].m_fighter.OwnerID == m_trainerComponent.TrainerID)
                    {
                        p_cards[i].m_fighter.SetOwnerTransform(m_trainerComponent.transform);
                        l_addedTeamMember = true;
                        m_trainerComponent.AddTeamMember(p_cards[i]);

                        if (p_cards[i].m_fighter.Unconscious)
                        {
                            l_markToDie.Add(p_cards[i].m_fighter);
                        }
                    }
                }

                for (int i = 0; i < l_markToDie.Count; i++)
                {
                    l_markToDie[i].Die();
                }

                for (int i = 0; i < p_cards.Count; i++)
                {
                    if (p_cards[i].m_trainerComponent != null && p_cards[i].m_trainerComponent.GymID == m_trainerComponent.TrainerID)
                    {
                        m_trainerComponent.AddTeamMember(p_cards[i], false);
                        l_addedTeamMember = true;
                    }
                }

                if (l_addedTeamMember)
                {
                    m_trainerComponent.IsFighting = true;
                }
            }
        }

        /// <summary>
        /// Scratch fields used by LoadTrainer.
        /// </summary>
        private bool l_addedTeamMember = false;
        private List<Fighter> l_markToDie = new List<Fighter>();

        private List<AbilityInCooldownInfo> l_tempCurrentAbilityInCooldownInfo = new List<AbilityInCooldownInfo>();
        /// <summary>
        /// Lists only the abilities currently in cooldown, with name, icon and remaining time. The
        /// same list instance is cleared and returned on every call, and the ability behaviour must
        /// be present.
        /// </summary>
        public List<AbilityInCooldownInfo> GetCurrentAbilityInCooldownInfo()
        {
            l_tempCurrentAbilityInCooldownInfo.Clear();
            List<Ability> l_equippedAbilities = this.AbilityBehaviour.EquippedActiveAbilitiesIncludeEquip;
            for (int i = 0; i < l_equippedAbilities.Count; i++)
            {
                if (l_equippedAbilities[i].IsInCooldown)
                {
                    l_tempCurrentAbilityInCooldownInfo.Add(new AbilityInCooldownInfo
                    {
                        abilityName = l_equippedAbilities[i].ability.AbilityName,
                        icon = l_equippedAbilities[i].ability.icon,
                        remainingTime = Singleton<AbilityCooldownManager>.Instance.GetCooldownTime(l_equippedAbilities[i])
                    });
                }
            }
            return l_tempCurrentAbilityInCooldownInfo;
        }

        #endregion
        #region Loaded Methods
        /// <summary>
        /// Used when loading a house, so that its stack can be rebuilt by CreateLoadedStacks like
        /// any other card.
        /// </summary>
        public void SetStackParameters(int p_stackCount, int p_stackPlace, int p_stackID)
        {
            m_stackCount = p_stackCount;
            m_stackPlace = p_stackPlace;
            m_stackID = p_stackID;
        }
        #endregion
        #region NaughtyAttribute Methods
        /// <summary>
        /// Inspector buttons from NaughtyAttributes: log the config name, drop the behaviour
        /// reference, or despawn after a 5-second timer.
        /// </summary>
        [Button]
        private void PrintConfigName()
        {
            Debug.Log(CardBehavior.Config.name);
        }

        [Button]
        private void DestroyBehavior()
        {
            m_cardBehavior = null;
        }

        [Button]
        private void StartDestructionTimer()
        {
            StartCoroutine(DestructionTimer());
        }

        private IEnumerator DestructionTimer()
        {
            yield return new WaitForSeconds(5);

            Despawn();
        }
        #endregion
        /// <summary>
        /// A value type copied with the card. Save writes it only when CardDataConfig is set, and
        /// ResetInstance clears all three fields.
        /// </summary>
        public struct EggStats
        {
            public CardDataConfig CardDataConfig;
            public List<AbilityConfig> PassiveAbilities;
            public List<AbilityConfig> ActiveAbilities;
        }
    }
}
