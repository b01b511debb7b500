/*
 * These tests drive the Game scene through host commands (pointer moves, keys, clicks, waits) and
 * check the text that "show" prints, together with UI flags and the game time scale.
 * StartGameWithStarter puts a level-5 Emberling at (3, 0), the point that the inspect and Stack PC
 * tests aim at. The inspect checks expect game time stopped (scale 0) while the view is open and
 * back to 1 after it closes, and the Stackpedia checks expect it to stay at 0 until the pause menu
 * resumes.
 */
using Solbevio.Cards;
using Solbevio.Combat;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.UI;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// What the player reads on screen in the Game scene that the host builds, after the intro: a card's hover hint,
    /// the inspect view, the Stackpedia and the Stack PC.
    /// </summary>
    public class ScreenJobTests : GameSceneTest
    {
        /// <summary>
        /// The Game scene left as the intro's end leaves it (<see cref="GameSceneTest.StartGame"/>), then the starter
        /// that the intro gave (a pacified Emberling, level 5) on the hub.
        /// </summary>
        private static Card StartGameWithStarter()
        {
            StartGame();
            // The starter goes to (3, 0) at level 5, and the inspect test expects that level back
            // in the level text.
            Card l_starter = CardCreator.Instance.Create(Assets.Get<CardDataConfig>("BCD_Emberling"), null, true, new Vector3(3f, 0f, 0f), 0f, 0f, 5, false);
            // One second lets the card appear on the board before the pointer is moved over it.
            EngineLoop.RunSeconds(1f);
            return l_starter;
        }

        [Fact]
        public void PointerOverACardShowsItsHintAndLeavingHidesIt()
        {
            StartGameWithStarter();
            // This overload takes no owner argument; the wood card at (-3, 0) shows up titled
            // "Stick".
            CardCreator.Instance.Create(Assets.Get<CardDataConfig>("CRD_Wood"), new Vector3(-3f, 0f, 0f), 0f, 0f, false);
            EngineLoop.RunSeconds(1f);

            string l_over = Run("move -3 0", "wait 0.5", "show");
            Assert.True(UIManager.Instance.HoverHint.IsCardUnderHover);
            Assert.Contains("HoverHint/SimpleHint/SimpleCardTitleTMP: Stick\n", l_over);
            Assert.Contains("HoverHint/SimpleHint/SimpleCardDescriptionTMP: A dry stick.\n", l_over);

            string l_away = Run("move 0 -3", "wait 0.5", "show");
            Assert.False(UIManager.Instance.HoverHint.IsCardUnderHover);
            // Quoted "Stick" occurrences are removed before the check, so only an unquoted text
            // line ending in Stick fails it.
            Assert.DoesNotContain("Stick\n", l_away.Replace("\"Stick\"", ""));
        }

        [Fact]
        public void AWindowShownAgainWhileItIsShownRunsTheAfterActionOfThatShow()
        {
            StartGame();
            Run("key <Keyboard>/escape", "wait 1");
            Assert.True(UIManager.Instance.PauseUI.IsActive);
            bool l_ran = false;
            // Show is called on a window that is already shown; the flag is checked straight after
            // the call, with no wait, so the after-action has to run during the call.
            UIManager.Instance.PauseUI.Show(false, () => l_ran = true);
            Assert.True(l_ran);
        }

        [Fact]
        public void RightClickOnACreatureInspectsItsLevelAndStatsAndAnotherCloses()
        {
            Card l_starter = StartGameWithStarter();

            string l_inspect = Run("move 3 0", "key <Mouse>/rightButton", "wait 1", "show");
            Assert.True(UIManager.Instance.InspectCardUI.IsActive);
            Assert.Same(l_starter.CardBehavior, UIManager.Instance.InspectCardUI.CurrentCardBehaviour);
            // Game time stays stopped while the inspect view is open.
            Assert.Equal(0f, GameTime.TimeScale);
            Assert.Contains("InspectCardUI/StaticHint/SolbevioHint/CardTitleTMP: Emberling\n", l_inspect);
            // The expected text has two spaces before the level, and the match is exact.
            Assert.Contains("InspectCardUI/StaticHint/SolbevioHint/SolbevioLevelTMP:  5\n", l_inspect);
            // Its stats as its fighter has them (a rarity rolls them).
            Fighter l_fighter = l_starter.Fighter;
            Assert.Contains("InspectCardUI/StaticHint/SolbevioHint/SolbevioHealthTMP: " + l_fighter.CurrentHealth + "/" + l_fighter.CurrentMaxHealth + "\n", l_inspect);
            Assert.Contains("InspectCardUI/StaticHint/SolbevioHint/SolbevioAttackTMP: " + l_fighter.GetFighterData().attributes.attack + "\n", l_inspect);

            // The view takes the closing right click once its opening lock has passed.
            string l_closed = Run("wait 2", "key <Mouse>/rightButton", "wait 2", "show");
            Assert.False(UIManager.Instance.InspectCardUI.IsActive);
            Assert.Equal(1f, GameTime.TimeScale);
            Assert.DoesNotContain("InspectCardUI", l_closed);
        }

        [Fact]
        public void PauseMenuStackpediaListsTheStarterAndItsCloseButtonShutsTheBook()
        {
            StartGameWithStarter();

            string l_book = Run("key <Keyboard>/escape", "wait 1", "click PauseUI/StackpediaButton", "wait 2", "show");
            Assert.True(Stackpedia.Open);
            Assert.Contains("StackpediaPage/Entry0/SolbevioNameTMP: Emberling\n", l_book);
            // The counts are expected as 1 of 5 entries seen and 0 of 5 captured.
            Assert.Contains("Stackpedia/SeenQTDTMP: 1/5\n", l_book);
            Assert.Contains("Stackpedia/CapturedQTDTMP: 0/5\n", l_book);

            string l_closed = Run("click StackpediaPage/CloseButton", "wait 2", "show");
            Assert.False(Stackpedia.Open);
            Assert.DoesNotContain("SeenQTDTMP", l_closed);
            Assert.True(UIManager.Instance.PauseUI.IsActive);
        }

        [Fact]
        public void PauseMenuStackpediaClosedKeepsGameTimeStoppedUntilTheMenuResumes()
        {
            StartGame();

            // Closing the book returns to the pause menu, which still holds game time at 0.
            Run("key <Keyboard>/escape", "wait 1", "click PauseUI/StackpediaButton", "wait 2", "click StackpediaPage/CloseButton", "wait 2");
            Assert.True(UIManager.Instance.PauseUI.IsActive);
            Assert.Equal(0f, GameTime.TimeScale);

            Run("click PauseUI/ResumeButton", "wait 1");
            Assert.Equal(1f, GameTime.TimeScale);
        }

        [Fact]
        public void ScreenFadeShownAgainWhileFadingOutStaysOverTheScreen()
        {
            StartGame();
            UIScreenFade.Instance.Show(0.2f);
            Run("wait 1");

            UIScreenFade.Instance.FadeOut(0.5f);
            Run("wait 0.1");
            // The fade is shown again 0.1 s into a 0.5 s fade-out.
            UIScreenFade.Instance.Show(0.2f);
            // After a further second, longer than the whole fade-out, the fade's text line must
            // still be in the dump.
            Assert.Contains("UIScreenFade/FadeImage/Text: ", Run("wait 1", "show"));
        }

        [Fact]
        public void CreatureDroppedInTheStackPcShowsInItsSlotWhileThePcKeyHasItOpen()
        {
            Card l_starter = StartGameWithStarter();
            CardCreator.Instance.CreateTent(new Vector3(-3f, -2f, 0f));
            EngineLoop.RunSeconds(1f);

            Run("key <Keyboard>/p", "wait 1");
            Assert.True(UIManager.Instance.StackPcUI.IsOpen);
            // The drag starts at the starter's point (3, 0) and ends on the slot named in the
            // command.
            string l_stored = Run("drag 3 0 StackPcSlot0", "wait 1", "show");
            // A creature stored in the PC has its card deactivated on the board.
            Assert.False(l_starter.gameObject.activeSelf);
            Assert.Contains("StackPcSlot0/CardGroup/CardNameTMP: Emberling\n", l_stored);
            Assert.Contains("StackPcSlot0/CardGroup/SolbevioData/LevelText: 5\n", l_stored);

            string l_closed = Run("key <Keyboard>/p", "wait 1", "show");
            Assert.False(UIManager.Instance.StackPcUI.IsOpen);
            // Once the P key closes the PC, its slot texts leave the dump.
            Assert.DoesNotContain("StackPcSlot0", l_closed);
        }
    }
}
