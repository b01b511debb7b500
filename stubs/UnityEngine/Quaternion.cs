// Stand-in for the Unity engine (Quaternion): not Unity's code; computes for real (Euler angles in Z, X, Y order).
using System;

namespace UnityEngine
{
    public struct Quaternion : IEquatable<Quaternion>
    {
        public float x, y, z, w;

        public Quaternion(float p_x, float p_y, float p_z, float p_w) { x = p_x; y = p_y; z = p_z; w = p_w; }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 l_n = axis.normalized;
            double l_h = angle * Mathf.Deg2Rad * 0.5;
            float l_s = (float)Math.Sin(l_h);
            return new Quaternion(l_n.x * l_s, l_n.y * l_s, l_n.z * l_s, (float)Math.Cos(l_h));
        }

        public static Quaternion Euler(float p_x, float p_y, float p_z)
        {
            return AngleAxis(p_y, Vector3.up) * AngleAxis(p_x, Vector3.right) * AngleAxis(p_z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles
        {
            get
            {
                float l_m02 = 2f * (x * z + w * y), l_m22 = 1f - 2f * (x * x + y * y);
                float l_m10 = 2f * (x * y + w * z), l_m11 = 1f - 2f * (x * x + z * z);
                float l_m12 = 2f * (y * z - w * x);
                float l_m00 = 1f - 2f * (y * y + z * z), l_m20 = 2f * (x * z - w * y);
                float l_ex = (float)Math.Asin(Math.Clamp(-l_m12, -1f, 1f));
                float l_ey, l_ez;
                if (Math.Abs(l_m12) < 0.99999f)
                {
                    l_ey = (float)Math.Atan2(l_m02, l_m22);
                    l_ez = (float)Math.Atan2(l_m10, l_m11);
                }
                else
                {
                    l_ey = (float)Math.Atan2(-l_m20, l_m00);
                    l_ez = 0f;
                }
                return new Vector3(Mathf.Repeat(l_ex * Mathf.Rad2Deg, 360f), Mathf.Repeat(l_ey * Mathf.Rad2Deg, 360f), Mathf.Repeat(l_ez * Mathf.Rad2Deg, 360f));
            }
            set { this = Euler(value); }
        }

        public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static Quaternion Inverse(Quaternion q)
        {
            float l_n = Dot(q, q);
            return l_n > 0f ? new Quaternion(-q.x / l_n, -q.y / l_n, -q.z / l_n, q.w / l_n) : q;
        }

        public static Quaternion Normalize(Quaternion q)
        {
            float l_m = (float)Math.Sqrt(Dot(q, q));
            return l_m < 1e-6f ? identity : new Quaternion(q.x / l_m, q.y / l_m, q.z / l_m, q.w / l_m);
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float l_s = Dot(a, b) < 0f ? -1f : 1f;
            return Normalize(new Quaternion(
                a.x + (l_s * b.x - a.x) * t, a.y + (l_s * b.y - a.y) * t,
                a.z + (l_s * b.z - a.z) * t, a.w + (l_s * b.w - a.w) * t));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));

        public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            float l_cos = Dot(a, b);
            if (l_cos < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); l_cos = -l_cos; }
            if (l_cos > 0.9995f) return LerpUnclamped(a, b, t);
            double l_angle = Math.Acos(l_cos);
            double l_sin = Math.Sin(l_angle);
            float l_wa = (float)(Math.Sin((1 - t) * l_angle) / l_sin);
            float l_wb = (float)(Math.Sin(t * l_angle) / l_sin);
            return new Quaternion(a.x * l_wa + b.x * l_wb, a.y * l_wa + b.y * l_wb, a.z * l_wa + b.z * l_wb, a.w * l_wa + b.w * l_wb);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 l_u = new Vector3(q.x, q.y, q.z);
            Vector3 l_t = 2f * Vector3.Cross(l_u, v);
            return v + q.w * l_t + Vector3.Cross(l_u, l_t);
        }

        public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
        public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

        public bool Equals(Quaternion other) => x.Equals(other.x) && y.Equals(other.y) && z.Equals(other.z) && w.Equals(other.w);
        public override bool Equals(object other) => other is Quaternion q && Equals(q);
        public override int GetHashCode() => HashCode.Combine(x, y, z, w);
        public override string ToString() => string.Format("({0}, {1}, {2}, {3})", x.ToString("F5"), y.ToString("F5"), z.ToString("F5"), w.ToString("F5"));
    }
}
