/// <summary>
/// A threshold whose reward is a boost rather than a plain multiplier. It passes multiplier 1 to
/// the base class.
/// </summary>
public class BoostThresholdMultiplier : ThresholdMultiplier
{
	public Boost boost;

	public BoostThresholdMultiplier(int threshold, Boost boost, string type = "boost") : base(threshold, 1, type)
	{
		this.threshold = threshold;
		this.type = type;
		this.boost = boost;
	}

	public override string GainDescription()
	{
		if(this.boost is ConstantBoost)
		{
            ConstantBoost constBoost = (ConstantBoost)this.boost;
			return constBoost.GetDisplayDescription();
		}
		else if(this.boost is IndefiniteBoost)
		{
			// re-implemented instead of using IndefinateBoost.GetDescription() to keep it in sync with autovoters description.
			// every description tells us to do something different, so I needed to be able to tweak the description.
			string boostStr = (this.boost.multiplier*100).ToString("+#;-#")+"%";
			string whatToBoost = string.Empty;
			// "all" and "votes" both read as all staff. Otherwise the first whitelisted task names
			// the target, and with neither the target text stays empty.
			if(this.boost.flag == BoostManager.AllCurrencies || this.boost.flag == GameManager.SECONDARY_CURRENCY_ID)
			{
				whatToBoost = "all staff";
			}
			else if(this.boost.whitelistedTaskIDs.Count > 0)
			{
				string name = this.boost.whitelistedTaskIDs[0];
				// This assumes the whitelisted ID resolves to a passive task. A null result would
				// throw on displayName.
				Task task = Singleton<TaskManager>.instance.GetPassiveTaskByName(name);
				whatToBoost = task.displayName;
			}
			return string.Format("{0} more voters from {1}", boostStr, whatToBoost);
		}
		else
		{
			// Fallback text for boost types that have no description here.
			return "I'm a boost:" + this.boost.identifier;
		}
	}
}
