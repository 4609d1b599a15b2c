using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using IdleEngine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.SocialPlatforms;

public class GameManager : Singleton<GameManager> {

	public const string ELECTION_CURRENCY_ID = "elections_won_0323";
	public const string PREMIUM_CURRENCY_ID = "gem";
	public const string PRESTIGE_CURRENCY_ID = "political_capital";
	public const string SECONDARY_CURRENCY_ID = "votes";
	public const string LOCALE_CURRENCY_ID = "defeated_locale";
	public const string EVENT_POINTS = "event_point";

	public static string DEFAULT_NAME = "Bailey";
	public string catName = DEFAULT_NAME;
	public string catSlogan = "I like cat!";

	private static double MIN_CURRENCY = 1000;
	private bool RelativeVoterCounts = false;

	private static Dictionary<string, string> iOSToAndroidIDs = new Dictionary<string, string> () {
		{ "com.norvelix.politicats.election_100", "YOUR_PLAY_GAMES_ID_ELECTION_100" },
		{ "com.norvelix.politicats.balloon_1000", "YOUR_PLAY_GAMES_ID_BALLOON_1000" },
		{ "com.norvelix.politicats.cash_trillion", "YOUR_PLAY_GAMES_ID_CASH_TRILLION" },
		{ "com.norvelix.politicats.retire_1", "YOUR_PLAY_GAMES_ID_RETIRE_1" },
		{ "com.norvelix.politicats.endorsement_1", "YOUR_PLAY_GAMES_ID_ENDORSEMENT_1" },
		{ "com.norvelix.politicats.hire_volunteer", "YOUR_PLAY_GAMES_ID_HIRE_VOLUNTEER" },
		{ "com.norvelix.elections_won", "YOUR_PLAY_GAMES_ID_ELECTIONS_WON" },
		{ "com.norvelix.tournament_points", "YOUR_PLAY_GAMES_ID_TOURNAMENT_POINTS" }
	};

	public GameManager () { }

	public bool VotesFrozen {
		get { return _votesFrozen; }
	}

	public delegate void ResultDelegate (bool success);
	public ResultDelegate OnGameLoaded;

	public delegate void IdleCurrencyGained (TimeSpan timeElapsed, double idleVotes, double idleCash);
	public IdleCurrencyGained OnIdleCurrencyGained;

	public delegate void ElectionWonDelegate (ElectionLevel newPosition);
	public ElectionWonDelegate OnElectionWon;

	public delegate void VotesFrozenDelegate (bool frozen);
	public VotesFrozenDelegate OnVoteFreezeChange;

	public delegate void ListenerDelegate ();
	public ListenerDelegate OnPrestige;

	public delegate void CatInfoChangedDelegate (string name, string slogan);
	public CatInfoChangedDelegate OnCatInfoChanged;

	public delegate void LocaleCompleted (ElectionLocale locale);
	public LocaleCompleted OnLocaleCompleted;

	private bool started = false;
	public List<ListenerDelegate> prestigeListeners;

	#region Opponents

	public Dictionary<string, Opponent> opponents;
	private List<Opponent> opponentPool;
	public List<int> opponentShufflebag;
	public Opponent currentOpponent;

	#endregion

	#region Election Processing

	// whether or not votes shouldn't be updated because an election is active
	private bool _votesFrozen = false;
	private bool electionActive = false;

	private double nonElectionVoteCap;
	private double electionVoteCap;

	public bool IsElectionActive() {
		return electionActive;
	}

	public double GetNonElectionVoteCap() {
		return nonElectionVoteCap;
	}

	public double GetElectionVoteCap() {
		return electionVoteCap;
	}

	public void FreezeVoterTasks() {
		_votesFrozen = true;
		List<string> voteTaskNames = TaskManager.instance.GetAllPassiveTasksByCurrency(SECONDARY_CURRENCY_ID);
		for ( int i = 0; i < voteTaskNames.Count; i++) {
			string taskName = voteTaskNames[i];
			PassiveTask task = TaskManager.instance.GetPassiveTaskByName(taskName);
			task.paused = true;
		}
		if (OnVoteFreezeChange != null) {
			OnVoteFreezeChange(true);
		}
	}

	public void UnfreezeVoterTasks() {
		_votesFrozen = false;
		List<string> voteTaskNames = TaskManager.instance.GetAllPassiveTasksByCurrency(SECONDARY_CURRENCY_ID);
		for ( int i = 0; i < voteTaskNames.Count; i++) {
			string taskName = voteTaskNames[i];
			PassiveTask task = TaskManager.instance.GetPassiveTaskByName(taskName);
			task.paused = false;
		}
		if (OnVoteFreezeChange != null) {
			OnVoteFreezeChange(false);
		}
	}

	public bool AttemptedElection { get; set; }

	#endregion

	protected override void Awake() {
		base.Awake();
	}

	// Use this for initialization
	void Start () {
		prestigeListeners = new List<ListenerDelegate> ();
		QualitySettings.vSyncCount = 0;
		Application.targetFrameRate = 30;

		BackendManager.instance.LoginAndLoad ((result) => {
			// Below the minimum version, nothing is loaded and listeners are told the load failed.
			if (BackendManager.instance.belowMinVersion) {
				if (OnGameLoaded != null) {
					OnGameLoaded (false);
				}
				return;
			}

			LoadOpponents ();

			LoadElectionData ();

			SaveManager.instance.LoadGame (new PoliticatsSaveState (), () => {
				// The current vote inventory becomes the locale baseline so loaded votes are not
				// counted as new progress.
				lastLocaleProgress = InventoryManager.instance.InventoryOfItem (SECONDARY_CURRENCY_ID);

				LoadElectionStatus ();
				//# Load extra systems
				LoadPerks ();

				// Set up idle income only if and after we have loaded the game (this avoids having to resolve a save file)
				IdleManager.instance.idleCurrencyIDs.Add ("coin");
				IdleManager.instance.idleCurrencyIDs.Add (SECONDARY_CURRENCY_ID);
				// Maximum idle hours is in hours so convert to seconds
				double maxIdleSeconds = BoostManager.instance.GetConstantValue ("maximum_idle_hours", 2 * 24d) * 60 * 60;
				IdleManager.instance.SetLimitsForCurrency (SECONDARY_CURRENCY_ID, maxIdleSeconds, 0);

				// Add an analytics hook for sending the super properties we need
				AnalyticsManager.instance.GetSuperProperties += GetSuperProperties;

				DailyRewardManager.instance.GetServerInventory ();

				nonElectionVoteCap = _nextElectionLevel.GetLocaleThreshold ();
				// Outside elections, the vote maximum is the next level's locale threshold.
				InventoryManager.instance.SetMaximumForItem(SECONDARY_CURRENCY_ID, nonElectionVoteCap);
				electionVoteCap = _nextElectionLevel.GetVoterCount ();

				PrestigeItemManager.instance.OnPrestigeItemDismissed += PrestigeItemDismissed;
				PrestigeItemManager.instance.OnPrestigeItemUpgradedOrBought += PrestigeItemUpgradedOrBought;

				InventoryManager.instance.OnPackagePurchased += PackagePurchased;

				if (Application.platform == RuntimePlatform.IPhonePlayer) {
					AdManager.instance.initializeVideoAds ("YOUR_IOS_AD_APP_KEY", SystemInfo.deviceUniqueIdentifier);
					AdManager.instance.initializeOfferwall ("YOUR_IOS_AD_APP_KEY", SystemInfo.deviceUniqueIdentifier);
				} else if (Application.platform == RuntimePlatform.Android) {
					AdManager.instance.initializeVideoAds ("YOUR_ANDROID_AD_APP_KEY", SystemInfo.deviceUniqueIdentifier);
					AdManager.instance.initializeOfferwall ("YOUR_ANDROID_AD_APP_KEY", SystemInfo.deviceUniqueIdentifier);
				}

				// Add the base public info for the player cat
				BackendManager.instance.SetPublicInfo (GetCatInformation());

				// The friend gift cooldown is 86,400 seconds, which is one day.
				FriendManager.instance.friendGiftCooldown = 3600 * 24;
				FriendManager.instance.friendGiftBoost = new FiniteBoost (0.05, SECONDARY_CURRENCY_ID, FriendManager.instance.friendGiftCooldown, true);

				FriendManager.instance.GameLoaded ();

				// Add the prefab pool and create the prefabs
				LiveEventsManager.instance.RandomPlayerCreator += CreateRandomCat;
				LiveEventsManager.instance.Initialize ();

				if (BackendManager.instance.loggedIn) {
					NotificationManager.instance.SendDeviceTokenToPlayfab ();
				}

				// This is set only after every system above is ready. Update and
				// GenerateIdleCurrency do nothing until then.
				started = true;
				if (OnGameLoaded != null) {
					OnGameLoaded (true);
				}

				DeviceBridge.SetOrientationLock (true);
			});
		});

		NotificationManager.instance.GoogleProjectId = "YOUR_GOOGLE_PROJECT_ID";
		NotificationManager.instance.MainActivityClassName = "com.norvelix.politicats.PoliticatsApplication";

		// Setup notifications if possible
		NotificationManager.instance.RegisterForNotifications();
		// The player is back, so the reminders scheduled on leaving are dropped
		NotificationManager.CancelAllAndroidNotifications();
	}

