/*
 * Fills a recipe tooltip. For a recipe that GameDataManager contains, it shows the title, a
 * description, the ingredient list with icons and the accepted tags. For any other recipe it shows
 * a masked title and a generic text, with the recipe block hidden. The description uses the first
 * value found in a fixed chain: heal or use amount, storage capacity, status text, AP value, task
 * card, and finally an equipment-idea text or the raw description. Element affinity icons come
 * from a pool that grows by cloning the serialized template. AddBlueprintTitlePrefix is meant to
 * follow Show, because it edits the title Show wrote.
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
    public class HoverHintRecipe : HoverHint
    {
        [Header("Design")]
        [FormerlySerializedAs("_blueprintTagsColor")]
        [SerializeField] private Color m_blueprintTagsColor;

        [Header("References")]
        [FormerlySerializedAs("_iconMatcher")]
        [SerializeField] private IconMatcherConfig m_iconMatcherConfig;

        [FormerlySerializedAs("_recipeGroup")]
        [SerializeField] private CanvasGroup m_recipeGroup;

        [SerializeField]
        [FormerlySerializedAs("_cardTitleTMP")] private TextMeshProUGUI m_cardTitleTmp;

        [SerializeField]
        [FormerlySerializedAs("_cardDescriptionTMP")]
        private TextMeshProUGUI m_cardDescriptionTmp;

        [SerializeField]
        [FormerlySerializedAs("_recipeTMP")] private TextMeshProUGUI m_recipeTmp;

        [SerializeField]
        [FormerlySerializedAs("_cardEntriesParent")] private RectTransform m_cardEntriesParent;

        [SerializeField]
        [FormerlySerializedAs("_recipeAffinityGroup")] private GameObject m_recipeAffinityGroup;

        [SerializeField]
        [FormerlySerializedAs("_recipeAffinityIconBorder")] private Image m_recipeAffinityIconBorder;
        /// <summary>
        /// Parallel pools: the border and the icon at the same index form one affinity slot.
        /// </summary>
        private List<Image> m_recipeAffinityIconBorders = new List<Image>();

        [SerializeField]
        [FormerlySerializedAs("_recipeAffinityIcon")] private Image m_recipeAffinityIcon;
        private List<Image> m_recipeAffinityIcons = new List<Image>();

        [SerializeField] private TextMeshProUGUI m_flavourText;
        [SerializeField] private GameObject m_emptySpace;
        [SerializeField] private LocalizedString m_newUndiscoveredRecipeDescription;
        [SerializeField] private LocalizedString m_newOrText;
        [SerializeField] private LocalizedString m_newBlueprintTitle;

        /// <summary>
        /// The fields below are scratch values overwritten on each Show.
        /// </summary>
        private int l_amount;
        private int l_elementIndex;
        private int l_storageCapacity;
        private string l_tempDescriptionWithParam;
        private CardTag[] l_tagsInRecipe;
        private string l_tagsText;
        private string l_status;
        private Image l_border;
        private Image l_icon;

        private void Awake()
        {
            // Seeds both pools with the scene template, so the first affinity reuses it and any
            // later ones are clones of it.
            m_recipeAffinityIconBorders.Add(m_recipeAffinityIconBorder);
            m_recipeAffinityIcons.Add(m_recipeAffinityIcon);
        }

        public void Show(RecipeConfig p_recipeConfig, string p_flavourText = "", BlueprintCardDataConfig p_blueprint = null)
        {
            if (Singleton<GameDataManager>.Instance.ContainsRecipe(p_recipeConfig))
            {
                // With a blueprint, the recipe's own name is shown only when the blueprint's
                // revealed recipe has a main result; otherwise the blueprint's name is used.
                if(p_blueprint != null)
                {
                    if (p_blueprint.recipeRevealed.MainResult != null)
                    {
                        m_cardTitleTmp.text = p_recipeConfig.ListedName;
                    }
                    else
                    {
                        m_cardTitleTmp.text = p_blueprint.NewCardName;
                    }
                }
                else
                {
                    m_cardTitleTmp.text = p_recipeConfig.ListedName;
                }

                // The heal amount is preferred; a zero result falls back to the use amount.
                l_amount = Singleton<ItemConfigsLocalizationManager>.Instance.GetHealAmountByCardData(p_recipeConfig.MainResult);
                if (l_amount == 0)
                {
                    l_amount = Singleton<ItemConfigsLocalizationManager>.Instance.GetUseAmountByCardData(p_recipeConfig.MainResult);
                }

                l_storageCapacity = Singleton<ItemConfigsLocalizationManager>.Instance.GetStorageCapacityByCardData(p_recipeConfig.MainResult);

                l_status = Singleton<ItemConfigsLocalizationManager>.Instance.GetDescriptionByCardDataWithStatus(p_recipeConfig.MainResult);

                // Only the first branch that matches fills the text. For example, heal 0, use 0
                // and storage 4 format the description with 4.
                if (l_amount != 0)
                {
                    m_cardDescriptionTmp.text = string.Format(p_recipeConfig.NewDescription, l_amount);
                }
                else if (l_storageCapacity > 0)
                {
                    m_cardDescriptionTmp.text = string.Format(p_recipeConfig.NewDescription, l_storageCapacity);
                }
                else if(l_status != string.Empty)
                {
                    m_cardDescriptionTmp.text = l_status;
                }
                else if (p_recipeConfig.MainResult != null && p_recipeConfig.MainResult.ApValue > 0)
                {
                    m_cardDescriptionTmp.text = string.Format(p_recipeConfig.NewDescription, p_recipeConfig.MainResult.ApValue);
                }
				else if((l_status = Singleton<ItemConfigsLocalizationManager>.Instance.GetTaskCardAndQuantityByCardData(p_recipeConfig.MainResult)) != string.Empty)
				{
					l_status = Singleton<ItemConfigsLocalizationManager>.Instance.GetTaskCardAndQuantityByCardData(p_recipeConfig.MainResult);
					m_cardDescriptionTmp.text = string.Format(p_recipeConfig.NewDescription, l_status);
				}
                else
                {
                    // An empty equipment-idea text falls back to the unformatted recipe
                    // description.
                    l_tempDescriptionWithParam = Singleton<ItemConfigsLocalizationManager>.Instance.GetDescriptionForEquipmentIdeaCard(p_recipeConfig);
                    m_cardDescriptionTmp.text = l_tempDescriptionWithParam == string.Empty 
                    ? p_recipeConfig.NewDescription
                    : l_tempDescriptionWithParam;
                }

                l_tagsInRecipe = p_recipeConfig.cardsWithTag;

                ListCardsWithIcons(p_recipeConfig.recipe, m_cardEntriesParent);

                l_tagsText = ListedTags(l_tagsInRecipe, m_newOrText.ToUpper());

                // Tags are wrapped in a rich-text colour tag built from the design colour. The
                // line is hidden when there are no tags to list.
                m_recipeTmp.text = $"<color=#{m_blueprintTagsColor.ToHexString()}>{l_tagsText}</color>";
                m_recipeTmp.gameObject.SetActive(l_tagsText.Length > 0);
                m_recipeGroup.gameObject.SetActive(true);
            }
            else
            {
                m_cardTitleTmp.text = p_recipeConfig.ListedName.ReplaceCharactersBy('?');
                m_cardDescriptionTmp.text = m_newUndiscoveredRecipeDescription;
                m_recipeGroup.gameObject.SetActive(false);
            }

            // Both Element.None and a raw zero are treated as having no affinity.
            if (p_recipeConfig.elementAffinity != Element.None
                && p_recipeConfig.elementAffinity != 0)
            {
                m_recipeAffinityGroup.SetActive(true);

                l_elementIndex = 0;

                // Every flag set on the affinity takes the next slot, in enum order. For example,
                // two set flags fill slots 0 and 1.
                foreach(Element element in System.Enum.GetValues(typeof(Element)))
                {
                    if(element != Element.None
                        && p_recipeConfig.elementAffinity.HasFlag(element))
                    {
                        // The pool grows by cloning the template under the same parent. The
                        // clone's first child is taken as its icon.
                        if (m_recipeAffinityIconBorders.Count <= l_elementIndex)
                        {
                            l_border = Instantiate(m_recipeAffinityIconBorder.gameObject, m_recipeAffinityIconBorder.transform.parent).GetComponent<Image>();
                            l_icon = l_border.transform.GetChild(0).GetComponent<Image>();
                            m_recipeAffinityIconBorders.Add(l_border);
                            m_recipeAffinityIcons.Add(l_icon);
                        }

                        m_recipeAffinityIconBorders[l_elementIndex].sprite = m_iconMatcherConfig.GetContour(element);
                        m_recipeAffinityIcons[l_elementIndex].sprite = m_iconMatcherConfig.GetIcon(element);
                        m_recipeAffinityIconBorders[l_elementIndex].gameObject.SetActive(true);
                        m_recipeAffinityIcons[l_elementIndex].gameObject.SetActive(true);
                        l_elementIndex++;
                    }
                }

                // Slots left over from an earlier recipe with more affinities are hidden.
                for(int i = l_elementIndex; i < m_recipeAffinityIcons.Count; i++)
                {
                    m_recipeAffinityIconBorders[i].gameObject.SetActive(false);
                    m_recipeAffinityIcons[i].gameObject.SetActive(false);
                }
            }
            else
            {
                m_recipeAffinityGroup.SetActive(false);
            }

            // Flavour text and spacer are optional and are touched only when both are assigned. An
            // empty flavour text shows the spacer instead.
            if(m_flavourText != null && m_emptySpace != null) 
            {
                m_flavourText.text = p_flavourText; 
                m_flavourText.gameObject.SetActive(p_flavourText != string.Empty);
                m_emptySpace.SetActive(p_flavourText == string.Empty);
            }
            
            m_canvasGroup.alpha = 1;
        }

        /// <summary>
        /// Reads the current title, so each further call without a new Show adds the prefix again.
        /// </summary>
        public void AddBlueprintTitlePrefix()
        {
            m_cardTitleTmp.text = m_newBlueprintTitle.ToUpper() + ": " + m_cardTitleTmp.text;
        }
    }
}
