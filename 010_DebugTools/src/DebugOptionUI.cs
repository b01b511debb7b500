/*
 * Builds one entry of the debug list: it holds a card, route, recipe or mission config, shows its
 * name, and on click raises the matching event so a listener can act on that config. Each
 * SetConfig overload fills the entry and turns on the quantity field only for cards and missions,
 * because only their click events pass that field's text parsed as an integer. Hovering sends the
 * stored description through OnHover, and unhovering later sends an empty string through it.
 */
using Solbevio.Cards;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugOptionUI : MonoBehaviour
{
	[SerializeField] TextMeshProUGUI m_text;
	[SerializeField] Button m_button;
	[SerializeField] TMP_InputField m_inputField;

	/// <summary>
	/// True once any of the four configs has been assigned; the panel's pool hands out only entries
	/// for which this is still false.
	/// </summary>
	public bool HasConfig => m_cardDataConfig || m_routeDataConfig || m_recipeConfig || m_missionDataConfig;

	public string GetTitle => m_text.text;
	public string GetDescription => m_description;

	CardDataConfig m_cardDataConfig = null;
	RouteDataConfig m_routeDataConfig = null;
	RecipeConfig m_recipeConfig = null;
	MissionDataConfig m_missionDataConfig = null;

	string m_description;

	public System.Action<CardDataConfig, int> OnClickCard;
	public System.Action<RouteDataConfig> OnClickRoute;
	public System.Action<RecipeConfig> OnClickRecipe;
	public System.Action<MissionDataConfig, int> OnClickMission;

	public System.Action<string> OnHover;
	/// <summary>
	/// Set by a hover so that an unhover clears the tooltip only if this entry was the one that
	/// filled it.
	/// </summary>
	bool l_isHovered = false;

	private void Start()
	{
		m_button.onClick.AddListener(OnClickAction);
	}

	public void SetConfig(CardDataConfig p_cardDataConfig)
	{
		m_cardDataConfig = p_cardDataConfig;

		SetCardName(p_cardDataConfig);

		m_description = p_cardDataConfig.NewDescription;
		m_inputField.gameObject.SetActive(true);
	}

	private void SetCardName(CardDataConfig p_cardDataConfig)
	{
		if(p_cardDataConfig != null)
		{
			// An empty name leaves the label unchanged. Blueprint cards get a "BP: " prefix, and
			// route cards take the formatted name of the route found for the card; if no route is
			// found, the label also stays as it was.
			if(p_cardDataConfig.NewCardName != "")
			{
				if (m_cardDataConfig.Tag.HasFlag(CardTag.Blueprint))
				{
					m_text.text = string.Format("BP: {0}", p_cardDataConfig.NewCardName);
				}
				else if (m_cardDataConfig.Tag.HasFlag(CardTag.Route))
				{
					RouteDataConfig l_route = Singleton<CardCreator>.Instance.RouteCatalogue.GetRouteByCard(m_cardDataConfig);

					if(l_route != null)
					{
						m_text.text = l_route.FormatedRouteName;
						return;
					}
				}
				else
				{
					m_text.text = p_cardDataConfig.NewCardName;
				}
			}
		}
	}

	public void SetConfig(RouteDataConfig p_routeDataConfig)
	{
		m_routeDataConfig = p_routeDataConfig;
		m_text.SetText(p_routeDataConfig.FormatedRouteName);
		m_description = p_routeDataConfig.routeDescription;
		m_inputField.gameObject.SetActive(false);
	}
	
	public void SetConfig(RecipeConfig p_recipeConfig)
	{
		m_recipeConfig = p_recipeConfig;
		// A recipe with no results keeps the previous label but still stores its description.
		if (p_recipeConfig.Results.Length > 0)
		{
			m_text.SetText(p_recipeConfig.ListedName);
		}
		m_description = p_recipeConfig.NewDescription;
		m_inputField.gameObject.SetActive(false);
	}

	public void SetConfig(MissionDataConfig p_missionDataConfig)
	{
		m_missionDataConfig = p_missionDataConfig;
		m_text.text = p_missionDataConfig.newMissionName;
		m_description = p_missionDataConfig.GetMissionDescription();
		m_inputField.gameObject.SetActive(true);
	}

	/// <summary>
	/// Every assigned config raises its own event, in card, route, recipe, mission order. For cards
	/// and missions the quantity is the field's text, so "3" passes 3.
	/// </summary>
	private void OnClickAction()
	{
		if (m_cardDataConfig != null)
		{
			OnClickCard?.Invoke(m_cardDataConfig, int.Parse(m_inputField.text));
		}

		if (m_routeDataConfig != null)
		{
			OnClickRoute?.Invoke(m_routeDataConfig);
		}

		if (m_recipeConfig != null)
		{
			OnClickRecipe?.Invoke(m_recipeConfig);
		}

		if (m_missionDataConfig != null)
		{
			OnClickMission?.Invoke(m_missionDataConfig, int.Parse(m_inputField.text));
		}
	}

	public void OnHoverAction()
	{
		l_isHovered = true;
		OnHover?.Invoke(m_description);
	}

	public void OnUnhoverAction()
	{
		if(l_isHovered)
		{
			l_isHovered = false;
			OnHover?.Invoke(string.Empty);
		}
	}
}
