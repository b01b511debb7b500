/*
 * Holds the battle-side state of a card on top of CardBehavior. It draws the abilities a card
 * unlocks per level, passes equip, unequip and forget requests to the assigned delegates, and
 * works out attribute values for a level. The constructor and Init both set
 * m_battleCardDataConfig, which the ability-draw and attribute methods read.
 * GetRandomAbilitiesLearnedByLevel gathers abilities through AddAbilityLevelsToList, then
 * GetRandomAbilities filters and samples them, all through static scratch lists that every
 * instance shares. The attribute methods add a cyclic pattern of per-level increments on top of a
 * base value.
 */
#define M2_PREBUILT

using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using Solbevio.Cards;
using Solbevio.Adaptors;

namespace Solbevio.SO
{
    /// <summary>
    /// Object that changes depending on the level
    /// </summary>
    public class BattleCardBehavior : CardBehavior
    {
        /// <summary>
        /// Battle-typed reference to the same config the base keeps in m_config, giving access to
        /// abilities, base configs and the attribute pattern.
        /// </summary>
        private BattleCardDataConfig m_battleCardDataConfig;
        /// <summary>
        /// One entry per level already drawn by GetRandomAbilityByLevel; a level found here yields
        /// no further ability for this card.
        /// </summary>
        private List<AbilityInLevel> m_abilitiesUnlockedInLevel = new List<AbilityInLevel>();

        /// <summary>
        /// Per-instance scratch pool, cleared and rebuilt on every GetRandomAbilityByLevel call.
        /// </summary>
        private List<AbilityConfig> l_possibleAbilitiesOfCurrentLevel = new List<AbilityConfig>();
        /// <summary>
        /// Static scratch lists shared by every instance: GetRandomAbilitiesLearnedByLevel fills
        /// l_tempAbilities, and GetRandomAbilities empties it while filling l_possibleAbilities and
        /// l_abilitiesToRemove, so these calls must not overlap.
        /// </summary>
        private static List<AbilityConfig> l_tempAbilities = new List<AbilityConfig>();
        private static List<AbilityConfig> l_possibleAbilities = new List<AbilityConfig>();
        private static List<AbilityConfig> l_abilitiesToRemove = new List<AbilityConfig>();

        public BattleCardDataConfig BattleCardDataConfig => m_battleCardDataConfig;

        /// <summary>
        /// The Try methods below only invoke these delegates; when none is assigned the call does
        /// nothing.
        /// </summary>
        public Action<AbilityConfig> OnTryUnequipAbility;
        public Action<AbilityConfig> OnTryEquipAbility;
        public Action<AbilityConfig> OnTryForgetAbility;

        private static AbilityConfig l_tempAbility;

        /// <summary>
        /// Scratch fields overwritten by each InLevel call; they carry no state from one call to
        /// the next.
        /// </summary>
        private Attributes[] l_attributesPerLevel;
        private float l_boost;

        private int l_loop;

        /// <summary>
        /// Built as a new list on every read, so it always reflects m_abilitiesUnlockedInLevel at
        /// the moment of the check.
        /// </summary>
        private List<int> LevelsWithAbilitiesUnlocked => m_abilitiesUnlockedInLevel.Select(p_abilityInLevel => p_abilityInLevel.level).ToList();

        public AbilityConfig GetRandomAbilityByLevel(int p_level)
        {
            l_possibleAbilitiesOfCurrentLevel.Clear();

            for (int i = 0; i < m_battleCardDataConfig.AbilitiesInLevels.Count; i++)
            {
                // Several entries for the same level merge into one pool; once that level is in
                // the unlocked list no entry qualifies, so a second call for the same level
                // returns null.
                if (m_battleCardDataConfig.AbilitiesInLevels[i].level == p_level && !LevelsWithAbilitiesUnlocked.Contains(p_level))
                    l_possibleAbilitiesOfCurrentLevel.AddRange(m_battleCardDataConfig.AbilitiesInLevels[i].abilities);
            }

            if (l_possibleAbilitiesOfCurrentLevel.Count == 0)
            {
                return null;
            }

            // Random.Range with int bounds excludes the upper bound, so any index from 0 to Count
            // - 1 can be picked.
            var l_ability = l_possibleAbilitiesOfCurrentLevel[UnityEngine.Random.Range(0, l_possibleAbilitiesOfCurrentLevel.Count)];

            // Recording the level here is what blocks any later draw at the same level.
            m_abilitiesUnlockedInLevel.Add(new AbilityInLevel()
            {
                ability = l_ability,
                level = p_level
            });

            return l_ability;
        }

        public void TryEquipAbility(AbilityConfig p_ability)
        {
            OnTryEquipAbility?.Invoke(p_ability);
        }

