/*
 * Tracks which missions can be offered, working through mission catalogues as pools numbered by
 * catalogue index. Initialize, when not loading a save, builds missionReferences from the saved
 * list plus one entry per catalogue mission. UpdateCurrentlyPossibleMissions then fills
 * currentlyPossibleMissions with the unspawned, uncompleted missions of currentMissionPoolID.
 * GetMission draws randomly from that list, while SetMissionIsSpawned and SetCompletedMission
 * update flags, and completion also refreshes the list. When a pool runs out the pool ID advances,
 * and past the last catalogue, the last catalogue's unspawned missions are offered again.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using Solbevio.Adaptors;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Solbevio.SO
{
    public class MissionsCatalogueSystemConfig : ScriptableObject
    {
        public List<MissionsCatalogueConfig> missionCatalogues;
        public List<MissionsCatalogueConfig> specialMissionCatalogues;
        public List<CardDataConfig> assistantCards;
        public List<ProfessorAssistantMissionDataConfig> professorMissions;
        public List<ProfessorAssistantMissionDataConfig> assistantMissions;

        /// <summary>
        /// Rebuilt by every call to UpdateCurrentlyPossibleMissions; GetMission draws from it.
        /// </summary>
        [ReadOnly] [SerializeField] public List<MissionDataConfig> currentlyPossibleMissions = new();
        [ReadOnly] [SerializeField] public List<MissionReference> missionReferences = new();

        /// <summary>
        /// GetMissionReferences adds these same objects to missionReferences, so flag and progress
        /// changes made through missionReferences show here as well.
        /// </summary>
        [ReadOnly] [SaveSerializable] [SerializeField]
        public List<MissionReference> savedMissionReferences = new();

        /// <summary>
        /// Index into missionCatalogues. It can reach missionCatalogues.Count, which selects the
        /// fallback to the last catalogue.
        /// </summary>
        [ReadOnly] [SerializeField] public int currentMissionPoolID;

        /// <summary>
        /// Scratch values shared by the methods below; each method overwrites them before reading
        /// them.
        /// </summary>
        MissionDataConfig l_tempMission;

        private int l_randomIndex;
        private MissionReference l_missionReference;
        private List<MissionReference> l_missionsFromPool = new List<MissionReference>();

        /// <summary>
        /// Returns a random mission from the current pool, or null when every mission is spawned.
        /// </summary>
        public MissionDataConfig GetMission()
        {
            UpdateCurrentlyPossibleMissions();

            l_tempMission = null;

            // Loops again only when the list holds a null entry; an empty list gives no mission.
            while (l_tempMission == null && currentlyPossibleMissions.Count > 0)
            {
                // Subtracting 0.01 keeps the float result below Count, so the index stays in
                // range. With 4 missions the range is 0..3.99, which floors to 0..3.
                l_randomIndex = Mathf.FloorToInt(Random.Range(0, currentlyPossibleMissions.Count - 0.01f));
                l_tempMission = currentlyPossibleMissions[l_randomIndex];
            }
            
            return l_tempMission;
        }

        /// <summary>
        /// Rebuilds missionReferences. Saved references go in first, so a mission that was already
        /// saved keeps its progress and flags. Each catalogue mission without a reference then gets
        /// a new one whose timeRemaining starts at the mission's timeToComplete.
        /// </summary>
        public void GetMissionReferences()
        {
            missionReferences.Clear();

            for (int i = 0; i < savedMissionReferences.Count; i++)
            {
                missionReferences.Add(savedMissionReferences[i]);
            }

            for (int i = 0; i < missionCatalogues.Count; i++)
            {
                if (missionCatalogues[i] == null || missionCatalogues[i].missionsData == null)
                {
                    continue;
                }

                // A pool ID equals its catalogue index, so the order of missionCatalogues sets the
                // order in which pools are offered.
                missionCatalogues[i].poolID = i;

                for (int j = 0; j < missionCatalogues[i].missionsData.Length; j++)
                {
                    if (missionCatalogues[i].missionsData[j] == null)
                    {
                        continue;
                    }

                    l_missionReference = HasMissionReference(missionCatalogues[i].missionsData[j]);

                    if (l_missionReference != null)
                    {
                        // A saved reference is reset to its catalogue's pool, which drops any
                        // later pool moves made by UpdateCurrentlyPossibleMissions.
                        l_missionReference.missionPoolID = missionCatalogues[i].poolID;
                    }
                    else
                    {
                        l_missionReference = new MissionReference()
                        {
                            m_missionDataConfig = missionCatalogues[i].missionsData[j],
                            timeRemaining = missionCatalogues[i].missionsData[j].timeToComplete,
                            missionPoolID = i,
                        };

                        missionReferences.Add(l_missionReference);
                    }
                }
            }

            for (int i = 0; i < specialMissionCatalogues.Count; i++)
            {
                if (specialMissionCatalogues[i] == null || specialMissionCatalogues[i].missionsData == null)
                {
                    continue;
                }

                // int.MinValue keeps special missions out of every regular pool, because regular
                // pool IDs run from 0 up to missionCatalogues.Count.
                specialMissionCatalogues[i].poolID = int.MinValue;

                for (int j = 0; j < specialMissionCatalogues[i].missionsData.Length; j++)
                {
                    if (specialMissionCatalogues[i].missionsData[j] == null)
                    {
                        continue;
                    }

                    // A special mission that already has a reference keeps the pool ID it was
                    // saved with.
                    if (HasMissionReference(specialMissionCatalogues[i].missionsData[j]) == null)
                    {
                        l_missionReference = new MissionReference()
                        {
                            m_missionDataConfig = specialMissionCatalogues[i].missionsData[j],
                            timeRemaining = specialMissionCatalogues[i].missionsData[j].timeToComplete,
                            missionPoolID = int.MinValue
                        };

                        missionReferences.Add(l_missionReference);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search using == on the config; it returns the first match or null.
        /// </summary>
        private MissionReference HasMissionReference(MissionDataConfig p_config)
        {
            for (int i = 0; i < missionReferences.Count; i++)
            {
                if (missionReferences[i].m_missionDataConfig == p_config)
                {
                    return missionReferences[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Fills currentlyPossibleMissions for currentMissionPoolID. If that pool has nothing left,
        /// it advances the ID and recurses, possibly several times, until a pool has an unspawned
        /// mission or the ID passes the last catalogue.
        /// </summary>
        private void UpdateCurrentlyPossibleMissions()
        {
            currentlyPossibleMissions.Clear();

            GetAllPossibleMissionsFromPool(currentMissionPoolID, out l_missionsFromPool);

            bool l_allSpawned = l_missionsFromPool.TrueForAll(p_mission => p_mission.isCurrentlySpawned);

            // Walks backwards so that removing entry i does not shift the entries still to be
            // visited.
            for (int i = l_missionsFromPool.Count - 1; i >= 0; i--)
            {
                if (l_missionsFromPool[i].isCurrentlySpawned)
                {
                    // When every remaining mission of the pool is spawned, those missions move up
                    // to the next pool, capped at missionCatalogues.Count.
                    if (l_allSpawned)
                    {
                        l_missionsFromPool[i].missionPoolID =
                            Mathf.Clamp(l_missionsFromPool[i].missionPoolID + 1, 0, missionCatalogues.Count);
                    }

                    // Spawned missions are removed whether or not they changed pool, so only
                    // unspawned, uncompleted ones remain.
                    l_missionsFromPool.Remove(l_missionsFromPool[i]);
                }
            }

            if (l_missionsFromPool.Count == 0)
            {
                // Example with 3 catalogues: once pools 0, 1 and 2 run out, the recursion below
                // lifts the ID to 3. If pool 3 is also empty, this branch offers catalogue 2's
                // unspawned missions, whether or not they are completed.
                if (currentMissionPoolID >= missionCatalogues.Count)
                {
                    for (int j = 0; j < missionCatalogues[missionCatalogues.Count - 1].missionsData.Length; j++)
                    {
                        MissionReference missionReference =
                            GetMissionReferenceByMissionData(missionCatalogues[missionCatalogues.Count - 1]
                                .missionsData[j]);

                        if (!missionReference.isCurrentlySpawned)
                        {
                            currentlyPossibleMissions.Add(missionCatalogues[missionCatalogues.Count - 1]
                                .missionsData[j]);
                        }
                    }

                    return;
                }

                // The recursion ends because the ID grows by one per call until it reaches
                // missionCatalogues.Count, where the branch above returns.
                currentMissionPoolID++;
                UpdateCurrentlyPossibleMissions();

                return;
            }

            for (int i = 0; i < l_missionsFromPool.Count; i++)
            {
                currentlyPossibleMissions.Add(l_missionsFromPool[i].m_missionDataConfig);
            }
        }

        /// <summary>
        /// Gives a new list of the references in pool p_pool that have a config; completed ones are
        /// left out unless p_repeat is true.
        /// </summary>
        public void GetAllPossibleMissionsFromPool(int p_pool, out List<MissionReference> p_missions,
            bool p_repeat = false)
        {
            p_missions = new List<MissionReference>();

            for (int i = 0; i < missionReferences.Count; i++)
            {
                if (missionReferences[i].m_missionDataConfig == null)
                {
                    continue;
                }
                
                if (missionReferences[i].missionPoolID == p_pool)
                {
                    if (!missionReferences[i].isCompleted || p_repeat)
                    {
                        p_missions.Add(missionReferences[i]);
                    }
                }
            }
        }

        /// <summary>
        /// The config must already have a reference in missionReferences. This method only sets the
        /// flag; currentlyPossibleMissions stays as it is until the next GetMission,
        /// SetCompletedMission or Initialize.
        /// </summary>
        public void SetMissionIsSpawned(MissionDataConfig p_missionDataConfig, bool p_isSpawned)
        {
            l_missionReference = GetMissionReferenceByMissionData(p_missionDataConfig);
            l_missionReference.isCurrentlySpawned = p_isSpawned;
        }

        /// <summary>
        /// Completion removes the mission from later pool queries and refreshes the list at once,
        /// which can advance currentMissionPoolID.
        /// </summary>
        public void SetCompletedMission(MissionDataConfig p_missionDataConfig)
        {
            l_missionReference = GetMissionReferenceByMissionData(p_missionDataConfig);

            l_missionReference.isCompleted = true;

            UpdateCurrentlyPossibleMissions();
        }

        private MissionReference GetMissionReferenceByMissionData(MissionDataConfig p_missionDataConfig)
        {
            for (int i = 0; i < missionReferences.Count; i++)
            {
                if (missionReferences[i].m_missionDataConfig == p_missionDataConfig)
                {
                    return missionReferences[i];
                }
            }

            return null;
        }

        /// <summary>
        /// When p_loaded is false, the pool resets to 0 and the references are rebuilt; when it is
        /// true, the current pool ID and missionReferences are used as they are. In both cases the
        /// list is refreshed, so GetMission has data to draw from.
        /// </summary>
        public void Initialize(bool p_loaded)
        {
            if (!p_loaded)
            {
                currentMissionPoolID = 0;
                GetMissionReferences();
            }

            UpdateCurrentlyPossibleMissions();
        }
    }
}
