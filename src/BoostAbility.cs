/*
 * Ability that, when used, launches copies of template boosts through BoostManager. Each copy's
 * multiplier is raised per level by the entry at the same index in multiplierIncrements, and the
 * ability's bonus constant then scales it. Both lists are read at the same index, so each boost
 * needs a matching increment. Rows are parsed from numbered key prefixes, and the description text
 * fills numbered placeholders with the computed percentages.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class BoostAbility : Ability
{
	protected string description;
	protected string nextDescription;
	public List<Boost> baseBoosts = new List<Boost>();
	public List<double> multiplierIncrements = new List<double>();

	public BoostAbility(List<Boost> baseBoosts,
						List<double> multiplierIncrements,
						string identifier,
						string name,
						string upgradeCurrency,
						int unlockLevel,
						double cooldown,
						double baseUpgradeCost,
						double upgradeExponent,
						int maxLevel,
						string description,
						string nextDescription)
		: base(identifier, name, upgradeCurrency, unlockLevel, cooldown, baseUpgradeCost, upgradeExponent, maxLevel)
	{
		this.baseBoosts = baseBoosts;
		this.multiplierIncrements = multiplierIncrements;
		this.description = description;
		this.nextDescription = nextDescription;
	}

	public static Ability AbilityFromDictionary(Dictionary<string, string> lineDict)
	{
		List<Boost> abilityBoosts = new List<Boost>();

		List<double> multipliers = new List<double>();
		// The field is comma-separated, so "0.5,0.25" yields two increments. The field must not be
		// blank, because the single empty piece fails to parse.
		string[] multipliersUnparsed = lineDict["multiplier_increments"].Split(',');
		for (int i = 0; i < multipliersUnparsed.Length; i++)
		{
			multipliers.Add(Double.Parse(multipliersUnparsed[i], CultureInfo.InvariantCulture));
		}

		// Reads boost0., boost1., and so on, stopping at the first index whose type key is missing
		// or empty, so the numbering must have no gaps.
		for (int i = 0; lineDict.ContainsKey("boost" + i + ".type") && (lineDict["boost" + i + ".type"].Length > 0); i++)
		{
			abilityBoosts.Add(BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost" + i + "."));
		}

		BoostAbility boostAbility = new BoostAbility(abilityBoosts,
													 multipliers,
													 lineDict["identifier"],
													 lineDict["name"],
													 lineDict["upgrade_currency"],
													 int.Parse(lineDict["unlock_level"]),
													 double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
													 double.Parse(lineDict["base_upgrade_cost"], CultureInfo.InvariantCulture),
													 double.Parse(lineDict["upgrade_exponent"], CultureInfo.InvariantCulture),
													 int.Parse(lineDict["max_level"]),
													 lineDict["description"],
													 lineDict["next_description"]);
		return boostAbility;
	}

	public override double GetDuration()
	{
		for (int i = 0; i < baseBoosts.Count; i++)
		{
			// Only the first finite boost in the list sets the ability's duration; later ones are
			// ignored here.
			if (baseBoosts[i] is IFiniteBoost)
			{
				var fb = baseBoosts[i] as IFiniteBoost;
				return fb.GetDuration() * (1 + BoostManager.instance.GetConstantValue(identifier + "_duration_extension"));
			}
		}
		return 0;
	}

	public override string Description(string color = null)
	{
		return BaseDescription(false, color);
	}

	public override string NextDescription(string color = null)
	{
		return BaseDescription(true, color);
	}

	private string BaseDescription(bool next, string color = null)
	{
		int i = 0;
		string description = (next ? nextDescription : this.description).Replace("<BR>", "\n");
		// Replaces <AMOUNT0>, <AMOUNT1>, and so on in order, stopping at the first index not found
		// in the text.
		while (description.Contains("<AMOUNT" + i + ">"))
		{
			// The absolute value times 100 is shown with a sign: a multiplier of -0.25 shows
			// "+25%", 0.5 shows "+50%" and 0 shows "0%".
			string amountText = (((next ? Math.Abs(NextMultiplier(i)) : Math.Abs(CurrentMultiplier(i))) * 100)).ToString("+#;-#;0") + "%";
			if (color != null)
			{
				amountText = "<color=" + color + ">" + amountText + "</color>";
			}
			description = description.Replace("<AMOUNT" + i + ">", amountText);
			i++;
		}
		return description;
	}

	public override void PerformAbility()
	{
		base.PerformAbility();

		for (int i = 0; i < baseBoosts.Count; i++)
		{
			Boost boost = baseBoosts[i].Clone();
			// Appending Time.time gives activations at different times different identifiers, so
			// repeated uses run as separate boosts.
			boost.identifier = baseBoosts[i].identifier + "-" + Time.time;
			boost.multiplier = CurrentMultiplier(i);

			if (boost is IFiniteBoost)
			{
				var fBoost = boost as IFiniteBoost;
				// The clone starts from the template's stored duration. The value read back has
				// already passed through the boost's own GetDuration, and it is then scaled by 1
				// plus this ability's extension constant.
				fBoost.SetDuration(fBoost.GetDuration() * (1 + (float)BoostManager.instance.GetConstantValue(identifier + "_duration_extension")));
			}

			BoostManager.instance.RunBoost(boost);
		}
	}

	public double CurrentMultiplier(int i)
	{
		// With base 0.5, increment 0.1, level 3 and a bonus constant of 0.2: (0.5 + 0.1*2) * 1.2 =
		// 0.84.
		return (baseBoosts[i].multiplier + multiplierIncrements[i] * Math.Max(0, level - 1)) * (1 + BoostManager.instance.GetConstantValue(identifier + "_bonus_amount"));
	}

	public double NextMultiplier(int i)
	{
		// When maxLevel is set, the increment count stops at maxLevel-1; for example, maxLevel 5
		// and level 7 give 4 increments. With maxLevel 0 the count keeps growing with level.
		return (baseBoosts[i].multiplier + multiplierIncrements[i] * (maxLevel > 0 ? Math.Min(maxLevel - 1, level) : level)) * (1 + BoostManager.instance.GetConstantValue(identifier + "_bonus_amount"));
	}
}
