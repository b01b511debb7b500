// Stand-in for the Unity engine (components): not Unity's code; the object model that the game's code runs on here.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject != null ? gameObject.transform : null;

        internal override string GetName() => gameObject != null ? gameObject.name : base.GetName();
        internal override void SetName(string p_name) { if (gameObject != null) gameObject.name = p_name; else base.SetName(p_name); }

        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string p_tag) => gameObject.CompareTag(p_tag);

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type p_type) => gameObject.GetComponent(p_type);
        public bool TryGetComponent<T>(out T p_component) => gameObject.TryGetComponent(out p_component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool p_includeInactive = false) => gameObject.GetComponentInChildren<T>(p_includeInactive);
        public T[] GetComponentsInChildren<T>(bool p_includeInactive = false) => gameObject.GetComponentsInChildren<T>(p_includeInactive);
        public T GetComponentInParent<T>(bool p_includeInactive = false) => gameObject.GetComponentInParent<T>(p_includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour l_mb) EngineLoop.EnabledChanged(l_mb);
            }
        }

        public bool isActiveAndEnabled => m_enabled && !m_destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_onEnableCalled;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator p_routine) => EngineLoop.StartCoroutine(this, p_routine);
        public void StopCoroutine(Coroutine p_routine) => EngineLoop.StopCoroutine(this, p_routine);
        public void StopCoroutine(IEnumerator p_routine) => EngineLoop.StopCoroutine(this, p_routine);
        public void StopAllCoroutines() => EngineLoop.StopAllCoroutines(this);

        public void Invoke(string p_methodName, float p_time) => EngineLoop.AddInvoke(this, p_methodName, p_time);
        public void CancelInvoke(string p_methodName) => EngineLoop.CancelInvoke(this, p_methodName);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type p_type)
        {
            ScriptableObject l_asset = EngineLoop.NewAsset(p_type);
            EngineLoop.AwakeAsset(l_asset);
            return l_asset;
        }
    }
}
