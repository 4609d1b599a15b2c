// The game's economy as it plays: the TimeWarp self-test, staff from the task table, boosts and achievements.
using System;
using Xunit;

public class EconomyTests
{
	// What the player does: pay for the ability's first level, then use it.
	public static Ability UseAbility(GameBoot game, string identifier)
	{
		Ability ability = AbilityManager.instance.GetAbility(identifier);
		InventoryManager.instance.ChangeInventory(ability.upgradeCurrency, ability.GetCost());
		game.Do(() => AbilityManager.instance.UpgradeAbility(ability));
		game.Do(() => AbilityManager.instance.UseAbility(ability));
		return ability;
	}

	static string Line(string log, string start)
	{
		return Array.Find(log.Replace("\r", "").Split('\n'), l => l.StartsWith(start));
	}

	// TestManager belongs to a test scene of its own, as the host starts it given the component: with no game loaded,
	// no town caps the votes it warps in.
	[Fact]
	public void TimeWarpSelfTestSucceedsInItsOwnScene()
	{
		using (GameBoot game = new GameBoot(null, "data", "TestManager"))
		{
			game.Wait(1);
			Assert.Equal("TestTimeWarp() - coin - SUCCESS!", Line(game.Log, "TestTimeWarp() - coin"));
			Assert.Equal("TestTimeWarp() - votes - SUCCESS!", Line(game.Log, "TestTimeWarp() - votes"));
		}
	}

	[Fact]
	public void StaffFromTheTaskTableIsHiredAndPaysAtItsRate()
	{
		using (GameBoot game = new GameBoot())
		{
			TaskManager tasks = TaskManager.instance;
			Assert.Equal("tap", tasks.activeTasks[0].identifier);
			Assert.Equal(new[] { "intern", "phone_banker", "canvasser", "treasurer", "speechwriter", "pollster" },
				tasks.passiveTasks.ConvertAll(t => t.identifier));
			PassiveTask intern = tasks.GetPassiveTaskByName("intern");
			Assert.Equal(10, intern.GetCost());

			InventoryManager.instance.ChangeInventory("coin", 10);
			double votes = InventoryManager.instance.InventoryOfItem("votes");
			game.Do(() => tasks.PurchasePassive(intern));
			Assert.True(intern.Owned());
			Assert.Equal(0, InventoryManager.instance.CurrentCoins());
			Assert.Equal(12, intern.GetCost());
			Assert.Equal(0.5, tasks.CurrencyPerSecond(false, false, "votes"));
			game.Wait(5);
			Assert.Equal(votes + 2, InventoryManager.instance.InventoryOfItem("votes"));
		}
	}

	[Fact]
	public void CampaignManagerDoublesStaffRateUntilItsBoostEnds()
	{
		using (GameBoot game = new GameBoot())
		{
			TaskManager tasks = TaskManager.instance;
			tasks.SetStateOfTask("intern", 1, 2);
			UseAbility(game, "campaign_manager");
			Assert.Equal(1.0, tasks.CurrencyPerSecond(true, false, "votes"));
			game.Wait(31);
			Assert.Equal(0.5, tasks.CurrencyPerSecond(true, false, "votes"));
			Assert.Empty(BoostManager.instance.runningFiniteBoosts);
		}
	}

	[Fact]
	public void HundredTapsEarnTheTapAchievementAndItsGems()
	{
		using (GameBoot game = new GameBoot())
		{
			for (int i = 0; i < 100; i++)
			{
				game.Run("call GameController.ClickDown");
				game.Run("call GameController.Click 10,10");
				game.Wait(0.05);
			}
			Achievement taps = AchievementManager.instance.achievements.Find(a => a.identifier == "num_taps");
			Assert.True(taps.IsAchieved());
			double gems = InventoryManager.instance.InventoryOfItem("gem");
			game.Do(() => AchievementManager.instance.ClaimAchievement(taps));
			Assert.Equal(gems + 5, InventoryManager.instance.InventoryOfItem("gem"));
			Assert.Equal(1000, taps.NextThreshold());
			Assert.False(taps.IsAchieved());
		}
	}
}
