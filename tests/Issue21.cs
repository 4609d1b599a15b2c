// Issue 21: the guides. The tutorial from the cat to the shop, then the upgrade, supporters, lost-election,
// endorsement and prestige guides, each showing its finger or twinkle, waiting for the player and moving on;
// then the rules they rest on: start conditions, the shared guide slot, resuming at the saved step.
using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class Issue21
{
	static double Item(string id) { return InventoryManager.instance.InventoryOfItem(id); }

	// Where the finger points (its parent's name), or null while it is hidden.
	static string Finger()
	{
		GuideFinger finger = GuideManager.instance.Finger;
		return finger != null && finger.gameObject.activeSelf ? finger.transform.parent.name : null;
	}

	static string Twinkle()
	{
		GameObject twinkle = GuideManager.instance.Twinkle;
		return twinkle != null && twinkle.activeSelf ? twinkle.transform.parent.name : null;
	}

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

	// Fills a town of the first office (25 votes at a vote a tap); the town change ends the transition.
	static void Rally(GameBoot game)
	{
		Tap(game, 26);
		game.Wait(2.5);
	}

	static T Live<T>() where T : Behaviour
	{
		return Array.Find(Object.FindObjectsOfType<T>(), c => c.isActiveAndEnabled);
	}

	// A new player past the tutorial (the cat made, the tutorial marked done) with the named guides done too.
	static GameBoot PastTutorial(params Action[] finish)
	{
		GameBoot game = new GameBoot();
		game.Run("call SelectCatWidget.StartClicked");
		game.Wait(1.5);
		GuideManager.instance.GuideFinish();
		foreach (Action f in finish)
			f();
		return game;
	}

	// Wins the running-for office: the election starts with half the voters and 95% wins at once.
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
			// Step 1: the candidate picker is open with the finger on its start button.
			Assert.Equal("GuideManager", GuideManager.instance.ActiveGuide);
			Assert.Equal("true", game.Run("get SelectCatWidget.gameObject.activeSelf"));
			Assert.Equal("startButton", Finger());
			Assert.Equal("false", game.Run("get BottomMenu.catButton.gameObject.activeSelf"));
			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(2);
			// Step 2: the finger taps the cat until the town's cash pays the first tap-power upgrade.
			Assert.Equal(1, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("cat", Finger());
			Tap(game, 10);
			game.Wait(2);
			Assert.Equal(1, GuideManager.instance.CurrentStepIndex());
			Tap(game, 16);
			game.Wait(2.5);
			// Step 3: the Cat tab is unlocked and twinkles. A tap on another tab (Shop is locked, so the
			// drawer closes again on Cat) keeps the step.
			Assert.Equal(2, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("true", game.Run("get BottomMenu.catButton.gameObject.activeSelf"));
			Assert.Equal("catButton", Twinkle());
			Assert.Equal("catButton", Finger());
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.3);
			// Step 4: the finger moves to the upgrade button; the twinkle is gone. Closing the drawer by
			// mistake puts the finger back on the tab.
			Assert.Equal(3, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("skillUpgradeButton", Finger());
			Assert.Null(Twinkle());
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.3);
			Assert.Equal(3, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("catButton", Finger());
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.3);
			Assert.Equal("skillUpgradeButton", Finger());
			game.Do(Live<ActiveSkillCell>().UpgradeButtonClicked);
			game.Wait(0.3);
			// Step 5: the finger taps the cat again until the intern (10) is affordable.
			Assert.Equal(4, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("cat", Finger());
			Assert.Equal("false", game.Run("get BottomMenu.staffTableButton.gameObject.activeSelf"));
			game.Run("call BottomMenu.CloseMenu");
			Rally(game);
			// Step 6: the Staff tab is unlocked and twinkles; the Cat tab does not do.
			Assert.Equal(5, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("staffTableButton", Twinkle());
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.3);
			Assert.Equal(5, GuideManager.instance.CurrentStepIndex());
			game.Run("call BottomMenu.TabClicked Staff");
			game.Wait(0.3);
			// Step 7: the finger on the intern's buy button.
			Assert.Equal(6, GuideManager.instance.CurrentStepIndex());
			InvestmentCell intern = Array.Find(Object.FindObjectsOfType<InvestmentCell>(), c => c.isActiveAndEnabled && c.task.identifier == "intern");
			Assert.Equal("buyPanel", Finger());
			Assert.Same(intern.buyPanel.transform, GuideManager.instance.Finger.transform.parent);
			game.Do(intern.BuyButtonClicked);
			game.Wait(0.3);
			// Step 8: the Shop tab is unlocked and twinkles; opening it ends the tutorial and shows every tab.
			Assert.Equal(7, GuideManager.instance.CurrentStepIndex());
			Assert.Equal("shopButton", Twinkle());
			Assert.Equal("false", game.Run("get BottomMenu.endorsementButton.gameObject.activeSelf"));
			game.Run("call BottomMenu.TabClicked Shop");
			game.Wait(0.3);
			Assert.True(GuideManager.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Null(Finger());
			Assert.Null(Twinkle());
			Assert.Equal("true", game.Run("get BottomMenu.endorsementButton.gameObject.activeSelf"));
			Assert.Equal(8, PlayerPrefs.GetInt("TutorialStep"));
			Assert.Contains("GuideManager Guide Finished: 8 Total Steps", game.Log);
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
			Assert.Equal("true", again.Run("get BottomMenu.shopButton.gameObject.activeSelf"));
			Assert.DoesNotContain("Exception:", again.Log);
		}
	}

	[Fact]
	public void UpgradeGuidesLeadToFourTapPowerThenFourStaffUpgradesOnceTheCashIsThere()
	{
		using (GameBoot game = PastTutorial())
		{
			// Cash for four tap-power upgrades: the guide starts at the next town change.
			InventoryManager.instance.ChangeInventory("coin", 20);
			Rally(game);
			Assert.Equal("UpgradeActiveGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal("catButton", Twinkle());
			Assert.Equal("catButton", Finger());
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.3);
			Assert.Equal(1, UpgradeActiveGuide.instance.CurrentStepIndex());
			Assert.Equal("skillUpgradeButton", Finger());
			Assert.Null(Twinkle());
			ActiveSkillCell cell = Live<ActiveSkillCell>();
			for (int i = 0; i < 3; i++)
				game.Do(cell.UpgradeButtonClicked);
			game.Wait(0.3);
			Assert.Equal(1, UpgradeActiveGuide.instance.CurrentStepIndex());
			game.Do(cell.UpgradeButtonClicked);
			game.Wait(0.3);
			Assert.Equal(5, TaskManager.instance.activeTasks[0].Level);
			Assert.True(UpgradeActiveGuide.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Null(Finger());

			// Then the staff guide, once the cash covers four intern levels.
			game.Run("call BottomMenu.CloseMenu");
			InventoryManager.instance.ChangeInventory("coin", 60 - Item("coin"));
			Rally(game);
			Assert.Equal("UpgradePassiveGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal("staffTableButton", Twinkle());
			game.Run("call BottomMenu.TabClicked Staff");
			game.Wait(0.3);
			InvestmentCell intern = Array.Find(Object.FindObjectsOfType<InvestmentCell>(), c => c.isActiveAndEnabled && c.task.identifier == "intern");
			Assert.Same(intern.buyPanel.transform, GuideManager.instance.Finger.transform.parent);
			for (int i = 0; i < 4; i++)
				game.Do(intern.BuyButtonClicked);
			game.Wait(0.3);
			Assert.Equal(4, intern.task.Level);
			Assert.True(UpgradePassiveGuide.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Null(Finger());
			Assert.Equal(2, PlayerPrefs.GetInt("UpgradePassiveGuideStep"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void LostElectionGuidePointsAtTheElectionButtonAndSupportersGuideEndsAtOnceAtTheSecondWin()
	{
		using (GameBoot game = PastTutorial(UpgradeActiveGuide.instance.GuideFinish, UpgradePassiveGuide.instance.GuideFinish))
		{
			// An election is withdrawn from; with 2 votes a tap (8 a second) against the opponent's 5, the next town
			// change shows the finger tapping the election button.
			game.Run("call TaskManager.SetStateOfTask tap 2 0");
			game.Do(GameManager.instance.BeginElection);
			game.Wait(0.7);
			game.Run("call ElectionButton.button.onClick.Invoke");
			game.Wait(0.1);
			Assert.Null(GuideManager.instance.ActiveGuide);
			Tap(game, 13);
			game.Wait(2.5);
			Assert.Equal("LoseElectionGuide", GuideManager.instance.ActiveGuide);
			Assert.Same(GameController.instance.startElectionButton.button.transform, GuideManager.instance.Finger.transform.parent);
			Assert.True(GuideManager.instance.Finger.ShouldTap);
			System.Threading.Thread.Sleep(650);
			game.Run("call ElectionButton.button.onClick.Invoke");
			game.Wait(0.3);
			Assert.True(GameManager.instance.IsElectionActive());
			Assert.True(LoseElectionGuide.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Null(Finger());
			InventoryManager.instance.ChangeInventory("votes", 45);
			game.Wait(3);

			// The first win leaves the supporters guide waiting; after the second the political-spot icon starts it
			// and its one step ends at once, which lets the daily rewards show.
			game.Wait(1.1);
			Assert.False(SupportersGuide.instance.HasGuideFinished());
			Assert.Equal("false", game.Run("get GameController.politicalSpotIcon.gameObject.activeSelf"));
			WinElection(game);
			game.Wait(1.1);
			Assert.True(SupportersGuide.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Equal("true", game.Run("get GameController.politicalSpotIcon.gameObject.activeSelf"));
			Assert.Contains("SupportersGuide Step Started: 0 - InstantlyComplete", game.Log);
			Assert.Equal(1, PlayerPrefs.GetInt("SupportersGuideStep"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void EndorsementGuidePaysTheThirdWinsCapitalAndLeadsToTheFirstEndorsement()
	{
		using (GameBoot game = PastTutorial(UpgradeActiveGuide.instance.GuideFinish, UpgradePassiveGuide.instance.GuideFinish, LoseElectionGuide.instance.GuideFinish))
		{
			// The first two wins pay no political capital while the guide is not done.
			WinElection(game);
			WinElection(game);
			Assert.Equal(0, Item("political_capital"));
			Assert.Null(GuideManager.instance.ActiveGuide);
			WinElection(game);
			// The third win (City Council, 40 capital, enough for any first endorsement) starts it: the capital comes as a gift and a popup explains it.
			Assert.Equal("EndorsementGuide", GuideManager.instance.ActiveGuide);
			Assert.Equal(40, Item("political_capital"));
			GenericDialog popup = Live<GenericDialog>();
			Assert.StartsWith("Winning elections earns you Political Capital!", popup.label.text);
			Assert.Equal(0, EndorsementGuide.instance.CurrentStepIndex());
			game.Do(popup.OkButtonClicked);
			game.Wait(0.3);
			Assert.Equal("endorsementButton", Twinkle());
			Assert.Equal("endorsementButton", Finger());
			game.Run("call BottomMenu.TabClicked Endorsements");
			game.Wait(0.3);
			BuyEndorsementCell buy = Live<BuyEndorsementCell>();
			Assert.Same(buy.buyButton.transform, GuideManager.instance.Finger.transform.parent);
			Assert.Null(Twinkle());
			// Closing the drawer by mistake moves the finger back to the tab.
			game.Run("call BottomMenu.CloseMenu");
			game.Wait(0.3);
			Assert.Equal("endorsementButton", Finger());
			game.Run("call BottomMenu.TabClicked Endorsements");
			game.Wait(0.3);
			buy = Live<BuyEndorsementCell>();
			Assert.Same(buy.buyButton.transform, GuideManager.instance.Finger.transform.parent);
			game.Do(buy.BuyButtonClicked);
			game.Wait(0.3);
			Assert.Equal(2, EndorsementGuide.instance.CurrentStepIndex());
			game.Do(Live<NewEndorsementDialog>().Accept);
			game.Wait(0.3);
			Assert.Single(PrestigeItemManager.instance.GetOwnedPrestigeItems());
			Assert.True(EndorsementGuide.instance.HasGuideFinished());
			Assert.Null(GuideManager.instance.ActiveGuide);
			Assert.Null(Finger());
			Assert.Equal(3, PlayerPrefs.GetInt("EndorsementGuideStep"));

			// From now on every win pays its capital.
			double capital = Item("political_capital");
			game.Run("call BottomMenu.CloseMenu");
			WinElection(game);
			Assert.Equal(capital + GameManager.instance.CurrentElectionLevel().victoryPrestigeTokenGain, Item("political_capital"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
