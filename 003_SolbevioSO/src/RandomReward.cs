/*
 * Non-card reward entry holding any ScriptableObject, with a weighted random pick over such
 * entries.
 */
using System;
using System.Collections.Generic;
using Solbevio.Utilities;
using UnityEngine;
using Range = Solbevio.Utilities.Range;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{

    [Serializable]
    public class RandomReward : RandomRewardBase
    {
        public ScriptableObject rewardData;
        
        private static float CHANCE_SUM;
        private static float RAND;
        
        private static List<float> RAND_LIMIT_FOR_INDEX = new List<float>();
        private static RandomRewardBase REWARD;
        
        public static RandomReward RandomizeAmong(RandomReward[] possibleRewards)
        {
            CHANCE_SUM = 0f;
            // A new list is allocated on each call rather than cleared.
            RAND_LIMIT_FOR_INDEX = new List<float>();
            
            for(int i = 0; i < possibleRewards.Length; i++)
            {
                CHANCE_SUM += possibleRewards[i].chance;                
                RAND_LIMIT_FOR_INDEX.Add(CHANCE_SUM);
            }

            RAND = Random.Range(0f, CHANCE_SUM);
            // The first entry is the fallback. With chances 2 and 2, a draw of 1 picks it, and a
            // draw of 3 picks the second.
            REWARD = possibleRewards[0];
            
            for(int i = 0; i < RAND_LIMIT_FOR_INDEX.Count; i++)
            {
                if (RAND <= RAND_LIMIT_FOR_INDEX[i])
                {
                    REWARD = possibleRewards[i];
                    break;
                }
            }
            
            // The cast cannot fail, because REWARD is only ever assigned entries of the input
            // array.
            return (RandomReward)REWARD;
        }
    }
}
