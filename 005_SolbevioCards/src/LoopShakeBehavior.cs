/*
 * Repeatedly waits a random time between minMaxTimeToShake.x and .y, counted with
 * GameTime.DeltaTime, then fires OnShakeInspector. In radio mode each shake also plays the radio
 * notification and lowers its volume for the next one. PlayLoopShake restarts the loop and
 * StopLoopShake ends it. Only one loop runs at a time, because each start stops the stored
 * coroutine first.
 */
using System.Collections;
using Solbevio.Audio;
using Solbevio.GameMechanics;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Events;

namespace Solbevio.Cards
{
    public class LoopShakeBehavior : MonoBehaviour
    {
        [SerializeField] private Vector2 minMaxTimeToShake;
        [SerializeField] private UnityEvent OnShakeInspector;

        [SerializeField] private bool m_isRadio;
        [SerializeField, ShowIf(nameof(m_isRadio))] private CardAudioPlayer m_audioPlayer;

        private Coroutine m_loopCoroutine;

        private float l_randTime;
        private float l_time;
        private float l_currentRadioVolumePercent;
        
        #region Methods

        public void StopLoopShake()
        {
            if (m_loopCoroutine != null) StopCoroutine(m_loopCoroutine);
        }

        public void PlayLoopShake()
        {
            if (m_loopCoroutine != null)
            {
                StopCoroutine(m_loopCoroutine);
            }

            m_loopCoroutine = StartCoroutine(LoopShake());
        }

        private IEnumerator LoopShake()
        {
            if (m_isRadio)
            {
                // Every start resets the radio volume to full.
                l_currentRadioVolumePercent = 1;
                m_audioPlayer.SetParam(CardAudioID.RADIO_NOTIF, "SoundVolume", l_currentRadioVolumePercent);
            }

            while (true)
            {
                l_randTime = Random.Range(minMaxTimeToShake.x, minMaxTimeToShake.y);
                l_time = 0;
                // The frame wait comes first, so the shake fires on the first frame where the
                // summed GameTime.DeltaTime passes the random time.
                while (l_time <= l_randTime)
                {
                    yield return null;
                    l_time += GameTime.DeltaTime;
                }

                if (m_isRadio)
                {
                    m_audioPlayer.Play(CardAudioID.RADIO_NOTIF);
                    // The volume is lowered after playing, so it applies to the next notification.
                    // For example, with a 0.2 decrease and a 0.4 floor, plays go at 1, 0.8, 0.6,
                    // then 0.4 from then on.
                    l_currentRadioVolumePercent = Mathf.Max(SFX.MinRadioNotifPercent, l_currentRadioVolumePercent - SFX.DecreaseRadioNotifPercent);
                    m_audioPlayer.SetParam(CardAudioID.RADIO_NOTIF, "SoundVolume", l_currentRadioVolumePercent);
                }

                OnShakeInspector?.Invoke();
            }
        }
        #endregion
    }
}
