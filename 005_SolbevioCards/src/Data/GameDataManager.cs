/*
 * Keeps the player's progress for the current save slot in memory: known and new recipes, seen
 * cards, the cards each pack and each school has revealed, adventure points, the idea card chance
 * and the final-boss flag. Gameplay code changes these through the public methods, and the
 * OnAddRecipe, OnAddEqualRecipe and OnAddApPoints actions let listeners react after a change. As
 * an ISaveAndLoad with LoadOrder 0, SaveHandlerManager calls Save, which writes each field under
 * its own key, and runs Load among the loads of order 0. OnAwake sets the starting values, so a
 * slot without a save keeps them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Data
{
    /// <summary>
    /// What the player has found so far in this save: known and new recipes, seen cards, the cards
    /// each pack has revealed, school results, adventure points, the idea card chance and the end
    /// of the game.
    /// </summary>
    public class GameDataManager : Singleton<GameDataManager>, ISaveAndLoad
    {
        [Header("Catalogues")]
        [SerializeField] private SchoolsCatalogueConfig m_schoolsCatalogue;
        [SerializeField] private EqualRecipesConfig m_equalRecipes;

        [Header("Settings")]
        [SerializeField] private int m_initialAdventurePoints = 0;
        /// <summary>
        /// Percent, 0 to 100, of a pack slot giving an idea card.
        /// </summary>
        [SerializeField] private int m_initialIdeaCardSpawnChance = 0;
        /// <summary>
        /// This is in percentage points. For example, with a start of 0 and a step of 5, twenty
        /// calls to IncrementIdeaCardSpawnChance reach 100, and later calls stay at 100.
        /// </summary>
        [SerializeField] private int m_ideaCardSpawnChanceIncrement = 5;

        private List<RecipeConfig> m_knownRecipes = new List<RecipeConfig>();
        /// <summary>
        /// AddRecipe puts a recipe into both lists. RemoveFromNewRecipes takes it out of this one
        /// only, so the recipe stays known but is no longer new.
        /// </summary>
        private List<RecipeConfig> m_newRecipes = new List<RecipeConfig>();
        private List<CardDataConfig> m_seenCards = new List<CardDataConfig>();
        /// <summary>
        /// A pack gets an entry only when it reveals its first card. PackKnowsCard treats a pack
        /// with no entry as knowing nothing.
        /// </summary>
        private Dictionary<PackDataConfig, List<CardDataConfig>> m_packKnownCards = new Dictionary<PackDataConfig, List<CardDataConfig>>();
        private Dictionary<RecipeConfig, List<CardDataConfig>> m_knownSchoolResults = new Dictionary<RecipeConfig, List<CardDataConfig>>();
        private int m_adventurePoints;
        private int m_ideaCardSpawnChance;
        private bool m_defeatedFinalBoss;

        public Action<RecipeConfig> OnAddRecipe;
        /// <summary>
        /// Raised for each recipe that counts as equal to a newly added one and is added with it.
        /// </summary>
        public Action<RecipeConfig> OnAddEqualRecipe;
        public Action OnAddApPoints;

        public List<RecipeConfig> KnownRecipes => m_knownRecipes;
        public int AdventurePoints => m_adventurePoints;
        public int CurrentIdeaCardSpawnChance => m_ideaCardSpawnChance;
        public bool HasGameEnded => m_defeatedFinalBoss;

        public int LoadOrder => 0;

        /// <summary>
        /// These values hold until Load replaces them, and Load does so only when the slot has the
        /// KNOWN_RECIPES key.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();
            m_adventurePoints = m_initialAdventurePoints;
            m_ideaCardSpawnChance = m_initialIdeaCardSpawnChance;
        }

        #region Recipes

        public bool ContainsRecipe(RecipeConfig p_recipe)
        {
            return m_knownRecipes.Contains(p_recipe);
        }

        public bool IsNewRecipe(RecipeConfig p_recipe)
        {
            return m_newRecipes.Contains(p_recipe);
        }

        public void RemoveFromNewRecipes(RecipeConfig p_recipe)
        {
            m_newRecipes.Remove(p_recipe);
        }

        /// <summary>
        /// Adds the recipe as known and new, and with it every recipe that counts as equal to it.
        /// A recipe already known is left alone.
        /// </summary>
        public void AddNewRecipe(RecipeConfig p_recipe)
        {
            // When the recipe is already known, the method returns here, so no action is raised
            // and the equal groups are not searched again.
            if (p_recipe == null || !AddRecipe(p_recipe))
            {
                return;
            }

            OnAddRecipe?.Invoke(p_recipe);

            if (m_equalRecipes == null)
            {
                return;
            }

            // A recipe can sit in several groups, and each of those groups is added. Only one
            // level is followed: recipes sharing a group with an added equal recipe, but not with
            // p_recipe, are not added.
            for (int i = 0; i < m_equalRecipes.m_equalRecipes.Count; i++)
            {
                List<RecipeConfig> l_group = m_equalRecipes.m_equalRecipes[i].recipes;

                if (l_group == null || !l_group.Contains(p_recipe))
                {
                    continue;
                }

                for (int j = 0; j < l_group.Count; j++)
                {
                    // p_recipe is in its own group but is already known, so AddRecipe returns
                    // false for it and no action fires for it. Example: group {A, B, C} with B
                    // already known, and A added: only C raises OnAddEqualRecipe.
                    if (l_group[j] != null && AddRecipe(l_group[j]))
                    {
                        OnAddEqualRecipe?.Invoke(l_group[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the recipe was not known before. Callers use this to decide
        /// whether to raise their actions, so a recipe never fires twice.
        /// </summary>
        private bool AddRecipe(RecipeConfig p_recipe)
        {
            if (m_knownRecipes.Contains(p_recipe))
            {
                return false;
            }

            m_knownRecipes.Add(p_recipe);
            m_newRecipes.Add(p_recipe);
            return true;
        }

        #endregion

        #region Cards

        public void RegisterSeenCard(CardDataConfig p_card)
        {
            if (p_card != null && !m_seenCards.Contains(p_card))
            {
                m_seenCards.Add(p_card);
            }
        }

        public bool HasSeenCard(CardDataConfig p_card)
        {
            return m_seenCards.Contains(p_card);
        }

        /// <summary>
        /// Records that the pack revealed the card.
        /// </summary>
        public void AddKnownCard(PackDataConfig p_pack, CardDataConfig p_card)
        {
            if (p_pack == null || p_card == null)
            {
                return;
            }

            if (!m_packKnownCards.TryGetValue(p_pack, out List<CardDataConfig> l_cards))
            {
                l_cards = new List<CardDataConfig>();
                m_packKnownCards.Add(p_pack, l_cards);
            }

            if (!l_cards.Contains(p_card))
            {
                l_cards.Add(p_card);
            }
        }

        public bool PackKnowsCard(PackDataConfig p_pack, CardDataConfig p_card)
        {
            return p_pack != null && m_packKnownCards.TryGetValue(p_pack, out List<CardDataConfig> l_cards) && l_cards.Contains(p_card);
        }

        /// <summary>
        /// True when any pack has revealed the card.
        /// </summary>
        public bool HasKnownCard(CardDataConfig p_card)
        {
            // Searches every pack's list, so the cost grows with the number of packs and cards.
            foreach (List<CardDataConfig> l_cards in m_packKnownCards.Values)
            {
                if (l_cards.Contains(p_card))
                {
                    return true;
                }
            }

            return false;
        }

        public void IncrementIdeaCardSpawnChance()
        {
            m_ideaCardSpawnChance = Mathf.Min(100, m_ideaCardSpawnChance + m_ideaCardSpawnChanceIncrement);
        }

        public void ResetIdeaCardSpawnChance()
        {
            // This goes back to the inspector's starting value, which is not necessarily zero.
            m_ideaCardSpawnChance = m_initialIdeaCardSpawnChance;
        }

        #endregion

        #region Schools

        public bool IsAnySchool(RecipeConfig p_recipe)
        {
            return m_schoolsCatalogue != null && m_schoolsCatalogue.AllSchools.Contains(p_recipe);
        }

        /// <summary>
        /// True when the card is one of the school's card results.
        /// </summary>
        public bool IsSchoolRelatedResult(RecipeConfig p_school, CardDataConfig p_card)
        {
            // A null school or a null card gives false without calling CanResultIn.
            return p_school != null && p_card != null && p_school.CanResultIn(p_card);
        }

        public void RegisterKnownSchoolResult(RecipeConfig p_school, CardDataConfig p_card)
        {
            if (!m_knownSchoolResults.TryGetValue(p_school, out List<CardDataConfig> l_cards))
            {
                l_cards = new List<CardDataConfig>();
                m_knownSchoolResults.Add(p_school, l_cards);
            }

            if (!l_cards.Contains(p_card))
            {
                l_cards.Add(p_card);
            }
        }

        /// <summary>
        /// True when any school has already given the card.
        /// </summary>
        public bool SchoolResultIsKnown(CardDataConfig p_card)
        {
            // The search covers every school, so a card that one school gave counts as known for
            // every other school too.
            foreach (List<CardDataConfig> l_cards in m_knownSchoolResults.Values)
            {
                if (l_cards.Contains(p_card))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A school is finished once every card it can give is known.
        /// </summary>
        public bool IsFinishedSchool(RecipeConfig p_school)
        {
            if (p_school == null)
            {
                return false;
            }

            // Only RandomCard results with a card set are checked, and other reward kinds are
            // ignored, so a school with none of these results counts as finished. Example: for
            // results [RandomCard X, RandomCard Y] with X known and Y not, the method returns
            // false.
            RandomRewardBase[] l_results = p_school.Results;

            for (int i = 0; i < l_results.Length; i++)
            {
                if (l_results[i] is RandomCard l_randomCard && l_randomCard.m_cardDataConfig != null && !SchoolResultIsKnown(l_randomCard.m_cardDataConfig))
                {
                    return false;
                }
            }

            return true;
        }

        public CardDataConfig GetFinishedSchoolResult()
        {
            return m_schoolsCatalogue != null ? m_schoolsCatalogue.FinishedSchoolCardConfig : null;
        }

        #endregion

        #region Adventure points and end

        public void AddAdventurePoints(int p_amount)
        {
            // The amount is not clamped, so a negative amount lowers the points. The action fires
            // for any amount, zero included.
            m_adventurePoints += p_amount;
            OnAddApPoints?.Invoke();
        }

        public void SetDefeatedFinalBoss(bool p_defeated)
        {
            m_defeatedFinalBoss = p_defeated;
        }

        #endregion

        #region Save & Load

        /// <summary>
        /// Each write goes through SaveHandlerManager.Save. A write error there is logged and
        /// flagged by the manager and does not reach this method, so the remaining keys are still
        /// written. Keys must match those read in Load.
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save("KNOWN_RECIPES", m_knownRecipes);
            SaveHandlerManager.Instance.Save("NEW_RECIPES", m_newRecipes);
            SaveHandlerManager.Instance.Save("SEEN_CARDS", m_seenCards);
            SaveHandlerManager.Instance.Save("PACK_KNOWN_CARDS", m_packKnownCards);
            SaveHandlerManager.Instance.Save("KNOWN_SCHOOL_RESULTS", m_knownSchoolResults);
            SaveHandlerManager.Instance.Save("ADVENTURE_POINTS", m_adventurePoints);
            SaveHandlerManager.Instance.Save("IDEA_CARD_SPAWN_CHANCE", m_ideaCardSpawnChance);
            SaveHandlerManager.Instance.Save("DEFEATED_FINAL_BOSS", m_defeatedFinalBoss);
        }

        public IEnumerator Load()
        {
            // KNOWN_RECIPES serves as the marker for the whole group. Without it, nothing is
            // loaded and every field keeps its current value. With it, each other key is loaded
            // only if present, and a missing key leaves its field unchanged.
            if (SaveHandlerManager.Instance.HasKey("KNOWN_RECIPES"))
            {
                SaveHandlerManager.Instance.Load("KNOWN_RECIPES", ref m_knownRecipes);
                SaveHandlerManager.Instance.Load("NEW_RECIPES", ref m_newRecipes);
                SaveHandlerManager.Instance.Load("SEEN_CARDS", ref m_seenCards);
                SaveHandlerManager.Instance.Load("PACK_KNOWN_CARDS", ref m_packKnownCards);
                SaveHandlerManager.Instance.Load("KNOWN_SCHOOL_RESULTS", ref m_knownSchoolResults);
                SaveHandlerManager.Instance.Load("ADVENTURE_POINTS", ref m_adventurePoints);
                SaveHandlerManager.Instance.Load("IDEA_CARD_SPAWN_CHANCE", ref m_ideaCardSpawnChance);
                SaveHandlerManager.Instance.Load("DEFEATED_FINAL_BOSS", ref m_defeatedFinalBoss);
            }

            // This yields one frame. The manager waits for this enumerator, so the next load
            // starts a frame later.
            yield return null;
        }

        #endregion
    }
}
