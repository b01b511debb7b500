// Stand-in for the Unity engine (Color, ColorUtility, Gradient): not Unity's code; computes for real.
using System;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float p_r, float p_g, float p_b, float p_a) { r = p_r; g = p_g; b = p_b; a = p_a; }
        public Color(float p_r, float p_g, float p_b) : this(p_r, p_g, p_b, 1f) { }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color clear => new Color(0f, 0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color blue => new Color(0f, 0f, 1f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static Color operator +(Color a, Color b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        public static Color operator -(Color a, Color b) => new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
        public static Color operator *(Color a, Color b) => new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
        public static Color operator *(Color a, float d) => new Color(a.r * d, a.g * d, a.b * d, a.a * d);
        public static Color operator *(float d, Color a) => a * d;
        public static Color operator /(Color a, float d) => new Color(a.r / d, a.g / d, a.b / d, a.a / d);
        public static bool operator ==(Color a, Color b) => (Vector4)a == (Vector4)b;
        public static bool operator !=(Color a, Color b) => !(a == b);

        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);
        public static implicit operator Color(Vector4 v) => new Color(v.x, v.y, v.z, v.w);

        public bool Equals(Color other) => r.Equals(other.r) && g.Equals(other.g) && b.Equals(other.b) && a.Equals(other.a);
        public override bool Equals(object other) => other is Color c && Equals(c);
        public override int GetHashCode() => HashCode.Combine(r, g, b, a);
        /// <summary>
        /// Formats with the current culture, so a comma decimal separator can appear; Unity formats
        /// colors with the invariant culture.
        /// </summary>
        public override string ToString() => string.Format("RGBA({0}, {1}, {2}, {3})", r.ToString("F3"), g.ToString("F3"), b.ToString("F3"), a.ToString("F3"));
    }

    public static class ColorUtility
    {
        private static int Byte(float f) => Math.Clamp((int)Math.Round(f * 255f), 0, 255);

        public static string ToHtmlStringRGB(Color color) =>
            string.Format("{0:X2}{1:X2}{2:X2}", Byte(color.r), Byte(color.g), Byte(color.b));

        public static string ToHtmlStringRGBA(Color color) =>
            string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", Byte(color.r), Byte(color.g), Byte(color.b), Byte(color.a));
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color p_color, float p_time) { color = p_color; time = p_time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float p_alpha, float p_time) { alpha = p_alpha; time = p_time; }
    }

    // Blends its keys linearly, as a gradient in blend mode does.
    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        /// <summary>
        /// Keeps the caller's arrays as they are, unsorted and uncopied, so later edits to them
        /// change the gradient; Unity's gradient stores its own copy of the keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] p_colorKeys, GradientAlphaKey[] p_alphaKeys)
        {
            colorKeys = p_colorKeys;
            alphaKeys = p_alphaKeys;
        }

        public Color Evaluate(float time)
        {
            Color l_c = Color.white;
            if (colorKeys != null && colorKeys.Length > 0)
            {
                float[] l_t = Array.ConvertAll(colorKeys, k => k.time);
                int l_i = Segment(l_t, time, out float l_f);
                l_c = Color.LerpUnclamped(colorKeys[l_i].color, colorKeys[Math.Min(l_i + 1, colorKeys.Length - 1)].color, l_f);
            }
            l_c.a = 1f;
            if (alphaKeys != null && alphaKeys.Length > 0)
            {
                float[] l_t = Array.ConvertAll(alphaKeys, k => k.time);
                int l_i = Segment(l_t, time, out float l_f);
                l_c.a = Mathf.LerpUnclamped(alphaKeys[l_i].alpha, alphaKeys[Math.Min(l_i + 1, alphaKeys.Length - 1)].alpha, l_f);
            }
            return l_c;
        }

        // Keys are sorted by time; gives the key before p_time and the fraction toward the next one.
        private static int Segment(float[] p_times, float p_time, out float p_fraction)
        {
            p_fraction = 0f;
            if (p_time <= p_times[0]) return 0;
            for (int i = 0; i < p_times.Length - 1; i++)
            {
                if (p_time < p_times[i + 1])
                {
                    p_fraction = Mathf.InverseLerp(p_times[i], p_times[i + 1], p_time);
                    return i;
                }
            }
            return p_times.Length - 1;
        }
    }
}
