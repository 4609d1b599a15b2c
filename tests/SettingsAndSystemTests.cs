// Settings (volumes, account sync, support, clear save, debug actions), the back button, the rating prompt,
// notifications, the version gate and platform-account prompt, and remote configuration, played through the host.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using IdleEngine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static GameBoot;

public class SettingsAndSystemTests
{
	// A start that may stop at a loading prompt, booted as GameBoot does without asking for ready. prepare writes into
	// the start's folder: title.json there is the title data served, www/ the folder downloads are answered from.
	sealed class Start : IDisposable
	{
		/// <summary>
		/// Boot, Execute and Wait of this host are the only way the tests reach the game from a
		/// Start.
		/// </summary>
		public readonly GameHost Host = new GameHost();
		public readonly string Folder = GameBoot.NewFolder();
		/// <summary>
		/// Collects everything the game writes to the console, so tests can search the log.
		/// </summary>
		readonly StringWriter log = new StringWriter();
		/// <summary>
		/// Saved before the redirect so Dispose can give the console back.
		/// </summary>
		readonly TextWriter stdout = Console.Out;
		/// <summary>
		/// False when the boot stops at a loading-screen prompt, as with a version gate or an
		/// account mismatch.
		/// </summary>
		public readonly bool Ready;

		public Start(string prefs, Action<string> prepare = null)
		{
			Directory.CreateDirectory(Path.Combine(Folder, "data"));
			// prefs is the inside of the "strings" object. "\"install_date\":\"X\"" becomes
			// {"strings":{"install_date":"X"}}.
			if (prefs != null)
				File.WriteAllText(Path.Combine(Folder, "data", "PlayerPrefs.json"), "{\"strings\":{" + prefs + "}}");
			if (prepare != null)
				prepare(Folder);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Folder, "data"));
			Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", Path.Combine(Folder, "playfab.json"));
			Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_TITLEDATA", Path.Combine(Folder, "title.json"));
			Environment.SetEnvironmentVariable("GAME_WWW_DIR", Path.Combine(Folder, "www"));
			// The console is redirected before Boot, so the boot's own messages land in Log.
			Console.SetOut(log);
			Ready = Host.Boot();
		}

		public string Log { get { return log.ToString(); } }
		public string Run(string line) { return Host.Execute(line); }
		public void Wait(double s) { Host.Wait(s); }

		public void Dispose()
		{
			// Gives the console back, resets Player and clears the title-data and www variables
			// before the folder is deleted.
			Console.SetOut(stdout);
			Player.Reset();
			Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_TITLEDATA", null);
			Environment.SetEnvironmentVariable("GAME_WWW_DIR", null);
			Directory.Delete(Folder, true);
		}
	}

	static JsonElement StorePlayer(string folder, string id)
	{
		// GetProperty throws when the file has no player with this id.
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "playfab.json"))).RootElement.GetProperty("players").GetProperty(id);
	}

	static Action<string> TitleData(string min, string max)
	{
		// Title data holding only min_version and max_version, written into the prepared folder.
		return folder => File.WriteAllText(Path.Combine(folder, "title.json"), "{\"min_version\":\"" + min + "\",\"max_version\":\"" + max + "\"}");
	}

	static void Back(GameBoot game)
	{
		// Sends Escape, then waits 0.1 seconds for dialogs to react.
		game.Run("key Escape");
		game.Wait(0.1);
	}

	static string Quit(GameBoot game)
	{
		game.Run("quit");
		// Returns the folder, which a following GameBoot(folder) boots from as a relaunch.
		game.Dispose(true);
		return game.Folder;
	}

	/// <summary>
	/// The host's list output for a running game: the name with its index, the object name and the
	/// state.
	/// </summary>
	const string Up = "GameController#1 GameController active";

	// The settings button; the sync button, given the time its answer takes, and the sync text then.
	static void Open(GameBoot game)
	{
		game.Run("call GameController.SettingsPressed");
		game.Wait(0.1);
	}

	static string Sync(GameBoot game, double seconds)
	{
		// The answer comes back after some game time, so callers pass 1 second for linking or
		// unlinking and 10 seconds for a load that restarts the game.
		game.Run("call SettingsMenu.SyncPressed");
		game.Wait(seconds);
		return game.Run("get SettingsMenu.syncText");
	}

	/// <summary>
	/// The first SettingsMenu found in the scene.
	/// </summary>
	static SettingsMenu Settings() { return UnityEngine.Object.FindObjectOfType<SettingsMenu>(); }

	[Fact]
	public void SliderVolumesAreKeptForTheNextRun()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			Open(game);
			// Each slider value is set, and then its change handler is called, as moving the
			// slider would.
			game.Run("set SettingsMenu.musicSlider.value 0.25");
			game.Run("call SettingsMenu.MusicSliderChanged");
			game.Run("set SettingsMenu.sfxSlider.value 0.5");
			game.Run("call SettingsMenu.SFXSliderChanged");
			folder = Quit(game);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			// After the relaunch both volumes are read back, and the music slider shows 0.25
			// again.
			Assert.Equal(0.25f, AudioManager.instance.BackgroundVolume);
			Assert.Equal(0.5f, AudioManager.instance.EffectVolume);
			Open(game);
			Assert.Equal("0.25", game.Run("get SettingsMenu.musicSlider.value"));
		}
	}

	[Fact]
	public void SyncLinksUnlinksAndLoadsTheSaveOfTheSignedInAccount()
	{
		string folder, googlePlayer;
		using (GameBoot game = new GameBoot())
		{
			string devicePlayer = BackendManager.instance.playfabID;
			Open(game);
			// The first sync links the device player to Google Play, and the backend file records
			// a googleId token for it.
			Assert.Equal("Your account is currently linked to Google Play", Sync(game, 1));
			Assert.StartsWith("gpg-token-", StorePlayer(game.Folder, devicePlayer).GetProperty("googleId").GetString());

			// The second press unlinks: the googleId leaves the backend file, and the text offers
			// to load the account's game instead.
			Assert.StartsWith("Click to load game", Sync(game, 1));
			Assert.False(StorePlayer(game.Folder, devicePlayer).TryGetProperty("googleId", out _));

			// Load: the game restarts signed in with the account, which gets its own player and keeps this save.
			Sync(game, 10);
			googlePlayer = BackendManager.instance.playfabID;
			Assert.NotEqual(devicePlayer, googlePlayer);
			Assert.Contains("Loading local (remoteOverride, no cloud save)", game.Log);
			// This grant of 1000000 coins is the money the account's save carries, and it is
			// checked again after the clear and the reload.
			game.Run("call SettingsMenu.GrantPressed coin");
			folder = Quit(game);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			// The relaunch comes back still signed in as the account's player.
			Assert.Equal(googlePlayer, BackendManager.instance.playfabID);
			// Clear Save: a new game on the device's own player; the account is still linked to the other player,
			// so signing in offers to load that save.
			Open(game);
			game.Run("call SettingsMenu.ClearSavePressed");
			// Fifteen seconds covers the clear-save countdown and the restart that follows.
			game.Wait(15);
			Assert.NotEqual(googlePlayer, BackendManager.instance.playfabID);
			Assert.Equal(0, Item("coin"));
			Open(game);
			Assert.StartsWith("Click to load game", Sync(game, 1));
			// The account still belongs to the other player, so the sync asks to load rather than
			// link.
			Assert.Contains("Platform account already linked to another playfab account", game.Log);
			Sync(game, 10);
			Assert.Equal(googlePlayer, BackendManager.instance.playfabID);
			Assert.Contains("Loading cloud (remoteOverride) save", game.Log);
			Assert.Equal(1000000, Item("coin"));
		}
	}

	// One Google Play account on two devices: the second signs in from Settings and loads the first one's game.
	[Fact]
	public void ASecondDeviceSignedInWithTheSameAccountLoadsItsGame()
	{
		// Set for both sessions and cleared in finally, so later tests boot without it.
		Environment.SetEnvironmentVariable("GAME_SERVICE_ACCOUNT", "cat@example");
		try
		{
			GameBoot.Sessions(folder =>
			{
				string player = null;
				double cash = 0;
				// The first device names the cat, plays past the tutorial, rallies, links the
				// account and records its player id and coins.
				GameBoot.Session(folder, "p1", game =>
				{
					game.Run("set SelectCatWidget.nameInput.text Whiskers");
					game.Run("call SelectCatWidget.NameEditingFinished");
					game.StartPastTutorial();
					game.Rally();
					Open(game);
					Assert.Equal("Your account is currently linked to Google Play", Sync(game, 1));
					player = BackendManager.instance.playfabID;
					cash = Item("coin");
				});
				// The second device plays a game of its own, then loads the first device's game
				// through Settings. Player id, cat name, coins and defeated_locale must all
				// follow.
				GameBoot.Session(folder, "p2", game =>
				{
					game.StartPastTutorial();
					game.Wait(1.5);
					Open(game);
					Assert.StartsWith("Click to load game from your Google Play account", Sync(game, 1));
					Sync(game, 10);
					Assert.Equal(player, BackendManager.instance.playfabID);
					Assert.Equal("Whiskers", GameManager.instance.catName);
					Assert.Equal(cash, Item("coin"));
					Assert.Equal(1, Item("defeated_locale"));
				});
			});
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVICE_ACCOUNT", null);
		}
	}

	[Fact]
	public void ClearSaveCountsDownCancelsAndThenResetsToANewPlayer()
	{
		using (GameBoot game = new GameBoot())
		{
			// A million gems are granted before clearing, so both the cancel and the clear can be
			// seen in the gem count.
			game.Run("call SettingsMenu.GrantPressed gem");
			Open(game);
			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(1);
			// One second after the press the countdown shows 4, and the same button now reads
			// CANCEL.
			Assert.Equal("Clearing save in 4", game.Run("get SettingsMenu.label"));
			Assert.Equal("CANCEL", Label(Settings().clearSaveButton));
			// A second press cancels: after six more seconds the label is back to its usual text
			// and the gems are still held.
			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(6);
			Assert.Equal("Thanks for playing! More coming soon.", game.Run("get SettingsMenu.label"));
			Assert.Equal(1000000, Item("gem"));

			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(15);
			// Only the log after the deletion is searched, so "No save found" must come from the
			// restart that follows the clear.
			Assert.Contains("No save found", game.Log.Substring(game.Log.IndexOf("Deleted local savegame")));
			Assert.Equal(0, Item("gem"));
		}
	}

	[Fact]
	public void DebugActionsSupportAndBadge()
	{
		using (GameBoot game = new GameBoot())
		{
			Open(game);
			game.Run("call SettingsMenu.GrantPressed gem");
			Assert.Equal(1000000, Item("gem"));
			game.Run("call SettingsMenu.ShowVideoAdPressed");
			// The ad, FAQ and contact buttons are checked only by their log lines. The contact
			// form is prefilled with the player's backend id.
			Assert.Contains("[Supersonic] rewarded video shown", game.Log);
			game.Run("call SettingsMenu.ShowFAQPressed");
			Assert.Contains("[Helpshift] FAQs shown", game.Log);
			game.Run("call SettingsMenu.ContactUsPressed");
			Assert.Contains("conversationPrefillText=My Playfab ID: " + BackendManager.instance.playfabID, game.Log);
			game.Wait(16);
			// After 16 seconds the settings badge is off.
			Assert.Equal("false", game.Run("get SettingsButton.badge.gameObject.activeSelf"));

			// Warp: the staff's votes for two hours are paid as coins, raised by the idle income percent.
			game.Run("call SettingsMenu.GrantPressed coin");
			// The second investment cell is bought so the staff earns votes during a warp.
			game.Run("call InvestmentCell#2.BuyButtonClicked");
			double before = Item("coin");
			double votes;
			// The votes expected for 7200 seconds are asked for first. If the result has no
			// "votes" key, votes stays 0.
			TaskManager.instance.TimeWarp(7200, true, true, false).TryGetValue("votes", out votes);
			// The warp reads its hours from an input field, so one is built holding "2".
			UnityEngine.UI.InputField hours = new GameObject("hours").AddComponent<UnityEngine.UI.InputField>();
			hours.text = "2";
			Settings().WarpPressed(hours);
			// Equal to six decimal places: the warped votes are paid as coins, scaled by 1 plus
			// the idle income percent (0 when that constant is unset).
			Assert.Equal(before + votes * (1 + BoostManager.instance.GetConstantValue("idle_income_percent", 0)), Item("coin"), 6);
		}
	}

	[Fact]
	public void BackClosesTheTopDialogThenAsksToLeave()
	{
		using (GameBoot game = new GameBoot())
		{
			// The start shows a message dialog. The first back closes Settings, the second closes
			// that dialog, and the third opens the leave prompt.
			Assert.Equal("MessageDialog#1 messageDialog active", game.Run("list MessageDialog"));
			Open(game);
			Back(game);
			Assert.Equal("SettingsMenu#1 debugMenu inactive", game.Run("list SettingsMenu"));
			Back(game);
			Assert.Equal("MessageDialog#1 messageDialog inactive", game.Run("list MessageDialog"));

			Back(game);
			Assert.StartsWith("Are you sure you want to leave", game.Run("get GenericDialog#2.label"));
			// Closed with its own button, the prompt leaves no back handler behind: back asks again.
			game.Run("call GenericDialog#2.CancelButtonClicked");
			Back(game);
			Assert.Contains("GenericDialog#2 genericDialogPrefab(Clone) active", game.Run("list GenericDialog"));
			// OK on the leave prompt asks the Android activity to move to the back.
			game.Run("call GenericDialog#2.OkButtonClicked");
			Assert.Contains("currentActivity Call moveTaskToBack(True)", game.Log);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void RatingPromptSixDaysAfterInstallYesOpensTheStore()
	{
		// An install date six days in the past, written as ISO UTC text into prefs, so the prompt
		// shows at boot.
		string installed = DateTime.UtcNow.AddDays(-6).ToString("yyyy-MM-ddTHH:mm:ssZ");
		using (Start game = new Start("\"install_date\":\"" + installed + "\""))
		{
			Assert.True(game.Ready);
			Assert.StartsWith("Are you enjoying", game.Run("get AppRatingDialog.MessageLabel"));
			// The first accept moves from the "enjoying" question to the RATE step. The second
			// opens the store page and closes the dialog.
			game.Run("call AppRatingDialog.AcceptPressed");
			Assert.StartsWith("RATE ", game.Run("get AppRatingDialog.HeadlineLabel"));
			game.Run("call AppRatingDialog.AcceptPressed");
			game.Wait(0.1);
			Assert.Contains("OpenURL: market://details?id=com.example.idlegame", game.Log);
			Assert.Equal("(none)", game.Run("list AppRatingDialog"));
		}
	}

	[Fact]
	public void RatingRulesEventsVersionAndDecline()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			AppRatingManager rating = AppRatingManager.instance;
			// A fresh install can't show the prompt, and five significant events are still too
			// few. The sixth event allows it, and presenting the prompt uses it up.
			Assert.False(rating.CanShowPrompt());
			for (int i = 0; i < 5; i++)
				rating.MarkSignificantEvent();
			Assert.False(rating.CanShowPrompt());
			rating.MarkSignificantEvent();
			Assert.True(rating.CanShowPrompt());
			game.Run("call GameController.PresentAppRatingPrompt");
			Assert.False(rating.CanShowPrompt());
			// "Not Really" asks for feedback; "No" there declines.
			game.Run("call AppRatingDialog.RejectPressed");
			Assert.Equal("FEEDBACK", game.Run("get AppRatingDialog.HeadlineLabel"));
			game.Run("call AppRatingDialog.RejectPressed");
			game.Wait(0.1);
			Assert.Equal("(none)", game.Run("list AppRatingDialog"));
			folder = Quit(game);
		}
		// A new version would ask again, but the player said no.
		string prefs = Path.Combine(folder, "data", "PlayerPrefs.json");
		// Renaming the key drops the stored rated version, as a newer version would find. The log
		// must then name the decline, not the per-version record, as what blocks the prompt.
		File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"last_rated_version\"", "\"rated_before\""));
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.False(AppRatingManager.instance.CanShowPrompt());
			Assert.Contains("Previously declined to rate", game.Log);
			Assert.DoesNotContain("Already asked this version", game.Log);
		}
	}

	[Fact]
	public void LeavingSchedulesIdleAndBundleNotificationsAndPushReachesTheBackend()
	{
		using (GameBoot game = new GameBoot())
		{
			string id = BackendManager.instance.playfabID;
			// Booting registers a push token with the backend.
			Assert.StartsWith("gcm-YOUR_GOOGLE_PROJECT_ID-", StorePlayer(game.Folder, id).GetProperty("pushToken").GetString());
			Open(game);
			game.Run("call SettingsMenu.GrantPressed coin");
			// Coins are granted and an investment bought, so leaving has idle earnings to
			// announce.
			game.Run("call InvestmentCell#2.BuyButtonClicked");
			// What was scheduled on leaving is cancelled when the game starts and when it comes back.
			const string cancel = "UnityNotificationManager CallStatic CancelAll";
			Assert.Contains(cancel, game.Log);
			Player.Pause(true);
			Player.Pause(false);
			// Searching only after the last scheduling message shows that coming back from pause
			// cancels what the pause scheduled.
			Assert.Contains(cancel, game.Log.Substring(game.Log.LastIndexOf("Total Notifs Scheduled")));
			game.Run("quit");
			string log = game.Log;
			foreach (string kind in new[] { "idle_1", "idle_3", "idle_7", "bundle" })
				Assert.Contains("identifier \"" + kind + "\"", log);
			Assert.Contains("Total Notifs Scheduled: 4", log);
			// The device is asked with the delay in milliseconds: a day for idle_1, three for idle_3.
			Assert.Matches(new Regex(@"SetNotification\(1, 8639\d{4}, \w+, Your cat earned"), log);
			Assert.Matches(new Regex(@"SetNotification\(1, 25919\d{4}, \w+"), log);
		}
	}

	[Fact]
	public void VersionGateStopsBelowTheMinimumAndOffersTheNewest()
	{
		// With a minimum in 2099 the game is below it: the boot stops and the accept button is
		// hidden, so the player can't go on. Update opens the store, and the error panel stays up.
		using (Start game = new Start(null, TitleData("2099.01.01.1", "2099.01.01.1")))
		{
			Assert.False(game.Ready);
			Assert.StartsWith("This version of the game is no longer supported.", game.Run("get LoadingScreen.errorText"));
			Assert.Equal("false", game.Run("get LoadingScreen.acceptButton.gameObject.activeSelf"));
			Assert.Equal("An error occurred...", game.Run("get LoadingScreen.LoadingText"));
			game.Run("call LoadingScreen.UpdateButtonPressed");
			Assert.Contains("OpenURL: https://play.google.com/store/", game.Log);
			Assert.Equal("true", game.Run("get LoadingScreen.errorPanel.activeSelf"));
		}
		// The game's own version is neither below the minimum nor below itself: no prompt.
		using (Start game = new Start(null, TitleData(BackendManager.GAME_VERSION, BackendManager.GAME_VERSION)))
			Assert.True(game.Ready);
		// This version pair gives the optional prompt. Accepting it goes on to a running game
		// without opening any store link.
		using (Start game = new Start(null, TitleData("2016.01.01.1", "2016.10.01.1")))
		{
			Assert.False(game.Ready);
			Assert.StartsWith("A newer version of this game is available.", game.Run("get LoadingScreen.errorText"));
			game.Run("call LoadingScreen.AcceptButtonPressed");
			game.Wait(10);
			Assert.Equal(Up, game.Run("list GameController"));
			Assert.DoesNotContain("OpenURL", game.Log);
		}
	}

	[Fact]
	public void SaveLinkedToAnotherAccountAsksToSwitchOrKeep()
	{
		// A saved platform id for a different account makes the boot stop and ask.
		string other = "\"gamePlatformId\":\"g00000000000000001\"";
		using (Start game = new Start(other))
		{
			Assert.False(game.Ready);
			Assert.StartsWith("This savegame is linked to a different Google Play account.", game.Run("get LoadingScreen.errorText"));
			Assert.Equal("Switch", Label(UnityEngine.Object.FindObjectOfType<LoadingScreen>().updateButton));
			// Switch signs in through Google Play and then goes on to the game.
			game.Run("call LoadingScreen.UpdateButtonPressed");
			game.Wait(10);
			Assert.Contains("Successfully logged in through Google Play", game.Log);
			Assert.Equal(Up, game.Run("list GameController"));
		}
		using (Start game = new Start(other))
		{
			// Keep: the start goes on with the device's own player.
			game.Run("call LoadingScreen.AcceptButtonPressed");
			game.Wait(10);
			Assert.Contains("Successfully logged in. PlayFab ID", game.Log);
			Assert.Equal(Up, game.Run("list GameController"));
		}
	}

	// A manifest with a shared assets table and a tasks experiment (groups a and b with these weights), its files and
	// a bundle of stage art.
	static void Www(string folder, int weightA, int weightB)
	{
		// Files are served from www under the last part of their link. The cdn prefix only has to
		// be the same across the rows.
		string www = Path.Combine(folder, "www"), cdn = "https://cdn.example/cfg/";
		string tasks = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "tasks.csv"));
		Directory.CreateDirectory(www);
		// Columns: csv, experiment, group, weight, link. The assets row belongs to no experiment.
		// The two tasks rows are groups a and b of experiment staff.
		File.WriteAllText(Path.Combine(www, "manifest-production-11.csv"), "csv,experiment,group,weight,link\nassets.csv,,,," + cdn
			+ "assets-production-11-2.csv\ntasks.csv,staff,a," + weightA + "," + cdn + "tasks-production-11-staff-a.csv\ntasks.csv,staff,b,"
			+ weightB + "," + cdn + "tasks-production-11-staff-b.csv\n");
		foreach (string g in new[] { "a", "b" })
			File.WriteAllText(Path.Combine(www, "tasks-production-11-staff-" + g + ".csv"), tasks.Replace("\nintern,Intern,", "\nintern,Intern " + g + ","));
		// The bundle link holds _PLATFORM_, and the file served for it is the Android one.
		File.WriteAllText(Path.Combine(www, "assets-production-11-2.csv"), "file,bundle,bundle_link,fallback,required\n"
			+ "stage-school.png,stages," + cdn + "stages-production-10-_PLATFORM_.unity3d,,true\n");
		File.WriteAllText(Path.Combine(www, "stages-production-10-Android.unity3d"), "bundle");
	}

	static string Intern() { return TaskManager.instance.GetPassiveTaskByName("intern").displayName; }

	[Fact]
	public void RemoteConfigAssignsGroupsDownloadsTablesAndBundles()
	{
		string data = null;
		using (Start game = new Start(null, folder =>
		{
			// Weights of 1 and 0 make group a the one assigned.
			Www(folder, 1, 0);
			// On the device from before: older downloads of the table and the bundle, the other group's table, another bundle.
			data = Path.Combine(folder, "data");
			foreach (string old in new[] { "tasks-production-11-staff-a-0.csv", "stages-production-10-Android-0.unity3d", "stagesnight-production-10-Android.unity3d" })
				File.WriteAllText(Path.Combine(data, old), "old");
			// Group b's table is already on the device, so neither its download nor its deletion
			// may happen.
			File.Copy(Path.Combine(folder, "www", "tasks-production-11-staff-b.csv"), Path.Combine(data, "tasks-production-11-staff-b.csv"));
		}))
		{
			Assert.True(game.Ready);
			Assert.Equal("a", PlayerPrefs.GetString("experiment-staff-group"));
			Assert.Equal("Intern a", Intern());
			// The stage sprite now comes from the downloaded bundle.
			Assert.Equal("stages-production-10-Android.unity3d/stage-school", game.Run("get GameController.activeScene.stage.sprite.name"));
			Assert.DoesNotContain("Downloading tasks-production-11-staff-b.csv", game.Log);
			// Only the older versions of what was downloaded are gone.
			Assert.Equal(new[] { "assets-production-11-2.csv", "stages-production-10-Android.unity3d", "stagesnight-production-10-Android.unity3d",
				"tasks-production-11-staff-a.csv", "tasks-production-11-staff-b.csv" },
				Directory.GetFiles(data, "*-production-*").Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal));

			// The next start keeps the group though the weights changed, and needs no download.
			game.Run("quit");
			// Player is reset between the quit and the new Boot on the same host and folder.
			Player.Reset();
			// The weights are reversed to 0 and 1, yet the stored group a is kept.
			Www(game.Folder, 0, 1);
			Assert.True(game.Host.Boot());
			Assert.Contains("Experiment staff found in Prefs, assigned to a", game.Log);
			Assert.Equal("Intern a", Intern());

			// A manifest without the stored group: the next start assigns the player another.
			game.Run("quit");
			Player.Reset();
			string manifest = Path.Combine(game.Folder, "www", "manifest-production-11.csv");
			// Only group b is left in the manifest, so the stored a can't be used.
			File.WriteAllLines(manifest, File.ReadAllLines(manifest).Where(line => !line.Contains(",staff,a,")));
			Assert.True(game.Host.Boot());
			Assert.Equal("b", PlayerPrefs.GetString("experiment-staff-group"));
			Assert.Equal("Intern b", Intern());
		}
	}

	[Fact]
	public void AFileMissingFromTheServerLeavesTheBuiltInTable()
	{
		// The manifest lists group a's table, but the server has no such file.
		using (Start game = new Start(null, folder => { Www(folder, 1, 0); File.Delete(Path.Combine(folder, "www", "tasks-production-11-staff-a.csv")); }))
		{
			Assert.True(game.Ready);
			// The failed download is logged, and the built-in table stays.
			Assert.Contains("Error downloading tasks-production-11-staff-a.csv", game.Log);
			Assert.Equal("Intern", Intern());

			// The staff table's own download (no such file either) keeps the built-in table too.
			GameController.instance.StartCoroutine(TaskManager.instance.NetworkLoadCoRoutine());
			game.Wait(0.1);
			Assert.Equal(6, TaskManager.instance.passiveTasks.Count);
			Assert.Equal("Intern", TaskManager.instance.passiveTasks[0].displayName);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
