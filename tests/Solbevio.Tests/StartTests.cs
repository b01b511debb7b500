using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Solbevio.Boards;
using Solbevio.Cards;
using Solbevio.Example;
using Solbevio.Example.Host;
using UnityEngine;
using Xunit;

namespace Solbevio.Tests
{
    public class StartTests : EngineTest
    {
        /// <summary>
        /// The start as the host runs it, with the README's sessions: the menu, New Game into slot 1, a key past the
        /// fade; the hub offers the three trainers and the professor, a trainer dropped on the professor moves the
        /// intro on, and the rest of the intro ends in a save and a quit. Started again, Load brings back that board.
        /// </summary>
        [Fact]
        public void NewGameGoesThroughTheIntroAndTheSavedBoardComesBackOnLoad()
        {
            string l_previousDataDir = Environment.GetEnvironmentVariable("SOLBEVIO_DATA_DIR");
            try
            {
                Assert.True(Program.Setup());
                Queue<string> l_session = Session("session.txt");

                RunUntil(l_session, "drag ");
                Assert.Same(Board.Hub, Board.Current);
                Assert.Equal(new[] { "CRD_Professor_Intro1", "CRD_Trainer_1", "CRD_Trainer_2", "CRD_Trainer_3" }, BoardCards());
                Card l_professor = CardsInBoardManager.Instance.GetCards(true).First(l_c => l_c.CardBehavior.Config.name == "CRD_Professor_Intro1");

                RunUntil(l_session, "click ");
                Assert.Equal("CRD_Professor_Intro2", l_professor.CardBehavior.Config.name);

                RunUntil(l_session, "key <Keyboard>/escape");
                string[] l_savedBoard = BoardCards();
                Assert.Contains("BCD_Splashkin", l_savedBoard);
                RunUntil(l_session, null);
                Assert.True(Application.QuitRequested);

                // The program starts again over the same save folder.
                EngineLoop.Reset();
                Assert.True(Program.Setup());
                RunUntil(Session("session-load.txt"), null);
                Assert.Equal(l_savedBoard, BoardCards());
            }
            finally
            {
                Environment.SetEnvironmentVariable("SOLBEVIO_DATA_DIR", l_previousDataDir);
            }
        }

        private static Queue<string> Session(string p_file)
        {
            string l_path = Path.Combine(Path.GetDirectoryName(Assets.DataDir.TrimEnd('/')), "example", p_file);
            return new Queue<string>(File.ReadAllLines(l_path).Where(l_l => l_l.Trim().Length > 0 && !l_l.StartsWith("#") && l_l.Trim() != "quit"));
        }

        // Runs the session's host commands up to the next one that starts with p_stop (or to the end); a command the
        // host can't carry out ("! ...") fails the test.
        private static void RunUntil(Queue<string> p_session, string p_stop)
        {
            bool l_first = true;
            while (p_session.Count > 0 && (p_stop == null || l_first || !p_session.Peek().StartsWith(p_stop)))
            {
                l_first = false;
                StringWriter l_out = new StringWriter();
                Commands.Execute(p_session.Dequeue(), l_out);
                Assert.DoesNotContain("\n! ", "\n" + l_out.ToString());
            }
        }

        private static string[] BoardCards()
        {
            return CardsInBoardManager.Instance.GetCards(true).Select(l_c => l_c.CardBehavior.Config.name).OrderBy(l_n => l_n, StringComparer.Ordinal).ToArray();
        }
    }
}
