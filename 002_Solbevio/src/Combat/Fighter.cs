/*
 * Runs one card's creature in real-time combat and keeps its stats, health, experience and level.
 * Stats are base values rolled once in InitializeFighter (or read back in Load), plus per-level
 * gains from the card data, with m_attributesModifier applied on top in RefreshAttributes. In
 * combat, two fighters share one CombatArena: player-owned fighters are its allies and the other
 * side is its single enemy. Update fills a turn bar, and a full bar starts a coroutine chain that
 * runs prepare, attack, hit and return. Defeat, unconsciousness, the queued XP and level-ups,
 * evolution notices, and save and load are handled here too. InitializeFighter or Load must run
 * before anything that reads m_battleCardBehavior or m_card.
 */
namespace Solbevio.Combat
{
    using Adaptors;
    using Audio;
    using Boards;
    using Cards;
    using FMODUnity;
    using GameMechanics;
    using I2.Loc;
    using Interfaces;
    using LZTween;
    using NaughtyAttributes;
    using Save;
    using SO;
    using Solbevio.VFX.Animation;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UI;
    using UnityEngine;
    using UnityEngine.Events;
    using Utilities;

    /// <summary>
    /// A Collider2D is required because TryStartCombat looks for other combatants with an overlap
    /// box sized from m_collider, and it only does so when that collider is a BoxCollider2D. Any
    /// other collider shape means this fighter never starts combat on its own.
    /// </summary>
    [RequireComponent(typeof(Collider2D))]
    public class Fighter : MonoBehaviour, IHaveAttributes
    {
        [Header("Design")]
        [SerializeField] private Vector3 m_combatPosition;
        [SerializeField] private Vector2 m_combatStartOffset;
        [SerializeField] private float m_combatSpeedMultiplier;
        /// <summary>
        /// Seconds that AttackReturnCoroutine waits after the card is back in its slot. Only after
        /// this wait are onEndAttackAnimation raised and m_animatingAttack cleared, so the turn bar
        /// stays paused for that time.
        /// </summary>
        [SerializeField] private float m_timingToFinishAttack;
        /// <summary>
        /// Despite its name, this scales the critical damage bonus, not the chance of a critical
        /// hit. GetCriticalDamageMod multiplies the card's CriticalHitDamagePercentage by it for
        /// every fighter not owned by the player.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float m_rivalCriticalChanceModifier;
        /// <summary>
        /// ElementMultiplier returns this when the defender's element is in the attacker affinity's
        /// strongAgainst flags, and the ineffective value below when it is in weakAgainst. The
        /// strong check runs first, so it wins if both match.
        /// </summary>
        [SerializeField] private float m_effectiveElementMultiplier = 2f;
        [SerializeField] private float m_ineffectiveElementMultiplier = 0.5f;
        [SerializeField] private bool m_allowOnly1Buff = true;
        [SerializeField, Range(0f, 1f)] private float m_postCaptureHealthPercentage = 0.25f;
        /// <summary>
        /// Fraction of max health restored by EndUnconsciousnessTime, rounded up. With max health
        /// 37 and 0.1, the fighter wakes with ceil(3.7) = 4 health.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float m_regainConsciousnessHealthPercentage = 0.1f;
        [SerializeField] private LevelCapConfig m_levelCap;
        /// <summary>
        /// Delay passed to the arena's Destroy call in RemoveFromCombat, which gives the arena's
        /// EXIT animation time to play before the object goes.
        /// </summary>
        [SerializeField] private float m_disappearArenaTiming = 0.3f;
        [SerializeField] private Adaptors.LocalizedString m_levelCapWarning;

        // Animation
        [Header("Animation")]
        [SerializeField] private EaseType m_attackAnticipationEase;
        /// <summary>
        /// The three eases and times below describe the phases of one attack: anticipation (pull
        /// back), attack (lunge) and return. The coroutines that run them use Mathf.SmoothStep for
        /// easing.
        /// </summary>
        [SerializeField] private EaseType m_attackEase;
        [SerializeField] private EaseType m_attackReturnEase;
        [SerializeField] private float m_attackAnticipationTime;
        [SerializeField] private float m_attackTime;
        [SerializeField] private float m_attackReturnTime;
        /// <summary>
        /// Horizontal gap kept from the target slot at the end of a lunge. A player fighter stops
        /// this far to the left of the enemy slot, and an enemy stops this far to the right of the
        /// ally slot.
        /// </summary>
        [SerializeField] private float m_opponentContactOffset;
        /// <summary>
        /// The LeftSide animations play when OwnedByPlayer is true and the RightSide ones play
        /// otherwise. The player's fighters attack from the left of the arena.
        /// </summary>
        [SerializeField] private ObjectAnimationBehaviour m_leanToAttackLeftSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_leanBackFromAttackLeftSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_receiveAttackLeftSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_leanToAttackRightSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_leanBackFromAttackRightSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_receiveAttackRightSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_defeatLeftSideAnim;
        [SerializeField] private ObjectAnimationBehaviour m_defeatRightSideAnim;

        // References
        [Header("References")]
        [SerializeField] private CombatGraphics m_combatGraphics;
        [SerializeField] private TriggerBehaviour m_triggerBehaviour;
        /// <summary>
        /// TryStartCombat and StartCombat pick the stacka arena prefab when either fighter's card
        /// data is a StackaCardDataConfig, and this prefab otherwise.
        /// </summary>
        [SerializeField] private CombatArena m_combatArenaPrefab;
        [SerializeField] private CombatArena m_stackaArenaPrefab;
        /// <summary>
        /// The transform that is actually moved during attacks and arena entry. Its position at the
        /// end of MoveCoroutine becomes m_idlePosition.
        /// </summary>
        [SerializeField] private Transform m_cardT;
        [SerializeField] private ElementalAffinitiesConfig m_elementalAffinitiesConfig;
        [SerializeField] private UnconsciousController m_unconsciousController;
        [SerializeField] private MovementBehaviour m_movementBehaviour;
        [SerializeField] private StatusEffectBehavior m_statusEffectBehaviour;
        [SerializeField] private DamageGraphics m_damageGraphicsPrefab;
        /// <summary>
        /// Layer mask for the overlap box in TryStartCombat. Only arenas, fighters and cards on
        /// these layers are found.
        /// </summary>
        [SerializeField] private LayerMask m_combatLayer;
        [SerializeField] private CardAudioPlayer m_audioPlayer;
        [SerializeField] private Collider2D m_collider;
        /// <summary>
        /// Drawn from the owning trainer to this fighter by ShowLinkLine. It is disabled in Awake
        /// and only enabled for trainer-owned fighters.
        /// </summary>
        [SerializeField] private LineRenderer m_linkLine;
        /// <summary>
        /// Supplies PercentageOfTaskSpeedWhenInCold, which TaskSpeed uses while InCold is set.
        /// </summary>
        [SerializeField] private RouteMechanicsConfig m_routeMechanicsConfig;

        // Events
        [HideInInspector] public UnityEvent<Fighter> onStartCombat;
        /// <summary>
        /// Raised by Evolve with the form to evolve into, the current level and XP, and a snapshot
        /// of the pre-evolution base attributes. This class does not swap the card itself; it only
        /// reports the evolution through this event.
        /// </summary>
        [HideInInspector] public UnityEvent<BattleCardDataConfig, int, int, Attributes> onEvolve;
        [HideInInspector] public UnityEvent onEndEvolve;
        [HideInInspector] public UnityEvent<Fighter> onStartEvolution;
        [HideInInspector] public UnityEvent onEndCombat;
        [HideInInspector] public UnityEvent onStartAttackAnimation;
        [HideInInspector] public UnityEvent onEndAttackAnimation;
        [HideInInspector] public UnityEvent onDefeated;
        [HideInInspector] public UnityEvent<bool> onEndUnconsciousness;
        public Action onOwnedByTrainer;
        public Action<Transform> OnSolbevioKnockedOut;
        /// <summary>
        /// Raised when an ability should be learned: from InitializeFighter for wild, trainer or
        /// reward fighters, on level-up, after an evolution animation, and from ability items.
        /// </summary>
        public Action<AbilityConfig, bool, CardDataConfig, bool, bool, bool> OnTryUnlockAbility;
        public Action OnTryUnlearnAllAbilities;
        public Action<RecipeConfig> OnStartTask;
        public Action<RecipeConfig> OnCompleteTask;
        public Action<float> OnDamageOpponent;
        public Action OnStopTask;
        public Action<TaskActionConfig> OnConsumeTaskAction;
        public Action<Fighter, int> OnLevelUp;
        public Action<Fighter> OnCaptured;
        public Action<Fighter> OnDefeat;
        /// <summary>
        /// Raised at most once per fighter, from CallOnDefeatStacka, with the stacka's default
        /// creature, the card's position, its rarity and its level.
        /// </summary>
        public Action<BattleCardDataConfig, Vector3, CardRarity, int> OnDefeatStacka;
        public Action<Fighter> OnUnlockAbility;
        public Action<Fighter> OnAddStatusEffect;
        public Action<Fighter> OnCorrupted;
        public Action<Fighter> OnPurified;
        public Action OnTryResetCold;
        public Action OnTryResetHeat;
        public Action<float> OnTryDecreaseHeat;

        // Properties
        public CombatGraphics CombatGraphics => m_combatGraphics;
        public bool CanPurifyOtherSolbevio { get; set; }
        public bool ChallengedToCombat { get; private set; }

        public Attributes PreviousEvolutionAttributes { get; set; }
        public bool InCold { get; set; }
        /// <summary>
        /// One queue entry holds a single XP point, so this is the number of XP points still
        /// waiting to be animated.
        /// </summary>
        public int PendingXpQueueSize => m_pendingXpGains.Count;
        public EventReference SolbevioAudio { get; set; }
        public bool IsFrozen { get; set; }

        public ICard ICard => m_card;
        public BattleCardBehavior Behavior => m_battleCardBehavior;
        public int CombatId => m_combatId;
        public int OwnerID => m_ownerID;
        public bool OwnedByTrainer => m_ownedByTrainer;
        public Attributes BaseAttributes => m_baseAttributes;
        public MovementBehaviour MovementBehaviour => m_movementBehaviour;
        public CombatGraphics Graphics => m_combatGraphics;
        public Fighter AllySwappedOut => m_allySwappedOut;
        public StatusEffectBehavior StatusEffectBehaviour => m_statusEffectBehaviour;
        public SolbevioState State => m_state;
        public Element Element => ICard != null ? ICard.Element : Element.None;
        public Vector3 CombatPosition => m_combatPosition;
        public Vector3 CombatIdlePosition => m_idlePosition;

        public int CurrentMaxHealth => m_maxHealth;
        /// <summary>
        /// This recomputes max health from the level curve with no modifiers. CurrentMaxHealth
        /// returns the value RefreshAttributes produced with modifiers applied, so the two can
        /// differ while a buff is active.
        /// </summary>
        public int MaxHealth => (int)m_battleCardBehavior.HealthInLevel(m_baseAttributes.health, m_level, l_levelThatEvolved);
        public int CurrentHealth => m_currentHealth.value;
        public int AttackPower => m_attackPower;
        /// <summary>
        /// Reported as 0 while IsFrozen is set. Otherwise it is the modified combat speed from
        /// RefreshAttributes.
        /// </summary>
        public float CombatSpeed => IsFrozen ? 0 : m_combatSpeed;
        /// <summary>
        /// Frozen takes precedence over cold. With taskSpeed 10 and a cold percentage of 0.5, the
        /// result is 5 in cold, 10 otherwise, and 0 when frozen.
        /// </summary>
        public float TaskSpeed => IsFrozen ? 0 : InCold ? m_taskSpeed * m_routeMechanicsConfig.PercentageOfTaskSpeedWhenInCold : m_taskSpeed;
        public float CriticalChance => m_criticalChance;
        public float Defense => m_defense;
        public float ActiveAbilityCooldownReductionMultiplier => m_activeAbilityCooldownMultiplier;
        public int Level => m_level;
        public int CurrentXp => m_currentXp;
        public bool OwnedByPlayer => m_ownedByPlayer;
        public bool SkipAbilityLearnFeedback { get; private set; }
        /// <summary>
        /// True at zero health even when the state flag was never set, and true while the
        /// Unconscious flag is set even if health was restored by other means.
        /// </summary>
        public bool Unconscious => m_currentHealth.value <= 0 || m_state.HasFlag(SolbevioState.Unconscious);
        public bool IsFighting => m_isFighting;
        public bool Usable { get => m_usable; set => m_usable = value; }
        public bool BeingDragged { get => m_beingDragged; set => m_beingDragged = value; }
        /// <summary>
        /// Every condition must hold. Being knocked out, already fighting, disabled, dragged, in
        /// the middle of a level-up or XP animation, having no card or having a card that is
        /// despawning each blocks a new fight.
        /// </summary>
        public bool CanFight => !Unconscious &&
                                !m_isFighting &&
                                m_usable &&
                                !m_beingDragged &&
                                !CombatGraphics.IsAnimatingLevelUp &&
                                !CombatGraphics.IsAnimatingXp &&
                                m_card != null &&
                                !m_card.Despawning;
        /// <summary>
        /// A fighter is wild when neither the player nor a trainer owns it. SetOwnedByTrainer and
        /// InitializeFighter keep these two flags from both being true.
        /// </summary>
        public bool IsWild => !m_ownedByPlayer && !m_ownedByTrainer;
        public Vector3 CardTPosition => m_cardT.position;
        public List<RecipeConfig> AvailableAlternateRecipes => m_availableAlternateRecipes;
        public bool IsAnimatingAttack => m_animatingAttack;
        public bool IsAnimatingDefeat => m_animatingDefeat;
        public bool IsReceivingDamage => m_isReceivingDamage;
        public bool IsAnimatingCapture { get; set; }
        public CombatArena CombatArena => m_combatArena;
        /// <summary>
        /// Returns the shared l_opponents list, which each GetOpponent call clears and refills. A
        /// caller that keeps the result must copy it before calling again.
        /// </summary>
        public List<Fighter> Opponents => GetOpponent();
        public AttributesModifier AttributesModifier { get => m_attributesModifier; }
        public UnconsciousController UnconsciousController { get => m_unconsciousController; }
        public bool StackaDropped => m_stackaDropped;

