/*
 * Catalogue of task actions that Awake buckets by executionPriority, where a bucket's list index
 * is its priority. Lookups by priority and by recipe both read those buckets, so they find nothing
 * until Awake has run.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "TaskActionsCatalogue", menuName = "ScriptableObjects/Catalogues/Task Actions", order = 5)]
    public class TaskActionsCatalogueConfig : ScriptableObject
    {
        public TaskActionConfig[] taskActions;
        private List<List<TaskActionConfig>> m_taskActionsByPriority = new List<List<TaskActionConfig>>();

        private void Awake()
        {
            m_taskActionsByPriority.Clear();
            for (int taskActionIndex = 0; taskActionIndex < taskActions.Length; taskActionIndex++)
            {
                int priority = taskActions[taskActionIndex].executionPriority;

                // Pads with empty lists up to the priority, so priorities 0 and 2 give three
                // buckets with an empty one in between. Priorities must be zero or more.
                while (m_taskActionsByPriority.Count <= priority)
                {
                    m_taskActionsByPriority.Add(new List<TaskActionConfig>());
                }

                m_taskActionsByPriority[priority].Add(taskActions[taskActionIndex]);
            }
        }

        /// <summary>
        /// Returns the catalogue's own list, not a copy; out-of-range priorities give null.
        /// </summary>
        public List<TaskActionConfig> GetTaskActionsByPriority(int p_priority)
        {
            if (p_priority >= 0 && p_priority < m_taskActionsByPriority.Count)
            {
                return m_taskActionsByPriority[p_priority];
            }

            return null;
        }


        private TaskActionConfig l_taskAction;

        /// <summary>
        /// Searches from priority 0 upward and, within a bucket, in array order, returning the
        /// first action whose recipe is the same reference; no match gives null.
        /// </summary>
        public TaskActionConfig FindMatchToRecipe(RecipeConfig p_recipeConfig)
        {
            for (int listIndex = 0; listIndex < m_taskActionsByPriority.Count; listIndex++)
            {
                for (int taskActionIndex = 0; taskActionIndex < m_taskActionsByPriority[listIndex].Count; taskActionIndex++)
                {
                    l_taskAction = m_taskActionsByPriority[listIndex][taskActionIndex];
                    if (p_recipeConfig == l_taskAction.recipe)
                    {
                        return l_taskAction;
                    }
                }
            }

            return null;
        }
    }
}
