/// <summary>
/// Timed event: a headline runs on the news ticker and pays its boost (usually an InstantBoost,
/// some seconds of income). GameController then shows the amount flying from the cat.
/// </summary>
public class NewsEvent : GameEvent
{
	public string headline;
	private Boost boost;

	public NewsEvent(string name, float interval, string headline, Boost boost) : base(name, interval)
	{
		this.headline = headline;
		this.boost = boost;
	}

	public Boost Boost()
	{
		return boost;
	}

	public override void RunEvent()
	{
		Singleton<GameController>.instance.votersLabelInfo.SetMessage(headline);
		Singleton<BoostManager>.instance.RunBoost(boost);
		FinishEvent();
		OnGameEventFinished(this);
	}
}
