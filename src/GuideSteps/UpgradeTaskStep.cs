using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// The finger taps a task's upgrade button in its tab (or the tab button while the tab is not
	/// showing) until that task has gone up by Upgrades() levels.
	/// </summary>
	public abstract class UpgradeTaskStep<TGuide> : TabCellStep<TGuide> where TGuide : GuidedGameplay<TGuide>
	{
		private int targetLevel;

		protected UpgradeTaskStep(InvestmentTab tab) : base(tab, true)
		{
		}

		/// <summary>
		/// How many upgrades the step waits for.
		/// </summary>
		protected virtual int Upgrades()
		{
			return 1;
		}

		/// <summary>
		/// The task the step waits on.
		/// </summary>
		protected abstract Task UpgradedTask();

		protected override void Begin()
		{
			targetLevel = UpgradedTask().Level + Upgrades();
		}

		protected override bool IsDone()
		{
			return UpgradedTask().Level >= targetLevel;
		}
	}
}
