/*
 * Base task action: an execution priority and the recipe it is matched by.
 */
using UnityEngine;

namespace Solbevio.SO
{
    public class TaskActionConfig : ScriptableObject
    {
        public int executionPriority;
        public RecipeConfig recipe;
    }
}
