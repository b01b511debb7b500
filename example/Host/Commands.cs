// The host's part: typed input lines, fed to the engine stand-in as the player's keys, pointer and waits.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Solbevio.Example.Host
{
    public static class Commands
    {
        private const string HELP = "commands: show | key <name> | press <path> | release <path> | move <x> <y> | move-screen <x> <y> | "
            + "click <x> <y> | click <UI object name, path or text> | hover <UI object name, path or text> | drag <x1> <y1> <x2> <y2> | drag <x> <y> <UI object name, path or text> | wait <seconds> | frames <n> | load <scene> | quit";

        private static Vector2 s_screen = new Vector2(Screen.width / 2f, Screen.height / 2f);

        /// <summary>
        /// Runs the lines until the input ends, "quit", or the game asks to quit.
        /// </summary>
        public static void Run(TextReader p_in, TextWriter p_out)
        {
            string l_line;
            while (!Application.QuitRequested && (l_line = p_in.ReadLine()) != null)
            {
                l_line = l_line.Trim();
                if (l_line.Length == 0 || l_line.StartsWith("#"))
                {
                    continue;
                }
                p_out.WriteLine("> " + l_line);
                if (!Execute(l_line, p_out))
                {
                    return;
                }
            }
        }

        /// <summary>
        /// One command; false after "quit".
        /// </summary>
        public static bool Execute(string p_line, TextWriter p_out)
        {
            string[] l_args = p_line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string l_rest = p_line.Substring(l_args[0].Length).Trim();
            try
            {
                PlugInGamepad(l_rest);
                switch (l_args[0].ToLowerInvariant())
                {
                    case "show":
                        ScreenPrinter.Print(p_out);
                        break;
                    case "key":
                        InputHost.Press(l_rest);
                        EngineLoop.Frames(2);
                        InputHost.Release(l_rest);
                        EngineLoop.Frames(2);
                        break;
                    case "press":
                        InputHost.Press(l_rest);
                        EngineLoop.Frames(1);
                        break;
                    case "release":
                        InputHost.Release(l_rest);
                        EngineLoop.Frames(1);
                        break;
                    case "move":
                        MoveScreen(WorldToScreen(Num(l_args, 1), Num(l_args, 2)));
                        EngineLoop.Frames(1);
                        break;
                    case "move-screen":
                        MoveScreen(new Vector2(Num(l_args, 1), Num(l_args, 2)));
                        EngineLoop.Frames(1);
                        break;
                    case "click":
                        if (l_args.Length == 3 && IsNum(l_args[1]) && IsNum(l_args[2]))
                        {
                            ClickWorld(Num(l_args, 1), Num(l_args, 2));
                        }
                        else
                        {
                            ClickUI(l_rest, p_out);
                        }
                        break;
                    case "hover":
                        HoverUI(l_rest, p_out);
                        break;
                    case "drag":
                        if (l_args.Length == 5 && IsNum(l_args[3]) && IsNum(l_args[4]))
                        {
                            Drag(WorldToScreen(Num(l_args, 1), Num(l_args, 2)), WorldToScreen(Num(l_args, 3), Num(l_args, 4)), null);
                        }
                        else
                        {
                            DragOntoUI(Num(l_args, 1), Num(l_args, 2), string.Join(" ", l_args, 3, l_args.Length - 3), p_out);
                        }
                        break;
                    case "wait":
                        EngineLoop.RunSeconds(Num(l_args, 1));
                        break;
                    case "frames":
                        EngineLoop.Frames((int)Num(l_args, 1));
                        break;
                    case "load":
                        UnityEngine.SceneManagement.SceneManager.LoadScene(l_rest);
                        EngineLoop.Frames(2);
                        break;
                    case "quit":
                        return false;
                    default:
                        p_out.WriteLine(HELP);
                        break;
                }
            }
            catch (Exception l_e) when (l_e is ArgumentException || l_e is FormatException || l_e is IndexOutOfRangeException)
            {
                p_out.WriteLine("! " + l_e.Message);
            }
            return true;
        }

        // The player's gamepad is plugged in when a command first uses one of its controls (the game then switches to it).
        private static void PlugInGamepad(string p_path)
        {
            if (p_path.StartsWith("<Gamepad>", StringComparison.Ordinal) && Gamepad.current == null)
            {
                UnityEngine.InputSystem.InputSystem.AddDevice<Gamepad>();
            }
        }

        /// <summary>
        /// A world position on the screen, through the main camera (the screen's middle when there is none).
        /// </summary>
        public static Vector2 WorldToScreen(float p_x, float p_y)
        {
            Camera l_camera = Camera.main;
            if (l_camera == null)
            {
                return new Vector2(Screen.width / 2f + p_x, Screen.height / 2f + p_y);
            }
            Vector3 l_screen = l_camera.WorldToScreenPoint(new Vector3(p_x, p_y, 0f));
            return new Vector2(l_screen.x, l_screen.y);
        }

        // The pointer over the world: the UI event system sees no UI object under it.
        private static void MoveScreen(Vector2 p_screen)
        {
            s_screen = p_screen;
            InputHost.MovePointer(p_screen);
            EventSystem.current?.PointerMove(null, p_screen);
        }

        private static void ClickWorld(float p_x, float p_y)
        {
            MoveScreen(WorldToScreen(p_x, p_y));
            EngineLoop.Frames(1);
            EventSystem.current?.PointerDown(PointerEventData.InputButton.Left);
            InputHost.Press("<Mouse>/leftButton");
            EngineLoop.Frames(2);
            EventSystem.current?.PointerUp(PointerEventData.InputButton.Left);
            InputHost.Release("<Mouse>/leftButton");
            EngineLoop.Frames(2);
        }

        // The pointer over a UI object without a click (a click also selects what it presses): its hover handlers run.
        private static void HoverUI(string p_target, TextWriter p_out)
        {
            GameObject l_target = ShownUI(p_target, p_out);
            if (l_target != null && EventSystem.current != null)
            {
                EventSystem.current.PointerMove(l_target, s_screen);
                EngineLoop.Frames(1);
            }
        }

        // The shown UI object of that name or path, or the one holding that shown text; null (said) when there is none.
        private static GameObject ShownUI(string p_target, TextWriter p_out)
        {
            GameObject l_target = SceneWiring.Find(p_target);
            l_target = l_target != null && ScreenPrinter.IsShown(l_target.transform) ? l_target : UIText(p_target) ?? l_target;
            if (l_target == null || !ScreenPrinter.IsShown(l_target.transform))
            {
                p_out.WriteLine("! no active object or text '" + p_target + "'");
                return null;
            }
            return l_target;
        }

        // A click onto a UI object through the event system: its pointer handlers (a Button's onClick) run.
        private static void ClickUI(string p_target, TextWriter p_out)
        {
            GameObject l_target = ShownUI(p_target, p_out);
            if (l_target == null)
            {
                return;
            }
            EventSystem l_events = EventSystem.current;
            if (l_events == null)
            {
                p_out.WriteLine("! no EventSystem");
                return;
            }
            l_events.PointerMove(l_target, s_screen);
            EngineLoop.Frames(1);
            l_events.PointerDown(PointerEventData.InputButton.Left);
            EngineLoop.Frames(1);
            l_events.PointerUp(PointerEventData.InputButton.Left);
            EngineLoop.Frames(2);
        }

        // The shown UI text that reads so, the one drawn on top (last in the hierarchy) when several do, e.g. a row of
        // a list whose copies share a name: the click goes to what holds it.
        private static GameObject UIText(string p_text)
        {
            GameObject l_found = null;
            foreach (GameObject l_root in SceneWiring.Roots())
            {
                l_found = UIText(l_root.transform, p_text) ?? l_found;
            }
            return l_found;
        }

        private static GameObject UIText(Transform p_transform, string p_text)
        {
            CanvasGroup l_group = p_transform.GetComponent<CanvasGroup>();
            if (!p_transform.gameObject.activeInHierarchy || (l_group != null && l_group.alpha <= 0f))
            {
                return null;
            }
            TMPro.TextMeshProUGUI l_text = p_transform.GetComponent<TMPro.TextMeshProUGUI>();
            GameObject l_found = l_text != null && l_text.enabled && l_text.text == p_text ? p_transform.gameObject : null;
            for (int i = 0; i < p_transform.childCount; i++)
            {
                l_found = UIText(p_transform.GetChild(i), p_text) ?? l_found;
            }
            return l_found;
        }

        // A card dragged onto a UI object (a store's page): the pointer is over that object when the button is let go.
        private static void DragOntoUI(float p_x, float p_y, string p_target, TextWriter p_out)
        {
            GameObject l_target = ShownUI(p_target, p_out);
            if (l_target == null)
            {
                return;
            }
            Vector2 l_from = WorldToScreen(p_x, p_y);
            Drag(l_from, l_from + new Vector2(0f, 40f), l_target);
            MoveScreen(s_screen);
            EngineLoop.Frames(1);
        }

        // Cards are dragged by holding the button and moving over several frames; let go over the world, or over a UI
        // object when one is given.
        private static void Drag(Vector2 p_from, Vector2 p_to, GameObject p_overUI)
        {
            const int STEPS = 10;
            MoveScreen(p_from);
            EngineLoop.Frames(1);
            InputHost.Press("<Mouse>/leftButton");
            EngineLoop.Frames(3);
            for (int i = 1; i <= STEPS; i++)
            {
                MoveScreen(Vector2.Lerp(p_from, p_to, i / (float)STEPS));
                EngineLoop.Frames(1);
            }
            EngineLoop.Frames(2);
            if (p_overUI != null)
            {
                EventSystem.current?.PointerMove(p_overUI, p_to);
                EngineLoop.Frames(2);
            }
            InputHost.Release("<Mouse>/leftButton");
            EngineLoop.Frames(3);
        }

        private static bool IsNum(string p_s) => float.TryParse(p_s, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        private static float Num(string[] p_args, int p_index)
        {
            if (p_index >= p_args.Length)
            {
                throw new ArgumentException("missing argument " + p_index + " for '" + p_args[0] + "'");
            }
            return float.Parse(p_args[p_index], NumberStyles.Float, CultureInfo.InvariantCulture);
        }
    }
}
