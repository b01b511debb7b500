/*
 * Keeps a battle card's abilities and drives their runtime behaviour. Abilities the card unlocks
 * sit in one list, equipped or not, while abilities granted by equipment sit in a second list that
 * is always equipped and never takes a slot. Fighter events wired in OnEnable route unlock,
 * forget, task, combat, corruption and purification into this component, and equipping a passive
 * ability registers it for trigger events, stack recipes, near-card polling and extra-drop
 * recipes. A per-frame coroutine polls near-card triggers and updates every equipped ability, and
 * non-player fighters pick random usable active abilities during combat. Save and Load write the
 * unlocked list and rebuild it through UnlockAbility and EquipAbility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Audio;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solbevio.Cards
{
    public class AbilityBehaviour : MonoBehaviour
    {

        /// <summary>
        /// Derived from the card on every access, so it is null until SetCard or the serialized
        /// card supplies one, and every Fighter hookup in OnEnable is skipped in that case.
        /// </summary>
        public Fighter Fighter => m_card?.Fighter;

        /// <summary>
        /// These two build a fresh list on each access. Reading one inside a loop condition
        /// therefore rebuilds it every iteration.
        /// </summary>
        public List<Ability> EquippedAbilitiesIncludeEquip => GetAbilities(false, true);
        public List<Ability> EquippedAbilities => GetAbilities(false, false);
        /// <summary>
        /// The typed queries return the shared l_tempAbilityList, so each call clears the result of
        /// the previous one. Copy the list before calling another typed query if both are needed at
        /// once.
        /// </summary>
        public List<Ability> EquippedPassiveAbilitiesIncludeEquip => GetAbilities(typeof(PassiveAbilityConfig), false, true);
        public List<Ability> EquippedActiveAbilitiesIncludeEquip => GetAbilities(typeof(ActiveAbilityConfig), false, true);
        public List<Ability> EquippedPassiveAbilities => GetAbilities(typeof(PassiveAbilityConfig), false, false);
        public List<Ability> EquippedActiveAbilities => GetAbilities(typeof(ActiveAbilityConfig), false, false);
        /// <summary>
        /// Counts unlocked card abilities of one kind whether equipped or not. UnlockAbility
        /// compares this count against the unlocked caps below.
        /// </summary>
        public List<Ability> UnlockedPassiveAbilities => GetAbilities(typeof(PassiveAbilityConfig), true, false);
        public List<Ability> UnlockedActiveAbilities => GetAbilities(typeof(ActiveAbilityConfig), true, false);
        public List<AbilityConfig> AllAbilitiesConfigs => GetAllAbilitiesConfigs();
        /// <summary>
        /// Slots are read only from equipped card abilities. Equipment abilities keep
        /// AbilitySlot.NONE and never appear here.
        /// </summary>
        public List<AbilitySlot> SlotsInUse => EquippedAbilities.ConvertAll(p_ability => p_ability.currentSlot);
        public List<AbilitySlot> PassiveSlotsInUse => EquippedPassiveAbilities.ConvertAll(p_ability => p_ability.currentSlot);
        public List<AbilitySlot> ActiveSlotsInUse => EquippedActiveAbilities.ConvertAll(p_ability => p_ability.currentSlot);
        /// <summary>
        /// A cap of zero or less means unlimited, because every check requires the cap to be
        /// greater than zero. For example, a value of 2 lets a third passive be unlocked but not
        /// equipped.
        /// </summary>
        [field: SerializeField] public int EquippedPassiveAbilityMaxAmount { get; set; }
        [field: SerializeField] public int EquippedActiveAbilityMaxAmount { get; set; }
        /// <summary>
        /// Same convention as the equip caps. At zero, UnlockAbility never refuses an ability for
        /// being over the limit.
        /// </summary>
        [field: SerializeField] public int UnlockedPassiveAbilityMaxAmount { get; set; }
        [field: SerializeField] public int UnlockedActiveAbilityMaxAmount { get; set; }

        [SerializeField] private Card m_card;
        [SerializeField] private TriggerBehaviour m_triggerBehaviour;
        /// <summary>
        /// This passive is added when the fighter is corrupted and removed when it is purified.
        /// ForgetAllNonSootAbilities leaves it in place.
        /// </summary>
        [SerializeField] private PassiveAbilityConfig m_sootAbility;
        /// <summary>
        /// Every ability this card has unlocked, plus the soot ability. Equipped ones are marked by
        /// IsEquipped and hold a slot.
        /// </summary>
        [SerializeField, ReadOnly] private List<Ability> abilities;
        /// <summary>
        /// Arguments are the ability, its slot, whether the fighter is player-owned, and whether
        /// the equip came from Load. It is raised only for card abilities, never for equipment
        /// abilities.
        /// </summary>
        public Action<Ability, AbilitySlot, bool, bool> OnEquipAbility;
        public Action<Ability, AbilitySlot, bool> OnUnequipAbility;
        public Action onLoad;
        public Action<Ability> OnEnemyUseAbility;
        public Action OnUpdateGraphics;
        /// <summary>
        /// Abilities granted by equipment. They are matched back to their source through
        /// equipmentAbility and are never written by Save.
        /// </summary>
        [SerializeField, ReadOnly] private List<Ability> equipmentAbilities = new List<Ability>();
        /// <summary>
        /// Holds one entry per recipe of each equipped passive with a STACK_WITH_RECIPE trigger.
        /// Entries are updated in place through their isActive flag.
        /// </summary>
        private List<EquippedPassiveAbilityWithStackTriggerRecipe> m_abilitiesWithStackTrigger = new List<EquippedPassiveAbilityWithStackTriggerRecipe>();
        private List<EquippedPassiveAbilityWithNearCardTrigger> m_abilitiesWithNearCardTrigger = new List<EquippedPassiveAbilityWithNearCardTrigger>();
        /// <summary>
        /// One entry per recipe listed by an ExtraDropChanceEffectConfig on an equipped ability.
        /// OnCompleteTask tests completed recipes against this list.
        /// </summary>
        private List<RecipeWithExtraDropChanceFromEquippedAbilities> m_recipesWithExtraDropChance = new List<RecipeWithExtraDropChanceFromEquippedAbilities>();

        private Coroutine m_updateCoroutine;
        private Coroutine m_enemyAbilityUseCoroutine;

        /// <summary>
        /// Supplies the random wait an enemy fighter spends before using an ability.
        /// </summary>
        [SerializeField] private AllSolbevioAbilityDelayRangeConfig m_allSolbevioAbilityDelayRangeConfig;

        /// <summary>
        /// The trigger VFX shows an ability's sprite through the renderer and plays the entry
        /// animation. PlyTriggerAbilityAnim drives both.
        /// </summary>
        [Header("VFX")]
        [SerializeField] private SpriteRenderer m_vfxAbilitieSPR;
        [SerializeField] private ObjectAnimationBehaviour m_vfxAbilitieTriggerAnim;

        /// <summary>
        /// Raised for a single frame when the fighter consumes a card in a task. While it is set,
        /// IsDoingTask reads false.
        /// </summary>
        private bool m_consumedCardInTask;

        /// <summary>
        /// Scratch reference used by AddEquipmentAbility for the instance it just created.
        /// </summary>
        private Ability l_ability;
        /// <summary>
        /// Set by InitializeFighter, so that OnEnable can re-add the Behavior and corruption
        /// listeners that OnDisable removes.
        /// </summary>
        private bool m_initialized;
        private PassiveAbilityConfig l_tempPassiveAbilityConfig;

        /// <summary>
        /// Subscribing here as well as in OnEnable lets a card assigned after enabling still
        /// receive stack updates.
        /// </summary>
        public void SetCard(Card p_card)
        {
            m_card = p_card;

            if (m_card == null) return;
            
            m_card.Stackable.OnStackUpdated += OnStackChanged;
        }
        
        private void OnEnable()
        {
            if (m_card != null)
                m_card.Stackable.OnStackUpdated += OnStackChanged;

            // All of these handlers are removed again in OnDisable, so the component only reacts
            // to the fighter while it is enabled.
            if (Fighter != null)
            {
                Fighter.OnTryUnlockAbility += UnlockAbility;
                Fighter.OnTryUnlearnAllAbilities += ForgetAllNonSootAbilities;
                Fighter.OnConsumeTaskAction += CheckIfTaskActionConsumedTriggerWasMet;
                Fighter.OnCompleteTask += OnCompleteTask;
                Fighter.OnStopTask += TryToUntriggerStackTrigger;
                Fighter.onStartCombat.AddListener(OnStartCombat);
                Fighter.OnInitializeFighter += InitializeFighter;
                Fighter.OnConsumeCardInTask += OnConsumeCardInTask;
                
                // OnDisable removes the listeners that InitializeFighter added, so a previously
                // initialized component has to re-add them when it is enabled again.
                if (m_initialized) InitializeFighter();
            }

            // The coroutine runs until OnDisable stops it. A new coroutine starts on every enable.
            m_updateCoroutine = StartCoroutine(UpdateCoroutine());
        }

        private void OnDisable()
        {
            if (m_card != null)
                m_card.Stackable.OnStackUpdated -= OnStackChanged;

            if (Fighter != null)
            {
                InitializeFighterRemoveListeners();
                Fighter.OnTryUnlockAbility -= UnlockAbility;
                Fighter.OnTryUnlearnAllAbilities -= ForgetAllNonSootAbilities;
                Fighter.OnConsumeTaskAction -= CheckIfTaskActionConsumedTriggerWasMet;
                Fighter.OnCompleteTask -= OnCompleteTask;
                Fighter.OnStopTask -= TryToUntriggerStackTrigger;
                Fighter.onStartCombat.RemoveListener(OnStartCombat);
                Fighter.OnInitializeFighter -= InitializeFighter;
                Fighter.OnConsumeCardInTask -= OnConsumeCardInTask;
            }
            
            if (m_updateCoroutine != null)
                StopCoroutine(m_updateCoroutine);
        }
        
        /// <summary>
        /// Runs once per frame: it first toggles near-card triggers, then calls Update on each
        /// equipped ability, including equipment abilities.
        /// </summary>
        private IEnumerator UpdateCoroutine()
        {
            while (true)
            {
                ManageNearCardTrigger();
             
                // The property rebuilds the list on each access, so an ability unequipped during
                // an Update call is left out from the next index onward.
                for (int i = 0; i < EquippedAbilitiesIncludeEquip.Count; i++)
                    EquippedAbilitiesIncludeEquip[i]?.Update();
                
                yield return null;
            }
        }

        /// <summary>
        /// Only an equipped card ability can be used. Calls for an unknown or unequipped config, an
        /// ability on cooldown, or a combat-only ability outside a fight return without effect.
        /// </summary>
        public void UseActiveAbility(ActiveAbilityConfig p_ability)
        {
            if (p_ability == null) return;

            Ability abilityInstance = GetAbility(p_ability, false);
            
            if (abilityInstance == null) return;

            if (abilityInstance.IsInCooldown) return;
            
            if (p_ability.isUsableInCombatOnly && !Fighter.IsFighting) return;
            
            abilityInstance.Use();
            
            m_card.Fighter.CombatGraphics.UseAbility(p_ability);
            
            // The cooldown length comes from the instance's CooldownTime. Save later reads the
            // remaining time back from the same manager.
            AbilityCooldownManager.Instance.AddAbilityCooldown(abilityInstance, Fighter, abilityInstance.CooldownTime);

            // Only player-owned fighters wait for a DoTask effect to finish and fire the passive
            // USE_ACTIVE_ABILITY triggers. The sound below plays for every fighter.
            if (m_card.Fighter.OwnedByPlayer)
            {
                if (abilityInstance.ability.HasEffect(typeof(DoTaskEffectConfig)))
                    StartCoroutine(ManageWaitDoTaskFinish(abilityInstance));
            
                CheckIfUseActiveAbilityTriggerWasMet(p_ability);
            }
            
            AudioManager.Instance.Play(SFX.AbilityUse);
        }

        /// <summary>
        /// Treats the task as finished on the frame a card is consumed, even if Fighter.IsDoingTask
        /// is still true.
        /// </summary>
        private bool IsDoingTask => Fighter.IsDoingTask && !m_consumedCardInTask;

        private void OnConsumeCardInTask()
        {
            m_consumedCardInTask = true;
            // The flag is cleared on the following frame, so it can end at most one waiting loop
            // per consumption.
            StartCoroutine(ResetConsumedCardInTask());
        }

        private IEnumerator ResetConsumedCardInTask()
        {
            yield return null;
            
            m_consumedCardInTask = false;
        }

        /// <summary>
        /// Waits one frame before testing, so IsDoingTask is first read on the frame after Use. The
        /// ability is then untriggered once the task ends or a card is consumed in it.
        /// </summary>
        private IEnumerator ManageWaitDoTaskFinish(Ability p_ability)
        {
            yield return null;
            while (IsDoingTask) yield return null;
            
            p_ability.Untrigger();
        }
        
        public void ForgetAllAbilities()
        {
            // Walks backwards because ForgetAbility removes the entry from abilities.
            for (int i = abilities.Count - 1; i >= 0; i--)
                ForgetAbility(abilities[i].ability);
        }
        
        /// <summary>
        /// Forgets everything except the soot ability, iterating backwards for the same reason as
        /// ForgetAllAbilities.
        /// </summary>
        public void ForgetAllNonSootAbilities()
        {
            for (int i = abilities.Count - 1; i >= 0; i--)
            {
                if (abilities[i].ability == m_sootAbility) continue;

                ForgetAbility(abilities[i].ability);
            }
        }

        /// <summary>
        /// Adds a new instance for the config, then decides whether to equip it or open the inspect
        /// view. Load calls this with pop-up, inspect, sound and equip all off, so it only rebuilds
        /// the list.
        /// </summary>
        public void UnlockAbility(AbilityConfig p_ability, bool p_showPopUp, CardDataConfig p_abilityBookCard, bool p_inspect = true, bool p_playSFX = true, bool p_equip = true)
        {
            // Duplicate unlocks add nothing. When a book card was passed, a new copy of it is
            // created at the fighter's card position instead.
            if (GetAbility(p_ability) != null)
            {
                if (p_abilityBookCard != null)
                    CardCreator.Instance.Create(p_abilityBookCard, Fighter.CardTPosition, 0f, 2f, true);
                    
                return;
            }
            
            if (p_ability is ActiveAbilityConfig activeAbilityConfig)
            {
                // Example: with an unlocked active cap of 3 and three active abilities already
                // known, a fourth is refused before anything is added or announced.
                if (UnlockedActiveAbilityMaxAmount > 0 && UnlockedActiveAbilities.Count >= UnlockedActiveAbilityMaxAmount)
                    return;

                abilities.Add(new Ability(activeAbilityConfig, m_card));
                // Each unlocked instance forwards its trigger VFX to this component. ForgetAbility
                // removes the handler again.
                abilities[^1].OnTriggerActiveVFX += PlyTriggerAbilityAnim;
            }
            else if (p_ability is PassiveAbilityConfig passiveAbilityConfig)
            {
                if (UnlockedPassiveAbilityMaxAmount > 0 && UnlockedPassiveAbilities.Count >= UnlockedPassiveAbilityMaxAmount)
                    return;
                
                abilities.Add(new Ability(passiveAbilityConfig, m_card));
                abilities[^1].OnTriggerActiveVFX += PlyTriggerAbilityAnim;
            }
            
            if (Fighter.OwnedByPlayer)
            {
                if (p_showPopUp) Fighter.Graphics.UnlockAbility(p_ability);
                
                // Inspection is needed when the equip slots for the new ability's kind are already
                // full. For example, with an active cap of 2 and two actives equipped, the player
                // chooses in the inspect view instead of auto-equipping.
                bool needToInspect = (p_ability is ActiveAbilityConfig && EquippedActiveAbilityMaxAmount > 0 && !(EquippedActiveAbilities.Count < EquippedActiveAbilityMaxAmount));
                needToInspect |= (p_ability is PassiveAbilityConfig && EquippedPassiveAbilityMaxAmount > 0 && !(EquippedPassiveAbilities.Count < EquippedPassiveAbilityMaxAmount));
                
                if (needToInspect && p_inspect)
                {
                    StartCoroutine(m_card.WaitToOpenInspectCard(true, p_ability, p_abilityBookCard));
                }
                else if (p_equip)
                {
                    EquipAbility(p_ability);
                }
            }

            // Wild and trainer fighters always try to equip right away. EquipAbility quietly
            // refuses when their slots are full.
            if ((Fighter.IsWild || Fighter.OwnedByTrainer) && p_equip)
            {
                EquipAbility(p_ability);
            }

            if (p_playSFX)
                AudioManager.Instance.Play(SFX.AbilityLearn);
            
            // The cast assumes the card's config is a BattleCardDataConfig. The Stackpedia is told
            // about the unlock for every owner type.
            UIManager.Instance.Stackpedia.UnlockAbility((BattleCardDataConfig) m_card.CardBehavior.Config, p_ability);

            Fighter.UnlockedAbility();
        }

        /// <summary>
        /// Unequips first, so that trigger subscriptions and registered recipes are removed before
        /// the instance is reset and dropped from the list.
        /// </summary>
        public void ForgetAbility(AbilityConfig p_abilityConfig)
        {
            if (GetAbility(p_abilityConfig) == null) return;
            
            // The second argument false limits the lookup to equipped instances.
            if (GetAbility(p_abilityConfig, false) != null)
                UnequipAbility(p_abilityConfig);

            GetAbility(p_abilityConfig).OnTriggerActiveVFX -= PlyTriggerAbilityAnim;
            GetAbility(p_abilityConfig).ResetInstance();
            abilities.Remove(GetAbility(p_abilityConfig));
        }
        
        public void EquipAbility(AbilityConfig p_ability)
        {
            // Resolves the config to its unlocked card instance. A config that was never unlocked
            // yields null and the call does nothing.
            EquipAbility(GetAbility(p_ability), false);
        }
        
        /// <summary>
        /// On a normal equip this assigns a slot, registers passive triggers and extra-drop
        /// recipes, then calls Equip. With p_fromLoad it only sets IsEquipped, leaving Equip to run
        /// at no point during a load.
        /// </summary>
        public void EquipAbility(Ability p_ability, bool p_fromLoad = false)
        {
            if (p_ability == null) return;

            if (p_ability.IsEquipped) return;
            
            if (p_ability.ability is ActiveAbilityConfig)
            {
                // Equipment abilities bypass the cap and get no slot.
                if (EquippedActiveAbilityMaxAmount > 0 && EquippedActiveAbilities.Count >= EquippedActiveAbilityMaxAmount && p_ability.equipmentAbility == null) return;
                
                if (p_ability.equipmentAbility == null)
                {
                    // Slot choice: ACTIVE_2 if ACTIVE_1 is taken, otherwise ACTIVE_1. For example,
                    // with only ACTIVE_2 taken the count is 1, so the ability gets ACTIVE_1. With
                    // two slots already in use and ACTIVE_1 free, it is refused.
                    if (ActiveSlotsInUse.Contains(AbilitySlot.ACTIVE_1))
                    {
                        p_ability.currentSlot = AbilitySlot.ACTIVE_2;
                    }
                    else
                    {
                        if (ActiveSlotsInUse.Count > 1) return;

                        p_ability.currentSlot = AbilitySlot.ACTIVE_1;
                    }
                }
            }
            else if (p_ability.ability is PassiveAbilityConfig p_passiveAbility)
            {
                // Same cap and slot rules as for active abilities, using the PASSIVE slots.
                if (EquippedPassiveAbilityMaxAmount > 0 && EquippedPassiveAbilities.Count >= EquippedPassiveAbilityMaxAmount && p_ability.equipmentAbility == null) return;
                
                if (p_ability.equipmentAbility == null)
                {
                    if (PassiveSlotsInUse.Contains(AbilitySlot.PASSIVE_1))
                    {
                        p_ability.currentSlot = AbilitySlot.PASSIVE_2;
                    }
                    else
                    {
                        if (PassiveSlotsInUse.Count > 1) return;

                        p_ability.currentSlot = AbilitySlot.PASSIVE_1;
                    }
                }

                // One entry per recipe, so OnStackChanged can trigger the ability when the stack
                // matches any of them.
                if (p_passiveAbility.HasTrigger(TriggerID.STACK_WITH_RECIPE))
                {
                    TriggerConfig l_trigger = p_passiveAbility.GetTrigger(TriggerID.STACK_WITH_RECIPE);

                    for (int i = 0; i < l_trigger.recipes.Count; i++)
                        m_abilitiesWithStackTrigger.Add(new EquippedPassiveAbilityWithStackTriggerRecipe
                        {
                            ability = p_passiveAbility, recipe = l_trigger.recipes[i]
                        });
                }

                // Near-card triggers are polled every frame by ManageNearCardTrigger rather than
                // subscribed to an event.
                if (p_passiveAbility.HasTrigger(TriggerID.NEAR_CARD))
                {
                    m_abilitiesWithNearCardTrigger.Add(new EquippedPassiveAbilityWithNearCardTrigger
                    {
                        ability = p_passiveAbility,
                        cards = p_passiveAbility.GetTrigger(TriggerID.NEAR_CARD).cards,
                        tags = p_passiveAbility.GetTrigger(TriggerID.NEAR_CARD).tags
                    });
                }
                
                // Event subscriptions must mirror UnsubscribePassiveAbilityToTrigger exactly, so
                // that every handler added here is removed on unequip.
                SubscribePassiveAbilityToTrigger(p_ability);
            }

            // Every ability kind, including equipment abilities, registers the recipes of its
            // ExtraDropChance effects.
            for (int i = 0; i < p_ability.ability.effects.Count; i++)
            {
                if (p_ability.ability.effects[i] is ExtraDropChanceEffectConfig extraDropChanceEffectConfig)
                {
                    List<RecipeConfig> l_recipes = extraDropChanceEffectConfig.recipes;
                    
                    for (int j = 0; j < l_recipes.Count; j++)
                        m_recipesWithExtraDropChance.Add(new RecipeWithExtraDropChanceFromEquippedAbilities
                        {
                            ability = p_ability.ability, recipe = l_recipes[j]
                        });
                }
            }
            
            if (!p_fromLoad)
            {
                p_ability.Equip();
            }
            else
            {
                // Load restores the flag directly and skips the Equip call itself.
                p_ability.IsEquipped = true;
            }

            // Equipment abilities are equipped without raising OnEquipAbility.
            if (p_ability.equipmentAbility == null)
            {
                OnEquipAbility?.Invoke(p_ability, p_ability.currentSlot, Fighter.OwnedByPlayer, p_fromLoad);
            }
        }

        public void UnequipAbility(AbilityConfig p_abilityConfig)
        {
            UnequipAbility(GetAbility(p_abilityConfig));
        }
        
        /// <summary>
        /// Reverses EquipAbility: drops trigger subscriptions, stack and near-card entries, and
        /// extra-drop recipes, then calls Unequip. Entries are matched by config, so every entry
        /// for that config is removed.
        /// </summary>
        public void UnequipAbility(Ability p_ability, bool p_isEquipment = false)
        {
            if (p_ability == null) return;

            if (!p_ability.IsEquipped) return;
            
            if (p_ability.ability is PassiveAbilityConfig p_passiveAbility)
            {
                UnsubscribePassiveAbilityToTrigger(p_ability);
                
                if (p_passiveAbility.HasTrigger(TriggerID.STACK_WITH_RECIPE))
                {
                    for (int i = m_abilitiesWithStackTrigger.Count - 1; i >= 0; i--)
                    {
                        if (m_abilitiesWithStackTrigger[i].ability == p_passiveAbility)
                            m_abilitiesWithStackTrigger.RemoveAt(i);
                    }
                }

                if (p_passiveAbility.HasTrigger(TriggerID.NEAR_CARD))
                {
                    for (int i = m_abilitiesWithNearCardTrigger.Count - 1; i >= 0; i--)
                    {
                        if (m_abilitiesWithNearCardTrigger[i].ability == p_passiveAbility)
                            m_abilitiesWithNearCardTrigger.RemoveAt(i);
                    }
                }
            }
            
            for (int i = 0; i < p_ability.ability.effects.Count; i++)
            {
                if (p_ability.ability.effects[i] is ExtraDropChanceEffectConfig)
                {
                    for (int j = m_recipesWithExtraDropChance.Count - 1; j >= 0; j--)
                    {
                        if (m_recipesWithExtraDropChance[j].ability == p_ability.ability)
                            m_recipesWithExtraDropChance.RemoveAt(j);
                    }
                }
            }
            
            p_ability.Unequip();

            if (p_ability.equipmentAbility == null)
            {
                // The event still sees the old slot, because the slot is reset to NONE only
                // afterwards. Equipment abilities raise no event and keep their NONE slot.
                OnUnequipAbility?.Invoke(p_ability, p_ability.currentSlot, Fighter.OwnedByPlayer);
                p_ability.currentSlot = AbilitySlot.NONE;
            }
        }
        
        /// <summary>
        /// Only passive abilities can come from equipment. Each call makes a new instance tied to
        /// the equipment, so the same equipment can contribute several abilities.
        /// </summary>
        public void AddEquipmentAbility(PassiveAbilityConfig p_ability, Equipment p_equipment)
        {
            if (p_ability == null || p_equipment == null) return;
            
            l_ability = new Ability(p_ability, m_card);
            l_ability.equipmentAbility = p_equipment;
            
            equipmentAbilities.Add(l_ability);
            
            EquipAbility(l_ability);
        }
        
        public void RemoveEquipmentAbility(Equipment p_equipment)
        {
            if (p_equipment == null) return;

            // Walks backwards because matching entries are removed. Every ability granted by that
            // equipment is unequipped, reset and dropped.
            for (int i = equipmentAbilities.Count - 1; i >= 0; i--)
            {
                if (equipmentAbilities[i].equipmentAbility == p_equipment)
                {
                    UnequipAbility(equipmentAbilities[i]);
                    equipmentAbilities[i].ResetInstance();
                    
                    equipmentAbilities.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Refuses when the fighter is not usable, and refuses for non-player fighters that are not
        /// fighting. Otherwise it requires an equipped card ability whose CanUseAbility passes.
        /// </summary>
        public bool CanDoEffect(AbilityConfig p_ability)
        {
            Ability curAbility = GetAbility(p_ability, false);

            if (!Fighter.Usable)
                return false;
            
            if (!Fighter.OwnedByPlayer && !Fighter.IsFighting)
                return false;
            
            return curAbility != null && curAbility.CanUseAbility();
        }
        
        /// <summary>
        /// The Behavior events expect method groups, which resolve to the config-taking overloads
        /// of EquipAbility and UnequipAbility.
        /// </summary>
        private void InitializeFighter()
        {
            Fighter.Behavior.OnTryEquipAbility += EquipAbility;
            Fighter.Behavior.OnTryUnequipAbility += UnequipAbility;
            Fighter.Behavior.OnTryForgetAbility += ForgetAbility;
            
            Fighter.OnCorrupted += AddSootAbility;
            Fighter.OnPurified += RemoveSootAbility;

            m_initialized = true;
        }

        private void InitializeFighterRemoveListeners()
        {
            Fighter.Behavior.OnTryEquipAbility -= EquipAbility;
            Fighter.Behavior.OnTryUnequipAbility -= UnequipAbility;
            Fighter.Behavior.OnTryForgetAbility -= ForgetAbility;
            
            Fighter.OnCorrupted -= AddSootAbility;
            Fighter.OnPurified -= RemoveSootAbility;
        }
        
        /// <summary>
        /// Only fighters not owned by the player get the automatic ability loop.
        /// </summary>
        private void OnStartCombat(Fighter p_fighter)
        {
            if (Fighter.OwnedByPlayer) return;
            
            StartCoroutine(ManageEnemyAbilityUse());
        }

        /// <summary>
        /// Each pass runs while the fighter fights: it collects usable abilities, waits a random
        /// delay, raises OnEnemyUseAbility for a random pick, then waits one second. All waits
        /// count game time only while TimeScale is positive, so a pause stretches them.
        /// </summary>
        private IEnumerator ManageEnemyAbilityUse()
        {
            while (Fighter.IsFighting)
            {
                if (GameTime.TimeScale <= 0f)
                {
                    yield return null;
                    continue;
                }

                // The candidates are chosen before the delay and are not checked again afterwards,
                // so the pick can refer to an ability whose state changed during the wait.
                List<Ability> l_availableAbilities = EquippedActiveAbilitiesIncludeEquip.FindAll(p_ability => !p_ability.IsInCooldown && p_ability.CanUseAbility());

                if (l_availableAbilities.Count > 0)
                {
                    float l_delayRange = m_allSolbevioAbilityDelayRangeConfig.GetDelayRange();
                    float l_elapsedDelay = 0f;

                    // Example: a delay of 1.5 with a DeltaTime of 0.02 takes 75 unpaused frames.
                    // Paused frames add nothing.
                    while (l_elapsedDelay < l_delayRange)
                    {
                        if (GameTime.TimeScale > 0f)
                        {
                            l_elapsedDelay += GameTime.DeltaTime;
                        }

                        yield return null;
                    }
                    
                    if (Fighter.Unconscious)
                        yield break;
                        
                    if (GameTime.TimeScale > 0f)
                    {
                        // The integer form of Range excludes its upper bound, so any index from 0
                        // to Count - 1 can be picked.
                        int l_randomIndex = Random.Range(0, l_availableAbilities.Count);
                        Ability l_randomAbility = l_availableAbilities[l_randomIndex];
                        // The component only announces the choice here. Any listener is
                        // responsible for actually using the ability.
                        OnEnemyUseAbility?.Invoke(l_randomAbility);
                    }
                }
                
                // A one-second game-time pause runs between passes, even when no ability was
                // available.
                float l_elapsedWait = 0f;
            
                while (l_elapsedWait < 1f)
                {
                    if (GameTime.TimeScale > 0f)
                    {
                        l_elapsedWait += GameTime.DeltaTime;
                    }

                    yield return null;
                }
            }
        }

        /// <summary>
        /// For each equipped ability that has an ExtraDropChance effect, an extra drop is attempted
        /// when the completed recipe is registered. The same call also releases stack triggers
        /// whose recipe can no longer run.
        /// </summary>
        private void OnCompleteTask(RecipeConfig p_recipeConfig)
        {
            for (int i = 0; i < EquippedAbilitiesIncludeEquip.Count; i++)
            {
                for (int j = 0; j < EquippedAbilitiesIncludeEquip[i].ability.effects.Count; j++)
                {
                    if (EquippedAbilitiesIncludeEquip[i].ability.effects[j] is ExtraDropChanceEffectConfig && 
                        CheckIfRecipeHasExtraDropChance(p_recipeConfig))
                    {
                        EquippedAbilitiesIncludeEquip[i].TryDoExtraDrop(p_recipeConfig);
                    }
                }
            }
            
            TryToUntriggerStackTrigger();
        }

        private bool CheckIfRecipeHasExtraDropChance(RecipeConfig p_recipeConfig)
        {
            for (int i = 0; i < m_recipesWithExtraDropChance.Count; i++)
            {
                if (m_recipesWithExtraDropChance[i].recipe == p_recipeConfig)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Untriggers each active stack entry whose recipe the stack can no longer execute. Entries
        /// that are already inactive are left alone.
        /// </summary>
        private void TryToUntriggerStackTrigger()
        {
            for (int i = 0; i < m_abilitiesWithStackTrigger.Count; i++)
            {
                RecipeConfig l_recipe = m_abilitiesWithStackTrigger[i].recipe;

                if (m_abilitiesWithStackTrigger[i].isActive && !m_card.Stackable.CanExecuteTask(l_recipe))
                {
                    // GetAbility searches only card abilities, so stack entries from equipment
                    // abilities are flagged inactive without an Untrigger call.
                    GetAbility(m_abilitiesWithStackTrigger[i].ability, false)?.Untrigger();
                    m_abilitiesWithStackTrigger[i].isActive = false;
                }
            }
        }
        
        /// <summary>
        /// Triggers the ability of the first entry whose recipe the current stack can run, then
        /// stops at that single match. Entries that no longer match are released afterwards and
        /// graphics listeners are refreshed.
        /// </summary>
        private void OnStackChanged()
        {
            for (int i = 0; i < m_abilitiesWithStackTrigger.Count; i++)
            {
                RecipeConfig recipe = m_abilitiesWithStackTrigger[i].recipe;

                if (m_card.Stackable.CanExecuteTask(recipe))
                {
                    GetAbility(m_abilitiesWithStackTrigger[i].ability, false)?.Trigger();
                    m_abilitiesWithStackTrigger[i].isActive = true;
                    break;
                }
            }
            
            TryToUntriggerStackTrigger();
            OnUpdateGraphics?.Invoke();
        }

        /// <summary>
        /// Does nothing if the soot ability is already known. Otherwise it frees a passive slot
        /// when needed, adds the soot ability without going through UnlockAbility, and equips it.
        /// </summary>
        private void AddSootAbility(Fighter p_fighter)
        {
            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i].ability == m_sootAbility) return;
            }
            
            // With the passive cap at 2 and two passives equipped, the first equipped passive in
            // list order is unequipped. With a cap of 0, any equipped passive counts as full.
            if (EquippedPassiveAbilities.Count > 0 && EquippedPassiveAbilities.Count >= EquippedPassiveAbilityMaxAmount)
                UnequipAbility(EquippedPassiveAbilities[0]);

            // Being added directly, the soot instance gets no trigger VFX handler and no
            // Stackpedia entry.
            abilities.Add(new Ability(m_sootAbility, m_card));
            EquipAbility(abilities[^1]);
        }
        
        /// <summary>
        /// Walks backwards so every soot instance can be unequipped, reset and removed in one pass.
        /// </summary>
        private void RemoveSootAbility(Fighter p_fighter)
        {
            for (int i = abilities.Count - 1; i >= 0; i--)
            {
                if (abilities[i].ability == m_sootAbility)
                {
                    UnequipAbility(abilities[i]);
                    abilities[i].ResetInstance();
                    abilities.RemoveAt(i);
                }
            }
        }
        
        /// <summary>
        /// The type test is exact, so configs of a type derived from the given one are not
        /// returned. The same rule applies to the three-argument overload.
        /// </summary>
        private List<Ability> GetAbilities(Type p_type)
        {
            List<Ability> l_abilities = new List<Ability>();

            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i].ability.GetType() != p_type) continue;
                
                l_abilities.Add(abilities[i]);
            }

            return l_abilities;
        }
        
        /// <summary>
        /// Builds a new list each call, with card abilities first and then all equipment abilities.
        /// </summary>
        private List<Ability> GetAbilities(bool p_includeUnequipped, bool p_includeEquipment)
        {
            List<Ability> l_abilities = new List<Ability>();

            for (int i = 0; i < abilities.Count; i++)
            {
                if (!p_includeUnequipped && !abilities[i].IsEquipped) continue;
                
                l_abilities.Add(abilities[i]);
            }
            
            if (p_includeEquipment)
            {
                for (int i = 0; i < equipmentAbilities.Count; i++)
                {
                    l_abilities.Add(equipmentAbilities[i]);
                }
            }

            return l_abilities;
        }

        /// <summary>
        /// Shared result buffer: AllAbilitiesConfigs returns this same list, which is cleared on
        /// every read.
        /// </summary>
        private List<AbilityConfig> l_abilityConfigList = new List<AbilityConfig>();
        private List<AbilityConfig> GetAllAbilitiesConfigs()
        {
            l_abilityConfigList.Clear();

            for (int i = 0; i < abilities.Count; i++)
            {
                l_abilityConfigList.Add(abilities[i].ability);
            }

            return l_abilityConfigList;
        }
        
        /// <summary>
        /// Shared buffer behind the typed ability properties. Its contents are replaced on every
        /// call.
        /// </summary>
        private List<Ability> l_tempAbilityList = new List<Ability>();
        private List<Ability> GetAbilities(Type p_type, bool p_includeUnequipped, bool p_includeEquipment)
        {
            l_tempAbilityList.Clear();
            
            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i].ability.GetType() != p_type) continue;
                if (!p_includeUnequipped && !abilities[i].IsEquipped) continue;

                l_tempAbilityList.Add(abilities[i]);
            }
            
            if (p_includeEquipment)
            {
                for (int i = 0; i < equipmentAbilities.Count; i++)
                {
                    if (equipmentAbilities[i].ability.GetType() != p_type) continue;
                    if (!p_includeUnequipped && !equipmentAbilities[i].IsEquipped) continue;
                    
                    l_tempAbilityList.Add(equipmentAbilities[i]);
                }
            }

            return l_tempAbilityList;
        }

        /// <summary>
        /// Returns the first card ability with this config. Equipment abilities are never searched.
        /// With p_includeUnequipped false, an unequipped match is skipped and null is returned.
        /// </summary>
        private Ability GetAbility(AbilityConfig p_ability, bool p_includeUnequipped = true)
        {
            for (int i = 0; i < abilities.Count; i++)
            {
                if (abilities[i].ability != p_ability) continue;
                
                if (p_includeUnequipped || abilities[i].IsEquipped)
                    return abilities[i];
            }

            return null;
        }

        public void PlyTriggerAbilityAnim(Sprite p_sprite)
        {
            m_vfxAbilitieSPR.sprite = p_sprite;
            m_vfxAbilitieTriggerAnim.PlayEnteryAnimations();
        }

        /// <summary>
        /// Maps each trigger of the passive to a TriggerBehaviour event. The DURING_* triggers pair
        /// Trigger on start with Untrigger on end. NEAR_CARD is polled instead, and
        /// USE_ACTIVE_ABILITY is checked from UseActiveAbility.
        /// </summary>
        private void SubscribePassiveAbilityToTrigger(Ability p_ability)
        {
            for (int i = 0; i < ((PassiveAbilityConfig) p_ability.ability).triggers.Count; i++)
            {
                switch (((PassiveAbilityConfig) p_ability.ability).triggers[i].id)
                {
                    case TriggerID.HIT:
                        m_triggerBehaviour.OnHitOpponentTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.GET_HIT:
                        m_triggerBehaviour.OnGetHitTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.GET_HIT_BY_SOLBEVIO:
                        m_triggerBehaviour.OnGetHitBySolbevioTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.CONSUME_ITEM:
                        m_triggerBehaviour.OnConsumeItemTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.STACK_WITH_RECIPE:
                        m_triggerBehaviour.OnStackWithRecipeTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.HEAL:
                        m_triggerBehaviour.OnHealTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.DEFEAT_ENEMY:
                        m_triggerBehaviour.OnDefeatEnemyTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.APPLY_STATUS_EFFECT:
                        m_triggerBehaviour.OnApplyStatusEffectTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.LEVEL_UP:
                        m_triggerBehaviour.OnLevelUpTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.CRITICAL_HIT:
                        m_triggerBehaviour.OnCritTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.WHEN_DEFEATED:
                        m_triggerBehaviour.OnDefeatedTrigger += p_ability.Trigger;
                        break;
                    case TriggerID.DURING_DAY:
                        m_triggerBehaviour.StartDayTrigger += p_ability.Trigger;
                        m_triggerBehaviour.EndDayTrigger += p_ability.Untrigger;
                        break;
                    case TriggerID.DURING_NIGHT:
                        m_triggerBehaviour.StartNightTrigger += p_ability.Trigger;
                        m_triggerBehaviour.EndNightTrigger += p_ability.Untrigger;
                        break;
                    case TriggerID.NEAR_CARD:
                        break;
                    case TriggerID.DURING_BATTLE:
                        m_triggerBehaviour.StartBattleTrigger += p_ability.Trigger;
                        m_triggerBehaviour.EndBattleTrigger += p_ability.Untrigger;
                        break;
                }
            }
        }

        /// <summary>
        /// Must stay in step with the subscribe switch, because removal only detaches handlers that
        /// were added with the same instance and method.
        /// </summary>
        private void UnsubscribePassiveAbilityToTrigger(Ability p_ability)
        {
            for (int i = 0; i < ((PassiveAbilityConfig) p_ability.ability).triggers.Count; i++)
            {
                switch (((PassiveAbilityConfig) p_ability.ability).triggers[i].id)
                {
                    case TriggerID.HIT:
                        m_triggerBehaviour.OnHitOpponentTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.GET_HIT:
                        m_triggerBehaviour.OnGetHitTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.GET_HIT_BY_SOLBEVIO:
                        m_triggerBehaviour.OnGetHitBySolbevioTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.CONSUME_ITEM:
                        m_triggerBehaviour.OnConsumeItemTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.STACK_WITH_RECIPE:
                        m_triggerBehaviour.OnStackWithRecipeTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.HEAL:
                        m_triggerBehaviour.OnHealTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.DEFEAT_ENEMY:
                        m_triggerBehaviour.OnDefeatEnemyTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.APPLY_STATUS_EFFECT:
                        m_triggerBehaviour.OnApplyStatusEffectTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.LEVEL_UP:
                        m_triggerBehaviour.OnLevelUpTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.CRITICAL_HIT:
                        m_triggerBehaviour.OnCritTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.WHEN_DEFEATED:
                        m_triggerBehaviour.OnDefeatedTrigger -= p_ability.Trigger;
                        break;
                    case TriggerID.DURING_DAY:
                        m_triggerBehaviour.StartDayTrigger -= p_ability.Trigger;
                        m_triggerBehaviour.EndDayTrigger -= p_ability.Untrigger;
                        break;
                    case TriggerID.DURING_NIGHT:
                        m_triggerBehaviour.StartNightTrigger -= p_ability.Trigger;
                        m_triggerBehaviour.EndNightTrigger -= p_ability.Untrigger;
                        break;
                    case TriggerID.NEAR_CARD:
                        break;
                    case TriggerID.DURING_BATTLE:
                        m_triggerBehaviour.StartBattleTrigger -= p_ability.Trigger;
                        m_triggerBehaviour.EndBattleTrigger -= p_ability.Untrigger;
                        break;
                }
            }
        }
        
        /// <summary>
        /// Triggers each equipped passive, equipment ones included, whose USE_ACTIVE_ABILITY
        /// trigger accepts any active ability or lists the one used. The cast to
        /// ActiveAbilityConfig is evaluated only when anyActiveAbility is false.
        /// </summary>
        private void CheckIfUseActiveAbilityTriggerWasMet(AbilityConfig p_activeAbilityUsed)
        {
            for (int i = 0; i < EquippedPassiveAbilitiesIncludeEquip.Count; i++)
            {
                l_tempPassiveAbilityConfig = (PassiveAbilityConfig)EquippedPassiveAbilitiesIncludeEquip[i].ability;

                TriggerConfig l_tConfig = l_tempPassiveAbilityConfig.GetTrigger(TriggerID.USE_ACTIVE_ABILITY);

                if (l_tConfig != null && (l_tConfig.anyActiveAbility || l_tConfig.activeAbilities.Contains((ActiveAbilityConfig)p_activeAbilityUsed)))
                {
                    EquippedPassiveAbilitiesIncludeEquip[i].Trigger();
                }
            }
        }
        
        /// <summary>
        /// Triggers equipped passives whose CONSUME_ITEM trigger lists the consumed task action.
        /// These same passives are also subscribed to the TriggerBehaviour consume event.
        /// </summary>
        private void CheckIfTaskActionConsumedTriggerWasMet(TaskActionConfig p_taskActionConfig)
        {
            for (int i = 0; i < EquippedPassiveAbilitiesIncludeEquip.Count; i++)
            {
                l_tempPassiveAbilityConfig = (PassiveAbilityConfig)EquippedPassiveAbilitiesIncludeEquip[i].ability;

                TriggerConfig l_tConfig = l_tempPassiveAbilityConfig.GetTrigger(TriggerID.CONSUME_ITEM);

                if (l_tConfig != null && l_tConfig.taskActionConfigs.Contains(p_taskActionConfig))
                {
                    EquippedPassiveAbilitiesIncludeEquip[i].Trigger();
                }
            }
        }
        
        private List<Card> l_cardsInRange = new List<Card>();
        private Ability l_tempAbility2;
        /// <summary>
        /// Fires Trigger when matching cards enter range and Untrigger when none remain. The
        /// IsCurrentlyTriggered check means each state change fires only once.
        /// </summary>
        private void ManageNearCardTrigger()
        {
            for (int i = 0; i < m_abilitiesWithNearCardTrigger.Count; i++)
            {
                TriggerConfig l_trigger = m_abilitiesWithNearCardTrigger[i].ability.GetTrigger(TriggerID.NEAR_CARD);
                
                l_cardsInRange.Clear();
                // The result replaces the buffer field with the list returned by the board
                // manager.
                l_cardsInRange = CardsInBoardManager.Instance.GetCardsInBoardWithinRange(transform.position, 
                    l_trigger.range, l_trigger.tags, l_trigger.cards, true, m_card);

                if (l_cardsInRange.Count > 0)
                {
                    // The card ability is preferred, with an equipped equipment instance of the
                    // same config as the fallback.
                    l_tempAbility2 = GetAbility(m_abilitiesWithNearCardTrigger[i].ability, false) ?? equipmentAbilities.Find(p_ability => p_ability.ability == m_abilitiesWithNearCardTrigger[i].ability && p_ability.IsEquipped);
                    if (!l_tempAbility2.IsCurrentlyTriggered)
                        l_tempAbility2.Trigger();
                }
                else
                {
                    l_tempAbility2 = GetAbility(m_abilitiesWithNearCardTrigger[i].ability, false) ?? equipmentAbilities.Find(p_ability => p_ability.ability == m_abilitiesWithNearCardTrigger[i].ability && p_ability.IsEquipped);
                    if (l_tempAbility2.IsCurrentlyTriggered)
                        l_tempAbility2.Untrigger();
                }
            }
        }
        
        /// <summary>
        /// Inspector buttons, shown in play mode when m_debug is enabled, exercise the public API
        /// with the configs below.
        /// </summary>
        [Button(null, EButtonEnableMode.Playmode), ShowIf("m_debug")]
        private void DebugUnlockAbility()
        {
            UnlockAbility(m_debugAbility, true, null);
        }

        [Button(null, EButtonEnableMode.Playmode), ShowIf("m_debug")]
        private void DebugEquipAbility()
        {
            EquipAbility(m_debugAbility);
        }

        [Button(null, EButtonEnableMode.Playmode), ShowIf("m_debug")]
        private void DebugUnequipAbility()
        {
            UnequipAbility(m_debugAbility);
        }

        [Button(null, EButtonEnableMode.Playmode), ShowIf("m_debug")]
        private void DebugForgetAbility()
        {
            ForgetAbility(m_debugAbility);
        }
        
        [SerializeField, Header("Debug")] private bool m_debug;
        [SerializeField, ShowIf("m_debug")] private AbilityConfig m_debugAbility;
        [SerializeField, ShowIf("m_debug")] private ActiveAbilityConfig m_debugActiveAbility;
        
        [Button(null, EButtonEnableMode.Playmode), ShowIf("m_debug")]
        private void DebugUseActiveAbility()
        {
            UseActiveAbility(m_debugActiveAbility);
        }

        /// <summary>
        /// Keys are built from the given prefix. For example, "CARD_3" gives
        /// "CARD_3_ABILITIES_COUNT" and "CARD_3_ABILITY_0_CONFIG". Only the abilities list is
        /// written, so equipment abilities are not saved.
        /// </summary>
        public void Save(string p_text)
        {
            SaveHandlerManager.Instance.Save(p_text + "_ABILITIES_COUNT", abilities.Count);

            for (int i = 0; i < abilities.Count; i++)
            {
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_CONFIG", new SaveReference(abilities[i].ability));
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_SLOT", abilities[i].currentSlot);
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_COOLDOWN_TIME", abilities[i].CooldownTime);
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_IS_IN_COOLDOWN", abilities[i].IsInCooldown);
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_IS_EQUIPPED", abilities[i].IsEquipped);
                // The remaining time comes from the cooldown manager, and Load uses it to restart
                // the cooldown.
                SaveHandlerManager.Instance.Save(p_text + "_ABILITY_" + i + "_REMAINING_COOLDOWN", AbilityCooldownManager.Instance.GetCooldownTime(abilities[i]));
            }
        }

        private int l_abilitiesCount;
        private int l_cooldownTime;
        private float l_remainingCooldown;
        private bool l_isInCooldown;
        private bool l_isEquipped;
        private SaveReference l_abilityRef;
        private AbilitySlot l_savedSlot;
        /// <summary>
        /// Clears the current abilities, then for each saved index unlocks the config without side
        /// effects, restores cooldown state and equips when it was saved as equipped. Each ability
        /// is read back as the last list entry right after its unlock.
        /// </summary>
        public void Load(string p_text)
        {
            ForgetAllAbilities();
            SaveHandlerManager.Instance.Load<int>(p_text + "_ABILITIES_COUNT", ref l_abilitiesCount);

            for (int i = 0; i < l_abilitiesCount; i++)
            {
                SaveHandlerManager.Instance.Load<SaveReference>(p_text + "_ABILITY_" + i + "_CONFIG", ref l_abilityRef);
                UnlockAbility((AbilityConfig) l_abilityRef.Reference, false, null, false, false, false);

                SaveHandlerManager.Instance.Load<AbilitySlot>(p_text + "_ABILITY_" + i + "_SLOT", ref l_savedSlot);
                SaveHandlerManager.Instance.Load<bool>(p_text + "_ABILITY_" + i + "_IS_IN_COOLDOWN", ref l_isInCooldown);
                SaveHandlerManager.Instance.Load<bool>(p_text + "_ABILITY_" + i + "_IS_EQUIPPED", ref l_isEquipped);
                SaveHandlerManager.Instance.Load<float>(p_text + "_ABILITY_" + i + "_REMAINING_COOLDOWN", ref l_remainingCooldown);

                abilities[^1].IsInCooldown = l_isInCooldown;

                // A running cooldown is re-registered with its remaining time. DoTask waits and
                // USE_ACTIVE_ABILITY triggers are replayed as if the ability had just been used.
                if (l_remainingCooldown > 0f)
                {
                    AbilityCooldownManager.Instance.AddAbilityCooldown(abilities[^1], Fighter, l_remainingCooldown);

                    if (abilities[^1].ability.HasEffect(typeof(DoTaskEffectConfig)))
                        StartCoroutine(ManageWaitDoTaskFinish(abilities[^1]));
                
                    CheckIfUseActiveAbilityTriggerWasMet(abilities[^1].ability);
                }

                if (l_isEquipped)
                {
                    // EquipAbility still picks the slot again from those already taken, so the
                    // order in which abilities are restored decides the final slot.
                    abilities[^1].currentSlot = l_savedSlot;
                    EquipAbility(abilities[^1], true);
                }
            }

            // Listeners are told once, after every saved ability has been restored.
            onLoad?.Invoke();
        }
    }
}