        /// <summary>
        /// The three key helpers add different suffixes so additive, multiplicative and setter
        /// modifiers with the same name do not overwrite each other. "Rage" becomes "RageModifier",
        /// "RageModifierMult" and "RageModifierSetter".
        /// </summary>
        public string ModifierKey(string p_buffKey) => p_buffKey + "Modifier";
        string MultiplierKey(string p_buffKey) => p_buffKey + "ModifierMult";
        string SetterKey(string p_buffKey) => p_buffKey + "ModifierSetter";

        Tween<Vector3> m_attackTween;
        BattleCardBehavior m_battleCardBehavior;
        ICard m_card;

        /// <summary>
        /// Shared by every fighter in the same fight. StartCombat creates it and gives the same
        /// reference to the opponent, JoinCombat and ReplaceAlly copy it from a fighter already
        /// inside, and RemoveFromCombat clears it.
        /// </summary>
        [SerializeField, ReadOnly] CombatArena m_combatArena;
        /// <summary>
        /// Filled as a side effect of TryGetComponent in TryStartCombat, so it holds the last
        /// fighter the overlap scan found, not necessarily a current opponent.
        /// </summary>
        Fighter m_opponent;
        Fighter m_allySwappedOut;

        /// <summary>
        /// Rolled per-fighter base values before level scaling and modifiers. These, not the
        /// current stats, are what Save writes under the health, attack and speed keys.
        /// </summary>
        [SerializeField, ReadOnly] Attributes m_baseAttributes = new();
        /// <summary>
        /// Level-scaled values, floored for the integer stats, before any modifier.
        /// RefreshAttributes fills them, and FighterData receives them for display.
        /// </summary>
        [SerializeField, ReadOnly] Attributes m_levelScaledAttributes = new();
        [SerializeField, ReadOnly] AttributesModifier m_attributesModifier = new();
        Vector3 m_idlePosition;
        Vector3 m_opponentDirection;
        SolbevioState m_state = SolbevioState.Conscious;
        float m_combatSpeed;
        /// <summary>
        /// Ranges from 0 up to 1. Reaching 1 launches an attack and resets it to 0. It is saved and
        /// loaded so a fight resumes mid-turn.
        /// </summary>
        float m_turnProgress;
        float m_unconsciousTime;
        float m_taskSpeed;
        float m_criticalChance;
        float m_defense;
        float m_activeAbilityCooldownMultiplier = 1f;
        float m_purificationTaskTimeDecrease = 0;
        IntReference m_currentHealth = new();
        int m_maxHealth;
        int m_attackPower;
        int m_level;
        int m_currentXp;
        bool m_ownedByPlayer;
        bool m_ownedByTrainer;
        bool m_usable = true;
        int m_ownerID;
        Transform m_ownerTransform;
        /// <summary>
        /// -1 means "not in a saved fight". Save stores the arena's instance ID here so fighters
        /// saved in the same arena get the same number.
        /// </summary>
        int m_combatId = -1;
        bool m_attributesInitialized;
        bool m_isFighting;
        bool m_animatingAttack;
        bool m_animatingDefeat;
        bool m_beingDragged;
        FighterData m_fighterData;
        bool m_isReceivingDamage;
        float m_additionalCriticalMod;
        bool m_stackaDropped;

        List<RecipeConfig> m_availableAlternateRecipes = new();
        Coroutine m_xpGainsQueueCoroutine;
        Queue<int> m_pendingXpGains = new();

        /// <summary>
        /// Static, so it is shared by all fighters. It remembers the fighter that last registered
        /// the global IsReceivingXpOrEvolving flag, so a different fighter being disabled does not
        /// clear a flag it never set.
        /// </summary>
        static Fighter XP_FLAG_OWNER;

        int l_levelThatEvolved;
        /// <summary>
        /// Gains rolled during evolution set-up. They are only shown through EvolutionPopUp and are
        /// not added to the stats.
        /// </summary>
        int l_addedHealth;
        int l_addedAttack;
        int l_addedCombatSpeed;
        int l_addedTaskSpeed;
        int l_addedDefense;
        float l_addedCritical;
        Attributes l_evolutionAttributes;

        /// <summary>
        /// Called everytime this component is initialized from a cold startup.
        /// </summary>
        public Action OnInitializeFighter;

        /// <summary>
        /// onChange is cleared before RefreshAttributes is subscribed, so the handler is attached
        /// exactly once. Any change to the attribute modifiers then recalculates every current
        /// stat.
        /// </summary>
        private void Awake()
        {
            m_linkLine.enabled = false;
            m_unconsciousController.onEndUnconsciousness.AddListener(EndUnconsciousnessTime);
            m_attributesModifier.onChange = null;
            m_attributesModifier.onChange += RefreshAttributes;

            m_statusEffectBehaviour.onAddStatusEffect += AddStatusEffect;
            m_statusEffectBehaviour.onUpdateStatusEffect += UpdateStatusEffect;
            OnPurified += DefeatIfPureSoot;
        }

        void SetReceivingXpOrEvolving()
        {
            // Registers this object in the global set of things busy with XP or evolution, and
            // records this fighter as the one that did so, for OnDisable.
            XP_FLAG_OWNER = this;
            IsReceivingXpOrEvolving.AddObject(gameObject);
        }

        void OnDisable()
        {
            // Unity stops a behaviour's coroutines when it is disabled. Forgetting the handle lets
            // EarnXp and ProceedWithXpGainsQueue start a fresh queue coroutine later, since they
            // only start one when this is null.
            m_xpGainsQueueCoroutine = null;
            m_receiveAttackLeftSideAnim.SetInitialTransforms();
            m_receiveAttackRightSideAnim.SetInitialTransforms();

            // Leave the global flag alone when another fighter registered it last. It is cleared
            // only when this fighter owns it or no owner is recorded.
            if (XP_FLAG_OWNER != null && XP_FLAG_OWNER != this)
                return;

            XP_FLAG_OWNER = null;
            IsReceivingXpOrEvolving.RemoveObject(gameObject);
        }

        void OnEnable()
        {
            // Pending XP survives a disable. Re-enabling re-registers the busy flag and resumes
            // the queue from where it stopped.
            if (m_pendingXpGains != null && m_pendingXpGains.Count > 0)
            {
                SetReceivingXpOrEvolving();
                ProceedWithXpGainsQueue();
            }
        }

