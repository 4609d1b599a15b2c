namespace GuideSteps.Endorsement
{
	/// <summary>
	/// The Endorsements tab button twinkles with the finger on it. Done once the menu is open on
	/// that tab.
	/// </summary>
	public class OpenEndorsements : OpenTabStep<EndorsementGuide>
	{
		public OpenEndorsements() : base(InvestmentTab.Endorsements)
		{
		}
	}
}
