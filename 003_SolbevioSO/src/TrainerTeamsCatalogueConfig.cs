/*
 * Indexes trainer teams by their trainer card, building the dictionary on first access through
 * TeamsByTrainerCardId.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    [CreateAssetMenu(fileName = "TrainerTeams", menuName = "ScriptableObjects/Catalogues/Trainer Teams", order = 4)]
    public class TrainerTeamsCatalogueConfig : ScriptableObject
    {
        public TrainerTeamConfig[] teams;

        /// <summary>
        /// Built once, on the first read of TeamsByTrainerCardId; edits to teams after that are not
        /// reflected.
        /// </summary>
        Dictionary<CardDataConfig, TrainerTeamConfig> m_teamsByTrainerCardId;

        public Dictionary<CardDataConfig, TrainerTeamConfig> TeamsByTrainerCardId
        {
            get
            {
                if (m_teamsByTrainerCardId == null)
                {
                    PopulateDictionary();
                }

                return m_teamsByTrainerCardId;
            }
        }

        void PopulateDictionary()
        {
            m_teamsByTrainerCardId = new Dictionary<CardDataConfig, TrainerTeamConfig>();

            for (int i = 0; i < teams.Length; i++)
            {
                // When two teams share a trainer card, the first in array order is kept and later
                // ones are skipped.
                if (!m_teamsByTrainerCardId.ContainsKey(teams[i].trainer))
                {
                    m_teamsByTrainerCardId.Add(teams[i].trainer, teams[i]);
                }
            }
        }
    }
}
