using System;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Recipes used for solbevio leveling and egg hatching
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "LeveledRecipe", menuName = "ScriptableObjects/Card Producers/Leveled Recipe", order = 3)]
    public class LeveledRecipeConfig : RecipeConfig
    {
        /// <summary>
        /// Flags read by the levelling and hatching logic.
        /// </summary>
        public bool pacified;
        public bool eggRecipe;
    }
}
