/*
 * Base condition asset whose Result is always true; subclasses override it and may read m_invert
 * to flip their answer.
 */
using UnityEngine;

namespace Solbevio.SO
{
    public class ConditionConfig : ScriptableObject
    {
       [Header("Mark this checkbox to invert the condition result.")]
       [SerializeField] protected bool m_invert;

       public virtual bool Result()
       {
          return true;
       }
    }
}
