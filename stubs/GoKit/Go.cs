// Stand-in for GoKit's Go: starts tweens and runs every playing one each frame with the frame's
// game time (Time.deltaTime), from a hidden object made on first use and kept across scene loads.
using System.Collections.Generic;
using UnityEngine;

public static class Go
{
	static readonly List<AbstractGoTween> tweens = new List<AbstractGoTween>();
	static GoKitDriver driver;
	static bool driverMade;

	// Makes a tween on target and plays it.
	public static GoTween to(object target, float duration, GoTweenConfig config)
	{
		GoTween tween = new GoTween(target, duration, config);
		tween.play();
		return tween;
	}

	public static void killAllTweensWithTarget(object target)
	{
		foreach (AbstractGoTween tween in tweens.ToArray())
		{
			GoTween single = tween as GoTween;
			if (single != null && ReferenceEquals(single.target, target))
				single.destroy();
		}
	}

	internal static void addTween(AbstractGoTween tween)
	{
		if (driver == null)
		{
			// The old driver went with the world it ran in; so did that world's tweens.
			if (driverMade)
				tweens.Clear();
			GameObject holder = new GameObject("GoKit");
			Object.DontDestroyOnLoad(holder);
			driver = holder.AddComponent<GoKitDriver>();
			driverMade = true;
		}
		if (!tweens.Contains(tween))
			tweens.Add(tween);
	}

	internal static void removeTween(AbstractGoTween tween)
	{
		tweens.Remove(tween);
	}

	internal static void update(float deltaTime)
	{
		foreach (AbstractGoTween tween in tweens.ToArray())
		{
			if (tween.state == GoTweenState.Running && tween.owner == null && tweens.Contains(tween))
				tween.update(deltaTime);
		}
	}
}
