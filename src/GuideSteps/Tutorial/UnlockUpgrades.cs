using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the cat until the player can pay for the first tap-power upgrade; then the
	/// Cat tab, where that upgrade is bought, is unlocked.
	/// </summary>
	public class UnlockUpgrades : GuideStep
	{
		public override bool Construct()
		{
			GuideManager.instance.AddFinger(GameController.instance.cat.gameObject, new Vector3(0, 40, 0), Vector3.zero).ShouldTap = true;
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			ActiveTask task = TaskManager.instance.activeTasks[0];
			if (InventoryManager.instance.InventoryOfItem(task.baseCostCurrency) < task.CostForNextUpgrades(1)) {
				return false;
			}
			GameController.instance.bottomMenu.UnlockTab(InvestmentTab.Cat);
			GuideManager.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveFinger();
			return true;
		}
	}
}
