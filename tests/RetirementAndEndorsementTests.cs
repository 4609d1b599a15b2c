// Retiring (the retire cell, the prompt and its breakdown, the retirement animation, the new campaign) and
// endorsements (buy the offer, re-roll it, upgrade, dismiss; their boosts, which survive a retirement and a relaunch).
using System.Collections.Generic;
using System.Linq;
using Xunit;
using static GameBoot;

/// <summary>
/// Drives retirement and endorsements through a booted game, mostly by calling the handlers of the
/// cells and dialogs that the player would press, then reading inventories, item levels and running
/// boosts. Each test opens its own GameBoot in a using block and works only through the game's
/// singletons while that boot is alive. The static helpers turn an endorsement's perks into
/// numbers, compare those numbers at six decimals and check the endorsement's named boosts. A test
/// can therefore take the effects before a purchase and compare them after it. The retirement
/// figures are checked against GainablePrestigeCurrency: the prompt's labels and the capital paid
/// out must both match it.
/// </summary>
public class RetirementAndEndorsementTests
{
	/// <summary>
	/// Formats with the game's own formatter, so expected label text matches whatever rounding and
	/// suffixes the labels use.
	/// </summary>
	static string Money(double value) { return InventoryManager.instance.FormatValueString(value); }

	/// <summary>
	/// The tab is switched through a host command, then 0.6 seconds of game time pass before
	/// callers read the tab's rows.
	/// </summary>
	static void OpenEndorsements(GameBoot game)
	{
		game.Run("call BottomMenu.TabClicked Endorsements");
		game.Wait(0.6);
	}

	// What the item's perks do: a task's multiplier for a task boost, the constant's value for a constant boost.
	static double[] Effects(PrestigeItem item)
	{
		// Keeps basePerks order. For a task boost, only the first applicable task is read. Index i
		// of the result therefore pairs with basePerks[i], which is what the later Select((b, i)
		// => ...) sums rely on.
		return item.basePerks.Select(p => p is ConstantBoost
			? BoostManager.instance.GetConstantValue(((ConstantBoost)p).constant)
			: BoostManager.instance.MultiplierForTask(BoostManager.instance.ApplicableTasksForBoost(p)[0])).ToArray();
	}

	static void AssertNear(IEnumerable<double> expected, double[] actual)
	{
		// Both sequences are rounded to six decimals, so tiny floating-point differences from
		// summing boosts don't fail the test. Order and count must still match.
		Assert.Equal(expected.Select(v => System.Math.Round(v, 6)), actual.Select(v => System.Math.Round(v, 6)));
	}

	static bool BoostsRunning(PrestigeItem item)
	{
		// Each perk i runs as a boost named "endorsement-<identifier>-<i>". An item with no perks
		// gives an empty range, for which All is true.
		return Enumerable.Range(0, item.basePerks.Count).All(i => BoostManager.instance.runningBoostNames.ContainsKey("endorsement-" + item.identifier + "-" + i));
	}

