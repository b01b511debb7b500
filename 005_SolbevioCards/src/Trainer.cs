/*
 * Drives a trainer card: it resolves the trainer's team from a catalogue keyed by card config,
 * spawns team members one after another in a coroutine, and counts how many were spawned and
 * defeated. Combat start and defeat are announced through static events. SetCard must run first,
 * because it stores the card and hooks drag events that draw link lines from the trainer to each
 * teammate. Defeated teammates report back through their despawn event, which either summons the
 * next member or starts the defeat sequence. Task speed is a modified base value, and Save and
 * Load persist the counters and modifiers under keys prefixed by an index so a battle can resume.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Interfaces;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.Cards {
    public class Trainer: MonoBehaviour, IInstance, IHaveAttributes {
        #region Public Events
        /// <summary>
        /// Raised with the initiating trainer first and the opponent second. TryStartCombat only
        /// raises it and does not change fighting state itself.
        /// </summary>
        public static event System.Action<Trainer, Trainer> onWillStartCombat;
        public static event System.Action<Trainer> onTrainerDefeated;
        public static event System.Action<CardDataConfig> onTrainerDefeatedEnd;
        #endregion

        #region Private Serializable Fields
        [Header("References")]
        [SerializeField] private TrainerTeamsCatalogueConfig m_teamsCatalogueConfig = null;
        [SerializeField] private ParticleSystem m_escapeVFX = null;
        [SerializeField] private EquipmentBehavior m_equipmentBehaviour = null;
        /// <summary>
        /// Current task speed after modifiers. Awake copies the serialized value into m_attributes
        /// as the base, and UpdateAttributes then overwrites this field.
        /// </summary>
        [SerializeField] private float m_taskSpeed;
        [SerializeField] private AbilityBehaviour m_abilityBehaviour = null;
        [SerializeField] private RouteMechanicsConfig m_routeMechanicsConfig = null;

        private Attributes m_attributes;

        private Collider2D m_collider;

        private AttributesModifier m_attributesModifier = new AttributesModifier();

        [SerializeField] private Transform m_linkLinesParent = null;
        [SerializeField] private List<LineRenderer> m_linkLines = null;
        #endregion

        #region Private Fields
        private Card m_trainerCard;
        /// <summary>
        /// Slots line up by index with m_linkLines. Defeated members are set to null instead of
        /// removed, so indices stay aligned.
        /// </summary>
        private List<Card> m_teamCards = new List<Card>();
        /// <summary>
        /// Configs of members still to be beaten. When it empties on a defeat, the trainer is
        /// defeated.
        /// </summary>
        private List<CardDataConfig> m_allTeamCards = new List<CardDataConfig>();
        private TrainerTeamConfig m_trainerTeamConfig;

        private bool m_isAlly;
        private bool m_isFighting;

        private int m_trainerID;
        /// <summary>
        /// Reset to int.MinValue until AddGym stores the instance ID of the trainer this one
        /// belongs to.
        /// </summary>
        private int m_gymID;

        private Coroutine m_defeatCoroutine;

        private bool m_canSpawnNext;
        private int m_amountDefeated;
        private int m_amountSpawned;
        private int m_allTeamCount;

        private IntReference m_taskSpeedReference = new IntReference();
        private WaitForSeconds l_waitTOSpawn = new WaitForSeconds(0.3f);
        private LineRenderer L_linkLine;
        private float l_timeCounter;
        #endregion

        #region Properties
        public ICard ICard => m_trainerCard;
        public bool IsGymLeader => TrainerTeamConfig != null && TrainerTeamConfig.isGymLeader;
        public Card Card => m_trainerCard;
        /// <summary>
        /// Reports 0 until the team config has been resolved, even if the counter holds a value.
        /// </summary>
        public int AmountDefeated {
            get {
                if(m_trainerTeamConfig == null)
                    return 0;
                else
                    return m_amountDefeated;
            }
        }
        public bool IsAlly { get => m_isAlly; set => m_isAlly = value; }
        public bool IsFighting { get => m_isFighting; set => m_isFighting = value; }
        public int TrainerID => m_trainerID;
        public int GymID => m_gymID;
        public bool IsFrozen { get; set; }
        public bool InCold { get; set; }

        /// <summary>
        /// Frozen overrides cold. For example, with speed 4 and a cold percentage of 0.5, the
        /// result is 2.
        /// </summary>
        public float TaskSpeed {
            get {
                if(IsFrozen)
                    return 0f;
                else if(InCold)
                    return m_taskSpeed * m_routeMechanicsConfig.PercentageOfTaskSpeedWhenInCold;
                else
                    return m_taskSpeed;
            }
        }

        public EquipmentBehavior EquipmentBehavior => m_equipmentBehaviour;
        /// <summary>
        /// Lazily resolves and caches the team. It returns null with no card, or when this card is
        /// CardCreator's own TrainerCard, or when that is unset. TryGetValue leaves the field null
        /// if the catalogue has no entry, so a later read tries the lookup again.
        /// </summary>
        public TrainerTeamConfig TrainerTeamConfig {
            get {
                if(m_trainerCard == null || m_trainerCard == CardCreator.Instance.TrainerCard || CardCreator.Instance.TrainerCard == null)
                    return null;

                if(m_trainerTeamConfig == null) {
                    m_teamsCatalogueConfig.TeamsByTrainerCardId.TryGetValue(m_trainerCard.CardBehavior.Config, out m_trainerTeamConfig);
                }
                return m_trainerTeamConfig;
            }
        }

        public IntReference TaskSpeedReference => m_taskSpeedReference;

        public Coroutine DefeatCoroutine => m_defeatCoroutine;
        #endregion

        #region Unity Methods
        private void Awake() {
            // Clearing onChange before subscribing keeps exactly one UpdateAttributes handler.
            m_attributesModifier.onChange = null;
            m_attributesModifier.onChange += UpdateAttributes;
            // The base is captured before any modifier rewrites m_taskSpeed. The reference keeps a
            // truncated int copy.
            if(m_attributes == null) {
                m_attributes = new Attributes();
                m_attributes.taskSpeed = m_taskSpeed;
                m_taskSpeedReference.value = (int)m_attributes.taskSpeed;
            }
            HideLinks();
        }
        #endregion

        #region Public Methods
        public void SetCard(Card p_card) {
            m_trainerCard = p_card;
            m_trainerCard.AbilityBehaviour = m_abilityBehaviour;
            m_abilityBehaviour?.SetCard(m_trainerCard);
            m_gymID = int.MinValue;
            // Hover draws the links, moving redraws them, and release or unhover hides them.
            m_trainerCard.Draggable.onHover.AddListener(ShowLinks);
            m_trainerCard.Draggable.onMove.AddListener(OnGrabLinks);
            m_trainerCard.Draggable.onRelease.AddListener(HideLinksListener);
            m_trainerCard.Draggable.onUnhover.AddListener(HideLinks);

            m_collider = p_card.PhysicalCollision.Collider;

            // IsAlly has to be set before this call for the red base to reflect the card's side.
            if(!IsAlly) {
                p_card.Graphics.ChangeCardBaseToRed();
            }
        }
        public bool TryStartCombat(Card p_opponent) {
            if(Card == null || p_opponent?.TrainerComponent == null || IsMenuOpen.MENU_OPEN)
                return false;

            // Combat needs an opponent not already fighting, on the other side, and this trainer
            // card stacked with at most one other card (a stack count under 2).
            if(!p_opponent.TrainerComponent.m_isFighting && m_isAlly != p_opponent.TrainerComponent.m_isAlly && m_trainerCard.Stackable.StackCount() < 2) {
                StartCombatWith(p_opponent.TrainerComponent);
                return true;
            }
            return false;
        }

        private void StartCombatWith(Trainer p_opponent) {
            onWillStartCombat?.Invoke(this, p_opponent);
        }

        public void SummonTeam(System.Action p_endSummon, bool p_setAllTeamCards = true) {
            // Coroutines cannot start on an inactive GameObject, so summoning is skipped there.
            if(gameObject.activeInHierarchy)
                StartCoroutine(SummonTeamInterval(p_endSummon, p_setAllTeamCards));
        }

        private IEnumerator SummonTeamInterval(System.Action p_endSummon, bool p_setAllTeamCards) {
            m_canSpawnNext = false;
            // Unlike the TrainerTeamConfig property, this indexer throws if the card's config has
            // no catalogue entry.
            if(m_trainerTeamConfig == null)
                m_trainerTeamConfig = m_teamsCatalogueConfig.TeamsByTrainerCardId[m_trainerCard.CardBehavior.Config];
            m_allTeamCount = m_trainerTeamConfig.team.Length;

            if(p_setAllTeamCards) {
                m_allTeamCards = m_trainerTeamConfig.team.ToList().ConvertAll(p_cardDataLevel => p_cardDataLevel.m_cardDataConfig);
            }

            m_teamCards.Clear();
            // Starting at m_amountDefeated skips members already beaten. m_amountSpawned caps the
            // total across repeated runs. For a team of 3 with one spawned, runs can add at most 2
            // more.
            for(int i = m_amountDefeated; i < m_trainerTeamConfig.team.Length; i++) {
                if(m_amountSpawned >= m_allTeamCount)
                    break;
                m_amountSpawned++;
                CardRarity l_rarity = m_trainerTeamConfig.team[i].rarity;
                AddTeamMember(CardCreator.Instance.Create(m_trainerTeamConfig.team[i].m_cardDataConfig, null, false, transform.position, 1f, 1f, m_trainerTeamConfig.team[i].level, true, null, false, m_trainerCard.Corrupted, l_rarity == CardRarity.FOIL, default, l_rarity == CardRarity.SHINY, false, false, false, l_rarity == CardRarity.GOLDEN), false);
                // Preset abilities replace the default non-soot ones: those are forgotten, then
                // each listed ability is unlocked and equipped.
                if(m_trainerTeamConfig.team[i].abilitiesEquipped.Count > 0) {
                    m_teamCards[m_teamCards.Count - 1].AbilityBehaviour.ForgetAllNonSootAbilities();
                }
                for(int y = 0; y < m_trainerTeamConfig.team[i].abilitiesEquipped.Count; y++) {
                    m_teamCards[m_teamCards.Count - 1].AbilityBehaviour.UnlockAbility(m_trainerTeamConfig.team[i].abilitiesEquipped[y], false, null);
                    m_teamCards[m_teamCards.Count - 1].AbilityBehaviour.EquipAbility(m_trainerTeamConfig.team[i].abilitiesEquipped[y]);
                }
                for(int j = 0; j < m_trainerTeamConfig.team[i].equipmentsEquippedAndLevels.Count; j++) {
                    Card l_equipment = CardCreator.Instance.Create(m_trainerTeamConfig.team[i].equipmentsEquippedAndLevels[j].cardDataConfig, transform.position, 1f, 2f, false);
                    if(l_equipment.Equipment != null) {
                        // Equipment whose slot is already taken, or a created card that is not
                        // equipment, is despawned instead of equipped.
                        if(!m_teamCards[m_teamCards.Count - 1].EquipmentBehavior.IsSlotEmpty(l_equipment.Equipment.Config.slot)) {
                            l_equipment.Despawn(null, false, false);
                        }
                        else {
                            l_equipment.Equipment.SetLevel(m_trainerTeamConfig.team[i].equipmentsEquippedAndLevels[j].level);
                            l_equipment.Equipment.EquipToCard(m_teamCards[m_teamCards.Count - 1]);
                        }
                    }
                    else
                        l_equipment.Despawn(null, false, false);
                }

                m_isFighting = true;
                // The wait ends on the next frame for a battle card config, or when LoseTeamMember
                // sets the flag. The flag is only cleared when the coroutine starts, so once it is
                // set, later members in this run are spaced only by the 0.3 s wait.
                while(!m_canSpawnNext) {
                    if(m_trainerTeamConfig.team[i].m_cardDataConfig is BattleCardDataConfig) {
                        m_canSpawnNext = true;
                    }
                    yield return null;
                }
                yield return l_waitTOSpawn;
            }

            p_endSummon?.Invoke();
        }

        /// <summary>
        /// p_load also records the config as still to be beaten, which is used when rebuilding a
        /// team. A teammate that is itself a trainer gets this trainer's instance ID as its gym ID.
        /// </summary>
        public void AddTeamMember(Card p_teammate, bool p_load = false) {
            m_teamCards.Add(p_teammate);
            if(p_load)
                m_allTeamCards.Add(p_teammate.CardBehavior.Config);
            p_teammate.onDespawn += LoseTeamMember;
            if(p_teammate.Fighter != null)
                p_teammate.Fighter.SetOwnedByTrainer(true, GetInstanceID(), transform);
            if(p_teammate.TrainerComponent != null)
                p_teammate.TrainerComponent.AddGym(GetInstanceID());
        }

        public void AddGym(int p_gymID) {
            m_gymID = p_gymID;
        }

        private void LoseTeamMember(Card p_card, bool p_defeated) {
            for(int i = 0; i < m_teamCards.Count; i++) {
                if(m_teamCards[i] == p_card) {
                    m_teamCards[i] = null;
                }
            }

            // List.Remove drops only the first matching config, so duplicate members each count
            // separately.
            m_allTeamCards.Remove(p_card.CardBehavior.Config);
            // Releases a SummonTeamInterval waiting on this member.
            m_canSpawnNext = true;
            m_amountDefeated++;

            if(m_linkLines[0] != null && m_linkLines[0].enabled)
                ShowLinks();

            // Defeat needs every config beaten and a despawn that counted as defeated. Otherwise,
            // unspawned members are summoned without resetting m_allTeamCards.
            if(m_allTeamCards.Count == 0 && gameObject.activeInHierarchy && p_defeated) {
                StartCoroutine(Defeated());
            }
            else if(gameObject.activeInHierarchy && m_amountSpawned < m_allTeamCount)
                SummonTeam(null, false);
        }

        private IEnumerator Defeated() {
            m_teamCards.Clear();
            // Defeat is only announced once the camera is free, game time runs, loading is done
            // and nothing is being inspected.
            while(CameraFocus.LOCKED || GameTime.TimeScale == 0f || !IsSaveLoading.IS_GAME_LOADED || CameraFocus.INSPECTING) {
                yield return null;
            }

            onTrainerDefeated?.Invoke(this);
            yield return null;
        }

        public static void DefeatedEnd(CardDataConfig p_config) {
            onTrainerDefeatedEnd?.Invoke(p_config);
        }


        /// <summary>
        /// Gym leaders play a longer animated sequence. Other trainers despawn at once and spawn
        /// their drops in the despawn callback.
        /// </summary>
        public void FinishDefeated() {
            if(m_trainerCard != null && IsGymLeader) {
                Singleton<AudioManager>.Instance?.Play(SFX.GymWonNotif);
                m_defeatCoroutine = StartCoroutine(FinishDefeatedCoroutine());
            }
            else {
                Singleton<AudioManager>.Instance?.Play(SFX.BattleWonNotif);
                m_trainerCard.Despawn(() => TryDrops(), true, true);
            }
        }

        private IEnumerator FinishDefeatedCoroutine() {
            while(IsInDialog.IN_DIALOG || Tutorial.DISPLAYING) {
                yield return null;
            }

            if(IsGymLeader) {
                ObjectAnimationBehaviour l_objectBehavior = m_trainerCard.LeaderDefeatedAnimation;
                ObjectAnimationBehaviour.AnimationType l_type = ObjectAnimationBehaviour.AnimationType.ENTRY;
                // The disappear animation starts 1.65 s into the entry animation and the drops
                // 0.05 s later, so the drops are not spawned again at the despawn below.
                List<DelayedAction> l_delayedActions = new List<DelayedAction> { new DelayedAction { action = () => m_trainerCard.DisappearAnim.PlayList(), triggerPoint = DelayedAction.TriggerPoint.AtStart, delay = 1.65f },
                    new DelayedAction { action = () => TryDrops(), triggerPoint = DelayedAction.TriggerPoint.AtStart, delay = 1.7f } };
                yield return l_objectBehavior.PlayAnimations(l_type, l_delayedActions);
                yield return m_trainerCard.DisappearAnim.GetAnimCoroutine;
                yield return new WaitForSeconds(0.5f);
                m_defeatCoroutine = null;
                m_trainerCard.Despawn(null, false, true);
            }
            else
                m_trainerCard.Despawn(() => TryDrops(), true, true);
            yield return null;
            m_defeatCoroutine = null;
        }

        /// <summary>
        /// Each drop entry gets one creation attempt at the trainer's position. A foil trainer card
        /// passes the foil flag on.
        /// </summary>
        private void TryDrops() {
            if(m_trainerTeamConfig != null && m_trainerTeamConfig.drops != null) {
                for(int i = 0; i < m_trainerTeamConfig.drops.Length; i++) {
                    CardCreator.Instance.TryCreate(m_trainerTeamConfig.drops[i], transform.position, 0f, 2f, m_trainerCard.Rarity == CardRarity.FOIL);
                }
            }
        }

        private void PlayEscapeVFX() {
            // Unparenting keeps the effect in place while the trainer moves or goes away.
            // DisableEscapeVfxAfterTime parents it back after the effect's duration.
            m_escapeVFX.transform.SetParent(null);
            m_escapeVFX.Play(); 
            StartCoroutine(DisableEscapeVfxAfterTime());
        }

        public void ShowLinks() {
            for(int i = 0; i < m_teamCards.Count; i++) {
                if(m_teamCards[i] == null)
                    continue;
                // Missing lines are cloned from the first one, so m_linkLines[0] must exist. Line
                // i always links to team slot i.
                if(m_linkLines.Count <= i) {
                    m_linkLines.Add(Instantiate(m_linkLines[0].gameObject, m_linkLinesParent).GetComponent<LineRenderer>());
                    m_linkLines[m_linkLines.Count - 1].transform.position = Vector3.zero;
                }
                L_linkLine = m_linkLines[i];
                L_linkLine.SetPosition(0, m_trainerCard.transform.position);
                L_linkLine.SetPosition(1, m_teamCards[i].transform.position);
                L_linkLine.enabled = true;
            }

            // Lines beyond the team size are hidden. Lines at null slots keep their earlier state.
            for(int i = m_teamCards.Count; i < m_linkLines.Count; i++) {
                m_linkLines[i].enabled = false;
            }
        }
        /// <summary>
        /// Requires ShowLinks to have grown m_linkLines to the team size, which hover does before
        /// dragging.
        /// </summary>
        public void OnGrabLinks() {
            for(int i = 0; i < m_teamCards.Count; i++) {
                if(m_teamCards[i] == null)
                    continue;
                m_linkLines[i].enabled = true;
                m_linkLines[i].SetPosition(0, m_trainerCard.transform.position);
                m_linkLines[i].SetPosition(1, m_teamCards[i].transform.position);
            }
        }

        /// <summary>
        /// Adapts the release event's signature. The forced-drop flag is not used.
        /// </summary>
        private void HideLinksListener(bool p_forcedDrop) {
            HideLinks();
        }

        public void HideLinks() {
            for(int i = 0; i < m_linkLines.Count; i++) {
                m_linkLines[i].enabled = false;
            }
        }
        #endregion

        /// <summary>
        /// Clears per-card state so a reused instance starts fresh. m_trainerCard must still be set
        /// when this is called.
        /// </summary>
        public void ResetInstance() {
            m_abilityBehaviour?.SetCard(null);
            m_trainerCard.AbilityBehaviour = null;
            m_trainerCard = null;
            m_isAlly = false;
            m_isFighting = false;
            m_gymID = int.MinValue;
            m_teamCards.Clear();
            m_trainerTeamConfig = null;
            m_allTeamCount = 0;
            m_amountSpawned = 0;
            m_amountDefeated = 0;
            m_canSpawnNext = false;
        }

        public GameObject GetPrefab() {
            return gameObject;
        }
        private IEnumerator DisableEscapeVfxAfterTime() {
            l_timeCounter = 0;
            // Counted in GameTime.DeltaTime rather than Time.deltaTime.
            while(l_timeCounter <= m_escapeVFX.main.duration) {
                l_timeCounter += GameTime.DeltaTime;
                yield return null;
            }

            m_escapeVFX.gameObject.SetActive(false);
            m_escapeVFX.transform.SetParent(transform);
        }

        public void AddAttributesModifier(string p_key, Attributes p_value) {
            m_attributesModifier.AddAttributesModifier(p_key, p_value);
        }

        public void AddAttributesMultiplier(string p_key, Attributes p_value) {
            m_attributesModifier.AddAttributesMultiplier(p_key, p_value);
        }

        /// <summary>
        /// The bool argument is not used.
        /// </summary>
        public void RemoveAttributesModifier(string p_key, bool v) {
            m_attributesModifier.RemoveAttributesModifier(p_key);
        }

        public void RemoveAttributesMultiplier(string p_key) {
            m_attributesModifier.RemoveAttributesMultiplier(p_key);
        }

        /// <summary>
        /// Recomputes from the base, never from the current value, and clamps to at least 1. A
        /// modified 2.7 becomes a reference value of 2 through truncation.
        /// </summary>
        private void UpdateAttributes(bool p_ = true) {
            m_taskSpeed = m_attributesModifier.AppliedToBase(m_attributes.taskSpeed, Solbevio.SO.Attribute.TaskSpeed);
            if(m_taskSpeed < 1) {
                m_taskSpeed = 1;
            }
            m_taskSpeedReference.value = (int)(m_taskSpeed);
        }

        public void Save(string p_index) {
            // The saved instance ID is read back into m_trainerID, so TrainerID reflects the
            // instance that was saved, not the current one.
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_ID", GetInstanceID());
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_FIGHTING", m_isFighting);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_GYM_ID", m_gymID);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_AMOUNT_DEFEATED", m_amountDefeated);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_AMOUNT_SPAWNED", m_amountSpawned);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_CAN_SPAWN_NEXT", m_canSpawnNext);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Save(p_index + "_ATTRIBUTES_MOD", m_attributesModifier);
        }

        public void Load(string p_index) {
            if(!m_isAlly)
                m_trainerTeamConfig = m_teamsCatalogueConfig.TeamsByTrainerCardId[m_trainerCard.CardBehavior.Config];
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_ID", ref m_trainerID);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_GYM_ID", ref m_gymID);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_AMOUNT_DEFEATED", ref m_amountDefeated);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_AMOUNT_SPAWNED", ref m_amountSpawned);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_CAN_SPAWN_NEXT", ref m_canSpawnNext);
            // Loading replaces the modifier object through ref, so its onChange handler is
            // attached again below, and UpdateAttributes applies the loaded modifiers at once.
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_ATTRIBUTES_MOD", ref m_attributesModifier);
            Singleton<Solbevio.Save.SaveHandlerManager>.Instance.Load(p_index + "_FIGHTING", ref m_isFighting);

            // Only reached when Load runs before Awake has created the base attributes.
            if(m_attributes == null) {
                m_attributes = new Attributes();
                m_attributes.taskSpeed = m_taskSpeed;
                m_taskSpeedReference.value = (int)m_attributes.taskSpeed;
            }
            m_attributesModifier.onChange = null;
            m_attributesModifier.onChange += UpdateAttributes;
            UpdateAttributes();

            if(m_trainerTeamConfig != null) {
                m_allTeamCount = m_trainerTeamConfig.team.Length;
                if(m_trainerCard.CardBehavior.Config.Tag.HasFlag(CardTag.Gym)) {
                    // Gym teams rebuild the remaining configs from the saved count. A team of 5
                    // with 2 defeated yields 3.
                    m_allTeamCards = m_trainerTeamConfig.team.Skip(m_amountDefeated).Select(p_cardDataLevel => p_cardDataLevel.m_cardDataConfig).ToList();
                    if(m_isFighting) {
                        Singleton<AudioManager>.Instance.PlayMusic(MusicID.GYM_BATTLE);
                        if(IsGymLeader)
                            Singleton<AudioManager>.Instance.ChangeState(MusicID.GYM_BATTLE, 1);
                    }
                }

                // A save taken after the last defeat resumes straight into the defeat sequence.
                if(m_amountDefeated >= m_allTeamCount) {
                    StartCoroutine(Defeated());
                }
            }
        }
    }
}
