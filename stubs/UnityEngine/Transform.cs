// Stand-in for the Unity engine (Transform): not Unity's code; the object model that the game's code runs on here.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        private Vector3 m_localPosition;
        private Quaternion m_localRotation = Quaternion.identity;
        private Vector3 m_localScale = Vector3.one;

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Quaternion localRotation { get => m_localRotation; set => m_localRotation = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }

        public Vector3 position
        {
            get => m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition);
            set => m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation;
            set => m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => m_localRotation.eulerAngles; set => m_localRotation = Quaternion.Euler(value); }

        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 TransformPoint(Vector3 p_point)
        {
            Vector3 l_p = m_localRotation * Vector3.Scale(m_localScale, p_point) + m_localPosition;
            return m_parent == null ? l_p : m_parent.TransformPoint(l_p);
        }

        public Vector3 InverseTransformPoint(Vector3 p_point)
        {
            Vector3 l_p = m_parent == null ? p_point : m_parent.InverseTransformPoint(p_point);
            l_p = Quaternion.Inverse(m_localRotation) * (l_p - m_localPosition);
            return new Vector3(Div(l_p.x, m_localScale.x), Div(l_p.y, m_localScale.y), Div(l_p.z, m_localScale.z));
        }

        private static float Div(float p_a, float p_b) => p_b == 0f ? 0f : p_a / p_b;

        public void Rotate(float p_x, float p_y, float p_z) => m_localRotation = m_localRotation * Quaternion.Euler(p_x, p_y, p_z);

        public Transform parent { get => m_parent; set => SetParent(value, true); }

        public void SetParent(Transform p_parent) => SetParent(p_parent, true);

        public void SetParent(Transform p_parent, bool p_worldPositionStays)
        {
            if (p_parent == m_parent) return;
            for (Transform l_t = p_parent; l_t != null; l_t = l_t.m_parent)
                if (l_t == this) { Debug.LogError("Cannot parent a Transform to itself or its child."); return; }
            bool l_wasActive = gameObject.activeInHierarchy;
            Vector3 l_pos = position, l_scale = lossyScale;
            Quaternion l_rot = rotation;
            SiblingList().Remove(this);
            m_parent = p_parent;
            SiblingList().Add(this);
            if (p_worldPositionStays)
            {
                position = l_pos;
                rotation = l_rot;
                Vector3 l_ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
                m_localScale = new Vector3(Div(l_scale.x, l_ps.x), Div(l_scale.y, l_ps.y), Div(l_scale.z, l_ps.z));
            }
            EngineLoop.ActiveChanged(gameObject, l_wasActive);
        }

        internal List<Transform> SiblingList() => m_parent == null ? EngineLoop.s_roots : m_parent.m_children;

        public int childCount => m_children.Count;
        public Transform GetChild(int p_index) => m_children[p_index];

        public int GetSiblingIndex() => SiblingList().IndexOf(this);

        public void SetSiblingIndex(int p_index)
        {
            List<Transform> l_list = SiblingList();
            l_list.Remove(this);
            l_list.Insert(p_index < 0 ? 0 : p_index > l_list.Count ? l_list.Count : p_index, this);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>
        /// Enumerates a snapshot of the children, so reparenting children inside a foreach still
        /// visits each one. Unity enumerates the live child list, where doing this skips children.
        /// </summary>
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        private Rect ParentRect => m_parent is RectTransform l_p ? l_p.rect : new Rect(0f, 0f, 0f, 0f);

        public Rect rect
        {
            get
            {
                Rect l_parent = ParentRect;
                Vector2 l_size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * l_parent.width,
                    sizeDelta.y + (anchorMax.y - anchorMin.y) * l_parent.height);
                return new Rect(-pivot.x * l_size.x, -pivot.y * l_size.y, l_size.x, l_size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                Rect l_parent = ParentRect;
                return new Vector2(l_parent.x + (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) * l_parent.width,
                    l_parent.y + (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) * l_parent.height);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 l_ref = AnchorReference; return new Vector2(localPosition.x - l_ref.x, localPosition.y - l_ref.y); }
            set { Vector2 l_ref = AnchorReference; localPosition = new Vector3(value.x + l_ref.x, value.y + l_ref.y, localPosition.z); }
        }

        public void GetWorldCorners(Vector3[] p_corners)
        {
            Rect l_r = rect;
            p_corners[0] = TransformPoint(new Vector3(l_r.xMin, l_r.yMin, 0f));
            p_corners[1] = TransformPoint(new Vector3(l_r.xMin, l_r.yMax, 0f));
            p_corners[2] = TransformPoint(new Vector3(l_r.xMax, l_r.yMax, 0f));
            p_corners[3] = TransformPoint(new Vector3(l_r.xMax, l_r.yMin, 0f));
        }
    }
}
