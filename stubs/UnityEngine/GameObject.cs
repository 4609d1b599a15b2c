// Stand-in for Unity's UnityEngine.GameObject: a named object in a scene holding components, with its own active flag.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool destroyed;
		internal bool isAsset;
		// The scene of a root object; a child belongs to its root's scene.
		internal SceneData rootScene;
		bool _activeSelf = true;
		internal readonly RectTransform transform_;

		public GameObject(string name)
		{
			this.name = name;
			rootScene = Scenes.TargetScene;
			// Every object carries a RectTransform here, so a cast to RectTransform always works.
			transform_ = new RectTransform();
			transform_.gameObject_ = this;
			components.Add(transform_);
			Player.Register(this);
		}

		internal override bool IsAlive { get { return !destroyed; } }

		public Transform transform
		{
			get
			{
				CheckAlive();
				return transform_;
			}
		}

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any string is accepted here, whereas Unity throws when assigning a tag that is not
		/// defined in the project.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return _activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform_; t != null; t = t.parent_)
					if (!t.gameObject_._activeSelf)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			CheckAlive();
			if (_activeSelf == value)
				return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			bool now = activeInHierarchy;
			if (was != now)
				Lifecycle.HierarchyActiveChanged(this, now);
		}

		// Sets the flag without messages, for objects still being put together.
		internal void SetActiveRaw(bool value) { _activeSelf = value; }

		internal SceneData scene
		{
			get { return transform_.root.gameObject_.rootScene; }
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			CheckAlive();
			return Lifecycle.AddComponent(this, componentType);
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			CheckAlive();
			foreach (Component c in components)
				if (!c.destroyed_ && type.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>()
		{
			CheckAlive();
			List<T> list = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed_ && c is T)
					list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			CheckAlive();
			foreach (T c in Children<T>(transform_, includeInactive))
				return c;
			return default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			CheckAlive();
			return new List<T>(Children<T>(transform_, includeInactive)).ToArray();
		}

		// Depth first, the object itself first; only active objects unless asked for inactive ones.
		static IEnumerable<T> Children<T>(Transform t, bool includeInactive)
		{
			GameObject go = t.gameObject_;
			if (!includeInactive && !go.activeInHierarchy)
				yield break;
			foreach (T c in go.GetComponents<T>())
				yield return c;
			foreach (Transform child in t.children_.ToArray())
				foreach (T c in Children<T>(child, includeInactive))
					yield return c;
		}

		public T GetComponentInParent<T>()
		{
			CheckAlive();
			for (Transform t = transform_; t != null; t = t.parent_)
			{
				if (!t.gameObject_.activeInHierarchy)
					continue;
				T c = t.gameObject_.GetComponent<T>();
				if (c != null)
					return c;
			}
			return default(T);
		}
	}
}
