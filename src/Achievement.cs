/*
 * Tracks a tiered goal in which level counts the thresholds already passed, and thresholds and
 * multipliers are parallel lists indexed by level. Subclasses supply GetAmount, and IsAchieved
 * compares it with the next threshold. The multiplier helpers read the current tier, the next
 * tier, or running sums over the tiers reached. The sprite is loaded once and then cached.
 */
using System.Collections.Generic;
using UnityEngine;

public class Achievement
{

	public string identifier;
	public string description;
	public int level;
	public List<double> thresholds;
	public List<double> multipliers;
	public Boost baseBoost;
	private Sprite sprite;

	public Achievement(string identifier, string description, Boost baseBoost, List<double> thresholds, List<double> multipliers)
	{
		this.identifier = identifier;
		this.description = description;
		this.baseBoost = baseBoost;

		this.thresholds = thresholds;
		this.multipliers = multipliers;
	}

	public virtual bool IsAchieved()
	{
		return GetAmount() >= NextThreshold();
	}

	public virtual bool IsMaxed()
	{
		// Level equals the count once every threshold has been passed. NextThreshold and
		// NextMultiplier then clamp to the last entry.
		return (level == thresholds.Count);
	}

	public virtual double GetAmount()
	{
		return 0;
	}

	/* Override to include name, Tier, and/or current threshold */
	public virtual string GetName()
	{
		return "This is the base class";
	}

	public virtual string GetDescription()
	{
		return this.description.Replace("<AMOUNT>", InventoryManager.instance.FormatValueString(NextThreshold()));
	}

	public virtual double NextThreshold()
	{
		return thresholds[Mathf.Min(thresholds.Count - 1, level)];
	}

	public virtual double CurrentMultiplier()
	{
		// At level 0 this still reads multipliers[0], so before any tier is reached the current
		// multiplier equals the first tier's.
		return multipliers[Mathf.Max(0, level - 1)];
	}

	public virtual double NextMultiplier()
	{
		return multipliers[Mathf.Min(multipliers.Count - 1, level)];
	}

	public double CurrentCumulativeBonus()
	{
		double bonusSum = 0;
		// Sums entries 0 through level-1. At level 0 the bound is -1 and the sum is 0; at level 2
		// with multipliers 0.1, 0.2, 0.3 the sum is 0.3.
		for (int i = 0, toIndex = (Mathf.Min(level - 1, multipliers.Count - 1)); i <= toIndex; i++)
		{
			bonusSum += multipliers[i];
		}
		return bonusSum;
	}

	public double NextCumulativeBonus()
	{
		double bonusSum = 0;
		// Includes the next tier as well, so the same example at level 2 gives 0.6.
		for (int i = 0, toIndex = (Mathf.Min(level, multipliers.Count - 1)); i <= toIndex; i++)
		{
			bonusSum += multipliers[i];
		}
		return bonusSum;
	}

	public string GetNameTypeIdentifier()
	{
		return this.GetType().ToString() + "-" + identifier;
	}

	public Sprite GetSprite()
	{
		if (sprite == null)
		{
			sprite = Resources.Load<Sprite>("Images/Achievements/" + "icons-achievement-" + GetNameTypeIdentifier() + "@2x");
		}

		return sprite;
	}
}
