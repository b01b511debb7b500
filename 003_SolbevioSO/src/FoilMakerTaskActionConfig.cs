/*
 * Foil-maker task action settings, plus two helpers that derive a produced card from its inputs.
 * One helper picks the output rarity from the rarities used. The other builds base attributes from
 * the highest value of each stat across the inputs. Both depend only on their arguments and the
 * serialized flag, with no other shared state.
 */
using Solbevio.Cards;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "FoilMaker", menuName = "ScriptableObjects/Task Actions/Foil Maker", order = 1)]
    public class FoilMakerTaskActionConfig : TaskActionConfig
    {
        [SerializeField]
        private bool m_needFoilToReturnGolden;

        /// <summary>
        /// SHINY among the inputs yields GOLDEN, unless m_needFoilToReturnGolden is set; then
        /// GOLDEN also needs a FOIL, and otherwise SHINY comes back. Without SHINY the result is
        /// always FOIL. Example with the flag set: [SHINY, FOIL] gives GOLDEN, [SHINY] gives SHINY,
        /// [FOIL, FOIL] gives FOIL.
        /// </summary>
        public CardRarity GetGeneratedCardRarity(List<CardRarity> p_usedCardRarity)
        {
            if (p_usedCardRarity.Contains(CardRarity.SHINY))
            {
                if (m_needFoilToReturnGolden) 
                {
                    if (p_usedCardRarity.Contains(CardRarity.FOIL))
                    {
                        return CardRarity.GOLDEN;
                    }
                   
                    return CardRarity.SHINY;
                }

                return CardRarity.GOLDEN;
            }
            else
            {
                return CardRarity.FOIL;
            }
        }

        /// <summary>
        /// A null list gives null. Null entries are skipped, and an empty list returns the starting
        /// value unchanged.
        /// </summary>
        public Attributes GetGeneratedCardBaseAttribute(List<Attributes> p_attributes)
        {
            if (p_attributes == null) return null;

            // Each stat only rises when an entry is strictly higher, so attack values 3 and 7 end
            // at 7.
            Attributes return_attribute = new(0);

            for (int attributesIndex = 0; attributesIndex < p_attributes.Count; attributesIndex++)
            {
                if (p_attributes[attributesIndex] != null)
                {
                    if (p_attributes[attributesIndex].attack > return_attribute.attack)
                    {
                        return_attribute.attack = p_attributes[attributesIndex].attack;
                    }

                    if (p_attributes[attributesIndex].combatSpeed > return_attribute.combatSpeed)
                    {
                        return_attribute.combatSpeed = p_attributes[attributesIndex].combatSpeed;
                    }

                    if (p_attributes[attributesIndex].defense > return_attribute.defense)
                    {
                        return_attribute.defense = p_attributes[attributesIndex].defense;
                    }

                    if (p_attributes[attributesIndex].health > return_attribute.health)
                    {
                        return_attribute.health = p_attributes[attributesIndex].health;
                    }

                    if (p_attributes[attributesIndex].taskSpeed > return_attribute.taskSpeed)
                    {
                        return_attribute.taskSpeed = p_attributes[attributesIndex].taskSpeed;
                    }

                    if (p_attributes[attributesIndex].criticalChance > return_attribute.criticalChance)
                    {
                        return_attribute.criticalChance = p_attributes[attributesIndex].criticalChance;
                    }
                }
            }

            return return_attribute;
        }
    }
}
