/*
 * Plain data holder for a tunable value: its identifier, default, minimum and maximum, plus a
 * displayDescription whose placeholder ConstantBoost fills for display.
 */
using UnityEngine;

public class Constant
{
	public string identifier;
	public string description;
	public double defaultValue;
	public double minValue;
	public double maxValue;
	public string displayDescription;

	public Constant(string identifier, string description, double defaultValue,
					double minValue, double maxValue, string displayDescription)
	{
		this.identifier = identifier;
		this.description = description;
		this.defaultValue = defaultValue;
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.displayDescription = displayDescription;
	}
}
