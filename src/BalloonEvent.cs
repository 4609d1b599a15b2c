using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Timed event: a balloon carrying a present floats up across the stage. Tapping it pops it and
/// opens the balloon dialog, which offers the present's reward for watching a video. A balloon
/// that drifts off the top unpopped is lost. Either way the event finishes and is scheduled again
/// after its interval.
/// </summary>
public class BalloonEvent : GameEvent
{
	private const float kFloatDuration = 12f;

	public BalloonEventType chosenReward;

	private int sortOrder;
	private RectTransform layer;
	private EventBalloon balloon;
	private bool popped;

	public BalloonEvent(string name, float interval, int sortOrder, RectTransform layer) : base(name, interval)
	{
		this.sortOrder = sortOrder;
		this.layer = layer;
	}

	public override void RunEvent()
	{
		executing = true;
		popped = false;
		chosenReward = ChooseReward();

		balloon = CreateBalloon();
		Singleton<EventManager>.instance.StartCoroutine(FloatBalloon());
	}

	/// <summary>
	/// The rewards on offer: a burst of votes or of cash (a minute of current income), double
	/// votes for two minutes, or a free use of one of the cat's bought abilities that is not
	/// running.
	/// </summary>
	private BalloonEventType ChooseReward()
	{
		List<BalloonEventType> rewards = new List<BalloonEventType>();
		rewards.Add(new BalloonEventType("vote_burst", "A minute's worth of votes, right now!", new InstantBoost(60, GameManager.SECONDARY_CURRENCY_ID)));
		rewards.Add(new BalloonEventType("cash_burst", "A minute's worth of cash, right now!", new InstantBoost(60, "coin")));

		FiniteBoost voteBoost = new FiniteBoost(1, 120f);
		voteBoost.flag = GameManager.SECONDARY_CURRENCY_ID;
		voteBoost.identifier = "balloon-vote-boost";
		rewards.Add(new BalloonEventType("vote_boost", "2x votes for 2 minutes!", voteBoost));

		List<Ability> abilities = Singleton<AbilityManager>.instance.abilities;
		for (int i = 0; i < abilities.Count; i++) {
			if (abilities[i].level > 0 && !abilities[i].active) {
				rewards.Add(new BalloonEventType("ability_" + abilities[i].identifier, "A free " + abilities[i].name + "!", abilities[i].identifier));
			}
		}

		return rewards[Random.Range(0, rewards.Count)];
	}

	private EventBalloon CreateBalloon()
	{
		GameObject prefab = Resources.Load<GameObject>("Prefabs/EventBalloon");
		GameObject balloonObject = prefab != null ? Object.Instantiate(prefab) : new GameObject("EventBalloon");
		balloonObject.SetActive(true);

		EventBalloon eventBalloon = balloonObject.GetComponent<EventBalloon>();
		if (eventBalloon == null) {
			eventBalloon = balloonObject.AddComponent<EventBalloon>();
		}

		balloonObject.transform.SetParent(layer, false);
		balloonObject.transform.SetSiblingIndex(Mathf.Min(sortOrder, layer.childCount - 1));

		// The whole balloon is the tap target.
		Button button = balloonObject.GetComponent<Button>();
		if (button == null) {
			button = balloonObject.AddComponent<Button>();
		}
		button.onClick.AddListener(Pop);

		return eventBalloon;
	}

	private IEnumerator FloatBalloon()
	{
		EventBalloon floating = balloon;
		Rect area = layer.rect;
		Vector3 start = new Vector3(area.xMin + area.width * Random.Range(0.15f, 0.5f), area.yMin - 100f, 0);
		Vector3 end = new Vector3(start.x + area.width * 0.35f, area.yMax + 100f, 0);

		float elapsed = 0;
		while (elapsed < kFloatDuration) {
			if (popped || floating == null) {
				yield break;
			}
			// Rises along a line with a gentle side-to-side sway.
			Vector3 position = Vector3.Lerp(start, end, elapsed / kFloatDuration);
			position += Vector3.right * Mathf.Sin(elapsed * 2f) * 20f;
			floating.transform.localPosition = position;

			elapsed += Time.deltaTime;
			yield return null;
		}

		// Drifted away without being tapped.
		if (!popped) {
			RemoveBalloon(floating);
			Finish();
		}
	}

	/// <summary>
	/// The balloon was tapped: it bursts, the present shows open and the reward dialog appears.
	/// </summary>
	public void Pop()
	{
		if (popped || !executing) {
			return;
		}
		popped = true;

		EventBalloon poppedBalloon = balloon;
		if (poppedBalloon != null) {
			poppedBalloon.balloon.sprite = poppedBalloon.poppedSprite;
			poppedBalloon.present.sprite = poppedBalloon.openedPresentSprite;
			Singleton<EventManager>.instance.StartCoroutine(RemoveAfterDelay(poppedBalloon, 0.5f));
		}
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);

		Singleton<GameController>.instance.PresentBalloonDialog(this);
		Finish();
	}

	/// <summary>
	/// Grants a boost reward with a flying icon from the cat. A burst of income is paid when its
	/// icon lands; a timed boost starts at once.
	/// </summary>
	public void PresentReward(BalloonEventType reward, Vector2 catPos)
	{
		Boost boost = reward.boost.Clone();
		GameController controller = Singleton<GameController>.instance;

		if (boost is InstantBoost) {
			InstantBoost instant = (InstantBoost)boost;
			double value = Singleton<TaskManager>.instance.CurrencyPerSecond(false, false, instant.itemIdentifier) * instant.multiplier;
			ClickIcon.LootType type = instant.itemIdentifier == "coin" ? ClickIcon.LootType.kLootCash : ClickIcon.LootType.kLootVote;
			ClickIcon icon = ClickIcon.CreateAtPosition(catPos, "+" + Singleton<InventoryManager>.instance.FormatValueString(value), type, controller.iconLayer);
			icon.destination = type == ClickIcon.LootType.kLootCash ? ClickIcon.cashDestination : ClickIcon.voteDestination;
			icon.scaleIn = false;
			icon.OnIconDestinationReached += delegate() {
				Singleton<BoostManager>.instance.RunBoost(boost);
			};
			icon.BeginAnimation();
		} else {
			Singleton<BoostManager>.instance.RunBoost(boost);
			ClickIcon icon = ClickIcon.CreateAtPosition(catPos, "x" + (boost.multiplier + 1), ClickIcon.LootType.kLootVote, controller.iconLayer);
			icon.destination = ClickIcon.voteDestination;
			icon.scaleIn = false;
			icon.BeginAnimation();
		}
	}

	private IEnumerator RemoveAfterDelay(EventBalloon target, float delay)
	{
		yield return new WaitForSeconds(delay);
		RemoveBalloon(target);
	}

	private void RemoveBalloon(EventBalloon target)
	{
		if (target != null) {
			Object.Destroy(target.gameObject);
		}
		if (balloon == target) {
			balloon = null;
		}
	}

	private void Finish()
	{
		FinishEvent();
		OnGameEventFinished(this);
	}
}
