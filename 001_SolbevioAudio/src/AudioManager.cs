/*
 * Routes the game's FMOD playback through one scene-wide singleton. One-shot events go straight to
 * RuntimeManager, while looping music, ambience, snapshot and two special sequences use
 * StudioEventEmitters assigned in the inspector and looked up by enum ID. Music is exclusive: each
 * PlayMusic call stops every music emitter first, and the battle theme blocks other music until
 * StopStackaBattleMusic restores the track that was playing before it. Ambiences are exclusive by
 * default but can be layered. Disabling the component stops all music and ambiences, plus the
 * evolution and rockslide emitters.
 */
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

    public class AudioManager : Singleton<AudioManager> 
    {
        /// <summary>
        /// Each list pairs an enum ID with an emitter, and lookups take the first matching entry,
        /// so a duplicated ID hides any later entries with that ID.
        /// </summary>
        [Header("References")]
        [SerializeField] List<MusicReference> m_musicReferences;
        [SerializeField] List<SnapshotReference> m_snapshotReferences;
        [SerializeField] List<AmbienceReference> m_ambienceReferences;
        [SerializeField] StudioEventEmitter m_evolutionSequenceEmitter;
        [SerializeField] StudioEventEmitter m_rockslideEmitter;

        /// <summary>
        /// Asset holding event references and tuning values, handed out unchanged through
        /// AudioConfig so other components read the same set.
        /// </summary>
        [SerializeField] GeneralAudioConfig m_audioConfig;

        [Header("Settings")]
        [field: SerializeField] public bool CanPlayAnyAudio { get; set; }
        [field: SerializeField] public bool CanPlayCardAudio { get; set; }
        [field: SerializeField] public bool CanPlayMusic { get; set; }
        [field: SerializeField] public bool CanPlayAmbience { get; set; }
        [field: SerializeField] public bool CanPlayNotification { get; set; }
        
        /// <summary>
        /// Shown read-only in the inspector. PlayMusic and StopStackaBattleMusic write it, and it
        /// serves as the guard that keeps the battle theme from being replaced.
        /// </summary>
        [SerializeField, ReadOnly] private MusicID m_currentMusicID;

        public GeneralAudioConfig AudioConfig => m_audioConfig;

        private StudioEventEmitter l_emitter;
        private StudioEventEmitter l_emmiter;
        #region Public Functions - Play

        /// <summary>
        /// Stops the looping emitters so music and ambience do not keep sounding in FMOD after this
        /// component is disabled.
        /// </summary>
        private void OnDisable()
        {
            StopAllAmbiences();
            StopAllMusic();
            m_evolutionSequenceEmitter.Stop();
            m_rockslideEmitter?.Stop();
        }

        public void Play(EventReference p_eventReference, bool p_isMenu = false) // used to play single use sounds only.
        {
            // Menu sounds pass p_isMenu = true to get past this gate; other sounds are dropped
            // until IS_GAME_LOADED is set.
            if (!IsSaveLoading.IS_GAME_LOADED && !p_isMenu) return; // Prevent audio from playing when game is loading.

            // An unassigned EventReference is skipped here instead of being passed to FMOD, so
            // empty config slots stay silent.
            if (p_eventReference.IsNull) return;

            RuntimeManager.PlayOneShot(p_eventReference);
        }

        /// <summary>
        /// Same gating as the overload above, but the one-shot is placed at p_pos so it is heard in
        /// 3D.
        /// </summary>
        public void Play(EventReference p_eventReference, Vector3 p_pos, bool p_isMenu = false) // used to play single use sounds only. Panner angle is not used.
        {
            if (!IsSaveLoading.IS_GAME_LOADED && !p_isMenu) return; // Prevent audio from playing when game is loading.

            if (p_eventReference.IsNull) return;

            RuntimeManager.PlayOneShot(p_eventReference, p_pos);
        }
        
        /// <summary>
        /// Sets TimeOfDay as a global parameter on the studio system, not on one emitter, so any
        /// event that reads it responds.
        /// </summary>
        public void SetTimeOfDayParameter(int p_parameter) => RuntimeManager.StudioSystem.setParameterByName("TimeOfDay", p_parameter);
        
        public void PlayEvolutionSequence() => m_evolutionSequenceEmitter?.Play();
        public void StopEvolutionSequence() => m_evolutionSequenceEmitter?.Stop();

        public void PlayRockSlideIncrease() => m_rockslideEmitter?.Play();
        public void StopRockSlideIncrease() => m_rockslideEmitter?.Stop();

        #endregion

        #region MusicReferences
        
        /// <summary>
        /// Remembers which music was playing when the battle theme started, or MusicID.NONE if
        /// nothing was playing.
        /// </summary>
        private MusicID m_musicBeforeStackaBattle;

        /// <summary>
        /// Stops every music emitter before starting the requested one, so only one track plays. An
        /// ID with no reference leaves the music silent.
        /// </summary>
        public void PlayMusic(MusicID p_id)
        {
            // dont change music state when stacka battle is playing
            if (m_currentMusicID == MusicID.STACKA_BATTLE) return;

            StopAllMusic();

            GetEmitter(p_id)?.Play();

            // Recorded after playback starts. Storing STACKA_BATTLE here switches on the guard
            // above.
            m_currentMusicID = p_id;
        }

        /// <summary>
        /// Same exclusivity as PlayMusic, with MusicState set on the emitter before Play is called.
        /// </summary>
        public void PlayMusic(MusicID p_id, int p_state)
        {
            // dont change music state when stacka battle is playing
            if (m_currentMusicID == MusicID.STACKA_BATTLE) return;

            StopAllMusic();

            GetEmitter(p_id)?.SetParameter("MusicState", p_state);

            GetEmitter(p_id)?.Play();
        }

        public void PlayStackaBattleMusic()
        {
            // Scans the list in order and keeps the first emitter that is playing. For example, if
            // a forest track is playing, its ID is saved; if nothing is playing, NONE stays.
            m_musicBeforeStackaBattle = MusicID.NONE;

            for (int i = 0; i < m_musicReferences.Count; i++)
            {
                if (m_musicReferences[i].emitter.IsPlaying())
                {
                    m_musicBeforeStackaBattle = m_musicReferences[i].id;
                    break;
                }
            }
            PlayMusic(MusicID.STACKA_BATTLE);
        }

        public void StopStackaBattleMusic()
        {
            // The battle ID must be cleared first, or the guard in PlayMusic would reject the
            // restore call below.
            if(m_currentMusicID == MusicID.STACKA_BATTLE)
            {
                m_currentMusicID = m_musicBeforeStackaBattle;
            }
            // If NONE was saved, PlayMusic still stops all music, so the result is silence unless
            // a reference is listed under NONE.
            PlayMusic(m_musicBeforeStackaBattle); 
        }

        public void Stop(MusicID p_id)
        {
            GetEmitter(p_id)?.Stop();
        }

        /// <summary>
        /// Changes MusicState on the emitter while it plays, without stopping or restarting it.
        /// </summary>
        public void ChangeState(MusicID p_id, int p_state)
        {
            GetEmitter(p_id)?.SetParameter("MusicState", p_state);
        }

        /// <summary>
        /// Stops each listed emitter whether or not it is playing, so every entry needs an emitter
        /// assigned.
        /// </summary>
        public void StopAllMusic()
        {
            for (int i = 0; i < m_musicReferences.Count; i++)
            {
                m_musicReferences[i].emitter.Stop();
            }
        }

        /// <summary>
        /// Linear search that returns the first match or null. Callers use ?. on the result, so an
        /// unknown ID does nothing.
        /// </summary>
        private StudioEventEmitter GetEmitter(MusicID p_id)
        {
            for (int i = 0; i < m_musicReferences.Count; i++)
            {
                if (m_musicReferences[i].id == p_id)
                {
                    return m_musicReferences[i].emitter;
                }
            }

            return null;
        }

        #endregion

        #region AmbienceReferences

        /// <summary>
        /// By default all other ambiences stop first. Pass false to layer this one over those
        /// already playing.
        /// </summary>
        public void PlayAmbience(AmbienceID p_id, bool p_stopAllOthers = true)
        {
            if (p_stopAllOthers)
            {
                StopAllAmbiences();
            }

            GetEmitter(p_id)?.Play();
        }

        public void Stop(AmbienceID p_id)
        {
            GetEmitter(p_id)?.Stop();
        }

        private StudioEventEmitter GetEmitter(AmbienceID p_id)
        {
            for (int i = 0; i < m_ambienceReferences.Count; i++)
            {
                if (m_ambienceReferences[i].id == p_id)
                {
                    return m_ambienceReferences[i].emitter;
                }
            }

            return null;
        }

        private void StopAllAmbiences()
        {
            for (int i = 0; i < m_ambienceReferences.Count; i++)
            {
                m_ambienceReferences[i].emitter.Stop();
            }
        }

        #endregion

        #region SnapshotReferences

        /// <summary>
        /// Snapshots are started and stopped through their own emitters, with the same first-match
        /// lookup used for music.
        /// </summary>
        public void Play(SnapshotID p_id)
        {
            GetEmitter(p_id)?.Play();
        }

        public void Stop(SnapshotID p_id)
        {
            GetEmitter(p_id)?.Stop();
        }

        private StudioEventEmitter GetEmitter(SnapshotID p_id)
        {
            for (int i = 0; i < m_snapshotReferences.Count; i++)
            {
                if (m_snapshotReferences[i].id == p_id)
                {
                    return m_snapshotReferences[i].emitter;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Marked Serializable so Unity can show and save these ID and emitter pairs in the inspector
    /// lists.
    /// </summary>
    [System.Serializable]
    public class MusicReference 
    {
        public MusicID id;
        public StudioEventEmitter emitter;
    }

    [System.Serializable]
    public class SnapshotReference 
    {
        public SnapshotID id;
        public StudioEventEmitter emitter;
    }

    [System.Serializable]
    public class AmbienceReference
    {
        public AmbienceID id;
        public StudioEventEmitter emitter;
    }
}
