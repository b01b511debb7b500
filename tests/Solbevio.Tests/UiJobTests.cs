/*
 * Each test drives the game through host commands passed to Run, after StartGame(true) or
 * Program.Setup() builds the scene. It then checks global flags such as GameTime.TimeScale,
 * IsMenuOpen.MENU_OPEN and IsSaveLoading.IS_GAME_SAVING, along with each window's IsActive. Waits
 * between commands give menus and animations frames to finish before the asserts. The music mixer
 * volume and the current language belong to the whole process, so the tests that change them put
 * them back in finally blocks.
 */
using FMOD.Studio;
using FMODUnity;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.UI;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The player's keys and windows over the game: time keys, the pause menu, the options and the language, the
    /// recipe and store windows.
    /// </summary>
    public class UiJobTests : GameSceneTest
    {
        [Fact]
        public void PauseAndFastForwardKeysChangeGameSpeed()
        {
            StartGame(true);
            Assert.Equal(1f, GameTime.TimeScale);

            // Space toggles pause: two presses take the scale from 1 to 0 and back to 1.
            Run("key <Keyboard>/space");
            Assert.Equal(0f, GameTime.TimeScale);
            Run("key <Keyboard>/space");
            Assert.Equal(1f, GameTime.TimeScale);

            // The test does not pin the fast-forward factor, only that it is above 1 and that a
            // second press restores 1.
            Run("key <Keyboard>/f");
            Assert.True(GameTime.TimeScale > 1f);
            Run("key <Keyboard>/f");
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void SystemMenuKeyOpensThePauseMenuWhoseSaveWritesTheSlotAndResumeCloses()
        {
            StartGame(true);
            SaveHandlerManager l_saves = SaveHandlerManager.Instance;
            // The fresh game's slot has no save yet, so the later true can only come from the Save
            // click.
            Assert.False(l_saves.HasSave(l_saves.m_saveIndex));

            Run("key <Keyboard>/escape", "wait 1");
            Assert.True(UIManager.Instance.PauseUI.IsActive);
            // Opening the pause menu also stops game time.
            Assert.Equal(0f, GameTime.TimeScale);

            Run("click PauseUI/SaveButton", "wait 2");
            Assert.True(l_saves.HasSave(l_saves.m_saveIndex));
            // The two-second wait lets the save run to its end, which the cleared saving flag
            // shows.
            Assert.False(IsSaveLoading.IS_GAME_SAVING);

            Run("click PauseUI/ResumeButton", "wait 1");
            Assert.False(UIManager.Instance.PauseUI.IsActive);
            Assert.False(IsMenuOpen.MENU_OPEN);
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void LoweredMusicVolumeIsStoredAndSetOnTheMusicMixer()
        {
            // The VCA's volume is read first so the finally block can restore it for later tests.
            VCA l_music = RuntimeManager.GetVCA("vca:/Music");
            l_music.getVolume(out float l_before, out _);
            try
            {
                Assert.True(Program.Setup());
                // Starting from 1, one press of the previous-volume button lowers it to 0.9.
                l_music.setVolume(1f);
                Run("wait 1", "click OptionsButton", "wait 1", "click OptionsUI/PreviousMusicVolumeButton");

                l_music.getVolume(out float l_volume, out _);
                // Three decimal places of precision absorb float rounding in the mixer and in
                // PlayerPrefs.
                Assert.Equal(0.9f, l_volume, 3);
                Assert.Equal(0.9f, PlayerPrefs.GetFloat(PlayerPrefsKeys.MUSIC_VOLUME_KEY), 3);
            }
            finally
            {
                l_music.setVolume(l_before);
            }
        }

        [Fact]
        public void NextLanguageInOptionsShowsThePromptInSpanish()
        {
            string l_before = I2.Loc.LocalizationManager.CurrentLanguage;
            try
            {
                StartGame(true);
                Run("key <Keyboard>/escape", "wait 1", "click PauseUI/OptionsButton", "wait 1", "click OptionsUI/NextLanguageButton");
                Assert.Equal("Spanish", I2.Loc.LocalizationManager.CurrentLanguage);

                // Back in the pause menu, Main menu asks to confirm.
                Run("click OptionsUI/BackButton", "wait 1", "click PauseUI/MainMenuButton", "wait 1");
                Assert.True(Prompt.Instance.Showing);
                // The confirm button's text comes out in Spanish, so the language change reaches
                // the prompt shown afterwards.
                Assert.Equal("Sí", SceneWiring.Find("Prompt/ConfirmButton/Text").GetComponent<TMP_Text>().text);
            }
            finally
            {
                I2.Loc.LocalizationManager.CurrentLanguage = l_before;
            }
        }

        [Fact]
        public void RecipesAndStoresKeysCloseAndReopenTheirWindows()
        {
            StartGame(true);
            // The game starts with both windows shown.
            RecipesUI l_recipes = UIManager.Instance.RecipesUI;
            StoresUI l_stores = UIManager.Instance.StoresUI;
            Assert.True(l_recipes.IsActive);
            Assert.True(l_stores.IsActive);

            Run("key <Keyboard>/r", "key <Keyboard>/t", "wait 1");
            Assert.False(l_recipes.IsActive);
            Assert.False(l_stores.IsActive);
            // The recipes window is inactive and left in its LEAVE animation state.
            Assert.Equal(UIAnimationType.LEAVE, l_recipes.EnableDisableAnimations.m_currentState);

            Run("key <Keyboard>/r", "key <Keyboard>/t", "wait 1");
            Assert.True(l_recipes.IsActive);
            Assert.True(l_stores.IsActive);
            // The stores window is active again, in its ENTRY state.
            Assert.Equal(UIAnimationType.ENTRY, l_stores.EnableDisableAnimations.m_currentState);
        }
    }
}
