/*
 * Bit-flag set of stats, plus a serializable record giving one stat a display color and icon.
 */
using System;
using UnityEngine;

namespace Solbevio.SO
{
    [Flags]
    public enum Attribute
    {
        /// <summary>
        /// Each stat is one bit, so stats combine with OR: Health | Attack is 3.
        /// </summary>
        None = 0,
        Health = 1 << 0,
        Attack = 1 << 1,
        CombatSpeed = 1 << 2,
        TaskSpeed = 1 << 3,
        Defense = 1 << 4,
        Current_Health = 1 << 5,
        Critical_Chance = 1 << 6,
    }

    [Serializable]
    public struct AttributeData
    {
        public Attribute attribute;
        public Color color;
        public Sprite icon;
    }
}
