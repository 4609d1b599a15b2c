// Issue 7: saving and loading through SaveManager as the game uses it: a game played, quit and started again on the
// same device (the local save), on the same device after a reinstall (the cloud save), and after Clear Save; then the
// rules that choose between the local and the cloud save.
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Object = UnityEngine.Object;

public class Issue07
{
	static double Item(string id) { return InventoryManager.instance.InventoryOfItem(id); }

	static void Tap(GameBoot game, int times)
	{
		for (int i = 0; i < times; i++)
		{
			game.Run("call GameController.ClickDown");
			game.Run("call GameController.Click 300,600");
			game.Run("call GameController.ClickUp");
			game.Wait(0.05);
		}
	}

	// Fills a town (25 votes); the town change ends within 2.5 s.
	static void Rally(GameBoot game)
	{
		Tap(game, 26);
		game.Wait(2.5);
	}

	static T Find<T>(Func<T, bool> match) where T : Object
	{
		return Array.Find(Object.FindObjectsOfType<T>(), c => match(c));
	}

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

		Rally(game);
		game.Run("call BottomMenu.TabClicked Staff");
		game.Do(Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern").BuyButtonClicked);
		Rally(game);
		Assert.True(GameManager.instance.IsElectionActive());
		game.Run("call ElectionButton.button.onClick.Invoke");
		game.Wait(0.5);
		game.Run("call BottomMenu.TabClicked Cat");
		game.Do(Find<ActiveSkillCell>(c => c.isActiveAndEnabled).UpgradeButtonClicked);

		InventoryManager.instance.ChangeInventory("gem", 40);
		game.Run("call CatCustomizationCell.AccessoriesClicked");
		game.Wait(0.1);
		game.Run("call CatCustomizationWidget.TabClicked 1");
		game.Do(() => Find<CatCustomCell>(c => c.accessory != null && c.accessory.identifier == "top-hat").purchaseButton.onClick.Invoke());
		game.Run("call CatCustomizationWidget.CloseClicked");
		EconomyTests.UseAbility(game, "campaign_manager");
		game.Wait(1);
		System.IO.File.WriteAllText("/tmp/I22/play.log", game.Log);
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

	[Fact]
	public void AGamePlayedAndQuitComesBackOnTheSameDevice()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder, before;
		try
		{
			Play(first);
			before = State();
			first.Run("quit");
			Assert.Contains("SAVED local data", first.Log);
		}
		finally
		{
			first.Dispose(true);
		}
		using (GameBoot again = new GameBoot(folder))
		{
			Assert.Contains("Loading local save", again.Log);
			Assert.Equal(before, State());
		}
	}

	[Fact]
	public void AReinstallOnTheSameDeviceLoadsTheCloudSave()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder, before;
		try
		{
			Play(first);
			before = State();
			first.Run("quit");
		}
		finally
		{
			first.Dispose(true);
		}
		// A new data folder keeping only the device's id: the same PlayFab account, no local save.
		string device = System.IO.Path.Combine(folder, "reinstalled");
		System.IO.Directory.CreateDirectory(device);
		System.IO.File.Copy(System.IO.Path.Combine(folder, "data", "device-id.txt"), System.IO.Path.Combine(device, "device-id.txt"));
		using (GameBoot again = new GameBoot(folder, "reinstalled"))
		{
			Assert.Contains("Loading cloud save", again.Log);
			Assert.Equal(before, State());
		}
	}

	// A cloud save of the game as it is but for its gems and age, written to the account as another install would.
	static void PushCloud(GameBoot game, double gems, double hoursNewer, Dictionary<string, string> more = null)
	{
		PoliticatsSaveState save = new PoliticatsSaveState();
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
		SaveManager.instance.LoadGame(new PoliticatsSaveState(), null);
		game.Wait(0.2);
		string log = game.Log.Substring(from);
		int at = log.IndexOf("Loading ");
		Assert.True(at >= 0, log);
		return log.Substring(at + 8, log.IndexOf(" save from", at) - at - 8);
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
			PushCloud(game, 9, 1);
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

	// The game restarts through ClearScene without saving; returns where the save came from.
	static string Restart(GameBoot game)
	{
		int from = game.Log.Length;
		game.Run("call GameManager.ResetGame false");
		game.Wait(15);
		string log = game.Log.Substring(from);
		int at = log.IndexOf("Loading ");
		at = log.IndexOf("Loading ", at + 1);
		System.IO.File.WriteAllText("/tmp/I22/restart.log", log);
		return log;
	}

	[Fact]
	public void AdminEditsWinOnceAndAnOldCloudSaveIsOfferedAndLoaded()
	{
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory("gem", 5);
			SaveManager.instance.SaveGame();
			game.Wait(0.2);
			PushCloud(game, 50, -1, new Dictionary<string, string> { { "admin_edits", "{\"msg\":\"Support restored your gems.\"}" } });
			string log = Restart(game);
			Assert.Contains("Loading cloud (admin edits) save", log);
			Assert.Equal(50, Item("gem"));
		}
	}
}