        /// <summary>
        /// Sets the fighter up from a card in one of three ways. An evolved form builds its stats
        /// from every stage it passed through. Supplied base attributes are copied and scaled to
        /// the current level. A first cold start rolls them. After that come ownership, movement,
        /// graphics, optional evolution levelling and random abilities for non-player fighters.
        /// p_levelThatEvolved defaults to int.MinValue, meaning "not an evolution".
        /// </summary>
        public void InitializeFighter(BattleCardBehavior p_battleCardBehavior,
                                      ICard p_card,
                                      Attributes p_baseAttributes,
                                      int p_levelThatEvolved = int.MinValue,
                                      bool p_friendlyReward = false,
                                      bool p_loaded = false)
        {
            m_battleCardBehavior = p_battleCardBehavior;
            m_card = p_card;

            // Evolution path. Base attributes are either the ones carried over, added on top of a
            // reset object, or generated from the first-stage data over the level range (0,0).
            // Current stats then come from CalcCardBaseValues instead of the level-curve functions
            // the other branches use.
            if (p_battleCardBehavior.BattleCardDataConfig.IsEvolution)
            {
                l_levelRange.x = l_levelRange.y = 0;
                m_baseAttributes.SetValues();

                if (p_baseAttributes == null)
                {
                    m_baseAttributes = BattleCardBehavior.GetAtributesPerLevel(l_levelRange,
                        p_battleCardBehavior.BattleCardDataConfig.FirstEvolutionBattleCardData,
                        m_card.Rarity,
                        true);
                }
                else
                    m_baseAttributes += p_baseAttributes;

                l_baseAttributes.SetValues();
                // The level used for the totals is the level the evolution happened at when one is
                // given (p_levelThatEvolved is 0 or more), otherwise the fighter's current level.
                l_baseAttributes += CalcCardBaseValues(m_baseAttributes, p_battleCardBehavior, p_levelThatEvolved < 0 ? m_level : p_levelThatEvolved);

                // Float Random.Range results are truncated to int. A health range of 3 to 7 gives
                // 3, 4, 5 or 6, and 7 only when the roll lands exactly on the upper bound.
                // Critical chance keeps its fraction.
                l_addedHealth = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.health.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.health.y);
                l_addedAttack = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.attack.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.attack.y);
                l_addedCombatSpeed = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.combatSpeed.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.combatSpeed.y);
                l_addedTaskSpeed = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.taskSpeed.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.taskSpeed.y);
                l_addedDefense = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.defense.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.defense.y);
                l_addedCritical = UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.criticalChance.x
                    , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.criticalChance.y);

                // show base attributes (e.j.: Slime.health - Battle card attributes. Not the actual health)
                l_evolutionAttributes = new Attributes
                {
                    health = l_addedHealth,
                    attack = l_addedAttack,
                    combatSpeed = l_addedCombatSpeed,
                    taskSpeed = l_addedTaskSpeed,
                    defense = l_addedDefense,
                    criticalChance = l_addedCritical
                };
                m_attributesInitialized = true;
                // Current health starts full. The integer stats go through an int cast before
                // being stored, so fractional speeds are dropped here even though the fields are
                // floats.
                m_maxHealth = (int)l_baseAttributes.health;
                m_currentHealth.value = m_maxHealth;
                m_attackPower = (int)l_baseAttributes.attack;
                m_combatSpeed = (int)l_baseAttributes.combatSpeed;
                m_taskSpeed = (int)l_baseAttributes.taskSpeed;
                m_defense = l_baseAttributes.defense;
                m_criticalChance = l_baseAttributes.criticalChance;
            }
            else if (p_baseAttributes != null)
            {
                // Supplied base values are copied field by field into the existing object and then
                // scaled to m_level through the behaviour's per-level functions, so the stats on
                // both sides of this branch use the same curve.
                m_baseAttributes.SetValues();
                m_baseAttributes.health = p_baseAttributes.health;
                m_baseAttributes.attack = p_baseAttributes.attack;
                m_baseAttributes.combatSpeed = p_baseAttributes.combatSpeed;
                m_baseAttributes.taskSpeed = p_baseAttributes.taskSpeed;
                m_baseAttributes.defense = p_baseAttributes.defense;
                m_baseAttributes.criticalChance = p_baseAttributes.criticalChance;
                m_attributesInitialized = true;

                m_maxHealth = (int)p_battleCardBehavior.HealthInLevel(m_baseAttributes.health, m_level, l_levelThatEvolved);
                m_currentHealth.value = m_maxHealth;
                m_attackPower = (int)p_battleCardBehavior.AttackInLevel(m_baseAttributes.attack, m_level, l_levelThatEvolved);
                m_combatSpeed = (int)p_battleCardBehavior.CombatSpeedInLevel(m_baseAttributes.combatSpeed, m_level, l_levelThatEvolved);
                m_taskSpeed = (int)p_battleCardBehavior.TaskSpeedInLevel(m_baseAttributes.taskSpeed, m_level, l_levelThatEvolved);
                m_defense = p_battleCardBehavior.DefenseInLevel(m_baseAttributes.defense, m_level, l_levelThatEvolved);
                m_criticalChance = p_battleCardBehavior.CriticalInLevel(m_baseAttributes.criticalChance, m_level, l_levelThatEvolved);
            }
            // not loaded
            else if (!m_attributesInitialized)
            {
                m_baseAttributes.SetValues();
                // SHINY cards always take the top of every base range instead of rolling.
                if (m_card.Rarity == CardRarity.SHINY)
                {
                    m_baseAttributes = new Attributes
                    {
                        health = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.health.y,
                        attack = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.attack.y,
                        combatSpeed = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.combatSpeed.y,
                        taskSpeed = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.taskSpeed.y,
                        criticalChance = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.criticalChance.y,
                        defense = p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.defense.y,
                    };
                }
                else
                {
                    m_baseAttributes.health = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.health.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.health.y);
                    m_baseAttributes.attack = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.attack.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.attack.y);
                    m_baseAttributes.combatSpeed = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.combatSpeed.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.combatSpeed.y);
                    m_baseAttributes.taskSpeed = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.taskSpeed.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.taskSpeed.y);
                    m_baseAttributes.defense = (int)UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.defense.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.defense.y);
                    m_baseAttributes.criticalChance = UnityEngine.Random.Range(p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.criticalChance.x
                        , p_battleCardBehavior.BattleCardDataConfig.BaseAttributesRange.criticalChance.y);
                }
                m_attributesInitialized = true;
                m_maxHealth = (int)p_battleCardBehavior.HealthInLevel(m_baseAttributes.health, m_level, l_levelThatEvolved);
                m_currentHealth.value = m_maxHealth;
                m_attackPower = (int)p_battleCardBehavior.AttackInLevel(m_baseAttributes.attack, m_level, l_levelThatEvolved);
                m_combatSpeed = (int)p_battleCardBehavior.CombatSpeedInLevel(m_baseAttributes.combatSpeed, m_level, l_levelThatEvolved);
                m_taskSpeed = (int)p_battleCardBehavior.TaskSpeedInLevel(m_baseAttributes.taskSpeed, m_level, l_levelThatEvolved);
                m_defense = p_battleCardBehavior.DefenseInLevel(m_baseAttributes.defense, m_level, l_levelThatEvolved);
                m_criticalChance = p_battleCardBehavior.CriticalInLevel(m_baseAttributes.criticalChance, m_level, l_levelThatEvolved);
            }

            // Player ownership comes from the Solbevio tag (wild ones carry WildSolbevio), or from the Portable tag on any card
            // that is not a stacka.
            m_ownedByPlayer = m_battleCardBehavior.Tag.HasFlag(CardTag.Solbevio) ||
                              (m_battleCardBehavior.Tag.HasFlag(CardTag.Portable) && m_battleCardBehavior.BattleCardDataConfig is not StackaCardDataConfig);

            // A player-owned fighter cannot also belong to a trainer, so trainer ownership and its
            // link target are cleared here, and listeners are asked to recount the player's
            // creatures.
            if (m_ownedByPlayer)
            {
                PlayerSolbevioCount.OnRequestChangeSolbevioCount?.Invoke();
                m_ownedByTrainer = false;
                m_ownerTransform = null;
            }


            m_unconsciousTime = p_battleCardBehavior.BattleCardDataConfig.UnconsciousTime;
            m_movementBehaviour.Initialize(this, p_battleCardBehavior.BattleCardDataConfig.MovementAttributes);
            // Only fighters not owned by the player move around on their own.
            m_movementBehaviour.IsActive = !m_ownedByPlayer;
            m_combatGraphics.Initialize(this);

            // A real evolution level applies that level at once. Abilities may be unlocked only
            // for a player-owned fighter that is not a friendly reward. Then the evolution is
            // reported as finished.
            if (p_levelThatEvolved >= 0)
            {
                SetLevel(p_levelThatEvolved, m_ownedByPlayer && !p_friendlyReward, out _);
                onEndEvolve?.Invoke();
            }

            // Until we don't have a wild Stack'mon UI, this is done to wild Stack'mon always have 4 abilities
            if ((IsWild || m_ownedByTrainer || p_friendlyReward) && !p_loaded)
            {
                // Existing abilities are unlearned first so the random picks replace them instead
                // of stacking. Up to two active and two passive abilities allowed at the current
                // level are chosen. Loaded fighters skip this so their saved abilities stay.
                OnTryUnlearnAllAbilities?.Invoke();

                l_abilityConfigsToLearn.Clear();
                l_abilityConfigsToLearn.AddRange(BattleCardBehavior.GetRandomAbilitiesLearnedByLevel<ActiveAbilityConfig>(m_battleCardBehavior.BattleCardDataConfig, m_level, 2));
                l_abilityConfigsToLearn.AddRange(BattleCardBehavior.GetRandomAbilitiesLearnedByLevel<PassiveAbilityConfig>(m_battleCardBehavior.BattleCardDataConfig, m_level, 2));

                // Raised only while this batch is learned so listeners can skip the usual learn
                // feedback for it; it is cleared right after the loop.
                SkipAbilityLearnFeedback = true;

                for (int i = 0; i < l_abilityConfigsToLearn.Count; i++)
                    OnTryUnlockAbility?.Invoke(l_abilityConfigsToLearn[i], false, null, true, m_ownedByPlayer, true);

                SkipAbilityLearnFeedback = false;
            }

            if (m_ownedByTrainer || IsWild)
                PlaySolbevioSound();

            OnInitializeFighter?.Invoke();
        }

        /// <summary>
        /// Scratch buffers reused by InitializeFighter and CalcCardBaseValues to avoid allocating
        /// on every recalculation.
        /// </summary>
        Attributes l_baseAttributes = new();
        Vector2Int l_levelRange = new(0, 0);

        /// <summary>
        /// Totals m_baseAttributes plus per-level gains up to p_level. The result lives in the
        /// shared l_baseAttributes buffer, so callers must add it into their own object before
        /// calling again. For an evolved form, gains are added stage by stage. If the first stage
        /// evolves at 10, the middle stage at 20, and p_level is 25, the spans are (0,10) with
        /// first-stage data, (10,20) with the middle stage and (20,25) with the current form.
        /// </summary>
        Attributes CalcCardBaseValues(Attributes p_baseAttributes, BattleCardBehavior p_battleCardBehavior, int p_level)
        {
            l_baseAttributes.SetValues();
            l_baseAttributes += m_baseAttributes;
            if (p_battleCardBehavior.BattleCardDataConfig.IsEvolution)
            {
                l_levelRange = Vector2Int.zero;
                l_levelRange.x = 0;
                // A stage that does not evolve by level leaves the span end unchanged, so that
                // stage adds gains over an empty span.
                l_levelRange.y = p_battleCardBehavior.BattleCardDataConfig.FirstEvolutionBattleCardData
                    .EvolutionType == EvolutionType.Level ?
                    p_battleCardBehavior.BattleCardDataConfig.FirstEvolutionBattleCardData.LevelToEvolve :
                    l_levelRange.y;
                l_baseAttributes += BattleCardBehavior.GetAtributesPerLevel(l_levelRange, p_battleCardBehavior.BattleCardDataConfig.FirstEvolutionBattleCardData, m_card.Rarity, false, true);
                // A two-stage line has the same data as first and base stage. This check skips the
                // middle span so the same gains are not added twice.
                if (p_battleCardBehavior.BattleCardDataConfig.FirstEvolutionBattleCardData != p_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData)
                {
                    l_levelRange.x = l_levelRange.y;
                    l_levelRange.y = p_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData.EvolutionType == EvolutionType.Level ?
                        p_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData.LevelToEvolve :
                        l_levelRange.y;
                    l_baseAttributes += BattleCardBehavior.GetAtributesPerLevel(l_levelRange, p_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData, m_card.Rarity, false);
                }

                l_levelRange.x = l_levelRange.y;
                l_levelRange.y = p_level;
                l_baseAttributes += BattleCardBehavior.GetAtributesPerLevel(l_levelRange, p_battleCardBehavior.BattleCardDataConfig, m_card.Rarity);
                return l_baseAttributes;
            }

            // A card that never evolved simply takes its own gains over levels 0 to p_level.
            l_levelRange = Vector2Int.zero;
            l_levelRange.x = 0;
            l_levelRange.y = p_level;
            l_baseAttributes += BattleCardBehavior.GetAtributesPerLevel(l_levelRange, p_battleCardBehavior.BattleCardDataConfig, m_card.Rarity, false, true);
            return l_baseAttributes;
        }

        /// <summary>
        /// Shows the gains rolled during evolution set-up. It does nothing for a fighter that was
        /// not created through the evolution path, since l_evolutionAttributes stays null then.
        /// </summary>
        public void EvolutionPopUp()
        {
            if (l_evolutionAttributes != null)
                m_combatGraphics.LevelUpPopUp(l_evolutionAttributes);
        }

        private void Update()
        {
            // The turn bar only advances while fighting and while at least one opponent entry
            // exists.
            if (m_isFighting && GetOpponent().Count > 0)
                UpdateTurnProgress();
        }

        Collider2D[] l_combatColliders;
        Vector3 l_arenaPosition;
        Fighter l_ally;
        Fighter l_enemy;
        ICard l_card;
        CombatArena l_tempArena;
        bool l_stacka;

        /// <summary>
        /// Looks for something to fight around this fighter. An arena found nearby is offered this
        /// fighter as a swap, and combat against the arena's enemy starts when the swap is refused.
        /// A fighter of the other side is joined in its arena when that arena takes more allies,
        /// and is challenged to a new combat otherwise. A nearby creature card finishes its
        /// purification task.
        /// </summary>
        public void TryStartCombat()
        {
            // No combat can start while a rift is being entered.
            if (IsExploring.ENTERING_RIFT)
                return;

            if (m_collider is BoxCollider2D boxCollider)
            {
                // The search box is the collider size grown by m_combatStartOffset, unrotated. A
                // size of (1, 1.5) with an offset of (0.2, 0.2) scans a 1.2 by 1.7 box around the
                // fighter.
                l_combatColliders = Physics2D.OverlapBoxAll(transform.position, boxCollider.size + m_combatStartOffset, 0, m_combatLayer);

                for (int i = 0; i < l_combatColliders.Length; i++)
                {
                    l_tempArena = l_combatColliders[i].GetComponentInParent<CombatArena>();
                    if (l_tempArena != null)
                    {
                        // Only a player-owned fighter that can fight may use a nearby arena, and
                        // only while nobody in it is animating. TrySwapFighter returning true
                        // means the swap happened, so StartCombat runs only when it was refused.
                        if (OwnedByPlayer &&
                            CanFight &&
                            !l_tempArena.IsAnySolbevioAnimating() &&
                            !l_tempArena.TrySwapFighter(this))
                            StartCombat(l_tempArena.enemy);

                        continue;
                    }

                    if (l_combatColliders[i].TryGetComponent(out m_opponent))
                    {
                        // Fights happen only between fighters that differ in player ownership. Two
                        // non-player fighters, wild or trainer-owned, never start combat with each
                        // other.
                        if (m_ownedByPlayer != m_opponent.m_ownedByPlayer)
                        {
                            if (m_opponent.m_combatArena != null &&
                                m_opponent.m_combatArena.AcceptMoreAllies() &&
                                CanFight)
                            {
                                JoinCombat(m_opponent);
                            }
                            else if (CanFight && m_opponent.CanFight)
                            {
                                // The challenged side is marked, and the scan returns at once so
                                // one call starts at most one new combat.
                                m_opponent.ChallengedToCombat = true;
                                StartCombat(m_opponent);
                                return;
                            }
                        }

                        continue;
                    }

                    // Non-fighter hits are read from the collider's parent. Only cards tagged
                    // Solbevio are told to finish their purification task.
                    if (l_combatColliders[i].transform.parent.TryGetComponent(out l_card) &&
                        l_card.CardBehavior.Tag.HasFlag(CardTag.Solbevio))
                        l_card.FinishPurificationTask();
                }
            }
        }

        // this is the battle vs. solbevio(battle arena start)
        public void StartCombat(Fighter p_opponent)
        {
            // Both sides enter combat state first so their graphics are set up before the arena
            // exists. The arena spawns halfway between them: fighters at (0,0) and (4,2) get an
            // arena at (2,1).
            StartCombatWith(p_opponent);
            p_opponent.StartCombatWith(this);
            l_arenaPosition = (p_opponent.transform.position + transform.position) / 2;
            l_stacka = Behavior.BattleCardDataConfig is StackaCardDataConfig ||
                p_opponent.Behavior.BattleCardDataConfig is StackaCardDataConfig;
            m_combatArena = Singleton<InstantiatorManager>.Instance.Instantiate<CombatArena>(l_stacka ? m_stackaArenaPrefab : m_combatArenaPrefab,
                                                                                 l_arenaPosition).GetComponent<CombatArena>();
            // The player-owned one of the pair becomes the arena's ally and the other its enemy.
            // TryStartCombat only pairs fighters whose ownership differs.
            l_ally = m_ownedByPlayer ? this : p_opponent;
            l_enemy = !m_ownedByPlayer ? this : p_opponent;
            if (IsStacka || l_enemy.IsStacka)
                Singleton<AudioManager>.Instance.PlayStackaBattleMusic();
            m_combatArena.Setup(l_ally, l_enemy);

            // The opponent receives the same arena reference, so both fighters now read and change
            // one shared arena.
            p_opponent.m_combatArena = m_combatArena;
            m_combatArena.AdjustToBoardLimits();
        }

        //This is the battle vs. solbevio(battle arena action)
        public void JoinCombat(Fighter p_opponent)
        {
            StartCombatWith(p_opponent);

            m_combatArena = p_opponent.m_combatArena;

            p_opponent.m_combatArena.Setup(this, p_opponent);
            MoveToCombatPosition(m_combatArena.GetAllyPositionTransform(this).position, m_combatArena.MoveToCombatArenaTime);
        }

        public void JoinCombatAtSlot(Fighter p_opponent, int p_slotIndex)
        {
            StartCombatWith(p_opponent);

            m_combatArena = p_opponent.m_combatArena;

            p_opponent.m_combatArena.Setup(this, p_opponent, p_slotIndex);
            MoveToCombatPosition(m_combatArena.GetAllyPositionTransform(this).position, m_combatArena.MoveToCombatArenaTime);
        }

        /// <summary>
        /// Takes over a fighting ally's place. The old ally leaves with p_removeAlly false, so the
        /// arena's ally list is not changed by that removal. The newcomer inherits the old idle
        /// position, moves to the old ally's slot, and only then enters combat against the arena's
        /// enemy.
        /// </summary>
        public void ReplaceAlly(Fighter p_ally)
        {
            m_combatArena = p_ally.m_combatArena;
            l_enemy = m_combatArena.enemy;
            p_ally.RemoveFromCombat(false);
            m_allySwappedOut = p_ally;
            m_idlePosition = m_allySwappedOut.m_idlePosition;
            MoveToCombatPosition(m_combatArena.GetAllyPositionTransform(p_ally).position, m_combatArena.MoveToCombatArenaTime);
            StartCombatWith(l_enemy);
        }

        /// <summary>
        /// Called when the card has arrived in its slot. That position becomes the idle spot the
        /// attack coroutines return to, and the arena supplies the direction of the opponent used
        /// for the anticipation pull-back.
        /// </summary>
        public void FinishPositioningForCombat()
        {
            m_idlePosition = m_cardT.position;
            m_opponentDirection = m_combatArena.GetOpponentDirection(this);
            m_combatGraphics.SetupInCombatUI();
            m_combatGraphics.ShowInCombatGraphics();
        }

        /// <summary>
        /// Puts the fighter into a fresh combat state with an empty turn bar and no animation flags
        /// set. Player fighters redo their graphics on every entry. Enemy graphics are set up only
        /// when the fighter was not already fighting, so joining a second ally does not reset the
        /// enemy's UI.
        /// </summary>
        private void StartCombatWith(Fighter p_opponent)
        {
            if (m_movementBehaviour != null)
                m_movementBehaviour.IsActive = false;

            if (m_ownedByPlayer)
                m_combatGraphics.SetupAsPlayerFighter(this);
            else if (!m_isFighting)
                m_combatGraphics.SetupAsEnemyFighter(this);

            m_isFighting = true;
            m_animatingAttack = false;
            m_animatingDefeat = false;
            m_isReceivingDamage = false;
            m_turnProgress = 0;

            onStartCombat?.Invoke(p_opponent);
        }

        private void RemoveFromCombat(bool p_removeAlly = true)
        {
            // An attack cut off mid-animation still raises its end event so listeners waiting for
            // it are released.
            if (m_animatingAttack)
            {
                onEndAttackAnimation?.Invoke();
                m_animatingAttack = false;
            }

            if (m_combatArena != null)
            {
                // The arena is destroyed when this fighter's opposing side is already empty: no
                // enemy left for a player fighter, or no allies left for an enemy. The exit
                // animation plays first and destruction waits m_disappearArenaTiming.
                if ((m_ownedByPlayer && m_combatArena.enemy == null) ||
                    (!OwnedByPlayer && m_combatArena.allies.Count == 0))
                {
                    m_combatArena.AppearDisappearAnimation.PlayAnimations(ObjectAnimationBehaviour.AnimationType.EXIT);
                    Singleton<InstantiatorManager>.Instance.Destroy(m_combatArena, m_combatArena.gameObject, m_disappearArenaTiming);
                    m_animatingDefeat = false;
                }

                // p_removeAlly false (used by ReplaceAlly) keeps this fighter in the arena's ally
                // list so the replacement can take its slot.
                if (m_ownedByPlayer && p_removeAlly)
                    m_combatArena.RemoveAlly(this);
                else if (!m_ownedByPlayer)
                    m_combatArena.enemy = null;
            }

            m_isFighting = false;
            m_animatingDefeat = false;

            m_combatArena = null;
            m_allySwappedOut = null;

            m_attackTween?.Stop();

            m_combatGraphics.ShowOutOfCombatGraphics();

            m_combatId = -1;
            ChallengedToCombat = false;

            onEndCombat?.Invoke();
        }

        /// <summary>
        /// A lighter reset than RemoveFromCombat. It leaves the arena's lists untouched and raises
        /// no events, for callers that handle the arena themselves.
        /// </summary>
        public void SetNotFighting()
        {
            m_isFighting = false;
            ChallengedToCombat = false;
            m_combatArena = null;
            m_allySwappedOut = null;
            m_combatGraphics.ShowOutOfCombatGraphics();
        }

        /// <summary>
        /// Removes the whole opposing side and then this fighter. When a player fighter ends
        /// combat, the enemy's removal sets arena.enemy to null, so this fighter's own removal sees
        /// no enemy and destroys the arena. When the enemy ends it, each ally leaves first, and the
        /// enemy, then seeing zero allies, destroys the arena.
        /// </summary>
        public void EndCombat()
        {
            if (IsStacka || (m_combatArena != null && m_combatArena.enemy != null && m_combatArena.enemy.IsStacka))
                Singleton<AudioManager>.Instance.StopStackaBattleMusic();

            if (m_combatArena != null)
            {
                if (m_ownedByPlayer)
                {
                    m_combatArena.enemy?.RemoveFromCombat(true);
                }
                else
                {
                    // Walks backwards because each RemoveFromCombat(true) call removes that ally
                    // from the same allies list.
                    for (int i = m_combatArena.allies.Count - 1; i >= 0; i--)
                    {
                        m_combatArena.allies[i].RemoveFromCombat(true);
                    }
                }
            }
            RemoveFromCombat();
        }

        bool IsStacka => Behavior.BattleCardDataConfig is StackaCardDataConfig;

        private const float A = 41884504;
        private const float B = 41884496;
        private const float C = 15;
        private const float SPEED_CLAMP = 0.01f;

        /// <summary>
        /// Maps a raw speed onto a curve. Zero or negative speed gives 0. Far below B the curve
        /// grows almost one for one with the input, plus C, and it flattens towards A for very
        /// large inputs. An input of 100 gives 100 × A / (B + 100) + C ≈ 115.
        /// </summary>
        private float CalculateCurvedSpeed(float p_speed)
        {
            if (p_speed <= 0)
                return 0;

            return (p_speed * A) / (B + p_speed) + C;
        }

        float l_effectiveSpeed;

        /// <summary>
        /// Paused while this fighter attacks or is being defeated, and while anyone in the arena is
        /// animating. Combat speed 10 with a multiplier of 1 curves to about 25, which fills 25 ×
        /// 0.01 = 0.25 of the bar per second, so one attack every 4 seconds.
        /// </summary>
        void UpdateTurnProgress()
        {
            if (m_animatingAttack || m_animatingDefeat ||
                (m_combatArena != null && m_combatArena.IsAnySolbevioAnimating()))
                return;

            l_effectiveSpeed = CalculateCurvedSpeed(m_combatSpeed * m_combatSpeedMultiplier);

            m_turnProgress += l_effectiveSpeed * SPEED_CLAMP * GameTime.DeltaTime;

            if (m_turnProgress < 1)
            {
                //Increase timer bar UI
                m_combatGraphics.ChangeTurnFill(m_turnProgress);
            }
            else
            {
                //Animate fighter prepare to attack
                m_combatGraphics.ChangeTurnFill(1f);
                // Any progress past 1 is dropped because the bar restarts from exactly 0 after
                // launching the attack.
                AnimateAttackSequence();
                m_turnProgress = 0;
            }
        }

        private void AnimateAttackSequence()
        {
            // Set before the coroutines start so the next Update already sees an attack in
            // progress and stops filling the bar.
            m_animatingAttack = true;

            onStartAttackAnimation?.Invoke();

            AnimatePrepareAttack();
        }

        private void AnimatePrepareAttack()
        {
            StartCoroutine(PrepareAttackCoroutine());
        }

        private IEnumerator PrepareAttackCoroutine()
        {
            if (OwnedByPlayer)
                m_leanToAttackLeftSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            else
                m_leanToAttackRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);

            float l_elapsedTime = 0;

            Vector3 l_startPosition = m_cardT.position;
            // The pull-back target is the fighter's own slot moved one unit away from the
            // opponent, using the direction captured in FinishPositioningForCombat.
            Vector3 l_endPosition = GetStartPosition() - m_opponentDirection;

            while (l_elapsedTime < m_attackAnticipationTime)
            {
                MoveCardTo(Vector3.Lerp(l_startPosition, l_endPosition,
                    Mathf.SmoothStep(0f, 1f, l_elapsedTime / m_attackAnticipationTime)));

                l_elapsedTime += GameTime.DeltaTime;
                yield return null;
            }

            // The card snaps to the exact end point because the last frame of the loop stops short
            // of t = 1.
            MoveCardTo(l_endPosition);
            AnimateAttack();
        }

        private void AnimateAttack()
        {
            StartCoroutine(AttackCoroutine());
        }

        List<Fighter> l_opponents = new();

        /// <summary>
        /// A player fighter's list always holds exactly one entry, the arena's enemy field. An
        /// enemy's list holds every ally. Without an arena the list is empty. The same list object
        /// is returned on every call.
        /// </summary>
        private List<Fighter> GetOpponent()
        {
            l_opponents.Clear();

            if (m_combatArena == null)
                return l_opponents;

            if (m_ownedByPlayer)
            {
                l_opponents.Add(m_combatArena.enemy);
                return l_opponents;
            }

            for (int i = 0; i < m_combatArena.allies.Count; i++)
            {
                l_opponents.Add(m_combatArena.allies[i]);
            }
            return l_opponents;
        }

        private bool OpponentIsStacka()
        {
            l_opponents = GetOpponent();
            for (int i = 0; i < l_opponents.Count; i++)
            {
                if (l_opponents[i].Behavior.BattleCardDataConfig is StackaCardDataConfig)
                    return true;
            }
            return false;
        }

        private IEnumerator AttackCoroutine()
        {
            // The lunge is skipped when the side being attacked has nobody left, which can happen
            // if the fight ended during the anticipation phase.
            if (m_ownedByPlayer)
                if (m_combatArena?.enemy == null) yield break;

            if (!m_ownedByPlayer)
                if (m_combatArena?.allies.Count == 0) yield break;

            float l_elapsedTime = 0;

            Vector3 l_startPosition = m_cardT.position;
            Vector3 l_endPosition = GetFinalPosition();


            while (l_elapsedTime < m_attackTime)
            {
                MoveCardTo(Vector3.Lerp(l_startPosition, l_endPosition,
                    Mathf.SmoothStep(0f, 1f, l_elapsedTime / m_attackTime)));

                l_elapsedTime += GameTime.DeltaTime;
                yield return null;
            }

            MoveCardTo(l_endPosition);
            AttackHit();
        }

        Vector3 l_tempFinalPosition;
        Transform l_tempTransform;
        private Vector3 GetStartPosition()
        {
            if (m_combatArena == null)
                return Vector3.zero;

            if (!OwnedByPlayer)
                return m_combatArena.EnemyPosition.position;

            return m_combatArena.GetAllyPositionTransform(this).position;
        }

        /// <summary>
        /// The lunge target is the opposing slot shifted by the contact offset. An enemy slot at x
        /// = 3 with offset 0.5 stops a player fighter at 2.5. An ally slot at x = -3 stops an enemy
        /// at -2.5. Height and depth match the target slot.
        /// </summary>
        private Vector3 GetFinalPosition()
        {
            if (m_combatArena == null)
                return Vector3.zero;

            // An enemy aims at the ally slot that GetAllyPositionTransform returns when passed
            // null.
            l_tempTransform = OwnedByPlayer ? m_combatArena.EnemyPosition : m_combatArena.GetAllyPositionTransform(null);
            l_tempFinalPosition.x = OwnedByPlayer ? l_tempTransform.position.x - m_opponentContactOffset : l_tempTransform.position.x + m_opponentContactOffset;
            l_tempFinalPosition.y = l_tempTransform.position.y;
            l_tempFinalPosition.z = l_tempTransform.position.z;

            return l_tempFinalPosition;
        }

        private void AnimateAttackReturn()
        {
            if (OwnedByPlayer)
                m_leanBackFromAttackLeftSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            else
                m_leanBackFromAttackRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);

            StartCoroutine(AttackReturnCoroutine());
        }

        /// <summary>
        /// Brings the card back to its slot, waits m_timingToFinishAttack, and only then ends the
        /// attack. Clearing m_animatingAttack here is what lets UpdateTurnProgress fill the bar
        /// again.
        /// </summary>
        private IEnumerator AttackReturnCoroutine()
        {
            if (OwnedByPlayer)
                m_leanBackFromAttackLeftSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);
            else
                m_leanBackFromAttackRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY);

            float l_elapsedTime = 0;

            Vector3 l_startPosition = m_cardT.position;
            Vector3 l_endPosition = GetStartPosition();

            while (l_elapsedTime < m_attackReturnTime)
            {
                MoveCardTo(Vector3.Lerp(l_startPosition, l_endPosition,
                    Mathf.SmoothStep(0f, 1f, l_elapsedTime / m_attackReturnTime)));

                l_elapsedTime += GameTime.DeltaTime;
                yield return null;
            }

            MoveCardTo(l_endPosition);
            yield return new WaitForSeconds(m_timingToFinishAttack);
            onEndAttackAnimation?.Invoke();
            m_animatingAttack = false;
        }

        public void MoveCardTo(Vector3 p_position)
        {
            m_cardT.position = p_position;
        }

        // This is used for solbevio coming into battle(battle arena)
        public void MoveToCombatPosition(Vector3 p_targetPosition, float p_duration)
        {
            StartCoroutine(MoveCoroutine(p_targetPosition, p_duration));
        }

        /// <summary>
        /// LerpUnclamped lets the arena's curve overshoot the target. Time.deltaTime drives this
        /// move, while the attack coroutines use GameTime.DeltaTime. The card is only moved and the
        /// combat UI only set up while an arena is still assigned, so a fighter removed mid-move
        /// just snaps to the target.
        /// </summary>
        IEnumerator MoveCoroutine(Vector3 p_targetPosition, float p_duration)
        {
            float timeCounter = 0;
            Vector3 startPosition = m_cardT.position;

            while (timeCounter < p_duration)
            {
                if (m_combatArena != null)
                    m_cardT.position = Vector3.LerpUnclamped(startPosition, p_targetPosition,
                                                             m_combatArena.MoveToArenaCurve.Evaluate(timeCounter / p_duration));

                timeCounter += Time.deltaTime;

                yield return null;
            }

            m_cardT.position = p_targetPosition;

            if (m_combatArena != null)
                FinishPositioningForCombat();
        }

        private void AttackHit()
        {
            // Damage lands when the lunge reaches the opponent, before the return starts.
            DamageOpponent();
            AnimateAttackReturn();
        }

        EventReference l_resetRef;
        EventReference l_audio;

        /// <summary>
        /// Picks the hit sound for this fighter's element and the hit strength. Stacka fighters
        /// always use the strong variant whatever the strength. The three checks in each case never
        /// match together. An element with no case returns l_resetRef unchanged.
        /// </summary>
        public EventReference GetCombatAudio(AttackStrength p_attackStrength)
        {
            l_audio = l_resetRef;
            switch (Element)
            {
                case Element.Fire:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackFireNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackFireStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackFireWeak;
                    break;
                case Element.Water:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackWaterNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackWaterStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackWaterWeak;
                    break;
                case Element.Neutral:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackNeutralNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackSootStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackNeutralWeak;
                    break;
                case Element.Thunder:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackThunderNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackThunderStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackThunderWeak;
                    break;
                case Element.Plant:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackPlantNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackPlantStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackPlantWeak;
                    break;
                case Element.Rock:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackRockNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackRockStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackRockWeak;
                    break;
                case Element.Aether:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackAetherNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackAetherStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackAetherWeak;
                    break;
                case Element.Soot:
                    if (p_attackStrength == AttackStrength.NORMAL && !IsStacka) l_audio = SFX.AttackSootNormal;
                    if (p_attackStrength == AttackStrength.STRONG || IsStacka) l_audio = SFX.AttackSootStrong;
                    if (p_attackStrength == AttackStrength.WEAK && !IsStacka) l_audio = SFX.AttackSootWeak;
                    break;
            }
            return l_audio;
        }

        public void PlaySolbevioSound()
        {
            m_audioPlayer.Play(SolbevioAudio);
        }

        /// <summary>
        /// Hits every opponent with the current attack power, rolling a critical separately for
        /// each one. The hit sound plays once afterwards, using the strength of the last opponent
        /// hit. With no opponents it uses whatever strength was stored from an earlier hit.
        /// </summary>
        private void DamageOpponent()
        {
            m_triggerBehaviour.Trigger(TriggerID.HIT);
            l_opponents = GetOpponent();
            for (int i = 0; i < l_opponents.Count; i++)
            {
                l_damage = l_opponents[i].TakeDamage(m_attackPower, Element, out bool l_defeated, out l_attackStrength, GetCriticalDamageMod(), m_bonusDamageAgainstSoot, true);
                if (l_defeated)
                    m_triggerBehaviour.Trigger(TriggerID.DEFEAT_ENEMY);

                OnDamageOpponent?.Invoke(l_damage);
            }
            m_audioPlayer?.Play(GetCombatAudio(l_attackStrength));
            ManageStackaSound();
        }

        /// <summary>
        /// Ability-driven damage. When an opponent's card is infected, the card's soot bonus is
        /// added to the amount before the hit. Unlike the basic attack, this plays a sound for each
        /// opponent.
        /// </summary>
        public void DamageOpponent(int p_amount)
        {
            m_triggerBehaviour.Trigger(TriggerID.HIT);
            l_opponents = GetOpponent();
            for (int i = 0; i < l_opponents.Count; i++)
            {
                if (l_opponents[i].m_card.IsInfected())
                {
                    p_amount += m_card.GetBonusDamageAgainstSoot(p_amount);
                }
                l_damage = l_opponents[i].TakeDamage(p_amount, Element, out bool l_defeated, out AttackStrength l_attackStrength, GetCriticalDamageMod(), m_bonusDamageAgainstSoot, true);
                m_audioPlayer?.Play(GetCombatAudio(l_attackStrength));
                if (l_defeated)
                    m_triggerBehaviour.Trigger(TriggerID.DEFEAT_ENEMY);
                OnDamageOpponent?.Invoke(l_damage);
            }
            ManageStackaSound();
        }

        private void ManageStackaSound()
        {
            // Stacka fighters voice a sound on only a random share of their attacks, set by
            // SFX.PercentToPlayStackaSoundEachAttack.
            if (IsStacka && UnityEngine.Random.Range(0f, 1f) < SFX.PercentToPlayStackaSoundEachAttack)
                PlaySolbevioSound();
        }

        DamageGraphics l_damageGraphics;

        /// <summary>
        /// The first affinity entry for the attacker's element decides. Elements are compared as
        /// bit flags, so a defender matching any strongAgainst bit gets the effective multiplier (2
        /// by default). A defender matching a weakAgainst bit gets the ineffective one (0.5). An
        /// attacker with no entry, or no match, gives 1.
        /// </summary>
        private float ElementMultiplier(Element p_attackerElement, Element p_defenderElement)
        {
            l_affinity = m_elementalAffinitiesConfig.affinities.FirstOrDefault(affinity => affinity.element == p_attackerElement);
            if (l_affinity != null)
            {
                if ((l_affinity.strongAgainst & p_defenderElement) != 0)
                    return m_effectiveElementMultiplier;
                if ((l_affinity.weakAgainst & p_defenderElement) != 0)
                    return m_ineffectiveElementMultiplier;
            }

            return 1f;
        }

        /// <summary>
        /// Damage is computed as (incoming + soot bonus) × element multiplier, truncated, then
        /// reduced by that total × defense, floored at 0, then raised by the critical percentage.
        /// Example: 20 damage, multiplier 2, defense 0.25, critical 0.5 gives 40 (STRONG), minus 10
        /// = 30, plus 15 = 45. Health 50 drops to 5. Returns that final figure.
        /// </summary>
        public float TakeDamage(int p_damage, Element p_element, out bool p_defeated, out AttackStrength p_strength, float p_criticalMod, float p_damageAgainstSoot, bool p_solbevioAttack)
        {
            p_defeated = false;
            if (p_solbevioAttack)
                m_triggerBehaviour.Trigger(TriggerID.GET_HIT_BY_SOLBEVIO);
            m_triggerBehaviour.Trigger(TriggerID.GET_HIT);

            l_elementMultiplier = ElementMultiplier(p_element, Element);

            // The soot bonus counts only when this fighter's card element is Soot.
            if (m_card.Element != Element.Soot)
                p_damageAgainstSoot = 0;

            l_totalDamage = (int)((p_damage + p_damageAgainstSoot) * l_elementMultiplier);

            p_strength = AttackStrength.NORMAL;
            // Strength compares the element-adjusted total with the raw damage before defense and
            // critical. A soot bonus alone can therefore make a neutral-element hit STRONG (20 + 5
            // = 25), and a 0.5 multiplier makes it WEAK (10).
            if (Mathf.Approximately(l_totalDamage, p_damage))
                p_strength = AttackStrength.NORMAL;
            else if (l_totalDamage > p_damage)
                p_strength = AttackStrength.STRONG;
            else if (l_totalDamage < p_damage)
                p_strength = AttackStrength.WEAK;

            l_defense = l_totalDamage * m_defense;

            l_totalDamage -= (int)l_defense;

            if (l_totalDamage < 0)
                l_totalDamage = 0;
            else if (p_criticalMod > 0)
                l_totalDamage += Mathf.RoundToInt(l_totalDamage * p_criticalMod);

            // The hit counts as critical whenever a critical bonus was passed, even if defense
            // brought the damage to 0.
            var l_isCriticalShot = p_criticalMod > 0;

            // Cleared by the receive-hit animation's completion callback, not here.
            m_isReceivingDamage = true;
            if (OwnedByPlayer)
                m_receiveAttackLeftSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => m_isReceivingDamage = false);
            else
                m_receiveAttackRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () => m_isReceivingDamage = false);

            var l_hadHealth = m_currentHealth.value > 0;
            m_currentHealth.value = Mathf.Max(0, m_currentHealth.value - l_totalDamage);
            OnChangeHealth?.Invoke(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.PlayTakeHitVFX(OwnedByPlayer, p_element, p_strength);
            m_combatGraphics.Damage(l_totalDamage, p_strength, m_ownedByPlayer, l_isCriticalShot);
            // Arena element effects exist only for normal and strong hits. Weak hits get the
            // fighter's own hit effect but nothing from the arena.
            if (m_combatArena != null)
            {
                if (p_strength == AttackStrength.NORMAL)
                    m_combatArena.PlayNormalElementVFX(p_element, !m_ownedByPlayer);
                else if (p_strength == AttackStrength.STRONG)
                    m_combatArena.PlayEffectiveElementVFX(p_element, !m_ownedByPlayer);
                if (l_isCriticalShot)
                    m_combatArena.PlayShakeCritical();
            }

            // Only the hit that brings health to exactly zero runs the defeat path. Later hits on
            // a fighter already at zero skip it, because it had no health before the hit.
            if (l_hadHealth && m_currentHealth.value == 0)
            {
                OnSolbevioKnockedOut?.Invoke(transform);
                p_defeated = true;
                if (IsStacka)
                    PlaySolbevioSound();
                m_triggerBehaviour.Trigger(TriggerID.WHEN_DEFEATED);
                ICard.RemoveCardsAttachedAndEndTasks();
                Die();
            }

            // Listeners receive the raw incoming damage, not the reduced amount removed from
            // health.
            OnDamageTaken?.Invoke(p_damage);

            return l_totalDamage;
        }

        public Action<float> OnDamageTaken;

        WaitForSeconds l_playerKnockedOutTiming = new(2f);

        IEnumerator TakeDamageCoroutine()
        {
            yield return l_playerKnockedOutTiming;
        }

        float m_rand, l_criticalMod;

        /// <summary>
        /// Rolls whether this fighter's attack is critical and returns the extra damage fraction,
        /// or 0. With a card percentage of 0.5, a rival modifier of 0.6 and an added mod of 0.1, a
        /// non-player fighter returns 0.4 when its m_criticalChance of 0.2 beats a roll such as
        /// 0.15. The trigger and sound fire only on a successful roll.
        /// </summary>
        public float GetCriticalDamageMod()
        {
            m_rand = UnityEngine.Random.Range(0f, 1f);

            l_criticalMod = m_battleCardBehavior.BattleCardDataConfig.CriticalHitDamagePercentage;

            // Modify the critical damage for rival fighters
            if (!m_ownedByPlayer)
            {
                l_criticalMod *= m_rivalCriticalChanceModifier;
            }

            // Adding critical mod if there's any 
            l_criticalMod += m_additionalCriticalMod;

            // Determine if the critical strike occurs
            if (m_criticalChance > m_rand)
            {
                m_triggerBehaviour.Trigger(TriggerID.CRITICAL_HIT);
                Singleton<AudioManager>.Instance.Play(SFX.CriticalAttack, transform.position);

                return l_criticalMod;
            }

            return 0;
        }
        
        /// <summary>
        /// Cumulative: each call adds to the previous total.
        /// </summary>
        public void AddCriticalMod(float p_additionalMod)
        {
            m_additionalCriticalMod += p_additionalMod;    
        }

        float l_damage;

        AttackStrength l_attackStrength;
        int l_totalDamage;

        public float BonusDamageAgainstSoot => m_bonusDamageAgainstSoot;
        float m_bonusDamageAgainstSoot;
        float l_elementMultiplier;
        float l_defense;

        /// <summary>
        /// Adds to the current bonus instead of replacing it. ResetInstance sets it back to 0.
        /// </summary>
        public void SetBonusDamageAgainstSoot(float p_value)
        {
            m_bonusDamageAgainstSoot += p_value;
        }

        public Action<int, int> OnChangeHealth;
        public Action OnTryUnstack;
        public Action OnTryUnstackTrainer;

        public void TryUnstack()
        {
            OnTryUnstack.Invoke();
        }

        /// <summary>
        /// Health is capped at the current max. At 35 of 40, healing 10 gives 40, though the popup
        /// shows the 10 requested. A fighter in the Unconscious state that ends above 0 health is
        /// revived. The SOOT effects are removed before the heal when asked.
        /// </summary>
        public void Heal(int p_amount, PopUpType p_healOrigin, bool p_shouldTrigger = true, bool p_removeSootEffect = false)
        {
            if (p_removeSootEffect)
                m_statusEffectBehaviour.RemoveAllEffectsOfType(StatusEffectConfig.StatusEffectType.SOOT);

            m_currentHealth.value = Mathf.Min(m_maxHealth, m_currentHealth.value + p_amount);
            OnChangeHealth?.Invoke(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.Heal(p_amount, m_ownedByPlayer, p_healOrigin);
            if (m_state.HasFlag(SolbevioState.Unconscious) && m_currentHealth.value > 0)
            {
                Revive();
            }
            if (p_shouldTrigger)
                m_triggerBehaviour.Trigger(TriggerID.HEAL);

            m_audioPlayer?.Play(SFX.Heal);
        }

        /// <summary>
        /// Queues one entry per XP point, so 5 XP becomes five queued 1s. The fighter is marked
        /// busy first, and the processing coroutine starts only when none is running. An amount of
        /// 0 or less adds nothing, but the coroutine may still start and finish at once.
        /// </summary>
        public void EarnXp(int p_amount)
        {
            SetReceivingXpOrEvolving();
            OnTryUnstackTrainer?.Invoke();

            for (int i = 0; i < p_amount; ++i)
                m_pendingXpGains.Enqueue(1);

            if (m_xpGainsQueueCoroutine == null)
                m_xpGainsQueueCoroutine = StartCoroutine(ProcessXpGainsQueueCoroutine());
        }

        public void ProceedWithXpGainsQueue()
        {
            // Resumes a queue left waiting, as after OnEnable or Load. The graphics are reset
            // first so the bar animates from a clean state.
            if (m_pendingXpGains.Count > 0 && m_xpGainsQueueCoroutine == null)
            {
                CombatGraphics.Reset(true);
                m_xpGainsQueueCoroutine = StartCoroutine(ProcessXpGainsQueueCoroutine());
            }
        }

        int l_xpToLevelUp;

        /// <summary>
        /// Consumes the queue in chunks that never cross a level. XP needed is the floored curve
        /// value at level + 1. If 10 are needed, 7 are owned and 5 are pending, 3 are taken, the
        /// bar fills from 0.7 to 1.0 and LevelUp carries 0 into the next level, leaving 2 for the
        /// next pass. Every step waits for XP or level animations and any open evolution card to
        /// finish.
        /// </summary>
        IEnumerator ProcessXpGainsQueueCoroutine()
        {
            // Nothing is processed until the saved game has finished loading, so XP queued by Load
            // waits for the rest of the state.
            while (!IsSaveLoading.IS_GAME_LOADED)
                yield return null;

            var isFirstXpInSequence = true;

            while (m_pendingXpGains.Count > 0)
            {
                yield return new WaitUntil(() => !m_combatGraphics.IsBusyAnimatingXpOrLevelUp &&
                                                 !Singleton<UIManager>.Instance.EvolutionCardUI.IsActive);

                // At the level cap all pending XP is discarded and the busy flag is released.
                if (!CanLevelUp(false))
                {
                    m_pendingXpGains.Clear();
                    IsReceivingXpOrEvolving.RemoveObject(gameObject);
                    break;
                }

                l_xpToLevelUp = Mathf.FloorToInt(m_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(m_level + 1));
                var remainingXpToLevelUp = l_xpToLevelUp - m_currentXp;
                var xpGains = Mathf.Min(m_pendingXpGains.Count, remainingXpToLevelUp);

                // A chunk of 0 or less means the XP owned already meets the requirement, for
                // example after a load, so the level-up runs without consuming any queued XP.
                if (xpGains <= 0)
                {
                    if (m_currentXp >= l_xpToLevelUp)
                    {
                        LevelUp();

                        yield return new WaitUntil(() => !m_combatGraphics.IsBusyAnimatingXpOrLevelUp &&
                                                         !Singleton<UIManager>.Instance.EvolutionCardUI.IsActive);
                    }
                    else
                        break;
                }
                else
                {
                    float fillInitial;
                    for (int i = 0; i < xpGains; ++i)
                        m_pendingXpGains.Dequeue();

                    fillInitial = m_currentXp;
                    m_currentXp += xpGains;
                    FillXp(fillInitial, m_currentXp, isFirstInSequence: isFirstXpInSequence, lastInSequence: m_pendingXpGains.Count <= 0);

                    isFirstXpInSequence = false;

                    yield return new WaitUntil(() => !m_combatGraphics.IsBusyAnimatingXpOrLevelUp);

                    if (m_currentXp >= l_xpToLevelUp)
                    {
                        m_combatGraphics.HideXpBar();
                        LevelUp();

                        yield return new WaitUntil(() => !m_combatGraphics.IsBusyAnimatingXpOrLevelUp &&
                                                         !Singleton<UIManager>.Instance.EvolutionCardUI.IsActive);
                    }
                }
            }

            // Afterwards the handle is cleared so the next EarnXp starts a new coroutine.
            yield return new WaitUntil(() => !m_combatGraphics.IsBusyAnimatingXpOrLevelUp);
            m_combatGraphics.HideXpBar();
            m_xpGainsQueueCoroutine = null;
        }

        /// <summary>
        /// Turns XP amounts into bar fractions of the next level's requirement: 7 to 10 of 10
        /// animates 0.7 to 1.0. The end value is capped at 1. A requirement of 0 or less skips the
        /// animation, which also avoids dividing by zero.
        /// </summary>
        void FillXp(float p_from, float p_to, bool isFirstInSequence, bool lastInSequence)
        {
            this.CombatGraphics.Reset(true);

            l_xpToLevelUp = Mathf.FloorToInt(m_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(m_level + 1));

            if (l_xpToLevelUp <= 0)
                return;

            var fillAmountInitial = p_from / l_xpToLevelUp;
            var fillAmountFinal = p_to / l_xpToLevelUp;
            Singleton<Audio.AudioManager>.Instance.Play(Solbevio.Audio.SFX.ExpGain, transform.position);

            m_combatGraphics.AnimateXpGain(Mathf.Clamp01(fillAmountInitial), Mathf.Min(fillAmountFinal, 1f), isFirstInSequence);
        }

        int l_loop;
        int l_levelIndex;
        bool l_evolved;

        /// <summary>
        /// The Button attribute also exposes this in the inspector. The XP requirement is
        /// subtracted so any surplus carries over, then the level rises. When SetLevel reports an
        /// evolution, the rest is skipped because the evolution flow shows its own feedback.
        /// </summary>
        [Button]
        private void LevelUp()
        {
            if (!CanLevelUp(false))
            {
                IsReceivingXpOrEvolving.RemoveObject(gameObject);
                return;
            }

            OnTryUnstackTrainer?.Invoke();
            l_xpToLevelUp = Mathf.FloorToInt(m_battleCardBehavior.BattleCardDataConfig.XpNeededPerLevel.Evaluate(m_level + 1));
            m_currentXp -= l_xpToLevelUp;
            m_level++;
            SetLevel(m_level, false, out l_evolved);
            if (l_evolved)
                return;

            TryUnlockAbilitiesByLevel(m_level, true);
            l_loop = m_battleCardBehavior.BattleCardDataConfig.AttributesPattern.attributesPerLevel.Length;
            // Picks which per-level attribute entry to show, cycling through the pattern. For a
            // plain card at level 5 with 4 entries, (5 - 1) % 4 = 0. For a form whose base evolved
            // by level at 16, level 18 gives (18 - 16 - 1) % 4 = 1.
            l_levelIndex = m_battleCardBehavior.BattleCardDataConfig.IsEvolution
                && m_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData.EvolutionType == EvolutionType.Level
                ? (m_level - m_battleCardBehavior.BattleCardDataConfig.BaseBattleCardData.LevelToEvolve - 1) % l_loop
                : (m_level - 1) % l_loop;

            m_combatGraphics.AnimateLevelUp(m_battleCardBehavior.BattleCardDataConfig.AttributesPattern.attributesPerLevel[l_levelIndex]);
            PlaySolbevioSound();
            OnLevelUp?.Invoke(this, m_level);

            Singleton<AudioManager>.Instance?.Play(SFX.LevelUpNotif, false);

            m_triggerBehaviour.Trigger(TriggerID.LEVEL_UP);
        }

        public void EvolveByItem(BattleCardDataConfig p_evolveTo)
        {
            Evolve(p_evolveTo);
        }

        Attributes l_previousEvolutionAttributes;

        /// <summary>
        /// Only announces the evolution. Attributes are refreshed, a copy of the current base
        /// values is taken, and listeners receive the target form, level, XP and that snapshot.
        /// </summary>
        private void Evolve(BattleCardDataConfig p_evolveTo)
        {
            RefreshAttributes();
            l_previousEvolutionAttributes = new()
            {
                health = m_baseAttributes.health,
                attack = m_baseAttributes.attack,
                combatSpeed = m_baseAttributes.combatSpeed,
                taskSpeed = m_baseAttributes.taskSpeed,
                criticalChance = m_baseAttributes.criticalChance,
            };
            onStartEvolution?.Invoke(this);
            onEvolve?.Invoke(p_evolveTo, m_level, m_currentXp, l_previousEvolutionAttributes);
        }


        Affinity l_affinity;

        /// <summary>
        /// Hooked to OnPurified in Awake. Purifying a fighter whose card element includes Soot
        /// defeats it outright.
        /// </summary>
        private void DefeatIfPureSoot(Fighter p_fighter)
        {
            if (m_card.CardBehavior.Config.Element.HasFlag(Element.Soot))
                Die();
        }

        /// <summary>
        /// Marks the fighter unconscious, clears its status effects and plays the defeat. A
        /// trainer-owned enemy, 0.65 s after its animation finishes, stops the knockout sound,
        /// skips the unconscious timer and ends combat. A wild enemy, when its animation completes,
        /// is despawned if it is a stacka (dropping its reward) or Soot. Otherwise it starts its
        /// unconscious timer unless a capture is playing. A player fighter ends combat as its
        /// animation starts.
        /// </summary>
        public void Die()
        {
            m_animatingDefeat = true;
            TriggerCombatEnd(m_ownedByPlayer);

            if (!m_ownedByPlayer)
            {
                if (m_ownedByTrainer)
                {
                    OnDefeat?.Invoke(this);
                    m_audioPlayer.Play(CardAudioID.KNOCKOUT_SEQUENCE);
                    m_defeatRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY,
                        new List<DelayedAction> { new()
                        {
                            action = () =>
                                {
                                m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE);
                                m_unconsciousController.SkipUnconsciousTimer();
                                PlaySolbevioSound();
                                VerifyEndCombat();
                                },
                            triggerPoint=DelayedAction.TriggerPoint.AfterFinishing,
                            delay = 0.65f
                        } });
                    return;
                }

                m_audioPlayer.Play(CardAudioID.KNOCKOUT_SEQUENCE);
                OnDefeat?.Invoke(this);
                m_defeatRightSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY, () =>
                {
                    if (m_card.CardBehavior.Config is StackaCardDataConfig)
                    {
                        m_card.Despawn(null, true, true);
                        PlaySolbevioSound();
                        CallOnDefeatStacka();
                        VerifyEndCombat();
                    }
                    else if (m_card.CardBehavior.Config.Element.HasFlag(Element.Soot))
                    {
                        m_card.Despawn(null, true, true);
                        PlaySolbevioSound();
                        VerifyEndCombat();
                    }
                    else
                    {
                        if (CombatGraphics.IsUnconscious)
                            CombatGraphics.SetUnconscious();

                        if (!IsAnimatingCapture)
                            m_unconsciousController.StartTimer(m_unconsciousTime);

                        PlaySolbevioSound();
                        VerifyEndCombat();
                    }
                });
            }
            else
            {
                // The slow-motion knockout sound plays when every creature the player has is down.
                if (m_card.AreAllSolbeviosKnockedOut())
                    m_audioPlayer.Play(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER_SLOW_MOTION);
                else
                    m_audioPlayer.Play(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER);

                m_defeatLeftSideAnim.PlayAnimations(ObjectAnimationBehaviour.AnimationType.ENTRY,
                new List<DelayedAction> { new()
                {
                    action=()=>
                    {
                        if (CombatGraphics.IsUnconscious)
                            CombatGraphics.SetUnconscious();
                    },
                    triggerPoint=DelayedAction.TriggerPoint.AfterFinishing,
                    delay = 0.75f
                },
                    new()
                    {
                        action = () =>
                        {
                            PlaySolbevioSound();
                            VerifyEndCombat();
                            OnDefeat?.Invoke(this);
                        },
                        triggerPoint = DelayedAction.TriggerPoint.AtStart,
                        delay = 0
                    } });
            }
        }

        // Stacka
        public void CallOnDefeatStacka()
        {
            // m_stackaDropped makes this a one-time drop. It is saved, so a reload does not drop
            // the reward again, and only ResetInstance clears it.
            if (m_card?.CardBehavior?.Config is StackaCardDataConfig stackaCardDataConfig
                && !m_stackaDropped)
            {
                Singleton<AudioManager>.Instance.Play(SFX.StackaDefeatedNotif, false);
                m_stackaDropped = true;
                OnDefeatStacka?.Invoke(stackaCardDataConfig.defaultSolbevio, m_cardT.position, m_card.Rarity, m_card.Level);
            }
        }

        /// <summary>
        /// A player fighter with an arena leaves it, and ends the whole fight only when it was the
        /// last ally. Enemies, and fighters no longer in an arena, always call EndCombat.
        /// </summary>
        private void VerifyEndCombat()
        {
            if (OwnedByPlayer && m_combatArena != null)
            {
                m_combatArena.RemoveAlly(this);
                if (m_combatArena.allies.Count == 0)
                    EndCombat();
                else
                    RemoveFromCombat();
            }
            else
                EndCombat();
        }

        private void TriggerCombatEnd(bool p_ownedByPlayer)
        {
            // Assigning the state replaces every other flag with Unconscious. onDefeated is raised
            // here only for non-player fighters.
            m_state = SolbevioState.Unconscious;

            m_statusEffectBehaviour.RemoveAllEffects();

            if (!p_ownedByPlayer)
                onDefeated?.Invoke();
        }

        /// <summary>
        /// Knocks the fighter out outside the normal defeat flow. Health drops to 0, movement stops
        /// and the unconscious timer starts from the card's full time.
        /// </summary>
        public void TriggerUnconscious()
        {
            m_state = SolbevioState.Unconscious;
            m_currentHealth.value = 0;
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.SetUnconscious();
            m_movementBehaviour.Stop();
            m_unconsciousController.StartTimer(m_battleCardBehavior.BattleCardDataConfig.UnconsciousTime);
        }

        /// <summary>
        /// Revival through Heal keeps whatever health the heal gave, unlike EndUnconsciousnessTime,
        /// which sets a fixed fraction.
        /// </summary>
        private void Revive()
        {
            RegainConsciousness();
            m_combatGraphics.ShowOutOfCombatGraphics();
            m_combatGraphics.RegainConsciousness();
            onEndUnconsciousness?.Invoke(false);

            m_audioPlayer?.Play(SFX.Ressurect);
        }

        /// <summary>
        /// Subscribed in Awake to the unconscious controller's end event. Health is set to the
        /// regain fraction of max health. p_playAction false wakes the fighter without raising
        /// onEndUnconsciousness.
        /// </summary>
        public void EndUnconsciousnessTime(bool p_skipAnimations, bool p_playAction = true)
        {
            RegainConsciousness();
            m_currentHealth.value = Mathf.CeilToInt(m_maxHealth * m_regainConsciousnessHealthPercentage);
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.ShowOutOfCombatGraphics();
            m_combatGraphics.RegainConsciousness();
            if (p_playAction)
                onEndUnconsciousness?.Invoke(p_skipAnimations);
        }

        private void RegainConsciousness()
        {
            if (OwnedByPlayer)
            {
                m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER);
                m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER_SLOW_MOTION);
            }
            m_state = SolbevioState.Conscious;
        }

        public void AddAttributesModifier(string p_key, Attributes p_modifier)
        {
            m_attributesModifier.AddAttributesModifier(ModifierKey(p_key), p_modifier);
        }
        public void RemoveAttributesModifier(string p_key, bool p_setHealthPercentage)
        {
            m_attributesModifier.RemoveAttributesModifier(ModifierKey(p_key), p_setHealthPercentage);
        }
        public void AddAttributesMultiplier(string p_key, Attributes p_multiplier)
        {
            m_attributesModifier.AddAttributesMultiplier(MultiplierKey(p_key), p_multiplier);
        }
        public void RemoveAttributesMultiplier(string p_key)
        {
            m_attributesModifier.RemoveAttributesMultiplier(MultiplierKey(p_key));
        }
        public void AddAttributesSetModifier(string p_key, Attributes p_modifier)
        {
            m_attributesModifier.AddAttributesSetter(SetterKey(p_key), p_modifier);
        }
        public void RemoveAttributesSetModifier(string p_key)
        {
            m_attributesModifier.RemoveAttributesSetter(SetterKey(p_key));
        }

        public void UnlockedAbility()
        {
            OnUnlockAbility?.Invoke(this);
        }

        /// <summary>
        /// An evolution is due when the card can evolve by level and the new level is at least
        /// LevelToEvolve. With LevelToEvolve 16, level 15 stays and level 16 evolves. On evolution,
        /// attribute refresh and the level display are skipped because the evolved form takes over.
        /// </summary>
        public void SetLevel(int p_level, bool p_shouldTryUnlockAbility, out bool p_evolved)
        {
            m_level = p_level;

            p_evolved = m_battleCardBehavior.BattleCardDataConfig.CanEvolve
                && m_battleCardBehavior.BattleCardDataConfig.EvolutionType == EvolutionType.Level
                 && !(m_level < m_battleCardBehavior.BattleCardDataConfig.LevelToEvolve);

            // Coroutines cannot start on an inactive object, so the ability unlock is only
            // scheduled while the fighter is active in the hierarchy.
            if (p_shouldTryUnlockAbility && gameObject.activeInHierarchy)
                StartCoroutine(WaitForEvolutionAnimationCoroutine());

            if (p_evolved)
            {
                Evolve(m_battleCardBehavior.BattleCardDataConfig.NextEvolutionBattleCardData);
                return;
            }

            RefreshAttributes();
            m_combatGraphics.SetLevel(m_level);
        }

        AbilityConfig l_tempAbilityConfig;

        List<AbilityConfig> l_abilityConfigsToLearn = new();

        /// <summary>
        /// Nothing happens when the behaviour has no random ability for this level.
        /// </summary>
        private void TryUnlockAbilitiesByLevel(int p_level, bool p_showPopUp)
        {
            l_tempAbilityConfig = null;
            l_tempAbilityConfig = m_battleCardBehavior.GetRandomAbilityByLevel(p_level);
            if (l_tempAbilityConfig != null)
                OnTryUnlockAbility?.Invoke(l_tempAbilityConfig, p_showPopUp, null, true, m_ownedByPlayer, true);
        }

        /// <summary>
        /// The do-while always waits at least one frame, so an evolution card opened in the same
        /// frame is seen before the loop checks it. Then the ability is unlocked without a popup
        /// and an empty level-up animation plays.
        /// </summary>
        private IEnumerator WaitForEvolutionAnimationCoroutine()
        {
            do
            {
                yield return null;
            } while (Singleton<UIManager>.Instance.EvolutionCardUI.IsActive);

            TryUnlockAbilitiesByLevel(m_level, false);
            m_combatGraphics.AnimateLevelUp(new Attributes(0), false);
        }

        public void TryUnlockAbilityByItem(AbilityConfig p_ability, CardDataConfig p_abilityBookCard)
        {
            OnTryUnlockAbility?.Invoke(p_ability, true, p_abilityBookCard, true, m_ownedByPlayer, true);
        }

        public bool IsDoingTask { get; private set; }

        /// <summary>
        /// Duplicates are allowed. Removal takes out one occurrence, and the change event fires
        /// even when the recipe was not in the list.
        /// </summary>
        public void AddAvailableAlternateRecipe(RecipeConfig p_recipe)
        {
            m_availableAlternateRecipes.Add(p_recipe);
            OnChangeAvailableAlternateRecipe?.Invoke(p_recipe);
        }

        public void RemoveAvailableAlternateRecipe(RecipeConfig p_recipe)
        {
            if (m_availableAlternateRecipes.Contains(p_recipe))
                m_availableAlternateRecipes.Remove(p_recipe);
            OnChangeAvailableAlternateRecipe?.Invoke(p_recipe);
        }

        public Action<RecipeConfig> OnChangeAvailableAlternateRecipe;

        float l_healthPercentage;

        public Action OnConsumeCardInTask;

        public Action<Fighter> OnReachLevelCap;

        bool l_canLevelUp;

        Attributes l_tempAttributes = new();

        /// <summary>
        /// Recomputes every stat from base values, level gains and modifiers while keeping the
        /// health ratio. At 30/60 with a new max of 80, health becomes 40. A fighter that still has
        /// health keeps at least 1, so a shrinking max never knocks it out. When no setter
        /// overrides an attribute (its setter value equals int.MinValue), health, attack and both
        /// speeds are raised to at least 1, and defense and critical chance to at least 0.
        /// </summary>
        private void RefreshAttributes(bool p_setHealtPercentage = true)
        {
            // Read before m_maxHealth changes below, so the ratio reflects the old max.
            l_healthPercentage = (float)m_currentHealth.value / (float)m_maxHealth;
            l_tempAttributes.SetValues();
            l_tempAttributes += CalcCardBaseValues(m_baseAttributes, m_battleCardBehavior, m_level);

            var l_baseHealthInLevel = l_tempAttributes.health;
            var l_baseAttackInLevel = l_tempAttributes.attack;
            var l_baseCombatSpeedInLevel = l_tempAttributes.combatSpeed;
            var l_baseTaskSpeedInLevel = l_tempAttributes.taskSpeed;
            var l_baseDefenseInLevel = l_tempAttributes.defense;
            var l_baseCriticalChanceInLevel = l_tempAttributes.criticalChance;

            m_levelScaledAttributes.health = Mathf.FloorToInt(l_baseHealthInLevel);
            m_levelScaledAttributes.attack = Mathf.FloorToInt(l_baseAttackInLevel);
            m_levelScaledAttributes.combatSpeed = Mathf.FloorToInt(l_baseCombatSpeedInLevel);
            m_levelScaledAttributes.taskSpeed = Mathf.FloorToInt(l_baseTaskSpeedInLevel);
            m_levelScaledAttributes.defense = l_baseDefenseInLevel;
            m_levelScaledAttributes.criticalChance = l_baseCriticalChanceInLevel;

            m_maxHealth = (int)m_attributesModifier.AppliedToBase(l_baseHealthInLevel, SO.Attribute.Health);
            m_attackPower = (int)m_attributesModifier.AppliedToBase(l_baseAttackInLevel, SO.Attribute.Attack);
            m_combatSpeed = m_attributesModifier.AppliedToBase(l_baseCombatSpeedInLevel, SO.Attribute.CombatSpeed);
            m_taskSpeed = m_attributesModifier.AppliedToBase(l_baseTaskSpeedInLevel, SO.Attribute.TaskSpeed);
            m_defense = m_attributesModifier.AppliedToBase(l_baseDefenseInLevel, SO.Attribute.Defense);
            m_criticalChance = m_attributesModifier.AppliedToBase(l_baseCriticalChanceInLevel, SO.Attribute.Critical_Chance);

            if (m_currentHealth.value > 0 & p_setHealtPercentage)
                m_currentHealth.value = Mathf.Max(Mathf.RoundToInt(l_healthPercentage * m_maxHealth), 1);
            if (Mathf.Approximately(m_attributesModifier.Setter.health, int.MinValue) && m_maxHealth < 1) { m_maxHealth = 1; }
            if (Mathf.Approximately(m_attributesModifier.Setter.attack, int.MinValue) && m_attackPower < 1) { m_attackPower = 1; }
            if (Mathf.Approximately(m_attributesModifier.Setter.combatSpeed, int.MinValue) && m_combatSpeed < 1) { m_combatSpeed = 1; }
            if (Mathf.Approximately(m_attributesModifier.Setter.taskSpeed, int.MinValue) && m_taskSpeed < 1) { m_taskSpeed = 1; }
            if (Mathf.Approximately(m_attributesModifier.Setter.defense, int.MinValue) && m_defense < 0) { m_defense = 0; }
            if (Mathf.Approximately(m_attributesModifier.Setter.criticalChance, int.MinValue) && m_criticalChance < 0) { m_criticalChance = 0; }
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_combatGraphics.SetAttackPower(m_attackPower);

            GetFighterData();
        }

        public void NotifyCaptured()
        {
            OnCaptured?.Invoke(this);
            m_unconsciousController.StopUnconsciousAnimation();
            IsAnimatingCapture = false;
        }

        /// <summary>
        /// Restores full health and clears ability cooldowns.
        /// </summary>
        public void SetPostCaptureValues()
        {
            m_currentHealth.value = m_maxHealth;
            m_combatGraphics.ChangeHealth(m_currentHealth.value, m_maxHealth);
            m_card.ResetAbilitiesCooldown();
        }

        /// <summary>
        /// Trainer ownership always clears player ownership. Trainer-owned fighters stop moving on
        /// their own, and others keep moving.
        /// </summary>
        public void SetOwnedByTrainer(bool p_trainerOwned, int p_ownerID, Transform p_trainerTransform)
        {
            m_ownerTransform = p_trainerTransform;
            m_ownerID = p_ownerID;
            m_ownedByTrainer = p_trainerOwned;
            m_ownedByPlayer = false;
            m_movementBehaviour.IsActive = !p_trainerOwned;
            onOwnedByTrainer?.Invoke();
        }

        public void SetOwnerTransform(Transform p_trainerTransform)
        {
            m_ownerTransform = p_trainerTransform;
        }

        /// <summary>
        /// Endpoints are copied at call time, so the line only follows the fighter or trainer if
        /// this is called again as they move.
        /// </summary>
        public void ShowLinkLine()
        {
            if (m_ownedByTrainer && m_ownerTransform != null)
            {
                m_linkLine.enabled = true;
                m_linkLine.SetPosition(0, m_ownerTransform.position);
                m_linkLine.SetPosition(1, transform.position);
            }
        }

        public void HideLinkLine()
        {
            m_linkLine.enabled = false;
        }

        public void StartedTask(RecipeConfig p_recipeConfig)
        {
            IsDoingTask = true;
            OnStartTask?.Invoke(p_recipeConfig);
        }

        public void CompletedTask(RecipeConfig p_recipeConfig)
        {
            IsDoingTask = false;
            OnCompleteTask?.Invoke(p_recipeConfig);
        }

        /// <summary>
        /// The event is raised before IsDoingTask is cleared, so its listeners still see the task
        /// as running. StoppedTask and CompletedTask clear it first.
        /// </summary>
        public void ConsumedCardInTask()
        {
            OnConsumeCardInTask?.Invoke();
            IsDoingTask = false;
        }

        public void StoppedTask()
        {
            IsDoingTask = false;
            OnStopTask?.Invoke();
        }

        public void ConsumeTaskAction(TaskActionConfig p_taskActionConfig)
        {
            OnConsumeTaskAction?.Invoke(p_taskActionConfig);
        }

        private void AddStatusEffect(List<StatusEffectBehavior.StatusEffect> p_statusEffects)
        {
            OnAddStatusEffect?.Invoke(this);
        }

        public void AddPurificationTaskTimeDecrease(float p_decrease)
        {
            // Cumulative; RemovePurificationTaskTimeDecrease subtracts the same amount.
            m_purificationTaskTimeDecrease += p_decrease;
        }

        public void RemovePurificationTaskTimeDecrease(float p_decrease)
        {
            m_purificationTaskTimeDecrease -= p_decrease;
        }

        public void SetAbilityCooldownReduction(float p_reductionPercent)
        {
            // Replaces rather than stacks: a reduction of 0.25 sets the multiplier to 0.75
            // whatever it was before.
            m_activeAbilityCooldownMultiplier = 1f - p_reductionPercent;
        }

        void UpdateStatusEffect(List<StatusEffectBehavior.StatusEffect> p_statusEffects, bool p_load)
            => Graphics.UpdateStatusEffects(p_statusEffects, !m_ownedByPlayer, p_load);

        public void ResetCold()
            => OnTryResetCold?.Invoke();
        public void ResetHeat()
            => OnTryResetHeat?.Invoke();

        public void DecreaseHeat(float p_amount)
            => OnTryDecreaseHeat?.Invoke(p_amount);

        /// <summary>
        /// Returns the modified current values from RefreshAttributes, with the current max health
        /// under health.
        /// </summary>
        public Attributes GetCurrentAttributes()
            => new()
            {
                health = m_maxHealth,
                attack = m_attackPower,
                combatSpeed = m_combatSpeed,
                taskSpeed = m_taskSpeed,
                criticalChance = m_criticalChance
            };

        private void UpdateFighterData() => GetFighterData();
        /// <summary>
        /// Builds the shared FighterData on first use and subscribes to its update request once.
        /// Later calls update that same object in place, and only those calls pass the card's
        /// current ability cooldown info.
        /// </summary>
        public FighterData GetFighterData()
        {
            if (m_fighterData == null)
            {
                m_fighterData = new()
                {
                    cardBehavior = m_battleCardBehavior,
                    attributes = GetCurrentAttributes(),
                    levelScaledAttributes = m_levelScaledAttributes,
                    statusEffects = m_statusEffectBehaviour.StatusEffects,
                    health = m_currentHealth,
                    level = Level,
                    xp = CurrentXp
                };

                m_fighterData.OnTryUpdateFighterData += UpdateFighterData;
            }
            else
                m_fighterData.Update(m_battleCardBehavior,
                                     GetCurrentAttributes(),
                                     m_levelScaledAttributes,
                                     m_statusEffectBehaviour.StatusEffects,
                                     m_currentHealth,
                                     Level,
                                     CurrentXp,
                                     m_card.GetCurrentAbilityInCooldownInfo());
            return m_fighterData;
        }

        /// <summary>
        /// Returns the fighter to an unowned, conscious, out-of-combat state with cleared
        /// modifiers, effects, knockout sounds and sub-components. Level and base attributes
        /// remain, but clearing m_attributesInitialized makes the next InitializeFighter without
        /// supplied attributes roll new base values.
        /// </summary>
        public void ResetInstance()
        {
            if (XP_FLAG_OWNER == this)
                XP_FLAG_OWNER = null;

            m_ownerTransform = null;
            m_ownedByPlayer = false;
            m_ownedByTrainer = false;
            m_isFighting = false;
            ChallengedToCombat = false;
            m_usable = true;
            m_beingDragged = false;
            m_currentHealth.value = m_maxHealth;
            m_attributesInitialized = false;
            m_currentXp = 0;
            m_combatId = -1;
            m_ownerID = -1;
            OnDefeatStacka = null;
            m_stackaDropped = false;
            m_state = SolbevioState.Conscious;
            m_bonusDamageAgainstSoot = 0;
            m_animatingAttack = false;
            m_animatingDefeat = false;
            m_isReceivingDamage = false;
            IsAnimatingCapture = false;
            m_attributesModifier.Clear();
            m_statusEffectBehaviour.RemoveAllEffects(true);
            m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE);
            m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER);
            m_audioPlayer.Stop(CardAudioID.KNOCKOUT_SEQUENCE_PLAYER_SLOW_MOTION);
            if (m_movementBehaviour != null)
                m_movementBehaviour.ResetInstance();
            if (m_combatGraphics != null)
                m_combatGraphics.ResetInstance();
            if (m_unconsciousController != null)
                m_unconsciousController.ResetInstance();

            IsReceivingXpOrEvolving.RemoveObject(gameObject);
        }

        /// <summary>
        /// Asks the level cap config. The warning event and localized message appear only when
        /// levelling is blocked and p_showWarning is true.
        /// </summary>
        public bool CanLevelUp(bool p_showWarning)
        {
            l_canLevelUp = m_levelCap.CanLevelUp(Level);
            if (!l_canLevelUp && p_showWarning)
            {
                OnReachLevelCap?.Invoke(this);
                m_combatGraphics.LevelCapWarning(LocalizationManager.GetTranslation(m_levelCapWarning.mTerm));
            }

            return l_canLevelUp;
        }

        /// <summary>
        /// Writes state under keys prefixed by p_fighter. The health, attack and speed keys hold
        /// base values, and modifiers are saved separately, so Load can rebuild the current stats.
        /// The arena's instance ID is the combat ID only while the fighter is actually fighting.
        /// </summary>
        public void Save(string p_fighter)
        {
            if (IsFighting && m_combatArena != null)
                m_combatId = m_combatArena.GetInstanceID();
            else
                m_combatId = -1;

            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_COMBAT_ID", m_combatId);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_OWNER_ID", m_ownerID);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_TAGS", m_battleCardBehavior.Tag);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_ATTRIBUTES_MOD", m_attributesModifier);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_STATE", m_state);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_TURN_PROGRESS", m_turnProgress);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_MAX_HEALTH", m_baseAttributes.health);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_CURRENT_HEALTH", m_currentHealth);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_ATTACK_POWER", m_baseAttributes.attack);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_COMBAT_SPEED", m_baseAttributes.combatSpeed);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_TASK_SPEED", m_baseAttributes.taskSpeed);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_CRITICAL_CHANCE", m_baseAttributes.criticalChance);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_LEVEL", m_level);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_EXP", m_currentXp);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_USABLE", m_usable);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_IS_FIGHTING", m_isFighting);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_UNCONSCIOUS_TIME_ELAPSED", m_unconsciousController.EllapsedTime);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_PENDING_XP", m_pendingXpGains);
            Singleton<SaveHandlerManager>.Instance.Save($"{p_fighter}_STACKA_DROPPED", m_stackaDropped);
            m_statusEffectBehaviour.Save(p_fighter);
        }

        CardTag l_tag;
        float l_time;
        float l_elapsed;
        float l_maxHealth;
        float l_attackPower;

        /// <summary>
        /// Reads the saved base values back, copies them into m_baseAttributes and rebuilds current
        /// stats with RefreshAttributes. The modifier object is replaced by the load, so the
        /// onChange subscription from Awake is attached again.
        /// </summary>
        public void Load(string p_fighter)
        {
            m_combatId = -1;
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_COMBAT_ID", ref m_combatId);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_OWNER_ID", ref m_ownerID);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_TAGS", ref l_tag);
            m_battleCardBehavior.SetTag(l_tag);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_ATTRIBUTES_MOD", ref m_attributesModifier);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_STATE", ref m_state);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_TURN_PROGRESS", ref m_turnProgress);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_MAX_HEALTH", ref l_maxHealth);
            m_maxHealth = (int)l_maxHealth;
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_ATTACK_POWER", ref l_attackPower);
            m_attackPower = (int)l_attackPower;
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_COMBAT_SPEED", ref m_combatSpeed);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_TASK_SPEED", ref m_taskSpeed);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_CRITICAL_CHANCE", ref m_criticalChance);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_LEVEL", ref m_level);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_EXP", ref m_currentXp);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_USABLE", ref m_usable);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_IS_FIGHTING", ref m_isFighting);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_PENDING_XP", ref m_pendingXpGains);
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_STACKA_DROPPED", ref m_stackaDropped);
            m_attributesModifier.onChange = null;
            m_attributesModifier.onChange += RefreshAttributes;
            m_baseAttributes.attack = m_attackPower;
            m_baseAttributes.combatSpeed = m_combatSpeed;
            m_baseAttributes.health = m_maxHealth;
            m_baseAttributes.taskSpeed = m_taskSpeed;
            m_baseAttributes.criticalChance = m_criticalChance;

            m_ownedByPlayer = Behavior.Tag.HasFlag(CardTag.Solbevio) ||
                              (Behavior.Tag.HasFlag(CardTag.Portable) && Behavior.BattleCardDataConfig is not StackaCardDataConfig);

            m_unconsciousTime = Behavior.BattleCardDataConfig.UnconsciousTime;

            m_movementBehaviour.Initialize(this, Behavior.BattleCardDataConfig.MovementAttributes);
            m_movementBehaviour.IsActive = !m_ownedByPlayer;
            m_combatGraphics.Initialize(this);

            RefreshAttributes();

            // A saved unconscious state is restored differently by side. Player fighters raise
            // onDefeated. Others resume the unconscious timer from the saved elapsed time.
            if (m_state == SolbevioState.Unconscious)
            {
                if (OwnedByPlayer)
                    onDefeated?.Invoke();
                else
                {
                    Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_UNCONSCIOUS_TIME_ELAPSED", ref l_elapsed);
                    m_unconsciousController.StartTimer(m_battleCardBehavior.BattleCardDataConfig.UnconsciousTime, l_elapsed);
                }
                m_combatGraphics.SetUnconscious();
                m_movementBehaviour.IsActive = false;
            }
            // Current health is read only after RefreshAttributes, so the saved value replaces the
            // health that the ratio rescale computed.
            Singleton<SaveHandlerManager>.Instance.Load($"{p_fighter}_CURRENT_HEALTH", ref m_currentHealth);
            m_combatGraphics.SetAttackPower(AttackPower);
            m_combatGraphics.SetLevel(Level);
            m_combatGraphics.SetMaxHealth(CurrentMaxHealth, CurrentHealth);
            m_statusEffectBehaviour.Load(p_fighter, this);

            // Queued XP from the save marks the fighter busy again. The queue itself waits in its
            // coroutine until the game has finished loading.
            if (m_pendingXpGains.Count > 0)
                SetReceivingXpOrEvolving();

            ProceedWithXpGainsQueue();
        }

        [Header("Debug")]
        [SerializeField] bool m_debug;
        [ShowIf("m_debug"), SerializeField] int m_debugTakeDamageAmount;
        [ShowIf("m_debug"), SerializeField] Element m_debugTakeDamageElement;
        /// <summary>
        /// Inspector-only test hit: non-creature damage with no critical and no soot bonus.
        /// </summary>
        [Button, ShowIf("m_debug")]
        private void DebugTakeDamage()
        {
            TakeDamage(m_debugTakeDamageAmount, m_debugTakeDamageElement, out _, out _, 0f, 0f, false);
        }
    }
}
