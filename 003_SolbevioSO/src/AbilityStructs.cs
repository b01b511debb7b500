/*
 * Serializable value pairs that tie ability configs either to a card config or to a level; the
 * plural form groups several abilities under one level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [Serializable]
    public struct AbilityReference
    {
        public CardDataConfig cardDataConfig;
        public AbilityConfig AbilityConfig;
    }

    [Serializable]
    public struct AbilityInLevel
    {
        public AbilityConfig ability;
        public int level;
    }

    [Serializable]
    public struct AbilitiesInLevel
    {
        public List<AbilityConfig> abilities;
        public int level;
    } 
}
