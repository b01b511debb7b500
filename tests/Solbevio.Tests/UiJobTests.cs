using System.IO;
using FMOD.Studio;
using FMODUnity;
using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.InputSystem;
using Solbevio.Save;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The player's keys and windows over the game: time keys, the pause menu, the options and the language, the
    /// recipe and store windows.
    /// </summary>
    public class UiJobTests : EngineTest
    {
        /// <summary>
        /// The Game scene as the host builds it, a key past the loading fade, then left as the intro's end leaves it:
        /// the intro's cards gone, the start walls open, game time running, the trainer and the professor on the hub.
        /// </summary>
        private static void StartGame()
        {
            if (Assets.Loaded.Count == 0)
            {
                Assets.LoadAll(Assets.DataDir);
            }
            Program.RegisterScenes();
            SceneManager.LoadScene("Game");
            EngineLoop.Frames(30);
            Run("key <Keyboard>/k");

            foreach (Card l_card in CardsInBoardManager.Instance.GetCards())
            {
                l_card.Stackable.onReceiveStackable.RemoveAllListeners();
                l_card.RemoveCardsAttachedAndEndTasks();
                l_card.Despawn();
            }
            Object.FindObjectOfType<GameInitializer>().SetGameStartWallsState(false);
            GameTime.Instance.Initialize();
            IsSolbevioSelected.SELECTED = true;
            Tutorial.IN_INTRO = false;
            // The starter chosen, the intro's end blocks apply (saving comes on).
            TutorialManager.Instance.SetAfterSolbevioChoiceBlocks();
            CardCreator.Instance.Create(Assets.Get<CardDataConfig>("CRD_Professor"), new Vector3(-4f, 2f, 0f), 0f, 0f, true);
            CardCreator.Instance.Create(Assets.Get<CardDataConfig>("CRD_Trainer_2"), new Vector3(-2f, 2f, 0f), 0f, 0f, true);
            EngineLoop.Frames(30);
        }

        // Host commands; a command the host can't carry out ("! ...") fails the test.
        private static void Run(params string[] p_lines)
        {
            foreach (string l_line in p_lines)
            {
                StringWriter l_out = new StringWriter();
                Commands.Execute(l_line, l_out);
                Assert.DoesNotContain("! ", l_out.ToString());
            }
        }

        [Fact]
        public void PauseAndFastForwardKeysChangeGameSpeed()
        {
            StartGame();
            Assert.Equal(1f, GameTime.TimeScale);

            Run("key <Keyboard>/space");
            Assert.Equal(0f, GameTime.TimeScale);
            Run("key <Keyboard>/space");
            Assert.Equal(1f, GameTime.TimeScale);

            Run("key <Keyboard>/f");
            Assert.True(GameTime.TimeScale > 1f);
            Run("key <Keyboard>/f");
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void SystemMenuKeyOpensThePauseMenuWhoseSaveWritesTheSlotAndResumeCloses()
        {
            StartGame();
            SaveHandlerManager l_saves = SaveHandlerManager.Instance;
            Assert.False(l_saves.HasSave(l_saves.m_saveIndex));

            Run("key <Keyboard>/escape", "wait 1");
            Assert.True(UIManager.Instance.PauseUI.IsActive);
            Assert.Equal(0f, GameTime.TimeScale);

            Run("click PauseUI/SaveButton", "wait 2");
            Assert.True(l_saves.HasSave(l_saves.m_saveIndex));
            Assert.False(IsSaveLoading.IS_GAME_SAVING);

            Run("click PauseUI/ResumeButton", "wait 1");
            Assert.False(UIManager.Instance.PauseUI.IsActive);
            Assert.False(IsMenuOpen.MENU_OPEN);
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void LoweredMusicVolumeIsStoredAndSetOnTheMusicMixer()
        {
            VCA l_music = RuntimeManager.GetVCA("vca:/Music");
            l_music.getVolume(out float l_before, out _);
            try
            {
                Assert.True(Program.Setup());
                l_music.setVolume(1f);
                Run("wait 1", "click OptionsButton", "wait 1", "click OptionsUI/PreviousMusicVolumeButton");

                l_music.getVolume(out float l_volume, out _);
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
                StartGame();
                Run("key <Keyboard>/escape", "wait 1", "click PauseUI/OptionsButton", "wait 1", "click OptionsUI/NextLanguageButton");
                Assert.Equal("Spanish", I2.Loc.LocalizationManager.CurrentLanguage);

                // Back in the pause menu, Main menu asks to confirm.
                Run("click OptionsUI/BackButton", "wait 1", "click PauseUI/MainMenuButton", "wait 1");
                Assert.True(Prompt.Instance.Showing);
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
            StartGame();
            // The game starts with both windows shown.
            RecipesUI l_recipes = UIManager.Instance.RecipesUI;
            StoresUI l_stores = UIManager.Instance.StoresUI;
            Assert.True(l_recipes.IsActive);
            Assert.True(l_stores.IsActive);

            Run("key <Keyboard>/r", "key <Keyboard>/t", "wait 1");
            Assert.False(l_recipes.IsActive);
            Assert.False(l_stores.IsActive);
            Assert.Equal(UIAnimationType.LEAVE, l_recipes.EnableDisableAnimations.m_currentState);

            Run("key <Keyboard>/r", "key <Keyboard>/t", "wait 1");
            Assert.True(l_recipes.IsActive);
            Assert.True(l_stores.IsActive);
            Assert.Equal(UIAnimationType.ENTRY, l_stores.EnableDisableAnimations.m_currentState);
        }
    }
}
