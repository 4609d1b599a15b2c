/*
 * Runs the eight-step first-play tutorial and also acts as the shared hub for the other guides.
 * Its ActiveGuide field holds the class name of whichever guide is running, and each guide checks
 * it before starting. Unlike the other guides, it keeps its step index in PlayerPrefs under
 * "TutorialStep", so progress survives restarts. It also owns one reusable pointing finger and one
 * twinkle effect, each created from a Resources prefab on first use and afterwards reparented and
 * reactivated. It also keeps a keyed registry of objects that guide steps can share.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using IdleEngine.Guides;

public class GuideManager : GuidedGameplay<GuideManager>
{
	/// <summary>
	/// Holds the keyed objects shared between guide steps; Reset clears it.
	/// </summary>
	private Dictionary<string, object> _components;

	public GuideFinger Finger;
	public GameObject Twinkle;
	public string ActiveGuide;

	protected override void Awake()
	{
		base.Awake();
		_components = new Dictionary<string, object>();
		LoadSteps();
	}

	private void LoadSteps()
	{
		AddSteps(new List<GuideStep>()
		{
			new GuideSteps.Tutorial.CreateCat(),
			new GuideSteps.Tutorial.UnlockUpgrades(),
			new GuideSteps.Tutorial.OpenActive(),
			new GuideSteps.Tutorial.UpgradeActive(), 
			new GuideSteps.Tutorial.UnlockStaff(),
			new GuideSteps.Tutorial.OpenStaff(), 
			new GuideSteps.Tutorial.UpgradeStaff(),
			new GuideSteps.Tutorial.UnlockShop()
		});
	}

	public override bool CanGuideStart()
	{
		// The tutorial has no start condition.
		return true;
	}

	public override bool GuideStart()
	{
		if (base.GuideStart() == false) return false;
		ActiveGuide = GetType().Name;
		return true;
	}

	public override bool CheckIfFinished()
	{
		if (base.CheckIfFinished() == false) return false;
		ActiveGuide = null;
		return true;
	}

	public override void LogCurrentStep()
	{
		if (_currentStepIndex >= _steps.Count) return;
		var step = _steps[_currentStepIndex];
		AnalyticsManager.instance.TagEvent("guide-tutorial-" + (_currentStepIndex + 1), new Dictionary<string, object>()
		{
			{"step_index", _currentStepIndex + 1},
			{"step_name", step != null ? step.GetType().Name : "Finished"}
		});
	}

	public override void LoadCurrentStep()
	{
		// A missing key reads as 0, so a fresh install starts at the first step.
		_currentStepIndex = PlayerPrefs.GetInt("TutorialStep");
	}

	public override void SaveCurrentStep()
	{
		PlayerPrefs.SetInt("TutorialStep", _currentStepIndex);
		PlayerPrefs.Save();
	}

	public override void Reset()
	{
		base.Reset();
		_components.Clear();
		LoadSteps();
		ActiveGuide = null;
	}

	public GuideFinger AddFinger(GameObject fingerParent, Vector3 nudge, Vector3 rotate)
	{
		// The finger is created only once. Later calls reuse it and clear its point and tap flags.
		if (Finger == null)
		{
			var fingerObject = Instantiate(Resources.Load("Prefabs/GuideFinger")) as GameObject;
			Finger = fingerObject.GetComponent<GuideFinger>();
		}
		else
		{
			Finger.gameObject.SetActive(true);
			Finger.ShouldPoint = false;
			Finger.ShouldTap = false;
		}
		
		// Passing false keeps the local values, which are then set relative to the new parent.
		Finger.transform.SetParent(fingerParent.transform, false);
		Finger.transform.localScale = Vector3.one;
		Finger.transform.localPosition = nudge;
		Finger.transform.localRotation = Quaternion.Euler(rotate);			

		return Finger;
	}

	public void RemoveFinger()
	{			
		if (Finger != null)
		{
			Finger.ShouldPoint = false;
			Finger.ShouldTap = false;
			Finger.gameObject.SetActive(false);
		}
	}

	public GameObject AddTwinkle(GameObject twinkleParent, Vector4 insets)
	{
		if (Twinkle == null)
		{
			Twinkle = Instantiate(Resources.Load("Prefabs/ButtonTwinkle")) as GameObject;

		}
		else
		{
			Twinkle.SetActive(true);
		}
		
		Twinkle.transform.SetParent(twinkleParent.transform, false);
		Twinkle.transform.localScale = Vector3.one;
		// The twinkle is sized to the parent's rect shrunk by the insets. For a 200 by 100 parent
		// with insets (10, 4, 6, 2), the size is 200-10-6 = 184 by 100-2-4 = 94, placed at local
		// (2, 6).
		Twinkle.transform.localPosition = new Vector3(insets.w, insets.z);

		var parentRect = twinkleParent.GetComponent<RectTransform>();
		Twinkle.GetComponent<RectTransform>().sizeDelta = new Vector2(parentRect.rect.size.x - insets.x - insets.z, parentRect.rect.size.y - insets.w - insets.y);

		return Twinkle;
	}

	public void RemoveTwinkle()
	{			
		if (Twinkle != null)
		{
			Twinkle.SetActive(false);
		}
	}

	public bool SetComponentForKey(string key, object component, bool force = false)
	{
		// An existing entry is kept unless force is set. A key stored with a null value counts as
		// absent.
		if (force == false && ComponentForKey(key) != null) 
			return false;
		
		_components[key] = component;
		return true;
	}

	public object ComponentForKey(string key)
	{
		object component = null;
		_components.TryGetValue(key, out component);
		return component;
	}

	public void RemoveComponentForKey(string key)
	{
		_components.Remove(key);
	}
}
