/*
 * Effect asset that only records the target from which soot is removed.
 */
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_Remove_Soot",
    menuName = "ScriptableObjects/Effects/Remove Soot")]
    public class RemoveSootEffectConfig : EffectConfig
    {
        public EffectTarget target;
    }
}
