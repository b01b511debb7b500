using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Solbevio.Cards;
using Solbevio.Core;
using Solbevio.Example;
using Solbevio.Example.Host;
using Solbevio.GameMechanics;
using Solbevio.SO;
using Solbevio.Utilities;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    /// <summary>
    /// The Game scene that the host builds, started as the intro's end leaves it, and the player's hands on it: host
    /// commands, drags and clicks, new cards, the cards on the board.
    /// </summary>
    public abstract class GameSceneTest : EngineTest
    {
        /// <summary>
        /// The Game scene as the host builds it (the game data loaded once), its first frames run.
        /// </summary>
        protected static void LoadGameScene()
        {
            if (Assets.Loaded.Count == 0)
            {
                Assets.LoadAll(Assets.DataDir);
            }
            Program.RegisterScenes();
            SceneManager.LoadScene("Game");
            EngineLoop.Frames(30);
        }

        /// <summary>
        /// The Game scene as the host builds it, a key past the loading fade, then left as the intro's end leaves it:
        /// the intro's cards gone, the start walls open, game time running, the intro's end blocks applied (saving
        /// comes on); with p_professorAndTrainer, the professor and the trainer on the hub.
        /// </summary>
        protected static void StartGame(bool p_professorAndTrainer = false)
        {
            LoadGameScene();
            Run("key <Keyboard>/k");
            // The intro's first dialogs (the welcome, the trainer choice): a click each line.
            for (int i = 0; i < 6 && Tutorial.DISPLAYING; i++) Run("click 0 3", "wait 0.5");

            foreach (Card l_card in CardsInBoardManager.Instance.GetCards())
            {
                // Each intro step takes its listener off the professor when it ends; the pool reuses the card.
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
            if (p_professorAndTrainer)
            {
                CardCreator.Instance.Create(Assets.Get<CardDataConfig>("CRD_Professor"), new Vector3(-4f, 2f, 0f), 0f, 0f, true);
                CardCreator.Instance.Create(Assets.Get<CardDataConfig>("CRD_Trainer_2"), new Vector3(-2f, 2f, 0f), 0f, 0f, true);
            }
            EngineLoop.Frames(30);
        }

        /// <summary>
        /// A new card of the config at a board position, as the game deals one.
        /// </summary>
        protected static Card NewCard(string p_config, float p_x, float p_y)
        {
            return CardCreator.Instance.Create(Assets.Get<CardDataConfig>(p_config), new Vector3(p_x, p_y, 0f), 0f, 0f, false);
        }

        /// <summary>
        /// The player drags a card onto another (the host's drag).
        /// </summary>
        protected static void Drag(Card p_card, Card p_onto)
        {
            Vector3 l_from = p_card.transform.position;
            Vector3 l_to = p_onto.transform.position;
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "drag {0} {1} {2} {3}", l_from.x, l_from.y, l_to.x, l_to.y), TextWriter.Null);
        }

        /// <summary>
        /// The player clicks a board position (the host's click).
        /// </summary>
        protected static void Click(Vector3 p_at)
        {
            Commands.Execute(string.Format(CultureInfo.InvariantCulture, "click {0} {1}", p_at.x, p_at.y), TextWriter.Null);
        }

        /// <summary>
        /// The cards of the config on the current board.
        /// </summary>
        protected static List<Card> OnBoard(string p_config)
        {
            return CardsInBoardManager.Instance.GetCards(Assets.Get<CardDataConfig>(p_config));
        }

        /// <summary>
        /// The gamepad unplugged and the cursor freed, as the next test's start expects.
        /// </summary>
        protected static void UnplugGamepad()
        {
            UnityEngine.InputSystem.InputSystem.RemoveDevice(UnityEngine.InputSystem.Gamepad.current);
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// What the game logs (the audio stand-in's played events among it) while the action runs.
        /// </summary>
        protected static string Logged(System.Action p_action)
        {
            TextWriter l_stderr = System.Console.Error;
            StringWriter l_log = new StringWriter();
            System.Console.SetError(l_log);
            try
            {
                p_action();
            }
            finally
            {
                System.Console.SetError(l_stderr);
            }
            return l_log.ToString();
        }

        /// <summary>
        /// Host commands, one a line; a command the host can't carry out ("! ...") fails the test at once. Returns
        /// what the lines printed ("show" among them).
        /// </summary>
        protected static string Run(params string[] p_lines)
        {
            StringWriter l_out = new StringWriter();
            foreach (string l_line in p_lines)
            {
                Commands.Execute(l_line, l_out);
                Assert.DoesNotContain("! ", l_out.ToString());
            }
            return l_out.ToString();
        }
    }
}
