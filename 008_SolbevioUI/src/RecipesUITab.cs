/*
 * A recipe-list tab that links its catalogue and title term. It keeps the list's scroll position
 * (rectPos, 1 meaning top) while another tab is shown. It also toggles the new-recipe badge that
 * RecipesUI drives.
 */
using I2.Loc;
using NaughtyAttributes;
using Solbevio.SO;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class RecipesUITab : UITab
    {
		[Header("Design")]
		[SerializeField] RecipesCatalogueConfig m_recipesCatalogueConfig;

		public RecipesCatalogueConfig RecipesCatalogueConfig => m_recipesCatalogueConfig;

		public float rectPos = 1;

		[Header("References")]
		[SerializeField] LocalizedString m_newTabTitle;
		public LocalizedString NewTabTitle => m_newTabTitle;

		[SerializeField] GameObject m_newRecipeGO;

		public void SetNewRecipeNotificationState(bool p_state)
		{
			m_newRecipeGO.SetActive(p_state);
		}

		public bool IsNewRecipeNotificationEnabled()
		{
			return m_newRecipeGO.activeSelf;
		}
	}
}
