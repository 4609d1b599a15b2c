/*
 * A single-step guide that unlocks after the tutorial has finished and enough elections have been
 * won. It defers to any other guide holding GuideManager.ActiveGuide, writes its own class name
 * there when started and clears it once finished. It logs each step to analytics.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class SupportersGuide : GuidedGameplay<SupportersGuide>
{
	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
	}

	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>()
		{
			new GuideSteps.Supporters.InstantlyComplete(),
		});
	}

	public override bool CanGuideStart()
	{
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null)
		{
			return false;
		}

		var requiredElections = BoostManager.instance.GetConstantValue("supporters_elections_minimum", 0);
		// A configured value of 0 or less falls back to 2 elections won.
		if (requiredElections <= 0)
		{
			requiredElections = 2;
		}
		var electionsWon = InventoryManager.instance.InventoryOfItem(GameManager.ELECTION_CURRENCY_ID);
		return (GuideManager.instance.HasGuideFinished() && electionsWon >= requiredElections);			
	}

	public override bool GuideStart()
	{
		if (base.GuideStart() == false) return false;
		GuideManager.instance.ActiveGuide = GetType().Name;
		return true;
	}

	public override bool CheckIfFinished()
	{
		if (base.CheckIfFinished() == false) return false;
		GuideManager.instance.ActiveGuide = null;
		return true;
	}

	public override void LogCurrentStep()
	{
		// Once the index is past the last step, nothing is logged.
		if (_currentStepIndex >= _steps.Count) return;
		var step = _steps[_currentStepIndex];
		AnalyticsManager.instance.TagEvent("guide-supporters-" + (_currentStepIndex + 1), new Dictionary<string, object>()
		{
			{"step_index", _currentStepIndex + 1},
			{"step_name", step != null ? step.GetType().Name : "Finished"}
		});
	}

	public override void LoadCurrentStep()
	{
		base.LoadCurrentStep();
	}

	public override void Reset()
	{
		base.Reset();
		LoadSteps();
	}
}
