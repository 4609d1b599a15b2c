// Debug and legacy components no game scene holds, placed in the running game with the host's add as a developer
// would: the debug console's commands, the frame-rate overlay, the TimeWarp self-test, the early main view with its tap
// button and staff table, the UUnit runner and shake detection; and the layer masks.
using System;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class DebugToolsTests
{
	[Fact]
	public void ConsoleVersionPrintsTheFullVersionAndQuitEndsTheApp()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add ConsoleHelper");
			game.Run("console Version");
			Assert.Contains(AppInfo.fullVersion + "\n", game.Log.Replace("\r", ""));

			game.Run("console Quit");
			game.Wait(0.1);
			Assert.True(game.Host.Quitting);
			Assert.Contains("SAVED local data", game.Log.Substring(game.Log.LastIndexOf(AppInfo.fullVersion)));
		}
	}

	[Fact]
	public void FpsOverlayTracksFrameTimeAfterASecond()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add FPSDisplay");
			game.Wait(1);
			// The overlay's text is formatted from this smoothed frame time: 30 frames toward 1/30 s.
			float ms = float.Parse(game.Run("get FPSDisplay.deltaTime"), System.Globalization.CultureInfo.InvariantCulture) * 1000f;
			Assert.InRange(ms, 31.5f, 32.5f);
			Assert.DoesNotContain("at FPSDisplay.", game.Log);
		}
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
	public void EarlyMainViewShowsTheMoneyUpgradesWhenAffordableHiresRefreshesAndRetires()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add MainViewController");
			game.Wait(0.1);
			MainViewController view = Object.FindObjectOfType<MainViewController>();
			Task tap = view.activeTaskButton.task;
			Assert.Same(TaskManager.instance.activeTasks[0], tap);
			Assert.Equal("0", view.lblAmount.text);
			Assert.Equal("+0 votes / sec", view.lblVotesPerSec.text);
			Assert.Equal("Prestige Currency: 0", view.lblPrestigeCurrency.text);
			string upgrade = "Upgrade to Lvl 1 [" + tap.GetNextCost() + "]";
			Assert.Equal(upgrade, Label(view.upgradeButton));

			// The tap button pays its task's votes; the upgrade is locked and refused without the cash.
			game.Do(view.activeTaskButton.TaskButtonClicked);
			game.Do(view.activeTaskButton.TaskButtonClicked);
			game.Wait(0.1);
			Assert.Equal("2", view.lblVotes.text);
			Assert.Equal(tap.displayName + " Lvl 1", view.activeTaskButton.label.text);
			Assert.False(view.upgradeButton.interactable);
			view.upgradeButton.onClick.Invoke();
			Assert.Equal(1, tap.Level);

			double cost = tap.GetNextCost();
			InventoryManager.instance.ChangeInventory("coin", cost + 10);
			game.Wait(0.1);
			Assert.Equal((cost + 10).ToString(), view.lblAmount.text);
			Assert.True(view.upgradeButton.interactable);
			view.upgradeButton.onClick.Invoke();
			Assert.Equal(2, tap.Level);
			Assert.Equal(10, Item("coin"));
			Assert.Equal("Upgrade to Lvl 2 [" + tap.GetNextCost() + "]", Label(view.upgradeButton));

			// The staff table lists every staff member; hiring from it raises the rate (a task manager listener).
			Tacticsoft.TableView table = view.passiveTaskTVC.TaskTableView;
			InvestmentCell intern = (InvestmentCell)table.GetCellAtRow(0);
			Assert.Equal(TaskManager.instance.passiveTasks.Count, table.GetComponentsInChildren<InvestmentCell>().Length);
			Assert.Equal("intern", intern.task.identifier);
			game.Do(intern.BuyButtonClicked);
			Assert.Equal(1, intern.task.Level);
			Assert.Equal("+0.5 votes / sec", view.lblVotesPerSec.text);

			// A load (a save state listener) rebuilds the table from the loaded game.
			SaveManager.instance.SaveGame();
			InventoryManager.instance.ChangeInventory("coin", intern.task.GetCost());
			game.Do(intern.BuyButtonClicked);
			game.Wait(0.1);
			Assert.Equal("2", intern.levelLabel.text);
			SaveManager.instance.LoadGame(NewSave(), null);
			game.Wait(0.2);
			Assert.Equal("1", ((InvestmentCell)table.GetCellAtRow(0)).levelLabel.text);

			// Retiring pays the session's political capital and starts over.
			InventoryManager.instance.ChangeInventory("coin", 1000);
			double capital = GameManager.instance.GainablePrestigeCurrency();
			Assert.True(capital > 0);
			view.prestigeButton.onClick.Invoke();
			Assert.Equal("Prestige Currency: " + capital, view.lblPrestigeCurrency.text);
			Assert.Equal("0", view.lblAmount.text);
			Assert.Equal(1, tap.Level);
			Assert.Equal("+0 votes / sec", view.lblVotesPerSec.text);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void UUnitRunnerReportsAnEmptyRunAndRemovesItself()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add UnityIncrementalTestRunner");
			game.Wait(0.1);
			Assert.Contains("0 tests run, 0 passed, 0 failed", game.Log);
			Assert.Equal("(none)", game.Run("list UnityIncrementalTestRunner"));
		}
	}

	[Fact]
	public void AShakeRaisesOnShakeAndStillnessDoesNot()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("add ShakeDetection");
			int shakes = 0;
			Object.FindObjectOfType<ShakeDetection>().OnShake.AddListener(() => shakes++);
			game.Wait(0.5);
			Assert.Equal(0, shakes);
			game.Run("shake");
			game.Wait(0.1);
			Assert.Equal(1, shakes);
		}
	}

	[Fact]
	public void LayerMasksSetTheListedBitsOrAllOthers()
	{
		Assert.Equal(0x120, Layers.onlyIncluding(Layers.UI, Layers.BACKGROUND));
		Assert.Equal(~0x120, Layers.everythingBut(5, 8));
	}
}
