/*
 * This perk runs a time warp through TaskManager and reports the rewards to an optional listener.
 * With a whitelist, only listed currencies are credited to the inventory here, optionally under a
 * converted currency. Without one, the full TimeWarp result is passed on.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TimeWarpPerk : Perk
{
    public TimeWarpListener OnTimeWarped;

    public float duration;
    public List<string> currencyWhitelist;
    /// <summary>
    /// This maps a source currency to the currency that actually gets credited. The constructor
    /// leaves it null.
    /// </summary>
    public Dictionary<string, string> convertCurrencies;
    /// <summary>
    /// This is passed to TimeWarp only when there is a whitelist.
    /// </summary>
    public bool simulate;

    public TimeWarpPerk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount, float duration = 0, List<string> whitelist = null)
        : base(identifier, displayName, iconName, details, costCurrency, costAmount)
    {
        this.duration = duration;
        this.currencyWhitelist = whitelist;
    }

    public override void PerformPerk()
    {
        if(this.currencyWhitelist != null && this.currencyWhitelist.Count > 0)
        {
            // Rewards outside the whitelist are dropped. The listener receives only credited
            // amounts, keyed by the currency they were credited as.
            var rewards = Singleton<TaskManager>.instance.TimeWarp(this.duration, this.simulate, false, false);
            var whitelistedRewards = new Dictionary<string, double>();
            var rewardKeys = new List<string>(rewards.Keys);

            for(int i = 0; i < rewardKeys.Count; ++i)
            {
                var key = rewardKeys[i];
                if(this.currencyWhitelist.Contains(key))
                {
                    var amount = rewards[key];

                    string rewardKey = key;
                    string rewardCurrency;
                    // For example, a mapping from gem to coin with a warp reward of 5 gem credits
                    // 5 coin.
                    if(this.convertCurrencies != null && convertCurrencies.TryGetValue(key, out rewardCurrency))
                    { rewardKey = rewardCurrency; }

                    Singleton<InventoryManager>.instance.ChangeInventory(rewardKey, amount);

                    // Two source currencies converted to the same key add up, as in the inventory.
                    double previousAmount;
                    whitelistedRewards.TryGetValue(rewardKey, out previousAmount);
                    whitelistedRewards[rewardKey] = previousAmount + amount;
                }
            }

            if(this.OnTimeWarped != null)
            { this.OnTimeWarped(whitelistedRewards); }
        }
        else
        {
            // The listener receives the full reward dictionary that TimeWarp returns.
            var rewards = Singleton<TaskManager>.instance.TimeWarp(this.duration, false, false, true);
            if(this.OnTimeWarped != null)
            { this.OnTimeWarped(rewards); }
        }
    }

    public delegate void TimeWarpListener(Dictionary<string, double> rewards);
}
