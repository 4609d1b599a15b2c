using UnityEngine;
using IdleEngine.Guides;

namespace GuideSteps.Tutorial
{
	/// <summary>
	/// First tutorial step: the candidate picker opens so the player can choose a cat, a name and
	/// a slogan; the finger points at the start button. Done once the picker has closed.
	/// </summary>
	public class CreateCat : GuideStep
	{
		public override bool Construct()
		{
			SelectCatWidget widget = GameController.instance.selectCatWidget;
			widget.gameObject.SetActive(true);
			GuideManager.instance.AddFinger(widget.startButton.gameObject, new Vector3(0, -30, 0), Vector3.zero).ShouldPoint = true;
			// Checked from the next moment on, so the step never completes inside its own start.
			GuideManager.instance.Invoke("ValidateCurrentStep", 0.1f);
			return true;
		}

		public override bool Validate()
		{
			if (GameController.instance.selectCatWidget.gameObject.activeSelf) {
				return false;
			}
			GuideManager.instance.ShowNextStep();
			return true;
		}

		public override bool Teardown()
		{
			GuideManager.instance.RemoveFinger();
			return true;
		}
	}
}
