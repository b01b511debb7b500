/*
 * Serializable set holding one Vector2 pair of values for each of the six stats in Attributes.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [System.Serializable]
    public class AttributesRange
    {
        public Vector2 health;
        public Vector2 attack;
        public Vector2 combatSpeed;
        public Vector2 taskSpeed;
        public Vector2 defense;
        public Vector2 criticalChance;
    }
}
