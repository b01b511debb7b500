/*
 * Card entry in a reward table, with static helpers for weighted random picks. Each pick builds
 * running chance totals, draws one random number and returns the first entry whose running total
 * reaches it. The helpers keep their working values in static fields that every call shares and
 * overwrites. A result must therefore be read from the returned tuple, not from those fields.
 */
using System;
using System.Collections.Generic;
using Solbevio.Cards;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{
    [Serializable]
    public class RandomCard : RandomRewardBase
    {
        [FormerlySerializedAs("cardData")] public CardDataConfig m_cardDataConfig;

        private static float CHANCE_SUM;
        private static float RAND;

        private static List<float> RAND_LIMIT_FOR_INDEX = new List<float>();
        private static List<RandomCard> l_rewards = new List<RandomCard>();

        // Return the chosen Card
        private static CardDataConfig CARD_DATA_CONFIG;
        private static bool PACIFIED;
        private static int LEVEL;

        /// <summary>
        /// Keeps only the RandomCard entries, in order, and forwards them. The static list is
        /// cleared first, so entries from earlier calls do not leak in.
        /// </summary>
        public static (CardDataConfig, bool, int) RandomizeAmong(RandomRewardBase[] p_packRewards)
        {
            l_rewards.Clear();
            for (int i = 0; i < p_packRewards.Length; i++)
            {
                // if the reward is not a card, skip it
                if (p_packRewards[i] is RandomCard) l_rewards.Add((RandomCard)p_packRewards[i]);
            }
            return RandomizeAmong(l_rewards.ToArray());
        }

        /// <summary>
        /// The array needs at least one card, because index 0 is read unconditionally. With chances
        /// 0.5, 0.3 and 0.2, the limits are 0.5, 0.8 and 1.0, and a draw of 0.6 picks the second
        /// card. The draw spans the full total, so the last limit always catches it.
        /// </summary>
        public static (CardDataConfig, bool, int) RandomizeAmong(RandomCard[] p_packCards)
        {
            CHANCE_SUM = 0f;
            RAND_LIMIT_FOR_INDEX.Clear();

            for (int i = 0; i < p_packCards.Length; i++)
            {
                CHANCE_SUM += p_packCards[i].chance;
                RAND_LIMIT_FOR_INDEX.Add(CHANCE_SUM);
            }

            RAND = Random.Range(0f, CHANCE_SUM);

            // It's a LIST so the garanteed drop will be the first of the List. If pack has one Card garanteed, use it
            CARD_DATA_CONFIG = p_packCards[0].m_cardDataConfig;

            for (int i = 0; i < RAND_LIMIT_FOR_INDEX.Count; i++)
            {
                if (RAND <= RAND_LIMIT_FOR_INDEX[i])
                {
                    CARD_DATA_CONFIG = p_packCards[i].m_cardDataConfig;
                    PACIFIED = p_packCards[i].pacified;
                    // The level is drawn from the chosen card's own range.
                    LEVEL = p_packCards[i].levelRange.RandomizeInt();
                    break;
                }
            }

            return (CARD_DATA_CONFIG, PACIFIED, LEVEL);
        }

        /// <summary>
        /// Accepts to give empty slot
        /// </summary>
        /// <param name="p_packCards"></param>
        /// <returns></returns>
        public static (CardDataConfig,bool) RandomizeAmongAcceptsEmpty(RandomCard[] p_packCards)
        {
            // This variant draws from 0 to 1 rather than 0 to the total, so chances act as
            // absolute probabilities and the leftover is an empty slot. With chances 0.2 and 0.3,
            // a draw of 0.7 returns no card and 0.35 returns the second. Entries beyond a running
            // total of 1 are never picked, and no level is produced.
            CHANCE_SUM = 0f;
            RAND_LIMIT_FOR_INDEX.Clear();

            for (int i = 0; i < p_packCards.Length; i++)
            {
                CHANCE_SUM += p_packCards[i].chance;
                RAND_LIMIT_FOR_INDEX.Add(CHANCE_SUM);
            }

            RAND = Random.Range(0f, 1f);

            if (RAND > CHANCE_SUM) return (null, false);

            CARD_DATA_CONFIG = null;

            for (int i = 0; i < RAND_LIMIT_FOR_INDEX.Count; i++)
            {
                if (RAND <= RAND_LIMIT_FOR_INDEX[i])
                {
                    CARD_DATA_CONFIG = p_packCards[i].m_cardDataConfig;
                    PACIFIED = p_packCards[i].pacified;
                    break;
                }
            }

            return (CARD_DATA_CONFIG,PACIFIED);
        }
    }
}
