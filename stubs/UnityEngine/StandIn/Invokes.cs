// Part of the engine stand-in: MonoBehaviour.Invoke, methods called by name after a delay in game time.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	internal static class Invokes
	{
		class Entry
		{
			public MonoBehaviour owner;
			public string methodName;
			public double time;
		}

		static readonly List<Entry> entries = new List<Entry>();

		internal static void Reset() { entries.Clear(); }

		internal static void Add(MonoBehaviour owner, string methodName, float delay)
		{
			entries.Add(new Entry { owner = owner, methodName = methodName, time = Time.timeExact + delay });
		}

		internal static void Cancel(MonoBehaviour owner, string methodName)
		{
			entries.RemoveAll(e => (object)e.owner == owner && e.methodName == methodName);
		}

		internal static void Run()
		{
			foreach (Entry e in entries.ToArray())
			{
				if (!entries.Contains(e) || Time.timeExact + 1e-6 < e.time)
					continue;
				entries.Remove(e);
				if (!e.owner.IsAlive)
					continue;
				if (Messages.Find(e.owner.GetType(), e.methodName, 0) == null)
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.methodName + " couldn't be called.");
				else
					Messages.Send(e.owner, e.methodName);
			}
		}
	}
}
