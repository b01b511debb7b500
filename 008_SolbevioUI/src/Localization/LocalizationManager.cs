using System;
using System.Collections.Generic;
using Solbevio.Adaptors;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;

namespace Solbevio.Localization
{
    /// <summary>
    /// The game's side of localization: picks the language through I2 and tells the game when it
    /// changes, and gives the texts of card tags, elements and the unknown ability.
    /// </summary>
    public class LocalizationManager : Singleton<LocalizationManager>
    {
        [Serializable]
        public struct CardTagReference
        {
            public CardTag tag;
            public LocalizedString localizedString;
        }

        [SerializeField] private List<CardTagReference> m_cardTagReferences = new List<CardTagReference>();
        [SerializeField] private List<SolbevioElementReference> m_solbevioElementReferences = new List<SolbevioElementReference>();
        [SerializeField] private LocalizedString m_abilityUnknownTitle;
        [SerializeField] private LocalizedString m_abilityUnknownDesc;

        /// <summary>
        /// Raised after the language changed and I2 has relocalized its texts.
        /// </summary>
        public event Action OnLanguageChanged;

        public string GetAbilityUnknownTitle => m_abilityUnknownTitle;
        public string GetAbilityUnknownDesc => m_abilityUnknownDesc;

        protected override void OnAwake()
        {
            base.OnAwake();
            I2.Loc.LocalizationManager.OnLocalizeEvent += HandleLocalize;
        }

        protected override void OnDestroy()
        {
            I2.Loc.LocalizationManager.OnLocalizeEvent -= HandleLocalize;
            base.OnDestroy();
        }

        public List<string> GetLanguages()
        {
            return I2.Loc.LocalizationManager.GetAllLanguages();
        }

        public string GetCurrentLanguage()
        {
            return I2.Loc.LocalizationManager.CurrentLanguage;
        }

        /// <summary>
        /// I2 relocalizes on a real change, which raises <see cref="OnLanguageChanged"/>.
        /// </summary>
        public void SetCurrentLanguage(string p_language)
        {
            I2.Loc.LocalizationManager.CurrentLanguage = p_language;
        }

        /// <summary>
        /// Text of a single tag; a tag with no reference gives its name.
        /// </summary>
        public string GetCardTag(CardTag p_tag)
        {
            for (int i = 0; i < m_cardTagReferences.Count; i++)
            {
                if (m_cardTagReferences[i].tag == p_tag)
                {
                    return m_cardTagReferences[i].localizedString;
                }
            }

            return p_tag.ToString();
        }

        public string GetSolbevioElement(Element p_element)
        {
            for (int i = 0; i < m_solbevioElementReferences.Count; i++)
            {
                if (m_solbevioElementReferences[i].element.HasFlag(p_element))
                {
                    return m_solbevioElementReferences[i].localizedString;
                }
            }

            return null;
        }

        private void HandleLocalize()
        {
            OnLanguageChanged?.Invoke();
        }
    }
}
