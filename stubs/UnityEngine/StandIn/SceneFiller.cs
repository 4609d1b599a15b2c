// Part of the engine stand-in: the scene stand-in. When a component is added, each serialized field still null gets
// what a scene would hold: a blank child object (named after the field) for a GameObject or component field, the
// singleton's instance for a Singleton subclass, an empty list or array, a new instance of a
// serializable class. Fields the host names start inactive (dialogs, panels, prefabs) or stay empty (the code finds
// the object itself), and the host completes the objects it names with what the real scene's objects hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
	internal static class SceneFiller
	{
		const int MaxDepth = 12;
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static readonly HashSet<string> startInactive = new HashSet<string>();
		internal static readonly HashSet<string> leftEmpty = new HashSet<string>();
		internal static readonly Dictionary<string, List<Action<GameObject>>> content = new Dictionary<string, List<Action<GameObject>>>();
		static readonly List<Type> filling = new List<Type>();

		internal static void Reset()
		{
			startInactive.Clear();
			leftEmpty.Clear();
			content.Clear();
			filling.Clear();
		}

		// The fields below the engine's own base classes, most derived type first.
		internal static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(Declared))
					yield return f;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false))
				return false;
			if (!f.IsPublic && !HasSerializeField(f))
				return false;
			return IsSerializableType(f.FieldType, 0);
		}

		static bool HasSerializeField(FieldInfo f)
		{
			foreach (CustomAttributeData a in f.GetCustomAttributesData())
				if (a.AttributeType.Name == "SerializeField" || a.AttributeType.Name == "SerializeFieldAttribute")
					return true;
			return false;
		}

		internal static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (depth > 0 && (t.IsArray || IsList(t)))
				return false;
			if (t.IsArray)
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
			if (IsList(t))
				return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer)
				return false;
			if (IsSystemType(t))
				return false;
			if (t.IsValueType)
				return true;
			return IsPlainSerializable(t);
		}

		internal static bool IsList(Type t)
		{
			return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		}

		static bool IsSystemType(Type t)
		{
			return t.Namespace != null && (t.Namespace == "System" || t.Namespace.StartsWith("System.", StringComparison.Ordinal));
		}

		// A class Unity stores by value: marked [Serializable], or an event of UnityEngine.Events.
		internal static bool IsPlainSerializable(Type t)
		{
			if (!t.IsClass || t.IsAbstract || IsSystemType(t) || typeof(Object).IsAssignableFrom(t))
				return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace == "UnityEngine.Events";
		}

		internal static void Fill(Component c)
		{
			Type type = c.GetType();
			filling.Add(type);
			try
			{
				foreach (FieldInfo f in Fields(type))
				{
					if (!IsSerialized(f) || f.GetValue(c) != null || Named(leftEmpty, type, f.Name))
						continue;
					object value = ValueFor(c, f);
					if (value != null)
						f.SetValue(c, value);
				}
				// What the host says every object with this component holds.
				for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
					Complete(TypeName(t), c.gameObject_);
			}
			finally
			{
				filling.RemoveAt(filling.Count - 1);
			}
		}

		static object ValueFor(Component owner, FieldInfo f)
		{
			Type t = f.FieldType;
			if (t == typeof(GameObject))
				return Completed(owner, f, Blank(owner, f));
			if (typeof(Transform).IsAssignableFrom(t))
				return Completed(owner, f, Blank(owner, f)).transform;
			if (typeof(Component).IsAssignableFrom(t))
			{
				// A type already being filled further up (a cell pointing back at its dialog) stays null,
				// as a prefab's reference to the scene would be.
				if (t.IsAbstract || filling.Contains(t) || filling.Count >= MaxDepth)
					return null;
				Object instance = SingletonInstance(t) as Object;
				if (instance != null && t.IsInstanceOfType(instance))
					return instance;
				Component made = Blank(owner, f).AddComponent(t);
				Completed(owner, f, made.gameObject_);
				return made;
			}
			return PlainValue(t, 0);
		}

		// Values of fields that are not engine objects: empty lists and arrays, new serializable objects.
		internal static object PlainValue(Type t, int depth)
		{
			if (t.IsArray)
				return Array.CreateInstance(t.GetElementType(), 0);
			if (IsList(t))
				return Activator.CreateInstance(t);
			if (depth < 7 && IsPlainSerializable(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				object o = Activator.CreateInstance(t, true);
				for (Type b = t; b != null && b != typeof(object); b = b.BaseType)
					foreach (FieldInfo f in b.GetFields(Declared))
						if (IsSerialized(f) && !typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(o) == null)
						{
							object v = PlainValue(f.FieldType, depth + 1);
							if (v != null)
								f.SetValue(o, v);
						}
				return o;
			}
			return null;
		}

		// A child of the owner named after the field; inactive when the host named the field.
		static GameObject Blank(Component owner, FieldInfo f)
		{
			GameObject go = new GameObject(f.Name);
			go.transform.SetParent(owner.transform, false);
			if (Named(startInactive, owner.GetType(), f.Name))
				go.SetActiveRaw(false);
			return go;
		}

		// The blank made for owner's field, with what the host says the scene's object there holds.
		static GameObject Completed(Component owner, FieldInfo f, GameObject blank)
		{
			for (Type t = owner.GetType(); t != null && t != typeof(Component); t = t.BaseType)
				Complete(TypeName(t) + "." + f.Name, blank);
			return blank;
		}

		static void Complete(string key, GameObject go)
		{
			List<Action<GameObject>> actions;
			if (content.TryGetValue(key, out actions))
				foreach (Action<GameObject> action in actions)
					action(go);
		}

		// Whether "TypeName.field" is in the set for the type or one of its bases.
		static bool Named(HashSet<string> set, Type type, string field)
		{
			for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
				if (set.Contains(TypeName(t) + "." + field))
					return true;
			return false;
		}

		static string TypeName(Type t)
		{
			int tick = t.Name.IndexOf('`');
			return tick >= 0 ? t.Name.Substring(0, tick) : t.Name;
		}

		// The instance of the project's Singleton<T> base, found by its name since the engine cannot see the game.
		static object SingletonInstance(Type t)
		{
			for (Type b = t.BaseType; b != null; b = b.BaseType)
			{
				if (!b.IsGenericType || b.GetGenericTypeDefinition().Name != "Singleton`1")
					continue;
				const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
				try
				{
					PropertyInfo p = b.GetProperty("instance", flags);
					if (p != null)
						return Messages.Call(p.GetGetMethod(true), null, new object[0]);
					FieldInfo f = b.GetField("instance", flags);
					if (f != null)
						return f.GetValue(null);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				return null;
			}
			return null;
		}
	}
}
