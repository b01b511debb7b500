/*
 * Serializable data pairing a passive ability with a recipe and an active flag.
 */
using Solbevio.SO;
using System;
using UnityEngine;

namespace Solbevio.Cards
{
	[Serializable]
	public class EquippedPassiveAbilityWithStackTriggerRecipe
	{
		public PassiveAbilityConfig ability;
		public RecipeConfig recipe;
		public bool isActive;
	}
}
