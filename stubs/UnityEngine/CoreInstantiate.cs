// Stand-in for the Unity engine (Object.Instantiate): not Unity's code; clones a GameObject tree and its components' serialized fields by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Assembly s_engine = typeof(Object).Assembly;
        private static readonly HashSet<Type> s_stop = new HashSet<Type>
        {
            typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour),
            typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform),
        };

        internal static Object Clone(Object p_original, Transform p_parent, bool p_worldSpace, Vector3? p_position, Quaternion? p_rotation)
        {
            if (Object.IsNull(p_original)) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> l_map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject l_srcGo = p_original as GameObject ?? (p_original as Component)?.gameObject;
            if (l_srcGo == null)
            {
                Object l_copy = (Object)NewInstance(p_original.GetType());
                CopyFields(p_original, l_copy, l_map);
                l_copy.name = p_original.name + "(Clone)";
                if (l_copy is ScriptableObject l_so) EngineLoop.AwakeAsset(l_so);
                return l_copy;
            }

            GameObject l_root;
            EngineLoop.s_suspend++;
            try
            {
                List<KeyValuePair<Component, Component>> l_pairs = new List<KeyValuePair<Component, Component>>();
                l_root = CloneTree(l_srcGo, null, l_map, l_pairs);
                foreach (KeyValuePair<Component, Component> l_pair in l_pairs) CopyComponent(l_pair.Key, l_pair.Value, l_map);
                l_root.name = l_srcGo.name + "(Clone)";
                Transform l_t = l_root.transform, l_src = l_srcGo.transform;
                l_t.SetParent(p_parent, false);
                if (p_position.HasValue)
                {
                    l_t.position = p_position.Value;
                    l_t.rotation = p_rotation.Value;
                }
                else if (p_parent == null || p_worldSpace)
                {
                    l_t.position = l_src.position;
                    l_t.rotation = l_src.rotation;
                }
            }
            finally
            {
                EngineLoop.s_suspend--;
            }
            EngineLoop.Activate(l_root);
            return p_original is GameObject ? l_root : (Object)l_map[p_original];
        }

        private static GameObject CloneTree(GameObject p_src, Transform p_parent, Dictionary<object, object> p_map,
            List<KeyValuePair<Component, Component>> p_pairs)
        {
            GameObject l_go = p_src.transform is RectTransform ? new GameObject(p_src.name, typeof(RectTransform)) : new GameObject(p_src.name);
            l_go.m_activeSelf = p_src.m_activeSelf;
            l_go.tag = p_src.tag;
            l_go.layer = p_src.layer;
            p_map[p_src] = l_go;
            p_map[p_src.transform] = l_go.transform;
            p_pairs.Add(new KeyValuePair<Component, Component>(p_src.transform, l_go.transform));
            if (p_parent != null)
            {
                EngineLoop.s_roots.Remove(l_go.transform);
                l_go.transform.m_parent = p_parent;
                p_parent.m_children.Add(l_go.transform);
            }
            foreach (Component l_c in p_src.m_components)
            {
                if (l_c is Transform || l_c.m_destroyed) continue;
                Component l_clone = EngineLoop.CreateComponent(l_go, l_c.GetType(), false);
                p_map[l_c] = l_clone;
                p_pairs.Add(new KeyValuePair<Component, Component>(l_c, l_clone));
            }
            foreach (Transform l_child in p_src.transform.m_children)
                if (!l_child.m_destroyed) CloneTree(l_child.gameObject, l_go.transform, p_map, p_pairs);
            return l_go;
        }

        private static void CopyComponent(Component p_src, Component p_dst, Dictionary<object, object> p_map)
        {
            if (p_src is Transform l_st && p_dst is Transform l_dt)
            {
                l_dt.localPosition = l_st.localPosition;
                l_dt.localRotation = l_st.localRotation;
                l_dt.localScale = l_st.localScale;
            }
            if (p_src is Behaviour l_sb && p_dst is Behaviour l_db) l_db.m_enabled = l_sb.m_enabled;
            CopyFields(p_src, p_dst, p_map);
        }

        private static void CopyFields(object p_src, object p_dst, Dictionary<object, object> p_map)
        {
            for (Type l_t = p_src.GetType(); l_t != null && !s_stop.Contains(l_t); l_t = l_t.BaseType)
            {
                bool l_all = l_t.Assembly == s_engine;
                foreach (FieldInfo l_f in l_t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (l_all ? IsCopiedEngineField(l_f) : IsSerialized(l_f)) l_f.SetValue(p_dst, MapValue(l_f.GetValue(p_src), p_map));
            }
        }

        // A stand-in's fields are its serialized state, all but the [NonSerialized] ones and delegates (runtime listeners).
        private static bool IsCopiedEngineField(FieldInfo p_field)
            => !p_field.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(p_field.FieldType);

        // The fields Unity's serializer keeps: public or [SerializeField], not readonly or [NonSerialized], of a type it can store.
        private static bool IsSerialized(FieldInfo p_field)
        {
            if (p_field.IsInitOnly || p_field.IsDefined(typeof(NonSerializedAttribute), false)) return false;
            if (!p_field.IsPublic && !p_field.IsDefined(typeof(SerializeField), false)) return false;
            return IsSerializableType(p_field.FieldType, true);
        }

        private static bool IsSerializableType(Type p_type, bool p_allowCollection)
        {
            if (p_type.IsPrimitive || p_type.IsEnum || p_type == typeof(string) || typeof(Object).IsAssignableFrom(p_type)) return true;
            if (typeof(Delegate).IsAssignableFrom(p_type)) return false;
            if (p_type.IsArray) return p_allowCollection && p_type.GetArrayRank() == 1 && IsSerializableType(p_type.GetElementType(), false);
            if (p_type.IsGenericType && p_type.GetGenericTypeDefinition() == typeof(List<>))
                return p_allowCollection && IsSerializableType(p_type.GetGenericArguments()[0], false);
            if (p_type.Assembly == s_engine) return true;
            if (p_type.IsInterface || p_type.IsAbstract) return false;
            return IsMarked(p_type) && !IsSystemType(p_type);
        }

        private static bool IsMarked(Type p_type) => p_type.IsDefined(typeof(SerializableAttribute), false);

        private static bool IsSystemType(Type p_type) => p_type.Namespace != null && p_type.Namespace.StartsWith("System");

        private static object MapValue(object p_value, Dictionary<object, object> p_map)
        {
            // A null stays null here; Unity's serializer instead fills a null field of a plain
            // serializable class with a new instance.
            if (p_value == null) return null;
            if (p_value is Object l_obj) return p_map.TryGetValue(l_obj, out object l_mapped) ? l_mapped : l_obj;
            Type l_type = p_value.GetType();
            if (l_type.IsValueType)
            {
                if (l_type.IsPrimitive || l_type.IsEnum || l_type.Assembly == s_engine || !IsMarked(l_type) || IsSystemType(l_type)) return p_value;
                object l_box = Activator.CreateInstance(l_type);
                CopyFields(p_value, l_box, p_map);
                return l_box;
            }
            if (p_value is string || p_value is Delegate || p_value is MemberInfo) return p_value;
            // An object reached twice, or through a cycle, gets one shared copy because the map
            // returns the first copy; Unity's serializer stores plain serializable classes by
            // value, so shared references become separate copies.
            if (p_map.TryGetValue(p_value, out object l_seen)) return l_seen;

            if (p_value is Array l_array)
            {
                Array l_copy = Array.CreateInstance(l_type.GetElementType(), l_array.Length);
                p_map[p_value] = l_copy;
                for (int i = 0; i < l_array.Length; i++) l_copy.SetValue(MapValue(l_array.GetValue(i), p_map), i);
                return l_copy;
            }
            if (p_value is IList l_list && l_type.IsGenericType && l_type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l_copy = (IList)Activator.CreateInstance(l_type);
                p_map[p_value] = l_copy;
                foreach (object l_item in l_list) l_copy.Add(MapValue(l_item, p_map));
                return l_copy;
            }
            if (p_value is IDictionary l_dict && l_type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary l_copy = (IDictionary)Activator.CreateInstance(l_type);
                p_map[p_value] = l_copy;
                foreach (DictionaryEntry l_entry in l_dict) l_copy[MapValue(l_entry.Key, p_map)] = MapValue(l_entry.Value, p_map);
                return l_copy;
            }
            if (IsSystemType(l_type))
            {
                MethodInfo l_add = l_type.GetMethod("Add", l_type.IsGenericType ? l_type.GetGenericArguments() : Type.EmptyTypes);
                if (!(p_value is IEnumerable l_items) || l_add == null || l_type.GetConstructor(Type.EmptyTypes) == null) return p_value;
                object l_copy = Activator.CreateInstance(l_type);
                p_map[p_value] = l_copy;
                foreach (object l_item in l_items) l_add.Invoke(l_copy, new[] { MapValue(l_item, p_map) });
                return l_copy;
            }
            if (l_type.Assembly == s_engine || IsMarked(l_type))
            {
                object l_copy = NewInstance(l_type);
                p_map[p_value] = l_copy;
                CopyFields(p_value, l_copy, p_map);
                return l_copy;
            }
            return p_value;
        }

        private static object NewInstance(Type p_type)
        {
            try
            {
                return Activator.CreateInstance(p_type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(p_type);
            }
        }
    }
}
