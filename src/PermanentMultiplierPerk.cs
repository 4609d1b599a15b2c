/*
 * This perk starts a permanent currency multiplier through BoostManager. It becomes unavailable
 * once enough such boosts are already running.
 */
using UnityEngine;

public class PermanentMultiplierPerk : Perk
{
    public const string BoostPrefix = "permanent_perk_multiplier_";

    public MultiplierPerkListener OnPermanentMultiplierGranted;

    public double multiplier;
    public string currencyID;
    /// <summary>
    /// This is the most permanent-multiplier boosts allowed to run at once.
    /// </summary>
    public int max = 2;

    public PermanentMultiplierPerk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount, double multiplier = 1, string currencyID = null)
        : base(identifier, displayName, iconName, details, costCurrency, costAmount)
    {
        this.multiplier = multiplier;
        this.currencyID = currencyID;
    }

    public override void PerformPerk()
    {
        // The random suffix keeps each purchase's boost identifier distinct. A null currencyID
        // applies the boost to all currencies. Because clearOnPrestige is off, the boost survives
        // prestige.
        var indefiniteBoost = new IndefiniteBoost(multiplier, BoostPrefix + "-" + currencyID + "-" + Random.value, currencyID == null ? BoostManager.AllCurrencies : currencyID);
        indefiniteBoost.clearOnPrestige = false;
        Singleton<BoostManager>.instance.RunBoost(indefiniteBoost);
    }

    public override bool IsAvailable()
    {
        int count = 0;
        // The running boosts are copied before counting, and only identifiers with the permanent
        // prefix count. For example, with max 2 and two such boosts running, the perk is
        // unavailable.
        var boosts = new System.Collections.Generic.List<IndefiniteBoost>(Singleton<BoostManager>.instance.runningIndefiniteBoosts);
        for(int i = 0; i < boosts.Count; ++i)
        {
            var boost = boosts[i];
            if(boost.identifier.StartsWith("permanent_perk_multiplier"))
            { ++count; }
        }

        return count < max;
    }

    public delegate void MultiplierPerkListener();
}
