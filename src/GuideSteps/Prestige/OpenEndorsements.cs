using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Prestige
{
	/// <summary>
	/// The Endorsements tab button twinkles with the finger on it. Done once the menu is open on
	/// that tab.
	/// </summary>
	public class OpenEndorsements : GuideStep
	{
		public override bool Construct()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			GuideManager.instance.AddTwinkle(menu.endorsementButton.gameObject, Vector4.zero);
			GuideManager.instance.AddFinger(menu.endorsementButton.gameObject, new Vector3(0, -30, 0), Vector3.zero).ShouldPoint = true;
			PrestigeGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (!menu.IsMenuOpen() || menu.tableController.currentTab != InvestmentTab.Endorsements) {
				return false;
			}
			PrestigeGuide.instance.ShowNextStep();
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
