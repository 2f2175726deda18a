// Stand-in for the game engine (a host program, not rebuilt): written from the game's callers.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Small values kept between runs: in the file PlayerPrefs.json in Application.persistentDataPath.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, int> s_values;

        static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
        }

        static Dictionary<string, int> Values
        {
            get
            {
                if (s_values == null)
                {
                    string path = FilePath;
                    s_values = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, int>>(File.ReadAllText(path)) ?? new Dictionary<string, int>()
                        : new Dictionary<string, int>();
                }
                return s_values;
            }
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        /// <summary>The value kept under the key, or defaultValue where none is.</summary>
        public static int GetInt(string key, int defaultValue)
        {
            int value;
            return Values.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        /// <summary>Writes the values to the file (the engine also does it on quit).</summary>
        public static void Save()
        {
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
