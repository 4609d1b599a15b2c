/*
 * Models an upgradable task whose cost, value and cooldown at each level come from base numbers
 * and exponents, adjusted by boost constants. SetIndex computes the current and next
 * TaskLevelInfo. UpgradeTask spends the current cost and advances the index. PerformTask scales
 * the current value by an additive multiplier and a random critical roll, and TaskComparer orders
 * tasks by sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TaskComparer : IComparer<Task>
{
    public int Compare(Task a, Task b)
    {
		return a.sort.CompareTo(b.sort);
	}
}

public class Task
{
    public string displayName;

    public double baseValue;
    public double baseValueExponent;
    public double baseCooldown;

    public double taskMultiplier;

    public double criticalChance;
    public double criticalMultiplier;

    public double baseCost;
	public double baseCostExponent;
	public string baseValueCurrency = "coin";
	public string baseCostCurrency = "coin";

    public int sort;
	public string identifier;

	public string description;
	public string image;

    /// <summary>
    /// The purchased level; 0 means the task is not owned.
    /// </summary>
    protected int _index;
    protected TaskLevelInfo _currentLevelInfo;
	protected TaskLevelInfo _nextLevelInfo;

    public Task(string name)
    {
        this.displayName = name;
        this.SetIndex(0);
    }

	public Task(	string identifier, 
					string name, 
					double bValue, 
					double bCost, 
					double bCooldown, 
					double baseValueExponent = 1.0, 
					double baseCostExponent = 1.15, 
					string baseValueCurrency = "coin", 
					string baseCostCurrency = "coin",
					string image = "",
					string description = "")
    {
		this.identifier = identifier;
        this.displayName = name;
        this.baseValue = bValue;
		this.baseCost = bCost;
		this.baseCooldown = bCooldown;
		this.baseValueExponent = baseValueExponent;
		this.baseCostExponent = baseCostExponent;
		this.baseCostCurrency = baseCostCurrency;
		this.baseValueCurrency = baseValueCurrency;
		this.image = image;
		this.description = description;
        this.SetIndex(0);
    }

	public int Level
	{
		get;
		protected set;
	}

    public double GetValue()
    {
        return this._currentLevelInfo.Value;
    }

    public double GetCost()
    {
		return this.CostForLevel(this._currentLevelInfo.Level);
    }

    public double GetCoolDown()
    {
		// The constant is added to 1, so a value of -0.2 gives 80% of the base cooldown.
		return this._currentLevelInfo.Cooldown * (1 + Singleton<BoostManager>.instance.GetConstantValue("task_cooldown_reduction_" + this.baseValueCurrency, 0));
    }

    public double GetNextValue()
    {
        return this._nextLevelInfo.Value;
    }

    public double GetNextCost()
    {
		// Computed afresh, as the cost-reduction constants may have changed since the level was set.
		return this.CostForLevel(this._nextLevelInfo.Level);
    }

    public double GetNextCoolDown()
    {
		return this._nextLevelInfo.Cooldown * (1 + Singleton<BoostManager>.instance.GetConstantValue("task_cooldown_reduction_" + this.baseValueCurrency, 0));
	}

    /// <summary>
    /// Reuses the two TaskLevelInfo objects and refills their level, cost, value and cooldown. The
    /// stored cooldown is always baseCooldown, and reductions are applied only in the getters.
    /// </summary>
    public virtual void SetIndex(int index)
    {
		if(this._currentLevelInfo == null)
		{
			// Passing level 0 makes the constructor draw from its static counter, and the Level
			// set just below overwrites that value.
			this._currentLevelInfo = new TaskLevelInfo(0, 0, 0, 0);
		}
		this._currentLevelInfo.Level = index;
		this._currentLevelInfo.Cost = CostForLevel(this._currentLevelInfo.Level);
		this._currentLevelInfo.Value = ValueForLevel(this._currentLevelInfo.Level);
		this._currentLevelInfo.Cooldown = this.baseCooldown;

		if(this._nextLevelInfo == null)
		{
			this._nextLevelInfo = new TaskLevelInfo(0, 0, 0, 0);
		}
		this._nextLevelInfo.Level = index+1;
		this._nextLevelInfo.Cost = CostForLevel(this._nextLevelInfo.Level);
		this._nextLevelInfo.Value = ValueForLevel(this._nextLevelInfo.Level);
		this._nextLevelInfo.Cooldown = this.baseCooldown;

		this.Level = this._currentLevelInfo.Level;
		this._index = index;
    }

	public void RecalculateValues()
	{
		this.SetIndex(this._index);
	}
		
	protected TaskLevelInfo CurrentInfo()
	{
		return this._currentLevelInfo;
	}

	protected TaskLevelInfo NextLevelInfo()
	{
		return this._nextLevelInfo;
	}

	protected double CostForLevel(int level)
	{
		// Example: baseCost 100, exponent 1.15 and level 2 give 132.25; with an upgrade reduction
		// of -0.1 that becomes 119.025, rounded to 119. Level 0, the first purchase, uses the
		// purchase reduction instead.
		double cost = this.baseCost * Math.Pow(this.baseCostExponent, level);
		//buying a new level, not purchasing
		if(level >= 1)
		{
			cost *= 1 + Singleton<BoostManager>.instance.GetConstantValue("task_upgrade_cost_reduction_" + this.baseValueCurrency, 0);
		}
		else
		{
			cost *= 1 + Singleton<BoostManager>.instance.GetConstantValue("task_purchase_cost_reduction_" + this.baseValueCurrency, 0);
		}
		return Math.Round(cost);
	}

	public double CostForNextUpgrades(int numberOfUpgrades)
	{
		double cost = 0;
		// Sums the costs of levels Level through Level+n-1; at level 2 with n = 3 it adds levels
		// 2, 3 and 4. An n of 0 or less gives 0.
		for(int i = this.Level; i < this.Level + numberOfUpgrades; i++)
		{
			cost += CostForLevel(i);
		}
		return cost;
	}
		
	public virtual double ValueForLevel(int level)
	{
		// Level 0 always gives 0, so an unowned task produces nothing; for example, baseValue 2,
		// exponent 1.0 and level 3 give 6.
		return this.baseValue * level * Math.Pow(this.baseValueExponent, level);
	}

    public virtual bool UpgradeTask()
    {
        // The step is priced at the current level, so buying level 1 from level 0 pays
        // CostForLevel(0).
        double cost = this.GetCost();
        double balance = Singleton<InventoryManager>.instance.InventoryOfItem(this.baseCostCurrency);
        if (balance >= cost)
        {
            Singleton<InventoryManager>.instance.ChangeInventory(this.baseCostCurrency, -cost);
            this.SetIndex(this._index + 1);
            return true;
        }
        return false;
    }

    public virtual double PerformTask()
    {
        double amount = GetValue();
        amount *= this.Multiplier();

        float rand = UnityEngine.Random.value;

        // Random.value is never below 0, so a criticalChance of 0 never crits.
        if (this.criticalChance > rand)
        {
            amount *= this.criticalMultiplier;
        }
        return amount;
    }

	//the return number will always be 100%
	public virtual double PostMultiplierValue()
	{
		// Zeroes the crit chance for one PerformTask call and then restores it, giving the value
		// without a crit.
		double origCriticalChance = this.criticalChance;
		this.criticalChance = 0;
		double retVal = this.PerformTask();
		this.criticalChance = origCriticalChance;
		return retVal;
	}

	//https://support.google.com/adwords/answer/87455, i.e. 50% -> 1.5
	public double Multiplier()
	{
		// Bonuses add rather than multiply: taskMultiplier 0.5, a global multiplier of 1.2 and a
		// boost of 1.1 give 1 + 0.5 + 0.2 + 0.1 = 1.8.
		double multiplier = 1;
		multiplier += this.taskMultiplier;
        multiplier += Singleton<TaskManager>.instance.GlobalMultiplier -1;
        multiplier += Singleton<BoostManager>.instance.MultiplierForTask(this.identifier, true, true) - 1;
		return multiplier;
	}

	public bool Owned()
	{
		return this._index > 0;
	}
}

public class TaskLevelInfo
{
	private static int taskIndex = 0;

	/// <summary>
	/// A level of 0 or below is replaced by the next value of a static counter shared by every
	/// instance, so each such construction advances it.
	/// </summary>
	public TaskLevelInfo(double value, int cost, double cooldown, int level = -1)
	{
		this.Value = value;
		this.Cost = cost;
		this.Cooldown = cooldown;

		if(level <= 0)
		{
			level = ++TaskLevelInfo.taskIndex;
		}
		this.Level = level;
	}

	public double Value{get; set;}
	public double Cost{get; set;}
	public double Cooldown{get; set;}
	public int Level{get;set;}

	public override string ToString()
	{
		return "Task Level " + this.Level + ", Power = " + this.Value + ", Cooldown = " + this.Cooldown;
	}
}
