// Stand-in for GoKit's GoTweenChain: tweens and waits played one after another.
public class GoTweenChain : AbstractGoTweenCollection
{
	public GoTweenChain append(AbstractGoTween tween)
	{
		addItem(totalDuration, tween, 0f);
		return this;
	}

	public GoTweenChain appendDelay(float delay)
	{
		addItem(totalDuration, null, delay);
		return this;
	}

	// A wait before everything already in the chain.
	public GoTweenChain prependDelay(float delay)
	{
		foreach (Item item in items)
			item.startTime += delay;
		addItem(0f, null, delay);
		return this;
	}
}
