// Stand-in for the engine's PlayerPrefs: int, float and string values by key, kept in a JSON file
// (PlayerPrefs.json) under Application.persistentDataPath; loaded when first read, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object s_lock = new object();
        private static Dictionary<string, object> s_values;
        private static string s_loadedFrom;
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };

        public static void SetInt(string _key, int _value) { Set(_key, _value); }
        public static void SetFloat(string _key, float _value) { Set(_key, _value); }
        public static void SetString(string _key, string _value) { Set(_key, _value ?? string.Empty); }

        public static int GetInt(string _key, int _defaultValue) { return Get(_key, _defaultValue); }
        public static float GetFloat(string _key, float _defaultValue) { return Get(_key, _defaultValue); }
        public static string GetString(string _key) { return Get(_key, string.Empty); }

        public static bool HasKey(string _key)
        {
            lock (s_lock) return Values().ContainsKey(_key);
        }

        public static void DeleteKey(string _key)
        {
            lock (s_lock)
            {
                if (Values().Remove(_key)) Write();
            }
        }

        /// <summary>A value stored under another type reads as the default, as in the engine.</summary>
        private static T Get<T>(string _key, T _defaultValue)
        {
            lock (s_lock)
            {
                return Values().TryGetValue(_key, out object value) && value is T typed ? typed : _defaultValue;
            }
        }

        private static void Set(string _key, object _value)
        {
            lock (s_lock)
            {
                Values()[_key] = _value;
                // The file is rewritten on every change, whereas Unity keeps changes in memory
                // until Save is called or the application quits.
                Write();
            }
        }

        /// <summary>
        /// Values live in a JSON file in the data folder, whereas Unity keeps them in a platform
        /// store such as the registry on Windows or a plist on macOS.
        /// </summary>
        private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        /// <summary>The values of the current data folder, read from its file when the folder changed.</summary>
        private static Dictionary<string, object> Values()
        {
            string path = FilePath;
            if (s_values != null && s_loadedFrom == path) return s_values;
            s_values = new Dictionary<string, object>();
            s_loadedFrom = path;
            if (File.Exists(path))
            {
                foreach (KeyValuePair<string, JToken> pair in JsonConvert.DeserializeObject<JObject>(File.ReadAllText(path), s_settings))
                {
                    switch (pair.Value.Type)
                    {
                        case JTokenType.Integer: s_values[pair.Key] = pair.Value.Value<int>(); break;
                        case JTokenType.Float: s_values[pair.Key] = pair.Value.Value<float>(); break;
                        case JTokenType.String: s_values[pair.Key] = pair.Value.Value<string>(); break;
                    }
                }
            }
            return s_values;
        }

        private static void Write()
        {
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values(), Formatting.Indented));
        }
    }
}
