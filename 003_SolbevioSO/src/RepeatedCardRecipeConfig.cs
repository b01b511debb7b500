/*
 * Recipe asset that triggers when enough copies of one card are present. GetCardConfigToUse counts
 * each config whose tag fits the trigger mask and returns a config whose count reaches
 * cardsCountToTriggerRecipe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "Recipe", menuName = "ScriptableObjects/Card Producers/Repeated Cards Recipe", order = 2)]
    public class RepeatedCardRecipeConfig : RecipeConfig
    {
        [Header("Repeated Cards")]
        public int cardsCountToTriggerRecipe;
        public CardTag cardTagToTriggerRecipe;
        
        private Dictionary<CardDataConfig, int> l_repeatedCards = new Dictionary<CardDataConfig, int>();
        private IEnumerator<KeyValuePair<CardDataConfig, int>> l_repeatedEnumerator;

        public CardDataConfig GetCardConfigToUse(List<CardDataConfig> p_cards)
        {
            // The dictionary is a field reused on every call, so it is cleared first to drop
            // counts from the previous stack.
            l_repeatedCards.Clear();
            for (int i = 0; i < p_cards.Count; i++)
            {
                // HasFlag passes only when every bit of the card's tag is also set in the trigger
                // mask. A card whose tag is zero always passes.
                if (!cardTagToTriggerRecipe.HasFlag(p_cards[i].Tag))
                {
                    continue;
                }
                
                if (l_repeatedCards.ContainsKey(p_cards[i]))
                {
                    l_repeatedCards[p_cards[i]] += 1;
                    continue;
                }

                l_repeatedCards.Add(p_cards[i], 1);
            }

            // Example: with counts A:2 and B:3 and a threshold of 3, B is returned. If several
            // configs qualify, the choice follows dictionary enumeration order. An empty list
            // returns null.
            l_repeatedEnumerator = l_repeatedCards.GetEnumerator();
            while (l_repeatedEnumerator.MoveNext())
            {
                if (l_repeatedEnumerator.Current.Value >= cardsCountToTriggerRecipe)
                {
                    return l_repeatedEnumerator.Current.Key;
                }
            }

            return null;
        }
    }
}
