/*
 * Tracks gild currency and per-task gild levels as inventory items and turns those levels into
 * persistent indefinite boosts. Gilding spends one unit of the "gild" item and raises the
 * "gild.<task identifier>" item by one. A task's tier comes from comparing that level with
 * thresholds loaded in Awake. GenerateBoostsFromGildLevels runs at Start: it removes every earlier
 * gild boost, then builds one boost per task, a shared tier boost and a set boost, and caches
 * per-task values for the two multiplier getters. Gilding does not touch boosts, so new levels
 * take effect only after the next regeneration.
 */
using UnityEngine;

using System.Linq;
using System.Collections.Generic;
using System;

namespace IdleEngine {
public class GildManager: Singleton<GildManager> {
    
    public const string GildCurrencyName = "gild";
    /// <summary>
    /// Both prefixes hold the same text, so a task's inventory item name and its boost identifier
    /// coincide. ClearAllGildBoosts removes any boost whose identifier contains it.
    /// </summary>
    public const string GildItemPrefix = "gild.";
    public const string GildBoostPrefix = "gild.";

    /// <summary>
    /// GildTierOfPassiveTask returns the index of the first entry above a level, so the order and
    /// count of this list define the tiers.
    /// </summary>
    public List<int> GildTierThresholds;
    public float GildTaskBonus;
    public float GildTierBonus;
    public float GildSetBonus;

    /// <summary>
    /// Per-task values cached by the last GenerateBoostsFromGildLevels call and read back by
    /// TaskBoostMultiplier and TierBoostMultiplier.
    /// </summary>
    Dictionary<PassiveTask, double> taskBonusMap;
    Dictionary<PassiveTask, double> tierBonusMap;

    /// <summary>
    /// Lowest gild level across all passive tasks at the last regeneration, or 0 when there were no
    /// tasks.
    /// </summary>
    public int completedSets;

    public delegate void TaskGilded(PassiveTask task);
    /// <summary>
    /// Raised only by GildRandomPassiveTask after a successful gild; GildPassiveTask does not
    /// invoke it.
    /// </summary>
    public TaskGilded OnTaskGilded;

	protected override void Awake () {
		base.Awake();

        taskBonusMap = new Dictionary<PassiveTask, double>();
        tierBonusMap = new Dictionary<PassiveTask, double>();

        // Reads BoostManager constants, so BoostManager.instance has to be available when this
        // Awake runs.
        LoadConstants();
	}
	
	// Use this for initialization
	void Start () {
        // Runs after Awake, so the thresholds and bonuses used to build the boosts are already
        // loaded.
        GenerateBoostsFromGildLevels();
	}

