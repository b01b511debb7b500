// Stand-in for the Unity engine (GameObject): not Unity's code; the object model that the game's code runs on here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_dontDestroyOnLoad;
        internal bool m_activeSelf = true;

        public Transform transform { get; internal set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted here; in Unity, setting a tag that is not defined in the tag
        /// manager throws, and CompareTag with an undefined tag reports an error, where this stub
        /// just compares strings.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity allows only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string p_name) : this(p_name, new Type[0]) { }

        public GameObject(string p_name, params Type[] p_components)
        {
            name = p_name;
            bool l_rect = Array.Exists(p_components, t => t == typeof(RectTransform));
            transform = l_rect ? new RectTransform() : new Transform();
            transform.gameObject = this;
            m_components.Add(transform);
            EngineLoop.Register(this);
            foreach (Type l_type in p_components)
                if (!typeof(Transform).IsAssignableFrom(l_type)) AddComponent(l_type);
        }

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
            => m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string p_tag) => tag == p_tag;

        public void SetActive(bool p_value)
        {
            if (m_activeSelf == p_value) return;
            bool l_was = activeInHierarchy;
            m_activeSelf = p_value;
            EngineLoop.ActiveChanged(this, l_was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type p_type)
        {
            Component l_component = EngineLoop.CreateComponent(this, p_type);
            if (activeInHierarchy) EngineLoop.Activate(this);
            return l_component;
        }

        public T GetComponent<T>()
        {
            foreach (Component l_c in m_components)
                if (l_c is T l_t && !l_c.m_destroyed) return l_t;
            return default;
        }

        public Component GetComponent(Type p_type)
        {
            foreach (Component l_c in m_components)
                if (p_type.IsInstanceOfType(l_c) && !l_c.m_destroyed) return l_c;
            return null;
        }

        public bool TryGetComponent<T>(out T p_component)
        {
            p_component = GetComponent<T>();
            return p_component != null;
        }

        public T[] GetComponents<T>()
        {
            List<T> l_list = new List<T>();
            Collect(this, l_list, false, true);
            return l_list.ToArray();
        }

        public T GetComponentInChildren<T>(bool p_includeInactive = false)
        {
            T[] l_all = GetComponentsInChildren<T>(p_includeInactive);
            return l_all.Length > 0 ? l_all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool p_includeInactive = false)
        {
            List<T> l_list = new List<T>();
            Collect(this, l_list, true, p_includeInactive);
            return l_list.ToArray();
        }

        public T GetComponentInParent<T>(bool p_includeInactive = false)
        {
            for (Transform l_t = transform; l_t != null; l_t = l_t.parent)
            {
                if (!p_includeInactive && !l_t.gameObject.activeInHierarchy) continue;
                T l_found = l_t.gameObject.GetComponent<T>();
                if (l_found != null) return l_found;
            }
            return default;
        }

        private static void Collect<T>(GameObject p_go, List<T> p_list, bool p_children, bool p_includeInactive)
        {
            if (!p_includeInactive && !p_go.activeInHierarchy) return;
            foreach (Component l_c in p_go.m_components)
                if (l_c is T l_t && !l_c.m_destroyed) p_list.Add(l_t);
            if (!p_children) return;
            foreach (Transform l_child in p_go.transform.m_children.ToArray())
                Collect(l_child.gameObject, p_list, true, p_includeInactive);
        }
    }
}
