// Stand-in for Unity's yield instructions (YieldInstruction, Coroutine, WaitForSeconds, WaitForEndOfFrame,
// CustomYieldInstruction, WaitUntil, WaitWhile): what a coroutine may yield to wait.
using System;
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
		internal IEnumerator root;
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

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
		public WaitForEndOfFrame() { }
	}

	// Waits while keepWaiting is true, checked once a frame.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current { get { return null; } }

		public bool MoveNext() { return keepWaiting; }

		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return !predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> predicate;

		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

		public override bool keepWaiting { get { return predicate(); } }
	}
}
