// Stand-in for I2 Localization (I2.Loc.LocalizationManager): not I2's code; the current language and a term table read from data/Localization/terms.json and the other .json files beside it (language name -> { term -> text }, terms.json's first language is the default; the chosen language is kept in PlayerPrefs as I2 keeps it).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace I2.Loc
{
    public delegate void OnLocalizeCallback();

    public static class LocalizationManager
    {
        private static List<string> s_languages;
        private static Dictionary<string, Dictionary<string, string>> s_terms;
        private static string s_currentLanguage;
        private const string LANGUAGE_KEY = "I2 Language";

        public static event OnLocalizeCallback OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get
            {
                EnsureLoaded();
                return s_currentLanguage;
            }
            set
            {
                EnsureLoaded();
                string l_language = FindLanguage(value, true);
                if (l_language == null || l_language == s_currentLanguage)
                    return;
                s_currentLanguage = l_language;
                // As I2 does, the chosen language is remembered for the next start.
                UnityEngine.PlayerPrefs.SetString(LANGUAGE_KEY, l_language);
                UnityEngine.PlayerPrefs.Save();
                LocalizeAll(true);
            }
        }

        public static List<string> GetAllLanguages(bool SkipDisabled = true)
        {
            EnsureLoaded();
            // SkipDisabled is ignored and every language is returned. I2 can disable languages and
            // leaves them out when SkipDisabled is true.
            return new List<string>(s_languages);
        }

        public static bool HasLanguage(string Language, bool AllowDiscartingRegion = true, bool Initialize = true, bool SkipDisabled = true)
        {
            EnsureLoaded();
            return FindLanguage(Language, AllowDiscartingRegion) != null;
        }

        // A term with no translation in the current language gives the empty string.
        public static string GetTranslation(string Term)
        {
            return TryGetTranslation(Term, out string l_translation) ? l_translation : string.Empty;
        }

        public static bool TryGetTranslation(string Term, out string Translation)
        {
            EnsureLoaded();
            Translation = null;
            if (string.IsNullOrEmpty(Term) || s_currentLanguage == null)
                return false;
            return s_terms[s_currentLanguage].TryGetValue(Term, out Translation) && !string.IsNullOrEmpty(Translation);
        }

        public static void LocalizeAll(bool Force = false)
        {
            foreach (Localize l_localize in Localize.ActiveComponents.ToArray())
                l_localize.OnLocalize(Force);
            OnLocalizeEvent?.Invoke();
        }

        private static string FindLanguage(string p_language, bool p_allowDiscardingRegion)
        {
            if (string.IsNullOrEmpty(p_language))
                return null;
            if (s_languages.Contains(p_language))
                return p_language;
            if (!p_allowDiscardingRegion)
                return null;
            string l_base = StripRegion(p_language);
            return s_languages.Find(l => StripRegion(l) == l_base);
        }

        private static string StripRegion(string p_language)
        {
            int l_index = p_language.IndexOf('(');
            return (l_index < 0 ? p_language : p_language.Substring(0, l_index)).Trim();
        }

        private static void EnsureLoaded()
        {
            if (s_terms != null)
                return;
            s_languages = new List<string>();
            s_terms = new Dictionary<string, Dictionary<string, string>>();
            string l_path = FindTermsFile();
            if (l_path != null)
            {
                // terms.json first (its first language is the default), then the other files of the folder add terms.
                List<string> l_files = new List<string>(Directory.GetFiles(Path.GetDirectoryName(l_path), "*.json"));
                l_files.Sort(StringComparer.Ordinal);
                l_files.Remove(l_path);
                l_files.Insert(0, l_path);
                foreach (string l_file in l_files)
                {
                    foreach (JProperty l_language in JObject.Parse(File.ReadAllText(l_file)).Properties())
                    {
                        if (!s_terms.ContainsKey(l_language.Name))
                        {
                            s_languages.Add(l_language.Name);
                            s_terms[l_language.Name] = new Dictionary<string, string>();
                        }
                        foreach (KeyValuePair<string, string> l_term in l_language.Value.ToObject<Dictionary<string, string>>())
                            s_terms[l_language.Name][l_term.Key] = l_term.Value;
                    }
                }
            }
            s_currentLanguage = FindLanguage(UnityEngine.PlayerPrefs.GetString(LANGUAGE_KEY, ""), true) ?? (s_languages.Count > 0 ? s_languages[0] : null);
        }

        private static string FindTermsFile()
        {
            string l_relative = Path.Combine("Localization", "terms.json");
            string l_dataDir = Environment.GetEnvironmentVariable("SOLBEVIO_DATA_DIR");
            if (!string.IsNullOrEmpty(l_dataDir))
                return File.Exists(Path.Combine(l_dataDir, l_relative)) ? Path.Combine(l_dataDir, l_relative) : null;
            for (DirectoryInfo l_dir = new DirectoryInfo(Directory.GetCurrentDirectory()); l_dir != null; l_dir = l_dir.Parent)
            {
                string l_path = Path.Combine(l_dir.FullName, "data", l_relative);
                if (File.Exists(l_path))
                    return l_path;
            }
            return null;
        }
    }
}
