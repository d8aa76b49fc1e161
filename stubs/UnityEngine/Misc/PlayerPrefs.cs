// Stand-in for UnityEngine.PlayerPrefs (Unity engine): int, float and string values kept in playerprefs.json under the persistent data path.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string loadedFrom;

        static PlayerPrefs() { Host.ResetHooks.Add(() => { values = null; loadedFrom = null; }); }

        static string FilePath => Path.Combine(Host.PersistentDataPath, "playerprefs.json");

        // Loaded on first use, and again when the host's persistent data path has changed.
        static Dictionary<string, object> Values
        {
            get
            {
                var path = FilePath;
                if (values != null && loadedFrom == path) return values;
                values = new Dictionary<string, object>();
                loadedFrom = path;
                if (File.Exists(path))
                    foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        switch (p.Value.Type)
                        {
                            case JTokenType.Integer: values[p.Name] = (int)p.Value; break;
                            case JTokenType.Float: values[p.Name] = (float)p.Value; break;
                            case JTokenType.String: values[p.Name] = (string)p.Value; break;
                        }
                return values;
            }
        }

        /// <summary>
        /// Every set writes the whole file straight away, whereas Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void Save()
        {
            var path = FilePath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }
}
