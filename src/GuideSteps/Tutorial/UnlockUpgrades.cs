namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the cat until the player can pay for the first tap-power upgrade; then the
	/// Cat tab, where that upgrade is bought, is unlocked.
	/// </summary>
	public class UnlockUpgrades : UnlockTabStep
	{
		public UnlockUpgrades() : base(InvestmentTab.Cat)
		{
		}

		protected override Task FirstTask()
		{
			return TaskManager.instance.activeTasks[0];
		}
	}
}
