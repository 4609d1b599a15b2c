/*
 * A two-step guide that leads to the prestige screen by way of endorsements. It waits while
 * another guide holds GuideManager.ActiveGuide. It starts only after both the tutorial and
 * SupportersGuide have finished and the first active task has reached the required level. It
 * claims ActiveGuide on start and clears it once finished.
 */
using System;
using System.Collections.Generic;
using IdleEngine.Guides;

public class PrestigeGuide : GuidedGameplay<PrestigeGuide>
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
			new GuideSteps.Prestige.OpenEndorsements(),
			new GuideSteps.Prestige.OpenPrestige()
		});
	}

	public override bool CanGuideStart()
	{
		if (!HasGuideFinished() && GuideManager.instance.ActiveGuide != null)
		{
			return false;
		}

		var requiredLevel = BoostManager.instance.GetConstantValue("prestige_political_power_minimum", 0);
		// A configured value of 0 or less falls back to level 600.
		if (requiredLevel <= 0)
		{
			requiredLevel = 600;
		}
		// The level compared is that of the first active task.
		var tapPowerLevel = TaskManager.instance.activeTasks[0].Level;
		return (GuideManager.instance.HasGuideFinished() && SupportersGuide.instance.HasGuideFinished() && tapPowerLevel >= requiredLevel);			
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
		AnalyticsManager.instance.TagEvent("guide-prestige-" + (_currentStepIndex + 1), new Dictionary<string, object>()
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
