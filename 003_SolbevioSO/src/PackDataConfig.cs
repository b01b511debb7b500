using System.Collections.Generic;
using System.Linq;
using Solbevio.Adaptors;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// This is used to configure the pack that is created when an event causes a CraftingPack to spawn
    /// Make sure to balance it well
    /// </summary>

    [CreateAssetMenu(fileName = "PackData", menuName = "ScriptableObjects/Card Producers/Pack Data", order = 0)]
    public class PackDataConfig : ScriptableObject
    {
        public LocalizedString newTitle;
        public Texture graphic;
        public int cardsQuantity;
        public bool sequential;
        public RandomReward[] packCards;
        
        private List<RandomReward> l_validBlueprints = new List<RandomReward>();
        private bool l_shouldSpawnIdeaCard;

        [Header("Info Cards")] public int packsCountToSpawnInfoCard;
        [HideInInspector] public List<CardDataConfig> infoCards = new();

        public static System.Action<PackDataConfig, CardDataConfig> RegisterRevealedCard;

        public List<RandomReward> GetRewards(RandomReward[] p_possibleRewards, int p_quantity, bool p_sequential,
            int p_currentIdeaCardSpawnChance, List<CardDataConfig> p_unrevealedIdeas, bool p_firstBoughtPack, CardDataConfig p_firstIdeaCard = null)
        {
            // An idea card can only be rolled when the chance beats a 0-99 roll, some idea is
            // still unrevealed, and this is not the first bought pack; a chance of 100 or more
            // always passes.
            l_shouldSpawnIdeaCard = p_currentIdeaCardSpawnChance >= Random.Range(0, 100) && p_unrevealedIdeas.Count > 0
                                    && !p_firstBoughtPack;

            // iterating through the packs, dismiss blueprint configs that are not in an unrevealed idea list
            // (because the player should loot ideas AFTER open a pack)
            l_validBlueprints.Clear();

            // Every blueprint gets its chance zeroed so random filling never picks it; the ones
            // matching unrevealed ideas are kept aside for the idea roll. This writes into the
            // passed array, so the zeroed chances stay on those entries after the call.
            for (int i = 0; i < p_possibleRewards.Length; i++)
            {
                if (p_possibleRewards[i].rewardData is BlueprintCardDataConfig blueprint)
                {
                    if (p_unrevealedIdeas.Contains(blueprint))
                    {
                        l_validBlueprints.Add(p_possibleRewards[i]);
                    }

                    p_possibleRewards[i].chance = 0;
                }
            }

            List<RandomReward> results = new List<RandomReward>();
            List<RandomReward> alwaysDropCards = new List<RandomReward>();

            // Always-drop entries are added up front and only when their condition is absent or
            // passes; they count against the requested quantity.
            for (int i = 0; i < p_possibleRewards.Length; i++)
            {
                if (p_possibleRewards[i].alwaysDrop)
                {
                    if(p_possibleRewards[i].condition == null || p_possibleRewards[i].condition.Result())
                    {
                        alwaysDropCards.Add(p_possibleRewards[i]);
                    }
                }
            }

            results.AddRange(alwaysDropCards);

            // This can go to zero or below when always-drop entries meet or exceed the quantity,
            // in which case nothing random is added. Example: quantity 5 with 2 always-drop leaves
            // 3 random slots.
            int randomProbabilityQuantity = p_quantity - alwaysDropCards.Count;

            // adding bonus card if it should spawn
            if (l_shouldSpawnIdeaCard && randomProbabilityQuantity > 0 && l_validBlueprints.Count > 0)
            {
                // Random.Range with int bounds excludes the upper bound, so any index in the list
                // can be picked.
                RandomReward randomReward = l_validBlueprints[Random.Range(0, l_validBlueprints.Count)];
                results.Add(randomReward);
                RegisterRevealedCard?.Invoke(this, (CardDataConfig)randomReward.rewardData);
                randomProbabilityQuantity--;
            }
            // forcing first card on first bought pack from shop to be idea
            if (p_firstBoughtPack && p_firstIdeaCard != null)
            {
                // On the first bought pack the given idea card is added directly, even if the slot
                // count is already zero.
                RandomReward repeatedCraftBonusCard = new RandomReward
                {
                    rewardData = p_firstIdeaCard
                };
                results.Add(repeatedCraftBonusCard);
                RegisterRevealedCard?.Invoke(this, p_firstIdeaCard);
                randomProbabilityQuantity--;
            }

            // Returning here skips both the shuffle and moving the first idea card to the end.
            if (randomProbabilityQuantity <= 0) return results;

            if (p_sequential)
            {
                List<RandomReward> sequence = new List<RandomReward>();

                // Sequential mode walks the first entries up to the quantity and keeps those whose
                // condition passes, so fewer cards than requested can come out. The sequence is
                // added after the always-drop and idea cards gathered above.
                for (int i = 0; i < p_quantity; i++)
                {
                    if(i >= p_possibleRewards.Length) break;

                    if(p_possibleRewards[i].condition == null || p_possibleRewards[i].condition.Result())
                    {
                        sequence.Add(p_possibleRewards[i]);
                    }
                }
                sequence.Reverse();

                results.AddRange(sequence);
            }
            else
            {
                // fill the rest by chance
                for (int i = 0; i < randomProbabilityQuantity; i++)
                {
                    RandomReward resultCard = RandomReward.RandomizeAmong(p_possibleRewards);

                    int j = 0;

                    // Entries that are always-drop, failing their condition, or at zero chance are
                    // rerolled at most 100 times. If none is valid by then, the last pick is added
                    // anyway.
                    while ((resultCard.alwaysDrop ||
                           (resultCard.condition != null && !resultCard.condition.Result() || resultCard.chance <= 0f))
                           && j < 100)
                    {
                        resultCard = RandomReward.RandomizeAmong(p_possibleRewards);
                        j++;
                    }

                    results.Add(resultCard);
                }

                // Shuffling by random sort keys mixes the bonus and always-drop cards in with the
                // random ones.
                results = results.OrderBy(_ => Random.value).ToList();
            }

            // The first idea card is moved to the end of the list; only its first match is moved.
            if (p_firstBoughtPack)
            {
                for(int i = 0; i < results.Count; i++)
                {
                    if (results[i].rewardData == p_firstIdeaCard)
                    {
                        var firstIdeaCard = results[i];
                        results. RemoveAt(i);
                        results.Add(firstIdeaCard);
                        break;
                    }
                }
            }

            return results;
        }
    }
}
