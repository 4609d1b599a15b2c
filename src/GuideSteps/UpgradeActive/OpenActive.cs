namespace GuideSteps.UpgradeActive
{
	/// <summary>
	/// The Cat tab button twinkles with the finger on it. Done once the menu is open on that tab.
	/// </summary>
	public class OpenActive : OpenTabStep<UpgradeActiveGuide>
	{
		public OpenActive() : base(InvestmentTab.Cat)
		{
		}
	}
}
