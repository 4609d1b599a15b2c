// Saving and loading through SaveManager as the game uses it: a game played, quit and started again on the
// same device (the local save), on the same device after a reinstall (the cloud save), and after Clear Save; then the
// rules that choose between the local and the cloud save.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static GameBoot;

public class SaveTests
{
	// A new player's first minutes: names the cat and picks a coat, wins a town, hires the intern, raises tap power,
	// wins the second town (the election starts) and withdraws, buys and wears a hat with gems, runs an ability.
	static void Play(GameBoot game)
	{
		game.Run("set SelectCatWidget.nameInput.text Whiskers");
		game.Run("call SelectCatWidget.NameEditingFinished");
		game.Run("set SelectCatWidget.sloganInput.text \"Nine lives, one vote\"");
		game.Run("call SelectCatWidget.SloganEditingFinished");
		game.Run("call SelectCatWidget.RightButtonClicked");
		game.Run("call SelectCatWidget.StartClicked");
		game.Wait(1.5);

		game.Rally();
		game.Run("call BottomMenu.TabClicked Staff");
		game.Do(Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern").BuyButtonClicked);
		game.Rally();
		Assert.True(GameManager.instance.IsElectionActive());
		game.Run("call ElectionButton.button.onClick.Invoke");
		game.Wait(0.5);
		game.Run("call BottomMenu.TabClicked Cat");
		game.Do(Find<ActiveSkillCell>(c => c.isActiveAndEnabled).UpgradeButtonClicked);

		InventoryManager.instance.ChangeInventory("gem", 40);
		game.Run("call CatCustomizationCell#2.AccessoriesClicked");
		game.Wait(0.1);
		game.Run("call CatCustomizationWidget.TabClicked 1");
		game.Do(() => Find<CatCustomCell>(c => c.accessory != null && c.accessory.identifier == "top-hat").purchaseButton.onClick.Invoke());
		game.Run("call CatCustomizationWidget.CloseClicked");
		game.UseAbility("campaign_manager");
		game.Wait(1);
		Assert.DoesNotContain("Exception:", game.Log);
	}

	// What a save carries, read from the game.
	static string State()
	{
		GameManager gm = GameManager.instance;
		List<string> lines = new List<string>();
		foreach (string id in new[] { "coin", "gem", "defeated_locale" })
			lines.Add(id + "=" + Item(id));
		foreach (Task t in TaskManager.instance.passiveTasks.ConvertAll(t => (Task)t).Concat(TaskManager.instance.activeTasks))
			lines.Add(t.identifier + "=" + t.Level);
		foreach (string id in new[] { "num_taps", "locales_defeated", "num_lost_elections" })
			lines.Add(id + "=" + AchievementManager.instance.GetRecord(id));
		foreach (FiniteBoost b in BoostManager.instance.runningFiniteBoosts)
			lines.Add("boost " + b.identifier + " " + b.multiplier + (b.currentDuration > 20 ? " running" : " ending"));
		lines.Add("cat " + gm.catName + " / " + gm.catSlogan);
		foreach (var pair in CustomizationManager.instance.SavableAccessories())
			lines.Add("wears " + pair.Key + " " + pair.Value);
		lines.Add("owns top-hat " + CustomizationManager.instance.accessories["top-hat"].owned);
		lines.Add("school " + gm.GetElectionLocale("school").index + " attempted " + gm.AttemptedElection + " bag " + string.Join(",", gm.opponentShufflebag));
		return string.Join("\n", lines);
	}

	// Plays on a new device and quits; returns the data folder and the state the game was left in.
	static string PlayAndQuit(out string folder)
	{
		GameBoot game = new GameBoot();
		folder = game.Folder;
		try
		{
			Play(game);
			string state = State();
			game.Run("quit");
			Assert.Contains("SAVED local data", game.Log);
			return state;
		}
		finally
		{
			game.Dispose(true);
		}
	}

	[Fact]
	public void AGamePlayedAndQuitComesBackOnTheSameDevice()
	{
		string folder, before = PlayAndQuit(out folder);
		using (GameBoot again = new GameBoot(folder))
		{
			Assert.Contains("Loading local save", again.Log);
			Assert.Equal(before, State());
		}
	}

	[Fact]
	public void AReinstallOnTheSameDeviceLoadsTheCloudSave()
	{
		string folder, before = PlayAndQuit(out folder);
		using (GameBoot again = new GameBoot(folder, Reinstall(folder)))
		{
			Assert.Contains("Loading cloud save", again.Log);
			Assert.Equal(before, State());
		}
	}

	// A new data folder holding only the device's id: the app reinstalled on the same device (same PlayFab account).
	static string Reinstall(string folder)
	{
		string device = System.IO.Path.Combine(folder, "reinstalled");
		System.IO.Directory.CreateDirectory(device);
		System.IO.File.Copy(System.IO.Path.Combine(folder, "data", "device-id.txt"), System.IO.Path.Combine(device, "device-id.txt"));
		return "reinstalled";
	}

	[Fact]
	public void ClearSaveStartsANewGameThatReplacesTheCloudSave()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder;
		try
		{
			first.Rally();
			first.Run("call BottomMenu.TabClicked Staff");
			first.Do(Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern").BuyButtonClicked);
			first.Run("call GameController.SaveGame");
			first.Wait(0.2);

			first.Run("call GameController.SettingsPressed");
			first.Run("call SettingsMenu.ClearSavePressed");
			first.Wait(20);
			Assert.Contains("No save found", first.Log.Substring(first.Log.IndexOf("Deleted local savegame")));
			Assert.Equal(0, TaskManager.instance.GetPassiveTaskByName("intern").Level);
			Assert.Equal(0, Item("defeated_locale"));
			first.Run("quit");
		}
		finally
		{
			first.Dispose(true);
		}
		using (GameBoot again = new GameBoot(folder, Reinstall(folder)))
		{
			Assert.Contains("Loading cloud save", again.Log);
			Assert.Equal(0, TaskManager.instance.GetPassiveTaskByName("intern").Level);
			Assert.Equal(0, Item("defeated_locale"));
		}
	}

	// A cloud save of the game as it is but for its gems and age, written to the account as another install would.
	static void PushCloud(GameBoot game, double gems, double hoursNewer, Dictionary<string, string> more = null)
	{
		SaveState save = NewSave();
		save.SetToCurrentGameState();
		save.inventoryDictionary["gem"] = gems;
		save.timestamp = DateTime.UtcNow.AddHours(hoursNewer);
		Dictionary<string, string> data = save.ToJsonDict();
		if (more != null)
			foreach (var pair in more)
				data[pair.Key] = pair.Value;
		PlayFab.PlayFabClientAPI.UpdateUserData(new PlayFab.ClientModels.UpdateUserDataRequest { Data = data }, r => { }, e => { });
		game.Wait(0.2);
	}

	// SaveManager loads again; returns where the save came from ("local", "cloud (admin edits)", ...).
	static string Load(GameBoot game)
	{
		int from = game.Log.Length;
		SaveManager.instance.LoadGame(NewSave(), null);
		game.Wait(0.2);
		string log = game.Log.Substring(from);
		int at = log.IndexOf("Loading ");
		Assert.True(at >= 0, log);
		return log.Substring(at + 8, log.IndexOf(" save from", at) - at - 8);
	}

	// A staff member's tier boost from the task table, as reaching its level runs it.
	static Boost Tier(string staff)
	{
		return ((BoostThresholdMultiplier)TaskManager.instance.GetPassiveTaskByName(staff).thresholds.Find(t => t.type == "boost")).boost;
	}

	[Fact]
	public void LoadingTheSaveDuringPlayRunsEachBoostAndStaffTimerOnce()
	{
		using (GameBoot game = new GameBoot())
		{
			// The intern's and the treasurer's named tier boosts, the fundraiser's 20 s cash boost, a hired intern.
			BoostManager.instance.RunBoost(Tier("intern"));
			BoostManager.instance.RunBoost(Tier("treasurer"));
			game.UseAbility("fundraiser");
			TaskManager.instance.SetStateOfTask("intern", 1, 2);
			SaveManager.instance.SaveGame();
			game.Wait(0.2);
			Load(game);

			Assert.Equal(1.1, BoostManager.instance.MultiplierForTask("intern", false, true), 6);
			Assert.Equal(-0.1, BoostManager.instance.GetConstantValue("task_upgrade_cost_reduction_coin"), 6);
			Assert.Equal(0.5, BoostOf("phone_banker"));
			// One timer: the intern pays 1.1 votes every 2 s.
			double votes = Item("votes");
			game.Wait(21);
			Assert.Equal(votes + 10 * 1.1, Item("votes"), 6);
			Assert.Equal(0, BoostOf("phone_banker"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	static void Flag(string name)
	{
		UnityEngine.PlayerPrefs.SetInt(name, 1);
	}

	[Fact]
	public void TheNewerSaveWinsUnlessAFlagChoosesAndAFlagCountsOnce()
	{
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory("gem", 5);
			SaveManager.instance.SaveGame();
			game.Wait(0.2);
			// A newer cloud save made while logged out, so without live events.
			PushCloud(game, 9, 1, new Dictionary<string, string> { { "live_events", "null" } });
			Assert.Equal("cloud", Load(game));
			Assert.Equal(9, Item("gem"));

			Flag("localOverride");
			Assert.Equal("local (localOverride)", Load(game));
			Assert.Equal(5, Item("gem"));
			Assert.False(UnityEngine.PlayerPrefs.HasKey("localOverride"));
			Assert.Equal("cloud", Load(game));

			PushCloud(game, 7, -1);
			Assert.Equal("local", Load(game));
			Assert.Equal(5, Item("gem"));
			Flag("remoteOverride");
			Assert.Equal("cloud (remoteOverride)", Load(game));
			Assert.Equal(7, Item("gem"));
			Assert.Equal("local", Load(game));
			// No legacy save in the cloud: the flag falls through to the newer save.
			Flag("legacyOverride");
			Assert.Equal("local", Load(game));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// The game restarts through ClearScene (without saving first, or with save as ResetGame's own); returns its log.
	static string Restart(GameBoot game, Action reset = null)
	{
		int from = game.Log.Length;
		if (reset == null)
			game.Run("call GameManager.ResetGame false");
		else
			game.Do(reset);
		game.Wait(15);
		return game.Log.Substring(from);
	}

	static Dictionary<string, PlayFab.ClientModels.UserDataRecord> Cloud(GameBoot game)
	{
		Dictionary<string, PlayFab.ClientModels.UserDataRecord> data = null;
		BackendManager.instance.LoadRemote(d => data = d);
		game.Wait(0.2);
		return data;
	}

	[Fact]
	public void AdminEditsWinOnceAndAnOldCloudSaveIsOfferedAndLoaded()
	{
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory("gem", 5);
			SaveManager.instance.SaveGame();
			game.Wait(0.2);
			// Support edits the account's cloud save: it is loaded though older, its message shown, and the save the
			// game makes then removes the edits, so the next start takes the newer save again.
			PushCloud(game, 50, -1, new Dictionary<string, string> { { "admin_edits", "{\"msg\":\"Support restored your gems.\"}" } });
			Assert.Contains("Loading cloud (admin edits) save", Restart(game));
			Assert.Equal(50, Item("gem"));
			Assert.Equal("Support restored your gems.", Dialog().label.text);
			Assert.False(Cloud(game).ContainsKey("admin_edits"));
			game.Do(Dialog().OkButtonClicked);
			InventoryManager.instance.ChangeInventory("gem", 1);
			SaveManager.instance.SaveGame();
			Assert.Contains("Loading local save", Restart(game));
			Assert.Equal(51, Item("gem"));
			Assert.Null(Dialog());

			// The old one-record cloud save of an earlier version, three elections further on, is offered once: yes
			// loads it.
			SaveState old = NewSave();
			old.SetToCurrentGameState();
			old.inventoryDictionary["gem"] = 80;
			old.recordsDictionary["num_won_elections"] = 3;
			PlayFab.PlayFabClientAPI.UpdateUserData(new PlayFab.ClientModels.UpdateUserDataRequest {
				Data = new Dictionary<string, string> { { BackendManager.SAVE_DATA_KEY, old.Serialize() } } }, r => { }, e => { });
			game.Wait(0.2);
			Assert.Contains("Loading local save", Restart(game));
			Assert.StartsWith("We've detected an old savegame", Dialog().label.text);
			Assert.Contains("Loading legacy save", Restart(game, Dialog().OkButtonClicked));
			Assert.Equal(80, Item("gem"));
			Assert.Equal(3, AchievementManager.instance.GetRecord("num_won_elections"));
			Assert.Null(Dialog());
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
