/*
 * Checks the AudioManager: each test builds one with NewAudioManager, which sets its config, music
 * list and evolution emitter by field name, then drives it and reads either the play lines written
 * to Console.Error or the emitters' playing state. One test gates one-shots on the static
 * IsSaveLoading.IS_GAME_LOADED flag; the other has a battle track take over the current track and
 * hand it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FMODUnity;
using Solbevio.Audio;
using Solbevio.Utilities;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The AudioManager over FMOD: one-shots behind the loading gate, one music track at a time and the battle override.
    /// </summary>
    public class AudioTests : EngineTest
    {
        /// <summary>
        /// A fresh GameObject named after the path carries an emitter for that path, so its play
        /// line and IsPlaying state tell it apart from other tracks.
        /// </summary>
        private static StudioEventEmitter Emitter(string p_path)
        {
            StudioEventEmitter l_emitter = new GameObject(p_path).AddComponent<StudioEventEmitter>();
            l_emitter.EventReference = new EventReference { Path = p_path };
            return l_emitter;
        }

        private static AudioManager NewAudioManager(params (MusicID, StudioEventEmitter)[] p_music)
        {
            GeneralAudioConfig l_config = Asset<GeneralAudioConfig>("GeneralAudioConfig");
            // Writes Buff's auto-property backing field so playing SFX.Buff has an event to fire.
            SetField(l_config, "<Buff>k__BackingField", new EventReference { Path = "event:/SFX/Buff" });
            List<MusicReference> l_music = new List<MusicReference>();
            foreach ((MusicID l_id, StudioEventEmitter l_emitter) in p_music)
            {
                l_music.Add(new MusicReference { id = l_id, emitter = l_emitter });
            }

            return Spawn<AudioManager>(l_a =>
            {
                SetField(l_a, "m_audioConfig", l_config);
                SetField(l_a, "m_musicReferences", l_music);
                SetField(l_a, "m_evolutionSequenceEmitter", Emitter("event:/Music/Evolution"));
            });
        }

        [Fact]
        public void OneShotsWaitForTheLoadedGameUnlessTheyAreMenuSounds()
        {
            AudioManager l_audio = NewAudioManager();
            TextWriter l_stderr = Console.Error;
            StringWriter l_log = new StringWriter();
            // Swapping standard error for a StringWriter lets the play lines be read back; the
            // original is kept for the finally block.
            Console.SetError(l_log);

            try
            {
                // With the game not loaded, the positional Play must leave no trace of the event,
                // while the overload passing true still plays it.
                IsSaveLoading.IS_GAME_LOADED = false;
                l_audio.Play(SFX.Buff, Vector3.one);
                Assert.DoesNotContain("event:/SFX/Buff", l_log.ToString());

                l_audio.Play(SFX.Buff, true);
                Assert.Contains("[FMOD] play event:/SFX/Buff", l_log.ToString());

                IsSaveLoading.IS_GAME_LOADED = true;
                // Emptying the log makes the final check see only the lines from the two calls
                // after loading.
                l_log.GetStringBuilder().Clear();
                l_audio.Play(SFX.Buff, Vector3.one);
                l_audio.Play(SFX.Debuff);

                // The event without a reference (Debuff) plays nothing.
                Assert.Equal("[Log] [FMOD] play event:/SFX/Buff", l_log.ToString().Trim());
            }
            finally
            {
                Console.SetError(l_stderr);
                // The flag is static, so it goes back to false even when an assertion fails.
                IsSaveLoading.IS_GAME_LOADED = false;
            }
        }

        [Fact]
        public void BattleMusicOverridesTheTrackAndGivesItBack()
        {
            StudioEventEmitter l_hub = Emitter("event:/Music/Hub");
            StudioEventEmitter l_forest = Emitter("event:/Music/Forest");
            StudioEventEmitter l_battle = Emitter("event:/Music/StackaBattle");
            AudioManager l_audio = NewAudioManager((MusicID.HUB, l_hub), (MusicID.ROUTE_FOREST, l_forest), (MusicID.STACKA_BATTLE, l_battle));

            l_audio.PlayMusic(MusicID.HUB);
            l_audio.ChangeState(MusicID.HUB, 1);
            Assert.True(l_hub.IsPlaying());
            l_hub.EventInstance.getParameterByName("MusicState", out float l_state);
            Assert.Equal(1f, l_state);

            // During the battle other tracks are refused; its end brings back the track from before.
            l_audio.PlayStackaBattleMusic();
            l_audio.PlayMusic(MusicID.ROUTE_FOREST);
            Assert.True(l_battle.IsPlaying());
            Assert.False(l_hub.IsPlaying() || l_forest.IsPlaying());

            l_audio.StopStackaBattleMusic();
            Assert.True(l_hub.IsPlaying());
            Assert.False(l_battle.IsPlaying());

            // After the battle a new track is accepted again and replaces the hub track, so one
            // track plays at a time.
            l_audio.PlayMusic(MusicID.ROUTE_FOREST);
            Assert.True(l_forest.IsPlaying());
            Assert.False(l_hub.IsPlaying());
        }
    }
}
