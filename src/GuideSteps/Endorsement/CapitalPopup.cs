using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Endorsement
{
	/// <summary>
	/// After the election that starts this guide, the win's political capital drops in as a gift
	/// and a popup explains what it is for. Done once the popup is closed.
	/// </summary>
	public class CapitalPopup : GuideStep
	{
		private bool closed;

		public override bool Construct()
		{
			closed = false;
			// Wins pay political capital only once this guide is finished, so the win that started
			// it is paid here.
			GameController.instance.PresentElectionWonReward(GameManager.instance.CurrentElectionLevel());
			GameController.instance.GetGenericDialog().ShowDialog("Winning elections earns you Political Capital! Spend it on endorsements from famous cats to boost your campaign for good.", false, delegate(bool okay) {
				closed = true;
			});
			EndorsementGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (!closed) {
				return false;
			}
			EndorsementGuide.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			return true;
		}
	}
}
