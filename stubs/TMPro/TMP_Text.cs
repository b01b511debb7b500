// Stand-in for TextMesh Pro's text components (TMPro.TMP_Text, TextMeshProUGUI, TextMeshPro): not Unity's code; a text component holds its text and settings and parses the text it would show (preprocessor, rich-text tags).
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public interface ITextPreprocessor
    {
        string PreprocessText(string text);
    }

    public struct TMP_CharacterInfo
    {
        /// <summary>
        /// Only the character is recorded here, while TextMesh Pro's TMP_CharacterInfo also carries
        /// positions, indices and visibility.
        /// </summary>
        public char character;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
    }

    public abstract class TMP_Text : Graphic
    {
        // The rich-text tags TextMesh Pro reads; other <...> spans show as written.
        private static readonly HashSet<string> s_Tags = new HashSet<string>
        {
            "b", "i", "u", "s", "color", "alpha", "size", "font", "font-weight", "material", "sprite", "br", "align", "mark", "link",
            "style", "nobr", "noparse", "cspace", "mspace", "space", "indent", "line-indent", "line-height", "margin", "pos", "voffset",
            "width", "rotate", "gradient", "page", "lowercase", "uppercase", "allcaps", "smallcaps", "sup", "sub", "strikethrough", "underline",
        };
        private static readonly Regex s_TagPattern = new Regex(@"<(/?)(#[0-9a-fA-F]{3,8}|[a-zA-Z\-]+)([=\s][^<>]*)?>");

        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSizeMax = 72f;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;

        private Material m_fontMaterial;
        private ITextPreprocessor m_textPreprocessor;
        private TMP_TextInfo m_textInfo;

        public virtual string text { get => m_text; set { m_text = value; m_textInfo = null; } }
        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; m_textInfo = null; } }
        public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
        public bool richText { get => m_isRichText; set { m_isRichText = value; m_textInfo = null; } }
        public int maxVisibleCharacters { get => m_maxVisibleCharacters; set => m_maxVisibleCharacters = value; }
        public ITextPreprocessor textPreprocessor { get => m_textPreprocessor; set { m_textPreprocessor = value; m_textInfo = null; } }

        public Material fontSharedMaterial { get => m_sharedMaterial; set { m_sharedMaterial = value; m_fontMaterial = null; } }

        /// <summary>This text's own copy of its shared material, made on first use.</summary>
        public Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && m_sharedMaterial != null)
                    m_sharedMaterial = m_fontMaterial = new Material(m_sharedMaterial);
                return m_fontMaterial;
            }
            set { m_sharedMaterial = m_fontMaterial = value; }
        }

        public override Material material { get => m_sharedMaterial; set => fontSharedMaterial = value; }

        /// <summary>The characters shown, parsed from the text when it last changed.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (m_textInfo == null)
                    ForceMeshUpdate();
                return m_textInfo;
            }
        }

        public void SetText(string sourceText) => text = sourceText;

        public override void SetAllDirty()
        {
            base.SetAllDirty();
            m_textInfo = null;
        }

        /// <summary>
        /// Only the text is parsed into characters here; no mesh, glyphs or layout are built,
        /// unlike TextMesh Pro, where this regenerates the mesh.
        /// </summary>
        public void ForceMeshUpdate()
        {
            string parsed = Parse(m_text ?? string.Empty);
            var info = new TMP_TextInfo { characterCount = parsed.Length, characterInfo = new TMP_CharacterInfo[parsed.Length] };
            for (int i = 0; i < parsed.Length; i++)
                info.characterInfo[i].character = parsed[i];
            m_textInfo = info;
        }

        /// <summary>The text as shown, without its rich-text tags.</summary>
        public string GetParsedText()
        {
            TMP_TextInfo info = textInfo;
            var sb = new StringBuilder(info.characterCount);
            for (int i = 0; i < info.characterCount; i++)
                sb.Append(info.characterInfo[i].character);
            return sb.ToString();
        }

        // A sprite shows as one character, <br> as a line break.
        private string Parse(string source)
        {
            if (m_textPreprocessor != null)
                source = m_textPreprocessor.PreprocessText(source) ?? string.Empty;
            if (!m_isRichText)
                return source;
            // Tags between <noparse> and </noparse> are still removed here, whereas TextMesh Pro
            // shows them as written.
            return s_TagPattern.Replace(source, m =>
            {
                string name = m.Groups[2].Value.ToLowerInvariant();
                if (name.StartsWith("#"))
                    return string.Empty;
                if (!s_Tags.Contains(name))
                    return m.Value;
                if (m.Groups[1].Value.Length == 0 && name == "sprite")
                    return "\uE000";
                return name == "br" ? "\n" : string.Empty;
            });
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
