/*
 * Keeps the list of cards housed in team houses and decides when that team is wiped out. Houses
 * announce themselves through static events on TeamMemberHouse. Each registered house's populate
 * and vacate events add or remove a card from Team and hook or unhook its fighter's defeat and
 * knockout events. Defeats and the end of the knockout UI both run CheckWipeOut. A knockout during
 * exploration with the whole on-board team down is queued to the UI, which then raises
 * OnPlayerKnockedOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Cards
{
	public class TeamManager : Singleton<TeamManager>
	{
		public List<Card> Team { get; private set; }
		private List<TeamMemberHouse> m_houses = new List<TeamMemberHouse>();

		[HideInInspector] public Action onWipedOut;

		public Action<Transform> OnPlayerKnockedOut;

		public List<TeamMemberHouse> Houses => m_houses;

		/// <summary>
		/// The static house events outlive this instance, so they are unsubscribed again in
		/// OnDestroy.
		/// </summary>
		protected override void OnAwake()
		{
			Team = new List<Card>();
			base.OnAwake();
			TeamMemberHouse.s_newHouseCreated += RegisterHouse;
			TeamMemberHouse.s_houseRemoved += UnregisterHouse;
		}

		/// <summary>
		/// Gets called after UIManager spawns, and subscribes to the knockout UI finishing so the team can be checked for a wipe out
		/// </summary>
		/// <param name="p_managerType"></param>
		/// <param name="p_class"></param>
		protected override void CheckManagerSpawned(Type p_managerType, Singleton p_class)
		{
			if (p_managerType == typeof(UIManager))
			{
				UIManager.Instance.OnKnockoutUIFinished += HandleKnockoutFinished;
			}
		}

		/// <summary>
		/// Checks for a wipe out if player has lost
		/// </summary>
		private void HandleKnockoutFinished()
		{
			CheckWipeOut();
		}
		
		private void RegisterHouse(TeamMemberHouse p_house)
		{
			p_house.transform.SetParent(transform);
			p_house.onPopulate.AddListener(AddCardToTeam);
			p_house.onVacate.AddListener(RemoveCardFromTeam);
			m_houses.Add(p_house);
		}

		private void UnregisterHouse(TeamMemberHouse p_house)
		{
			p_house.onPopulate.RemoveListener(AddCardToTeam);
			p_house.onVacate.RemoveListener(RemoveCardFromTeam);
			m_houses.Remove(p_house);
		}

		private void AddCardToTeam(Card p_card)
		{
			p_card.Fighter.onDefeated.AddListener(CheckWipeOut);
			p_card.Fighter.OnSolbevioKnockedOut += HandleSolbevioKnockedOut;
			Team.Add(p_card);
		}

		private void HandleSolbevioKnockedOut(Transform p_target)
		{
			// Acts only when no team card on the current board is conscious and the exploring flag
			// is set. Raising OnPlayerKnockedOut is deferred into the UI queue.
			if (!AreAllSolbeviosKnockedOut() || !IsExploring.EXPLORING)
			{
				return;
			}
			UIManager.Instance.NotifyToEnterToQueueKnockedOut(()=>OnPlayerKnockedOut?.Invoke(p_target));
		}

		private void RemoveCardFromTeam(Card p_card)
		{
			p_card.Fighter.OnSolbevioKnockedOut -= HandleSolbevioKnockedOut;
			p_card.Fighter.onDefeated.RemoveListener(CheckWipeOut);
			Team.Remove(p_card);
		}

		/// <summary>
		/// Invokes onWipedOut if no team member in the current board is conscious
		/// </summary>
		public void CheckWipeOut()
		{
			// Team cards off the current board are ignored, so an empty team, or one wholly
			// elsewhere, counts as wiped out. For example, two unconscious cards on the board plus
			// one conscious card elsewhere invokes onWipedOut.
			var l_wipedOut = true;
			for (int i = 0; i < Team.Count; i++)
			{
				if (CardCreator.Instance.IsCardInCurrentBoard(Team[i]) && !Team[i].Fighter.Unconscious)
				{
					l_wipedOut = false;
					break;
				}
			}
			if (l_wipedOut)
			{
				onWipedOut?.Invoke();
			}
		}

		/// <summary>
		/// Returns true if all Solbevios in the current board are knocked out
		/// </summary>
		/// <returns></returns>
		public bool AreAllSolbeviosKnockedOut()
		{
			var l_wipedOut = true;
			for (int i = 0; i < Team.Count; i++)
			{
				if (CardCreator.Instance.IsCardInCurrentBoard(Team[i]) && !Team[i].Fighter.Unconscious)
				{
					l_wipedOut = false;
					break;
				}
			}
			return l_wipedOut;
		}
		
		public TeamMemberHouse FindAvailableHouseFor(Card p_card)
		{
			// Takes the first registered house with a free slot and populates it. When all houses
			// are full, it returns null and populates nothing.
			var l_house = m_houses.FirstOrDefault(h => h.HasAvailableSlot());
			if (l_house != null)
			{
				l_house.Populate(p_card);
			}
			return l_house;
		}

		public void EndCombats()
		{
			for (int i = 0; i < Team.Count; i++)
			{
				var l_fighter = Team[i].Fighter;
				if (l_fighter.IsFighting)
				{
					l_fighter.EndCombat();
				}
			}
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
			TeamMemberHouse.s_newHouseCreated -= RegisterHouse;
			TeamMemberHouse.s_houseRemoved -= UnregisterHouse;
		}
	}
}
