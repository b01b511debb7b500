/*
 * Effect asset that grants permanent attribute values. GetAttribute reports a single attribute by
 * checking the fields in a fixed order.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_GetPermanentAttribute",
    menuName = "ScriptableObjects/Effects/Get Permanent Attribute")]
    public class GetPermanentAttributeEffectConfig : EffectConfig
    {
        public Attributes attribute;

        /// <summary>
        /// Returns the first non-zero field in the order health, task speed, attack, combat speed,
        /// defense. With attack 5 and defense 3 it returns Attack; if all are zero it returns None.
        /// </summary>
        public override Attribute GetAttribute()
        {
            if (attribute.health != 0)
            {
                return Attribute.Health;
            }
            else if (attribute.taskSpeed != 0)
            {
                return Attribute.TaskSpeed;
            }
            else if (attribute.attack != 0)
            {
                return Attribute.Attack;
            }
            else if (attribute.combatSpeed != 0)
            {
                return Attribute.CombatSpeed;
            }
            else if (attribute.defense != 0)
            {
                return Attribute.Defense;
            }

            return Attribute.None;
        }
    }
}
