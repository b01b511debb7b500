/*
 * Serializable data pairing a passive ability with card tags and cards.
 */
using Solbevio.SO;
using System;
using System.Collections.Generic;

namespace Solbevio.Cards
{
	[Serializable]
	public class EquippedPassiveAbilityWithNearCardTrigger
	{
		public PassiveAbilityConfig ability;
		public CardTag tags;
		public List<CardDataConfig> cards;
	}
}
