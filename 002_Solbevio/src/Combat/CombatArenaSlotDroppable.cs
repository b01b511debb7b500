/*
 * Drives the highlight sprite for one ally slot of a combat arena. While a card is held, the slot
 * shows the holding colour for a Solbevio card and the hover colour when hovered. The sprite is
 * hidden whenever the arena reports the slot occupied. Hold events arrive through the UI manager's
 * onHoldCard subscription, added in OnEnable and removed in OnDisable, while hover changes come in
 * through ShowHoverIndicator.
 */
using UnityEngine;
using Solbevio.Interfaces;
using Solbevio.UI;
using Solbevio.SO;
using Solbevio.Utilities;

namespace Solbevio.Combat
{
    public class CombatArenaSlotDroppable : MonoBehaviour, IDroppable
    {
        [SerializeField]
        private CombatArena m_arena;
        [SerializeField]
        private int m_slotIndex;

        [Header("Indicator")]
        [SerializeField]
        private SpriteRenderer m_indicatorSprite;
        [SerializeField]
        private Color m_holdingSolbevioColor;
        [SerializeField]
        private Color m_hoveredColor;

        public CombatArena Arena => m_arena;
        public int SlotIndex => m_slotIndex;
        /// <summary>
        /// With no arena assigned, the slot counts as free, so the indicator can still appear.
        /// </summary>
        private bool IsOccupied => m_arena != null && m_arena.IsSlotOccupied(m_slotIndex);
        
        void OnEnable()
        {
            // The indicator starts hidden on every enable, so a highlight left over from before
            // the slot was disabled does not linger.
            ResetIndicator();
            if (UIManager.Instance != null)
            {
                UIManager.Instance.onHoldCard += HandleOnHoldCard;
            }
        }

        void OnDisable()
        {
            if (UIManager.Instance != null)
            {
                UIManager.Instance.onHoldCard -= HandleOnHoldCard;
            }
        }

        public void ResetIndicator()
        {
            if (m_indicatorSprite != null)
            {
                m_indicatorSprite.gameObject.SetActive(false);
            }
        }

        private void HandleOnHoldCard(CardBehavior p_cardBehavior)
        {
            // Occupied slots stay hidden no matter which card is held.
            if (IsOccupied)
            {
                ResetIndicator();
                return;
            }

            // If not occupied, show indicator only if we are holding a Solbevio
            if (p_cardBehavior != null && p_cardBehavior.Tag.HasFlag(CardTag.Solbevio))
            {
                // HasFlag lets a card that carries the Solbevio tag among other flags qualify, and
                // a null card hides the indicator.
                SetIndicator(m_holdingSolbevioColor);
            }
            else
            {
                ResetIndicator();
            }
        }

        public void ShowHoverIndicator(bool p_show)
        {
            if (IsOccupied) return;

            if (p_show)
            {
                SetIndicator(m_hoveredColor);
            }
            else
            {
                // On hover exit, the slot falls back to the holding colour while a Solbevio is
                // still being dragged, and hides the indicator otherwise.
                if (HeldDraggableGlobal.HELD_SOLBEVIO)
                {
                    SetIndicator(m_holdingSolbevioColor);
                }
                else
                {
                    ResetIndicator();
                }
            }
        }

        private void SetIndicator(Color p_color)
        {
            // Without a sprite assigned, this does nothing, just as ResetIndicator does.
            if (m_indicatorSprite == null) return;

            m_indicatorSprite.gameObject.SetActive(true);
            m_indicatorSprite.color = p_color;
        }
    }
}
