// Achievements (records from play, tiers claimed once from the list, the badge, Google Play reports) and
// daily rewards (the button, the seven-day calendar, one check-in a day kept by the backend stand-in, the next day).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameBoot;

public class AchievementAndDailyRewardTests
{
	static Achievement Cheev(string identifier) { return AchievementManager.instance.achievements.Find(a => a.identifier == identifier); }

	// The list's row for that achievement (rows follow the achievements table).
	static AchievementCell Row(Achievement achievement)
	{
		return (AchievementCell)GameController.instance.achievementList.tableView.GetCellAtRow(AchievementManager.instance.achievements.IndexOf(achievement));
	}

	// Tutorial done and two elections won: the political-spot icon starts the supporters guide, which unlocks daily rewards.
	static void ReachDailyRewards(GameBoot game)
	{
		game.StartPastTutorial();
		InventoryManager.instance.ChangeInventory(GameManager.ELECTION_CURRENCY_ID, 2);
		game.Wait(2.5);
		Assert.True(SupportersGuide.instance.HasGuideFinished());
	}

	static DailyRewardsDialog OpenCalendar(GameBoot game)
	{
		game.Run("call GameController.DailyRewardClicked");
		game.Wait(0.1);
		return GameController.instance.dailyRewardsDialog;
	}

	// The seven day cells: days 1-6 in the small container, day 7 in the large one.
	static DailyRewardCell[] Days(DailyRewardsDialog dialog)
	{
		return dialog.cellContainer.GetComponentsInChildren<DailyRewardCell>().Concat(dialog.largeCellContainer.GetComponentsInChildren<DailyRewardCell>()).ToArray();
	}

	static void AssertStates(DailyRewardsDialog dialog, string states)
	{
		Assert.Equal(states, string.Join(" ", Days(dialog).Select(c => c.state.ToString())));
	}

	// The cell's reward button, wired to RewardClick in the scene, works only while interactable.
	static void Collect(AchievementCell cell)
	{
		if (cell.rewardButton.interactable)
			cell.RewardClick();
	}

	static bool DailyButtonShown() { return GameController.instance.dailyRewardsButton.gameObject.activeSelf; }

	// Changes this device's player in the backend stand-in's store, as the test's stand-in for time passing.
	static void ChangeStore(string folder, Action<JsonObject> change)
	{
		string file = Path.Combine(folder, "playfab.json");
		JsonNode store = JsonNode.Parse(File.ReadAllText(file));
		foreach (var player in store["players"].AsObject())
			change(player.Value.AsObject());
		File.WriteAllText(file, store.ToJsonString());
	}

	static JsonObject Currency(string folder)
	{
		JsonObject found = null;
		ChangeStore(folder, p => found = (JsonObject)p["currency"].DeepClone());
		return found;
	}

	static void NextDay(JsonObject player)
	{
		player["currencyDay"] = DateTime.UtcNow.Date.AddDays(-1).ToString("yyyy-MM-dd");
	}

	[Fact]
	public void PlayedRecordsAreClaimedOnceFromTheListTheBadgeFollowsAndGooglePlayGetsTheReports()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			// The achievements screen's Google Play button signs in and links the account.
			game.Run("call GameController.OpenAchievementsList");
			game.Run("call AchievementList.AchievementButtonClicked");
			game.Wait(1);
			Assert.Contains("Successfully linked google account", game.Log);
			Assert.Contains("[GooglePlayGames] achievements screen", game.Log);
			game.Run("call AchievementList.CloseButtonClicked");
			Assert.False(GameController.instance.achievementList.gameObject.activeSelf);

			// A hundred taps and more win two rallies and then the first election.
			for (int i = 0; i < 100 || (i < 1000 && !game.Log.Contains("event complete_election")); i++)
			{
				game.Run("call GameController.ClickDown");
				game.Run("call GameController.Click 200,300");
				game.Wait(0.05);
			}
			game.Wait(0.6);
			Assert.Contains("[GooglePlayGames] achievement YOUR_PLAY_GAMES_ID_ELECTION_100 progress 1", game.Log);
			AchievementButton badge = UnityEngine.Object.FindObjectOfType<AchievementButton>();
			Assert.Equal(2, badge.unlockedAchievements);
			Assert.Equal("2", badge.badge.GetComponentInChildren<Text>().text);

