using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Configuration that holds info how far a Solbevio can progress in level as you obtain badges.
    /// </summary>
    [CreateAssetMenu(fileName = "LevelCap", menuName = "ScriptableObjects/Battle/LevelCap", order = 2)]
    public class LevelCapConfig : ScriptableObject
    {
        [System.Serializable]
        private struct LevelCap
        {
            /// <summary>
            /// Minimum number of badges needed for this cap to apply.
            /// </summary>
            public int Badges;
            public int MaxLevel;
        }

        [SerializeField]
        private System.Collections.Generic.List<LevelCap> m_levelCap = null;
        
        /// <summary>
        /// Set at runtime and never serialised into the inspector.
        /// </summary>
        [HideInInspector]
        public int BadgesCount = 0;
        
        public bool CanLevelUp(int p_level)
        {
            for (int i = 0; i < m_levelCap.Count; ++i)
            {
                // Levelling is allowed if any entry whose badge requirement is met still has room;
                // the order of entries does not matter.
                if (BadgesCount >= m_levelCap[i].Badges && p_level < m_levelCap[i].MaxLevel)
                    return true;
            }
            return false;
        }
    }
}
