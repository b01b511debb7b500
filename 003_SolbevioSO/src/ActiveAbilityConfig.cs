/*
 * Extends the ability data with a cooldown time and a flag restricting use to combat; name,
 * effects and icon come from AbilityConfig.
 */
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// The config used for active abilities
    /// </summary>
    [CreateAssetMenu(fileName = "CFG_Ability_Active_", menuName = "ScriptableObjects/Abilities/Active Ability", order = 1)]
    public class ActiveAbilityConfig : AbilityConfig
    {
        #region CONFIGURATION

        public float cooldownTime;
        public bool isUsableInCombatOnly;

        #endregion CONFIGURATION
    }
}
