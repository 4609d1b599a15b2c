using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger taps the tap-power upgrade button in the Cat tab (or the Cat tab button while the
	/// tab is not showing) until tap power has gone up by Upgrades() levels.
	/// </summary>
	public class UpgradeActiveStep<TGuide> : TabCellStep<TGuide> where TGuide : GuidedGameplay<TGuide>
	{
		private int targetLevel;

		public UpgradeActiveStep() : base(InvestmentTab.Cat, true)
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
			targetLevel = TaskManager.instance.activeTasks[0].Level + Upgrades();
		}

		protected override bool IsDone()
		{
			return TaskManager.instance.activeTasks[0].Level >= targetLevel;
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
