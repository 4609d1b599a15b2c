// Stand-in for GoKit's GoTweenFlow: tweens that each start at a given time, overlapping.
public class GoTweenFlow : AbstractGoTweenCollection
{
	public GoTweenFlow insert(float startTime, AbstractGoTween tween)
	{
		addItem(startTime, tween, 0f);
		return this;
	}
}