        public void TryUnequipAbility(AbilityConfig p_ability)
        {
            OnTryUnequipAbility?.Invoke(p_ability);
        }

        public void TryForgetAbility(AbilityConfig p_ability)
        {
            OnTryForgetAbility?.Invoke(p_ability);
        }

        public BattleCardBehavior(BattleCardDataConfig p_config, int p_id, CardRarity p_rarity) : base(p_config, p_id, p_rarity)
        {
            // The base constructor has already run CardBehavior.Init with this config; this only
            // keeps the battle-typed reference.
            m_battleCardDataConfig = p_config;
        }

        /// <inheritdoc/>
        public void Init(BattleCardDataConfig p_config, int p_id, CardRarity p_rarity)
        {
            // The base Init resets description, name, rarity, tag and both stack lists from the
            // config, so it undoes any MakeWild or ChangeStackPossibilities changes.
            base.Init(p_config, p_id, p_rarity);

            m_battleCardDataConfig = p_config;
        }
        /// <summary>
        /// Init later restores the tag, description and stack lists from the config, while
        /// ChangeStackPossibilities refills only the stack lists.
        /// </summary>
        public void MakeWild(string p_wildDescription)
        {
            // A wild card gets empty stack lists, so it stacks under no card or tag.
            m_tag = CardTag.WildSolbevio;
            m_canStackUnder.Clear();
            m_canStackUnderTags.Clear();
            m_description = p_wildDescription;
        }

        /// <summary>
        /// Collects abilities of type T unlocked at or below p_level from this config and at most
        /// two base configs below it, then returns up to p_count of them chosen at random. The
        /// result is the static l_possibleAbilities, which the next call clears, so a caller that
        /// keeps it must copy it first.
        /// </summary>
        public static List<AbilityConfig> GetRandomAbilitiesLearnedByLevel<T>(BattleCardDataConfig p_battleCardDataConfig, int p_level, int p_count)
        {
            l_tempAbilities.Clear();

            AddAbilityLevelsToList<T>(p_battleCardDataConfig, l_tempAbilities, p_level);

            // The base chain stops at the first missing base, so a config with no base contributes
            // only its own abilities.
            if (p_battleCardDataConfig.BaseBattleCardData == null)
            {
                return GetRandomAbilities(l_tempAbilities, p_count);
            }

            AddAbilityLevelsToList<T>(p_battleCardDataConfig.BaseBattleCardData, l_tempAbilities, p_level);

            if (p_battleCardDataConfig.BaseBattleCardData.BaseBattleCardData == null)
            {
                return GetRandomAbilities(l_tempAbilities, p_count);
            }

            AddAbilityLevelsToList<T>(p_battleCardDataConfig.BaseBattleCardData.BaseBattleCardData, l_tempAbilities, p_level);

            return GetRandomAbilities(l_tempAbilities, p_count);
        }

