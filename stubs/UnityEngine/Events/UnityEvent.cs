// Stand-in for Unity's UnityEngine.Events.UnityEvent: a list of listeners run in the order they were added.
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent
	{
		readonly List<UnityAction> listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { listeners.Add(call); }

		public void RemoveAllListeners() { listeners.Clear(); }

		// Runs a copy of the list, so a listener that adds or removes listeners does not upset this call.
		public void Invoke()
		{
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}
}
