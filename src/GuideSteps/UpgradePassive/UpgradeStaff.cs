using UnityEngine;

namespace GuideSteps.UpgradePassive
{
	/// <summary>
	/// The finger keeps tapping the first staff member's buy button in the Staff tab (or the Staff
	/// tab button while the tab is not showing) until that staff member has gone up by the guide's
	/// target: the upgrades the player could already afford when the guide started.
	/// </summary>
	public class UpgradeStaff : UpgradeStaffStep<UpgradePassiveGuide>
	{
		protected override int Upgrades()
		{
			// The guide starts when coins cover TargetUpgradeLevel - 1 upgrades.
			return Mathf.Max(1, UpgradePassiveGuide.instance.TargetUpgradeLevel - 1);
		}
	}
}
