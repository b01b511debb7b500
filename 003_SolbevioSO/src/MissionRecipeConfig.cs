/*
 * A recipe that adds an array of possible random missions to the base recipe data.
 */
using System;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    [CreateAssetMenu(fileName = "MissionRecipe", menuName = "ScriptableObjects/Card Producers/Mission Recipe", order = 4)]
    /// <summary>
    /// Data config for missions
    /// </summary>
    public class MissionRecipeConfig : RecipeConfig
    {
        public RandomMission[] missions;
    }
}
