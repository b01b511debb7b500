// Stand-in for LZTween (LZ.Tween easing and LZTween.EaseType): not LZTween's code; the ease types the game names and their curves over 0..1.
using System;
using LZTween;

namespace LZTween
{
    public enum EaseType { Linear, Sinusoidal, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic }
}

namespace LZ.Tween
{
    public static class Ease
    {
        public static float Evaluate(EaseType type, float t)
        {
            switch (type)
            {
                case EaseType.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case EaseType.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case EaseType.Sinusoidal:
                case EaseType.InOutSine: return (1f - MathF.Cos(t * MathF.PI)) / 2f;
                case EaseType.InQuad: return t * t;
                case EaseType.OutQuad: return 1f - (1f - t) * (1f - t);
                case EaseType.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - MathF.Pow(2f - 2f * t, 2f) / 2f;
                case EaseType.InCubic: return t * t * t;
                case EaseType.OutCubic: return 1f - MathF.Pow(1f - t, 3f);
                case EaseType.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - MathF.Pow(2f - 2f * t, 3f) / 2f;
                default: return t;
            }
        }
    }
}
