// Part of the GoKit stand-in: the common part of a chain and a flow. Each item (a tween, chain,
// flow or plain wait) starts at a set time from the collection's start and is driven by it.
using System.Collections.Generic;

public abstract class AbstractGoTweenCollection : AbstractGoTween
{
	internal class Item
	{
		public float startTime;
		public AbstractGoTween tween;
		public float waitDuration;

		public float length { get { return tween != null ? tween.totalDuration : waitDuration; } }
	}

	internal readonly List<Item> items = new List<Item>();

	public override float totalDuration
	{
		get
		{
			float total = 0f;
			foreach (Item item in items)
				total = System.Math.Max(total, item.startTime + item.length);
			return total;
		}
	}

	internal void addItem(float startTime, AbstractGoTween tween, float waitDuration)
	{
		if (tween != null)
		{
			// The collection drives it from now on.
			Go.removeTween(tween);
			tween.owner = this;
		}
		items.Add(new Item { startTime = startTime, tween = tween, waitDuration = waitDuration });
	}

	// Items that have started and not yet finished move to their own time; earlier items first, so
	// a later tween on the same value starts from where the earlier one ended.
	protected override void applyTime(float t)
	{
		foreach (Item item in items.ToArray())
		{
			if (item.tween == null || item.tween.finished || t < item.startTime)
				continue;
			item.tween.goTo(t - item.startTime);
		}
	}

	// Last item first, so the first item's start values are the ones left.
	protected override void resetToStart()
	{
		for (int i = items.Count - 1; i >= 0; i--)
		{
			if (items[i].tween != null)
				items[i].tween.rewind();
		}
	}
}
