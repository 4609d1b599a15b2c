// Part of the engine stand-in: the player loop and the API the host and other stand-ins drive it with.
// A frame: queued answers, Start, Update, Invoke, coroutines, LateUpdate, OnGUI, destroys and scene loads,
// then game time moves on 1/30 s (scaled by Time.timeScale).
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class Player
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Behaviour> behaviours = new List<Behaviour>();
		static readonly List<Object> pendingDestroy = new List<Object>();
		static List<Action> nextFrame = new List<Action>();
		internal static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		// Set by Application.Quit; the host then quits.
		public static bool QuitRequested { get; internal set; }

		internal static void Register(GameObject go) { objects.Add(go); }

		internal static void Register(Component c)
		{
			Behaviour b = c as Behaviour;
			if (b != null)
				behaviours.Add(b);
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if (obj != null && !pendingDestroy.Contains(obj))
				pendingDestroy.Add(obj);
		}

		static bool IsAsset(GameObject go) { return go.transform_.root.gameObject_.isAsset; }

		// Objects in scenes (not prefab templates), in the order they were made.
		internal static GameObject[] LiveObjects()
		{
			return objects.FindAll(go => !go.destroyed && !IsAsset(go)).ToArray();
		}

		// Live objects or components of a type in scenes, in the order made; inactive ones only if asked.
		internal static IEnumerable<Object> FindLive(Type type, bool includeInactive)
		{
			foreach (GameObject go in LiveObjects())
			{
				if (!includeInactive && !go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
				{
					yield return go;
					continue;
				}
				foreach (Component c in go.components.ToArray())
					if (!c.destroyed_ && type.IsInstanceOfType(c))
						yield return c;
			}
		}

		// Components of a type (or GameObjects) in scenes, active or not, in the order made.
		public static List<Object> LiveComponents(Type type)
		{
			return new List<Object>(FindLive(type, true));
		}

		public static void RunNextFrame(Action action) { nextFrame.Add(action); }

		public static void RegisterScene(string name, Action build) { Scenes.builders[name] = build; }

		// A template Resources.Load gives for that path; it stays out of scenes and is kept inactive.
		public static void RegisterPrefab(string resourcePath, GameObject template)
		{
			template.SetActive(false);
			template.isAsset = true;
			prefabs[resourcePath] = template;
		}

		// "TypeName.fieldName": the blank object the scene stand-in makes for that field starts inactive.
		public static void StartInactive(string typeDotField) { SceneFiller.startInactive.Add(typeDotField); }

		// "TypeName.fieldName": the scene stand-in leaves that field empty, as the real scene does (the code finds the object).
		public static void LeaveEmpty(string typeDotField) { SceneFiller.leftEmpty.Add(typeDotField); }

		// What the real scene's objects hold beyond blanks: complete runs (before Awake) on the blank object the scene
		// stand-in makes for "TypeName.fieldName", or on each object a "TypeName" component is added to.
		public static void RegisterContent(string key, Action<GameObject> complete)
		{
			List<Action<GameObject>> actions;
			if (!SceneFiller.content.TryGetValue(key, out actions))
				SceneFiller.content[key] = actions = new List<Action<GameObject>>();
			actions.Add(complete);
		}

		public static void KeyDown(KeyCode key) { Input.Press(key); }

		public static void Shake() { Input.ShakeNextFrame(); }

		public static void Frame()
		{
			Input.BeginFrame();
			List<Action> actions = nextFrame;
			nextFrame = new List<Action>();
			foreach (Action a in actions)
			{
				try
				{
					a();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			RunStarts();
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled)
					Messages.Send(b, "Update");
			Invokes.Run();
			Coroutines.Resume();
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled)
					Messages.Send(b, "LateUpdate");
			foreach (Behaviour b in behaviours.ToArray())
				if (b.started && b.isActiveAndEnabled && b is MonoBehaviour)
					Messages.Send(b, "OnGUI");
			EndOfFrame();
			Input.EndFrame();
			Time.Advance();
		}

		// Start for each enabled behaviour that has not had it, before its first Update.
		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				foreach (Behaviour b in behaviours.ToArray())
				{
					if (b.started || !b.awoken || !b.isActiveAndEnabled)
						continue;
					b.started = true;
					any = true;
					object result = Messages.Send(b, "Start");
					System.Collections.IEnumerator routine = result as System.Collections.IEnumerator;
					MonoBehaviour mb = b as MonoBehaviour;
					if (routine != null && mb != null)
						Coroutines.Start(mb, routine, null);
				}
				if (!any)
					break;
			}
		}

		static void EndOfFrame()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				DestroyPending();
				Scenes.Process();
				if (pendingDestroy.Count == 0)
					break;
			}
			objects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(b => b.destroyed_ || b.gameObject_.destroyed);
		}

		static void DestroyPending()
		{
			while (pendingDestroy.Count > 0)
			{
				Object o = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				GameObject go = o as GameObject;
				Component c = o as Component;
				if (go != null)
					Lifecycle.DestroyNow(go);
				else if (c != null)
					Lifecycle.DestroyNow(c);
			}
		}

		// OnApplicationPause(paused) to every behaviour on an active object.
		public static void Pause(bool paused)
		{
			foreach (Behaviour b in behaviours.ToArray())
				if (b.awoken && b.IsAlive && b.gameObject_.activeInHierarchy)
					Messages.Send(b, "OnApplicationPause", paused);
		}

		// The app goes to the background and quits: OnApplicationPause(true), OnApplicationQuit, preferences saved.
		public static void Quit()
		{
			Pause(true);
			foreach (Behaviour b in behaviours.ToArray())
				if (b.awoken && b.IsAlive && b.gameObject_.activeInHierarchy)
					Messages.Send(b, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		// Destroys everything and forgets scenes, prefabs, time, input and preferences, so a test can boot again.
		public static void Reset()
		{
			// OnDestroy code may make new objects (a singleton asked for again); those go too.
			for (int pass = 0; pass < 5; pass++)
			{
				GameObject[] roots = objects.FindAll(go => !go.destroyed && go.transform_.parent_ == null).ToArray();
				if (roots.Length == 0)
					break;
				foreach (GameObject go in roots)
					Lifecycle.DestroyNow(go);
			}
			objects.Clear();
			behaviours.Clear();
			pendingDestroy.Clear();
			nextFrame = new List<Action>();
			prefabs.Clear();
			QuitRequested = false;
			Lifecycle.Reset();
			SceneFiller.Reset();
			Scenes.Reset();
			Coroutines.Reset();
			Invokes.Reset();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
		}
	}
}
