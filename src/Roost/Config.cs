using System;
using System.Collections.Generic;
using System.IO;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Roost
{
	/// <summary>
	/// Global key/value settings read once from the settings file shipped beside the program
	/// (Settings.cfg: one "Key=Value" per line, '#' starts a comment line), plus typed access to
	/// Photon custom property tables.
	/// </summary>
	public static class Config
	{
		public const string kSettingsFileName = "Settings.cfg";

		private static Dictionary<string, string> s_globals;

		/// <summary>
		/// The value of a key in the settings file, or null when the key (or the file) is absent.
		/// </summary>
		public static string FindGlobal(string key)
		{
			if(s_globals == null)
			{
				s_globals = Load(Path.Combine(AppContext.BaseDirectory, kSettingsFileName));
			}

			string value;
			s_globals.TryGetValue(key, out value);
			return value;
		}

		/// <summary>
		/// Whether the debug keys of the main game state work ("AllowDebugging" in the settings).
		/// </summary>
		public static bool AllowDebugging
		{
			get
			{
				bool allowDebugging;
				return bool.TryParse(FindGlobal("AllowDebugging"), out allowDebugging) && allowDebugging;
			}
		}

		public static void Set(Hashtable properties, string key, object value)
		{
			Debug.Assert(properties != null);
			properties[key] = value;
		}

		/// <summary>
		/// The value under key when it is there and of type T, otherwise defaultValue.
		/// </summary>
		public static T Find<T>(Hashtable properties, string key, T defaultValue)
		{
			if(properties != null)
			{
				object value = properties[key];
				if(value is T)
				{
					return (T)value;
				}
			}

			return defaultValue;
		}

		private static Dictionary<string, string> Load(string path)
		{
			Dictionary<string, string> values = new Dictionary<string, string>();

			if(!File.Exists(path))
			{
				UnityEngine.Debug.LogWarning(string.Format("No settings file at '{0}'; defaults are used.", path));
				return values;
			}

			foreach(string rawLine in File.ReadAllLines(path))
			{
				string line = rawLine.Trim();
				int separator = line.IndexOf('=');
				if(line.Length == 0 || line.StartsWith("#") || separator <= 0)
				{
					continue;
				}

				values[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
			}

			return values;
		}
	}
}