	[Fact]
	public void RetiringGrantsTheCapitalAndStartsANewCampaignKeepingGemsCapitalPromotionsAndEndorsements()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// Recorded before the wins so the test can later check that retiring returns the
			// player to the first office.
			string firstOffice = GameManager.instance.CurrentElectionLevel().name;
			GameManager.instance.WinElection();
			GameManager.instance.WinElection();
			// Coins, gems, one gild and 100 capital are set up so that the checks after retiring
			// can tell what is kept (gems, gild, capital) from what is reset (coins).
			InventoryManager.instance.ChangeInventory("coin", 1e12);
			InventoryManager.instance.ChangeInventory(GameManager.PREMIUM_CURRENCY_ID, 30);
			InventoryManager.instance.ChangeInventory(IdleEngine.GildManager.GildCurrencyName, 1);
			InventoryManager.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, 100);
			PrestigeItem owned = PrestigeItemManager.instance.nextItem;
			// Buying the current offer leaves one owned endorsement at level 1, whose level and
			// boosts must survive the retirement.
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(owned);
			// Read after the purchase, so this already excludes the endorsement's cost; the payout
			// is later checked as this plus gain.
			double capital = Item(GameManager.PRESTIGE_CURRENCY_ID);
			// 24 upgrades on the first active task reach the Tap Power 25 that unlocks retiring.
			// The Level < 25 check after retiring shows the reset.
			TaskManager.instance.PurchaseMultipleActiveUpgrades(TaskManager.instance.activeTasks[0], 24);

			OpenEndorsements(game);
			// Row 0 of the Endorsements tab is the retire cell.
			RetireCell retire = (RetireCell)Row(0);
			Assert.Equal("RETIRE", retire.actionText.text);
			retire.RetireButtonPressed();
			game.Wait(0.1);
			PrestigeDialog prompt = Live<PrestigeDialog>();
			Dictionary<string, double> breakdown;
			// Computed before accepting, because accepting resets the inventories the gain is
			// worked out from. The prompt lists the cash part, the election part and the total, in
			// that order.
			double gain = GameManager.instance.GainablePrestigeCurrency(out breakdown);
			Assert.Equal(new[] { Money(breakdown["cash"]), Money(breakdown["election"]), Money(gain) }, prompt.prestigeTotalLabels.Select(t => t.text));
			Assert.True(prompt.acceptButton.interactable);

			prompt.AcceptPressed();
			// Three seconds after accepting, the prompt is gone and the retirement animation is
			// showing the next campaign's number. Six more seconds and the animation has closed.
			game.Wait(3);
			Assert.Null(Live<PrestigeDialog>());
			Assert.True(GameController.instance.retirementAnimationDialog.gameObject.activeSelf);
			Assert.Equal("Campaign #2", GameController.instance.retirementAnimationDialog.headerText.text);
			game.Wait(6);
			Assert.False(GameController.instance.retirementAnimationDialog.gameObject.activeSelf);

			// Capital is added to, not replaced. Gems and the gild are kept. Coins and the
			// election currency go to zero, and votes return to the non-election cap.
			Assert.Equal(capital + gain, Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.Equal(30, Item(GameManager.PREMIUM_CURRENCY_ID));
			Assert.Equal(1, IdleEngine.GildManager.instance.UnusedGildCurrency());
			Assert.Equal(0, Item("coin"));
			Assert.Equal(0, Item(GameManager.ELECTION_CURRENCY_ID));
			Assert.Equal(firstOffice, GameManager.instance.CurrentElectionLevel().name);
			Assert.Equal(GameManager.instance.GetNonElectionVoteCap(), InventoryManager.instance.MaximumForItem("votes"));
			Assert.True(TaskManager.instance.activeTasks[0].Level < 25);
			Assert.Equal(1, AchievementManager.instance.GetRecord("num_prestige"));
			// The cat's full name gets a numeral for the second campaign, and the menu reopens on
			// the Endorsements tab.
			Assert.EndsWith(" II", GameManager.instance.GetFullCatName());
			Assert.True(GameController.instance.bottomMenu.IsMenuOpen());
			Assert.Equal(InvestmentTab.Endorsements, GameController.instance.bottomMenu.tableController.currentTab);
			// The endorsement keeps level 1 and its boosts keep running. The retire cell locks
			// again because Tap Power is back below 25.
			Assert.Equal(1, owned.level);
			Assert.True(BoostsRunning(owned));
			Assert.Equal("RETIREMENT LOCKED", ((RetireCell)Row(0)).actionText.text);
		}
	}

	[Fact]
	public void TheOnFireDisplayEndsWithTheRetirementCelebrationAndStartsAgainLater()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// The same ActiveScene object is read before and after the celebration, so the checks
			// see one stage's on-fire state.
			ActiveScene scene = GameController.instance.activeScene;
			// Tapping for over on_fire_threshold (5) seconds sets the stage on fire.
			game.Tap(140);
			Assert.True(scene.onFirePyroBack.gameObject.activeSelf);
			// The retirement sequence's celebration, started and ended while on fire.
			scene.RetirementCelebrationStart();
			game.Wait(1);
			scene.RetirementCelebrationEnd();
			Assert.False(scene.onFirePyroBack.gameObject.activeSelf);
			// Two seconds later, another long tap run sets the stage on fire again. Ending the
			// celebration does not block the effect for the rest of the game.
			game.Wait(2);
			game.Tap(140);
			Assert.True(scene.onFirePyroBack.gameObject.activeSelf);
			// Any exception the game logged during the celebration calls would show in the
			// captured log.
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TheRetirePromptIsLockedBelowTheTapPowerMinimumAndDecliningChangesNothing()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// 5000 coins but no tap upgrades, so Tap Power is far below 25. The coin total is
			// checked again at the end to show declining changed nothing.
			InventoryManager.instance.ChangeInventory("coin", 5000);
			OpenEndorsements(game);
			RetireCell retire = (RetireCell)Row(0);
			Assert.Equal("Reach Lvl 25 Tap Power to unlock", retire.descriptionText.text);
			Assert.False(retire.retireButton.interactable);

			// true asks for the Tap Power minimum. The dialog still opens, but with a warning and
			// an accept button that can't be pressed.
			GameController.instance.ShowPrestigePrompt(true);
			game.Wait(0.1);
			PrestigeDialog prompt = Live<PrestigeDialog>();
			Assert.Equal("Retire? You just started! Get your Tap Power to 25 first!", prompt.messageLabel.text);
			Assert.False(prompt.acceptButton.interactable);
			prompt.DeclinePressed();
			game.Wait(0.1);
			Assert.Null(Live<PrestigeDialog>());

			// A live event's join prompt asks without the minimum; declining it keeps everything as it was.
			GameController.instance.ShowPrestigePrompt(false);
			game.Wait(0.1);
			prompt = Live<PrestigeDialog>();
			Assert.True(prompt.acceptButton.interactable);
			prompt.DeclinePressed();
			// The same three seconds after which an accepted retirement shows its animation; here
			// no capital, record or animation may appear.
			game.Wait(3);
			Assert.Equal(0, Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.Equal(5000, Item("coin"));
			Assert.Equal(0, AchievementManager.instance.GetRecord("num_prestige"));
			Assert.False(GameController.instance.retirementAnimationDialog.gameObject.activeSelf);
		}
	}

	[Fact]
	public void EndorsementsAreBoughtRerolledUpgradedAndDismissedAtTheirPrices()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// 500 capital and 100 gems cover the offer, a re-roll, an upgrade and the dismissal.
			InventoryManager.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, 500);
			InventoryManager.instance.ChangeInventory(GameManager.PREMIUM_CURRENCY_ID, 100);
			OpenEndorsements(game);
			BuyEndorsementCell buy = (BuyEndorsementCell)Row(1);
			Assert.True(buy.buyButton.interactable);

			buy.BuyButtonClicked();
			game.Wait(0.1);
			NewEndorsementDialog offer = Live<NewEndorsementDialog>();
			PrestigeItem first = PrestigeItemManager.instance.nextItem;
			Assert.Equal(first.name, offer.nameLabel.text);
			// A re-roll costs 10 gems (100 becomes 90) and replaces nextItem, and the open dialog
			// shows the new name.
			offer.Reroll();
			PrestigeItem item = PrestigeItemManager.instance.nextItem;
			Assert.NotSame(first, item);
			Assert.Equal(item.name, offer.nameLabel.text);
			Assert.Equal(90, Item(GameManager.PREMIUM_CURRENCY_ID));

			// Effects are taken before buying, so each later effect can be compared as this value
			// plus the perk's added multiplier.
			double[] before = Effects(item);
			// Accepting charges item.cost, sets level 1, draws a different next offer and raises
			// each effect by that perk's multiplier.
			offer.Accept();
			game.Wait(0.1);
			Assert.Null(Live<NewEndorsementDialog>());
			Assert.Equal(500 - item.cost, Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.Equal(1, item.level);
			Assert.NotSame(item, PrestigeItemManager.instance.nextItem);
			AssertNear(before.Select((b, i) => b + item.basePerks[i].multiplier), Effects(item));

			// A second endorsement from the same row, then the first one upgraded from its cell.
			PrestigeItem second = PrestigeItemManager.instance.nextItem;
			buy.BuyButtonClicked();
			game.Wait(0.1);
			Live<NewEndorsementDialog>().Accept();
			game.Wait(0.1);
			// Owned endorsements come back in the order they were bought.
			Assert.Equal(new[] { item, second }, PrestigeItemManager.instance.GetOwnedPrestigeItems());
			// The first owned endorsement's cell is row 3 of the tab.
			EndorsementCell cell = (EndorsementCell)Row(3);
			Assert.Same(item, cell.item);
			double capital = Item(GameManager.PRESTIGE_CURRENCY_ID);
			cell.BuyButtonClicked();
			Assert.Equal(2, item.level);
			// The upgrade charges CostForLevel(2). Its effect is then the pre-purchase value plus
			// CurrentPerkMultiplier at level 2, not twice the level-1 multiplier.
			Assert.Equal(capital - item.CostForLevel(2), Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.Equal("Lvl <color=#fb8f36ff>2</color>", cell.levelLabel.text);
			AssertNear(before.Select((b, i) => b + item.CurrentPerkMultiplier(i)), Effects(item));

			cell.InfoButtonClicked();
			game.Wait(0.1);
			EndorsementInfoDialog info = Live<EndorsementInfoDialog>();
			// The dismissal refund offered is everything spent on the item: item.cost for level 1
			// plus CostForLevel(2).
			Assert.Equal(Money(item.cost + item.CostForLevel(2)), info.dismissReward.text);
			capital = Item(GameManager.PRESTIGE_CURRENCY_ID);
			info.DismissClicked();
			game.Wait(0.1);
			Assert.Null(Live<EndorsementInfoDialog>());
			// Dismissing costs 50 gems (90 becomes 40) and refunds the capital. The item drops to
			// level 0, its boosts stop and its effects return to the pre-purchase values, while
			// the second endorsement stays owned.
			Assert.Equal(40, Item(GameManager.PREMIUM_CURRENCY_ID));
			Assert.Equal(capital + item.cost + item.CostForLevel(2), Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.Equal(0, item.level);
			Assert.False(BoostsRunning(item));
			AssertNear(before, Effects(item));
			Assert.Equal(new[] { second }, PrestigeItemManager.instance.GetOwnedPrestigeItems());
		}
	}

	[Fact]
	public void EndorsementPurchasesAreRefusedWhenShortOrMaxed()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			OpenEndorsements(game);
			BuyEndorsementCell buy = (BuyEndorsementCell)Row(1);
			// A fresh game holds no capital, so the buy button is disabled, and pressing it anyway
			// opens no offer.
			Assert.False(buy.buyButton.interactable);
			buy.BuyButtonClicked();
			game.Wait(0.1);
			Assert.Null(Live<NewEndorsementDialog>());
			PrestigeItem offered = PrestigeItemManager.instance.nextItem;
			// A direct purchase with no capital leaves the offer at level 0.
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(offered);
			Assert.Equal(0, offered.level);

			// Short of gems: the re-roll leaves the offer, the dismissal leaves the endorsement.
			InventoryManager.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, offered.cost);
			GameController.instance.PurchaseRandomPrestigeItem();
			game.Wait(0.1);
			NewEndorsementDialog dialog = Live<NewEndorsementDialog>();
			// The re-roll button stays pressable without gems, but pressing it keeps the same
			// offer.
			Assert.True(dialog.rerollButton.interactable);
			dialog.Reroll();
			Assert.Same(offered, PrestigeItemManager.instance.nextItem);
			// Accepting spends every unit of capital, leaving 0.
			dialog.Accept();
			game.Wait(0.1);
			Assert.Equal(1, offered.level);
			Assert.Equal(0, Item(GameManager.PRESTIGE_CURRENCY_ID));
			// Dismissing with 0 gems keeps the endorsement at level 1.
			GameController.instance.ViewEndorsementClicked(offered);
			game.Wait(0.1);
			Live<EndorsementInfoDialog>().DismissClicked();
			Assert.Equal(1, offered.level);
			Assert.Equal(0, Item(GameManager.PREMIUM_CURRENCY_ID));

			// An upgrade past the capital held, and one past the item's last level.
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(offered);
			Assert.Equal(1, offered.level);
			PrestigeItem capped = PrestigeItemManager.instance.prestigeItems.First(i => i.maxLevel > 0);
			// SetState sets owned levels directly. The capped item starts at its maxLevel, and the
			// offer keeps its level 1.
			PrestigeItemManager.instance.SetState(new Dictionary<string, int> { { offered.identifier, 1 }, { capped.identifier, capped.maxLevel } }, null, null);
			InventoryManager.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, 1e6);
			// Even with a million capital, upgrading at maxLevel changes neither the level nor the
			// capital.
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(capped);
			Assert.Equal(capped.maxLevel, capped.level);
			Assert.Equal(1e6, Item(GameManager.PRESTIGE_CURRENCY_ID));
		}
	}

	[Fact]
	public void RetirementCapitalFollowsTheFormulaConstantsAndTheRetirementBonus()
	{
		using (GameBoot game = new GameBoot())
		{
			Dictionary<string, double> breakdown;
			// A fresh game gains 50, all from elections. With no coins the breakdown has no "cash"
			// entry at all.
			Assert.Equal(50, GameManager.instance.GainablePrestigeCurrency(out breakdown));
			Assert.Equal(new[] { "election" }, breakdown.Keys);

			// Ten elections: 50 + 0.07 * 45 = 53.15. Cash below 1000 earns nothing; 350^2 earns 2.
			InventoryManager.instance.ChangeInventory(GameManager.ELECTION_CURRENCY_ID, 10);
			InventoryManager.instance.ChangeInventory("coin", 999);
			// The election part, 53.15, is rounded to 53, and 999 coins add nothing.
			Assert.Equal(53, GameManager.instance.GainablePrestigeCurrency(out breakdown));
			// 999 coins are already held, so this brings the total to 350 × 350 = 122500, which
			// earns 2 cash, for a total of 53 + 2 = 55.
			InventoryManager.instance.ChangeInventory("coin", 350 * 350 - 999);
			Assert.Equal(55, GameManager.instance.GainablePrestigeCurrency(out breakdown));
			Assert.Equal(2, breakdown["cash"]);

			// An endorsement raising the retirement bonus by 10% scales each part before rounding.
			PrestigeItem bonus = PrestigeItemManager.instance.prestigeItems.First(i => i.basePerks.Any(p => p is ConstantBoost && ((ConstantBoost)p).constant == "political_capital_retirement_bonus"));
			PrestigeItemManager.instance.SetState(new Dictionary<string, int> { { bonus.identifier, 1 } }, null, null);
			// With the +10% bonus the election part becomes 53.15 × 1.1 = 58.465, which rounds to
			// 58, and the cash part still gives 2.
			Assert.Equal(58 + 2, GameManager.instance.GainablePrestigeCurrency(out breakdown));
		}
	}

	[Fact]
	public void OwnedEndorsementsAndTheirBoostsComeBackAfterARelaunch()
	{
		string folder;
		PrestigeItem bought;
		using (GameBoot game = new GameBoot())
		{
			InventoryManager.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, 200);
			bought = PrestigeItemManager.instance.nextItem;
			// Buying, then upgrading, leaves the item at level 2, with cost + CostForLevel(2)
			// spent from the 200.
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(bought);
			PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(bought);
			folder = game.Folder;
			game.Run("quit");
			// The folder is reused by the next boot, so it has to outlast this disposal.
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			// Looked up by identifier, because the second boot builds new item objects.
			PrestigeItem item = PrestigeItemManager.instance.prestigeItems.First(i => i.identifier == bought.identifier);
			Assert.Equal(2, item.level);
			Assert.Equal(200 - item.cost - item.CostForLevel(2), Item(GameManager.PRESTIGE_CURRENCY_ID));
			Assert.True(BoostsRunning(item));
			// Perk 0 must be running exactly once, counting both the indefinite and the constant
			// boost lists. Restoring the save must not add a second copy.
			Assert.Equal(1, BoostManager.instance.runningIndefiniteBoosts.Count(b => b.identifier == "endorsement-" + item.identifier + "-0") + BoostManager.instance.activeConstantBoosts.Count(b => b.identifier == "endorsement-" + item.identifier + "-0"));
			// The offer drawn after the relaunch is an unowned item at level 0, not the owned one.
			Assert.NotSame(item, PrestigeItemManager.instance.nextItem);
			Assert.Equal(0, PrestigeItemManager.instance.nextItem.level);
		}
	}
}
