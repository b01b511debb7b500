/*
 * Drives one selectable ability slot. Setup fills it with an ability's icon and shows the ability
 * graphic, while SetupWithNoAbility and ReleaseSlot clear it and show the empty graphic instead.
 * Whether the ability graphic is active is the shared state that gates the hover animation, the
 * hint window and IsAvailable. A mouse click and the gamepad submit button both raise OnClicked
 * with this slot, unless the last Setup call turned clicking off. The gamepad path is only wired
 * up between OnSelect and OnDeselect.
 */
using NaughtyAttributes;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.Utilities;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Solbevio.UI
{
    /// <summary>
    /// Script attached to every ability slot in the UI; shows the ability and reports clicks.
    /// </summary>
    public class AbilitySlotUI : Selectable, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
#region Serializable Properties

        [SerializeField] private Image m_abilityIconBG;
        [SerializeField] private Image m_abilityIcon;

        [SerializeField] private GameObject m_abilityGraphic;

        [SerializeField] private GameObject m_noAbilityGraphic;

        [SerializeField] private HoverHintManager m_inspectHoverHintManager;

        [SerializeField] private UIHoverAnimation m_hoverAnimation;

        /// <summary>
        /// Raised with this slot as argument on a pointer click or a gamepad submit, so one handler
        /// can serve many slots and still tell which one was chosen.
        /// </summary>
        public Action<AbilitySlotUI> OnClicked;

        [SerializeField] private GameObject m_highlight;

        [SerializeField] private Color m_activeAbilityColor;
        [SerializeField] private Color m_passiveAbilityColor;

#endregion

#region Private Properties

        [Header("State")]
        [field: SerializeField, ReadOnly] public AbilityConfig AbilityConfig { get; private set; }

        /// <summary>
        /// Set by each Setup call and never touched by SetupWithNoAbility, so an emptied slot keeps
        /// the last value. It starts true for a slot that was never set up.
        /// </summary>
        private bool m_canClick = true;

#endregion

#region Public Properties

        /// <summary>
        /// True when no ability graphic is shown
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                // Derived from the visibility of the ability graphic rather than from
                // AbilityConfig, so it flips exactly when Setup or SetupWithNoAbility toggles that
                // object.
                return !m_abilityGraphic.activeSelf;
            }
        }

#endregion

        public void Setup(AbilityConfig p_abilityConfig, bool p_canClick = true, bool p_setColor = false)
        {
            m_canClick = p_canClick;
            AbilityConfig = p_abilityConfig;
            m_abilityIcon.sprite = AbilityConfig.icon;
            // The background tint is only changed when asked for. Otherwise it keeps whatever
            // colour it had before.
            if (p_setColor)
            {
                m_abilityIconBG.color = AbilityConfig is ActiveAbilityConfig ? m_passiveAbilityColor : m_activeAbilityColor;
            }
            m_abilityGraphic.SetActive(true);
            m_noAbilityGraphic.SetActive(false);
            // Interaction is turned back on here because SetupWithNoAbility turns it off.
            interactable = true;
        }

        public void SetupWithNoAbility()
        {
            AbilityConfig = null;
            m_abilityIcon.sprite = null;
            m_abilityGraphic.SetActive(false);
            m_noAbilityGraphic.SetActive(true);
            interactable = false;
        }

        public void ReleaseSlot()
        {
            SetupWithNoAbility();
        }

        public void SetHighlight(bool p_state)
        {
            m_highlight.SetActive(p_state);
        }

        public void OnPointerEnter(PointerEventData p_eventData)
        {
            // Empty slots get no hover animation and no hint, which also keeps the hint manager
            // from receiving the null AbilityConfig that an emptied slot holds.
            if (m_abilityGraphic.gameObject.activeSelf)
            {
                m_hoverAnimation.HoverEnter();
                m_inspectHoverHintManager.ShowAbilityHint(AbilityConfig);
            }
        }

        public void OnPointerExit(PointerEventData p_eventData)
        {
            if (m_abilityGraphic.gameObject.activeSelf)
            {
                m_hoverAnimation.HoverExit();
                m_inspectHoverHintManager.HideWindow();
            }
        }

        public void OnPointerClick(PointerEventData p_eventData)
        {
            // Clicks are ignored while m_canClick is false; the gamepad path applies the same
            // gate.
            if (m_canClick)
            {
                OnClicked?.Invoke(this);
            }
        }

    /// <summary>
    /// Listener for InputManager.ON_UI_SUBIMIT. It is only attached while this slot is selected,
    /// and it behaves like a pointer click.
    /// </summary>
    private void GamepadClick()
    {
      if (m_canClick)
            {
                OnClicked?.Invoke(this);
            }
    }

    public override void OnSelect(BaseEventData eventData)
    {
      // Selection by gamepad or keyboard shows the hint but not the hover animation. An empty slot
      // adds no submit listener at all.
      if (m_abilityGraphic.gameObject.activeSelf)
      {
        m_inspectHoverHintManager.ShowAbilityHint(AbilityConfig);
                // Submit is listened to only while selected, so only the selected slot answers the
                // gamepad button; OnDeselect removes it.
                InputManager.ON_UI_SUBIMIT.AddListener(GamepadClick);
      }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
                // Removed even when the slot was released while selected, as its graphic is hidden
                // by then.
                InputManager.ON_UI_SUBIMIT.RemoveListener(GamepadClick);
      if (m_abilityGraphic.gameObject.activeSelf)
      {
        m_inspectHoverHintManager.HideWindow();
      }
        }
    }
}
