/*
 * Fills a storage card's hover hint with its title, its description with the maximum storage
 * amount inserted and input sprites set in, and a listing of the stored cards, then makes the hint
 * visible through its canvas group alpha.
 */
using System.Collections.Generic;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;

namespace Solbevio.UI {
    public class HoverHintStorage : HoverHint {
        [SerializeField] private TextMeshProUGUI m_titleTMP;
        [SerializeField] private TextMeshProUGUI m_descriptionTMP;
        [SerializeField] private TextMeshProUGUI m_stackCardListTMP;
        
        private string l_tempDesc;
        
        public void Show(CardDataConfig p_storageData, List<CardDataConfig> p_storedCards){
            // Without storage data the method returns before any text or alpha changes, so the
            // hint keeps its previous state.
            if (p_storageData == null || p_storageData.StorageConfig == null) {
                return;
            }
            m_titleTMP.text = p_storageData.NewCardName;
            // The maximum amount fills the description's format placeholder, for example "{0}"
            // with 5 gives "5".
            l_tempDesc = string.Format(p_storageData.NewDescription, p_storageData.StorageConfig.MaxStorageAmount);
            // The description goes in by ref, so the matcher can rewrite it before it is assigned.
            Singleton<InputSpriteMatcher>.Instance.GetInputSpriteMatcherConfig.CheckAndSetupTextWithInputs(p_storageData.GetHasSpecificButtonOnDescription, ref l_tempDesc);
            m_descriptionTMP.text = l_tempDesc;
            
            // p_storedCards must not be null, since ToArray is called on it.
            m_stackCardListTMP.text = ListedCards(p_storedCards.ToArray(), null);

            m_canvasGroup.alpha = 1f;
        }
    }
}
