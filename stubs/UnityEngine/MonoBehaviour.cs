// Stand-in for Unity's UnityEngine.MonoBehaviour: a script component; runs coroutines and delayed Invoke calls
// on the stand-in player's frame loop.
using System.Collections;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		// Only a routine started by name can be stopped by name.
		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = Messages.CallRoutine(this, methodName, value);
			if (routine == null)
				return null;
			return Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine); }

		public void StopCoroutine(string methodName) { Coroutines.Stop(this, methodName); }

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time); }

		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
	}
}
