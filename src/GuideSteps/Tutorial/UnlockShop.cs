using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// Last tutorial step: the Shop tab is unlocked and its button twinkles with the finger on it.
	/// Done once the shop is opened, which finishes the tutorial and shows every tab.
	/// </summary>
	public class UnlockShop : GuideStep
	{
		public override bool Construct()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			menu.UnlockTab(InvestmentTab.Shop);
			GuideManager.instance.AddTwinkle(menu.shopButton.gameObject, Vector4.zero);
			GuideManager.instance.AddFinger(menu.shopButton.gameObject, new Vector3(0, -30, 0), Vector3.zero).ShouldPoint = true;
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (!menu.IsMenuOpen() || menu.tableController.currentTab != InvestmentTab.Shop) {
				return false;
			}
			GuideManager.instance.ShowNextStep();
			// With the tutorial finished every tab is shown.
			menu.Refresh();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveTwinkle();
			GuideManager.instance.RemoveFinger();
			return true;
		}
	}
}
