using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Save
{
    /// <summary>
    /// Saves and loads keyed values in one file per save slot, and runs the save and the load of
    /// every <see cref="ISaveAndLoad"/> in the scene.
    /// </summary>
    public class SaveHandlerManager : Singleton<SaveHandlerManager>
    {
        private const string SAVE_FILE = "Save";
        private const string TEMP_FILE = "SaveInProgress";
        private const string FILE_EXTENSION = ".es3";
        private const string ACHIEVEMENTS_FILE = "Achievements.es3";

        /// <summary>
        /// Nothing is saved or loaded while set.
        /// </summary>
        public bool noSaveMode;

        /// <summary>
        /// The slot that is saved and loaded.
        /// </summary>
        public int m_saveIndex;

        /// <summary>
        /// Set from the call to <see cref="LoadGame"/> until every load has run.
        /// </summary>
        public bool IsLoading { get; private set; }

        private readonly SortedDictionary<int, List<Action>> m_actionsBetweenLoadOrders = new SortedDictionary<int, List<Action>>();

        private string m_writeFilePath;
        private bool m_saving;
        private bool m_saveFailed;

        private string FilePath => GetFilePath(m_saveIndex);

        public void SetSaveIndex(int p_index)
        {
            m_saveIndex = p_index;
        }

        public bool HasSave(int p_index)
        {
            return ES3.FileExists(GetFilePath(p_index));
        }

        public void DeleteSave(int p_index)
        {
            ES3.DeleteFile(GetFilePath(p_index));
        }

        /// <summary>
        /// Deletes the current slot's save, so the game starts anew.
        /// </summary>
        public void ResetSave()
        {
            DeleteSave(m_saveIndex);
        }

        /// <summary>
        /// When the current slot was last saved, in local time.
        /// </summary>
        public DateTime GetLastSaveTime()
        {
            return ES3.GetTimestamp(FilePath).ToLocalTime();
        }

        public bool HasKey(string p_key)
        {
            return ES3.KeyExists(p_key, FilePath);
        }

        public void Save<T>(string p_key, T p_value)
        {
            if (noSaveMode)
            {
                return;
            }

            try
            {
                ES3.Save(p_key, p_value, m_writeFilePath ?? FilePath);
            }
            catch (Exception l_exception)
            {
                SaveFailed(l_exception);
            }
        }

        /// <summary>
        /// Sets the value to the saved one; leaves it as it is when the key was not saved.
        /// </summary>
        public void Load<T>(string p_key, ref T p_value)
        {
            if (HasKey(p_key))
            {
                p_value = ES3.Load<T>(p_key, FilePath);
            }
        }

        /// <summary>
        /// Reads a key from any slot, or gives the default when the slot or the key is missing.
        /// </summary>
        public T LoadFromSlot<T>(int p_index, string p_key, T p_defaultValue)
        {
            return ES3.Load(p_key, GetFilePath(p_index), p_defaultValue);
        }

        /// <summary>
        /// Runs the action once the loads of the given order and lower have run; at once when no
        /// load is running.
        /// </summary>
        public void AddActionBetweenLoadOrders(int p_order, Action p_action)
        {
            if (!IsLoading)
            {
                p_action?.Invoke();
                return;
            }

            if (!m_actionsBetweenLoadOrders.TryGetValue(p_order, out List<Action> l_actions))
            {
                l_actions = new List<Action>();
                m_actionsBetweenLoadOrders.Add(p_order, l_actions);
            }

            l_actions.Add(p_action);
        }

        /// <summary>
        /// Writes every <see cref="ISaveAndLoad"/> into a new file that replaces the slot's save
        /// only when all of it was written, so a failed save keeps the last one.
        /// </summary>
        public IEnumerator SaveGame()
        {
            IsSaveLoading.IS_GAME_SAVING = true;

            if (!noSaveMode)
            {
                m_saving = true;
                m_saveFailed = false;
                m_writeFilePath = TEMP_FILE + m_saveIndex + FILE_EXTENSION;
                ES3.DeleteFile(m_writeFilePath);

                List<ISaveAndLoad> l_saveAndLoads = FindSaveAndLoads();

                for (int i = 0; i < l_saveAndLoads.Count; i++)
                {
                    try
                    {
                        l_saveAndLoads[i].Save();
                    }
                    catch (Exception l_exception)
                    {
                        SaveFailed(l_exception);
                    }
                }

                if (!m_saveFailed && ES3.FileExists(m_writeFilePath))
                {
                    try
                    {
                        File.Move(Path.Combine(Application.persistentDataPath, m_writeFilePath),
                            Path.Combine(Application.persistentDataPath, FilePath), true);
                    }
                    catch (Exception l_exception)
                    {
                        SaveFailed(l_exception);
                    }
                }

                m_writeFilePath = null;
                m_saving = false;

                if (m_saveFailed)
                {
                    SaveErrorLogger.OnSaveError?.Invoke();
                }
            }

            IsSaveLoading.IS_GAME_SAVING = false;
            yield break;
        }

        /// <summary>
        /// Runs the loads of every <see cref="ISaveAndLoad"/> in <see cref="ISaveAndLoad.LoadOrder"/>
        /// order, one after another, with the actions added between the orders. Does nothing when
        /// the slot has no save.
        /// </summary>
        public IEnumerator LoadGame()
        {
            // Set at the call, before the managers' Start, which wait for it.
            IsLoading = !noSaveMode && HasSave(m_saveIndex);
            m_actionsBetweenLoadOrders.Clear();

            return LoadCoroutine();
        }

        private IEnumerator LoadCoroutine()
        {
            if (!IsLoading)
            {
                yield break;
            }

            // The load starts from a manager's Awake: the scene's other objects wake up first.
            yield return null;

            List<ISaveAndLoad> l_saveAndLoads = FindSaveAndLoads();
            int l_index = 0;

            while (l_index < l_saveAndLoads.Count)
            {
                int l_order = l_saveAndLoads[l_index].LoadOrder;
                RunActionsUpTo(l_order - 1);

                while (l_index < l_saveAndLoads.Count && l_saveAndLoads[l_index].LoadOrder == l_order)
                {
                    yield return l_saveAndLoads[l_index].Load();
                    l_index++;
                }

                RunActionsUpTo(l_order);
            }

            RunActionsUpTo(int.MaxValue);
            IsLoading = false;
        }

        public void SaveAchievements(string p_key, Dictionary<string, string> p_achievements)
        {
            if (noSaveMode)
            {
                return;
            }

            try
            {
                ES3.Save(p_key, p_achievements, ACHIEVEMENTS_FILE);
            }
            catch (Exception l_exception)
            {
                SaveFailed(l_exception);
            }
        }

        public object LoadAchievements(string p_key)
        {
            return ES3.Load<Dictionary<string, string>>(p_key, ACHIEVEMENTS_FILE, null);
        }

        public bool HasAchievementsSave()
        {
            return ES3.FileExists(ACHIEVEMENTS_FILE);
        }

        private static string GetFilePath(int p_index)
        {
            return SAVE_FILE + p_index + FILE_EXTENSION;
        }

        private static List<ISaveAndLoad> FindSaveAndLoads()
        {
            return FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID)
                .OfType<ISaveAndLoad>()
                .OrderBy(l_saveAndLoad => l_saveAndLoad.LoadOrder)
                .ToList();
        }

        /// <summary>
        /// Runs, lowest order first, the actions added for orders up to the given one, including
        /// those that they add.
        /// </summary>
        private void RunActionsUpTo(int p_order)
        {
            while (m_actionsBetweenLoadOrders.Count > 0)
            {
                KeyValuePair<int, List<Action>> l_first = m_actionsBetweenLoadOrders.First();

                if (l_first.Key > p_order)
                {
                    return;
                }

                m_actionsBetweenLoadOrders.Remove(l_first.Key);

                for (int i = 0; i < l_first.Value.Count; i++)
                {
                    l_first.Value[i]?.Invoke();
                }
            }
        }

        /// <summary>
        /// Logs the failure; a failure outside <see cref="SaveGame"/> is reported at once, one
        /// inside it when it ends.
        /// </summary>
        private void SaveFailed(Exception p_exception)
        {
            m_saveFailed = true;
            SaveErrorLogger.Log(p_exception);

            if (!m_saving)
            {
                SaveErrorLogger.OnSaveError?.Invoke();
            }
        }
    }
}
