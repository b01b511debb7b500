// Stand-in for the Unity engine (Mathf): not Unity's code; computes for real, with its own gradient noise.
using System;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;
        public const float Infinity = float.PositiveInfinity;
        public const float NegativeInfinity = float.NegativeInfinity;
        public static readonly float Epsilon = float.Epsilon;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Atan(float f) => (float)Math.Atan(f);
        public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Min(float a, float b) => a < b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Sign(float f) => f >= 0f ? 1f : -1f;
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
        public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        public static bool Approximately(float a, float b) =>
            Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), Epsilon * 8f);

        public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);

        public static float PingPong(float t, float length)
        {
            t = Repeat(t, length * 2f);
            return length - Math.Abs(t - length);
        }

        public static float DeltaAngle(float current, float target)
        {
            float l_d = Repeat(target - current, 360f);
            return l_d > 180f ? l_d - 360f : l_d;
        }

        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Sign(target - current) * maxDelta;

        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) =>
            SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);

        // A critically damped spring, integrated over one step.
        public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
        {
            if (deltaTime <= 0f) return current;
            smoothTime = Math.Max(0.0001f, smoothTime);
            float l_omega = 2f / smoothTime;
            float l_x = l_omega * deltaTime;
            float l_exp = 1f / (1f + l_x + 0.48f * l_x * l_x + 0.235f * l_x * l_x * l_x);
            float l_maxChange = maxSpeed * smoothTime;
            float l_change = Clamp(current - target, -l_maxChange, l_maxChange);
            float l_goal = current - l_change;
            float l_temp = (currentVelocity + l_omega * l_change) * deltaTime;
            currentVelocity = (currentVelocity - l_omega * l_temp) * l_exp;
            float l_out = l_goal + (l_change + l_temp) * l_exp;
            if (target - current > 0f == l_out > target)
            {
                l_out = target;
                currentVelocity = 0f;
            }
            return l_out;
        }

        // 2D gradient noise on the integer lattice, scaled into [0, 1].
        public static float PerlinNoise(float x, float y)
        {
            int l_x0 = (int)Math.Floor(x), l_y0 = (int)Math.Floor(y);
            float l_fx = x - l_x0, l_fy = y - l_y0;
            float l_u = Fade(l_fx), l_v = Fade(l_fy);
            float l_n00 = Grad(l_x0, l_y0, l_fx, l_fy);
            float l_n10 = Grad(l_x0 + 1, l_y0, l_fx - 1f, l_fy);
            float l_n01 = Grad(l_x0, l_y0 + 1, l_fx, l_fy - 1f);
            float l_n11 = Grad(l_x0 + 1, l_y0 + 1, l_fx - 1f, l_fy - 1f);
            float l_n = LerpUnclamped(LerpUnclamped(l_n00, l_n10, l_u), LerpUnclamped(l_n01, l_n11, l_u), l_v);
            // The result is clamped to [0, 1] here, while Unity's PerlinNoise can return values
            // slightly below 0 or above 1.
            return Clamp01(l_n * 0.7071f + 0.5f);
        }

        private static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

        private static float Grad(int ix, int iy, float dx, float dy)
        {
            uint l_h = (uint)ix * 0x8DA6B343u ^ (uint)iy * 0xD8163841u;
            l_h ^= l_h >> 13;
            l_h *= 0x85EBCA6Bu;
            l_h ^= l_h >> 16;
            double l_a = (l_h & 0xFFFF) / 65536.0 * 2.0 * Math.PI;
            return (float)(Math.Cos(l_a) * dx + Math.Sin(l_a) * dy);
        }
    }
}
