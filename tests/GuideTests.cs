// The guides (tutorial, upgrades, lost election, supporters, endorsement, prestige), each showing its finger or
// twinkle, waiting for the player and moving on; then their start conditions, the shared slot, resuming a saved step.
using UnityEngine;
using Xunit;
using static GameBoot;

public class GuideTests
{
	static void SetItem(string id, double amount) { InventoryManager.instance.ChangeInventory(id, amount - Item(id)); }

	// What the finger or the twinkle is on (its parent's name), or null while hidden.
	static string Finger() { return GuideManager.instance.Finger == null ? null : Parent(GuideManager.instance.Finger.gameObject); }
	static string Twinkle() { return Parent(GuideManager.instance.Twinkle); }
	static string Parent(GameObject hint) { return hint != null && hint.activeSelf ? hint.transform.parent.name : null; }

	static void Open(GameBoot game, string tab) { game.Run("call BottomMenu.TabClicked " + tab); game.Wait(0.3); }

	static void AssertDone(string guide, int steps)
	{
		Assert.Null(GuideManager.instance.ActiveGuide);
		Assert.Null(Finger());
		Assert.Null(Twinkle());
		Assert.Equal(steps, PlayerPrefs.GetInt(guide + "Step"));
	}

	// A new player past the tutorial.
	static GameBoot PastTutorial()
	{
		GameBoot game = new GameBoot();
		game.Run("call SelectCatWidget.StartClicked");
		game.Wait(1.5);
		GuideManager.instance.GuideFinish();
		return game;
	}

	// Wins the office run for: the election starts at half the voters, and 95% wins at once.
	static void WinElection(GameBoot game)
	{
		game.Do(GameManager.instance.BeginElection);
		InventoryManager.instance.ChangeInventory("votes", GameManager.instance.GetNextElectionLevel().GetVoterCount() * 0.45);
		game.Wait(3);
	}

