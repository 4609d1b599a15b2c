/*
 * Models a levelled player ability with a cooldown and an upgrade cost curve, built from a
 * dictionary of parsed strings by AbilityFromDictionary. PerformAbility stamps lastUsed with UTC
 * time and sets active; CoolDownRemaining and DurationRemaining then measure the time elapsed
 * since that stamp. AbilityComplete clears active and raises OnAbilityComplete. Subclasses
 * override the duration, description and perform hooks, while cooldown is scaled by a BoostManager
 * constant keyed on the identifier.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System;

public class Ability
{

	public string identifier;
	public string name;
	public string upgradeCurrency;
	public int unlockLevel;
	public int maxLevel;
	public int level;
	public double upgradeExponent;
	public bool active;
	public bool paused;

	protected double cooldown;
	protected double baseUpgradeCost;

	public delegate void AbilityCompleteDelegate(Ability ability);
	public AbilityCompleteDelegate OnAbilityComplete;

	private Sprite sprite;
	private Sprite canvasSprite;
	/// <summary>
	/// MinValue makes the elapsed time huge, so an ability that has never been used reports zero
	/// cooldown and zero duration remaining.
	/// </summary>
	public DateTime lastUsed = DateTime.MinValue;

	public Ability(string identifier,
				   string name,
				   string upgradeCurrency,
				   int unlockLevel,
				   double cooldown,
				   double baseUpgradeCost,
				   double upgradeExponent = 1.15,
				   int maxLevel = 0)
	{
		this.identifier = identifier;
		this.name = name;
		this.upgradeCurrency = upgradeCurrency;
		this.unlockLevel = unlockLevel;
		this.cooldown = cooldown;
		this.baseUpgradeCost = baseUpgradeCost;
		this.upgradeExponent = upgradeExponent;
		this.maxLevel = maxLevel;
	}

	/// <summary>
	/// Every listed key must be present. The double fields use the invariant culture, so "1.5"
	/// parses on any device locale, while int.Parse uses the current culture.
	/// </summary>
	public static Ability AbilityFromDictionary(Dictionary<string, string> lineDict)
	{
		Ability ability = new Ability(lineDict["identifier"],
									  lineDict["name"],
									  lineDict["upgrade_currency"],
									  int.Parse(lineDict["unlock_level"]),
									  double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
									  double.Parse(lineDict["base_upgrade_cost"], CultureInfo.InvariantCulture),
									  double.Parse(lineDict["upgrade_exponent"], CultureInfo.InvariantCulture),
									  int.Parse(lineDict["max_level"]));
		return ability;
	}

	public bool Unlocked()
	{
		return unlockLevel <= TaskManager.instance.activeTasks[0].Level;
	}

	public virtual double GetCooldown()
	{
		// The constant is added to 1 before multiplying, so a value of -0.2 turns a 60 s cooldown
		// into 48 s.
		return cooldown * (1 + BoostManager.instance.GetConstantValue(identifier + "_cd_reduction"));
	}

	public virtual double GetDuration()
	{
		return 0;
	}

	public virtual double GetCost()
	{
		// Gives the cost of the next level. With base cost 10, exponent 1.15 and level 1, 10 *
		// 2^1.15 ≈ 22.19, which rounds to 22.
		return Math.Round(baseUpgradeCost * Math.Pow((level + 1), upgradeExponent));
	}

	public virtual string Description(string color = null)
	{
		return "Subclass this";
	}

	public virtual string NextDescription(string color = null)
	{
		return "Subclass this";
	}

	public Sprite GetSprite()
	{
		if (sprite == null)
		{
			sprite = Resources.Load<Sprite>("Images/Abilities/icon-abilities-" + identifier + "@2x");
		}

		return sprite;
	}

	public Sprite GetCanvasSprite()
	{
		if (canvasSprite == null)
		{
			canvasSprite = Resources.Load<Sprite>("Images/Abilities/icon-abilities-canvas-" + identifier + "@2x");
		}

		return canvasSprite;
	}

	public double CoolDownRemaining()
	{
		// The cooldown starts counting only after the active duration ends: with cooldown 60,
		// duration 10 and 5 s elapsed, 60 - 5 + 10 = 65 s remain.
		return Math.Max(0, GetCooldown() - (DateTime.UtcNow.Subtract(lastUsed)).TotalSeconds + GetDuration());
	}

	public double DurationRemaining()
	{
		return Math.Max(0, GetDuration() - DateTime.UtcNow.Subtract(lastUsed).TotalSeconds);
	}

	public virtual void PerformAbility()
	{
		lastUsed = DateTime.UtcNow;
		active = true;
	}

	public virtual void AbilityComplete()
	{
		active = false;

		if (OnAbilityComplete != null)
			OnAbilityComplete(this);
	}
}
