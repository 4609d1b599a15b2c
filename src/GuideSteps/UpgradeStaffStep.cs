using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger taps the first staff member's buy button in the Staff tab (or the Staff tab
	/// button while the tab is not showing) until that staff member has gone up by Upgrades() levels.
	/// </summary>
	public class UpgradeStaffStep<TGuide> : TabCellStep<TGuide> where TGuide : GuidedGameplay<TGuide>
	{
		private int targetLevel;

		public UpgradeStaffStep() : base(InvestmentTab.Staff, true)
		{
		}

		/// <summary>
		/// How many upgrades the step waits for.
		/// </summary>
		protected virtual int Upgrades()
		{
			return 1;
		}

		protected override void Begin()
		{
			targetLevel = TaskManager.instance.passiveTasks[0].Level + Upgrades();
		}

		protected override bool IsDone()
		{
			return TaskManager.instance.passiveTasks[0].Level >= targetLevel;
		}

		protected override GameObject FindCellButton()
		{
			PassiveTask first = TaskManager.instance.passiveTasks[0];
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