        private static void AddAbilityLevelsToList<T>(BattleCardDataConfig p_battleCardDataConfig, List<AbilityConfig> p_abilities, int p_level)
        {
            for (int i = 0; i < p_battleCardDataConfig.AbilitiesInLevels.Count; i++)
            {
                // Entries at or below p_level qualify; with entries at levels 1, 3 and 5 and
                // p_level 3, the abilities of levels 1 and 3 are added.
                if (p_level >= p_battleCardDataConfig.AbilitiesInLevels[i].level)
                {
                    for (int j = 0; j < p_battleCardDataConfig.AbilitiesInLevels[i].abilities.Count; j++)
                    {
                        // The is test keeps only abilities of type T or a subtype, and it is false
                        // for a null entry.
                        if (p_battleCardDataConfig.AbilitiesInLevels[i].abilities[j] is T)
                            p_abilities.Add(p_battleCardDataConfig.AbilitiesInLevels[i].abilities[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Drops each ability that another ability in the list upgrades, then samples without
        /// replacement; the list passed in is changed by both steps.
        /// </summary>
        private static List<AbilityConfig> GetRandomAbilities(List<AbilityConfig> l_abilities, int p_count)
        {
            l_possibleAbilities.Clear();

            l_abilitiesToRemove.Clear();

            l_tempAbility = null;

            for (int i = 0; i < l_abilities.Count; i++)
            {
                // An ability with no base upgrades nothing, so it marks nothing for removal.
                if (l_abilities[i].BaseAbility == null) continue;

                for (int j = 0; j < l_abilities.Count; j++)
                {
                    // The Contains check keeps an ability from being marked twice.
                    if (!l_abilitiesToRemove.Contains(l_abilities[j]))
                    {
                        // A list of Fire, Fire2 with base Fire, and Fire3 with base Fire2 marks
                        // Fire (from Fire2) and Fire2 (from Fire3), leaving only Fire3.
                        if (l_abilities[i].BaseAbility == l_abilities[j])
                        {
                            l_abilitiesToRemove.Add(l_abilities[j]);

                        }
                        else if (l_abilities[i].BaseAbility.BaseAbility == l_abilities[j])
                        {
                            l_abilitiesToRemove.Add(l_abilities[j]);
                        }
                    }
                }
            }

            for (int i = 0; i < l_abilitiesToRemove.Count; i++)
            {
                // RemoveAll takes out every match, so no duplicate of a removed base ability is
                // left.
                l_abilities.RemoveAll(p_ability => p_ability == l_abilitiesToRemove[i]);
            }

            // Each draw removes every copy of the chosen ability, so the result holds distinct
            // abilities; it is shorter than p_count when the list runs out and empty when p_count
            // is zero or less.
            for (int w = 0; w < p_count; w++)
            {
                if (l_abilities.Count == 0) break;

                l_tempAbility = l_abilities[UnityEngine.Random.Range(0, l_abilities.Count)];

                l_possibleAbilities.Add(l_tempAbility);
                l_abilities.RemoveAll(p_ability => p_ability == l_tempAbility);
            }

            return l_possibleAbilities;
        }

        /// <summary>
        /// Builds an Attributes value from a base taken from the evolution's ranges, left at zero
        /// when p_jumpBase is set, and then, unless p_justBaseAttributes is set, adds the pattern
        /// increments for each level from p_levelRange.x up to but not including p_levelRange.y.
        /// </summary>
        public static Attributes GetAtributesPerLevel(Vector2Int p_levelRange, BattleCardDataConfig p_currentEvolution, CardRarity p_rarity, bool p_justBaseAttributes = false, bool p_jumpBase = false)
        {
            Attributes l_attributes = new Attributes();
            // Starting from zero means that with p_jumpBase the result holds only the level
            // increments.
            l_attributes.SetValues(0);
            if (!p_jumpBase)
            {
                // SHINY and GOLDEN cards always get the top of each base range, and the other
                // rarities roll a value in it.
                if (p_rarity == CardRarity.SHINY || p_rarity == CardRarity.GOLDEN)
                {
                    l_attributes = new Attributes()
                    {
                        health = p_currentEvolution.BaseAttributesRange.health.y,
                        attack = p_currentEvolution.BaseAttributesRange.attack.y,
                        combatSpeed = p_currentEvolution.BaseAttributesRange.combatSpeed.y,
                        taskSpeed = p_currentEvolution.BaseAttributesRange.taskSpeed.y,
                        criticalChance = p_currentEvolution.BaseAttributesRange.criticalChance.y,
                        defense = p_currentEvolution.BaseAttributesRange.defense.y
                    };
                }
                else
                {
                    l_attributes = new Attributes()
                    {
                        health = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.health.x, p_currentEvolution.BaseAttributesRange.health.y),
                        attack = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.attack.x, p_currentEvolution.BaseAttributesRange.attack.y),
                        combatSpeed = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.combatSpeed.x, p_currentEvolution.BaseAttributesRange.combatSpeed.y),
                        taskSpeed = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.taskSpeed.x, p_currentEvolution.BaseAttributesRange.taskSpeed.y),
                        criticalChance = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.criticalChance.x, p_currentEvolution.BaseAttributesRange.criticalChance.y),
                        defense = UnityEngine.Random.Range(p_currentEvolution.BaseAttributesRange.defense.x, p_currentEvolution.BaseAttributesRange.defense.y),
                    };
                }
            }

            if (p_justBaseAttributes) return l_attributes;

            Attributes[] l_attributesPerLevel = p_currentEvolution.AttributesPattern.attributesPerLevel;

            // The pattern must hold at least one entry whenever the range is non-empty, since each
            // index is taken modulo its length.
            int l_loop = l_attributesPerLevel.Length;

            // Levels cycle through the pattern; with 3 entries and range (2, 5), entries 2, 0 and
            // 1 are added, and a range with x >= y adds nothing.
            for (int i = p_levelRange.x; i < p_levelRange.y; i++)
            {
                l_attributes.health += l_attributesPerLevel[i % l_loop].health;
                l_attributes.attack += l_attributesPerLevel[i % l_loop].attack;
                l_attributes.combatSpeed += l_attributesPerLevel[i % l_loop].combatSpeed;
                l_attributes.taskSpeed += l_attributesPerLevel[i % l_loop].taskSpeed;
                l_attributes.criticalChance += l_attributesPerLevel[i % l_loop].criticalChance;
                l_attributes.defense += l_attributesPerLevel[i % l_loop].defense;
            }

            return l_attributes;
        }

        /// <summary>
        /// Applies the config for the health attribute. 
        /// <br>It checks what the level reestablishment of the card is,
        /// so it does not matter if it is because of an evolution or getting a capsule that didn't fully got reestablished.</br>
        /// 
        /// <br>This function assures the level is correct on all cases. Also the config is.</br>
        /// </summary>
        public float HealthInLevel( float p_baseHealth, int p_level, int p_levelThatEvolved = int.MinValue)
        {
            // A missing pattern is treated as an empty one, which returns the base value
            // unchanged.
            l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : Array.Empty<Attributes>();

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseHealth;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            // An evolved config counts levels from the level it evolved at. The default
            // int.MinValue here is read as the 0 used by the other attributes.
            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_levelThatEvolved == int.MinValue) p_levelThatEvolved = 0;

                // At the exact level of evolution no increment applies yet.
                if (p_level == p_levelThatEvolved) 
                { 
                    return p_baseHealth; 
                }

                // With health increments [2, 3], evolution at level 5 and p_level 8, p_level
                // becomes 3 and the boost is 2 + 3 + 2 = 7; a level below the evolution level
                // turns negative, the loop is skipped and the base is returned.
                p_level -= p_levelThatEvolved; 
            }

