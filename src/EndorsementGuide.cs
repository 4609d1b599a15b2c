/*
 * A three-step guide that leads the player to buy an endorsement. It can start only after the
 * tutorial in GuideManager has finished and enough elections have been won. While it runs it holds
 * GuideManager.ActiveGuide so that other guides wait, and it releases that field once it has
 * finished.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class EndorsementGuide : GuidedGameplay<EndorsementGuide>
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
			new GuideSteps.Endorsement.CapitalPopup(),
			new GuideSteps.Endorsement.OpenEndorsements(),
			new GuideSteps.Endorsement.BuyEndorsement()
		});
	}

	public override bool CanGuideStart()
	{
		// Another guide holding ActiveGuide blocks this one, unless this one has already finished.
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null)
		{
			return false;
		}

		var electionThreshold = BoostManager.instance.GetConstantValue("endorsements_guide_election_threshold", 0);
		// A configured value of 0 or less falls back to 8 elections won.
		if (electionThreshold <= 0)
		{
			electionThreshold = 8;
		}
		var electionsWon = InventoryManager.instance.InventoryOfItem(GameManager.ELECTION_CURRENCY_ID);
		return (GuideManager.instance.HasGuideFinished() && electionsWon >= electionThreshold);	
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
		if (_currentStepIndex >= _steps.Count) return;
		var step = _steps[_currentStepIndex];
		// Step numbers in the analytics event are 1-based, and a null step is logged as
		// "Finished".
		AnalyticsManager.instance.TagEvent("guide-endorsement-" + (_currentStepIndex + 1), new Dictionary<string, object>()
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
