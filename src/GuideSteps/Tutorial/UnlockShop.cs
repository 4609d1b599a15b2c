namespace GuideSteps.Tutorial
{
	/// <summary>
	/// Last tutorial step: the Shop tab is unlocked and its button twinkles with the finger on it.
	/// Done once the shop is opened, which finishes the tutorial and shows every tab.
	/// </summary>
	public class UnlockShop : OpenTabStep<GuideManager>
	{
		public UnlockShop() : base(InvestmentTab.Shop)
		{
		}

		public override bool Construct()
		{
			GameController.instance.bottomMenu.UnlockTab(InvestmentTab.Shop);
			return base.Construct();
		}

		public override bool Validate()
		{
			if (!base.Validate()) {
				return false;
			}
			// With the tutorial finished every tab is shown.
			GameController.instance.bottomMenu.Refresh();
			return true;
		}
	}
}
