// Stand-in for the Unity engine (the serializer's defaults): not Unity's code; fills the null serialized fields of a new component or asset, as loading it from a scene or asset would.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Unity never leaves a serialized string, list, array, [Serializable] class or UnityEvent null:
    /// it gives "" , an empty list or array, or a new instance. Object references stay null.
    /// Only fields declared by the game's types are filled; the stand-ins set up their own.
    /// </summary>
    internal static class SerializedFields
    {
        /// <summary>
        /// Nesting depth is capped here. Fields of the target are defaulted at depth 1 and a
        /// [Serializable] class is made only below depth 7, so the first null class field seven
        /// levels down stays null. Unity's serializer allows ten levels.
        /// </summary>
        private const int MaxDepth = 7;
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_standIns = typeof(Object).Assembly;
        private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        public static void Fill(object p_target) => Fill(p_target, 0);

        private static void Fill(object p_target, int p_depth)
        {
            foreach (FieldInfo l_field in FieldsOf(p_target.GetType()))
            {
                object l_value = l_field.GetValue(p_target);
                if (l_field.FieldType.IsValueType)
                {
                    // A [Serializable] struct of the game's: fill the strings and lists inside it.
                    if (l_value == null || p_depth + 1 >= MaxDepth) continue;
                    Fill(l_value, p_depth + 1);
                    l_field.SetValue(p_target, l_value);
                    continue;
                }
                if (l_value != null) continue;
                object l_new = Default(l_field.FieldType, p_depth + 1);
                if (l_new != null) l_field.SetValue(p_target, l_new);
            }
        }

        private static List<FieldInfo> FieldsOf(Type p_type)
        {
            if (s_fields.TryGetValue(p_type, out List<FieldInfo> l_list)) return l_list;
            l_list = new List<FieldInfo>();
            for (Type l_t = p_type; l_t != null && l_t != typeof(object) && l_t != typeof(ValueType) && l_t.Assembly != s_standIns; l_t = l_t.BaseType)
            {
                foreach (FieldInfo l_f in l_t.GetFields(Declared))
                {
                    if (l_f.IsInitOnly || l_f.IsNotSerialized || l_f.IsLiteral) continue;
                    if (!l_f.IsPublic && !l_f.IsDefined(typeof(SerializeField), true)) continue;
                    if (HasAttribute(l_f, "SerializeReference")) continue;
                    Type l_ft = l_f.FieldType;
                    if (l_ft.IsValueType && (l_ft.IsPrimitive || l_ft.IsEnum || l_ft.Assembly == s_standIns || !IsSerializableClass(l_ft))) continue;
                    l_list.Add(l_f);
                }
            }
            s_fields[p_type] = l_list;
            return l_list;
        }

        // The value Unity's serializer gives a null field of this type; null when it keeps null.
        private static object Default(Type p_type, int p_depth)
        {
            if (p_type == typeof(string)) return "";
            if (typeof(Object).IsAssignableFrom(p_type)) return null;
            if (p_type.IsArray)
                return p_type.GetArrayRank() == 1 && IsElement(p_type.GetElementType()) ? Array.CreateInstance(p_type.GetElementType(), 0) : null;
            if (p_type.IsGenericType && p_type.GetGenericTypeDefinition() == typeof(List<>))
                return IsElement(p_type.GetGenericArguments()[0]) ? Activator.CreateInstance(p_type) : null;
            if (IsUnityEvent(p_type)) return New(p_type);
            if (!IsSerializableClass(p_type) || p_depth >= MaxDepth) return null;
            object l_obj = New(p_type);
            if (l_obj != null && p_type.Assembly != s_standIns) Fill(l_obj, p_depth);
            return l_obj;
        }

        private static bool IsElement(Type p_type)
            => p_type.IsValueType || p_type == typeof(string) || typeof(Object).IsAssignableFrom(p_type)
               || IsUnityEvent(p_type) || IsSerializableClass(p_type);

        private static bool IsSerializableClass(Type p_type)
            => !p_type.IsAbstract && !p_type.IsInterface && !p_type.ContainsGenericParameters && !typeof(Delegate).IsAssignableFrom(p_type)
               && p_type.IsDefined(typeof(SerializableAttribute), false)
               && !(p_type.IsGenericType && p_type.Namespace != null && p_type.Namespace.StartsWith("System", StringComparison.Ordinal));

        private static bool IsUnityEvent(Type p_type)
        {
            if (p_type.IsAbstract) return false;
            for (Type l_t = p_type; l_t != null; l_t = l_t.BaseType)
                if (l_t.IsGenericType && l_t.GetGenericTypeDefinition() == typeof(Events.UnityEventBase<>)) return true;
            return false;
        }

        private static object New(Type p_type)
        {
            try
            {
                return p_type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(p_type, true)
                    : RuntimeHelpers.GetUninitializedObject(p_type);
            }
            catch (Exception l_e)
            {
                Debug.LogException(l_e is TargetInvocationException && l_e.InnerException != null ? l_e.InnerException : l_e);
                return null;
            }
        }

        private static bool HasAttribute(MemberInfo p_member, string p_name)
        {
            foreach (object l_a in p_member.GetCustomAttributes(true))
            {
                string l_n = l_a.GetType().Name;
                if (l_n == p_name || l_n == p_name + "Attribute") return true;
            }
            return false;
        }
    }
}
