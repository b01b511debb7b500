// Stand-in for the Unity engine (Rect, Bounds, Ray): not Unity's code; computes for real.
using System;

namespace UnityEngine
{
    public struct Rect : IEquatable<Rect>
    {
        public float x, y, width, height;

        public Rect(float p_x, float p_y, float p_width, float p_height) { x = p_x; y = p_y; width = p_width; height = p_height; }
        public Rect(Vector2 p_position, Vector2 p_size) : this(p_position.x, p_position.y, p_size.x, p_size.y) { }

        public static Rect zero => new Rect(0f, 0f, 0f, 0f);

        public Vector2 position { get => new Vector2(x, y); set { x = value.x; y = value.y; } }
        public Vector2 size { get => new Vector2(width, height); set { width = value.x; height = value.y; } }
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);
        public Vector2 min => new Vector2(xMin, yMin);
        public Vector2 max => new Vector2(xMax, yMax);
        /// <summary>
        /// Math.Min and Math.Max make a rect with negative width or height act as its normalised
        /// rect here. In Unity, xMin is x and xMax is x + width, so min, max and Contains differ
        /// for such rects.
        /// </summary>
        public float xMin => Math.Min(x, x + width);
        public float xMax => Math.Max(x, x + width);
        public float yMin => Math.Min(y, y + height);
        public float yMax => Math.Max(y, y + height);

        public bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        public bool Contains(Vector3 point) => Contains((Vector2)point);

        public static bool operator ==(Rect a, Rect b) => a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public bool Equals(Rect other) => this == other;
        public override bool Equals(object other) => other is Rect r && this == r;
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);
        public override string ToString() => string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", x.ToString("F2"), y.ToString("F2"), width.ToString("F2"), height.ToString("F2"));
    }

    public struct Bounds : IEquatable<Bounds>
    {
        private Vector3 m_center, m_extents;

        public Bounds(Vector3 p_center, Vector3 p_size) { m_center = p_center; m_extents = p_size * 0.5f; }

        public Vector3 center { get => m_center; set => m_center = value; }
        public Vector3 size { get => m_extents * 2f; set => m_extents = value * 0.5f; }
        public Vector3 extents { get => m_extents; set => m_extents = value; }
        public Vector3 min { get => m_center - m_extents; set => SetMinMax(value, max); }
        public Vector3 max { get => m_center + m_extents; set => SetMinMax(min, value); }

        public void SetMinMax(Vector3 p_min, Vector3 p_max)
        {
            m_extents = (p_max - p_min) * 0.5f;
            m_center = p_min + m_extents;
        }

        public bool Contains(Vector3 point)
        {
            Vector3 l_min = min, l_max = max;
            return point.x >= l_min.x && point.x <= l_max.x && point.y >= l_min.y && point.y <= l_max.y && point.z >= l_min.z && point.z <= l_max.z;
        }

        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds bounds) { Encapsulate(bounds.min); Encapsulate(bounds.max); }

        public static bool operator ==(Bounds a, Bounds b) => a.center == b.center && a.extents == b.extents;
        public static bool operator !=(Bounds a, Bounds b) => !(a == b);
        public bool Equals(Bounds other) => this == other;
        public override bool Equals(object other) => other is Bounds b && this == b;
        public override int GetHashCode() => HashCode.Combine(m_center, m_extents);
        public override string ToString() => string.Format("Center: {0}, Extents: {1}", m_center, m_extents);
    }

    public struct Ray
    {
        private Vector3 m_direction;

        public Ray(Vector3 p_origin, Vector3 p_direction) { origin = p_origin; m_direction = p_direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get => m_direction; set => m_direction = value.normalized; }
        public Vector3 GetPoint(float distance) => origin + m_direction * distance;
    }
}
