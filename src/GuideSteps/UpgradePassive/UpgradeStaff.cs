using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.UpgradePassive
{
	/// <summary>
	/// The finger keeps tapping the first staff member's buy button in the Staff tab (or the Staff
	/// tab button while the tab is not showing) until that staff member has gone up by the guide's
	/// target: the upgrades the player could already afford when the guide started.
	/// </summary>
	public class UpgradeStaff : GuideStep
	{
		private int targetLevel;
		private GameObject target;

		public override bool Construct()
		{
			// The guide starts when coins cover TargetUpgradeLevel - 1 upgrades.
			int upgrades = Mathf.Max(1, UpgradePassiveGuide.instance.TargetUpgradeLevel - 1);
			targetLevel = TaskManager.instance.passiveTasks[0].Level + upgrades;
			target = null;
			PointAtTarget();
			UpgradePassiveGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (TaskManager.instance.passiveTasks[0].Level < targetLevel) {
				PointAtTarget();
				return false;
			}
			UpgradePassiveGuide.instance.ShowNextStep();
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
			GuideManager.instance.AddFinger(target, new Vector3(0, -30, 0), Vector3.zero).ShouldTap = true;
		}

		private GameObject FindTarget()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (menu.IsMenuOpen() && menu.tableController.currentTab == InvestmentTab.Staff) {
				PassiveTask first = TaskManager.instance.passiveTasks[0];
				InvestmentCell[] cells = Object.FindObjectsOfType<InvestmentCell>();
				for (int i = 0; i < cells.Length; i++) {
					if (cells[i].gameObject.activeInHierarchy && cells[i].task == first) {
						return cells[i].buyPanel.gameObject;
					}
				}
			}
			return menu.staffTableButton.gameObject;
		}
	}
}