			game.Run("call GameController.OpenAchievementsList");
			game.Wait(0.1);
			AchievementCell taps = Row(Cheev("num_taps")), elections = Row(Cheev("num_won_elections"));
			Assert.Equal("Tap 100 times", taps.nameLabel.text);
			Assert.Equal("COLLECT", taps.actionText.text);
			Assert.Equal("REWARD", Row(Cheev("num_prestige")).actionText.text);
			double gems = Item("gem");
			Collect(taps);
			Assert.Equal(gems + 5, Item("gem"));
			Assert.Equal(1, taps.achievement.level);
			Assert.Equal("Tap 1K times", taps.nameLabel.text);
			Assert.Equal("REWARD", taps.actionText.text);
			// The handler run again (the button is off by now) finds the tier claimed: nothing more.
			taps.RewardClick();
			Assert.Equal(gems + 5, Item("gem"));
			Assert.Equal(1, taps.achievement.level);
			game.Wait(0.6);
			Assert.Equal(1, badge.unlockedAchievements);

			Collect(elections);
			Assert.Equal(gems + 15, Item("gem"));
			game.Wait(0.6);
			Assert.False(badge.badge.gameObject.activeSelf);
			game.Run("key Escape");
			game.Wait(0.1);
			Assert.False(GameController.instance.achievementList.gameObject.activeSelf);
		}
	}

	[Fact]
	public void CashAndStaffTiersGiveLastingBonusesThatOutliveARelaunch()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder;
		try
		{
			InventoryManager.instance.ChangeInventory("coin", 1000);
			TaskManager.instance.SetStateOfTask("intern", 20, 1);
			Assert.Equal(10, TaskManager.instance.CurrencyPerSecond(false, false, "votes"));
			first.Run("call GameController.OpenAchievementsList");
			first.Wait(0.1);
			AchievementCell cash = Row(Cheev("coin")), staff = Row(Cheev("votes"));
			Collect(cash);
			Collect(staff);
			Assert.Equal("Raise 100K cash", cash.nameLabel.text);
			Assert.Equal("+10% votes/sec", cash.currentBonusText.text);
			Assert.Equal("+20% votes/sec", cash.nextBonusText.text);
			// The cash tier's bonus goes to every staff member, the staff tier's to the vote staff.
			Assert.Equal(1.2, BoostManager.instance.MultiplierForTask("intern", false, true), 6);
			Assert.Equal(1.1, BoostManager.instance.MultiplierForTask("phone_banker", false, true), 6);
			first.Run("quit");
		}
		finally
		{
			first.Dispose(true);
		}
		using (GameBoot again = new GameBoot(folder))
		{
			Assert.Equal(1, Cheev("coin").level);
			Assert.Equal(1, Cheev("votes").level);
			Assert.False(Cheev("coin").IsAchieved());
			Assert.Equal(1.1, BoostManager.instance.MultiplierForTask("phone_banker", false, true), 6);
			// Staff at 1.2 x 10 votes a second is still short of the next tier (100).
			Assert.Equal(12, TaskManager.instance.CurrencyPerSecond(false, true, "votes"), 6);
			Assert.False(Cheev("votes").IsAchieved());
		}
	}

	[Fact]
	public void DailyRewardIsClaimedOnceADayAndTheNextDayOffersTheNextReward()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder;
		try
		{
			Assert.False(DailyButtonShown());
			ReachDailyRewards(first);
			Assert.True(DailyButtonShown());
			DailyRewardsDialog dialog = OpenCalendar(first);
			Assert.Equal(new[] { "5 GEMS", "600X CASH BOOST", "10 GEMS", "600X VOTE BOOST", "5 POLITICAL CAPITAL", "1800X CASH BOOST", "MYSTERY BOX" },
				Days(dialog).Select(c => c.rewardLabel.text));
			Assert.Equal(new[] { "Day 1", "Day 7" }, new[] { Days(dialog)[0].dayLabel.text, Days(dialog)[6].dayLabel.text });
			AssertStates(dialog, "Unlocked Locked Locked Locked Locked Locked Locked");

			double gems = Item("gem");
			Press(Days(dialog)[0].invisibutton);
			Press(Days(dialog)[0].invisibutton);
			first.Wait(3);
			Assert.Equal(gems + 5, Item("gem"));
			Assert.False(dialog.gameObject.activeSelf);
			Assert.False(DailyButtonShown());
			Assert.Equal(1, (int)Currency(folder)["rg"]);
			Assert.Equal(0, (int)Currency(folder)["rd"]);

			// The same day the calendar offers nothing: tapping the next day does nothing.
			dialog = OpenCalendar(first);
			AssertStates(dialog, "Acquired Locked Locked Locked Locked Locked Locked");
			Press(Days(dialog)[1].invisibutton);
			first.Wait(3);
			Assert.Equal(gems + 5, Item("gem"));
			Assert.Equal(1, (int)Currency(folder)["rg"]);
			first.Run("key Escape");
			first.Wait(0.1);
			Assert.False(dialog.gameObject.activeSelf);
			first.Run("quit");
		}
		finally
		{
			first.Dispose(true);
		}

		ChangeStore(folder, NextDay);
		using (GameBoot next = new GameBoot(folder))
		{
			next.Wait(1.1);
			Assert.True(DailyButtonShown());
			TaskManager.instance.SetStateOfTask("phone_banker", 1, 3);
			double cps = TaskManager.instance.CurrencyPerSecond(false, false, "coin");
			Assert.True(cps > 0);
			DailyRewardsDialog dialog = OpenCalendar(next);
			AssertStates(dialog, "Acquired Unlocked Locked Locked Locked Locked Locked");
			double coins = InventoryManager.instance.CurrentCoins();
			Press(Days(dialog)[1].invisibutton);
			next.Wait(3);
			// 600 seconds of cash income, and the phone banker's own pay in those 3 seconds.
			Assert.InRange(InventoryManager.instance.CurrentCoins() - coins, 600 * cps, 600 * cps + 1);
			JsonObject currency = Currency(folder);
			Assert.Equal(new[] { 2, 2, 0 }, new[] { (int)currency["rg"], (int)currency["rw"], (int)currency["rd"] });
			Assert.False(DailyButtonShown());
		}
	}

	[Fact]
	public void DaySevenIsAMysteryBoxAndThenTheWindowStartsAgainAtDayOne()
	{
		GameBoot game = new GameBoot();
		string folder = game.Folder;
		try
		{
			ReachDailyRewards(game);
			game.Run("quit");
		}
		finally
		{
			game.Dispose(true);
		}

		// Six days checked in: day 7 draws one prize from its pool (25 gems x3, 15 political capital, 3600 s of cash).
		ChangeStore(folder, p => { NextDay(p); p["currency"]["rg"] = 6; p["currency"]["rw"] = 6; });
		game = new GameBoot(folder);
		try
		{
			game.Wait(1.1);
			DailyRewardsDialog dialog = OpenCalendar(game);
			AssertStates(dialog, "Acquired Acquired Acquired Acquired Acquired Acquired Unlocked");
			double gems = Item("gem"), capital = Item("political_capital");
			Press(Days(dialog)[6].invisibutton);
			game.Wait(3);
			Assert.Contains("DailyRewardAccepted {days_checked_in=7", game.Log);
			Assert.True(Item("gem") == gems + 25 || Item("political_capital") == capital + 15
				|| game.Log.Contains("Got reward: InstantBoost"));
			Assert.Equal(7, (int)Currency(folder)["rg"]);
			game.Run("quit");
		}
		finally
		{
			game.Dispose(true);
		}

		// The eighth day is past the window: the counters start over and day 1 is offered again.
		ChangeStore(folder, NextDay);
		using (GameBoot again = new GameBoot(folder))
		{
			again.Wait(1.1);
			Assert.True(DailyButtonShown());
			DailyRewardsDialog dialog = OpenCalendar(again);
			AssertStates(dialog, "Unlocked Locked Locked Locked Locked Locked Locked");
			double gems = Item("gem");
			Press(Days(dialog)[0].invisibutton);
			again.Wait(3);
			Assert.Equal(gems + 5, Item("gem"));
			JsonObject currency = Currency(folder);
			Assert.Equal(new[] { 1, 1, 0 }, new[] { (int)currency["rg"], (int)currency["rw"], (int)currency["rd"] });
		}
	}
}
