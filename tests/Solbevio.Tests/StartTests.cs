using System;
using System.IO;
using System.Linq;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Example;
using Solbevio.Example.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Solbevio.Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>
        /// The start as the host runs it: the menu, New Game into slot 1, a key past the fade; the hub offers the
        /// three trainers and the professor, and a trainer dropped on the professor moves the intro on.
        /// </summary>
        [Fact]
        public void NewGameOffersTheTrainersAndATrainerOnTheProfessorMovesTheIntroOn()
        {
            string l_previousDataDir = Environment.GetEnvironmentVariable("SOLBEVIO_DATA_DIR");
            try
            {
                // As Program.Main does; the assets are loaded once for the test run.
                string l_dataDir = Assets.DataDir;
                Assert.NotNull(l_dataDir);
                Environment.SetEnvironmentVariable("SOLBEVIO_DATA_DIR", l_dataDir);
                if (Assets.Loaded.Count == 0)
                {
                    Assets.LoadAll(l_dataDir);
                }
                Program.RegisterScenes();
                SceneManager.LoadScene("SCN_Menu");
                EngineLoop.Frames(10);

                Run("wait 1", "click NewGameButton", "wait 0.5", "click SaveSlot1/SlotButton", "wait 3", "key <Keyboard>/space", "wait 1");

                Assert.NotNull(Board.Hub);
                Assert.Same(Board.Hub, Board.Current);
                Card[] l_cards = CardsInBoardManager.Instance.GetCards(true).ToArray();
                Assert.Equal(new[] { "CRD_Professor_Intro1", "CRD_Trainer_1", "CRD_Trainer_2", "CRD_Trainer_3" },
                    l_cards.Select(l_c => l_c.CardBehavior.Config.name).OrderBy(l_n => l_n, StringComparer.Ordinal));

                Card l_trainer = l_cards.First(l_c => l_c.CardBehavior.Config.name == "CRD_Trainer_2");
                Card l_professor = l_cards.First(l_c => l_c.CardBehavior.Config.name == "CRD_Professor_Intro1");
                Run(FormattableString.Invariant($"drag {l_trainer.transform.position.x} {l_trainer.transform.position.y} {l_professor.transform.position.x} {l_professor.transform.position.y}"), "wait 2");

                Assert.Equal("CRD_Professor_Intro2", l_professor.CardBehavior.Config.name);
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLBEVIO_DATA_DIR", l_previousDataDir);
            }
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
    }
}
