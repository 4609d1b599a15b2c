namespace GuideSteps.UpgradePassive
{
	/// <summary>
	/// The Staff tab button twinkles with the finger on it. Done once the menu is open on that tab.
	/// </summary>
	public class OpenStaff : OpenTabStep<UpgradePassiveGuide>
	{
		public OpenStaff() : base(InvestmentTab.Staff)
		{
		}
	}
}
