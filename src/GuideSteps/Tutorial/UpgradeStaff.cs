using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the buy button of the first staff member in the Staff tab (or the Staff tab
	/// button while the tab is not showing). Done once that staff member is hired.
	/// </summary>
	public class UpgradeStaff : GuideStep
	{
		private int startLevel;
		private GameObject target;

		public override bool Construct()
		{
			startLevel = TaskManager.instance.passiveTasks[0].Level;
			target = null;
			PointAtTarget();
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (TaskManager.instance.passiveTasks[0].Level <= startLevel) {
				PointAtTarget();
				return false;
			}
			GuideManager.instance.ShowNextStep();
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
