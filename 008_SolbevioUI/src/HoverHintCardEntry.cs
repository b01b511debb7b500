/*
 * A row in a hover hint's card list: Setup writes 'Nx name' and the card's normal-rarity main art,
 * and GetPrefab returns this object itself.
 */
using Solbevio.Adaptors;
using Solbevio.SO;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class HoverHintCardEntry : MonoBehaviour, IInstance
    {
        [Header("References")]
        [FormerlySerializedAs("_cardIcon")]
        [SerializeField]
        private Image m_cardIcon;
        [FormerlySerializedAs("_nameTMP")]
        [SerializeField]
        private TextMeshProUGUI m_nameTMP;

        /// <summary>
        /// HoverHint.ListCardsWithIcons calls this for each distinct card with its count.
        /// </summary>
        public void Setup(CardDataConfig p_cardDataConfig, int p_quantity)
        {
            m_nameTMP.text = $"{p_quantity}x {p_cardDataConfig.NewCardName}";
            m_cardIcon.sprite = p_cardDataConfig.MainArt(Cards.CardRarity.NORMAL);
        }

        public void ResetInstance()
        {
            
        }

        public GameObject GetPrefab()
        {
            return gameObject;
        }
    }
}
