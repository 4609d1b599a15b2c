/*
 * A task with level thresholds that change its cooldown or power, or start a boost when reached.
 * AddThreshold collects the thresholds. SortThresholds orders them and rebuilds thresholdLevels,
 * which UpgradeTask searches. SetIndex recomputes the current and next-level stats and
 * currentThresholdIndex, which the progress and next-reward methods read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PassiveTask : Task
{
	public bool autoRun;
	public List<ThresholdMultiplier> thresholds = new List<ThresholdMultiplier>();
	/// <summary>
	/// This list mirrors thresholds in the same order. Only SortThresholds rebuilds it, so call it
	/// after AddThreshold.
	/// </summary>
	public List<int> thresholdLevels = new List<int>();

	public double currentThresholdMultiplier;
	public int currentThresholdIndex;

	public PassiveTaskHitThresholdDelegate OnPassiveTaskHitThreshold;

	public bool paused;

	private const double DEFAULT_COOLDOWN = 0.1;

	/// <summary>
	/// This value is left out of serialization.
	/// </summary>
	[NonSerialized]
	public double timeRemaining;

    public delegate void PassiveTaskHitThresholdDelegate( PassiveTask task, ThresholdMultiplier threshold );

	public PassiveTask( string name ) : base ( name )
	{
	}

	public PassiveTask(string identifier, string name, double bValue, double bCost, double bCooldown = DEFAULT_COOLDOWN, double baseValueExponent = 1, double baseCostExponent = 1.15, string baseValueCurrency = "coin", string baseCostCurrency = "coin", string image = "", string description = "") : base ( identifier, name, bValue, bCost, bCooldown, baseValueExponent, baseCostExponent, baseValueCurrency, baseCostCurrency, image, description )
	{
	}

	/// <summary>
	/// Only the base task settings are copied. Thresholds, autoRun and pause state start fresh.
	/// </summary>
	public PassiveTask(PassiveTask oldTask) : base(oldTask.identifier, oldTask.displayName, oldTask.baseValue, oldTask.baseCost, oldTask.baseCooldown, oldTask.baseValueExponent, oldTask.baseCostExponent, oldTask.baseValueCurrency, oldTask.baseCostCurrency, oldTask.image, oldTask.description)
	{ }

	public override double PerformTask()
	{
		double valueChange = base.PerformTask();
		// The base result is scaled up; for example, a multiplier of 0.5 gives 1.5 times the
		// value.
		valueChange *= (1+currentThresholdMultiplier);
		return valueChange;
	}

	public override bool UpgradeTask()
	{
		bool result = base.UpgradeTask();

		// Nothing happens, not even the boost, unless a listener is attached. Duplicate levels
		// resolve to the first match.
		if(result && this.thresholdLevels.Contains(this.Level) && this.OnPassiveTaskHitThreshold != null)
		{
			int index = this.thresholdLevels.IndexOf(this.Level);
			var threshold = this.thresholds[index];

			// kick off boosts reward
			if(threshold.type == "boost")
			{
				// Thresholds typed "boost" are expected to be BoostThresholdMultiplier instances.
				var boostMultiplier = threshold as BoostThresholdMultiplier;
                // A boost that is already running is not restarted.
                if(!Singleton<BoostManager>.instance.runningBoostNames.ContainsKey(boostMultiplier.boost.identifier))
				{ Singleton<BoostManager>.instance.RunBoost(boostMultiplier.boost); }
			}
	
			this.OnPassiveTaskHitThreshold(this, threshold);
		}

		return result;
	}

    public override void SetIndex(int index)
    {
        base.SetIndex(index);

		double cooldownMultiplier = 0;
		double passiveCooldownMultiplier = 1;
		double passiveNextLevelCooldownMultiplier = 1;
		double passivePowerMultiplier = 1;
		double passiveNextLevelPowerMultiplier = 1;

		currentThresholdIndex = -1;

		if(this.thresholds != null)
		{
			this.currentThresholdIndex = this.thresholds.Count - 1;

			// The loop stops at the first threshold not yet reached, so it relies on ascending
			// order. With thresholds 10, 25 and 50 and index 30, the first two apply and
			// currentThresholdIndex becomes 1.
			for(int i = 0; i < this.thresholds.Count; ++i)
			{
				var thresholdMultiplier = this.thresholds[i];

				if(index + 1 >= thresholdMultiplier.threshold)
				{
					if(thresholdMultiplier.type == "cooldown")
					{ passiveNextLevelCooldownMultiplier *= thresholdMultiplier.multiplier; }
					else if(thresholdMultiplier.type == "power")
					{ passiveNextLevelPowerMultiplier *= thresholdMultiplier.multiplier; }
				}

				if(index >= thresholdMultiplier.threshold)
				{
					if(thresholdMultiplier.type == "cooldown")
					{ passiveCooldownMultiplier *= thresholdMultiplier.multiplier; }
					else if(thresholdMultiplier.type == "power")
					{ passivePowerMultiplier *= thresholdMultiplier.multiplier; }
				}
				else
				{ this.currentThresholdIndex = i - 1; break; }
			}
		}

		if(passiveCooldownMultiplier != 1)
		{
			// The cooldown is recomputed from baseCooldown, replacing what base.SetIndex set, with
			// a floor of 0.01 seconds.
			_currentLevelInfo.Cooldown = Math.Max(this.baseCooldown * passiveCooldownMultiplier, .01);
		}

		if(passiveNextLevelCooldownMultiplier != 1)
        { _nextLevelInfo.Cooldown = Math.Max(this.baseCooldown*passiveNextLevelCooldownMultiplier, .01); }

		if(passivePowerMultiplier != 1)
		{
			// Power multiplies the value that base.SetIndex produced.
			_currentLevelInfo.Value *= passivePowerMultiplier;
		}

		if(passiveNextLevelPowerMultiplier != 1)
		{ _nextLevelInfo.Value *= passiveNextLevelPowerMultiplier; }

		currentThresholdMultiplier = cooldownMultiplier;
    }

	public void AddThreshold(int threshold, double multiplier, string type = "cooldown")
	{
        this.thresholds.Add(new ThresholdMultiplier(threshold, multiplier, type));
	}

	public void SortThresholds()
	{
		this.thresholds.Sort((x, y) => {return x.threshold.CompareTo(y.threshold);});

		this.thresholdLevels.Clear();
		for(int i = 0; i < this.thresholds.Count; ++i)
		{ this.thresholdLevels.Add(this.thresholds[i].threshold); }
	}

    public float ProgressToNextCooldownThreshold()
    {
        // This also returns 1 when there are no thresholds, since -1 >= -1.
        if(currentThresholdIndex >= this.thresholds.Count - 1)
        { return 1; }

		int thresholdCurr = 0;
		if(currentThresholdIndex >= 0)
		{ thresholdCurr = this.thresholds[currentThresholdIndex].threshold; }

        int thresholdNext = this.thresholds[currentThresholdIndex + 1].threshold;

        // For example, with the current threshold at 10, the next at 25 and _index 16, the result
        // is 6 / 15 = 0.4. Below the first threshold, the start is 0.
        return ((float)this._index - thresholdCurr) / (thresholdNext - thresholdCurr);
    }

    public ThresholdMultiplier NextThresholdReward()
    {
        if(currentThresholdIndex + 1 < this.thresholds.Count)
        { return this.thresholds[currentThresholdIndex + 1]; }

        return null;
    }
}
