// Stand-in for GoKit's AbstractGoTween: the common part of a tween, a chain and a flow. It keeps its
// place in time, runs from Go's frame update while playing, and calls its completion handler once
// each time it reaches the end (complete() jumps there at once).
using System;

public abstract class AbstractGoTween
{
	public GoTweenState state { get; protected set; }

	// When set, a tween that reaches its end leaves Go's list instead of staying there to be replayed.
	public bool autoRemoveOnComplete;

	// The collection this tween was added to; a tween in a collection is driven by it, not by Go.
	internal AbstractGoTween owner;

	// Seconds from the start that this tween has reached, and whether it has reached its end.
	internal float elapsed;
	internal bool finished;

	Action<AbstractGoTween> onCompleteHandler;

	protected AbstractGoTween()
	{
		state = GoTweenState.Paused;
	}

	public abstract float totalDuration { get; }

	public void setOnCompleteHandler(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
	}

	public void play()
	{
		if (state == GoTweenState.Destroyed)
			return;
		// Playing a finished tween plays it again from the start.
		if (finished)
			rewind();
		state = GoTweenState.Running;
		if (owner == null)
			Go.addTween(this);
	}

	public void pause()
	{
		if (state == GoTweenState.Running)
			state = GoTweenState.Paused;
	}

	// Jumps to the end: the values take their end values and the completion handlers run.
	public void complete()
	{
		if (finished || state == GoTweenState.Destroyed)
			return;
		goTo(totalDuration);
	}

	// Goes back to the start: the values take their start values again.
	public void rewind(bool skipDelay = true)
	{
		elapsed = 0f;
		finished = false;
		resetToStart();
		if (state == GoTweenState.Complete)
			state = GoTweenState.Paused;
	}

	public void restart(bool skipDelay = true)
	{
		rewind(skipDelay);
		play();
	}

	public void destroy()
	{
		state = GoTweenState.Destroyed;
		Go.removeTween(this);
	}

	internal void update(float deltaTime)
	{
		goTo(elapsed + deltaTime);
	}

	// Moves to time t (clamped to the tween's length); at the end the completion handler runs once.
	internal void goTo(float t)
	{
		float total = totalDuration;
		if (t > total)
			t = total;
		if (t < 0f)
			t = 0f;
		elapsed = t;
		applyTime(t);
		if (t >= total && !finished)
		{
			finished = true;
			if (state != GoTweenState.Destroyed)
				state = GoTweenState.Complete;
			if (onCompleteHandler != null)
				onCompleteHandler(this);
			// The handler may have restarted or destroyed it.
			if (state == GoTweenState.Complete && autoRemoveOnComplete)
				Go.removeTween(this);
		}
	}

	protected abstract void applyTime(float t);

	protected abstract void resetToStart();
}
