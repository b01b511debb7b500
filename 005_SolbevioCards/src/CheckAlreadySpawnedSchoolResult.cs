/*
 * Condition asset that passes while the game data reports the configured school recipe as not
 * finished; setting m_invert flips that outcome.
 */
using Solbevio.Data;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    [CreateAssetMenu(fileName = "CFG_Condition_CheckAlreadySpawnedSchoolResult_", menuName = "ScriptableObjects/Conditions/Check already spawned school result")]
    public class CheckAlreadySpawnedSchoolResult : ConditionConfig
    {
        [SerializeField] private RecipeConfig m_schoolRecipeConfig;

        public override bool Result()
        {
            bool l_result = !Singleton<GameDataManager>.Instance.IsFinishedSchool(m_schoolRecipeConfig);
            // With m_invert set, a finished school makes this return true.
            return !m_invert ? l_result : !l_result;
        }
    }
}
