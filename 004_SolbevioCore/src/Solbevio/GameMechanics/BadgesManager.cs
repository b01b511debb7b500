/*
 * Keeps the list of badges ever earned, persists it, and announces each new badge. Badges arrive
 * through CardCreator: any created card tagged Badge goes to TryAddBadge. TryAddBadge ignores
 * duplicates, updates the level cap's badge count, and notifies CardCreator, both add events and
 * the Stackpedia UI. Start creates a card for any listed badge that CardCreator did not report
 * through OnLoadBadge. Load replaces the list from the save without raising the add events.
 */
using NaughtyAttributes;
using Solbevio.Cards;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.GameMechanics
{
    public class BadgesManager : Singleton<BadgesManager>, ISaveAndLoad
    {
        [SerializeField] private LevelCapConfig m_levelCapConfig;

        [SerializeField] private CardDataConfig m_plantBadge;
        [SerializeField] private CardDataConfig m_rockBadge;
        [SerializeField] private CardDataConfig m_waterBadge;
        [SerializeField] private CardDataConfig m_fireBadge;
        [SerializeField] private CardDataConfig m_thunderBadge;
        [SerializeField] private CardDataConfig m_aetherBadge;
        [SerializeField] private CardDataConfig m_sootBadge;

        public Action<int> onAddBadge;
        public Action<CardDataConfig> OnAddBadgeConfig;

        /// <summary>
        /// Holds no duplicates when filled through TryAddBadge. Load replaces it wholesale with the
        /// saved list.
        /// </summary>
        private List<CardDataConfig> m_allTimeBadges = new List<CardDataConfig>();
        /// <summary>
        /// Badges whose cards CardCreator reported as loaded. Start compares this against
        /// m_allTimeBadges.
        /// </summary>
        private List<CardDataConfig> m_loadedBadges = new List<CardDataConfig>();
        public List<CardDataConfig> AllTimeBadges => m_allTimeBadges;
        public int BadgesCount => m_allTimeBadges.Count;

        /// <summary>
        /// Hooks OnLoadBadge as soon as CardCreator spawns, so badge loads reported before Start
        /// are still recorded.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);
            
            if (p_managerType == typeof(CardCreator))
                Singleton<CardCreator>.Instance.OnLoadBadge += (CardDataConfig p_badge) => m_loadedBadges.Add(p_badge);
        }

        protected override IEnumerator Start()
        {
            yield return base.Start();

            Singleton<CardCreator>.Instance.onCreateCard += OnCreateCard;

            // The per-badge search runs only when the two counts differ. Each missing badge card
            // is created at the origin without animation.
            if (m_loadedBadges.Count != m_allTimeBadges.Count)
            {
                for (int i = 0; i < m_allTimeBadges.Count; i++)
                {
                    if (!m_loadedBadges.Contains(m_allTimeBadges[i]))
                    {
                        // onCreateCard is already hooked at this point, so the new card reaches
                        // TryAddBadge, which returns at its Contains check.
                        Singleton<CardCreator>.Instance.Create(m_allTimeBadges[i], Vector3.zero, 0f, 2f, p_anim: false);    
                    }
                }
            }
        }

        private void OnCreateCard(Card p_card)
        {
            // The null-conditional access makes cards without a behavior fail the tag test instead
            // of throwing.
            if (p_card != null && p_card.CardBehavior?.Tag == CardTag.Badge)
                TryAddBadge(p_card.CardBehavior.Config);
        }

        private void TryAddBadge(CardDataConfig p_badge)
        {
            if (m_allTimeBadges.Contains(p_badge))
                return;

            m_allTimeBadges.Add(p_badge);
            // Keeps LevelCapConfig's badge count equal to the list size after each new badge.
            m_levelCapConfig.BadgesCount = m_allTimeBadges.Count;

            Singleton<CardCreator>.Instance.NotifyBadgeSpawned(m_allTimeBadges.Count);
            onAddBadge?.Invoke(m_allTimeBadges.Count);
            OnAddBadgeConfig?.Invoke(p_badge);

            // The Stackpedia receives the whole list, not just the new badge.
            Singleton<UIManager>.Instance.Stackpedia.OnGetCurrentBadges.Invoke(m_allTimeBadges);
        }

        public bool HasBadge(CardDataConfig p_badge)
        {
            return m_allTimeBadges.Contains(p_badge);
        }

        /// <summary>
        /// These inspector buttons add a badge by creating its card, so it goes through the same
        /// OnCreateCard path as a badge earned in play.
        /// </summary>
        [Button]
        private void DebugAddPlant()
        {
            DebugAddBadge(m_plantBadge);
        }

        [Button]
        private void DebugAddRock()
        {
            DebugAddBadge(m_rockBadge);
        }

        [Button]
        private void DebugAddThunder()
        {
            DebugAddBadge(m_thunderBadge);
        }

        [Button]
        private void DebugAddWater()
        {
            DebugAddBadge(m_waterBadge);
        }

        [Button]
        private void DebugAddFire()
        {
            DebugAddBadge(m_fireBadge);
        }

        [Button]
        private void DebugAddAether()
        {
            DebugAddBadge(m_aetherBadge);
        }

        [Button]
        private void DebugAddSoot()
        {
            DebugAddBadge(m_sootBadge);
        }

        private void DebugAddBadge(CardDataConfig p_badge)
        {
            CardCreator.Instance.Create(p_badge, Vector3.zero, 0f, 2f, p_anim: false);
        }

        #region ISave & ILoad implementation

        public int LoadOrder => 6;

        /// <summary>
        /// The count is also stored in PlayerPrefs under a key prefixed with the save index. For
        /// example, index 2 gives "2BADGES".
        /// </summary>
        public void Save()
        {
            SaveHandlerManager.Instance.Save("BADGES", m_allTimeBadges);
            PlayerPrefs.SetInt(SaveHandlerManager.Instance.m_saveIndex.ToString() + "BADGES", m_allTimeBadges.Count);
        }

        /// <summary>
        /// The list is passed by ref and replaced, and then the level cap count is updated. After a
        /// one-frame wait, the list is pushed to the Stackpedia UI if it exists, and the count goes
        /// to CardCreator. TryAddBadge is not called here, so loaded badges do not fire
        /// OnAddBadgeConfig or count again toward achievements.
        /// </summary>
        public IEnumerator Load()
        {
            SaveHandlerManager.Instance.Load("BADGES", ref m_allTimeBadges);
            m_levelCapConfig.BadgesCount = m_allTimeBadges.Count;
            yield return null;

            if (UIManager.Instance != null && UIManager.Instance.Stackpedia != null && UIManager.Instance.Stackpedia.OnGetCurrentBadges != null)
                UIManager.Instance.Stackpedia.OnGetCurrentBadges.Invoke(m_allTimeBadges);

            Singleton<CardCreator>.Instance.LoadBadgesCount(m_allTimeBadges.Count);
        }

        #endregion
    }
}