	void Update () {
		if (started) {
			// Vote tasks are paused while the voter count is at or above the next level's
			// requirement, so idle income cannot overshoot it.
			if (!_votesFrozen && ActualElectionProgress () >= 1) {
				FreezeVoterTasks ();
			} else if (_votesFrozen && ActualElectionProgress () < 1) {
				UnfreezeVoterTasks ();
			}
		}
	}

	private DateTime? suspendTime = null;

	private void OnApplicationPause (bool paused) {
		if (paused) {
			suspendTime = DateTime.UtcNow;

			AdManager.instance.OnPause ();
			if (started) {
				SaveManager.instance.SaveGame ();
			}
			// Progress is a percentage of one trillion. 500 billion cash reports 50.
			ReportPlatformAchievement ("com.norvelix.politicats.cash_trillion", Cash () / 1000000000000 * 100);
			// Schedule some notifications for the next day or so
			ScheduleLocalNotifications();

			Debug.Log ("App suspend");
		} else {
			AdManager.instance.OnResume ();
			NotificationManager.CancelAllAndroidNotifications ();

			// After more than an hour in the background the whole scene reloads instead of only
			// crediting idle income. A resume with no recorded suspend time never resets.
			if (suspendTime != null && DateTime.UtcNow.Subtract(suspendTime.Value).TotalSeconds >= 60 * 60) {
				// Reset the game if we've been gone for more than an hour; the suspend save keeps its time for the idle income
				ResetGame(false);
			} else if (started) {
				// Otherwise check for idle income after resuming
				GenerateIdleCurrency ();
				SocialOfferCell.CheckForRedemption ();
			}
		}

	}

	protected override void OnApplicationQuit() {
		// nothing to do here
	}

