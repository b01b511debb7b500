/*
 * Shows the trainer-battle intro window with player and rival card art, tinted and given effects
 * by the rival card's element. Show stores the rival config, applies the matching ElementEffect,
 * sets the sprites and opens the window. PlayElementVFX reuses that stored config later, so it
 * must follow a Show call.
 */
using NaughtyAttributes;
using Solbevio.SO;
using System;
using Solbevio.Cards;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class TrainerBattleUI : UIWindow
    {
        [SerializeField] private Image m_playerImage;
        [SerializeField] private Image m_playerBGImage;
        [SerializeField] private Image m_rivalImage;
        [SerializeField] private Image m_rivalBGImage;
        [SerializeField] private Image m_rivalCardBGImage;
        [SerializeField] private TextMeshProUGUI m_rivalNameTXT;
        [SerializeField] private Image m_BGImage;

        [Header("Effects config")]
        [SerializeField] private ElementEffect[] m_effectList;
        
        private CardDataConfig m_rivalBGConfig;

        #region UIWINDOW

        [Header("Debug")]
        [SerializeField] private CardDataConfig m_debugPlayerCard;
        [SerializeField] private CardDataConfig m_debugRivalCard;
        
        public void Show(CardDataConfig p_playerSprite, CardDataConfig p_rivalSprite, Action p_afterAction = null)
        {
            m_rivalBGConfig = p_rivalSprite;
            m_rivalNameTXT.text = p_rivalSprite.NewCardName;

            // Only the first matching entry is applied. With no match, the background colors keep
            // their previous values and no event fires.
            for (int i = 0; i < m_effectList.Length; i++)
            {
                if (m_effectList[i].element == m_rivalBGConfig.Element)
                {
                    m_rivalCardBGImage.color = m_effectList[i].color;
                    m_BGImage.color = m_effectList[i].color;
                    m_effectList[i].onShowUI?.Invoke();
                    break;
                }
            }

            // Both sides use the NORMAL rarity art.
            SetSprite(p_playerSprite.MainArt(CardRarity.NORMAL), p_rivalSprite.MainArt(CardRarity.NORMAL));
            
            base.Show(true, p_afterAction);
        }

        public void PlayElementVFX()
        {
            for (int i = 0; i < m_effectList.Length; i++)
            {
                if (m_effectList[i].element == m_rivalBGConfig.Element)
                {
                    // The effect's parent object is activated before its event fires, so the event
                    // runs with that object already active.
                    m_effectList[i].parent.SetActive(true);
                    m_effectList[i].onPlayEffect?.Invoke();
                    return;
                }
            }
        }

        private void SetSprite(Sprite p_playerSprite, Sprite p_rivalSprite)
        {
            m_playerImage.sprite = p_playerSprite;
            // Each side's background image shows the same sprite as its foreground image.
            m_playerBGImage.sprite = p_playerSprite;
            m_rivalImage.sprite = p_rivalSprite;
            m_rivalBGImage.sprite = p_rivalSprite;
        }

        /// <summary>
        /// NaughtyAttributes shows these debug methods as Inspector buttons. DebugShow opens the
        /// window with the debug cards and passes Hide as its after-action.
        /// </summary>
        [Button]
        private void DebugShow()
        {
            Show(m_debugPlayerCard, m_debugRivalCard, () => Hide());
        }

        [Button]
        private void DebugSetCharacters()
        {
            SetSprite(m_debugPlayerCard.MainArt(), m_debugRivalCard.MainArt());
        }

        #endregion UIWINDOW
        #region STRUCT

        [Serializable]
        struct ElementEffect
        {
            public Element element;
            public GameObject parent;
            public UnityEvent onShowUI;
            public UnityEvent onPlayEffect;
            public Color color;
        }

        #endregion STRUCT
    }
}
