// Stand-in for the Unity engine (AnimationCurve, Keyframe): not Unity's code; evaluates its keys with Hermite interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct Keyframe
    {
        /// <summary>
        /// Only time, value and the two tangents are kept; unlike Unity's Keyframe there are no
        /// weights or weighted mode, so Evaluate always uses plain Hermite tangents.
        /// </summary>
        public float time, value, inTangent, outTangent;

        public Keyframe(float p_time, float p_value) : this(p_time, p_value, 0f, 0f) { }
        public Keyframe(float p_time, float p_value, float p_inTangent, float p_outTangent)
        {
            time = p_time; value = p_value; inTangent = p_inTangent; outTangent = p_outTangent;
        }
    }

    // Outside its keys the curve holds the first or last value.
    [Serializable]
    public class AnimationCurve
    {
        private List<Keyframe> m_keys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] p_keys) { keys = p_keys; }

        public Keyframe[] keys
        {
            get => m_keys.ToArray();
            set
            {
                m_keys = new List<Keyframe>(value ?? new Keyframe[0]);
                m_keys.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length => m_keys.Count;

        public float Evaluate(float p_time)
        {
            int l_n = m_keys.Count;
            if (l_n == 0) return 0f;
            if (p_time <= m_keys[0].time) return m_keys[0].value;
            if (p_time >= m_keys[l_n - 1].time) return m_keys[l_n - 1].value;
            int l_i = 0;
            while (p_time >= m_keys[l_i + 1].time) l_i++;
            Keyframe l_a = m_keys[l_i], l_b = m_keys[l_i + 1];
            if (float.IsInfinity(l_a.outTangent) || float.IsInfinity(l_b.inTangent)) return l_a.value;
            float l_dt = l_b.time - l_a.time;
            float s = (p_time - l_a.time) / l_dt;
            float s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * l_a.value + (s3 - 2f * s2 + s) * l_a.outTangent * l_dt
                 + (-2f * s3 + 3f * s2) * l_b.value + (s3 - s2) * l_b.inTangent * l_dt;
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float l_slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0f;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, l_slope), new Keyframe(timeEnd, valueEnd, l_slope, 0f));
        }
    }
}
