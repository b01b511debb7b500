// Stand-in for the Unity engine (Application, Debug, PlayerPrefs, Screen, Display, Cursor, QualitySettings): not Unity's code; simulated player state, logs to the console, prefs kept in a file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32,
        GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38, LinuxServer = 41,
    }

    public static class Application
    {
        public static event Action quitting;

        /// Set by Quit, for the host to read.
        public static bool QuitRequested { get; internal set; }

        public static bool isPlaying => true;
        /// <summary>
        /// A fixed value: always LinuxPlayer whatever system this runs on, unlike Unity, which
        /// reports the platform it is running on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>
        /// A fixed string, where Unity returns the version set in the project's player settings.
        /// </summary>
        public static string version => "1.0.0";
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                // Taken from an environment variable, or else a folder under the temp path, and
                // created on each read; Unity derives this path from the company and product
                // names.
                string l_path = Environment.GetEnvironmentVariable("SOLBEVIO_DATA");
                if (string.IsNullOrEmpty(l_path)) l_path = Path.Combine(Path.GetTempPath(), "Solbevio");
                Directory.CreateDirectory(l_path);
                return l_path;
            }
        }

        public static void Quit() => EngineLoop.Quit();

        internal static void RaiseQuitting() => quitting?.Invoke();

        /// <summary>
        /// Only logs the URL; Unity opens it in the browser.
        /// </summary>
        public static void OpenURL(string p_url) => Debug.Log("Application.OpenURL: " + p_url);
    }

    public static class Debug
    {
        public static void Log(object p_message) => Write("Log", p_message, null);
        public static void Log(object p_message, Object p_context) => Write("Log", p_message, p_context);
        public static void LogWarning(object p_message) => Write("Warning", p_message, null);
        public static void LogWarning(object p_message, Object p_context) => Write("Warning", p_message, p_context);
        public static void LogError(object p_message) => Write("Error", p_message, null);
        public static void LogError(object p_message, Object p_context) => Write("Error", p_message, p_context);
        public static void LogException(Exception p_exception) => LogException(p_exception, null);
        public static void LogException(Exception p_exception, Object p_context) => Write("Exception", p_exception, p_context);

        private static void Write(string p_kind, object p_message, Object p_context)
        {
            string l_context = ReferenceEquals(p_context, null) ? "" : " [" + p_context.GetInstanceID() + " " + (p_context ? p_context.name : "destroyed") + "]";
            Console.Error.WriteLine("[" + p_kind + "]" + l_context + " " + (p_message ?? "Null"));
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_values;
        private static string s_file;

        private static Dictionary<string, object> Values
        {
            get
            {
                // Prefs live in a tab-separated text file here, not in the platform store Unity
                // uses, and are reloaded whenever persistentDataPath changes.
                string l_file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
                if (s_values != null && s_file == l_file) return s_values;
                s_file = l_file;
                s_values = new Dictionary<string, object>();
                if (File.Exists(l_file))
                    foreach (string l_line in File.ReadAllLines(l_file, Encoding.UTF8))
                    {
                        string[] l_parts = l_line.Split('\t');
                        if (l_parts.Length != 3) continue;
                        string l_key = Unescape(l_parts[1]), l_value = Unescape(l_parts[2]);
                        if (l_parts[0] == "i") s_values[l_key] = int.Parse(l_value, CultureInfo.InvariantCulture);
                        else if (l_parts[0] == "f") s_values[l_key] = float.Parse(l_value, CultureInfo.InvariantCulture);
                        else s_values[l_key] = l_value;
                    }
                return s_values;
            }
        }

        public static bool HasKey(string p_key) => Values.ContainsKey(p_key);
        public static void DeleteKey(string p_key) => Values.Remove(p_key);

        public static void SetInt(string p_key, int p_value) => Values[p_key] = p_value;
        public static void SetFloat(string p_key, float p_value) => Values[p_key] = p_value;
        public static void SetString(string p_key, string p_value) => Values[p_key] = p_value ?? "";

        public static int GetInt(string p_key, int p_default = 0) => Values.TryGetValue(p_key, out object l_v) && l_v is int l_i ? l_i : p_default;
        public static float GetFloat(string p_key, float p_default = 0f) => Values.TryGetValue(p_key, out object l_v) && l_v is float l_f ? l_f : p_default;
        public static string GetString(string p_key, string p_default = "") => Values.TryGetValue(p_key, out object l_v) && l_v is string l_s ? l_s : p_default;

        public static void Save()
        {
            StringBuilder l_text = new StringBuilder();
            foreach (KeyValuePair<string, object> l_pair in Values)
            {
                string l_kind = l_pair.Value is int ? "i" : l_pair.Value is float ? "f" : "s";
                string l_value = l_pair.Value is float l_f ? l_f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(l_pair.Value, CultureInfo.InvariantCulture);
                l_text.Append(l_kind).Append('\t').Append(Escape(l_pair.Key)).Append('\t').Append(Escape(l_value)).Append('\n');
            }
            File.WriteAllText(s_file, l_text.ToString(), Encoding.UTF8);
        }

        private static string Escape(string p_s) => p_s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string p_s)
        {
            StringBuilder l_out = new StringBuilder();
            for (int i = 0; i < p_s.Length; i++)
            {
                if (p_s[i] != '\\' || i + 1 >= p_s.Length) { l_out.Append(p_s[i]); continue; }
                char l_c = p_s[++i];
                l_out.Append(l_c == 't' ? '\t' : l_c == 'n' ? '\n' : l_c == 'r' ? '\r' : l_c);
            }
            return l_out.ToString();
        }
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
        public override string ToString() => width + " x " + height + " @ " + refreshRateRatio.value + "Hz";
    }

    public static class Screen
    {
        private static readonly RefreshRate s_rate = new RefreshRate { numerator = 60, denominator = 1 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static Resolution currentResolution => new Resolution { width = Display.main.systemWidth, height = Display.main.systemHeight, refreshRateRatio = s_rate };

        /// <summary>
        /// Always the same three modes, rather than those the display supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720, refreshRateRatio = s_rate },
            new Resolution { width = 1600, height = 900, refreshRateRatio = s_rate },
            new Resolution { width = 1920, height = 1080, refreshRateRatio = s_rate },
        };

        public static void SetResolution(int p_width, int p_height, FullScreenMode p_mode)
        {
            // Takes effect at once, whereas Unity applies a resolution change when the current
            // frame ends.
            width = p_width;
            height = p_height;
            fullScreenMode = p_mode;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();
        /// <summary>
        /// Fixed at 1920 by 1080, unlike Unity, which reports the monitor's native size.
        /// </summary>
        public int systemWidth => 1920;
        public int systemHeight => 1080;
    }

    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;
        public static bool visible { get; set; } = true;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
        Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool p_condition, string p_message = null)
        {
            if (!p_condition) Debug.LogError("Assertion failed. " + p_message);
        }
    }
}
