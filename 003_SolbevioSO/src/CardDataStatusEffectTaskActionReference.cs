/*
 * Pairs a card config with a status-effect task action config.
 */
using System;

namespace Solbevio.SO
{
    [Serializable]
    public struct CardDataStatusEffectTaskActionReference
    {
        public CardDataConfig cardDataConfig;
        public StatusEffectTaskActionConfig taskActionConfig;
    }
}
