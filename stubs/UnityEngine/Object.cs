// Stand-in for the Unity engine (UnityEngine.Object): not Unity's code; the object model that the game's code runs on here.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int s_nextId;
        private readonly int m_id = ++s_nextId;
        private string m_name;
        internal bool m_destroyed;
        internal bool m_destroyQueued;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_name;
        internal virtual void SetName(string p_name) => m_name = p_name;

        public int GetInstanceID() => m_id;

        public override string ToString() => IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";

        internal static bool IsNull(Object p_obj) => ReferenceEquals(p_obj, null) || p_obj.m_destroyed;

        public static bool operator ==(Object p_a, Object p_b)
        {
            bool l_aNull = IsNull(p_a), l_bNull = IsNull(p_b);
            if (l_aNull || l_bNull) return l_aNull && l_bNull;
            return ReferenceEquals(p_a, p_b);
        }

        public static bool operator !=(Object p_a, Object p_b) => !(p_a == p_b);

        public static implicit operator bool(Object p_obj) => !IsNull(p_obj);

        public override bool Equals(object p_other) => p_other is Object l_o ? this == l_o : p_other == null && IsNull(this);
        public override int GetHashCode() => m_id;

        public static void Destroy(Object p_obj) => Destroy(p_obj, 0f);
        public static void Destroy(Object p_obj, float p_delay) => EngineLoop.QueueDestroy(p_obj, p_delay);
        public static void DestroyImmediate(Object p_obj) => EngineLoop.DestroyNow(p_obj);
        public static void DontDestroyOnLoad(Object p_target) => EngineLoop.MarkDontDestroy(p_target);

        public static Object Instantiate(Object p_original) => Cloner.Clone(p_original, null, false, null, null);

        public static T Instantiate<T>(T p_original) where T : Object
            => (T)Cloner.Clone(p_original, null, false, null, null);

        public static T Instantiate<T>(T p_original, Transform p_parent) where T : Object
            => (T)Cloner.Clone(p_original, p_parent, false, null, null);

        public static T Instantiate<T>(T p_original, Transform p_parent, bool p_instantiateInWorldSpace) where T : Object
            => (T)Cloner.Clone(p_original, p_parent, p_instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T p_original, Vector3 p_position, Quaternion p_rotation) where T : Object
            => (T)Cloner.Clone(p_original, null, true, p_position, p_rotation);

        public static T Instantiate<T>(T p_original, Vector3 p_position, Quaternion p_rotation, Transform p_parent) where T : Object
            => (T)Cloner.Clone(p_original, p_parent, true, p_position, p_rotation);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode p_sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, p_sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive p_inactive, FindObjectsSortMode p_sortMode) where T : Object
        {
            List<T> l_found = EngineLoop.FindAll<T>(p_inactive == FindObjectsInactive.Include);
            if (p_sortMode == FindObjectsSortMode.InstanceID) l_found.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            return l_found.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.FindAll<T>(false).ToArray();

        public static T FindObjectOfType<T>() where T : Object
        {
            List<T> l_found = EngineLoop.FindAll<T>(false);
            return l_found.Count > 0 ? l_found[0] : null;
        }
    }
}
