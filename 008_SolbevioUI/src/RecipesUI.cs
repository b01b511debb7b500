/*
 * A window that lists the recipes of the selected tab's catalogue. Awake collects the tabs from
 * m_tabsParent's children and lists the serialized start tab. SelectTab sorts a tab's catalogue by
 * ListedName once per language, then fills pooled RecipeEntry objects in this order: new recipes,
 * then discovered ones, then undiscovered ones. It hides leftover entries and rebuilds explicit
 * three-column gamepad navigation. Entry click/hover events are forwarded through onClickRecipe,
 * onHoverRecipe and onUnhoverRecipe. Tab inputs cycle through the tabs with wraparound, and each
 * tab remembers its own scroll position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Data;
using Solbevio.InputSystem;
using Solbevio.Localization;
using LocalizationManager = Solbevio.Localization.LocalizationManager;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Solbevio.UI
{
	public class RecipesUI : UIWindow
	{
		[Header("References")]
		[FormerlySerializedAs("_tabsParent")][SerializeField] private RectTransform m_tabsParent;
		[FormerlySerializedAs("_recipeEntriesParent")][SerializeField] private RectTransform m_recipeEntriesParent;
		[SerializeField] private Localize m_titleLocalize;

		[HideInInspector] public UnityEvent<RecipeEntry> onClickRecipe;
		[HideInInspector] public UnityEvent<RecipeEntry> onHoverRecipe;
		[HideInInspector] public UnityEvent<RecipeEntry> onUnhoverRecipe;

		/// <summary>
		/// Rebuilt in Awake from m_tabsParent's children in sibling order; that order is the order
		/// next/previous tab input cycles through.
		/// </summary>
		[SerializeField] private RecipesUITab[] m_tabs;

		[SerializeField] private RecipesUITab m_selectedTab;
		/// <summary>
		/// Pool of entries kept in the same order as m_recipeEntriesParent's children; list slot
		/// and child index are treated as the same position.
		/// </summary>
		[SerializeField] private List<RecipeEntry> m_recipeEntries;

		[SerializeField] private bool m_resetScrollPosWhenChangeTab;
		[SerializeField] private ScrollRect m_recipeScrollRect;

		/// <summary>
		/// Tabs whose catalogue has already been sorted under the current language; clearing it
		/// forces a re-sort on the next selection.
		/// </summary>
		private HashSet<RecipesUITab> m_sortedTabs = new HashSet<RecipesUITab>();

		private RecipeConfig l_recipeConfig;
		private RecipeEntry l_entry;
		/// <summary>
		/// Indexes into the current catalogue's recipes array, filled by ListRecipesInCatalogue and
		/// reused to avoid allocations.
		/// </summary>
		private List<int> l_tempNewReciepe = new List<int>();
		private List<int> l_tempDiscoveredReciepe = new List<int>();

		#region Unity Functions

		protected override void Awake()
		{
			base.Awake();

			// Tabs must be gathered before the first listing so their click handlers are wired.
			// Passing null lists the start tab without announcing any new recipe.
			InitializeTabs();

			RefreshRecipesList(null);
		}

		private void OnEnable()
		{
			InputManager.ON_NEXT_TAB_INPUT.AddListener(HandleNextTabInput);
			InputManager.ON_PREVIOUS_TAB_INPUT.AddListener(HandlePreviousTabInput);
		}

		private void OnDisable()
		{
			if (Singleton<LocalizationManager>.Instance)
				Singleton<LocalizationManager>.Instance.OnLanguageChanged -= HandleLanguageChanged;

			InputManager.ON_NEXT_TAB_INPUT.RemoveListener(HandleNextTabInput);
			InputManager.ON_PREVIOUS_TAB_INPUT.RemoveListener(HandlePreviousTabInput);
		}

		#endregion

		#region Public Functions

		/// <summary>
		/// Listed names depend on the language, so every sort is invalidated and the current tab is
		/// re-listed and re-sorted.
		/// </summary>
		public void HandleLanguageChanged()
		{
			m_sortedTabs.Clear();
			SelectTab(m_selectedTab);
		}

		#endregion

		#region Setup

		private void InitializeTabs()
		{
			// Each child of m_tabsParent is expected to carry a RecipesUITab.
			m_tabs = new RecipesUITab[m_tabsParent.childCount];
			for (int i = 0, _taCountI = m_tabsParent.childCount; i < _taCountI; i++)
			{
				m_tabs[i] = m_tabsParent.GetChild(i).GetComponent<RecipesUITab>();
				m_tabs[i].onClick += TabClickEventListener;
			}
		}

		#endregion //Setup

		#region Events Listeners

		private void HandleNextTabInput()
		{
			if (!IsActive)
				return;

			int currentIndex = Array.IndexOf(m_tabs, m_selectedTab);

			// Wraps forward: with 4 tabs, index 3 goes to 0.
			int nextIndex = (currentIndex + 1) % m_tabs.Length;

			m_tabs[currentIndex].OnHoverExit();
			m_tabs[nextIndex].OnHoverEntry();

			SelectTab(m_tabs[nextIndex]);

			m_mainSelectable?.Select();
		}

		private void HandlePreviousTabInput()
		{
			if (!IsActive)
				return;

			int currentIndex = Array.IndexOf(m_tabs, m_selectedTab);

			// Adding Length before the modulo keeps the result non-negative: with 4 tabs, index 0
			// gives (0 - 1 + 4) % 4 = 3.
			int previousIndex = (currentIndex - 1 + m_tabs.Length) % m_tabs.Length;

			m_tabs[currentIndex].OnHoverExit();
			m_tabs[previousIndex].OnHoverEntry();

			SelectTab(m_tabs[previousIndex]);
		}

		private void TabClickEventListener(UITab p_tab)
		{
			SelectTab(p_tab as RecipesUITab);
		}

		#endregion //Events Listeners

		private void SelectTab(RecipesUITab p_newTab)
		{
			if (p_newTab == null)
				return;

			m_titleLocalize.SetTerm(p_newTab.NewTabTitle.mTerm);

			if (m_sortedTabs.Contains(p_newTab) == false)
			{
				// Replaces the catalogue's recipes array with a copy sorted by ListedName, so
				// every reader of that shared catalogue sees the sorted order from now on.
				p_newTab.RecipesCatalogueConfig.recipes = p_newTab.RecipesCatalogueConfig.recipes.OrderBy(r => r.ListedName).ToArray();
				m_sortedTabs.Add(p_newTab);
			}

			ListRecipesInCatalogue(p_newTab.RecipesCatalogueConfig, p_newTab);

			// Before switching, the outgoing tab saves the scroll position; ResetPositionRoutine
			// restores a tab's saved value when it comes back. Re-selecting the same tab re-lists
			// it without swapping.
			if (m_selectedTab != null && m_selectedTab.Equals(p_newTab) == false)
			{
				// store current rect position into current tab
				m_selectedTab.rectPos = m_recipeScrollRect.verticalNormalizedPosition;
				m_selectedTab?.Deselect();
				m_selectedTab = p_newTab;
				m_selectedTab.Select();
			}

			// In gamepad mode the first entry is selected so focus lands inside the freshly built
			// list.
			if (InputManager.InGamepadMode && IsActive)
			{
				m_mainSelectable?.Select();
				m_recipeEntries[0]?.OnSelect(null);
			}

			StartCoroutine(ResetPositionRoutine());
		}

		private IEnumerator ResetPositionRoutine()
		{
			yield return new WaitForEndOfFrame(); // dont know why but when you call it at same frame as list gen, it goes down after a while

			// verticalNormalizedPosition 1 is the top of the list, so with the reset flag every
			// tab opens scrolled to the top.
			if (!m_resetScrollPosWhenChangeTab)
				m_recipeScrollRect.verticalNormalizedPosition = m_selectedTab.rectPos;
			else
				m_recipeScrollRect.verticalNormalizedPosition = 1;
		}

		/// <summary>
		/// Entries are assigned by a running newIndex across three passes, so new recipes come
		/// first, discovered ones next and undiscovered ones last. Each group keeps the catalogue's
		/// sorted order.
		/// </summary>
		private void ListRecipesInCatalogue(RecipesCatalogueConfig p_catalogueConfig, RecipesUITab p_relativeTab)
		{
			int newIndex = 0;

			l_tempNewReciepe.Clear();
			l_tempDiscoveredReciepe.Clear();
			for (int i = 0; i < p_catalogueConfig.recipes.Length; i++)
			{
				// A recipe that is both new and contained counts only as new, thanks to the else.
				if (Singleton<GameDataManager>.Instance.IsNewRecipe(p_catalogueConfig.recipes[i]))
					l_tempNewReciepe.Add(i);
				else if (Singleton<GameDataManager>.Instance.ContainsRecipe(p_catalogueConfig.recipes[i]))
					l_tempDiscoveredReciepe.Add(i);
			}

			for (int i = 0; i < l_tempNewReciepe.Count; i++)
			{
				l_recipeConfig = p_catalogueConfig.recipes[l_tempNewReciepe[i]];

				// Reuses pooled entries while children remain; beyond that it clones the first
				// child as a template, so the parent must always hold at least one entry.
				l_entry = newIndex < m_recipeEntriesParent.childCount ? m_recipeEntries[newIndex] :
					Singleton<InstantiatorManager>.Instance.Instantiate(m_recipeEntriesParent.GetChild(0).GetComponent<RecipeEntry>(), m_recipeEntriesParent);

				SetupEntry(l_entry, l_recipeConfig, p_relativeTab);

				newIndex++;
			}

			for (int i = 0; i < l_tempDiscoveredReciepe.Count; i++)
			{
				l_recipeConfig = p_catalogueConfig.recipes[l_tempDiscoveredReciepe[i]];

				l_entry = newIndex < m_recipeEntriesParent.childCount ? m_recipeEntries[newIndex] :
					Singleton<InstantiatorManager>.Instance.Instantiate(m_recipeEntriesParent.GetChild(0).GetComponent<RecipeEntry>(), m_recipeEntriesParent);

				SetupEntry(l_entry, l_recipeConfig, p_relativeTab);

				newIndex++;
			}

			for (int i = 0; i < p_catalogueConfig.recipes.Length; i++)
			{
				if (l_tempDiscoveredReciepe.Contains(i) == false && l_tempNewReciepe.Contains(i) == false)
				{
					l_recipeConfig = p_catalogueConfig.recipes[i];

					l_entry = newIndex < m_recipeEntriesParent.childCount ? m_recipeEntries[newIndex] :
						Singleton<InstantiatorManager>.Instance.Instantiate(m_recipeEntriesParent.GetChild(0).GetComponent<RecipeEntry>(), m_recipeEntriesParent);

					SetupEntry(l_entry, l_recipeConfig, p_relativeTab);

					newIndex++;
				}
			}

			// Surplus children from a longer earlier listing are deactivated rather than
			// destroyed, so they can be reused later.
			for (int i = newIndex; i < m_recipeEntriesParent.childCount; i++)
				m_recipeEntriesParent.GetChild(i).gameObject.SetActive(false);

			SetupNavigation();
		}

		/// <summary>
		/// The tab's badge is only switched on here; switching it off is left to
		/// CheckTabsForNewRecipeRemoved.
		/// </summary>
		private void SetupEntry(RecipeEntry p_entry, RecipeConfig p_recipeConfig, RecipesUITab p_relativeTab)
		{
			p_entry.Setup(l_recipeConfig, Singleton<GameDataManager>.Instance.ContainsRecipe(l_recipeConfig));

			bool isNewRecipe = Singleton<GameDataManager>.Instance.IsNewRecipe(p_recipeConfig);
			p_entry.SetNewRecipeElementsState(isNewRecipe);

			if (isNewRecipe)
				p_relativeTab.SetNewRecipeNotificationState(true);

			SetRecipeEntryEventListeners(p_entry);
			p_entry.gameObject.SetActive(true);
			if (!m_recipeEntries.Contains(p_entry))
				m_recipeEntries.Add(p_entry);
		}

		private void SetupNavigation()
		{
			// Builds a three-column grid. Left and right follow list order, so they continue
			// across rows, while up and down jump by 3. For example, i = 4 gets left 3, right 5,
			// up 1 and down 7 (down only if at least 8 entries exist).
			var enabledObjectCount = m_recipeEntries.Count;
			for (int i = 0; i < enabledObjectCount; i++)
			{
				var button = m_recipeEntries[i].Button;
				var nav = new Navigation { mode = Navigation.Mode.Explicit };

				// Left
				if (i > 0)
					nav.selectOnLeft = m_recipeEntries[i - 1].Button;

				// Right
				if (i < enabledObjectCount - 1)
					nav.selectOnRight = m_recipeEntries[i + 1].Button;

				// Up
				int upIndex = i - 3;
				if (upIndex >= 0)
					nav.selectOnUp = m_recipeEntries[upIndex].Button;

				// Down
				int downIndex = i + 3;
				if (downIndex < enabledObjectCount)
					nav.selectOnDown = m_recipeEntries[downIndex].Button;

				button.navigation = nav;
			}
		}

		private void SetRecipeEntryEventListeners(RecipeEntry p_recipeEntry)
		{
			// Removing before adding keeps exactly one subscription per handler, even though
			// pooled entries are set up again on every listing.
			p_recipeEntry.onClick.RemoveListener(OnClickRecipe);
			p_recipeEntry.onHover.RemoveListener(OnHoverRecipe);
			p_recipeEntry.onUnhover.RemoveListener(OnUnhoverRecipe);

			p_recipeEntry.onClick.AddListener(OnClickRecipe);
			p_recipeEntry.onHover.AddListener(OnHoverRecipe);
			p_recipeEntry.onUnhover.AddListener(OnUnhoverRecipe);
		}

		/// <summary>
		/// Re-lists the current tab; a non-null recipe is also announced on every tab whose
		/// catalogue contains it.
		/// </summary>
		public void RefreshRecipesList(RecipeConfig p_recipeConfig)
		{
			SelectTab(m_selectedTab);

			if (p_recipeConfig != null)
				CheckTabsForNewRecipeAdded(p_recipeConfig);
		}

		private void OnClickRecipe(RecipeEntry p_recipeEntry)
		{
			onClickRecipe?.Invoke(p_recipeEntry);
		}

		private void OnHoverRecipe(RecipeEntry p_recipeEntry)
		{
			onHoverRecipe?.Invoke(p_recipeEntry);
		}

		private void OnUnhoverRecipe(RecipeEntry p_recipeEntry)
		{
			onUnhoverRecipe?.Invoke(p_recipeEntry);
		}

		/// <summary>
		/// Lights the new badge on each listed entry whose recipe config equals the given recipe.
		/// </summary>
		public void CheckRecipesEntriesForNewRecipeAdded(RecipeConfig p_newRecipe)
		{
			if (p_newRecipe == null)
				return;

			for (int i = 0; i < m_recipeEntries.Count; i++)
			{
				if (m_recipeEntries[i].RecipeConfig.Equals(p_newRecipe))
					m_recipeEntries[i].SetNewRecipeElementsState(true);
			}
		}

		public void CheckTabsForNewRecipeAdded(RecipeConfig p_newRecipe)
		{
			for (int i = 0; i < m_tabs.Length; i++)
			{
				// A recipe may belong to several catalogues, and every matching tab gets its
				// badge.
				if(m_tabs[i].RecipesCatalogueConfig.recipes.Contains(p_newRecipe))
				{
					m_tabs[i].SetNewRecipeNotificationState(true);
					CheckRecipesEntriesForNewRecipeAdded(p_newRecipe);
				}
			}
		}

		/// <summary>
		/// A tab's badge stays on only while at least one recipe in its catalogue is still new in
		/// GameDataManager.
		/// </summary>
		public void CheckTabsForNewRecipeRemoved()
		{
			for (int i = 0; i < m_tabs.Length; i++)
			{
				bool recipeNew = false;
				for (int j = 0; j < m_tabs[i].RecipesCatalogueConfig.recipes.Length; j++)
				{
					if(Singleton<GameDataManager>.Instance.IsNewRecipe(m_tabs[i].RecipesCatalogueConfig.recipes[j]))
					{
						recipeNew = true;
						break;
					}
				}

				m_tabs[i].SetNewRecipeNotificationState(recipeNew);
			}
		}

		/// <summary>
		/// Returns the entry's position in the pooled list by Unity object equality, or -1 if it is
		/// not there.
		/// </summary>
		public int GetEntryIndex(RecipeEntry p_entry)
		{
			for (int i = 0; i < m_recipeEntries.Count; i++)
			{
				if (m_recipeEntries[i] == p_entry)
					return i;
			}

			return -1;
		}

		/// <summary>
		/// In gamepad mode, opening this window closes the backpack, stores and stack PC windows so
		/// gamepad focus goes only to the recipe list.
		/// </summary>
		public override void Show(bool p_playSound = true, Action p_afterAction = null)
		{
			base.Show(p_playSound, p_afterAction);

			if(InputManager.InGamepadMode)
			{
				if (Singleton<UIManager>.Instance.BackpackOpen)
					Singleton<UIManager>.Instance.HideBackpack();

				if (Singleton<UIManager>.Instance.StoresUI.IsActive)
					Singleton<UIManager>.Instance.StoresUI.Hide(false, null);

				if (Singleton<UIManager>.Instance.StackPcUI.IsOpen)
					Singleton<UIManager>.Instance.StackPcUI.Hide(false);

				m_mainSelectable?.Select();
				m_recipeEntries[0]?.OnSelect(null);
			}
		}

		public override void ToggleWindow()
		{
			base.ToggleWindow();

			// Same focus handling as Show, but only when the toggle left the window open.
			if (InputManager.InGamepadMode && IsActive)
			{
				if (Singleton<UIManager>.Instance.BackpackOpen)
					Singleton<UIManager>.Instance.HideBackpack();

				if (Singleton<UIManager>.Instance.StoresUI.IsActive)
					Singleton<UIManager>.Instance.StoresUI.Hide(false, null);

				if (Singleton<UIManager>.Instance.StackPcUI.IsOpen)
					Singleton<UIManager>.Instance.StackPcUI.Hide(false);

				m_mainSelectable?.Select();
				m_recipeEntries[0]?.OnSelect(null);
			}
		}
	}
}
