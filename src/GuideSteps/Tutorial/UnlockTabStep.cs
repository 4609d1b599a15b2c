using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the cat until the player can pay for the first upgrade of the task the step
	/// names; then the tab where that upgrade is bought is unlocked.
	/// </summary>
	public abstract class UnlockTabStep : GuideStep
	{
		private readonly InvestmentTab tab;

		protected UnlockTabStep(InvestmentTab tab)
		{
			this.tab = tab;
		}

		/// <summary>
		/// The task whose first upgrade the player saves up for.
		/// </summary>
		protected abstract Task FirstTask();

		public override bool Construct()
		{
			GuideManager.instance.AddFinger(GameController.instance.cat.gameObject, new Vector3(0, 40, 0), Vector3.zero).ShouldTap = true;
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			Task task = FirstTask();
			if (InventoryManager.instance.InventoryOfItem(task.baseCostCurrency) < task.CostForNextUpgrades(1)) {
				return false;
			}
			GameController.instance.bottomMenu.UnlockTab(tab);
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
