/*
 * Makes the achievement's measured amount the per-second rate that TaskManager reports for this
 * achievement's identifier, with false passed for both flags.
 */
using System.Collections.Generic;

public class TaskRateAchievement : Achievement
{
	public TaskRateAchievement(string currency, string description, Boost baseBoost, List<double> thresholds, List<double> multipliers) : base(currency, description, baseBoost, thresholds, multipliers)
	{
	}

	public override double GetAmount()
	{
		return Singleton<TaskManager>.instance.CurrencyPerSecond(false, false, identifier);
	}

}
