// Stand-in for UnityEngine's PlayerPrefs (engine not present): kept in <EngineHost.DataFolder>/PlayerPrefs.json.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Values are stored with the type prefix "s:" (a string); a value without it reads as the default.
        static Dictionary<string, string> s_values;

        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = EngineHost.ReadDataFile("PlayerPrefs.json", new Dictionary<string, string>());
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
            string stored;
            return Values.TryGetValue(key, out stored) && stored.StartsWith(prefix, StringComparison.Ordinal) ? stored.Substring(prefix.Length) : null;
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
            EngineHost.WriteDataFile("PlayerPrefs.json", Values);
        }
    }
}
