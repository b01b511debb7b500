/*
 * Serializable data pairing an ability config with a recipe config.
 */
using Solbevio.SO;
using System;
using UnityEngine;

namespace Solbevio.Cards
{
	[Serializable]
	public class RecipeWithExtraDropChanceFromEquippedAbilities
	{
		public AbilityConfig ability;
		public RecipeConfig recipe;
	}
}
