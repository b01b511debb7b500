/*
 * Drives one equipment slot. It shows either the equipped card's name and art or an empty-slot
 * graphic. It plays hover feedback and an inspect hint when pointer or gamepad focus reaches a
 * filled slot. Mouse hover arrives through pointer enter/exit and gamepad focus through
 * Selectable's select/deselect, and both paths end in SetHover. A mouse click and a gamepad submit
 * while selected both raise OnEquipSlotClicked with the stored slot.
 */
using TMPro;
using Solbevio.Cards;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Button = UnityEngine.UI.Button;

namespace Solbevio.UI
{
    public class EquipmentSlotUI : Selectable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("State")]
        [SerializeField] private CardDataConfig m_currentCardConfig;
        public CardDataConfig CurrentCardConfig => m_currentCardConfig;
        
        /// <summary>
        /// Kept so the hint can show the item's name and localized description. It is not cleared
        /// when the slot is emptied.
        /// </summary>
        private EquipmentConfigAndLevel m_currentEquipmentConfigAndLevel;
        [SerializeField] private EquipmentSlot m_relativeSlot;

        [Header("UI Config")]
        [SerializeField] private Vector2  m_placeholderCardSlotImageSize;
        [SerializeField] private Vector2  m_standardCardSlotImageSize;
        
        [Header("Components")]
        [SerializeField] private Image m_cardMainArt;
        [SerializeField] private TextMeshProUGUI m_cardNameTMP;
        
        [SerializeField] private GameObject m_equipmentGraphic;
        [SerializeField] private GameObject m_noEquipmentGraphic;

        [SerializeField] private HoverHintManager m_inspectHoverHintManager;
        
        [Header("Animations")]
        [SerializeField] private UIHoverAnimation m_hoverAnimation;
        [SerializeField] private UIAnimationBehaviour m_hoverAnimations;
        
        /// <summary>
        /// Raised with m_relativeSlot on pointer click and on gamepad submit; subscribers decide
        /// what the click does.
        /// </summary>
        public System.Action<EquipmentSlot> OnEquipSlotClicked;

        public void SetupWithEquipment(EquipmentConfigAndLevel p_equipmentConfigAndLevel, EquipmentSlot p_equipmentSlot)
        {
            this.m_currentEquipmentConfigAndLevel = p_equipmentConfigAndLevel;
            this.m_currentCardConfig = p_equipmentConfigAndLevel.config.cardData;
            this.m_relativeSlot = p_equipmentSlot;
            
            m_cardNameTMP.text = m_currentEquipmentConfigAndLevel.Name;
            m_cardMainArt.sprite = m_currentEquipmentConfigAndLevel.config.cardData.MainArt(CardRarity.NORMAL);
            // Placeholder art gets m_placeholderCardSlotImageSize and any other art gets
            // m_standardCardSlotImageSize.
            m_cardMainArt.rectTransform.sizeDelta = m_currentCardConfig.IsUsingPlaceholderArt ? m_placeholderCardSlotImageSize : m_standardCardSlotImageSize;
            
            m_equipmentGraphic.SetActive(true);
            m_noEquipmentGraphic.SetActive(false);
        }
        public void SetupWithNoEquipment()
        {
            m_equipmentGraphic.SetActive(false);
            m_noEquipmentGraphic.SetActive(true);
        }

        public void ReleaseSlot()
        {
            // The hint can only be open while the equipment graphic is shown, so it is hidden
            // before switching to the empty state. Once that graphic is off, SetHover no longer
            // hides anything.
            if (m_equipmentGraphic.gameObject.activeSelf)
            {
                m_inspectHoverHintManager.HideWindow();
            }

            SetupWithNoEquipment();
        }
        
        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            // The submit listener exists only while this slot is selected, so only the focused
            // slot answers a submit; OnDeselect removes it again.
            InputManager.ON_UI_SUBIMIT.AddListener(RemoveEquipFromGamepad);
            
            // In mouse mode pointer enter/exit already drive SetHover, so selection adds hover
            // feedback only under gamepad.
            if (InputManager.InGamepadMode)
            {
                SetHover(true);
            }
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            InputManager.ON_UI_SUBIMIT.RemoveListener(RemoveEquipFromGamepad);
            
            if (InputManager.InGamepadMode)
            {
                SetHover(false);
            }
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            SetHover(true);
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            SetHover(false);
        }

        void SetHover(bool p_state)
        {
            if (p_state)
            {
                // Empty slots get no hover animation or hint, because the check is on the
                // equipment graphic being active.
                if (m_equipmentGraphic.gameObject.activeSelf)
                {
                    m_hoverAnimation.HoverEnter();
                    m_inspectHoverHintManager.ShowRegularCardHint(m_currentCardConfig, m_currentEquipmentConfigAndLevel.Name, Singleton<ItemConfigsLocalizationManager>.Instance.GetDescription(m_currentEquipmentConfigAndLevel));
                }
            }
            else
            {
                if (m_equipmentGraphic.gameObject.activeSelf)
                {
                    m_hoverAnimation.HoverExit();
                    m_inspectHoverHintManager.HideWindow();
                }
            }
        }

        void RemoveEquipFromGamepad()
        {
            OnEquipSlotClicked?.Invoke(m_relativeSlot);
        }
        
        public void OnPointerClick(PointerEventData p_eventData)
        {
            OnEquipSlotClicked?.Invoke(m_relativeSlot);
        }
    }
}
