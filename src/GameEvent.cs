/*
 * Recurring event timed by Unity's Time.time. IsReady becomes true once the interval has passed
 * since the last run and the event is not executing. RunEvent resets the timer and notifies
 * OnGameEventFinished. The interval is scaled by a constant keyed on the lowercased name with
 * spaces turned to underscores.
 */
using System;
using UnityEngine;

public class GameEvent
{
	public delegate void GameEventFinished(GameEvent gameEvent);
	public GameEventFinished OnGameEventFinished;
	public string name;
	private float interval;
	public bool executing;
	protected float lastExecutionTime;

	public GameEvent(string name, float interval)
	{
		this.name = name;
		this.interval = interval;
		lastExecutionTime = Time.time;
	}

	public virtual bool IsReady()
	{
		return ((!executing) && (Time.time - lastExecutionTime) > GetInterval());
	}

	public virtual void RunEvent()
	{
		FinishEvent();
		// The delegate is invoked without a null check, so a listener must be attached before
		// RunEvent is called.
		OnGameEventFinished(this);
	}

	public void FinishEvent()
	{
		lastExecutionTime = Time.time;
		executing = false;
	}

	public virtual float GetInterval()
	{
		// A name of "Gold Rush" looks up "gold_rush_interval_speedup".
		return this.interval * (1f + (float)BoostManager.instance.GetConstantValue(name.ToLower().Replace(" ", "_") + "_interval_speedup"));
	}
}
