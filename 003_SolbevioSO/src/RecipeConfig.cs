using System;
using NaughtyAttributes;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    /// <summary>
    /// This On the Inspector, it is only possible to Result In a Card with ONE Multiply Modifier and NoRecipe Modifier Simultaneously.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "Recipe", menuName = "ScriptableObjects/Card Producers/Recipe", order = 2)]
    public class RecipeConfig : ScriptableObject
    {
        #region DRAFT FIELDS

        public float taskDuration;
        public float taskInterval;
        public int maxRecipeItemsOnBoard;

        [FormerlySerializedAs("cardsProduced")]
        public int rewardsProduced;

        public CardConsumption consumeComponents;

        [ShowIf("consumeComponents", CardConsumption.Consume)] [SerializeField]
        public CardTag[] dontConsumeCardsWithTag;

        public CardDataConfig cardConfigToConsume; // = Card_Meat_Food
        public Element elementAffinity; // = Flying
        public CardDataConfig[] recipe; // Card_Meat_Food, Card_Meat_Food, Card_Egg_Food

        public CardTag[] cardsWithTag; // Food, Food, Food

        public TaskActionType taskActionType; // single mulitple station work
        public bool hideOnHowToMakeInspectUI; // mark false to show on HowToMake inspect UI
        public bool dontTriggerIfNullStack; //mark true to prevent trigger when pile size is zero
        public bool dontTriggerIfHomogeneousStack; //marl true to prevent trigger when pile has only him cards
        public bool setAtTheEndOfRecipeCatalogue; // this is used to display Day and Night special crafting "craft over time" at the end of catalogue

        [field: Header("Conditions")][field: Space]
        [field: SerializeField] public System.Collections.Generic.List<ConditionConfig> Conditions { get; private set; }
        [field: SerializeField] public bool AllowsShinyBonus { get; private set; }

        #endregion

        #region RESULTS Fields

        [Header("Results")] [Space] public int change;
        public bool sequentialResults; // not using changeOdds

        /// <summary>
        /// MainResult and HasAnyResult read this array directly, so it must never be null, and its
        /// first entry is the main result.
        /// </summary>
        [SerializeField] private RandomCard[] results;

        [SerializeField] public RandomReward[] packResults;

        #endregion

        #region MISSION Results Fields

        [Header("Mission Results")] [Space] [SerializeField]
        private bool randomMissionFromManager;

        [SerializeField] private RandomMission[] randomMissions;

        #region Accessors Mission

        public bool RandomMissionFromManager => randomMissionFromManager;
        public RandomMission[] RandomMissions => randomMissions;

        #endregion

        #endregion

        #region TIMED Results Fields

        [Header("Timed Results")] [Space] public RandomCard[] possibleResultsDuringDay; // new Day time

        public RandomCard[] possibleResultsDuringNight; // new Night time

        #endregion

        #region Meta Info Field

        public bool isAlternateRecipe;
        [ShowIf("isAlternateRecipe")] public RecipeConfig baseRecipe;

        #endregion

        [Header("Audio")] public bool playItemsConsumedAudio;

        [Header("Achievement Trigger")] 
        public bool isStructureUpdateRecipe;
        public int structureLevel;

        /// <summary>
        /// Cached on first read of Results and never rebuilt, so later edits to results or
        /// packResults are not picked up.
        /// </summary>
        private RandomRewardBase[] l_results;
        private int l_lenght;

        public CardDataConfig MainResult
        {
            get
            {
                if (results.Length == 0)
                    return null;
                
                return results[0].m_cardDataConfig;
            }
        }

        /// <summary>
        /// Equipment cards take their name and description from the localization manager instead of
        /// from the card config.
        /// </summary>
        public string ListedName => MainResult != null
            ? !MainResult.Tag.HasFlag(CardTag.Equipment)
                ? MainResult.NewCardName
                : ItemConfigsLocalizationManager.Instance.GetNameByEquipmentCard(MainResult)
            : "";

        public string NewDescription => MainResult != null
            ? !MainResult.Tag.HasFlag(CardTag.Equipment)
                ? MainResult.NewDescription
                : ItemConfigsLocalizationManager.Instance.GetDescriptioneByEquipmentCard(MainResult)
            : "";

        [SerializeField] public SolbevioState solbevioState = SolbevioState.Conscious; //only available for card_solbevio

        /// <summary>
        /// This method get the recipe and return true if the card can be used by it or false otherwise 
        /// </summary>
        /// <param name="p_card"></param>
        /// <returns> Returns if the card can be used on the recipe parameter </returns>
        public bool RecipeUsesGivenItem(CardBehavior p_card)
        {
            bool canUse = false;

            // A null or empty recipe never uses any card. Matching is by config equality, so one
            // matching entry is enough.
            if (recipe != null && recipe.Length > 0)
            {
                foreach (CardDataConfig cardConfig in recipe)
                {
                    if (cardConfig.Equals(p_card.Config))
                    {
                        canUse = true;
                    }
                }
            }

            return canUse;
        }

        public bool HasAnyResult => results.Length > 0;

        public RandomRewardBase[] Results
        {
            get
            {
                if (l_results == null)
                {
                    l_lenght = 0;

                    if (results != null)
                        l_lenght += results.Length;

                    if (packResults != null)
                        l_lenght += packResults.Length;

                    // When both arrays are empty, a fresh empty array is returned each time and
                    // nothing is cached.
                    if (l_lenght == 0)
                        return Array.Empty<RandomRewardBase>();
                    
                    l_results = new RandomRewardBase[l_lenght];

                    int index = 0;

                    // Card results come first, then pack results; this order sets the indices seen
                    // by callers.
                    if (results != null)
                        for (int i = 0; i < results.Length; i++)
                        {
                            l_results[index] = results[i];
                            index++;
                        }

                    if (packResults != null)
                        for (int j = 0; j < packResults.Length; j++)
                        {
                            l_results[index] = packResults[j];
                            index++;
                        }
                }

                return l_results;
            }
        }

        /// <summary>
        /// Pack results are not checked, only card, day and night results.
        /// </summary>
        public bool CanResultIn(CardDataConfig p_card)
        {
            if (results != null)
                for (int i = 0; i < results.Length; i++)
                {
                    if (results[i].m_cardDataConfig == p_card)
                        return true;
                }

            if (possibleResultsDuringDay != null)
                for (int i = 0; i < possibleResultsDuringDay.Length; i++)
                {
                    if (possibleResultsDuringDay[i].m_cardDataConfig == p_card)
                        return true;
                }
            
            if (possibleResultsDuringNight != null)
                for (int i = 0; i < possibleResultsDuringNight.Length; i++)
                {
                    if (possibleResultsDuringNight[i].m_cardDataConfig == p_card)
                        return true;
                }

            return false;
        }
    }
}
