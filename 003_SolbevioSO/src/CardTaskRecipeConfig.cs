/*
 * A task recipe that combines the base recipe Results with an extra reward tier chosen by how many
 * Solbevios take part. GetReward selects the tier and builds the output arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "Recipe", menuName = "ScriptableObjects/Card Producers/Card Task Recipe", order = 2)]
    /// <summary>
    /// Configuration for task recipes
    /// </summary>
    public class CardTaskRecipeConfig : RecipeConfig
    {
        [Serializable]
        public struct RewardPerSolbevio
        {
            public int solbevioCount;
            public int rewardCount;
            public RandomCard[] possibleReward;
        }

        [Header("Card Task")]
        public CardDataConfig m_cardToPerformTask;
        public bool m_useSolbeviosToReward;

        /// <summary>
        /// Must be sorted by ascending solbevioCount, since the last entry not above the count
        /// wins.
        /// </summary>
        public List<RewardPerSolbevio> m_rewardPerSolbevio = new List<RewardPerSolbevio>();

        /// <summary>
        /// Working fields reused across calls to GetReward instead of locals, so their contents
        /// only reflect the most recent call.
        /// </summary>
        private RewardPerSolbevio? l_selected;
        
        private RandomRewardBase[] l_tempReward;

        /// <summary>
        /// Example: tiers with solbevioCount 1, 3 and 5 and a count of 4 select the 3 tier; with
        /// Results of length 2 and that tier's rewardCount 1, p_cardsProduced is 3 and p_reward
        /// lists the two Results first, then the tier's possibleReward. A count below every tier
        /// still gets the first tier.
        /// </summary>
        public void GetReward(int p_solbevioCount, out int p_cardsProduced, out RandomRewardBase[] p_reward)
        {
            l_tempReward = Results;

            // Set default
            if (m_rewardPerSolbevio.Count > 0)
                l_selected = m_rewardPerSolbevio[0];
            else
                l_selected = null;

            for (int i = 0; i < m_rewardPerSolbevio.Count; ++i)
            {
                if (m_rewardPerSolbevio[i].solbevioCount <= p_solbevioCount)
                    l_selected = m_rewardPerSolbevio[i];
            }

            if (l_selected.HasValue)
            {
                p_cardsProduced = l_selected.Value.rewardCount + l_tempReward.Length;
                p_reward = new RandomRewardBase[l_selected.Value.possibleReward.Length + l_tempReward.Length];
                l_tempReward.CopyTo(p_reward, 0);
                l_selected.Value.possibleReward.CopyTo(p_reward, l_tempReward.Length);
                return;
            }

            p_cardsProduced = l_tempReward.Length;
            p_reward = l_tempReward;
        }
    }
}
