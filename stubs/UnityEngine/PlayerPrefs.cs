// Stand-in for Unity's UnityEngine.PlayerPrefs: ints, floats and strings by key, kept in
// <persistentDataPath>/PlayerPrefs.json, written on Save() and when the app quits.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}

		static Store store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Store Prefs
		{
			get
			{
				if (store == null)
				{
					string path = FilePath;
					if (File.Exists(path))
						store = JsonSerializer.Deserialize<Store>(File.ReadAllText(path));
					if (store == null)
						store = new Store();
				}
				return store;
			}
		}

		/// <summary>
		/// Unity's PlayerPrefs has no such call: this drops the values held in memory without
		/// saving them, so the next get, set or check reads PlayerPrefs.json again.
		/// </summary>
		internal static void Reset() { store = null; }

		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			return Get(Prefs.ints, key, defaultValue);
		}

		public static void SetInt(string key, int value)
		{
			Set(Prefs.ints, key, value);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			return Get(Prefs.floats, key, defaultValue);
		}

		public static void SetFloat(string key, float value)
		{
			Set(Prefs.floats, key, value);
		}

		public static string GetString(string key) { return GetString(key, ""); }

		public static string GetString(string key, string defaultValue)
		{
			return Get(Prefs.strings, key, defaultValue);
		}

		public static void SetString(string key, string value)
		{
			Set(Prefs.strings, key, value ?? "");
		}

		public static bool HasKey(string key)
		{
			return Prefs.ints.ContainsKey(key) || Prefs.floats.ContainsKey(key) || Prefs.strings.ContainsKey(key);
		}

		public static void DeleteKey(string key) { Remove(key); }

		public static void DeleteAll()
		{
			Prefs.ints.Clear();
			Prefs.floats.Clear();
			Prefs.strings.Clear();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs, new JsonSerializerOptions { WriteIndented = true }));
		}

		static T Get<T>(Dictionary<string, T> values, string key, T defaultValue)
		{
			T value;
			return values.TryGetValue(key, out value) ? value : defaultValue;
		}

		// A key is kept under one type only: setting it drops what it held under the others.
		static void Set<T>(Dictionary<string, T> values, string key, T value)
		{
			Remove(key);
			values[key] = value;
		}

		static void Remove(string key)
		{
			Prefs.ints.Remove(key);
			Prefs.floats.Remove(key);
			Prefs.strings.Remove(key);
		}
	}
}
