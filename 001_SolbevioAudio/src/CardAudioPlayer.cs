using System.Collections.Generic;
using FMODUnity;
using Solbevio.Utilities;
using NaughtyAttributes;
using UnityEngine;

// Fmod Working Info
// https://qa.fmod.com/t/using-non-global-settings-per-custom-eventemitter/12826/3
// https://qa.fmod.com/t/how-to-get-fmod-working-in-editor-without-entering-playmode/19750
// To be safe, use RuntimeManager instead of EM to communicate with the fmod runtime studio.

#region Documentation
/// <summary>
/// When playing any sound from FMOD, check if it's using EventEmitter/EventReference
/// for it to have parameters (3d/global, isMenu) and be controlled by this manager.
/// The actual sound is played on FMOD-studio side, so it has default values when called through here.
/// also only use Play(EventReference), if live-update is not active, as it'll create a memory leak.
/// </summary>
#endregion

namespace Solbevio.Audio
{
    // note: UIAudioPlayer is singleton. CardAudioPlayer isn't.
    public class CardAudioPlayer : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] List<CardAudioReference> m_cardAudioReferences;
    
        [Header("Settings")]
        [field: SerializeField] public bool CanPlayAnyAudio { get; set; }
        [field: SerializeField] public bool CanPlayCardAudio { get; set; }
        [field: SerializeField] public bool CanPlayCombatAudio { get; set; }
        [field: SerializeField] public bool CanPlayEggAudio { get; set; }
        [field: SerializeField] public bool CanPlaySolbevioAudio { get; set; }

        /// <summary>
        /// These one-shots are not gated by this player's CanPlay flags. They still pass through
        /// AudioManager's loading gate, because isMenu is left false.
        /// </summary>
        public void Play(EventReference p_eventReference)
        {
            if (p_eventReference.IsNull) return;

            AudioManager.Instance.Play(p_eventReference, transform.position);
        }

        #region CardAudioReferences
        public bool IsPlayingCapture { get; private set; }
        private StudioEventEmitter l_emmiter;

        /// <summary>
        /// Both the global flag and the card flag on this player must be on, or nothing plays and
        /// IsPlayingCapture stays unchanged.
        /// </summary>
        public void Play(CardAudioID p_id)
        {
            if (!CanPlayAnyAudio || !CanPlayCardAudio) return;

            // The flag is set before the lookup, so it becomes true even when no emitter is mapped
            // to the capture id.
            if (p_id == CardAudioID.CAPTURE_SEQUENCE)
            {
                IsPlayingCapture = true;
            }

            l_emmiter = GetEmitter(p_id);
            l_emmiter?.Play();
        }

        public void SetParam(CardAudioID p_id, string p_param, float p_value)
        {
            if (!CanPlayAnyAudio || !CanPlayCardAudio) return;

            l_emmiter = GetEmitter(p_id);
            l_emmiter?.SetParameter(p_param, p_value);
        }

        public void SetParam(CardAudioID p_id, string p_param, int p_value)
        {
            if (!CanPlayAnyAudio || !CanPlayCardAudio) return;

            l_emmiter = GetEmitter(p_id);
            // FMOD parameters are floats, so the int is widened, for example 3 becomes 3.0f.
            l_emmiter?.SetParameter(p_param, p_value);
        }

        /// <summary>
        /// Stop ignores the CanPlay flags, so a sound started earlier can still be stopped after
        /// the flags are switched off.
        /// </summary>
        public void Stop(CardAudioID p_id)
        {
            if (p_id == CardAudioID.CAPTURE_SEQUENCE)
            {
                IsPlayingCapture = false;
            }

            l_emmiter = GetEmitter(p_id);
            if(l_emmiter != null)
                l_emmiter.Stop();
        }

        /// <summary>
        /// Returns the first matching entry, or null when there is none. Only the null case is
        /// checked by callers.
        /// </summary>
        private StudioEventEmitter GetEmitter(CardAudioID p_id)
        {
            for (int i = 0; i < m_cardAudioReferences.Count; i++)
            {
                if (m_cardAudioReferences[i].id == p_id)
                {
                    return m_cardAudioReferences[i].emitter;
                }
            }

            return null;
        }

        #endregion
    }

    [System.Serializable]
    public class CardAudioReference
    {
        public CardAudioID id;
        public StudioEventEmitter emitter;
    }
}
