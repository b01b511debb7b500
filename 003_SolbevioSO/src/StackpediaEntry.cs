/*
 * Serializable record of what the player knows about one card. It holds seen, unlocked and
 * captured flags, which rarities were obtained, and per-ability and per-habitat unlock lists. The
 * text properties turn this record into display strings and show anything still locked as "???".
 * Both constructors build the ability list from the card's levels with every ability locked. This
 * class's methods only ever set flags to true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [Serializable]
    public class StackpediaEntry
    {
        /// <summary>
        /// Can be any card config, but ability lists are only filled for BattleCardDataConfig cards
        /// tagged Solbevio.
        /// </summary>
        public CardDataConfig battleCardConfig;

        public bool isUnlocked;
        public bool alreadyBeenSeen;
        public bool hasBeenCaptured;
        public bool hasFoil;
        public bool hasShiny;
        public bool hasGolden;

        public List<AbilityInStackpedia> abilities = new List<AbilityInStackpedia>();

        public List<Habitat> habitats = new List<Habitat>();

        public String SolbevioNameText
        {
            get
            {
                // Checked first, so a locked entry never reads battleCardConfig.
                if (!isUnlocked)
                {
                    return "???";
                }

                return battleCardConfig.NewCardName;
            }
        }

        /// <summary>
        /// Joins names with ", " and puts "???" in place of locked ones, so an unlocked A followed
        /// by a locked ability reads "A, ???". An empty list gives an empty string.
        /// </summary>
        public String AbilitiesText
        {
            get
            {
                string return_value = "";

                for (int abilityIndex = 0; abilityIndex < abilities.Count; abilityIndex++)
                {
                    if (abilityIndex != 0)
                    {
                        return_value += ", ";
                    }

                    if (abilities[abilityIndex].isUnlocked)
                    {
                        return_value += abilities[abilityIndex].ability.AbilityName;
                    }
                    else
                    {
                        return_value += "???";
                    }
                }

                return return_value;
            }
        }

        public String HabitatsText
        {
            get
            {
                // Unlike AbilitiesText, an empty list gives a fixed message rather than an empty
                // string.
                if (habitats.Count == 0)
                {
                    return "No record.";
                }

                string return_value = "";

                for (int habitatIndex = 0; habitatIndex < habitats.Count; habitatIndex++)
                {
                    if (habitatIndex != 0)
                    {
                        return_value += ", ";
                    }

                    if (habitats[habitatIndex].isUnlocked)
                    {
                        return_value += habitats[habitatIndex].route.FormatedRouteName;
                    }
                    else
                    {
                        return_value += "???";
                    }
                }

                return return_value;
            }
        }

        /// <summary>
        /// Gathers abilities from every level in order; duplicates are kept. Returns an empty list for cards
        /// without the Solbevio tag, and the cast assumes that tag only goes on
        /// BattleCardDataConfig.
        /// </summary>
        private List<AbilityConfig> AbilityConfigs
        {
            get
            {
                if (battleCardConfig != null && battleCardConfig.Tag == CardTag.Solbevio)
                {
                    // A new list is built on every read, so the constructor loops rebuild it for
                    // each Count check and each item.
                    List<AbilityConfig> return_value = new List<AbilityConfig>();

                    for (int i = 0; i < (battleCardConfig as BattleCardDataConfig).AbilitiesInLevels.Count; i++)
                    {
                        return_value.AddRange((battleCardConfig as BattleCardDataConfig).AbilitiesInLevels[i].abilities);
                    }

                    return return_value;
                }

                return new List<AbilityConfig>();
            }
        }

        /// <summary>
        /// Copies only the card and the habitat routes. Abilities are rebuilt from the card rather
        /// than taken from the source, every ability and habitat starts locked, and flags such as
        /// isUnlocked are not carried over. Cards that are not BattleCardDataConfig get no
        /// abilities and no habitats.
        /// </summary>
        public StackpediaEntry(StackpediaEntry p_stackpediaEntry)
        {
            battleCardConfig = p_stackpediaEntry.battleCardConfig;

            if (battleCardConfig is BattleCardDataConfig)
            {
                for (int abilityIndex = 0; abilityIndex < AbilityConfigs.Count; abilityIndex++)
                {
                    abilities.Add(new AbilityInStackpedia { ability = AbilityConfigs[abilityIndex], isUnlocked = false });
                }

                for (int habitatIndex = 0; habitatIndex < p_stackpediaEntry.habitats.Count; habitatIndex++)
                {
                    habitats.Add(new Habitat { route = p_stackpediaEntry.habitats[habitatIndex].route, isUnlocked = false });
                }
            }
        }

        /// <summary>
        /// Builds a fresh entry for a card with locked abilities and an empty habitat list, which
        /// only the copy constructor or direct edits to the list fill.
        /// </summary>
        public StackpediaEntry(CardDataConfig p_card)
        {
            battleCardConfig = p_card;

            if (battleCardConfig is BattleCardDataConfig)
            {
                for (int abilityIndex = 0; abilityIndex < AbilityConfigs.Count; abilityIndex++)
                {
                    abilities.Add(new AbilityInStackpedia { ability = AbilityConfigs[abilityIndex], isUnlocked = false });
                }
            }
        }

        /// <summary>
        /// This setter and the ones below it only ever turn their flag on; nothing in this class
        /// turns one off.
        /// </summary>
        public void SetAlreadyBeenSeen()
        {
            alreadyBeenSeen = true;
        }

        public void UnlockEntry()
        {
            isUnlocked = true;
        }

        public void CaptureSolbevio()
        {
            hasBeenCaptured = true;
        }

        public void SetHasFoil()
        {
            hasFoil = true;
        }

        public void SetHasShiny()
        {
            hasShiny = true;
        }

        public void SetHasGolden()
        {
            hasGolden = true;
        }

        /// <summary>
        /// Unlocks every entry that matches by reference, so duplicates gathered from several
        /// levels all unlock; no match changes nothing.
        /// </summary>
        public void UnlockAbility(AbilityConfig p_ability)
        {
            for (int abilityIndex = 0; abilityIndex < abilities.Count; abilityIndex++)
            {
                if (abilities[abilityIndex].ability == p_ability)
                {
                    // Works in place because AbilityInStackpedia is a class, so list items are
                    // references rather than copies.
                    abilities[abilityIndex].isUnlocked = true;
                }
            }
        }

        public void UnlockAllAbilities()
        {
            for (int abilityIndex = 0; abilityIndex < abilities.Count; abilityIndex++)
            {
                abilities[abilityIndex].isUnlocked = true;
            }
        }

        /// <summary>
        /// Matches by reference and ignores the unlock state, so a locked habitat still counts.
        /// </summary>
        public bool HasHabitat(RouteDataConfig p_route)
        {
            if (p_route == null)
            {
                return false;
            }

            for (int habitatIndex = 0; habitatIndex < habitats.Count; habitatIndex++)
            {
                if (habitats[habitatIndex].route == p_route)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlocks only the first still-locked matching habitat, then stops. A null route, no
        /// match, or matches that are all unlocked already change nothing.
        /// </summary>
        public void TryUnlockHabitat(RouteDataConfig p_route)
        {
            if (p_route == null)
            {
                return;
            }

            for (int habitatIndex = 0; habitatIndex < habitats.Count; habitatIndex++)
            {
                if (!habitats[habitatIndex].isUnlocked && habitats[habitatIndex].route == p_route)
                {
                    habitats[habitatIndex].isUnlocked = true;

                    return;
                }
            }
        }
        
    }
    
    /// <summary>
    /// A class rather than a struct, so UnlockAbility and UnlockAllAbilities can flip isUnlocked
    /// through the list indexer.
    /// </summary>
    [Serializable]
    public class AbilityInStackpedia
    {
        public AbilityConfig ability;
        public bool isUnlocked;
    }

    /// <summary>
    /// Also a class, which TryUnlockHabitat relies on to change isUnlocked in place.
    /// </summary>
    [Serializable]
    public class Habitat
    {
        public RouteDataConfig route;
        public bool isUnlocked;
    }
}
