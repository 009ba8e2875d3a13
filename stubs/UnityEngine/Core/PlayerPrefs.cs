// Stand-in for Unity's UnityEngine.PlayerPrefs (engine not available here): int/float/string values kept in memory
// and written as JSON to PlayerPrefs.json under Application.persistentDataPath on every change and on Save.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, float> floats = new Dictionary<string, float>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store s_Store;
        static string s_Path;

        /// <summary>
        /// Unity keeps PlayerPrefs in per-platform storage, such as the registry on Windows and a
        /// plist file on macOS; this stub keeps them in this one file under persistentDataPath
        /// instead.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                string path = FilePath;
                if (s_Store == null || s_Path != path)
                {
                    s_Path = path;
                    s_Store = null;
                    try
                    {
                        if (File.Exists(path)) s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path));
                    }
                    catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message); }
                    if (s_Store == null) s_Store = new Store();
                    if (s_Store.ints == null) s_Store.ints = new Dictionary<string, int>();
                    if (s_Store.floats == null) s_Store.floats = new Dictionary<string, float>();
                    if (s_Store.strings == null) s_Store.strings = new Dictionary<string, string>();
                }
                return s_Store;
            }
        }

        public static void SetInt(string key, int value) { var d = Data; Remove(d, key); d.ints[key] = value; Save(); }
        public static void SetString(string key, string value) { var d = Data; Remove(d, key); d.strings[key] = value ?? ""; Save(); }
        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            var d = Data;
            return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key);
        }

        public static void DeleteKey(string key) { Remove(Data, key); Save(); }

        public static void Save()
        {
            var d = Data;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
                File.WriteAllText(s_Path, JsonConvert.SerializeObject(d, Formatting.Indented));
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + s_Path + ": " + e.Message); }
        }

        static void Remove(Store d, string key)
        {
            d.ints.Remove(key);
            d.floats.Remove(key);
            d.strings.Remove(key);
        }

        /// <summary>Forgets the in-memory values; the next access reads the file again.</summary>
        internal static void ResetCache()
        {
            s_Store = null;
            s_Path = null;
        }
    }
}
