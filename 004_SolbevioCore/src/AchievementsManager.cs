/*
 * Turns gameplay events raised by other managers into achievement progress, then sends the results
 * to Steam and to the save file. Start resets and loads each configured achievement, subscribes to
 * its completion and stat callbacks, and then hooks the game events. Each event handler packs what
 * it knows into an AchievementMetadata and passes it, with an AchievementType, to
 * OnUpdateAchievement. That method forwards it to every unfinished achievement of that type. When
 * an achievement reports a stat or a completion, the value goes to SteamManager, the achieved-item
 * strings of all achievements are saved under "ACHIEVEMENTS", and a formatted log line is raised
 * through OnAddLog.
 */
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Data;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Core
{
    public class AchievementsManager : Singleton<AchievementsManager>, ISaveAndLoad
    {
        /// <summary>
        /// When false, Start and OnDestroy skip all subscriptions, so no game event reaches the
        /// achievements. Save and Load still run whenever the save system calls them.
        /// </summary>
        [SerializeField] private bool m_enableAchievements = true;
        /// <summary>
        /// One list serves event routing, forced completion, saving and loading. An achievement
        /// reacts only to events whose AchievementType matches its Type.
        /// </summary>
        [SerializeField] private List<AchievementDataConfig> m_achievements = new List<AchievementDataConfig>();
        /// <summary>
        /// Passed unchanged as RecipesCatalogueConfigs with every discovered recipe.
        /// </summary>
        [SerializeField] private List<RecipesCatalogueConfig> m_validRecipeCatalogues = new List<RecipesCatalogueConfig>();
        /// <summary>
        /// A completed card task counts as a structure build only when its recipe appears in this
        /// catalogue's recipes array, so this must be assigned before such tasks finish.
        /// </summary>
        [SerializeField] private RecipesCatalogueConfig m_structuresCatalogue;

        /// <summary>
        /// Maps achievement ID to that achievement's achieved-items string. It is rebuilt on every
        /// Save and replaced by the loaded dictionary in Load.
        /// </summary>
        private Dictionary<string, string> l_achievedItems = new Dictionary<string, string>();

        #region Unity Overrides

        /// <summary>
        /// Receives timestamped rich-text lines that use color tags, one per completion or stat
        /// update.
        /// </summary>
        public System.Action<string> OnAddLog;
        private string p_log;
        /// <summary>
        /// Base Start is awaited before any achievement or other manager instance is used. Each
        /// achievement is reset before its progress is loaded, and its callbacks are attached
        /// afterwards.
        /// </summary>
        protected override IEnumerator Start()
        {
            yield return base.Start();

            if (m_enableAchievements)
            {
                for (int i = 0; i < m_achievements.Count; i++)
                {
                    m_achievements[i].ResetAchievement();
                    m_achievements[i].LoadAchievementProgress();
                    m_achievements[i].OnUpdateCompletion += CompleteAchievement;
                    m_achievements[i].OnUpdateStat += UpdateAchievementStats;
                }

                // The instance events are reached through .Instance without null checks, so those
                // managers must exist once base Start has finished.
                AddEventListeners();
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Mirrors Start, so listeners are removed only if they were added.
            if (m_enableAchievements)
            {
                RemoveEventListeners();
            }
        }

        private void AddEventListeners()
        {
            // Stackpedia, CaptureTask, PackStore and CardTaskActionParser expose static events.
            // The rest are events on singleton instances.
            Stackpedia.OnCapturedSolbevio += ObtainSolbevioEvent;
            Stackpedia.onUnlockSolbevio += UnlockSolbevioEvent;
            Stackpedia.onUpdateStackpedia += VerifyStackpediaCompletion;
            CaptureTask.onCompleteCapture += CaptureSolbevioEvent;
            CardsInBoardManager.Instance.OnSolbevioDefeated += DefeatSolbevioEvent;
            CardsInBoardManager.Instance.OnDefeatOpponent += OnDefeatTrainerEvent;
            CardsInBoardManager.Instance.OnEvolve += OnEvolveEvent;
            CardsInBoardManager.Instance.OnLevelUp += OnSolbevioLevelUpEvent;
            GameDataManager.Instance.OnAddRecipe += OnDiscoverRecipeEvent;
            ExplorationManager.Instance.onCloseRift += OnCloseRiftEvent;
            MissionManager.Instance.onCompleteMission += OnCompleteMissionEvent;
            Singleton<BadgesManager>.Instance.OnAddBadgeConfig += OnAddBadgeEvent;
            PackStore.OnGainMoney += OnGainMoneyEvent;
            PackStore.OnBuyPack += OnBuyPackEvent;
            Singleton<CardTaskManager>.Instance.OnCompleteTask += OnCompleteCardTask;
            CardTaskActionParser.OnBreed += OnBreedSolbevioEvent;
            CardTaskActionParser.OnCreateFoilSolbevio += OnCreateFoilSolbevio;
        }

        private void RemoveEventListeners()
        {
            Stackpedia.OnCapturedSolbevio -= ObtainSolbevioEvent;
            Stackpedia.onUnlockSolbevio -= UnlockSolbevioEvent;
            Stackpedia.onUpdateStackpedia -= VerifyStackpediaCompletion;
            CaptureTask.onCompleteCapture -= CaptureSolbevioEvent;

            // Instance events are unhooked only while their singleton is still non-null during
            // teardown. Static events need no such check.
            if (Singleton<CardsInBoardManager>.Instance != null)
            {
                CardsInBoardManager.Instance.OnSolbevioDefeated -= DefeatSolbevioEvent;
                CardsInBoardManager.Instance.OnDefeatOpponent -= OnDefeatTrainerEvent;
                CardsInBoardManager.Instance.OnEvolve -= OnEvolveEvent;
                CardsInBoardManager.Instance.OnLevelUp -= OnSolbevioLevelUpEvent;
            }

            if (Singleton<GameDataManager>.Instance != null)
            {
                GameDataManager.Instance.OnAddRecipe -= OnDiscoverRecipeEvent;
            }

            if (Singleton<ExplorationManager>.Instance != null)
            {
                ExplorationManager.Instance.onCloseRift -= OnCloseRiftEvent;
            }

            if (Singleton<MissionManager>.Instance != null)
            {
                MissionManager.Instance.onCompleteMission -= OnCompleteMissionEvent;
            }

            if (Singleton<BadgesManager>.Instance != null)
            {
                Singleton<BadgesManager>.Instance.OnAddBadgeConfig -= OnAddBadgeEvent;
            }

            PackStore.OnGainMoney -= OnGainMoneyEvent;
            PackStore.OnBuyPack -= OnBuyPackEvent;

            if (Singleton<CardTaskManager>.Instance != null)
            {
                Singleton<CardTaskManager>.Instance.OnCompleteTask -= OnCompleteCardTask;
            }
            CardTaskActionParser.OnBreed -= OnBreedSolbevioEvent;
            CardTaskActionParser.OnCreateFoilSolbevio -= OnCreateFoilSolbevio;

        }

        #endregion


        #region Steam Communication

        /// <summary>
        /// Passing -1 to AddLog is what marks the log line as a completion rather than a stat
        /// update.
        /// </summary>
        private void CompleteAchievement(string p_id)
        {
            global::SteamManager.CompleteAchievement(p_id);
            Save();
            AddLog(p_id, -1);
        }

        /// <summary>
        /// Every stat change also triggers a full Save of all achieved-item strings.
        /// </summary>
        private void UpdateAchievementStats(string p_id, int p_value)
        {
            global::SteamManager.UpdateAchievementStat(p_id, p_value);
            Save();
            AddLog(p_id, p_value);
        }

        private void AddLog(string p_id, int p_value)
        {
            // For example, AddLog("X", 5) gives "<time>\n <color=red>X</color> updated to
            // <color=red>5</color>!\n\n". A value of -1 yields "X completed!" instead, so a real
            // stat value of -1 is logged as a completion.
            p_log = p_value == -1 ? $"{System.DateTime.Now}\n<color=red>{p_id}</color> completed!\n\n" : $"{System.DateTime.Now}\n <color=red>{p_id}</color> updated to <color=red>{p_value}</color>!\n\n";
            OnAddLog?.Invoke(p_log);
        }

        #endregion

        #region Achievements Events

        /// <summary>
        /// Completed achievements are skipped. When several unfinished achievements share the type,
        /// each one receives the same metadata instance.
        /// </summary>
        private void OnUpdateAchievement(AchievementType p_type, AchievementMetadata p_metadata)
        {
            for (int i = 0; i < m_achievements.Count; i++)
            {
                if (!m_achievements[i].Completed && m_achievements[i].Type == p_type)
                    m_achievements[i].UpdateProgress(p_metadata);
            }
        }

        /// <summary>
        /// The card data comes straight from the Stackpedia event. Unlike a capture, no rarity is
        /// attached.
        /// </summary>
        private void ObtainSolbevioEvent(CardDataConfig p_card)
        {
            OnUpdateAchievement(AchievementType.OnObtainSolbevio,
                new AchievementMetadata { DataConfig = p_card, Element = p_card.Element, IsCapturableStacka = p_card.IsCapturableStacka });
        }

        private void UnlockSolbevioEvent(BattleCardDataConfig p_solbevio)
        {
            OnUpdateAchievement(AchievementType.OnSolbevioSeen,
                new AchievementMetadata { DataConfig = p_solbevio });
        }

        /// <summary>
        /// Rarity comes from the Card instance, while element and capturability come from its
        /// behavior's Config.
        /// </summary>
        private void CaptureSolbevioEvent(Card p_card)
        {
            OnUpdateAchievement(AchievementType.OnCaptureSolbevio,
                new AchievementMetadata
                {
                    DataConfig = p_card.CardBehavior.Config,
                    Rarity = p_card.Rarity,
                    Element = p_card.CardBehavior.Config.Element,
                    IsCapturableStacka = p_card.CardBehavior.Config.IsCapturableStacka
                });
        }

        /// <summary>
        /// Called from outside this class. It reports the first chosen Solbevio as a capture, using
        /// the same data as a normal capture.
        /// </summary>
        public void OnFirstSolbevioChoice(Card p_card) {
            OnUpdateAchievement(AchievementType.OnCaptureSolbevio,
                new AchievementMetadata
                {
                    DataConfig = p_card.CardBehavior.Config,
                    Rarity = p_card.Rarity,
                    Element = p_card.CardBehavior.Config.Element,
                    IsCapturableStacka = p_card.CardBehavior.Config.IsCapturableStacka
                });
        }

        /// <summary>
        /// The defeated fighter is traced back to its card config through ICard.
        /// </summary>
        private void DefeatSolbevioEvent(Fighter p_solbevio)
        {
            OnUpdateAchievement(AchievementType.OnDefeatSolbevio,
                new AchievementMetadata { DataConfig = p_solbevio.ICard.CardBehavior.Config });
        }

        /// <summary>
        /// Defeating a rival, like evolving, carries empty metadata, so only the occurrence is
        /// reported.
        /// </summary>
        private void OnDefeatTrainerEvent(Card p_opponent)
        {
            OnUpdateAchievement(AchievementType.OnDefeatRival,
                new AchievementMetadata());
        }

        private void OnEvolveEvent(Fighter p_solbevio)
        {
            OnUpdateAchievement(AchievementType.OnEvolveSolbevio,
                new AchievementMetadata());
        }

        /// <summary>
        /// IntValue carries the level reached, not an increment.
        /// </summary>
        private void OnSolbevioLevelUpEvent(Fighter p_solbevio, int p_level)
        {
            OnUpdateAchievement(AchievementType.OnLevelUpSolbevio,
                new AchievementMetadata { IntValue = p_level });
        }

        private void OnDiscoverRecipeEvent(RecipeConfig p_recipe)
        {
            OnUpdateAchievement(AchievementType.OnDiscoverRecipes,
                new AchievementMetadata { DataConfig = p_recipe, RecipesCatalogueConfigs = m_validRecipeCatalogues });
        }

        private void OnCloseRiftEvent(RouteDataConfig p_route)
        {
            OnUpdateAchievement(AchievementType.OnCloseSootRift,
                new AchievementMetadata { DataConfig = p_route });
        }

        private void OnCompleteMissionEvent(Mission p_mission)
        {
            OnUpdateAchievement(AchievementType.OnCompleteMission,
                new AchievementMetadata { DataConfig = p_mission.MissionDataConfig });
        }

        private void OnBuyPackEvent()
        {
            OnUpdateAchievement(AchievementType.OnBuyPack,
                new AchievementMetadata { });
        }

        /// <summary>
        /// IntValue carries the amount gained in this one event.
        /// </summary>
        private void OnGainMoneyEvent(int p_value)
        {
            OnUpdateAchievement(AchievementType.OnWinMoney,
                new AchievementMetadata { IntValue = p_value });
        }

        private void OnAddBadgeEvent(CardDataConfig p_badge)
        {
            OnUpdateAchievement(AchievementType.OnWinMedal,
                new AchievementMetadata { DataConfig = p_badge });
        }

        /// <summary>
        /// An upgrade-equipment task reports its UpgradesTo level and returns early, so it is never
        /// counted as a structure build. Any other task is matched against every entry of the
        /// structures catalogue. The loop does not stop at the first match, so a recipe listed
        /// twice counts as two builds.
        /// </summary>
        private void OnCompleteCardTask(RecipeConfig p_recipe, TaskActionConfig p_taskAction)
        {
            if (p_taskAction != null)
            {
                if (p_taskAction is UpgradeEquipmentTaskActionConfig upgradeEquipmentConfig)
                {
                    OnUpgradeEquipmentEvent(upgradeEquipmentConfig.UpgradesTo);
                    return;
                }
            }

            for (int i = 0; i < m_structuresCatalogue.recipes.Length; i++)
            {
                if (m_structuresCatalogue.recipes[i] == p_recipe)
                {
                    OnBuildStructureEvent();
                    // An update recipe counts both as a build and as an upgrade to its
                    // structureLevel.
                    if (p_recipe.isStructureUpdateRecipe) OnUpgradeStructureEvent(p_recipe.structureLevel);
                }
            }
        }

        private void OnBreedSolbevioEvent()
        {
            OnUpdateAchievement(AchievementType.OnBreedSolbevio,
                new AchievementMetadata { });
        }

        private void OnCreateFoilSolbevio()
        {
            OnUpdateAchievement(AchievementType.OnCreateFoilSolbevio,
                new AchievementMetadata { });
        }

        private void OnBuildStructureEvent()
        {
            OnUpdateAchievement(AchievementType.OnBuildStructure,
                new AchievementMetadata { });
        }

        private void OnUpgradeEquipmentEvent(int p_level)
        {
            OnUpdateAchievement(AchievementType.OnUpgradeEquipment,
                new AchievementMetadata { IntValue = p_level });
        }

        private void OnUpgradeStructureEvent(int p_level)
        {
            OnUpdateAchievement(AchievementType.OnUpgradeStructure,
                new AchievementMetadata { IntValue = p_level });
        }

        #endregion

        #region Force Achievements Completion

        /// <summary>
        /// These flags are not written by Save, so each new instance starts with both checks open.
        /// </summary>
        private bool m_checkedCompletion = false;
        private bool m_checkedSeen = false;

        /// <summary>
        /// Once 100 captured-and-evolved entries are reached, every open OBTAIN_SOLBEVIO
        /// achievement without extras is force-completed. At 100 seen entries the same happens for
        /// UNLOCK_SOLBEVIO. Each check runs once per session because of its flag.
        /// </summary>
        private void VerifyStackpediaCompletion(int p_seen, int p_capturedAndEvolved, int p_capturedOnly)
        {
            if (!m_checkedCompletion && p_capturedAndEvolved >= 100)
            {
                m_checkedCompletion = true;

                for (int i = 0; i < m_achievements.Count; i++)
                {
                    if (!m_achievements[i].Completed && !m_achievements[i].HasExtras && m_achievements[i].Type == AchievementType.OnObtainSolbevio)
                    {
                        AddLog($"FORCED COMPLETION ", -1);
                        m_achievements[i].ForceCompletion();
                    }
                }
            }

            if (!m_checkedSeen && p_seen >= 100)
            {
                m_checkedSeen = true;

                for (int i = 0; i < m_achievements.Count; i++)
                {
                    if (!m_achievements[i].Completed && !m_achievements[i].HasExtras && m_achievements[i].Type == AchievementType.OnSolbevioSeen)
                    {
                        AddLog($"FORCED COMPLETION ", -1);
                        m_achievements[i].ForceCompletion();
                    }
                }
            }
        }
        #endregion

        #region ISave & ILoad implementation

        /// <summary>
        /// Scratch holder for one achievement's string while Save builds the dictionary.
        /// </summary>
        private string l_list;

        /// <summary>
        /// Ordering value read by the save system. BadgesManager reports 6.
        /// </summary>
        public int LoadOrder => 10;
        /// <summary>
        /// Nothing is written unless SteamManager is initialized. Achievements with a null or empty
        /// string are left out. Dictionary.Add throws if two achievements share an ID.
        /// </summary>
        public void Save()
        {
            if (SteamManager.Initialized)
            {
                if (l_achievedItems == null)
                    l_achievedItems = new Dictionary<string, string>();
                else
                    l_achievedItems.Clear();

                for (int i = 0; i < m_achievements.Count; i++)
                {
                    l_list = m_achievements[i].GetAchievedItemsString();

                    if (!string.IsNullOrEmpty(l_list))
                        l_achievedItems.Add(m_achievements[i].ID, l_list);
                }

                SaveHandlerManager.Instance.SaveAchievements("ACHIEVEMENTS", l_achievedItems);
            }
        }

        /// <summary>
        /// All loaded items are reset first, so without Steam or a save every achievement stays
        /// reset. An achievement whose ID is absent from the save also stays reset.
        /// </summary>
        public IEnumerator Load()
        {
            for (int i = 0; i < m_achievements.Count; i++)
            {
                m_achievements[i].ResetLoadedAchievedItems();
            }

            if (SteamManager.Initialized && SaveHandlerManager.Instance.HasAchievementsSave())
            {
                // The as-cast gives null if the stored object is not a string dictionary, and then
                // nothing is restored.
                l_achievedItems = SaveHandlerManager.Instance.LoadAchievements("ACHIEVEMENTS") as Dictionary<string, string>;
                
                if (l_achievedItems != null)
                {
                    for (int i = 0; i < m_achievements.Count; i++)
                    {
                        if (l_achievedItems.TryGetValue(m_achievements[i].ID, out string l_value))
                        {
                            m_achievements[i].SetLoadedAchievedItems(l_value);
                        }
                    }
                }
            }

            yield return null;
        }

        #endregion
    }
}