	[Fact]
	public void TutorialLeadsFromTheCatToTheShopAndNeverShowsAgain()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			folder = game.Folder;
			// The candidate picker, the finger on its start button.
			Assert.Equal("GuideManager", GuideManager.instance.ActiveGuide);
			Assert.Equal("startButton", Finger());
			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(2);
			// The finger taps the cat until the town's cash pays the first tap-power upgrade.
			Assert.Equal("cat", Finger());
			Assert.Equal("false", game.Run("get BottomMenu.catButton.gameObject.activeSelf"));
			game.Rally();
			// The Cat tab unlocked and twinkling.
			Assert.Equal("true", game.Run("get BottomMenu.catButton.gameObject.activeSelf"));
			Assert.Equal("catButton", Twinkle());
			Open(game, "Cat");
			// The finger on the upgrade button. Closing the drawer by mistake puts it back on the tab.
			Assert.Equal("skillUpgradeButton", Finger());
			Assert.Null(Twinkle());
			Open(game, "Cat");
			Assert.Equal("catButton", Finger());
			Open(game, "Cat");
			Assert.Equal("skillUpgradeButton", Finger());
			game.Do(Live<ActiveSkillCell>().UpgradeButtonClicked);
			game.Wait(0.3);
			// The finger taps the cat until the intern (10) is affordable; then the Staff tab twinkles.
			Assert.Equal("cat", Finger());
			game.Run("call BottomMenu.CloseMenu");
			game.Rally();
			Assert.Equal("staffTableButton", Twinkle());
			Open(game, "Cat");
			Assert.Equal(5, GuideManager.instance.CurrentStepIndex());
			Open(game, "Staff");
			InvestmentCell intern = Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern");
			Assert.Same(intern.buyPanel.transform, GuideManager.instance.Finger.transform.parent);
			game.Do(intern.BuyButtonClicked);
			game.Wait(0.3);
			// The Shop tab unlocked and twinkling; opening it ends the tutorial and shows every tab.
			Assert.Equal("shopButton", Twinkle());
			Open(game, "Shop");
			AssertDone("Tutorial", 8);
			Assert.Equal("true", game.Run("get BottomMenu.endorsementButton.gameObject.activeSelf"));
			Assert.DoesNotContain("Exception:", game.Log);
			game.Run("quit");
			game.Dispose(true);
		}
		using (GameBoot again = new GameBoot(folder))
		{
			again.Wait(2);
			Assert.True(GuideManager.instance.HasGuideFinished());
			Assert.DoesNotContain("GuideManager Step Started", again.Log);
			Assert.Equal("false", again.Run("get SelectCatWidget.gameObject.activeSelf"));
		}
	}

	[Fact]
	public void UpgradeGuidesLeadToFourTapPowerThenFourStaffUpgradesOnceTheCashIsThere()
	{
		using (GameBoot game = PastTutorial())
		{
			// Cash for four tap-power upgrades: the guide starts at the next town change.
			SetItem("coin", 20);
			game.Rally();
			Assert.Equal("UpgradeActiveGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal("catButton", Twinkle());
			Open(game, "Cat");
			Assert.Equal("skillUpgradeButton", Finger());
			ActiveSkillCell cell = Live<ActiveSkillCell>();
			for (int i = 0; i < 3; i++)
				game.Do(cell.UpgradeButtonClicked);
			game.Wait(0.3);
			Assert.Equal(1, UpgradeActiveGuide.instance.CurrentStepIndex());
			game.Do(cell.UpgradeButtonClicked);
			game.Wait(0.3);
			AssertDone("UpgradeActiveGuide", 2);

			// Then the staff guide, once the cash covers four intern levels.
			game.Run("call BottomMenu.CloseMenu");
			SetItem("coin", 60);
			game.Rally();
			Assert.Equal("UpgradePassiveGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal("staffTableButton", Twinkle());
			Open(game, "Staff");
			InvestmentCell intern = Find<InvestmentCell>(c => c.isActiveAndEnabled && c.task.identifier == "intern");
			Assert.Same(intern.buyPanel.transform, GuideManager.instance.Finger.transform.parent);
			for (int i = 0; i < 4; i++)
				game.Do(intern.BuyButtonClicked);
			game.Wait(0.3);
			AssertDone("UpgradePassiveGuide", 2);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void ElectionGuidesPointAtTheElectionButtonAfterALossThenOpenSupportersAndLeadToTheFirstEndorsement()
	{
		using (GameBoot game = PastTutorial())
		{
			UpgradeActiveGuide.instance.GuideFinish();
			UpgradePassiveGuide.instance.GuideFinish();
			// After a withdrawal, at 2 votes a tap, the next town change puts the finger on the election button.
			game.Run("call TaskManager.SetStateOfTask tap 2 0");
			game.Do(GameManager.instance.BeginElection);
			game.Wait(0.7);
			game.Run("call ElectionButton.button.onClick.Invoke");
			game.Tap(13);
			game.Wait(2.5);
			Assert.Equal("LoseElectionGuide", GuideManager.instance.ActiveGuide);
			Assert.Same(GameController.instance.startElectionButton.button.transform, GuideManager.instance.Finger.transform.parent);
			System.Threading.Thread.Sleep(650);
			game.Run("call ElectionButton.button.onClick.Invoke");
			game.Wait(0.3);
			Assert.True(GameManager.instance.IsElectionActive());
			AssertDone("LoseElectionGuide", 1);

			// The first win pays no political capital and leaves the supporters guide waiting; after the second the
			// political-spot icon starts it and its one step ends at once.
			InventoryManager.instance.ChangeInventory("votes", 45);
			game.Wait(4);
			Assert.False(SupportersGuide.instance.HasGuideFinished());
			WinElection(game);
			game.Wait(1.1);
			Assert.Equal("true", game.Run("get GameController.politicalSpotIcon.gameObject.activeSelf"));
			Assert.Contains("SupportersGuide Step Started: 0 - InstantlyComplete", game.Log);
			AssertDone("SupportersGuide", 1);
			Assert.Equal(0, Item("political_capital"));

			// The third win (City Council, 40 capital, enough for any first endorsement) starts the endorsement
			// guide: the capital comes as a gift and a popup explains it.
			WinElection(game);
			Assert.Equal("EndorsementGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal(40, Item("political_capital"));
			GenericDialog popup = Live<GenericDialog>();
			Assert.StartsWith("Winning elections earns you Political Capital!", popup.label.text);
			game.Do(popup.OkButtonClicked);
			game.Wait(0.3);
			Assert.Equal("endorsementButton", Twinkle());
			Assert.Equal("endorsementButton", Finger());
			Open(game, "Endorsements");
			Assert.Same(Live<BuyEndorsementCell>().buyButton.transform, GuideManager.instance.Finger.transform.parent);
			Assert.Null(Twinkle());
			game.Run("call BottomMenu.CloseMenu");
			game.Wait(0.3);
			Assert.Equal("endorsementButton", Finger());
			Open(game, "Endorsements");
			game.Do(Live<BuyEndorsementCell>().BuyButtonClicked);
			game.Wait(0.3);
			game.Do(Live<NewEndorsementDialog>().Accept);
			game.Wait(0.3);
			Assert.Single(PrestigeItemManager.instance.GetOwnedPrestigeItems());
			AssertDone("EndorsementGuide", 3);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void PrestigeGuideLeadsToTheRetirementDialogOnceTapPowerReachesTheMinimum()
	{
		using (GameBoot game = PastTutorial())
		{
			UpgradeActiveGuide.instance.GuideFinish();
			UpgradePassiveGuide.instance.GuideFinish();
			SupportersGuide.instance.GuideFinish();
			// Tap power at prestige_political_power_minimum (25): the next town change starts the guide.
			game.Run("call TaskManager.SetStateOfTask tap 25 0");
			game.Tap(1);
			game.Wait(2.5);
			Assert.Equal("PrestigeGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal("endorsementButton", Twinkle());
			Open(game, "Cat");
			Assert.Equal(0, PrestigeGuide.instance.CurrentStepIndex());
			Open(game, "Endorsements");
			RetireCell retire = Live<RetireCell>();
			Assert.Same(retire.retireButton.transform, GuideManager.instance.Finger.transform.parent);
			Assert.Null(Twinkle());
			game.Do(retire.RetireButtonPressed);
			game.Wait(0.3);
			Assert.True(Live<PrestigeDialog>().acceptButton.interactable);
			AssertDone("PrestigeGuide", 2);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void GuidesWaitForTheTutorialAFreeSlotAndTheirThresholdsAndEndUnseenPastTheirMaximum()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			SetItem(GameManager.ELECTION_CURRENCY_ID, 3);
			SetItem("coin", 1000);
			// The running tutorial holds the slot.
			Assert.False(SupportersGuide.instance.CanGuideStart());
			Assert.False(EndorsementGuide.instance.CanGuideStart());
			GuideManager.instance.GuideFinish();
			// One guide at a time, and a guide once.
			Assert.True(UpgradeActiveGuide.instance.GuideStart());
			Assert.False(UpgradeActiveGuide.instance.GuideStart());
			Assert.False(SupportersGuide.instance.GuideStart());
			UpgradeActiveGuide.instance.GuideFinish();
			AssertDone("UpgradeActiveGuide", 2);
			Assert.False(UpgradeActiveGuide.instance.GuideStart());

			// Supporters at 2 wins, endorsements at 3, staff at the cash for four levels, prestige at tap power 25
			// with supporters done, the lost election at 2 votes a tap (8 a second against the opponent's 5).
			SetItem(GameManager.ELECTION_CURRENCY_ID, 1);
			Assert.False(SupportersGuide.instance.CanGuideStart());
			SetItem(GameManager.ELECTION_CURRENCY_ID, 2);
			Assert.True(SupportersGuide.instance.CanGuideStart());
			Assert.False(EndorsementGuide.instance.CanGuideStart());
			SetItem(GameManager.ELECTION_CURRENCY_ID, 3);
			Assert.True(EndorsementGuide.instance.CanGuideStart());
			double staff = TaskManager.instance.passiveTasks[0].CostForNextUpgrades(4);
			SetItem("coin", staff - 1);
			Assert.False(UpgradePassiveGuide.instance.CanGuideStart());
			SetItem("coin", staff);
			Assert.True(UpgradePassiveGuide.instance.CanGuideStart());
			game.Run("call TaskManager.SetStateOfTask tap 25 0");
			Assert.False(PrestigeGuide.instance.CanGuideStart());
			SupportersGuide.instance.GuideFinish();
			Assert.True(PrestigeGuide.instance.CanGuideStart());
			game.Run("call TaskManager.SetStateOfTask tap 24 0");
			Assert.False(PrestigeGuide.instance.CanGuideStart());
			game.Run("call TaskManager.SetStateOfTask tap 1 0");
			Assert.False(LoseElectionGuide.instance.CanGuideStart());
			game.Run("call TaskManager.SetStateOfTask tap 2 0");
			Assert.True(LoseElectionGuide.instance.CanGuideStart());
			// Staff count by the votes they bring, not the cash.
			game.Run("call TaskManager.SetStateOfTask tap 1 0");
			game.Run("call TaskManager.SetStateOfTask phone_banker 20 0");
			Assert.False(LoseElectionGuide.instance.CanGuideStart());
			game.Run("call TaskManager.SetStateOfTask intern 20 0");
			Assert.True(LoseElectionGuide.instance.CanGuideStart());

			// Past 9 wins the lost-election and staff guides are marked done without showing.
			SetItem(GameManager.ELECTION_CURRENCY_ID, 10);
			Assert.False(LoseElectionGuide.instance.GuideStart());
			Assert.False(UpgradePassiveGuide.instance.GuideStart());
			AssertDone("LoseElectionGuide", 1);
			AssertDone("UpgradePassiveGuide", 2);
			Assert.DoesNotContain("LoseElectionGuide Step Started", game.Log);
			Assert.DoesNotContain("UpgradePassiveGuide Step Started", game.Log);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void GuidesResumeAtTheirSavedStepAfterARestart()
	{
		string folder;
		using (GameBoot game = new GameBoot())
		{
			folder = game.Folder;
			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(2);
			game.Rally();
			Open(game, "Cat");
			Assert.Equal(3, GuideManager.instance.CurrentStepIndex());
			game.Run("quit");
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			// Back at the tap-power upgrade, the finger on the Cat tab.
			game.Wait(0.3);
			Assert.Equal(3, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("catButton", Finger());
			Open(game, "Cat");
			game.Do(Live<ActiveSkillCell>().UpgradeButtonClicked);
			game.Wait(0.3);
			Assert.Equal(4, GuideManager.instance.CurrentStepIndex());

			// The upgrade guide quit at its second step starts there again.
			GuideManager.instance.GuideFinish();
			game.Run("call BottomMenu.CloseMenu");
			SetItem("coin", 100);
			Assert.True(UpgradeActiveGuide.instance.GuideStart());
			Open(game, "Cat");
			Assert.Equal(1, UpgradeActiveGuide.instance.CurrentStepIndex());
			game.Run("quit");
			game.Dispose(true);
		}
		using (GameBoot game = new GameBoot(folder))
		{
			game.Wait(0.3);
			Assert.Null(GuideManager.instance.ActiveGuide);
			SetItem("coin", 100);
			Assert.True(UpgradeActiveGuide.instance.GuideStart());
			Assert.Equal("catButton", Finger());
			Assert.Null(Twinkle());
			Assert.Contains("UpgradeActiveGuide Step Started: 1 - UpgradeActive", game.Log);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
