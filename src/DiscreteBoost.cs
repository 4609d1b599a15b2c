/// <summary>
/// InstantBoost subtype whose only addition is a Clone that keeps the DiscreteBoost type.
/// </summary>
public class DiscreteBoost : InstantBoost
{
	public DiscreteBoost(double multiplier, string itemIdentifier) : base(multiplier, itemIdentifier)
	{ }

	public DiscreteBoost(DiscreteBoost boost) : base(boost)
	{ }

	public override Boost Clone()
	{
		return new DiscreteBoost(this);
	}
}
