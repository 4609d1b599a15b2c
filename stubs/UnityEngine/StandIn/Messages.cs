// Part of the engine stand-in: finds and calls a behaviour's message methods (Awake, Update, ...) by name, as Unity does,
// printing an exception the way Unity's console would and carrying on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.StandIn
{
	internal static class Messages
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

		// The most derived method of that name taking that many parameters, private ones of base classes included.
		internal static MethodInfo Find(Type type, string name, int parameterCount)
		{
			(Type, string, int) key = (type, name, parameterCount);
			MethodInfo found;
			if (cache.TryGetValue(key, out found))
				return found;
			for (Type t = type; t != null && t != typeof(Behaviour); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Declared))
					if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
				if (found != null)
					break;
			}
			cache[key] = found;
			return found;
		}

		// Calls the message if the component has it; an exception is printed and swallowed.
		internal static object Send(Component c, string name, params object[] args)
		{
			MethodInfo m = Find(c.GetType(), name, args.Length);
			if (m == null)
				return null;
			try
			{
				return m.Invoke(c, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			return null;
		}

		// Calls a method and lets its exception through as itself, not wrapped.
		internal static object Call(MethodInfo m, object target, object[] args)
		{
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
				throw;
			}
		}

		// The enumerator of a routine named for StartCoroutine(string[, value]).
		internal static IEnumerator CallRoutine(MonoBehaviour b, string name, object value)
		{
			MethodInfo m = Find(b.GetType(), name, value == null ? 0 : 1);
			if (m == null && value == null)
				m = Find(b.GetType(), name, 1);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + name + "' couldn't be started!");
				return null;
			}
			object[] args = m.GetParameters().Length == 0 ? new object[0] : new object[] { value };
			return (IEnumerator)Call(m, b, args);
		}
	}
}
