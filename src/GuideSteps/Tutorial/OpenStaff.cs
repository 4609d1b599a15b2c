namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The Staff tab button twinkles with the finger on it. Done once the menu is open on that tab.
	/// </summary>
	public class OpenStaff : OpenTabStep<GuideManager>
	{
		public OpenStaff() : base(InvestmentTab.Staff)
		{
		}
	}
}
