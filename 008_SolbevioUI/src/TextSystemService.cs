/*
 * Turns custom status-effect tags in text into TextMeshPro rich text. StatusEffectTagProcessor
 * builds a lookup from the config's effects, keyed by their normalized custom tag. PreprocessText
 * then swaps each matching tag for a colored name and sprite. TextSystemBootstrapper rebuilds that
 * processor into the static GlobalProcessor on enable or validate, and passes text-to-config
 * lookups on to its config.
 */
using UnityEngine;
using TMPro;
using Solbevio.SO;
using Solbevio.VFX.Animation;
using System.Text.RegularExpressions;
using Solbevio.Utilities;
using System.Collections.Generic;

namespace Solbevio.UI
{
    public class StatusEffectTagProcessor : ITextPreprocessor
    {
        private readonly Dictionary<string, StatusEffectTextsConfig.StatusEffectTextConfig> m_tagDatabase;

        public StatusEffectTagProcessor(StatusEffectTextsConfig p_config)
        {
            m_tagDatabase = new Dictionary<string, StatusEffectTextsConfig.StatusEffectTextConfig>();

            foreach (var effect in p_config.GetAllEffects())
            {
                if (string.IsNullOrEmpty(effect.CustomTag)) continue;
                // Turns " <Burn> " into "burn". When two effects share a key, the first one wins
                // and the later one is skipped.
                string cleanKey = effect.CustomTag.Replace("<", "").Replace(">", "").ToLower().Trim();
                if (!m_tagDatabase.ContainsKey(cleanKey))
                    m_tagDatabase.Add(cleanKey, effect);
            }
        }

        public string PreprocessText(string p_text)
        {
            // Skips the regex when the text cannot hold a tag.
            if (string.IsNullOrEmpty(p_text) || !p_text.Contains("<")) return p_text;
            return Regex.Replace(p_text, @"<([^>]+)>", OnTagMatch);
        }

        private string OnTagMatch(Match p_match)
        {
            // Normalized the same way as the keys, so "<BURN >" finds "burn". Tags not in the
            // database, such as TextMeshPro's own, come back unchanged.
            string l_textKey = p_match.Groups[1].Value.ToLower().Trim();

            if (m_tagDatabase.TryGetValue(l_textKey, out var l_customConfig))
            {
                string l_hexCode = ColorUtility.ToHtmlStringRGBA(l_customConfig.Color);
                string l_textValue = l_customConfig.Name.ToString();
                // The hex string has no leading '#', so it is added here. The sprite is tinted
                // with the same color.
                return $"<color=#{l_hexCode}>{l_textValue} <sprite name=\"{l_customConfig.SpriteName}\" color=#{l_hexCode}></color>";
            }

            return p_match.Value;
        }
    }

    [ExecuteAlways]
    public class TextSystemBootstrapper : Singleton<TextSystemBootstrapper>
    {
        [SerializeField] private StatusEffectTextsConfig _statusConfig;

        public static StatusEffectTagProcessor GlobalProcessor { get; private set; }

        private void OnEnable() => Initialize();

        public void Initialize()
        {
            // With no config assigned, any previous GlobalProcessor is kept.
            if (_statusConfig != null)
                GlobalProcessor = new StatusEffectTagProcessor(_statusConfig);
        }

        private void OnValidate() => Initialize();

        public bool TryGetConfigFromText(string p_text, out StatusEffectTextsConfig.StatusEffectTextConfig p_foundConfig)
        {
            p_foundConfig = default;
            if (_statusConfig == null) return false;
            return _statusConfig.TryGetConfigFromText(p_text, out p_foundConfig);
        }
    }
}
