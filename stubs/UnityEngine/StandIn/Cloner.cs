// Part of the engine stand-in: Object.Instantiate. A GameObject or component is copied with its children and
// components; serialized fields are copied, references inside the copied hierarchy point to the copies.
// The copy is active, at the root of the scene, and gets Awake and OnEnable once it is complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
	internal static class Cloner
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Instantiate(Object original)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject;
			Component component = original as Component;
			if (source == null && component != null)
				source = component.gameObject_;
			if (source == null)
			{
				// An object that is neither a GameObject nor a component gets each of its instance
				// fields copied as it stands, references shared, where Unity copies only its
				// serialized data.
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				foreach (FieldInfo f in AllFields(original.GetType(), typeof(Object)))
					f.SetValue(copy, f.GetValue(original));
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			Lifecycle.BeginBatch();
			try
			{
				GameObject clone = CopyObject(source, null, map);
				clone.name = source.name + "(Clone)";
				// The copy is made active even when the original is inactive, unlike Unity, where
				// the clone keeps the original's active state.
				clone.SetActiveRaw(true);
				foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
				{
					Component from = pair.Key as Component;
					if (from != null && !(from is Transform))
						CopyFields(from, (Component)pair.Value, map);
				}
				QueueActivation(clone);
				return component != null ? (Object)map[component] : clone;
			}
			finally
			{
				Lifecycle.EndBatch();
			}
		}

		// The object, its transform values and components (made, not yet filled), then its children.
		static GameObject CopyObject(GameObject source, Transform parent, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(source.name);
			go.SetActiveRaw(source.activeSelf);
			go.tag = source.tag;
			go.transform_.CopyValues(source.transform_);
			if (parent != null)
			{
				go.transform_.parent_ = parent;
				parent.children_.Add(go.transform_);
			}
			map[source] = go;
			map[source.transform_] = go.transform_;
			foreach (Component c in source.components)
			{
				if (c is Transform || c.destroyed_)
					continue;
				Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
				Lifecycle.Attach(go, copy);
				map[c] = copy;
			}
			foreach (Transform child in source.transform_.children_)
				if (!child.gameObject_.destroyed)
					CopyObject(child.gameObject_, go.transform_, map);
			return go;
		}

		// The game's components copy their serialized fields; the engine's own copy all their fields.
		static void CopyFields(Component from, Component to, Dictionary<object, object> map)
		{
			bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
			foreach (FieldInfo f in SceneFiller.Fields(from.GetType()))
			{
				if (f.IsStatic || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
					continue;
				if (!engineType && !SceneFiller.IsSerialized(f))
					continue;
				f.SetValue(to, CloneValue(f.GetValue(from), map, 0));
			}
		}

		static object CloneValue(object value, Dictionary<object, object> map, int depth)
		{
			if (value == null)
				return null;
			object mapped;
			if (value is Object)
				return map.TryGetValue(value, out mapped) ? mapped : value;
			Type t = value.GetType();
			// Past nesting depth 7 a value is shared with the original rather than copied.
			if (t.IsValueType || value is string || value is Delegate || depth > 7)
				return value;
			// Listeners added at run time are not part of a copy: each copy gets its own empty event.
			if (value is UnityEngine.Events.UnityEvent)
				return Activator.CreateInstance(t);
			Array array = value as Array;
			if (array != null)
			{
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
					copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (SceneFiller.IsList(t))
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object item in (IList)value)
					copy.Add(CloneValue(item, map, depth + 1));
				return copy;
			}
			if (SceneFiller.IsPlainSerializable(t) || t.Namespace == "UnityEngine.Events")
			{
				object copy = RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in AllFields(t, typeof(object)))
					f.SetValue(copy, CloneValue(f.GetValue(value), map, depth + 1));
				return copy;
			}
			return value;
		}

		static IEnumerable<FieldInfo> AllFields(Type type, Type stop)
		{
			for (Type t = type; t != null && t != stop; t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					if (!f.IsStatic && !f.IsLiteral)
						yield return f;
		}

		static void QueueActivation(GameObject go)
		{
			if (!go.activeSelf)
				return;
			foreach (Component c in go.components.ToArray())
			{
				Behaviour b = c as Behaviour;
				if (b != null)
					Lifecycle.Activate(b);
			}
			foreach (Transform child in go.transform_.children_.ToArray())
				QueueActivation(child.gameObject_);
		}
	}
}
