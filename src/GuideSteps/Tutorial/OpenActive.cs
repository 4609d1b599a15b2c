namespace GuideSteps.Tutorial
{
	/// <summary>
	/// The Cat tab button twinkles with the finger on it. Done once the menu is open on that tab.
	/// </summary>
	public class OpenActive : OpenTabStep<GuideManager>
	{
		public OpenActive() : base(InvestmentTab.Cat)
		{
		}
	}
}
