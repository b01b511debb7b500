/*
 * Runs full game scenarios on the scene the host builds. The tests mostly send text commands such
 * as wait, click, key, press, move, drag and show through Run, then read back UI text, time,
 * camera or audio state. ShortDays shortens each day to two seconds by reflection and puts coins
 * on the board, so a day's end comes within a short wait without the out-of-cards case. Tests that
 * change process-wide state, such as the screen resolution, stderr or the current language, put it
 * back in a finally block. Some tests start from the menu through Program.Setup instead of
 * StartGame.
 */
using System;
using System.IO;
using FMODUnity;
using Solbevio.Core;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.Save;
using Solbevio.UI;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// What the menus and the HUD set out to do: autosave, reset save, the save error, the options' labels and UI
    /// scale, the day banner and clock, the time keys through the intro, the camera, the music and the wishlist.
    /// </summary>
    public class SettingsJobTests : GameSceneTest
    {
        // Days of a few seconds, so that day ends come within a short wait; coins on the board, so the player is not
        // out of cards.
        private static void ShortDays()
        {
            // m_secondsInDay is private. With 2-second days, a wait of 2.5 seconds crosses exactly
            // one day's end.
            SetField(GameTime.Instance, "m_secondsInDay", 2f);
            for (int i = 0; i < 3; i++)
            {
                // Coins are placed at x = 2, 3.5 and 5 on a single row at y = -3.
                NewCard("CRD_Coin", 2f + i * 1.5f, -3f);
            }
        }

        [Fact]
        public void EverySecondDayEndAutosavesTheSlotShowsTheIndicatorAndLoadsIntoTheNextDay()
        {
            StartGame(true);
            SaveHandlerManager l_saves = SaveHandlerManager.Instance;
            ShortDays();

            // The first day's end starts day 2 but writes no save yet; the autosave comes at every
            // second day's end.
            Run("wait 2.5");
            Assert.Equal(2, GameTime.Instance.CurrentDay);
            Assert.False(l_saves.HasSave(l_saves.m_saveIndex));

            // Two more seconds reach the second day's end and day 3, which writes the slot. show
            // returns the on-screen texts, and the indicator is among them.
            string l_shown = Run("wait 2", "show");
            Assert.Equal(3, GameTime.Instance.CurrentDay);
            Assert.True(l_saves.HasSave(l_saves.m_saveIndex));
            Assert.Contains("AutoSaveUI/Text: Auto-save", l_shown);

            // Loaded, the autosave starts the day that followed the day's end.
            SceneManager.LoadScene("Game");
            // Thirty frames give the loaded scene time to set itself up before keys are sent.
            EngineLoop.Frames(30);
            Run("key <Keyboard>/k", "wait 1");
            Assert.Equal(3, GameTime.Instance.CurrentDay);
            // Less than one second into the day, after a one-second wait, shows that the loaded
            // day started from its beginning.
            Assert.True(GameTime.Instance.ElapsedSecondsInDay < 1f);
        }

        [Fact]
        public void NewDayShowsTheBannerAndTheClockDay()
        {
            StartGame(true);
            ShortDays();

            // A wait of 2.5 seconds crosses one day's end, and both the banner and the clock then
            // show day 2.
            string l_shown = Run("wait 2.5", "show");
            Assert.Contains("ScreenText/TextTMP: Day 2", l_shown);
            Assert.Contains("TimeUI/CurrentDayTMP: 2", l_shown);
        }

        [Fact]
        public void ThirdDayOpensTheWishlistAndPausesTimeUntilKeepPlaying()
        {
            StartGame(true);
            ShortDays();

            // Five seconds cross two day ends into day 3, which opens the wishlist and sets the
            // time scale to 0.
            Run("wait 5");
            Assert.Equal(3, GameTime.Instance.CurrentDay);
            Assert.True(UIManager.Instance.WishlistUI.IsActive);
            Assert.Equal(0f, GameTime.TimeScale);

            // The keep-playing button closes the wishlist and sets the time scale back to 1.
            Run("click WishlistUI/KeepPlayingButton", "wait 1");
            Assert.False(UIManager.Instance.WishlistUI.IsActive);
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void ResetSaveInThePauseMenuDeletesTheSlotAndStartsTheIntroAgain()
        {
            StartGame(true);
            SaveHandlerManager l_saves = SaveHandlerManager.Instance;
            // Escape opens the pause menu, and its save button writes the slot so there is a save
            // to reset.
            Run("key <Keyboard>/escape", "wait 1", "click PauseUI/SaveButton", "wait 2");
            Assert.True(l_saves.HasSave(l_saves.m_saveIndex));

            // The reset asks for confirmation before it deletes anything.
            Run("click PauseUI/ResetSaveButton", "wait 1", "click Prompt/ConfirmButton", "wait 3");
            Assert.False(l_saves.HasSave(l_saves.m_saveIndex));
            Assert.True(Tutorial.IN_INTRO);
            // The intro deals its first professor card again.
            Assert.Single(OnBoard("CRD_Professor_Intro1"));
        }

        [Fact]
        public void SaveThatCannotBeWrittenShowsTheErrorPrompt()
        {
            StartGame(true);
            SaveHandlerManager l_saves = SaveHandlerManager.Instance;
            // The slot's file can't be replaced: a folder stands at its path.
            Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "Save" + l_saves.m_saveIndex + ".es3"));

            Run("key <Keyboard>/escape", "wait 1", "click PauseUI/SaveButton", "wait 2");
            Assert.True(Prompt.Instance.Showing);
            // Only the start of the error text is checked, through its prefix.
            Assert.StartsWith("The game could not be saved", SceneWiring.Find("Prompt/Text").GetComponent<TMP_Text>().text);
        }

        [Fact]
        public void IntroLocksTheTimeKeysAndItsEndUnlocksThem()
        {
            // Setup starts from the menu, so the intro runs as it does for a new game.
            Assert.True(Program.Setup());
            Run("wait 1", "click NewGameButton", "wait 0.5", "click SaveSlot1/SlotButton", "wait 3", "key <Keyboard>/space", "wait 1");
            // Past the welcome and the trainer choice dialogs (a click each line).
            Run("click 0 3", "wait 0.5", "click 0 3", "wait 0.5", "click 0 3", "wait 0.5");
            Assert.True(Tutorial.IN_INTRO);
            // The current scale is kept to check that neither space nor f changes it during the
            // intro.
            float l_scale = GameTime.TimeScale;
            Run("key <Keyboard>/space", "key <Keyboard>/f");
            Assert.Equal(l_scale, GameTime.TimeScale);

            // Moving the tutorial past the choice blocks lifts the lock, and space then pauses
            // time to 0.
            TutorialManager.Instance.SetAfterSolbevioChoiceBlocks();
            Run("key <Keyboard>/space");
            Assert.Equal(0f, GameTime.TimeScale);
        }

        [Fact]
        public void AfterTheIntroTheCameraPansZoomsAndIsDraggedByTheBoard()
        {
            StartGame(true);
            Camera l_cam = Camera.main;
            Vector3 l_start = l_cam.transform.position;

            // Holding d for half a second pans the camera right by more than one unit.
            Run("press <Keyboard>/d", "wait 0.5", "release <Keyboard>/d", "wait 1");
            float l_panned = l_cam.transform.position.x;
            Assert.True(l_panned > l_start.x + 1f);

            // A drag on the empty board, just after the pointer left the trainer, moves the view against the pointer.
            Run("move -2 2", "drag 6 -4 7 -4", "wait 1");
            // Dragging from x 6 to x 7 moves the camera one unit left, checked to one decimal
            // place.
            Assert.Equal(l_panned - 1f, l_cam.transform.position.x, 1);

            // A scroll input zooms the camera to an orthographic size of 4.
            Run("key <Mouse>/scroll/y", "wait 1");
            Assert.Equal(4f, l_cam.orthographicSize, 1);
        }

        [Fact]
        public void ADragReleasedWhileCameraInputsAreOffNoLongerMovesTheCamera()
        {
            StartGame(true);
            Camera l_cam = Camera.main;

            // A drag on the empty board; the button is released while camera inputs are off (as a tutorial step does).
            Run("move -2 2", "move 6 -4", "press <Mouse>/leftButton", "wait 0.5");
            // Camera inputs go off while the button is still held, so the release happens while
            // they are off.
            CameraBehaviour.Instance.DisableInputs();
            Run("release <Mouse>/leftButton", "wait 0.5");
            CameraBehaviour.Instance.EnableInputs();
            Vector3 l_released = l_cam.transform.position;

            // Moving the pointer afterwards does not pan: x stays where the release left it.
            Run("move 3 -4", "wait 1");
            Assert.Equal(l_released.x, l_cam.transform.position.x, 1);
        }

        [Fact]
        public void WindBlowsWithTheGameSpeed()
        {
            StartGame(true);
            Solbevio.VFX.WindController l_wind = UnityEngine.Object.FindObjectOfType<Solbevio.VFX.WindController>();
            // m_windMaterial is private, so it is read by reflection.
            Material l_material = (Material)typeof(Solbevio.VFX.WindController).GetField("m_windMaterial", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(l_wind);
            Assert.Equal(1f, l_material.GetFloat("_TimeScale"));

            // f speeds time up, and the material's _TimeScale follows the new time scale above 1.
            Run("key <Keyboard>/f");
            Assert.Equal(GameTime.TimeScale, l_material.GetFloat("_TimeScale"));
            Assert.True(l_material.GetFloat("_TimeScale") > 1f);
            Run("key <Keyboard>/space");
            // Space pauses time, and the wind's time scale drops to 0 with it.
            Assert.Equal(0f, l_material.GetFloat("_TimeScale"));
        }

        [Fact]
        public void CameraViewIsLetterboxedOnAScreenTallerThanTheGame()
        {
            StartGame(true);
            FullScreenMode l_mode = Screen.fullScreenMode;
            try
            {
                // The player's window is resized to 5:4.
                Screen.SetResolution(1280, 1024, FullScreenMode.Windowed);
                Run("frames 3");
                // Worked: a 1280-wide view at 16:9 is 720 pixels tall, and (1024 - 720) / 2 = 152
                // pixels are left as a bar above and below it.
                Assert.Equal(new Rect(0f, 152f, 1280f, 720f), Camera.main.pixelRect);
            }
            finally
            {
                // Setting back 1920x1080 in the earlier mode keeps the changed window size out of
                // other tests.
                Screen.SetResolution(1920, 1080, l_mode);
                Run("frames 3");
            }
        }

        [Fact]
        public void MissionRewardsShakeTheCamera()
        {
            StartGame(true);
            // The professor's first mission (as a day's end deals it) asks for an HP skewer.
            MissionManager.Instance.CreateMission(Assets.Get<SO.MissionDataConfig>("MIS_FirstMission"), new Vector3(-3f, -1f, 0f));
            EngineLoop.RunSeconds(1f);
            Cards.Card l_mission = Assert.Single(OnBoard("CRD_Mission"));

            Drag(NewCard("CRD_HpSkewer", 3f, 0f), l_mission);
            // m_shakeCoroutine is private; a non-null value means a shake is running.
            System.Reflection.FieldInfo l_shake = typeof(CameraBehaviour).GetField("m_shakeCoroutine", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            bool l_shaken = false;
            // The loop polls one frame at a time for up to 600 frames and stops at the first
            // shake, so a short shake is not missed between checks.
            for (int i = 0; i < 600 && !l_shaken; i++)
            {
                EngineLoop.Frames(1);
                l_shaken = l_shake.GetValue(CameraBehaviour.Instance) != null;
            }
            Assert.True(l_shaken);
        }

        [Fact]
        public void MenuPlaysTitleMusicAndClicksAndTheGameItsHubMusic()
        {
            TextWriter l_stderr = Console.Error;
            StringWriter l_log = new StringWriter();
            // FMOD play and stop calls show up in stderr, which is swapped for a StringWriter so
            // the test can read them.
            Console.SetError(l_log);
            // As at launch, before any game has loaded.
            IsSaveLoading.IS_GAME_LOADED = false;
            try
            {
                Assert.True(Program.Setup());
                Assert.True(SceneWiring.Find("TitleMusic").GetComponent<StudioEventEmitter>().IsPlaying());
                Run("wait 1", "click OptionsButton", "wait 1");
                Assert.Contains("[FMOD] play event:/UI/Click", l_log.ToString());

                Run("click OptionsUI/BackButton", "wait 1", "click NewGameButton", "wait 0.5");
                // Splitting on the click event gives the number of clicks so far plus one; the
                // test only compares whether that count grows.
                int l_clicks = l_log.ToString().Split("event:/UI/Click").Length;
                Run("click SaveSlot1/SlotButton", "wait 3");
                Assert.True(l_log.ToString().Split("event:/UI/Click").Length > l_clicks);
                Assert.True(SceneWiring.Find("AudioManager/Music_HUB").GetComponent<StudioEventEmitter>().IsPlaying());
                Assert.True(SceneWiring.Find("AudioManager/Ambience_HUB").GetComponent<StudioEventEmitter>().IsPlaying());
                // Entering the game stopped the title music.
                Assert.Contains("[FMOD] stop event:/Music/TITLE", l_log.ToString());

                // In the game, the professor's first dialog sounds as it opens, and its skip button clicks.
                l_clicks = l_log.ToString().Split("event:/UI/Click").Length;
                Run("key <Keyboard>/space", "wait 1", "click DialogUI/SkipButton", "wait 1");
                Assert.Contains("[FMOD] play event:/UI/DialogAppear", l_log.ToString());
                Assert.True(l_log.ToString().Split("event:/UI/Click").Length > l_clicks);
            }
            finally
            {
                // Stderr is put back even when an assertion fails, so later tests write to the
                // real console.
                Console.SetError(l_stderr);
            }
        }

        [Fact]
        public void MenuOptionsChangeTheLanguageShowTheirLabelsAndScaleTheScreens()
        {
            // The current language is process-wide, so it is saved here and restored in finally.
            string l_before = I2.Loc.LocalizationManager.CurrentLanguage;
            try
            {
                Assert.True(Program.Setup());
                Run("wait 1", "click OptionsButton", "wait 1");
                // Before any change, the option labels are in English.
                Assert.Equal("No", SceneWiring.Find("OptionsUI/CurrentVSyncLocalize").GetComponent<TMP_Text>().text);
                Assert.Equal("Fullscreen", SceneWiring.Find("OptionsUI/CurrentFullscreenLocalize").GetComponent<TMP_Text>().text);

                // One step each: the next language is Spanish, and the next UI scale is 1.05.
                Run("click OptionsUI/NextLanguageButton", "click OptionsUI/NextUIScaleButton", "wait 1");
                Assert.Equal("Español", SceneWiring.Find("OptionsUI/CurrentLanguageText").GetComponent<TMP_Text>().text);
                Assert.Equal("Pantalla completa", SceneWiring.Find("OptionsUI/CurrentFullscreenLocalize").GetComponent<TMP_Text>().text);
                // The canvas scale shows the new UI scale, compared to three decimal places.
                Assert.Equal(1.05f, SceneWiring.Find("Canvas").transform.localScale.x, 3);
            }
            finally
            {
                I2.Loc.LocalizationManager.CurrentLanguage = l_before;
            }
        }
    }
}
