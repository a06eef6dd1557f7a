// Stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string s_Path;

		static Dictionary<string, string> Values
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (s_Values == null || s_Path != path)
				{
					s_Path = path;
					s_Values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>();
				}
				return s_Values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			string v;
			return Values.TryGetValue(key, out v) ? v : defaultValue;
		}
		public static void SetString(string key, string value)
		{
			Values[key] = value;
			// Unity writes to disk only on Save or quit, but this stub rewrites the file on every
			// SetString.
			Save();
		}
		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
				Save();
		}

		public static void Save()
		{
			if (s_Values == null)
				return;
			Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
			File.WriteAllText(s_Path, JsonSerializer.Serialize(s_Values));
		}

		internal static void Reset() { s_Values = null; }
	}
}
