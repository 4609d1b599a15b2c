/*
 * Achievement whose identifier is a currency; progress is InventoryManager's lifetime inventory
 * figure for that currency.
 */
using System;
using System.Collections.Generic;

public class CurrencyAmountAchievement : Achievement
{
	public CurrencyAmountAchievement(String currency, String description, Boost baseBoost, List<double> thresholds, List<double> multipliers)
		: base(currency, description, baseBoost, thresholds, multipliers)
	{ }

	public override double GetAmount()
	{
		return InventoryManager.instance.LifetimeInventoryOfItem(identifier);
	}
}
