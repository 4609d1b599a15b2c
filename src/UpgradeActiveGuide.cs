/*
 * A two-step guide for upgrading the first active task, offered once the player's coins cover the
 * upgrades toward TargetUpgradeLevel. It needs the tutorial finished and yields to any guide
 * already holding GuideManager.ActiveGuide. It claims that field on start and releases it once
 * finished. UpgradePassiveGuide waits for this guide to finish.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class UpgradeActiveGuide : GuidedGameplay<UpgradeActiveGuide>
{
	public int TargetUpgradeLevel;

	protected override void Awake()
	{
		base.Awake();
		LoadSteps();
		TargetUpgradeLevel = (int)BoostManager.instance.GetConstantValue("upgrade_active_target", 0);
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
			new GuideSteps.UpgradeActive.OpenActive(),
			new GuideSteps.UpgradeActive.UpgradeActive()
		});
	}

	public override bool CanGuideStart()
	{
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null) 
        {
            return false;
        }

        var repeatThreshold = BoostManager.instance.GetConstantValue("upgrade_active_guide_maximum", 0);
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

        ActiveTask progressTask = TaskManager.instance.activeTasks[0];
        // With the fallback target of 5, this passes 4 to CostForNextUpgrades.
        double cost = progressTask.CostForNextUpgrades(TargetUpgradeLevel - 1);
		return (GuideManager.instance.HasGuideFinished() && InventoryManager.instance.CurrentCoins() >= cost);			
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
		AnalyticsManager.instance.TagEvent("guide-upgrade_active-" + (_currentStepIndex + 1), new Dictionary<string, object>()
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