    public void LoadConstants () {

        GildTierThresholds = new List<int>();
        // Ten tier cutoffs, each cast to int from the constant value, which drops any fraction.
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_1", 2));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_2", 4));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_3", 8));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_4", 16));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_5", 32));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_6", 64));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_7", 100));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_8", 200));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_9", 300));
        GildTierThresholds.Add((int)BoostManager.instance.GetConstantValue("gild_tier_threshold_10", 999));
        GildTaskBonus = (float)BoostManager.instance.GetConstantValue("gild_task_bonus", 0.2);
        GildTierBonus = (float)BoostManager.instance.GetConstantValue("gild_tier_bonus", 0.1);
        GildSetBonus = (float)BoostManager.instance.GetConstantValue("gild_set_bonus", 5f);

    }

    // Gild Currencies
    public int UnusedGildCurrency () {
        return (int)InventoryManager.instance.InventoryOfItem (GildCurrencyName);
    }

    public int LifetimeGildCurrency () {
        double amount = 0;
        // TryGetValue leaves amount at 0 when the currency has never been earned; the cast
        // truncates any fraction.
        InventoryManager.instance.lifetimeInventoryDictionary.TryGetValue( GildCurrencyName, out amount);
        return (int)amount;
    }

    /// <summary>
    /// Returns the gild currency name followed by one gild level item name per passive task, in
    /// task list order.
    /// </summary>
    public List<string> GildCurrencies () {
        List<string> currencies = new List<string>();
        currencies.Add (GildCurrencyName);

        var passiveTasks = TaskManager.instance.passiveTasks;
        for ( int i = 0; i < passiveTasks.Count; i++ ) {
            var passiveTask = passiveTasks[i];
            currencies.Add (GildItemPrefix + passiveTask.identifier);
        }

        return currencies;
    }
    
    /// <summary>
    /// Returns the gilded task, or null when no gild currency is left; the task is picked at random
    /// before the currency is checked.
    /// </summary>
    public PassiveTask GildRandomPassiveTask() {
        var passiveTask = TaskManager.instance.passiveTasks.GetRandom ();
    
        if ( GildPassiveTask(passiveTask) ) {
            if ( OnTaskGilded != null ) {
                OnTaskGilded ( passiveTask );
            }

            return passiveTask;
        }

        return null;
    }

    public bool GildPassiveTask(PassiveTask passiveTask) {
        // One unit of currency buys exactly one level. With none left nothing changes and false is
        // returned.
        if ( UnusedGildCurrency () > 0 ) {

            InventoryManager.instance.ChangeInventory( GildCurrencyName, -1 );
            InventoryManager.instance.ChangeInventory( GildManager.GildItemPrefix + passiveTask.identifier, 1);

            return true;
        }

        return false;
    }

    public int GildLevelOfPassiveTask (PassiveTask passiveTask) {
        return (int)InventoryManager.instance.InventoryOfItem( GildManager.GildItemPrefix + passiveTask.identifier );
    }

    public int GildTierOfPassiveTask (PassiveTask passiveTask) {
        var level = GildLevelOfPassiveTask (passiveTask);

        // Returns the number of thresholds the level has reached. With the defaults 2, 4, 8, …,
        // level 5 fails 5<2 and 5<4 and passes 5<8, giving tier 2. A level of 999 or more passes
        // none and gets tier 10.
        for ( int i = 0; i < GildTierThresholds.Count; i++ ) {
            if ( level < GildTierThresholds[i] ) {
                return i;
            }
        }

        return GildTierThresholds.Count;
    }

    public void ClearAllGildBoosts () {
        // Iterates a copy, so removals from the running list cannot disturb this loop's indices.
        var indefiniteBoosts = new List<IndefiniteBoost>(BoostManager.instance.runningIndefiniteBoosts);
        for ( var i = 0; i < indefiniteBoosts.Count; i++ ) {
            var indefiniteBoost = indefiniteBoosts[i];
            if ( indefiniteBoost.identifier.Contains( GildBoostPrefix ) ) {
                BoostManager.instance.RemoveIndefiniteBoost(indefiniteBoost);
            }
        }
    }

    public void GenerateBoostsFromGildLevels () {

        ClearAllGildBoosts();

        var passiveTasks = TaskManager.instance.passiveTasks;

        // -1 marks that no task has been seen yet, so the first task's level always becomes the
        // minimum.
        var minLevel = -1;
        var totalTierLevel = 0;

        for ( var i = 0; i < passiveTasks.Count; i++ ) {
            var passiveTask = passiveTasks[i];

            var taskLevel = GildLevelOfPassiveTask (passiveTask);
            if ( minLevel == -1 || taskLevel < minLevel ) {
                minLevel = taskLevel;
            }

            var tierLevel = GildTierOfPassiveTask(passiveTask);
            totalTierLevel += tierLevel;


            // The per-task boost scales with level and is whitelisted to that task only: level 3
            // at the default 0.2 gives 0.6.
            var indefiniteBoost = new IndefiniteBoost(taskLevel * GildTaskBonus);
            indefiniteBoost.whitelistedTaskIDs = new List<string>(new string[]{ passiveTask.identifier });
            indefiniteBoost.identifier = GildBoostPrefix + passiveTask.identifier;
            indefiniteBoost.clearOnPrestige = false;
            BoostManager.instance.AddIndefiniteBoost( indefiniteBoost );

            // Caches the multiplier the boost itself carries, so TaskBoostMultiplier reports the
            // value that is actually applied.
            this.taskBonusMap[passiveTask] = indefiniteBoost.multiplier;

            // Tier
            this.tierBonusMap[passiveTask] = tierLevel * GildTierBonus;
        }


        // Tier boost
        var indefiniteBoostTier = new IndefiniteBoost(totalTierLevel * GildTierBonus);
        indefiniteBoostTier.identifier = GildBoostPrefix + "tier";
        indefiniteBoostTier.clearOnPrestige = false;
        BoostManager.instance.AddIndefiniteBoost( indefiniteBoostTier );

        // Set boost
        if ( minLevel == -1 ) minLevel = 0;
        var indefiniteBoostSet = new IndefiniteBoost(minLevel * GildSetBonus);
        indefiniteBoostSet.identifier = GildBoostPrefix + "set";
        indefiniteBoostSet.clearOnPrestige = false;
        BoostManager.instance.AddIndefiniteBoost( indefiniteBoostSet );
        this.completedSets = minLevel;

    }

    public double TaskBoostMultiplier (PassiveTask task) {
        double multiplier = 0;
        // Tasks that were absent from the last regeneration yield 0.
        taskBonusMap.TryGetValue(task, out multiplier);
        return multiplier;
    }

    public double TierBoostMultiplier (PassiveTask task) {
        double multiplier = 0;
        tierBonusMap.TryGetValue(task, out multiplier);
        return multiplier;
    }

}
}
