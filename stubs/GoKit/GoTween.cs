// Stand-in for GoKit's GoTween: moves the values its config names on one target over a duration,
// after the config's delay, along the config's ease curve.
using System;

public class GoTween : AbstractGoTween
{
	public object target { get; private set; }
	public float duration { get; private set; }
	public float delay { get; private set; }

	readonly GoTweenConfig config;
	bool started;

	public GoTween(object target, float duration, GoTweenConfig config, Action<AbstractGoTween> onComplete = null)
	{
		this.target = target;
		this.duration = duration;
		this.config = config;
		// Only the delay, ease, properties and completion handlers come from the config here;
		// GoKit's GoTween also takes iterations, loop type and time scale.
		delay = config.delay;
		autoRemoveOnComplete = true;
		if (config.onCompleteHandler != null)
			setOnCompleteHandler(config.onCompleteHandler);
		if (onComplete != null)
			setOnCompleteHandler(onComplete);
	}

	public override float totalDuration
	{
		get { return delay + duration; }
	}

	protected override void applyTime(float t)
	{
		float local = t - delay;
		if (local < 0f)
			return;
		if (!started)
		{
			started = true;
			foreach (GoTweenProperty property in config.properties)
				property.Init(target);
		}
		float progress = duration > 0f ? Math.Min(local / duration, 1f) : 1f;
		float eased = GoEasing.Evaluate(config.easeType, progress);
		foreach (GoTweenProperty property in config.properties)
			property.Apply(target, eased);
	}

	protected override void resetToStart()
	{
		if (!started)
			return;
		foreach (GoTweenProperty property in config.properties)
			property.Apply(target, 0f);
	}
}
