using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger taps the tap-power upgrade button in the Cat tab (or the Cat tab button while the
	/// tab is not showing) until tap power has gone up by Upgrades() levels.
	/// </summary>
	public class UpgradeActiveStep<TGuide> : UpgradeTaskStep<TGuide> where TGuide : GuidedGameplay<TGuide>
	{
		public UpgradeActiveStep() : base(InvestmentTab.Cat)
		{
		}

		protected override Task UpgradedTask()
		{
			return TaskManager.instance.activeTasks[0];
		}

		protected override GameObject FindCellButton()
		{
			ActiveSkillCell[] cells = Object.FindObjectsOfType<ActiveSkillCell>();
			for (int i = 0; i < cells.Length; i++) {
				if (cells[i].gameObject.activeInHierarchy) {
					return cells[i].skillUpgradeButton.gameObject;
				}
			}
			return null;
		}
	}
}
