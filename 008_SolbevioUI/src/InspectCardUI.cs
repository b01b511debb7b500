/*
 * Runs the card inspection window and fills it with the card's loadout or its recipes. Initialize
 * subscribes HandleInspectCardBegin to the UIManager's inspect event. For WildSolbevio, Item,
 * Solbevio and MapStack tags that handler fills the equipment and ability slots; for any other tag
 * it fills recipe and how-to-get lists by reusing fixed pools of template entries.
 * EnableProperLayout plays the panel entry animations, while FinishCardInspect and
 * DisableProperLayout play the leave animations and notify the UIManager. IsLocked blocks closing
 * while a panel animates or the LockTiming coroutine is pending. The m_showing flags set during
 * population decide which element takes gamepad focus and how explicit navigation links are wired.
 */
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Data;
using Solbevio.Interfaces;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.UI
{
    /// <summary>
    /// Relies on members that are not declared here (m_enableDisableAnimations, m_isActive,
    /// IsActive and the base Awake), which come from UIWindow.
    /// </summary>
    public class InspectCardUI : UIWindow
    {
        [Header("State")]
        [SerializeField] private CardBehavior m_currentCardBehaviour;
        /// <summary>
        /// Not cleared on close. RemoveEquipment, PopulateEquipments and the book-card respawn read
        /// it.
        /// </summary>
        private ICard m_currentCard;
        /// <summary>
        /// Read by FinishCardInspect before it plays the leave layout. HideForgetAbility sets it
        /// back to true.
        /// </summary>
        private bool m_canCloseInspect = true;
        
        [Header("Config")]
        [SerializeField] private float m_cameraProximityDuringInspect = 1.5f;
        [SerializeField] private float m_cameraProximityDuringInspectStacka = 1.5f;
        /// <summary>
        /// Seconds LockTiming waits before it changes the right-click listener. IsLocked stays true
        /// for that whole wait.
        /// </summary>
        [SerializeField] private float m_lockTiming = 1.5f;
        /// <summary>
        /// Added to the primary static hint's height to get the secondary hint's y position. For
        /// example, a height of 120 gives a y of 320.
        /// </summary>
        [SerializeField] private float m_secondaryHintOffset = 200f;
        public float lastTimeScale;
        /// <summary>
        /// Tags whose inspection plays the equipment and abilities panel animations.
        /// DisableProperLayout also uses this list to choose its leave branch.
        /// </summary>
        [SerializeField] private List<CardTag> m_showEquipmentAndAbilitiesTagList;
        /// <summary>
        /// Tags that never play the recipes panel entry, even when recipe entries are active.
        /// </summary>
        [SerializeField] private List<CardTag> m_showRecipesExpcetionTagList;
        [SerializeField] private List<CardTag> m_showHowToGetExpcetionTagList;

        [Header("Components")]
        [SerializeField] private Button m_openStackpediaButton;
        [SerializeField] private Button m_closeInspectButton;
        /// <summary>
        /// Exposed through the StaticHint property.
        /// </summary>
        [SerializeField] private HoverHintManager m_staticHint;
        /// <summary>
        /// Its height feeds CalculateSecondaryHintPosition.
        /// </summary>
        [SerializeField] private RectTransform m_primaryStaticHint;
        /// <summary>
        /// Shows a hint for a hovered recipe entry and is hidden again when the inspection closes.
        /// </summary>
        [SerializeField] private HoverHintManager m_hoverHint;

        /// <summary>
        /// PopulateRecipes and PopulateHowToGet search these five catalogues. Search order decides
        /// which recipes claim templates first.
        /// </summary>
        [SerializeField] private RecipesCatalogueConfig m_consumableRecipes;
        [SerializeField] private RecipesCatalogueConfig m_plantingRecipes;
        [SerializeField] private RecipesCatalogueConfig m_resourcesRecipes;
        [SerializeField] private RecipesCatalogueConfig m_structureRecipes;
        [SerializeField] private RecipesCatalogueConfig m_toolsRecipes;
        /// <summary>
        /// Scratch lists reused across inspections so no new list is allocated on each call.
        /// </summary>
        private List<RecipeConfig> l_tempRecipeConfigList = new List<RecipeConfig>(); 
        private List<RecipeConfig> l_tempList = new List<RecipeConfig>();

        /// <summary>
        /// Searched only for how-to-get sources, never for recipes that use the card.
        /// </summary>
        [SerializeField] private RecipesCatalogueConfig m_pseudoRecipes;
        
        /// <summary>
        /// Fixed pool of recipe entries. A card shows at most this many recipes, and extra recipes
        /// are dropped.
        /// </summary>
        [SerializeField] private List<RecipeEntry> m_recipeEntriesTemplates;
        /// <summary>
        /// Template indices in on-screen order, with the frontmost entry at index 0. It is filled
        /// once with every index, and Remove followed by Insert keeps its count, so it only ever
        /// reorders.
        /// </summary>
        private List<int> m_recipeEntriesTemplatesOrdered = new List<int>();
        [SerializeField] private ContentSizeFitter m_howToGetFitter;

        /// <summary>
        /// Fixed pool of how-to-get entries. Sources beyond its count are not shown.
        /// </summary>
        [SerializeField] private List<HowToMakeEntry> m_howToGetEntriesTemplates;
        private List<RecipeConfig> l_howToGetTempList = new List<RecipeConfig>();
        
        [SerializeField] private EquipmentSlotUI m_equipmentWearSlot;
        [SerializeField] private EquipmentSlotUI m_equipmentToolSlot;
        
        [SerializeField] private AbilitySlotUI m_replaceAbilitySlot;
        [SerializeField] private AbilitySlotUI m_abilitySlot1;
        [SerializeField] private AbilitySlotUI m_abilitySlot2;
        [SerializeField] private AbilitySlotUI m_skillSlot1;
        [SerializeField] private AbilitySlotUI m_skillSlot2;
        [SerializeField] private GameObject m_forgetAbilityUI;
        [SerializeField] private CanvasGroup m_skillSlotsCanvasGroup;
        /// <summary>
        /// The m_showing flags record which sections got content during population.
        /// ManageNavigationSelection and the navigation builders read them, and
        /// ResetShowingElements clears all of them.
        /// </summary>
        private bool m_showingForgetAbility;
        private bool m_showingEquipmentSlots;
        private bool m_showingAbilitySlots;
        private bool m_showingRecipes;
        private bool m_showingHowToGet;

        [Header("Animations")]
        [SerializeField] private UIAnimationBehaviour m_enableDisableSolbevioDataAnimations;
        [SerializeField] private UIAnimationBehaviour m_enableDisableRecipesAnimations;
        [SerializeField] private UIAnimationBehaviour m_enableDisableHowToGetAnimations;
        [SerializeField] private UIAnimationBehaviour m_staticHintAnimations;
        [SerializeField] private UIAnimationBehaviour m_secondaryHintAnimations;
        /// <summary>
        /// Non-null while a LockTiming wait is running. That alone makes IsLocked true.
        /// </summary>
        private Coroutine m_lockTimingCoroutine;

        [Header("References")]
        [SerializeField] private TextMeshProUGUI m_newAbilityText;
        [SerializeField] private I2.Loc.Localize m_forgetAbilityLocalize;
        [SerializeField] private TextMeshProUGUI m_closeButtonText;
        [SerializeField] private TextMeshProUGUI m_stackpediaButtonText;
        [SerializeField] private CanvasGroup m_removeEquipGamepadInputCanvasGroup;
        
        [Header("Localized texts")]
        [SerializeField] private LocalizedString m_replaceAbility;
        [SerializeField] private LocalizedString m_replaceSkill;
        [SerializeField] private LocalizedString m_closeButtonLocalizedText; 
        [SerializeField] private LocalizedString m_stackpediaButtonLocalizedText; 
        [SerializeField] private LocalizedString m_unlockSkillText;
        [SerializeField] private LocalizedString m_unlockAbilityText;

        [Header("Debug")]
        [SerializeField] private bool m_showAllRecipesAsKnown;
        [SerializeField] private bool m_debugHowToGet;

        /// <summary>
        /// Raised just before ShowForgetAbility sets up the replace-ability prompt.
        /// </summary>
        public Action ForgetAbilityOpened;

        /// <summary>
        /// Pending forget-ability choice. If the inspection closes while these are set,
        /// FinishCardInspect respawns the book card and forgets the new ability.
        /// </summary>
        private AbilityConfig m_tempNewAbility;
        private CardDataConfig m_tempAbilityBookCard;

        /// <summary>
        /// Subscribes the slot and button handlers once for the window's lifetime, then hides every
        /// template so that activeSelf can mark a template as in use.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            m_equipmentWearSlot.OnEquipSlotClicked += RemoveEquipment;
            m_equipmentToolSlot.OnEquipSlotClicked += RemoveEquipment;
            m_closeInspectButton.onClick.AddListener(() => FinishCardInspect());
            m_openStackpediaButton.onClick.AddListener(() => OpenStackpedia());

            DisableAllRecipesTemplates();
            DisableAllHowToGetTemplates();
        }

        /// <summary>
        /// The slot decides which UI position is sent: WEAR uses the wear slot, and any other value
        /// uses the tool slot's position. Does nothing when no card has been inspected yet.
        /// </summary>
        private void RemoveEquipment(EquipmentSlot p_slot)
        {
            if (m_currentCard == null) return;
            m_currentCard.HandleEquipmentSlotClicked(p_slot, p_slot.Equals(EquipmentSlot.WEAR) ? m_equipmentWearSlot.transform.position : m_equipmentToolSlot.transform.position);
        }
        
        /// <summary>
        /// Must run before the first inspection, or HandleInspectCardBegin never fires. Calling it
        /// twice would subscribe the handler twice.
        /// </summary>
        public void Initialize()
        {
            Singleton<UIManager>.Instance.OnInspectCardBegin += HandleInspectCardBegin;
        }

        /// <summary>
        /// Ability slot clicks are subscribed only while enabled, paired with the removals in
        /// OnDisable.
        /// </summary>
        private void OnEnable()
        {
            m_abilitySlot1.OnClicked += ManageClickAbilityButton;
            m_abilitySlot2.OnClicked += ManageClickAbilityButton;
            m_skillSlot1.OnClicked += ManageClickAbilityButton;
            m_skillSlot2.OnClicked += ManageClickAbilityButton;
        }

        private void OnDisable()
        {
            m_abilitySlot1.OnClicked -= ManageClickAbilityButton;
            m_abilitySlot2.OnClicked -= ManageClickAbilityButton;
            m_skillSlot1.OnClicked -= ManageClickAbilityButton;
            m_skillSlot2.OnClicked -= ManageClickAbilityButton;
        }

        /// <summary>
        /// Acts only for battle cards whose tag is neither Player nor MapStack.
        /// </summary>
        private void ManageClickAbilityButton(AbilitySlotUI p_slot)
        {
            if (m_currentCardBehaviour is BattleCardBehavior)
            {
                if (!m_currentCardBehaviour.Tag.Equals(CardTag.Player) && !m_currentCardBehaviour.Tag.Equals(CardTag.MapStack))
                {
                    var battleCb = ((BattleCardBehavior)m_currentCardBehaviour);

                    // Forgetting ability
                    if (m_forgetAbilityUI.activeInHierarchy && m_tempNewAbility != null && 
                        ((m_tempNewAbility is ActiveAbilityConfig && p_slot.AbilityConfig is ActiveAbilityConfig) ||
                         (m_tempNewAbility is PassiveAbilityConfig && p_slot.AbilityConfig is PassiveAbilityConfig)))
                    {
                        // Swaps abilities in this order: the clicked slot's ability is unequipped
                        // and forgotten, then the new one is equipped.
                        battleCb.TryUnequipAbility(p_slot.AbilityConfig);
                        battleCb.TryForgetAbility(p_slot.AbilityConfig);
                        battleCb.TryEquipAbility(m_tempNewAbility);
                        // Cleared before FinishCardInspect runs. Otherwise that call would forget
                        // the ability just equipped and respawn the book card, because
                        // HideForgetAbility also nulls the book card first.
                        m_tempNewAbility = null;
                        p_slot.ReleaseSlot();
                        HideForgetAbility();
                        FinishCardInspect();
                        m_hoverHint.HideWindow();
                        return;
                    }

                    if (!p_slot.IsAvailable && !p_slot.IsAvailable)
                    {
                        Debug.Log((p_slot.AbilityConfig.name ?? ""));
                    }
                }
            }
        }

        /// <summary>
        /// Attached only after LockTiming(true) finishes its wait. Ignored during a forget-ability
        /// choice, so a right click cannot cancel that choice.
        /// </summary>
        private void HandleRightClick()
        {
            if (IsLocked || m_tempNewAbility != null) return;
            FinishCardInspect();
        }

        /// <summary>
        /// True while the map is open, the camera is locked, any of the three panels is animating,
        /// or a LockTiming wait is pending. FinishCardInspect does nothing while this holds.
        /// </summary>
        public bool IsLocked => IsMapOpen.MAP_OPEN || CameraFocus.LOCKED || m_enableDisableRecipesAnimations.Animating ||
               m_enableDisableHowToGetAnimations.Animating || m_enableDisableSolbevioDataAnimations.Animating ||
               m_lockTimingCoroutine != null;

        /// <summary>
        /// Runs for each new inspection. It resets the view, then fills either the loadout slots or
        /// the recipe lists, depending on the card's tag.
        /// </summary>
        private void HandleInspectCardBegin(Transform p_inspectCardTransform, ICard p_card, List<EquipmentConfigAndLevel> p_equipments, List<AbilityConfig> p_abilities, bool p_showForgetAbility, AbilityConfig p_newAbility, CardDataConfig p_abilityBookCard)
        {
            m_currentCard = p_card;
            m_currentCardBehaviour = p_card.CardBehavior;
            // Hidden by default and shown below only for battle configs with no pending new
            // ability. Interactable is restored here because FinishCardInspect turned it off.
            m_openStackpediaButton.gameObject.SetActive(false);
            m_openStackpediaButton.interactable = true;

            m_closeButtonText.text = m_closeButtonLocalizedText;
            m_stackpediaButtonText.text = m_stackpediaButtonLocalizedText;

            // Skill slots are visible only for wild and the player's Solbevios. For other tags they
            // stay laid out but transparent.
            m_skillSlotsCanvasGroup.alpha = m_currentCardBehaviour.Tag.Equals(CardTag.WildSolbevio) || m_currentCardBehaviour.Tag.Equals(CardTag.Solbevio) ? 1 : 0;
            // Clears the previous card's entries and flags before filling, so nothing from the
            // last inspection carries over.
            DisableAllRecipesTemplates();
            DisableAllHowToGetTemplates();
            ResetShowingElements();

            if (m_currentCardBehaviour.Tag.Equals(CardTag.WildSolbevio) || m_currentCardBehaviour.Tag.Equals(CardTag.Item) || m_currentCardBehaviour.Tag.Equals(CardTag.Solbevio) || m_currentCardBehaviour.Tag.Equals(CardTag.MapStack))
            {
                // Both equipment slots are emptied first. PopulateEquipments then fills only the
                // slots the card actually has.
                m_equipmentWearSlot.SetupWithNoEquipment();
                m_equipmentToolSlot.SetupWithNoEquipment();

                // The Stackpedia button is shown only when no new ability is pending and the
                // config is a BattleCardDataConfig.
                if (p_newAbility == null && m_currentCardBehaviour.Config is BattleCardDataConfig) m_openStackpediaButton.gameObject.SetActive(true);

                PopulateEquipments(p_equipments);
                PopulateAbilities(p_abilities);
            }
            else
            {
                // Cards with any other tag get their recipe list and how-to-get list instead of
                // loadout slots.
                PopulateRecipes(m_currentCardBehaviour);
                PopulateHowToGet(m_currentCardBehaviour);
            }

            if (p_showForgetAbility)
            {
                ForgetAbilityOpened?.Invoke();
                ShowForgetAbility(p_newAbility, p_abilityBookCard);
            }

            // In gamepad mode, focus is chosen one frame later through WaitAFrame, after the
            // population work of this call.
            if (InputManager.InGamepadMode) StartCoroutine(WaitAFrame(() =>
            {
                ManageNavigationSelection(p_newAbility);
            }));
        }

        private void ResetShowingElements()
        {
            m_showingForgetAbility = m_showingEquipmentSlots = m_showingAbilitySlots = m_showingRecipes = m_showingHowToGet = false;
        }

        /// <summary>
        /// An empty list hides the remove-equipment prompt and leaves m_showingEquipmentSlots
        /// false.
        /// </summary>
        private void PopulateEquipments(List<EquipmentConfigAndLevel> p_equipments)
        {
            if (p_equipments.Count <= 0)
            {
                m_removeEquipGamepadInputCanvasGroup.alpha = 0;
                return;
            }
            // The remove prompt is visible only for player-owned cards.
            m_removeEquipGamepadInputCanvasGroup.alpha = CurrentCard.OwnedByPlayer ? 1 : 0;
            
            m_showingEquipmentSlots = true;
            
            for (int i = 0; i < p_equipments.Count; i++)
            {
                // Each entry fills the slot matching its configured slot. A second WEAR or TOOL
                // entry overwrites the first one.
                if (p_equipments[i].config.slot.Equals(EquipmentSlot.WEAR))
                {
                    m_equipmentWearSlot.gameObject.SetActive(true);
                    m_equipmentWearSlot.SetupWithEquipment(p_equipments[i], EquipmentSlot.WEAR);
                }
                else if (p_equipments[i].config.slot.Equals(EquipmentSlot.TOOL))
                {
                    m_equipmentToolSlot.gameObject.SetActive(true);
                    m_equipmentToolSlot.SetupWithEquipment(p_equipments[i], EquipmentSlot.TOOL);
                }
                else
                {
                    // An entry whose slot is neither WEAR nor TOOL is logged and skipped.
                    Debug.LogError("[InspectCardUI] Equipment with name " + p_equipments[i].config.name + " does not have the slot field configured");
                }
            }
        }

        private void PopulateAbilities(List<AbilityConfig> p_abilities)
        {
            // All four slots are cleared before the null check, so a null or empty list leaves
            // them empty.
            m_skillSlot1.SetupWithNoAbility();
            m_skillSlot2.SetupWithNoAbility();
            m_abilitySlot1.SetupWithNoAbility();
            m_abilitySlot2.SetupWithNoAbility();

            if (p_abilities == null || p_abilities.Count <= 0) return;
            
            m_showingAbilitySlots = true;
            
            // Active abilities go to skill slots and passive ones to ability slots, each taking
            // the first free slot. For example, three active abilities fill skill 1 and skill 2,
            // and the third is dropped.
            for (int i = 0; i < p_abilities.Count; i++)
            {
                if (p_abilities[i] is ActiveAbilityConfig)
                {
                    if (m_skillSlot1.IsAvailable)
                    {
                        m_skillSlot1.Setup(p_abilities[i], true);
                    }
                    else if (m_skillSlot2.IsAvailable)
                    {
                        m_skillSlot2.Setup(p_abilities[i], true);
                    }
                }
                else if (p_abilities[i] is PassiveAbilityConfig)
                {
                    if (m_abilitySlot1.IsAvailable)
                    {
                        m_abilitySlot1.Setup(p_abilities[i], true);
                    }
                    else if (m_abilitySlot2.IsAvailable)
                    {
                        m_abilitySlot2.Setup(p_abilities[i], true);
                    }
                }
            }
        }

        private void PopulateRecipes(CardBehavior p_card)
        {
            // Gathers, in catalogue order, every recipe that the catalogues return for this card.
            l_tempRecipeConfigList.Clear();

            AddCatalogueRecipesToList(p_card, m_resourcesRecipes, l_tempRecipeConfigList);
            AddCatalogueRecipesToList(p_card, m_structureRecipes, l_tempRecipeConfigList);
            AddCatalogueRecipesToList(p_card, m_toolsRecipes, l_tempRecipeConfigList);
            AddCatalogueRecipesToList(p_card, m_consumableRecipes, l_tempRecipeConfigList);
            AddCatalogueRecipesToList(p_card, m_plantingRecipes, l_tempRecipeConfigList);

            DisableAllRecipesTemplates();
            
            // Seeds the ordered index list only on first use, for example [0,1,2,3] for four
            // templates.
            if (m_recipeEntriesTemplatesOrdered.Count == 0)
            {
                for (int az = 0; az < m_recipeEntriesTemplates.Count; az++)
                {
                    m_recipeEntriesTemplatesOrdered.Add(az);
                }
            }
            
            if (l_tempRecipeConfigList.Count > 0)
            {
                m_showingRecipes = true;
             
                // Each recipe with any result takes the first inactive template and is moved to
                // the front, both as a sibling and in the ordered list. For example, recipes A, B
                // and C in templates 0, 1 and 2 end up ordered [2,1,0,…], so C shows first.
                for (int recipeIndex = 0; recipeIndex < l_tempRecipeConfigList.Count; recipeIndex++)
                {
                    for (int i = 0; i < m_recipeEntriesTemplates.Count; i++)
                    {
                        if (!m_recipeEntriesTemplates[i].gameObject.activeSelf && l_tempRecipeConfigList[recipeIndex].HasAnyResult)
                        {
                            m_recipeEntriesTemplates[i].Setup(l_tempRecipeConfigList[recipeIndex], m_showAllRecipesAsKnown || Singleton<GameDataManager>.Instance.ContainsRecipe(l_tempRecipeConfigList[recipeIndex]));
                            m_recipeEntriesTemplates[i].gameObject.SetActive(true);
                            m_recipeEntriesTemplates[i].transform.SetAsFirstSibling();
                            m_recipeEntriesTemplatesOrdered.Remove(i);
                            m_recipeEntriesTemplatesOrdered.Insert(0, i);
                            SetRecipeEntryEventListeners(m_recipeEntriesTemplates[i]);
                            break;
                        }
                    }
                }
            }

            // After one frame, known recipes are brought forward and the grid navigation is
            // rebuilt to match the final order.
            StartCoroutine(WaitAFrame(() =>
            {
                ReorderRecipeEntries();
                UpdateRecipesNavigation();
            }));
        }

        /// <summary>
        /// Walks the known-recipe list in order and moves each matching active entry to the front.
        /// Known recipes therefore end up ahead of unknown ones. For example, with known [X,Y] both
        /// shown, the order becomes Y, X, then the rest.
        /// </summary>
        private void ReorderRecipeEntries()
        {
            for (int recipeIndex = 0; recipeIndex < Singleton<GameDataManager>.Instance.KnownRecipes.Count; recipeIndex++)
            {
                for (int i = 0; i < m_recipeEntriesTemplates.Count; i++)
                {
                    if (m_recipeEntriesTemplates[i].gameObject.activeSelf && m_recipeEntriesTemplates[i].RecipeConfig.HasAnyResult && m_recipeEntriesTemplates[i].RecipeConfig.Equals(Singleton<GameDataManager>.Instance.KnownRecipes[recipeIndex]))
                    {
                        m_recipeEntriesTemplates[i].transform.SetAsFirstSibling();
                        m_recipeEntriesTemplatesOrdered.Remove(i);
                        m_recipeEntriesTemplatesOrdered.Insert(0, i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Delays the action by one frame; a null action is skipped.
        /// </summary>
        private IEnumerator WaitAFrame(Action p_action)
        {
            yield return null;
            p_action?.Invoke();
        }

        private void PopulateHowToGet(CardBehavior p_card)
        {
            l_howToGetTempList.Clear();
            DisableAllHowToGetTemplates();

            // Wild and the player's Solbevios, object and map-stack cards show no how-to-get list.
            // Returning here leaves the templates disabled and skips the navigation coroutine.
            if (p_card.Tag.Equals(CardTag.WildSolbevio) || p_card.Tag.Equals(CardTag.Item) || p_card.Tag.Equals(CardTag.Solbevio) || p_card.Tag.Equals(CardTag.MapStack)) return;

            l_howToGetTempList.AddRange(m_consumableRecipes.GetAllRecipesThatMakeGivenCard(p_card));
            l_howToGetTempList.AddRange(m_plantingRecipes.GetAllRecipesThatMakeGivenCard(p_card));
            l_howToGetTempList.AddRange(m_resourcesRecipes.GetAllRecipesThatMakeGivenCard(p_card));
            l_howToGetTempList.AddRange(m_structureRecipes.GetAllRecipesThatMakeGivenCard(p_card));
            l_howToGetTempList.AddRange(m_toolsRecipes.GetAllRecipesThatMakeGivenCard(p_card));
            // The pseudo catalogue is searched here as well, so how-to-get can list sources that
            // are not shown as recipes.
            l_howToGetTempList.AddRange(m_pseudoRecipes.GetAllRecipesThatMakeGivenCard(p_card));

            if (l_howToGetTempList.Count > 0)
            {
                m_showingHowToGet = true;
                // The same recipe can come from more than one catalogue, so Distinct keeps one
                // entry per recipe.
                l_howToGetTempList = l_howToGetTempList.Distinct().ToList();

                if (m_debugHowToGet)
                {
                    Debug.Log("HOW TO GET " + p_card.Name);
                    for (int i = 0; i < l_howToGetTempList.Count; i++)
                    {
                        Debug.Log(i + " " +l_howToGetTempList[i].name);
                    }
                }
                
                // Each source takes the first unused template. Unlike the recipe list, there is no
                // HasAnyResult check here.
                for (int i = 0; i < l_howToGetTempList.Count; i++)
                {
                    for (int j = 0; j < m_howToGetEntriesTemplates.Count; j++)
                    {
                        if (!m_howToGetEntriesTemplates[j].gameObject.activeSelf)
                        {
                            m_howToGetEntriesTemplates[j].Setup(l_howToGetTempList[i], m_showAllRecipesAsKnown || Singleton<GameDataManager>.Instance.ContainsRecipe(l_howToGetTempList[i]));
                            m_howToGetEntriesTemplates[j].gameObject.SetActive(true);
                            break;
                        }
                    }
                }
            }

            // Runs even when no source was found.
            StartCoroutine(UpdateHowToGet());
        }

        /// <summary>
        /// Waits two frames, then points every how-to-get template's right link at the frontmost
        /// recipe entry. The fitter is off while the links change and back on afterwards, with one
        /// frame yielded per template.
        /// </summary>
        private IEnumerator UpdateHowToGet()
        {
            yield return null;
            yield return null;
            m_howToGetFitter.enabled = false;
            
            for (int i = 0; i < m_howToGetEntriesTemplates.Count; i++)
            {
                var newNavigation = m_howToGetEntriesTemplates[i].Button.navigation;
                newNavigation.selectOnRight = (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[0]].Button);
                m_howToGetEntriesTemplates[i].Button.navigation = newNavigation;
                yield return null;
            }
            
            m_howToGetFitter.enabled = true;
        }

        private void DisableAllHowToGetTemplates()
        {
            for (int i = 0; i < m_howToGetEntriesTemplates.Count; i++)
            {
                m_howToGetEntriesTemplates[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// l_tempList now holds the list the catalogue returned, whose items are copied into
        /// p_list.
        /// </summary>
        private void AddCatalogueRecipesToList(CardBehavior p_card, RecipesCatalogueConfig p_catalogueConfig, List<RecipeConfig> p_list)
        {
            l_tempList.Clear();
            l_tempList = p_catalogueConfig.GetAllRecipesWithGivenCard(p_card);

            for (int i = 0; i < l_tempList.Count; i++)
            {
                p_list.Add(l_tempList[i]);
            }
        }

        /// <summary>
        /// Templates are reused across inspections, so removing first keeps each handler attached
        /// exactly once.
        /// </summary>
        private void SetRecipeEntryEventListeners(RecipeEntry p_recipeEntry)
        {
            p_recipeEntry.onHover.RemoveListener(HandleHoverRecipe);
            p_recipeEntry.onUnhover.RemoveListener(HandleUnhoverRecipe);

            p_recipeEntry.onHover.AddListener(HandleHoverRecipe);
            p_recipeEntry.onUnhover.AddListener(HandleUnhoverRecipe);
        }

        private void HandleHoverRecipe(RecipeEntry p_recipeEntry)
        {
            // No recipe hint appears while the recipes panel is still animating.
            if (!m_enableDisableRecipesAnimations.Animating)
            {
                m_hoverHint.ShowRecipeHint(p_recipeEntry.RecipeConfig);
            }
        }

        private void HandleUnhoverRecipe(RecipeEntry p_recipeEntry)
        {
            m_hoverHint.HideWindow();
        }

        private void DisableAllRecipesTemplates()
        {
            for (int i = 0; i < m_recipeEntriesTemplates.Count; i++)
            {
                m_recipeEntriesTemplates[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Does nothing unless Stackpedia access is allowed. It passes true so the leave path
        /// reports this close as going to the Stackpedia.
        /// </summary>
        public void OpenStackpedia()
        {
            if (!CanAccessStackpedia.CAN_ACCESS) return;
            
            FinishCardInspect(true);
            Singleton<UIManager>.Instance.OpenStackpedia(true, false);
            Singleton<UIManager>.Instance.Stackpedia.GoToPageByEntry(m_currentCardBehaviour.Config as BattleCardDataConfig);
        }

        /// <summary>
        /// Whole call is skipped while IsLocked is true, so the button, the right click and the
        /// forget flow cannot close mid-animation.
        /// </summary>
        public void FinishCardInspect(bool p_toStackpedia = false)
        {
            if (IsLocked) return;
            
            m_openStackpediaButton.interactable = false;
            
            // A book card is still held only if a forget-ability choice was left open. It is
            // respawned at the inspected card's position.
            if (m_tempAbilityBookCard != null)
            {
                Singleton<UIManager>.Instance.TryRespawnBookCard(m_tempAbilityBookCard, m_currentCard.Transform.position);
            }

            if (IsActive && m_canCloseInspect)
            {
                DisableProperLayout(p_toStackpedia);
            }

            // Closing during that choice also forgets the newly offered ability, so the choice is
            // undone.
            if (m_tempNewAbility != null)
            {
                var cb = m_currentCardBehaviour as BattleCardBehavior;
                if (cb != null)
                {
                    cb.TryForgetAbility(m_tempNewAbility);
                    m_tempNewAbility = null;
                }
            }

            ResetShowingElements();
            HideForgetAbility();
        }

        /// <summary>
        /// Starts the right-click lock first, so right-click closing becomes possible only after
        /// m_lockTiming seconds. Each panel then enters only if it has content for this tag.
        /// </summary>
        public void EnableProperLayout()
        {
            m_lockTimingCoroutine = StartCoroutine(LockTiming(true));

            if (m_showEquipmentAndAbilitiesTagList.Contains(m_currentCardBehaviour.Tag))
            {
                m_enableDisableSolbevioDataAnimations.PlayAnimations(UIAnimationType.ENTRY);
            }

            if (ThereIsAnyPossibleRecipe() && (!m_showRecipesExpcetionTagList.Contains(m_currentCardBehaviour.Tag))) m_enableDisableRecipesAnimations.PlayAnimations(UIAnimationType.ENTRY);

            if (ThereIsAnyHowToGetEntry())
            {
                m_enableDisableHowToGetAnimations.PlayAnimations(UIAnimationType.ENTRY);
            }

            // Recomputed on every open, because the primary hint's height can change between
            // inspections.
            CalculateSecondaryHintPosition();
        }

        /// <summary>
        /// Check if there is any entry active
        /// </summary>
        private bool ThereIsAnyHowToGetEntry()
        {
            // activeSelf marks a template as in use, whatever its parents' state.
            for (int i = 0; i < m_howToGetEntriesTemplates.Count; i++)
            {
                if (m_howToGetEntriesTemplates[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            
            return false;
        }

        
        /// <summary>
        /// Returns at once while any panel or the static hint is animating. In that case LockTiming
        /// does not start either.
        /// </summary>
        public void DisableProperLayout(bool p_toStackpedia = false)
        {
            if (m_enableDisableSolbevioDataAnimations.Animating || m_enableDisableRecipesAnimations.Animating || m_enableDisableHowToGetAnimations.Animating || m_staticHintAnimations.Animating) return;

            // Loadout cards notify immediately for a normal close. For a Stackpedia close they
            // notify only after the leave animation ends.
            if (m_showEquipmentAndAbilitiesTagList.Contains(m_currentCardBehaviour.Tag) && m_enableDisableSolbevioDataAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && !m_enableDisableSolbevioDataAnimations.Animating)
            {
                if (!p_toStackpedia) Singleton<UIManager>.Instance.NotifyFinishCardInspect();
                m_enableDisableSolbevioDataAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                {
                    if (p_toStackpedia)
                    {
                        Singleton<UIManager>.Instance.NotifyFinishCardInspect(p_toStackpedia);
                    }
                    m_currentCardBehaviour = null;
                });
            }
            else if ((!m_showRecipesExpcetionTagList.Contains(m_currentCardBehaviour.Tag) && !m_showEquipmentAndAbilitiesTagList.Contains(m_currentCardBehaviour.Tag)) || ThereIsAnyHowToGetEntry())
            {
                // The manager is notified once, by the recipes branch below, which notifies in
                // both its cases.
                if (ThereIsAnyHowToGetEntry())
                {
                    m_enableDisableHowToGetAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                    {
                        m_currentCardBehaviour = null;
                    });
                }
                else
                {
                    m_currentCardBehaviour = null;
                }

                // Recipes panel still in its entry state: the same notification rule as above
                // applies.
                if (m_enableDisableRecipesAnimations.m_currentState.Equals(UIAnimationType.ENTRY) && !m_enableDisableRecipesAnimations.Animating)
                {
                    if (!p_toStackpedia) Singleton<UIManager>.Instance.NotifyFinishCardInspect();
                    m_enableDisableRecipesAnimations.PlayAnimations(UIAnimationType.LEAVE, () =>
                    {
                        if (p_toStackpedia)
                        {
                            Singleton<UIManager>.Instance.NotifyFinishCardInspect(p_toStackpedia);
                        }
                        m_currentCardBehaviour = null;
                    });
                }
                else
                {
                    m_currentCardBehaviour = null;
                    Singleton<UIManager>.Instance.NotifyFinishCardInspect(p_toStackpedia);
                }
            }
            else
            {
                // Reached for exception-list tags with no how-to-get entries, and for loadout tags
                // whose panel is not in its entry state. It notifies right away.
                m_currentCardBehaviour = null;
                Singleton<UIManager>.Instance.NotifyFinishCardInspect(p_toStackpedia);
            }

            // The hover hint is closed only if it is currently shown.
            if (m_hoverHint.m_enableDisableAnimations.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                m_hoverHint.m_enableDisableAnimations.PlayLeaveAnimations();
            }

            // Keeps IsLocked true for m_lockTiming seconds, then removes the right-click handler,
            // so a new close cannot start in that window.
            m_lockTimingCoroutine = StartCoroutine(LockTiming(false));
            m_staticHintAnimations.PlayAnimations(UIAnimationType.LEAVE);
        }

        /// <summary>
        /// Focus priority is: ability slots (including the forget flow), then equipment, then
        /// recipes, then how-to-get alone. With none of these, nothing is selected.
        /// </summary>
        public void ManageNavigationSelection(AbilityConfig p_newAbility)
        {
            if (p_newAbility != null || m_showingAbilitySlots)
            {
                GetFirstPopulatedAbilitySlot()?.Select();
                UpdateEquipmentsNavigation(false);
                UpdateAbilityNavigation(p_newAbility);
            }
            else if (m_showingEquipmentSlots)
            {
                GetFirstPopulatedEquipmentSlot()?.Select();
                UpdateEquipmentsNavigation(true);
            }
            else if (m_showingRecipes && !m_showingHowToGet)
            {
                UpdateRecipesNavigation();
                (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[0]].Button).Select();
            }
            else if (m_showingRecipes && m_showingHowToGet)
            {
                UpdateRecipesNavigation();
                (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[0]].Button).Select();
            }
            else if (m_showingHowToGet && !m_showingRecipes)
            {
                // With only how-to-get showing, focus goes to the first template, which population
                // fills first.
                m_howToGetEntriesTemplates[0].Button.Select();
            }
            else
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// The tool slot sits above the wear slot. Left leads to the first filled ability slot
        /// unless only equipment is shown.
        /// </summary>
        private void UpdateEquipmentsNavigation(bool p_exclusive)
        {
            var navigationWear = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = m_equipmentToolSlot
            };
            var navigationTool = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = m_equipmentWearSlot
            };

            if (p_exclusive)
            {
                navigationWear.selectOnLeft = null;
                navigationTool.selectOnLeft = null;
            }
            else
            {
                navigationWear.selectOnLeft = GetFirstPopulatedAbilitySlot();
                navigationTool.selectOnLeft = GetFirstPopulatedAbilitySlot();
            }
            
            m_equipmentToolSlot.navigation = navigationTool;
            m_equipmentWearSlot.navigation = navigationWear;
        }

        /// <summary>
        /// Builds a vertical chain: ability 1, ability 2, skill 1, skill 2. When a new ability is
        /// offered, the replace slot closes the loop at both ends. Right leads to the first filled
        /// equipment slot, or to nothing if there is none.
        /// </summary>
        private void UpdateAbilityNavigation(AbilityConfig p_newAbility)
        {
            var navigationSkill1 = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = m_skillSlot2
            };
            var navigationSkill2 = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = m_skillSlot1
            };
            var navigationAbility1 = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = m_abilitySlot2
            };
            var navigationAbility2 = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = m_abilitySlot1
            };
            navigationAbility1.selectOnRight = GetFirstPopulatedEquipmentSlot();
            navigationAbility2.selectOnRight = GetFirstPopulatedEquipmentSlot();
            navigationSkill1.selectOnRight = GetFirstPopulatedEquipmentSlot();
            navigationSkill2.selectOnRight = GetFirstPopulatedEquipmentSlot();

            navigationAbility2.selectOnDown = m_skillSlot1;
            navigationSkill1.selectOnUp = m_abilitySlot2;

            if (p_newAbility == null)
            {
                navigationAbility1.selectOnUp = null;
                navigationSkill2.selectOnDown = null;
            }
            else
            {
                navigationAbility1.selectOnUp = m_replaceAbilitySlot;
                navigationSkill2.selectOnDown = m_replaceAbilitySlot;
            }
            
            m_skillSlot1.navigation = navigationSkill1;
            m_skillSlot2.navigation = navigationSkill2;
            m_abilitySlot1.navigation = navigationAbility1;
            m_abilitySlot2.navigation = navigationAbility2;
        }

        /// <summary>
        /// Return the first populated equipment slot on screen
        /// </summary>
        private EquipmentSlotUI GetFirstPopulatedEquipmentSlot()
        {
            if (m_equipmentToolSlot.CurrentCardConfig != null)
            {
                return m_equipmentToolSlot;
            }

            if (m_equipmentWearSlot.CurrentCardConfig != null)
            {
                return m_equipmentWearSlot;
            }

            return null;
        }

        /// <summary>
        /// Return the first populated ability slot on screen
        /// </summary>
        private AbilitySlotUI GetFirstPopulatedAbilitySlot()
        {
            if (!m_abilitySlot1.IsAvailable)
            {
                return m_abilitySlot1;
            }
            
            if (!m_abilitySlot2.IsAvailable)
            {
                return m_abilitySlot2;
            }
            
            if (!m_skillSlot1.IsAvailable)
            {
                return m_skillSlot1;
            }
            
            if (!m_skillSlot2.IsAvailable)
            {
                return m_skillSlot2;
            }

            return null;
        }

        /// <summary>
        /// Links the entries in the order given by m_recipeEntriesTemplatesOrdered as a grid three
        /// columns wide. For example, i = 4 gets left ordered[3], right ordered[5], up ordered[1],
        /// and down ordered[7] when the count exceeds 7. Column 0 links left to the first
        /// how-to-get entry when that list shows.
        /// </summary>
        private void UpdateRecipesNavigation()
        {
            var navigation = new Navigation();
            int amount = m_recipeEntriesTemplatesOrdered.Count;
            int lastIndex = 0;
            
            for (int i = 0; i < amount; i++)
            {
                navigation.mode = Navigation.Mode.Explicit;
                if (m_showingHowToGet && i % 3 == 0)
                {
                    navigation.selectOnLeft = m_howToGetEntriesTemplates[0].Button;
                }
                else if (i > 0)
                {
                    navigation.selectOnLeft = (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i - 1]].Button);
                }
                
                if (i < amount - 1)
                {
                    navigation.selectOnRight = (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i + 1]].Button);
                }

                if (i - 3 >= 0)
                {
                    if (!m_showingRecipes || !m_showingHowToGet || (i != 0 && i != 1 && i != 2))
                    {
                        navigation.selectOnUp = (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i - 3]].Button);
                    }
                }

                if (i + 3 < amount)
                {
                    navigation.selectOnDown = (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i + 3]].Button);
                }

                // Tracks the last active entry; its right link is cleared after the loop.
                if (m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i]].gameObject.activeInHierarchy)
                {
                    lastIndex = i;
                }
                
                m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[i]].Button.navigation = navigation;
            }
            
            navigation = m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[lastIndex]].Button.navigation;
            navigation.selectOnRight = null;
            m_recipeEntriesTemplates[m_recipeEntriesTemplatesOrdered[lastIndex]].Button.navigation = navigation;
        }

        /// <summary>
        /// Closes at once without checking IsLocked. It raises OnInspectCardFinished directly
        /// instead of going through NotifyFinishCardInspect.
        /// </summary>
        public void ForceCloseInspection()
        {
            Singleton<UIManager>.Instance.OnInspectCardFinished?.Invoke();
            m_enableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE);
            CloseSecondaryPanels();
            m_isActive = false;
            m_currentCardBehaviour = null;
        }

        /// <summary>
        /// Also stops a pending LockTiming and detaches the right-click handler directly, so the
        /// coroutine no longer counts toward IsLocked.
        /// </summary>
        public void CloseSecondaryPanels()
        {
            PlayLeaveIfShowing(m_enableDisableSolbevioDataAnimations);
            PlayLeaveIfShowing(m_enableDisableRecipesAnimations);
            PlayLeaveIfShowing(m_enableDisableHowToGetAnimations);
            PlayLeaveIfShowing(m_staticHintAnimations);
            PlayLeaveIfShowing(m_hoverHint.m_enableDisableAnimations);

            if (m_lockTimingCoroutine != null)
            {
                StopCoroutine(m_lockTimingCoroutine);
                m_lockTimingCoroutine = null;
            }

            InputManager.ON_MOUSE_RIGHT_CLICK.RemoveListener(HandleRightClick);
            ResetShowingElements();
            HideForgetAbility();
        }

        /// <summary>
        /// Playing leave from any state other than ENTRY is skipped.
        /// </summary>
        private void PlayLeaveIfShowing(UIAnimationBehaviour p_animations)
        {
            if (p_animations.m_currentState.Equals(UIAnimationType.ENTRY))
            {
                p_animations.PlayAnimations(UIAnimationType.LEAVE);
            }
        }

        /// <summary>
        /// Same activeSelf test as ThereIsAnyHowToGetEntry, run over the recipe templates.
        /// </summary>
        private bool ThereIsAnyPossibleRecipe()
        {
            for (int i = 0; i < m_recipeEntriesTemplates.Count; i++)
            {
                if (m_recipeEntriesTemplates[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            return false;
        }

        #region Ability and equipment methods

        /// <summary>
        /// Slot values other than TOOL and WEAR are ignored.
        /// </summary>
        public void ReleaseEquipSlot(EquipmentSlot p_equipmentSlot)
        {
            if (p_equipmentSlot.Equals(EquipmentSlot.TOOL))
            {
                m_equipmentToolSlot.ReleaseSlot();
            }
            else if (p_equipmentSlot.Equals(EquipmentSlot.WEAR))
            {
                m_equipmentWearSlot.ReleaseSlot();
            }
        }

        /// <summary>
        /// Stores the new ability and the book card for ManageClickAbilityButton and
        /// FinishCardInspect. Only the two slots of the matching kind are highlighted, since only
        /// those accept the swap.
        /// </summary>
        public void ShowForgetAbility(AbilityConfig p_newAbility, CardDataConfig p_abilityBookCard)
        {
            m_showingForgetAbility = true;
            m_tempNewAbility = p_newAbility;
            m_tempAbilityBookCard = p_abilityBookCard;
            m_forgetAbilityUI.SetActive(true);
            m_replaceAbilitySlot.Setup(p_newAbility, false, true);
            
            SetAllAbilityButtonHighlights();

            if (p_newAbility is ActiveAbilityConfig)
            {
                // The localized text is used as the format template, with the ability name filling
                // its placeholder.
                m_newAbilityText.SetText(string.Format(m_unlockSkillText, p_newAbility.AbilityName));
                m_forgetAbilityLocalize.SetTerm(m_replaceSkill.mTerm);
                
                m_skillSlot1.SetHighlight(true);
                m_skillSlot2.SetHighlight(true);
            }
            else if (p_newAbility is PassiveAbilityConfig)
            {
                m_newAbilityText.SetText(string.Format(m_unlockAbilityText, p_newAbility.AbilityName));
                m_forgetAbilityLocalize.SetTerm(m_replaceAbility.mTerm);
                
                m_abilitySlot1.SetHighlight(true);
                m_abilitySlot2.SetHighlight(true);
            }
            
            // NAVIGATION
            var navigationSkill = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = m_abilitySlot1,
                selectOnUp = m_skillSlot2,
            };
            // Down leads to ability 1 and up to skill 2, matching the wrap links
            // UpdateAbilityNavigation adds when a new ability is passed.
            m_replaceAbilitySlot.navigation = navigationSkill;
        }

        /// <summary>
        /// Called with no argument, it removes every highlight.
        /// </summary>
        private void SetAllAbilityButtonHighlights(bool p_state = false)
        {
            m_abilitySlot1.SetHighlight(p_state);
            m_abilitySlot2.SetHighlight(p_state);
            m_skillSlot1.SetHighlight(p_state);
            m_skillSlot2.SetHighlight(p_state);
        }

        /// <summary>
        /// Clears the pending choice, so a later FinishCardInspect neither respawns a book card nor
        /// forgets an ability.
        /// </summary>
        private void HideForgetAbility()
        {
            m_showingForgetAbility = false;
            m_tempNewAbility = null;
            m_tempAbilityBookCard = null;
            m_forgetAbilityUI.SetActive(false);
            m_canCloseInspect = true;
            SetAllAbilityButtonHighlights();
        }
        #endregion

        /// <summary>
        /// After the wait, it attaches the right-click close when opening and detaches it when
        /// closing, then clears its handle to end the lock.
        /// </summary>
        private IEnumerator LockTiming(bool p_enableRightClickInput)
        {
            yield return new WaitForSeconds(m_lockTiming);

            if (p_enableRightClickInput)
            {
                InputManager.ON_MOUSE_RIGHT_CLICK.AddListener(HandleRightClick);
            }
            else
            {
                InputManager.ON_MOUSE_RIGHT_CLICK.RemoveListener(HandleRightClick);
            }

            m_lockTimingCoroutine = null;
        }

        private void CalculateSecondaryHintPosition()
        {
            float pos = m_primaryStaticHint.sizeDelta.y + m_secondaryHintOffset;
            // Uses the first animation of each list, so the secondary hint enters to and leaves
            // from the same height.
            m_secondaryHintAnimations.entryUiAnimationsList[0].finalLocalPosition.y = pos;
            m_secondaryHintAnimations.leaveUiAnimationsList[0].startLocalPosition.y = pos;
        }

        /// <summary>
        /// NaughtyAttributes shows these as inspector buttons. They apply m_debugAbilityConfig to
        /// the current battle card and do nothing for any other card type.
        /// </summary>
        [Button]
        private void DebugEquipAbility()
        {
            var cb = (m_currentCardBehaviour as BattleCardBehavior);
            if (cb != null)
            {
                cb.TryEquipAbility(m_debugAbilityConfig);
            }
        }

        [Button]
        private void DebugUnequipAbility()
        {
            var cb = (m_currentCardBehaviour as BattleCardBehavior);
            if (cb != null)
            {
                cb.TryUnequipAbility(m_debugAbilityConfig);
            }
        }
        
        [Button]
        private void DebugForgetAbility()
        {
            var cb = (m_currentCardBehaviour as BattleCardBehavior);
            if (cb != null)
            {
                cb.TryForgetAbility(m_debugAbilityConfig);
            }
        }

        public HoverHintManager StaticHint => m_staticHint;

        public float CameraProximityDuringInspect => m_cameraProximityDuringInspect;

        public float CameraProximityDuringInspectStacka => m_cameraProximityDuringInspectStacka;

        [SerializeField] private AbilityConfig m_debugAbilityConfig;

        /// <summary>
        /// Null after any close path has finished.
        /// </summary>
        public CardBehavior CurrentCardBehaviour => m_currentCardBehaviour;

        public ICard CurrentCard => m_currentCard;
    }
}
