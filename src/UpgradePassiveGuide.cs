/*
 * A two-step guide for upgrading the first passive task, offered once the player's coins cover the
 * upgrades toward TargetUpgradeLevel. Besides the tutorial, it needs UpgradeActiveGuide to have
 * finished, so the active-upgrade guide always comes first. It yields to any guide holding
 * GuideManager.ActiveGuide, claims it on start and releases it once finished.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class UpgradePassiveGuide : GuidedGameplay<UpgradePassiveGuide>
{
	public int TargetUpgradeLevel;

	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
		TargetUpgradeLevel = (int)BoostManager.instance.GetConstantValue("upgrade_passive_target", 0);
		// Only exactly 0 falls back to 5, and the configured value is truncated to an int.
		if (TargetUpgradeLevel == 0)
		{
			TargetUpgradeLevel = 5;
		}
	}

	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>()
		{
			new GuideSteps.UpgradePassive.OpenStaff(),
			new GuideSteps.UpgradePassive.UpgradeStaff()
		});
	}

	public override bool CanGuideStart()
	{
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) 
        {
            return false;
        }

        var repeatThreshold = BoostManager.instance.GetConstantValue("upgrade_passive_guide_maximum", 0);
        if (repeatThreshold <= 0)
        {
            repeatThreshold = 9;
        }
        var electionsWon = InventoryManager.instance.InventoryOfItem(GameManager.ELECTION_CURRENCY_ID);
        // With more than the threshold of elections won (9 when configured as 0 or less), the
        // guide is marked finished and reported as able to start.
        if (electionsWon > repeatThreshold)
        {
            GuideFinish();
            return true;
        }

		PassiveTask progressTask = TaskManager.instance.passiveTasks[0];
        // The first passive task is priced here, with TargetUpgradeLevel - 1 passed in (4 with the
        // fallback target of 5).
        double cost = progressTask.CostForNextUpgrades(TargetUpgradeLevel - 1);
		return (GuideManager.instance.HasGuideFinished() && UpgradeActiveGuide.instance.HasGuideFinished() && InventoryManager.instance.CurrentCoins() >= cost);			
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
		AnalyticsManager.instance.TagEvent("guide-upgrade_passive-" + (_currentStepIndex + 1), new Dictionary<string, object>()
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
