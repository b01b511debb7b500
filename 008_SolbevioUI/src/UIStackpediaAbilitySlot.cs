/*
 * One ability slot, shown either as known (icon and name from an AbilityInStackpedia) or as
 * unknown ("???" with the stored config cleared). The hover handlers forward the stored ability
 * through OnHoverAbility, or null for an unknown slot, so listeners must handle null.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using Solbevio.SO;

namespace Solbevio.UI
{
    public class UIStackpediaAbilitySlot : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_knowAbilityPRT;
        [SerializeField]
        private GameObject m_unknowAbilityPRT;
        [SerializeField]
        private Image m_iconIMG;
        [SerializeField]
        private TextMeshProUGUI m_nameTXT;

        [SerializeField]
        private AbilityInStackpedia m_abilityConfig;
        public System.Action<AbilityConfig> OnHoverAbility;
        public System.Action OnHoverExit;

        /// <summary>
        /// p_ability and its ability must be non-null, since both the icon and the name are read
        /// from it.
        /// </summary>
        public void SetKnowAbility(AbilityInStackpedia p_ability)
        {
            m_abilityConfig = p_ability;
            m_knowAbilityPRT.SetActive(true);
            m_unknowAbilityPRT.SetActive(false);
            m_iconIMG.sprite = p_ability.ability.icon;
            m_nameTXT.text = p_ability.ability.AbilityName;
        }

        public void SetUnknowAbility()
        {
            // Clearing the config makes a later ShowHint send null. The icon sprite is left as it
            // was; only the visible part and the name change.
            m_abilityConfig = null;
            m_knowAbilityPRT.SetActive(false);
            m_unknowAbilityPRT.SetActive(true);
            m_nameTXT.text = "???";
        }

        public void ShowHint()
        {
            OnHoverAbility?.Invoke(m_abilityConfig == null ? null : m_abilityConfig.ability);
        }

        public void HideHint()
        {
            OnHoverExit?.Invoke();
        }
    }
}
