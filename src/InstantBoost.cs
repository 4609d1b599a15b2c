/// <summary>
/// Boost tied to one item. It boosts only the currency whose identifier equals itemIdentifier and
/// never the active task; its own identifier comes from the base constructor's random number.
/// </summary>
public class InstantBoost : Boost
{
	public string itemIdentifier;

	public InstantBoost(double multiplier, string itemIdentifier)
		: base(multiplier)
	{
		this.itemIdentifier = itemIdentifier;
	}

	public InstantBoost(InstantBoost boost) : base(boost)
	{
		this.itemIdentifier = boost.itemIdentifier;
	}

	public override Boost Clone()
	{
		return new InstantBoost(this);
	}

	public override bool BoostsCurrency(string currency)
	{
		return (currency == itemIdentifier);
	}

	public override bool BoostsActive()
	{
		return false;
	}
}
