/*
 * Effect asset giving extra damage against soot, either as a flat bonus or as a 0–1 percentage. A
 * private mode chooses between them, and ByPercentage exposes that mode.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "CFG_Effect_IncreaseDamageAgainstSoot",
    menuName = "ScriptableObjects/Effects/Increase Damage Against Soot")]
    public class IncreaseDamageAgainstSootEffectConfig : EffectConfig
    {
        private enum IncreaseType
        {
            BONUS,
            PERCENTAGE
        }

        [SerializeField]
        private IncreaseType m_increaseType = IncreaseType.BONUS;

        /// <summary>
        /// ShowIf only hides the unused field in the inspector. Both values stay serialized, and
        /// ByPercentage decides which one GetAmount reports.
        /// </summary>
        [field: SerializeField, ShowIf(nameof(m_increaseType), IncreaseType.BONUS)]
        public int DamageBonus { get; private set; }

        [field: SerializeField, ShowIf(nameof(m_increaseType), IncreaseType.PERCENTAGE), Min(0), MaxValue(1)]
        public float DamageIncreasePercentage { get; private set; }

        public bool ByPercentage => m_increaseType == IncreaseType.PERCENTAGE;

        /// <summary>
        /// The percentage is returned as the raw fraction, so 0.25 reads "0.25", not "25".
        /// </summary>
        public override string GetAmount()
        {
            if (!ByPercentage) { return DamageBonus.ToString(); }

            return DamageIncreasePercentage.ToString();
        }
    }
}
