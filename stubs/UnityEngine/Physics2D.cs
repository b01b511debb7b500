// Stand-in for the Unity engine (Physics2D, 2D colliders, Rigidbody2D): not Unity's code; queries test the live,
// enabled box and circle colliders (axis-aligned: rotation is ignored), and Simulate moves bodies by their velocity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }
        public bool isTrigger { get; set; }

        public Rigidbody2D attachedRigidbody => gameObject != null ? gameObject.GetComponentInParent<Rigidbody2D>() : null;

        internal Vector2 WorldCenter
        {
            get
            {
                Vector3 l_scale = transform.lossyScale;
                return (Vector2)transform.position + new Vector2(offset.x * l_scale.x, offset.y * l_scale.y);
            }
        }

        // The shape's half extents in world units (for a circle, its radius on both axes).
        internal abstract Vector2 HalfExtents { get; }
        internal abstract bool IsCircle { get; }

        public Bounds bounds
        {
            get
            {
                if (!isActiveAndEnabled) return default;
                Vector2 l_half = HalfExtents;
                Vector3 l_center = WorldCenter;
                l_center.z = transform.position.z;
                return new Bounds(l_center, new Vector3(l_half.x * 2f, l_half.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point) => isActiveAndEnabled && Physics2D.ClosestDistanceSqr(this, point) <= 0f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override bool IsCircle => false;

        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 l_scale = transform.lossyScale;
                return new Vector2(Math.Abs(size.x * l_scale.x), Math.Abs(size.y * l_scale.y)) * 0.5f;
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override bool IsCircle => true;

        internal override Vector2 HalfExtents
        {
            get
            {
                Vector3 l_scale = transform.lossyScale;
                float l_r = Math.Abs(radius) * Math.Max(Math.Abs(l_scale.x), Math.Abs(l_scale.y));
                return new Vector2(l_r, l_r);
            }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }

        public Vector2 position
        {
            get => transform.position;
            // The Transform is written at once here; in Unity, setting Rigidbody2D.position moves
            // the body, and the Transform follows only after the next physics step.
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// The body moves immediately here, while Unity's MovePosition moves it during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector2 p_position) => position = p_position;

        public void AddForce(Vector2 p_force) => AddForce(p_force, ForceMode2D.Force);

        public void AddForce(Vector2 p_force, ForceMode2D p_mode)
        {
            float l_mass = mass > 0f ? mass : 1f;
            // Velocity changes at once here. In Unity, AddForce is gathered and applied in the
            // next physics step, and Force mode scales by that step's fixed time, not by
            // Time.deltaTime.
            linearVelocity += p_mode == ForceMode2D.Impulse ? p_force / l_mass : p_force / l_mass * Time.deltaTime;
        }

        // Bodies here never sleep, so there is nothing to wake.
        public void WakeUp() { }
    }

    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Moves every live body by its velocity over p_step, with its linear damping.
        public static bool Simulate(float p_step)
        {
            // Only velocity and damping are applied: there is no gravity, collision or body type,
            // so bodies pass through colliders and do not fall. In Unity, a dynamic Rigidbody2D
            // falls under gravity by default.
            foreach (Rigidbody2D l_body in Object.FindObjectsByType<Rigidbody2D>(FindObjectsSortMode.None))
            {
                if (l_body == null || l_body.linearVelocity == Vector2.zero) continue;
                l_body.position = l_body.position + l_body.linearVelocity * p_step;
                l_body.linearVelocity *= 1f / (1f + p_step * Math.Max(0f, l_body.linearDamping));
            }
            return true;
        }

        private static List<Collider2D> Candidates(int p_layerMask)
        {
            List<Collider2D> l_list = new List<Collider2D>();
            foreach (Collider2D l_c in Object.FindObjectsByType<Collider2D>(FindObjectsSortMode.None))
            {
                if (l_c != null && l_c.isActiveAndEnabled && (p_layerMask & (1 << l_c.gameObject.layer)) != 0) l_list.Add(l_c);
            }
            return l_list;
        }

        // Squared distance from a point to the shape; zero or less when the point is inside.
        internal static float ClosestDistanceSqr(Collider2D p_collider, Vector2 p_point)
        {
            Vector2 l_c = p_collider.WorldCenter, l_h = p_collider.HalfExtents;
            if (p_collider.IsCircle)
            {
                float l_d = (p_point - l_c).magnitude - l_h.x;
                return l_d <= 0f ? l_d : l_d * l_d;
            }
            float l_dx = Math.Max(Math.Abs(p_point.x - l_c.x) - l_h.x, 0f);
            float l_dy = Math.Max(Math.Abs(p_point.y - l_c.y) - l_h.y, 0f);
            return l_dx * l_dx + l_dy * l_dy;
        }

        private static bool OverlapsCircle(Collider2D p_collider, Vector2 p_center, float p_radius)
        {
            if (p_collider.IsCircle)
            {
                float l_r = p_collider.HalfExtents.x + p_radius;
                return (p_collider.WorldCenter - p_center).sqrMagnitude <= l_r * l_r;
            }
            return ClosestDistanceSqr(p_collider, p_center) <= p_radius * p_radius;
        }

        private static bool OverlapsBox(Collider2D p_collider, Vector2 p_center, Vector2 p_half)
        {
            Vector2 l_c = p_collider.WorldCenter, l_h = p_collider.HalfExtents;
            if (p_collider.IsCircle)
            {
                float l_dx = Math.Max(Math.Abs(l_c.x - p_center.x) - p_half.x, 0f);
                float l_dy = Math.Max(Math.Abs(l_c.y - p_center.y) - p_half.y, 0f);
                return l_dx * l_dx + l_dy * l_dy <= l_h.x * l_h.x;
            }
            return Math.Abs(l_c.x - p_center.x) <= l_h.x + p_half.x && Math.Abs(l_c.y - p_center.y) <= l_h.y + p_half.y;
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            // Of several, the one with the lowest z, nearest the camera.
            return Candidates(layerMask).Where(c => ClosestDistanceSqr(c, point) <= 0f).OrderBy(c => c.transform.position.z).FirstOrDefault();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Candidates(layerMask).FindAll(c => OverlapsCircle(c, point, radius)).ToArray();

        // The box's angle is ignored, as the colliders' rotation is.
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Vector2 l_half = new Vector2(Math.Abs(size.x), Math.Abs(size.y)) * 0.5f;
            return Candidates(layerMask).FindAll(c => OverlapsBox(c, point, l_half)).ToArray();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D[] l_hits = RaycastAll(origin, direction, distance, layerMask);
            return l_hits.Length > 0 ? l_hits[0] : default;
        }

        // Hits in order of distance along the ray, then of z (nearest the camera first); a zero direction tests the origin point.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> l_hits = new List<RaycastHit2D>();
            Vector2 l_dir = direction.normalized;
            foreach (Collider2D l_c in Candidates(layerMask))
            {
                float l_t;
                Vector2 l_normal;
                if (ClosestDistanceSqr(l_c, origin) <= 0f)
                {
                    l_t = 0f;
                    l_normal = -l_dir;
                }
                else if (l_dir == Vector2.zero || !RayEnters(l_c, origin, l_dir, out l_t, out l_normal) || l_t > distance)
                {
                    continue;
                }
                l_hits.Add(new RaycastHit2D { collider = l_c, point = origin + l_dir * l_t, normal = l_normal, distance = l_t });
            }
            return l_hits.OrderBy(h => h.distance).ThenBy(h => h.collider.transform.position.z).ToArray();
        }

        // Where a ray from outside the shape first enters it.
        private static bool RayEnters(Collider2D p_collider, Vector2 p_origin, Vector2 p_dir, out float p_t, out Vector2 p_normal)
        {
            Vector2 l_c = p_collider.WorldCenter, l_h = p_collider.HalfExtents;
            p_t = 0f;
            p_normal = Vector2.zero;
            if (p_collider.IsCircle)
            {
                Vector2 l_m = p_origin - l_c;
                float l_b = Vector2.Dot(l_m, p_dir);
                float l_disc = l_b * l_b - (l_m.sqrMagnitude - l_h.x * l_h.x);
                if (l_disc < 0f) return false;
                p_t = -l_b - (float)Math.Sqrt(l_disc);
                if (p_t < 0f) return false;
                p_normal = (p_origin + p_dir * p_t - l_c).normalized;
                return true;
            }
            float l_tMin = float.NegativeInfinity, l_tMax = float.PositiveInfinity;
            for (int l_axis = 0; l_axis < 2; l_axis++)
            {
                float l_o = p_origin[l_axis], l_d = p_dir[l_axis], l_lo = l_c[l_axis] - l_h[l_axis], l_hi = l_c[l_axis] + l_h[l_axis];
                if (Math.Abs(l_d) < 1e-8f)
                {
                    if (l_o < l_lo || l_o > l_hi) return false;
                    continue;
                }
                float l_t1 = (l_lo - l_o) / l_d, l_t2 = (l_hi - l_o) / l_d;
                float l_near = Math.Min(l_t1, l_t2), l_far = Math.Max(l_t1, l_t2);
                if (l_near > l_tMin)
                {
                    l_tMin = l_near;
                    p_normal = l_axis == 0 ? new Vector2(-Math.Sign(l_d), 0f) : new Vector2(0f, -Math.Sign(l_d));
                }
                l_tMax = Math.Min(l_tMax, l_far);
            }
            if (l_tMin > l_tMax || l_tMin < 0f) return false;
            p_t = l_tMin;
            return true;
        }
    }
}
