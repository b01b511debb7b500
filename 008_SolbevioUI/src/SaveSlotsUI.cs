/*
 * Shows three save slots, indices 0 to 2, for either starting a new game or loading one, and
 * reports the chosen slot through the callback passed to Show. Show records the mode and callback,
 * sets the title, and asks SaveHandlerManager about each slot before showing the window. Clicks
 * come back through OnSlotClicked, which may go through an overwrite prompt before
 * ConfirmSelection sets the active index and, if asked, deletes the old save.
 */
using System;
using Solbevio.Save;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{

    public class SaveSlotsUI : UIWindow
    {
        public Action onReturnToMenu;
        
        [Header("Components")]
        [SerializeField]
        private Button m_backToMenuButton;
        [SerializeField]
        private HoldInputFill m_backBTNHoldInputFill;
        [SerializeField]
        private UISaveSlot m_saveSlot1Button;
        [SerializeField]
        private UISaveSlot m_saveSlot2Button;
        [SerializeField]
        private UISaveSlot m_saveSlot3Button;
        
        [Header("Text & Localization")]
        [SerializeField]
        private TextMeshProUGUI m_titleText;
        [SerializeField]
        private I2.Loc.LocalizedString m_newGameTitleLocalized; 
        [SerializeField]
        private I2.Loc.LocalizedString m_loadGameTitleLocalized;     
        [SerializeField]
        private I2.Loc.LocalizedString m_overrideSaveLocalizedText;
      
        private Action m_onConfirmSlotSelection;

        private bool m_isNewGameMode;


        private void Awake()
        {
            m_backToMenuButton.onClick.AddListener(BackBTN);
        }
        
        /// <summary>
        /// Call this rather than the base Show, so the mode and callback are in place before any
        /// slot can be clicked.
        /// </summary>
        public void Show(bool p_isNewGame, Action p_onConfirmSelection)
        {
            m_isNewGameMode = p_isNewGame;
            m_onConfirmSlotSelection = p_onConfirmSelection;

            if (m_titleText != null)
            {
                // The chosen localized string becomes the title text.
                m_titleText.text = m_isNewGameMode ? m_newGameTitleLocalized : m_loadGameTitleLocalized;
            }

            RefreshSlots();
            base.Show(true);
        }

        /// <summary>
        /// Hides the window first, then notifies listeners of onReturnToMenu.
        /// </summary>
        public void BackBTN()
        {
            Hide();
            onReturnToMenu?.Invoke();
        }

        private void RefreshSlots()
        {
            SetupSlot(m_saveSlot1Button, 0);
            SetupSlot(m_saveSlot2Button, 1);
            SetupSlot(m_saveSlot3Button, 2);
        }

        private void SetupSlot(UISaveSlot p_uiSlot, int p_index)
        {
            bool hasSave = SaveHandlerManager.Instance.HasSave(p_index);
            p_uiSlot.Setup(p_index, hasSave, m_isNewGameMode, OnSlotClicked);
        }

        /// <summary>
        /// Whether a save exists is checked again here rather than reused from setup. A new game on
        /// an occupied slot asks before overwriting, a new game on an empty slot confirms directly,
        /// and loading confirms only occupied slots, so clicking an empty slot in load mode does
        /// nothing.
        /// </summary>
        private void OnSlotClicked(int p_index)
        {
            bool hasSave = SaveHandlerManager.Instance.HasSave(p_index);

            if (m_isNewGameMode)
            {
                // CASO: NUOVA PARTITA
                if (hasSave)
                {
                    //Disable skip
                    m_backBTNHoldInputFill.enabled = false;
                    
                    // Hold-to-go-back is disabled while the prompt is up; only the No answer turns
                    // it back on.
                    Prompt.Instance.SetText(m_overrideSaveLocalizedText);
                    Prompt.Instance.SetAnswerTextsToYesNo();
                    Prompt.Instance.SetCallbacks(() => { Prompt.Instance.Hide(false); ConfirmSelection(p_index, true); },
                        () => {
                            //Enable skip
                            m_backBTNHoldInputFill.enabled = true;
                            
                            Prompt.Instance.Hide(false);
                        });
                    Prompt.Instance.Show();
                }
                else
                {
                    ConfirmSelection(p_index, false);
                }
            }
            else
            {
                // CASO: CARICA PARTITA
                if (hasSave)
                {
                    ConfirmSelection(p_index, false);
                }
            }
        }

        private void ConfirmSelection(int p_index, bool p_shouldReset)
        {
            // The callback runs last, after the index is set and any old save is deleted.
            SaveHandlerManager.Instance.SetSaveIndex(p_index);
            
            if (p_shouldReset)
            {
                SaveHandlerManager.Instance.DeleteSave(p_index);
            }

            m_onConfirmSlotSelection?.Invoke();
        }
    }
}
