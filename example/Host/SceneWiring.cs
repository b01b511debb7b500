// The host's part: what loading a Unity scene gives the game's objects: children made from the serialized
// references that the scene would hold, references to the scene's managers and screens, fields set by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Solbevio.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Solbevio.Example.Host
{
    public static class SceneWiring
    {
        private const int MAX_DEPTH = 4;
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Assembly s_standIns = typeof(UnityEngine.Object).Assembly;

        /// <summary>
        /// The game's entity types that a scene does not hold in a null field: a card, a stack, a fighter... come at
        /// run time. AutoWire leaves such fields null (unless the object or a parent has one). Add to it as needed.
        /// </summary>
        public static readonly HashSet<string> NeverMake = new HashSet<string>
        {
            "Card", "Stackable", "Draggable", "Pack", "PackInBoard", "Mission", "Fighter", "Trainer", "Board", "Ability",
            "AbilityBehaviour", "CardInBoard", "Tent", "Trader", "Storage", "Equipment", "EquipmentBehavior",
        };

        /// <summary>
        /// A new GameObject, inactive so that its components wake only when it is activated with its fields set; under
        /// p_parent when given; with a RectTransform for UI.
        /// </summary>
        public static GameObject NewObject(string p_name, Transform p_parent = null, bool p_ui = false)
        {
            GameObject l_go = p_ui ? new GameObject(p_name, typeof(RectTransform)) : new GameObject(p_name);
            l_go.SetActive(false);
            if (p_parent != null)
            {
                l_go.transform.SetParent(p_parent, false);
            }
            return l_go;
        }

        /// <summary>
        /// A new active child that wakes with its parent: for parts inside an object that is still being built.
        /// </summary>
        public static GameObject Child(string p_name, Transform p_parent, bool p_ui = true)
        {
            GameObject l_go = NewObject(p_name, p_parent, p_ui);
            l_go.SetActive(true);
            return l_go;
        }

        /// <summary>
        /// Adds a component given by its type's name (for the game's types that the build may leave out).
        /// </summary>
        public static Component Add(GameObject p_go, string p_typeName)
        {
            Type l_type = Assets.FindType(p_typeName);
            if (l_type == null)
            {
                Debug.LogError("SceneWiring: no component type '" + p_typeName + "' in the build.");
                return null;
            }
            return p_go.AddComponent(l_type);
        }

        /// <summary>
        /// Sets a field by its name (declared by the type or a base type; a former name is accepted).
        /// </summary>
        public static void Set(object p_target, string p_field, object p_value)
        {
            if (p_target == null)
            {
                Debug.LogError("SceneWiring: Set '" + p_field + "' on null.");
                return;
            }
            FieldInfo l_field = Assets.FindField(p_target.GetType(), p_field);
            if (l_field == null)
            {
                Debug.LogError("SceneWiring: no field '" + p_field + "' in " + p_target.GetType().Name + ".");
                return;
            }
            l_field.SetValue(p_target, p_value);
        }

        public static object Get(object p_target, string p_field)
        {
            FieldInfo l_field = p_target == null ? null : Assets.FindField(p_target.GetType(), p_field);
            return l_field?.GetValue(p_target);
        }

        public static T Get<T>(object p_target, string p_field) => Get(p_target, p_field) is T l_t ? l_t : default;

        /// <summary>
        /// Fills every component's null serialized reference to a GameObject or a Component under p_root: a manager
        /// or window of that type already in the scene, else a new child named after the field, whose own references
        /// are filled in turn (to a bounded depth). Call it before the root is activated.
        /// </summary>
        public static void AutoWire(GameObject p_root)
        {
            foreach (Component l_component in p_root.GetComponentsInChildren<Component>(true))
            {
                Wire(l_component, l_component.gameObject, 0);
            }
        }

        private static void Wire(object p_target, GameObject p_owner, int p_depth)
        {
            if (p_depth > MAX_DEPTH)
            {
                return;
            }
            for (Type l_t = p_target.GetType(); l_t != null && l_t != typeof(object) && l_t.Assembly != s_standIns; l_t = l_t.BaseType)
            {
                foreach (FieldInfo l_field in l_t.GetFields(DECLARED))
                {
                    if (l_field.IsInitOnly || l_field.IsLiteral || (!l_field.IsPublic && !l_field.IsDefined(typeof(SerializeField), true)))
                    {
                        continue;
                    }
                    // [ReadOnly] and [HideInInspector] fields are state that the game sets at run time.
                    if (l_field.IsDefined(typeof(NaughtyAttributes.ReadOnlyAttribute), true) || l_field.IsDefined(typeof(HideInInspector), true))
                    {
                        continue;
                    }
                    Type l_type = l_field.FieldType;
                    object l_value = l_field.GetValue(p_target);
                    if (l_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(l_type))
                    {
                        if (l_value is UnityEngine.Object l_obj && l_obj != null)
                        {
                            continue;
                        }
                        object l_made = Make(l_field.Name, l_type, p_owner, p_depth);
                        if (l_made != null)
                        {
                            l_field.SetValue(p_target, l_made);
                        }
                    }
                    else if (l_value != null && !l_type.IsPrimitive && !l_type.IsEnum && l_type.IsDefined(typeof(SerializableAttribute), false)
                        && l_type.Assembly != s_standIns && !(l_value is IEnumerable) && !typeof(Delegate).IsAssignableFrom(l_type))
                    {
                        // A [Serializable] class or struct of the game's (e.g. a group of animations): its references
                        // too; a struct is wired boxed and set back.
                        Wire(l_value, p_owner, p_depth + 1);
                        if (l_type.IsValueType)
                        {
                            l_field.SetValue(p_target, l_value);
                        }
                    }
                }
            }
        }

        private static object Make(string p_fieldName, Type p_type, GameObject p_owner, int p_depth)
        {
            if (p_type != typeof(GameObject))
            {
                // A prefab's parts refer to the components on the same object or above it.
                for (Transform l_t = p_owner.transform; l_t != null && !typeof(Transform).IsAssignableFrom(p_type); l_t = l_t.parent)
                {
                    Component l_near = l_t.GetComponent(p_type);
                    if (l_near != null)
                    {
                        return l_near;
                    }
                }
                if (NeverMake.Contains(p_type.Name))
                {
                    return null;
                }
                if (typeof(Singleton).IsAssignableFrom(p_type) || IsWindow(p_type)
                    || typeof(EventSystem).IsAssignableFrom(p_type) || typeof(Camera).IsAssignableFrom(p_type))
                {
                    Component[] l_found = UnityEngine.Object.FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID);
                    foreach (Component l_obj in l_found)
                    {
                        if (l_obj.GetType() == p_type || (p_type.IsAbstract && p_type.IsInstanceOfType(l_obj)))
                        {
                            return l_obj;
                        }
                    }
                    // A manager is not made up: the scene builder adds those it holds.
                    if (typeof(Singleton).IsAssignableFrom(p_type))
                    {
                        return null;
                    }
                }
                p_type = Concrete(p_type);
                if (p_type == null)
                {
                    return null;
                }
                // A screen's own CanvasGroup sits on the screen, so its alpha shows or hides all of it.
                if (p_type == typeof(CanvasGroup) && p_fieldName == "m_canvasGroup" && p_owner.GetComponent<CanvasGroup>() == null)
                {
                    return p_owner.AddComponent<CanvasGroup>();
                }
            }
            bool l_ui = p_owner.transform is RectTransform || typeof(UIBehaviour).IsAssignableFrom(p_type) || typeof(CanvasGroup) == p_type;
            GameObject l_go = NewObject(Name(p_fieldName), p_owner.transform, l_ui);
            object l_result = l_go;
            if (p_type != typeof(GameObject))
            {
                Component l_component = l_go.AddComponent(p_type);
                l_result = l_component;
                if (l_component is Button)
                {
                    // A button's label: the code reads some through GetComponentInChildren.
                    Child("Text", l_go.transform).AddComponent<TextMeshProUGUI>();
                }
                foreach (Component l_part in l_go.GetComponents<Component>())
                {
                    Wire(l_part, l_go, p_depth + 1);
                }
            }
            l_go.SetActive(true);
            return l_result;
        }

        // The game's windows (NavigableWindow and below) are screens that the scene holds once.
        private static bool IsWindow(Type p_type)
        {
            Type l_window = Assets.FindType("Solbevio.UI.NavigableWindow");
            return l_window != null && l_window.IsAssignableFrom(p_type);
        }

        /// <summary>
        /// The type that a scene would put in a field of an abstract type.
        /// </summary>
        private static Type Concrete(Type p_type)
        {
            if (!p_type.IsAbstract)
            {
                return p_type;
            }
            if (typeof(TMP_Text).IsAssignableFrom(typeof(TextMeshProUGUI)) && p_type.IsAssignableFrom(typeof(TextMeshProUGUI)))
            {
                return typeof(TextMeshProUGUI);
            }
            if (p_type.IsAssignableFrom(typeof(Image)))
            {
                return typeof(Image);
            }
            if (p_type.IsAssignableFrom(typeof(Button)))
            {
                return typeof(Button);
            }
            if (p_type.IsAssignableFrom(typeof(SpriteRenderer)))
            {
                return typeof(SpriteRenderer);
            }
            if (p_type.IsAssignableFrom(typeof(BoxCollider2D)))
            {
                return typeof(BoxCollider2D);
            }
            return null;
        }

        // "m_newGameButton" -> "NewGameButton"
        private static string Name(string p_field)
        {
            string l_name = p_field.StartsWith("<") ? p_field.Substring(1, p_field.IndexOf('>') - 1) : p_field;
            if (l_name.StartsWith("m_") || l_name.StartsWith("_"))
            {
                l_name = l_name.Substring(l_name.IndexOf('_') + 1);
            }
            return l_name.Length > 0 ? char.ToUpperInvariant(l_name[0]) + l_name.Substring(1) : p_field;
        }

        /// <summary>
        /// The object's path from its root, "Root/Child/Leaf".
        /// </summary>
        public static string PathOf(Transform p_transform)
        {
            string l_path = p_transform.name;
            for (Transform l_t = p_transform.parent; l_t != null; l_t = l_t.parent)
            {
                l_path = l_t.name + "/" + l_path;
            }
            return l_path;
        }

        /// <summary>
        /// The live object at a path ("Root/Child", or a tail of it) or with that name; active ones first.
        /// </summary>
        public static GameObject Find(string p_pathOrName)
        {
            GameObject l_inactive = null;
            foreach (Transform l_t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            {
                string l_path = PathOf(l_t);
                if (l_path == p_pathOrName || l_path.EndsWith("/" + p_pathOrName, StringComparison.Ordinal))
                {
                    if (l_t.gameObject.activeInHierarchy)
                    {
                        return l_t.gameObject;
                    }
                    l_inactive ??= l_t.gameObject;
                }
            }
            return l_inactive;
        }

        /// <summary>
        /// Root objects of the scene, in creation order.
        /// </summary>
        public static List<GameObject> Roots()
        {
            List<GameObject> l_roots = new List<GameObject>();
            foreach (Transform l_t in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.InstanceID))
            {
                if (l_t.parent == null)
                {
                    l_roots.Add(l_t.gameObject);
                }
            }
            return l_roots;
        }
    }
}
