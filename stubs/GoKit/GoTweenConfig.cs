// Stand-in for GoKit's GoTweenConfig: the values a tween moves (local position, anchored position,
// scale, local rotation; absolute or relative to the start), its ease, delay and completion handler.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
	internal readonly List<GoTweenProperty> properties = new List<GoTweenProperty>();
	internal GoEaseType easeType = GoEaseType.Linear;
	internal Action<AbstractGoTween> onCompleteHandler;

	// Seconds to wait before the values start to move.
	public float delay;

	public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoLocalPositionProperty(endValue, isRelative));
		return this;
	}

	public GoTweenConfig anchoredPosition(Vector2 endValue, bool isRelative = false)
	{
		properties.Add(new GoAnchoredPositionProperty(endValue, isRelative));
		return this;
	}

	public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
	{
		properties.Add(new GoScaleProperty(endValue, isRelative));
		return this;
	}

	public GoTweenConfig scale(float endValue, bool isRelative = false)
	{
		return scale(new Vector3(endValue, endValue, endValue), isRelative);
	}

	public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
	{
		properties.Add(new GoLocalRotationProperty(endValue, isRelative));
		return this;
	}

	public GoTweenConfig setEaseType(GoEaseType easeType)
	{
		this.easeType = easeType;
		return this;
	}

	public GoTweenConfig setDelay(float seconds)
	{
		delay = seconds;
		return this;
	}

	public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
	{
		onCompleteHandler = onComplete;
		return this;
	}
}
