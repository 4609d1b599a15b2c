/*
 * Runs the main game screen. It connects the scene's UI widgets to the game's singleton managers
 * and turns taps into vote icons that fly to the poll bar. It also runs each timed election as a
 * coroutine in which the opponent drains votes in bursts. Start computes the canvas-space
 * destinations that flying ClickIcons use and launches the periodic coroutines, and LateStart
 * fills in the gem, capital and menu targets one frame later. Many rewards are credited only when
 * their icon arrives. gemIcons and tokenIcons count icons still in flight so monitor loops can
 * slide the currency widgets in and out. OnBackButtonPressed works as a stack, so the most
 * recently opened dialog closes first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using IdleEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Singleton controller for the game screen. Start registers it with TaskManager.AddListener, and
/// the upgrade callbacks near the end of the class write to the news ticker.
/// </summary>
public class GameController : Singleton<GameController>, ITaskManagerListener {
	public const float minApprovalForSparkle = 0.6f;
	public delegate void BackButtonPressed();
	/// <summary>
	/// Dialogs append their close method here when they open. EscButtonPressed removes and invokes
	/// only the last one appended, so repeated back presses close dialogs in reverse order of
	/// opening.
	/// </summary>
	public BackButtonPressed OnBackButtonPressed;

	public const float ELECTION_TIME_VALUE = 5f;
    public const int CLICK_ICON_SORT = 3;
    public const int BALLOON_SORT = 4;
	/// <summary>
	/// Minimum gap in seconds between two accepted taps in Click. ElectionCoroutine also uses it as
	/// the spacing between queued icons, so at most one icon is released every 20 ms.
	/// </summary>
	private const float kTapThreshold = 0.02f;
	protected List<PoliticianLevel> _levels;

	protected ElectionLevel _electionLevel;
	protected ElectionLevel _nextElectionLevel;
	/// <summary>
	/// Extra multiplier on tap votes in PerformTap. IncreaseCheat multiplies it by ten on each
	/// call, so it goes 1, 10, 100 after two calls.
	/// </summary>
	protected double _cheatLevel = 1;

	public bool tapEnabled = true;

	public BottomMenu bottomMenu;
	public Canvas canvas;
	public GameObject basicTapEmitterPrefab;
	public GameObject specialTapEmitterPrefab;

	public Ability superTapAbility;
	public List<GameObject> basicTapPool;
	public List<GameObject> specialTapPool;

	public LocaleProgressWidget localeProgressWidget;
	public BalloonDialog balloonDialog;

	public Text votersLabel;
	public NewsFeed votersLabelInfo;
	public Image votersIcon;
	public Text votersPerSecondLabel;
	public BoostLabel voterBoostLabel;
	public Text votesPerTapLabel;
	public Task tapTask;

	public Text cashLabel;
	public Image cashIcon;
	public BoostLabel cashBoostLabel;
	public BoostLabel activeBoostLabel;

	private bool adAvailable;
	public SpinnerIcon politicalSpotIcon;

	public ElectionButton startElectionButton;

	public Text electionTimeLabel;
	/// <summary>
	/// Seconds left in the running election. EnterElectionMode sets it from the election_duration
	/// constant, and ElectionCoroutine subtracts Time.deltaTime from it every frame.
	/// </summary>
	public float electionTimeRemaining = 0;
	private bool _activeElection;
	private Coroutine timerBlinkRoutine;
	public ElectionFeedbackWidget electionFeedbackWidget;
	/// <summary>
	/// UpdateClickRate updates these once a second. secondsClicking counts consecutive seconds that
	/// had a tap in the previous second, secondsNotClicking counts consecutive seconds without one,
	/// and each resets the other to zero.
	/// </summary>
	public float secondsClicking = 0;
	public float secondsNotClicking = 0;
	/// <summary>
	/// Time.time of the last accepted tap and of the last pointer press. Click compares against
	/// both to drop duplicate taps and long holds.
	/// </summary>
	private float lastTap;
	private float lastClickDown;

	public GameObject confettiEmitter;
	public InvestmentDetailDialog investmentDetailDialog;

	public Cat cat;
	public Image background;
	public PollWidget pollWidget;
	public ProgressWidget progressWidget;

	public CashWidget cashWidget;
	public CurrencyWidget gemWidget;
	public CurrencyWidget prestigeTokenWidget;

	[System.NonSerialized]
	public Vector3 originalGemPosition;
	private GoTween _gemTween;
	private bool _gemWidgetShowing = false;
	[System.NonSerialized]
	public Vector3 originPrestigeTokenPosition;
	private GoTween _prestigeTokenTween;
	private bool _prestigeWidgetShowing = false;
	[System.NonSerialized]
	public List<ClickIcon> gemIcons = new List<ClickIcon>();
	[System.NonSerialized]
	public List<ClickIcon> tokenIcons = new List<ClickIcon>();

	/// <summary>
	/// Longest press, in seconds, that still counts as a tap. Start replaces the 1.5 default with
	/// tap_hold_threshold when that constant is positive.
	/// </summary>
	private float kTapHoldThreshold = 1.5f; 

    /// <summary>
    /// Starts as the zero vector, so LateStart's TransformPoint turns it into the podium's pivot.
    /// That point is expressed in balloon-layer space with z set to 0, and gift boxes drop onto it.
    /// </summary>
    private Vector3 _podiumLocation;

	public IdleCurrencyPopup idlePrefab;

	protected IdleCurrencyPopup activeIdlePopup;

	public EventPresent presentPrefab;

	public PrestigeDialog prestigePrefab;

	public NewEndorsementDialog newEndorsementDialogPreb;

	public EndorsementInfoDialog endorsementInfoDialogPrefab; 

	public EventButton newsButton;
	public EventButton debateButton;

	public GenericDialog genericDialogPrefab;

	public NewPromotionDialog newPromotionDialogPrefab;

	public SettingsMenu debugMenu;

	public AchievementList achievementList;

	public FriendList friendsList;

	public FriendListButton friendListButton;

	public LiveEventDialog liveEventsDialog;

	public Button liveEventsButton;

	public Button starterPackButton;

	public JoinLiveEventDialog joinEventDialog;

	public ActiveScene activeScene;

	public Transform iconLayer;

	public SelectCatWidget selectCatWidget;

	public CatCustomizationWidget catCustomizationWidget;

	public MessageSupportersDialog messageSupportersDialog;

	public SpinnerDialog spinnerDialog;

    public MessageDialog messageDialog;

	public StaffPromotionDialog staffPromotionDialog;

	public RetirementAnimationDialog retirementAnimationDialog;

	public CanvasGroup canvasButtonsGroup;

	public Button dailyRewardsButton;

	public DailyRewardsDialog dailyRewardsDialog;

	//OfferWall stuff
	private bool isOfferwallOpen;
	/// <summary>
	/// Gems redeemed from offers but not yet shown. They accumulate while the offer wall is open
	/// and are paid out together in one icon once it closes.
	/// </summary>
	private int pendingOfferGems;
	private Coroutine delayedOfferwallCheck;

	/// <summary>
	/// Wall-clock time of the last handled election-button tap. Taps within 0.6 s of it are
	/// ignored; otherwise a quick double tap would begin an election and immediately withdraw from
	/// it.
	/// </summary>
	private System.DateTime? lastElectionButtonTap = null;

	private Ability tapBoostAbility;

    public NewPositionDialog newPositionDialog;

	private AppRatingDialog appRatingDialog;

	private BackedPurchaseDialog backedPurchaseDialog;

	private PremiumSpeedupDialog premiumSpeedupDialog;

    /// <summary>
    /// PlayerPrefs key written when the player answers the legacy-save question. Once it exists,
    /// PresentStartupPopup no longer offers that question.
    /// </summary>
    private const string legacyPopupKey = "legacyPopup";

	/// <summary>
	/// Loads the politician level table before any Start runs. Each CSV row becomes a
	/// PoliticianLevel in file order, and GetActiveLevel scans that order from the end, so rows
	/// must be sorted by ascending level.
	/// </summary>
	protected override void Awake () {
		base.Awake ();

		_levels = new List<PoliticianLevel> ();

		CSVLoader.ReadCSVFromFile ("politician_levels", delegate(Dictionary<string, string> lineDict) {
			_levels.Add (new PoliticianLevel(int.Parse(lineDict["level"]), lineDict["name"], lineDict["image"], lineDict["news"]));
		});

		// Measuring from load time means the first tap is checked against the duplicate threshold
		// from the moment the scene appears.
		lastTap = Time.time;
	}

	/// <summary>
	/// Caches the current and next election levels, builds the stage for them and subscribes to
	/// manager events. It then computes the canvas-space targets used by vote, anti-vote and cash
	/// icons. The gem, capital, event-point and staff targets are left to LateStart, which runs one
	/// frame later.
	/// </summary>
	private void Start () {
        _electionLevel = Singleton<GameManager>.instance.CurrentElectionLevel();
        _nextElectionLevel = Singleton<GameManager>.instance.GetNextElectionLevel();

        progressWidget.SetElectionLevel(_nextElectionLevel, false);
        
		LoadCanvas();

		Singleton<GameManager>.instance.OnIdleCurrencyGained += IdleCurrencyGained;
		Singleton<GameManager>.instance.OnVoteFreezeChange += VoterFreezeChange;

		Singleton<TaskManager>.instance.OnPassiveTaskPerformed += TaskCompleted;
		Singleton<TaskManager>.instance.AddListener(this);

        // A missing or zero balloon_spawn_interval falls back to one balloon event every 10
        // seconds.
        double ballSpawnInterval = Singleton<BoostManager>.instance.GetConstantValue("balloon_spawn_interval", 0);
        if (ballSpawnInterval == 0)
        {
            ballSpawnInterval = 10.0;
        }

        float tapHoldThresh = (float) Singleton<BoostManager>.instance.GetConstantValue("tap_hold_threshold", 0);
        if (tapHoldThresh > 0)
        {
            kTapHoldThreshold = tapHoldThresh;
        }

        BalloonEvent balloonEvent = new BalloonEvent("Balloon", (float)ballSpawnInterval, BALLOON_SORT, activeScene.balloonLayer);
		Singleton<EventManager>.instance.AddEvent(balloonEvent);

		Singleton<EventManager>.instance.OnGameEventScheduled += EventScheduled;
		Singleton<EventManager>.instance.OnGameEventFinished += EventFinished;

		startElectionButton.ToggleElectionButton(true);
		// The same button starts an election or withdraws from the running one, depending on
		// _activeElection.
		startElectionButton.button.onClick.AddListener(() => {
			if(lastElectionButtonTap != null) {
				if(System.DateTime.Now.Subtract((System.DateTime)lastElectionButtonTap).TotalSeconds < 0.6) {
					return;
				}
			}
			if(_activeElection) {
                WithdrawFromElection();
			} else {
                Singleton<GameManager>.instance.BeginElection();
			}
			lastElectionButtonTap = System.DateTime.Now;
		});
		// The button stays hidden until GameManager reports AttemptedElection. EnterElectionMode
		// shows it once an election begins.
		startElectionButton.gameObject.SetActive(Singleton<GameManager>.instance.AttemptedElection);
		startElectionButton.button.interactable = true;

		electionTimeLabel.gameObject.SetActive(false);

		StartCoroutine(UpdateBoostLabels());

        politicalSpotIcon.gameObject.SetActive(false);
        SetupPoliticalSpotIcon();

		SetupOfferwall();

		StartCoroutine(_UpdateDailyRewardButton());

		// The invisible_hand ability decides the gold colouring in UpdateRateLabels. The friends
		// button needs all three conditions: a login, a finished supporters guide and a positive
		// friends_enabled constant.
		tapBoostAbility = Singleton<AbilityManager>.instance.GetAbility("invisible_hand");
		if(Singleton<BackendManager>.instance.loggedIn && Singleton<SupportersGuide>.instance.HasGuideFinished() && Singleton<BoostManager>.instance.GetConstantValue("friends_enabled", 0) > 0) {
			friendListButton.gameObject.SetActive(true);
		}

		//Calculate the vote destination depending on where the anti-votes are
		RectTransform rTrans = pollWidget.allBarsContainer;
		// Vote icons aim at the left edge of the poll bars container at its vertical centre. The
		// rect point goes through the container's parent into world space and then into canvas
		// space.
		Vector2 rLocalPos = new Vector2 (rTrans.rect.xMin, rTrans.rect.center.y);
		Vector3 rPos = rTrans.parent.TransformPoint (rLocalPos);
		rPos = canvas.transform.InverseTransformPoint (rPos);
		ClickIcon.voteDestination = rPos;

		//Antivote destination. They'll run into a wall, but that's ok
		rLocalPos = new Vector2 (rTrans.rect.xMax, rTrans.rect.center.y);
		// Same conversion for the right edge, where negative-vote icons head during an election.
		rPos = rTrans.parent.TransformPoint (rLocalPos);
		rPos = canvas.transform.InverseTransformPoint (rPos);
		ClickIcon.antiVoteDestination = rPos;

		RectTransform cashTrans = (cashIcon.transform as RectTransform);
		Vector3 cashPos = new Vector3 (cashTrans.localPosition.x, cashTrans.localPosition.y);
		// When the cash icon's pivot is off-centre, the point is shifted left by width × (pivotX −
		// 0.5) so icons aim at the icon's middle. For example, a 40-unit icon with pivot 1 moves
		// 20 units left.
		float cashPivotX = cashIcon.rectTransform.pivot.x;
		if (cashPivotX != 0.5) {
			float extraOffset = cashIcon.rectTransform.rect.width * (cashPivotX - 0.5f);
			cashPos += (Vector3.left * extraOffset);
		}
		// Cash is expressed in iconLayer space, the layer GetVoteIcon creates icons under.
		cashPos = cashTrans.parent.TransformPoint (cashPos);
		cashPos = this.iconLayer.InverseTransformPoint (cashPos);
		ClickIcon.cashDestination = cashPos;

		localeProgressWidget.cashIconOrigin = CatPosition ();

		List<ActiveTask> activeTasks = Singleton<TaskManager>.instance.activeTasks;
		// The first active task is the one taps perform. With no active tasks, tapTask stays unset
		// and UpdateRateLabels skips the votes-per-tap label.
		if (activeTasks != null && activeTasks.Count > 0) {
			tapTask = activeTasks [0];
		}

		activeScene.OnTransitionComplete += Singleton<GameManager> .instance.LocaleTransitionComplete;

		staffPromotionDialog.SetStaff (Singleton<TaskManager>.instance.passiveTasks);

		// UpdateClickRate, GemMonitor, PrestigeTokenMonitor and UpdateMainUIRoutine loop forever.
		// LateStart resumes once, on the next frame.
		StartCoroutine (UpdateClickRate ());
		StartCoroutine (LateStart ());
		StartCoroutine (GemMonitor ());
		StartCoroutine (PrestigeTokenMonitor ());

		StartCoroutine (UpdateMainUIRoutine ());

		// Runs after LoadCanvas because it divides by the stage height, which LoadCanvas has just
		// set from the stage sprite.
		AccountForScreenSize ();

        Singleton<GuideManager>.instance.GuideStart();

		Singleton<InventoryManager>.instance.ShowBackedPurchasePrompt += ShowBackedPurchasePrompt;

		PresentStartupPopup ();

		SocialOfferCell.CheckForRedemption ();
    }

	/// <summary>
	/// Shows at most one startup popup, in this priority order. First comes the offer to load a
	/// legacy save whose progress beats the won-elections record, then an admin message, which is
	/// preceded by a save. Next is a featured bundle once the launch count reaches
	/// min_promo_launches (default 3), then the app-rating prompt. Last is the message of the day,
	/// shown only when the backend returns one. The bundle is looked up before the chain even if an
	/// earlier branch wins.
	/// </summary>
	private void PresentStartupPopup() {
		Package package = FindPackageToFeature ();

		if (Singleton<SaveManager>.instance.legacySave != null && !PlayerPrefs.HasKey (legacyPopupKey) && Singleton<SaveManager>.instance.LegacySaveProgress(Singleton<SaveManager>.instance.legacySave) > Singleton<AchievementManager>.instance.GetRecord ("num_won_elections")) {
			GetGenericDialog ().ShowDialog ("We've detected an old savegame that is further along than your current one. Would you like to load that instead?", true, delegate(bool result) {
				PlayerPrefs.SetInt(legacyPopupKey, 1);
				// Flush writes both flags to disk before the reset begins.
				if (result) {
					PlayerPrefs.SetInt ("legacyOverride", 1);
					PlayerPrefs.Save ();
					Singleton<GameManager>.instance.ResetGame ();
				}
			});
		} else if (Singleton<SaveManager>.instance.adminMessage != null) {
			SaveGame ();
			GetGenericDialog ().ShowDialog (Singleton<SaveManager>.instance.adminMessage, false, delegate(bool result) {});
		} else if (package != null && Singleton<AchievementManager>.instance.launchCount >= Singleton<BoostManager>.instance.GetConstantValue("min_promo_launches", 3)) {
			StartCoroutine (ShowPackage (package));
		} else if (Singleton<AppRatingManager>.instance.CanShowPrompt()) {
			PresentAppRatingPrompt ();
		} else {
			string motd = Singleton<BackendManager>.instance.GetMessageOfTheDay ();
			if(motd != null) {
				messageDialog.msgText.text = motd;
				messageDialog.gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Chooses among bundles that have never been bought, have not been featured before and have
	/// not expired. A candidate replaces the current best when the best has no expiration or the
	/// candidate expires sooner. With A (no expiry), B (expires in three days) and C (expires
	/// tomorrow), the result is C. When only non-expiring bundles qualify, the last one in list
	/// order wins. The result is null when nothing qualifies.
	/// </summary>
	private Package FindPackageToFeature() {
		List<Package> packages = Singleton<InventoryManager>.instance.Packages();
		Package bestPackage = null;
		for (int i = 0; i < packages.Count; ++i) {
			Package package = packages [i];
			if (package.Category.Equals ("bundle") && package.GetTimesPurchased() == 0 && PlayerPrefs.GetInt ("package_seen-" + package.Identifier) == 0) {
				if (!package.HasExpiration () || package.Expiration() > System.DateTime.Now) {
					if (bestPackage == null || !bestPackage.HasExpiration () || (package.HasExpiration() && package.Expiration() < bestPackage.Expiration())) {
						bestPackage = package;
					}
				}
			}
		}

		return bestPackage;
	}

	/// <summary>
	/// Polls every frame for about 2 seconds for the inventory to initialize. If it never does,
	/// nothing is shown and the bundle is not marked seen, so a later launch can feature it again.
	/// </summary>
	private IEnumerator ShowPackage(Package package) {
		float elapsed = 0f;
		while (!Singleton<InventoryManager>.instance.IsInitialized() && elapsed < 2f) {
			elapsed += Time.deltaTime;
			yield return null;
		}

		if (Singleton<InventoryManager>.instance.IsInitialized ()) {
			PlayerPrefs.SetInt ("package_seen-"+package.Identifier, 1);
			GameObject bundleDialogObject = (GameObject)GameObject.Instantiate (Resources.Load ("Prefabs/BundleDialog"));
			BundleDialog dialog = bundleDialogObject.GetComponent<BundleDialog> ();
			dialog.transform.SetParent (Singleton<GameController>.instance.canvas.transform, false);
			dialog.SetPackage (package);
		}
	}

	void Update() { 
		//Check for the back button on android
		if (Input.GetKeyDown (KeyCode.Escape)) {
			EscButtonPressed ();
		}
	}

	/// <summary>
	/// Computes the remaining icon destinations and parks the gem and capital widgets off-screen.
	/// GemMonitor and PrestigeTokenMonitor slide them back in when icons of their kind are in
	/// flight.
	/// </summary>
	public IEnumerator LateStart() {

		yield return null; //idle currency generation calls methods defined in Start(), so we need to release control on this frame and allow those to execute

		CheckForTooManyPermanentMultipliers ();

		Singleton<GameManager>.instance.GenerateIdleCurrency();

		// The gem target is read from the widget's resting position before it is moved off-screen,
		// so icons aim at where the widget slides back to.
		RectTransform destinationTrans = (gemWidget.transform as RectTransform);
		Vector3 destination = new Vector3 (destinationTrans.localPosition.x, destinationTrans.localPosition.y);
		destination = destinationTrans.parent.TransformPoint (destination);
		destination = this.iconLayer.InverseTransformPoint (destination);
		ClickIcon.gemDestination = destination;

		// The slide-in tween returns to originalGemPosition; after that is stored, the widget is
		// moved one width to the left and its holder is deactivated.
		originalGemPosition = destinationTrans.anchoredPosition;
		//Move offscreen for now
		destinationTrans.anchoredPosition = destinationTrans.anchoredPosition + Vector2.left * destinationTrans.rect.width;
		gemWidget.transform.parent.gameObject.SetActive (false);

		destinationTrans = (prestigeTokenWidget.transform as RectTransform);
		destination = new Vector3 (destinationTrans.localPosition.x, destinationTrans.localPosition.y);
		destination = destinationTrans.TransformPoint (destination);
		destination = this.iconLayer.InverseTransformPoint (destination);
		ClickIcon.capitalDestination = destination;

		// Same parking for the political capital widget, with originPrestigeTokenPosition as its
		// return point.
		originPrestigeTokenPosition = destinationTrans.anchoredPosition;
		//Move offscreen for now
		destinationTrans.anchoredPosition = destinationTrans.anchoredPosition + Vector2.left * destinationTrans.rect.width;
		prestigeTokenWidget.transform.parent.gameObject.SetActive (false);

		destinationTrans = (bottomMenu.catButton.transform as RectTransform);
		destination = new Vector3 (destinationTrans.localPosition.x, destinationTrans.localPosition.y);
		destination = destinationTrans.TransformPoint (destination);
		destination = this.iconLayer.InverseTransformPoint (destination);
		ClickIcon.eventPointDestination = destination;

		destinationTrans = (bottomMenu.staffTableButton.transform as RectTransform);
		destination = new Vector3 (destinationTrans.localPosition.x, destinationTrans.localPosition.y);
		destination = destinationTrans.TransformPoint (destination);
		destination = this.iconLayer.InverseTransformPoint (destination);
        ClickIcon.staffUpgradeDestination = destination;

        _podiumLocation = activeScene.podium.transform.TransformPoint(_podiumLocation);
        _podiumLocation = this.activeScene.balloonLayer.transform.InverseTransformPoint(_podiumLocation);
        _podiumLocation = new Vector3(_podiumLocation.x, _podiumLocation.y, 0);
    }

	/// <summary>
	/// When any back handler is registered, pops and invokes only the last one added. With none,
	/// asks the player to confirm leaving. On confirm on Android, the app quits when
	/// android_force_quit_on_back_button is positive; otherwise it saves and sends the activity to
	/// the background. On other platforms, confirming does nothing.
	/// </summary>
	private void EscButtonPressed() {
		if(OnBackButtonPressed != null) {
			Delegate[] delegates = OnBackButtonPressed.GetInvocationList();
			if(delegates.Length <= 0) {
				return;
			}
			Delegate lastDelegate = delegates.Last<Delegate>();
			//Remove the delegate first so the button press doesn't add to our count.
			OnBackButtonPressed -= (BackButtonPressed) lastDelegate;
			lastDelegate.DynamicInvoke();
		} else {
			bool exitOnYes = Singleton<BoostManager>.instance.GetConstantValue ("android_force_quit_on_back_button", 0) > 0;
			string confirmationText;
			if(exitOnYes) {
				// In quit mode the game is saved before the question is asked, because the confirm
				// path calls Application.Quit without saving again.
				Singleton<SaveManager>.instance.SaveGame ();
				confirmationText = "Are you sure you want to quit PolitiCats?";
			} else {
				confirmationText = "Are you sure you want to leave PolitiCats?";
			}
			GenericDialog dialog = GetGenericDialog();
			GenericDialog.GenericDialogResult escFunction = delegate(bool okay) {
				if (okay && Application.platform == RuntimePlatform.Android) {
					if (exitOnYes) {
						Application.Quit ();
					} else {
						Singleton<SaveManager>.instance.SaveGame();
						var unityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
						var activity = unityPlayer.GetStatic<AndroidJavaObject> ("currentActivity");						
						activity.Call<bool> ("moveTaskToBack", true);
					}
				}
			};
			dialog.ShowDialog (confirmationText, true, escFunction);
		}
	}

	/// <summary>
	/// Scales the scene so the stage fills the canvas height, with a floor of 0.75. A 1334-high
	/// canvas and a 1000-high stage give 1.334, while a 600-high canvas would give 0.6 and is
	/// raised to 0.75. The curtain gets the inverse scale, so it keeps its canvas size. The bottom
	/// menu is told where the top of the stage now sits.
	/// </summary>
	public void AccountForScreenSize() {
		Rect canvasRect = (canvas.transform as RectTransform).rect;
		Rect stageRect = (this.activeScene.transform as RectTransform).rect;
		float scaleFactor = Mathf.Max (.75f, canvasRect.height / stageRect.height);

		this.activeScene.transform.localScale = Vector3.one * scaleFactor;

		float curtainScale = 1f / scaleFactor;

		this.activeScene.curtain.rectTransform.localScale = Vector3.one * curtainScale;

		RectTransform rTrans = activeScene.stage.rectTransform;
		// Top of the stage: its left x and top y, scaled by its own localScale, taken into world
		// space and then into bottom-menu space.
		Vector3 wsTopOfStage = new Vector2 (rTrans.rect.x, rTrans.rect.yMax * rTrans.localScale.y);
		wsTopOfStage = rTrans.parent.TransformPoint(wsTopOfStage);
		Vector3 topOfStageInMenuSpace = bottomMenu.transform.InverseTransformPoint (wsTopOfStage);
		bottomMenu.SetTopOfStage (topOfStageInMenuSpace.y * 0.996f); //Magic fudge factor

		if (activeScene.cameoContainer != null) {
			Vector2 cameoMin = activeScene.cameoContainer.offsetMin;
			Vector2 cameoMax = activeScene.cameoContainer.offsetMax;

			// Widens the cameo area to the full canvas width in scene units. A 750-wide canvas at
			// scale 1.25 gives offsets of −300 and +300.
			cameoMin.Set (-.5f * canvasRect.width / scaleFactor, cameoMin.y);
			cameoMax.Set (.5f * canvasRect.width / scaleFactor, cameoMax.y);

			activeScene.cameoContainer.offsetMin = cameoMin;
			activeScene.cameoContainer.offsetMax = cameoMax;
		}
	}

	/// <summary>
	/// Returns the y of the stage's top edge expressed in the given transform's local space.
	/// </summary>
	public float TopOfStageInTransform(Transform transform) {
		RectTransform rTrans = activeScene.stage.rectTransform;
		Vector3 wsTopOfStage = new Vector2 (rTrans.rect.x, rTrans.rect.yMax * rTrans.localScale.y);
		wsTopOfStage = rTrans.TransformPoint(wsTopOfStage);
		Vector3 topOfStageInLocalSpace = transform.InverseTransformPoint (wsTopOfStage);
		return topOfStageInLocalSpace.y;
	}

	public double Voters() {
		return Singleton<InventoryManager>.instance.InventoryOfItem ("votes");
	}

	public double Cash() {
		return Singleton<InventoryManager>.instance.CurrentCoins();
	}

	/// <summary>
	/// Index 0 must exist; PerformTap, CashPerClick and GetActiveLevel throw when the task manager
	/// has no active tasks.
	/// </summary>
	private ActiveTask ActiveTask() {
		return Singleton<TaskManager>.instance.activeTasks [0];
	}

	public void IncreaseCheat() {
		this._cheatLevel *= 10;
	}

	/// <summary>
	/// The alternating flag runs the locale update and label refresh on every other frame, so at 60
	/// fps that is about 30 refreshes a second.
	/// </summary>
	public IEnumerator UpdateMainUIRoutine() {
		bool tick = true;
		while(true) {
			if(tick) {
				Singleton<GameManager>.instance.UpdateLocaleStatus();
				UpdateMainUI();
			}
			tick = ! tick;
			yield return null;
		}
	}

	/// <summary>
	/// Gem and capital counts are formatted only while their widgets are showing.
	/// </summary>
	private void UpdateMainUI() {		
		votersLabel.text = Singleton<InventoryManager>.instance.FormatValueString(Voters());
		cashLabel.text = Singleton<InventoryManager>.instance.FormatValueString(Cash ());
		if(this._gemWidgetShowing) {
			double gems = Singleton<InventoryManager>.instance.InventoryOfItem ("gem");
            gemWidget.currencyLabel.text = Singleton<InventoryManager>.instance.FormatValueString(gems);
		}

		if(this._prestigeWidgetShowing) {
			double tokens = Singleton<InventoryManager> .instance.InventoryOfItem ("political_capital");
            prestigeTokenWidget.currencyLabel.text = Singleton<InventoryManager>.instance.FormatValueString(tokens);
		}

        UpdateRateLabels();
	}

    /// <summary>
    /// Votes per tap = task value after multipliers × (1 + voters_per_tap_percent) +
    /// tap_bonus_vps_percent × votes per second. A value of 10 with 0.5 and 0.2 at 100 votes/s
    /// reads 10 × 1.5 + 20 = 35. Votes per second uses CurrencyPerSecond with both flags true.
    /// </summary>
    public void UpdateRateLabels() {
        if(tapTask != null) {
            double votesPerTap = tapTask.PostMultiplierValue();
            votesPerTap *= 1.0 + Singleton<BoostManager>.instance.GetConstantValue("voters_per_tap_percent", 0);
            //This percentage effectively becomes the new max click rate.
            double maxIncomeBonus = Singleton<BoostManager>.instance.GetConstantValue("tap_bonus_vps_percent", 0) * Singleton<TaskManager>.instance.CurrencyPerSecond(false, false, "votes");
            votesPerTap += maxIncomeBonus;

            if (votesPerTapLabel != null) {
                string tapString;

                // Rich-text gold colour marks the tap value while the tap-boost ability is active.
                if (tapBoostAbility.active) {
                    tapString = "<color=#FFD800>" + Singleton<InventoryManager>.instance.FormatValueString(votesPerTap) + "</color>";
                } else {
                    tapString = Singleton<InventoryManager>.instance.FormatValueString(votesPerTap);
                }
                tapString += " <color=#c74ab3ff>votes/tap</color>";

                votesPerTapLabel.text = tapString;
            }
        }

        if (votersPerSecondLabel != null) {
            double currDelta = Singleton<TaskManager>.instance.CurrencyPerSecond(true, true, "votes");
            votersPerSecondLabel.text = Singleton<InventoryManager>.instance.FormatValueString(currDelta) + " <color=#35d2d3ff>votes/sec</color>";
        }
    }

	private void UpdateNewsTicker(string msg) {
		votersLabelInfo.SetMessage (msg);
	}

    /// <summary>
    /// Opens a dialog for a balloon. If the player watched the ad, a reward with a boost is
    /// presented from the cat's position. A reward without a boost has its ability used, and
    /// ResetCooldown runs when that ability completes. The response callback destroys the dialog
    /// whatever the answer.
    /// </summary>
    public void PresentBalloonDialog(BalloonEvent balloonEvent) {
        BalloonDialog dialog = Instantiate(balloonDialog);

        dialog.OnBalloonDialogResponse += delegate (BalloonDialog widget, bool watchedAd) {

            if (watchedAd) {
                BalloonEventType balloonType = widget.balloonEvent.chosenReward;
                if (balloonType.boost != null) {
                    widget.balloonEvent.PresentReward(balloonType, CatPosition());
                } else {
                    Ability ability = balloonType.Ability();
                    ability.OnAbilityComplete += ResetCooldown;
                    Singleton<AbilityManager>.instance.UseAbility(balloonType.Ability());
                }
            }
            Destroy(widget.gameObject);
        };

        // Placed directly below the debug menu in sibling order, so the settings menu draws over
        // it.
        dialog.transform.SetParent(debugMenu.transform.parent, false);
        dialog.transform.SetSiblingIndex(debugMenu.transform.GetSiblingIndex() - 1);
        dialog.SetEvent(balloonEvent);
    }

	/// <summary>
	/// Moves lastUsed as far into the past as DateTime allows. The handler then unsubscribes
	/// itself, so it runs once per subscription.
	/// </summary>
	private void ResetCooldown(Ability ability) {
		ability.lastUsed = DateTime.MinValue;
		ability.OnAbilityComplete -= ResetCooldown;
	}

	/// <summary>
	/// Once a second, sums the multipliers of running finite boosts by what they boost. Two vote
	/// boosts of 1.0 and 0.5 show 1.5. Boosts whose identifier starts with political-spot are left
	/// out of the vote total.
	/// </summary>
	private IEnumerator UpdateBoostLabels() {
		while(true) {
			List<FiniteBoost> boosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
			double voteBoost = 0;
			double cashBoost = 0;
			double activeBoost = 0;

			for(int i=0; i<boosts.Count; i++) {
				if(boosts[i].BoostsCurrency("coin")) {
					cashBoost += boosts[i].multiplier;
				}
				if(boosts[i].BoostsCurrency("votes") && !boosts[i].identifier.StartsWith("political-spot")) {
					voteBoost += boosts[i].multiplier;
				}
				if(boosts[i].BoostsActive()) {
					activeBoost += boosts[i].multiplier;
				}
			}

            voterBoostLabel.SetBoost(voteBoost);

            activeBoostLabel.SetBoost(activeBoost);

			yield return new WaitForSeconds(1f);
		}
	}

	/// <summary>
	/// Creates an icon under iconLayer at the given position and aims it at the destination stored
	/// for its loot type; unknown types aim at the origin. The icon is not started: callers set its
	/// label or arrival callback and then call BeginAnimation.
	/// </summary>
	public ClickIcon GetVoteIcon(Vector2 position, ClickIcon.LootType type = ClickIcon.LootType.kLootVote) {
        ClickIcon bloop = ClickIcon.CreateAtPosition(position, string.Empty, type, iconLayer);

        Vector2 destination;

		switch(type) {
			case ClickIcon.LootType.kLootVote:
				destination = ClickIcon.voteDestination;
				break;
			case ClickIcon.LootType.kLootNegativeVote:
				destination = ClickIcon.antiVoteDestination;
				break;
			case ClickIcon.LootType.kLootCash:
				destination = ClickIcon.cashDestination;
				break;
			case ClickIcon.LootType.kLootGem:
				destination = ClickIcon.gemDestination;
				break;
			case ClickIcon.LootType.kLootPoliticalCapital:
				destination = ClickIcon.capitalDestination;
				break;
			case ClickIcon.LootType.kLootEventPoint:
				destination = ClickIcon.eventPointDestination;
				break;
			case ClickIcon.LootType.kLootStaffUpgrade:
				destination = ClickIcon.staffUpgradeDestination;
				break;
			default:
				destination = Vector2.zero;
				break;
		}

		bloop.destination = destination;
        bloop.scaleIn = true;
        return bloop;        
	}

	/// <summary>
	/// Starts the icon 0.7 of the member's height plus 2 units above the member, so a 100-unit
	/// member launches it 72 units up. The point is converted from audience-area space to canvas
	/// space. A null member starts it at the canvas origin.
	/// </summary>
	public ClickIcon PresentVoteIconFromAudienceMember(AudienceMember member, ClickIcon.LootType type = ClickIcon.LootType.kLootVote) {
		Vector2 startPosition = Vector2.zero;
		if (member != null) {
			RectTransform memberTransform = member.transform as RectTransform;
			startPosition = new Vector2(memberTransform.localPosition.x, memberTransform.localPosition.y);
			startPosition += new Vector2(0,memberTransform.rect.height * 0.7f + 2);
			Vector3 pos = this.activeScene.audienceArea.transform.TransformPoint (new Vector3(startPosition.x, startPosition.y, 0));
			pos = canvas.transform.InverseTransformPoint (pos);
			startPosition = new Vector2 (pos.x, pos.y);
		}

		ClickIcon bloop = GetVoteIcon(startPosition, type);
		bloop.BeginAnimation ();
		return bloop;
	}

	/// <summary>
	/// Tap votes = PerformTask result × (1 + voters_per_tap_percent) × _cheatLevel +
	/// tap_bonus_vps_percent × votes per second. With 10, 0.5, 1 and a bonus of 20, that is 35. The
	/// task is performed once, and the result is then multiplied by times, so times 3 credits 105.
	/// A running_mate tap skips the cat's speech.
	/// </summary>
	public void PerformTap(double times = 1, string animationType=null) {
		if (!tapEnabled)
			return;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.tapSounds, 255, false, true);
		double tapBonusVotes = Singleton<BoostManager>.instance.GetConstantValue ("tap_bonus_vps_percent", 0) * Singleton<TaskManager>.instance.CurrencyPerSecond(false, false, "votes");
		double taskValue = ActiveTask ().PerformTask () * (1 + Singleton<BoostManager>.instance.GetConstantValue ("voters_per_tap_percent", 0)) * this._cheatLevel + tapBonusVotes;
		ShowTapFeedback(taskValue * times);
		if(animationType == null || animationType != "running_mate") {
			ShowCatTapFeedback();
		}
	}

	/// <summary>
	/// With votes unfrozen, the amount is credited only when the icon lands, and the freeze is
	/// checked again then, so icons landing after a freeze add nothing. With votes frozen during an
	/// election, the tap refreshes election progress instead of crediting votes.
	/// </summary>
	public void ShowTapFeedback(double voteAmount) {
		if (!Singleton<GameManager>.instance.VotesFrozen) {
			AudienceMember aud = activeScene.ProvideRandomAudienceMember ();
			ClickIcon bloop = PresentVoteIconFromAudienceMember (aud, ClickIcon.LootType.kLootVote);
			bloop.OnIconDestinationReached += delegate() {
				if(!Singleton<GameManager>.instance.VotesFrozen) {
					Singleton<InventoryManager>.instance.ChangeInventory("votes", voteAmount);
				}
			};
		}
		else if (this._activeElection) {
			if (!Singleton<GameManager>.instance.VotesFrozen) {
				Singleton<InventoryManager>.instance.ChangeInventory ("votes", voteAmount);
			}
			else {
				Singleton<GameManager>.instance.UpdateElectionProgress();
			}
		}
	}

	public void ShowCatTapFeedback() {
		cat.Talk();
	}

	/// <summary>
	/// Drops a tap that comes within kTapThreshold of the last one, for example at 10.00 s and
	/// 10.01 s. It also drops the release of a press that began more than kTapHoldThreshold
	/// earlier, such as a press at 10 s released at 12 s. Accepted taps convert the pointer
	/// position through the main camera into canvas space for the particle burst.
	/// </summary>
	public void Click(BaseEventData baseEventData) {
		//Circumvent duplicate clicks
		float newTime = Time.time;
		float clickDelta = newTime - lastTap;
		if (clickDelta < kTapThreshold  || (newTime - lastClickDown > kTapHoldThreshold)) {
			return;
		}
		lastTap = newTime;

		PointerEventData pointerEventData = baseEventData as PointerEventData;
		Vector3 screenPos = Camera.main.ScreenToWorldPoint(new Vector3(pointerEventData.position.x, pointerEventData.position.y, 0f));
		screenPos = canvas.transform.InverseTransformPoint(screenPos);

		this.StartCoroutine (ShowClickFeedback (screenPos));
		Singleton<AchievementManager>.instance.UpdateRecord ("num_taps", 1);
		PerformTap ();
	}

	/// <summary>
	/// Plays a particle burst at the tap point for 0.5 s. The special emitter pool is used while
	/// the super-tap ability has time remaining. Deactivating the emitter afterwards returns it to
	/// its pool.
	/// </summary>
	public IEnumerator ShowClickFeedback(Vector3 screenPos) {

        if (superTapAbility == null) {
            superTapAbility = Singleton<AbilityManager>.instance.GetAbility("invisible_hand");
        }
		GameObject prefab = basicTapEmitterPrefab;
		List<GameObject> pool = basicTapPool;
		if (superTapAbility.DurationRemaining() > 0) {
			prefab = specialTapEmitterPrefab;
			pool = specialTapPool;
		}

		GameObject emitterObj = null;
		// The first inactive emitter is reused; the pool grows only when every emitter is still
		// within its 0.5 s burst.
		for (int p = 0; p < pool.Count; ++p) {
			GameObject obj = pool [p];
			if (!obj.activeInHierarchy) {
				emitterObj = obj;
				break;
			}
		}

		if (emitterObj == null) {
			emitterObj = UnityEngine.Object.Instantiate (prefab);
			pool.Add (emitterObj);
		}

		emitterObj.SetActive (true);

		ParticleSystem emitter = emitterObj.GetComponent<ParticleSystem> ();
		emitter.transform.SetParent(iconLayer);
		emitter.gameObject.transform.localScale = prefab.transform.localScale;
		emitter.transform.localPosition = new Vector3 (screenPos.x, screenPos.y, 5);
		emitter.transform.SetAsLastSibling ();
		emitter.Play ();

		yield return new WaitForSeconds (0.5f);

		emitterObj.SetActive (false);
	}

	public void ClickDown() {
		Singleton<PerkManager>.instance.TapBegin ();
		lastClickDown = Time.time;
	}

	public void ClickUp() {
		Singleton<PerkManager>.instance.TapEnd ();
	}

	/// <summary>
	/// A second counts as clicking when a tap was accepted within the previous second.
	/// </summary>
	private IEnumerator UpdateClickRate() {
		while (true) {
			if((Time.time - lastTap) < 1 ) {
				secondsClicking++;
				secondsNotClicking = 0;
			} else {
				secondsClicking = 0;
				secondsNotClicking++;
			}

			yield return new WaitForSeconds(1);
		}
	}

	/// <summary>
	/// 1 + cash_per_tap_percent, so a constant of 0.25 gives 1.25.
	/// </summary>
	public double CashPerVoter() {
		return 1 + Singleton<BoostManager>.instance.GetConstantValue("cash_per_tap_percent", 0);
	}

	/// <summary>
	/// Active task value × its multiplier × CashPerVoter × (1 + voters_per_tap_percent). For
	/// example, 10 × 2 × 1.25 × 1.5 = 37.5.
	/// </summary>
	public double CashPerClick() {
		double cpc = ActiveTask ().GetValue () * ActiveTask ().Multiplier () * CashPerVoter();
		cpc *= 1 + Singleton<BoostManager>.instance.GetConstantValue ("voters_per_tap_percent", 0);
		return cpc;
	}

	/// <summary>
	/// Plays the confetti and, half a second later, credits the cash reward at once; the flying
	/// icon only shows the amount. The reward is the locale reward × (1 +
	/// election_victory_cash_multiplier, default 1), so 1000 becomes 2000 when the constant is
	/// absent. Confetti stops 2 seconds later.
	/// </summary>
	public IEnumerator PlayerWonElection() {
        GameObject[] emitters = confettiEmitter.Children(); 
		for (int i = 0; i < emitters.Length; ++i) {
			GameObject obj = emitters [i];
			ParticleSystem emitter = obj.GetComponent<ParticleSystem> ();
			emitter.Play ();
		}

		yield return new WaitForSeconds (0.5f);

		// Read before ElectionWon refreshes _nextElectionLevel, so this is the level just won.
		double cashReward = _nextElectionLevel.GetLocaleCashReward();
        cashReward *= 1.0f + Singleton<BoostManager>.instance.GetConstantValue("election_victory_cash_multiplier", 1);

        Singleton<InventoryManager>.instance.ChangeInventory ("coin", cashReward);

        ClickIcon icon = GetVoteIcon (CatPosition (), ClickIcon.LootType.kLootCash);
        icon.label.text = Singleton<InventoryManager>.instance.FormatValueString(cashReward);
        icon.BeginAnimation ();

		yield return new WaitForSeconds (2f);

		for (int i = 0; i < emitters.Length; ++i) {
			GameObject obj = emitters [i];
			ParticleSystem emitter = obj.GetComponent<ParticleSystem> ();
			emitter.Stop ();
		}
	}

	/// <summary>
	/// With no previous level, rebuilds everything: stage and podium sprites, locale, and a stage
	/// item for each earlier level of the office. Given the level just won, it reloads only sprites
	/// and locale that differ between the cached levels, then adds the next level's stage item with
	/// the flag set to true. A full rebuild passes false.
	/// </summary>
	private void LoadCanvas(ElectionLevel prevElectionLevel=null) {
        if (prevElectionLevel == null || _electionLevel.stageImg != _nextElectionLevel.stageImg) {
            activeScene.stage.sprite = Singleton<BackendManager>.instance.LoadAsset<Sprite>("Images/Backgrounds/" + _nextElectionLevel.stageImg);
            RectTransform trans = activeScene.stage.transform as RectTransform;
            // Stage height follows the sprite texture height, which AccountForScreenSize later
            // divides by.
            trans.sizeDelta = new Vector2(trans.sizeDelta.x, activeScene.stage.sprite.texture.height);
        }
        if (prevElectionLevel == null || _electionLevel.podiumImg != _nextElectionLevel.podiumImg) {
            activeScene.podium.sprite = Singleton<BackendManager>.instance.LoadAsset<Sprite>("Images/Backgrounds/" + _nextElectionLevel.podiumImg);
            activeScene.podium.SetNativeSize();
        }

        if (prevElectionLevel == null || _electionLevel.electionLocale != _nextElectionLevel.electionLocale) {
            activeScene.SetElectionLocale(Singleton<GameManager>.instance.GetElectionLocale(_nextElectionLevel.electionLocale));
            localeProgressWidget.SetElectionLocale(Singleton<GameManager>.instance.GetElectionLocale(_nextElectionLevel.electionLocale));
            localeProgressWidget.SetElectionLevel(_nextElectionLevel);
        }

        if (prevElectionLevel == null) {
            activeScene.ClearStageItems();

            List<ElectionLevel> levels = Singleton<GameManager>.instance.GetPreviousElectionLevelsForOffice(_nextElectionLevel);

            for(int i=0; i<levels.Count; i++) {
                activeScene.AddStageItem(levels[i].stageItem, levels[i].stageItemLocation, false);
            }
        } else {
            // When the next level's stage number is not higher than the current one, existing
            // stage items are cleared before the new one is added.
            if(_electionLevel.stage >= _nextElectionLevel.stage) {
			    activeScene.ClearStageItems();
            }
            activeScene.AddStageItem(_nextElectionLevel.stageItem, _nextElectionLevel.stageItemLocation, true);
        }

        pollWidget.Opponent = Singleton<GameManager>.instance.currentOpponent;
    }

    /// <summary>
    /// Deletes the save and every PlayerPrefs key, including the legacy-prompt and package_seen
    /// flags. It then writes localOverride back before resetting the game.
    /// </summary>
    public void ResetGameState() {
        Singleton<SaveManager>.instance.DeleteSavegame();
        PlayerPrefs.DeleteAll();
        PlayerPrefs.SetInt("localOverride", 1);
        PlayerPrefs.Save();
        Singleton<GameManager>.instance.ResetGame();
    }

    public void SettingsPressed() {
		OpenDebugMenu ();
	}

	/// <summary>
	/// Opens the settings menu and pushes CloseDebugMenu onto the back-button stack;
	/// SettingsPressed opens the same menu.
	/// </summary>
	public void OpenDebugMenu() {
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		this.debugMenu.gameObject.SetActive (true);
		debugMenu.controller = this;

		Debug.Log (Singleton<BoostManager>.instance.DebugDescription ());
        Singleton<AnalyticsManager>.instance.TagScreen("settings");
		OnBackButtonPressed += CloseDebugMenu;
    }

	/// <summary>
	/// Removing a delegate that is not subscribed is a no-op in C#, so this is harmless when the
	/// back button has already popped it.
	/// </summary>
	public void CloseDebugMenu() {
		OnBackButtonPressed -= CloseDebugMenu;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		this.debugMenu.gameObject.SetActive (false);
	}

	public void OpenAchievementsList() {
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		this.achievementList.gameObject.SetActive (true);
		achievementList.Reset ();
		Singleton<AnalyticsManager>.instance.TagScreen("achievements");
		OnBackButtonPressed += CloseAchievementsList;
	}

	public void OpenFriendsList() {
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		this.friendsList.gameObject.SetActive(true);
		Singleton<AnalyticsManager>.instance.TagScreen("friends");
	}


	public void CloseAchievementsList() {
		OnBackButtonPressed -= CloseAchievementsList;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		this.achievementList.gameObject.SetActive (false);
	}

	/// <summary>
	/// Resets the game, then reloads task configuration; the coroutine is started by name.
	/// </summary>
	public void LoadConfigFromNetwork() {
		ResetGameState ();
		StartCoroutine ("LoadConfigFromNetworkCoRot");
	}

	/// <summary>
	/// Waits for the task manager's network load to finish before rebuilding the bottom menu from
	/// the new task config.
	/// </summary>
	private IEnumerator LoadConfigFromNetworkCoRot() {
		yield return StartCoroutine(Singleton<TaskManager>.instance.NetworkLoadCoRoutine());
		this.bottomMenu.LoadTaskConfig ();
		this.bottomMenu.Refresh ();
		this.UpdateMainUI ();
	}

	public void SaveGame() {
        Singleton<SaveManager>.instance.SaveGame();
	}	

	/// <summary>
	/// Walks the table from the highest row down and returns the first row whose level is at or
	/// below the active task's level. Rows for 1, 5 and 10 with task level 7 return the level-5
	/// row; task level 0 falls back to the first row. The table needs at least one row.
	/// </summary>
	public PoliticianLevel GetActiveLevel() {
		for (int p = _levels.Count - 1; p >= 0; --p) {
			if (ActiveTask().Level >= _levels[p].level) {
				return _levels [p];
			}
		}

		return _levels [0];
	}

	/// <summary>
	/// Refreshes election progress as soon as votes freeze.
	/// </summary>
	public void VoterFreezeChange(bool frozen) {
		if (frozen) {
			Singleton<GameManager>.instance.UpdateElectionProgress ();					
		}
	}


	/// <summary>
	/// Waits for the delay, then fades a CanvasGroup, or a CanvasRenderer if there is no group,
	/// using smoothstep t²(3 − 2t). At a quarter of the duration, t = 0.25 eases to 0.156. The
	/// final alpha is set exactly at the end. A duration of zero or less changes nothing.
	/// </summary>
	public IEnumerator LerpAlpha(GameObject obj, float aFrom, float aTo, float duration=1, float delay=0) {
		yield return new WaitForSeconds (delay);
		if (duration > 0) {
			CanvasGroup canvasGroup = obj.GetComponent<CanvasGroup> ();
			CanvasRenderer rdr = null;
			if (canvasGroup == null) {
				rdr = obj.GetComponent<CanvasRenderer> ();
			}

			float time = 0;
			while (time < duration) {
				float t = time/duration;
				t = t*t*(3-2*t);
				float alpha = Mathf.Lerp (aFrom, aTo, t);

				if (canvasGroup != null) {
					canvasGroup.alpha = alpha;
				} else if(rdr != null) {
					rdr.SetAlpha (alpha);
				}

				time += Time.deltaTime;
				yield return null;
			}

			if (canvasGroup != null) {
				canvasGroup.alpha = aTo;
			} else if(rdr != null) {
				rdr.SetAlpha (aTo);
			}
		}
	}

	/// <summary>
	/// A new instance on every call, placed last among the canvas children so it draws above other
	/// UI.
	/// </summary>
	public GenericDialog GetGenericDialog() {
		GenericDialog dialog = GameObject.Instantiate (genericDialogPrefab);
		dialog.transform.SetParent (canvas.transform, false);
		dialog.transform.SetAsLastSibling ();
		return dialog;
	}

    public void PresentMegaVoteBoost(double votes) {
        StartCoroutine(_PresentMegaVoteBoost(votes));
    }

    /// <summary>
    /// Splits votes across four icons per standing audience member, each crediting its share on
    /// arrival, with icons 0.03 s apart. Five members make 20 icons, so 1000 votes become 50 per
    /// icon over about 0.6 s. With nobody standing, the votes are credited directly without icons.
    /// </summary>
    private IEnumerator _PresentMegaVoteBoost(double votes) {
		List<AudienceMember> members = Singleton<GameController>.instance.activeScene.GetStandingAudienceMembers();
		if(members.Count == 0) {
			Singleton<InventoryManager>.instance.ChangeInventory ("votes", votes);
			Debug.LogWarning("Attempted to use VoteBloopAbility but there were no crowd members");
			yield break;
		}

        int iconsPerVoter = 4;
        int iconsToPresent = iconsPerVoter * members.Count;

        // Rounding per icon can shift the total: 1000 votes over 3 members gives 12 icons of 83,
        // which credit 996.
        double grant = System.Math.Round(votes / iconsToPresent);

        float delayPerBloop = 0.03f;

		int i = 0;
		while (i < iconsToPresent) {
			AudienceMember member = members [i % members.Count];

            ClickIcon numberBloop = PresentVoteIconFromAudienceMember(member);
			numberBloop.label.text = "+" + Singleton<InventoryManager>.instance.FormatValueStringShort(grant);

			numberBloop.OnIconDestinationReached += delegate() {
                Singleton<InventoryManager>.instance.ChangeInventory ("votes", grant);
			};

			// Only the first pass over the crowd excites members, so each is excited once.
			if(i < members.Count) {
				member.ForceExcitement(1.5f);
			}

			yield return new WaitForSeconds(delayPerBloop);
			++i;
		}
	}

	public void ShowPromotionDialog() {
		staffPromotionDialog.gameObject.SetActive(true);
		Singleton<AnalyticsManager>.instance.TagScreen ("staff_promotions");
	}
	public void HidePromotionDialog() {
		staffPromotionDialog.gameObject.SetActive(false);
	}

	/// <summary>
	/// Instantiates the promotion dialog at the canvas centre and lets it grant and present a
	/// random promotion.
	/// </summary>
	public void GrantNewPromotion() {
		NewPromotionDialog promotionDialog = GameObject.Instantiate(newPromotionDialogPrefab);
		promotionDialog.gameObject.SetActive(true);
		promotionDialog.transform.SetParent(canvas.transform, false);
		promotionDialog.transform.localPosition = new Vector3(0, 0, 0);
		promotionDialog.GrantAndPresentRandomPromotion();
	}

	/// <summary>
	/// Every 0.1 s, slides the gem widget in when gem icons are in flight and it is hidden. It
	/// slides the widget out after an extra 0.1 s once the list is empty.
	/// </summary>
	public IEnumerator GemMonitor() {
		while (true) {
			if (_gemWidgetShowing && gemIcons.Count == 0) {
				// Let everything land
				yield return new WaitForSeconds(0.1f);

				SlideGemWidgetOut();
			}
			else if (!_gemWidgetShowing && gemIcons.Count > 0) {
				SlideGemWidgetIn();
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Reactivates the holder and tweens x back to originalGemPosition over 0.2 s, keeping the
	/// current y. A tween still running is completed first.
	/// </summary>
	public void SlideGemWidgetIn() {
		if (_gemTween != null) {
			_gemTween.complete ();
		}

		_gemWidgetShowing = true;

		gemWidget.transform.parent.gameObject.SetActive (true);

		GoTweenConfig config = new GoTweenConfig ();
		Vector2 anchoredPosition = new Vector2 (originalGemPosition.x, (gemWidget.transform as RectTransform).anchoredPosition.y);
		config.anchoredPosition (anchoredPosition, false);
		config.setEaseType (GoEaseType.QuadInOut);
		config.onComplete (delegate(AbstractGoTween x) {
			_gemTween = null;
		});
		_gemTween = Go.to (gemWidget.transform, 0.2f, config);
	}

	/// <summary>
	/// Tweens one widget width left of the resting x over 0.2 s after a 0.8 s delay, then
	/// deactivates the holder. The flag flips at once, so GemMonitor can slide the widget back in
	/// if new gem icons appear during the delay.
	/// </summary>
	public void SlideGemWidgetOut() {
		if (_gemTween != null) {
			_gemTween.complete ();
		}

		_gemWidgetShowing = false;

		GoTweenConfig config = new GoTweenConfig ();
		config.setDelay (0.8f);
		Vector2 anchoredPosition = new Vector2 (originalGemPosition.x - (gemWidget.transform as RectTransform).rect.width, (gemWidget.transform as RectTransform).anchoredPosition.y);
		config.anchoredPosition (anchoredPosition, false);
		config.setEaseType (GoEaseType.QuadInOut);
		config.onComplete (delegate(AbstractGoTween x) {
			_gemTween = null;
			gemWidget.transform.parent.gameObject.SetActive (false);
		});
		_gemTween = Go.to (gemWidget.transform, 0.2f, config);
	}

	/// <summary>
	/// Same loop as GemMonitor for the political capital widget, driven by tokenIcons.
	/// </summary>
	public IEnumerator PrestigeTokenMonitor() {
		while (true) {
			if (_prestigeWidgetShowing && tokenIcons.Count == 0) {
				// Let everything land
				yield return new WaitForSeconds(0.1f);

				SlidePrestigeTokenWidgetOut();
			} else if (!_prestigeWidgetShowing && tokenIcons.Count > 0) {
				SlidePrestigeTokenWidgetIn();
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Mirror of SlideGemWidgetIn for the capital widget, returning to originPrestigeTokenPosition.
	/// </summary>
	public void SlidePrestigeTokenWidgetIn() {
		if (_prestigeTokenTween != null) {
			_prestigeTokenTween.complete ();
		}

		_prestigeWidgetShowing = true;

		prestigeTokenWidget.transform.parent.gameObject.SetActive (true);

		GoTweenConfig config = new GoTweenConfig ();
		Vector2 anchoredPosition = new Vector2 (originPrestigeTokenPosition.x, (prestigeTokenWidget.transform as RectTransform).anchoredPosition.y);
		config.anchoredPosition (anchoredPosition, false);
		config.setEaseType (GoEaseType.QuadInOut);
		config.onComplete (delegate(AbstractGoTween x) {
			_prestigeTokenTween = null;
		});
		_prestigeTokenTween = Go.to (prestigeTokenWidget.transform, 0.2f, config);
	}

	/// <summary>
	/// Mirror of SlideGemWidgetOut for the capital widget.
	/// </summary>
	public void SlidePrestigeTokenWidgetOut() {
		if (_prestigeTokenTween != null) {
			_prestigeTokenTween.complete ();
		}

		_prestigeWidgetShowing = false;

		GoTweenConfig config = new GoTweenConfig ();
		config.setDelay (0.8f);
		Vector2 anchoredPosition = new Vector2 (originPrestigeTokenPosition.x - (prestigeTokenWidget.transform as RectTransform).rect.width, (prestigeTokenWidget.transform as RectTransform).anchoredPosition.y);
		config.anchoredPosition (anchoredPosition, false);
		config.setEaseType (GoEaseType.QuadInOut);
		config.onComplete (delegate(AbstractGoTween x) {
			_prestigeTokenTween = null;
			prestigeTokenWidget.transform.parent.gameObject.SetActive (false);
		});
		_prestigeTokenTween = Go.to (prestigeTokenWidget.transform, 0.2f, config);
	}

	public void PresentInvestmentDetail(PassiveTask investment) {
		investmentDetailDialog.gameObject.SetActive (true);
		investmentDetailDialog.SetTask (investment);
	}

	/// <summary>
	/// Shows a small vote icon for a passive task. It is placed above the left cameo, 125 units ×
	/// the scene's y scale higher, with integer jitter of −20 to 19 in x and 0 to 9 in y. Without
	/// the cameo transform it starts at the canvas origin. No votes are credited by this icon.
	/// </summary>
	public void TaskCompleted(PassiveTask task) {
		RectTransform cameoTransform = this.activeScene.cameoStageLeft.transform as RectTransform;
		Vector2 localPos = Vector2.zero;
		if (cameoTransform != null) {
			localPos = new Vector2 (cameoTransform.anchoredPosition.x, cameoTransform.anchoredPosition.y);
			//Move up top
			Vector3 converted = cameoTransform.TransformPoint (new Vector3 (localPos.x, localPos.y));
			converted = canvas.transform.InverseTransformPoint (converted);
			localPos = new Vector2 (converted.x, converted.y);
			localPos += new Vector2 (5 + UnityEngine.Random.Range (-20, 20), 125f * this.activeScene.transform.localScale.y + UnityEngine.Random.Range (0, 10));
		}

		ClickIcon bloop = GetVoteIcon (localPos, ClickIcon.LootType.kLootVote);
		// Runs at 1.7 × speed with the icon and label at half scale, so these icons read as
		// lighter than tap icons.
		bloop.timeScale = 1.7f;
		bloop.icon.transform.localScale = bloop.label.transform.localScale = Vector3.one * 0.5f;
		bloop.BeginAnimation ();
	}

	/// <summary>
	/// Switches the poll to election mode and swaps the election button to its withdraw state. It
	/// hides the side buttons through their CanvasGroups and then starts the election loop.
	/// </summary>
	public void EnterElectionMode() {
        Singleton<GameController>.instance.pollWidget.SetMode(PollWidget.PollMode.Election);
		this._activeElection = true;
		electionFeedbackWidget.EnterElection(_nextElectionLevel);
		electionTimeLabel.gameObject.SetActive (true);

		startElectionButton.gameObject.SetActive (true);
		startElectionButton.button.interactable = true;
		startElectionButton.ToggleElectionButton (false);

		CanvasGroup supportersGroup = politicalSpotIcon.GetComponent<CanvasGroup> ();
		if (supportersGroup != null) {
			supportersGroup.alpha = 0;
			supportersGroup.interactable = false;
		}

		CanvasGroup friendsGroup = friendListButton.GetComponent<CanvasGroup> ();
		if (friendsGroup != null) {
			friendsGroup.alpha = 0;
			friendsGroup.interactable = false;
		}

		CanvasGroup eventGroup = liveEventsButton.transform.parent.GetComponent<CanvasGroup> ();
		if (eventGroup != null) {
			eventGroup.alpha = 0;
			eventGroup.interactable = false;
		}

		CanvasGroup dailyGroup = dailyRewardsButton.transform.GetComponent<CanvasGroup> ();
		if (dailyGroup != null) {
			dailyGroup.alpha = 0;
			dailyGroup.interactable = false;
		}    

		CanvasGroup starterGroup = starterPackButton.transform.GetComponent<CanvasGroup> ();
		if (starterGroup != null) {
			starterGroup.alpha = 0;
			starterGroup.interactable = false;
		}

		activeScene.DisableBlooping ();

		// When election_duration is absent this is 0, so ElectionCoroutine skips its loop and
		// judges the result immediately.
		electionTimeRemaining = (float) Singleton<BoostManager>.instance.GetConstantValue("election_duration", 0);

		progressWidget.carouselRect.gameObject.SetActive (false);

		activeScene.EnterElection ();
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.opponent, AudioPriority.General);

		// Started by name so WithdrawFromElection can stop it with StopCoroutine(string), which
		// only finds coroutines started by name.
		StartCoroutine ("ElectionCoroutine");
	}

	/// <summary>
	/// Restores the buttons hidden by EnterElectionMode and stops the timer blink. It does not
	/// clear _activeElection; ElectionWon and ElectionLost do that.
	/// </summary>
	public void LeaveElectionMode() {

		CanvasGroup supportersGroup = politicalSpotIcon.GetComponent<CanvasGroup> ();
		if (supportersGroup != null) {
			supportersGroup.alpha = 1;
			supportersGroup.interactable = true;
		}


		CanvasGroup friendsGroup = friendListButton.GetComponent<CanvasGroup> ();
		if (friendsGroup != null) {
			friendsGroup.alpha = 1;
			friendsGroup.interactable = true;
		}

		CanvasGroup eventGroup = liveEventsButton.transform.parent.GetComponent<CanvasGroup> ();
		if (eventGroup != null) {
			eventGroup.alpha = 1;
			eventGroup.interactable = true;
		}

		CanvasGroup dailyGroup = dailyRewardsButton.transform.GetComponent<CanvasGroup> ();
		if (dailyGroup != null) {
			dailyGroup.alpha = 1;
			dailyGroup.interactable = true;
		}

		CanvasGroup starterGroup = starterPackButton.transform.GetComponent<CanvasGroup> ();
		if (starterGroup != null) {
			starterGroup.alpha = 1;
			starterGroup.interactable = true;
		}

        activeScene.EnableBlooping();
        
        progressWidget.carouselRect.gameObject.SetActive (true);
		if (timerBlinkRoutine != null) {
			StopCoroutine (timerBlinkRoutine);
			timerBlinkRoutine = null;
		}
		electionTimeLabel.color = Color.white;
	}

    /// <summary>
    /// Stops the loop before it can judge a result, then records a withdrawal loss.
    /// </summary>
    public void WithdrawFromElection() {
        StopCoroutine("ElectionCoroutine");
        ElectionLost(true);
    }

    /// <summary>
    /// Counts the election down frame by frame while the opponent alternates rest and attack
    /// bursts, each attack changing the vote inventory. Each frame it refreshes election progress,
    /// the mm:ss timer and a queue of negative-vote icons. It ends early when progress reaches the
    /// auto-withdraw or landslide threshold, then declares a win or loss.
    /// </summary>
    public IEnumerator ElectionCoroutine() {	
		float dogAttackInterval = (float) Singleton<BoostManager>.instance.GetConstantValue ("opponent_attack_interval", 0);
		float dogRestInterval = (float) Singleton<BoostManager>.instance.GetConstantValue ("opponent_rest_interval", 0);
		float dogAttackMin = (float) Singleton<BoostManager>.instance.GetConstantValue ("opponent_min_attacks", 0);
		float dogAttackMax = (float) Singleton<BoostManager>.instance.GetConstantValue ("opponent_max_attacks", 0);
		// Zero constants fall back to 0.25 s between attacks, 1 s of rest, and four attacks per
		// burst.
		if (dogAttackInterval == 0) {
			dogAttackInterval = 0.25f;
		}
		if (dogRestInterval == 0) {
			dogRestInterval = 1.0f;
		}
		if (dogAttackMin == 0) {
			dogAttackMin = 4;
		}
		if (dogAttackMax == 0) {
			dogAttackMax = 4;
		}
		float dogAttacks = 0;
		bool currentlyAttacking = false;
		// Each attack removes 1% of the level's voter count times a modifier, so 10,000 voters
		// give a base of 100.
		double dogAttackAmount = _nextElectionLevel.GetVoterCount () * 0.01f;
		// The 24 modifiers sum to 34.5, so a full pass removes 34.5 × base: 3450 votes at a base
		// of 100. The two −1 entries give votes back. The bag is reshuffled each time it is used
		// up.
		List<float> dogDPSModifiers = new List<float>{ -1f, -1f, 0f, 0f, 0f, 0.5f, 0.5f, 0.5f, 1f, 1f, 1f, 1f, 1.5f, 1.5f, 1.5f, 1.5f, 2f, 2f, 2f, 3f, 3f, 4f, 4f, 5f };
		int dogDPSModifierIndex = 0;
		dogDPSModifiers.Shuffle ();

		// The first check comes one attack interval in, and because dogAttacks starts at 0 it
		// begins with a rest.
		float dogWait = dogAttackInterval;
		float autoWithdrawThreshold = (float) Singleton<BoostManager>.instance.GetConstantValue("election_auto_withdraw", 0);
		float landslideThreshold = (float) Singleton<BoostManager>.instance.GetConstantValue("landslide_threshold", 0.0);

		int lastPercent = 50;

		List<ClickIcon.LootType> queuedLoot = new List<ClickIcon.LootType>();
		float queueWait = 0;
		float queueWaitInterval = kTapThreshold;

		// Load opponent sound
		Opponent opponent = Singleton<GameManager>.instance.GetOpponent(null);
		AudioClip opponentClip = null;
		if (opponent.isBoss && !string.IsNullOrEmpty(opponent.attackSound)) {
			opponentClip = Resources.Load<AudioClip>("Sounds/" + opponent.attackSound);
		}

		while (electionTimeRemaining > 0) {
			float lastTime = electionTimeRemaining;
			electionTimeRemaining -= Time.deltaTime;

			dogWait -= Time.deltaTime;
			bool dogAttacked = false;
			// When the wait expires, an attack happens while dogAttacks is above 0; otherwise a
			// rest begins and a new burst size is drawn. Sound and the Talking animation start
			// only on the first attack of a burst.
			if (dogWait < 0) {
				if (dogAttacks > 0) {
					float modifier = dogDPSModifiers [dogDPSModifierIndex++];
					double dogAttack = System.Math.Round (dogAttackAmount * modifier);
					if (dogDPSModifierIndex >= dogDPSModifiers.Count) {
						dogDPSModifierIndex = 0;
						dogDPSModifiers.Shuffle ();
					}
					Singleton<InventoryManager>.instance.ChangeInventory ("votes", -dogAttack);
					dogWait = dogAttackInterval;
					dogAttacks -= 1;
					dogAttacked = true;
					if (!currentlyAttacking) {
						if (opponentClip != null && opponentClip.loadState == AudioDataLoadState.Loaded) {
							Singleton<AudioManager>.instance.PlaySound (opponentClip, AudioPriority.General);
						} else {
							PlayOpponentAttackSound (Singleton<GameManager>.instance.GetOpponent (null).identifier);
						}
						currentlyAttacking = true;
						activeScene.opponentObj.StartAnimation ("Talking");
					}
				} else {
					dogWait = dogRestInterval;
					// The float Random.Range can return either bound, and attacks continue while
					// the count is above 0. A draw of 4.2 therefore gives five attacks, at counts
					// 4.2, 3.2, 2.2, 1.2 and 0.2.
					dogAttacks = UnityEngine.Random.Range (dogAttackMin, dogAttackMax);
					activeScene.opponentObj.StartAnimation ("Idle");
					currentlyAttacking = false;
				}
			}

			Singleton<GameManager>.instance.UpdateElectionProgress();

			// Reaching either threshold ends the countdown early; the result is then judged after
			// the loop.
			if (Singleton<GameManager>.instance.electionProgress <= autoWithdrawThreshold) {
				break;
			}

			if (Singleton<GameManager>.instance.electionProgress >= landslideThreshold) {
				break;
			}

			// The label changes only when the whole-second count changes and shows the remaining
			// time plus one. For example, 65.3 s left displays 01:06.
			if ((int)lastTime != (int)electionTimeRemaining) {
				int minutes = (int)(electionTimeRemaining+1) / 60;
				int seconds = (int)(electionTimeRemaining+1) % 60;
				electionTimeLabel.text = ("" + minutes.ToString ("D2") + ":" + seconds.ToString ("D2"));

				// The blink starts once per election; timerBlinkRoutine guards against a second
				// start.
				if (seconds <= 5 && timerBlinkRoutine == null) {
					electionTimeLabel.color = Color.red;
					timerBlinkRoutine = StartCoroutine (BlinkTimer ());
				}
			}

			//Update the icons
			int newPercent = Mathf.RoundToInt(Singleton<GameManager>.instance.electionProgress * 100f);
			int percentDelta = newPercent - lastPercent;
			if (dogAttacked) {
				int numberOfIcons = 1;
				if (percentDelta < 0) {
					numberOfIcons += -Mathf.RoundToInt(percentDelta*1.8f);
				}

				ClickIcon.LootType type = ClickIcon.LootType.kLootNegativeVote;

				if (queuedLoot.Count == 0) {
					queueWait = 0;
				}
				for (int i = 0; i < numberOfIcons; ++i) {
					queuedLoot.Add(type);
				}
			}

			lastPercent = newPercent;

			// Releases one queued icon every kTapThreshold seconds.
			if (queueWait <= 0 && queuedLoot.Count > 0) {
				ClickIcon.LootType type = queuedLoot.Pop ();
				// An integer range of 0 to 8 sends 5 of 9 icons from a random audience member and
				// 4 of 9 from above the opponent.
				int randomIndex = UnityEngine.Random.Range (0, 9);
				if (randomIndex < 5) {
					AudienceMember rando = activeScene.ProvideRandomAudienceMember ();
					PresentVoteIconFromAudienceMember (rando, type);
				} else {
					RectTransform dogTransform = this.activeScene.opponentObj.transform as RectTransform;
					Vector2 dogPosition = dogTransform.localPosition;
					dogPosition = dogTransform.parent.TransformPoint (dogPosition);
					dogPosition = this.iconLayer.transform.InverseTransformPoint (dogPosition);
					// Opponent-side icons start 115 units above the opponent with integer x jitter
					// of −15 to 14.
					dogPosition += new Vector2 (UnityEngine.Random.Range (-15, 15), 115);
					ClickIcon icon = GetVoteIcon (dogPosition, type);
					icon.BeginAnimation ();
				}

				queueWait = queueWaitInterval;

			} else if(queuedLoot.Count > 0) {
				queueWait -= Time.deltaTime;
			}       			

			yield return null;
		}

		// Progress of exactly 0.5 counts as a loss.
		if (Singleton<GameManager>.instance.electionProgress > 0.5f) {
			ElectionWon();
		} else {
			ElectionLost();
		}
		this._activeElection = false;
	}

	/// <summary>
	/// Chooses a bark, chirp, squeak or bloop by identifier prefix; identifiers with any other
	/// prefix play nothing.
	/// </summary>
	private void PlayOpponentAttackSound(string opponent) {
		if (opponent.StartsWith("dog")) {
			Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.dogBark, AudioPriority.General);
		} else if (opponent.StartsWith("bird")) {
			Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.parakeetChirp, AudioPriority.General);
		} else if (opponent.StartsWith("ferret")) {
			Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.ferretSqueak, AudioPriority.General);
		} else if (opponent.StartsWith("fish")) {
			Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.fishBloop, AudioPriority.General);
		} else if (opponent.StartsWith("guinea")) {
			Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.guineaPig, AudioPriority.General);
		}
	}

	/// <summary>
	/// Pulses the timer label's alpha between 0.41 and 1.11 with a one-second period while the
	/// election is active. Afterwards it restores full alpha and white, and clears
	/// timerBlinkRoutine so the next election can blink again.
	/// </summary>
	public IEnumerator BlinkTimer() {
		float elapsed = 0;
		CanvasRenderer rdr = electionTimeLabel.GetComponent<CanvasRenderer>();
		while (this._activeElection) {
			float a = (Mathf.Cos(2 * elapsed * Mathf.PI) * 0.35f) + 0.76f;
			rdr.SetAlpha (a);
			elapsed += Time.deltaTime;
			yield return null;
		}
		rdr.SetAlpha (1f);
		electionTimeLabel.color = Color.white;
		timerBlinkRoutine = null;
	}

	/// <summary>
	/// Records the win, then refreshes the cached levels and rebuilds the stage incrementally from
	/// the level just won. It plays the reward sequence, transitions the scene, and then shows
	/// either the new-office dialog or the win feedback.
	/// </summary>
	public void ElectionWon() {
		
		string runningFor = String.Format("{0}: Term {1}", _electionLevel.name, _electionLevel.stage);
		Singleton<AnalyticsManager>.instance.TagEvent("complete_election", new Dictionary<string,object>(){
			{"won", true},
			{"approval", Singleton<GameManager>.instance.electionProgress},
			{"landslide", Singleton<GameManager>.instance.electionProgress >= Singleton<BoostManager>.instance.GetConstantValue("landslide_threshold", 0)},
			{"withdraw", false},
			{"running_for_office", runningFor},
        });
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.electionVictory, 1);
		LeaveElectionMode ();
		activeScene.EndElection ();

        // Read before WinElection advances the level, so LoadCanvas gets a non-null previous level
        // and takes its incremental path.
        ElectionLevel levelWon = Singleton<GameManager>.instance.CurrentElectionLevel();
		Singleton<GameManager>.instance.WinElection ();

        pollWidget.SetMode(PollWidget.PollMode.NonElection);

		localeProgressWidget.TemporarilyDisplayString ("Election Won!", 2);
		startElectionButton.ToggleElectionButton(true);

		// The capital gift for the win needs the endorsement guide finished; before that, the
		// guide is started instead if it can be.
		if (Singleton<EndorsementGuide>.instance.HasGuideFinished ()) {
			PresentElectionWonReward (_nextElectionLevel);
		} else if(Singleton<EndorsementGuide>.instance.CanGuideStart()) {
			Singleton<EndorsementGuide>.instance.GuideStart();
		}

		// Refreshed after WinElection, so from here on _nextElectionLevel is the following
		// election.
		_electionLevel = Singleton<GameManager>.instance.CurrentElectionLevel();
		_nextElectionLevel = Singleton<GameManager>.instance.GetNextElectionLevel();

		if (Singleton<BackendManager>.instance.loggedIn) {
			Singleton<BackendManager>.instance.SetPublicInfo(Singleton<BackendManager>.instance.publicInfo, true, null);
		}

		LoadCanvas(levelWon);
        UpdateNewsTicker("Cat elected to " + _electionLevel.name + ". The campaign continues.");

		bottomMenu.Refresh ();
		progressWidget.SetElectionLevel(_nextElectionLevel, true);
		localeProgressWidget.SetElectionLevel (_nextElectionLevel);
		activeScene.SetAudience ();
		UpdateMainUI ();

		StartCoroutine (PlayerWonElection ());

		this.electionTimeLabel.gameObject.SetActive(false);
		this.startElectionButton.gameObject.SetActive(false);

        Singleton<GameManager>.instance.UpdateElectionProgress();
        
        activeScene.TransitionToNextScene(0.9f, false);

		_activeElection = false;

		// Stage 1 of the next level means a new office begins, shown with the new-position dialog
		// instead of the usual win feedback.
		if (_nextElectionLevel.stage == 1) {
			newPositionDialog.gameObject.SetActive (true);
			newPositionDialog.ShowNewPosition (_nextElectionLevel);
		} else {
			electionFeedbackWidget.ElectionOver(true);
		}
	}
		
	/// <summary>
	/// Records the loss or withdrawal, restores the non-election UI with the start button enabled,
	/// and lets GameManager apply the loss. The voter counts it reports back are not used here.
	/// </summary>
	public void ElectionLost(bool withdraw=false) {
		
		string runningFor = String.Format("{0}: Term {1}", _electionLevel.name, _electionLevel.stage);
		Singleton<AnalyticsManager>.instance.TagEvent("complete_election", new Dictionary<string,object>(){
			{"won", false},
			{"approval", Singleton<GameManager>.instance.electionProgress},
			{"landslide", false},
			{"withdraw", withdraw},
			{"running_for_office", runningFor},
		});
		UpdateNewsTicker("CAT loses election for " + _electionLevel.name + " in stunning upset.");

		LeaveElectionMode ();
		activeScene.EndElection ();

		electionTimeLabel.gameObject.SetActive(false);
		startElectionButton.gameObject.SetActive(true);
		startElectionButton.ToggleElectionButton(true);

        pollWidget.SetMode(PollWidget.PollMode.NonElection);

        double lostVoters;
        double lostAntiVoters;
		Singleton<GameManager>.instance.LoseElection (out lostVoters, out lostAntiVoters);

		if (withdraw) {
			localeProgressWidget.TemporarilyDisplayString ("Withdrew!", 1);
		} else {
			localeProgressWidget.TemporarilyDisplayString ("Election Lost!", 2);
		}

		_activeElection = false;

		electionFeedbackWidget.ElectionOver(false);
	}

    /// <summary>
    /// Drops a gift box worth the level's victoryPrestigeTokenGain in political capital after half
    /// a second.
    /// </summary>
    public void PresentElectionWonReward(ElectionLevel electionWon) {
				
        double tokens = electionWon.victoryPrestigeTokenGain;
        PresentGiftBox("political_capital", tokens, .5f);
    }

    public void PresentGiftBox(Dictionary<string,double> currencies, float delay = .5f) {
        StartCoroutine(_PresentGiftBox(currencies, delay));
    }

    public void PresentGiftBox(string currencyID, double amount, float delay = .5f) {
        Dictionary<string, double> dict = new Dictionary<string, double>();
        dict.Add(currencyID, amount);
        StartCoroutine(_PresentGiftBox(dict, delay));
    }

    /// <summary>
    /// After the delay, drops a present from 0.75 of the icon layer's height above the podium onto
    /// it over 1.2 s. When the present opens, one icon per currency flies to its widget and credits
    /// the amount on arrival. Nothing happens when the amounts sum to zero or less.
    /// </summary>
    private IEnumerator _PresentGiftBox(Dictionary<string,double> currencies, float delay) {
        yield return new WaitForSeconds(delay);
        
        double total = 0;
        List<double> amounts = new List<double>(currencies.Values);
        for (int i = 0; i < amounts.Count; i++) {
            total += amounts[i];
        }
        if (total <= 0) {
            Debug.Log("BAILED");
            yield break;
        }

        EventPresent present = GameObject.Instantiate(presentPrefab);

        RectTransform presentTrans = present.transform as RectTransform;
        presentTrans.SetParent(activeScene.balloonLayer, false);


        Vector3 podiumPosition = new Vector3(_podiumLocation.x, _podiumLocation.y - 3f);

        Vector3 destination = podiumPosition;
        podiumPosition += Vector3.up * (this.iconLayer.transform as RectTransform).rect.height * 0.75f;
        
        Vector3 origin = podiumPosition;
        presentTrans.localPosition = podiumPosition;

        float elapsed = 0;
        float duration = 1.2f;
        while (elapsed < duration) {
            float t = elapsed / duration;

            // Ease-in 1 − cos(tπ/2): halfway through, the present has covered only 29% of the
            // drop.
            t = 1.0f - Mathf.Cos(t * Mathf.PI * .5f);

            presentTrans.localPosition = Vector3.Lerp(origin, destination, t);

            elapsed += Time.deltaTime;
            yield return null;
        }
        presentTrans.localPosition = destination;

        present.OpenAfterDelay(0.025f);
        present.OnOpenPresent += delegate() {

            List<string> keys = new List<string>(currencies.Keys);

            for(int i=0; i<keys.Count; i++) {
                string currencyID = keys[i];
                double amount = currencies[currencyID];


                 string amountText = "+" + Singleton<InventoryManager>.instance.FormatValueString(amount);

			    ClickIcon.LootType type = ClickIcon.LootTypeForString(currencyID, amount);

			    ClickIcon tokenIcon = GetVoteIcon(destination, type);
                
                tokenIcon.label.text = amountText;

                // Icons start one present-height above the landing spot.
                tokenIcon.transform.localPosition += Vector3.up * presentTrans.rect.height;

			    Vector2 destinationOffset = new Vector2();
			    // With no gem icons in flight, a capital icon is aimed at the capital target's x
			    // but the gem target's y.
			    if (gemIcons.Count == 0 && type == ClickIcon.LootType.kLootPoliticalCapital) {
				    destinationOffset.Set (0, -(ClickIcon.capitalDestination - ClickIcon.gemDestination).y); 
			    } 

                tokenIcon.destination = tokenIcon.destination + destinationOffset;

                tokenIcon.scaleIn = false;
                tokenIcon.OnIconDestinationReached += delegate () {
                    if(type == ClickIcon.LootType.kLootPoliticalCapital) {
                        tokenIcons.Remove(tokenIcon);
                    } else if(type == ClickIcon.LootType.kLootGem) {
                        gemIcons.Remove(tokenIcon);
                    }

                    Singleton<InventoryManager>.instance.ChangeInventory(currencyID, amount);
                };

                // Tracking the icon makes the matching monitor slide its widget in; the arrival
                // callback removes it so the widget can slide out.
                if(type == ClickIcon.LootType.kLootPoliticalCapital) {
                    tokenIcons.Add(tokenIcon);
                } else if(type == ClickIcon.LootType.kLootGem) {
                    gemIcons.Add(tokenIcon);
                }
                tokenIcon.BeginAnimation();
            }
        };
			
    }

	/// <summary>
	/// Opens a new prestige dialog on the canvas; enforceMinimum is passed through to the dialog
	/// unchanged.
	/// </summary>
	public void ShowPrestigePrompt(bool enforceMinimum=true) {
        PrestigeDialog dialog = GameObject.Instantiate(prestigePrefab);
        dialog.gameObject.SetActive(true);
        dialog.controller = this;
        dialog.enforceMinimum = enforceMinimum;
        dialog.transform.SetParent(canvas.transform, false);
		Singleton<AnalyticsManager>.instance.TagScreen ("prestige_dialog");
    }

    public void PrestigeAcceptClicked(PrestigeDialog dialog) {
        StartCoroutine(PlayerPrestiged(dialog));
    }

    /// <summary>
    /// Runs the prestige reset in GameManager, then reloads the cached levels and rebuilds the
    /// whole stage with no previous level.
    /// </summary>
    public void PerformThePrestige() {


        Singleton<GameManager>.instance.Prestige();
        localeProgressWidget.gameObject.SetActive(true);

        _electionLevel = Singleton<GameManager>.instance.CurrentElectionLevel();
        _nextElectionLevel = Singleton<GameManager>.instance.GetNextElectionLevel();
        progressWidget.SetElectionLevel(_nextElectionLevel, false);

        LoadCanvas();


        progressWidget.SetElectionLevel(_nextElectionLevel, false);
        localeProgressWidget.SetElectionLevel(_nextElectionLevel);
        localeProgressWidget.SetElectionLocale(Singleton<GameManager>.instance.GetElectionLocale(_nextElectionLevel.electionLocale));

        bottomMenu.Refresh();
        activeScene.SetAudience();
        UpdateMainUI();
    }

    /// <summary>
    /// Pauses tasks, disables taps and buttons, and shrinks and fades the dialog out over 0.15 s. A
    /// running election is forfeited. After the celebration and confetti it waits for the
    /// retirement dialog to reach its wait state, performs the prestige and caps votes. It then
    /// restores input, resumes tasks and waits for the dialog to return to idle before hiding it.
    /// </summary>
    public IEnumerator PlayerPrestiged(PrestigeDialog dialog) {
		Singleton<TaskManager>.instance.PauseAllTasks ();
		tapEnabled = false;
		canvasButtonsGroup.alpha = 0f;
		canvasButtonsGroup.interactable = false;
		bottomMenu.GetComponent<CanvasGroup> ().interactable = false;
		CloseDebugMenu ();
		bottomMenu.CloseMenu ();
		startElectionButton.gameObject.SetActive (false);

        //Disappear the CAT
        float elapsed = 0;
        float duration = 0.15f;
        CanvasRenderer blackRdr = dialog.GetComponent<CanvasRenderer>();
        float startAlpha = blackRdr.GetAlpha();
        while (elapsed < duration) {
            float t = elapsed / duration;
            dialog.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.001f, t);
            blackRdr.SetAlpha(Mathf.Lerp(startAlpha, 0f, t));
            elapsed += Time.deltaTime;
            yield return null;
        }
        Destroy(dialog.gameObject);

		//This will lose a non-prestige election
		if (_activeElection) {
			double lostVotes;
			double lostAntiVotes;
			Singleton<GameManager>.instance.LoseElection (out lostVotes, out lostAntiVotes);
			yield return new WaitForSeconds(0.5f);
		}

		Singleton<AudioManager>.instance.PlayBackgroundClip (Singleton<AudioManager>.instance.prestige);

		activeScene.RetirementCelebrationStart ();
		yield return new WaitForSeconds (1.5f);

        GameObject[] emitters = confettiEmitter.Children(); 
        for (int i = 0; i < emitters.Length; ++i) {
			GameObject obj = emitters [i];
			ParticleSystem emitter = obj.GetComponent<ParticleSystem> ();
			emitter.Play ();
		}

		yield return new WaitForSeconds (1.0f);

		this.retirementAnimationDialog.gameObject.SetActive (true);
		this.retirementAnimationDialog.StartRetirement ();

		// Polls every 0.25 s until the retirement animation reaches RetirementWait.
		while (this.retirementAnimationDialog.state != RetirementAnimationDialog.RetirementState.RetirementWait) {
			yield return new WaitForSeconds (0.25f);
		}

		activeScene.RetirementCelebrationEnd ();
		PerformThePrestige();


        // After the reset, the vote inventory is capped at the non-election cap.
        Singleton<InventoryManager>.instance.SetMaximumForItem("votes", Singleton<GameManager>.instance.GetNonElectionVoteCap());

		canvasButtonsGroup.alpha = 1f;
		canvasButtonsGroup.interactable = true;
		tapEnabled = true;
		bottomMenu.GetComponent<CanvasGroup> ().interactable = true;

		Singleton<TaskManager>.instance.ResumeAllTasks ();
		yield return new WaitForSeconds(1.0f);

		for (int i = 0; i < emitters.Length; ++i) {
			GameObject obj = emitters [i];
			ParticleSystem emitter = obj.GetComponent<ParticleSystem> ();
			emitter.Stop ();
		}

		// Opens the endorsements tab before the retirement dialog closes, so it is showing
		// underneath.
		bottomMenu.TabClicked(InvestmentTab.Endorsements, bottomMenu.endorsementButton);
		retirementAnimationDialog.CloseRetirement ();
		while (this.retirementAnimationDialog.state != RetirementAnimationDialog.RetirementState.Idle) {
			yield return new WaitForSeconds (0.20f);
		}
		this.retirementAnimationDialog.gameObject.SetActive (false);
	}

	/// <summary>
	/// Instantiates the new-endorsement dialog and plays the unlock sound; EndorsementDialogClosed
	/// destroys it and refreshes the menu.
	/// </summary>
	public void PurchaseRandomPrestigeItem() {
		NewEndorsementDialog endorsementDialog = GameObject.Instantiate(newEndorsementDialogPreb);
		endorsementDialog.transform.SetParent(canvas.transform, false);

		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.endorsementUnlock, 1);
	}

	public void EndorsementDialogClosed(NewEndorsementDialog dialog) {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        Destroy(dialog.gameObject);
		bottomMenu.Refresh ();
	}

	/// <summary>
	/// Pushes the info dialog's close method onto the back-button stack;
	/// EndorsementInfoDialogClosed removes it again.
	/// </summary>
	public void ViewEndorsementClicked(PrestigeItem item) {
		EndorsementInfoDialog infoDialog = GameObject.Instantiate (endorsementInfoDialogPrefab);
		infoDialog.transform.SetParent (canvas.transform, false);
		infoDialog.SetItem (item);
		Singleton<AnalyticsManager>.instance.TagScreen ("endorsement_info");
		this.OnBackButtonPressed += infoDialog.CloseClicked;
	}

	public void EndorsementInfoDialogClosed(EndorsementInfoDialog dialog) {
		OnBackButtonPressed -= dialog.CloseClicked;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        Destroy(dialog.gameObject);
		bottomMenu.Refresh ();
	}



    /// <summary>
    /// Absences at or over idle_popup_elapsed_minimum (default 120 s) show the app-rating prompt if
    /// it can appear, otherwise the idle popup. Shorter absences pay the rounded cash straight away
    /// in five bursts from the cat. The voter amount is used only by the popup.
    /// </summary>
    public void IdleCurrencyGained(TimeSpan elapsed, double voters, double cash) {
        double idleDialogThreshold = Singleton<BoostManager>.instance.GetConstantValue("idle_popup_elapsed_minimum", 0);
        if (idleDialogThreshold <= 0) {
            idleDialogThreshold = 2 * 60; // default = 2 minutes
        }

        // If user has been gone for a while, show the dialog. otherwise, auto-collect idle currency and animate.
        if (elapsed.TotalSeconds >= idleDialogThreshold) {
            if (Singleton<AppRatingManager>.instance.CanShowPrompt()) {
                PresentAppRatingPrompt();
            } else {
                PresentIdleCurrencyGained(voters, cash);
            }
        } else {
            StartCoroutine(AnimateIdleCurrency(System.Math.Round(cash), 5));
        }
    }

    /// <summary>
    /// Skips amounts under 0.5 cash. An existing popup on the canvas accumulates the new amounts; a
    /// new popup picks its cash-stack size once. When the popup closes, the cash flies in five
    /// bursts, or ten if doubled.
    /// </summary>
    public void PresentIdleCurrencyGained(double voters, double cash) {
        if (cash < .5) {
            return;
        }

        // There's already a popup instantiated, just modify the values
        IdleCurrencyPopup existingPopup = this.canvas.GetComponentInChildren<IdleCurrencyPopup>();

        if (existingPopup == null) {
            existingPopup = Instantiate(idlePrefab);
            existingPopup.OnIdlePopupClosed += delegate (double cashGained, bool doubled) {
                activeIdlePopup = null;

                int bursts = 5 * (doubled ? 2 : 1);
                Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cashSound, AudioPriority.General);
                StartCoroutine(AnimateIdleCurrency(System.Math.Round(cashGained), bursts));
            };

            // Figure out what cash stack size to use
            double votesPerSec = Singleton<TaskManager>.instance.CurrencyPerSecond(true, true, "votes");
            // Idle votes per second = votes per second × the idle multiplier for votes × (1 +
            // idle_income_percent).
            double idleVotesPerSec = votesPerSec * Singleton<IdleManager>.instance.GetMultiplierForCurrency("votes");
            idleVotesPerSec *= (1.0 + Singleton<BoostManager>.instance.GetConstantValue("idle_income_percent", 0));

            // How much time are we talking about?
            double idleTime = cash / idleVotesPerSec;

            // How many hours of cash for each stack size?
            double smallStackThreshold = Singleton<BoostManager>.instance.GetConstantValue("small_cash_stack_threshold", 0);
            if(smallStackThreshold == 0) {
                smallStackThreshold = 1; // default = 1 hr
            }
            double mediumStackThreshold = Singleton<BoostManager>.instance.GetConstantValue("medium_cash_stack_threshold", 0);
            if (mediumStackThreshold == 0) {
                mediumStackThreshold = 6; // default = 6 hr
            }

            // Set the idle inventory stack size
            double timeThreshold = 3600; // 1 hr, in sec
            // Stack size comes from cash divided by the idle vote rate, in hours. For example,
            // 36,000 at 5 per second is 7,200 s, which is 2 hours. That is not under the small
            // threshold (default 1 hour) but is under the medium one (default 6 hours), so the
            // stack is Medium.
            if(idleTime < (smallStackThreshold * timeThreshold)) {
                existingPopup.SetStackSize(IdleCurrencyPopup.CashStack.Small);
            } else if (idleTime < (mediumStackThreshold * timeThreshold)) {
                existingPopup.SetStackSize(IdleCurrencyPopup.CashStack.Medium);
            } else {
                existingPopup.SetStackSize(IdleCurrencyPopup.CashStack.Large);
            }
        }
        
        existingPopup.gainedVotes += voters;
        existingPopup.gainedCash += cash;
        existingPopup.UpdateMessage();

        existingPopup.transform.SetParent(canvas.transform, false);
        this.activeIdlePopup = existingPopup;
        Singleton<AnalyticsManager>.instance.TagScreen("idle_currency");
    }

    /// <summary>
    /// Splits cash into rounded bursts 0.05 s apart, each crediting its own amount on arrival, with
    /// the last burst taking the remainder. For example, 23 in 5 bursts gives 5, 5, 5, 5 and 3.
    /// Math.Round rounds halves to even.
    /// </summary>
    public IEnumerator AnimateIdleCurrency(double cashGained, int burstCount) {
        double cashAmount = System.Math.Round(cashGained / burstCount);
        // Don't give more idle rewards then we need to through the cat
        if (cashGained < burstCount) {
            // Fewer whole units than bursts switches to one unit per burst: 3 with 5 bursts
            // becomes 3 bursts of 1.
            cashAmount = 1;
            burstCount = ((int)cashGained);
        }
        string gainString = Singleton<InventoryManager>.instance.FormatValueString(cashAmount);

        ClickIcon.LootType lootType = ClickIcon.LootType.kLootCash;
        Vector2 destination = ClickIcon.cashDestination;

        yield return new WaitForSeconds(0.05f);

        while (burstCount-- > 0 && cashGained > 0) {
            // if this is the last burst, just set the cash amount to everything left over
            if (burstCount == 0) {
                cashAmount = cashGained;
                gainString = Singleton<InventoryManager>.instance.FormatValueString(cashAmount);
            }

            cashGained -= cashAmount;

            Vector2 origin = CatPosition();
            Vector2 randomMovement = UnityEngine.Random.insideUnitCircle;
            // Burst origins spread up to 150 units sideways and 20 vertically around the cat.
            origin += new Vector2(randomMovement.x * 150, randomMovement.y * 20);

            ClickIcon burstIcon = ClickIcon.CreateAtPosition(origin, gainString, lootType, iconLayer);
            burstIcon.destination = destination;
            burstIcon.scaleIn = false;
            burstIcon.BeginAnimation();
            // Each icon credits its own burst's amount, so the bursts add up to cashGained.
            double burstAmount = cashAmount;
            burstIcon.OnIconDestinationReached += delegate () {
                Singleton<InventoryManager>.instance.ChangeInventory("coin", burstAmount);
            };

            yield return new WaitForSeconds(0.05f);
        }
    }

	/// <summary>
	/// Shows one rating dialog at a time. Unity's overloaded equality makes a destroyed dialog
	/// compare equal to null, so another can open after it closes. Showing it marks the prompt as
	/// shown with AppRatingManager.
	/// </summary>
	public void PresentAppRatingPrompt() {
		if (appRatingDialog != null) {
			return;
		}

		Debug.Log ("Prompting app rating");
		GameObject appRatingDialogObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/AppRatingDialog"));
		appRatingDialog = appRatingDialogObject.GetComponent<AppRatingDialog>();

		appRatingDialog.transform.SetParent (Singleton<GameController>.instance.bottomMenu.transform.parent, false);
		appRatingDialog.transform.localScale = Vector3.one;
		appRatingDialog.transform.localPosition = Vector3.zero;

		Singleton<AppRatingManager>.instance.MarkPromptShown ();
	}

	/// <summary>
	/// Same single-instance rule as the rating dialog; it passes both packages and the purchase
	/// callback to the dialog, then refreshes its package display.
	/// </summary>
	public void ShowBackedPurchasePrompt(Package closestPackage, Package recommendedPackage, InventoryManager.BackedPurchaseCallback callback) {
		if (backedPurchaseDialog != null) {
			return;
		}

		GameObject backedPurchaseDialogObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/BackedPurchaseDialog"));
		backedPurchaseDialog = backedPurchaseDialogObject.GetComponent<BackedPurchaseDialog>();

		backedPurchaseDialog.transform.SetParent (Singleton<GameController>.instance.bottomMenu.transform.parent, false);
		backedPurchaseDialog.transform.localScale = Vector3.one;
		backedPurchaseDialog.transform.localPosition = Vector3.zero;

		backedPurchaseDialog.ClosestPackage = closestPackage;
		backedPurchaseDialog.RecommendedPackage = recommendedPackage;
		backedPurchaseDialog.PurchaseCallback = callback;
		backedPurchaseDialog.UpdatePackages();
	}

	/// <summary>
	/// Same single-instance rule; fills the header, description and formatted cost and hands over
	/// the callback.
	/// </summary>
	public void ShowPremiumSpeedupPrompt(string headerText, string descriptionText, double costAmount, PremiumSpeedupDialog.PremiumSpeedupCallback callback) {
		if (premiumSpeedupDialog != null) {
			return;
		}

		GameObject premiumSpeedupDialogObject = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/PremiumSpeedupDialog"));
		premiumSpeedupDialog = premiumSpeedupDialogObject.GetComponent<PremiumSpeedupDialog>();

		premiumSpeedupDialog.transform.SetParent (Singleton<GameController>.instance.bottomMenu.transform.parent, false);
		premiumSpeedupDialog.transform.localScale = Vector3.one;
		premiumSpeedupDialog.transform.localPosition = Vector3.zero;

		premiumSpeedupDialog.HeaderLabel.text = headerText;
		premiumSpeedupDialog.DescriptionLabel.text = descriptionText;
		premiumSpeedupDialog.PriceLabel.text = Singleton<InventoryManager>.instance.FormatValueString(costAmount);
		premiumSpeedupDialog.CostAmount = costAmount;
		premiumSpeedupDialog.SpeedupCallback = callback;
	}

	public void PassiveTaskUpgraded(PassiveTask task) {
		UpdateNewsTicker (task.description);
	}

	public void ActiveTaskUpgraded(ActiveTask task) {
		UpdateNewsTicker(GetActiveLevel().news);
	}

    public void CurrencyPerSecondUpdated() {

    }

	/// <summary>
	/// Cash for a popped audience bloop is CashPerClick × a random factor of 1.0 to 1.5 in 0.1
	/// steps × bloop_popped_multiplier × (1 + bloop_popped_bonus) × (1 + online_payout_increase),
	/// with a floor of 1. A missing multiplier constant makes the product 0, so the payout is 1.
	/// The cash boost runs when the icon reaches the cash label.
	/// </summary>
	public void BloopPopped(AudienceMember member) {
		double gain = CashPerClick() * (1.0f + 0.1f * UnityEngine.Random.Range(0, 6)) * Singleton<BoostManager>.instance.GetConstantValue("bloop_popped_multiplier", 0);
        gain *= (1.0 + Singleton<BoostManager>.instance.GetConstantValue("bloop_popped_bonus", 0)) * (1.0 + Singleton<BoostManager>.instance.GetConstantValue("online_payout_increase", 0));
		gain = Math.Max (1, gain);
		DiscreteBoost dBoost = new DiscreteBoost (gain, "coin");
		string amountText = "+" + Singleton<InventoryManager>.instance.FormatValueString (gain);

		RectTransform trans = member.transform as RectTransform;
		Vector2 localPos = trans.localPosition;
		// The icon starts one member-height above the member, converted from audience-area space
		// to canvas space.
		localPos += new Vector2 (0, trans.rect.height );
		Vector3 converted = activeScene.audienceArea.transform.TransformPoint (new Vector3 (localPos.x, localPos.y, 0));
		converted = canvas.transform.InverseTransformPoint (converted);

		ClickIcon bloop = ClickIcon.CreateAtPosition (converted, amountText, ClickIcon.LootType.kLootCash, iconLayer);
		bloop.destination = ClickIcon.cashDestination;
		bloop.scaleIn = false;
		bloop.BeginAnimation();
        bloop.OnIconDestinationReached += delegate () {
			Singleton<BoostManager>.instance.RunBoost (dBoost);
        };

		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.cashSound, AudioPriority.General);
	}

	/// <summary>
	/// Every event the EventManager schedules is logged and then run immediately.
	/// </summary>
	private void EventScheduled(GameEvent gameEvent) {
		Debug.Log ("Running event: " + gameEvent.name);
		gameEvent.RunEvent ();
	}

	/// <summary>
	/// For finished news events with an instant boost, shows an icon from the cat worth per-second
	/// income × the boost multiplier. The icon does not credit anything. Vote icons are skipped
	/// while votes are frozen, because the destination then stays at the zero vector.
	/// </summary>
	private void EventFinished(GameEvent gameEvent) {
		if (gameEvent is NewsEvent) {
			NewsEvent newsEvent = (NewsEvent)gameEvent;
			if (newsEvent.Boost () is InstantBoost) {
				InstantBoost iBoost = (InstantBoost)newsEvent.Boost ();
				double currPerSec = Singleton<TaskManager>.instance.CurrencyPerSecond (false, false, iBoost.itemIdentifier);
				double value = currPerSec * iBoost.multiplier;
				string amountText = "+" + Singleton<InventoryManager>.instance.FormatValueString (value);

                Vector2 origin = CatPosition();

				ClickIcon.LootType lootType = ClickIcon.LootType.kLootVote;
				Vector2 destination = Vector2.zero;

				if (iBoost.itemIdentifier == "coin") {
					lootType = ClickIcon.LootType.kLootCash;
					destination = ClickIcon.cashDestination;
				} else if (!Singleton<GameManager> .instance.VotesFrozen) {
					lootType = ClickIcon.LootType.kLootVote;
					destination = ClickIcon.voteDestination;
				}

				if (destination != Vector2.zero) {
                    ClickIcon bloop = ClickIcon.CreateAtPosition(origin, amountText, lootType, iconLayer);
                    bloop.destination = destination;
                    bloop.scaleIn = false;
                    bloop.BeginAnimation();
				}
			}
		}
	}

	public void DailyRewardClicked() {
		dailyRewardsDialog.gameObject.SetActive (true);
		dailyRewardsDialog.OpeningDialog ();
	}

    #region Political Spot Icon
	/// <summary>
	/// Checks once a second until the daily rewards button is active, then ends. The button needs
	/// the supporters guide finished and a reward that can be both shown and accepted.
	/// </summary>
	public IEnumerator _UpdateDailyRewardButton() {
		while (!dailyRewardsButton.isActiveAndEnabled) {
			bool enable = Singleton<SupportersGuide>.instance.HasGuideFinished () && Singleton<DailyRewardManager>.instance.CanShowDailyRewards () && Singleton<DailyRewardManager>.instance.CanAcceptReward ();
			dailyRewardsButton.gameObject.SetActive (enable);
			yield return new WaitForSeconds (1.0f);
		}
	}

    /// <summary>
    /// Records whether a video ad can play now, keeps that flag updated from the ad manager's
    /// callback, and starts a once-a-second refresh of the icon.
    /// </summary>
    private void SetupPoliticalSpotIcon() {
        adAvailable = Singleton<AdManager>.instance.canShowVideoAd(null);
        Singleton<AdManager>.instance.availabilityChangedCallback += AdBecameAvailable;
        StartCoroutine(_UpdatePoliticalSpotIcon());
    }

    private void AdBecameAvailable(bool available) {
        adAvailable = available;
    }

    /// <summary>
    /// Opens the spinner dialog, pushes its back handler, and slides it down from one dialog-height
    /// above the centre over 0.8 s.
    /// </summary>
    public void PoliticalSpotClicked() {
		Singleton<AnalyticsManager>.instance.TagScreen ("political_spot");
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        spinnerDialog.gameObject.SetActive(true);
        OnBackButtonPressed += spinnerDialog.BackButtonPressed;

		//Move the dialog in the a nice motion
		RectTransform spinnerTrans = spinnerDialog.rectTransform;
		spinnerTrans.localPosition = new Vector3 (0, spinnerTrans.rect.height, 0);
		GoTweenConfig config = new GoTweenConfig ();
		config.localPosition (Vector3.zero, false);
		config.setEaseType (GoEaseType.QuadInOut);
		Go.to (spinnerTrans, 0.8f, config);
	}

    /// <summary>
    /// Shows one of three states. While a spin boost runs, the icon shows multiplier + 1 (a
    /// multiplier of 1 shows 2) and a countdown rounded up to whole seconds, and is tappable only
    /// if an ad is available. With no boost but an ad and the guide available, it shows SPIN!.
    /// Otherwise it is hidden. Making the icon appear starts the supporters guide.
    /// </summary>
    private void UpdatePoliticalSpotIcon() {
        IFiniteBoost currentBoost = spinnerDialog.GetRunningBoost();
        bool guideIsAvailable = Singleton<SupportersGuide>.instance.HasGuideFinished() || Singleton<SupportersGuide>.instance.CanGuideStart();
        if(currentBoost != null) {
            if(!politicalSpotIcon.isActiveAndEnabled) {
                Singleton<SupportersGuide>.instance.GuideStart();
                politicalSpotIcon.gameObject.SetActive(true);
            }

            int displayAmount = (int) System.Math.Round((currentBoost as Boost).multiplier) + 1;
            politicalSpotIcon.SetRunningBoost(displayAmount);

            if (politicalSpotIcon.IsSpinning ()) {
				politicalSpotIcon.StopSpinning ();
			}

            politicalSpotIcon.bonusText.enabled = true;
            politicalSpotIcon.button.interactable = adAvailable;

            politicalSpotIcon.timerText.enabled = true;
            politicalSpotIcon.timerText.text = GameManager.TimeStringForSeconds ((int)System.Math.Ceiling(currentBoost.GetCurrentDuration ()));
        } else if(adAvailable && guideIsAvailable) {
            if (!politicalSpotIcon.gameObject.activeInHierarchy) {
                Singleton<SupportersGuide>.instance.GuideStart();
            }

            politicalSpotIcon.gameObject.SetActive(true);
            if (politicalSpotIcon.banner != null) {
				politicalSpotIcon.banner.sprite = politicalSpotIcon.bannerSprites [0];
				politicalSpotIcon.timerText.text = "SPIN!";
				if (!politicalSpotIcon.IsSpinning ()) {
					politicalSpotIcon.SetSpinning ();
				}
			}
            politicalSpotIcon.bonusText.enabled = false; 
            politicalSpotIcon.button.interactable = true;
        } else {
            politicalSpotIcon.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Formats seconds as mm:ss under an hour and as h:mm from an hour up: 125 gives 02:05 and 3725
    /// gives 1:02.
    /// </summary>
    private string FormatTime(double time) {
        int hours = (int)(time / 3600);
        int minutes = (int)((time % 3600) / 60);
        int seconds = (int)(time % 60);

        if (hours == 0) {
            // just minutes and seconds
            return minutes.ToString("D2") + ":" + seconds.ToString("D2");
        } else {
            // hours and minutes
            return hours + ":" + minutes.ToString("D2");
        }
    }

    private IEnumerator _UpdatePoliticalSpotIcon() {
        while (true) {
            UpdatePoliticalSpotIcon();
            yield return new WaitForSeconds(1f);
        }
    }
    #endregion

    /// <summary>
    /// Point 0.8 of the cat's height above its pivot in canvas space; a 200-unit cat gives a point
    /// 160 units up.
    /// </summary>
    public Vector2 CatPosition() {
        RectTransform catTransform = cat.transform as RectTransform;

        Vector2 position = cat.transform.localPosition;
        position += new Vector2(0, catTransform.rect.size.y * 0.8f);
        position = catTransform.parent.TransformPoint(position);
        position = canvas.transform.InverseTransformPoint(position);
        return position;
    }

	#region OfferWall Integration
	/// <summary>
	/// Subscribes to offer-wall events and stores the first install time in UTC once. Every package
	/// purchase then updates the purchase dates that IsOfferwallUnlocked reads.
	/// </summary>
	public void SetupOfferwall() {
		Singleton<AdManager>.instance.offersOpenedCallback += OffersOpened;
		Singleton<AdManager>.instance.offersClosedCallback += OffersClosed;
		Singleton<AdManager>.instance.offerRedeemedCallback += OfferRedeemed;

		if(string.IsNullOrEmpty(PlayerPrefs.GetString("install_date"))) {
			PlayerPrefs.SetString("install_date", System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			PlayerPrefs.Save();
		}
		Singleton<InventoryManager>.instance.OnPackagePurchased += delegate (Package package) {
			UpdateOfferwallIAPDate();
		};
	}

	/// <summary>
	/// first_iap_date is written once, on the first purchase; last_iap_date is overwritten on every
	/// purchase.
	/// </summary>
	public void UpdateOfferwallIAPDate() {
		if(string.IsNullOrEmpty(PlayerPrefs.GetString("first_iap_date"))) {
			PlayerPrefs.SetString("first_iap_date", System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
		}
		PlayerPrefs.SetString("last_iap_date", System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Unlocks the offer wall once the reference date is older than offerwall_delay_days (default
	/// 7). The reference is the first purchase date if one is stored, else the install date, else
	/// now; with no stored dates it stays locked. Both dates are stored in UTC.
	/// </summary>
	public bool IsOfferwallUnlocked() {
		if (!Singleton<AdManager>.instance.canShowOfferwall ()) {
			return false;
		}

		System.DateTime relevantDate = System.DateTime.Now;
		string installDate = PlayerPrefs.GetString("install_date");
		if(!string.IsNullOrEmpty(installDate)) {
			// On a parse failure, DateTime.TryParse sets the out value to DateTime.MinValue.
			System.DateTime.TryParse(installDate, out relevantDate);
		}

		string firstIap = PlayerPrefs.GetString("first_iap_date");
		if(!string.IsNullOrEmpty(firstIap)) {
			System.DateTime.TryParse(firstIap, out relevantDate);
		}

		relevantDate = relevantDate.ToUniversalTime();
		int delayDays = (int) Singleton<BoostManager>.instance.GetConstantValue("offerwall_delay_days", 7);

		System.DateTime delayStart = System.DateTime.UtcNow.Subtract(TimeSpan.FromDays(delayDays));

		Debug.Log ("Checking if offerwall should show: " + relevantDate.ToString() + " vs. " + delayStart.ToString());
		if(relevantDate < delayStart) {
			return true;
		}

		return false;
	}

	public void OffersOpened() {
		isOfferwallOpen = true;
	}

	public void OffersClosed() {
		isOfferwallOpen = false;

		if(delayedOfferwallCheck == null) {
			//The Tapjoy check for available credits doesn't get run right away, so skip trying to animate gems right away.
			delayedOfferwallCheck = StartCoroutine(DelayedOfferwallCheck());
		}
	}

	public IEnumerator DelayedOfferwallCheck() {
		// Offerwall credits are checked 5 minutes after it closes. Only one check is scheduled at a
		// time; the handle is cleared once it has run, so a later close schedules another.
		yield return new WaitForSeconds(5 * 60.0f);
		Singleton<AdManager>.instance.checkForOfferwallCredits();
		delayedOfferwallCheck = null;
	}

	/// <summary>
	/// Zero or negative amounts are ignored; positive ones are added to the pending total and
	/// animated.
	/// </summary>
	public void OfferRedeemed(int amount) {
		if(amount > 0) {
			pendingOfferGems += amount;
			AnimateOfferGems();
		}
	}

	/// <summary>
	/// While the offer wall is open, retries every 0.1 s. Once it is closed, all pending gems fly
	/// from the cat in one icon, are tracked so the gem widget slides in, and are credited on
	/// arrival.
	/// </summary>
	public void AnimateOfferGems() {
		if(!isOfferwallOpen) {
			double gemGrant = pendingOfferGems;
			pendingOfferGems = 0;

			ClickIcon trophyBloop = GetVoteIcon(CatPosition(), ClickIcon.LootType.kLootGem);
			trophyBloop.label.text = Singleton<InventoryManager>.instance.FormatValueString(gemGrant);
			trophyBloop.BeginAnimation();
			gemIcons.Add(trophyBloop);

			trophyBloop.OnIconDestinationReached += delegate() {
				Singleton<InventoryManager>.instance.ChangeInventory("gem", gemGrant);
				gemIcons.Remove(trophyBloop);
			};

		} else {
			StartCoroutine(RetryAnimateOfferGems());
		}
	}

	public IEnumerator RetryAnimateOfferGems() {
		yield return new WaitForSeconds(0.1f);
		AnimateOfferGems();
	}
	#endregion
	/// <summary>
	/// Counts running indefinite boosts whose identifier starts with permanent_perk_multiplier and
	/// removes every one past permanent_boost_max (default 2). Iterating over a copy lets removal
	/// proceed without changing the list being walked. The refund is 240 gems per extra boost: four
	/// boosts with a max of 2 remove two and grant 480. The migration flag is written only after
	/// that gem icon lands. Below the max, the flag is not written and the check runs again next
	/// launch.
	/// </summary>
	public void CheckForTooManyPermanentMultipliers() {
		if (!PlayerPrefs.HasKey ("migrated-perma-multipliers-0803")) {
			int runningMultipliers = 0;
			int max = (int)Singleton<BoostManager>.instance.GetConstantValue ("permanent_boost_max", 2);
			List<IndefiniteBoost> boosts = new List<IndefiniteBoost>(Singleton<BoostManager>.instance.runningIndefiniteBoosts);
			for(int i=0; i < boosts.Count; ++i) {
				IndefiniteBoost boost = boosts[i];
				if (boost.identifier.StartsWith ("permanent_perk_multiplier")) {
					++runningMultipliers;
					if (runningMultipliers > max) {
						Singleton<BoostManager>.instance.RemoveIndefiniteBoost (boost);
					}
				}
			}

			Debug.LogFormat ("Perma multiplier max of {0}, Own {1}", max, runningMultipliers);

			if (runningMultipliers > max) {
				string message = "In order to balance the game properly, we have decided to cap the number of Permanent Support Boosts available. We are refunding you 120% the cost of any extras you purchased. Thanks for playing, and sorry for the inconvenience.";
				GenericDialog dialog = Singleton<GameController>.instance.GetGenericDialog ();
				GenericDialog.GenericDialogResult result = delegate (bool okay) {
					double gemGrant = 120.0 * 2 * (runningMultipliers - max);
					ClickIcon trophyBloop = GetVoteIcon (CatPosition (), ClickIcon.LootType.kLootGem);
					trophyBloop.label.text = Singleton<InventoryManager>.instance.FormatValueString (gemGrant);
					trophyBloop.BeginAnimation ();
					gemIcons.Add (trophyBloop);

					trophyBloop.OnIconDestinationReached += delegate () {
						Singleton<InventoryManager>.instance.ChangeInventory ("gem", gemGrant);
						gemIcons.Remove (trophyBloop);
						PlayerPrefs.SetInt ("migrated-perma-multipliers-0803", 1);
						PlayerPrefs.Save ();
					};
				};
				dialog.ShowDialog (message, false, result);
			}
		}
	}
}
