// The host's part: loads the game data (data/**/*.json, one asset a file) into ScriptableObject instances, as Unity
// loads the assets that a scene references. Format: { "type": "CardDataConfig", "name": "CRD_X", "fields": { ... } }.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ES3Internal;
using FMODUnity;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace Solbevio.Example.Host
{
    /// <summary>
    /// Static registry whose lists and dictionaries are shared by every method here: LoadAll fills
    /// s_assets, Convert and Reference read them to resolve names, and RegisterPrefab later
    /// completes prefab references that Reference left pending. Nothing is cleared, so every load
    /// or Add accumulates into the same state.
    /// </summary>
    public static class Assets
    {
        /// <summary>
        /// DeclaredOnly makes each step of a base-type walk see only that one level, and NonPublic
        /// lets private serialized fields be found as well as public ones.
        /// </summary>
        private const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Kept in creation order; Get and Reference scan it linearly and take the first match, so
        /// with two assets of one name and type the one from the earlier file (ordinal path order)
        /// wins.
        /// </summary>
        private static readonly List<ScriptableObject> s_assets = new List<ScriptableObject>();
        /// <summary>
        /// Keyed by the name data uses; registering the same name again replaces the earlier
        /// prefab.
        /// </summary>
        private static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
        /// <summary>
        /// Each entry pairs a prefab name with the setter for one field, array slot or list slot;
        /// the same name may appear many times, once per reference.
        /// </summary>
        private static readonly List<KeyValuePair<string, Action<GameObject>>> s_pendingPrefabs = new List<KeyValuePair<string, Action<GameObject>>>();
        /// <summary>
        /// Keyed by the requested field type, so Sprite and Texture2D fields get separate cached
        /// objects.
        /// </summary>
        private static readonly Dictionary<Type, Object> s_placeholders = new Dictionary<Type, Object>();
        /// <summary>
        /// Built on the first FindType call and reused afterwards.
        /// </summary>
        private static Dictionary<string, Type> s_typesByName;
        private static string s_dataDir;

        /// <summary>
        /// The data folder: env SOLBEVIO_DATA_DIR, or the first "data" folder found walking up from the current
        /// directory and then from the program's directory.
        /// </summary>
        public static string DataDir
        {
            get
            {
                // Only a successful search is cached; a null result is not stored, so the next
                // call searches again.
                if (s_dataDir != null)
                {
                    return s_dataDir;
                }
                // The variable is used only if it names an existing folder; otherwise it is
                // ignored and the directory walk runs.
                string l_env = Environment.GetEnvironmentVariable("SOLBEVIO_DATA_DIR");
                if (!string.IsNullOrEmpty(l_env) && Directory.Exists(l_env))
                {
                    return s_dataDir = Path.GetFullPath(l_env);
                }
                // Each start folder is walked up to the root before the next is tried; e.g. from
                // /a/b with only /a/data present, /a/b/data is checked, then /a/data is returned.
                foreach (string l_start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                {
                    for (DirectoryInfo l_dir = new DirectoryInfo(l_start); l_dir != null; l_dir = l_dir.Parent)
                    {
                        string l_data = Path.Combine(l_dir.FullName, "data");
                        if (Directory.Exists(l_data))
                        {
                            return s_dataDir = l_data;
                        }
                    }
                }
                // Callers get null when no data folder exists anywhere on either path.
                return null;
            }
        }

        /// <summary>
        /// Exposes the live list rather than a copy, so callers see assets loaded or added later.
        /// </summary>
        public static IReadOnlyList<ScriptableObject> Loaded => s_assets;

        /// <summary>
        /// Loads every data/**/*.json but data/Localization: creates all the assets first, then fills their fields
        /// (so references by name reach any asset), then wakes them.
        /// </summary>
        public static void LoadAll(string p_dataDir)
        {
            List<KeyValuePair<ScriptableObject, JObject>> l_loaded = new List<KeyValuePair<ScriptableObject, JObject>>();
            // The trailing separator keeps a sibling folder such as "LocalizationExtra" from
            // matching the prefix; both sides go through GetFullPath so relative and absolute
            // forms compare alike, and the ordinal comparison is case-sensitive.
            string l_localization = Path.Combine(Path.GetFullPath(p_dataDir), "Localization") + Path.DirectorySeparatorChar;
            // Sorting ordinally fixes the creation order regardless of how the file system
            // enumerates, which decides which asset wins a name collision.
            List<string> l_files = Directory.GetFiles(p_dataDir, "*.json", SearchOption.AllDirectories)
                .Where(l_f => !Path.GetFullPath(l_f).StartsWith(l_localization, StringComparison.Ordinal))
                .OrderBy(l_f => l_f, StringComparer.Ordinal).ToList();

            foreach (string l_file in l_files)
            {
                JObject l_json;
                // A file that fails to read or parse is logged and skipped; the remaining files
                // still load.
                try
                {
                    l_json = JObject.Parse(File.ReadAllText(l_file));
                }
                catch (Exception l_e)
                {
                    Debug.LogError("Assets: " + l_file + ": " + l_e.Message);
                    continue;
                }
                // A missing "type" key gives null, which FindType turns into null, so the file is
                // reported and skipped below.
                string l_typeName = (string)l_json["type"];
                Type l_type = FindType(l_typeName);
                // Abstract types and non-ScriptableObject types cannot become assets, so such a
                // file is reported and skipped.
                if (l_type == null || !typeof(ScriptableObject).IsAssignableFrom(l_type) || l_type.IsAbstract)
                {
                    Debug.LogError("Assets: " + l_file + ": no ScriptableObject type '" + l_typeName + "'.");
                    continue;
                }
                ScriptableObject l_asset = EngineLoop.NewAsset(l_type);
                // Without a "name" key the file name is used, e.g. data/Cards/CRD_X.json becomes
                // CRD_X.
                l_asset.name = (string)l_json["name"] ?? Path.GetFileNameWithoutExtension(l_file);
                // Added before any fields are set, so the next pass can resolve a reference to an
                // asset that comes from a later file.
                s_assets.Add(l_asset);
                // A missing or non-object "fields" value is stored as null; that asset keeps its
                // default field values.
                l_loaded.Add(new KeyValuePair<ScriptableObject, JObject>(l_asset, l_json["fields"] as JObject));
            }

            // Second pass: every asset now exists in s_assets, so references by name can resolve
            // regardless of file order.
            foreach (KeyValuePair<ScriptableObject, JObject> l_pair in l_loaded)
            {
                if (l_pair.Value != null)
                {
                    // The asset's name is passed as context so warnings and errors say which asset
                    // they concern.
                    SetFields(l_pair.Key, l_pair.Value, l_pair.Key.name);
                }
            }

            // Third pass: registration and waking happen only after every asset's fields are set,
            // so code run while waking one asset finds the others already filled.
            foreach (KeyValuePair<ScriptableObject, JObject> l_pair in l_loaded)
            {
                ES3ReferenceMgrBase.Current.Add(l_pair.Key);
                EngineLoop.AwakeAsset(l_pair.Key);
            }
        }

        /// <summary>
        /// Searches only ScriptableObjects in s_assets, never prefabs; the name must match exactly
        /// and the asset must be a T, otherwise null.
        /// </summary>
        public static T Get<T>(string p_name) where T : Object
        {
            foreach (ScriptableObject l_asset in s_assets)
            {
                if (l_asset is T l_t && l_asset.name == p_name)
                {
                    return l_t;
                }
            }
            return null;
        }

        /// <summary>
        /// An asset that the host makes (e.g. a blank font), kept and registered like the loaded ones.
        /// </summary>
        public static void Add(ScriptableObject p_asset)
        {
            // No duplicate check, no fields set and no waking step, unlike the assets LoadAll
            // creates.
            s_assets.Add(p_asset);
            ES3ReferenceMgrBase.Current.Add(p_asset);
        }

        /// <summary>
        /// Returns a new list each call, in creation order, so the caller may change it without
        /// affecting the registry.
        /// </summary>
        public static List<T> All<T>() where T : Object => s_assets.OfType<T>().ToList();

        /// <summary>
        /// A prefab that data refers to by name (GameObject or Component fields). References to it that were read
        /// before it was registered are set now.
        /// </summary>
        public static void RegisterPrefab(string p_name, GameObject p_prefab)
        {
            // Resolving right away sets any references to this name that were read before it was
            // registered.
            s_prefabs[p_name] = p_prefab;
            ResolvePrefabs();
        }

        public static GameObject GetPrefab(string p_name) => s_prefabs.TryGetValue(p_name, out GameObject l_go) ? l_go : null;

        /// <summary>
        /// Sets the pending prefab references whose prefab is registered by now; reports the others when asked.
        /// </summary>
        public static void ResolvePrefabs(bool p_reportMissing = false)
        {
            // Walks backwards so RemoveAt does not shift entries that are still to be visited.
            for (int i = s_pendingPrefabs.Count - 1; i >= 0; i--)
            {
                KeyValuePair<string, Action<GameObject>> l_pending = s_pendingPrefabs[i];
                if (s_prefabs.TryGetValue(l_pending.Key, out GameObject l_prefab))
                {
                    // Removed before its setter runs, so each pending reference is set only once.
                    s_pendingPrefabs.RemoveAt(i);
                    l_pending.Value(l_prefab);
                }
                else if (p_reportMissing)
                {
                    // Unresolved entries stay pending, so a later registration can still set them
                    // and every reporting call warns about them again.
                    Debug.LogWarning("Assets: no prefab '" + l_pending.Key + "' registered.");
                }
            }
        }

        /// <summary>
        /// A shared blank object for art (Sprite, Texture, Material...), created once per type.
        /// </summary>
        public static Object Placeholder(Type p_type)
        {
            // Created once per requested type and shared by every field of that type.
            if (s_placeholders.TryGetValue(p_type, out Object l_object))
            {
                return l_object;
            }
            Texture2D l_texture = new Texture2D(4, 4) { name = "Placeholder" };
            // The check runs from the field type toward Sprite, so a Sprite field or any base type
            // of Sprite, including a plain Object field, gets a Sprite; those checks come before
            // the Texture2D and Material ones.
            if (p_type.IsAssignableFrom(typeof(Sprite)))
            {
                // The sprite covers the whole 4x4 texture with its pivot at the centre.
                l_object = Sprite.Create(l_texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
            }
            else if (p_type.IsAssignableFrom(typeof(Texture2D)))
            {
                l_object = l_texture;
            }
            else if (p_type.IsAssignableFrom(typeof(Material)))
            {
                // A Material is built with a null shader; the texture made above is left unused in
                // this case.
                l_object = new Material((Shader)null);
            }
            else
            {
                // Types that are not art return null without caching, so Reference goes on to the
                // prefab and asset lookups.
                return null;
            }
            l_object.name = "Placeholder";
            s_placeholders[p_type] = l_object;
            return l_object;
        }

        /// <summary>
        /// Sets the target's serialized fields from a JSON object by field name (or a former name).
        /// </summary>
        public static void SetFields(object p_target, JObject p_fields, string p_context = null)
        {
            foreach (JProperty l_property in p_fields.Properties())
            {
                // Looked up on the runtime type, so fields declared by derived types are found
                // even when the caller holds a base reference.
                FieldInfo l_field = FindField(p_target.GetType(), l_property.Name);
                if (l_field == null)
                {
                    Debug.LogWarning("Assets: " + (p_context ?? p_target.GetType().Name) + ": no field '" + l_property.Name + "' in " + p_target.GetType().Name + ".");
                    continue;
                }
                // A separate local captured by the late setter, so a prefab registered later is
                // written into this same target.
                object l_target = p_target;
                try
                {
                    // A prefab not yet registered converts to null now and reaches the field later
                    // through the late setter.
                    object l_value = Convert(l_property.Value, l_field.FieldType, p_context, l_late => l_field.SetValue(l_target, l_late));
                    // Set even when the value is null, so a pending prefab field holds null until
                    // RegisterPrefab resolves it.
                    l_field.SetValue(p_target, l_value);
                }
                catch (Exception l_e)
                {
                    // A conversion failure, such as a wrong JSON shape, is logged for that field
                    // alone; the remaining fields are still set.
                    Debug.LogError("Assets: " + p_context + ": field '" + l_property.Name + "': " + l_e.Message);
                }
            }
        }

        /// <summary>
        /// The field declared by the type or a base type under this name, a former name, or as an auto-property.
        /// </summary>
        public static FieldInfo FindField(Type p_type, string p_name)
        {
            // Current names first, from the most derived type upward, so a derived field shadows a
            // base field of the same name; the backing-field form matches auto-properties.
            for (Type l_t = p_type; l_t != null && l_t != typeof(object); l_t = l_t.BaseType)
            {
                FieldInfo l_field = l_t.GetField(p_name, DECLARED) ?? l_t.GetField("<" + p_name + ">k__BackingField", DECLARED);
                if (l_field != null)
                {
                    return l_field;
                }
            }
            // Former names are searched only after no current name matched at any level, so a
            // current name always takes priority.
            for (Type l_t = p_type; l_t != null && l_t != typeof(object); l_t = l_t.BaseType)
            {
                foreach (FieldInfo l_field in l_t.GetFields(DECLARED))
                {
                    foreach (FormerlySerializedAsAttribute l_former in l_field.GetCustomAttributes<FormerlySerializedAsAttribute>())
                    {
                        if (l_former.oldName == p_name)
                        {
                            return l_field;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A JSON value as a value of the field's type. A prefab reference that is not registered yet comes back null
        /// and is set later through p_late.
        /// </summary>
        public static object Convert(JToken p_token, Type p_type, string p_context, Action<object> p_late)
        {
            // A missing or null token gives the type's default: 0, false or a zeroed struct for
            // value types, null otherwise.
            if (p_token == null || p_token.Type == JTokenType.Null)
            {
                return p_type.IsValueType ? Activator.CreateInstance(p_type) : null;
            }
            if (p_type == typeof(string))
            {
                return (string)p_token;
            }
            if (p_type.IsEnum)
            {
                if (p_token.Type == JTokenType.String)
                {
                    // A string like "A|B" becomes "A,B", which Enum.Parse reads as a flags
                    // combination; case is ignored.
                    return Enum.Parse(p_type, ((string)p_token).Replace("|", ","), true);
                }
                // A number is taken as the raw enum value, even when no named member has it.
                return Enum.ToObject(p_type, p_token.ToObject<long>());
            }
            if (p_type.IsPrimitive || p_type == typeof(decimal))
            {
                return p_token.ToObject(p_type);
            }
            // Term accepts either a plain string or an object carrying the term under "mTerm".
            if (p_type == typeof(I2.Loc.LocalizedString))
            {
                return new I2.Loc.LocalizedString(Term(p_token));
            }
            if (p_type == typeof(Adaptors.LocalizedString))
            {
                return new Adaptors.LocalizedString(Term(p_token));
            }
            if (p_type == typeof(EventReference))
            {
                // Accepts either the path string itself or an object with a "Path" property.
                return new EventReference { Path = p_token.Type == JTokenType.Object ? (string)p_token["Path"] : (string)p_token };
            }
            if (p_type == typeof(AnimationCurve))
            {
                return Curve(p_token);
            }
            // Any UnityEngine.Object field is referenced by a name string and resolved by
            // Reference.
            if (typeof(Object).IsAssignableFrom(p_type))
            {
                return Reference((string)p_token, p_type, p_context, p_late);
            }
            if (p_type.IsArray)
            {
                // A non-array token makes this cast throw; SetFields catches and logs it for the
                // field.
                JArray l_items = (JArray)p_token;
                Type l_element = p_type.GetElementType();
                Array l_array = Array.CreateInstance(l_element, l_items.Count);
                for (int i = 0; i < l_items.Count; i++)
                {
                    // A for loop shares one variable across iterations, so each late setter needs
                    // its own copy of the index to write to its own slot.
                    int l_index = i;
                    l_array.SetValue(Convert(l_items[i], l_element, p_context, l_late => l_array.SetValue(l_late, l_index)), i);
                }
                return l_array;
            }
            if (p_type.IsGenericType && p_type.GetGenericTypeDefinition() == typeof(List<>))
            {
                JArray l_items = (JArray)p_token;
                Type l_element = p_type.GetGenericArguments()[0];
                IList l_list = (IList)Activator.CreateInstance(p_type);
                for (int i = 0; i < l_items.Count; i++)
                {
                    int l_index = i;
                    // Add appends, so the element lands at index l_index, and the late setter
                    // later replaces that pending null in place.
                    l_list.Add(Convert(l_items[i], l_element, p_context, l_late => l_list[l_index] = l_late));
                }
                return l_list;
            }
            // Any other type is treated as a serializable value or class and filled from an array
            // or an object.
            object l_value = New(p_type);
            if (p_token is JArray l_numbers)
            {
                // Vector2/3/4, Color, Rect... as [x, y, z...]: the fields in their declared order.
                FieldInfo[] l_fields = p_type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                // Extra numbers are ignored and missing ones leave defaults: [1, 2] into a Vector3
                // sets x and y and leaves z at 0.
                for (int i = 0; i < l_numbers.Count && i < l_fields.Length; i++)
                {
                    l_fields[i].SetValue(l_value, Convert(l_numbers[i], l_fields[i].FieldType, p_context, null));
                }
                return l_value;
            }
            if (p_token is JObject l_object)
            {
                foreach (JProperty l_property in l_object.Properties())
                {
                    FieldInfo l_field = FindField(p_type, l_property.Name);
                    // A public writable property is used only when no field, former name or
                    // backing field matches.
                    PropertyInfo l_setter = l_field == null ? p_type.GetProperty(l_property.Name, BindingFlags.Instance | BindingFlags.Public) : null;
                    if (l_field != null)
                    {
                        object l_owner = l_value;
                        // For value types l_value is a boxed copy that gets unboxed on return, so
                        // a later write to it could not reach the stored struct; hence no late
                        // setter there.
                        l_field.SetValue(l_value, Convert(l_property.Value, l_field.FieldType, p_context,
                            p_type.IsValueType ? (Action<object>)null : l_late => l_field.SetValue(l_owner, l_late)));
                    }
                    else if (l_setter != null && l_setter.CanWrite)
                    {
                        l_setter.SetValue(l_value, Convert(l_property.Value, l_setter.PropertyType, p_context, null));
                    }
                    else
                    {
                        Debug.LogWarning("Assets: " + p_context + ": no field '" + l_property.Name + "' in " + p_type.Name + ".");
                    }
                }
                return l_value;
            }
            // Anything else, such as a scalar token for a non-primitive type, is handed to
            // Newtonsoft's own conversion.
            return p_token.ToObject(p_type);
        }

        // A [Serializable] value as Unity's deserializer makes it: through its parameterless constructor, or without
        // one, with its lists and arrays empty.
        private static object New(Type p_type)
        {
            // Value types and any type with a parameterless constructor, private ones included,
            // are built normally, so field initializers run.
            if (p_type.IsValueType || p_type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(p_type, true);
            }
            // Without a constructor no initializers run; every array, List<> and string field at
            // every level, serialized or not, is then set to empty instead of null.
            object l_value = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(p_type);
            for (Type l_t = p_type; l_t != null && l_t != typeof(object); l_t = l_t.BaseType)
            {
                foreach (FieldInfo l_field in l_t.GetFields(DECLARED))
                {
                    Type l_ft = l_field.FieldType;
                    if (l_ft.IsArray)
                    {
                        l_field.SetValue(l_value, Array.CreateInstance(l_ft.GetElementType(), 0));
                    }
                    else if (l_ft.IsGenericType && l_ft.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        l_field.SetValue(l_value, Activator.CreateInstance(l_ft));
                    }
                    else if (l_ft == typeof(string))
                    {
                        l_field.SetValue(l_value, "");
                    }
                }
            }
            return l_value;
        }

        /// <summary>
        /// Returns null when an object token has no "mTerm".
        /// </summary>
        private static string Term(JToken p_token) => p_token.Type == JTokenType.Object ? (string)p_token["mTerm"] : (string)p_token;

        private static AnimationCurve Curve(JToken p_token)
        {
            List<Keyframe> l_keys = new List<Keyframe>();
            foreach (JToken l_key in (JArray)p_token)
            {
                float[] l_v = l_key.Select(l_n => l_n.ToObject<float>()).ToArray();
                // Four or more numbers give time, value, in-tangent and out-tangent; fewer give
                // time and value only, e.g. [0, 1] is time 0, value 1. Each key needs at least two
                // numbers.
                l_keys.Add(l_v.Length >= 4 ? new Keyframe(l_v[0], l_v[1], l_v[2], l_v[3]) : new Keyframe(l_v[0], l_v[1]));
            }
            return new AnimationCurve(l_keys.ToArray());
        }

        private static object Reference(string p_name, Type p_type, string p_context, Action<object> p_late)
        {
            // An empty or missing name means no reference, with no warning.
            if (string.IsNullOrEmpty(p_name))
            {
                return null;
            }
            // Art types are never looked up by name: any non-empty name yields the shared blank
            // object.
            Object l_placeholder = Placeholder(p_type);
            if (l_placeholder != null)
            {
                return l_placeholder;
            }
            if (p_type == typeof(GameObject) || typeof(Component).IsAssignableFrom(p_type))
            {
                Action<GameObject> l_set = l_prefab =>
                {
                    // A Component field takes that component from the prefab's root object.
                    object l_ref = p_type == typeof(GameObject) ? (object)l_prefab : l_prefab.GetComponent(p_type);
                    if (l_ref == null)
                    {
                        Debug.LogWarning("Assets: " + p_context + ": prefab '" + p_name + "' has no " + p_type.Name + ".");
                    }
                    // p_late is null for elements of number arrays and for property setters; then
                    // a later registration only logs a missing component.
                    p_late?.Invoke(l_ref);
                };
                // A prefab already registered is returned directly and adds no pending entry.
                if (s_prefabs.TryGetValue(p_name, out GameObject l_known))
                {
                    return p_type == typeof(GameObject) ? (object)l_known : l_known.GetComponent(p_type);
                }
                s_pendingPrefabs.Add(new KeyValuePair<string, Action<GameObject>>(p_name, l_set));
                return null;
            }
            // Only assets created so far are searched; during LoadAll that is every file, since
            // all assets are created before any fields are set.
            foreach (ScriptableObject l_asset in s_assets)
            {
                if (l_asset.name == p_name && p_type.IsInstanceOfType(l_asset))
                {
                    return l_asset;
                }
            }
            // An unknown name is warned about and the field is left null.
            Debug.LogWarning("Assets: " + p_context + ": no " + p_type.Name + " asset '" + p_name + "'.");
            return null;
        }

        /// <summary>
        /// A game or stand-in type by its name or full name.
        /// </summary>
        public static Type FindType(string p_name)
        {
            if (string.IsNullOrEmpty(p_name))
            {
                return null;
            }
            if (s_typesByName == null)
            {
                s_typesByName = new Dictionary<string, Type>();
                // Only the game's assembly and Unity's core assembly are indexed; types from any
                // other assembly are not found.
                foreach (Assembly l_assembly in new[] { typeof(Solbevio.Utilities.Singleton).Assembly, typeof(Object).Assembly })
                {
                    Type[] l_types;
                    try
                    {
                        l_types = l_assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException l_e)
                    {
                        // When some types fail to load, the ones that did load are still indexed.
                        l_types = l_e.Types.Where(l_t => l_t != null).ToArray();
                    }
                    foreach (Type l_type in l_types)
                    {
                        // '+' becomes '.', so a nested type Outer+Inner is found as "Outer.Inner";
                        // a full name appearing twice keeps the later type.
                        s_typesByName[l_type.FullName.Replace('+', '.')] = l_type;
                        // For short names the first type seen wins, game assembly before Unity's,
                        // so a clashing short name needs the full name.
                        if (!s_typesByName.ContainsKey(l_type.Name))
                        {
                            s_typesByName[l_type.Name] = l_type;
                        }
                    }
                }
            }
            return s_typesByName.TryGetValue(p_name, out Type l_found) ? l_found : null;
        }
    }
}
