/*
 * A hover hint for a house card. Show writes the house name and description and, when an owner
 * config is passed, the owner's name, then sets the canvas group alpha to 1. That visible alpha is
 * what lets the base class's update coroutine start checking content size and scrolling.
 */
using Solbevio.SO;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace Solbevio.UI
{
    public class HoverHintHouse : HoverHint
    {
        [Header("References")]
        [FormerlySerializedAs("_cardTitleTMP")]
        [SerializeField]
        private TextMeshProUGUI m_cardTitleTMP;
        [FormerlySerializedAs("_cardDescriptionTMP")]
        [SerializeField]
        private TextMeshProUGUI m_cardDescriptionTMP;

        [FormerlySerializedAs("_houseOwnerTMP")]
        [SerializeField]
        private TextMeshProUGUI m_houseOwnerTMP;

        public void Show(CardDataConfig p_houseDataConfig, CardDataConfig p_ownerDataConfig = null)
        {
            m_cardTitleTMP.text = p_houseDataConfig.NewCardName;
            m_cardDescriptionTMP.text = (string)p_houseDataConfig.NewDescription != "" ? (string)p_houseDataConfig.NewDescription : "";

            if (p_ownerDataConfig != null) { m_houseOwnerTMP.text = p_ownerDataConfig.NewCardName; }

            m_canvasGroup.alpha = 1;
        }
    }
}
