using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger taps the first staff member's buy button in the Staff tab (or the Staff tab
	/// button while the tab is not showing) until that staff member has gone up by Upgrades() levels.
	/// </summary>
	public class UpgradeStaffStep<TGuide> : UpgradeTaskStep<TGuide> where TGuide : GuidedGameplay<TGuide>
	{
		public UpgradeStaffStep() : base(InvestmentTab.Staff)
		{
		}

		protected override Task UpgradedTask()
		{
			return TaskManager.instance.passiveTasks[0];
		}

		protected override GameObject FindCellButton()
		{
			Task first = UpgradedTask();
			InvestmentCell[] cells = Object.FindObjectsOfType<InvestmentCell>();
			for (int i = 0; i < cells.Length; i++) {
				if (cells[i].gameObject.activeInHierarchy && cells[i].task == first) {
					return cells[i].buyPanel.gameObject;
				}
			}
			return null;
		}
	}
}
