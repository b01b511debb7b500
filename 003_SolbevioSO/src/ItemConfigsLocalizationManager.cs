/*
 * Turns card, equipment, ability and status-effect configs into display text. It does this by
 * searching inspector-filled reference lists in order and filling placeholder tokens such as
 * {Amount} in description templates. Each lookup scans its list from the start and uses the first
 * matching entry. When nothing matches, most lookups return an empty string or 0, but the element
 * lookups return null. Intermediate strings, the card/amount list and the loop flags live in
 * fields and are overwritten by each call. A result is therefore only valid as the returned value,
 * not as field state.
 */
#pragma warning disable IDE1006 // Naming Styles
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Utilities;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.SO
{
    /// <summary>
    /// Every list below is paired with one public lookup. Entries are matched by reference equality
    /// on their config, so a card listed twice only ever yields its first entry.
    /// </summary>
    public class ItemConfigsLocalizationManager : Singleton<ItemConfigsLocalizationManager>
    {
        [SerializeField] List<CardDataHealTaskActionReference> m_cardDataHealTaskActionReferences = new List<CardDataHealTaskActionReference>();
        [SerializeField] List<CardDataStatusEffectTaskActionReference> m_cardDataStatusEffectTaskActionReferences = new List<CardDataStatusEffectTaskActionReference>();
        [SerializeField] List<TraderCardDataReference> m_traderCardDataReference = new List<TraderCardDataReference>();
        [SerializeField] List<InfoCardDataReference> m_infoCardDataReferences = new List<InfoCardDataReference>();
        /// <summary>
        /// Read by both equipment name and description lookups, which match on
        /// equipmentCardDataConfig.
        /// </summary>
        [SerializeField] List<EquipmentConfigAndCard> m_equipmentReferences = new List<EquipmentConfigAndCard>();
        [SerializeField] List<EquipmentIdeaReference> m_equipmentIdeaReferences = new List<EquipmentIdeaReference>();
        /// <summary>
        /// Membership gate for GetScoutOrderByCardData. A card absent here gets an empty string
        /// even if its element has a trainer order.
        /// </summary>
        [SerializeField] List<CardDataConfig> m_trainerCards = new List<CardDataConfig>();
        [SerializeField] List<BuilderRecipeReference> m_builderRecipes = new List<BuilderRecipeReference>();
        [SerializeField] List<BuilderRecipeReference> m_desertScoutsRecipes = new List<BuilderRecipeReference>();
        [SerializeField] List<BuilderRecipeReference> m_taskRecipes = new List<BuilderRecipeReference>();
        [SerializeField] List<StorageCapacityReference> m_storageRecipes = new List<StorageCapacityReference>();
        /// <summary>
        /// Searched with HasFlag, so one entry whose element holds several flags can serve cards of
        /// any of those elements.
        /// </summary>
        [SerializeField] List<SolbevioElementReference> m_trainerOrderReferences = new List<SolbevioElementReference>();
        [SerializeField] List<SolbevioElementReference> m_solbevioElementReferences = new List<SolbevioElementReference>();
        [SerializeField] List<SolbevioElementReference> m_medalElementReferences = new List<SolbevioElementReference>();
        [SerializeField] List<AbilityReference> m_booksAbilities = new List<AbilityReference>();
        [SerializeField] List<CardDataConfig> m_cardsToShowUse = new List<CardDataConfig>();

        [SerializeField] LocalizedString m_health;
        [SerializeField] LocalizedString m_attack;
        [SerializeField] LocalizedString m_combatSpeed;
        [SerializeField] LocalizedString m_taskSpeed;
        [SerializeField] LocalizedString m_defense;
        [SerializeField] LocalizedString m_currentHealth;
        /// <summary>
        /// Used only when building task descriptions, to show the level-0 equipment name in place
        /// of the card name for equipment-tagged cards.
        /// </summary>
        [SerializeField] EquipmentsCatalogueConfig m_allEquipments;

        List<(CardDataConfig, int)> l_cardsWithAmount = new List<(CardDataConfig, int)>(); // cache to avoid allocation every frame
        (CardDataConfig, int) l_tuple; // cache to avoid allocation every frame
        /// <summary>
        /// Loop state kept in fields for GetTaskCardAndQuantityByCardData. l_found marks whether
        /// the current ingredient already has a tuple. The two hide flags come from the last
        /// matching task reference.
        /// </summary>
        bool l_found;
        bool l_hideQuantity;
        bool l_hideName;

        /// <summary>
        /// Scratch strings reused across calls. l_tempDescription0 is shared by the info-card and
        /// status-effect lookups, and l_tempDescription1 by both the status-effect and equipment
        /// GetDescription overloads.
        /// </summary>
        string l_description;
        string l_tempDescription0;
        int l_amountOfItemsRequested;
        CardDataConfig l_tempTraderRequestedCard;
        string l_tempDescription1;
        string l_tempDescription2;
        string l_tempDescription3;

        #region Public General Methods
        /// <summary>
        /// Returns the trainer order text only for cards listed in m_trainerCards, chosen by the
        /// card's Element. Because GetTrainerOrder returns null when no order entry matches,
        /// callers can receive either an empty string or null.
        /// </summary>
        public string GetScoutOrderByCardData(CardDataConfig p_cardData)
        {
            if (!m_trainerCards.Contains(p_cardData))
                return string.Empty;

            return GetTrainerOrder(p_cardData.Element);
        }
        /// <summary>
        /// Returns the name of the first ingredient in the matching recipe that is not the card
        /// itself. For a recipe [builder, stone, wood], the result is the stone's NewCardName. If a
        /// recipe holds only the card, the search moves on to later references that match the same
        /// card.
        /// </summary>
        public string GetBuilderStructureByCardData(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_builderRecipes.Count; i++)
            {
                if (m_builderRecipes[i].cardDataConfig == p_cardData)
                {
                    // Ingredients equal to the queried card are skipped, so the card's own slot in
                    // its recipe never becomes the answer.
                    for (int j = 0; j < m_builderRecipes[i].recipeConfig.recipe.Length; j++)
                    {
                        if (m_builderRecipes[i].recipeConfig.recipe[j] != p_cardData)
                            return m_builderRecipes[i].recipeConfig.recipe[j].NewCardName;
                    }
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Counts each distinct ingredient, other than the queried card, across every matching task
        /// recipe, then prints the counts in first-seen order. A recipe [task, wood, wood, stone]
        /// gives [(wood, 2), (stone, 1)] and, with neither hide flag set, "2x Wood 1x Stone". With
        /// hideName set, the same recipe gives "2x 1x".
        /// </summary>
        public string GetTaskCardAndQuantityByCardData(CardDataConfig p_cardData)
        {
            // The list is a reused field, so it must be emptied here or counts from the previous
            // call would carry over.
            l_cardsWithAmount.Clear();
            for (int i = 0; i < m_taskRecipes.Count; i++)
            {
                if (m_taskRecipes[i].cardDataConfig == p_cardData)
                {
                    // These flags are overwritten by each matching reference, so when several
                    // references match, the last one decides the formatting for the whole string.
                    l_hideQuantity = m_taskRecipes[i].hideQuantity;
                    l_hideName = m_taskRecipes[i].hideName;
                    for (int j = 0; j < m_taskRecipes[i].recipeConfig.recipe.Length; j++)
                    {
                        if (m_taskRecipes[i].recipeConfig.recipe[j] != p_cardData)
                        {
                            l_found = false;
                            for (int k = 0; k < l_cardsWithAmount.Count; k++)
                            {
                                // Value tuples are copied when read from the list. The incremented
                                // copy has to be written back at index k, or the count would never
                                // change.
                                l_tuple = l_cardsWithAmount[k];

                                if (l_tuple.Item1 == m_taskRecipes[i].recipeConfig.recipe[j])
                                {
                                    l_tuple.Item2 = l_cardsWithAmount[k].Item2 + 1;
                                    l_cardsWithAmount[k] = l_tuple;
                                    l_found = true;
                                }
                            }
                            // Each card is added only once, so at most one existing tuple can
                            // match in the loop above.
                            if (!l_found)
                                l_cardsWithAmount.Add((m_taskRecipes[i].recipeConfig.recipe[j], 1));
                        }
                    }
                }
            }

            l_description = string.Empty;
            for (int i = 0; i < l_cardsWithAmount.Count; i++)
            {
                // Equipment cards take their display name from level 0 of the matching entry in
                // m_allEquipments. If no entry matches, nothing is appended for that card, though
                // the separator below is still added.
                if (l_cardsWithAmount[i].Item1.Tag.HasFlag(CardTag.Equipment))
                {
                    for (int j = 0; j < m_allEquipments.equipmentData.Length; j++)
                    {
                        if (m_allEquipments.equipmentData[j].cardData == l_cardsWithAmount[i].Item1)
                        {
                            string equipmentName = m_allEquipments.equipmentData[j].DataInLevel(0).equipmentName;
                            if (l_hideQuantity)
                                l_description += $"{equipmentName} ";
                            else if (l_hideName)
                                l_description += $"{l_cardsWithAmount[i].Item2}x";
                            else
                                l_description += $"{l_cardsWithAmount[i].Item2}x {equipmentName}";

                            break;
                        }
                    }
                }
                else
                {
                    if (l_hideQuantity)
                        l_description += $"{l_cardsWithAmount[i].Item1.NewCardName} ";
                    else if (l_hideName)
                        l_description += $"{l_cardsWithAmount[i].Item2}x";
                    else
                        l_description += $"{l_cardsWithAmount[i].Item2}x {l_cardsWithAmount[i].Item1.NewCardName}";
                }
                // A space is added after every entry except the last. For three entries A, B and C
                // the result is "A B C".
                if (i < l_cardsWithAmount.Count - 1)
                    l_description += " ";
            }
            return l_description;
        }
        /// <summary>
        /// Same search as GetBuilderStructureByCardData, run over the desert scout recipes: the
        /// first ingredient that is not the card itself, or an empty string.
        /// </summary>
        public string GetDesertScoutCardByCardData(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_desertScoutsRecipes.Count; i++)
            {
                if (m_desertScoutsRecipes[i].cardDataConfig == p_cardData)
                {
                    for (int j = 0; j < m_desertScoutsRecipes[i].recipeConfig.recipe.Length; j++)
                    {
                        if (m_desertScoutsRecipes[i].recipeConfig.recipe[j] != p_cardData)
                            return m_desertScoutsRecipes[i].recipeConfig.recipe[j].NewCardName;
                    }
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns the card's own Uses value, but only if the card is listed in m_cardsToShowUse.
        /// Unlisted cards report 0 whatever their Uses holds.
        /// </summary>
        public int GetUseAmountByCardData(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_cardsToShowUse.Count; i++)
            {
                if (m_cardsToShowUse[i] == p_cardData)
                    return m_cardsToShowUse[i].Uses;
            }

            return 0;
        }
        /// <summary>
        /// Returns the amount from the first heal reference for this card, or 0 when the card has
        /// none.
        /// </summary>
        public int GetHealAmountByCardData(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_cardDataHealTaskActionReferences.Count; i++)
            {
                if (m_cardDataHealTaskActionReferences[i].cardDataConfig == p_cardData)
                    return m_cardDataHealTaskActionReferences[i].recipeConfig.amount;
            }

            return 0;
        }
        /// <summary>
        /// For gamepad input, a listed card shows its gamepadVersion text with every
        /// "&lt;INPUT&gt;" token replaced by its key parameter. Without gamepad input, or when the
        /// card is not listed, the result is the card's own NewDescription.
        /// </summary>
        public string GetDescriptionByInfoCardData(CardDataConfig p_cardData, bool p_isGamepad)
        {
            for (int i = 0; i < m_infoCardDataReferences.Count; i++)
            {
                if (m_infoCardDataReferences[i].cardDataConfig == p_cardData)
                {
                    if (p_isGamepad)
                    {
                        l_tempDescription0 = m_infoCardDataReferences[i].gamepadVersion;
                        l_tempDescription0 = l_tempDescription0.Replace("<INPUT>", m_infoCardDataReferences[i].gamepadKeyParameter);
                    }
                    else
                        l_tempDescription0 = p_cardData.NewDescription;

                    return l_tempDescription0;
                }
            }

            return p_cardData.NewDescription;
        }
        /// <summary>
        /// p_level is passed straight to DataInLevel. Only the first reference whose equipment card
        /// matches is used, and an unmatched card gives an empty string.
        /// </summary>
        public string GetDescriptioneByEquipmentCard(CardDataConfig p_cardData, int p_level = 0)
        {
            for (int i = 0; i < m_equipmentReferences.Count; i++)
            {
                if (p_cardData == m_equipmentReferences[i].equipmentCardDataConfig)
                    return m_equipmentReferences[i].equipmentDataConfig.DataInLevel(p_level).equipmentDescription;
            }

            return string.Empty;
        }
        public string GetNameByEquipmentCard(CardDataConfig p_cardData, int p_level = 0)
        {
            for (int i = 0; i < m_equipmentReferences.Count; i++)
            {
                if (p_cardData == m_equipmentReferences[i].equipmentCardDataConfig)
                    return m_equipmentReferences[i].equipmentDataConfig.DataInLevel(p_level).equipmentName;
            }

            return string.Empty;
        }
        /// <summary>
        /// Equipment ideas are matched by the recipe they reveal. The description is always built
        /// for level 0 through the placeholder filling in GetDescription(EquipmentConfigAndLevel).
        /// </summary>
        public string GetDescriptionForEquipmentIdeaCard(RecipeConfig p_recipeRevealedByIdea)
        {
            for (int i = 0; i < m_equipmentIdeaReferences.Count; i++)
            {
                if (m_equipmentIdeaReferences[i].recipeRevealedByIdea == p_recipeRevealedByIdea)
                {
                    EquipmentConfigAndLevel equip = new EquipmentConfigAndLevel() { config = m_equipmentIdeaReferences[i].equipmentDataConfig, level = 0 };
                    return GetDescription(equip);
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Builds "&lt;count&gt; &lt;card name&gt;" from the trader recipe, or uses a fixed text
        /// when the reference asks for one. A recipe [trader, coin, coin, coin] gives "3 Coin".
        /// </summary>
        public string GetTraderDescription(CardDataConfig p_cardData)
        {
            // Reset before the search so the null check below can tell when a matching recipe held
            // nothing but the trader card itself.
            l_tempTraderRequestedCard = null;
            for (int i = 0; i < m_traderCardDataReference.Count; i++)
            {
                if (m_traderCardDataReference[i].traderCardDataConfig == p_cardData)
                {
                    // A fixed parameter bypasses the recipe entirely. With includeAmount set, the
                    // configured amount is prefixed, for example "2 " followed by the fixed text.
                    if (m_traderCardDataReference[i].useFixedParam)
                    {
                        if (m_traderCardDataReference[i].includeAmount)
                            return $"{m_traderCardDataReference[i].amount} {m_traderCardDataReference[i].fixedParameter}";
                        else
                            return m_traderCardDataReference[i].fixedParameter;

                    }

                    l_amountOfItemsRequested = 0;
                    for (int j = 0; j < m_traderCardDataReference[i].traderRecipe.recipe.Length; j++)
                    {
                        if (m_traderCardDataReference[i].traderRecipe.recipe[j] != p_cardData)
                        {
                            // Every non-trader ingredient is counted, but only the last one's name
                            // is kept. A mixed recipe [trader, coin, gem] would therefore read "2
                            // Gem".
                            l_tempTraderRequestedCard = m_traderCardDataReference[i].traderRecipe.recipe[j];
                            l_amountOfItemsRequested++;
                        }
                    }
                    // Breaking out rather than continuing means later references for the same
                    // trader card are never tried; the method falls through to an empty string.
                    if (l_tempTraderRequestedCard == null)
                        break;

                    return $"{l_amountOfItemsRequested} {l_tempTraderRequestedCard.NewCardName}";
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Starts from the card's own description and fills {Amount}, {StatusTime} and {Interval}
        /// from its task action config. A getter that returns an empty string leaves its token in
        /// the text unchanged.
        /// </summary>
        public string GetDescriptionByCardDataWithStatus(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_cardDataStatusEffectTaskActionReferences.Count; i++)
            {
                if (m_cardDataStatusEffectTaskActionReferences[i].cardDataConfig == p_cardData)
                {
                    l_tempDescription0 = m_cardDataStatusEffectTaskActionReferences[i].cardDataConfig.NewDescription;
                    if (m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetAmount() != string.Empty)
                        l_tempDescription0 = l_tempDescription0.Replace("{Amount}", m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetAmount());
                    if (m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetStatusTime() != string.Empty)
                        l_tempDescription0 = l_tempDescription0.Replace("{StatusTime}", m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetStatusTime());
                    if (m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetStatusInterval() != string.Empty)
                        l_tempDescription0 = l_tempDescription0.Replace("{Interval}", m_cardDataStatusEffectTaskActionReferences[i].taskActionConfig.GetStatusInterval());

                    return l_tempDescription0;
                }
            }

            return string.Empty;
        }
        /// <summary>
        /// Returns MaxStorageAmount from the first storage reference for this card, or 0 when the
        /// card has none.
        /// </summary>
        public int GetStorageCapacityByCardData(CardDataConfig p_cardData)
        {
            for (int i = 0; i < m_storageRecipes.Count; i++)
            {
                if (m_storageRecipes[i].cardDataConfig == p_cardData)
                    return m_storageRecipes[i].storageConfig.MaxStorageAmount;
            }

            return 0;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the first order entry whose element flags include every bit of p_element. For a
        /// zero-valued p_element, HasFlag is true for any entry, so the first entry wins.
        /// </summary>
        public string GetTrainerOrder(Element p_element)
        {
            for (int i = 0; i < m_trainerOrderReferences.Count; i++)
            {
                if (m_trainerOrderReferences[i].element.HasFlag(p_element))
                    return m_trainerOrderReferences[i].localizedString;
            }

            return null;
        }

        /// <summary>
        /// Same first-match HasFlag search as GetTrainerOrder, over the element name list. Returns
        /// null when nothing matches.
        /// </summary>
        public string GetSolbevioElement(Element p_element)
        {
            for (int i = 0; i < m_solbevioElementReferences.Count; i++)
            {
                if (m_solbevioElementReferences[i].element.HasFlag(p_element))
                    return m_solbevioElementReferences[i].localizedString;
            }

            return null;
        }

        /// <summary>
        /// Same first-match HasFlag search as GetTrainerOrder, over the medal list. Returns null
        /// when nothing matches.
        /// </summary>
        public string GetMedalElement(Element p_element)
        {
            for (int i = 0; i < m_medalElementReferences.Count; i++)
            {
                if (m_medalElementReferences[i].element.HasFlag(p_element))
                    return m_medalElementReferences[i].localizedString;
            }

            return null;
        }

        /// <summary>
        /// The LocalizedString fields are returned where a string is expected, which relies on
        /// LocalizedString converting implicitly to string. Attribute values without a case, such
        /// as None, give an empty string.
        /// </summary>
        public string GetAttributeName(Attribute p_attribute)
        {
            switch (p_attribute)
            {
                case Attribute.Health:
                    return m_health;
                case Attribute.Attack:
                    return m_attack;
                case Attribute.CombatSpeed:
                    return m_combatSpeed;
                case Attribute.TaskSpeed:
                    return m_taskSpeed;
                case Attribute.Defense:
                    return m_defense;
                case Attribute.Current_Health:
                    return m_currentHealth;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Fills {StatusTime}, {Amount} and {Interval} in the status-effect text template. A getter
        /// that returns an empty string leaves its token untouched.
        /// </summary>
        public string GetDescription(StatusEffectConfig p_statusEffect, StatusEffectTextsConfig.StatusEffectTextConfig p_statusEffectText)
        {
            l_tempDescription1 = p_statusEffectText.Description;
            if (p_statusEffect.GetStatusTime() != string.Empty)
                l_tempDescription1 = l_tempDescription1.Replace("{StatusTime}", p_statusEffect.GetStatusTime());
            if (p_statusEffect.GetAmount() != string.Empty)
                l_tempDescription1 = l_tempDescription1.Replace("{Amount}", p_statusEffect.GetAmount());
            if (p_statusEffect.GetInterval() != string.Empty)
                l_tempDescription1 = l_tempDescription1.Replace("{Interval}", p_statusEffect.GetInterval());

            return l_tempDescription1;
        }

        /// <summary>
        /// Fills the equipment description for one level: first from that level's ability, then
        /// from its effect. String.Replace removes a token once it is filled, so for tokens both
        /// can supply, such as {Amount} or {CardName}, the ability's value wins and the effect only
        /// fills what is left.
        /// </summary>
        public string GetDescription(EquipmentConfigAndLevel p_equipment)
        {
            l_tempDescription1 = p_equipment.Description;
            // equipmentLevels is indexed directly by p_equipment.level, so the level must be a
            // valid index into that array.
            AbilityConfig ability = p_equipment.config.equipmentLevels[p_equipment.level].ability;
            if (ability != null)
            {
                if (ability.GetCreatedCardName() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{CardName}", ability.GetCreatedCardName());
                if (ability.GetAttrBonus() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrBonus}", ability.GetAttrBonus());
                if (ability.GetAttrMultiplierAsPercent() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrMultiplierAsPercent}", ability.GetAttrMultiplierAsPercent());
                if (ability.GetAmount() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Amount}", ability.GetAmount());
                if (ability.GetStatusTime() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{StatusTime}", ability.GetStatusTime());
                if (ability.GetStatusInterval() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Interval}", ability.GetStatusInterval());
                if (ability.GetAttribute() != Attribute.None)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttributeName}", GetAttributeName(ability.GetAttribute()));
                if (ability.GetChance() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Chance}", ability.GetChance());
                if (ability.GetBurnMultiplier() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{BurnMultiplier}", ability.GetBurnMultiplier());
                // This step runs after all named tokens are replaced and turns {0} into the
                // created card's name. It requires ability.effects to have at least one element.
                // The remaining text must hold only valid numeric format items, because
                // string.Format throws FormatException on any other brace text.
                if (ability.effects[0] != null && ability.effects[0].ShouldShowCardDroppedAsParam)
                    l_tempDescription1 = string.Format(l_tempDescription1, ability.GetCreatedCardName());
            }
            EffectConfig effect = p_equipment.config.equipmentLevels[p_equipment.level].effect;
            if (effect != null)
            {
                if (effect.GetTaskSpeedModifier() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{TaskSpeedModifier}", effect.GetTaskSpeedModifier());
                if (effect.GetAttrMultiplier() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrMultiplier}", effect.GetAttrMultiplier());
                if (effect.GetAttrBonus() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrBonus}", effect.GetAttrBonus());
                if (effect.GetAttrReduced() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrReduced}", effect.GetAttrReduced());
                if (effect.GetAttrBonusDay() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrBonusDay}", effect.GetAttrBonusDay());
                if (effect.GetAttrBonusNight() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrBonusNight}", effect.GetAttrBonusNight());
                if (effect.GetAttrReducedDay() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrReducedDay}", effect.GetAttrReducedDay());
                if (effect.GetAttrReducedNight() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrReducedNight}", effect.GetAttrReducedNight());
                if (effect.GetAttrMultDay() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrMultDay}", effect.GetAttrMultDay());
                if (effect.GetAttrMultNight() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttrMultNight}", effect.GetAttrMultNight());
                if (effect.GetCreatedCardName() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{CardName}", effect.GetCreatedCardName());
                if (effect.GetAmount() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Amount}", effect.GetAmount());
                if (effect.GetStatusTime() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{StatusTime}", effect.GetStatusTime());
                if (effect.GetStatusInterval() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Interval}", effect.GetStatusInterval());
                if (effect.GetAttribute() != Attribute.None)
                    l_tempDescription1 = l_tempDescription1.Replace("{AttributeName}", GetAttributeName(effect.GetAttribute()));
                if (effect.GetChance() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{Chance}", effect.GetChance());
                if (effect.GetBurnMultiplier() != string.Empty)
                    l_tempDescription1 = l_tempDescription1.Replace("{BurnMultiplier}", effect.GetBurnMultiplier());

            }
            return l_tempDescription1;
        }

        /// <summary>
        /// A non-empty p_description is used as the template in place of the ability's own
        /// Description, which lets book cards reuse ability values with their own wording. Tokens
        /// are matched whole, braces included, so {AttrMultiplier} is never touched when
        /// {AttrMultiplierAsPercent} is filled, and vice versa.
        /// </summary>
        public string GetDescription(AbilityConfig p_config, string p_description = null)
        {
            if (!string.IsNullOrEmpty(p_description))
                l_tempDescription3 = p_description;
            else
                l_tempDescription3 = p_config.Description.ToString();

            if (p_config.GetTaskSpeedModifier() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{TaskSpeedModifier}", p_config.GetTaskSpeedModifier());
            if (p_config.GetAttrMultiplier() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrMultiplier}", p_config.GetAttrMultiplier());
            if (p_config.GetAttrMultiplierAsPercent() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrMultiplierAsPercent}", p_config.GetAttrMultiplierAsPercent());
            if (p_config.GetAttrBonus() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrBonus}", p_config.GetAttrBonus());
            if (p_config.GetAttrReduced() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrReduced}", p_config.GetAttrReduced());
            if (p_config.GetAttrBonusDay() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrBonusDay}", p_config.GetAttrBonusDay());
            if (p_config.GetAttrBonusNight() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrBonusNight}", p_config.GetAttrBonusNight());
            if (p_config.GetAttrReducedDay() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrReducedDay}", p_config.GetAttrReducedDay());
            if (p_config.GetAttrReducedNight() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrReducedNight}", p_config.GetAttrReducedNight());
            if (p_config.GetAttrMultDay() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrMultDay}", p_config.GetAttrMultDay());
            if (p_config.GetAttrMultNight() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{AttrMultNight}", p_config.GetAttrMultNight());

            // If the ability is a passive ability, we need to check for the health threshold
            if (p_config is PassiveAbilityConfig passiveConfig)
            {
                // {HealthPercent} is only filled for passive abilities. For any other ability, the
                // token stays in the text as written.
                if (passiveConfig.GetHealthThresholdAsPercent() != string.Empty)
                    l_tempDescription3 = l_tempDescription3.Replace("{HealthPercent}", passiveConfig.GetHealthThresholdAsPercent());
            }

            if (p_config.GetCreatedCardName() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{CardName}", p_config.GetCreatedCardName());
            if (p_config.GetAmount() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{Amount}", p_config.GetAmount());
            if (p_config.GetStatusInterval() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{Interval}", p_config.GetStatusInterval());
            if (p_config.GetStatusTime() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{StatusTime}", p_config.GetStatusTime());
            if (p_config.GetAttribute() != Attribute.None)
                l_tempDescription3 = l_tempDescription3.Replace("{AttributeName}", GetAttributeName(p_config.GetAttribute()));
            if (p_config.GetChance() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{Chance}", p_config.GetChance());
            if (p_config.GetBurnMultiplier() != string.Empty)
                l_tempDescription3 = l_tempDescription3.Replace("{BurnMultiplier}", p_config.GetBurnMultiplier());

            return l_tempDescription3;
        }
        #endregion
        /// <summary>
        /// Fills the book card's description with the values of the first ability reference listed
        /// for that card. A null card or an unlisted card gives an empty string. If p_description
        /// is null or empty, the ability's own description is used as the template instead.
        /// </summary>
        public string ReplaceBookAttribute(CardDataConfig p_cardDataConfig, string p_description)
        {
            if(p_cardDataConfig == null) return string.Empty;

            for (int i = 0; i < m_booksAbilities.Count; i++)
            {
                if (m_booksAbilities[i].cardDataConfig == p_cardDataConfig)
                {
                    return GetDescription(m_booksAbilities[i].AbilityConfig, p_description);
                }
            }

            return string.Empty;
        }

        #region Debugging
        /// <summary>
        /// NaughtyAttributes shows each [Button] method as an inspector button, letting a config's
        /// filled-in description be logged from the editor.
        /// </summary>
        [Button]
        private void DebugGetAbilityDescription()
        {
            Debug.Log(GetDescription(m_debugAbilityConfig));
        }

        [Button]
        private void DebugGetAllAbilitiesDescription()
        {
            for (int i = 0; i < m_debugAbilityConfigs.Count; i++)
            {
                Debug.Log($"----------");
                Debug.Log($"{m_debugAbilityConfigs[i].AbilityName} (config: {m_debugAbilityConfigs[i].name})");
                Debug.Log(GetDescription(m_debugAbilityConfigs[i]));
            }
        }

        [Button]
        private void DebugGetAllEquipsDescription()
        {
            // Each listed equipment config is logged at level 0, using the same path
            // GetDescriptionForEquipmentIdeaCard takes.
            for (int i = 0; i < m_debugEquipConfigs.Count; i++)
            {
                EquipmentConfigAndLevel equipment = new EquipmentConfigAndLevel() { config = m_debugEquipConfigs[i], level = 0 };
                Debug.Log(GetDescription(equipment));
            }
        }

        [Button]
        private void DebugGetEquipDescription()
        {
            EquipmentConfigAndLevel equipment = new EquipmentConfigAndLevel() { config = m_debugEquipConfig, level = 0 };
            Debug.Log(GetDescription(equipment));
        }

        /// <summary>
        /// Inspector-only inputs for the debug buttons above; the lookups never read them.
        /// </summary>
        [Header("Debug")]
        [SerializeField] private AbilityConfig m_debugAbilityConfig;
        [SerializeField] private List<AbilityConfig> m_debugAbilityConfigs;
        [SerializeField] private EquipmentDataConfig m_debugEquipConfig;
        [SerializeField] private List<EquipmentDataConfig> m_debugEquipConfigs;
        #endregion
    }
}
