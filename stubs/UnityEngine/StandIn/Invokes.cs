// Part of the engine stand-in: MonoBehaviour.Invoke and InvokeRepeating, methods called by name after a delay in game time.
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
			public float repeatRate;
		}

		static readonly List<Entry> entries = new List<Entry>();

		internal static void Reset() { entries.Clear(); }

		internal static void Add(MonoBehaviour owner, string methodName, float delay, float repeatRate)
		{
			entries.Add(new Entry { owner = owner, methodName = methodName, time = Time.timeExact + delay, repeatRate = repeatRate });
		}

		internal static void Cancel(MonoBehaviour owner, string methodName)
		{
			entries.RemoveAll(e => (object)e.owner == owner && (methodName == null || e.methodName == methodName));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string methodName)
		{
			return entries.Exists(e => (object)e.owner == owner && e.methodName == methodName);
		}

		internal static void Run()
		{
			foreach (Entry e in entries.ToArray())
			{
				if (!entries.Contains(e) || Time.timeExact + 1e-6 < e.time)
					continue;
				if (!e.owner.IsAlive)
				{
					entries.Remove(e);
					continue;
				}
				if (e.repeatRate > 0f)
					e.time += e.repeatRate;
				else
					entries.Remove(e);
				if (Messages.Find(e.owner.GetType(), e.methodName, 0) == null)
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.methodName + " couldn't be called.");
				else
					Messages.Send(e.owner, e.methodName);
			}
		}
	}
}
