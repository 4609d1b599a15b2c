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
}
