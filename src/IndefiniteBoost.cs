/*
 * Boost with no time limit that carries active and clearOnPrestige flags. The copy constructor
 * copies both flags, and its JSON form stores them under "a" and "c".
 */
using System;
using System.Collections.Generic;

[Serializable]
public class IndefiniteBoost : Boost
{
	public bool clearOnPrestige;
	public bool active = true;

	public IndefiniteBoost() { }

	public IndefiniteBoost(double multiplier) : base(multiplier)
	{ }

	public IndefiniteBoost(double multiplier, string identifier, string flag) : base(multiplier, identifier, flag)
	{ }

	public IndefiniteBoost(IndefiniteBoost boost) : base(boost)
	{
		this.active = boost.active;
		this.clearOnPrestige = boost.clearOnPrestige;
	}

	public override Boost Clone()
	{
		return new IndefiniteBoost(this);
	}

	public override Dictionary<string, object> ToJsonDict()
	{
		var dict = base.ToJsonDict();
		dict["a"] = active;
		dict["c"] = clearOnPrestige;
		return dict;
	}

	public override void FromJsonDict(IDictionary<string, object> dict)
	{
		base.FromJsonDict(dict);
		// Both keys must be present and hold booleans, otherwise the lookup or the cast throws.
		active = (Boolean)dict["a"];
		clearOnPrestige = (Boolean)dict["c"];
	}
}
