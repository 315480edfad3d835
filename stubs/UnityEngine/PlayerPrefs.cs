// Stand-in for UnityEngine's PlayerPrefs: kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string[]> Prefs
		{
			get
			{
				if (prefs == null) Reload();
				return prefs;
			}
		}

		internal static void Reload()
		{
			prefs = null;
			try
			{
				if (File.Exists(FilePath)) prefs = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
			}
			catch (System.Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + FilePath + ": " + e.Message); }
			if (prefs == null) prefs = new Dictionary<string, string[]>();
		}

		static string Get(string key, string type)
		{
			string[] v;
			return key != null && Prefs.TryGetValue(key, out v) && v.Length == 2 && v[0] == type ? v[1] : null;
		}

		static void Set(string key, string type, string value)
		{
			Prefs[key] = new string[] { type, value };
			// Every Set, and DeleteKey and DeleteAll too, rewrites the JSON file at once; Unity
			// keeps changes in memory until Save or quit.
			Save();
		}

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, "int"); return v != null ? int.Parse(v) : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, "float"); return v != null ? float.Parse(v, System.Globalization.CultureInfo.InvariantCulture) : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString()); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }

		public static bool HasKey(string key) { return key != null && Prefs.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (key != null && Prefs.Remove(key)) Save();
		}

		public static void DeleteAll()
		{
			Prefs.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs));
		}
	}
}
