/*
 * Mission entry with a chance weight, plus a static helper that picks one mission from an array by
 * weighted random choice.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{

    [Serializable]
    public class RandomMission
    {
        [FormerlySerializedAs("missionData")] public MissionDataConfig m_missionDataConfig;
        public float chance;
        
        private static float CHANCE_SUM;
        private static float RAND;
        
        private static List<float> RAND_LIMIT_FOR_INDEX = new List<float>();
        private static MissionDataConfig REWARD;
        
        /// <summary>
        /// Builds running totals, draws within the total and returns the first mission whose total
        /// reaches the draw. With chances 1 and 3, a draw of 2.5 picks the second mission. The
        /// array must hold at least one entry because index 0 is read first.
        /// </summary>
        public static MissionDataConfig RandomizeAmong(RandomMission[] p_possibleRewards)
        {
            CHANCE_SUM = 0f;
            RAND_LIMIT_FOR_INDEX.Clear();
            
            for(int i = 0; i < p_possibleRewards.Length; i++)
            {
                CHANCE_SUM += p_possibleRewards[i].chance;                
                RAND_LIMIT_FOR_INDEX.Add(CHANCE_SUM);
            }

            RAND = Random.Range(0f, CHANCE_SUM);
            REWARD = p_possibleRewards[0].m_missionDataConfig;
            
            for(int i = 0; i < RAND_LIMIT_FOR_INDEX.Count; i++)
            {
                if (RAND <= RAND_LIMIT_FOR_INDEX[i])
                {
                    REWARD = p_possibleRewards[i].m_missionDataConfig;
                    break;
                }
            }
            
            return REWARD;
        }
    }
}
