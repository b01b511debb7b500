using System.Globalization;
using System.IO;
using Solbevio.Cards;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.InputSystem;
using Solbevio.SO;
using Solbevio.UI;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The tutorial's steps as the player meets them, and the player's keys and pointer on the backpack and the Stack
    /// PC.
    /// </summary>
    public class TutorialJobTests : GameSceneTest
    {
        [Fact]
        public void NewGameOpensWithTheWelcomeThenTheTrainerChoiceDialog()
        {
            LoadGameScene();

            // The pointer off the cards, so no card's hint shows.
            Assert.Contains("DialogTMP: Welcome to the world of Solbevios!", Run("move 5 4", "wait 3", "key <Keyboard>/k", "show"));
            Assert.Contains("DialogTMP: I am the Professor.", Run("click 0 3", "wait 0.5", "show"));
            Assert.Contains("DialogTMP: Who are you? Drag your trainer onto me.", Run("click 0 3", "wait 0.5", "show"));
            Run("click 0 3", "wait 0.5");
            Assert.False(IsInDialog.IN_DIALOG);

            // The trainer chosen, the intro goes on to the pack, and the trainer card no longer asks to be chosen.
            Card l_trainer = OnBoard("CRD_Trainer_2")[0];
            Run("drag 0 1.5 0 -2.5", "wait 3");
            Assert.Contains("DialogTMP: Here is a pack.", Run("show"));
            Assert.DoesNotContain("Professor", l_trainer.CardBehavior.Description);
        }

        [Fact]
        public void SkippingTheWelcomeLeavesOneClickToOneLineOfTheNextDialog()
        {
            LoadGameScene();

            // Enter skips the welcome while its line waits; the trainer choice dialog follows.
            Run("move 5 4", "wait 3", "key <Keyboard>/k", "key <Keyboard>/enter", "wait 3");
            Assert.Contains("DialogTMP: Who are you? Drag your trainer onto me.", Run("show"));

            // Its click plays the next-line sound once: the skipped dialog left no listener behind.
            string l_log = Logged(() => Run("click 0 3", "wait 1"));
            Assert.Equal(2, l_log.Split("event:/UI/DialogNext").Length);
        }

        [Fact]
        public void SkipTurnedOnJustAfterTheSkewerReachesTheProfessorDealsTheStartersOnce()
        {
            LoadGameScene();

            // The intro as example/session.txt plays it, up to the HP skewer handed to the professor.
            Run("move 5 4", "wait 3", "key <Keyboard>/k", "click 0 3", "wait 0.5", "click 0 3", "wait 0.5", "click 0 3", "wait 0.5");
            Run("drag 0 1.5 0 -2.5", "wait 3", "click 0 3", "wait 1");
            Run("click 3 -2.5", "wait 1", "click 4.14 -1.05", "wait 1", "click 5.26 0.39", "wait 2");
            Run("click 0 3", "wait 1", "drag 0.72 -1.66 5.52 -0.13", "wait 6");
            Run("click 0 3", "wait 1", "drag 5.54 1.29 3.47 -2.04", "wait 6");
            Run("drag 3.52 -1.75 -1.33 -2.84");

            // Skip turned on before the professor's next step starts (as the pause menu's close does).
            Tutorial.SKIPPED = true;
            try
            {
                UIManager.Instance.GameMenuSetTutorial();
                Run("wait 4");
                Assert.Single(OnBoard("CRD_House"));
                Assert.Single(OnBoard("BCD_Splashkin"));
            }
            finally
            {
                Tutorial.SKIPPED = false;
            }
        }

        [Fact]
        public void AfterTheIntroTheFirstPackAndTheSecondDayShowTheirTutorialDialogsThenTheProfessorHelpsAPlayerOutOfCards()
        {
            StartGame(true);
            TextWriter l_stderr = System.Console.Error;
            StringWriter l_log = new StringWriter();
            System.Console.SetError(l_log);
            try
            {
                // The starting pack, opened card by card: its step explains crafting and the stores (highlighting them).
                Pack l_pack = CardCreator.Instance.CreatePack(Assets.Get<PackDataConfig>("PCK_Initial"), new Vector3(3f, -2.5f, 0f));
                EngineLoop.Frames(30);
                for (int i = 0; i < 3 && l_pack != null; i++)
                {
                    Click(l_pack.transform.position);
                    Run("wait 1");
                }
                Assert.Contains("DialogTMP: Coins, a berry and a stick: your first pack!", Run("wait 1", "show"));
                Assert.Contains("DialogTMP: Stack cards to craft.", Run("click 0 3", "wait 1", "show"));
                Assert.Contains("DialogTMP: Sell what you don't need", Run("click 0 3", "wait 1", "show"));
                Run("click 0 3", "wait 1");
                Assert.False(IsInDialog.IN_DIALOG);

                // The berry cooked on the stick (the skewer's price line, a click): a coin and a skewer are not enough, the
                // player is out of cards. The second day's step points at the clock; then the professor gives three coins.
                Drag(OnBoard("CRD_Berry")[0], OnBoard("CRD_Wood")[0]);
                Run("wait 6", "click 0 3", "wait 1");
                Assert.Contains("DialogTMP: A new day has begun.", Run("key <Keyboard>/f", "wait 60", "show"));
                Assert.Contains("DialogTMP: You are out of cards.", Run("click 0 3", "wait 2", "show"));
                Run("click 0 3", "wait 3");
                Assert.Equal(4, OnBoard("CRD_Coin").Count);
                Assert.DoesNotContain("[Exception]", l_log.ToString());
            }
            finally
            {
                System.Console.SetError(l_stderr);
            }
        }

        [Fact]
        public void BackpackSlotTakesFoodAndEmptiesAndHiddenWindowsTakeNoDrop()
        {
            StartGame(true);
            Card l_berry = NewCard("CRD_Berry", 2f, -2f);
            EngineLoop.Frames(30);

            // The hub opens with the backpack shown: the berry (food) goes into a slot.
            DragOnto(l_berry, "BackpackSlot3");
            Assert.Contains("BackpackSlot3/CardGroup/CardNameTMP: Berry", Run("show"));

            // A click takes it out; the slot no longer shows it.
            Run("click BackpackSlot3", "wait 1");
            Assert.DoesNotContain("CardNameTMP: Berry", Run("show"));
            Assert.Single(OnBoard("CRD_Berry"));

            // B closes the backpack; the pointer no longer reaches its slots, nor the closed Stack PC's.
            Run("key <Keyboard>/b", "wait 1");
            Assert.Contains("! no active object", DragOnto(OnBoard("CRD_Berry")[0], "BackpackSlot3"));
            Assert.Contains("! no active object", DragOnto(OnBoard("CRD_Berry")[0], "StackPcSlot0"));
            Assert.Single(OnBoard("CRD_Berry"));
        }

        [Fact]
        public void GamepadCarriesACardNavigatesThePauseMenuAndHandsBackToTheKeyboard()
        {
            StartGame(true);
            try
            {
                // The first d-pad press plugs the gamepad in and switches to it; the camera hops to the card on the left.
                Run("key <Gamepad>/dpad/left", "wait 1");
                Assert.True(InputManager.InGamepadMode);
                Assert.Equal(new Vector2(-2f, 2f), (Vector2)Camera.main.transform.position);

                // East closes the open windows (recipes, stores, backpack); then South held picks up the framed card (the
                // trainer) and the hop carries it onto the professor.
                Card l_trainer = OnBoard("CRD_Trainer_2")[0];
                Run("key <Gamepad>/buttonEast", "wait 1", "press <Gamepad>/buttonSouth", "wait 0.5", "key <Gamepad>/dpad/left", "wait 1", "release <Gamepad>/buttonSouth", "wait 1");
                Assert.Same(OnBoard("CRD_Professor")[0].Stackable, l_trainer.Stackable.Parent);

                // Start opens the pause menu on its first button; down and South press the next one (the Stackpedia).
                Run("key <Gamepad>/start", "wait 1");
                Assert.True(UIManager.Instance.PauseUI.IsActive);
                Run("key <Gamepad>/dpad/down", "wait 0.5", "key <Gamepad>/buttonSouth", "wait 1");
                Assert.True(Stackpedia.Open);

                // A key hands control back to the keyboard and mouse, with the cursor shown again.
                Run("key <Keyboard>/k", "wait 0.5");
                Assert.False(InputManager.InGamepadMode);
                Assert.True(Cursor.visible);
                // The book's Back closes it, so later tests start with it shut.
                Run("click StackpediaPage/CloseButton", "wait 2");
                Assert.False(Stackpedia.Open);
            }
            finally
            {
                UnplugGamepad();
            }
        }

        private static string DragOnto(Card p_card, string p_target)
        {
            StringWriter l_out = new StringWriter();
            Vector3 l_at = p_card.transform.position;
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2}", l_at.x, l_at.y, p_target), l_out);
            Commands.Execute("wait 1", l_out);
            return l_out.ToString();
        }
    }
}
