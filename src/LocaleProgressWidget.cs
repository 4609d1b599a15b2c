/*
 * Shows the current locale's name, a progress bar, a votes/threshold label and a defeated-locale
 * counter for the next election level. Update polls locale progress and vote inventory each frame
 * and animates the bar toward any change. Completing a locale pays its cash and vote rewards,
 * spawns reward icons and starts the scene transition. It also locks the display at a full bar
 * until the transition reports the old town complete, after which polling resumes. A timed
 * override can put another string in the name label, and name updates skip the label while it is
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LocaleProgressWidget : MonoBehaviour
{
	public ElectionLocale electionLocale;
	public ElectionLevel currentElection;
	public Text localeNameLabel;
	public Image localeProgressBar;
	public ActiveScene activeScene;
	public Text localeCount;
	public Text localeProgressLabel;
	public Vector2 cashIconOrigin;
	public Vector2 cashIconDestination;
	public Vector2 voteIconOrigin;
	public Vector2 voteIconDestination;
	[NonSerialized]
	public double lastProgress;
	/// <summary>
	/// True while a temporary string occupies the name label. SetElectionLocale and
	/// ObserveTransitionProgress leave the label alone meanwhile.
	/// </summary>
	private bool overwritingLocaleName;
	private float lerpProgress;
	/// <summary>
	/// Last target the bar was sent toward, compared on each call so an animation starts only when
	/// the target changes.
	/// </summary>
	private float _localeProgress;
	private double _votes;
	private string _votesStr;
	/// <summary>
	/// Set by LocaleCompleted and cleared by ObserveTransitionProgress. While it is set, Update
	/// leaves the forced bar and label untouched.
	/// </summary>
	private bool _updateLock;
	private Coroutine runningBarCoroutine;
	/// <summary>
	/// Text after the slash in the progress label. It stays "100" until SetElectionLevel formats
	/// the level's threshold into it.
	/// </summary>
	public string maxProgress = "100";

	private void Start()
	{
		if (activeScene == null)
		{
			activeScene = Singleton<GameController>.instance.activeScene;
		}
		activeScene.OnTransitionComplete += ObserveTransitionProgress;
		lastProgress = Singleton<InventoryManager>.instance.InventoryOfItem("votes");
		Singleton<GameManager>.instance.OnLocaleCompleted += LocaleCompleted;
		// Emptying the label makes the first UpdateLabel call build it even when the vote count
		// equals _votes' initial zero.
		localeProgressLabel.text = string.Empty;
		UpdateBar(0f);
		UpdateLabel(0.0);
		UpdateLocaleCountLabel();
		// Sets the fill directly, bypassing the animation the UpdateBar call above may have
		// started.
		localeProgressBar.fillAmount = Singleton<GameManager>.instance.LocaleProgress();
	}

	private void Update()
	{
		if (!_updateLock)
		{
			UpdateBar(0f);
			UpdateLabel(0.0);
		}
	}

	private void UpdateBar(float forcedProgress = 0f)
	{
		float targetProgress = Singleton<GameManager>.instance.LocaleProgress();
		// A positive forced value overrides the polled progress. Zero means no override, so a
		// forced zero cannot be expressed.
		if (forcedProgress > 0f)
		{
			targetProgress = forcedProgress;
		}
		if (targetProgress != _localeProgress)
		{
			if (runningBarCoroutine != null)
			{
				StopCoroutine(runningBarCoroutine);
			}
			// A zero target empties the bar at once instead of animating down; any other change
			// restarts the animation from the current fill.
			if (targetProgress == 0f)
			{
				localeProgressBar.fillAmount = 0f;
			}
			else
			{
				runningBarCoroutine = StartCoroutine(UpdateLocaleBar(targetProgress));
			}
		}
		_localeProgress = targetProgress;
	}

	private IEnumerator UpdateLocaleBar(float newDestination, float duration = 0.08f)
	{
		float origin = localeProgressBar.fillAmount;
		lerpProgress = 0f;
		float fill = origin;
		float t = 0f;
		while (lerpProgress < 1f)
		{
			// Smooth step function t=f(x)
			t = lerpProgress * lerpProgress * (3f - 2f * lerpProgress);
			fill = Mathf.Lerp(origin, newDestination, t);
			localeProgressBar.fillAmount = fill;
			// Progress advances by frame time over duration. At 60 fps with the 0.08 s default
			// that is about 0.21 per frame, so the bar arrives in about five frames before the
			// exact final assignment.
			lerpProgress += Time.deltaTime / duration;
			yield return null;
		}
		localeProgressBar.fillAmount = newDestination;
	}

	private void UpdateLabel(double forcedVotes = 0.0)
	{
		double previousVotes = _votes;
		_votes = Singleton<InventoryManager>.instance.InventoryOfItem("votes");
		if (forcedVotes > 0.0)
		{
			_votes = forcedVotes;
		}
		// The text is rebuilt only when the count changes or the label is empty, as formatted
		// votes, a slash, then maxProgress.
		if (previousVotes != _votes || localeProgressLabel.text.Length == 0)
		{
			_votesStr = Singleton<InventoryManager>.instance.FormatValueString(_votes);
			localeProgressLabel.text = $"{_votesStr}/{maxProgress}";
		}
	}

	private void UpdateLocaleCountLabel()
	{
		ElectionLevel nextElectionLevel = Singleton<GameManager>.instance.GetNextElectionLevel();
		double defeatedLocales = Singleton<InventoryManager>.instance.InventoryOfItem("defeated_locale");
		// The counter shows, for example, "2/5" while defeated locales are below the next level's
		// locale count. It hides once that count is reached or when no next level exists.
		if (nextElectionLevel != null && defeatedLocales < nextElectionLevel.localeCount)
		{
			localeCount.gameObject.SetActive(true);
			localeCount.text = $"{defeatedLocales}/{nextElectionLevel.localeCount}";
		}
		else
		{
			localeCount.gameObject.SetActive(false);
		}
	}

	public void LocaleCompleted(ElectionLocale locale)
	{
		ElectionLevel nextElectionLevel = Singleton<GameManager>.instance.GetNextElectionLevel();
		// A next election level must exist here, since it is used without a null check.
		double localeCashReward = nextElectionLevel.GetLocaleCashReward();
		double localeVoteReward = nextElectionLevel.GetLocaleVoteReward();
		Singleton<InventoryManager>.instance.ChangeInventory("coin", localeCashReward);
		Singleton<InventoryManager>.instance.ChangeInventory("votes", localeVoteReward);
		// A zero vector counts as unset. Origins then default to the name label's position in
		// canvas space, and destinations to ClickIcon's shared targets.
		if (voteIconOrigin.Equals(Vector2.zero))
		{
			voteIconOrigin = Singleton<GameController>.instance.canvas.transform.InverseTransformPoint(localeNameLabel.transform.position);
		}
		if (voteIconDestination.Equals(Vector2.zero))
		{
			voteIconDestination = ClickIcon.voteDestination;
		}
		if (cashIconOrigin.Equals(Vector2.zero))
		{
			cashIconOrigin = Singleton<GameController>.instance.canvas.transform.InverseTransformPoint(localeNameLabel.transform.position);
		}
		if (cashIconDestination.Equals(Vector2.zero))
		{
			cashIconDestination = ClickIcon.cashDestination;
		}
		// No vote icon appears while the bottom menu is open. The cash icon and sound depend only
		// on a positive cash reward.
		if (localeVoteReward > 0.0 && !Singleton<GameController>.instance.bottomMenu.IsMenuOpen())
		{
			ClickIcon voteIcon = ClickIcon.CreateAtPosition(voteIconOrigin, "+" + Singleton<InventoryManager>.instance.FormatValueString(localeVoteReward), ClickIcon.LootType.kLootVote, Singleton<GameController>.instance.iconLayer);
			voteIcon.destination = voteIconDestination;
			voteIcon.scaleIn = false;
			voteIcon.BeginAnimation();
		}
		if (localeCashReward > 0.0)
		{
			ClickIcon cashIcon = ClickIcon.CreateAtPosition(cashIconOrigin, "+" + Singleton<InventoryManager>.instance.FormatValueString(localeCashReward), ClickIcon.LootType.kLootCash, Singleton<GameController>.instance.iconLayer);
			cashIcon.destination = cashIconDestination;
			cashIcon.scaleIn = false;
			cashIcon.BeginAnimation();
		}
		if (localeCashReward > 0.0)
		{
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cashSound, AudioPriority.General, false, true, 1f);
		}
		Singleton<GameController>.instance.activeScene.TransitionToNextScene(0.9f, false);
		// Locks polling and forces a full bar and a threshold label, so the completed locale stays
		// shown through the 0.9 s transition until ObserveTransitionProgress releases it.
		_updateLock = true;
		UpdateBar(1f);
		UpdateLabel(nextElectionLevel.GetLocaleThreshold());
		UpdateLocaleCountLabel();
	}

	public void SetElectionLocale(ElectionLocale locale)
	{
		electionLocale = locale;
		if (!overwritingLocaleName)
		{
			localeNameLabel.text = locale.GetCurrentLocaleName();
		}
		UpdateLocaleCountLabel();
	}

	public void SetElectionLevel(ElectionLevel level)
	{
		currentElection = level;
		maxProgress = Singleton<InventoryManager>.instance.FormatValueString(level.GetLocaleThreshold());
		UpdateLocaleCountLabel();
	}

	public IEnumerator FlashBar(float transitionTime = 0.5f)
	{
		// The lookup starts at the bar's parent; GetComponentInParent checks that object itself
		// before its ancestors.
		Image progressBarBack = localeProgressBar.transform.parent.GetComponentInParent<Image>();
		DateTime start = DateTime.Now;
		ColorUtility.TryParseHtmlString("#01BF1C", out var green);
		ColorUtility.TryParseHtmlString("#FFE400", out var gold);
		ColorUtility.TryParseHtmlString("#5B5B5B", out var grey);
		// Timing uses DateTime.Now, so the flash length ignores Time.timeScale. The colour toggles
		// between green and gold every 0.05 s, then settles on grey.
		while (DateTime.Now.Subtract(start).TotalSeconds < transitionTime)
		{
			progressBarBack.color = ((!(progressBarBack.color == green)) ? green : gold);
			yield return new WaitForSeconds(0.05f);
		}
		progressBarBack.color = grey;
	}

	public void ObserveTransitionProgress(bool oldTownComplete, bool newTownComplete)
	{
		// When both flags are true nothing is refreshed; only oldTownComplete alone resets the
		// name and releases the lock.
		if (oldTownComplete && newTownComplete)
		{
			return;
		}
		if (oldTownComplete)
		{
			if (!overwritingLocaleName)
			{
				localeNameLabel.text = electionLocale.GetCurrentLocaleName();
			}
			if (_updateLock)
			{
				_updateLock = false;
				UpdateBar(0f);
				UpdateLabel(0.0);
				UpdateLocaleCountLabel();
			}
		}
	}

	public void TemporarilyDisplayString(string text, float duration = 2f)
	{
		// Coroutines cannot start on an inactive object, so the call is skipped when the widget is
		// inactive or disabled.
		if (base.isActiveAndEnabled)
		{
			StartCoroutine(_TemporarilyDisplayString(text, duration));
		}
	}

	public IEnumerator _TemporarilyDisplayString(string text, float duration)
	{
		overwritingLocaleName = true;
		localeNameLabel.text = text;
		yield return new WaitForSeconds(duration);
		overwritingLocaleName = false;
		localeNameLabel.text = electionLocale.GetCurrentLocaleName();
	}
}
