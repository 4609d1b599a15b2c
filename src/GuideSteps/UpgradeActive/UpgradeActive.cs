using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.UpgradeActive
{
	/// <summary>
	/// The finger keeps tapping the tap-power upgrade button in the Cat tab (or the Cat tab button
	/// while the tab is not showing) until tap power has gone up by the guide's target: the
	/// upgrades the player could already afford when the guide started.
	/// </summary>
	public class UpgradeActive : GuideStep
	{
		private int targetLevel;
		private GameObject target;

		public override bool Construct()
		{
			// The guide starts when coins cover TargetUpgradeLevel - 1 upgrades.
			int upgrades = Mathf.Max(1, UpgradeActiveGuide.instance.TargetUpgradeLevel - 1);
			targetLevel = TaskManager.instance.activeTasks[0].Level + upgrades;
			target = null;
			PointAtTarget();
			UpgradeActiveGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (TaskManager.instance.activeTasks[0].Level < targetLevel) {
				PointAtTarget();
				return false;
			}
			UpgradeActiveGuide.instance.ShowNextStep();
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
