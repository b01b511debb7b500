/*
 * Defines a passive ability as an AbilityConfig plus a list of TriggerConfig assets, and defines
 * the TriggerConfig asset itself. Lookups on the ability scan triggers in list order and return
 * the first match by TriggerID. Each trigger stores only the parameters its ID uses; the inspector
 * shows them conditionally and ResetParams clears them whenever the ID changes.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// The config used for the passive abilities
    /// </summary>
    [CreateAssetMenu(fileName = "CFG_Ability_Passive_", menuName = "ScriptableObjects/Abilities/Passive Ability", order = 2)]
    public class PassiveAbilityConfig : AbilityConfig
    {
        #region CONFIGURATION

        public List<TriggerConfig> triggers;

        #endregion CONFIGURATION


        #region GETTERS
        
        /// <summary>
        /// Returns the first trigger with the given ID, or null when none matches; later triggers
        /// with the same ID are never returned.
        /// </summary>
        public TriggerConfig GetTrigger(TriggerID p_id)
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].id == p_id)
                    return triggers[i];
            return null;
        }

        public bool HasTrigger(TriggerID p_id)
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].id == p_id)
                    return true;
            return false;
        }

        /// <summary>
        /// True as soon as one trigger reports NeedsToBeUntriggered; an empty list gives false.
        /// </summary>
        public bool HasTriggersThatNeedToBeUntriggered
        {
            get
            {
                for (int i = 0; i < triggers.Count; i++)
                    if (triggers[i].NeedsToBeUntriggered)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Reads only the first HP_AMOUNT trigger; if that trigger's threshold does not start at
        /// zero, its empty result is returned even when a later HP_AMOUNT trigger would format.
        /// </summary>
        public string GetHealthThresholdAsPercent()
        {
            for (int i = 0; i < triggers.Count; i++)
                if (triggers[i].id == TriggerID.HP_AMOUNT)
                    return triggers[i].GetHealthThresholdAsPercent();
            return string.Empty;
        }

        #endregion GETTERS
    }

    /// <summary>
    /// The configuration for a given ability trigger
    /// </summary>
    [CreateAssetMenu(fileName = "CFG_Trigger_", menuName = "ScriptableObjects/Abilities/Trigger")]
    public class TriggerConfig : ScriptableObject
    {
        #region CONFIGURATION

        /// <summary>
        /// NaughtyAttributes calls ResetParams when the ID is changed in the inspector, so
        /// switching ID discards every ID-specific setting.
        /// </summary>
        [OnValueChanged("ResetParams")]
        public TriggerID id;

        [ShowIf("id", TriggerID.NEAR_CARD)]
        public List<CardDataConfig> cards = new List<CardDataConfig>();
        [ShowIf("id", TriggerID.NEAR_CARD)]
        public CardTag tags;
        [ShowIf("id", TriggerID.NEAR_CARD)]
        public float range;

        /// <summary>
        /// Minimum and maximum health fractions, each between 0 and 1.
        /// </summary>
        [MinMaxSlider(0, 1f)]
        [ShowIf("id", TriggerID.HP_AMOUNT)]
        public Vector2 healthPercentageThreshold;
        
        [ShowIf("id", TriggerID.CONSUME_ITEM)]
        public List<TaskActionConfig> taskActionConfigs = new List<TaskActionConfig>();

        [ShowIf("id", TriggerID.STACK_WITH_RECIPE)]
        public List<RecipeConfig> recipes = new List<RecipeConfig>();

        [ShowIf("id", TriggerID.USE_ACTIVE_ABILITY)]
        public bool anyActiveAbility = true;
        /// <summary>
        /// Shown only for USE_ACTIVE_ABILITY triggers, and hidden while anyActiveAbility is true.
        /// </summary>
        [HideIf("anyActiveAbility")]
        [ShowIf("id", TriggerID.USE_ACTIVE_ABILITY)]
        public List<ActiveAbilityConfig> activeAbilities = new List<ActiveAbilityConfig>();

        #endregion CONFIGURATION


        #region GETTERS

        public bool NeedsToBeUntriggered
        {
            get
            {
                // Uses the non-short-circuit | on bools, so every comparison runs, but the result
                // equals an || chain: true for exactly these six IDs.
                return id == TriggerID.ALWAYS_ON | id == TriggerID.HP_AMOUNT | id == TriggerID.DURING_BATTLE
                     | id == TriggerID.NEAR_CARD | id == TriggerID.HAS_STATUS_EFFECT | id == TriggerID.STACK_WITH_RECIPE;
            }
        }

        #endregion GETTERS


        #region CLASS METHODS

        /// <summary>
        /// Used to avoid pre set values being carried over when changing the ID in the inspector
        /// </summary>
        private void ResetParams()
        {
            healthPercentageThreshold = Vector2.zero;
            taskActionConfigs = new List<TaskActionConfig>();
            cards = new List<CardDataConfig>();
            tags = CardTag.None;
            recipes = new List<RecipeConfig>();
            anyActiveAbility = true;
            activeAbilities = new List<ActiveAbilityConfig>();
        }

        public string GetHealthThresholdAsPercent()
        {
            // Formats only thresholds whose lower bound is approximately zero: (0, 0.25) gives
            // "25", while (0.1, 0.5) gives an empty string.
            if (Mathf.Approximately(healthPercentageThreshold.x, 0f))
                return string.Format("{0}", Mathf.RoundToInt(healthPercentageThreshold.y * 100f));
            return string.Empty;
        }

        #endregion CLASS METHODS
    }
}
