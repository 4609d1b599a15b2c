/*
 * A prestige item has a level, an upgrade cost curve and perk multipliers that grow per level.
 * Description fills <AMOUNTn> tags with the current or next multiplier as a percentage. The icon
 * sprite loads lazily from Resources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrestigeItem
{
    public string identifier;
	public string name;
	public string description;
	public string costCurrency;
	public double cost;
	public double upgradeCost;
	public double upgradeCostExponent;
	public int level;
	public int maxLevel;
	public string bio;
    public DateTime purchaseTime;
    public List<Boost> basePerks;
    public List<double> perkIncrements;

    private Sprite sprite;
    public int weight = 1;

    public PrestigeItem(string identifier, string name, string description, string costCurrency, double cost, double upgradeCost, double upgradeCostExponent, List<Boost> basePerks, List<double> perkIncrements, string bio, int weight = 1, int maxLevel = 0)
    {
        this.identifier = identifier;
        this.name = name;
        this.description = description;
        this.costCurrency = costCurrency;
        this.cost = cost;
        this.upgradeCost = upgradeCost;
        this.upgradeCostExponent = upgradeCostExponent;
        this.basePerks = basePerks;
        this.perkIncrements = perkIncrements;
        this.maxLevel = maxLevel;
        this.bio = bio;
        this.weight = weight;
    }

    public double TotalSpentOnUpgrades()
    {
        double totalCost = 0;
        // This sums the upgrade cost of each level from 2 up to the current one. For example,
        // level 3 gives CostForLevel(3) + CostForLevel(2).
        for(int i = this.level; i > 1; --i)
        { totalCost += this.CostForLevel(i); }

		return totalCost;
    }

    public double CostForLevel(int level)
    {
        // For example, upgradeCost 100 and exponent 2 at level 3 give 900.
        return Math.Round(this.upgradeCost * Math.Pow(level, this.upgradeCostExponent));
    }

    public double CurrentCost()
    {
        return this.CostForLevel(this.level + 1);
    }

    public double CurrentPerkMultiplier(int index)
    { return this.basePerks[index].multiplier + (this.perkIncrements[index] * Math.Max(0, this.level - 1)); }

    public double NextPerkMultiplier(int index)
    { return this.basePerks[index].multiplier + (this.perkIncrements[index] * (this.maxLevel > 0 ? Math.Min(this.maxLevel-1, this.level) : this.level)); }

    public string CurrentDescription(string color = null)
    { return Description(false, color); }

    public string NextDescription(string color = null)
    { return Description(true, color); }

    private string Description(bool next, string color = null)
    {
        int i = 0;
        string text = this.description.Replace("<BR>", "\n");

        // process perk descriptions
        for( ; description.Contains("<AMOUNT" + i + ">"); ++i)
        {
            string amountText = ((next ? this.NextPerkMultiplier(i) : this.CurrentPerkMultiplier(i)) * 100.0d).ToString("+#;-#") + "%";

            if(color != null)
            { amountText = "<color=" + color + ">" + amountText + "</color>"; }

            text = text.Replace("<AMOUNT" + i + ">", amountText);
        }

        return text;
    }

    public Sprite GetSprite()
    {
        if(sprite == null)
        {
            // A loaded sprite is cached. A failed load leaves null, so the next call tries again.
            sprite = Resources.Load<Sprite>("Images/Endorsements/icon-endorsement-" + identifier + "@2x");
        }

        return sprite;
    }
}
