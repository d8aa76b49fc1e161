// Stand-in for ES3 (Easy Save 3): keys saved to a JSON file under the persistent data path, each as {"__type": type, "value": ...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using UnityEngine;

public static class ES3
{
    public enum Location { File, PlayerPrefs, InternalMS, Resources, Cache }
    public enum EncryptionType { None, AES }

    const string BackupSuffix = ".bac";

    // Values as Unity serializes them: public and [SerializeField] fields, plus (outside UnityEngine) read/write properties;
    // "$type" is written where a value's static type is object, an interface or a base class.
    static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ContractResolver = new UnityMembers(),
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    });

    // ---- Save
    public static void Save<T>(string key, T value) => Save(key, value, new ES3Settings());
    public static void Save<T>(string key, T value, string filePath) => Save(key, value, new ES3Settings(filePath));
    public static void Save<T>(string key, T value, string filePath, ES3Settings settings) => Save(key, value, new ES3Settings(filePath, settings));
    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        var type = value?.GetType() ?? typeof(T);
        var entry = new JObject
        {
            ["__type"] = type.FullName + "," + type.Assembly.GetName().Name,
            ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer)
        };
        var data = ReadFile(settings) ?? new JObject();
        data[key] = entry;
        WriteFile(settings, data);
    }

    // ---- Load: without a default, a missing file throws FileNotFoundException and a missing key KeyNotFoundException;
    // a file that is not a JSON object throws FormatException either way.
    public static T Load<T>(string key) => Load<T>(key, new ES3Settings());
    public static T Load<T>(string key, string filePath) => Load<T>(key, new ES3Settings(filePath));
    public static T Load<T>(string key, string filePath, ES3Settings settings) => Load<T>(key, new ES3Settings(filePath, settings));
    public static T Load<T>(string key, ES3Settings settings)
    {
        var data = ReadFile(settings) ?? throw new FileNotFoundException("File \"" + settings.FullPath + "\" could not be found.");
        if (!data.TryGetValue(key, out var entry)) throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + settings.FullPath + "\".");
        return ToValue<T>(entry);
    }

    public static T Load<T>(string key, T defaultValue) => Load(key, defaultValue, new ES3Settings());
    public static T Load<T>(string key, string filePath, T defaultValue) => Load(key, defaultValue, new ES3Settings(filePath));
    public static T Load<T>(string key, string filePath, T defaultValue, ES3Settings settings) => Load(key, defaultValue, new ES3Settings(filePath, settings));
    public static T Load<T>(string key, T defaultValue, ES3Settings settings)
    {
        var data = ReadFile(settings);
        return data != null && data.TryGetValue(key, out var entry) ? ToValue<T>(entry) : defaultValue;
    }

    // The stored "__type" is used when it is T or derives from it, so a value saved as a subclass loads as one.
    static T ToValue<T>(JToken entry)
    {
        var value = entry is JObject o && o.ContainsKey("value") ? o["value"] : entry;
        if (value.Type == JTokenType.Null) return default;
        var target = typeof(T);
        if (entry is JObject e && e["__type"] is JValue name && Type.GetType((string)name) is Type stored && target.IsAssignableFrom(stored))
            target = stored;
        return (T)value.ToObject(target, serializer);
    }

    // ---- keys and files
    public static bool KeyExists(string key) => KeyExists(key, new ES3Settings());
    public static bool KeyExists(string key, string filePath) => KeyExists(key, new ES3Settings(filePath));
    public static bool KeyExists(string key, string filePath, ES3Settings settings) => KeyExists(key, new ES3Settings(filePath, settings));
    public static bool KeyExists(string key, ES3Settings settings) => ReadFile(settings)?.ContainsKey(key) == true;

    public static void DeleteKey(string key) => DeleteKey(key, new ES3Settings());
    public static void DeleteKey(string key, string filePath) => DeleteKey(key, new ES3Settings(filePath));
    public static void DeleteKey(string key, string filePath, ES3Settings settings) => DeleteKey(key, new ES3Settings(filePath, settings));
    public static void DeleteKey(string key, ES3Settings settings)
    {
        var data = ReadFile(settings);
        if (data != null && data.Remove(key)) WriteFile(settings, data);
    }

    public static string[] GetKeys() => GetKeys(new ES3Settings());
    public static string[] GetKeys(string filePath) => GetKeys(new ES3Settings(filePath));
    public static string[] GetKeys(string filePath, ES3Settings settings) => GetKeys(new ES3Settings(filePath, settings));
    public static string[] GetKeys(ES3Settings settings)
    {
        var data = ReadFile(settings) ?? throw new FileNotFoundException("File \"" + settings.FullPath + "\" could not be found.");
        return data.Properties().Select(p => p.Name).ToArray();
    }

    public static bool FileExists() => FileExists(new ES3Settings());
    public static bool FileExists(string filePath) => FileExists(new ES3Settings(filePath));
    public static bool FileExists(string filePath, ES3Settings settings) => FileExists(new ES3Settings(filePath, settings));
    public static bool FileExists(ES3Settings settings) => File.Exists(settings.FullPath);

    public static void DeleteFile() => DeleteFile(new ES3Settings());
    public static void DeleteFile(string filePath) => DeleteFile(new ES3Settings(filePath));
    public static void DeleteFile(string filePath, ES3Settings settings) => DeleteFile(new ES3Settings(filePath, settings));
    public static void DeleteFile(ES3Settings settings)
    {
        if (File.Exists(settings.FullPath)) File.Delete(settings.FullPath);
    }

    // A backup is a copy of the file beside it, named "<file>.bac"; nothing happens when there is no file.
    public static void CreateBackup() => CreateBackup(new ES3Settings());
    public static void CreateBackup(string filePath) => CreateBackup(new ES3Settings(filePath));
    public static void CreateBackup(string filePath, ES3Settings settings) => CreateBackup(new ES3Settings(filePath, settings));
    public static void CreateBackup(ES3Settings settings)
    {
        if (File.Exists(settings.FullPath)) File.Copy(settings.FullPath, settings.FullPath + BackupSuffix, true);
    }

    // Moves the backup over the file; false when there is no backup.
    public static bool RestoreBackup(string filePath) => RestoreBackup(new ES3Settings(filePath));
    public static bool RestoreBackup(string filePath, ES3Settings settings) => RestoreBackup(new ES3Settings(filePath, settings));
    public static bool RestoreBackup(ES3Settings settings)
    {
        var backup = settings.FullPath + BackupSuffix;
        if (!File.Exists(backup)) return false;
        File.Move(backup, settings.FullPath, true);
        return true;
    }

    // ---- the file
    static JObject ReadFile(ES3Settings settings)
    {
        var path = settings.FullPath;
        if (!File.Exists(path)) return null;
        try
        {
            return JObject.Parse(File.ReadAllText(path));
        }
        catch (JsonReaderException e)
        {
            throw new FormatException("Cannot load from file \"" + path + "\" because the data in it is not JSON data, or the data is encrypted.", e);
        }
    }

    static void WriteFile(ES3Settings settings, JObject data)
    {
        var path = settings.FullPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path + ".tmp", data.ToString(Formatting.Indented));
        File.Move(path + ".tmp", path, true);
    }

    sealed class UnityMembers : DefaultContractResolver
    {
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var list = new List<JsonProperty>();
            const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(declared))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.Name.Contains('<')
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && list.All(p => p.PropertyName != f.Name))
                    {
                        var p = CreateProperty(f, memberSerialization);
                        p.Readable = p.Writable = true;
                        list.Add(p);
                    }
            if (type.Namespace == null || !type.Namespace.StartsWith("UnityEngine"))
                foreach (var pi in type.GetProperties(BindingFlags.Instance | BindingFlags.Public))
                    if (pi.GetGetMethod() != null && pi.GetSetMethod() != null && pi.GetIndexParameters().Length == 0 && list.All(p => p.PropertyName != pi.Name))
                        list.Add(CreateProperty(pi, memberSerialization));
            return list;
        }
    }
}
