// The Shop tab - the five perks bought with gems, the backed-purchase prompt when gems are short, real-money
// packages, the featured bundle and the starter pack through the billing stand-in (unpaid unless the test marks the
// purchase paid), and restore purchases.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class ShopTests
{
	const string PurchaseError = "There was an error with your purchase. Please try again or contact customer support.";

	static void OpenShop(GameBoot game)
	{
		game.Run("call BottomMenu.TabClicked Shop");
		game.Wait(0.5);
	}

	// Rows are reused when the table reloads, so a row is looked up by what it shows.
	static PerkCell PerkRow(string identifier)
	{
		return Object.FindObjectsOfType<PerkCell>().FirstOrDefault(c => c.perk != null && c.perk.Identifier == identifier);
	}

	static PackageCell PackageRow(string identifier)
	{
		return Object.FindObjectsOfType<PackageCell>().FirstOrDefault(c => c.package != null && c.package.Identifier == identifier);
	}

	static int ErrorsShown() { return Object.FindObjectsOfType<GenericDialog>().Count(d => d.label.text == PurchaseError); }

	static List<IndefiniteBoost> PermanentBoosts()
	{
		return BoostManager.instance.runningIndefiniteBoosts.FindAll(b => b.identifier.StartsWith(PermanentMultiplierPerk.BoostPrefix));
	}

	static PassiveTask Hire(string staff)
	{
		PassiveTask task = TaskManager.instance.passiveTasks.Find(t => t.identifier == staff);
		InventoryManager.instance.ChangeInventory("coin", 1000);
		TaskManager.instance.PurchaseMultiplePassiveUpgrades(task, 1);
		return task;
	}

	[Fact]
	public void EachPerkIsBoughtWithGemsInTheShop()
	{
		using (GameBoot game = new GameBoot())
		{
			PassiveTask intern = Hire("intern");
			InventoryManager.instance.ChangeInventory("gem", 2000);
			OpenShop(game);
			Assert.Equal("Major Fundraiser", PerkRow("cash_warp_24hr").nameLabel.text);
			Assert.Equal("50", PerkRow("cash_warp_24hr").costLabel.text);

			// Major Fundraiser: 24 hours of the intern's vote every 2 s, paid as cash.
			double coin = Item("coin");
			PerkRow("cash_warp_24hr").BuyButtonClicked();
			Assert.InRange(Item("coin") - coin, 43200, 43201);
			Assert.Equal(1950, Item("gem"));

			// Political Catnip: the retirement's capital, and nothing is reset.
			double capital = GameManager.instance.GainablePrestigeCurrency();
			Assert.True(capital > 0);
			coin = Item("coin");
			PerkRow("insta_prestige").BuyButtonClicked();
			Assert.Equal(capital, Item("political_capital"));
			Assert.Equal(coin, Item("coin"));
			Assert.Equal(1, intern.Level);
			Assert.Equal(1800, Item("gem"));

			// Permanent Supporter Boost: each one adds the staff's base income again, up to two, then it leaves the shop.
			double vps = TaskManager.instance.CurrencyPerSecond(true, true, "votes");
			PerkRow("triple_staff").BuyButtonClicked();
			Assert.Equal(2 * vps, TaskManager.instance.CurrencyPerSecond(true, true, "votes"), 6);
			PerkRow("triple_staff").BuyButtonClicked();
			Assert.Equal(3 * vps, TaskManager.instance.CurrencyPerSecond(true, true, "votes"), 6);
			Assert.Equal(800, Item("gem"));
			Assert.Null(PerkRow("triple_staff"));
			Assert.NotNull(PerkRow("auto_tapper"));

			// Hold To Tap: two minutes of taps, given only while the stage is held.
			double taps = 0;
			PerkRow("auto_tapper").BuyButtonClicked();
			PerkManager.instance.PerformTap += (times, animation) => taps += times;
			Assert.Equal(120, PerkManager.instance.AutoTapTimeRemaining());
			game.Wait(1);
			Assert.Equal(0, taps);
			game.Run("call GameController.ClickDown");
			game.Wait(1);
			game.Run("call GameController.ClickUp");
			Assert.True(taps > 0);
			Assert.Equal(750, Item("gem"));

			// Red Tape Remover: priced by the cooldown left (20 gems for a whole one), and ends it.
			Ability hand = AbilityManager.instance.GetAbility("invisible_hand");
			hand.level = 1;
			hand.lastUsed = DateTime.UtcNow.AddSeconds(-90);
			game.Wait(0.6);
			Assert.InRange(double.Parse(PerkRow("ability_cooldown").costLabel.text, CultureInfo.InvariantCulture), 15.9, 16.1);
			PerkRow("ability_cooldown").BuyButtonClicked();
			Assert.InRange(750 - Item("gem"), 15.9, 16.1);
			Assert.Equal(0, hand.CoolDownRemaining());
		}
	}

	[Fact]
	public void ShortOfGemsThePromptOffersGemPacksAndChargesNothingUnpaid()
	{
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory("gem", 30);
			OpenShop(game);
			PerkRow("triple_staff").BuyButtonClicked();
			game.Wait(0.5);
			// 470 short: the smallest pack that covers it, priced by the store (it is also the recommended one).
			BackedPurchaseDialog prompt = Live<BackedPurchaseDialog>();
			Assert.Equal("gem.medium", prompt.ClosestPackage.Identifier);
			Assert.Null(prompt.RecommendedPackage);
			Assert.Equal("550", prompt.ClosestPackageAmountLabel.text);
			Assert.Equal(StandInStore.PlaceholderPriceString, prompt.ClosestPackagePriceLabel.text);
			prompt.BuyClosestPressed();
			game.Wait(0.5);
			Assert.Null(Live<BackedPurchaseDialog>());
			Assert.Equal(1, ErrorsShown());
			Assert.Equal(30, Item("gem"));
			Assert.Empty(PermanentBoosts());

			// Paid, the pack's gems arrive and the perk is bought with them.
			StandInStore.SetNextPurchasePaid("gem.medium");
			PerkRow("triple_staff").BuyButtonClicked();
			game.Wait(0.5);
			Live<BackedPurchaseDialog>().BuyClosestPressed();
			game.Wait(0.5);
			Assert.Equal(80, Item("gem"));
			Assert.Single(PermanentBoosts());

			// 70 short: the small pack, with the recommended one beside it; closing the prompt buys nothing.
			PerkRow("insta_prestige").BuyButtonClicked();
			game.Wait(0.5);
			prompt = Live<BackedPurchaseDialog>();
			Assert.Equal("gem.small", prompt.ClosestPackage.Identifier);
			Assert.Equal("gem.medium", prompt.RecommendedPackage.Identifier);
			prompt.ClosePressed();
			game.Wait(0.5);
			Assert.Null(Live<BackedPurchaseDialog>());
			Assert.Equal(80, Item("gem"));
			Assert.Equal(0, Item("political_capital"));

			// More than any pack gives: the largest is offered. Enough gems: no prompt, the caller goes on at once.
			bool? answer = null;
			InventoryManager.instance.AttemptBackedPurchase("gem", 5000, ok => answer = ok);
			game.Wait(0.5);
			Assert.Equal("gem.large", Live<BackedPurchaseDialog>().ClosestPackage.Identifier);
			Assert.Null(answer);
			Live<BackedPurchaseDialog>().ClosePressed();
			game.Wait(0.5);
			InventoryManager.instance.AttemptBackedPurchase("gem", 80, ok => answer = ok);
			Assert.True(answer);
			Assert.Null(Live<BackedPurchaseDialog>());
		}
	}

	[Fact]
	public void FeaturedBundleAndStarterPackGoToTheStoreUnpaidThenPaid()
	{
		string folder = null;
		// Bundles are offered from the third launch (min_promo_launches).
		for (int launch = 1; launch <= 2; launch++)
		{
			GameBoot early = new GameBoot(folder);
			folder = early.Folder;
			Assert.Null(Live<BundleDialog>());
			Assert.Null(Live<StarterPackButton>());
			early.Run("quit");
			early.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			Package pack = InventoryManager.instance.packages["bundle.starter_pack"];
			BundleDialog featured = Live<BundleDialog>();
			Assert.Equal(1, PlayerPrefs.GetInt("package_seen-bundle.starter_pack"));
			Assert.Equal("Starter Pack", featured.titleLabel.text);
			Assert.Equal("500 gems\nPermanent staff boost", featured.contentsLabel.text);
			Assert.Equal(StandInStore.PlaceholderPriceString, featured.priceLabel.text);
			Assert.EndsWith(" left", featured.expirationLabel.text);
			StarterPackButton button = Live<StarterPackButton>();
			Assert.Matches(@"\d", button.label.text);

			featured.BuyPressed();
			game.Wait(0.5);
			Assert.Equal(1, ErrorsShown());
			Assert.Equal(0, Item("gem"));
			Assert.Equal(0, pack.GetTimesPurchased());
			featured.ClosePressed();
			game.Wait(0.5);
			Assert.Null(Live<BundleDialog>());

			// The starter pack button opens the offer again; paid, it gives the gems and the staff boost perk.
			button.ButtonClicked();
			game.Wait(0.5);
			StandInStore.SetNextPurchasePaid("bundle.starter_pack");
			Live<BundleDialog>().BuyPressed();
			game.Wait(0.5);
			Assert.Null(Live<BundleDialog>());
			Assert.Equal(500, Item("gem"));
			Assert.Single(PermanentBoosts());
			Assert.Equal(0, Item("perk-triple_staff"));
			Assert.Equal(1, pack.GetTimesPurchased());
			Assert.False(button.gameObject.activeSelf);
			OpenShop(game);
			Assert.Null(PackageRow("bundle.starter_pack"));
			Assert.NotNull(PackageRow("gem.small"));
		}
	}

	[Fact]
	public void ShopPackagesAreUnpaidUnlessPaidAndGrantedOnce()
	{
		using (GameBoot game = new GameBoot())
		{
			OpenShop(game);
			PackageCell gems = PackageRow("gem.small");
			Assert.Equal(StandInStore.PlaceholderPriceString, gems.priceLabel.text);
			gems.BuyButtonClicked();
			game.Wait(0.5);
			Assert.Equal(1, ErrorsShown());
			Assert.Equal(0, Item("gem"));
			Assert.True(gems.buyButton.interactable);

			StandInStore.SetNextPurchasePaid("gem.small");
			PackageRow("gem.small").BuyButtonClicked();
			game.Wait(0.5);
			Assert.Equal(100, Item("gem"));
			Assert.Equal(1, ErrorsShown());

			// Cash is sold for gems, with no store.
			PackageCell cash = PackageRow("coin.small");
			Assert.Equal("20", cash.priceLabel.text);
			double coin = Item("coin");
			cash.BuyButtonClicked();
			Assert.Equal(80, Item("gem"));
			Assert.Equal(coin + 5000, Item("coin"));

			// A real-money accessory, paid: the accessory is unlocked, its package item taken away, and a second paid
			// purchase of this non-consumable grants nothing more.
			Package king = InventoryManager.instance.packages["customization.celebrity-king"];
			StandInStore.SetNextPurchasePaid(king.Identifier);
			InventoryManager.instance.PurchasePackage(king);
			Assert.True(CustomizationManager.instance.accessories["celebrity-king"].owned);
			Assert.Equal(0, Item("customization-celebrity-king"));
			StandInStore.SetNextPurchasePaid(king.Identifier);
			InventoryManager.instance.PurchasePackage(king);
			Assert.Equal(1, king.GetTimesPurchased());
		}
	}

	[Fact]
	public void RestorePurchasesRestoresNothing()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call GameController.SettingsPressed");
			game.Wait(0.5);
			SettingsMenu menu = Live<SettingsMenu>();
			// The button is shown on Apple devices only; this device is Android.
			Assert.False(menu.restorePurchasesButton.gameObject.activeSelf);
			Dictionary<string, double> before = InventoryManager.instance.GetInventoryDictionary();
			game.Run("call SettingsMenu.RestorePurchasesPressed");
			game.Wait(0.5);
			Assert.Contains("[Store] restore: nothing to restore", game.Log);
			Assert.False(InventoryManager.instance.isRestoringPurchases);
			Assert.True(menu.restorePurchasesButton.enabled);
			Assert.Equal(before, InventoryManager.instance.GetInventoryDictionary());
		}
	}
}
