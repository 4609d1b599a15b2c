// Staff promotions (the gild currency spent on a random staff member from the new-promotion cell, the
// promotion dialog's levels and tiers, the per-task, tier and full-set boosts, kept through a retirement and a
// relaunch) and the staff detail dialog opened from a staff row.
using System.Collections.Generic;
using System.Linq;
using IdleEngine;
using UnityEngine;
using Xunit;
using static GameBoot;

public class StaffPromotionTests
{
	/// <summary>
	/// Returns the manager's live list rather than a copy, so clearing it later changes the game's
	/// own staff, which is why that test puts the members back.
	/// </summary>
	static List<PassiveTask> Staff() { return TaskManager.instance.passiveTasks; }

	static PassiveTask Member(string identifier) { return Staff().First(t => t.identifier == identifier); }

	static int Level(PassiveTask task) { return GildManager.instance.GildLevelOfPassiveTask(task); }

	/// <summary>
	/// Rounds to six places so that exact asserts such as 1.2 or 6.5 hold despite floating-point
	/// drift in the summed boosts.
	/// </summary>
	static double Boost(string identifier) { return System.Math.Round(BoostManager.instance.MultiplierForTask(identifier), 6); }

	// Promotions as the code hands them out (a live event's reward), spent on the members named, boosts rebuilt.
	static void Promote(params string[] members)
	{
		// Adds one currency unit per name, so a name given twice is promoted twice. Boosts are
		// rebuilt only after every level is raised.
		InventoryManager.instance.ChangeInventory(GildManager.GildCurrencyName, members.Length);
		foreach (string member in members)
			GildManager.instance.GildPassiveTask(Member(member));
		GildManager.instance.GenerateBoostsFromGildLevels();
	}

	static void OpenStaff(GameBoot game)
	{
		// The short wait gives the staff tab time to build its rows before a test reads them.
		game.Run("call BottomMenu.TabClicked Staff");
		game.Wait(0.3);
	}

	[Fact]
	public void ANewPromotionSpendsOneAndRaisesARandomMembersRate()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// Each member is bought once and its rate recorded before any promotion, so the
			// per-member check can isolate the promotion's effect.
			InventoryManager.instance.ChangeInventory("coin", 1e9);
			foreach (PassiveTask task in Staff())
				TaskManager.instance.PurchaseMultiplePassiveUpgrades(task, 1);
			double[] rates = Staff().Select(t => t.Multiplier()).ToArray();
			InventoryManager.instance.ChangeInventory(GildManager.GildCurrencyName, 2);
			OpenStaff(game);
			NewPromotionCell cell = (NewPromotionCell)Row(0);
			Assert.Equal("<color=#6ee32aff>2</color> New Staff Promotions Available!", cell.mainLabel.text);

			cell.ButtonTapped();
			game.Wait(0.1);
			NewPromotionDialog dialog = Live<NewPromotionDialog>();
			// Single also proves that the one tap promoted exactly one member, to level 1.
			PassiveTask promoted = Staff().Single(t => Level(t) == 1);
			Assert.Equal(promoted.displayName + " Promoted!", dialog.mainLabel.text);
			Assert.Equal("Tier 1 Tier 2", dialog.lowTierLabel.text + " " + dialog.highTierLabel.text);
			Assert.Equal(1, GildManager.instance.UnusedGildCurrency());
			// One promotion gives 1.2, i.e. +20% per promotion, and this is the same 0.2 the
			// promoted member's rate rises by below.
			Assert.Equal(1.2, Boost(promoted.identifier));
			for (int i = 0; i < rates.Length; i++)
				Assert.Equal(rates[i] + (Staff()[i] == promoted ? 0.2 : 0), Staff()[i].Multiplier(), 6);
			// By 3.5 seconds the dialog has closed itself without being dismissed.
			game.Wait(3.5);
			Assert.Null(Live<NewPromotionDialog>());

