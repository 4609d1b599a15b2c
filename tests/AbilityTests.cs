// The abilities - bought and upgraded in their cells on the Cat tab, used from the ability buttons, each
// effect running for its duration and the button showing the cooldown after, the cooldown skipped with gems, and
// Hold To Tap tapping at the rate its perk names.
// The abilities time themselves by the real clock (DateTime.UtcNow) while the host's game time runs faster, so moving an
// ability's lastUsed back stands for that much real time passing.
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class AbilityTests
{
	static Ability Get(string identifier) { return AbilityManager.instance.GetAbility(identifier); }

	static AbilityCell Row(string identifier)
	{
		return Object.FindObjectsOfType<AbilityCell>().First(c => c.ability != null && c.ability.identifier == identifier);
	}

	static AbilityButton Button(string identifier)
	{
		return Object.FindObjectsOfType<AbilityButton>().First(b => b.abilityIdentifier == identifier);
	}

	static void Press(GameBoot game, string identifier)
	{
		game.Wait(0.1);
		Assert.True(Button(identifier).useButton.interactable);
		Button(identifier).UseButtonClicked();
		game.Wait(0.3);
	}

	static void Elapse(Ability ability, double seconds) { ability.lastUsed = ability.lastUsed.AddSeconds(-seconds); }

	// Tap Power raised to the level given, cash to spend, an intern (votes) and a phone banker (cash) hired, and the Cat
	// tab open with the ability cells.
	static void Ready(GameBoot game, int tapLevel)
	{
		InventoryManager.instance.ChangeInventory("coin", 1e8);
		ActiveTask tap = TaskManager.instance.activeTasks[0];
		TaskManager.instance.PurchaseMultipleActiveUpgrades(tap, tapLevel - tap.Level);
		foreach (string staff in new[] { "intern", "phone_banker" })
			TaskManager.instance.PurchaseMultiplePassiveUpgrades(TaskManager.instance.passiveTasks.Find(t => t.identifier == staff), 1);
		game.Run("call BottomMenu.TabClicked Cat");
		game.Wait(0.5);
	}

	[Fact]
	public void EachAbilityRunsForItsDurationThenCoolsDown()
	{
		using (GameBoot game = new GameBoot())
		{
			Ready(game, 50);
			string[] all = { "invisible_hand", "auto_tap", "campaign_manager", "fundraiser" };
			foreach (string id in all)
				Row(id).BuyButtonClicked();
			game.Wait(0.3);

			// Invisible Hand: +100% votes per tap, on the tap only.
			Press(game, "invisible_hand");
			AbilityButton hand = Button("invisible_hand");
			Assert.Equal(1, BoostOf("tap"));
			Assert.Equal(0, BoostOf("intern"));
			Assert.Equal("00:30", hand.rechargeTimer.text);
			Assert.True(hand.inUseBar.gameObject.activeSelf);
			Assert.False(hand.useButton.interactable);

			// Campaign Manager: +100% for every staff member, the tap left as it was; the stage speeds up.
			Press(game, "campaign_manager");
			Assert.Equal(1, BoostOf("intern"));
			Assert.Equal(1, BoostOf("phone_banker"));
			Assert.Equal(1, BoostOf("tap"));
			Assert.Equal("true", game.Run("get ActiveScene.speedupActive"));

			// Fundraiser: +50% for the staff who bring in cash only.
			Press(game, "fundraiser");
			Assert.Equal(1.5, BoostOf("phone_banker"));
			Assert.Equal(1, BoostOf("intern"));

			// Volunteer Tappers: five taps a second with nobody touching the stage.
			double taps = 0;
			PerkManager.instance.PerformTap += (times, animation) => taps += times;
			Press(game, "auto_tap");
			taps = 0;
			game.Wait(2);
			Assert.InRange(taps, 9, 11);

			// Each effect ends with its duration; the buttons then show the cooldown.
			foreach (string id in all)
				Elapse(Get(id), Get(id).GetDuration());
			game.Wait(31);
			foreach (string task in new[] { "tap", "intern", "phone_banker" })
				Assert.Equal(0, BoostOf(task), 6);
			Assert.Equal("false", game.Run("get ActiveScene.speedupActive"));
			Assert.Empty(AbilityManager.instance.activeAbilities);
			taps = 0;
			game.Wait(1);
			Assert.Equal(0, taps);
			Assert.Matches("^0(5:00|4:5[0-9])$", hand.rechargeTimer.text);
			Assert.True(hand.rechargingOverlay.gameObject.activeSelf);
			Assert.False(hand.inUseBar.gameObject.activeSelf);
			Assert.InRange(hand.rechargeBar.fillAmount, 0f, 0.05f);

			// Pressed during the cooldown it offers the gem speedup; closing that uses nothing.
			DateTime used = Get("invisible_hand").lastUsed;
			Press(game, "invisible_hand");
			Live<PremiumSpeedupDialog>().ClosePressed();
			game.Wait(0.3);
			Assert.Null(Live<PremiumSpeedupDialog>());
			Assert.Equal(used, Get("invisible_hand").lastUsed);
			Assert.Equal(0, BoostOf("tap"));
		}
	}

	[Fact]
	public void SkippingTheCooldownWithGemsChargesTheShownPrice()
	{
		using (GameBoot game = new GameBoot())
		{
			Ready(game, 5);
			Row("invisible_hand").BuyButtonClicked();
			Ability ability = Get("invisible_hand");
			Press(game, "invisible_hand");
			// 150 of the 300 s cooldown left: half the 20 gems of a whole one.
			Elapse(ability, 30 + 150);
			game.Wait(31);
			Press(game, "invisible_hand");
			PremiumSpeedupDialog prompt = Live<PremiumSpeedupDialog>();
			Assert.InRange(prompt.CostAmount, 9, 10.01);
			Assert.Equal(InventoryManager.instance.FormatValueString(prompt.CostAmount), prompt.PriceLabel.text);
			Assert.Equal("Invisible Hand", prompt.HeaderLabel.text);

			// No gems: gem packs are offered; unpaid, nothing is charged and the cooldown stays.
			prompt.PurchasePressed();
			game.Wait(0.3);
			BackedPurchaseDialog packs = Live<BackedPurchaseDialog>();
			Assert.Equal("gem.small", packs.ClosestPackage.Identifier);
			packs.BuyClosestPressed();
			game.Wait(0.3);
			Assert.Null(Live<PremiumSpeedupDialog>());
			Assert.Null(Live<BackedPurchaseDialog>());
			Assert.Equal(0, Item("gem"));
			Assert.True(ability.CoolDownRemaining() > 140);
			Assert.False(ability.active);

			// With gems: the price shown is charged and the ability runs again at once.
			InventoryManager.instance.ChangeInventory("gem", 50);
			Press(game, "invisible_hand");
			prompt = Live<PremiumSpeedupDialog>();
			double price = prompt.CostAmount;
			prompt.PurchasePressed();
			game.Wait(0.3);
			Assert.Equal(50 - price, Item("gem"), 6);
			Assert.True(ability.active);
			Assert.True(ability.DurationRemaining() > 29);
			Assert.Equal(1, BoostOf("tap"));

			// Red Tape Remover bought during the effect ends the cooldown once the effect is over.
			Perk redTape = PerkManager.instance.Perks().Find(p => p.Identifier == "ability_cooldown");
			PerkManager.instance.PurchasePerk(redTape);
			Assert.True(ability.CoolDownRemaining() > 300);
			Elapse(ability, 30);
			game.Wait(31);
			Assert.Equal(0, ability.CoolDownRemaining());
		}
	}

	[Fact]
	public void LongerBoostsLengthenTheEffectAsTheButtonShows()
	{
		using (GameBoot game = new GameBoot())
		{
			Ready(game, 5);
			Row("invisible_hand").BuyButtonClicked();
			// The Napawleon endorsement makes boosts last 10% longer.
			PrestigeItem napawleon = PrestigeItemManager.instance.prestigeItems.Find(i => i.identifier == "Napawleon");
			InventoryManager.instance.ChangeInventory(napawleon.costCurrency, napawleon.cost);
			game.Do(() => PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(napawleon));
			Press(game, "invisible_hand");
			Assert.Equal("00:33", Button("invisible_hand").rechargeTimer.text);
			game.Wait(32);
			Assert.Equal(1, BoostOf("tap"));
			game.Wait(2);
			Assert.Equal(0, BoostOf("tap"));
		}
	}

	[Fact]
	public void UpgradingInTheCellRaisesEffectAndCost()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			Ready(game, 1);
			AbilityCell cell = Row("invisible_hand");
			AbilityButton button = Button("invisible_hand");
			Assert.Equal("LOCKED", cell.actionLabel.text);
			Assert.Equal("Unlocks at Tap Power Lvl <color=#fb8f36FF>5</color>", cell.levelLabel.text);
			Assert.False(cell.buyButton.interactable);
			// Not owned, its button is hidden and takes no press.
			Assert.Equal(0f, button.GetComponent<CanvasGroup>().alpha);
			Assert.False(button.useButton.interactable);

			TaskManager.instance.PurchaseMultipleActiveUpgrades(TaskManager.instance.activeTasks[0], 4);
			game.Wait(0.1);
			Assert.Equal("BUY", cell.actionLabel.text);
			Assert.Equal("500", cell.costLabel.text);
			double coin = Item("coin");
			cell.BuyButtonClicked();
			Assert.Equal(coin - 500, Item("coin"));
			Assert.Equal("Lvl <color=#fb8f36FF>1</color>", cell.levelLabel.text);
			Assert.Equal("1.41K", cell.costLabel.text);
			Assert.StartsWith("<color=#222222FF>+100%</color> votes per tap", cell.descriptionLabel.text);
			cell.BuyButtonClicked();
			Assert.Equal(coin - 500 - 1414, Item("coin"));
			Assert.Equal("2.59K", cell.costLabel.text);
			Assert.StartsWith("<color=#222222FF>+150%</color>", cell.descriptionLabel.text);
			Assert.StartsWith("<color=#FFFFFFFF>+200%</color>", cell.nextDescriptionLabel.text);
			Press(game, "invisible_hand");
			Assert.Equal(1.5, BoostOf("tap"));

			// Short of cash the upgrade is disabled, and pressed anyway it charges nothing.
			InventoryManager.instance.ChangeInventory("coin", 100 - Item("coin"));
			game.Wait(0.1);
			Assert.False(cell.buyButton.interactable);
			cell.BuyButtonClicked();
			Assert.Equal(2, Get("invisible_hand").level);
			Assert.Equal(100, Item("coin"));
			game.Run("quit");
			folder = game.Folder;
			game.Dispose(true);
		}
		// The level and the running cooldown are kept for the next launch.
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.Equal(2, Get("invisible_hand").level);
			Assert.True(Get("invisible_hand").CoolDownRemaining() > 300);
			Assert.Equal(1f, Button("invisible_hand").GetComponent<CanvasGroup>().alpha);
		}
	}

	[Fact]
	public void HoldToTapTapsAtTheRateItsPerkNames()
	{
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory("gem", 100);
			Perk hold = PerkManager.instance.Perks().Find(p => p.Identifier == "auto_tapper");
			Assert.Equal("Hold to tap 30 times per second for 2 minutes!", hold.Details);
			double taps = 0;
			PerkManager.instance.PerformTap += (times, animation) => taps += times;
			PerkManager.instance.PurchasePerk(hold);
			game.Run("call GameController.ClickDown");
			game.Wait(2);
			game.Run("call GameController.ClickUp");
			// Taps come at most ten times a second, each worth three, so 30 a second.
			Assert.InRange(taps, 57, 63);
			taps = 0;
			game.Wait(1);
			Assert.Equal(0, taps);
			// A second one adds its two minutes to the one running.
			PerkManager.instance.PurchasePerk(hold);
			Assert.InRange(PerkManager.instance.AutoTapTimeRemaining(), 236, 238);
			Assert.Equal(0, Item("gem"));
		}
	}
}
