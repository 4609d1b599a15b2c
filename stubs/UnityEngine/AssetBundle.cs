// Stand-in for Unity's UnityEngine.AssetBundle: a bundle file on disk opens if it exists; the art asked from it is a
// blank placeholder named after the asset, as from Resources.
using System;
using System.IO;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("Unable to open archive file: " + path);
				return null;
			}
			AssetBundle bundle = new AssetBundle();
			bundle.name = Path.GetFileName(path);
			return bundle;
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			Type type = typeof(T);
			if (type == typeof(TextAsset) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			return (T)Resources.Placeholder(this.name + "/" + name, type);
		}

		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
