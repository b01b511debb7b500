/*
 * Plays a hover animation when the pointer enters or leaves this element; separately, ShowHint and
 * HideHint raise serialized events that carry the localized title and description to whatever
 * listens.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Solbevio.UI {
    public class UISampleHintBehaviour : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        [SerializeField] private LocalizedString m_title;
        [SerializeField] private LocalizedString m_description;

        [SerializeField] private UIHoverAnimation m_hoverAnimation;
        
        [SerializeField] private UnityEvent<string, string> OnHoverEnter;
        [SerializeField] private UnityEvent OnHoverExit;
        
        public void OnPointerEnter(PointerEventData p_eventData) => m_hoverAnimation.HoverEnter();

        public void OnPointerExit(PointerEventData p_eventData) => m_hoverAnimation.HoverExit();

        public void ShowHint() {
            // The two LocalizedString fields are converted to string at the moment of the call, so
            // listeners receive text in the current language.
            OnHoverEnter?.Invoke(m_title, m_description);
        }

        public void HideHint() {
            OnHoverExit?.Invoke();
        }
    }
}
