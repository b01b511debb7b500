/*
 * Condition asset that passes once the task manager reports the configured recipe as completed,
 * or, with m_invert set, while it has not been completed.
 */
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    [CreateAssetMenu(fileName = "CFG_Condition_OneTimeTask_", menuName = "ScriptableObjects/Conditions/One Time Task")]
    public class OneTimeTaskCompletedConditionConfig : ConditionConfig
    {
        [SerializeField] private RecipeConfig m_recipe;

        public override bool Result()
        {
            return !m_invert ? Singleton<CardTaskManager>.Instance.HasCompletedRecipe(m_recipe) : !Singleton<CardTaskManager>.Instance.HasCompletedRecipe(m_recipe);
        }
    }
}
