/*
 * Card data asset for a blueprint card that also names the recipe it reveals.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    [CreateAssetMenu(fileName = "BlueprintCardData", menuName = "ScriptableObjects/Cards/Blueprint Card Data", order = 3)]
    public class BlueprintCardDataConfig : CardDataConfig
    {
        public RecipeConfig recipeRevealed;
    }
}
