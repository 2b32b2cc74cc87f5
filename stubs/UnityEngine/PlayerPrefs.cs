// Stand-in for UnityEngine.PlayerPrefs: int, float and string values kept per key, with Unity's
// defaults for a missing key (0, 0, "") and one type per key. They persist across runs in
// PlayerPrefs.json inside Application.persistentDataPath: Save writes the file, and so does the
// end of the process, as the engine saves on quit. Pointing Application.persistentDataPath at
// another folder (a test's own, for example) switches to the values kept there.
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

        const string FileName = "PlayerPrefs.json";
        static Store store;
        static string storeFolder;
        static bool dirty;

        static PlayerPrefs()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (dirty)
                    Save();
            };
        }

        /// <summary>
        /// Unity keeps a single store for the application, but here the store follows
        /// Application.persistentDataPath; when that folder changes, unsaved values are first
        /// written to the old folder and then the new folder's file is read.
        /// </summary>
        static Store Current
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (store == null || storeFolder != folder)
                {
                    if (dirty)
                        Save();
                    storeFolder = folder;
                    string path = Path.Combine(folder, FileName);
                    store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
                    dirty = false;
                }
                return store;
            }
        }

        static void Remove(string key)
        {
            Current.ints.Remove(key);
            Current.floats.Remove(key);
            Current.strings.Remove(key);
            dirty = true;
        }

        public static void SetInt(string key, int value)
        {
            Remove(key);
            Current.ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Remove(key);
            Current.floats[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Remove(key);
            Current.strings[key] = value ?? "";
        }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Current.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Current.floats.TryGetValue(key, out float v) ? v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Current.strings.TryGetValue(key, out string v) ? v : defaultValue;

        public static bool HasKey(string key)
        {
            return Current.ints.ContainsKey(key) || Current.floats.ContainsKey(key) || Current.strings.ContainsKey(key);
        }

        public static void DeleteAll()
        {
            store = new Store();
            storeFolder = Application.persistentDataPath;
            dirty = true;
        }

        public static void Save()
        {
            if (store == null || storeFolder == null)
                return;
            Directory.CreateDirectory(storeFolder);
            File.WriteAllText(Path.Combine(storeFolder, FileName), JsonConvert.SerializeObject(store, Formatting.Indented));
            dirty = false;
        }
    }
}
