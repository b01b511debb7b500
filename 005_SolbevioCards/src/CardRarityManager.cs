/*
 * Picks a rarity for a newly spawned card and turns a card's base price, uses and AP into
 * rarity-adjusted values. GetRandCardRarity draws one random number and tests it against the
 * golden, shiny and foil thresholds in that order for Solbevio-tagged cards. Other cards can only
 * become foil, and only when they come from a pack. The chance helpers also set the board's
 * spawnedFirstsolbevio flag, and a force setting for the first Solbevio returns a chance of 1.
 */
using UnityEngine;
using Solbevio.Utilities;
using Solbevio.SO;
using Solbevio.Boards;

namespace Solbevio.Cards
{
    public class CardRarityManager : Singleton<CardRarityManager>
    {
        [Header("Design")]
        [SerializeField] private int m_foilCardPriceRaise = 0;
        [SerializeField] private int m_foilCardUsesRaise = 0;
        [SerializeField] private int m_foilCardAPRaise = 0;

        /// <summary>
        /// Scratch value shared by the three stat getters and overwritten on each call.
        /// </summary>
        private int l_value;

        public CardRarity GetRandCardRarity(CardTag p_tag, bool p_fromPack)
        {
            // These guards run before any chance helper reads Board.Current.
            if (!IsSolbevioSelected.SELECTED) return CardRarity.NORMAL;
            if (Board.Current == null || Board.Current.routeDataConfig == null) return CardRarity.NORMAL;

            // One roll is reused for every tier, so the tiers overlap. With golden 0.02 and shiny
            // 0.10, rolls below 0.02 give GOLDEN and rolls from 0.02 up to 0.10 give SHINY, so
            // SHINY comes up about 8% of the time.
            float l_rand = UnityEngine.Random.Range(0f, 1f);

            if (IsSolbevio(p_tag))
            {
                // Golden is tested first, so its helper gets the first chance to claim a forced
                // first spawn.
                if (GetGoldenSolbevioChance() > l_rand)
                {
                    Board.Current.spawnedFirstsolbevio = true;
                    return CardRarity.GOLDEN;
                }

                if (GetShinySolbevioChance() > l_rand)
                {
                    Board.Current.spawnedFirstsolbevio = true;
                    return CardRarity.SHINY;
                }

                if (GetFoilSolbevioChance() > l_rand)
                    return CardRarity.FOIL;

                return CardRarity.NORMAL;
            }
            else
            {
                // A non-pack roll never yields a foil for these cards.
                if (p_fromPack && GetFoilCardChance() > l_rand)
                    return CardRarity.FOIL;

                return CardRarity.NORMAL;
            }
        }

        private float GetFoilSolbevioChance()
        {
            if (!Board.Current.spawnedFirstsolbevio && Board.Current.rarityChances.forceFirstSolbevioAsFoil)
            {
                Board.Current.spawnedFirstsolbevio = true;
                return 1;
            }
            Board.Current.spawnedFirstsolbevio = true;
            return Board.Current.rarityChances.foilSolbevioChance;
        }

        private float GetShinySolbevioChance()
        {
            if (!Board.Current.spawnedFirstsolbevio && Board.Current.rarityChances.forceFirstSolbevioAsShiny)
            {
                Board.Current.spawnedFirstsolbevio = true;
                return 1;
            }
            // Leaves the flag unset while a foil force is pending, so the later foil check can
            // still treat this card as the first Solbevio.
            if (!Board.Current.rarityChances.forceFirstSolbevioAsFoil)
                Board.Current.spawnedFirstsolbevio = true;
            return Board.Current.rarityChances.shinyChance;
        }

        private float GetGoldenSolbevioChance()
        {
            if (!Board.Current.spawnedFirstsolbevio && Board.Current.rarityChances.forceFirstSolbevioAsGolden)
            {
                Board.Current.spawnedFirstsolbevio = true;
                return 1;
            }
            // Same idea: a pending shiny or foil force keeps the first spawn open for a later
            // tier.
            if (!Board.Current.rarityChances.forceFirstSolbevioAsShiny && !Board.Current.rarityChances.forceFirstSolbevioAsFoil)
                Board.Current.spawnedFirstsolbevio = true;
            return Board.Current.rarityChances.goldenChance;
        }

        private float GetFoilCardChance()
        {
            return Board.Current.rarityChances.foilChance;
        }

        private float GetShinyChance()
        {
            return Board.Current.rarityChances.shinyChance;
        }

        private bool IsSolbevio(CardTag p_tag)
        {
            return p_tag.HasFlag(CardTag.Solbevio) || p_tag.HasFlag(CardTag.WildSolbevio);
        }

        public int GetCardPrice(CardDataConfig p_card, CardRarity p_rarity)
        {
            // A card that can't be sold, or has a value of 0 or less, is worth 0 at any rarity.
            if (!p_card.Sellable || p_card.Value <= 0) return 0;

            l_value = p_card.Value;
            if (p_rarity == CardRarity.FOIL)
                l_value += m_foilCardPriceRaise;

            return l_value;
        }

        public int GetCardUses(CardDataConfig p_card, CardRarity p_rarity)
        {
            // Tall grass, cards with 0 or fewer uses, and food or consumable cards keep their base
            // uses and get no foil bonus.
            if (p_card.IsTallGrass) return p_card.Uses;
            if (p_card.Uses <= 0) return p_card.Uses;

            if ((p_card.Tag.HasFlag(CardTag.Food) || p_card.Tag.HasFlag(CardTag.Consumable)))
                return p_card.Uses;

            l_value = p_card.Uses;
            if (p_rarity == CardRarity.FOIL)
                l_value += m_foilCardUsesRaise;

            return l_value;
        }

        public int GetCardAP(CardDataConfig p_card, CardRarity p_rarity)
        {
            // A card with an AP value of 0 or less gives 0 AP and gets no foil bonus.
            if (p_card.ApValue <= 0) return 0;

            l_value = p_card.ApValue;
            if (p_rarity == CardRarity.FOIL)
                l_value += m_foilCardAPRaise;

            return l_value;
        }
    }
}
