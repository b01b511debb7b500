/*
 * Links a trader card config to its trade recipe, with an optional fixed localized parameter and
 * amount.
 */
using System;
using I2.Loc;
using NaughtyAttributes;

namespace Solbevio.SO
{
    [Serializable]
    public struct TraderCardDataReference
    {
        public CardDataConfig traderCardDataConfig;
        public RecipeConfig traderRecipe;
        public bool useFixedParam;
        [ShowIf(nameof(useFixedParam))]
        [AllowNesting]
        public LocalizedString fixedParameter;
        [ShowIf(nameof(useFixedParam))]
        [AllowNesting]
        public bool includeAmount;
        /// <summary>
        /// Its ShowIf tests only includeAmount, so amount stays visible if includeAmount is true
        /// even while useFixedParam is off.
        /// </summary>
        [ShowIf(nameof(includeAmount))]
        [AllowNesting]
        public int amount;
    }
}
