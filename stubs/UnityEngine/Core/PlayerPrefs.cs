// Stand-in for UnityEngine's PlayerPrefs (engine not present): kept in <EngineHost.DataFolder>/PlayerPrefs.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Values are stored with the type prefix "s:" (a string); a value without it reads as the default.
        static Dictionary<string, string> s_values;

        static string FilePath { get { return Path.Combine(EngineHost.DataFolder, "PlayerPrefs.json"); } }

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = new Dictionary<string, string>();
                    try
                    {
                        if (File.Exists(FilePath))
                        {
                            s_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? s_values;
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                    }
                }
                return s_values;
            }
        }

        /// <summary>Forgets the loaded values (the data folder changed).</summary>
        internal static void Invalidate()
        {
            s_values = null;
        }

        static string Get(string key, string prefix)
        {
            string v;
            return Values.TryGetValue(key, out v) && v.StartsWith(prefix, StringComparison.Ordinal) ? v.Substring(2) : null;
        }

        static void Set(string key, string prefix, string value)
        {
            Values[key] = prefix + value;
            Save();
        }

        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "s:") ?? defaultValue; }
        public static void SetString(string key, string value) { Set(key, "s:", value ?? ""); }

        /// <summary>Writes the file (every setter also writes through).</summary>
        public static void Save()
        {
            try
            {
                Directory.CreateDirectory(EngineHost.DataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
            }
        }
    }
}
