/*
 * Pairs an integer threshold with a multiplier and a type, and describes the gain as a signed
 * whole percentage for the cooldown and power types.
 */
using System;
using System.Globalization;

public class ThresholdMultiplier
{
	public int threshold;
	public double multiplier;
	public string type;

	public ThresholdMultiplier(int threshold, double multiplier, string type = "cooldown")
	{
		this.threshold = threshold;
		this.multiplier = multiplier;
		this.type = type;
	}

	public override string ToString()
	{
		return "Threshold:" + this.threshold + ", Mult:" + this.multiplier;
	}

	public virtual string GainDescription()
	{
		string description = string.Empty;

		string valueDiff;

		double valueDiffNumber = (this.multiplier - 1);
		// Pattern 1 places the percent sign after the bare number, so 1.25 gives "25%" and then
		// "+25%", while 0.9 gives "-10%". Types other than cooldown and power return an empty
		// string.
		valueDiff = valueDiffNumber.ToString("P0", new NumberFormatInfo(){ PercentPositivePattern = 1, PercentNegativePattern = 1, });

		if((this.multiplier - 1) > 0)
		{
			valueDiff = "+" + valueDiff;
		}

		if(this.type == "cooldown")
		{
			description = string.Format("{0} cooldown time!", valueDiff);
		}
		else if(this.type == "power")
		{
			description = String.Format("{0} more voters!", valueDiff);
		}

		return description;
	}

}
