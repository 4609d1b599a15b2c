using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Endorsement
{
	/// <summary>
	/// The finger points at the new-endorsement button in the Endorsements tab (or at the tab
	/// button while the tab is not showing). Done once an endorsement has been bought.
	/// </summary>
	public class BuyEndorsement : GuideStep
	{
		private int startOwned;
		private GameObject target;

		public override bool Construct()
		{
			startOwned = PrestigeItemManager.instance.GetOwnedPrestigeItems().Count;
			target = null;
			PointAtTarget();
			EndorsementGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (PrestigeItemManager.instance.GetOwnedPrestigeItems().Count <= startOwned) {
				PointAtTarget();
				return false;
			}
			EndorsementGuide.instance.ShowNextStep();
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
				BuyEndorsementCell[] cells = Object.FindObjectsOfType<BuyEndorsementCell>();
				for (int i = 0; i < cells.Length; i++) {
					if (cells[i].gameObject.activeInHierarchy) {
						return cells[i].buyButton.gameObject;
					}
				}
			}
			return menu.endorsementButton.gameObject;
		}
	}
}
