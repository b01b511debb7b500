/*
 * Links a card config to a recipe config, with flags to hide its quantity and name.
 */
using System;

namespace Solbevio.SO
{
    [Serializable]
    public struct BuilderRecipeReference
    {
        public CardDataConfig cardDataConfig;
        public RecipeConfig recipeConfig;
        public bool hideQuantity;
        public bool hideName;
    }
}
