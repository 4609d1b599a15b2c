/*
 * Timed boost aimed at a named constant rather than a task. On top of the base boost keys, it
 * serializes its configured duration, remaining time and constant name. GetDisplayDescription
 * looks the constant up through BoostManager and fills its <AMOUNT0> placeholder with the
 * multiplier as a signed percent.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ConstantBoost : Boost, IFiniteBoost
{
	public string constant;
	public float duration;
	public float currentDuration;
	public bool clearOnPrestige;

	public ConstantBoost() { }

	public ConstantBoost(double multiplier, string identifier, string constant, float duration = 0) : base(multiplier, identifier)
	{
		this.constant = constant;
		this.duration = this.currentDuration = duration;
	}

	public ConstantBoost(ConstantBoost boost) : base(boost)
	{
		this.constant = boost.constant;
		this.clearOnPrestige = boost.clearOnPrestige;
		// Sets the remaining time from the source's full duration, so a clone restarts its
		// countdown instead of inheriting the time left.
		this.duration = this.currentDuration = boost.duration;
	}

	public override Boost Clone()
	{
		return new ConstantBoost(this);
	}

	public void SetDuration(float duration)
	{
		// Unlike FiniteBoost.SetDuration, this leaves currentDuration unchanged.
		this.duration = duration;
	}

	public float GetDuration()
	{
		return duration * (float)(1 + BoostManager.instance.GetConstantValue("boost_duration_bonus"));
	}

	public float GetCurrentDuration()
	{
		return currentDuration;
	}

	public string GetDisplayDescription()
	{
		// A multiplier of 0.15 renders as "+15%" and -0.1 as "-10%".
		string multiplierString = (multiplier * 100).ToString("+#;-#") + "%";
		Constant c = BoostManager.instance.GetConstant(constant);
		return c.displayDescription.Replace("<AMOUNT0>", multiplierString);
	}

	public override Dictionary<string, object> ToJsonDict()
	{
		var dict = base.ToJsonDict();
		dict["d"] = duration;
		dict["cd"] = currentDuration;
		dict["c"] = constant;
		return dict;
	}

	public override void FromJsonDict(IDictionary<string, object> dict)
	{
		base.FromJsonDict(dict);
		duration = (Single)Convert.ToDouble(dict["d"]);
		currentDuration = (Single)Convert.ToDouble(dict["cd"]);
		constant = dict["c"] as String;
	}
}
