/*
 * Counts down ability cooldowns, one coroutine per call to AddAbilityCooldown, and keeps each
 * one's remaining time in a shared list that UI code reads through GetCooldownTime. Each frame the
 * coroutine adds GameTime.DeltaTime and writes the time left into its list entry. When time runs
 * out it removes the entry and calls EndCooldown on the ability. An ability with no entry reads as
 * 0 remaining.
 */
using NaughtyAttributes;
using Solbevio.Combat;
using Solbevio.GameMechanics;
using Solbevio.Utilities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.Cards
{
	public class AbilityCooldownManager : Singleton<AbilityCooldownManager>
	{
		[ReadOnly]
		[SerializeField]
		private List<CooldownByAbility> m_cooldownsByAbility = new List<CooldownByAbility>();

		public void AddAbilityCooldown(Ability p_ability, Fighter p_fighter, float p_remainingCooldown)
		{
			StartCoroutine(ManageCooldown(p_ability, p_fighter, p_remainingCooldown));
		}

		private IEnumerator ManageCooldown(Ability p_ability, Fighter p_fighter, float p_remainingCooldown = 0)
		{
			m_cooldownsByAbility.Add(new CooldownByAbility(p_ability));
			// This value counts elapsed time: it starts at CooldownTime minus the time still left,
			// and the loop ends once it reaches the scaled target. For example, CooldownTime 10, 4
			// left and a multiplier of 0.5 give a start of 6 and a target of 5, so the loop never
			// runs.
			float remainingCooldown = p_ability.CooldownTime - p_remainingCooldown;
			float cooldownTime = p_ability.CooldownTime;
			float newCooldownReduction = p_fighter.ActiveAbilityCooldownReductionMultiplier;
			cooldownTime *= newCooldownReduction;

			CooldownByAbility l_current = GetCooldownByAbility(p_ability);

			while (remainingCooldown < cooldownTime)
			{
				remainingCooldown += GameTime.DeltaTime;

				if (l_current != null)
				{
					// On the final frame elapsed time can overshoot the target, so the last value
					// written may be slightly negative.
					l_current.remainingCooldownTime = p_ability.CooldownTime * newCooldownReduction - remainingCooldown;
				}

				yield return null;
			}

			// The entry is removed before EndCooldown runs, so a GetCooldownTime call made from
			// there finds no entry for this ability.
			RemoveCooldownByAbility(p_ability);
			p_ability.EndCooldown();
		}

		public float GetCooldownTime(Ability p_ability)
		{
			for (int i = 0; i < m_cooldownsByAbility.Count; i++)
			{
				if (m_cooldownsByAbility[i].ability == p_ability)
				{
					return m_cooldownsByAbility[i].remainingCooldownTime;
				}
			}

			return 0;
		}

		private CooldownByAbility GetCooldownByAbility(Ability p_ability)
		{
			for (int i = 0; i < m_cooldownsByAbility.Count; i++)
			{
				if (m_cooldownsByAbility[i].ability == p_ability)
				{
					return m_cooldownsByAbility[i];
				}
			}

			return null;
		}

		private void RemoveCooldownByAbility(Ability p_ability)
		{
			for (int i = 0; i < m_cooldownsByAbility.Count; i++)
			{
				if (m_cooldownsByAbility[i].ability == p_ability)
				{
					m_cooldownsByAbility.RemoveAt(i);
				}
			}
		}

		[System.Serializable]
		private class CooldownByAbility
		{
			public Ability ability;
			public float remainingCooldownTime;

			public CooldownByAbility(Ability p_ability)
			{
				ability = p_ability;
				// Until the first frame of the coroutine, this holds the unscaled CooldownTime.
				remainingCooldownTime = p_ability.CooldownTime;
			}
		}
	}
}
