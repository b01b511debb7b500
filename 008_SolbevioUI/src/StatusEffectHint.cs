/*
 * A popup hint for a status effect. Setup writes the config's CustomTag and Popup texts and then
 * shows the hint. Show and Hide switch IsEnabled and play the entry or leave animation.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

using Solbevio.SO;

namespace Solbevio.UI
{
    public class StatusEffectHint : MonoBehaviour
    {
        [Header("State")]
        [SerializeField]
        private bool m_isEnabled;

        [Header("Components")]
        [SerializeField]
        private TextMeshProUGUI m_titleTMP;
        [SerializeField]
        private TextMeshProUGUI m_descriptionTMP;
        [SerializeField]
        private CanvasGroup m_canvasGroup;
        [SerializeField]
        private UIAnimationBehaviour m_enableDisableAnimations;

        public bool IsEnabled => m_isEnabled;

        public void Setup(StatusEffectTextsConfig.StatusEffectTextConfig p_statusEffectTextConfig)
        {
            m_titleTMP.text = p_statusEffectTextConfig.CustomTag;
            m_descriptionTMP.text = p_statusEffectTextConfig.Popup;
            Show();
        }

        public void Show()
        {
            // Stopping the animation behaviour's coroutines first cancels an animation still
            // running, so a quick Hide then Show does not leave both playing. IsEnabled changes at
            // once, before the animation finishes.
            m_enableDisableAnimations.StopAllCoroutines();
            m_isEnabled = true;
            m_enableDisableAnimations.PlayAnimations(UIAnimationType.ENTRY, null);
        }

        public void Hide()
        {
            m_enableDisableAnimations.StopAllCoroutines();
            m_isEnabled = false;
            m_enableDisableAnimations.PlayAnimations(UIAnimationType.LEAVE, null);
        }

    }
}
