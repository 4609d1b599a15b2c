namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the tap-power upgrade button in the Cat tab (or the Cat tab button while the
	/// tab is not showing). Done after one upgrade.
	/// </summary>
	public class UpgradeActive : UpgradeActiveStep<GuideManager>
	{
	}
}
