/*
 * Stores groups of RecipeConfig assets. Each group is wrapped in the serializable RecipeList
 * struct because Unity cannot serialize a list of lists directly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "EqualRecipes",
    menuName = "ScriptableObjects/Catalogues/EqualRecipes", order = 1)]
    public class EqualRecipesConfig : ScriptableObject
    {

        [System.Serializable]
        public struct RecipeList
        {
            public List<RecipeConfig> recipes;
        }

        public List<RecipeList> m_equalRecipes = new List<RecipeList>();
    }
}
