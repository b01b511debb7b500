/*
 * Pairs a card config with the heal task action config held in recipeConfig.
 */
using System;

namespace Solbevio.SO
{
    [Serializable]
    public struct CardDataHealTaskActionReference
    {
        public CardDataConfig cardDataConfig;
        public HealTaskActionConfig recipeConfig;
    }
}
