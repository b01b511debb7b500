/*
 * One cell of the entry grid. Setup fills it from a StackpediaEntry, or blanks it and disables its
 * Selectable for null. A click plays a click sound, plus the card's own sound when the entry is
 * unlocked, and then forwards the entry through OnClickEntry. SetAsSelected moves focus and shows
 * the highlight. The button listener exists only while the component is enabled. In gamepad mode,
 * gaining selection counts as a click, so moving the cursor over a cell acts like pressing it.
 */
using FMODUnity;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NaughtyAttributes;

using Solbevio.Audio;
using Solbevio.Cards;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.UI
{
    public class StackpediaEntryUI : MonoBehaviour, ISelectHandler
    {
        [Header("References")]
        [SerializeField]
        private GameObject m_hasSolbevioParent;
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private TextMeshProUGUI m_solbevioNameTMP; 
        [SerializeField]
        private GameObject m_solbevioNumberPRT;
        [SerializeField]
        private TextMeshProUGUI m_solbevioNumberTMP; 
        [SerializeField]
        private Image m_solbevioArtIMG;
        [SerializeField]
        private GameObject m_capturedIconGO;
        [SerializeField] private GameObject newEntry;
        [SerializeField]
        private GameObject m_selected;
        [SerializeField] private Transform m_soundPosition;
        public System.Action<StackpediaEntry> OnClickEntry;

        [SerializeField] private EventReference m_clickEntrySound;

        public Button GetButton => m_button;

        [Header("Other")]
        [field: SerializeField, ReadOnly]
        public StackpediaEntry CurrentEntry { get; private set; }

        /// <summary>
        /// Scratch vector shared by both sound-position getters. Each read overwrites it, so a
        /// returned value is only current until the next read.
        /// </summary>
        private Vector3 l_soundPos;

        /// <summary>
        /// Uses the cell's world position with z forced to 0 as the audio position. For example,
        /// (3, 2, 90) becomes (3, 2, 0).
        /// </summary>
        private Vector3 SoundPos {
            get {
                l_soundPos = transform.position;
                l_soundPos.z = 0;
                return l_soundPos;
            }
        }

        /// <summary>
        /// Same flattening as SoundPos, but from the dedicated m_soundPosition transform used for
        /// the card's own sound.
        /// </summary>
        private Vector3 SoundSolbevioPos
        {
            get
            {
                l_soundPos = m_soundPosition.position;
                l_soundPos.z = 0;
                return l_soundPos;
            }
        }
        private Selectable m_selectable;
        /// <summary>
        /// Setup uses this cached Selectable, so Setup must not run before Awake.
        /// </summary>
        private void Awake()
        {
            m_selectable = GetComponent<Selectable>();
        }
        private void OnEnable()
        {
            m_button.onClick.AddListener(ClickEntry);
        }

        private void OnDisable()
        {
            m_button.onClick.RemoveListener(ClickEntry);
        }

        /// <summary>
        /// An empty cell (CurrentEntry null) plays nothing and raises no event.
        /// </summary>
        private void ClickEntry()
        {
            if (CurrentEntry != null) {
                Singleton<AudioManager>.Instance.Play(m_clickEntrySound, SoundPos, false);
                if (CurrentEntry.isUnlocked)
                {
                    Singleton<AudioManager>.Instance.Play(CurrentEntry.battleCardConfig.SolbevioSound, SoundSolbevioPos, false);                                                   
                }
                OnClickEntry?.Invoke(CurrentEntry);
            }
               
        }
        public void Setup(StackpediaEntry p_entry)
        {

            // A null entry is still stored, so later clicks and SetAsSelected see an empty cell.
            // The content parent is hidden and the Selectable is both disabled and
            // non-interactable.
            if(p_entry == null)
            {
                this.CurrentEntry = p_entry;
                m_hasSolbevioParent.SetActive(false);
                m_selectable.enabled = false;
                m_selectable.interactable = false;
                return;
            }

            m_hasSolbevioParent.SetActive(true);

            this.CurrentEntry = p_entry;
            m_selectable.enabled = true;
            m_selectable.interactable = true;

            if (p_entry.isUnlocked)
            {
                // Badge cards are named by their localized medal element instead of a card name.
                if(p_entry.battleCardConfig.Tag == CardTag.Badge)
                {
                    m_solbevioNameTMP.text = Singleton<ItemConfigsLocalizationManager>.Instance.GetMedalElement(p_entry.battleCardConfig.Element);
                }
                else
                {
                    m_solbevioNameTMP.text = p_entry.battleCardConfig.NewCardName;
                }
                // The new marker shows only for unlocked entries that were neither captured nor
                // seen. For example, unlocked and seen but not captured hides it.
                newEntry.SetActive(!p_entry.hasBeenCaptured && !p_entry.alreadyBeenSeen);
            }
            else
            {
                newEntry.SetActive(false);
                m_solbevioNameTMP.text = $"???";
            }

            // Only a BattleCardDataConfig supplies an Id and a capture state. Other configs hide
            // both the number and the captured icon; an Id of 12 shows as "12".
            if(p_entry.battleCardConfig is BattleCardDataConfig battleCardDataConfig)
            {
                m_capturedIconGO.SetActive(p_entry.hasBeenCaptured);
                m_solbevioNumberPRT.SetActive(true);
                m_solbevioNumberTMP.text = $"{battleCardDataConfig.Id}";
            }
            else
            {
                m_capturedIconGO.SetActive(false);
                m_solbevioNumberPRT.SetActive(false);
            }

            // Locked entries still load the normal-rarity art but are tinted black, which gives a
            // silhouette.
            m_solbevioArtIMG.sprite = p_entry.battleCardConfig.MainArt(CardRarity.NORMAL);
            m_solbevioArtIMG.color = p_entry.isUnlocked ? Color.white : Color.black; 
        }

        /// <summary>
        /// Passing false only hides the highlight and does not deselect the button.
        /// </summary>
        public void SetAsSelected(bool p_selected)
        {
            if(p_selected)
            {
                m_button.Select();
            }

            m_selected.SetActive(p_selected);

            // The new marker is cleared only once the entry is unlocked and already marked seen,
            // so alreadyBeenSeen must be set before this call for the marker to go.
            if (CurrentEntry != null && CurrentEntry.isUnlocked && CurrentEntry.alreadyBeenSeen)
            {
                newEntry.SetActive(false);
            }
        }

        /// <summary>
        /// Only gamepad selection triggers the click, because mouse users select by clicking, which
        /// already raises onClick.
        /// </summary>
        public void OnSelect(BaseEventData eventData)
        {
            if (InputManager.InGamepadMode) ClickEntry();
        }

    }
}
