// Stand-in for Easy Save 3 (ES3): not Easy Save's code; keys saved to JSON files under Application.persistentDataPath with Newtonsoft.Json, UnityEngine.Object references saved by their ES3ReferenceMgrBase id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ES3Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

/// <summary>
/// In this stub every call takes only a key and a path, and files are always written as plain JSON
/// under Application.persistentDataPath (or at a rooted path); Easy Save's overloads that take
/// ES3Settings, with their encryption, compression and other save locations such as PlayerPrefs,
/// are not offered here.
/// </summary>
public static class ES3
{
    public const string DefaultFilePath = "SaveFile.es3";

    private static readonly Dictionary<string, CachedFile> s_cache = new Dictionary<string, CachedFile>();

    private static readonly JsonSerializer s_serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        ContractResolver = new UnityContractResolver(),
        Converters = { new UnityObjectConverter(), new ObjectKeyDictionaryConverter() },
    });

    public static void Save<T>(string key, T value) => Save(key, value, DefaultFilePath);

    public static void Save<T>(string key, T value, string filePath)
    {
        OrderedDictionary<string, string> l_file = ReadFile(filePath) ?? new OrderedDictionary<string, string>();
        // Each key's value is written here as bare JSON (with a type name only where
        // TypeNameHandling.Auto records a derived type), unlike Easy Save's own files, which wrap
        // each key in an object holding its "__type" and its "value".
        l_file[key] = EntryText(key, value == null ? "null" : JToken.FromObject(new Entry<T> { value = value }, s_serializer)["value"].ToString(Formatting.Indented));
        WriteFile(filePath, l_file);
    }

    public static T Load<T>(string key) => Load<T>(key, DefaultFilePath);

    public static T Load<T>(string key, string filePath)
    {
        OrderedDictionary<string, string> l_file = ReadFile(filePath);
        if (l_file == null)
            throw new FileNotFoundException("File \"" + FullPath(filePath) + "\" could not be found.");
        if (!l_file.TryGetValue(key, out string l_entry))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + filePath + "\".");
        JToken l_value = JToken.Parse(l_entry.Substring(EntryText(key, string.Empty).Length));
        return new JObject { ["value"] = l_value }.ToObject<Entry<T>>(s_serializer).value;
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        return KeyExists(key, filePath) ? Load<T>(key, filePath) : defaultValue;
    }

    public static bool KeyExists(string key) => KeyExists(key, DefaultFilePath);

    public static bool KeyExists(string key, string filePath)
    {
        OrderedDictionary<string, string> l_file = ReadFile(filePath);
        return l_file != null && l_file.ContainsKey(key);
    }

    public static bool FileExists() => FileExists(DefaultFilePath);

    public static bool FileExists(string filePath) => File.Exists(FullPath(filePath));

    public static void DeleteFile() => DeleteFile(DefaultFilePath);

    public static void DeleteFile(string filePath)
    {
        if (FileExists(filePath))
            File.Delete(FullPath(filePath));
    }

    public static void DeleteKey(string key) => DeleteKey(key, DefaultFilePath);

    public static void DeleteKey(string key, string filePath)
    {
        OrderedDictionary<string, string> l_file = ReadFile(filePath);
        if (l_file != null && l_file.Remove(key))
            WriteFile(filePath, l_file);
    }

    public static string[] GetKeys() => GetKeys(DefaultFilePath);

    public static string[] GetKeys(string filePath)
    {
        OrderedDictionary<string, string> l_file = ReadFile(filePath);
        if (l_file == null)
            throw new FileNotFoundException("File \"" + FullPath(filePath) + "\" could not be found.");
        return l_file.Keys.ToArray();
    }

    // The time the file was last written, in UTC; DateTime.MinValue when there is no file.
    public static DateTime GetTimestamp() => GetTimestamp(DefaultFilePath);

    public static DateTime GetTimestamp(string filePath)
    {
        return FileExists(filePath) ? File.GetLastWriteTimeUtc(FullPath(filePath)) : DateTime.MinValue;
    }

    private static string FullPath(string filePath)
    {
        return Path.IsPathRooted(filePath) ? filePath : Path.Combine(Application.persistentDataPath, filePath);
    }

    // A file is a JSON object of key -> value. Its entries' JSON texts ("key": value) are kept in memory while the file on disk is
    // the one last read or written (same write time and length), so a save of many keys does not re-serialize every key each time.
    private static OrderedDictionary<string, string> ReadFile(string filePath)
    {
        string l_path = FullPath(filePath);
        FileInfo l_info = new FileInfo(l_path);
        if (!l_info.Exists)
            return null;
        if (s_cache.TryGetValue(l_path, out CachedFile l_cached) && l_cached.WriteTime == l_info.LastWriteTimeUtc && l_cached.Length == l_info.Length)
            return l_cached.Data;
        OrderedDictionary<string, string> l_data = new OrderedDictionary<string, string>();
        foreach (JProperty l_property in JObject.Parse(File.ReadAllText(l_path)).Properties())
            l_data[l_property.Name] = EntryText(l_property.Name, l_property.Value.ToString(Formatting.Indented));
        s_cache[l_path] = new CachedFile { Data = l_data, WriteTime = l_info.LastWriteTimeUtc, Length = l_info.Length };
        return l_data;
    }

    private static void WriteFile(string filePath, OrderedDictionary<string, string> data)
    {
        string l_path = FullPath(filePath);
        Directory.CreateDirectory(Path.GetDirectoryName(l_path));
        File.WriteAllText(l_path, "{\n" + string.Join(",\n", data.Values) + "\n}\n");
        FileInfo l_info = new FileInfo(l_path);
        s_cache[l_path] = new CachedFile { Data = data, WriteTime = l_info.LastWriteTimeUtc, Length = l_info.Length };
    }

    private static string EntryText(string key, string valueJson) => JsonConvert.ToString(key) + ": " + valueJson;

    private class CachedFile
    {
        public OrderedDictionary<string, string> Data;
        public DateTime WriteTime;
        public long Length;
    }

    // A holder so that the value is written against its declared type T (TypeNameHandling.Auto then records derived types).
    private class Entry<T>
    {
        public T value;
    }

    private class UnityObjectConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => typeof(UnityEngine.Object).IsAssignableFrom(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            UnityEngine.Object l_obj = (UnityEngine.Object)value;
            if (l_obj == null)
                writer.WriteNull();
            else
                writer.WriteValue(ES3ReferenceMgrBase.Current.Add(l_obj));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            UnityEngine.Object l_obj = ES3ReferenceMgrBase.Current.Get(Convert.ToInt64(reader.Value));
            return objectType.IsInstanceOfType(l_obj) ? l_obj : null;
        }
    }

    // A dictionary keyed by assets is written as [id, value] pairs, since JSON keys are text.
    private class ObjectKeyDictionaryConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(Dictionary<,>) && typeof(UnityEngine.Object).IsAssignableFrom(objectType.GetGenericArguments()[0]);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (System.Collections.DictionaryEntry l_entry in (System.Collections.IDictionary)value)
            {
                writer.WriteStartArray();
                writer.WriteValue(ES3ReferenceMgrBase.Current.Add((UnityEngine.Object)l_entry.Key));
                serializer.Serialize(writer, l_entry.Value, value.GetType().GetGenericArguments()[1]);
                writer.WriteEndArray();
            }
            writer.WriteEndArray();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            System.Collections.IDictionary l_dictionary = (System.Collections.IDictionary)Activator.CreateInstance(objectType);
            Type l_valueType = objectType.GetGenericArguments()[1];
            foreach (JToken l_pair in JArray.Load(reader))
            {
                UnityEngine.Object l_key = ES3ReferenceMgrBase.Current.Get((long)l_pair[0]);
                if (l_key != null)
                    l_dictionary[l_key] = l_pair[1].ToObject(l_valueType, serializer);
            }
            return l_dictionary;
        }
    }

    // As Unity serializes: public fields and [SerializeField] private fields, and properties with a public setter; Unity's structs (Vector3, Color…) by their fields only.
    // Private fields marked [ES3Serializable], or with the game's own save mark (an attribute named SaveSerializable), are written too.
    private class UnityContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            List<MemberInfo> l_members = base.GetSerializableMembers(objectType);
            bool l_unityStruct = objectType.IsValueType && objectType.Namespace == "UnityEngine";
            l_members.RemoveAll(m => m is PropertyInfo l_property && (l_unityStruct || l_property.GetSetMethod() == null) || m is FieldInfo l_field && typeof(Delegate).IsAssignableFrom(l_field.FieldType));
            for (Type l_type = objectType; l_type != null && l_type != typeof(object); l_type = l_type.BaseType)
            {
                foreach (FieldInfo l_field in l_type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((l_field.IsDefined(typeof(SerializeField), true) || IsSaveMarked(l_field)) && !l_members.Contains(l_field))
                        l_members.Add(l_field);
                }
            }
            return l_members;
        }

        private static bool IsSaveMarked(FieldInfo p_field)
        {
            foreach (object l_attribute in p_field.GetCustomAttributes(true))
            {
                string l_name = l_attribute.GetType().Name;
                if (l_name == "ES3Serializable" || l_name == "SaveSerializable" || l_name == "SaveSerializableAttribute")
                    return true;
            }
            return false;
        }

        // A saved object whose type has no parameterless constructor is made without running a constructor.
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            JsonObjectContract l_contract = base.CreateObjectContract(objectType);
            if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
            {
                l_contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                l_contract.DefaultCreatorNonPublic = false;
            }
            return l_contract;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty l_property = base.CreateProperty(member, memberSerialization);
            if (member is FieldInfo)
            {
                l_property.Readable = true;
                l_property.Writable = true;
            }
            return l_property;
        }
    }
}
