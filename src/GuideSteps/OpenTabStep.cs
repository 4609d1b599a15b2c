using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps
{
	/// <summary>
	/// A tab button twinkles with the finger on it. Done once the menu is open on that tab.
	/// TGuide is the guide the step belongs to: it checks the step and moves on to the next.
	/// </summary>
	public class OpenTabStep<TGuide> : GuideStep where TGuide : GuidedGameplay<TGuide>
	{
		private readonly InvestmentTab tab;

		public OpenTabStep(InvestmentTab tab)
		{
			this.tab = tab;
		}

		public override bool Construct()
		{
			GameObject button = GameController.instance.bottomMenu.ButtonForTab(tab).gameObject;
			GuideManager.instance.AddTwinkle(button, Vector4.zero);
			GuideManager.instance.AddFinger(button, new Vector3(0, -30, 0), Vector3.zero).ShouldPoint = true;
			Singleton<TGuide>.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			BottomMenu menu = GameController.instance.bottomMenu;
			if (!menu.IsMenuOpen() || menu.tableController.currentTab != tab) {
				return false;
			}
			Singleton<TGuide>.instance.ShowNextStep();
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
