/*
 * Tracks which info cards the player has already been shown and decides when new ones should
 * appear. Once a GameTime manager is registered, each end of day advances an assistant counter,
 * and when it reaches the configured interval the first unseen card across the assistant pools is
 * spawned at the assistant card's position. Other callers draw a random unseen card from a list,
 * or ask per pack whether the current opening should yield an info card. The seen list, the
 * per-pack counters and the assistant counter are all persisted through the save handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    public class InfoCardsManager : Singleton<InfoCardsManager>, ISaveAndLoad
    {
        [SerializeField]
        private List<CardsCatalogueConfig> m_assistantCardsPools = new List<CardsCatalogueConfig>();
        [SerializeField]
        private int m_assistantInterval;

        private List<CardDataConfig> m_alreadySeenCards = new List<CardDataConfig>();
        private Dictionary<PackDataConfig, int> m_packsSpawnInterval = new Dictionary<PackDataConfig, int>();
        private int m_assistantIntervalCount;

        /// <summary>
        /// Subscribes to GameTime's end-of-day event when that manager is reported; every report of
        /// GameTime adds the handler once more.
        /// </summary>
        protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
        {
            base.CheckManagerSpawned(p_managerType, p_class);
            if (p_managerType == typeof(GameTime))
            {
                ((GameTime)(object)p_class).onEndDay += SpawnAssistantCard;
            }
        }

        private void SpawnAssistantCard()
        {
            // Does nothing while save loading is still running or when no assistant card exists,
            // so the counter does not advance in those cases.
            if (!IsSaveLoading.IS_GAME_LOADED || Singleton<CardCreator>.Instance.AssistantCard == null)
				return;

            m_assistantIntervalCount++;
            
            // With an interval of 3, the third counted day-end triggers a spawn. The counter
            // resets only when a card is actually spawned, so once every pool card has been seen
            // it keeps growing and each later day-end rescans the pools.
            if (m_assistantIntervalCount >= m_assistantInterval)
            {
                // Pools are scanned in list order and cards in array order, and the first unseen
                // card wins, so assistant cards come out in a fixed sequence.
                for (var i = 0; i < m_assistantCardsPools.Count; i++)
                {
                    for (var j = 0; j < m_assistantCardsPools[i].cardsData.Length; j++)
                    {
                        if (m_alreadySeenCards.Contains(m_assistantCardsPools[i].cardsData[j]))
                            continue;

                        // Marked seen before creation so GetCardToSpawnFromList can never hand the
                        // same card out later.
                        m_alreadySeenCards.Add(m_assistantCardsPools[i].cardsData[j]);
                        Singleton<CardCreator>.Instance.CreateInNextFrame(m_assistantCardsPools[i].cardsData[j], true, Singleton<CardCreator>.Instance.AssistantCard.transform.position);
                        m_assistantIntervalCount = 0;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Reused buffer to avoid allocating on every call; its contents are only meaningful during
        /// one call.
        /// </summary>
        private List<CardDataConfig> l_cardsToSpawn = new List<CardDataConfig>();
        /// <summary>
        /// Copies the candidates, drops seen ones walking backwards so RemoveAt does not skip
        /// entries, returns null if none remain, otherwise picks one uniformly at random, records
        /// it as seen and returns it. A card listed twice in p_cards gets twice the chance.
        /// </summary>
        public CardDataConfig GetCardToSpawnFromList(List<CardDataConfig> p_cards)
        {
            l_cardsToSpawn.Clear();

            for(var i = 0; i < p_cards.Count; ++i)
                l_cardsToSpawn.Add(p_cards[i]);

            for (var i = l_cardsToSpawn.Count - 1; i >= 0; --i)
            {
                if (m_alreadySeenCards.Contains(l_cardsToSpawn[i]))
                    l_cardsToSpawn.RemoveAt(i);
                    
            }

            if(l_cardsToSpawn.Count == 0)
                return null;

            m_alreadySeenCards.Add(l_cardsToSpawn[UnityEngine.Random.Range(0, l_cardsToSpawn.Count)]);

            // The random pick was just appended, so the last element is the card to return.
            return m_alreadySeenCards[m_alreadySeenCards.Count - 1];
        }

        /// <summary>
        /// The first call for a pack stores 1 and returns false without checking the threshold;
        /// later calls increment and return true on reaching packsCountToSpawnInfoCard, resetting
        /// to 0. With a threshold of 3 the calls give false, false, true, then repeat. With a
        /// threshold of 1 the first call is false and every call after it is true.
        /// </summary>
        public bool IsToSpawnCardFromPack(PackDataConfig p_pack)
        {
            if (!m_packsSpawnInterval.TryAdd(p_pack, 1))
            {
                m_packsSpawnInterval[p_pack]++;

                if (m_packsSpawnInterval[p_pack] >= p_pack.packsCountToSpawnInfoCard)
                {
                    m_packsSpawnInterval[p_pack] = 0;
                    return true;
                }
            }

            return false;
        }

        public int LoadOrder => 10;

        /// <summary>
        /// These keys must match the ones read in Load exactly.
        /// </summary>
        public void Save()
        {
            Singleton<SaveHandlerManager>.Instance.Save("ALREADY_SEEN_INFO_CARDS", m_alreadySeenCards);
            Singleton<SaveHandlerManager>.Instance.Save("PACK_SPAWN_INTERVAL_INFO_CARDS", m_packsSpawnInterval);
            Singleton<SaveHandlerManager>.Instance.Save("ASSISTANT_INTERVAL_INFO_CARDS", m_assistantIntervalCount);
        }

        /// <summary>
        /// Reads the same three keys back into the fields by reference, then yields once before
        /// finishing.
        /// </summary>
        public IEnumerator Load()
        {
            Singleton<SaveHandlerManager>.Instance.Load("ALREADY_SEEN_INFO_CARDS", ref m_alreadySeenCards);
            Singleton<SaveHandlerManager>.Instance.Load("PACK_SPAWN_INTERVAL_INFO_CARDS", ref m_packsSpawnInterval);
            Singleton<SaveHandlerManager>.Instance.Load("ASSISTANT_INTERVAL_INFO_CARDS", ref m_assistantIntervalCount);
            yield return null;
        }
    }
}
