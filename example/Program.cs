// The host: loads the game data, registers the scenes that the game loads by name, starts at SCN_Menu and reads
// typed commands (stdin, or the file given as the first argument).
using System;
using System.IO;
using Solbevio.Example.Host;
using Solbevio.Example.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Solbevio.Example
{
    public static class Program
    {
        public static int Main(string[] p_args)
        {
            if (!Setup())
            {
                Console.Error.WriteLine("No data/ folder found (set SOLBEVIO_DATA_DIR).");
                return 1;
            }
            // Windows Explorer's stand-in (stubs/Explorer), on the PATH where the game's Process.Start looks for it.
            string l_explorer = Path.GetFullPath(Path.Combine(Assets.DataDir, "../stubs/Explorer"));
            Environment.SetEnvironmentVariable("PATH", l_explorer + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            TextReader l_in = p_args.Length > 0 ? new StreamReader(p_args[0]) : Console.In;
            Commands.Run(l_in, Console.Out);
            if (!Application.QuitRequested)
            {
                Application.Quit();
            }
            return 0;
        }

        /// <summary>
        /// What the engine does at launch: the game data (loaded once), the scenes, then SCN_Menu.
        /// </summary>
        public static bool Setup()
        {
            string l_dataDir = Assets.DataDir;
            if (l_dataDir == null)
            {
                return false;
            }
            // The localization stand-in reads its terms from the same folder.
            Environment.SetEnvironmentVariable("SOLBEVIO_DATA_DIR", l_dataDir);
            if (Assets.Loaded.Count == 0)
            {
                Assets.LoadAll(l_dataDir);
            }

            RegisterScenes();
            SceneManager.LoadScene("SCN_Menu");
            EngineLoop.Frames(10);
            return true;
        }

        public static void RegisterScenes()
        {
            EngineLoop.RegisterScene("SCN_Menu", MenuScene.Build);
            EngineLoop.RegisterScene("Game", GameScene.Build);
            EngineLoop.RegisterScene("SCN_Credits", CreditsScene.Build);
            EngineLoop.RegisterScene("SCN_EndScreen", EndScene.Build);
        }
    }
}
