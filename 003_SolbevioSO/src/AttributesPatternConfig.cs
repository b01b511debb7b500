using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Pattern of attributes a card will gain after every level up
    /// </summary>
    [CreateAssetMenu(fileName = "AttributesPattern", menuName = "ScriptableObjects/Battle/Attributes Pattern", order = 1)]
    public class AttributesPatternConfig : ScriptableObject
    {
        /// <summary>
        /// Indexed by level; the array holds one entry per level.
        /// </summary>
        public Attributes[] attributesPerLevel;
    }
}
