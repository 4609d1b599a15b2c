/*
 * Holds the purchasable perks, charges their cost through InventoryManager, and runs timed
 * auto-tap boosts as coroutine pairs. One coroutine taps through the PerformTap delegate at the
 * booster's rate, and the other counts its duration down; both stop when it reaches zero.
 * Stackable boosts share one AutoTap whose duration grows with each purchase, while non-stackable
 * ones each run their own pair. TapBegin and TapEnd track a held finger for boosts that are not
 * fully automatic.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class PerkManager : Singleton<PerkManager> {
	
	public TapAction PerformTap;
	public PerkPurchased OnPerkPurchased;
	
	public delegate void TapAction(double times, string animationType);
	public delegate void PerkPurchased(Perk perk);
	
	private List<Perk> perks = new List<Perk>();
	
	private bool fingerDown;
	public bool pauseAutotap;
	public AutoTap stackableAutoTap; 	// Each boost adds time to a single Stackable AutoTapper
	
	protected override void Awake () {
		base.Awake();
		
		LoadPerks();
	}
	
	void Start () {        
	}
	
	void Update () {
	
	}
    
    void LoadPerks()
    {
        
    }
    
    public void AddPerk(Perk perk)
    {
        perks.Add(perk);
    }
	
	public List<Perk> Perks()
	{
		// Returns a copy, so callers cannot add or remove perks through it.
		return new List<Perk>(perks);
	}
	
	public void PurchasePerk(Perk perk)
	{
		var inventory = Singleton<InventoryManager>.instance.InventoryOfItem(perk.CostCurrency);
		// The cost is deducted before the perk runs; with too little currency nothing happens and
		// no event fires.
		if (inventory >= perk.CostAmount)
		{
			Singleton<InventoryManager>.instance.ChangeInventory(perk.CostCurrency, -perk.CostAmount);
			perk.PerformPerk();
			
			if (OnPerkPurchased != null)
				OnPerkPurchased(perk);
			
			Singleton<AnalyticsManager>.instance.TagEvent("purchase_perk", new Dictionary<string, object>(){
				{"identifier", perk.Identifier}
				});
		}
	}
	
	public void PerformRemoveCooldown(Ability ability)
	{
		// While the ability's duration is still running, the reset waits until it ends; otherwise
		// lastUsed is set to DateTime.MinValue at once.
		if (ability.DurationRemaining() > 0)
		{
			StartCoroutine(RemoveCooldownCo(ability));
		}
		else
		{
			ability.lastUsed = DateTime.MinValue;
		}
	}
	
	protected IEnumerator RemoveCooldownCo(Ability ability)
	{
	    yield return new WaitForSeconds((float)ability.DurationRemaining());
		ability.lastUsed = DateTime.MinValue;
	}
	
	public void PerformAutoTap(double duration = 30, float rate = 0.1f, bool fullAuto = true, bool stackable = true)
	{
		var autoTapper = new AutoTap(duration, rate, fullAuto);
		autoTapper.stackable = stackable;
		
		PerformAutoTap(autoTapper);
	}
	
	public void PerformAutoTap(AutoTap autoTapper)
	{
		// Only a stackable boost that finds a stackable one still running extends it, e.g. 20 s
		// left plus a 30 s boost gives 50 s, and no new coroutines start.
		if (autoTapper.stackable && stackableAutoTap != null && stackableAutoTap.duration > 0)
		{
			// Add to the existing autoclicker
			stackableAutoTap.duration += autoTapper.duration;
		}
		else
		{
			if (autoTapper.stackable)
			{
				// This is the new stackableAutoTap
				stackableAutoTap = autoTapper;
			}
			StartCoroutine(AutoTapCo(autoTapper));
			StartCoroutine(AutoTapLimitCo(autoTapper));
		}
	}
	
	protected IEnumerator AutoTapCo(AutoTap autoTapper)
	{
		while (autoTapper.duration > 0)
		{
			// The wait below runs even when no tap fires, so pausing or lifting the finger skips
			// taps without ending the loop.
			if (!pauseAutotap && (autoTapper.fullAuto || fingerDown) && PerformTap != null)
					PerformTap(autoTapper.tapMultiplier, autoTapper.animationType);
					
				yield return new WaitForSeconds(autoTapper.tapRate);
	    }
	}
	
	/// <summary>
	/// Time left counts down in steps of interval seconds and does not count down while paused.
	/// Reaching 0 stops AutoTapCo and frees the stackable slot.
	/// </summary>
	protected IEnumerator AutoTapLimitCo(AutoTap autoTapper, double interval = 1)
	{
		while (autoTapper.duration > 0)
		{
			yield return new WaitForSeconds((float)interval);
			if (!pauseAutotap)
				autoTapper.duration -= interval;
		}
		
		// Clamps overshoot from whole-interval steps, e.g. 2.5 counts down to 0.5 and then -0.5,
		// which is set to 0.
		autoTapper.duration = 0;
		if (autoTapper.stackable)
			stackableAutoTap = null;
	}
	
	public double AutoTapTimeRemaining()
	{
		// Reports only the stackable boost; non-stackable ones are not counted.
		if (stackableAutoTap != null)
			return stackableAutoTap.duration;
		else return 0;
	}
	
	public void TapBegin()
	{
		fingerDown = true;
	}
	
	public void TapEnd()
	{
		fingerDown = false;
	}
}
