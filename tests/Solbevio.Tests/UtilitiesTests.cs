/*
 * Three engine-level checks, each spawning only the component it tests rather than a game scene.
 * Private fields are set through SetField in the spawn callback. The viewport test changes the
 * screen and CurrentResolution, and its finally block restores both for later tests.
 */
using Solbevio.Core;
using Solbevio.Save;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// Steam with no client, the letterboxed viewport and the dialog typewriter.
    /// </summary>
    public class UtilitiesTests : EngineTest
    {
        [Fact]
        public void WithoutASteamClientSteamStaysOffAndAchievementsAreNotSaved()
        {
            SaveHandlerManager l_save = Spawn<SaveHandlerManager>();
            AchievementsManager l_achievements = Spawn<AchievementsManager>(l_a => SetField(l_a, "m_enableAchievements", false));

            // Reading it again keeps the one manager: no second start of the Steam API.
            Assert.False(SteamManager.Initialized);
            Assert.False(SteamManager.Initialized);
            Assert.Single(Object.FindObjectsByType<SteamManager>(FindObjectsSortMode.None));

            l_achievements.Save();
            Assert.False(l_save.HasAchievementsSave());
            // With Steam off, reading a stat gives 0.
            Assert.Equal(0, SteamManager.GetAchievementStat("ACH_FIRST_CAPTURE"));
        }

        [Fact]
        public void ViewportIsLetterboxedOrPillarboxedToTheTargetAspect()
        {
            // The target is 1920x1080 (16:9).
            CurrentResolution.CURRENT_RESOLUTION = new Resolution { width = 1920, height = 1080 };
            Screen.SetResolution(1280, 1024, FullScreenMode.Windowed);

            try
            {
                Camera l_camera = Spawn<AspectRatioEnforcer>().GetComponent<Camera>();
                EngineLoop.Frames(3);
                // A 1280x1024 screen is narrower than 16:9, so the width stays 1280 and the height
                // is 1280*9/16 = 720, centred (1024-720)/2 = 152 px up.
                Assert.Equal(new Rect(0, 152, 1280, 720), l_camera.pixelRect);

                // A screen change is picked up on the next frames.
                Screen.SetResolution(2560, 1080, FullScreenMode.Windowed);
                EngineLoop.Frames(3);
                // A 2560x1080 screen is wider, so the height stays 1080 and the width is 1080*16/9
                // = 1920, centred (2560-1920)/2 = 320 px in.
                Assert.Equal(new Rect(320, 0, 1920, 1080), l_camera.pixelRect);
            }
            finally
            {
                Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
                CurrentResolution.CURRENT_RESOLUTION = default;
            }
        }

        [Fact]
        public void TypewriterPausesAfterASentenceAndSkippingRunsWithoutPauses()
        {
            TextMeshProUGUI l_text = new GameObject("Dialog").AddComponent<TextMeshProUGUI>();
            // Six characters; the first sentence, "Hi.", is three.
            l_text.text = "Hi. Yo";
            UITypewriterEffect l_writer = Spawn<UITypewriterEffect>(l_w => SetField(l_w, "m_text", l_text));
            int l_finished = 0;

            l_writer.PlayWriteText(() => l_finished++);
            // The loop is capped at 30 frames so a stalled writer fails the assert instead of
            // hanging.
            for (int i = 0; i < 30 && l_text.maxVisibleCharacters < 3; i++)
            {
                EngineLoop.Frame();
            }

            Assert.Equal(3, l_text.maxVisibleCharacters);
            // During the sentence pause the writer reports not writing, and two more frames reveal
            // nothing.
            Assert.False(l_writer.IsWriting);
            EngineLoop.Frames(2);
            Assert.Equal(3, l_text.maxVisibleCharacters);

            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(6, l_text.maxVisibleCharacters);
            Assert.Equal(1, l_finished);
            Assert.False(l_writer.IsAnimating);

            l_writer.PlayWriteText(() => l_finished++);
            // Skipping reveals all six characters and runs the callback once more, bringing the
            // count to 2.
            l_writer.SkipWriteText();
            EngineLoop.Frames(4);
            Assert.Equal(6, l_text.maxVisibleCharacters);
            Assert.Equal(2, l_finished);
        }
    }
}
