/*
 * Serializable runtime state of one mission: its config, time left, pool, progress, and its
 * spawned and completed flags.
 */
using System;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.SO
{
    [Serializable]
    public class MissionReference
    {
        /// <summary>
        /// FormerlySerializedAs lets data stored under the name missionData load into this field.
        /// </summary>
        [FormerlySerializedAs("missionData")] public MissionDataConfig m_missionDataConfig;
        public float timeRemaining;
        public int missionPoolID;
        public float progress;
        public bool isCompleted;
        public bool isCurrentlySpawned;
    }
}
