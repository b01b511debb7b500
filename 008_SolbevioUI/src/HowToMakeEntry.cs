/*
 * Lays out one recipe row from a pool of template slots. Setup hides every template, then walks
 * the recipe's ingredients and its tag list in order, giving each item the first inactive template
 * and a plus icon between items in rows of three. Selection highlights the main image and scrolls
 * the list to this entry; the pointer handlers, OnClick and ResetInstance do nothing, and
 * GetPrefab returns this entry's own GameObject.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Solbevio.UI {
    public class HowToMakeEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler, IInstance {
        [Header("References")]
        [SerializeField] RectTransform m_rectTransform;
        [SerializeField] List<RecipeEntry> m_recipeTemplates;
        [SerializeField] Image m_mainIMG;
        
        [Header("Navigation")]
        [SerializeField] ScrollToSelection m_scroller;
        
        [Header("Color")]
        [SerializeField] Color m_discoveredColor;
        [SerializeField] Color m_notDiscoveredColor;
        [SerializeField] Color m_normalColor;
        [SerializeField] Color m_selectedColor;
        
        [HideInInspector] public UnityEvent<HowToMakeEntry> onClick;
        [HideInInspector] public UnityEvent<HowToMakeEntry> onHover;
        [HideInInspector] public UnityEvent<HowToMakeEntry> onUnhover;
        
        private CardDataConfig m_cardConfig;
        private RecipeConfig m_recipeConfig;

        private string l_recipeName;

        [field: SerializeField]
        public Button Button { get; private set; }

        /// <summary>
        /// Holds the config given to the last Setup call, or null before Setup.
        /// </summary>
        public RecipeConfig RecipeConfig {
            get { return m_recipeConfig; }
        }

        //Set own data
        public void Setup(RecipeConfig p_recipeConfig, bool p_discovered) {
            // Only the z of the local position is reset to 0; x and y stay.
            m_rectTransform.localPosition = new Vector3(m_rectTransform.localPosition.x, m_rectTransform.localPosition.y, 0f);
            
            // Disable all recipe entry templates 
            m_recipeConfig = p_recipeConfig;
            // The loops below take the first inactive template, so without this step templates
            // left active by an earlier Setup would be skipped and stay on screen.
            DisableAllRecipeEntryTemplates();

            // Get how many recipe entry templates are left for the solbevios and trainers amount
            int arraySize = p_recipeConfig.recipe.Length;
            foreach(CardTag l_cardTag in p_recipeConfig.cardsWithTag) {
                // Equals matches a lone tag, and HasFlag also matches combined flag values that
                // include Solbevio or Trainer.
                if(l_cardTag.Equals(CardTag.Solbevio) ||
                   l_cardTag.Equals(CardTag.Trainer) ||
                   l_cardTag.HasFlag(CardTag.Solbevio) ||
                   l_cardTag.HasFlag(CardTag.Trainer)) {
                    arraySize++;
                }
            }

            // index counts filled slots across both loops and decides which slots show a plus
            // icon.
            int index = 0;

            if(p_recipeConfig.recipe.Length > 0) {
                for(int i = 0; i < p_recipeConfig.recipe.Length; i++) {
                    // When every template is already active, the item gets no slot and index does
                    // not advance.
                    for(int j = 0; j < m_recipeTemplates.Count; j++) {
                        if(!m_recipeTemplates[j].gameObject.activeSelf) {
                            m_recipeTemplates[j].Setup(p_recipeConfig.recipe[i], p_discovered);
                            // The plus icon is hidden for every third slot (index 2, 5, 8) and for
                            // the last counted slot: with arraySize 4, slots 0 and 1 show it and
                            // slots 2 and 3 do not.
                            m_recipeTemplates[j].SetupPlusIcon(index % 3 != 2 && index < arraySize - 1);
                            m_recipeTemplates[j].gameObject.SetActive(true);

                            index++;
                            break;
                        }
                    }
                }
            }

            // From Global Spawn Cards, add Templates for Solbevios and trainers
            for(int i = 0; i < p_recipeConfig.cardsWithTag.Length; i++) {
                // Solbevio and Trainer tags take generic slots after all ingredients, using the
                // same Equals and HasFlag test as the count above.
                if(p_recipeConfig.cardsWithTag[i].Equals(CardTag.Solbevio) ||
                    p_recipeConfig.cardsWithTag[i].Equals(CardTag.Trainer) ||
                    p_recipeConfig.cardsWithTag[i].HasFlag(CardTag.Solbevio) ||
                    p_recipeConfig.cardsWithTag[i].HasFlag(CardTag.Trainer)) {
                    for(int j = 0; j < m_recipeTemplates.Count; j++) {
                        if(!m_recipeTemplates[j].gameObject.activeSelf) {
                            m_recipeTemplates[j].SetupAsSolbevioOrTrainer();
                            m_recipeTemplates[j].SetupPlusIcon(index % 3 != 2 && index < arraySize - 1);
                            m_recipeTemplates[j].gameObject.SetActive(true);

                            index++;
                            break;
                        }
                    }
                }

                // Only an exact CrewMember value adds a crew slot, and since these are left out of
                // arraySize, the last-slot test can leave a plus icon on a crew slot.
                if(p_recipeConfig.cardsWithTag[i].Equals(CardTag.CrewMember)) {
                    for(int j = 0; j < m_recipeTemplates.Count; j++) {
                        if(!m_recipeTemplates[j].gameObject.activeSelf) {
                            m_recipeTemplates[j].SetupAsCrewMember();
                            m_recipeTemplates[j].SetupPlusIcon(index % 3 != 2 && index < arraySize - 1);
                            m_recipeTemplates[j].gameObject.SetActive(true);

                            index++;
                            break;
                        }
                    }
                }
            }
        }
        
        private void DisableAllRecipeEntryTemplates() {
            for(int i = 0; i < m_recipeTemplates.Count; i++) {
                m_recipeTemplates[i].gameObject.SetActive(false);
            }
        }

        [UsedImplicitly] public void OnClick() {
        }

        [UsedImplicitly] public void OnPointerEnter(PointerEventData p_eventData) {
        }

        [UsedImplicitly] public void OnPointerExit(PointerEventData p_eventData) {
        }
        #region [IInstance]
        public void ResetInstance() {
        }

        /// <summary>
        /// Returns this entry's own GameObject as its prefab.
        /// </summary>
        public GameObject GetPrefab() {
            return gameObject;
        }
        #endregion

        public void OnSelect(BaseEventData eventData) {
            if(m_scroller != null) {
                // The scroller is given the sibling index, so the entry's order under its parent
                // must match the order the scroller expects.
                m_scroller.ScrollToIndex(transform.GetSiblingIndex());
            }

            // The highlight lasts until OnDeselect puts back the normal color.
            m_mainIMG.color = m_selectedColor;
        }

        public void OnDeselect(BaseEventData eventData) {
            m_mainIMG.color = m_normalColor;
        }
    }
}