			// The second tap spends the last unit. The level sum of 2 holds even if the same
			// member is drawn twice, and the lifetime count includes both spent units.
			cell.ButtonTapped();
			game.Wait(0.1);
			Assert.Equal(0, GildManager.instance.UnusedGildCurrency());
			Assert.Equal(2, Staff().Sum(t => Level(t)));
			Assert.Equal(2, GildManager.instance.LifetimeGildCurrency());
		}
	}

	[Fact]
	public void ThePromotionDialogShowsEachMembersLevelTierAndBonuses()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			Promote("intern", "intern", "intern", "phone_banker", "phone_banker");
			OpenStaff(game);
			// The promotion main cell comes right after the staff rows, so its row index equals
			// the staff count.
			PromotionMainCell main = (PromotionMainCell)Row(Staff().Count);
			main.ButtonTapped();
			game.Wait(0.1);
			StaffPromotionDialog dialog = GameController.instance.staffPromotionDialog;
			Assert.True(dialog.gameObject.activeInHierarchy);
			StaffPromotionCell[] cells = dialog.cellContainer.GetComponentsInChildren<StaffPromotionCell>();
			// Cells follow the staff list's order: intern with 3 promotions, phone banker with 2,
			// the rest with none.
			Assert.Equal(new[] { "3", "2", "0", "0", "0", "0" }, cells.Select(c => c.promotionCount.text));
			// The fills equal the 3/4 and 2/4 progress shown in the detail labels.
			Assert.Equal(new[] { 0.75f, 0.5f }, cells.Take(2).Select(c => c.progressBar.fillAmount));
			// A member with no promotions has its progress bar hidden.
			Assert.False(cells[2].progressBarContainer.activeSelf);
			Assert.True(cells[0].staffScene.IsOwned());

			// The first member's detail opens with the dialog: 3 promotions are tier 2 of 3, 3 x 20% and 1 tier x 10%.
			Assert.Equal("Intern", dialog.detailStaffName.text);
			Assert.Equal("Tier 2 Tier 3 3/4", dialog.detailTierLowLabel.text + " " + dialog.detailTierHighLabel.text + " " + dialog.detailTierProgressLabel.text);
			Assert.Equal("+60% Bonus", dialog.detailStaffSpecificBonusLabel.text);
			Assert.Equal("+10% All Staff Boost", dialog.detailStaffGlobalBonusLabel.text);
			Assert.Equal("Play Live Events to earn Promotions!", dialog.currentSetBonusLabel.text);
			// The full-set bonus needs every member promoted at least once, and none of the other
			// four has been.
			Assert.Equal("Promote all staff <color=#6ee32aff>1</color> time for <color=#6ee32aff>500% All Staff Boost</color>", dialog.nextSetBonusLabel.text);

			cells[1].CellPressed();
			Assert.Equal("Phone Banker", dialog.detailStaffName.text);
			Assert.Equal("2/4", dialog.detailTierProgressLabel.text);
			// Pressing the selected cell a second time hides the detail rather than reopening it.
			cells[1].CellPressed();
			Assert.False(dialog.detailContainer.gameObject.activeSelf);
			dialog.CloseDialogPressed();
			Assert.False(dialog.gameObject.activeSelf);
		}
	}

	[Fact]
	public void TheStaffDetailDialogShowsTheMembersProgressAndRewardTiers()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			InventoryManager.instance.ChangeInventory("coin", 1e9);
			PassiveTask intern = Member("intern");
			TaskManager.instance.PurchaseMultiplePassiveUpgrades(intern, 30);
			OpenStaff(game);
			((InvestmentCell)Row(0)).CellSelected();
			game.Wait(0.1);
			InvestmentDetailDialog dialog = GameController.instance.investmentDetailDialog;
			Assert.True(dialog.gameObject.activeInHierarchy);
			// Thirty upgrades stand against a goal of 50, the next threshold.
			Assert.Equal("Intern|You hired an intern!|30|50|Next: -50% cooldown time!", string.Join("|", dialog.investmentName.text, dialog.investmentDetails.text, dialog.progressLabel.text, dialog.goalLabel.text, dialog.nextGoalRewardLabel.text));
			InvestmentScene scene = dialog.sceneContainer.GetComponentInChildren<InvestmentScene>();
			Assert.True(scene.IsOwned());
			Assert.Equal(1, scene.Population());

			// Every sixth threshold is a reward tier: levels 150, 450, 750 and 1050; 30 of 150 toward bronze.
			TierThresholdCell[] tiers = Enumerable.Range(0, 4).Select(r => (TierThresholdCell)dialog.tierTableView.GetCellAtRow(r)).ToArray();
			Assert.Equal(new[] { "Bronze", "Silver", "Gold", "Diamond" }, tiers.Select(t => t.tierNameLabel.text));
			// The bronze bar's 0.2 is 30 of the 150 levels bronze needs.
			Assert.Equal(0.2f, tiers[0].progressBar.rectTransform.anchorMax.x, 4);
			// Silver's bar stays hidden until bronze is reached.
			Assert.False(tiers[1].progressBar.gameObject.activeSelf);
			Assert.Equal("???", tiers[3].bonusLabel.text);
			// Silver is the twelfth threshold, at index 11, so its label reuses that threshold's
			// gain text.
			Assert.Equal(intern.thresholds[11].GainDescription(), tiers[1].bonusLabel.text);

			dialog.CloseDialog();
			Assert.False(dialog.gameObject.activeSelf);
			game.Wait(0.1);
			// Passing true includes inactive children, so a null here means the scene was removed,
			// not merely hidden.
			Assert.Null(dialog.sceneContainer.GetComponentInChildren<InvestmentScene>(true));

			// A task with 12 thresholds has two tiers, and the table lists just those.
			PassiveTask small = new PassiveTask("small", "Small", 1, 10);
			// Levels 10 to 120 give twelve thresholds. Every sixth is a tier, so only bronze and
			// silver exist.
			for (int level = 10; level <= 120; level += 10)
				small.AddThreshold(level, 0.5);
			small.SortThresholds();
			GameController.instance.PresentInvestmentDetail(small);
			game.Wait(0.1);
			Assert.Equal("Silver", ((TierThresholdCell)dialog.tierTableView.GetCellAtRow(1)).tierNameLabel.text);
			// No third row exists for a task with only two tiers.
			Assert.Null(dialog.tierTableView.GetCellAtRow(2));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TiersRunToTheLastThresholdAndShowAsMaxedOnlyThere()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			PassiveTask intern = Member("intern");
			int[] levels = { 0, 1, 2, 998, 999, 1500 };
			// Level 2 is the first to reach a tier, 999 reaches the last, and 1500 stays at tier
			// 10.
			int[] tiers = { 0, 0, 1, 9, 10, 10 };
			int had = 0;
			for (int i = 0; i < levels.Length; i++)
			{
				// ChangeInventory adds an amount, so only the difference from the running total is
				// passed, and had tracks that total.
				InventoryManager.instance.ChangeInventory(GildManager.GildItemPrefix + "intern", levels[i] - had);
				had = levels[i];
				Assert.Equal(tiers[i], GildManager.instance.GildTierOfPassiveTask(intern));
			}
			// This leaves the intern exactly at 999, the last threshold, and the pollster partway
			// at 300.
			InventoryManager.instance.ChangeInventory(GildManager.GildItemPrefix + "intern", 999 - had);
			InventoryManager.instance.ChangeInventory(GildManager.GildItemPrefix + "pollster", 300);
			GildManager.instance.GenerateBoostsFromGildLevels();
			GameController.instance.ShowPromotionDialog();
			StaffPromotionDialog dialog = GameController.instance.staffPromotionDialog;
			StaffPromotionCell[] cells = dialog.cellContainer.GetComponentsInChildren<StaffPromotionCell>();
			// Only a member at the last tier shows a full bar.
			Assert.Equal(1f, cells[0].progressBar.fillAmount);
			// The detail opens on the first member, the intern. Tier index 10 displays as Tier 11
			// and reports being maxed instead of showing progress.
			Assert.Equal("Tier 11 Maxed Out!", dialog.detailTierLowLabel.text + " " + dialog.detailTierProgressLabel.text);
			cells[Staff().IndexOf(Member("pollster"))].CellPressed();
			Assert.Equal("Tier 10 Tier 11 300/999", dialog.detailTierLowLabel.text + " " + dialog.detailTierHighLabel.text + " " + dialog.detailTierProgressLabel.text);
			dialog.CloseDialogPressed();

			// A promotion landing on a threshold shows the tier just reached, then the tier-up banner.
			InventoryManager.instance.ChangeInventory(GildManager.GildItemPrefix + "pollster", -298);
			NewPromotionDialog promotion = Object.Instantiate(GameController.instance.newPromotionDialogPrefab);
			promotion.gameObject.SetActive(true);
			promotion.PresentPromotion(Member("pollster"));
			Assert.Equal("Tier 1 Tier 2", promotion.lowTierLabel.text + " " + promotion.highTierLabel.text);
			// The tier-up banner and full bar appear only after the dialog's animation has had
			// time to run.
			game.Wait(2);
			Assert.Equal("TIER 2!", promotion.tierUpLabel.text);
			Assert.Equal(1f, promotion.progressBar.fillAmount);
		}
	}

	[Fact]
	public void TierAndFullSetBonusesGoToAllStaffAndNothingIsSpentWithoutPromotions()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			// Intern 1.5 = 1 + 2 x 0.2 + 0.1. The intern's level 2 reaches a tier, which gives 10%
			// to all staff, so the unpromoted pollster gets 1.1.
			Promote("intern", "intern", "phone_banker", "canvasser", "treasurer", "speechwriter");
			Assert.Equal(0, GildManager.instance.completedSets);
			Assert.Equal(1.5, Boost("intern"));
			Assert.Equal(1.3, Boost("phone_banker"));
			Assert.Equal(1.1, Boost("pollster"));
			// Promoting the last unpromoted member completes a set, adding 5 to every boost: 1.5
			// becomes 6.5 and 1.1 plus 0.2 becomes 6.3.
			Promote("pollster");
			Assert.Equal(1, GildManager.instance.completedSets);
			Assert.Equal(6.5, Boost("intern"));
			Assert.Equal(6.3, Boost("pollster"));

			// No promotion left: nothing is promoted, and the staff tab offers none.
			Assert.Null(GildManager.instance.GildRandomPassiveTask());
			Assert.Equal(new[] { 2, 1, 1, 1, 1, 1 }, Staff().Select(t => Level(t)));
			OpenStaff(game);
			// The new-promotion cell is absent, so the first row is a staff row.
			Assert.IsType<InvestmentCell>(Row(0));
			Assert.IsType<PromotionMainCell>(Row(Staff().Count));

			// Before any staff exist there is no set to count, so no penalty.
			List<PassiveTask> staff = new List<PassiveTask>(Staff());
			// With the staff list empty the set count drops to 0, and even the intern's all-staff
			// tier bonus no longer applies, so the boost is 1.
			Staff().Clear();
			GildManager.instance.GenerateBoostsFromGildLevels();
			Assert.Equal(0, GildManager.instance.completedSets);
			Assert.Equal(1, Boost(TaskManager.instance.activeTasks[0].identifier));
			// The shared list is restored for anything that runs after this point.
			Staff().AddRange(staff);
		}
	}

	[Fact]
	public void PromotionsAndTheirBoostsSurviveARetirementAndARelaunch()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			Promote("intern", "intern", "canvasser");
			// One unit is left unspent before retiring, to show that unspent currency also carries
			// over.
			InventoryManager.instance.ChangeInventory(GildManager.GildCurrencyName, 1);
			GameManager.instance.Prestige();
			Assert.Equal(1, AchievementManager.instance.GetRecord("num_prestige"));
			Assert.Equal(1, GildManager.instance.UnusedGildCurrency());
			Assert.Equal(2, Level(Member("intern")));
			Assert.Equal(1.5, Boost("intern"));
			Assert.Equal(1.3, Boost("canvasser"));
			// The folder is kept so that the second boot loads the same save.
			folder = game.Folder;
			game.Run("quit");
			game.Dispose(true);
		}
		// No tutorial step is run here: the levels and boosts come only from what was saved.
		using (GameBoot game = new GameBoot(folder))
		{
			Assert.Equal(2, Level(Member("intern")));
			Assert.Equal(1.5, Boost("intern"));
			Assert.Equal(1.3, Boost("canvasser"));
		}
	}
}
