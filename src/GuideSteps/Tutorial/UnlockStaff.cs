namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the cat until the player can pay for the first staff member; then the Staff
	/// tab, where staff are hired, is unlocked.
	/// </summary>
	public class UnlockStaff : UnlockTabStep
	{
		public UnlockStaff() : base(InvestmentTab.Staff)
		{
		}

		protected override Task FirstTask()
		{
			return TaskManager.instance.passiveTasks[0];
		}
	}
}
