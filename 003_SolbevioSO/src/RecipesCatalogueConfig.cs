/*
 * Searches the recipe array for recipes that use a given card or can produce it. Both queries
 * clear and refill the same list instance and return it, so a result a caller keeps is replaced by
 * the next call.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "RecipesCatalogue", menuName = "ScriptableObjects/Catalogues/Recipes", order = 1)]
    public class RecipesCatalogueConfig : ScriptableObject
    {
        public RecipeConfig[] recipes;

        List<RecipeConfig> l_tempRecipes = new List<RecipeConfig>();

        public List<RecipeConfig> GetAllRecipesWithGivenCard(CardBehavior p_card)
        {
            l_tempRecipes.Clear();

            for (int i = 0; i < recipes.Length; i++)
            {
                // Null slots in recipes are skipped by both queries.
                if (recipes[i] == null) continue;
                if (recipes[i].RecipeUsesGivenItem(p_card))
                {
                    l_tempRecipes.Add(recipes[i]);
                }
            }

            return l_tempRecipes;
        }

        public List<RecipeConfig> GetAllRecipesThatMakeGivenCard(CardBehavior p_card)
        {
            l_tempRecipes.Clear();

            if (p_card == null) return l_tempRecipes;

            for (int i = 0; i < recipes.Length; i++)
            {
                if (recipes[i] == null) continue;
                // Recipes flagged hideOnHowToMakeInspectUI are excluded from this query only.
                if (recipes[i].CanResultIn(p_card.Config) && recipes[i].hideOnHowToMakeInspectUI == false)
                {
                    l_tempRecipes.Add(recipes[i]);
                }
            }

            return l_tempRecipes;
        }
    }
}
