/*
 * A recipe-list tile that is filled in one of four ways: from a RecipeConfig (the only
 * interactable mode), from a CardDataConfig, or as a fixed Solbevio/trainer or crew-member entry.
 * Pointer enter/exit and UI select/deselect all route through Hovered. For interactable entries,
 * Hovered toggles the highlight objects and raises onHover/onUnhover. The first hover of a new
 * recipe also clears its new state in GameDataManager and makes RecipesUI recheck every tab badge.
 * Clicks raise onClick only when interactable. In gamepad mode a selected entry scrolls the list
 * to itself one frame later.
 */
using JetBrains.Annotations;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Cards;
using Solbevio.Data;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class RecipeEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IInstance, ISelectHandler, IDeselectHandler
    {
        [Header("Config")]
        [SerializeField] bool m_isInteractable = true;

        [Header("New recipe")]
        [SerializeField] GameObject m_circleIconGO;
        [SerializeField] GameObject m_newRecipeLabelGO;

        [Header("References")]
        [SerializeField] Button m_button;
        public Button Button => m_button;
        [SerializeField] TMPro.TextMeshProUGUI m_nameTMP;
        [SerializeField] Image m_image;
        [SerializeField] TMPro.TextMeshProUGUI m_1xText;
        [SerializeField] RectTransform m_rectTransform;
        [SerializeField] LocalizedString m_solbevioOrTrainerLocalizedText;
        [SerializeField] Sprite m_solbevioOrTrainerSprite;
        [SerializeField] LocalizedString m_crewMemberLocalizedText;
        [SerializeField] Sprite m_crewMemberSprite;

        [Header("Color")]
        [SerializeField] Color m_discoveredColor;
        [SerializeField] Color m_notDiscoveredColor;

        [Header("With image")]
        [SerializeField] GameObject m_withImageRecipeSelectedBG;
        [SerializeField] GameObject m_withImageRecipeSelectedBorder;
        [SerializeField] GameObject m_plusIcon;

        /// <summary>
        /// These events are raised with this entry as argument and only while the entry is
        /// interactable; RecipesUI re-subscribes its forwarding handlers every time it sets the
        /// entry up.
        /// </summary>
        [HideInInspector] public UnityEvent<RecipeEntry> onClick;
        [HideInInspector] public UnityEvent<RecipeEntry> onHover;
        [HideInInspector] public UnityEvent<RecipeEntry> onUnhover;

        /// <summary>
        /// Optional; when it is unassigned, gamepad selection still highlights the entry but does
        /// not scroll the list.
        /// </summary>
        [Header("Navigation")]
        [SerializeField] private ScrollToSelection m_scroller;

        /// <summary>
        /// Stays null for entries set up from a card or as solbevio/trainer/crew, so the hover path
        /// that reads it runs only when m_isInteractable is true.
        /// </summary>
        private RecipeConfig m_recipeConfig;
        public RecipeConfig RecipeConfig => m_recipeConfig;
        /// <summary>
        /// Shown only for discovered entries; undiscovered ones display ??? instead.
        /// </summary>
        private string l_recipeName;

        #region Unity Functions

        /// <summary>
        /// Hides the highlight up front so an entry only looks selected after a hover or a UI
        /// select.
        /// </summary>
        private void Awake()
        {
            if (m_withImageRecipeSelectedBG != null)
                m_withImageRecipeSelectedBG.SetActive(false);
            if (m_withImageRecipeSelectedBorder != null)
                m_withImageRecipeSelectedBorder.SetActive(false);
        }

        #endregion

        #region Setup

        /// <summary>
        /// Stores the recipe config that the hover path needs to clear the new-recipe state. The
        /// art comes from the recipe's main result at NORMAL rarity. An undiscovered recipe keeps
        /// its art but is tinted with m_notDiscoveredColor and named ???.
        /// </summary>
        public void Setup(RecipeConfig p_recipeConfig, bool p_discovered)
        {
            m_isInteractable = true;

            // Only z is reset to 0; the x and y set by the layout are kept.
            m_rectTransform.localPosition = new Vector3(m_rectTransform.localPosition.x, m_rectTransform.localPosition.y, 0);

            m_recipeConfig = p_recipeConfig;
            l_recipeName = p_recipeConfig.ListedName;

            m_nameTMP.text = p_discovered ? l_recipeName : "???";
            m_nameTMP.richText = true;

            if(m_image != null)
            {
                if (m_1xText != null) m_1xText.gameObject.SetActive(false);
                m_image.gameObject.SetActive(true);
                m_image.sprite = m_recipeConfig.MainResult.MainArt(CardRarity.NORMAL);
                m_image.color = p_discovered ? m_discoveredColor : m_notDiscoveredColor;
            }
        }

        public void SetupPlusIcon(bool p_state)
        {
            m_plusIcon.SetActive(p_state);
        }

        /// <summary>
        /// Shows a card's NewCardName and NORMAL art, but clicks and hover highlights are switched
        /// off. m_recipeConfig is not touched here.
        /// </summary>
        public void Setup(CardDataConfig p_cardDataConfig, bool p_discovered)
        {
            m_isInteractable = false;

            m_rectTransform.localPosition = new Vector3(m_rectTransform.localPosition.x, m_rectTransform.localPosition.y, 0);

            l_recipeName = p_cardDataConfig.NewCardName;

            m_nameTMP.text = p_discovered ? l_recipeName : "???";
            m_nameTMP.richText = true;
            
            if (m_image != null)
            {
                if (m_1xText != null) m_1xText.gameObject.SetActive(false);
                m_image.gameObject.SetActive(true);
                m_image.sprite = p_cardDataConfig.MainArt(CardRarity.NORMAL);
                m_image.color = p_discovered ? m_discoveredColor : m_notDiscoveredColor;
            }
        }

        /// <summary>
        /// A fixed entry, always drawn in the discovered colour with the 1x text shown. Unlike the
        /// two config setups, it does not reactivate the image object itself.
        /// </summary>
        public void SetupAsSolbevioOrTrainer()
        {
            m_isInteractable = false;

            m_rectTransform.localPosition = new Vector3(m_rectTransform.localPosition.x, m_rectTransform.localPosition.y, 0);

            m_nameTMP.text = m_solbevioOrTrainerLocalizedText;
            m_nameTMP.richText = true;

            if (m_image != null)
            {
                if (m_1xText != null) m_1xText.gameObject.SetActive(true);
                m_image.sprite = m_solbevioOrTrainerSprite;
                m_image.color = m_discoveredColor;
            }
        }

        public void SetupAsCrewMember()
        {
            m_isInteractable = false;

            m_rectTransform.localPosition = new Vector3(m_rectTransform.localPosition.x, m_rectTransform.localPosition.y, 0);

            m_nameTMP.text = m_crewMemberLocalizedText;
            m_nameTMP.richText = true;

            if (m_image != null)
            {
                if (m_1xText != null) m_1xText.gameObject.SetActive(true);
                m_image.sprite = m_crewMemberSprite;
                m_image.color = m_discoveredColor;
            }
        }

        #endregion

        #region Events Listeners

        [UsedImplicitly]
        public void OnClick()
        {
            // Non-interactable entries swallow clicks, so listeners never see card, trainer or
            // crew entries.
            if (!m_isInteractable) return;
            onClick?.Invoke(this);
        }

        [UsedImplicitly]
        public void OnPointerEnter(PointerEventData p_eventData)
        {
            Hovered(true);
        }

        [UsedImplicitly]
        public void OnPointerExit(PointerEventData p_eventData)
        {
            Hovered(false);
        }

        void Hovered(bool p_state)
        {
            if(p_state)
            {
                if (m_isInteractable)
                {
                    if (m_withImageRecipeSelectedBG != null)
                        m_withImageRecipeSelectedBG.SetActive(true);
                    if (m_withImageRecipeSelectedBorder != null)
                        m_withImageRecipeSelectedBorder.SetActive(true);

                    onHover?.Invoke(this);

                    // The first hover consumes the new status: hide the badge, remove the recipe
                    // from GameDataManager, then let RecipesUI recheck all tabs. The removal must
                    // come first, because the tab check reads IsNewRecipe to decide whether any
                    // recipe in a tab is still new.
                    if (Singleton<GameDataManager>.Instance.IsNewRecipe(m_recipeConfig))
                    {
                        SetNewRecipeElementsState(false);
                        Singleton<GameDataManager>.Instance.RemoveFromNewRecipes(m_recipeConfig);
                        Singleton<UIManager>.Instance.RecipesUI.CheckTabsForNewRecipeRemoved();
                    }
                }
            }
            else
            {
                if(m_isInteractable)
                {
                    if (m_withImageRecipeSelectedBG != null)
                        m_withImageRecipeSelectedBG.SetActive(false);
                    if (m_withImageRecipeSelectedBorder != null)
                        m_withImageRecipeSelectedBorder.SetActive(false);

                    onUnhover?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Called by RecipesUI to show the badge when listing or announcing a new recipe, and by
        /// the hover path to hide it.
        /// </summary>
        public void SetNewRecipeElementsState(bool p_state)
        {
            m_circleIconGO.SetActive(p_state);
            m_newRecipeLabelGO.SetActive(p_state);
        }

        #endregion

        #region Input Events

        /// <summary>
        /// UI selection runs the same path as pointer hover, so gamepad navigation highlights,
        /// raises onHover and consumes new status just like the mouse.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            Hovered(true);

            if(InputManager.InGamepadMode)
            {
                if(m_scroller != null)
                {
                    StartCoroutine(ScrollNextFrame());
                }
            }
        }

        /// <summary>
        /// Defers the scroll by one frame. In the inspect-card view the index is the sibling
        /// position under the parent. In the recipes window it is the position in RecipesUI's entry
        /// list, which is -1 if the entry is not there.
        /// </summary>
        IEnumerator ScrollNextFrame()
        {
            yield return null;

            if(Singleton<UIManager>.Instance.InspectCardUI.IsActive)
                m_scroller.ScrollToIndex(transform.GetSiblingIndex());
            else if (Singleton<UIManager>.Instance.RecipesUI.IsActive)
                m_scroller.ScrollToIndex(Singleton<UIManager>.Instance.RecipesUI.GetEntryIndex(this));
        }

        public void OnDeselect(BaseEventData eventData)
        {
            Hovered(false);
        }

        #endregion

        #region Instance

        public void ResetInstance()
        {
            
        }

        public GameObject GetPrefab()
        {
            return gameObject;
        }

        #endregion
    }
}
