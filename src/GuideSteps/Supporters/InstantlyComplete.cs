using IdleEngine.Guides;

namespace GuideSteps.Supporters
{
	/// <summary>
	/// The supporters guide only marks that the political-spot icon has been shown (which unlocks
	/// daily rewards and friends), so its single step completes straight away.
	/// </summary>
	public class InstantlyComplete : GuideStep
	{
		public override bool Construct()
		{
			// Completed on the next check rather than inside its own start, so the guide has taken
			// and can release the shared guide slot.
			SupportersGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			SupportersGuide.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			return true;
		}
	}
}
