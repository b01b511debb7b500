/*
 * Recipe asset type for traders that adds no fields or logic to RecipeConfig.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "Recipe", menuName = "ScriptableObjects/Card Producers/Trader Recipe", order = 2)]
    public class TraderRecipeConfig : RecipeConfig
    {
        
    }
}