            // Increments start at pattern index 0, matching GetAtributesPerLevel with a range
            // starting at 0; a non-evolution card at level 0 gets just the base.
            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].health;
            }


            return p_baseHealth + l_boost;
        }

        /// <summary>
        /// Same steps as HealthInLevel for attack, except that the default evolution level is 0
        /// directly; for a config that is not an evolution, p_levelThatEvolved is ignored.
        /// </summary>
        public float AttackInLevel(float p_baseAttack, int p_level, int p_levelThatEvolved = 0)
        {
            l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : new Attributes[0];

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseAttack;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_level == p_levelThatEvolved)
                {
                    return p_baseAttack;
                }

                p_level -= p_levelThatEvolved;
            }

            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].attack;
            }

            return p_baseAttack + l_boost;
        }

        /// <summary>
        /// Same steps as AttackInLevel, summing the combatSpeed field of each pattern entry.
        /// </summary>
        public float CombatSpeedInLevel(float p_baseCombatSpeed, int p_level, int p_levelThatEvolved = 0)
        {
            l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : new Attributes[0];

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseCombatSpeed;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_level == p_levelThatEvolved)
                {
                    return p_baseCombatSpeed;
                }

                p_level -= p_levelThatEvolved;
            }

            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].combatSpeed;
            }

            return p_baseCombatSpeed + l_boost;
        }

        /// <summary>
        /// Same steps as AttackInLevel, summing the taskSpeed field of each pattern entry.
        /// </summary>
        public float TaskSpeedInLevel( float p_baseTaskSpeed, int p_level, int p_levelThatEvolved = 0)
        {
            l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : new Attributes[0];

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseTaskSpeed;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_level == p_levelThatEvolved)
                {
                    return p_baseTaskSpeed;
                }

                p_level -= p_levelThatEvolved;
            }
            
            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].taskSpeed;
            }

            return p_baseTaskSpeed + l_boost;
        }

        /// <summary>
        /// Same steps as AttackInLevel, summing the defense field of each pattern entry.
        /// </summary>
        public float DefenseInLevel( float p_baseDefense, int p_level, int p_levelThatEvolved = 0)
        {
            l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : new Attributes[0];

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseDefense;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_level == p_levelThatEvolved)
                {
                    return p_baseDefense;
                }

                p_level -= p_levelThatEvolved;
            }
            
            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].defense;
            }

            return p_baseDefense + l_boost;
        }

        /// <summary>
        /// Same steps as AttackInLevel, summing the criticalChance field of each pattern entry; the
        /// result is not bounded here.
        /// </summary>
        public float CriticalInLevel(float p_baseCritical, int p_level, int p_levelThatEvolved = 0)
        {
           l_attributesPerLevel = m_battleCardDataConfig.AttributesPattern != null ? m_battleCardDataConfig.AttributesPattern.attributesPerLevel : new Attributes[0];

            //In case there is no value
            if (l_attributesPerLevel.Length == 0)
            {
                return p_baseCritical;
            }

            l_boost = 0;

            l_loop = l_attributesPerLevel.Length;

            if (m_battleCardDataConfig.IsEvolution)
            {
                if (p_level == p_levelThatEvolved)
                {
                    return p_baseCritical;
                }

                p_level -= p_levelThatEvolved;
            }

            for (int i = 0; i < p_level; i++)
            {
                l_boost += l_attributesPerLevel[i % l_loop].criticalChance;
            }

            return p_baseCritical + l_boost;
        }
    }
}
