/*
 * Serializable pairing of a recipe with its task speed multiplier.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [Serializable]
    public class TaskSpeedModifier
    {
        [FormerlySerializedAs("recipe")] public RecipeConfig m_recipeConfig;
        public float speedModifier;
    }
}
