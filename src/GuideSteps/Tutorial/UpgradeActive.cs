using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The finger taps the tap-power upgrade button in the Cat tab (or the Cat tab button while the
	/// tab is not showing). Done after one upgrade.
	/// </summary>
	public class UpgradeActive : GuideStep
	{
		private int startLevel;
		private GameObject target;

		public override bool Construct()
		{
			startLevel = TaskManager.instance.activeTasks[0].Level;
			target = null;
			PointAtTarget();
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (TaskManager.instance.activeTasks[0].Level <= startLevel) {
				// The table may have been closed or rebuilt since the last check.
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
			if (menu.IsMenuOpen() && menu.tableController.currentTab == InvestmentTab.Cat) {
				ActiveSkillCell[] cells = Object.FindObjectsOfType<ActiveSkillCell>();
				for (int i = 0; i < cells.Length; i++) {
					if (cells[i].gameObject.activeInHierarchy) {
						return cells[i].skillUpgradeButton.gameObject;
					}
				}
			}
			return menu.catButton.gameObject;
		}
	}
}
