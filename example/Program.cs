// The host: loads the game data, registers the scenes that the game loads by name, starts at SCN_Menu and reads
// typed commands (stdin, or the file given as the first argument).
using System;
using System.IO;
using System.Reflection;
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
            string l_dataDir = Assets.DataDir;
            if (l_dataDir == null)
            {
                Console.Error.WriteLine("No data/ folder found (set SOLBEVIO_DATA_DIR).");
                return 1;
            }
            // The localization stand-in reads its terms from the same folder.
            Environment.SetEnvironmentVariable("SOLBEVIO_DATA_DIR", l_dataDir);
            Assets.LoadAll(l_dataDir);

            RegisterScenes();
            SceneManager.LoadScene("SCN_Menu");
            EngineLoop.Frames(10);

            TextReader l_in = p_args.Length > 0 ? new StreamReader(p_args[0]) : Console.In;
            Commands.Run(l_in, Console.Out);
            if (!Application.QuitRequested)
            {
                Application.Quit();
            }
            return 0;
        }

        public static void RegisterScenes()
        {
            EngineLoop.RegisterScene("SCN_Menu", MenuScene.Build);
            EngineLoop.RegisterScene("Game", GameSceneBuilder());
            EngineLoop.RegisterScene("SCN_Credits", CreditsScene.Build);
            EngineLoop.RegisterScene("SCN_EndScreen", EndScene.Build);
        }

        // GameScene.Build (the Game scene's builder), found by name so the host builds while it is being written.
        private static Action GameSceneBuilder()
        {
            foreach (Type l_type in typeof(Program).Assembly.GetTypes())
            {
                MethodInfo l_build = l_type.Name == "GameScene" ? l_type.GetMethod("Build", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null) : null;
                if (l_build != null)
                {
                    return (Action)Delegate.CreateDelegate(typeof(Action), l_build);
                }
            }
            return () => Debug.LogError("No GameScene.Build in the host.");
        }
    }
}
