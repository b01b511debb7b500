/*
 * Shows the mission-complete banner. Each trigger copies the current localized text into the
 * label, plays the banner's entry animation and, when m_playSound is set, plays the notification
 * sound.
 */
using FMODUnity;
using LZTween;
using NaughtyAttributes;
using Solbevio.Adaptors;
using Solbevio.Audio;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;

namespace Solbevio.UI
{
    /// <summary>
    /// Manages the visual feedback for mission completion, including animations and localized text.
    /// </summary>
    public class MissionCompleteUI : MonoBehaviour
    {
        [Header("Config")]
        [SerializeField] private float m_textAnimationTiming;
        [SerializeField] private EventReference m_notificationSound;
        [SerializeField] public bool m_playSound = true;

        [Header("Components")]
        [SerializeField] private UIAnimationBehaviour m_missionCompleteAnimation;
        [SerializeField] private TextMeshProUGUI m_missionCompleteText;
        [SerializeField] private LocalizedString m_missionCompleteLocalizedText;

        /// <summary>
        /// Use <see cref="NaughtyAttributes.ButtonAttribute"/>.
        /// </summary>
        [Button]
        public void TriggerMissionCompleteUI()
        {
            // Refreshed on every trigger, so the label follows the current language.
            m_missionCompleteText.text = m_missionCompleteLocalizedText;

            m_missionCompleteAnimation.PlayAnimations(UIAnimationType.ENTRY);

            if (m_playSound)
            {
                // The null-conditional skips the sound when no AudioManager instance exists.
                Singleton<AudioManager>.Instance?.Play(m_notificationSound, false);
            }
        }
    }
}
