using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Prestige
{
	/// <summary>
	/// The finger points at the retire button at the top of the Endorsements tab (or at the tab
	/// button while the tab is not showing). Done once the retirement dialog is open.
	/// </summary>
	public class OpenPrestige : GuideStep
	{
		private GameObject target;

		public override bool Construct()
		{
			target = null;
			PointAtTarget();
			PrestigeGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			// The dialog registers itself while it is shown; a destroyed one compares equal to null.
			PrestigeDialog dialog = GuideManager.instance.ComponentForKey("PrestigeDialog") as PrestigeDialog;
			if (dialog == null) {
				PointAtTarget();
				return false;
			}
			PrestigeGuide.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveFinger();
			target = null;
			return true;
		}

		private void PointAtTarget()
		{
			GameObject newTarget = FindTarget();
			if (newTarget == target) {
				return;
			}
			target = newTarget;
			GuideManager.instance.AddFinger(target, new Vector3(0, -30, 0), Vector3.zero).ShouldPoint = true;
		}

		private GameObject FindTarget()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (menu.IsMenuOpen() && menu.tableController.currentTab == InvestmentTab.Endorsements) {
				RetireCell[] cells = Object.FindObjectsOfType<RetireCell>();
				for (int i = 0; i < cells.Length; i++) {
					if (cells[i].gameObject.activeInHierarchy) {
						return cells[i].retireButton.gameObject;
					}
				}
			}
			return menu.endorsementButton.gameObject;
		}
	}
}
