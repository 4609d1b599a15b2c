// Part of the engine stand-in: the loaded scenes. A scene is built by the builder the host registered under its name;
// loads and unloads happen at the end of the frame they are asked for in.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	internal sealed class SceneData
	{
		internal readonly string name;
		internal bool isLoaded;

		internal SceneData(string name) { this.name = name; }
	}

	internal static class Scenes
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<KeyValuePair<SceneData, bool>> pendingLoads = new List<KeyValuePair<SceneData, bool>>();
		static readonly List<SceneData> pendingUnloads = new List<SceneData>();
		static SceneData dontDestroyOnLoad = new SceneData("DontDestroyOnLoad");
		static SceneData active;
		static SceneData building;

		internal static void Reset()
		{
			builders.Clear();
			loaded.Clear();
			pendingLoads.Clear();
			pendingUnloads.Clear();
			dontDestroyOnLoad = new SceneData("DontDestroyOnLoad");
			active = null;
			building = null;
		}

		// The scene a new object goes into: the one being built, else the active one.
		internal static SceneData TargetScene { get { return building ?? Active; } }

		// Before any scene is loaded, objects go into an unnamed one.
		internal static SceneData Active
		{
			get
			{
				if (active == null)
				{
					active = new SceneData("");
					active.isLoaded = true;
					loaded.Add(active);
				}
				return active;
			}
		}

		internal static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (go == null && c != null)
				go = c.gameObject_;
			if (go == null)
				return;
			// Unity honours DontDestroyOnLoad only for a root object or a component on one, and
			// otherwise warns; this stub instead marks the whole root hierarchy of a child.
			go.transform_.root.gameObject_.rootScene = dontDestroyOnLoad;
		}

		internal static SceneData Find(string name)
		{
			for (int i = pendingLoads.Count - 1; i >= 0; i--)
				if (pendingLoads[i].Key.name == name)
					return pendingLoads[i].Key;
			foreach (SceneData s in loaded)
				if (s.name == name)
					return s;
			return null;
		}

		internal static void Load(string name, bool single)
		{
			if (!builders.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			pendingLoads.Add(new KeyValuePair<SceneData, bool>(new SceneData(name), single));
		}

		internal static bool Unload(string name)
		{
			foreach (SceneData s in loaded)
				if (s.name == name && !pendingUnloads.Contains(s))
				{
					pendingUnloads.Add(s);
					return true;
				}
			return false;
		}

		// End of frame: unloads, then loads, in the order asked.
		internal static void Process()
		{
			while (pendingUnloads.Count > 0)
			{
				SceneData s = pendingUnloads[0];
				pendingUnloads.RemoveAt(0);
				foreach (GameObject go in Player.LiveObjects())
					if (go.transform_.parent_ == null && go.rootScene == s)
						Lifecycle.DestroyNow(go);
				s.isLoaded = false;
				loaded.Remove(s);
				// Unity refuses to unload the last loaded scene; this stub unloads it anyway,
				// leaving no active scene until the Active getter makes a new unnamed one.
				if (active == s)
					active = loaded.Count > 0 ? loaded[0] : null;
			}
			while (pendingLoads.Count > 0)
			{
				SceneData s = pendingLoads[0].Key;
				bool single = pendingLoads[0].Value;
				pendingLoads.RemoveAt(0);
				if (single)
				{
					foreach (GameObject go in Player.LiveObjects())
						if (go.transform_.parent_ == null && go.rootScene != dontDestroyOnLoad)
							Lifecycle.DestroyNow(go);
					foreach (SceneData old in loaded)
						old.isLoaded = false;
					loaded.Clear();
					active = s;
				}
				loaded.Add(s);
				Build(s);
			}
		}

		static void Build(SceneData s)
		{
			SceneData previous = building;
			building = s;
			Lifecycle.BeginBatch();
			try
			{
				builders[s.name]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			finally
			{
				building = previous;
				s.isLoaded = true;
				Lifecycle.EndBatch();
			}
		}
	}
}