	public void ScheduleLocalNotifications(bool debug = false) {
		int notifCount = 0;
		#region Idle Income Notifications

		// Determine when it is possible for two days to occur from the last save game
		int[] backDays = new int[]{1,3,7};
		TimeSpan lastPlayed = TimeSpan.Zero;

		SaveState save = SaveManager.instance.lastSave;
		if (save != null) {
			lastPlayed = DateTime.UtcNow.Subtract(save.timestamp);
		}

		// Schedule for 1, 3 and 7 days from last play
		for (int i=0; i < backDays.Length; i++) {
			TimeSpan delay = TimeSpan.FromDays (backDays[i]);
			// The time already away is added, so each estimate covers the whole absence up to the
			// reminder.
			TimeSpan totalTime = lastPlayed + delay;

			// See how much vote currency we would have earned in the total amount of time
			var timewarp = TaskManager.instance.TimeWarp ((float)totalTime.TotalSeconds, true, true, false);
			double votes = 0;
			timewarp.TryGetValue(SECONDARY_CURRENCY_ID, out votes);
			// The idle percent constant is a fraction added on top. 0.25 yields 25% more votes.
			votes = Math.Round (votes * (1 + BoostManager.instance.GetConstantValue ("idle_income_percent", 0)));

			// Skip notifications if it has been too long and no votes would have been earned
			if (votes <= 0) {
				continue;
			}

			DateTime notifyTime = DateTime.Now;
			if (debug) {
				notifyTime = notifyTime.AddSeconds(20 + (i * 10));
			} else {
				notifyTime = notifyTime.AddSeconds(delay.TotalSeconds);
			}
			string message = "🐱 earned {0} cash donations while you were away! Come back to invest that sweet 💰 in your campaign!";
			if (Application.platform == RuntimePlatform.Android) {
				message = "Your cat earned {0} cash donations while you were away! Come back to invest that sweet money in your campaign!";
			}
			NotificationManager.instance.ScheduleNotificationWithConfig ("idle_" + backDays[i], 1, notifyTime, "PolitiCats", string.Format(message, InventoryManager.instance.FormatValueString(votes)), "Collect", false, true, !debug);
			notifCount++;
		}
		#endregion

		#region Spin-Er Notifications

		if (Singleton<SupportersGuide>.instance.CanGuideStart()) {

			string dateString = PlayerPrefs.GetString ("last_spinner_notif_date");
			DateTime lastDate;
			DateTime.TryParse (dateString, out lastDate);
			// A reminder dated today is not scheduled again unless in debug mode. An unparsable or
			// missing date leaves MinValue, which allows scheduling.
			if (!debug && lastDate != DateTime.MinValue && lastDate.Date.Equals (DateTime.Now.Date)) {
				// Do not want to schedule; already scheduled for today and the game has not been played
			} else {
				IFiniteBoost spinnerBoost = null;
				List<FiniteBoost> runningBoosts = BoostManager.instance.runningFiniteBoosts;
				for (int i = 0; i < runningBoosts.Count; i++) {
					// If several boosts match, the last matching one in the list is used.
					if (runningBoosts [i].identifier.StartsWith ("political-spot")) {
						spinnerBoost = runningBoosts [i];
					}
				}

				if (spinnerBoost == null) {
					DateTime notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = notifyTime.AddMinutes (30);
					}

					string message = "You forgot to start your 4hr Ad BONUS. Spin the Political Spin-er to earn even more 💰 while you’re away!";
					if (Application.platform == RuntimePlatform.Android) {
						message = "You forgot to start your 4hr Ad BONUS. Spin the Political Spin-er to earn even more cash while you’re away!";
					}
					NotificationManager.instance.ScheduleNotificationWithConfig ("spinner", 2, notifyTime, "PolitiCats", message, "Spin", false, true, !debug);
					PlayerPrefs.SetString ("last_spinner_notif_date", notifyTime.ToString ());
					notifCount++;
				} else {
					DateTime notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = notifyTime.AddSeconds (spinnerBoost.GetCurrentDuration ());
					}

					string message = "Your Political Spin-er Ad BONUS has run out! Come back to spin again and earn even more 💰 while you’re away!";
					if (Application.platform == RuntimePlatform.Android) {
						message = "Your Political Spin-er Ad BONUS has run out! Come back to spin again and earn even more cash while you’re away!";
					}
					NotificationManager.instance.ScheduleNotificationWithConfig ("spinner", 2, notifyTime, "PolitiCats", message, "Spin", false, true, !debug);
					PlayerPrefs.SetString ("last_spinner_notif_date", notifyTime.ToString ());
					notifCount++;
				}
			}

		}
		#endregion

		#region Bundle Notifications

		List<Package> packagesWithExpiration = new List<Package>();
		List<Package> packages = InventoryManager.instance.Packages ();
		for (int i = 0; i < packages.Count; i++) {
			Package package = packages [i];
			if (package.Category.Equals ("bundle") && package.GetTimesPurchased () == 0 && package.HasExpiration ()) {
				// Determine if we have less than 24 hours left
				if (package.Expiration ().AddDays (-1) > DateTime.Now) {
					// Schedule notif for day prior
					DateTime notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = package.Expiration ().AddDays (-1);
					}
					string message = string.Format ("24 hours left to purchase the {0}! Start your campaign off right with big savings and powerful perks!", package.DisplayName);
					NotificationManager.instance.ScheduleNotificationWithConfig ("bundle", 4, notifyTime, "PolitiCats", message, "Buy", false, true, !debug);
					notifCount++;
					break;
				}
			}
		}
		#endregion

		#region Ability Notifications
		// Send a notif for when the first ability to come off cooldown is available IF there is one in cooldown
		string abiDateString = PlayerPrefs.GetString ("last_ability_notif_date");
		DateTime abiDate;
		DateTime.TryParse (abiDateString, out abiDate);
		if (!debug && abiDate != DateTime.MinValue && abiDate.Date.Equals (DateTime.Now.Date)) {
			// Do not want to schedule; already scheduled for today and the game has not been played
		} else {

			List<Ability> allAbilities = AbilityManager.instance.abilities;
			Ability longestCD = null;
			for (int i = 0; i < allAbilities.Count; i++) {
				Ability ability = allAbilities [i];
				if (ability.level > 0) {
					// The ability with the longest remaining cooldown is chosen, so the reminder
					// fires when all of them are ready. Only abilities above level 0 count.
					if (longestCD == null || (ability.CoolDownRemaining () > longestCD.CoolDownRemaining ())) {
						longestCD = ability;
					}
				}
			}

			if (longestCD != null) {
				// Cooldowns of 10 minutes (600 seconds) or less get no reminder.
				if (longestCD.CoolDownRemaining () > TimeSpan.FromMinutes (10).TotalSeconds) {
					// Schedule notif at expiry
					DateTime notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = notifyTime.AddSeconds (longestCD.CoolDownRemaining ());
					}

					string message = "All of your special abilities are ready to use! ⚡\uFE0F Come back to give your campaign a boost.";
					if (Application.platform == RuntimePlatform.Android) {
						message = "All of your special abilities are ready to use! Come back to give your campaign a boost.";
					}
					NotificationManager.instance.ScheduleNotificationWithConfig ("ability", 5, notifyTime, "PolitiCats", message, "Use", false, true, !debug);
					PlayerPrefs.SetString ("last_ability_notif_date", notifyTime.ToString ());
					notifCount++;
				}
			}
		}
		#endregion

		#region Event Notifications
		// Determine the most relevant Live Event and issue notifications for its Start and End
		// Do only for players that have prestiged at least once!
		if (AchievementManager.instance.GetRecord("num_prestige") > 0) {
			// Determine the one to use; if it's running go with that and look for upcoming ones,
			// otherwise find the one that's upcoming
			LiveEvent currentEvent = null;
			List<string> liveEventKeys = new List<string> (LiveEventsManager.instance.liveEvents.Keys);
			for (int i = 0; i < liveEventKeys.Count; i++) {
				string key = liveEventKeys [i];
				LiveEvent evt = LiveEventsManager.instance.liveEvents [key];
				// An event the player has joined always wins. Otherwise the last unfinished event
				// in key order is used.
				if (evt.HasJoined ()) {
					currentEvent = evt;
					break;
				} else if (!evt.IsFinished ()) {
					currentEvent = evt;
				}
			}

			if (currentEvent != null) {
				if (currentEvent.HasJoined ()) {
					DateTime notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						// The ending reminder fires 4 hours before the event's remaining time runs
						// out.
						notifyTime = notifyTime.AddSeconds (currentEvent.TimeLeft ()).AddHours (-4);
					}
					string message = "The live event is almost over. Get some votes in before the polls close!";
					NotificationManager.instance.ScheduleNotificationWithConfig ("live_event_ending", 5, notifyTime, "PolitiCats", message, "Play", false, true, !debug);
					notifCount++;
				} else {
					DateTime notifyTime = currentEvent.start.ToLocalTime().AddHours(-4);
					string message = string.Empty;
					// The starting reminder is sent only when start minus 4 hours is still in the
					// future.
					if (notifyTime > DateTime.Now) {
						// send only if an event is upcoming
						if (debug) {
							notifyTime = notifyTime.AddSeconds (10);
						}
						message = "The live event is starting soon. Get ready!";
						NotificationManager.instance.ScheduleNotificationWithConfig ("live_event_starting", 5, notifyTime, "PolitiCats", message, "Play", false, true, !debug);
						notifCount++;
					}

					notifyTime = DateTime.Now;
					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = currentEvent.start.ToLocalTime();
					}
					message = "The live event has started. Can you beat your fellow PolitiCats?";
					NotificationManager.instance.ScheduleNotificationWithConfig ("live_event_started", 5, notifyTime, "PolitiCats", message, "Play", false, true, !debug);
					notifCount++;

					if (debug) {
						notifyTime = notifyTime.AddSeconds (10);
					} else {
						notifyTime = currentEvent.end.ToLocalTime().AddHours(-4);
					}
					message = "The live event is almost over. Join in before the polls close!";
					NotificationManager.instance.ScheduleNotificationWithConfig ("live_event_ending", 5, notifyTime, "PolitiCats", message, "Play", false, true, !debug);
					notifCount++;
				}
			}
		}
		#endregion

		#region Fallback Notifications
		// If nothing has been scheduled, then schedule something so we always have a notification
		// to send the player no matter what
		if (notifCount == 0) {
			for (int i = 0; i < backDays.Length; i++) {
				TimeSpan delay = TimeSpan.FromDays (backDays[i]);
				DateTime notifyTime = DateTime.Now;
				if (debug) {
					notifyTime = notifyTime.AddSeconds(10);
				} else {
					notifyTime = notifyTime.AddSeconds(delay.TotalSeconds);
				}
				string message = "Your 🐱 misses you!";
				if (Application.platform == RuntimePlatform.Android) {
					message = "Your cat misses you!";
				}
				NotificationManager.instance.ScheduleNotificationWithConfig ("reminder", 3, notifyTime, "PolitiCats", message, "Play", false, true, !debug);
				notifCount++;
			}
		}
		#endregion

		Debug.Log ("Total Notifs Scheduled: " + notifCount);
	}

	// Triggered after resume; determine the amount of time that has passed since login
	// calculate the amount of currency generated for that duration at the current rate of idle and task yield
	// issue a reward
	public void GenerateIdleCurrency () {

		// sometimes called in-app when clicking on background elements, before fully loaded
		if (!started) {
			return;
		}

		SaveState save = SaveManager.instance.lastSave;
		// The gap is measured from the last save's timestamp, and this needs lastSave to be
		// present.
		TimeSpan dif = DateTime.UtcNow.Subtract (save.timestamp);

		var timewarp = TaskManager.instance.TimeWarp ((float)dif.TotalSeconds, false, true, false);
		double votes = 0;
		timewarp.TryGetValue(SECONDARY_CURRENCY_ID, out votes);
		votes = Math.Round (votes * (1 + BoostManager.instance.GetConstantValue ("idle_income_percent", 0)));

		if (OnIdleCurrencyGained != null) {
			// The idle votes are passed in the cash argument; the vote argument is always 0 here.
			OnIdleCurrencyGained (dif, 0, votes);
		}
	}

	#region Prestige

	public void Prestige() {
		// The position is captured before the reset changes the current level.
		string sessionPosition = string.Format ("{0}: Term {1}", _electionLevel.name, _electionLevel.stage);

		// Compute the amount of currency to gain
		double totalCurrency = GainablePrestigeCurrency();

		// Currency is granted before ResetPlayerProgress, which keeps this currency because it is
		// on the persistent list.
		InventoryManager.instance.ChangeInventory (PRESTIGE_CURRENCY_ID, totalCurrency);

		Debug.Log ("Prestige currency gained = " + totalCurrency);

		//# Log analytics for the prestige
		AnalyticsManager.instance.TagEvent ("prestige", new Dictionary<string, object> {
			{ "gain", totalCurrency },
			{ "prestige_position", sessionPosition }
		});

		// Increment the achievement for the number of prestiges
		AchievementManager.instance.UpdateRecord ("num_prestige", 1);

		ReportPlatformAchievement ("com.norvelix.politicats.retire_1", 100);

		//# Clear data and reset back to level 1
		// Keep gems, prestige currency, event points
		ResetPlayerProgress ();

		//# Call any hooks for when a prestige is completed
		for (int i = 0; i < prestigeListeners.Count; i++) {
			ListenerDelegate del = prestigeListeners [i];
			// Listeners run after the reset, so they see the level 1 state.
			del ();
		}

		if (OnPrestige != null) {
			OnPrestige ();
		}
	}

	public double GainablePrestigeCurrency(out Dictionary<string, double> breakdown) {
		double totalCurrency = 0;
		double cash = 0;
		double votes = 0;

		breakdown = new Dictionary<string, double>();

		// Based on the length of the current session, get Cash and Votes
		InventoryManager.instance.sessionInventoryDictionary.TryGetValue ("coin", out cash);
		// The bonus is a fraction added to 1. A constant of 0.2 scales every part of the reward by
		// 1.2.
		double capMult = 1 + BoostManager.instance.GetConstantValue("political_capital_retirement_bonus", 0);
		// Amounts below 1000 earn nothing here, which keeps the log result positive (at least log
		// base 350 of 1000, about 1.18).
		if (cash >= MIN_CURRENCY) {
			double cashLogBase = BoostManager.instance.GetConstantValue ("prestige_session_cash_log_base", 350);
			// Session cash earns the logarithm of itself to a configurable base. With base 350,
			// 42,875,000 cash (350³) gives 3 before the retirement bonus is applied.
			double cashWon = Math.Log (cash, cashLogBase);
			cashWon = Math.Round (cashWon * capMult);
			totalCurrency += cashWon;
			if (breakdown != null) {
				breakdown ["cash"] = cashWon;
			}
		}

		votes = 0;
		InventoryManager.instance.sessionInventoryDictionary.TryGetValue (SECONDARY_CURRENCY_ID, out votes);
		if (votes >= MIN_CURRENCY) {
			double voteLogBase = BoostManager.instance.GetConstantValue ("prestige_session_vote_log_base", 350);
			double voteWon = Math.Log (votes, voteLogBase);
			voteWon = Math.Round (voteWon * capMult);
			totalCurrency += voteWon;
			if (breakdown != null) {
				breakdown ["vote"] = voteWon;
			}
		}
		// Based on how long it took to win each election, get amount of Prestige Currency for each Election
		int electionLevel = (int)InventoryManager.instance.InventoryOfItem (ELECTION_CURRENCY_ID);

		int electionPowerBase = (int)Singleton<BoostManager>.instance.GetConstantValue ("prestige_election_formula_base", 50);
		double electionPowerBoost = Singleton<BoostManager>.instance.GetConstantValue ("prestige_election_formula_boost", 0.07);
		// n*(n-1) is always even, so the integer halving is exact. With n = 10 elections: 50 +
		// 0.07 * 45 = 53.15, which rounds to 53 before the bonus.
		double electionWon = electionPowerBase + electionPowerBoost * (electionLevel * (electionLevel - 1) / 2);
		//  prestige_election_formula = 50 + 0.07 * (n*(n-1)/2.)
		electionWon = Math.Max (0, Math.Round (electionWon * capMult));
		totalCurrency += electionWon;
		if (breakdown != null) {
			breakdown ["election"] = electionWon;
		}

		return totalCurrency;
	}

	#endregion

	public double GainablePrestigeCurrency() {
		Dictionary<string, double> breakdown;
		return GainablePrestigeCurrency (out breakdown);
	}

	public void WinElection() {

		IndefiniteBoost boost = new IndefiniteBoost (_electionLevel.victoryMultiplierGain);
		boost.identifier = string.Format ("{0} Boost Term {1}", _electionLevel.name, _electionLevel.stage);
		boost.clearOnPrestige = true;
		BoostManager.instance.AddIndefiniteBoost (boost);

		// Reset locale progress and handle next election progress
		InventoryManager.instance.ResetInventoryOfItem (LOCALE_CURRENCY_ID);

		double reward = 1;

		InventoryManager.instance.ChangeInventory (ELECTION_CURRENCY_ID, reward);

		// Determine if we need to reshuffle the opponents, since the currently fought opponent
		// may have been the last won already
		int oldLevel = _electionLevels.IndexOf(_electionLevel);
		// This must run before SetElectionLevel below, because OpponentsNeedReshuffling reads
		// _nextElectionLevel and must see the level that was just fought.
		if (OpponentsNeedReshuffling()) {
			CreateOpponentShufflebag();
		}

		SetElectionLevel(oldLevel + 1);
		if (OnElectionWon != null) {
			OnElectionWon(_electionLevel);
		}
		
		// The baseline is set to the election cap before the votes are reset. The next locale
		// update then sees the drop as no gain instead of adding progress.
		lastLocaleProgress = electionVoteCap;
		currentLocale.progress = 0;
		// This reads the new next level, so it must come after SetElectionLevel.
		double newVoteCap = _nextElectionLevel.GetLocaleThreshold ();
		InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, newVoteCap);
		nonElectionVoteCap = newVoteCap;
		InventoryManager.instance.ResetInventoryOfItem (SECONDARY_CURRENCY_ID);
		electionVoteCap = _nextElectionLevel.GetVoterCount ();

		EndElectionMode ();
		AttemptedElection = false;

		// Increment the achievement for the number of elections
		double electionTotal = AchievementManager.instance.UpdateRecord ("num_won_elections", 1);
		Singleton<GameManager>.instance.ReportPlatformAchievement ("com.norvelix.politicats.election_100", electionTotal);
		Singleton<GameManager>.instance.ReportPlatformLeaderboard("com.norvelix.elections_won", (long)electionTotal);

		// Register tournament points
		AchievementManager.instance.UpdateRecord("tournament_points", BoostManager.instance.GetConstantValue ("tournament_election_points", 0));

		SaveManager.instance.SaveGame ();

		// Hook for analytics on flagging a game that nagged for platform
		if (_electionLevel.level == (int)Singleton<BoostManager>.instance.GetConstantValue ("game_platform_nag_level", 0)) {
			Debug.Log ("****Setting platform nag");
			PlayerPrefs.SetInt ("gamePlatformNag", 1);
			PlayerPrefs.Save ();
		}

		Singleton<AppRatingManager>.instance.MarkSignificantEvent ();
	}

	public void LoseElection(out double votesLost, out double cashLost) {
		// Determine lost votes/cash?
		InventoryManager.instance.ResetInventoryOfItem (SECONDARY_CURRENCY_ID);
		lastLocaleProgress = 0;
		currentLocale.progress = 0;
		InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, nonElectionVoteCap);
		votesLost = 0;
		cashLost = 0;
		EndElectionMode ();

		// Increment the achievement for the number of failed elections
		AchievementManager.instance.UpdateRecord ("num_lost_elections", 1);
	}

	/// <summary>
	/// Resets player progress. If electorate not lost, then election power and election requirement stay.
	/// If loseElectionProgress is false, then election cap stays (Since the requirement won't lower).
	/// </summary>
	/// <param name="loseTaskProgress">Lose tasks and upgrades</param>
	/// <param name="loseElectionProgress">Lose election progress and power</param>
	/// <param name="loseVoters">Lose voters</param>
	/// <param name="loseCash">Lose cash</param>
	public void ResetPlayerProgress(bool loseTaskProgress = true, bool loseElectionProgress = true, bool loseVoters = true, bool loseCash = true) {
		List<string> persistentCurrencyIds = new List<string> ();
		persistentCurrencyIds.Add (PRESTIGE_CURRENCY_ID);
		persistentCurrencyIds.Add (PREMIUM_CURRENCY_ID);
		persistentCurrencyIds.Add (EVENT_POINTS);
		// Add event currencies
		persistentCurrencyIds.AddExclusive (GildManager.instance.GildCurrencies ());

		// Clearing the bag makes the next GetOpponent build a fresh one from the start.
		opponentShufflebag = null;

		// Election currency survives only when election progress is kept. Otherwise the level
		// resets to 0 and the caps are recomputed for the first level.
		if (!loseElectionProgress) {
			// Save election power
			persistentCurrencyIds.Add (ELECTION_CURRENCY_ID);
		} else {

			SetElectionLevel(0);
			// ClearActiveBoosts runs only when election progress is lost, so boosts from won
			// elections stay in that case.
			BoostManager.instance.ClearActiveBoosts (false);

			electionProgress = 0;
			lastLocaleProgress = 0;
			AttemptedElection = false;
			InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, _nextElectionLevel.GetLocaleThreshold ());
			nonElectionVoteCap = _nextElectionLevel.GetLocaleThreshold ();
			electionVoteCap = _nextElectionLevel.GetVoterCount ();
		}
		if (!loseVoters) {
			persistentCurrencyIds.Add (SECONDARY_CURRENCY_ID);
		}
		if (!loseCash) {
			persistentCurrencyIds.Add ("coin");
		}

		// Reset inventory and tasks
		InventoryManager.instance.ResetInventory (persistentCurrencyIds);
		if (loseTaskProgress) {
			TaskManager.instance.ResetAllProgress ();
		}

		AbilityManager.instance.Reset ();

		// Reset events
		LiveEventsManager.instance.PlayerPrestiged ();

		// Reset locales
		var e = _electionLocales.Keys.GetEnumerator();
		string key = null;
		while(e.MoveNext()){
			key = e.Current;
			_electionLocales [key].Reset ();
		}
	}

	private double Voters () {
		return InventoryManager.instance.InventoryOfItem (SECONDARY_CURRENCY_ID);
	}

	private double Cash () {
		return InventoryManager.instance.CurrentCoins ();
	}

	protected float ActualElectionProgress() {
		// Election progress is how close to being able to do an election we are. Assume based on number of Voters
		// We could also make it based on something else (Cash, a formula of both, et~al.)
		float progress = 0;

		if (RelativeVoterCounts) {
			// In relative mode, progress runs from the current level's voter count to the next
			// one's.
			double votersPastCurrentLevel = Voters () - _electionLevel.GetVoterCount ();
			double votersBetweenLevels = _nextElectionLevel.GetVoterCount () - _electionLevel.GetVoterCount ();
			progress = Mathf.Min (1, (float)(votersPastCurrentLevel / votersBetweenLevels));
		} else {
			// The ratio is capped at 1. Update freezes vote tasks when it reaches 1 and unfreezes
			// them when it drops below.
			progress = Mathf.Min(1, (float)(Voters() / _nextElectionLevel.GetVoterCount()));
		}

		return progress;
	}


	#region Election/Locale Title Progress

	/// <summary>
	/// Returns the throttled election progress bounded between 0 and 1
	/// </summary>
	public float ElectionProgress() {
		return electionProgress;
	}

	/// <summary>
	/// Updates the election progress on set intervals to prevent it from updating in the update loop
	/// </summary>
	public void UpdateElectionProgress() {
		electionProgress = ActualElectionProgress ();
	}

	public float electionProgress { get; set; }

	#endregion

	#region Cat Customization Grind


	public string GetFullCatName() {
		// Name should be Name + conversion of Prestige Level
		int prestigeLevel = (int)AchievementManager.instance.GetRecord ("num_prestige");
		// The numeral starts at II. With 0 prestiges the plain name is shown, and 1 prestige gives
		// "Bailey II".
		prestigeLevel = prestigeLevel + 1;
		if (prestigeLevel > 1) {
			return catName + " " + ToRomanNumeral (prestigeLevel).ToUpper ();
		}
		return catName;
	}

	public void SetName(string name) {
		catName = name;
		if (OnCatInfoChanged != null) {
			OnCatInfoChanged (catName, catSlogan);
		}
	}

	public void SetSlogan(string slogan) {
		catSlogan = slogan;
		if (OnCatInfoChanged != null) {
			OnCatInfoChanged (catName, catSlogan);
		}
	}

	#endregion

	#region Utility Methods

	/// <summary>
	/// 0 returns an empty string. 14 gives "XIV" and 1994 gives "MCMXCIV".
	/// </summary>
	public static string ToRomanNumeral (int value) {
		if (value < 0) {
			throw new ArgumentOutOfRangeException ("Please use a positive integer greater than zero.");
		}

		StringBuilder result = new StringBuilder ();
		int remainder = value;
		while (remainder > 0) {
			if (remainder >= 1000) {
				result.Append ("M");
				remainder -= 1000;
				continue;
			}
			if (remainder >= 900) {
				result.Append ("CM");
				remainder -= 900;
				continue;
			}
			if (remainder >= 500) {
				result.Append ("D");
				remainder -= 500;
				continue;
			}
			if (remainder >= 400) {
				result.Append ("CD");
				remainder -= 400;
				continue;
			}
			if (remainder >= 100) {
				result.Append ("C");
				remainder -= 100;
				continue;
			}
			if (remainder >= 90) {
				result.Append ("XC");
				remainder -= 90;
				continue;
			}
			if (remainder >= 50) {
				result.Append ("L");
				remainder -= 50;
				continue;
			}
			if (remainder >= 40) {
				result.Append ("XL");
				remainder -= 40;
				continue;
			}
			if (remainder >= 10) {
				result.Append ("X");
				remainder -= 10;
				continue;
			}
			if (remainder >= 9) {
				result.Append ("IX");
				remainder -= 9;
				continue;
			}
			if (remainder >= 5) {
				result.Append ("V");
				remainder -= 5;
				continue;
			}
			if (remainder >= 4) {
				result.Append ("IV");
				remainder -= 4;
				continue;
			}
			if (remainder >= 1) {
				result.Append ("I");
				remainder -= 1;
				continue;
			}
			throw new Exception ("Unexpected error.");
		}

		return result.ToString ();
	}

	/// <summary>
	/// Creates the time string for seconds and formats it in a pretty to read format.
	/// </summary>
	/// <returns>The time string</returns>
	/// <param name="timeRemaining">Time remaining in seconds.</param>
	public static string TimeStringForSeconds(int timeRemaining) {
		// 3725 seconds gives "01:02:05", and 125 seconds gives "02:05". Hours are not wrapped at
		// 24.
		int hours = Mathf.FloorToInt(timeRemaining / 3600);
		timeRemaining -= hours * 60 * 60;
		int minutes = Mathf.FloorToInt(timeRemaining / 60);
		int seconds = timeRemaining % 60;
		string timeString = string.Empty;
		
		// Only show hours if the tournament is long enough
		if (hours > 0) {
			timeString = hours.ToString ("D2") + ":" + minutes.ToString ("D2") + ":" + seconds.ToString ("D2");
		} else {
			timeString = minutes.ToString ("D2") + ":" + seconds.ToString ("D2");
		}
		return timeString;
	}

	#endregion

	#region Election State Control

	protected List<ElectionLevel> _electionLevels;
	protected ElectionLevel _electionLevel;
	protected ElectionLevel _nextElectionLevel;

	public void LoadElectionData () {
		_electionLevels = new List<ElectionLevel> ();
		CSVLoader.ReadCSVFromFile ("election_levels", (lineDict) => {
			string victoryTokenGainString;
			double victoryPrestigeTokenGain = 0;
			// The victory_prestige_token_gain column is optional and defaults to 0. Every other
			// column is required, and a parse failure throws.
			if (lineDict.TryGetValue("victory_prestige_token_gain", out victoryTokenGainString)) {
				victoryPrestigeTokenGain = double.Parse(victoryTokenGainString, CultureInfo.InvariantCulture);
			}

			_electionLevels.Add(new ElectionLevel(int.Parse(lineDict["level"]),
				int.Parse(lineDict["stage"]),
				int.Parse(lineDict["num_stages"]),
				double.Parse(lineDict["voter_count"], CultureInfo.InvariantCulture),
				lineDict["name"],
				lineDict["background_img"],
				lineDict["stage_img"],
				lineDict["banner_img"],
				lineDict["podium_img"],
				lineDict["locale"],
				double.Parse(lineDict["locale_threshold"], CultureInfo.InvariantCulture),
				lineDict["stage_item"],
				float.Parse(lineDict["stage_item_location"], CultureInfo.InvariantCulture),
				double.Parse(lineDict["locale_cash_reward"], CultureInfo.InvariantCulture),
				double.Parse(lineDict["locale_vote_reward"], CultureInfo.InvariantCulture),
				lineDict["opponent"],
				victoryPrestigeTokenGain,
				int.Parse(lineDict["locale_count"]),
				double.Parse(lineDict["victory_multiplier_gain"], CultureInfo.InvariantCulture)
			));
		});

		// Before the save is read, the current level defaults to the first entry. Its next level
		// is set only by SetElectionLevel.
		_electionLevel = _electionLevels [0];

		_electionLocales = new Dictionary<string, ElectionLocale> ();
		CSVLoader.ReadCSVFromFile ("election_locales", (lineDict) => {
			// Split the comma separated vals
			string[] sunPositionStrings = lineDict["sun_positions"].Split(',');
			List<float> sunPositions = new List<float>();
			for (int i = 0; i < sunPositionStrings.Length; i++) {
				sunPositions.Add(float.Parse(sunPositionStrings[i], CultureInfo.InvariantCulture));
			}

			string identifier = lineDict["identifier"];

			_electionLocales[identifier] = new ElectionLocale(identifier,
				new List<string>(lineDict["primary_backgrounds"].Split(',' )),
				new List<string>(lineDict["secondary_backgrounds"].Split(',' )),
				new List<string>(lineDict["names"].Split(',' )),
				new List<string>(lineDict["sky_colors"].Split(',' )),
				sunPositions,
				lineDict["sky_image"],
				lineDict["primary_clouds"],
				lineDict["secondary_clouds"],
				lineDict["ground"]
			);
		});
	}

	public void LoadElectionStatus () {
		int electionLevel = (int)InventoryManager.instance.InventoryOfItem (GameManager.ELECTION_CURRENCY_ID);
		SetElectionLevel (electionLevel);
	}

	public ElectionLevel CurrentElectionLevel () {
		return _electionLevel;
	}

	public ElectionLevel GetNextElectionLevel () {
		return _nextElectionLevel;
	}

	public ElectionLevel GetPreviousElectionLevel () {
		int currentIndex = _electionLevels.IndexOf (_electionLevel);
		if (currentIndex > 0) {
			return _electionLevels [currentIndex - 1];
		}
		return null;
	}

	/// <summary>
	/// Returns a list of election levels from the first stage of the office on through the given level.
	/// This list could then be iterated from 0 on to achieve a term history for the given office.
	/// </summary>
	/// <param name="level">Level.</param>
	public List<ElectionLevel> GetPreviousElectionLevelsForOffice (ElectionLevel level = null) {
		// Default to current level if none given
		if (level == null) {
			level = _electionLevel;
		}

		List<ElectionLevel> levels = new List<ElectionLevel> ();
		int index = _electionLevels.IndexOf (level);
		ElectionLevel someLevel = level;
		levels.Add (someLevel);
		// This walks backwards until a stage-1 term, so it relies on an office's terms being
		// listed contiguously with stage 1 first.
		while (someLevel.stage > 1) {
			index--;
			someLevel = _electionLevels[index];
			levels.Add(someLevel);
		}
		// Reverse the result so the terms are in order of occurrence
		levels.Reverse ();
		return levels;
	}

	public void SetElectionLevel (int level) {
		// The current level is clamped to the second-to-last entry so a next level always exists
		// after it. With 10 levels, a stored level of 9 or more gives current index 8 and next
		// index 9.
		_electionLevel = _electionLevels [Mathf.Min(level, _electionLevels.Count - 2)];
		// The next level is clamped to the last entry. Past the end of the table, current and next
		// stay fixed on the final pair.
		_nextElectionLevel = _electionLevels [Mathf.Min (level + 1, _electionLevels.Count - 1)];
		// The locale and opponent are keyed off the next level, so they must be refreshed after
		// both level fields are set.
		currentLocale = GetElectionLocale ();
		currentOpponent = GetOpponent ();
	}

	/// <summary>
	/// Returns the ElectionLevel at the specified level. Returns null for non-existant level.
	/// </summary>
	/// <returns>The <see cref="ElectionLevel"/>.</returns>
	/// <param name="level">Level.</param>
	public ElectionLevel GetElectionLevel (int level) {
		if (level < 0 || level >= _electionLevels.Count) {
			return null;
		}

		return _electionLevels [level];
	}

	public void BeginElection () {
		// Reset voter progress - we should be at the min possible voter count for this position,
		// or at least the voter count of the previous position
		InventoryManager.instance.ResetInventoryOfItem (SECONDARY_CURRENCY_ID);
		// The cap switches from the locale threshold to the election voter count for the duration
		// of the election.
		InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, electionVoteCap);
		if (RelativeVoterCounts) {
			double midpoint = _electionLevel.GetVoterCount () + (electionVoteCap - _electionLevel.GetVoterCount ()) * 0.5;
			InventoryManager.instance.ChangeInventory (SECONDARY_CURRENCY_ID, midpoint);
		} else {
			// An election starts with half of the election cap already filled, since the inventory
			// was reset just above.
			double midpoint = electionVoteCap * 0.5;
			InventoryManager.instance.ChangeInventory (SECONDARY_CURRENCY_ID, midpoint);
		}

		GameController.instance.EnterElectionMode ();

		AttemptedElection = true;

		// Set the UI into Election mode, etc.
		electionActive = true;
	}

	public void EndElectionMode () {
		electionActive = false;
	}

	#endregion

	#region Locale State Control
	
	protected Dictionary<string, ElectionLocale> _electionLocales;

	/// <summary>
	/// Returns the ElectionLocale for the given identifier, or the default current one if the identifier
	/// is null
	/// </summary>
	/// <returns>The election locale.</returns>
	/// <param name="identifier">Identifier.</param>
	public ElectionLocale GetElectionLocale (string identifier = null) {
		if (identifier == null) {
			identifier = _nextElectionLevel.electionLocale;
		}

		// A locale identifier absent from the table throws.
		return _electionLocales [identifier];
	}

	public ElectionLocale currentLocale;
	private double lastLocaleProgress = 0;
	private double pendingLocaleVoteReward = 0;

	/// <summary>
	/// Updates the locale status with the most recent information. This is
	/// required because information can be gained progressively and needs to be tracked
	/// </summary>
	public void UpdateLocaleStatus () {

		// Do nothing while an election is active; the next town is an extension of the current one
		if (electionActive) {
			// While an election is active, locale progress is not accumulated at all and the
			// baseline is not moved.
			return;
		}

		double currentProgress = InventoryManager.instance.InventoryOfItem(SECONDARY_CURRENCY_ID);
		// Only increases in the vote inventory are added to the locale progress. A reset of the
		// inventory drops the current value below the baseline, and Math.Max stops that from
		// subtracting progress.
		currentLocale.progress += Math.Max(0, currentProgress - lastLocaleProgress);

		// Do nothing while the game is still loading
		if (!Singleton<GameController>.instance.activeScene.HasStarted) {
			return;
		}

		// Have to round both of these values because inventory values get rounded when saved/loaded;
		// previously happened with ~~98.96123671707732 being compared with ~~98.961236717077315
		double currentMax = System.Math.Round (InventoryManager.instance.MaximumForItem(SECONDARY_CURRENCY_ID));
		// Both sides are rounded because inventory values are rounded when saved and loaded. A
		// maximum of 0 means a locale transition is pending, and that must not count as
		// completion.
		bool localeProgressComplete = Math.Round(currentProgress) >= currentMax && currentMax > 0;

		if (localeProgressComplete) {

			// Division transition
			currentLocale.index++;
			currentLocale.progress = 0;

			// Reset the vote inc of the old town
			InventoryManager.instance.ResetInventoryOfItem (SECONDARY_CURRENCY_ID);

			// Count the defeated locale
			InventoryManager.instance.ChangeInventory (LOCALE_CURRENCY_ID, 1);
			AchievementManager.instance.UpdateRecord ("locales_defeated", 1);

			// Update tournament records
			if (!AttemptedElection && InventoryManager.instance.InventoryOfItem(GameManager.LOCALE_CURRENCY_ID) <= _nextElectionLevel.localeCount) {
				AchievementManager.instance.UpdateRecord ("tournament_points", BoostManager.instance.GetConstantValue ("tournament_locale_points", 0));
			}

			// 0 the vote max until the new locale begins
			InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, 0);

			// Initiate display transition
			PollWidget pollWidget = GameController.instance.pollWidget;

			// Determine if we should auto transition into an election at this point
			if ( InventoryManager.instance.InventoryOfItem(LOCALE_CURRENCY_ID) >= _nextElectionLevel.localeCount &&
				 !AttemptedElection ) {
				// Enter election mode to prevent future calculations for locale progress
				BeginElection ();
			}

			// Out hook to trigger the locale transition
			if (OnLocaleCompleted != null) {
				OnLocaleCompleted (currentLocale);
			}
			// Outside an election the vote max is 0 here, so the town's vote reward is paid when the new locale begins
			if (!electionActive) {
				pendingLocaleVoteReward = _nextElectionLevel.GetLocaleVoteReward ();
			}

			AnalyticsManager.instance.TagEvent ("rally_complete", new Dictionary<string, object> ());
		}

		// Record the current progress so more gains can be added to it
		lastLocaleProgress = currentProgress;
	}

	/// <summary>
	/// This method is called only when the locale transition occurs; it allows the locale series to begin
	/// changes if it has been pushed back
	/// </summary>
	/// <param name="oldTownDone">Whether the old locale is done.</param>
	/// <param name="newTownDone">Whether the new locale is done.</param>
	public void LocaleTransitionComplete (bool oldTownDone, bool newTownDone) {
		// If we're at the end of the last locale, reset the voters
		if (newTownDone && !electionActive) {
			// The vote cap is restored only outside an election. During an election, BeginElection
			// has already set the election cap.
			InventoryManager.instance.SetMaximumForItem (SECONDARY_CURRENCY_ID, nonElectionVoteCap);
			InventoryManager.instance.ChangeInventory (SECONDARY_CURRENCY_ID, pendingLocaleVoteReward);
			pendingLocaleVoteReward = 0;
		}

		// Determine if the prestige guide should begin
		PrestigeGuide.instance.GuideStart ();

		// Determine if the lose election guide should begin
		if (AttemptedElection && !electionActive) {
			LoseElectionGuide.instance.GuideStart ();
		}

		// Determine if active upgrade guide should begin
		UpgradeActiveGuide.instance.GuideStart ();

		// Determine if passive upgrade guide should begin
		UpgradePassiveGuide.instance.GuideStart ();
	}

	/// <summary>
	/// Returns the progress earned in the current locale bounded between 0 and 1
	/// </summary>
	public float LocaleProgress () {
		if (_nextElectionLevel == null) {
			return 0;
		}
		// Progress will be calculated based on the required halfway vote count for the election
		// since the first election has 0 voters, this would otherwise result in division by zero error
		return (float)(currentLocale.progress / _nextElectionLevel.GetLocaleThreshold());
	}

	#endregion

	#region Opponent State Control

	private void LoadOpponents () {
		opponents = new Dictionary<string, Opponent> ();
		opponentPool = new List<Opponent> ();
		CSVLoader.ReadCSVFromFile ("opponents", (lineDict) => {
			Opponent opponent = new Opponent (lineDict ["identifier"],
										lineDict ["skeleton"],
										lineDict ["skin"],
										lineDict["name"],
										bool.Parse (lineDict ["is_boss"]),
										lineDict["bio"]);

			string attackSound = null;
			// attack_sound is optional and stays null when the column is absent.
			lineDict.TryGetValue("attack_sound", out attackSound);

			opponent.attackSound = attackSound;

			opponents [opponent.identifier] = opponent;

			// Bosses are kept in opponents by identifier but never enter the shuffle pool, so only
			// a level naming them selects them.
			if (!opponent.isBoss) {
				opponentPool.Add (opponent);
			}
		});
	}

	/// <summary>
	/// Determines if the opponent shufflebag needs to be reshuffled
	/// Note that this MUST be called prior to the next election level being
	/// changed!
	/// </summary>
	/// <returns><c>true</c>, if opponents need reshuffling, <c>false</c> otherwise.</returns>
	public bool OpponentsNeedReshuffling () {
		// Determine if the next ElectionLevel's opponent (based on prior ElectionLevel's index)
		// sits at the last position in the shufflebag
		int index = _nextElectionLevel.level % opponentShufflebag.Count;
		return index == opponentShufflebag.Count - 1;
	}

	public Opponent GetOpponent (ElectionLevel level = null) {
		if (level == null) {
			level = _nextElectionLevel;
		}

		// If the level prescribes a specific opponent, use that one
		if (level.opponent != null && level.opponent.Length > 0) {
			// A named opponent must exist in opponents, otherwise the lookup throws.
			return opponents[level.opponent];
		}

		// Otherwise, determine the opponent via the shufflebag

		// If the shufflebag is empty, create a new one
		if (opponentShufflebag == null || opponentShufflebag.Count == 0) {
			CreateOpponentShufflebag();
		}

		// Since we have two overlapping systems, the ElectionLevel index won't necessarily go
		// directly in order of opponent shufflebag, so determine the position we're in
		int slotIndex = level.level % opponentShufflebag.Count;

		// Index into the opponent pool using the shufflebag
		int opponentIndex = opponentShufflebag [slotIndex];
		// The modulo keeps the index inside the pool even if the pool and bag sizes differ.
		return opponentPool [opponentIndex % opponentPool.Count];
	}

	/// <summary>
	/// Creates the opponent shufflebag, either at the start of play or whenever the shufflebag is expected to reset.
	/// Note that we still only ever provide a linear plod through the shufflebag.
	/// </summary>
	private void CreateOpponentShufflebag () {
		// Keep the old shufflebag so we can ensure that we don't have the same opponent occur
		// after reshuffling
		List<int> oldShufflebag = opponentShufflebag;

		// Fill the shufflebag with a shuffled set of opponents
		opponentShufflebag = new List<int> ();
		// The bag holds indices into opponentPool, not opponents. Only non-boss opponents are in
		// the pool.
		for (int i = 0; i < opponentPool.Count; i++) {
			opponentShufflebag.Add (i);
		}
		opponentShufflebag.Shuffle ();

		// Do a check for the first element of the new shufflebag and the last element of the
		// old one - if they're the same then this indicates that the shufflebag has flipped to a new one
		// and so the last opponent will overlap with the new one, so we need to save moving the new first
		// up still another step down the road and just give the player a chance to not have to win twice
		// against the same opponent in a row
		if (oldShufflebag != null && oldShufflebag.Count > 0 && opponentShufflebag [0] == oldShufflebag[oldShufflebag.Count - 1]) {
			int firstOpponent = opponentShufflebag [0];
			opponentShufflebag.RemoveAt (0);
			// Unity's int Random.Range excludes its maximum, so the reinsertion index is 1 to
			// Count-1 and never returns the element to slot 0.
			opponentShufflebag.Insert (UnityEngine.Random.Range (1, opponentPool.Count), firstOpponent);
		}
	}

	#endregion

	#region Perks

	public void LoadPerks () {

		// Time Warp 24 hours
		double cashDuration = BoostManager.instance.GetConstantValue ("time_warp_duration", 24);
		double cashCost = BoostManager.instance.GetConstantValue ("time_warp_cost", 50);
		string cashDescription = "Start a fundraiser to get tons of cash instantly!";
		TimeWarpPerk cashWarp = new TimeWarpPerk ("cash_warp_24hr", "Major Fundraiser", "icon-shop-major_fundraiser@2x", cashDescription, PREMIUM_CURRENCY_ID, cashCost, (float)cashDuration * 60 * 60,
			new List<string> () { SECONDARY_CURRENCY_ID });
		cashWarp.convertCurrencies = new Dictionary<string, string> ();
		cashWarp.convertCurrencies [SECONDARY_CURRENCY_ID] = "coin";
		cashWarp.simulate = true;
		PerkManager.instance.AddPerk (cashWarp);

		// Instant Prestige
		double instaPrestigeCost = BoostManager.instance.GetConstantValue ("instant_prestige_cost", 150);
		InstaPrestigePerk instaPerk = new InstaPrestigePerk ("insta_prestige", "Political Catnip", "icon-shop-political_catnip@2x", "Get Political Capital without resetting!", PREMIUM_CURRENCY_ID, instaPrestigeCost);
		PerkManager.instance.AddPerk (instaPerk);

		// Permanent Staff Multiplier
		double permanentMultiplier = BoostManager.instance.GetConstantValue ("permanent_boost_multiplier", 1);
		double permanentCost = BoostManager.instance.GetConstantValue ("permanent_boost_cost", 500);
		// "##.#" drops a trailing zero. The default multiplier 1 shows as "2x".
		string permanentIncreaseString = string.Format ("All Staff get a permanent {0}x multiplier!", (1 + permanentMultiplier).ToString ("##.#"));
		PermanentMultiplierPerk permanentPerk = new PermanentMultiplierPerk ("triple_staff", "Permanent Supporter Boost", "icon-shop-vote_boost@2x", 
			permanentIncreaseString, PREMIUM_CURRENCY_ID, permanentCost, permanentMultiplier, SECONDARY_CURRENCY_ID);
		double max = BoostManager.instance.GetConstantValue ("permanent_boost_max", 2);
		permanentPerk.max = (int)max;
		PerkManager.instance.AddPerk (permanentPerk);

		// Hold to Tap for 120 seconds at 30 taps/sec
		double holdToTapCost = BoostManager.instance.GetConstantValue ("hold_to_tap_cost", 50);
		int holdToTapRate = (int)BoostManager.instance.GetConstantValue ("hold_to_tap_rate", 30);
		double holdToTapDuration = BoostManager.instance.GetConstantValue ("hold_to_tap_duration", 120);
		// The duration is shown in minutes. The default 120 seconds reads "2 minutes".
		string holdToTapString = string.Format ("Hold to tap {0} times per second for {1} minutes!", holdToTapRate.ToString ("D"), (holdToTapDuration / 60).ToString ("##.#"));
		AutoTapPerk holdPerk = new AutoTapPerk ("auto_tapper", "Hold To Tap", "icon-shop-auto_tapper@2x",
			holdToTapString, PREMIUM_CURRENCY_ID, holdToTapCost, holdToTapRate, holdToTapDuration, false);
		// This subscribes a handler each time LoadPerks runs.
		PerkManager.instance.PerformTap += (times, animationType) => {
			GameController.instance.PerformTap (times, animationType);
		};
		PerkManager.instance.AddPerk (holdPerk);

		double coolDownCost = BoostManager.instance.GetConstantValue ("reset_cooldown_cost", 20);
		AbilityCooldownPerk cooldownPerk = new AbilityCooldownPerk ("ability_cooldown", "Red Tape Remover", "icon-shop-red_tape_remover@2x", 
			"Reset cooldowns on all abilities!", PREMIUM_CURRENCY_ID, coolDownCost);
		PerkManager.instance.AddPerk (cooldownPerk);

	}

	#endregion

	#region Analytics

	/// <summary>
	/// Provides the analytics manager our super properties we need, updated only upon demand
	/// </summary>
	/// <returns>The info properties.</returns>
	private Dictionary<string, object> GetSuperProperties () {
		Dictionary<string, object> dict = new Dictionary<string, object> ();
		dict["cash"] = Math.Round(Cash ());
		dict["voters"] = Math.Round(Voters ());
		dict["gems"] = InventoryManager.instance.InventoryOfItem (PREMIUM_CURRENCY_ID);
		dict ["prestige_currency"] = InventoryManager.instance.InventoryOfItem (PRESTIGE_CURRENCY_ID);
		dict ["election_office"] = _electionLevel.name;
		dict ["election_term"] = _electionLevel.stage;
		// CPS and VPS would be good for understanding progression and scaling issues
		dict ["cps"] = Math.Round(TaskManager.instance.CurrencyPerSecond (false, true, "coin"));
		dict ["vps"] = Math.Round(TaskManager.instance.CurrencyPerSecond(false, true, SECONDARY_CURRENCY_ID));
		return dict;
	}
	#endregion

	#region Prestige Items

	public void PrestigeItemDismissed (PrestigeItem item) {
		// The voter cap is recomputed after changes to this item, presumably because it alters the
		// next level's voter count.
		if (item.identifier.Equals ("Cleocatra")) {
			electionVoteCap = _nextElectionLevel.GetVoterCount ();
			UpdateElectionProgress ();
		}
	}

	public void PrestigeItemUpgradedOrBought (PrestigeItem item) {
		if (item.identifier.Equals ("Cleocatra")) {
			electionVoteCap = _nextElectionLevel.GetVoterCount ();
			UpdateElectionProgress ();
		}
	}

	#endregion

	#region Cat Info

	public Dictionary<string, string> GetCatInformation() {
		Dictionary<string, string> dict = new Dictionary<string, string> ();
		dict ["name"] = GetFullCatName ();
		dict ["slogan"] = catSlogan;
		dict ["office"] = CurrentElectionLevel ().name;
		Dictionary<CatAccessory.AccessoryCategory, CatAccessory> equipment = CustomizationManager.instance.equippedAccessories;

		List<CatAccessory.AccessoryCategory> keys = new List<CatAccessory.AccessoryCategory> (equipment.Keys);
		for (int i = 0; i < keys.Count; i++) {
			CatAccessory.AccessoryCategory key = keys [i];
			string categoryString = CatAccessory.AccessoryCategoryToString (key);
			if (equipment[key] == null) {
				dict[categoryString] = "none";
			} else {
				dict[categoryString] = equipment[key].identifier;
			}
		}

		return dict;
	}

	public void SaveCatInformation () {
		if (BackendManager.instance.loggedIn) {
			BackendManager.instance.SetPublicInfo (GetCatInformation(), true);
		}
	}

	public Dictionary<string, string> CreateRandomCat () {
		Dictionary<string, string> info = CustomizationManager.instance.GenerateRandomEquipment().ConvertToStringDict();

		// Give the cat a random name and slogan
		info["name"] =  GenerateRandomName();
		info["slogan"] = CatCustomizationWidget.randomSlogans[UnityEngine.Random.Range (0, CatCustomizationWidget.randomSlogans.Count)];

		// Give the cat a random office
		info["office"] = _electionLevels[UnityEngine.Random.Range (0, _electionLevels.Count - 1)].name;

		return info;
	}

	private string GenerateRandomName () {
		string name = CatCustomizationWidget.randomNames [UnityEngine.Random.Range (0, CatCustomizationWidget.randomNames.Count)];
		// The suffix ranges over II to XCVIII, because the int maximum is exclusive.
		name += " " + ToRomanNumeral(UnityEngine.Random.Range (2, 99));
		return name;
	}

	#endregion

	#region Game Control

	// Unloads the scene and loads the clear scene
	public void ResetGame (bool save = true) {
		// always try to save before reset
		if (save) {
			// The save happens before the scene load, because loading ClearScene tears down the
			// running state.
			SaveManager.instance.SaveGame ();
		}
		SceneManager.LoadScene ("ClearScene");
	}

	#endregion

	#region Platform Interface

	public void ReportPlatformAchievement (string achievement, double progress) {
		// Nothing is reported unless a platform user is signed in.
		if (Social.localUser == null || !Social.localUser.authenticated) {
			return;
		}

		Debug.Log ("Reporting achievement " + achievement + " with progress " + progress);

		if (Application.platform == RuntimePlatform.Android) {
			// Convert the iOS id to android version via lookup dict
			string googleID = null;
			// On Android, only IDs present in the lookup are reported. Others are skipped without
			// a log.
			if (iOSToAndroidIDs.TryGetValue (achievement, out googleID)) {
				Social.ReportProgress (googleID, progress, (result) => {
					if (!result) {
						Debug.Log ("ERROR reporting achievement: " + achievement);
					}
				});
			}
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
			// Just use iOS variable
			GKAchievementReporter.ReportAchievement(achievement, (float)progress, true);
		}
		
	}

	public void ReportPlatformLeaderboard (string leaderboard, long score) {
		if (Social.localUser == null || !Social.localUser.authenticated) {
			return;
		}

		Debug.Log ("Reporting leaderboard " + leaderboard + " with score " + score);

		string googleID = leaderboard;

		if (Application.platform == RuntimePlatform.Android) {
			// Convert the iOS id to android version via lookup dict
			if (!iOSToAndroidIDs.TryGetValue (leaderboard, out googleID)) {
				Debug.Log ("ERROR no such leaderboard: " + leaderboard);
				return;
			}
		}

		Social.ReportScore (score, googleID, (result) => {
			if (!result) {
				Debug.Log ("ERROR reporting leaderboard: " + leaderboard);
			}
		});
	}
	#endregion
	#region
	private void PackagePurchased(Package package) {
		List<string> keys = new List<string> (package.Yield.Keys);
		for (int i=0; i < keys.Count; i ++) {
			string iterKey = keys [i];
			if (iterKey.StartsWith ("perk-")) {
				// Perform the perk and take it away
				string perkIdentifier = iterKey.Split (new char[]{ '-' }, 2) [1];
				// Find the corresponding perk
				List<Perk> perks = PerkManager.instance.Perks ();
				for (int j = 0; j < perks.Count; j++) {
					Perk curPerk = perks [j];
					if (curPerk.Identifier.Equals (perkIdentifier)) {
						// Perform
						curPerk.PerformPerk ();
						break;
					}
				}
				// Remove the package, perk has immediate effect meaning the package should be one-time only
				InventoryManager.instance.ChangeInventory(iterKey, -1);
			} else if (iterKey.StartsWith ("customization-")) {
				string customIdentifier = iterKey.Split (new char[]{ '-' }, 2) [1];
				// Find the corresponding accessory
				CatAccessory accessory;
				if (CustomizationManager.instance.accessories.TryGetValue(customIdentifier, out accessory)) {
					CustomizationManager.instance.UnlockAccessory(accessory);
				}
				// Remove the package, since it has immediate effect
				InventoryManager.instance.ChangeInventory(iterKey, -1);
			}
		}

		if (package.Category.Equals ("bundle")) {
			GameController.instance.bottomMenu.Refresh();
		}
	}
	#endregion
}
