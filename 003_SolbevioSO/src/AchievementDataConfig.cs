using ES3Internal;
using NaughtyAttributes;
using Solbevio.Cards;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Data configuration for an achievement
    /// </summary>
    [CreateAssetMenu(fileName = "AchievementDataConfig", menuName = "ScriptableObjects/Achievement/Achievement Data Config")]
    public class AchievementDataConfig : ScriptableObject
    {
        #region CONFIGURATION

        /// <summary>
        /// Internal configuration for the type of the goal
        /// </summary>
        private enum AchievementGoalType
        {
            ANY,
            SPECIFIC,
            SPECIFIC_CONFIG
        }

        [Header("Config")]
        [SerializeField]
        private AchievementType m_type;
        [SerializeField]
        private string m_id;
        [SerializeField]
        private string m_statId;

        [Header("Goal")]
        [SerializeField]
        private AchievementGoalType m_goalType = AchievementGoalType.ANY;
        [SerializeField]
        [HideIf("m_goalType", AchievementGoalType.SPECIFIC_CONFIG)]
        private int m_achievementGoalValue = 1;
        [SerializeField]
        [ShowIf("m_goalType", AchievementGoalType.SPECIFIC_CONFIG)]
        private ScriptableObject m_achievementGoalConfig = null;

        /// <summary>
        /// These filters are shown only for capture and obtain achievements and are checked in
        /// PassedExtraOptions.
        /// </summary>
        [Header("Capture Extras")]
        [SerializeField]
        [ShowIf("ShowCaptureExtras")]
        private Element m_element = Element.None;
        [SerializeField]
        [ShowIf("ShowCaptureExtras")]
        private bool m_foil = false;
        [SerializeField]
        [ShowIf("ShowCaptureExtras")]
        private bool m_shiny = false;
        [SerializeField]
        [ShowIf("ShowCaptureExtras")]
        private bool m_legendary = false;

        #endregion CONFIGURATION


        #region PROPERTIES

        /// <summary>
        /// The current progress of the achievement
        /// </summary>
        private int m_achievementProgress = 0;
        /// <summary>
        /// The returned string from being loaded from the cloud
        /// </summary>
        private string m_loadedAchievedItems;
        /// <summary>
        /// The objects requried to obtain the achievement
        /// </summary>
        private System.Collections.Generic.List<ScriptableObject> m_achievedItems = new System.Collections.Generic.List<ScriptableObject>();
        /// <summary>
        /// The ids read from the loaded achieved items
        /// </summary>
        private System.Collections.Generic.List<string> l_ids = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Is the achievement completed?
        /// </summary>
        private bool m_completed;

        #endregion PROPERTIES


        #region EVENTS

        public System.Action<string, int> OnUpdateStat;
        public System.Action<string> OnUpdateCompletion;

        #endregion EVENTS


        #region GETTERS

        /// <summary>
        /// Should the extras (foil, shiny, legendary) be shown?
        /// </summary>
        private bool ShowCaptureExtras => m_type == AchievementType.OnCaptureSolbevio || m_type == AchievementType.OnObtainSolbevio;
        /// <summary>
        /// Does the achievement have extras?
        /// </summary>
        public bool HasExtras => m_foil || m_shiny;
        /// <summary>
        /// The type of the achievement
        /// </summary>
        public AchievementType Type => m_type;
        /// <summary>
        /// Is the achievement completed
        /// </summary>
        public bool Completed => m_completed;
        /// <summary>
        /// the achievement's ID
        /// </summary>
        public string ID => m_id;

        #endregion GETTERS


        /// <summary>
        /// Initialisation for the achievement, called when loading the cloud data
        /// </summary>
        public void LoadAchievementProgress()
        {
            // If we have a stat ID load it
            if (!string.IsNullOrEmpty(m_statId))
            {
                // Stat-backed progress is read first; SPECIFIC goals then overwrite it below.
                m_achievementProgress = SteamManager.GetAchievementStat(m_statId);
            }

            // If the goal is specific then load it
            if (m_goalType == AchievementGoalType.SPECIFIC)
            {
                // Should we clear our ids list
                if (string.IsNullOrEmpty(m_loadedAchievedItems))
                {
                    // An empty loaded string clears the ids, but m_achievedItems is not cleared
                    // here, so items from earlier loads stay.
                    l_ids.Clear();
                }
                else
                {
                    // Split the string if we have one.
                    l_ids = new System.Collections.Generic.List<string>(m_loadedAchievedItems.Split(','));
                }

                // Iterate through the ids and try to find the corresponding object from the ids
                for (int p = 0; p < l_ids.Count; ++p)
                {
                    // Ids that are blank, not numeric or not registered with the Easy Save
                    // reference manager are silently dropped.
                    if (string.IsNullOrEmpty(l_ids[p]) == false && long.TryParse(l_ids[p], out var id)
                        && GetObjectByReferenceID(id) is ScriptableObject dataConfig && dataConfig != null)
                    {
                        m_achievedItems.Add(dataConfig);
                    }
                }

                // Takes the larger of the locally restored item count and the platform stat, so
                // neither source can lower progress.
                m_achievementProgress = Mathf.Max(m_achievedItems.Count, SteamManager.GetAchievementStat(m_statId));

                if (string.IsNullOrEmpty(m_statId) == false)
                    OnUpdateStat?.Invoke(m_statId, m_achievementProgress);
            }
        }

        /// <summary>
        /// Do updates on the achievement, would be called when the given event is fired
        /// </summary>
        /// <param name="p_metadata">Metadata of the object to be used in the attempt to update the achievement</param>
        public virtual void UpdateProgress(AchievementMetadata p_metadata)
        {
            // If we have completed the achievement then do not bother updating it.
            if (Completed == true)
                return;

            // Events that fail the type-specific filters change nothing, not even the stat.
            if (PassedExtraOptions(p_metadata) == false)
                return;

            bool l_update = false;

            // If there is no specific goal then do simple incrementation
            if (m_goalType == AchievementGoalType.ANY)
            {
                // If the passed value is greater than 0 then we will add the value
                if (p_metadata.IntValue > 0)
                    m_achievementProgress += p_metadata.IntValue;
                // Otherwise just increment
                else
                    m_achievementProgress++;

                l_update = true;
            }

            // If we have a specific goal
            if (m_goalType == AchievementGoalType.SPECIFIC)
            {
                // If we are passing the config then compare each object to see if they are the same
                if (p_metadata.DataConfig != null)
                {
                    // Duplicates are ignored, so repeating the same config does not advance
                    // progress.
                    if (m_achievedItems.Contains(p_metadata.DataConfig) == false)
                    {
                        m_achievedItems.Add(p_metadata.DataConfig);
                        m_achievementProgress = m_achievedItems.Count;
                        l_update = true;
                    }
                }
                else
                {
                    // Without a config the passed value replaces progress outright rather than
                    // adding to it.
                    m_achievementProgress = p_metadata.IntValue;
                    l_update = true;
                }
            }

            // If we have a specific config goal then see if the passed config matches.
            if (m_goalType == AchievementGoalType.SPECIFIC_CONFIG && p_metadata.DataConfig == m_achievementGoalConfig)
            {
                m_achievementProgress++;
                l_update = true;
            }

            // Update the stat if we have one and we have updated.
            if (string.IsNullOrEmpty(m_statId) == false && l_update)
                OnUpdateStat?.Invoke(m_statId, m_achievementProgress);

            // Perform checks on if were completed or not.
            if (m_achievementProgress >= (m_goalType == AchievementGoalType.SPECIFIC_CONFIG ? 1 : m_achievementGoalValue))
            {
                m_completed = true;
                OnUpdateCompletion?.Invoke(m_id);
            }
        }

        /// <summary>
        /// Used to forcibly set the achievement to complete, used in dev tools.
        /// </summary>
        public void ForceCompletion()
        {
            // For SPECIFIC_CONFIG this still uses the goal value, which the inspector hides for
            // that type.
            m_achievementProgress = m_achievementGoalValue;
            m_completed = true;

            // Update the stat if we have one and we have updated.
            if (string.IsNullOrEmpty(m_statId) == false)
                OnUpdateStat?.Invoke(m_statId, m_achievementProgress);
            OnUpdateCompletion?.Invoke(m_id);
        }


        #region RAW BROKEN ACHIEVEMENTS

        /// <summary>
        /// Used to filter broken achievements as they require too specific an index to work with rarity
        /// </summary>
        /// <param name="p_metadata">Metadata to be filtered</param>
        /// <returns>True if we are passing something, false otherwise</returns>
        private bool PassedExtraOptions(AchievementMetadata p_metadata)
        {
            if (m_type == AchievementType.OnDiscoverRecipes)
            { 
                return IsValidRecipe(p_metadata);
            }

            if (m_type == AchievementType.OnObtainSolbevio || m_type == AchievementType.OnCaptureSolbevio)
            {
                bool l_passed = true;
                // Foil/Rainbow can only be true
                if (m_foil == true && p_metadata.Rarity != CardRarity.FOIL)
                    l_passed = false;

                // Shiny can only be true
                if (m_shiny == true && p_metadata.Rarity != CardRarity.SHINY)
                    l_passed = false;

                // If there is an element then make sure this card matches
                if (m_element != Element.None && p_metadata.Element != m_element)
                    l_passed = false;

                // Only pass if we are legendary
                if (m_legendary == true && p_metadata.IsCapturableStacka == false)
                    l_passed = false;

                return l_passed;
            }

            return true;
        }

        /// <summary>
        /// Check if the achievements recipe is valid or not
        /// </summary>
        /// <param name="p_metadata">The metadata used for the recipe</param>
        /// <returns>True if we can pass the recipe, false if not</returns>
        public bool IsValidRecipe(AchievementMetadata p_metadata)
        {
            // Check if the recipe catalogue is empty for whatever reason
            if (p_metadata.RecipesCatalogueConfigs == null || p_metadata.RecipesCatalogueConfigs.Count == 0)
                return false;

            // Check if were in here if were not in the recipe incase were triggering the event when we didnt create anything
            for (int c = 0; c < p_metadata.RecipesCatalogueConfigs.Count; ++c)
                for (int r = 0; r < p_metadata.RecipesCatalogueConfigs[c].recipes.Length; ++r)
                {
                    if (p_metadata.RecipesCatalogueConfigs[c].recipes[r] == p_metadata.DataConfig)
                    {
                        return true;
                    }
                }

            return false;
        }

        #endregion RAW BROKEN ACHIEVEMENTS




        #region SETTERS AND GETTERS

        /// <summary>
        /// Reset the achievement completly
        /// </summary>
        public void ResetAchievement()
        {
            // The loaded id string is kept; ResetLoadedAchievedItems clears it separately.
            m_achievementProgress = 0;
            m_achievedItems.Clear();
            m_completed = false;
        }

        /// <summary>
        /// Get the ids as a string delimitated by commas
        /// </summary>
        /// <returns>String delimitated by commas of the ids</returns>
        public string GetAchievedItemsString()
        {
            // Items unknown to the reference manager are written as -1, which later fails to
            // resolve on load.
            return string.Join(",", m_achievedItems.ConvertAll<long>(GetObjectReferenceID).ToArray());
        }

        /// <summary>
        /// Gets an objects ID
        /// </summary>
        /// <param name="p_obj">Object to be returned</param>
        /// <returns>The ID of the given object</returns>
        public long GetObjectReferenceID(Object p_obj)
        {
            // Linear scan over every registered reference, so cost grows with the manager's size.
            foreach (var item in ES3Internal.ES3ReferenceMgrBase.Current.idRef)
            {
                if (item.Value == p_obj)
                    return item.Key;
            }
            return -1;
        }

        /// <summary>
        /// Returns the object by the given reference ID
        /// </summary>
        /// <param name="p_id">The id of the object</param>
        /// <returns></returns>
        public Object GetObjectByReferenceID(long p_id)
        {
            // Returns null when the id is not registered.
            _ = ES3Internal.ES3ReferenceMgrBase.Current.idRef.TryGetValue(p_id, out var obj);
            return obj;
        }

        /// <summary>
        /// Function used to clear the loaded achieved items, used when resetting achievements
        /// </summary>
        public void ResetLoadedAchievedItems() => m_loadedAchievedItems = null;

        /// <summary>
        /// Sets the loaded achieved items for the achievement
        /// </summary>
        /// <param name="p_loadedAchievedItems">String to be used which contains stringified IDs</param>
        public void SetLoadedAchievedItems(string p_loadedAchievedItems) => m_loadedAchievedItems = p_loadedAchievedItems;

        #endregion SETTERS AND GETTERS
    }
}
