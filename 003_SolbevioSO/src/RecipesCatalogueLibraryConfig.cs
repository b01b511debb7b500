/*
 * Asset grouping several recipe catalogues into one array, creatable from the Unity Create menu.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "RecipesLibrary", menuName = "ScriptableObjects/Catalogues/Recipes Library", order = 2)]
    public class RecipesCatalogueLibraryConfig : ScriptableObject
    {
        public RecipesCatalogueConfig[] recipesCatalogues;
    }
}
