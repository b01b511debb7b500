/*
 * Effect asset holding weighted card drops; its getters expose drop details as display text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_DropCard_", menuName = "ScriptableObjects/Effects/Drop Card")]
    public class DropCardEffectConfig : EffectConfig
    {
        public  List<RandomCard> drops;
        public override string GetChance()
        {
            // The loop returns on its first pass, so only the first drop's chance is reported, as
            // a percentage: 0.3 gives "30". An empty list gives an empty string.
            for (int i = 0; i < drops.Count; i++)
            {
                return (drops[i].chance * 100).ToString();
            }

            return string.Empty;
        }
        
        public override string GetCreatedCardName()
        {
            // Names the first drop whose chance is exactly 1. Any lower chance, even 0.999, does
            // not count.
            for(int i = 0; i < drops.Count; i++)
            {
                if (drops[i].chance.Equals(1f))
                {
                    return (string)drops[i].m_cardDataConfig.NewCardName;
                }
            }
            
            return string.Empty;
        }
    }
}
