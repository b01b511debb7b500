/*
 * Turns a card into a container that takes in stacks of one card type dropped onto it and hands
 * them back one at a time. Setup wires it to its card's stack-receive, grab and release events.
 * StoreCard, gated by CanStoreCard, records each accepted card as a config-and-rarity entry and
 * despawns it. Clicks and a press-and-hold coroutine call RemoveOne, which spawns entries back
 * from the front of the list. List changes are followed by UpdateGraphics, and Save and Load
 * persist the list under keys built from the given index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using Solbevio.Save;
using Solbevio.Adaptors;

namespace Solbevio.Cards
{
	public class Storage : MonoBehaviour, IInstance
	{
		#region Variables

        /// <summary>
        /// Value that stands in for a despawned card. Two entries are equal when both config and
        /// rarity match, which is what List.Remove in RemoveData uses to pick the first matching
        /// entry.
        /// </summary>
        public struct StoredCardData : IEquatable<StoredCardData>
        {
	        public CardDataConfig CardDataConfig;
	        public CardRarity CardRarity;
	        public StoredCardData(CardDataConfig p_cardDataConfig, CardRarity p_cardRarity)
	        {
		        CardDataConfig = p_cardDataConfig;
		        CardRarity = p_cardRarity;
	        }

	        public bool Equals(StoredCardData other)
	        {
		        return Equals(CardDataConfig, other.CardDataConfig) && CardRarity == other.CardRarity;
	        }

	        public override bool Equals(object obj)
	        {
		        return obj is StoredCardData other && Equals(other);
	        }

	        public override int GetHashCode()
	        {
		        return HashCode.Combine(CardDataConfig, (int)CardRarity);
	        }
        }

        public int StoredAmount => m_storedCardDatas.Count;
		public List<CardDataConfig> StoredCardDatas => m_storedCardDatas.ConvertAll(x => x.CardDataConfig);
		/// <summary>
		/// Exposes the live list, so changes made through it skip UpdateGraphics.
		/// </summary>
		public List<StoredCardData> StoredCardDatasRef => m_storedCardDatas;

		[SerializeField] private SpriteRenderer m_holdFillSPR;
		/// <summary>
		/// Seconds the press must be held, after the click window, before each burst of drops.
		/// </summary>
		[SerializeField] private float m_timetoAutoDrop=0.5f;
		[SerializeField, NaughtyAttributes.ReadOnly] private bool m_autoDrop;
		private StorageConfig m_config;
		private List<StoredCardData> m_storedCardDatas = new List<StoredCardData>();
		private Card m_card;
		private string m_fillShaderParameter = "_Fill";
		/// <summary>
		/// Set once the hold phase of AutoDropCoroutine begins, so the release handler skips its
		/// single-card drop.
		/// </summary>
		private bool l_stopNormalClick;
		private Coroutine l_tempAutoDrop;
		#endregion

		#region Event Listeners
		private void AddEventListeners()
		{
			m_card.Stackable.onReceiveStackable.AddListener(StoreCard);
			m_card.Draggable.onGrab.AddListener(DragGrabEventListener);
			m_card.Draggable.onRelease.AddListener(DragReleaseEventListener);
		}
		
		private void RemoveEventListeners()
		{
			m_card?.Stackable.onReceiveStackable.RemoveListener(StoreCard);
			m_card?.Draggable.onGrab.RemoveListener(DragGrabEventListener);
			m_card?.Draggable.onRelease.RemoveListener(DragReleaseEventListener);
		}
		#endregion

		#region Set Up
		/// <summary>
		/// Must run before any drag or stack event reaches this component, because the listeners
		/// and UpdateGraphics both need m_card and CanStoreCard needs m_config.
		/// </summary>
		public void Setup(Card p_card)
		{
			m_holdFillSPR = p_card.Graphics.GetholdFillSPR;
			m_card = p_card;
			m_config = m_card.CardBehavior.Config.StorageConfig;
			AddEventListeners();
			UpdateGraphics();
		}
		#endregion
		#region In drag input
		/// <summary>
		/// Updates the visuals of auto-drop
		/// </summary>
		private void DragGrabEventListener()
		{
			m_holdFillSPR.enabled = true;
			m_holdFillSPR.material.SetFloat(m_fillShaderParameter, 0);
			l_stopNormalClick = false;
			// Cancels a coroutine left from an earlier grab so two never drop cards at once. A new
			// one starts only if something is stored.
			if (l_tempAutoDrop != null)
			{
				StopCoroutine(l_tempAutoDrop);
			}
			if (m_storedCardDatas.Count > 0)
			{
				l_tempAutoDrop = StartCoroutine(AutoDropCoroutine());
			}
		}
		/// <summary>
		/// While dragging and the mouse is still being pressed, allow auto-drop. Automatically stops upon release.
		/// </summary>
		/// <returns></returns>
		private IEnumerator AutoDropCoroutine()
		{
			var l_time=0f;
			// First phase waits out the click window. If dragging starts in it, the press was a
			// drag rather than a hold, and nothing drops.
			while (Time.time - Draggable.clickTime < Draggable.clickTimeLimit)
			{
				yield return null;
				if (Draggable.startToMove)
				{
					yield break;
				}
			}
			while (!Draggable.startToMove)
			{
				l_time += Time.deltaTime;
				l_stopNormalClick = true;
				// Each time the held time passes the limit, five drops fire at once and the timer
				// restarts. OnClick ignores calls once storage is empty, so fewer may spawn.
				if (l_time > m_timetoAutoDrop)
				{
					m_card.Graphics.PlayShakeOnce();
					for (int i = 0; i < 5; i++)
					{
						OnClick();
					}

					l_time = 0f;
				}
				// Fill runs from 0 to 1 over the hold; for example, 0.25 s of a 0.5 s limit gives
				// 0.5.
				m_holdFillSPR.material.SetFloat(m_fillShaderParameter,l_time/m_timetoAutoDrop);
				yield return null;
				if (Draggable.startToMove || m_storedCardDatas.Count <= 0)
				{
					m_holdFillSPR.material.SetFloat(m_fillShaderParameter, 0);
					yield break;
				}
			}
		}

		/// <summary>
		/// Upon release perform a normal single click dropping if no auto-drop was performed
		/// </summary>
		/// <param name="p_forcedDrop"></param>
		private void DragReleaseEventListener(bool p_forcedDrop)
		{
			// A single drop happens only for a short click, where the hold phase never started and
			// the release came within the click window.
			if (!l_stopNormalClick&&!Draggable.beforeClickTime&&(Time.time - Draggable.clickTime < Draggable.clickTimeLimit))
			{
				OnClick();
			}
			m_holdFillSPR.enabled = false;
			m_holdFillSPR.material.SetFloat(m_fillShaderParameter, 0);
			if (l_tempAutoDrop != null)
			{
				StopCoroutine(l_tempAutoDrop);
			}
		}
		/// <summary>
		///Force drop one at a time
		/// </summary>
		private void OnClick()
		{
			if (m_storedCardDatas.Count <= 0)
			{
				return;
			}
			RemoveOne();
		}
		#endregion

		#region Storage Management
		public void StoreCard(Stackable p_stackable)
		{
			//full stack if an item is holding another... or enters a stack
			if (p_stackable.CardBehavior.Tag.HasFlag(CardTag.StackMember | CardTag.Item) || (p_stackable.CardBehavior.Config == m_card.CardBehavior.Config && m_storedCardDatas.Count == 0 && p_stackable.Card.StorageComponent!=null && p_stackable.Card.StorageComponent.m_storedCardDatas.Count == 0)|| p_stackable.Card.Despawning)
			{
				return;
			}
			// The stack is detached before the checks below, so a stack that is then refused stays
			// detached.
			p_stackable.Detach();

			if (!CanStoreCard(p_stackable.Card) || !p_stackable.IsHomogenousStack() || p_stackable.IsAnyCardMarkedToDestroy())
			{
				return;
			}

			List<Stackable> l_stack = p_stackable.GetAllInStack();

			// Each card gets its config and rarity recorded before it is despawned, and the
			// graphics refresh after every card.
			for (int i = 0; i < l_stack.Count; i++)
			{
				m_storedCardDatas.Add(new StoredCardData(l_stack[i].Card.CardBehavior.Config, l_stack[i].CardBehavior.CardRarity));
				l_stack[i].Card.Despawn();
				UpdateGraphics();
			}
		}
		private bool CanStoreCard(Card p_card)
		{
			var l_can = false;
			if (m_storedCardDatas.Count >= m_config.MaxStorageAmount)
			{
				m_card.Graphics.PlayStorageFullPopUp();
				return false;
			}
			// Only the config of the front entry is compared, and this check keeps every entry
			// sharing it.
			if (m_storedCardDatas.Count > 0 && p_card.CardBehavior.Config != m_storedCardDatas[0].CardDataConfig)
			{
				return false;

			}

			// On overflow of an allowed stack, the part that does not fit is split off and the
			// rest is accepted.
			if (HasStorableTag(p_card) && m_storedCardDatas.Count + p_card.Stackable.GetAllInStack().Count > m_config.MaxStorageAmount)
			{
				StoreStack(p_card);
				return true;
			}
			for (int i = 0; i < m_config.TagsToStore.Count; i++)
			{
				if (p_card.CardBehavior.Config.Tag.HasFlag(m_config.TagsToStore[i]))
				{
					l_can = true;
					break;
				}
			}

			return l_can;
		}
		private void StoreStack(Card p_card)
		{
			var l_allInStack = p_card.Stackable.GetAllInStack();
			var l_slots = m_config.MaxStorageAmount - m_storedCardDatas.Count;
			for (int i = 0; i < l_allInStack.Count; i++)
			{
				if (i >= l_slots)
				{
					l_allInStack[i].Detach(true);
					break;
				}
			}
		}
		private bool HasStorableTag(Card p_card)
		{
			for (int i = 0; i < m_config.TagsToStore.Count; i++)
			{
				if (p_card.CardBehavior.Config.Tag.HasFlag(m_config.TagsToStore[i]))
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Only adds to a storage that already holds that card type and is not full, so an empty
		/// storage never auto-stores.
		/// </summary>
		public bool CanAutoStoreCard(Card p_card)
		{
			return m_storedCardDatas.Count >0 && m_storedCardDatas.Count < m_config.MaxStorageAmount && p_card.CardBehavior.Config == m_storedCardDatas[0].CardDataConfig && HasStorableTag(p_card);
		}
		private void RemoveOne()
		{
			if (m_storedCardDatas.Count <= 0)
			{
				return;
			}
			// Drops from the front, so entries leave in the order they were stored. Shiny rarity
			// is forced on the spawned card.
			var l_card = CardCreator.Instance.Create(m_storedCardDatas[0].CardDataConfig, m_card.transform.position,0,2, p_anim: false, p_forceShiny: m_storedCardDatas[0].CardRarity==CardRarity.SHINY);
			m_storedCardDatas.RemoveAt(0);
			l_card.UnstoreAnimation();
			UpdateGraphics();
		}

		public void RemoveData(StoredCardData p_data)
		{
			// Removes the first entry equal to p_data. If none matches, the list is unchanged, but
			// the graphics still refresh.
			m_storedCardDatas.Remove(p_data);
			UpdateGraphics();
		}
		#endregion
		private void UpdateGraphics()
		{
			// Guard for calls before Setup or after ResetInstance, when m_card is null.
			if (m_card == null)
			{
				return;
			}
			m_card.Graphics.SetStoredAmount(m_storedCardDatas.Count);
			m_card.PlayFullBounce();
			m_card.Graphics.SetStoredItem(m_storedCardDatas.Count >0? m_storedCardDatas[0].CardDataConfig:null);
		}
		public void ResetInstance()
		{
			
			if (m_holdFillSPR != null)
			{
				m_holdFillSPR.enabled = false;
				m_holdFillSPR.material.SetFloat(m_fillShaderParameter,0);
			}
			
			// The count is taken once because RemoveOne shrinks the list. Every stored entry is
			// spawned back as a card before the storage is reset.
			var l_storedAmount = m_storedCardDatas.Count;
			for (int i = 0; i < l_storedAmount; i++)
			{
				RemoveOne();
			}
			UpdateGraphics();
			// Must run before m_card is nulled, since it reaches the events through m_card.
			RemoveEventListeners();
			m_config = null;
			m_card = null;
			m_storedCardDatas.Clear();
		}

		public GameObject GetPrefab()
		{
			return gameObject;
		}

		#region Save/Load
		public void Save(string p_index)
		{
			SaveHandlerManager.Instance.Save(p_index+"_STORAGE_DATA", m_storedCardDatas);
		}
		
		SaveReference l_reference;
		public void Load(string p_index)
		{
			if (SaveHandlerManager.Instance.HasKey(p_index+"_STORAGE_DATA"))
			{
				// Data under the combined key takes precedence. The per-entry keys below are read
				// only when it is absent.
				SaveHandlerManager.Instance.Load(p_index+"_STORAGE_DATA", ref m_storedCardDatas);
			}
			else
			{
				var l_storedAmount = 0;
				SaveHandlerManager.Instance.Load(p_index + "_STORED_CARDS_COUNT", ref l_storedAmount);
				// Appends to whatever the list already holds. A missing config ends loading at
				// that index, keeping earlier entries and skipping UpdateGraphics; for example, a
				// count of 3 with entry 1 missing keeps only entry 0.
				for (int i = 0; i < l_storedAmount; i++)
				{
					// Reset so that an entry which fails to load is not read as the previous
					// entry's reference.
					l_reference = null;
					SaveHandlerManager.Instance.Load($"{p_index}_STORAGE_CARD_CONFIG_{i}", ref l_reference);
					var l_carddataConfig = l_reference?.Reference as CardDataConfig;
					if (l_carddataConfig == null || l_carddataConfig == null)
					{
						return;
					}

					CardRarity l_cardRarity = CardRarity.NORMAL;
					SaveHandlerManager.Instance.Load($"{p_index}_STORAGE_CARD_{i}"+"_RARITY", ref l_cardRarity);
					m_storedCardDatas.Add(new StoredCardData(l_carddataConfig, l_cardRarity));
				}
			}
			UpdateGraphics();
		}
		#endregion
	}
}
