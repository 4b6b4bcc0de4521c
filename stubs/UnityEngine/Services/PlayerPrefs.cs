// Stand-in for the Unity engine: PlayerPrefs, the small key-value store of the player's settings, kept in
// a JSON file: the path given by the environment variable UNITY_PLAYERPREFS_PATH, else
// PlayerPrefs.json in Application.persistentDataPath. Every change is written at once (Save is kept
// for the callers).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal const string PathVariable = "UNITY_PLAYERPREFS_PATH";

        private static Dictionary<string, int> _ints;
        private static Dictionary<string, float> _floats;
        private static Dictionary<string, string> _strings;

        private sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        private static string FilePath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(PathVariable);
                return string.IsNullOrEmpty(path) ? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json") : path;
            }
        }

        private static void EnsureLoaded()
        {
            if (_ints != null)
                return;
            var store = new Store();
            var path = FilePath;
            if (File.Exists(path))
            {
                try
                {
                    store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store();
                }
                catch (JsonException e)
                {
                    Debug.LogWarning("PlayerPrefs: " + path + " is not readable, starting empty: " + e.Message);
                }
            }
            _ints = store.ints ?? new Dictionary<string, int>();
            _floats = store.floats ?? new Dictionary<string, float>();
            _strings = store.strings ?? new Dictionary<string, string>();
        }

        private static void Remove(string key)
        {
            _ints.Remove(key);
            _floats.Remove(key);
            _strings.Remove(key);
        }

        /// <summary>
        /// Unity keeps a set value only in memory until Save is called or the application quits, so
        /// a crash before then loses it; in this stub the value is already on disk when SetInt,
        /// SetFloat or SetString returns.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            EnsureLoaded();
            Remove(key);
            _ints[key] = value;
            Save();
        }

        public static void SetFloat(string key, float value)
        {
            EnsureLoaded();
            Remove(key);
            _floats[key] = value;
            Save();
        }

        public static void SetString(string key, string value)
        {
            EnsureLoaded();
            Remove(key);
            _strings[key] = value ?? "";
            Save();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            EnsureLoaded();
            int value;
            return _ints.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            EnsureLoaded();
            float value;
            return _floats.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            EnsureLoaded();
            string value;
            return _strings.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            EnsureLoaded();
            return _ints.ContainsKey(key) || _floats.ContainsKey(key) || _strings.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            EnsureLoaded();
            Remove(key);
            Save();
        }

        public static void DeleteAll()
        {
            EnsureLoaded();
            _ints.Clear();
            _floats.Clear();
            _strings.Clear();
            Save();
        }

        public static void Save()
        {
            EnsureLoaded();
            var path = FilePath;
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            var store = new Store { ints = _ints, floats = _floats, strings = _strings };
            File.WriteAllText(path, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>Forgets what was read, so that the next call reads the file (the path may have changed).</summary>
        internal static void Unload()
        {
            _ints = null;
            _floats = null;
            _strings = null;
        }
    }
}
