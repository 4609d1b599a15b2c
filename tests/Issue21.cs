using System;
using Xunit;
using Xunit.Abstractions;
using Object = UnityEngine.Object;

public class Issue21
{
	readonly ITestOutputHelper output;
	public Issue21(ITestOutputHelper output) { this.output = output; }

	static double Item(string id) { return InventoryManager.instance.InventoryOfItem(id); }

	static void Tap(GameBoot game, int times = 1)
	{
		for (int i = 0; i < times; i++)
		{
			game.Run("call GameController.ClickDown");
			game.Run("call GameController.Click 300,600");
			game.Run("call GameController.ClickUp");
			game.Wait(0.05);
		}
	}

	static T Cell<T>(Func<T, bool> match) where T : Object
	{
		return Array.Find(Object.FindObjectsOfType<T>(), c => match(c));
	}

	[Fact]
	public void Explore()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Do(GuideManager.instance.GuideFinish);
			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(2);
			InventoryManager.instance.ChangeInventory("coin", 30);
			Tap(game, 26); game.Wait(2.5);
			output.WriteLine("active=" + GuideManager.instance.ActiveGuide + " ua=" + UpgradeActiveGuide.instance.CurrentStepIndex());
			output.WriteLine(game.Run("get GuideManager.Finger.transform.parent.name") + " " + game.Run("get GuideManager.Twinkle.activeSelf"));
			game.Run("call BottomMenu.TabClicked Cat");
			game.Wait(0.5);
			ActiveSkillCell cell = Cell<ActiveSkillCell>(c => c.isActiveAndEnabled);
			output.WriteLine(game.Run("get GuideManager.Finger.transform.parent.name") + " " + game.Run("get GuideManager.Twinkle.activeSelf"));
			for (int i = 0; i < 4; i++) { game.Do(cell.UpgradeButtonClicked); game.Wait(0.3); output.WriteLine("lvl " + TaskManager.instance.activeTasks[0].Level + " " + UpgradeActiveGuide.instance.CurrentStepIndex()); }
			output.WriteLine("active=" + GuideManager.instance.ActiveGuide + " fin=" + UpgradeActiveGuide.instance.HasGuideFinished());
			int i0 = game.Log.IndexOf("ready");
			output.WriteLine(game.Log.Substring(i0));
		}
	}
}
