/*
 * A boost ability that, on activation, puts every audience member standing in the active scene
 * into constant bloop mode and forced excitement for the ability's duration. AbilityFromDictionary
 * reads the same row layout as the other abilities. Description and NextDescription both go
 * through BaseDescription. BaseDescription fills the current or next-level description template
 * with each boost's multiplier shown as a signed percentage, optionally wrapped in a colour tag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CashBloopAbility : BoostAbility
{

    public CashBloopAbility(List<Boost> baseBoosts, List<double> multiplierIncrements, string identifier, string name, string upgradeCurrency, int unlockLevel, double cooldown, double baseUpgradeCost, double upgradeExponent, int maxLevel, string description, string nextDescription) : base(baseBoosts, multiplierIncrements, identifier, name, upgradeCurrency, unlockLevel, cooldown, baseUpgradeCost, upgradeExponent, maxLevel, description, nextDescription)
    {
    }
    
    public override void PerformAbility()
    {
        base.PerformAbility();

        // The standing members are collected once, at activation. Members who stand up later in
        // the ability's run are not affected.
        List<AudienceMember> audiences = GameController.instance.activeScene.GetStandingAudienceMembers();

        // Both calls for each member get the same duration, cast once to float.
        float duration = (float)GetDuration();
        for (int i = 0; i < audiences.Count; i++)
        {
            AudienceMember audience = audiences[i];
            audience.ActivateConstantBloopMode(duration);
            audience.ForceExcitement(duration);
        }
    }

    /// <summary>
    /// The new modifier hides an inherited static of the same name. Which version runs depends on
    /// the type named at the call site, not on the object.
    /// </summary>
    public static new CashBloopAbility AbilityFromDictionary(Dictionary<string, string> lineDict)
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
        // This uses the same consecutive boostN. prefix rule as CampaignManagerAbility: the first
        // missing or empty type key ends the list.
        while (lineDict.ContainsKey("boost" + boostID + ".type") && lineDict["boost" + boostID + ".type"].Length > 0)
        {
            boosts.Add(BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost" + boostID + "."));
            boostID++;
        }
        
        CashBloopAbility cashBloopAbility = new CashBloopAbility(boosts, multiplierIncrements, lineDict["identifier"], lineDict["name"], lineDict["upgrade_currency"], int.Parse(lineDict["unlock_level"]), double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture), double.Parse(lineDict["base_upgrade_cost"], CultureInfo.InvariantCulture), double.Parse(lineDict["upgrade_exponent"], CultureInfo.InvariantCulture), int.Parse(lineDict["max_level"]), lineDict["description"], lineDict["next_description"]);
        return cashBloopAbility;
    }

    public override string Description(string color = null)
    {
        return BaseDescription(false, color);
    }

    public override string NextDescription(string color = null)
    {
        return BaseDescription(true, color);
    }

    /// <summary>
    /// Picks the next-level or current template and turns &lt;BR&gt; into newlines. It then
    /// replaces &lt;AMOUNT0&gt;, &lt;AMOUNT1&gt; and so on in order, stopping at the first index
    /// not found in the text.
    /// </summary>
    private string BaseDescription(bool next, string color = null)
    {
        int boostID = 0;

        string result = (next ? nextDescription : description).Replace("<BR>", "\n");

        while (result.Contains("<AMOUNT" + boostID + ">"))
        {
           // The multiplier is scaled to percent and formatted with "+#;-#;0". For example, 0.25
           // becomes "+25%", -0.1 becomes "-10%" and 0 becomes "0%". Fractions of a percent are
           // rounded away.
           string amountText = ((next ? NextMultiplier(boostID) : CurrentMultiplier(boostID)) * 100).ToString("+#;-#;0") + "%" ;
            
            if (color != null)
            {
               // Uses Unity rich-text colour tags. For example, colour "yellow" gives
               // "<color=yellow>+25%</color>".
               amountText = "<color=" + color + ">" + amountText + "</color>";
            }
            result = result.Replace("<AMOUNT" + boostID + ">", amountText);
            boostID++;
        }

        return result;

    }
}
