/*
 * A boost ability that also speeds up the active scene while it runs. PerformAbility runs the base
 * behaviour and then turns the scene speedup on. AbilityComplete runs the base behaviour and then
 * turns it off. AbilityFromDictionary builds an instance from one parsed data row of string keys
 * and values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CampaignManagerAbility : BoostAbility
{
    public CampaignManagerAbility(List<Boost> baseBoosts, List<double> multiplierIncrements, string identifier, string name, string upgradeCurrency, int unlockLevel, double cooldown, double baseUpgradeCost, double upgradeExponent, int maxLevel, string description, string nextDescription) : base(baseBoosts, multiplierIncrements, identifier, name, upgradeCurrency, unlockLevel, cooldown, baseUpgradeCost, upgradeExponent, maxLevel, description, nextDescription)
    { }
    
    /// <summary>
    /// The base call comes first, then the speedup starts. AbilityComplete is the matching call
    /// that stops it, so each activation should be paired with a completion or the scene stays sped
    /// up.
    /// </summary>
    public override void PerformAbility()
    {
        base.PerformAbility();
        
        GameController.instance.activeScene.ActivateSpeedup();
    }
    
    public override void AbilityComplete()
    {
        base.AbilityComplete();
        
        GameController.instance.activeScene.DeactivateSpeedup();
    }

    /// <summary>
    /// multiplier_increments is a comma-separated list parsed with the invariant culture, so
    /// "0.1,0.25" gives [0.1, 0.25] on any device locale. A missing key throws KeyNotFoundException
    /// and a malformed number throws FormatException.
    /// </summary>
    public static CampaignManagerAbility AbilityFromDictionary(Dictionary<string, string> lineDict)
    {
        List<Boost> boosts = new List<Boost>();
        List<double> multiplierIncrements = new List<double>();
        
        string[] incrementsData = lineDict["multiplier_increments"].Split(',');
        for (int i = 0; i < incrementsData.Length; i++)
        {
            multiplierIncrements.Add(double.Parse(incrementsData[i], CultureInfo.InvariantCulture));
        }
        
        // boosts
        int boostID = 0;
        // Boosts are read from consecutive prefixes boost0., boost1. and so on. The loop stops at
        // the first index whose type key is missing or empty, so if boost1.type is empty, boost2
        // is never read.
        while (lineDict.ContainsKey("boost" + boostID + ".type") && lineDict["boost" + boostID + ".type"].Length > 0)
        {
            boosts.Add(BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost" + boostID + "."));
            boostID++;
        }
        
        // unlock_level and max_level are parsed with the current culture, while the double fields
        // use the invariant culture.
        CampaignManagerAbility campaignManagerAbility = new CampaignManagerAbility(boosts, multiplierIncrements, lineDict["identifier"], lineDict["name"], lineDict["upgrade_currency"], int.Parse(lineDict["unlock_level"]), double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture), double.Parse(lineDict["base_upgrade_cost"], CultureInfo.InvariantCulture), double.Parse(lineDict["upgrade_exponent"], CultureInfo.InvariantCulture), int.Parse(lineDict["max_level"]), lineDict["description"], lineDict["next_description"]);
        return campaignManagerAbility;
    }
}
