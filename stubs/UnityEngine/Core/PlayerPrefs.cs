// Stand-in for Unity's PlayerPrefs (UnityEngine engine stand-in): kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static Store _store;
        private static string _folder;

        private sealed class Store
        {
            public Dictionary<string, int> Ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> Floats { get; set; } = new Dictionary<string, float>();
        }

        private static Store Current
        {
            get
            {
                string folder = Application.persistentDataPath;
                if (_store == null || folder != _folder)
                {
                    string path = Path.Combine(folder, FileName);
                    _store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) : new Store();
                    _folder = folder;
                }
                return _store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Current.Ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Current.Floats.TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetInt(string key, int value)
        {
            DeleteKey(key);
            _store.Ints[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            DeleteKey(key);
            _store.Floats[key] = value;
        }

        public static bool HasKey(string key) => Current.Ints.ContainsKey(key) || _store.Floats.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Current.Ints.Remove(key);
            _store.Floats.Remove(key);
        }

        public static void Save()
        {
            if (_store != null)
            {
                Directory.CreateDirectory(_folder);
                File.WriteAllText(Path.Combine(_folder, FileName), JsonSerializer.Serialize(_store));
            }
        }

        internal static void Forget()
        {
            _store = null;
            _folder = null;
        }
    }
}
