/*
 * Clicking the button hides this button's own GameObject. Setup stores the card that the button
 * belongs to.
 */
using Solbevio.Interfaces;
using UnityEngine;
using UnityEngine.UI;

namespace Solbevio.UI
{
    public class UnlinkSolbevioButtonUI : MonoBehaviour
    {
        [SerializeField] private InspectCardUI m_inspectCardUI;

        [SerializeField] private Button m_button;

        private ICard m_solbevioCard;

        private void Awake()
        {
            // Wired in Awake, which runs once per instance, so the listener is never duplicated.
            m_button.onClick.AddListener(UnlinkSolbevio);
        }

        public void Setup(ICard p_card)
        {
            m_solbevioCard = p_card;
        }

        private void UnlinkSolbevio()
        {
            gameObject.SetActive(false);
        }
    }
}
