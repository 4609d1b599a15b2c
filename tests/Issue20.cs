// Issue 20: settings (volumes, account sync, support, clear save, debug actions), the back button, the rating prompt,
// notifications, the version gate and platform-account prompt, and remote configuration, played through the host.
using System;
using System.IO;
using System.Text.Json;
using System.Text.RegularExpressions;
using IdleEngine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class Issue20
{
	// A start that may stop at a loading prompt: booted as GameBoot does, without asking for ready. Settings are
	// given as NAME=VALUE and cleared again on Dispose.
	sealed class Start : IDisposable
	{
		public readonly GameHost Host = new GameHost();
		public readonly string Folder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		readonly StringWriter log = new StringWriter();
		readonly TextWriter stdout = Console.Out;
		readonly string[] settings;
		public bool Ready;

		public Start(string prefs, params string[] settings)
		{
			this.settings = settings;
			Directory.CreateDirectory(Path.Combine(Folder, "data"));
			if (prefs != null)
				File.WriteAllText(Path.Combine(Folder, "data", "PlayerPrefs.json"), "{\"ints\":{},\"floats\":{},\"strings\":{" + prefs + "}}");
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Folder, "data"));
			Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", Path.Combine(Folder, "playfab.json"));
			foreach (string s in settings)
				Environment.SetEnvironmentVariable(s.Split('=')[0], s.Substring(s.IndexOf('=') + 1));
			Console.SetOut(log);
			Ready = Host.Boot();
		}

		public string Log { get { return log.ToString(); } }
		public string Run(string command) { return Host.Execute(command); }
		public void Wait(double seconds) { Host.Wait(seconds); }

		public void Dispose()
		{
			Console.SetOut(stdout);
			Player.Reset();
			foreach (string s in settings)
				Environment.SetEnvironmentVariable(s.Split('=')[0], null);
			Directory.Delete(Folder, true);
		}
	}

	static JsonElement StorePlayer(string folder, string id)
	{
		return JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "playfab.json"))).RootElement.GetProperty("players").GetProperty(id);
	}

	static string TitleData(string folder, string min, string max)
	{
		string file = Path.Combine(folder, "title.json");
		File.WriteAllText(file, "{\"min_version\":\"" + min + "\",\"max_version\":\"" + max + "\"}");
		return "PLAYFAB_STANDIN_TITLEDATA=" + file;
	}

	static double Coins() { return InventoryManager.instance.InventoryOfItem("coin"); }

	static SettingsMenu Settings() { return (SettingsMenu)Player.LiveComponents(typeof(SettingsMenu))[0]; }

	// The label a button shows: its Text child.
	static string Label(UnityEngine.UI.Button button) { return button.GetComponentInChildren<UnityEngine.UI.Text>().text; }

	[Fact]
	public void SliderVolumesAreKeptForTheNextRun()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			game.Run("call GameController.SettingsPressed");
			game.Run("set SettingsMenu.musicSlider.value 0.25");
			game.Run("call SettingsMenu.MusicSliderChanged");
			game.Run("set SettingsMenu.sfxSlider.value 0.5");
			game.Run("call SettingsMenu.SFXSliderChanged");
			Assert.Equal(0.25f, AudioManager.instance.BackgroundVolume);
			folder = game.Folder;
			game.Run("quit");
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.Equal(0.25f, AudioManager.instance.BackgroundVolume);
			Assert.Equal(0.5f, AudioManager.instance.EffectVolume);
			game.Run("call GameController.SettingsPressed");
			game.Wait(0.1);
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
			game.Run("call GameController.SettingsPressed");
			game.Run("call SettingsMenu.SyncPressed");
			game.Wait(1);
			Assert.Equal("Your account is currently linked to Google Play", game.Run("get SettingsMenu.syncText"));
			Assert.Equal("true", game.Run("get SettingsMenu.syncButton.interactable"));
			Assert.StartsWith("gpg-token-", StorePlayer(game.Folder, devicePlayer).GetProperty("googleId").GetString());

			game.Run("call SettingsMenu.SyncPressed");
			game.Wait(1);
			Assert.False(StorePlayer(game.Folder, devicePlayer).TryGetProperty("googleId", out _));
			Assert.StartsWith("Click to load game", game.Run("get SettingsMenu.syncText"));

			// Load: the game restarts signed in with the account, which gets its own player and keeps this save.
			game.Run("call SettingsMenu.SyncPressed");
			game.Wait(10);
			googlePlayer = BackendManager.instance.playfabID;
			Assert.NotEqual(devicePlayer, googlePlayer);
			Assert.Contains("Loading local (remoteOverride, no cloud save)", game.Log);
			game.Run("call SettingsMenu.GrantPressed coin");
			folder = game.Folder;
			game.Run("quit");
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.Equal(googlePlayer, BackendManager.instance.playfabID);
			// Clear Save: a new game on the device's own player; the account is still linked to the other player,
			// so signing in offers to load that save.
			game.Run("call GameController.SettingsPressed");
			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(15);
			Assert.NotEqual(googlePlayer, BackendManager.instance.playfabID);
			Assert.Equal(0, Coins());
			game.Run("call GameController.SettingsPressed");
			game.Run("call SettingsMenu.SyncPressed");
			game.Wait(1);
			Assert.Contains("Platform account already linked to another playfab account", game.Log);
			game.Run("call SettingsMenu.SyncPressed");
			game.Wait(10);
			Assert.Equal(googlePlayer, BackendManager.instance.playfabID);
			Assert.Contains("Loading cloud (remoteOverride) save", game.Log);
			Assert.Equal(1000000, Coins());
		}
	}

	[Fact]
	public void ClearSaveCountsDownCancelsAndThenResetsToANewPlayer()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SettingsMenu.GrantPressed gem");
			game.Run("call GameController.SettingsPressed");
			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(1);
			Assert.Equal("Clearing save in 4", game.Run("get SettingsMenu.label"));
			Assert.Equal("CANCEL", Label(Settings().clearSaveButton));
			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(6);
			Assert.Equal("Thanks for playing! More coming soon.", game.Run("get SettingsMenu.label"));
			Assert.Equal(1000000, InventoryManager.instance.InventoryOfItem("gem"));

			game.Run("call SettingsMenu.ClearSavePressed");
			game.Wait(15);
			Assert.Contains("Deleted local savegame", game.Log);
			Assert.Contains("No save found, starting a new game", game.Log.Substring(game.Log.LastIndexOf("Deleted local savegame")));
			Assert.Equal(0, InventoryManager.instance.InventoryOfItem("gem"));
		}
	}

	[Fact]
	public void DebugActionsSupportAndBadge()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call GameController.SettingsPressed");
			game.Wait(0.1);
			game.Run("call SettingsMenu.GrantPressed gem");
			Assert.Equal(1000000, InventoryManager.instance.InventoryOfItem("gem"));
			game.Run("call SettingsMenu.ShowVideoAdPressed");
			Assert.Contains("[Supersonic] rewarded video shown", game.Log);
			game.Run("call SettingsMenu.ShowFAQPressed");
			Assert.Contains("[Helpshift] FAQs shown", game.Log);
			game.Run("call SettingsMenu.ContactUsPressed");
			Assert.Contains("conversationPrefillText=My Playfab ID: " + BackendManager.instance.playfabID, game.Log);
			game.Wait(16);
			Assert.Equal("false", game.Run("get SettingsButton.badge.gameObject.activeSelf"));

			// Warp: the staff's votes for two hours are paid as coins, raised by the idle income percent.
			game.Run("call SettingsMenu.GrantPressed coin");
			game.Run("call InvestmentCell#2.BuyButtonClicked");
			double before = Coins();
			double votes;
			TaskManager.instance.TimeWarp(7200, true, true, false).TryGetValue("votes", out votes);
			UnityEngine.UI.InputField hours = new GameObject("hours").AddComponent<UnityEngine.UI.InputField>();
			hours.text = "2";
			Settings().WarpPressed(hours);
			Assert.True(votes > 0);
			Assert.Equal(before + votes * (1 + BoostManager.instance.GetConstantValue("idle_income_percent", 0)), Coins(), 6);
		}
	}

	[Fact]
	public void BackClosesTheTopDialogThenAsksToLeave()
	{
		using (GameBoot game = new GameBoot())
		{
			Assert.Equal("MessageDialog#1 messageDialog active", game.Run("list MessageDialog"));
			game.Run("call GameController.SettingsPressed");
			game.Run("key Escape");
			game.Wait(0.1);
			Assert.Equal("SettingsMenu#1 debugMenu inactive", game.Run("list SettingsMenu"));
			game.Run("key Escape");
			game.Wait(0.1);
			Assert.Equal("MessageDialog#1 messageDialog inactive", game.Run("list MessageDialog"));

			game.Run("key Escape");
			game.Wait(0.1);
			Assert.Equal("Are you sure you want to leave PolitiCats?", game.Run("get GenericDialog#2.label"));
			// Closed with its own button, the prompt leaves no back handler behind: back asks again.
			game.Run("call GenericDialog#2.CancelButtonClicked");
			game.Wait(0.1);
			game.Run("key Escape");
			game.Wait(0.1);
			Assert.Contains("GenericDialog#2 genericDialogPrefab(Clone) active", game.Run("list GenericDialog"));
			game.Run("call GenericDialog#2.OkButtonClicked");
			Assert.Contains("currentActivity Call moveTaskToBack(True)", game.Log);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void RatingPromptShowsOncePerVersionAndYesOpensTheStore()
	{
		string installed = DateTime.UtcNow.AddDays(-6).ToString("yyyy-MM-ddTHH:mm:ssZ");
		using (Start game = new Start("\"install_date\":\"" + installed + "\""))
		{
			Assert.True(game.Ready);
			Assert.Equal("Are you enjoying PolitiCats?", game.Run("get AppRatingDialog.MessageLabel"));
			game.Run("call AppRatingDialog.AcceptPressed");
			Assert.Equal("RATE POLITICATS", game.Run("get AppRatingDialog.HeadlineLabel"));
			game.Run("call AppRatingDialog.AcceptPressed");
			game.Wait(0.1);
			Assert.Contains("OpenURL: market://details?id=com.example.idlegame", game.Log);
			Assert.Equal("(none)", game.Run("list AppRatingDialog"));
			Assert.False(AppRatingManager.instance.CanShowPrompt());
		}
	}

	[Fact]
	public void RatingRulesEventsDaysVersionAndDecline()
	{
		using (GameBoot game = new GameBoot())
		{
			AppRatingManager rating = AppRatingManager.instance;
			Assert.False(rating.CanShowPrompt());
			for (int i = 0; i < 5; i++)
				rating.MarkSignificantEvent();
			Assert.False(rating.CanShowPrompt());
			rating.MarkSignificantEvent();
			Assert.True(rating.CanShowPrompt());
			game.Run("call GameController.PresentAppRatingPrompt");
			game.Run("call AppRatingDialog.RejectPressed");
			Assert.Equal(1, PlayerPrefs.GetInt("rating_declined"));
			PlayerPrefs.DeleteKey("last_rated_version");
			Assert.False(rating.CanShowPrompt());
		}
	}

	[Fact]
	public void LeavingSchedulesIdleAndBundleNotificationsAndPushReachesTheBackend()
	{
		using (GameBoot game = new GameBoot())
		{
			string id = BackendManager.instance.playfabID;
			Assert.StartsWith("gcm-YOUR_GOOGLE_PROJECT_ID-", StorePlayer(game.Folder, id).GetProperty("pushToken").GetString());
			game.Run("call SettingsMenu.GrantPressed coin");
			game.Run("call InvestmentCell#2.BuyButtonClicked");
			game.Run("quit");
			string log = game.Log;
			foreach (string kind in new[] { "idle_1", "idle_3", "idle_7", "bundle" })
				Assert.Contains("identifier \"" + kind + "\"", log);
			Assert.Contains("Total Notifs Scheduled: 4", log);
			// The device is asked with the delay in milliseconds: a day for idle_1, three for idle_3.
			Assert.Matches(new Regex(@"SetNotification\(1, 8639\d{4}, PolitiCats, Your cat earned"), log);
			Assert.Matches(new Regex(@"SetNotification\(1, 25919\d{4}, PolitiCats"), log);
		}
	}

	[Fact]
	public void BelowMinVersionStopsTheStartWithTheUpdatePanel()
	{
		string folder = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		using (Start game = new Start(null, TitleData(folder, "2099.01.01.1", "2099.01.01.1")))
		{
			Assert.False(game.Ready);
			Assert.Equal("This version of the game is no longer supported. Please update to the latest version.", game.Run("get LoadingScreen.errorText"));
			Assert.Equal("false", game.Run("get LoadingScreen.acceptButton.gameObject.activeSelf"));
			Assert.Equal("An error occurred...", game.Run("get LoadingScreen.LoadingText"));
			game.Run("call LoadingScreen.UpdateButtonPressed");
			Assert.Contains("OpenURL: https://play.google.com/store/apps/details?id=GOOGLE_PLAY_APP_ID", game.Log);
			Assert.Equal("true", game.Run("get LoadingScreen.errorPanel.activeSelf"));
			Assert.DoesNotContain("Downloading", game.Log);
		}
		Directory.Delete(folder, true);
	}

	[Fact]
	public void BelowNewestVersionOffersTheUpdateAndGoesOn()
	{
		string folder = Path.Combine(Path.GetTempPath(), "title-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		// The game's own version is neither below the minimum nor below itself: no prompt.
		using (Start game = new Start(null, TitleData(folder, BackendManager.GAME_VERSION, BackendManager.GAME_VERSION)))
			Assert.True(game.Ready);
		using (Start game = new Start(null, TitleData(folder, "2016.01.01.1", "2016.10.01.1")))
		{
			Assert.False(game.Ready);
			Assert.Equal("A newer version of this game is available. Would you like to update?", game.Run("get LoadingScreen.errorText"));
			game.Run("call LoadingScreen.AcceptButtonPressed");
			game.Wait(10);
			Assert.Equal("GameController#1 GameController active", game.Run("list GameController"));
			Assert.DoesNotContain("OpenURL", game.Log);
		}
		Directory.Delete(folder, true);
	}

	[Fact]
	public void SaveLinkedToAnotherAccountAsksToSwitchOrKeep()
	{
		string other = "\"gamePlatformId\":\"g00000000000000001\"";
		using (Start game = new Start(other))
		{
			Assert.False(game.Ready);
			Assert.StartsWith("This savegame is linked to a different Google Play account.", game.Run("get LoadingScreen.errorText"));
			Assert.Equal("Switch", Label(((LoadingScreen)Player.LiveComponents(typeof(LoadingScreen))[0]).updateButton));
			game.Run("call LoadingScreen.UpdateButtonPressed");
			game.Wait(10);
			Assert.Contains("Successfully logged in through Google Play", game.Log);
			Assert.Equal("GameController#1 GameController active", game.Run("list GameController"));
		}
		using (Start game = new Start(other))
		{
			// Keep: the device's own player, with the local save; the start goes on.
			game.Run("call LoadingScreen.AcceptButtonPressed");
			game.Wait(10);
			Assert.Contains("Successfully logged in. PlayFab ID", game.Log);
			Assert.Equal("GameController#1 GameController active", game.Run("list GameController"));
		}
	}

	static string WwwFolder(string folder, string weights)
	{
		string www = Path.Combine(folder, "www");
		Directory.CreateDirectory(www);
		string tasks = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "tasks.csv"));
		string[] w = weights.Split(',');
		File.WriteAllText(Path.Combine(www, "manifest-production-11.csv"), "csv,experiment,group,weight,link\n"
			+ "assets.csv,,,,https://cdn.example/cfg/assets-production-11-2.csv\n"
			+ "tasks.csv,staff,a," + w[0] + ",https://cdn.example/cfg/tasks-production-11-staff-a.csv\n"
			+ "tasks.csv,staff,b," + w[1] + ",https://cdn.example/cfg/tasks-production-11-staff-b.csv\n");
		File.WriteAllText(Path.Combine(www, "tasks-production-11-staff-a.csv"), tasks.Replace("\nintern,Intern,", "\nintern,Intern A,"));
		File.WriteAllText(Path.Combine(www, "tasks-production-11-staff-b.csv"), tasks.Replace("\nintern,Intern,", "\nintern,Intern B,"));
		File.WriteAllText(Path.Combine(www, "assets-production-11-2.csv"), "file,bundle,bundle_link,fallback,required\n"
			+ "stage-school.png,stages,https://cdn.example/bundles/stages-production-10-_PLATFORM_.unity3d,,true\n");
		File.WriteAllText(Path.Combine(www, "stages-production-10-Android.unity3d"), "bundle");
		return "GAME_WWW_DIR=" + www;
	}

	[Fact]
	public void RemoteConfigAssignsGroupsDownloadsTablesAndBundles()
	{
		string folder = Path.Combine(Path.GetTempPath(), "www-" + Guid.NewGuid().ToString("N"));
		using (Start game = new Start(null, WwwFolder(folder, "1,0")))
		{
			Assert.True(game.Ready);
			Assert.Equal("a", PlayerPrefs.GetString("experiment-staff-group"));
			Assert.Equal("Intern A", TaskManager.instance.GetPassiveTaskByName("intern").displayName);
			Assert.Equal("stages-production-10-Android.unity3d/stage-school", game.Run("get GameController.activeScene.stage.sprite.name"));
			Assert.False(File.Exists(Path.Combine(game.Folder, "data", "tasks-production-11-staff-b.csv")));

			// The next start keeps the group though the weights changed, and needs no download.
			game.Run("quit");
			Player.Reset();
			WwwFolder(folder, "0,1");
			Assert.True(game.Host.Boot());
			Assert.Contains("Experiment staff found in Prefs, assigned to a", game.Log);
			Assert.Equal("Intern A", TaskManager.instance.GetPassiveTaskByName("intern").displayName);
		}
		Directory.Delete(folder, true);
	}

	[Fact]
	public void WithNothingToDownloadTheBuiltInTablesAreUsed()
	{
		string folder = Path.Combine(Path.GetTempPath(), "www-" + Guid.NewGuid().ToString("N"));
		string www = WwwFolder(folder, "1,0");
		File.Delete(Path.Combine(folder, "www", "tasks-production-11-staff-a.csv"));
		using (Start game = new Start(null, www))
		{
			Assert.True(game.Ready);
			Assert.Contains("Error downloading tasks-production-11-staff-a.csv", game.Log);
			Assert.Equal("Intern", TaskManager.instance.GetPassiveTaskByName("intern").displayName);
		}
		using (GameBoot game = new GameBoot())
		{
			Assert.Contains("Error downloading manifest", game.Log);
			Assert.Equal("Intern", TaskManager.instance.GetPassiveTaskByName("intern").displayName);
		}
		Directory.Delete(folder, true);
	}
}
