/*
 * Shows the abilities in cooldown on the fighter hint. Every ability row is hidden first, then
 * entry i of the given list fills row i with its icon, name and remaining time. A null list leaves
 * all rows hidden, and the row list needs at least as many rows as there are entries.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Solbevio.UI
{
	public partial class HoverHintSolbevio : HoverHint
    {
        #region Local Variables

        private List<Solbevio.SO.AbilityInCooldownInfo> l_tempAbilityInfo = new();
        #endregion

        [SerializeField] private List<HoverHintSolbevioAbility> m_abilitiesInfo = new();

        public void ShowAbilitiesCooldown(List<Solbevio.SO.AbilityInCooldownInfo> p_abilityInfo)
        {
            l_tempAbilityInfo = p_abilityInfo;
            for (int i = 0; i < m_abilitiesInfo.Count; i++)
            {
                m_abilitiesInfo[i].gameObject.SetActive(false);
            }
            if (l_tempAbilityInfo == null)
            {
                return;
            }
            for (int i = 0; i < l_tempAbilityInfo.Count; i++)
            {
                m_abilitiesInfo[i].gameObject.SetActive(true);
                m_abilitiesInfo[i].Setup(l_tempAbilityInfo[i].icon, l_tempAbilityInfo[i].abilityName, l_tempAbilityInfo[i].remainingTime);
            }
        }
    }
}
