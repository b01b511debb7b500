/*
 * Effect asset that names a recipe to perform.
 */
using Solbevio.GameMechanics;
using UnityEngine;

namespace Solbevio.SO
{

    [CreateAssetMenu(fileName = "CFG_Effect_DoTask", menuName = "ScriptableObjects/Effects/Do Task")]
    public class DoTaskEffectConfig : EffectConfig
    {
        [NaughtyAttributes.ValidateInput("ValidateRecipeConfig","Recipe must not be null and must be marked as alternate recipe")]
        public RecipeConfig recipe;

        /// <summary>
        /// NaughtyAttributes calls this by name, so renaming it silently drops the check. It fails
        /// for a null recipe or for one not marked as an alternate recipe.
        /// </summary>
        private bool ValidateRecipeConfig(RecipeConfig p_recipeConfig)
        {
            if (p_recipeConfig == null)
            {
                return false;
            }

            if (p_recipeConfig.isAlternateRecipe)
            {
                return true;
            }
            
            return false;
        }
    }
}
