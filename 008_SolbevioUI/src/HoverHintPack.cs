/*
 * Fills a tooltip for a pack or a store with a title, a description and a list of the cards it can
 * give. A pack, or an unlocked store, goes through ShowCards, which builds the card list. A locked
 * store instead shows a masked title and its badge requirement, and hides the list. ShowCards
 * removes duplicate cards, resolves each display name, masks unknown cards, labels known
 * blueprints, and places ordinary cards before blueprints. Both Show overloads finish by making
 * the canvas group opaque.
 */
using Solbevio.Data;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Solbevio.Adaptors;

namespace Solbevio.UI
{
    public class HoverHintPack : HoverHint
    {
        [Header("References")]
        [FormerlySerializedAs("_storeNameTMP")]
        [SerializeField] private TextMeshProUGUI m_storeNameTMP;
        [SerializeField] private VerticalLayoutGroup m_contentVerticalLayout;
        [FormerlySerializedAs("_storeDescriptionTMP")]
        [SerializeField] private TextMeshProUGUI m_storeDescriptionTMP;
        [FormerlySerializedAs("_storePossibilitiesTMP")]
        [SerializeField] private TextMeshProUGUI m_storePossibilitiesTMP;
        /// <summary>
        /// ShowCards compares the shown pack against this one by reference to choose a fixed-height
        /// layout.
        /// </summary>
        [SerializeField] private PackDataConfig m_solbevioPack;
        [SerializeField] private LocalizedString m_newBlueprintText;
        [SerializeField] private LocalizedString m_badgesToUnlockText;
        
        /// <summary>
        /// Height forced on the possibilities text when the special pack is shown.
        /// </summary>
        private float m_sizeForSolbevioPack = 600f;
        
        /// <summary>
        /// Scratch state reused across calls; ShowCards resets all of it before each build.
        /// </summary>
        private List<CardDataConfig> m_listedCards = new List<CardDataConfig>();
        private CardDataConfig l_cardDataConfig;
        private string l_normalCards;
        private string l_blueprintCards;
        private string l_cardName;
        
        public void Show(PackDataConfig p_packDataConfig)
        {
            m_storeNameTMP.text = p_packDataConfig.newTitle;
            // Packs have no description, so it is cleared to stop text from a previous store
            // lingering.
            m_storeDescriptionTMP.text = "";
            m_storePossibilitiesTMP.gameObject.SetActive(true);

            ShowCards(p_packDataConfig);

            m_canvasGroup.alpha = 1;
        }

        public void Show(StoreDataConfig p_storeDataConfig, bool p_unlocked)
        {
            if (p_unlocked)
            {
                m_storePossibilitiesTMP.gameObject.SetActive(true);

                m_storeNameTMP.text = p_storeDataConfig.newStoreName;
                m_storeDescriptionTMP.text = p_storeDataConfig.newDescription;
                ShowCards(p_storeDataConfig.packData);
            }
            else
            {
                m_storePossibilitiesTMP.gameObject.SetActive(false);

                m_storeNameTMP.text = "???";
                // The localized text is used as a format string, with the badge count substituted
                // into its {0} slot.
                m_storeDescriptionTMP.text = string.Format(m_badgesToUnlockText.ToString(), p_storeDataConfig.amountOfBadgesToUnlock);
            }

            m_canvasGroup.alpha = 1;
        }

        private void ShowCards(PackDataConfig p_packDataConfig)
        {
            l_normalCards = string.Empty;
            l_blueprintCards = string.Empty;
            m_listedCards.Clear();

            // For the special pack the layout stops controlling child heights, so the fixed height
            // set next holds. For any other pack the layout group sizes the text.
            if (m_solbevioPack == p_packDataConfig)
            {
                m_contentVerticalLayout.childControlHeight = false;
                m_storePossibilitiesTMP.rectTransform.sizeDelta = new Vector2(m_storePossibilitiesTMP.rectTransform.sizeDelta.x, m_sizeForSolbevioPack);
            }
            else
            {                
                m_contentVerticalLayout.childControlHeight = true;
            }

            for (int i = 0; i < p_packDataConfig.packCards.Length; i++)
            {
                // Reward entries that are not cards are skipped.
                if (p_packDataConfig.packCards[i].rewardData is CardDataConfig)
                {
                    l_cardDataConfig = p_packDataConfig.packCards[i].rewardData as CardDataConfig;

                    // A card that appears in several reward entries is listed once.
                    if (!m_listedCards.Contains(l_cardDataConfig))
                    {
                        m_listedCards.Add(l_cardDataConfig);

                        if (l_cardDataConfig.Tag.HasFlag(CardTag.Equipment))
                        {
                            // Equipment cards take their display name from the localization
                            // manager rather than from the card itself.
                            l_cardName = Singleton<ItemConfigsLocalizationManager>.Instance.GetNameByEquipmentCard(l_cardDataConfig as CardDataConfig);
                        }
                        else
                        {
                            l_cardName = l_cardDataConfig.NewCardName;
                        }
                        
                        bool l_isBlueprint = l_cardDataConfig is BlueprintCardDataConfig;
                        
                        // Cards the pack has not revealed are masked with '?'. A masked blueprint
                        // gets no label but still goes into the blueprint group.
                        if (!Singleton<GameDataManager>.Instance.PackKnowsCard(p_packDataConfig, l_cardDataConfig))
                        {
                            l_cardName = l_cardName.ReplaceCharactersBy('?');
                        }
                        else if (l_isBlueprint)
                        {
                            l_cardName = $"{m_newBlueprintText.ToUpper()}: {l_cardName}";
                        }

                        string l_currentCard = $"\\u2022 {l_cardName}\n";

                        if (l_isBlueprint)
                        {
                            l_blueprintCards += l_currentCard;
                        }
                        else
                        {
                            l_normalCards += l_currentCard;
                        }
                    }
                }
            }

            // Ordinary cards come first, then blueprints, whatever their order in the pack. For
            // example, rewards [A, Blueprint X, B] list A, B and then X.
            m_storePossibilitiesTMP.text = $"{l_normalCards}{l_blueprintCards}";
        }
    }
}
