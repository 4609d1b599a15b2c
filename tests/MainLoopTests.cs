// The main loop in the running game - taps, the Staff tab, tap power, rallies and elections - then the caps
// and thresholds they rest on.
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GameBoot;

public class MainLoopTests
{
	static double Record(string id) { return AchievementManager.instance.GetRecord(id); }

	[Fact]
	public void TapsAddVotesWhenTheirIconsLandAndALongHoldGivesNothing()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Tap(3);
			game.Wait(2);
			Assert.Equal(3, Item("votes"));
			Assert.Equal(3, Record("num_taps"));
			Assert.Equal("3", game.Run("get GameController.votersLabel"));
			Assert.StartsWith("1 ", game.Run("get GameController.votesPerTapLabel"));

			// A press held longer than tap_hold_threshold (1.5 s) is no tap.
			game.Run("call GameController.ClickDown");
			game.Wait(1.6);
			game.Run("call GameController.Click 300,600");
			game.Run("call GameController.ClickUp");
			game.Wait(2);
			Assert.Equal(3, Item("votes"));
			Assert.Equal(3, Record("num_taps"));

			// A pooled icon that faded out on its last flight flies again at full alpha.
			game.Tap();
			ClickIcon icon = Find<ClickIcon>(i => i.gameObject.activeInHierarchy);
			Assert.Equal(1f, icon.icon.canvasRenderer.GetAlpha());
			Assert.Equal(1f, icon.label.canvasRenderer.GetAlpha());
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TheCrowdIdlesOnStageAndFeedbackTextsShowAndZoomBackInFull()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			game.Wait(3);
			// Members that walked on while nobody taps play their idle animation.
			List<AudienceMember> crowd = GameController.instance.activeScene.GetStandingAudienceMembers();
			Assert.NotEmpty(crowd);
			foreach (AudienceMember member in crowd)
				Assert.Equal("Idle", member.spineContainer.GetComponentInChildren<Spine.Unity.SkeletonGraphic>().AnimationState.GetCurrent(0).Animation.Name);

			// A floating number reused after a fading one shows at full alpha.
			Transform layer = GameController.instance.iconLayer;
			NumericFeedback first = NumericFeedback.CreateAtPosition(Vector2.zero, "+1", Color.white, 1, 20, true, layer);
			game.Wait(1.2);
			NumericFeedback second = NumericFeedback.CreateAtPosition(Vector2.zero, "+2", Color.white, 1, 20, true, layer);
			Assert.Same(first, second);
			Assert.Equal(1f, second.label.canvasRenderer.GetAlpha());

