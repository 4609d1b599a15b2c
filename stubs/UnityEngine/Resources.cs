// Stand-in for Unity's UnityEngine.Resources: text assets are read from the Resources folder next to the program
// (<path>.csv, .txt, .json or .bytes; null where absent); art (sprites, textures, sounds, shaders, materials,
// skeleton data) is a blank placeholder named after its path; a prefab path, or a typed load of a component,
// gives the template the host registered.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] TextExtensions = { ".csv", ".txt", ".json", ".bytes" };

		// What an untyped load of an art path gives, by its first folder.
		static readonly Dictionary<string, string> ArtByFolder = new Dictionary<string, string>
		{
			{ "Images", "UnityEngine.Texture2D" },
			{ "Sounds", "UnityEngine.AudioClip" },
			{ "Shaders", "UnityEngine.Shader" },
			{ "Animations", "Spine.Unity.SkeletonDataAsset" }
		};

		static readonly Dictionary<string, Object> placeholders = new Dictionary<string, Object>();

		internal static void Reset() { placeholders.Clear(); }

		public static Object Load(string path)
		{
			GameObject prefab;
			if (Player.prefabs.TryGetValue(path, out prefab))
				return prefab;
			TextAsset text = LoadText(path);
			if (text != null)
				return text;
			int slash = path.IndexOf('/');
			string typeName;
			if (slash > 0 && ArtByFolder.TryGetValue(path.Substring(0, slash), out typeName))
			{
				Type type = typeof(Object).Assembly.GetType(typeName);
				if (type != null)
					return Placeholder(path, type);
			}
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == typeof(Object))
				return Load(path);
			if (type == typeof(TextAsset))
				return LoadText(path);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject prefab;
				if (!Player.prefabs.TryGetValue(path, out prefab))
					return null;
				return type == typeof(GameObject) ? (Object)prefab : prefab.GetComponent(type);
			}
			if (type.IsAbstract)
				return null;
			return Placeholder(path, type);
		}

		static TextAsset LoadText(string path)
		{
			string root = Path.Combine(AppContext.BaseDirectory, "Resources");
			foreach (string extension in TextExtensions)
			{
				string file = Path.Combine(root, path + extension);
				if (File.Exists(file))
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileName(path);
					return asset;
				}
			}
			return null;
		}

		// One blank asset a path and type, as Unity gives the same asset each time.
		internal static Object Placeholder(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			Object asset;
			if (!placeholders.TryGetValue(key, out asset))
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = path;
				placeholders[key] = asset;
			}
			return asset;
		}
	}
}
