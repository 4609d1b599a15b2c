using UnityEngine;

namespace GuideSteps.UpgradeActive
{
	/// <summary>
	/// The finger keeps tapping the tap-power upgrade button in the Cat tab (or the Cat tab button
	/// while the tab is not showing) until tap power has gone up by the guide's target: the
	/// upgrades the player could already afford when the guide started.
	/// </summary>
	public class UpgradeActive : UpgradeActiveStep<UpgradeActiveGuide>
	{
		protected override int Upgrades()
		{
			// The guide starts when coins cover TargetUpgradeLevel - 1 upgrades.
			return Mathf.Max(1, UpgradeActiveGuide.instance.TargetUpgradeLevel - 1);
		}
	}
}
