/// <summary>
/// A reward a balloon can carry: either a boost (run when claimed) or an ability used for free.
/// </summary>
public class BalloonEventType
{
	public string identifier;
	/// <summary>
	/// Text the balloon dialog offers, e.g. "2x votes for 2 minutes".
	/// </summary>
	public string description;
	public Boost boost;
	private string abilityIdentifier;

	public BalloonEventType(string identifier, string description, Boost boost)
	{
		this.identifier = identifier;
		this.description = description;
		this.boost = boost;
	}

	public BalloonEventType(string identifier, string description, string abilityIdentifier)
	{
		this.identifier = identifier;
		this.description = description;
		this.abilityIdentifier = abilityIdentifier;
	}

	/// <summary>
	/// The ability this reward uses; null for a boost reward.
	/// </summary>
	public Ability Ability()
	{
		if (abilityIdentifier == null) {
			return null;
		}
		return Singleton<AbilityManager>.instance.GetAbility(abilityIdentifier);
	}
}