			// An epic text zooms the Text it is given, on a child here, and sets it back to its scale.
			EpicText epic = new GameObject("epic").AddComponent<EpicText>();
			epic.epicText = new GameObject("label").AddComponent<Text>();
			epic.epicText.transform.SetParent(epic.transform, false);
			epic.BeEpic(2f);
			game.Wait(0.1);
			Assert.True(epic.epicText.transform.localScale.x > 1.5f);
			game.Wait(0.3);
			Assert.Equal(Vector3.one, epic.epicText.transform.localScale);
			Assert.Equal(Vector3.one, epic.transform.localScale);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void StaffTabHiresAndUpgradesForCashAndStaffPayEveryCycle()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Rally();
			Assert.Equal(10, Item("coin"));
			game.Run("call BottomMenu.TabClicked Staff");
			// The tab lists the staff of the task table, a row each, in its order.
			List<string> names = new List<string>();
			for (int row = 0; Row(row) != null; row++)
				names.Add(((InvestmentCell)Row(row)).investmentNameLabel.text);
			Assert.Equal(new[] { "INTERN", "PHONE BANKER", "CANVASSER", "TREASURER", "SPEECHWRITER", "POLLSTER" }, names);
			InvestmentCell intern = Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern");
			InvestmentCell banker = Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "phone_banker");

			// The phone banker costs 25: the buy button is locked and a tap on it changes nothing.
			Assert.False(banker.buyPanel.interactable);
			game.Do(banker.BuyButtonClicked);
			Assert.Equal(0, banker.task.Level);
			Assert.Equal(10, Item("coin"));

			Assert.True(intern.buyPanel.interactable);
			Assert.Equal("10", intern.costLabel.text);
			game.Do(intern.BuyButtonClicked);
			Assert.Equal(1, intern.task.Level);
			Assert.Equal(0, Item("coin"));
			Assert.Equal("1", intern.levelLabel.text);
			Assert.Equal("12", intern.costLabel.text);
			game.Wait(0.1);
			Assert.StartsWith("0.5 ", game.Run("get GameController.votersPerSecondLabel"));
			// The intern pays a vote every 2 s.
			double votes = Item("votes");
			game.Wait(4.1);
			Assert.Equal(votes + 2, Item("votes"));

			// The second town starts the first election; once it is lost the third town pays for the upgrade.
			game.Rally();
			game.Wait(31);
			Assert.False(GameManager.instance.IsElectionActive());
			game.Rally();
			Assert.Equal(20, Item("coin"));
			game.Do(intern.BuyButtonClicked);
			Assert.Equal(2, intern.task.Level);
			Assert.Equal(8, Item("coin"));
			Assert.Equal("2", intern.levelLabel.text);
			Assert.Equal("13", intern.costLabel.text);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// A staff row shows a threshold's banner as the level reaches it, also after the tab was left mid banner.
	[Fact]
	public void StaffThresholdBannersShowAgainAfterTheTabIsLeftMidBanner()
	{
		using (GameBoot game = new GameBoot())
		{
			game.StartPastTutorial();
			InventoryManager.instance.ChangeInventory("coin", 1e9);
			PassiveTask intern = TaskManager.instance.GetPassiveTaskByName("intern");
			UnityEngine.CanvasGroup banner = null;
			foreach (int level in new[] { 25, 50 })
			{
				game.Run("call BottomMenu.TabClicked Staff");
				game.Wait(0.3);
				InvestmentCell cell = Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task == intern);
				banner = cell.thresholdHitContainer.GetComponent<UnityEngine.CanvasGroup>();
				TaskManager.instance.PurchaseMultiplePassiveUpgrades(intern, level - intern.Level);
				game.Wait(0.5);
				Assert.Equal(1f, banner.alpha);
				game.Run("call BottomMenu.TabClicked Shop");
				game.Wait(0.3);
			}
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TapPowerUpgradeRaisesVotesPerTapAndTheTitleChangesAtItsLevel()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Rally();
			game.Run("call BottomMenu.TabClicked Cat");
			ActiveSkillCell cell = Find<ActiveSkillCell>(c => c.isActiveAndEnabled);
			Assert.Equal("Lvl 1", cell.skillLevelLabel.text);
			Assert.Equal("6", cell.upgradeCostLabel.text);
			game.Do(cell.UpgradeButtonClicked);
			Assert.Equal(2, TaskManager.instance.activeTasks[0].Level);
			Assert.Equal(4, Item("coin"));
			Assert.Equal("2/tap", cell.skillBonusLabel.text);
			game.Wait(0.1);
			Assert.StartsWith("2 ", game.Run("get GameController.votesPerTapLabel"));
			double votes = Item("votes");
			game.Tap();
			game.Wait(2);
			Assert.Equal(votes + 2, Item("votes"));

			// Not enough cash for the next level (6): nothing is bought.
			game.Do(cell.UpgradeButtonClicked);
			Assert.Equal(2, TaskManager.instance.activeTasks[0].Level);
			Assert.Equal(4, Item("coin"));

			// A save at tap power 9: the next level (14) reaches the "Intern" title of politician_levels.csv.
			game.Run("call TaskManager.SetStateOfTask tap 9 0");
			Assert.Equal("Volunteer", GameController.instance.GetActiveLevel().name);
			game.Tap(3);
			game.Wait(2);
			Assert.Equal(14, Item("coin"));
			game.Do(cell.UpgradeButtonClicked);
			Assert.Equal(10, TaskManager.instance.activeTasks[0].Level);
			Assert.Equal("Intern", GameController.instance.GetActiveLevel().name);
			Assert.Equal("Cat lands a coveted campaign internship.", game.Run("get NewsFeed._newMsg"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void RalliesFillTheBarPayTheTownAndStartTheElection()
	{
		using (GameBoot game = new GameBoot())
		{
			Assert.Equal("0/25", game.Run("get LocaleProgressWidget.localeProgressLabel"));
			Assert.Equal("0/2", game.Run("get LocaleProgressWidget.localeCount"));
			Assert.Equal("Homeroom", game.Run("get LocaleProgressWidget.localeNameLabel"));
			game.Tap(10);
			game.Wait(2);
			Assert.Equal(0.4f, LocaleBar(), 3);
			Assert.Equal("10/25", game.Run("get LocaleProgressWidget.localeProgressLabel"));

			game.Tap(16);
			game.Wait(3);
			Assert.Equal(1, Item("defeated_locale"));
			Assert.Equal(10, Item("coin"));
			// The town's vote reward starts the next town once its cap is back.
			Assert.Equal(5, Item("votes"));
			Assert.Equal("5/25", game.Run("get LocaleProgressWidget.localeProgressLabel"));
			Assert.Equal("1/2", game.Run("get LocaleProgressWidget.localeCount"));
			Assert.Equal("Cafeteria", game.Run("get LocaleProgressWidget.localeNameLabel"));
			Assert.False(GameManager.instance.IsElectionActive());
			Assert.Equal("false", game.Run("get GameController.startElectionButton.gameObject.activeSelf"));

			// After the office's two towns the election starts by itself, with half of the 100 voters won.
			game.Rally();
			Assert.Equal(2, Item("defeated_locale"));
			Assert.Equal(20, Item("coin"));
			Assert.True(GameManager.instance.IsElectionActive());
			Assert.Equal(100, InventoryManager.instance.MaximumForItem("votes"));
			Assert.InRange(Item("votes"), 40, 70);
			Assert.Equal("Election", game.Run("get PollWidget.Mode"));
			Assert.Equal("LEAVE", game.Run("get ElectionButton.buttonText"));
			Assert.Equal("true", game.Run("get GameController.startElectionButton.gameObject.activeSelf"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	static float LocaleBar() { return GameController.instance.localeProgressWidget.localeProgressBar.fillAmount; }

	[Fact]
	public void WinningTheElectionMovesToTheNextTerm()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Rally();
			game.Rally();
			Assert.True(GameManager.instance.IsElectionActive());
			game.Tap(70);
			game.Wait(3);
			Assert.False(GameManager.instance.IsElectionActive());
			Assert.Equal(1, Record("num_won_elections"));
			Assert.Equal(1, Item("elections_won_0323"));
			Assert.Equal(0, Item("defeated_locale"));
			Assert.Equal("Class President", GameManager.instance.CurrentElectionLevel().name);
			Assert.Equal(60, InventoryManager.instance.MaximumForItem("votes"));
			// The win's boost (victory_multiplier_gain), and the cash: the next town's reward twice over.
			Assert.Equal(1.1, BoostManager.instance.MultiplierForTask("tap", false, true), 6);
			Assert.Equal(20 + 2 * 25, Item("coin"));
			Assert.Equal("Principal Barkley", GameManager.instance.currentOpponent.name);
			Assert.Equal("principal", game.Run("get PollWidget.opponentCell.skeleton.initialSkinName"));
			Assert.Equal("NonElection", game.Run("get PollWidget.Mode"));
			Assert.Equal("Cat elected to Class President. The campaign continues.", game.Run("get NewsFeed._newMsg"));
			Assert.Equal("0/2", game.Run("get LocaleProgressWidget.localeCount"));
			Assert.Equal("false", game.Run("get GameController.startElectionButton.gameObject.activeSelf"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void WithdrawingOrLosingResetsTheVotesAndCountsTheLoss()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Rally();
			game.Rally();
			game.Run("call ElectionButton.button.onClick.Invoke");
			game.Wait(0.1);
			Assert.False(GameManager.instance.IsElectionActive());
			Assert.Equal(0, Item("votes"));
			Assert.Equal(25, InventoryManager.instance.MaximumForItem("votes"));
			Assert.Equal(1, Record("num_lost_elections"));
			Assert.Equal("Withdrew!", game.Run("get LocaleProgressWidget.localeNameLabel"));
			Assert.Equal("HOLD", game.Run("get ElectionButton.buttonText"));
			Assert.Equal("NonElection", game.Run("get PollWidget.Mode"));
			// The stage's way back from the election pays no town reward.
			game.Wait(2);
			Assert.Equal(0, Item("votes"));

			// A second tap on the button within 0.6 s is ignored; a later one runs again.
			game.Run("call ElectionButton.button.onClick.Invoke");
			Assert.False(GameManager.instance.IsElectionActive());
			Thread.Sleep(650);
			game.Run("call ElectionButton.button.onClick.Invoke");
			Assert.True(GameManager.instance.IsElectionActive());
			Assert.Equal(50, Item("votes"));

			// Left alone, the opponent's attacks take the votes and the election is lost.
			game.Wait(31);
			Assert.False(GameManager.instance.IsElectionActive());
			Assert.Equal(2, Record("num_lost_elections"));
			Assert.Equal(0, Item("votes"));
			Assert.Equal(0, Record("num_won_elections"));
			Assert.Equal("CAT loses election for Concerned Citizen in stunning upset.", game.Run("get NewsFeed._newMsg"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// Ends the running election's clock on the next frame.
	static void EndClock(GameBoot game)
	{
		game.Run("set GameController.electionTimeRemaining 0.01");
		game.Wait(0.1);
	}

	[Fact]
	public void ElectionsAreWonAboveHalfTheVoteOrAtALandslideAndLostAtATieOrTheWithdrawLine()
	{
		using (GameBoot game = new GameBoot())
		{
			// A tie at the bell is a loss.
			game.Do(GameManager.instance.BeginElection);
			EndClock(game);
			Assert.Equal(1, Record("num_lost_elections"));

			// 5% of the vote ends the election at once, lost.
			game.Do(GameManager.instance.BeginElection);
			InventoryManager.instance.ChangeInventory("votes", -45);
			game.Wait(0.1);
			Assert.False(GameManager.instance.IsElectionActive());
			Assert.Equal(2, Record("num_lost_elections"));

			// 95% ends it at once, won; with the endorsement guide done the term's political capital comes as a gift.
			game.Do(EndorsementGuide.instance.GuideFinish);
			game.Do(GameManager.instance.BeginElection);
			InventoryManager.instance.ChangeInventory("votes", 45);
			game.Wait(3);
			Assert.Equal(1, Record("num_won_elections"));
			Assert.Equal(GameManager.instance.GetElectionLevel(1).victoryPrestigeTokenGain, Item("political_capital"));

			// One vote over half at the bell wins the next term (300 voters).
			game.Do(GameManager.instance.BeginElection);
			Assert.Equal(150, Item("votes"));
			InventoryManager.instance.ChangeInventory("votes", 1);
			EndClock(game);
			Assert.Equal(2, Record("num_won_elections"));
			Assert.Equal("City Council", GameManager.instance.GetNextElectionLevel().name);
			// A new office is announced.
			Assert.Equal("City Council", game.Run("get NewPositionDialog.positionLabel"));
			game.Wait(4);
			Assert.EndsWith("newPositionDialog inactive", game.Run("list NewPositionDialog"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void VotesStopAtTheTownsCapAndTapsDuringTheTownChangeAreLost()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Tap(24);
			game.Wait(2);
			Assert.Equal(24, Item("votes"));
			// The 25th vote fills the town; the two after it land on the full town, the changing one (cap 0) or the next, which starts with the town's 5 reward.
			game.Tap(3);
			bool sawChange = false;
			for (int i = 0; i < 60; i++)
			{
				Assert.True(Item("votes") <= InventoryManager.instance.MaximumForItem("votes"));
				if (!sawChange && Item("defeated_locale") == 1)
				{
					sawChange = true;
					Assert.Equal(0, InventoryManager.instance.MaximumForItem("votes"));
				}
				game.Wait(0.05);
			}
			Assert.True(sawChange);
			Assert.Equal(27, Record("num_taps"));
			Assert.InRange(Item("votes"), 5, 7);
			Assert.Equal(25, InventoryManager.instance.MaximumForItem("votes"));
		}
	}
}
