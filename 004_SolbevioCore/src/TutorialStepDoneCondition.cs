/*
 * Condition asset that asks the TutorialManager singleton whether one configured tutorial step has
 * been completed.
 */
using Solbevio.Utilities;
using UnityEngine;
using Solbevio.SO;


namespace Solbevio.Core
{
    [CreateAssetMenu(fileName = "CFG_Condition_FinishedTutorialStep_", menuName = "ScriptableObjects/Conditions/Finished Tutorial Step")]
    public class TutorialStepDoneCondition : ConditionConfig
    {
        /// <summary>
        /// The step to look up, assigned in the inspector and null until then.
        /// </summary>
        [SerializeField] private TutorialStepConfig m_tutorialStep = null;

        public override bool Result()
        {
            // The answer is negated when m_invert is set.
            return m_invert ? !TutorialManager.Instance.IsStepCompleted(m_tutorialStep) : TutorialManager.Instance.IsStepCompleted(m_tutorialStep);
        }
    }
}
