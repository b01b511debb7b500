/*
 * A recipe that links a breeding building card to a list of egg cards and picks an egg by element.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Defines the breeding recipes which create random Solbevio eggs
    /// </summary>
    [CreateAssetMenu(fileName = "Recipe", menuName = "ScriptableObjects/Card Producers/Breeding Recipe", order = 2)]
    public class BreedingRecipeConfig : RecipeConfig
    {
        public CardDataConfig m_breedingBuilding;
        public List<CardDataConfig> m_eggs = new List<CardDataConfig>();

        /// <summary>
        /// Returns the first egg whose Element matches, otherwise the first egg, so m_eggs needs at
        /// least one entry.
        /// </summary>
        public CardDataConfig GetEgg(Element p_element)
        {
            for (int i = 0; i < m_eggs.Count; ++i)
                if (m_eggs[i].Element == p_element)
                    return m_eggs[i];

            return m_eggs[0];
        }

    }
}
