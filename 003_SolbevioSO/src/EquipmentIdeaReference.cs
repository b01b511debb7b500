/*
 * Links an equipment data config to the recipe config held in recipeRevealedByIdea.
 */
using System;

namespace Solbevio.SO
{
    [Serializable]
    public struct EquipmentIdeaReference
    {
        public RecipeConfig recipeRevealedByIdea;
        public EquipmentDataConfig equipmentDataConfig;
    }
}
