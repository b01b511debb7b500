/*
 * Combines a list of conditions into one answer, requiring either all of them or any one of them,
 * and then applies the inherited invert flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Condition_Group", menuName = "ScriptableObjects/Conditions/Condition Group", order = 0)]
    public class ConditionGroupConfig : ConditionConfig
    {
        [SerializeField] List<ConditionConfig> m_conditions;
        [SerializeField] bool m_allConditionsRequired = true;

        ConditionConfig l_tempCondition;

        public override bool Result()
        {
            // The starting value is the answer for an empty list: true when all conditions are
            // required and false in any-one mode.
            bool l_result = m_allConditionsRequired;

            for (int i = 0; i < m_conditions.Count; i++)
            {
                l_tempCondition = m_conditions[i];

                // The loop stops at the first deciding condition, so later conditions are not
                // evaluated. For example, with [true, false, true] and all conditions required, it
                // stops at the second entry with false.
                if (m_allConditionsRequired)
                {
                    if (l_tempCondition.Result())
                    {
                        continue;
                    }
                    else
                    {
                        l_result = false;
                        break;
                    }
                }
                else
                {
                    if (l_tempCondition.Result())
                    {
                        l_result = true;
                        break;
                    }
                }
            }

            // Inversion comes last, so the [true, false] all-required case returns true when
            // m_invert is set.
            if (m_invert)
            {
                return !l_result;
            }
            else
            {
                return l_result;
            }
        }
    }
}
