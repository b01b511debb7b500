// Stand-in for the Unity engine (the player loop): not Unity's code; the host's driver that runs the lifecycle, coroutines, destroys and scenes over simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives the simulated frames a host asks for. Each Frame runs Start, one physics step,
    /// Update, due Invokes and coroutines, LateUpdate and end-of-frame coroutines, then due
    /// destroys and a pending scene load, and finally drops destroyed objects and finished
    /// coroutines from its lists. Lifecycle methods are found by reflection and cached per type,
    /// and exceptions they throw are logged rather than rethrown, as in Unity. All state is static,
    /// so separate runs share it unless Reset is called between them.
    /// </summary>
    public static class EngineLoop
    {
        /// <summary>
        /// Unlike Unity's real-time frames, time here is simulated and RunSeconds assumes this
        /// length per Frame, so RunSeconds(1) gives ceil(30 − 0.0001) = 30 frames.
        /// </summary>
        public const float FrameStep = 1f / 30f;

        internal static readonly List<Transform> s_roots = new List<Transform>();
        private static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        private static readonly List<Invocation> s_invokes = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        private static readonly List<string> s_sceneOrder = new List<string>();
        private static readonly Dictionary<Type, Callbacks> s_callbacks = new Dictionary<Type, Callbacks>();
        private static string s_pendingScene;
        internal static string s_activeScene = "";
        internal static int s_suspend;
        private static bool s_quitting;

        private sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float at;
        }

        private sealed class Callbacks
        {
            /// <summary>
            /// FixedUpdate is never looked up or called here, unlike Unity.
            /// </summary>
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit;
        }

        // ---- the host's driver ----

        public static void RegisterScene(string p_name, Action p_build)
        {
            if (!s_scenes.ContainsKey(p_name)) s_sceneOrder.Add(p_name);
            s_scenes[p_name] = p_build;
        }

        public static void Frames(int p_count)
        {
            for (int i = 0; i < p_count; i++) Frame();
        }

        public static void RunSeconds(float p_seconds) => Frames((int)Math.Ceiling(p_seconds / FrameStep - 1e-4));

        public static void Frame()
        {
            Time.BeginFrame();
            UnityEngine.InputSystem.InputSystem.Update();
            RunStarts();
            // Physics steps once per frame by deltaTime, whereas Unity's automatic simulation runs
            // on its fixed timestep.
            Physics2D.Simulate(Time.deltaTime);
            RunUpdates(false);
            RunInvokes();
            RunCoroutines(false);
            RunStarts();
            RunUpdates(true);
            RunCoroutines(true);
            RunDestroys();
            RunSceneLoad();
            s_objects.RemoveAll(go => go.m_destroyed);
            s_behaviours.RemoveAll(mb => mb.m_destroyed);
            s_coroutines.RemoveAll(co => co.m_done);
            Time.EndFrame();
        }

        public static void Reset()
        {
            foreach (Transform l_root in s_roots.ToArray()) DestroyNow(l_root.gameObject);
            s_roots.Clear();
            s_objects.Clear();
            s_behaviours.Clear();
            s_coroutines.Clear();
            s_invokes.Clear();
            s_destroys.Clear();
            s_pendingScene = null;
            s_activeScene = "";
            s_suspend = 0;
            s_quitting = false;
            Application.QuitRequested = false;
            Time.Reset();
            // Reseeds with 0 on every Reset, whereas Unity seeds Random randomly at startup.
            Random.InitState(0);
        }

        // ---- registry and queries ----

        internal static void Register(GameObject p_go)
        {
            s_objects.Add(p_go);
            s_roots.Add(p_go.transform);
        }

        internal static List<T> FindAll<T>(bool p_includeInactive) where T : Object
        {
            List<T> l_found = new List<T>();
            foreach (GameObject l_go in s_objects)
            {
                if (l_go.m_destroyed || (!p_includeInactive && !l_go.activeInHierarchy)) continue;
                if (l_go is T l_goT) l_found.Add(l_goT);
                foreach (Component l_c in l_go.m_components)
                    if (l_c is T l_t && !l_c.m_destroyed) l_found.Add(l_t);
            }
            return l_found;
        }

        // ---- components and lifecycle ----

        internal static Component CreateComponent(GameObject p_go, Type p_type, bool p_requirements = true)
        {
            if (!typeof(Component).IsAssignableFrom(p_type) || p_type.IsAbstract)
                throw new ArgumentException("AddComponent: '" + p_type + "' is not a concrete Component type.");
            if (typeof(Transform).IsAssignableFrom(p_type))
            {
                if (p_type == typeof(RectTransform) && !(p_go.transform is RectTransform)) ReplaceTransform(p_go);
                return p_go.transform;
            }
            if (p_requirements)
                foreach (RequireComponent l_req in p_type.GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type l_needed in new[] { l_req.m_Type0, l_req.m_Type1, l_req.m_Type2 })
                        if (l_needed != null && !l_needed.IsAbstract && p_go.GetComponent(l_needed) == null) CreateComponent(p_go, l_needed);
            Component l_component = (Component)Activator.CreateInstance(p_type, true);
            SerializedFields.Fill(l_component);
            l_component.gameObject = p_go;
            p_go.m_components.Add(l_component);
            if (l_component is MonoBehaviour l_mb) s_behaviours.Add(l_mb);
            return l_component;
        }

        private static void ReplaceTransform(GameObject p_go)
        {
            Transform l_old = p_go.transform;
            RectTransform l_new = new RectTransform { gameObject = p_go };
            l_new.localPosition = l_old.localPosition;
            l_new.localRotation = l_old.localRotation;
            l_new.localScale = l_old.localScale;
            List<Transform> l_siblings = l_old.SiblingList();
            l_new.m_parent = l_old.m_parent;
            l_siblings[l_siblings.IndexOf(l_old)] = l_new;
            l_new.m_children.AddRange(l_old.m_children);
            foreach (Transform l_child in l_new.m_children) l_child.m_parent = l_new;
            p_go.m_components[p_go.m_components.IndexOf(l_old)] = l_new;
            p_go.transform = l_new;
            l_old.m_destroyed = true;
        }

        internal static void ActiveChanged(GameObject p_go, bool p_wasActive)
        {
            if (s_suspend > 0) return;
            bool l_now = p_go.activeInHierarchy;
            if (l_now == p_wasActive) return;
            if (l_now) Activate(p_go); else Deactivate(p_go);
        }

        internal static void Activate(GameObject p_go)
        {
            if (s_suspend > 0 || !p_go.activeInHierarchy) return;
            foreach (Component l_c in p_go.m_components.ToArray())
            {
                if (!(l_c is MonoBehaviour l_mb) || l_mb.m_destroyed) continue;
                if (!l_mb.m_awoken)
                {
                    l_mb.m_awoken = true;
                    Call(l_mb, Get(l_mb).Awake);
                }
                if (l_mb.m_enabled && !l_mb.m_onEnableCalled && !l_mb.m_destroyed && p_go.activeInHierarchy)
                {
                    l_mb.m_onEnableCalled = true;
                    Call(l_mb, Get(l_mb).OnEnable);
                }
            }
            foreach (Transform l_child in p_go.transform.m_children.ToArray())
                if (l_child.m_parent == p_go.transform) Activate(l_child.gameObject);
        }

        private static void Deactivate(GameObject p_go)
        {
            foreach (Component l_c in p_go.m_components.ToArray())
            {
                if (!(l_c is MonoBehaviour l_mb)) continue;
                StopAllCoroutines(l_mb);
                if (!l_mb.m_onEnableCalled) continue;
                l_mb.m_onEnableCalled = false;
                Call(l_mb, Get(l_mb).OnDisable);
            }
            foreach (Transform l_child in p_go.transform.m_children.ToArray())
                if (l_child.m_parent == p_go.transform) Deactivate(l_child.gameObject);
        }

        internal static void EnabledChanged(MonoBehaviour p_mb)
        {
            if (s_suspend > 0 || p_mb.m_destroyed || p_mb.gameObject == null || !p_mb.gameObject.activeInHierarchy || !p_mb.m_awoken) return;
            if (p_mb.m_enabled && !p_mb.m_onEnableCalled)
            {
                p_mb.m_onEnableCalled = true;
                Call(p_mb, Get(p_mb).OnEnable);
            }
            else if (!p_mb.m_enabled && p_mb.m_onEnableCalled)
            {
                p_mb.m_onEnableCalled = false;
                Call(p_mb, Get(p_mb).OnDisable);
            }
        }

        private static Callbacks Get(Object p_target)
        {
            Type l_type = p_target.GetType();
            if (s_callbacks.TryGetValue(l_type, out Callbacks l_cb)) return l_cb;
            l_cb = new Callbacks
            {
                Awake = Find(l_type, "Awake"), OnEnable = Find(l_type, "OnEnable"), Start = Find(l_type, "Start"),
                Update = Find(l_type, "Update"), LateUpdate = Find(l_type, "LateUpdate"), OnDisable = Find(l_type, "OnDisable"),
                OnDestroy = Find(l_type, "OnDestroy"), OnApplicationQuit = Find(l_type, "OnApplicationQuit"),
            };
            s_callbacks[l_type] = l_cb;
            return l_cb;
        }

        private static MethodInfo Find(Type p_type, string p_name)
        {
            for (Type l_t = p_type; l_t != null && l_t != typeof(MonoBehaviour) && l_t != typeof(ScriptableObject); l_t = l_t.BaseType)
            {
                MethodInfo l_m = l_t.GetMethod(p_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (l_m != null) return l_m;
            }
            return null;
        }

        private static object Call(Object p_target, MethodInfo p_method)
        {
            if (p_method == null) return null;
            try
            {
                return p_method.Invoke(p_target, null);
            }
            catch (TargetInvocationException l_e)
            {
                Debug.LogException(l_e.InnerException ?? l_e, p_target);
                return null;
            }
        }

        private static void RunStarts()
        {
            for (int i = 0; i < s_behaviours.Count; i++)
            {
                MonoBehaviour l_mb = s_behaviours[i];
                if (l_mb.m_started || !l_mb.m_awoken || !l_mb.isActiveAndEnabled) continue;
                l_mb.m_started = true;
                if (Call(l_mb, Get(l_mb).Start) is IEnumerator l_routine) StartCoroutine(l_mb, l_routine);
            }
        }

        private static void RunUpdates(bool p_late)
        {
            int l_count = s_behaviours.Count;
            for (int i = 0; i < l_count; i++)
            {
                MonoBehaviour l_mb = s_behaviours[i];
                if (!l_mb.m_started || !l_mb.isActiveAndEnabled) continue;
                Callbacks l_cb = Get(l_mb);
                Call(l_mb, p_late ? l_cb.LateUpdate : l_cb.Update);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour p_owner, string p_method, float p_time)
            => s_invokes.Add(new Invocation { owner = p_owner, method = p_method, at = Time.time + p_time });

        internal static void CancelInvoke(MonoBehaviour p_owner, string p_method)
            => s_invokes.RemoveAll(p_inv => p_inv.owner == p_owner && p_inv.method == p_method);

        private static void RunInvokes()
        {
            foreach (Invocation l_inv in s_invokes.ToArray())
            {
                if (Time.time < l_inv.at) continue;
                s_invokes.Remove(l_inv);
                if (Object.IsNull(l_inv.owner)) continue;
                MethodInfo l_m = null;
                for (Type l_t = l_inv.owner.GetType(); l_t != null && l_m == null; l_t = l_t.BaseType)
                    l_m = l_t.GetMethod(l_inv.method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                if (l_m == null) Debug.LogError("Trying to Invoke method: " + l_inv.owner.GetType().Name + "." + l_inv.method + " couldn't be called.");
                else Call(l_inv.owner, l_m);
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour p_owner, IEnumerator p_routine)
        {
            if (p_routine == null) throw new NullReferenceException("routine is null");
            if (Object.IsNull(p_owner) || !p_owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + p_owner.name + "' is inactive!");
                return null;
            }
            Coroutine l_co = new Coroutine(p_owner, p_routine);
            s_coroutines.Add(l_co);
            Step(l_co);
            // As the engine does: a routine that ended in its first step gives no handle.
            return l_co.m_done ? null : l_co;
        }

        internal static void StopCoroutine(MonoBehaviour p_owner, Coroutine p_routine)
        {
            if (p_routine != null && p_routine.m_owner == p_owner) p_routine.m_done = true;
        }

        internal static void StopCoroutine(MonoBehaviour p_owner, IEnumerator p_routine)
        {
            foreach (Coroutine l_co in s_coroutines)
                if (l_co.m_owner == p_owner && l_co.m_routine == p_routine) l_co.m_done = true;
        }

        internal static void StopAllCoroutines(MonoBehaviour p_owner)
        {
            foreach (Coroutine l_co in s_coroutines)
                if (ReferenceEquals(l_co.m_owner, p_owner)) l_co.m_done = true;
        }

        private static void Step(Coroutine p_co)
        {
            p_co.m_lastStepFrame = Time.frameCount;
            p_co.m_wait = null;
            while (!p_co.m_done)
            {
                IEnumerator l_top = p_co.m_stack.Peek();
                bool l_moved;
                try
                {
                    l_moved = l_top.MoveNext();
                }
                catch (Exception l_e)
                {
                    Debug.LogException(l_e, p_co.m_owner);
                    p_co.m_done = true;
                    return;
                }
                if (p_co.m_done) return;
                if (!l_moved)
                {
                    p_co.m_stack.Pop();
                    if (p_co.m_stack.Count == 0) p_co.m_done = true;
                    continue;
                }
                object l_yield = l_top.Current;
                if (l_yield is IEnumerator l_nested)
                {
                    p_co.m_stack.Push(l_nested);
                    continue;
                }
                if (l_yield is WaitForSeconds l_wait) p_co.m_resumeAt = Time.time + l_wait.m_seconds;
                p_co.m_wait = l_yield;
                return;
            }
        }

        private static bool Ready(Coroutine p_co, bool p_endOfFrame)
        {
            if (p_co.m_wait is WaitForEndOfFrame) return p_endOfFrame;
            if (p_endOfFrame || p_co.m_lastStepFrame == Time.frameCount) return false;
            if (p_co.m_wait is WaitForSeconds) return Time.time >= p_co.m_resumeAt;
            if (p_co.m_wait is Coroutine l_other) return l_other.m_done;
            return true;
        }

        private static void RunCoroutines(bool p_endOfFrame)
        {
            int l_count = s_coroutines.Count;
            for (int i = 0; i < l_count; i++)
            {
                Coroutine l_co = s_coroutines[i];
                if (l_co.m_done) continue;
                if (Object.IsNull(l_co.m_owner) || !l_co.m_owner.gameObject.activeInHierarchy) { l_co.m_done = true; continue; }
                if (Ready(l_co, p_endOfFrame)) Step(l_co);
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object p_obj, float p_delay)
        {
            if (Object.IsNull(p_obj)) return;
            if (p_delay > 0f) s_destroys.Add(new KeyValuePair<Object, float>(p_obj, Time.time + p_delay));
            else if (!p_obj.m_destroyQueued)
            {
                p_obj.m_destroyQueued = true;
                s_destroys.Add(new KeyValuePair<Object, float>(p_obj, -1f));
            }
        }

        private static void RunDestroys()
        {
            for (int l_guard = 0; l_guard < 100; l_guard++)
            {
                List<KeyValuePair<Object, float>> l_due = s_destroys.FindAll(p => p.Value < 0f || Time.time >= p.Value);
                if (l_due.Count == 0) return;
                s_destroys.RemoveAll(p => p.Value < 0f || Time.time >= p.Value);
                foreach (KeyValuePair<Object, float> l_entry in l_due) DestroyNow(l_entry.Key);
            }
        }

        internal static void DestroyNow(Object p_obj)
        {
            if (Object.IsNull(p_obj)) return;
            switch (p_obj)
            {
                case GameObject l_go:
                    if (l_go.activeInHierarchy) Deactivate(l_go);
                    CallOnDestroy(l_go);
                    l_go.transform.SiblingList().Remove(l_go.transform);
                    MarkDestroyed(l_go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component l_c:
                    if (l_c is MonoBehaviour l_mb)
                    {
                        StopAllCoroutines(l_mb);
                        if (l_mb.m_onEnableCalled) { l_mb.m_onEnableCalled = false; Call(l_mb, Get(l_mb).OnDisable); }
                        if (l_mb.m_awoken) Call(l_mb, Get(l_mb).OnDestroy);
                    }
                    l_c.gameObject.m_components.Remove(l_c);
                    l_c.m_destroyed = true;
                    break;
                case ScriptableObject l_so:
                    Call(l_so, Get(l_so).OnDisable);
                    Call(l_so, Get(l_so).OnDestroy);
                    l_so.m_destroyed = true;
                    break;
                default:
                    p_obj.m_destroyed = true;
                    break;
            }
        }

        private static void CallOnDestroy(GameObject p_go)
        {
            foreach (Component l_c in p_go.m_components.ToArray())
            {
                if (!(l_c is MonoBehaviour l_mb)) continue;
                StopAllCoroutines(l_mb);
                if (l_mb.m_awoken && !l_mb.m_destroyed) Call(l_mb, Get(l_mb).OnDestroy);
            }
            foreach (Transform l_child in p_go.transform.m_children.ToArray()) CallOnDestroy(l_child.gameObject);
        }

        private static void MarkDestroyed(GameObject p_go)
        {
            p_go.m_destroyed = true;
            foreach (Component l_c in p_go.m_components) l_c.m_destroyed = true;
            foreach (Transform l_child in p_go.transform.m_children) MarkDestroyed(l_child.gameObject);
        }

        internal static void MarkDontDestroy(Object p_target)
        {
            GameObject l_go = p_target as GameObject ?? (p_target as Component)?.gameObject;
            if (Object.IsNull(l_go)) return;
            if (l_go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            // Only flags the object so that RunSceneLoad skips it; unlike Unity, it is not moved
            // into a separate DontDestroyOnLoad scene.
            l_go.m_dontDestroyOnLoad = true;
        }

        // ---- scenes ----

        internal static void LoadScene(string p_name)
        {
            if (!s_scenes.ContainsKey(p_name))
            {
                Debug.LogError("Scene '" + p_name + "' couldn't be loaded because it has not been registered with EngineLoop.RegisterScene.");
                return;
            }
            s_pendingScene = p_name;
        }

        internal static void LoadScene(int p_index)
        {
            if (p_index < 0 || p_index >= s_sceneOrder.Count) Debug.LogError("Cannot load scene: Invalid scene index " + p_index + ".");
            else LoadScene(s_sceneOrder[p_index]);
        }

        internal static int SceneIndex(string p_name) => s_sceneOrder.IndexOf(p_name);

        private static void RunSceneLoad()
        {
            if (s_pendingScene == null) return;
            string l_name = s_pendingScene;
            s_pendingScene = null;
            foreach (Transform l_root in s_roots.ToArray())
                if (!l_root.gameObject.m_dontDestroyOnLoad) DestroyNow(l_root.gameObject);
            s_activeScene = l_name;
            Time.LevelLoaded();
            try
            {
                s_scenes[l_name]();
            }
            catch (Exception l_e)
            {
                Debug.LogException(l_e);
            }
        }

        // ---- assets and quit ----

        public static ScriptableObject NewAsset(Type p_type)
        {
            if (!typeof(ScriptableObject).IsAssignableFrom(p_type) || p_type.IsAbstract)
                throw new ArgumentException("'" + p_type + "' is not a concrete ScriptableObject type.");
            // Unlike ScriptableObject.CreateInstance, creating the asset runs neither Awake nor
            // OnEnable; AwakeAsset runs them when the host calls it.
            ScriptableObject l_asset = (ScriptableObject)Activator.CreateInstance(p_type, true);
            SerializedFields.Fill(l_asset);
            l_asset.name = "";
            return l_asset;
        }

        public static void AwakeAsset(ScriptableObject p_asset)
        {
            Call(p_asset, Get(p_asset).Awake);
            Call(p_asset, Get(p_asset).OnEnable);
        }

        internal static void Quit()
        {
            // Unlike Unity, quitting only sets flags, raises the quit callbacks and saves
            // PlayerPrefs; no object gets OnDisable or OnDestroy, and Frame keeps working if the
            // host goes on calling it.
            if (s_quitting) return;
            s_quitting = true;
            Application.QuitRequested = true;
            try { Application.RaiseQuitting(); } catch (Exception l_e) { Debug.LogException(l_e); }
            foreach (MonoBehaviour l_mb in s_behaviours.ToArray())
                if (!l_mb.m_destroyed && l_mb.gameObject.activeInHierarchy) Call(l_mb, Get(l_mb).OnApplicationQuit);
            PlayerPrefs.Save();
        }
    }
}
