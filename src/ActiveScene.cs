/*
 * Runs the rally and election stage of the scene. Start builds a grid of hidden audience members,
 * parks the election area below the stage and starts looping coroutines. Those coroutines grow or
 * shrink the crowd toward a size set by locale progress, swap staff cameos, run pyrotechnics and
 * fireworks, and advance a time of day that recolours the sky. Stage changes go through
 * TransitionToNextScene, which builds up to three GoTween chains and moves the cat, cameo and pyro
 * objects between the rally and election layer lists when a hide finishes. The transitioning flag
 * and OnTransitionComplete coordinate callers: StartTransition waits on the flag, and the
 * secondary chain's completion clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Most public audience methods need Start to have run first, because they pick members from the
/// plot grid that CreateAudiencePlots builds.
/// </summary>
public class ActiveScene : MonoBehaviour
{
	public ActiveScene()
	{
	}


	/// <summary>
	/// Every assignment goes through SetTimeOfDay, so writing the property recolours the sky and
	/// turns the sun at once; PassingOfTimeRoutine writes it every frame.
	/// </summary>
	private float TimeOfDay
	{
		get
		{
			return this._timeOfDay;
		}
		set
		{
			this._timeOfDay = value;
			this.SetTimeOfDay(this._timeOfDay);
		}
	}

	/// <summary>
	/// Set true only at the end of Start, after the coroutines and the purchase subscription are in
	/// place.
	/// </summary>
	public bool HasStarted { get; protected set; }

	/// <summary>
	/// The order matters: CreateAudiencePlots must run before SetAudience, which fills plots from
	/// audiencePlotColumns. The curtain origin and both cat positions are captured here before any
	/// transition moves those objects, because later transitions restore them.
	/// </summary>
	private void Start()
	{
		this.CreateAudiencePlots();
		this.SetAudience();
		this.cat.StartStageBehavior();
		// The running mate gets a random outfit once, then stays hidden until ActivateRunningMate
		// turns it on.
		CatEquipmentMap catEquipmentMap = CustomizationManager.instance.GenerateRandomAccessoryList(true, null);
		this.runningMate.catAccessories = catEquipmentMap;
		CustomizationManager.instance.UpdateCatDisplay(this.runningMate, catEquipmentMap);
		this.runningMate.gameObject.SetActive(false);
		this.curtainOrigin = this.curtain.transform.localPosition;
		this.electionArea.gameObject.SetActive(false);
		// Parks the election area kHideUnderStageHeight below its layout position. The election
		// transitions depend on this offset.
		this.electionArea.transform.localPosition += new Vector3(0f, -ActiveScene.kHideUnderStageHeight, 0f);
		this.rallyCatPosition = this.cat.transform.localPosition;
		this.electionCatPosition = this.electionCat.transform.localPosition;
		this.electionCat.gameObject.SetActive(false);
		this.InitializeSky();
		base.StartCoroutine(this.UpdateAudience());
		base.StartCoroutine(this.CameoRoutine());
		base.StartCoroutine(this.AbilityPyrotechnicsRoutine());
		base.StartCoroutine(this.MonitorOnFireRoutine());
		base.StartCoroutine(this.PassingOfTimeRoutine());
		// A purchase handled by the subscription below is recorded only for a level 1 task, which
		// is a first purchase. CameoRoutine reads the recorded identifier to show that staff
		// member next.
		this.newlyPurchasedStaff = null;
		TaskManager.instance.OnPassiveTaskPurchased += delegate(PassiveTask task)
		{
			if (task.Level == 1)
			{
				this.newlyPurchasedStaff = task.identifier;
			}
		};
		this.HasStarted = true;
	}

	/// <summary>
	/// Scrolls the clouds and stars leftwards by shifting the uvRect x. cloudScrollSeconds is the
	/// time for one full texture width. At 100 s, a 0.02 s frame moves x by 0.0002; stars take
	/// three times as long (300 s, or 16.5 s under speedup).
	/// </summary>
	private void Update()
	{
		float cloudScrollSeconds = 100f;
		if (this.speedupActive)
		{
			cloudScrollSeconds = 5.5f;
		}
		// C# remainder keeps the sign, so x stays in (-1, 1) and drifts negative instead of
		// growing without bound.
		this.primaryClouds.uvRect = new Rect((this.primaryClouds.uvRect.x - Time.deltaTime / cloudScrollSeconds) % 1f, this.primaryClouds.uvRect.y, this.primaryClouds.uvRect.width, this.primaryClouds.uvRect.height);
		this.starLayer.uvRect = new Rect((this.starLayer.uvRect.x - Time.deltaTime / (3f*cloudScrollSeconds)) % 1f, this.starLayer.uvRect.y, this.starLayer.uvRect.width, this.starLayer.uvRect.height);
	}

	/// <summary>
	/// Besides the flag read by Update, CameoRoutine and PassingOfTimeRoutine, only the cameo
	/// already on stage is rescaled here; CameoRoutine sets the rate of later cameos when it
	/// creates them.
	/// </summary>
	public void ActivateSpeedup()
	{
		this.speedupActive = true;
		if (this.cameoStageLeft != null)
		{
			this.cameoStageLeft.SetTimeScale(ActiveScene.kSpeedupFactor);
		}
	}

	public void DeactivateSpeedup()
	{
		this.speedupActive = false;
		if (this.cameoStageLeft != null)
		{
			this.cameoStageLeft.SetTimeScale(1f);
		}
	}

	/// <summary>
	/// Blocks new bloops through the flag that UpdateAudience checks, and hides visible bloops on
	/// active standing members. While the fundraiser ability is active, bloops already showing are
	/// left in place.
	/// </summary>
	public void DisableBlooping()
	{
		this.bloopingDisabled = true;
		Ability ability = AbilityManager.instance.GetAbility("fundraiser");
		for (int i = 0; i < this.standingAudienceMembers.Count; i++)
		{
			AudienceMember audienceMember = this.standingAudienceMembers[i];
			if (audienceMember.isActiveAndEnabled)
			{
				if (audienceMember.bloopShowing && !ability.active)
				{
					audienceMember.HideBloop(true);
				}
			}
		}
	}

	public void EnableBlooping()
	{
		this.bloopingDisabled = false;
	}

	/// <summary>
	/// The locale must be stored first because LoadCurrentBackgrounds reads it. Clouds and ground
	/// load from Resources under imagesPrefix, while backgrounds go through BackendManager.
	/// </summary>
	public void SetElectionLocale(ElectionLocale locale)
	{
		this.electionLocale = locale;
		this.LoadCurrentBackgrounds();
		this.primaryClouds.texture = Resources.Load<Texture2D>(ActiveScene.imagesPrefix + locale.primaryClouds);
		this.secondaryClouds.sprite = Resources.Load<Sprite>(ActiveScene.imagesPrefix + locale.secondaryClouds);
		this.secondaryClouds.SetNativeSize();
		this.ground.sprite = Resources.Load<Sprite>(ActiveScene.imagesPrefix + locale.ground);
	}

	/// <summary>
	/// Builds two tweens without playing them; callers append them to a chain. The first squashes
	/// to 0.97 and lifts 27 units, and the second stretches to 1.1 and drops kHideUnderStageHeight
	/// below the start. From y 0 that is 27 and then -520, over 0.37 × speedup seconds (0.148 s at
	/// 0.4).
	/// </summary>
	public List<GoTween> PrimaryBackgroundHideTweens(float speedup, RectTransform trans = null)
	{
		// Targets come from localPosition at call time. This is why TransitionToNextScene
		// completes old chains before building new ones.
		if (trans == null)
		{
			trans = (this.primaryBackground.transform as RectTransform);
		}
		return new List<GoTween>
		{
			new GoTween(trans, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 0.97f, 1f), false).localPosition(trans.localPosition + new Vector3(0f, 27f, 0f), false).setEaseType(GoEaseType.SineIn), null),
			new GoTween(trans, 0.2f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.1f, 1f), false).localPosition(trans.localPosition + new Vector3(0f, -ActiveScene.kHideUnderStageHeight, 0f), false).setEaseType(GoEaseType.SineIn), null)
		};
	}

	/// <summary>
	/// The resting point is the current position plus neutralOffset, so an object parked 520 below
	/// returns to its layout spot when passed 520. It overshoots to rest + 27 at scale 1.1, settles
	/// at 0.98, bounces to 1.03, then ends at 1. The four steps total 0.65 × speedup, or 0.26 s at
	/// 0.4.
	/// </summary>
	public List<GoTween> PrimaryBackgroundShowTweens(float speedup, RectTransform trans = null, float neutralOffset = 0)
	{
		if (trans == null)
		{
			trans = this.primaryBackground.rectTransform;
		}
		var neutral = trans.localPosition;
			neutral += new Vector3(0f, neutralOffset, 0f);

		return new List<GoTween>
		{
			new GoTween(trans, 0.2f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.1f, 1f), false).localPosition(neutral + new Vector3(0f, 27f, 0f), false).setEaseType(GoEaseType.SineOut), null),
			new GoTween(trans, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 0.98f, 1f), false).localPosition(neutral, false).setEaseType(GoEaseType.SineInOut), null),
			new GoTween(trans, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.03f, 1f), false).setEaseType(GoEaseType.SineInOut), null),
			new GoTween(trans, 0.11f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1f, 1f), false).setEaseType(GoEaseType.SineInOut), null)
		};
	}

	/// <summary>
	/// Same two-step hide as PrimaryBackgroundHideTweens, fixed to the secondary background.
	/// </summary>
	public List<GoTween> SecondaryBackgroundHideTweens(float speedup)
	{
		return new List<GoTween>
		{
			new GoTween(this.secondaryBackground.transform, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 0.97f, 1f), false).localPosition(this.secondaryBackground.transform.localPosition + new Vector3(0f, 27f, 0f), false).setEaseType(GoEaseType.SineIn), null),
			new GoTween(this.secondaryBackground.transform, 0.2f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.1f, 1f), false).localPosition(this.secondaryBackground.transform.localPosition + new Vector3(0f, -ActiveScene.kHideUnderStageHeight, 0f), false).setEaseType(GoEaseType.SineIn), null)
		};
	}

	/// <summary>
	/// Same bounce as the primary show tweens, but it first spends 0.34 × speedup squashing to y
	/// 0.8 in place. This makes the secondary background rise after the primary one, for 0.99 ×
	/// speedup in total.
	/// </summary>
	public List<GoTween> SecondaryBackgroundShowTweens(float speedup, float neutralOffset = 0)
	{
		float y = 0.8f;
		var neutral = this.secondaryBackground.rectTransform.localPosition;
			neutral += new Vector3(0f, neutralOffset, 0f);

		return new List<GoTween>
		{
			new GoTween(this.secondaryBackground.transform, 0.34f * speedup, new GoTweenConfig().scale(new Vector3(1f, y, 1f), false), null),
			new GoTween(this.secondaryBackground.transform, 0.2f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.1f, 1f), false).localPosition(neutral + new Vector3(0f, 27f, 0f), false).setEaseType(GoEaseType.SineOut), null),
			new GoTween(this.secondaryBackground.transform, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 0.98f, 1f), false).localPosition(neutral, false).setEaseType(GoEaseType.SineInOut), null),
			new GoTween(this.secondaryBackground.transform, 0.17f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1.03f, 1f), false).setEaseType(GoEaseType.SineInOut), null),
			new GoTween(this.secondaryBackground.transform, 0.11f * speedup, new GoTweenConfig().scale(new Vector3(1f, 1f, 1f), false).setEaseType(GoEaseType.SineInOut), null)
		};
	}

	/// <summary>
	/// Covers three cases. With showElection, the rally area sinks and the election area rises.
	/// With the election already up (hidingUnderStage), the election area sinks and the rally
	/// returns. With neither, the backgrounds swap within the rally. A call made while
	/// transitioning is dropped; StartTransition queues one instead.
	/// </summary>
	public void TransitionToNextScene(float transitionTime = 0.9f, bool showElection = false)
	{
		if (this.transitioning)
		{
			return;
		}
		// True while the election view is up, because Start deactivates the election area and only
		// the showElection branch turns it on.
		bool hidingUnderStage = this.electionArea.gameObject.activeInHierarchy;
		Color targetSkyColor = this.background.color;
		ColorUtility.TryParseHtmlString(this.electionLocale.GetCurrentSkyColor(), out targetSkyColor);
		this.transitioning = true;
		float speedup = 0.4f;
		// Completing the old chains jumps them to their end, so their completion handlers run and
		// objects sit at final positions before the new tweens read localPosition.
		if (this._primaryChain != null)
		{
			this._primaryChain.complete();
		}
		if (this._secondaryChain != null)
		{
			this._secondaryChain.complete();
		}
		if (this._electionChain != null)
		{
			this._electionChain.complete();
		}
		this._primaryChain = new GoTweenChain();
		this._secondaryChain = new GoTweenChain();
		this._electionChain = new GoTweenChain();
		// speedup (0.4) scales every tween duration in the chain helpers. For example, the 0.17 s step
		// becomes 0.068 s.
		this._primaryChain.prependDelay(0.17f * speedup);
		float electionHideDuration = 0f;
		// The rally area hides first. When its last tween ends, the handler below moves the shared
		// objects into the election layers, and then the election area bounces up.
		if (showElection)
		{
			this._electionChain.prependDelay(0.17f * speedup);
			List<GoTween> rallyHideTweens = this.PrimaryBackgroundHideTweens(speedup, this.rallyArea);
			for (int i = 0; i < rallyHideTweens.Count; i++)
			{
				GoTween tween = rallyHideTweens[i];
				if (i == rallyHideTweens.Count - 1)
				{
					// The cat, cameo and pyro layers are moved under the election layers only when
					// the rally hide finishes, so they disappear with the rally stage instead of
					// jumping early.
					tween.setOnCompleteHandler(delegate(AbstractGoTween x)
					{
						this.cat.transform.SetParent(this.transferableLayersElection[(int)TransferableLayers.Cat].transform, false);
						this.cat.transform.localPosition = this.electionCatPosition;
						this.cat.StopAllAnimation();
						this.cat.StartStageBehavior();
						this.cameoStageLeft.transform.SetParent(this.transferableLayersElection[(int)TransferableLayers.Cameo].transform, false);
						this.onFirePyroFront.transform.SetParent(this.transferableLayersElection[(int)TransferableLayers.PyroMiddle].transform, false);
						this.abilityActivePyro.transform.SetParent(this.transferableLayersElection[(int)TransferableLayers.PyroFront].transform, false);
						this.onFirePyroBack.transform.SetParent(this.transferableLayersElection[(int)TransferableLayers.PyroBack].transform, false);
						// The back pyro keeps its own y but takes the cat's new x, so it stays
						// behind the cat.
						this.onFirePyroBack.rectTransform.localPosition = new Vector2(this.electionCatPosition.x, this.onFirePyroBack.transform.localPosition.y);
					});
				}
				this._electionChain.append(tween);
			}
			// The election area must be active before its show tweens play. Passing
			// kHideUnderStageHeight brings it up from where Start parked it.
			this.electionArea.gameObject.SetActive(true);
			List<GoTween> electionShowTweens = this.PrimaryBackgroundShowTweens(speedup, this.electionArea, ActiveScene.kHideUnderStageHeight);
			for (int j = 0; j < electionShowTweens.Count; j++)
			{
				this._electionChain.append(electionShowTweens[j]);
			}
		}
		// The election area sinks first. Its last tween's handler reloads the backgrounds, hides
		// the election area and returns the shared objects to the rally layers, and then the rally
		// area bounces back up.
		if (hidingUnderStage)
		{
			List<GoTween> electionHideTweens = this.PrimaryBackgroundHideTweens(speedup, this.electionArea);
			for (int k = 0; k < electionHideTweens.Count; k++)
			{
				this._electionChain.append(electionHideTweens[k]);
				GoTween tween = electionHideTweens[k];
				if (k == electionHideTweens.Count - 1)
				{
					tween.setOnCompleteHandler(delegate(AbstractGoTween x)
					{
						this.primaryBackground.transform.localScale = new Vector3(1f, 0.8f, 1f);
						this.LoadCurrentBackgrounds();
						this.electionArea.gameObject.SetActive(false);
						this.opponentObj.StopAllAnimations();
						// This SetParent keeps world position, unlike the others, but the
						// localPosition set on the next line overrides it.
						this.cat.transform.SetParent(this.transferableLayersRally[(int)TransferableLayers.Cat]);
						this.cat.transform.localPosition = this.rallyCatPosition;
						this.cat.StopAllAnimation();
						this.cat.StartStageBehavior();
						this.cameoStageLeft.transform.SetParent(this.transferableLayersRally[(int)TransferableLayers.Cameo].transform, false);
						this.onFirePyroFront.transform.SetParent(this.transferableLayersRally[(int)TransferableLayers.PyroMiddle].transform, false);
						this.abilityActivePyro.transform.SetParent(this.transferableLayersRally[(int)TransferableLayers.PyroFront].transform, false);
						this.onFirePyroBack.transform.SetParent(this.transferableLayersRally[(int)TransferableLayers.PyroBack].transform, false);
						this.onFirePyroBack.rectTransform.localPosition = new Vector2(this.rallyCatPosition.x, this.onFirePyroBack.transform.localPosition.y);
						if (this.OnTransitionComplete != null)
						{
							this.OnTransitionComplete(true, false);
						}
					});
				}
			}
			// Taken after only the hide tweens are appended, so it is the time the election area
			// needs to sink. The primary and secondary show tweens below wait this long.
			electionHideDuration = this._electionChain.totalDuration;
			List<GoTween> rallyShowTweens = this.PrimaryBackgroundShowTweens(speedup, this.rallyArea, ActiveScene.kHideUnderStageHeight);
			for (int l = 0; l < rallyShowTweens.Count; l++)
			{
				this._electionChain.append(rallyShowTweens[l]);
			}
		}
		// The plain background swap: both backgrounds sink. On the primary's last hide tween the
		// sprites are reloaded and OnTransitionComplete(true, false) reports that the old scene is
		// gone.
		if (!hidingUnderStage)
		{
			List<GoTween> backgroundHideTweens = this.PrimaryBackgroundHideTweens(speedup, null);
			for (int m = 0; m < backgroundHideTweens.Count; m++)
			{
				GoTween tween = backgroundHideTweens[m];
				if (m == backgroundHideTweens.Count - 1)
				{
					tween.setOnCompleteHandler(delegate(AbstractGoTween x)
					{
						this.primaryBackground.transform.localScale = new Vector3(1f, 0.8f, 1f);
						this.LoadCurrentBackgrounds();
						if (this.OnTransitionComplete != null)
						{
							this.OnTransitionComplete(true, false);
						}
					});
				}
				this._primaryChain.append(tween);
			}
			List<GoTween> secondaryHideTweens = this.SecondaryBackgroundHideTweens(speedup);
			for (int n = 0; n < secondaryHideTweens.Count; n++)
			{
				this._secondaryChain.append(secondaryHideTweens[n]);
			}
		}
		// Show tweens are skipped when entering the election. For a plain swap the delay is zero;
		// after an election it equals the election hide time.
		if (!showElection)
		{
			this._primaryChain.appendDelay(electionHideDuration);
			this._secondaryChain.appendDelay(electionHideDuration);
			// After an election the resting point is lifted by kHideUnderStageHeight; for a plain
			// swap it is the current position.
			float neutralOffset = hidingUnderStage ? ActiveScene.kHideUnderStageHeight : 0f;
			List<GoTween> backgroundShowTweens = this.PrimaryBackgroundShowTweens(speedup, null, neutralOffset);
			for (int i = 0; i < backgroundShowTweens.Count; i++)
			{
				this._primaryChain.append(backgroundShowTweens[i]);
			}
			List<GoTween> secondaryShowTweens = this.SecondaryBackgroundShowTweens(speedup, neutralOffset);
			for (int i = 0; i < secondaryShowTweens.Count; i++)
			{
				this._secondaryChain.append(secondaryShowTweens[i]);
			}
		}
		// Each completion handler nulls its field, so the next transition only completes chains
		// that are still live.
		this._primaryChain.autoRemoveOnComplete = true;
		this._primaryChain.setOnCompleteHandler(delegate(AbstractGoTween a)
		{
			this._primaryChain = null;
		});
		this._primaryChain.play();
		this._secondaryChain.autoRemoveOnComplete = true;
		// The end of the secondary chain marks the end of the whole transition: it reports (true,
		// true) and then clears transitioning.
		this._secondaryChain.setOnCompleteHandler(delegate(AbstractGoTween a)
		{
			if (this.OnTransitionComplete != null)
			{
				this.OnTransitionComplete(true, true);
			}
			this.transitioning = false;
			this._secondaryChain = null;
		});
		this._secondaryChain.play();
		// The election chain is only played when something was appended to it; otherwise it is
		// destroyed.
		if (this._electionChain.totalDuration > 0f)
		{
			this._electionChain.autoRemoveOnComplete = true;
			this._electionChain.setOnCompleteHandler(delegate(AbstractGoTween a)
			{
				this._electionChain = null;
			});
			this._electionChain.play();
		}
		else
		{
			this._electionChain.destroy();
			this._electionChain = null;
		}
		// SetCurtain(true) moves the curtain to its origin minus its height, and false moves it
		// back, each over 0.148 s.
		if (showElection)
		{
			// The curtain drop takes 0.37 of the timing factor.
			this.SetCurtain(true, speedup * 0.37f);
		}
		else if (hidingUnderStage)
		{
			this.SetCurtain(false, speedup * 0.37f);
		}
	}

	/// <summary>
	/// Null or empty names add nothing. The item is a clone of the podium image with a
	/// bottom-centre pivot, so location is an x on the stage floor and the item grows upward. Each
	/// item is kept in stageItems for ClearStageItems.
	/// </summary>
	public void AddStageItem(string imageName, float location, bool animate = false)
	{
		if (imageName == null || imageName.Length == 0)
		{
			return;
		}
		Image image = Instantiate<Image>(this.podium);
		image.transform.SetParent(this.stageArea, false);
		(image.transform as RectTransform).pivot = new Vector2(0.5f, 0f);
		image.transform.localPosition = new Vector2(location, 0f);
		image.sprite = Resources.Load<Sprite>(ActiveScene.stageImagesPrefix + imageName);
		image.SetNativeSize();
		// The clone's x scale is used as a uniform factor for every axis in the pop-in below.
		float x = image.transform.localScale.x;
		this.stageItems.Add(image);
		// Starts at 20% height and 62 units low, then rises with the same overshoot-and-settle
		// bounce as the background show tweens.
		if (animate)
		{
			image.transform.localScale = new Vector3(x, 0.2f * x, x);
			image.transform.localPosition += new Vector3(0f, -62f, 0f);
			GoTweenChain goTweenChain = new GoTweenChain();
			// The item rises the 62 units back to its spot while it scales up.
			goTweenChain.append(new GoTween(image.transform, 0.2f, new GoTweenConfig().scale(new Vector3(1f * x, 1.1f * x, 1f * x), false).localPosition(image.transform.localPosition + new Vector3(0f, 62f, 0f), false).setEaseType(GoEaseType.SineOut), null));
			goTweenChain.append(new GoTween(image.transform, 0.17f, new GoTweenConfig().scale(new Vector3(1f * x, 0.98f * x, 1f * x), false).setEaseType(GoEaseType.SineInOut), null));
			goTweenChain.append(new GoTween(image.transform, 0.17f, new GoTweenConfig().scale(new Vector3(1f * x, 1.03f * x, 1f * x), false).setEaseType(GoEaseType.SineInOut), null));
			goTweenChain.append(new GoTween(image.transform, 0.11f, new GoTweenConfig().scale(new Vector3(1f * x, 1f * x, 1f * x), false).setEaseType(GoEaseType.SineInOut), null));
			goTweenChain.autoRemoveOnComplete = true;
			goTweenChain.play();
		}
	}

	/// <summary>
	/// Destroys every tracked item's GameObject and starts a new empty list.
	/// </summary>
	public void ClearStageItems()
	{
		for (int i = 0; i < this.stageItems.Count; i++)
		{
			UnityEngine.Object.Destroy(this.stageItems[i].gameObject);
		}
		this.stageItems = new List<Image>();
	}

	/// <summary>
	/// Every 0.5 s moves the crowd one member toward ExpectedAudienceSize, so the crowd changes by
	/// at most two members a second. Members walk in over 3 s and walk away over 0.15 s.
	/// </summary>
	private IEnumerator UpdateAudience()
	{
		float timeSinceLastBloop = 0f;
		// Read once when the coroutine starts; later changes to the constant are not seen.
		float bloopInterval = (float)BoostManager.instance.GetConstantValue("bloop_interval", 0.0);
		float wait = 0.5f;
		int expectedAudienceSize = 0;
		for (; ; )
		{
			expectedAudienceSize = this.ExpectedAudienceSize();
			if (expectedAudienceSize > this.audienceSize)
			{
				this.AddAudienceMember(3f);
			}
			else if (expectedAudienceSize < this.audienceSize)
			{
				this.RemoveAudienceMember(0.15f);
			}
			// The timer grows after the check, so with an interval of 2 the check passes at 2.5 s,
			// giving one bloop every five ticks.
			if (timeSinceLastBloop > bloopInterval && this.standingAudienceMembers.Count > 0 && !this.bloopingDisabled)
			{
				// Pops random members from a copy until one without a bloop turns up or the copy
				// is empty. The timer resets even when every member already had a bloop.
				List<AudienceMember> availableMembers = new List<AudienceMember>(this.standingAudienceMembers);
				AudienceMember audienceMember;
				do
				{
					audienceMember = availableMembers.PopRandom<AudienceMember>();
					if (audienceMember.bloopShowing)
					{
						audienceMember = null;
					}
				}
				while (audienceMember == null && availableMembers.Count > 0);
				if (audienceMember != null)
				{
					audienceMember.ShowBloop(false);
				}
				timeSinceLastBloop = 0f;
			}
			timeSinceLastBloop += wait;
			yield return new WaitForSeconds(wait);
		}
		yield break;
	}

	/// <summary>
	/// Locale progress times the number of plots, truncated, with a floor of minAudienceSize. For
	/// 10 columns by 4 rows, progress 0.33 gives 13.2, truncated to 13; progress 0 gives 5.
	/// </summary>
	private int ExpectedAudienceSize()
	{
		return Math.Max(ActiveScene.minAudienceSize, (int)(this.LocaleProgress() * (double)(this.numRows * this.numColumns)));
	}

	/// <summary>
	/// Locale currency owned divided by the next election level's localeCount, capped at 1.0.
	/// </summary>
	private double LocaleProgress()
	{
		return Math.Min(1.0, InventoryManager.instance.InventoryOfItem(GameManager.LOCALE_CURRENCY_ID) / (double)GameManager.instance.GetNextElectionLevel().localeCount);
	}

	/// <summary>
	/// Loops until audienceSize reaches the target, passing zero durations to the walk calls. The
	/// loop ends because each call moves audienceSize by one toward the target.
	/// </summary>
	public void SetAudience()
	{
		for (int targetSize = this.ExpectedAudienceSize(); this.audienceSize != targetSize; )
		{
			if (targetSize > this.audienceSize)
			{
				this.AddAudienceMember(0f);
			}
			else if (targetSize < this.audienceSize)
			{
				this.RemoveAudienceMember(0f);
			}
		}
	}

	/// <summary>
	/// Lays a grid of plots under the stage and instantiates one inactive member per plot. Plots
	/// are one member wide but only half a member tall, so rows overlap. The member count is
	/// numColumns × numRows.
	/// </summary>
	private void CreateAudiencePlots()
	{
		RectTransform memberRect = this.audienceMemberPrefab.transform as RectTransform;
		this.plotWidth = memberRect.rect.width;
		this.plotHeight = memberRect.rect.height / 2f;
		// Area height divided by half a member height, rounded. A 200-unit area with 100-unit
		// members gives 4 rows.
		this.numRows = Mathf.RoundToInt(this.audienceArea.rect.height / this.plotHeight);
		RectTransform sceneRect = base.transform as RectTransform;
		RectTransform parentRect = base.transform.parent as RectTransform;
		// The audience area's top edge is placed against the stage's bottom edge.
		float audienceAreaY = this.stage.rectTransform.rect.yMin - this.audienceArea.rect.height;

		this.audienceArea.localPosition = new Vector2(this.audienceArea.localPosition.x, audienceAreaY);

		// Reparenting keeps the world position. The area then copies the scene's scale so it
		// matches the scene's sizing under its new parent.
		this.audienceArea.SetParent(parentRect, true);
		this.audienceArea.localScale = base.transform.localScale;
		// Width available in scene units. Columns are rounded to fit, and the grid is centred by
		// splitting the leftover width. For width 1000 and 90-unit members: 11 columns, grid 990,
		// inset 5.
		float areaWidth = parentRect.rect.width / sceneRect.localScale.x;
		this.numColumns = Mathf.RoundToInt(areaWidth / this.plotWidth);
		float gridWidth = (float)this.numColumns * memberRect.rect.width;
		float inset = (areaWidth - gridWidth) * 0.5f;
		areaWidth = gridWidth;
		this.audienceArea.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, inset, areaWidth);
		this.columnShuffle = new List<int>();
		for (int i = 0; i < this.numColumns; i++)
		{
			this.columnShuffle.Add(i);
		}
		this.columnShuffle.Shuffle<int>();
		List<AudienceMember> allMembers = new List<AudienceMember>();
		for (int j = 0; j < this.numColumns; j++)
		{
			List<AudienceMember> column = new List<AudienceMember>();
			this.audiencePlotColumns.Add(column);
			for (int k = 0; k < this.numRows; k++)
			{
				AudienceMember audienceMember = UnityEngine.Object.Instantiate<AudienceMember>(this.audienceMemberPrefab);
				audienceMember.SetColors(AudienceManager.instance.GetRandomColorForCategory("hair"), AudienceManager.instance.GetRandomColorForCategory("skin"), AudienceManager.instance.GetRandomColorForCategory("shirt"), AudienceManager.instance.GetRandomColorForCategory("pants"));
				audienceMember.transform.SetParent(this.audienceArea, false);
				audienceMember.destinationPos = this.RandomPositionForPlot(j, k, memberRect);
				// Each member starts two member heights below the area at its plot's x, so walking
				// in is an upward move.
				audienceMember.originalPos = new Vector2(audienceMember.destinationPos.x, -memberRect.rect.height * 2f);
				audienceMember.gameObject.SetActive(false);
				audienceMember.transform.localPosition = (Vector3)audienceMember.originalPos;
				audienceMember.OnBloopPopped += new AudienceMember.BloopPoppedDelegate(GameController.instance.BloopPopped);
				column.Add(audienceMember);
				allMembers.Add(audienceMember);
			}
		}
		// Sorted by y, highest first, so rows nearer the stage are drawn first and nearer rows in
		// front cover them.
		allMembers.Sort((AudienceMember a, AudienceMember b) => b.destinationPos.y.CompareTo(a.destinationPos.y));
		for (int l = 0; l < allMembers.Count; l++)
		{
			allMembers[l].transform.SetSiblingIndex(l);
		}
	}

	/// <summary>
	/// Fills the free plot with the lowest row index, which is nearest the stage. The random start
	/// column breaks ties, because only a strictly lower row replaces it. For free rows [2, 1, 1]
	/// and start column 2, row 1 of column 2 is chosen. The member joins standingAudienceMembers
	/// only when its walk ends.
	/// </summary>
	private AudienceMember AddAudienceMember(float time = 3f)
	{
		// Random.Range with int arguments excludes the maximum, so this is a valid column index.
		int column = UnityEngine.Random.Range(0, this.audiencePlotColumns.Count);
		int row = this.FindInactiveMemberInColumn(this.audiencePlotColumns[column]);
		for (int i = 0; i < this.audiencePlotColumns.Count; i++)
		{
			int freeRow = this.FindInactiveMemberInColumn(this.audiencePlotColumns[i]);
			if (freeRow < row)
			{
				row = freeRow;
				column = i;
			}
		}
		AudienceMember audienceMember = this.audiencePlotColumns[column][row];
		audienceMember.gameObject.SetActive(true);
		audienceMember.WalkToStage(time, delegate()
		{
			this.standingAudienceMembers.Add(audienceMember);
		});
		this.audienceSize++;
		return audienceMember;
	}

	/// <summary>
	/// Mirror of AddAudienceMember: takes the occupied plot with the highest row index, furthest
	/// from the stage. The member leaves the standing list and the count at once, even though its
	/// walk away is still playing.
	/// </summary>
	private AudienceMember RemoveAudienceMember(float time = 0.15f)
	{
		int column = UnityEngine.Random.Range(0, this.audiencePlotColumns.Count);
		int row = this.FindActiveMemberInColumn(this.audiencePlotColumns[column]);
		for (int i = 0; i < this.audiencePlotColumns.Count; i++)
		{
			int occupiedRow = this.FindActiveMemberInColumn(this.audiencePlotColumns[i]);
			if (occupiedRow > row)
			{
				row = occupiedRow;
				column = i;
			}
		}
		AudienceMember audienceMember = this.audiencePlotColumns[column][row];

		audienceMember.WalkAway(time, null);
		this.audienceSize--;
		this.standingAudienceMembers.Remove(audienceMember);
		return audienceMember;
	}

	/// <summary>
	/// Scans from the back row forward. Members already leaving count as absent, and -1 means the
	/// column has no one.
	/// </summary>
	private int FindActiveMemberInColumn(List<AudienceMember> col)
	{
		for (int i = col.Count - 1; i >= 0; i--)
		{
			if (col[i].gameObject.activeInHierarchy && col[i].state != AudienceMember.AudienceMemberState.Leaving)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the first row that is inactive or leaving. 999 marks a full column and is larger
	/// than any real row, so the minimum search in AddAudienceMember passes over it.
	/// </summary>
	private int FindInactiveMemberInColumn(List<AudienceMember> col)
	{
		for (int i = 0; i < col.Count; i++)
		{
			if (!col[i].gameObject.activeInHierarchy || col[i].state == AudienceMember.AudienceMemberState.Leaving)
			{
				return i;
			}
		}
		return 999;
	}

	/// <summary>
	/// Plot centre plus or minus 15% of the member size on each axis. For column 2 with 80-unit
	/// plots and members, x is centred at 200 and drawn from 188 to 212. y is negative, growing
	/// downward with the row index.
	/// </summary>
	private Vector2 RandomPositionForPlot(int columnIdx, int rowIdx, RectTransform trans)
	{
		float centerX = (float)columnIdx * this.plotWidth + trans.rect.width / 2f;
		float jitterX = trans.rect.width * 0.15f;
		float centerY = -((float)rowIdx * this.plotHeight + trans.rect.height * trans.localScale.y / 2f);
		float jitterY = trans.rect.height * trans.localScale.y * 0.15f;
		return new Vector2(UnityEngine.Random.Range(centerX - jitterX, centerX + jitterX), UnityEngine.Random.Range(centerY - jitterY, centerY + jitterY));
	}

	/// <summary>
	/// Cycles through the shuffled column order, reshuffling after a full pass. It tries up to
	/// numColumns + 1 columns and returns the back-most active member of the first column that has
	/// one, or null.
	/// </summary>
	public AudienceMember ProvideRandomAudienceMember()
	{
		AudienceMember result = null;
		if (this.audienceArea.childCount > 0)
		{
			// All members are children of audienceArea, active or not, so this guard only stops a
			// call before plots exist.
			for (int i = 0; result == null && i <= this.numColumns; i++)
			{
				this.columnShuffleIndex++;
				if (this.columnShuffleIndex > this.numColumns)
				{
					this.columnShuffleIndex = 0;
					this.columnShuffle.Shuffle<int>();
				}
				// The index runs 0..numColumns inclusive. The modulo maps numColumns to 0, so
				// shuffle[0] can come up twice in a pass; with 4 columns the order is 1, 2, 3, 0,
				// then reset and reshuffle.
				int idx = this.columnShuffle[this.columnShuffleIndex % this.numColumns];
				int row = this.FindActiveMemberInColumn(this.audiencePlotColumns[idx]);
				if (row != -1)
				{
					result = this.audiencePlotColumns[idx][row];
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Returns a point in audienceArea's local space: just above a random standing member's head,
	/// or a random point in the area when no member is found.
	/// </summary>
	public Vector2 PositionForVotes()
	{
		Vector2 position;
		AudienceMember member = this.ProvideRandomAudienceMember();
		RectTransform rectTransform = (member != null) ? (member.transform as RectTransform) : null;
		if (rectTransform != null)
		{
			position = rectTransform.localPosition;
			// 0.7 of the member's height plus 2 units above its position.
			position += new Vector2(0f, rectTransform.rect.height * 0.7f + 2f);
		}
		else
		{
			Rect rect = this.audienceArea.GetComponent<RectTransform>().rect;
			position = new Vector2(UnityEngine.Random.Range(rect.xMin, rect.xMax), UnityEngine.Random.Range(rect.yMin, rect.yMax));
		}
		return position;
	}

	/// <summary>
	/// Returns a copy, so callers cannot change the list UnityAudience code updates.
	/// </summary>
	public List<AudienceMember> GetStandingAudienceMembers()
	{
		return new List<AudienceMember>(this.standingAudienceMembers);
	}

	/// <summary>
	/// A running curtain tween is destroyed first so two tweens never drive the curtain at once.
	/// </summary>
	public void SetCurtain(bool enabled, float duration = 0.25f)
	{
		if (this.curtainTween != null && this.curtainTween.state == GoTweenState.Running)
		{
			this.curtainTween.pause();
			this.curtainTween.destroy();
			this.curtainTween = null;
		}
		// Shown at once when enabling, but hidden only in the completion handler, so the image
		// stays visible while it slides.
		if (enabled)
		{
			this.curtain.enabled = true;
		}
		// The curtain rises by its own height when enabled and goes back to its origin when
		// disabled.
		this.curtainTween = Go.to(this.curtain.transform, duration, new GoTweenConfig().localPosition(new Vector2(this.curtainOrigin.x, this.curtainOrigin.y - ((!enabled) ? 0f : this.curtain.rectTransform.rect.height)), false).setEaseType(GoEaseType.SineOut).onComplete(delegate(AbstractGoTween g)
		{
			this.curtain.enabled = enabled;
		}));
	}

	/// <summary>
	/// Prepares the opponent and the election podiums, then queues the transition, so the call is
	/// not lost if another transition is running.
	/// </summary>
	public void EnterElection()
	{
		this.opponentObj.SetOpponent(GameManager.instance.currentOpponent);
		this.opponentObj.StartAnimation("Idle");

		// Both election podiums take the rally podium's current sprite and native size.
		this.electionCatPodium.sprite = this.podium.sprite;
		this.electionDogPodium.sprite = this.podium.sprite;
		this.electionCatPodium.SetNativeSize();
		this.electionDogPodium.SetNativeSize();

		base.StartCoroutine(this.StartTransition(0.9f, true));
	}

	public void EndElection()
	{
		base.StartCoroutine(this.StartTransition(0.9f, false));
	}

	/// <summary>
	/// Waits frame by frame until transitioning clears, then starts the transition.
	/// TransitionToNextScene sets the flag synchronously, so a second waiter sees it and keeps
	/// waiting.
	/// </summary>
	public IEnumerator StartTransition(float duration, bool showElection)
	{
		while (this.transitioning)
		{
			yield return null;
		}
		this.TransitionToNextScene(duration, showElection);
		yield break;
	}

	/// <summary>
	/// Tries the locale's current background pair. If either main sprite fails to load, it advances
	/// electionLocale.index and tries again, up to one attempt per primary background. With 3
	/// backgrounds, if index 0 fails and index 1 loads, two attempts are made and the index stays
	/// at 1.
	/// </summary>
	public void LoadCurrentBackgrounds()
	{
		int attemptsLeft = this.electionLocale.primaryBackgrounds.Count;
		Sprite primarySprite = null;
		Sprite secondarySprite = null;
		Sprite primaryLightsSprite = null;
		Sprite secondaryLightsSprite = null;
		string lightsSuffix = "-lights";
		while ((primarySprite == null || secondarySprite == null) && attemptsLeft > 0)
		{
			string primaryPath = ActiveScene.imagesPrefix + this.electionLocale.GetCurrentPrimaryBackground();
			string secondaryPath = ActiveScene.imagesPrefix + this.electionLocale.GetCurrentSecondaryBackground();
			primarySprite = BackendManager.instance.LoadAsset<Sprite>(primaryPath);
			secondarySprite = BackendManager.instance.LoadAsset<Sprite>(secondaryPath);
			// Lights sprites are optional overlays at the same path plus "-lights". A missing one
			// hides its lights image instead of failing the attempt.
			primaryLightsSprite = BackendManager.instance.LoadAsset<Sprite>(primaryPath + lightsSuffix);
			secondaryLightsSprite = BackendManager.instance.LoadAsset<Sprite>(secondaryPath + lightsSuffix);
			attemptsLeft--;
			if (primarySprite == null || secondarySprite == null)
			{
				this.electionLocale.index++;
			}
		}
		this.primaryBackground.sprite = primarySprite;
		this.primaryBackground.SetNativeSize();
		this.secondaryBackground.sprite = secondarySprite;
		this.secondaryBackground.SetNativeSize();
		if (primaryLightsSprite != null)
		{
			this.primaryBackgroundLights.gameObject.SetActive(true);
			this.primaryBackgroundLights.sprite = primaryLightsSprite;
			this.primaryBackgroundLights.SetNativeSize();
		}
		else
		{
			this.primaryBackgroundLights.gameObject.SetActive(false);
		}
		if (secondaryLightsSprite != null)
		{
			this.secondaryBackgroundLights.gameObject.SetActive(true);
			this.secondaryBackgroundLights.sprite = secondaryLightsSprite;
			this.secondaryBackgroundLights.SetNativeSize();
		}
		else
		{
			this.secondaryBackgroundLights.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the running mate for duration seconds, then hides it. The coroutine also waits out the
	/// hide tween.
	/// </summary>
	public void ActivateRunningMateAbility(float duration)
	{
		base.StartCoroutine(this._RunningMateAbility(duration));
	}

	private IEnumerator _RunningMateAbility(float duration)
	{
		this.ActivateRunningMate();
		yield return new WaitForSeconds(duration);
		float hideDuration = this.DeactivateRunningMate();
		yield return new WaitForSeconds(hideDuration);
		yield break;
	}

	/// <summary>
	/// The appear config must be built before the scale is shrunk, because SideCharacterAppearTween
	/// tweens toward whatever scale it reads.
	/// </summary>
	private void ActivateRunningMate()
	{
		float showDuration = 0.2f;
		if (this.runningMate != null)
		{
			this.runningMate.gameObject.SetActive(true);
			RectTransform rectTransform = this.runningMate.transform as RectTransform;
			Vector3 shrunkScale = this.ShrunkScale(rectTransform);
			GoTweenConfig config = this.SideCharacterAppearTween(rectTransform);
			rectTransform.localScale = shrunkScale;
			config.onComplete((AbstractGoTween x) => {
				this.runningMate.TalkInfinitely();
			});
			Go.to(rectTransform, showDuration, config);
		}
	}

	/// <summary>
	/// The scale is captured before hiding and restored once hidden, so the next
	/// ActivateRunningMate reads the full scale. Returns the hide time for the coroutine to wait
	/// on.
	/// </summary>
	private float DeactivateRunningMate()
	{
		float hideDuration = 0.2f;
		if (this.runningMate != null)
		{
			this.runningMate.StopAllAnimation();
			RectTransform rectTransform = this.runningMate.transform as RectTransform;
			Vector3 startScale = this.runningMate.transform.localScale;
			GoTweenConfig config = this.SideCharacterDisappearTween(rectTransform);
			config.onComplete((AbstractGoTween x) => {
				this.runningMate.gameObject.SetActive(false);
				this.runningMate.transform.localScale = startScale;
			});
			Go.to(rectTransform, hideDuration, config);
		}
		return hideDuration;
	}

	/// <summary>
	/// Forwards to GameController.LerpAlpha, passing 0 for its last argument.
	/// </summary>
	public IEnumerator LerpAlpha(GameObject obj, float aFrom, float aTo, float duration = 1f)
	{
		return GameController.instance.LerpAlpha(obj, aFrom, aTo, duration, 0f);
	}

	/// <summary>
	/// Endless loop that swaps the stage-left cameo among staff the player owns. Each cycle picks a
	/// task, builds its character from an InvestmentScene resource, shrinks the old cameo away,
	/// waits delay, grows the new one in, and keeps it for lifetime. Waits use game time scaled by
	/// kSpeedupFactor during speedup, so a 5 s lifetime lasts 2.5 s.
	/// </summary>
	public IEnumerator CameoRoutine()
	{
		float defaultLifetime = 5f;
		float defaultDelay = 0.05f;
		float elapsed = 0f;
		float delay = 0f;
		float lifetime = 0f;
		InvestmentScene scene = null;
		bool cameoActive = false;
		for (; ; )
		{
			delay = defaultDelay;
			lifetime = defaultLifetime;
			List<PassiveTask> ownedRandoms = new List<PassiveTask>(TaskManager.instance.ownedPassives);
			// With no owned staff the current cameo is made transparent, and ownership is checked
			// again each second.
			if (ownedRandoms.Count == 0)
			{
				if (this.cameoStageLeft != null)
				{
					this.cameoStageLeft.GetComponent<CanvasGroup>().alpha = 0f;
				}
				yield return new WaitForSeconds(1f);
			}
			else
			{
				// With a single owned task, its cameo stays on stage once shown, checked every 0.5
				// s. It first appears after 0.2 s, or at once if it was just bought.
				if (ownedRandoms.Count == 1)
				{
					if (cameoActive)
					{
						yield return new WaitForSeconds(0.5f);
						continue;
					}
					delay = ((this.newlyPurchasedStaff == null) ? 0.2f : 0f);
				}
				else if (this.showingCameo != null && this.newlyPurchasedStaff == null)
				{
					// With several tasks, the one on stage is removed from the candidates so the
					// next pick differs, unless a new purchase must be shown.
					for (int k = 0; k < ownedRandoms.Count; k++)
					{
						if (ownedRandoms[k].image.Equals(this.showingCameo))
						{
							ownedRandoms.RemoveAt(k);
							break;
						}
					}
				}
				scene = null;
				PassiveTask randomTask = null;
				int attempts = 0;
				// A just-bought staff member is shown first, and the identifier is cleared so it
				// is shown once.
				if (this.newlyPurchasedStaff != null)
				{
					for (int j = 0; j < ownedRandoms.Count; j++)
					{
						if (ownedRandoms[j].identifier.Equals(this.newlyPurchasedStaff))
						{
							randomTask = ownedRandoms[j];
							this.newlyPurchasedStaff = null;
							break;
						}
					}
					scene = Resources.Load<InvestmentScene>(randomTask.image);
				}
				else
				{
					// Retries the random pick, up to 20 tries, while its resource fails to load
					// and more than one candidate remains.
					do
					{
						randomTask = ownedRandoms.GetRandom<PassiveTask>();
						scene = Resources.Load<InvestmentScene>(randomTask.image);
						attempts++;
					}
					while (ownedRandoms.Count > 1 && ((this.showingCameo == null || !this.showingCameo.Equals(randomTask.image)) && scene == null && attempts < 20));
					if (attempts >= 20)
					{
						Debug.LogWarning("Reached max attempts trying to pick random cameo");
					}
				}
				this.showingCameo = randomTask.image;
				scene = Instantiate<InvestmentScene>(scene);
				// The new character takes the old one's parent, position, anchors, offsets and
				// scale, so it occupies the same slot.
				SceneCharacter oldCameo = this.cameoStageLeft;
				RectTransform parent = this.cameoStageLeft.transform.parent as RectTransform;
				Vector2 cameoLeftPosition = this.cameoStageLeft.transform.localPosition;
				this.cameoStageLeft = scene.CreatePerson(cameoLeftPosition, parent);
				this.cameoStageLeft.gameObject.AddComponent<CanvasGroup>();
				this.cameoStageLeft.GetComponent<CanvasGroup>().alpha = 0f;
				RectTransform cameoRect = this.cameoStageLeft.rectTransform;
				cameoRect.anchorMin = oldCameo.rectTransform.anchorMin;
				cameoRect.anchorMax = oldCameo.rectTransform.anchorMax;
				cameoRect.offsetMin = oldCameo.rectTransform.offsetMin;
				cameoRect.offsetMax = oldCameo.rectTransform.offsetMax;
				cameoRect.localScale = oldCameo.rectTransform.localScale;
				if (this.speedupActive)
				{
					this.cameoStageLeft.SetTimeScale(ActiveScene.kSpeedupFactor);
				}
				else
				{
					this.cameoStageLeft.SetTimeScale(1f);
				}
				// Only the temporary InvestmentScene instance is destroyed here; the character
				// created from it stays.
				UnityEngine.Object.Destroy(scene.gameObject);
				cameoActive = false;
				// The old cameo shrinks over 0.2 s and is destroyed when its tween ends.
				GoTweenConfig disappear = this.SideCharacterDisappearTween(oldCameo.rectTransform);
				disappear.onComplete(delegate(AbstractGoTween x)
				{
					UnityEngine.Object.Destroy(oldCameo.gameObject);
					oldCameo = null;
				});
				Go.to(oldCameo.rectTransform, 0.2f, disappear);
				elapsed = 0f;
				// The new cameo stays transparent during this wait, while the old one shrinks.
				while (elapsed < delay)
				{
					elapsed += Time.deltaTime * ((this.speedupActive) ? ActiveScene.kSpeedupFactor : 1f);
					yield return null;
				}
				GoTweenConfig appear = this.SideCharacterAppearTween(cameoRect);
				cameoRect.localScale = this.ShrunkScale(cameoRect);
				this.cameoStageLeft.GetComponent<CanvasGroup>().alpha = 1f;
				Go.to(cameoRect, 0.2f, appear);
				cameoActive = true;
				elapsed = 0f;
				// A purchase made during the lifetime ends it early once at least 1 s has passed,
				// so the new staff member appears quickly.
				while (elapsed < lifetime)
				{
					elapsed += Time.deltaTime * ((this.speedupActive) ? ActiveScene.kSpeedupFactor : 1f);
					if (this.newlyPurchasedStaff != null)
					{
						if (elapsed > 1f)
						{
							break;
						}
					}
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Tweens to the scale the transform has when this is called, with ElasticIn easing. Callers
	/// read it first and then set ShrunkScale.
	/// </summary>
	public GoTweenConfig SideCharacterAppearTween(RectTransform trans)
	{
		Vector3 localScale = trans.localScale;
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.scale(localScale, false);
		goTweenConfig.setEaseType(GoEaseType.ElasticIn);
		return goTweenConfig;
	}

	/// <summary>
	/// 60% of the width and almost no height, keeping z. For (1, 1, 1) it returns (0.6, 0.001, 1).
	/// </summary>
	public Vector3 ShrunkScale(RectTransform trans)
	{
		return new Vector3(trans.localScale.x * 0.6f, 0.001f, trans.localScale.z);
	}

	/// <summary>
	/// Tweens to ShrunkScale of the current scale, with the same ElasticIn easing as the appear
	/// tween.
	/// </summary>
	public GoTweenConfig SideCharacterDisappearTween(RectTransform trans)
	{
		Vector3 shrunkScale = this.ShrunkScale(trans);
		GoTweenConfig goTweenConfig = new GoTweenConfig();
		goTweenConfig.scale(shrunkScale, false);
		goTweenConfig.setEaseType(GoEaseType.ElasticIn);
		return goTweenConfig;
	}

	/// <summary>
	/// Starts the celebration: fireworks, full excitement for standing members, the cat on fire
	/// with its rocket flight, and no new bloops.
	/// </summary>
	public void RetirementCelebrationStart()
	{
		// Started by name because StopAllFireworks stops it by name, and Unity's
		// StopCoroutine(string) only stops coroutines started with a string.
		base.StartCoroutine("FireworksOutForCatrambe");
		for (int i = 0; i < this.standingAudienceMembers.Count; i++)
		{
			AudienceMember audienceMember = this.standingAudienceMembers[i];
			audienceMember.ForceExcitement(100f);
		}
		this.cat.OnFireInfinitely();
		base.StartCoroutine(this.CatRocketRoutine());
		this.DisableBlooping();
	}

	/// <summary>
	/// Reverses RetirementCelebrationStart, except CatRocketRoutine, which runs to its own end.
	/// </summary>
	public void RetirementCelebrationEnd()
	{
		this.StopAllFireworks();
		for (int i = 0; i < this.standingAudienceMembers.Count; i++)
		{
			AudienceMember audienceMember = this.standingAudienceMembers[i];
			audienceMember.CancelForcedEmotions();
		}
		this.cat.IdleInfinitely();
		this.EnableBlooping();
	}

	/// <summary>
	/// Puts a flipped copy of the back pyro behind the cat as a flame. Over 1.5 s both rise 60
	/// units while swaying 7 units; sin(10πt) gives five sways. Over the next 0.5 s they climb one
	/// scene height. After a 1.5 s pause the cat snaps back.
	/// </summary>
	public IEnumerator CatRocketRoutine()
	{
		float elapsed = 0f;
		float warmUpDuration = 1.5f;
		float takeoffDuration = 0.5f;
		SkeletonGraphic rocketFuel = Instantiate<SkeletonGraphic>(this.onFirePyroBack);
		RectTransform rocketTrans = rocketFuel.rectTransform;
		rocketFuel.gameObject.SetActive(true);
		rocketTrans.SetParent(this.cat.transform.parent, false);
		rocketTrans.SetAsFirstSibling();
		// A negative y scale turns the copied flame upside down.
		rocketFuel.rectTransform.localScale = new Vector3(rocketFuel.rectTransform.localScale.x, rocketFuel.rectTransform.localScale.y * -1f);
		this.ResetAndStartAnimation(rocketFuel, "back");
		Vector2 rocketStartPosition = new Vector2(0f, -60f);
		RectTransform catTrans = this.cat.transform as RectTransform;
		Vector2 catStartPosition = catTrans.anchoredPosition;
		float raiseUp = 60f;
		float waver = 7f;
		// At t = 0.5 the cat sits 30 units up, and its sway offset 7·sin(5π) is 0.
		while (elapsed < warmUpDuration)
		{
			float t = elapsed / warmUpDuration;
			catTrans.anchoredPosition = new Vector2(catStartPosition.x + waver * Mathf.Sin(10f * t * Mathf.PI), catStartPosition.y + t * raiseUp);
			rocketTrans.anchoredPosition = new Vector2(rocketStartPosition.x + waver * Mathf.Sin(10f * t * Mathf.PI), rocketStartPosition.y + t * raiseUp);
			elapsed += Time.deltaTime;
			yield return null;
		}
		RectTransform sceneRect = base.transform as RectTransform;
		float rocketHeight = sceneRect.rect.height;
		elapsed = 0f;
		// Takeoff positions are measured from the starting positions again, not from the end of
		// the warm-up.
		while (elapsed < takeoffDuration)
		{
			float t = elapsed / takeoffDuration;
			catTrans.anchoredPosition = new Vector2(catStartPosition.x, catStartPosition.y + t * rocketHeight);
			rocketTrans.anchoredPosition = new Vector2(rocketStartPosition.x, rocketStartPosition.y + t * rocketHeight);
			elapsed += Time.deltaTime;
			yield return null;
		}
		// The flame is destroyed at the end of the climb; the cat stays off screen for 1.5 s
		// before it returns.
		UnityEngine.Object.Destroy(rocketFuel.gameObject);
		yield return new WaitForSeconds(1.5f);
		catTrans.anchoredPosition = catStartPosition;
		yield break;
	}

	/// <summary>
	/// Polls every 0.1 s. It starts the looping power_up animation when any ability is active and
	/// stops and hides it when none is. It uses the list reference read once at the start.
	/// </summary>
	private IEnumerator AbilityPyrotechnicsRoutine()
	{
		List<Ability> activeAbilities = AbilityManager.instance.activeAbilities;
		for (; ; )
		{
			if (activeAbilities.Count > 0 && !this.abilityActivePyro.isActiveAndEnabled)
			{
				this.abilityActivePyro.gameObject.SetActive(true);
				this.ResetAndStartAnimation(this.abilityActivePyro, "power_up");
			}
			else if (this.abilityActivePyro.isActiveAndEnabled && activeAbilities.Count == 0)
			{
				this.StopAnimation(this.abilityActivePyro);
				this.abilityActivePyro.gameObject.SetActive(false);
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}

	/// <summary>
	/// Every 0.25 s, if no on-fire routine is running and click time has reached the threshold,
	/// starts one and plays one of three cheers. Progress up to 0.33 plays cheer 1, up to 0.66
	/// cheer 2, and above that cheer 3; for example, 0.5 gives cheer 2.
	/// </summary>
	private IEnumerator MonitorOnFireRoutine()
	{
		for (; ; )
		{
			// Read on every tick, so a changed constant takes effect on the next check.
			double onFireThreshold = BoostManager.instance.GetConstantValue("on_fire_threshold", 5.0);
			if (this.fireCoroutine == null && GameController.instance.secondsClicking >= onFireThreshold)
			{
				this.fireCoroutine = base.StartCoroutine(this.OnFirePyrotechnicsRoutine());
				double crowdProgress = this.LocaleProgress();
				if (crowdProgress <= 0.33)
				{
					AudioManager.instance.PlaySound(AudioManager.instance.crowdCheer1, AudioChannels.CrowdOverlayAudioChannel, false, false, 1f);
				}
				else if (crowdProgress <= 0.66)
				{
					AudioManager.instance.PlaySound(AudioManager.instance.crowdCheer2, AudioChannels.CrowdOverlayAudioChannel, false, false, 1f);
				}
				else
				{
					AudioManager.instance.PlaySound(AudioManager.instance.crowdCheer3, AudioChannels.CrowdOverlayAudioChannel, false, false, 1f);
				}
			}
			yield return new WaitForSeconds(0.25f);
		}
		yield break;
	}

	/// <summary>
	/// Plays the on-fire intro, then launches fireworks while click time stays at or above the
	/// threshold, then plays the outro and hides both pyros. The field is cleared at the end so
	/// MonitorOnFireRoutine can start it again.
	/// </summary>
	private IEnumerator OnFirePyrotechnicsRoutine()
	{
		double onFireThreshold = BoostManager.instance.GetConstantValue("on_fire_threshold", 5.0);
		this.onFirePyroBack.gameObject.SetActive(true);
		this.onFirePyroFront.gameObject.SetActive(true);
		this.ResetAndStartAnimation(this.onFirePyroBack, "back");
		this.ResetAndStartAnimation(this.onFirePyroFront, "front-1");
		yield return new WaitForSeconds(0.2f);
		this.ResetAndStartAnimation(this.onFirePyroFront, "front-2");
		float fireworkWait = 2f;
		float interval = 0.15f;
		// The first firework comes after 14 ticks of 0.15 s (2.1 s, when 2 − 2.1 ≤ 0). Resetting
		// the wait to one interval then fires one every tick. The loop condition is checked after
		// each tick, so at least one tick runs.
		do
		{
			yield return new WaitForSeconds(interval);
			fireworkWait -= interval;
			if (fireworkWait <= 0f)
			{
				this.AddFirework();
				fireworkWait = interval;
			}
		}
		while (GameController.instance.secondsClicking >= onFireThreshold);
		// front-3 plays for 0.2 s before both pyros stop and hide.
		this.ResetAndStartAnimation(this.onFirePyroFront, "front-3");
		yield return new WaitForSeconds(0.2f);
		this.StopAnimation(this.onFirePyroBack);
		this.StopAnimation(this.onFirePyroFront);
		this.onFirePyroBack.gameObject.SetActive(false);
		this.onFirePyroFront.gameObject.SetActive(false);
		// StopAllFireworks clears the field itself when it stops this routine before it gets here.
		this.fireCoroutine = null;
		yield break;
	}

	/// <summary>
	/// Clears every track, then loops the named animation on track 0. A null AnimationState is
	/// skipped.
	/// </summary>
	private void ResetAndStartAnimation(SkeletonGraphic obj, string animation)
	{
		Spine.AnimationState animationState = obj.AnimationState;
		if (animationState != null)
		{
			animationState.ClearTracks();
			animationState.SetAnimation(0, animation, true);
		}
	}

	private void StopAnimation(SkeletonGraphic obj)
	{
		Spine.AnimationState animationState = obj.AnimationState;
		if (animationState != null)
		{
			animationState.ClearTracks();
		}
	}

	/// <summary>
	/// Reuses a pooled firework if one exists, otherwise creates one under fireworksLayer. It gives
	/// it the next skin and a random tint, places it at a random point in the layer, and plays it.
	/// </summary>
	private void AddFirework()
	{
		SkeletonGraphic skeletonGraphic;
		if (this.fireworkPool.Count > 0)
		{
			skeletonGraphic = this.fireworkPool.Pop(0);
		}
		else
		{
			skeletonGraphic = Instantiate<SkeletonGraphic>(this.fireworkPrefab);
			skeletonGraphic.rectTransform.SetParent(this.fireworksLayer, false);
		}
		skeletonGraphic.gameObject.SetActive(true);
		// Skins are used in turn and reshuffled after all three are used. The list and index are
		// static, so every ActiveScene shares one rotation.
		if (ActiveScene.fireworkIndex >= ActiveScene.fireworkTypes.Count)
		{
			ActiveScene.fireworkTypes.Shuffle<string>();
			ActiveScene.fireworkIndex = 0;
		}
		skeletonGraphic.Skeleton.SetSkin(ActiveScene.fireworkTypes[ActiveScene.fireworkIndex++]);
		skeletonGraphic.Skeleton.SetToSetupPose();
		Color random = this.fireworkColors.GetRandom<Color>();
		// Slots "1-outer" through "5-outer" all get the same random colour; slots the skin lacks
		// are skipped.
		for (int i = 1; i <= 5; i++)
		{
			Spine.Slot slot = skeletonGraphic.Skeleton.FindSlot(string.Empty + i + "-outer");
			if (slot != null)
			{
				slot.SetColor(random);
			}
		}
		// Random point within half the layer's width and height around its local origin.
		skeletonGraphic.rectTransform.localPosition = new Vector3(UnityEngine.Random.Range(-this.fireworksLayer.rect.width * 0.5f, this.fireworksLayer.rect.width * 0.5f), UnityEngine.Random.Range(-this.fireworksLayer.rect.height * 0.5f, this.fireworksLayer.rect.height * 0.5f));
		// Half the time the x scale is negated. Pooled fireworks keep their scale, so a reused one
		// toggles orientation rather than resetting.
		if (UnityEngine.Random.Range(0, 2) == 0)
		{
			skeletonGraphic.rectTransform.localScale = new Vector3(skeletonGraphic.rectTransform.localScale.x * -1f, skeletonGraphic.rectTransform.localScale.y, skeletonGraphic.rectTransform.localScale.z);
		}
		base.StartCoroutine(this.FireworkCoroutine(skeletonGraphic));
	}

	/// <summary>
	/// Plays once, and after 0.7 s deactivates the firework and returns it to the pool.
	/// StopAllFireworks does not stop these, so launched fireworks still finish.
	/// </summary>
	private IEnumerator FireworkCoroutine(SkeletonGraphic firework)
	{
		firework.AnimationState.ClearTracks();
		firework.AnimationState.SetAnimation(0, "firework", false);
		yield return new WaitForSeconds(0.7f);
		firework.gameObject.SetActive(false);
		this.fireworkPool.Add(firework);
		yield break;
	}

	/// <summary>
	/// One firework every 0.1 s until StopAllFireworks stops it by name.
	/// </summary>
	private IEnumerator FireworksOutForCatrambe()
	{
		this.onFirePyroFront.gameObject.SetActive(true);
		this.ResetAndStartAnimation(this.onFirePyroFront, "front-2");
		for (; ; )
		{
			this.AddFirework();
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}

	/// <summary>
	/// Stops every pyro animation and hides the on-fire pyros. It also clears fireCoroutine so
	/// MonitorOnFireRoutine can start again.
	/// </summary>
	private void StopAllFireworks()
	{
		this.StopAnimation(this.abilityActivePyro);
		this.StopAnimation(this.onFirePyroBack);
		this.StopAnimation(this.onFirePyroFront);
		this.onFirePyroBack.gameObject.SetActive(false);
		this.onFirePyroFront.gameObject.SetActive(false);
		if (this.fireCoroutine != null)
		{
			base.StopCoroutine(this.fireCoroutine);
			this.fireCoroutine = null;
		}
		base.StopCoroutine("FireworksOutForCatrambe");
	}

	/// <summary>
	/// Makes every sky image transparent through its CanvasRenderer; SetTimeOfDay fades them in
	/// later.
	/// </summary>
	public void InitializeSky()
	{
		for (int i = 0; i < this.skyImages.Count; i++)
		{
			Image image = this.skyImages[i];
			image.GetComponent<CanvasRenderer>().SetAlpha(0f);
		}
	}

	/// <summary>
	/// Fades between sky images in 3-hour segments and blends the background and cloud colours with
	/// them. It also fades the stars, switches the lights overlays and turns the sun.
	/// </summary>
	private void SetTimeOfDay(float militaryTime)
	{
		militaryTime %= 24f;
		Image last = this.skyImages.GetLast<Image>();
		// Before noon the images run in list order, unflipped, and only the first stays opaque.
		// From noon on, the order is reversed, the images are mirrored horizontally, and the last
		// stays opaque. The last image's sibling index shows which half is set up, so the reorder
		// runs only when the half changes.
		if (militaryTime < 12f && last.transform.GetSiblingIndex() != this.skyImages.Count - 1)
		{
			for (int i = 0; i < this.skyImages.Count; i++)
			{
				Image image = this.skyImages[i];
				image.transform.SetSiblingIndex(i);
				image.transform.localScale = Vector3.one;
				if (i != 0)
				{
					image.GetComponent<CanvasRenderer>().SetAlpha(0f);
				}
			}
		}
		else if (militaryTime >= 12f && last.transform.GetSiblingIndex() != 0)
		{
			// In the afternoon the list is walked in reverse: the last image goes to the bottom
			// and stays visible, and the rest are hidden until their segment fades them in.
			for (int j = 0; j < this.skyImages.Count; j++)
			{
				Image image = this.skyImages[j];
				image.transform.SetSiblingIndex(this.skyImages.Count - j - 1);
				image.transform.localScale = new Vector3(-1f, 1f, 1f);
				if (j != this.skyImages.Count - 1)
				{
					image.GetComponent<CanvasRenderer>().SetAlpha(0f);
				}
			}
		}

		List<float> hourBoundaries = new List<float>
		{
			0f,
			3f,
			6f,
			9f,
			12f,
			15f,
			18f,
			21f,
			24f
		};
		// Segment bounds are strict, so a time exactly on a boundary such as 9.0 matches no
		// segment and leaves the images and colours as they were.
		for (int k = 0; k < hourBoundaries.Count - 1; k++)
		{
			if (hourBoundaries[k] < militaryTime && militaryTime < hourBoundaries[k + 1])
			{
				int fromIndex;
				int toIndex;
				// Before the last image the fade runs forward, from k to k + 1. Otherwise it runs
				// back through the list. With 5 images, the 12–15 segment goes from 4 to 3 and the
				// 21–24 segment from 1 to 0.
				if (k < this.skyImages.Count - 1)
				{
					fromIndex = k;
					toIndex = k + 1;
				}
				else
				{
					// The mirrored indices assume there are at most as many sky images as
					// boundaries, and that the colour lists have at least as many entries as the
					// sky images. Otherwise fromIndex or toIndex runs past the lists.
					fromIndex = hourBoundaries.Count - k - 1;
					toIndex = hourBoundaries.Count - k - 2;
				}
				Image fromImage = this.skyImages[fromIndex];
				Image toImage = this.skyImages[toIndex];
				// Holds of 0.02 h at each end of a segment snap fully to the from or to colours.
				float holdHours = 0.02f;
				float hoursIntoSegment = militaryTime - hourBoundaries[k];
				float fromAlpha = 1f;
				float alpha;
				// Colours snap to the from index while alpha is 0 for the first 0.02 h.
				if (hoursIntoSegment < holdHours)
				{
					alpha = 0f;
					primaryBackground.color = this.backgroundColors[fromIndex];
					secondaryBackground.color = this.backgroundColors[fromIndex];
					primaryClouds.color = this.primaryCloudColors[fromIndex];
					secondaryClouds.color = this.secondaryCloudColors[fromIndex];
				}
				else if (hoursIntoSegment > hourBoundaries[k + 1] - hourBoundaries[k] - holdHours)
				{
					fromAlpha = 0f;
					alpha = 1f;
					primaryBackground.color = this.backgroundColors[toIndex];
					secondaryBackground.color = this.backgroundColors[toIndex];
                    primaryClouds.color = this.primaryCloudColors[toIndex];
					secondaryClouds.color = this.secondaryCloudColors[toIndex];
				}
				else
				{
					float segmentHours = hourBoundaries[k + 1] - hourBoundaries[k];
					// The blend runs across the segment minus both holds. At 7.5 h in the 6–9
					// segment, t is (1.5 − 0.02) / (3 − 0.04) = 0.5, so the incoming image is half
					// opaque and colours sit halfway.
					float t = (hoursIntoSegment - holdHours) / (segmentHours - 2f * holdHours);
					alpha = Mathf.Lerp(0f, 1f, t);
					primaryBackground.color = Color.Lerp(this.backgroundColors[fromIndex], this.backgroundColors[toIndex], t);
					secondaryBackground.color = Color.Lerp(this.backgroundColors[fromIndex], this.backgroundColors[toIndex], t);
					primaryClouds.color = Color.Lerp(this.primaryCloudColors[fromIndex], this.primaryCloudColors[toIndex], t);
					secondaryClouds.color = Color.Lerp(this.secondaryCloudColors[fromIndex], this.secondaryCloudColors[toIndex], t);
				}
				fromImage.GetComponent<CanvasRenderer>().SetAlpha(fromAlpha);
				toImage.GetComponent<CanvasRenderer>().SetAlpha(alpha);
				break;
			}
		}
		// Stars are fully shown before 3 h and after 21 h, fade out from 3 to 6 h and in from 18
		// to 21 h, and are hidden from 6 to 18 h. At 4.5 h the alpha is (6 − 4.5) / 3 = 0.5.
		float starAlpha = 0f;
		if (militaryTime < hourBoundaries[1] || militaryTime > hourBoundaries[7])
		{
			starAlpha = 1f;
		}
		else if (militaryTime < hourBoundaries[2])
		{
			starAlpha = (hourBoundaries[2] - militaryTime) / (hourBoundaries[2] - hourBoundaries[1]);
		}
		else if (militaryTime > hourBoundaries[6])
		{
			starAlpha = (militaryTime - hourBoundaries[6]) / (hourBoundaries[7] - hourBoundaries[6]);
		}
		this.starLayer.GetComponent<CanvasRenderer>().SetAlpha(starAlpha);
		// Lights switch fully on or off. The primary lights switch when star alpha crosses 0.1 and
		// the secondary lights at 0.15, so the secondary lights come on later at dusk and go off
		// sooner at dawn.
		if (this.primaryBackgroundLights.isActiveAndEnabled)
		{
			CanvasRenderer primaryLightsRenderer = this.primaryBackgroundLights.GetComponent<CanvasRenderer>();
			if (starAlpha > 0.1f && primaryLightsRenderer.GetAlpha() != 1f)
			{
				primaryLightsRenderer.SetAlpha(1f);
			}
			else if (starAlpha <= 0.1f && primaryLightsRenderer.GetAlpha() != 0f)
			{
				primaryLightsRenderer.SetAlpha(0f);
			}
		}
		if (this.secondaryBackgroundLights.isActiveAndEnabled)
		{
			CanvasRenderer secondaryLightsRenderer = this.secondaryBackgroundLights.GetComponent<CanvasRenderer>();
			if (starAlpha > 0.15f && secondaryLightsRenderer.GetAlpha() != 1f)
			{
				secondaryLightsRenderer.SetAlpha(1f);
			}
			else if (starAlpha <= 0.15f && secondaryLightsRenderer.GetAlpha() != 0f)
			{
				secondaryLightsRenderer.SetAlpha(0f);
			}
		}
		// Turns the sun's parent: 180° at 0 h, 90° at 6 h, 0° at noon and −90° at 18 h.
		this.sun.transform.parent.localRotation = Quaternion.Euler(0f, 0f, 180f - militaryTime / 24f * 360f);
	}

	/// <summary>
	/// Starts at a random whole hour and advances 24 hours every 180 seconds, or every 12 seconds
	/// under the 15× speedup. The value wraps at 24.
	/// </summary>
	private IEnumerator PassingOfTimeRoutine()
	{
		// The int overload of Random.Range excludes the maximum, so the start hour is 0 through
		// 23.
		float randomTimeOfDay = UnityEngine.Random.Range(0, 24);
		// Players with under 60 seconds played start at 9.
		if (AchievementManager.instance.GetRecord("seconds_played") < 60.0)
		{
			randomTimeOfDay = 9;
		}
		this.TimeOfDay = randomTimeOfDay;
		float fullRotation = 180f;
		for (; ; )
		{
			float speedup = 1f;
			if (this.speedupActive)
			{
				speedup = 15f;
			}
			// Hours per second: 24/180 is about 0.133, so a 60 fps frame adds about 0.0022 h.
			float adjustment = 24f * speedup / fullRotation;
			this.TimeOfDay = (this.TimeOfDay + Time.deltaTime * adjustment) % 24f;
			yield return null;
		}
		yield break;
	}

	public const float audiencePlotExpansion = 0.3f;

	/// <summary>
	/// Floor used by ExpectedAudienceSize, so at least this many members are on stage even with no
	/// progress.
	/// </summary>
	public const int minAudienceSize = 5;

	public const string imagesPrefix = "Images/Backgrounds/";

	public const string stageImagesPrefix = "Images/Backgrounds/Decorations/";

	/// <summary>
	/// Distance hidden layers drop below their resting position. The Start parking, the hide tweens
	/// and the neutral offsets of the show tweens all use it, so they stay in step.
	/// </summary>
	private const float kHideUnderStageHeight = 520f;

	/// <summary>
	/// Time scale for cameo characters and cameo timers during speedup. Clouds and the time of day
	/// use their own speedup values.
	/// </summary>
	private const float kSpeedupFactor = 2f;

	public Image background;

	public Image primaryBackground;

	public Image secondaryBackground;

	public Image primaryBackgroundLights;

	public Image secondaryBackgroundLights;

	public RawImage primaryClouds;

	public Image secondaryClouds;

	public Image sun;

	public Image ground;

	public Image stage;

	public Image podium;

	public Image curtain;

	public Cat cat;

	public Cat runningMate;

	/// <summary>
	/// Ordered sky images for the day cycle. backgroundColors, primaryCloudColors and
	/// secondaryCloudColors are indexed by the same positions.
	/// </summary>
	public List<Image> skyImages;

	public RawImage starLayer;

	private float _timeOfDay;

	public List<Color> backgroundColors;

	public List<Color> primaryCloudColors;

	public List<Color> secondaryCloudColors;

	public RectTransform electionArea;

	public RectTransform rallyArea;

	public Image electionCatPodium;

	public Image electionDogPodium;

	public Cat electionCat;

	public OpponentObject opponentObj;

	/// <summary>
	/// Captured in Start and restored by transitions when the cat changes layers.
	/// </summary>
	private Vector3 rallyCatPosition;

	private Vector3 electionCatPosition;

	public AudienceMember audienceMemberPrefab;

	public RectTransform audienceArea;

	public RectTransform stageArea;

	public RectTransform balloonLayer;

	public RectTransform cameoContainer;

	/// <summary>
	/// Replaced on every cameo cycle by CameoRoutine, which destroys the previous character after
	/// it shrinks.
	/// </summary>
	public SceneCharacter cameoStageLeft;

	/// <summary>
	/// Image path of the task whose cameo is on stage, used to avoid repeating it.
	/// </summary>
	private string showingCameo;

	[NonSerialized]
	public List<Image> stageItems = new List<Image>();

	/// <summary>
	/// Indexed by TransferableLayers values, so both lists need an entry for each of the five
	/// values, in enum order.
	/// </summary>
	public List<RectTransform> transferableLayersRally;

	public List<RectTransform> transferableLayersElection;

	public RectTransform fireworksLayer;

	/// <summary>
	/// Inactive fireworks waiting to be reused; FireworkCoroutine adds to it and AddFirework takes
	/// from it.
	/// </summary>
	private List<SkeletonGraphic> fireworkPool = new List<SkeletonGraphic>();

	public SkeletonGraphic fireworkPrefab;

	private static List<string> fireworkTypes = new List<string>
	{
		"firework-cat",
		"firework-small",
		"firework-large"
	};

	private static int fireworkIndex = 0;

	public List<Color> fireworkColors;

	private bool speedupActive;

	private bool bloopingDisabled;

	/// <summary>
	/// Identifier of staff just bought, set by the purchase subscription in Start and cleared by
	/// CameoRoutine once shown.
	/// </summary>
	[NonSerialized]
	private string newlyPurchasedStaff;

	/// <summary>
	/// Members indexed [column][row]; row 0 is the row nearest the stage.
	/// </summary>
	private List<List<AudienceMember>> audiencePlotColumns = new List<List<AudienceMember>>();

	/// <summary>
	/// Members who finished walking in and have not been removed. Bloops and celebrations use only
	/// these.
	/// </summary>
	private List<AudienceMember> standingAudienceMembers = new List<AudienceMember>();

	/// <summary>
	/// True from the start of TransitionToNextScene until the secondary chain completes.
	/// </summary>
	[NonSerialized]
	public bool transitioning;

	/// <summary>
	/// Column order that ProvideRandomAudienceMember walks through, together with
	/// columnShuffleIndex.
	/// </summary>
	[NonSerialized]
	public List<int> columnShuffle;

	private int columnShuffleIndex;

	private GoTweenChain _primaryChain;

	private GoTweenChain _secondaryChain;

	private GoTweenChain _electionChain;

	private float plotWidth;

	private float plotHeight;

	private int numRows;

	private int numColumns;

	/// <summary>
	/// Counts members sent in minus members removed, including those still walking in, so it can
	/// exceed the standing count.
	/// </summary>
	private int audienceSize;

	private GoTween curtainTween;

	/// <summary>
	/// Resting position read in Start; SetCurtain places the curtain relative to it.
	/// </summary>
	private Vector2 curtainOrigin;

	public SkeletonGraphic onFirePyroBack;

	public SkeletonGraphic onFirePyroFront;

	public SkeletonGraphic abilityActivePyro;

	/// <summary>
	/// Non-null while OnFirePyrotechnicsRoutine runs; MonitorOnFireRoutine starts a new one only
	/// when it is null.
	/// </summary>
	public Coroutine fireCoroutine;

	private ElectionLocale electionLocale;

	/// <summary>
	/// Called with (true, false) once the old scene is hidden and the backgrounds are reloaded, and
	/// with (true, true) when the transition ends.
	/// </summary>
	public ActiveScene.TransitionCompleteDelegate OnTransitionComplete;

	/// <summary>
	/// Each value is an index into transferableLayersRally and transferableLayersElection.
	/// </summary>
	private enum TransferableLayers
	{
		PyroBack,
		PyroMiddle,
		Cameo,
		Cat,
		PyroFront
	}

	public delegate void TransitionCompleteDelegate(bool oldTownComplete, bool newTownComplete);
}
