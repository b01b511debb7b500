/*
 * One line in the tutorial list. Setup binds a StackpediaTutorialState, or clears the line and
 * makes the button non-interactive for null. The button forwards the bound state through
 * OnClickEntry, and SetAsSelected moves focus and toggles the highlight.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using NaughtyAttributes;

using Solbevio.SO;

namespace Solbevio.UI
{
    public class StackpediaTutorialEntryUI : MonoBehaviour
    {
        [Header("References")]
        [SerializeField]
        private Button m_button;
        [SerializeField]
        private TextMeshProUGUI m_titleTMP;
        [SerializeField]
        private GameObject m_selectedGO;
        public System.Action<StackpediaTutorialState> OnClickEntry;

        public Button GetButton => m_button;


        [field: SerializeField, ReadOnly]
        public StackpediaTutorialState CurrentState { get; private set; }

        private void OnEnable()
        {
            m_button.onClick.AddListener(ClickEntry);
        }

        private void OnDisable()
        {
            m_button.onClick.RemoveListener(ClickEntry);
        }

        public void ClickEntry()
        {
            if (CurrentState != null)
                OnClickEntry?.Invoke(CurrentState);
        }

        public void Setup(StackpediaTutorialState p_state)
        {
            CurrentState = p_state;
            // Interactivity follows whether a state is bound, so a null line cannot be clicked.
            m_button.interactable = p_state != null;
            if (p_state == null)
            {
                m_titleTMP.text = string.Empty;
                m_selectedGO.SetActive(false);
                return;
            }

            // Locked tutorials keep their line but read "- ???". Unlocked ones show "- " followed
            // by the config Title cast to string. Setup always clears the highlight, so call
            // SetAsSelected afterwards to mark the current line.
            m_titleTMP.text = p_state.isUnlocked ? "- " + (string)p_state.config.Title : $"- ???";
            m_selectedGO.SetActive(false);
        }

        /// <summary>
        /// False hides only the highlight; focus stays where it was.
        /// </summary>
        public void SetAsSelected(bool p_selected)
        {
            if (p_selected)
            {
                m_button.Select();
            }

            m_selectedGO.SetActive(p_selected);
        }

    }
}
