namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the buy button of the first staff member in the Staff tab (or the Staff tab
	/// button while the tab is not showing). Done once that staff member is hired.
	/// </summary>
	public class UpgradeStaff : UpgradeStaffStep<GuideManager>
	{
	}
}
