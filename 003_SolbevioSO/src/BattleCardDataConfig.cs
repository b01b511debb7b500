/*
 * Defines a battle card data asset: its id, unconscious time, XP-per-level curve, base attribute
 * range, critical-hit damage share, attribute and movement configs, drops, abilities by level, and
 * the links that chain evolution stages together. The asset only stores values and exposes them
 * through read-only accessors. The rest of the class drives NaughtyAttributes in the Inspector.
 * ShowIf hides the evolution fields unless their toggle is set. ValidateInput runs the two
 * validators to flag bad evolution links. OnValueChanged clears dependent fields whenever a toggle
 * or the evolution type changes.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "Solbevio", menuName = "ScriptableObjects/Cards/Battle Card Data", order = 2)]
    public class BattleCardDataConfig : CardDataConfig
    {
        [Header("Battle data")]
        [SerializeField] private bool dontAddToStackpedia;
        [SerializeField] private int id;
        [SerializeField] private bool preventSetFree;
        [SerializeField] private float unconsciousTime;
        
        [SerializeField] private AnimationCurve xpNeededPerLevel;

        [SerializeField] private AttributesRange baseAttributesRange;
        /// <summary>
        /// The Range attribute keeps this value between 0 and 1 when it is edited in the Inspector.
        /// </summary>
        [SerializeField][Range(0f, 1f)] private float criticalHitDamagePercentage;
        [SerializeField] private AttributesPatternConfig attributesPattern;
        [SerializeField] private MovementAttributesConfig movementAttributes;
        [SerializeField] private RandomCard[] drops;

        [SerializeField] private List<AbilitiesInLevel> abilitiesInLevels;

        [Header("Evolution")]
        [SerializeField][OnValueChanged(nameof(OnChangeIsEvolution))] private bool isEvolution;
        [SerializeField] [ValidateInput(nameof(ValidateBattleCardData), "A base BattleCardData is required for Solbevios that are evolutions and it must not be the same as this card or the next evolution.")]
        [ShowIf("isEvolution")] private BattleCardDataConfig firstEvolutionBattleCardData;
        [SerializeField] [ValidateInput(nameof(ValidateBattleCardData), "A base BattleCardData is required for Solbevios that are evolutions and it must not be the same as this card or the next evolution.")]
        [ShowIf("isEvolution")] private BattleCardDataConfig baseBattleCardData;

        [SerializeField] [OnValueChanged(nameof(OnChangeCanEvolve))] private bool canEvolve;
        [SerializeField] [ValidateInput(nameof(ValidateNextBattleCardData), "A BattleCardData is required for Solbevios that can evolve and it must not be the same as this card or the previous evolution.")]
        [ShowIf("canEvolve")] [Tooltip("This field can be null if the evolution is by item and the item is configured to override the solbevio evolution (for branching evolutions).")]
        private BattleCardDataConfig nextEvolutionBattleCardData;
        [SerializeField][ShowIf("canEvolve")] [OnValueChanged(nameof(OnChangeEvolutionType))] private EvolutionType evolutionType;
        [SerializeField] [ShowIf("evolutionType", EvolutionType.Level)] private int levelToEvolve;

        #region Accessors

        public int Id => id;
        public bool DontAddToStackpedia => dontAddToStackpedia;
        public float UnconsciousTime => unconsciousTime;

        public AnimationCurve XpNeededPerLevel => xpNeededPerLevel; 
        
        public AttributesRange BaseAttributesRange => baseAttributesRange;
        public AttributesPatternConfig AttributesPattern => attributesPattern;
        public MovementAttributesConfig MovementAttributes => movementAttributes;
        public RandomCard[] Drops => drops;

        public bool IsEvolution => isEvolution;
        public BattleCardDataConfig BaseBattleCardData => baseBattleCardData;
        public BattleCardDataConfig FirstEvolutionBattleCardData => firstEvolutionBattleCardData;

        public bool CanEvolve => canEvolve;
        public BattleCardDataConfig NextEvolutionBattleCardData => nextEvolutionBattleCardData;
        public EvolutionType EvolutionType => evolutionType;
        public int LevelToEvolve => levelToEvolve;

        public List<AbilitiesInLevel> AbilitiesInLevels => abilitiesInLevels;
        public float CriticalHitDamagePercentage => criticalHitDamagePercentage;
        public bool PreventSetFree => preventSetFree;

        #endregion

        #region Validate

        /// <summary>
        /// Validates the first-evolution and base-evolution fields. If base and next evolution are
        /// both set to the same asset, the field fails whatever its own value is. Otherwise it
        /// passes only when it holds an asset other than this one. Example: base is A and next is
        /// A, so both fields report the error.
        /// </summary>
        private bool ValidateBattleCardData(BattleCardDataConfig p_cardDataConfig)
        {
            if (baseBattleCardData != null && nextEvolutionBattleCardData != null && baseBattleCardData.Equals(nextEvolutionBattleCardData))
            {
                return false;
            }
            
            return p_cardDataConfig != null && !p_cardDataConfig.Equals(this);
        }

        /// <summary>
        /// Validates the next-evolution field with the same base-equals-next check and the same
        /// not-null, not-self rule. The one difference is an exception for item evolutions.
        /// </summary>
        private bool ValidateNextBattleCardData(BattleCardDataConfig p_cardDataConfig)
        {
            if (baseBattleCardData != null && nextEvolutionBattleCardData != null && baseBattleCardData.Equals(nextEvolutionBattleCardData))
            {
                return false;
            }

            // An empty next evolution is allowed only for item evolutions, as the tooltip
            // describes. With a Level or None type, an empty field still fails.
            if (nextEvolutionBattleCardData == null && evolutionType == EvolutionType.Item)
            {
                return true;
            }

            return p_cardDataConfig != null && !p_cardDataConfig.Equals(this);
        }

        #endregion

        /// <summary>
        /// Any change to the evolution type zeroes levelToEvolve, so a level set earlier does not
        /// carry over.
        /// </summary>
        private void OnChangeEvolutionType()
        {
            levelToEvolve = 0;
        }
        /// <summary>
        /// Flipping isEvolution clears only baseBattleCardData. firstEvolutionBattleCardData keeps
        /// its value.
        /// </summary>
        private void OnChangeIsEvolution()
        {
            baseBattleCardData = null;
        }

        /// <summary>
        /// Flipping canEvolve either way clears the next evolution, zeroes the level and sets the
        /// type back to None, so the three fields always restart together.
        /// </summary>
        private void OnChangeCanEvolve()
        {
            nextEvolutionBattleCardData = null;
            levelToEvolve = 0;
            evolutionType = EvolutionType.None;
        }
    }
}
