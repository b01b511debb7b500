/*
 * Shared settings for reward-table entries: weight, rarity chances, drop flags and level. Static
 * helpers pick an entry by weighted chance, extract the asset it grants and roll its card rarity.
 * RandomReward and RandomCard derive from it, and Reward and GetRarity branch on those two types.
 */
using System;
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Utilities;
using UnityEngine;
using Range = Solbevio.Utilities.Range;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{
    
    public class RandomRewardBase
    {
        public ConditionConfig condition;
        /// <summary>
        /// Relative weight in RandomizeAmong. The empty-slot card pick instead reads it as an
        /// absolute probability.
        /// </summary>
        public float chance;
        public bool soot;
        public float foilChance;
        public float shinyChance;
        public float goldenChance;
        public bool alwaysDrop;
        public bool pacified;
        /// <summary>
        /// Level bounds, drawn from when a card is picked.
        /// </summary>
        public Range levelRange;
        public int equipmentLevel;
        
        private static float CHANCE_SUM;
        private static float RAND;
        
        private static List<float> RAND_LIMIT_FOR_INDEX = new List<float>();
        private static RandomRewardBase REWARD;
        
        /// <summary>
        /// Returns the granted asset for either subtype and null for any other type.
        /// </summary>
        public static ScriptableObject Reward(RandomRewardBase p_this)
        {
            if (p_this is RandomReward l_reward)
            {
                return l_reward.rewardData;
            }
            if(p_this is RandomCard l_card){
                return l_card.m_cardDataConfig;
            }
            return null;
        }

        /// <summary>
        /// Same weighted pick as RandomReward.RandomizeAmong, but it accepts mixed entry types. It
        /// requires a non-empty array.
        /// </summary>
        public static RandomRewardBase RandomizeAmong(RandomRewardBase[] possibleRewards)
        {
            CHANCE_SUM = 0f;
            RAND_LIMIT_FOR_INDEX = new List<float>();
            
            for(int i = 0; i < possibleRewards.Length; i++)
            {
                CHANCE_SUM += possibleRewards[i].chance;                
                RAND_LIMIT_FOR_INDEX.Add(CHANCE_SUM);
            }

            RAND = Random.Range(0f, CHANCE_SUM);
            REWARD = possibleRewards[0];
            
            for(int i = 0; i < RAND_LIMIT_FOR_INDEX.Count; i++)
            {
                if (RAND <= RAND_LIMIT_FOR_INDEX[i])
                {
                    REWARD = possibleRewards[i];
                    break;
                }
            }
            
            return REWARD;
        }

        /// <summary>
        /// A single roll is compared against golden, then shiny, then foil, so the thresholds
        /// overlap rather than add. With golden 0.05, shiny 0.2 and foil 0.5, a roll of 0.03 gives
        /// GOLDEN, 0.1 gives SHINY, 0.4 gives FOIL and 0.6 gives NORMAL.
        /// </summary>
        public static CardRarity GetRarity(RandomRewardBase possibleReward,float p_shinyBonus = 0f)
        {
            //chance for >= card edition

            float l_randomValue = Random.Range(0f, 1f);

            float l_shinyChance = possibleReward.shinyChance;
            float l_goldenChance = possibleReward.goldenChance;

            RandomCard l_randomCard = possibleReward as RandomCard;
            // The shiny bonus applies only when the granted asset is a battle card. The check runs
            // for both subtypes.
            if (l_randomCard != null && l_randomCard.m_cardDataConfig is BattleCardDataConfig)
            {
                l_shinyChance += p_shinyBonus;                
            }
            
            RandomReward l_randomReward = possibleReward as RandomReward;
            if (l_randomReward != null && l_randomReward.rewardData is BattleCardDataConfig)
            {
                l_shinyChance += p_shinyBonus;                
            }
            
            //check from the best to the worst
            if (l_goldenChance > 0 && l_randomValue <= Mathf.Min(1, l_goldenChance))
                return CardRarity.GOLDEN;

            if (l_shinyChance > 0 && l_randomValue <= Mathf.Min(1,l_shinyChance))
                return CardRarity.SHINY;

            if (possibleReward.foilChance > 0 && l_randomValue <= possibleReward.foilChance)
                return CardRarity.FOIL;

            return CardRarity.NORMAL;
        }
    }
}
