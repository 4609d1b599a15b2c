// Part of the engine stand-in: runs coroutines. A routine runs to its first yield when started, then resumes on the
// frame loop according to what it yielded (null, WaitForSeconds, a nested routine or Coroutine, a CustomYieldInstruction
// such as WWW).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> running = new List<Coroutine>();
		static readonly object NextFrame = new object();

		internal static void Reset() { running.Clear(); }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: the routine is null.");
				return null;
			}
			if (!owner.IsAlive || !owner.gameObject_.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine();
			c.owner = owner;
			c.methodName = methodName;
			c.stack.Push(routine);
			running.Add(c);
			Step(c);
			return c;
		}

		// Runs the routine up to its next yield and notes what it waits for.
		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						Finish(c);
						ResumeWaitingOn(c);
						return;
					}
					continue;
				}
				object current = top.Current;
				c.yieldFrame = Time.frameCount;
				WaitForSeconds seconds = current as WaitForSeconds;
				if (seconds != null)
				{
					c.waitingFor = seconds;
					c.resumeTime = Time.timeExact + seconds.seconds;
					return;
				}
				if (current is Coroutine || current is CustomYieldInstruction)
				{
					c.waitingFor = current;
					return;
				}
				IEnumerator nested = current as IEnumerator;
				if (nested != null)
				{
					c.stack.Push(nested);
					continue;
				}
				c.waitingFor = NextFrame;
				return;
			}
		}

		static void Finish(Coroutine c)
		{
			c.done = true;
			c.stack.Clear();
			running.Remove(c);
		}

		// Routines that yielded this one go on in the same frame it ends.
		static void ResumeWaitingOn(Coroutine finished)
		{
			foreach (Coroutine c in running.ToArray())
				if (!c.done && c.waitingFor == finished && c.owner.IsAlive && c.owner.gameObject_.activeInHierarchy)
					Step(c);
		}

		static bool Ready(Coroutine c)
		{
			if (c.yieldFrame >= Time.frameCount)
				return false;
			if (c.waitingFor == NextFrame)
				return true;
			if (c.waitingFor is WaitForSeconds)
				return Time.timeExact + 1e-6 >= c.resumeTime;
			Coroutine other = c.waitingFor as Coroutine;
			if (other != null)
				return other.done;
			CustomYieldInstruction custom = c.waitingFor as CustomYieldInstruction;
			if (custom != null)
			{
				try
				{
					return !custom.keepWaiting;
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					return false;
				}
			}
			return true;
		}

		// Resumes every routine whose wait is over; those started during this pass wait for the next one.
		internal static void Resume()
		{
			foreach (Coroutine c in running.ToArray())
			{
				if (c.done)
					continue;
				if (!c.owner.IsAlive || !c.owner.gameObject_.activeInHierarchy)
				{
					Finish(c);
					continue;
				}
				if (Ready(c))
					Step(c);
			}
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if (routine != null && routine.owner == owner)
				Finish(routine);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine c in running.ToArray())
				if (c.owner == owner && c.methodName == methodName)
					Finish(c);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine c in running.ToArray())
				if ((object)c.owner == owner)
					Finish(c);
		}
	}
}
