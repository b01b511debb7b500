/*
 * Adds Color extensions: a six-digit RGB hex string without alpha, and an alpha-replacing copy.
 */
using UnityEngine;

namespace Solbevio.Utilities
{
    public static class ColorExtension
    {
        public static string ToHexString(this Color p_color)
        {
            return ColorUtility.ToHtmlStringRGB(p_color);
        }

        public static Color SetAlpha(this Color p_color, float p_alpha)
        {
            // Color is a struct passed by value, so only the returned copy gets the new alpha.
            p_color.a = p_alpha;
            return p_color;
        }
    }
}
