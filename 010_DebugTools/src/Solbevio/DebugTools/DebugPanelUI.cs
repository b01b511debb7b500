/*
 * Builds and drives the in-game debug panel, which does anything only when m_activeDebug is set in
 * the inspector. Start creates one option entry per card, mission, route and recipe from the
 * referenced catalogues, taking entries from a pool that grows by cloning its first entry. Each
 * entry's click is wired to an action: spawning cards, adding missions, enabling map points for a
 * route, or adding a recipe. The entries are split into three tab lists and sorted by title, and
 * the card tab is shown first. A coroutine then polls F1 and F2 every frame to switch between the
 * options panel and the achievements log, and it moves the tooltip with the mouse.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Data;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.DebugTools
{
	public class DebugPanelUI : MonoBehaviour
	{
		[Header("Design")]
		[SerializeField] bool m_activeDebug = false;
		/// <summary>
		/// Reusable entries; the pool must hold at least one entry, because new entries are cloned
		/// from the first and placed under its parent.
		/// </summary>
		[SerializeField] List<DebugOptionUI> m_optionsPool = new List<DebugOptionUI>();

		/// <summary>
		/// Offset added to the mouse position to place the tooltip.
		/// </summary>
		[SerializeField] Vector3 m_tooltipPosition = new Vector3(-300, -50f, 0);

		[Header("Components")]
		[SerializeField] GameObject m_panelF1;
		[SerializeField] GameObject m_panelAchievements;
		[SerializeField] GameObject m_debugPanel;
		[SerializeField] Button m_cardTab;
		[SerializeField] Button m_routeTab;
		[SerializeField] Button m_recipeTab;

		[SerializeField] DebugOptionUI m_spawnMoney;
		[SerializeField] DebugOptionUI m_spawnCoupon;
		[SerializeField] DebugOptionUI m_spawnEssence;
		
		[SerializeField] TextMeshProUGUI m_achievementsText;
		[SerializeField] TextMeshProUGUI m_tootltip;

		[SerializeField] Toggle m_foilToggle;
		[SerializeField] Toggle m_shinyToggle;
		[SerializeField] Toggle m_friendlyToggle;
		[SerializeField] Toggle m_sootToggle;
		[SerializeField] Toggle m_goldenToggle;

		[Header("References")]
		[SerializeField] RecipesCatalogueConfig m_consumablesRecipesCatalogue;
		[SerializeField] RecipesCatalogueConfig m_plantingRecipesCatalogue;
		[SerializeField] RecipesCatalogueConfig m_resourcesRecipesCatalogue;
		[SerializeField] RecipesCatalogueConfig m_toolsRecipesCatalogue;
		[SerializeField] RouteCatalogueConfig m_allRoutes;
		[SerializeField] CardsCatalogueConfig m_allCards;
		[SerializeField] MissionsCatalogueSystemConfig m_missionsCatalogue;

		[SerializeField] CardDataConfig m_moneyCardData;
		[SerializeField] CardDataConfig m_couponCardData;
		[SerializeField] CardDataConfig m_essenceCardData;

		public bool ActiveDebug => m_activeDebug;

		/// <summary>
		/// Scratch fields reused by CreateOption and SpawnCard rather than locals.
		/// </summary>
		DebugOptionUI l_option;
		bool l_foil;
		bool l_shiny;
		bool l_friendly;
		bool l_soot;
		bool l_golden;

		/// <summary>
		/// Entries per tab; mission entries also go into the card list, so they appear on the card
		/// tab.
		/// </summary>
		readonly List<DebugOptionUI> m_cardOptions = new List<DebugOptionUI>();
		readonly List<DebugOptionUI> m_routeOptions = new List<DebugOptionUI>();
		readonly List<DebugOptionUI> m_recipeOptions = new List<DebugOptionUI>();
		List<DebugOptionUI> l_sortedOptions = new List<DebugOptionUI>();

		private enum DebugTabs
		{
			CARD = 0,
			ROUTE = 1,
			RECIPE = 2,
		}

		void Start()
		{
			// With debug off, nothing is wired, built or polled, and the key handlers return early
			// as well.
			if (!m_activeDebug)
				return;

			m_cardTab.onClick.AddListener(() =>
			{
				ChangeTab(DebugTabs.CARD);
			});

			m_routeTab.onClick.AddListener(() =>
			{
				ChangeTab(DebugTabs.ROUTE);
			});

			m_recipeTab.onClick.AddListener(() =>
			{
				ChangeTab(DebugTabs.RECIPE);
			});
			
			// The three fixed spawn buttons get card configs directly and stay outside the pooled
			// tab lists.
			SetConfig(m_spawnMoney, m_moneyCardData);
			SetConfig(m_spawnCoupon, m_couponCardData);
			SetConfig(m_spawnEssence, m_essenceCardData);

			for (int i = 0; i < m_allCards.cardsData.Length; i++)
			{
				m_cardOptions.Add(CreateOption(m_allCards.cardsData[i]));
			}
			
			// Null mission catalogues, null mission arrays and null missions are skipped; the
			// card, route and recipe catalogues are read without such checks.
			if (m_missionsCatalogue?.missionCatalogues != null)
			{
				for (int i = 0; i < m_missionsCatalogue.missionCatalogues.Count; i++)
				{
					if (m_missionsCatalogue.missionCatalogues[i]?.missionsData == null)
						continue;
					
					for (int j = 0; j < m_missionsCatalogue.missionCatalogues[i].missionsData.Length; j++)
					{
						if(m_missionsCatalogue.missionCatalogues[i].missionsData[j] == null)
							continue;
						
						m_cardOptions.Add(CreateOption(m_missionsCatalogue.missionCatalogues[i].missionsData[j]));
					}
				}
			}

			for (int i = 0; i < m_allRoutes.routesData.Count; i++)
			{
				m_routeOptions.Add(CreateOption(m_allRoutes.routesData[i]));
			}

			for (int i = 0; i < m_consumablesRecipesCatalogue.recipes.Length; i++)
			{
				m_recipeOptions.Add(CreateOption(m_consumablesRecipesCatalogue.recipes[i]));
			}

			for (int i = 0; i < m_plantingRecipesCatalogue.recipes.Length; i++)
			{
				m_recipeOptions.Add(CreateOption(m_plantingRecipesCatalogue.recipes[i]));
			}

			for (int i = 0; i < m_resourcesRecipesCatalogue.recipes.Length; i++)
			{
				m_recipeOptions.Add(CreateOption(m_resourcesRecipesCatalogue.recipes[i]));
			}

			for (int i = 0; i < m_toolsRecipesCatalogue.recipes.Length; i++)
			{
				m_recipeOptions.Add(CreateOption(m_toolsRecipesCatalogue.recipes[i]));
			}

			// The card tab starts visible, with its button disabled so that the active tab can't
			// be selected again.
			ChangeTab(DebugTabs.CARD);

			SetCataloguesAlphabetically();

			StartCoroutine(VerifyKey());
			m_achievementsText.text = string.Empty;
			// From here on, each achievement log line is appended to the achievements text.
			Singleton<AchievementsManager>.Instance.OnAddLog += AddAchievementLog;
		}

		/// <summary>
		/// Shows the chosen tab's entries, hides the other two lists, and leaves only the other two
		/// tab buttons clickable.
		/// </summary>
		void ChangeTab(DebugTabs p_tab)
		{
			switch (p_tab)
			{
				case DebugTabs.CARD:
					for (int i = 0; i < m_cardOptions.Count; i++)
					{
						m_cardOptions[i].gameObject.SetActive(true);
					}

					for (int i = 0; i < m_routeOptions.Count; i++)
					{
						m_routeOptions[i].gameObject.SetActive(false);
					}

					for (int i = 0; i < m_recipeOptions.Count; i++)
					{
						m_recipeOptions[i].gameObject.SetActive(false);
					}

					m_cardTab.interactable = false;
					m_routeTab.interactable = true;
					m_recipeTab.interactable = true;
					break;
				case DebugTabs.ROUTE:
					for (int i = 0; i < m_cardOptions.Count; i++)
					{
						m_cardOptions[i].gameObject.SetActive(false);
					}

					for (int i = 0; i < m_routeOptions.Count; i++)
					{
						m_routeOptions[i].gameObject.SetActive(true);
					}

					for (int i = 0; i < m_recipeOptions.Count; i++)
					{
						m_recipeOptions[i].gameObject.SetActive(false);
					}

					m_cardTab.interactable = true;
					m_routeTab.interactable = false;
					m_recipeTab.interactable = true;
					break;
				case DebugTabs.RECIPE:
					for (int i = 0; i < m_cardOptions.Count; i++)
					{
						m_cardOptions[i].gameObject.SetActive(false);
					}

					for (int i = 0; i < m_routeOptions.Count; i++)
					{
						m_routeOptions[i].gameObject.SetActive(false);
					}

					for (int i = 0; i < m_recipeOptions.Count; i++)
					{
						m_recipeOptions[i].gameObject.SetActive(true);
					}

					m_cardTab.interactable = true;
					m_routeTab.interactable = true;
					m_recipeTab.interactable = false;
					break;
				default:
					break;
			}
		}

		DebugOptionUI CreateOption(CardDataConfig p_config)
		{
			l_option = ReturnOptionUI();
			SetConfig(l_option, p_config);
			return l_option;
		}

		DebugOptionUI CreateOption(RouteDataConfig p_config)
		{
			l_option = ReturnOptionUI();
			SetConfig(l_option, p_config);
			return l_option;
		}

		DebugOptionUI CreateOption(RecipeConfig p_config)
		{
			l_option = ReturnOptionUI();
			SetConfig(l_option, p_config);
			return l_option;
		}

		DebugOptionUI CreateOption(MissionDataConfig p_config)
		{
			l_option = ReturnOptionUI();
			SetConfig(l_option, p_config);
			return l_option;
		}

		/// <summary>
		/// Returns the first pooled entry without a config; the caller's SetConfig then marks it as
		/// used, so each call yields a different entry. When all entries are used, it clones the
		/// first entry under the same parent, hooks the clone's hover to SetTooltip, and adds it to
		/// the pool.
		/// </summary>
		DebugOptionUI ReturnOptionUI()
		{
			for (int i = 0; i < m_optionsPool.Count; i++)
			{
				if (!m_optionsPool[i].HasConfig)
				{
					return m_optionsPool[i];
				}
			}

			m_optionsPool.Add(Instantiate(m_optionsPool[0].gameObject, m_optionsPool[0].transform.parent).GetComponent<DebugOptionUI>());
			m_optionsPool[^1].OnHover += SetTooltip;
			return m_optionsPool[^1];
		}

		/// <summary>
		/// Polls input once per frame. While the tooltip is shown, it follows the mouse plus the
		/// offset; for example, a mouse at (800, 400) puts the tooltip at (500, 350).
		/// </summary>
		IEnumerator VerifyKey()
		{
			while (true)
			{
				if (Input.GetKeyDown(KeyCode.F1))
					OnF1Clicked();
				if (Input.GetKeyDown(KeyCode.F2))
					OnF2Clicked();

				if(m_tootltip.gameObject.activeInHierarchy)
					m_tootltip.transform.position = Input.mousePosition + m_tooltipPosition;

				yield return null;
			}
		}

		/// <summary>
		/// F1 cycles the states: when the panel is closed, it opens on options; when it is open on
		/// achievements, it switches to options; when it is open on options, it closes. The tooltip
		/// is hidden in both of the open cases.
		/// </summary>
		private void OnF1Clicked()
		{
			if (!m_activeDebug)
				return;

			if (!m_debugPanel.activeInHierarchy)
			{
				m_debugPanel.SetActive(true);
				m_panelF1.SetActive(true);
				m_panelAchievements.SetActive(false);
			}
			else
			{
				if(m_panelAchievements.activeInHierarchy)
				{
					m_tootltip.gameObject.SetActive(false);
					m_panelF1.SetActive(true);
					m_panelAchievements.SetActive(false);
				}
				else
				{
					m_tootltip.gameObject.SetActive(false);
					m_debugPanel.SetActive(false);
				}
			}
		}

		/// <summary>
		/// F2 mirrors F1 for the achievements log: when closed, the panel opens on it; when open on
		/// options, it switches to it; otherwise the panel closes.
		/// </summary>
		private void OnF2Clicked()
		{
			if (!m_activeDebug)
				return;

			if(!m_debugPanel.activeInHierarchy)
			{
				m_debugPanel.SetActive(true);
				m_panelAchievements.SetActive(true);
				m_panelF1.SetActive(false);
			}
			else
			{
				if(m_panelF1.activeInHierarchy)
				{
					m_panelAchievements.SetActive(true);
					m_panelF1.SetActive(false);
				}
				else
				{
					m_debugPanel.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Reads the five toggles at click time, so each batch uses the current modifier choices,
		/// then creates p_quantity copies at the current board's position; a count of zero or less
		/// creates none.
		/// </summary>
		void SpawnCard(CardDataConfig p_cardConfig, int p_quantity)
		{
			l_foil = m_foilToggle.isOn;
			l_shiny = m_shinyToggle.isOn;
			l_friendly = m_friendlyToggle.isOn;
			l_soot = m_sootToggle.isOn;
			l_golden = m_goldenToggle.isOn;

			for (int i = 0; i < p_quantity; i++)
			{
				Singleton<CardCreator>.Instance.Create(p_cardConfig, Board.Current.transform.position, 0, 0, p_forceSoot: l_soot, p_forceFoil: l_foil, p_pacified: l_friendly, p_forceShiny: l_shiny, p_forceGolden: l_golden);
			}
		}

		/// <summary>
		/// Enables every map point whose route data is this config; if several points match, all
		/// are enabled, and if none match, nothing happens.
		/// </summary>
		void UnlockRoute(RouteDataConfig p_routeConfig)
		{
			for (int i = 0; i < Singleton<ExplorationMapManager>.Instance.Points.Count; i++)
			{
				if (Singleton<ExplorationMapManager>.Instance.Points[i].RouteData == p_routeConfig)
				{
					Singleton<ExplorationMapManager>.Instance.Points[i].DebugEnablePoint();
				}
			}
		}

		void UnlockRecipe(RecipeConfig p_recipeConfig)
		{
			Singleton<GameDataManager>.Instance.AddNewRecipe(p_recipeConfig);
		}

		/// <summary>
		/// Adds the same mission p_quantity times.
		/// </summary>
		void SpawnMission(MissionDataConfig p_missionConfig, int p_quantity = 1)
		{
			for (int i = 0; i < p_quantity; i++)
			{
				Singleton<MissionManager>.Instance.DebugAddMission(p_missionConfig);
			}
		}

		/// <summary>
		/// Fills the entry first, then subscribes the matching action to its click event.
		/// </summary>
		void SetConfig(DebugOptionUI p_debugOptionUI, CardDataConfig p_config)
		{
			p_debugOptionUI.SetConfig(p_config);
			if (p_debugOptionUI != null)
				p_debugOptionUI.OnClickCard += SpawnCard;
		}

		void SetConfig(DebugOptionUI p_debugOptionUI, RouteDataConfig p_config)
		{
			p_debugOptionUI.SetConfig(p_config);
			if (p_debugOptionUI != null)
				p_debugOptionUI.OnClickRoute += UnlockRoute;
		}

		void SetConfig(DebugOptionUI p_debugOptionUI, RecipeConfig p_config)
		{
			p_debugOptionUI.SetConfig(p_config);
			if (p_debugOptionUI != null)
				p_debugOptionUI.OnClickRecipe += UnlockRecipe;
		}

		void SetConfig(DebugOptionUI p_debugOptionUI, MissionDataConfig p_config)
		{
			p_debugOptionUI.SetConfig(p_config);
			if (p_debugOptionUI != null)
				p_debugOptionUI.OnClickMission += SpawnMission;
		}

		/// <summary>
		/// Orders each tab list with titled entries first and blank or whitespace titles last, then
		/// alphabetically ignoring case, and applies that order as sibling indices. For example,
		/// "b", "" and "Apple" become "Apple", "b", "".
		/// </summary>
		private void SetCataloguesAlphabetically()
		{
			l_sortedOptions = m_cardOptions
				.OrderBy(p_option => string.IsNullOrWhiteSpace(p_option.GetTitle))
				.ThenBy(p_option => p_option.GetTitle, System.StringComparer.CurrentCultureIgnoreCase)
				.ToList();

			for (int i = 0; i < l_sortedOptions.Count; i++)
			{
				l_sortedOptions[i].transform.SetSiblingIndex(i);
			}

			l_sortedOptions = m_routeOptions
				.OrderBy(p_option => string.IsNullOrWhiteSpace(p_option.GetTitle))
				.ThenBy(p_option => p_option.GetTitle, System.StringComparer.CurrentCultureIgnoreCase)
				.ToList();

			for (int i = 0; i < l_sortedOptions.Count; i++)
			{
				l_sortedOptions[i].transform.SetSiblingIndex(i);
			}

			l_sortedOptions = m_recipeOptions
				.OrderBy(p_option => string.IsNullOrWhiteSpace(p_option.GetTitle))
				.ThenBy(p_option => p_option.GetTitle, System.StringComparer.CurrentCultureIgnoreCase)
				.ToList();

			for (int i = 0; i < l_sortedOptions.Count; i++)
			{
				l_sortedOptions[i].transform.SetSiblingIndex(i);
			}
		}

		/// <summary>
		/// Appends with no separator, so any line breaks must come with the text.
		/// </summary>
		private void AddAchievementLog(string p_text)
		{
			m_achievementsText.text += p_text;
		}

		/// <summary>
		/// Null or empty text hides the tooltip; any other text replaces its contents and shows it.
		/// </summary>
		private void SetTooltip(string p_text)
		{
			if (string.IsNullOrEmpty(p_text))
			{
				m_tootltip.gameObject.SetActive(false);
			}
			else
			{
				m_tootltip.text = p_text;
				m_tootltip.gameObject.SetActive(true);
			}
		}
	} 
}
