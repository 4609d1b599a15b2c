/*
 * A one-step guide about holding an election. It is offered once the player's estimated vote rate
 * beats the opponent's rate for the next election. Like the other guides, it waits while another
 * guide holds GuideManager.ActiveGuide and needs the tutorial finished. It claims ActiveGuide on
 * start and clears it once finished.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class LoseElectionGuide : GuidedGameplay<LoseElectionGuide>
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
			new GuideSteps.LoseElection.HoldElection()
		});
	}

	public override bool CanGuideStart()
	{
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) 
        {
            return false;
        }

        // With more than this many elections won (9 when configured as 0 or less), the guide is
        // marked finished and true is returned without estimating votes.
        var repeatThreshold = BoostManager.instance.GetConstantValue("lose_elections_guide_maximum", 0);
        if (repeatThreshold <= 0)
        {
            repeatThreshold = 9;
        }
        var electionsWon = InventoryManager.instance.InventoryOfItem(GameManager.ELECTION_CURRENCY_ID);
        if (electionsWon > repeatThreshold)
        {
            GuideFinish();
            return true;
        }

		ElectionLevel nextElection = GameManager.instance.GetNextElectionLevel();
        double nextElectionDemand = nextElection.GetVoterCount();
        // The opponent's rate is a share of the next election's voter count, with 0.05 passed as
        // the second argument.
        double opponentVotesPerSecond = nextElectionDemand * BoostManager.instance.GetConstantValue("opponent_avg_dps_percent", 0.05);

        ActiveTask task = TaskManager.instance.activeTasks[0];
        // Votes per tap come from the first active task's value and multiplier, raised by a
        // percentage and then by a share of the votes-per-second figure.
        double votesPerTap = task.GetValue() * task.Multiplier() * (1 + BoostManager.instance.GetConstantValue("voters_per_tap_percent", 0f));
        double tapBonusVotes = BoostManager.instance.GetConstantValue("tap_bonus_vps_percent", 0f) * TaskManager.instance.CurrencyPerSecond(false, false, "votes");
        votesPerTap += tapBonusVotes;

        double passiveVotes = TaskManager.instance.CurrencyPerSecond(true, true, "votes");

        UnityEngine.Debug.Log("LoseElection: " + votesPerTap + "x4 + " + passiveVotes + " > " + opponentVotesPerSecond);

        // Tapping is assumed at a fixed rate, with 4 passed as the second argument, and the log
        // above is written before this is added. Example: 1000 voters at 0.05 gives 50 per second.
        // 5 votes per tap times 4 taps is 20, plus 35 passive gives 55, which beats 50.
        passiveVotes += votesPerTap * BoostManager.instance.GetConstantValue("estimated_taps_per_second", 4);

		return (GuideManager.instance.HasGuideFinished() && passiveVotes > opponentVotesPerSecond);			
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
		AnalyticsManager.instance.TagEvent("guide-lose_election-" + (_currentStepIndex + 1), new Dictionary<string, object>()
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
