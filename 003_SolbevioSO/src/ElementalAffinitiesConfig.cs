using Solbevio.Cards;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Defines the configuration for the elemental affinities
    /// </summary>
    [CreateAssetMenu(fileName = "ElementalAffinities", menuName = "ScriptableObjects/Battle/Elemental Affinities", order = 200)]
    public class ElementalAffinitiesConfig : ScriptableObject
    {
        /// <summary>
        /// One entry per affinity, consumed by battle logic.
        /// </summary>
        public Affinity[] affinities;
    }
}
