/*
 * Runs a trader that asks for a quantity of one card and gives another card in return, with
 * limited stock. A coroutine counts game time and, every m_timeToRestock seconds, refills stock
 * and draws a new request and offer through UpdateTrade. UpdateTrade fills offers from the current
 * mission pool's related cards and requests from the trader catalogue entries for that pool, then
 * picks one of each at random. Card must be assigned before Start runs, because UpdateTrade uses
 * it. Save and Load keep stock, timer, request and offer under keys built from an index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using Solbevio.Adaptors;
using LocalizedString = Solbevio.Adaptors.LocalizedString;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
    public class Trader : MonoBehaviour, IInstance
    {
        [SerializeField]
        private MissionsCatalogueSystemConfig m_missionCatalogue;

        [SerializeField]
        private TraderMissionCatalogueConfig m_traderCatalogue;

        [SerializeField]
        private float m_timeToRestock;
        [SerializeField]
        private int m_maxStock;

        [SerializeField]
        private LocalizedString m_offerDescription;
        [SerializeField]
        private LocalizedString m_outOfStock;

        /// <summary>
        /// Game time elapsed since the last restock. It is reset to 0 on restock, and any overshoot
        /// is discarded.
        /// </summary>
        private float m_currentTime;
        private int m_currentStock;
        private Coroutine m_traderTimerCoroutine;

        /// <summary>
        /// Seconds left until restock, rounded, for display.
        /// </summary>
        private IntReference m_timeReference = new IntReference();

        /// <summary>
        /// Scratch lists that UpdateTrade clears and fills again on each refresh.
        /// </summary>
        private List<TraderCatalogueConfig.TraderData> l_cardsRequest = new List<TraderCatalogueConfig.TraderData>();
        private List<CardDataConfig> l_cardsOffer = new List<CardDataConfig>();
        private List<MissionReference> l_missions = new List<MissionReference>();

        private TraderCatalogueConfig.TraderData m_currentRequest = default;
        public TraderCatalogueConfig.TraderData CurrentRequest => m_currentRequest;

        private CardDataConfig m_currentOffer = null;
        public CardDataConfig CurrentOffer => m_currentOffer;

        public int CurrentStock => m_currentStock;

        public int MaxStock => m_maxStock;

        public Action OnUpdateTrade;

        public Card Card { get; set; }

        public IntReference TimeReference => m_timeReference;

        private void Start()
        {
            // StartCoroutine runs the timer up to its first yield at once. The lines after it then
            // set stock and time to their start values.
            m_traderTimerCoroutine = StartCoroutine(TraderTimer());
            m_currentStock = m_maxStock;
            m_currentTime = 0.0f;
            UpdateTrade();
        }

        public string GetDescription()
        {
            return GetOfferDescription() ?? "";
        }

        private string GetOfferDescription()
        {
            // With stock, request and offer all present, the text is filled as, for example, "3x
            // ", the requested card's name, then the offered card's name. Otherwise the
            // out-of-stock text is used.
            if (m_currentStock > 0 && CurrentRequest.Card != null && m_currentOffer != null)
                return String.Format(LocalizationManager.GetTranslation(m_offerDescription.mTerm), $"{CurrentRequest.Quantity}x ", CurrentRequest.Card.NewCardName, m_currentOffer.NewCardName);
            else
                return LocalizationManager.GetTranslation(m_outOfStock.mTerm);
        }

        #region Logic
        private IEnumerator TraderTimer()
        {
            while (true)
            {
                m_currentTime += GameTime.DeltaTime;
                // With a 60 second restock and 45.4 seconds elapsed, this is 14.6 rounded to 15.
                m_timeReference.value = Mathf.RoundToInt(m_timeToRestock - m_currentTime);

                if (m_currentTime >= m_timeToRestock)
                {
                    m_currentStock = m_maxStock;
                    m_currentTime = 0.0f;
                    UpdateTrade();
                }
                yield return null;
            }
        }

        private void UpdateTrade()
        {
            l_cardsRequest.Clear();
            l_cardsOffer.Clear();


            // Once the pool ID reaches the catalogue count, the last catalogue is used with repeat
            // on. Otherwise the catalogue whose poolID matches is used. If none matches, both
            // lists stay empty.
            if (m_missionCatalogue.currentMissionPoolID >= m_missionCatalogue.missionCatalogues.Count)
            {
                List<MissionsCatalogueConfig> l_missionCatalogue = m_missionCatalogue.missionCatalogues;
                PopulateOfferRequest(l_missionCatalogue[l_missionCatalogue.Count - 1], true);
            }
            else
            {
                for (int i = 0; i < m_missionCatalogue.missionCatalogues.Count; i++)
                {
                    if (m_missionCatalogue.missionCatalogues[i] == null)
                        continue;

                    if (m_missionCatalogue.missionCatalogues[i].poolID == m_missionCatalogue.currentMissionPoolID)
                    {
                        PopulateOfferRequest(m_missionCatalogue.missionCatalogues[i], false);
                        break;
                    }
                }
            }

            // With no requests, the previous request is kept.
            if (l_cardsRequest.Count > 0)
            {
                m_currentRequest = l_cardsRequest[UnityEngine.Random.Range(0, l_cardsRequest.Count)];
            }

            // Removes the requested card from the offers so the trader never gives back the card
            // it asks for. Walking backwards keeps the indices valid while removing.
            for (int i = l_cardsOffer.Count - 1; i >= 0; i--)
            {
                if (l_cardsOffer[i] == m_currentRequest.Card)
                {
                    l_cardsOffer.RemoveAt(i);
                }
            }

            // Duplicate entries raise a card's chance of being picked. A card that appears twice
            // among four entries is picked half the time. With no offers left, the previous offer
            // is kept.
            if (l_cardsOffer.Count > 0)
                m_currentOffer = l_cardsOffer[UnityEngine.Random.Range(0, l_cardsOffer.Count)];
           
            Card.RefreshTaskHint();
            Card.Graphics.SetEventWarning(true);

            // Listeners get this event after every refresh, even when the request and offer did
            // not change.
            OnUpdateTrade?.Invoke();
        }

        private void PopulateOfferRequest(MissionsCatalogueConfig p_catalogue, bool p_repeat)
        {
            // l_missions is replaced by a new list of the pool's missions.
            m_missionCatalogue.GetAllPossibleMissionsFromPool(p_catalogue.poolID, out l_missions, p_repeat);

            for (int i = 0; i < l_missions.Count; i++)
            {
                // Missions without data or without a related card are skipped.
                if (l_missions[i].m_missionDataConfig == null || l_missions[i].m_missionDataConfig.relatedCard == null)
                    continue;

                l_cardsOffer.Add(l_missions[i].m_missionDataConfig.relatedCard);
            }

            // Adds the request entries of every trader catalogue entry tied to this mission
            // catalogue, so several matching entries all count.
            for (int i = 0; i < m_traderCatalogue.traderMissionData.Count; i++)
            {
                if (m_traderCatalogue.traderMissionData[i].Mission == p_catalogue)
                {
                    for (int j = 0; j < m_traderCatalogue.traderMissionData[i].Trader.traderData.Count; j++)
                    {
                        l_cardsRequest.Add(m_traderCatalogue.traderMissionData[i].Trader.traderData[j]);
                    }
                }
            }
        }

        public void GiveOffer()
        {
            // Stock is not checked here. The card is created on the next frame at the trader's
            // position, with offsets between 0 and 2.
            m_currentStock--;
            CardCreator.Instance.CreateInNextFrame(CurrentOffer, true, transform.position, 0f, 2f);
        }
        #endregion

        #region IInstance Implementation

        public void ResetInstance()
        {
            // Stops the restock timer and restores full stock and a zeroed timer. The current
            // request and offer stay unchanged.
            StopCoroutine(m_traderTimerCoroutine);
            m_currentStock = m_maxStock;
            m_currentTime = 0f;
        }

        public GameObject GetPrefab()
        {
            return this.gameObject;
        }
        #endregion

        public void Save(string p_index)
        {
            // Each key starts with p_index, so several traders can be saved side by side. Load
            // must be given the same index.
            SaveHandlerManager.Instance.Save(p_index + "_TRADER_STOCK", m_currentStock);
            SaveHandlerManager.Instance.Save(p_index + "_TRADER_TIME", m_currentTime);
            SaveHandlerManager.Instance.Save(p_index + "_TRADER_REQUEST", m_currentRequest);
            SaveHandlerManager.Instance.Save(p_index + "_TRADER_OFFER", m_currentOffer);
        }

        public void Load(string p_index)
        {
            // Writes the values straight into the fields. No trade refresh runs and OnUpdateTrade
            // is not raised.
            SaveHandlerManager.Instance.Load(p_index + "_TRADER_STOCK",ref m_currentStock);
            SaveHandlerManager.Instance.Load(p_index + "_TRADER_TIME", ref m_currentTime);
            SaveHandlerManager.Instance.Load(p_index + "_TRADER_REQUEST", ref m_currentRequest);
            SaveHandlerManager.Instance.Load(p_index + "_TRADER_OFFER", ref m_currentOffer);
        }
    }

}
