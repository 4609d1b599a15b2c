/*
 * Boost that lasts a set time. duration is the configured length and currentDuration the time
 * remaining, and both are set together on construction, copy and SetDuration. GetDuration scales
 * the length by a constant chosen by the sign of the multiplier. The JSON helpers add duration,
 * remaining time, and the active and global flags to the base boost keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class FiniteBoost : Boost, IFiniteBoost
{
	public float duration;
	public float currentDuration;
	public bool globalModifier;

	public bool active = true;
	public bool clearOnPrestige = true;

	public FiniteBoost() { }

	public FiniteBoost(double multiplier, float duration, bool globalModifier = false) : base(multiplier)
	{
		this.duration = this.currentDuration = duration;
		this.globalModifier = globalModifier;
	}

	public FiniteBoost(double multiplier, string flag, float duration, bool globalModifier) : this(multiplier, duration, globalModifier)
	{
		this.flag = flag;
	}

	public FiniteBoost(FiniteBoost boost) : base(boost)
	{
		// The copy restarts the countdown from the full duration. active and clearOnPrestige are
		// not copied and keep their field defaults of true.
		this.duration = this.currentDuration = boost.duration;
		this.globalModifier = boost.globalModifier;
	}

	public override Boost Clone()
	{
		return new FiniteBoost(this);
	}

	public void SetDuration(float duration)
	{
		this.duration = this.currentDuration = duration;
	}

	public float GetDuration()
	{
		// Positive multipliers use the bonus constant, while zero or negative ones use the penalty
		// constant. For example, a value of -0.25 makes a 20 s penalty last 15 s.
		if (multiplier > 0)
			return duration * (float)(1 + BoostManager.instance.GetConstantValue("boost_duration_bonus"));
		else // We want penalties to last shorter
			return duration * (float)(1 + BoostManager.instance.GetConstantValue("boost_duration_penalty_reduction"));
	}

	public float GetCurrentDuration()
	{
		return currentDuration;
	}

	public override Dictionary<string, object> ToJsonDict()
	{
		var dict = base.ToJsonDict();
		dict["d"] = duration;
		// Remaining time is rounded up to whole seconds, so 3.2 s is saved as 4.
		dict["cd"] = Mathf.Ceil(currentDuration);
		dict["a"] = active;
		dict["g"] = globalModifier;
		return dict;
	}

	public override void FromJsonDict(IDictionary<string, object> dict)
	{
		base.FromJsonDict(dict);
		duration = (Single)Convert.ToDouble(dict["d"]);
		currentDuration = (Single)Convert.ToDouble(dict["cd"]);
		// The "a" and "g" keys must be present and hold booleans, otherwise the lookup or the cast
		// throws.
		active = (Boolean)dict["a"];
		globalModifier = (Boolean)dict["g"];
	}
}
