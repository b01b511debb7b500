/*
 * Pooled component that toggles new-event effects on an assigned card. Play starts the card's
 * shake loop and event warning, and stop ends both. A playing flag makes repeated calls no-ops,
 * and nothing happens until a card is set.
 */
using NaughtyAttributes;
using Solbevio.Adaptors;
using UnityEngine;

namespace Solbevio.Cards
{
    public class RadioComponent : MonoBehaviour, IInstance
    {
        Card m_card;
        bool m_isPlaying;

        public void SetCard(Card p_card)
        {
            m_card = p_card;
        }

        [Button]
        public void PlayNewEventEffects()
        {
            if (m_card == null || m_isPlaying)
            {
                return;
            }

            m_isPlaying = true;
            m_card.Graphics.PlayShakeLoop(true);
            m_card.Graphics.SetEventWarning(true);
        }
    
        public void StopNewEventEffects()
        {
            if (m_card == null || !m_isPlaying)
            {
                return;
            }

            m_isPlaying = false;
            m_card.Graphics.PlayShakeLoop(false);
            m_card.Graphics.SetEventWarning(false);
        }

        /// <summary>
        /// Resetting leaves both the card and the playing flag as they are.
        /// </summary>
        public void ResetInstance() { }

        public GameObject GetPrefab()
        {
            return gameObject;
        }
    }
}
