using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.LoseElection
{
	/// <summary>
	/// After a lost election, once the campaign has grown strong enough to win, the finger points
	/// at the election button. Done once an election is running.
	/// </summary>
	public class HoldElection : GuideStep
	{
		private bool pointing;

		public override bool Construct()
		{
			pointing = false;
			PointAtButton();
			LoseElectionGuide.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (!GameManager.instance.IsElectionActive()) {
				PointAtButton();
				return false;
			}
			LoseElectionGuide.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveFinger();
			pointing = false;
			return true;
		}

		/// <summary>
		/// The button is hidden while a town transition runs, so the finger waits for it.
		/// </summary>
		private void PointAtButton()
		{
			ElectionButton electionButton = GameController.instance.startElectionButton;
			bool visible = electionButton.gameObject.activeInHierarchy;
			if (visible && !pointing) {
				GuideManager.instance.AddFinger(electionButton.button.gameObject, new Vector3(0, -30, 0), Vector3.zero).ShouldTap = true;
			} else if (!visible && pointing) {
				GuideManager.instance.RemoveFinger();
			}
			pointing = visible;
		}
	}
}
