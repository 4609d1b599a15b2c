/*
 * Ability that runs automatic tapping for a time. It builds one AutoTap at construction; on each
 * use it refreshes that object's rate and duration and hands it to PerkManager. baseRate and
 * rateIncrement count taps per second. CurrentRate and NextRate return the interval between taps
 * in seconds, which the description methods invert back to taps per second.
 */
using System;
using System.Collections.Generic;
using System.Globalization;


public class AutoTapperAbility : Ability
{
	protected double duration;
	public double baseRate;
	public double rateIncrement;
	public AutoTap autoTap;

	public AutoTapperAbility(double duration,
							 double baseRate,
							 double rateIncrement,
							 string identifier,
							 string name,
							 string upgradeCurrency,
							 int unlockLevel,
							 double cooldown,
							 double baseUpgradeCost,
							 double upgradeExponent = 1.15,
							 int maxLevel = 0)
		: base(identifier, name, upgradeCurrency, unlockLevel, cooldown, baseUpgradeCost, upgradeExponent, maxLevel)
	{
		this.duration = duration;
		this.baseRate = baseRate;
		this.rateIncrement = rateIncrement;

		// This single AutoTap instance is reused by every activation, and PerformAbility
		// overwrites its rate and duration each time.
		this.autoTap = new AutoTap(duration, (float)baseRate, true);
	}

	public override double GetDuration()
	{
		return duration * (1 + BoostManager.instance.GetConstantValue(identifier + "_duration_extension"));
	}

	public override string Description(string color = null)
	{
		// Rounds 1/CurrentRate back to taps per second, so an interval of 0.1 s shows as 10.
		return "Automatic tapping at <color=" + color + ">" + Math.Round(1 / CurrentRate()) + "</color> times per second for <color=" + color + ">" + GetDuration() + "</color> seconds.";
	}

	public override string NextDescription(string color = null)
	{
		return "<color=" + color + ">" + Math.Round(1 / NextRate()) + "</color>/sec";
	}

	public override void PerformAbility()
	{
		base.PerformAbility();
		autoTap.SetRate((float)CurrentRate());
		autoTap.duration = GetDuration();
		PerkManager.instance.PerformAutoTap(autoTap);
	}

	public double CurrentRate()
	{
		// With baseRate 10, increment 2 and level 3: 10 + (int)(2*2) = 14 taps per second,
		// returned as 1/14 ≈ 0.0714 s. Levels 0 and 1 both give the base rate, and the increment
		// product is truncated toward zero.
		int rate = (int)Math.Round(baseRate);
		rate += (int)(rateIncrement * Math.Max(0, (level - 1)));
		return (1.0 / rate);
	}

	public double NextRate()
	{
		int rate = (int)Math.Round(baseRate);
		// Uses level instead of level-1, so it previews the rate after one more upgrade.
		rate += (int)(rateIncrement * Math.Max(0, level));
		return (1.0 / rate);
	}

	/// <summary>
	/// The new modifier hides the base factory, so a call made through
	/// Ability.AbilityFromDictionary still builds a plain Ability. This version also requires the
	/// duration, base_rate and rate_increment keys.
	/// </summary>
	public new static Ability AbilityFromDictionary(Dictionary<string, string> lineDict)
	{
		AutoTapperAbility ability = new AutoTapperAbility(double.Parse(lineDict["duration"], CultureInfo.InvariantCulture),
														  double.Parse(lineDict["base_rate"], CultureInfo.InvariantCulture),
														  double.Parse(lineDict["rate_increment"], CultureInfo.InvariantCulture),
														  lineDict["identifier"],
														  lineDict["name"],
														  lineDict["upgrade_currency"],
														  int.Parse(lineDict["unlock_level"]),
														  double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
														  double.Parse(lineDict["base_upgrade_cost"], CultureInfo.InvariantCulture),
														  double.Parse(lineDict["upgrade_exponent"], CultureInfo.InvariantCulture),
														  int.Parse(lineDict["max_level"]));
		return ability;
	}
}
