// The rules the economy rests on: cost growth, staff thresholds, time warp with timed boosts.
using System.Collections.Generic;
using Xunit;

public class EconomyTests
{
	[Fact]
	public void StaffCostsGrowByTheirExponentAndUpgradeDiscountsSpareHiring()
	{
		using (GameBoot game = new GameBoot())
		{
			TaskManager tasks = TaskManager.instance;
			PassiveTask banker = tasks.GetPassiveTaskByName("phone_banker");
			Assert.Equal(25 + 29 + 33 + 38, banker.CostForNextUpgrades(4));

			// The treasurer's tier reward from the task table: -10% on cash staff upgrades.
			BoostThresholdMultiplier tier = (BoostThresholdMultiplier)tasks.GetPassiveTaskByName("treasurer").thresholds.Find(t => t.type == "boost");
			BoostManager.instance.RunBoost(tier.boost);
			Assert.Equal(25 + 26 + 30 + 34, banker.CostForNextUpgrades(4));
			// A tier boost ends at retirement, and so does a copy of it.
			Assert.True(((ConstantBoost)tier.boost.Clone()).clearOnPrestige);

			InventoryManager.instance.ChangeInventory("coin", 25 + 26);
			game.Do(() => tasks.PurchasePassive(banker));
			game.Do(() => tasks.UpgradePassive(banker));
			Assert.Equal(2, banker.Level);
			Assert.Equal(0, InventoryManager.instance.CurrentCoins());
			// The price after the next upgrade, as the early main view shows it.
			Assert.Equal(34, banker.GetNextCost());
		}
	}

	[Fact]
	public void StaffThresholdsCutCooldownRaisePowerAndGrantTierBoosts()
	{
		using (GameBoot game = new GameBoot())
		{
			TaskManager tasks = TaskManager.instance;
			PassiveTask intern = tasks.GetPassiveTaskByName("intern");
			// Level: votes a second (level x power / cooldown) with cooldown halved at 25 and 50, power doubled at 100.
			Dictionary<int, double> rates = new Dictionary<int, double> { { 24, 12 }, { 25, 25 }, { 50, 100 }, { 100, 400 } };
			foreach (KeyValuePair<int, double> rate in rates)
			{
				tasks.SetStateOfTask("intern", rate.Key, 1);
				Assert.Equal(rate.Value, tasks.CurrencyPerSecond(false, false, "votes"));
			}
			tasks.SetStateOfTask("intern", 30, 1);
			Assert.Equal(0.2f, intern.ProgressToNextCooldownThreshold(), 3);

			// Reaching level 10 while the staff table shows the intern starts its tier boost (+10% votes).
			tasks.SetStateOfTask("intern", 9, 1);
			game.Run("call BottomMenu.TabClicked Staff");
			InventoryManager.instance.ChangeInventory("coin", intern.GetCost());
			game.Do(() => tasks.UpgradePassive(intern));
			Assert.Equal(1.1, BoostManager.instance.MultiplierForTask("intern", false, true), 6);
			IndefiniteBoost tier = BoostManager.instance.runningIndefiniteBoosts.Find(b => b.identifier == "intern_tier1");
			tier.active = false;
			IndefiniteBoost copy = (IndefiniteBoost)tier.Clone();
			Assert.True(copy.clearOnPrestige);
			Assert.False(copy.active);
		}
	}

	[Fact]
	public void TimeWarpAppliesACashBoostToCashStaffOnlyAndOnlyUntilItEnds()
	{
		using (GameBoot game = new GameBoot())
		{
			TaskManager tasks = TaskManager.instance;
			tasks.SetStateOfTask("intern", 1, 2);
			tasks.SetStateOfTask("phone_banker", 1, 3);
			Dictionary<string, double> plain = tasks.TimeWarp(40, true, false, false);

			game.UseAbility("fundraiser");
			Dictionary<string, double> boosted = tasks.TimeWarp(40, true, false, false);
			// +50% cash on the 6 phone banker payouts within the fundraiser's 20 s; votes untouched.
			Assert.Equal(plain["coin"] + 3, boosted["coin"]);

			// A real warp past its end leaves it nothing to run; it is gone within a second.
			tasks.TimeWarp(40);
			game.Wait(1.1);
			Assert.Equal(1, BoostManager.instance.MultiplierForTask("phone_banker"));
			Assert.Equal(plain["votes"], boosted["votes"]);
		}
	}
}
