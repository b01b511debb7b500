/*
 * Shows one save slot in the save menu. Setup stores the slot index and click callback, picks the
 * filled or free layout, fills the statistics texts when a save exists, and wires the buttons for
 * new-game or load mode. In new-game mode the slot button itself forwards clicks. In load mode,
 * keyboard and mouse use the slot button, and a gamepad uses a separate load button shown only for
 * a filled slot. OnChangeInput stays subscribed for the component's lifetime and rewires the
 * buttons on a control-scheme change, using the flags saved by SetupButtonsInteraction.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Solbevio.Audio;
using Solbevio.Data;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class UISaveSlot : MonoBehaviour
    {
        [Header("Components")]
        [SerializeField] private Button                 m_slotButton;
        [SerializeField] private Button                 m_loadSaveButton;
        [SerializeField] private UIAudioPlayer          m_uiAudioPlayer;
        [SerializeField] private GameObject             m_filledLayout;
        [SerializeField] private GameObject             m_freeLayout;
        [SerializeField] private TextMeshProUGUI        m_slotIndexText;
        
        [Header("Texts")] 
        [SerializeField] private TextMeshProUGUI        m_seenSolbeviosTMP;
        [SerializeField] private TextMeshProUGUI        m_capturedSolbeviosTMP;
        [SerializeField] private TextMeshProUGUI        m_currentDayTMP;
        [SerializeField] private TextMeshProUGUI        m_playerBadgesTMP;
        [SerializeField] private TextMeshProUGUI        m_totalBadgesTMP;
        
        [Header("Configs")] 
        [SerializeField] private StackpediaCatalogueConfig m_stackpediaCatalogue;
        private int       m_slotIndex;
        private Action<int>  m_onSlotClicked;

        /// <summary>
        /// Each key is both the save key passed to LoadFromSlot and the suffix of a PlayerPrefs
        /// cache key prefixed by the slot index, so slot 2's day is cached under "2CURRENT_DAY".
        /// </summary>
        const string KEY_SEEN = "STACKPEDIA_CATALOGUE_SEEN";
        const string KEY_COUNT = "STACKPEDIA_CATALOGUE_COUNT";
        const string KEY_CAPTURED = "STACKPEDIA_CATALOGUE_CAPTURED";
        const string KEY_DAY = "CURRENT_DAY";
        const string KEY_PLAYER_BADGES = "BADGES";
        /// <summary>
        /// These two flags are kept so that OnChangeInput can rewire the buttons later without
        /// Setup being called again.
        /// </summary>
        private bool m_hasSave = false;
        bool l_isNewGameMode;
        /// <summary>
        /// Scratch field shared by every GetKeyValue call; it holds only the last value read.
        /// </summary>
        int l_value;

        void Awake()
        {
            // Subscribed here and removed in OnDestroy, so a destroyed slot never receives scheme
            // changes.
            InputManager.ON_CHANGE_CONTROL_SCHEME.AddListener(OnChangeInput);
        }

        void OnDestroy()
        {
            InputManager.ON_CHANGE_CONTROL_SCHEME.RemoveListener(OnChangeInput);
        }
        
        public void Setup(int p_index, bool p_hasSave, bool p_isNewGameMode, Action<int> p_onClick)
        {
            m_slotIndex = p_index;
            m_onSlotClicked = p_onClick;
            if (m_slotIndexText != null)
            {
                // The shown number is one-based: index 0 displays "#1".
                m_slotIndexText.text = string.Format("#{0}", p_index + 1);
            }


            if (p_hasSave)
            {
                m_filledLayout.SetActive(true);
                m_freeLayout.SetActive(false);

                PopulateSaveData();
            }
            else
            {
                m_filledLayout.SetActive(false);
                m_freeLayout.SetActive(true);
            }

            // Button wiring runs for both layouts, because even an empty slot must be clickable in
            // new-game mode.
            SetupButtonsInteraction(p_hasSave, p_isNewGameMode);
        }

        private void PopulateSaveData()
        {
            // Without a save manager the texts keep their templates untouched.
            if (SaveHandlerManager.Instance == null)
            {
                return;
            }
            
            // Get values.
            int seenSolbevios       = GetKeyValue(KEY_SEEN);
            int totalSolbevios      = GetKeyValue(KEY_COUNT);
            int capturedSolbevios   = GetKeyValue(KEY_CAPTURED);
            // Each value comes from the PlayerPrefs cache if present, otherwise from the slot's
            // save, and is 0 when the slot has no save.
            int currentDay          = GetKeyValue(KEY_DAY);
            int badges              = GetKeyValue(KEY_PLAYER_BADGES, true);
            
            // Assign
            m_currentDayTMP.text = m_currentDayTMP.text.Replace("{0}", currentDay.ToString());
            
            // The texts are templates edited in place, so the {0} and {1} placeholders must still
            // be present when this runs; with the template "{0} / {1}", 12 seen and 150 total
            // become "12 / 150".
            m_seenSolbeviosTMP.text     = m_seenSolbeviosTMP.text.Replace("{0}", seenSolbevios.ToString());
            m_seenSolbeviosTMP.text     = m_seenSolbeviosTMP.text.Replace("{1}", totalSolbevios.ToString());
            
            m_capturedSolbeviosTMP.text = m_capturedSolbeviosTMP.text.Replace("{0}", capturedSolbevios.ToString());
            m_capturedSolbeviosTMP.text = m_capturedSolbeviosTMP.text.Replace("{1}", totalSolbevios.ToString());

            m_playerBadgesTMP.text      = badges.ToString();
            // The total comes from the catalogue config, not from the save, so it is the same for
            // every slot.
            m_totalBadgesTMP.text       = m_stackpediaCatalogue.badges.Count.ToString();
        }

        private void SetupButtonsInteraction(bool p_hasSave, bool p_isNewGameMode)
        {
            // Stored before branching, because the keyboard-mouse branch returns early.
            m_hasSave = p_hasSave;
            l_isNewGameMode = p_isNewGameMode;

            // A new game may start in any slot, filled or free, so the slot button is always
            // usable here.
            if (p_isNewGameMode)
            {
                // New game mode.
                m_slotButton.enabled = true;
                m_slotButton.interactable = true;
                m_uiAudioPlayer.CanPlaySound = true;
                
                // Disable load button
                if (m_loadSaveButton != null)
                {
                    m_loadSaveButton.gameObject.SetActive(false);
                }
            }
            else
            {
                // In load game mode.
                if (InputModeGlobal.CURRENT_INPUT_MODE == InputModeGlobal.InputMode.KEYBOARD_MOUSE)
                {
                    if (m_loadSaveButton != null)
                    {
                        m_loadSaveButton.onClick.RemoveAllListeners();
                        m_loadSaveButton.gameObject.SetActive(false);
                    }
                    // In mouse mode let the user click the slot button to load the game.
                    m_slotButton.enabled = m_hasSave;
                    m_slotButton.interactable = m_hasSave;
                    m_slotButton.onClick.RemoveAllListeners();
                    m_slotButton.onClick.AddListener(OnSlotClicked);
                    return;
                }
                else
                {
                    // In gamepad mode just enable the button on the layout if there is saved data. If no data, disable the button.
                    m_slotButton.enabled = false;
                    m_slotButton.interactable = false;

                    if (m_hasSave)
                    {
                        // Enable the load button.
                        if (m_loadSaveButton != null)
                        {
                            m_loadSaveButton.gameObject.SetActive(true);
                            m_loadSaveButton.interactable = true;
                        }
                    }
                    else
                    {
                        if (m_loadSaveButton != null)
                        {
                            m_loadSaveButton.gameObject.SetActive(false);
                        }
                    }
                    m_uiAudioPlayer.CanPlaySound = false;

                }
            }
            
            
            
            // Reached only for new-game mode and gamepad load mode: the slot button forwards
            // clicks in new-game mode, and the load button forwards them in load mode.
            m_slotButton.onClick.RemoveAllListeners();
            if (p_isNewGameMode)
            {
                m_slotButton.onClick.AddListener(OnSlotClicked);
            }

            if (m_loadSaveButton != null)
            {
                m_loadSaveButton.onClick.RemoveAllListeners();
                if(!p_isNewGameMode)
                {
                    m_loadSaveButton.onClick.AddListener(OnSlotClicked);
                }
            }
        }

        private void OnChangeInput(InputModeGlobal.InputMode p_inputMode)
        {
            // Switching to keyboard-mouse hides the load button; the slot button is re-enabled
            // only for a filled slot and is otherwise left as it was.
            if (p_inputMode == InputModeGlobal.InputMode.KEYBOARD_MOUSE)
            {
                if (m_loadSaveButton != null)
                {
                    m_loadSaveButton.onClick.RemoveAllListeners();
                    m_loadSaveButton.gameObject.SetActive(false);
                }

                // In mouse mode let the user click the slot button to load the game.
                if (m_hasSave)
                {
                    m_slotButton.enabled = true;
                    m_slotButton.interactable = true;
                    m_slotButton.onClick.RemoveAllListeners();
                    m_slotButton.onClick.AddListener(OnSlotClicked);
                }
            }
            else
            {
                // Switching to gamepad keeps the slot button in new-game mode; in load mode it
                // shows the load button only when m_hasSave is set.
                if (l_isNewGameMode)
                {
                    m_slotButton.enabled = true;
                    m_slotButton.interactable = true;
                    m_slotButton.onClick.RemoveAllListeners();
                    m_slotButton.onClick.AddListener(OnSlotClicked);
                }
                else
                {
                    m_slotButton.enabled = false;
                    m_slotButton.interactable = false;

                    // Enable the load button only when there is saved data.
                    if (m_loadSaveButton != null)
                    {
                        m_loadSaveButton.gameObject.SetActive(m_hasSave);
                        m_loadSaveButton.onClick.RemoveAllListeners();
                        m_loadSaveButton.onClick.AddListener(OnSlotClicked);
                    }
                }
            }
        }

        /// <summary>
        /// Reports this slot's index to the callback given in Setup; with no callback nothing
        /// happens.
        /// </summary>
        private void OnSlotClicked()
        {
            m_onSlotClicked?.Invoke(m_slotIndex);
        }

        /// <summary>
        /// Returns 0 for a slot with no save. Otherwise it reads the PlayerPrefs cache first; on a
        /// miss it loads from the slot (badges count as the length of the saved card list, other
        /// keys as an int defaulting to 0) and writes the result to the cache. This method never
        /// refreshes an existing cache entry.
        /// </summary>
        private int GetKeyValue(string p_key, bool p_badges = false)
        {
            if (!Singleton<SaveHandlerManager>.Instance.HasSave(m_slotIndex))
            {
                return 0;
            }

            // Check if we already loaded the value in PlayerPrefs.
            if (PlayerPrefs.HasKey(m_slotIndex.ToString() + p_key))
            {
                l_value = PlayerPrefs.GetInt(m_slotIndex.ToString() + p_key); 
            }
            else
            {
                if (p_badges)
                {
                    List<CardDataConfig> cards = Singleton<SaveHandlerManager>.Instance.LoadFromSlot<List<CardDataConfig>>(
                        m_slotIndex, KEY_PLAYER_BADGES, new List<CardDataConfig>());
                    l_value = cards.Count;
                    
                }
                else
                {
                    l_value = Singleton<SaveHandlerManager>.Instance.LoadFromSlot<int>(m_slotIndex, p_key, 0);

                }
                PlayerPrefs.SetInt(m_slotIndex.ToString() + p_key, l_value);
            }

            return l_value;
        }
    }
}
