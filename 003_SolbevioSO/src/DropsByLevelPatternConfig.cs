using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Pattern of cards that will be dropped by a Solbevio either from wild encounters or defeating enemies
    /// </summary>
    [CreateAssetMenu(fileName = "DropsPattern", menuName = "ScriptableObjects/Battle/Drops Pattern", order = 2)]
    public class DropsByLevelPatternConfig : ScriptableObject
    {

        /// <summary>
        /// Must be sorted by ascending level and hold at least one group, or the index lookup
        /// fails.
        /// </summary>
        public CardDataGroup[] groups;

        private int l_index;

        /// <summary>
        /// Finds the proper group of cards to work with basing the search on what solbevio level it is
        /// </summary>
        /// <param name="p_level"></param>
        /// <returns>The cards to drop</returns>
        public RandomCard[] GetDropsForLevel(int p_level)
        {
            // Keeps the last group whose level does not exceed p_level; with levels 1, 5, 10 and
            // p_level 7 the group at 5 is used. Below the first level, group 0 is still used.
            l_index = 0;
            for (int i = 0; i < groups.Length; ++i)
            {
                if (p_level < groups[i].level)
                    break;
                l_index = i;
            }

            return groups[l_index].randomCardsData;
        }

        public RandomCard[] GetDropsForNextLevel(int p_level)
        {
            l_index = 0;
            for (int i = 0; i < groups.Length; ++i)
            {
                if (p_level < groups[i].level)
                    break;

                // Picks the group after the matching one, clamped to the last; with levels 1, 5,
                // 10 and p_level 7 the group at 10 is returned.
                if (i + 1 < groups.Length)
                {
                    l_index = i + 1;
                }
                else
                {
                    l_index = i;
                }                    
            }
            return groups[l_index].randomCardsData;
        }
    }
}
