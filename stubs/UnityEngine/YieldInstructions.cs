// Stand-in for Unity's yield instructions (YieldInstruction, Coroutine, WaitForSeconds, CustomYieldInstruction):
// what a coroutine may yield to wait.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// A running coroutine; yielding it waits until it ends.
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		// What the routine waits for, and the frame it last yielded in.
		internal object waitingFor;
		internal double resumeTime;
		internal int yieldFrame;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	// Waits while keepWaiting is true, checked once a frame.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}
}
