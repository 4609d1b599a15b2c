/*
 * Tracks running boosts and turns each into an inventory grant, a per-task income multiplier or an
 * adjusted tuning constant. RunBoost sorts boosts by type: discrete and instant boosts change the
 * inventory at once, and finite boosts run as coroutines that add to a per-task sum and take it
 * back on expiry. Indefinite boosts add to their own sum until removed, and constant boosts shift
 * values loaded from the constants CSV. Each sum change ends in TaskManager.RecalculateCPS, and
 * MultiplierForTask combines the three sums on demand.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Text;
using System.Collections;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class BoostManager : Singleton<BoostManager>
{

    /// <summary>
    /// Flag value that aims a boost only at the first entry of TaskManager's active tasks; see
    /// ApplicableTasksForBoost.
    /// </summary>
    public const string ActiveTaskFlag = "active";
    /// <summary>
    /// Flag value that aims a boost at every task except the first active one.
    /// </summary>
    public const string AllCurrencies = "all";

    public List<FiniteBoost> runningFiniteBoosts;
    public List<IndefiniteBoost> runningIndefiniteBoosts;
    public List<ConstantBoost> activeConstantBoosts;

    /// <summary>
    /// Identifiers of named indefinite and constant boosts now running; only a key's presence
    /// matters, and RunBoost refuses a second boost with a listed name. Finite boosts are never
    /// entered here.
    /// </summary>
    public Dictionary<string, bool> runningBoostNames;

    /// <summary>
    /// Per-task sum of indefinite boost multipliers; an absent task counts as 0.
    /// </summary>
    private Dictionary<string, double> multiplierPerTaskID;
    /// <summary>
    /// Per-task sum of finite boosts with globalModifier false, added into the same base as the
    /// indefinite sum.
    /// </summary>
    private Dictionary<string, double> finiteMultiplierPerTaskID;
    /// <summary>
    /// Per-task sum of finite boosts with globalModifier true, applied by MultiplierForTask as a
    /// separate factor.
    /// </summary>
    private Dictionary<string, double> finiteGlobalMultiplierPerTaskID;


    /// <summary>
    /// Constant definitions from the constants CSV keyed by identifier; a repeated identifier keeps
    /// the last row.
    /// </summary>
    private Dictionary<string, Constant> baseConstants;
    /// <summary>
    /// Boosted values only for constants touched by at least one active constant boost; others fall
    /// back to baseConstants in GetConstantValue.
    /// </summary>
    private Dictionary<string, double> constants;

    /// <summary>
    /// Seconds per countdown tick in both duration coroutines; each tick subtracts this from
    /// currentDuration.
    /// </summary>
    private static float updateInterval = 1;

    protected override void Awake()
    {
        base.Awake();

        // RefreshConstants below reads activeConstantBoosts and baseConstants, so both the
        // definitions and the lists must exist before it runs.
        LoadConstants();
        runningFiniteBoosts = new List<FiniteBoost>();
        runningIndefiniteBoosts = new List<IndefiniteBoost>();
        activeConstantBoosts = new List<ConstantBoost>();

        runningBoostNames = new Dictionary<string, bool>();

        multiplierPerTaskID = new Dictionary<string, double>();
        finiteMultiplierPerTaskID = new Dictionary<string, double>();
        finiteGlobalMultiplierPerTaskID = new Dictionary<string, double>();

        RefreshConstants();
    }

    private void LoadConstants()
    {
        baseConstants = new Dictionary<string, Constant>();
        // Numbers parse with the invariant culture, so 0.5 reads the same on devices whose locale
        // uses a decimal comma; a malformed number throws and stops the load.
        CSVLoader.ReadCSVFromFile("constants", (lineDict) => {
            baseConstants[lineDict["identifier"]] = new Constant(
                lineDict["identifier"],
                lineDict["description"],
                double.Parse(lineDict["default_value"], CultureInfo.InvariantCulture),
                double.Parse(lineDict["min_value"], CultureInfo.InvariantCulture),
                double.Parse(lineDict["max_value"], CultureInfo.InvariantCulture),
                lineDict["display_description"]);
        });
    }

    public void RefreshConstants() {
        // Rebuilt from nothing on every call, so a boost that left activeConstantBoosts drops out
        // without any explicit subtraction.
        constants = new Dictionary<string, double>();

        for (int i = 0; i < activeConstantBoosts.Count; ++i) {
            ConstantBoost boost = activeConstantBoosts[i];
            Constant constant;
            // A boost naming a constant absent from the CSV is ignored.
            if (!baseConstants.TryGetValue(boost.constant, out constant)) {
                continue;
            }

            double value;
            // Boosts on one constant stack additively from its default, clamping after each, so
            // order matters: default 10, bounds 5 and 12, boosts +3 then -1 give 13→12→11, while
            // -1 then +3 give 9→12.
            if (!constants.TryGetValue(boost.constant, out value)) {
                value = constant.defaultValue;
            }

            value += boost.multiplier;

            // A bound of 0 means that side is unbounded, so 0 itself can't act as a limit.
            if (constant.minValue != 0 && value < constant.minValue) {
                value = constant.minValue;
            }

            if (constant.maxValue != 0 && value > constant.maxValue) {
                value = constant.maxValue;
            }

            constants[boost.constant] = value;
        }
    }

    public double GetConstantValue(string constant, double backup=0) {
        double value;
        // Lookup order is boosted value, then the CSV default, then the caller's backup.
        if (!constants.TryGetValue(constant, out value)) {
            Constant constantInfo;
            if (!baseConstants.TryGetValue(constant, out constantInfo)) {
                // No constant found... use backup
                value = backup;
            } else {
                value = constantInfo.defaultValue;
            }
        }

        return value;
    }

    public Constant GetConstant(string constant) {
        Constant constantInfo;
        // An unknown identifier leaves constantInfo at its type's default, which is returned as
        // is.
        baseConstants.TryGetValue(constant, out constantInfo);
        return constantInfo;
    }

    void Start()
    {

    }

    void Update()
    {

    }

    public string FormatTimeString(float seconds, bool shortHand = true)
    {
        // Picks the largest unit reached and rounds with Mathf.Round, which sends halves to the
        // even neighbour: 150 seconds is 2.5 minutes and prints "2m".
        if (seconds >= 86400)
        {
            return "" + Mathf.Round(seconds / 86400) + (shortHand ? "d" : " days");
        }
        else if (seconds >= 3600)
        {
            return "" + Mathf.Round(seconds / 3600) + (shortHand ? "h" : " hours");
        }
        else if (seconds >= 60)
        {
            return "" + Mathf.Round(seconds / 60) + (shortHand ? "m" : " minutes");
        }
        else
        {
            // Below a minute the float prints unrounded, so 12.5 gives "12.5s".
            return seconds + (shortHand ? "s" : " seconds");
        }
    }

    public Boost CreateBoostFromDictionary(Dictionary<string, string> dict, string prefix="")
    {
        // Each key is prefix plus field name, so prefix "boost." reads "boost.type"; a field
        // missing for the chosen type throws KeyNotFoundException.
        string type = dict[prefix + "type"];
        if (type == "FiniteBoost") {
            return new FiniteBoost(
                double.Parse(dict[prefix + "multiplier"], CultureInfo.InvariantCulture),
                dict[prefix + "currency"],
                float.Parse(dict[prefix + "duration"], CultureInfo.InvariantCulture),
                bool.Parse(dict[prefix + "global"])
            );
        } else if (type == "InstantBoost") {
            return new InstantBoost(
                double.Parse(dict[prefix + "multiplier"], CultureInfo.InvariantCulture),
                dict[prefix + "currency"]
            );
        } else if (type == "DiscreteBoost") {
            return new DiscreteBoost(
                double.Parse(dict[prefix + "multiplier"], CultureInfo.InvariantCulture),
                dict[prefix + "currency"]
            );
        } else if (type == "IndefiniteBoost") {
            return new IndefiniteBoost(
                double.Parse(dict[prefix + "multiplier"], CultureInfo.InvariantCulture),
                dict[prefix + "identifier"],
                dict[prefix + "currency"]
            );
        } else if (type == "ConstantBoost") {
            return new ConstantBoost(
                double.Parse(dict[prefix + "multiplier"], CultureInfo.InvariantCulture),
                dict[prefix + "identifier"],
                dict[prefix + "constant"],
                float.Parse(dict[prefix + "duration"], CultureInfo.InvariantCulture)
            );
        } else {
            // An unrecognised type logs the type and available keys and returns null, so callers
            // can receive null.
            Debug.Log("WARNING: Unknown Boost type for prefix " + prefix + ": " + type);
            Debug.Log("Keys: " + string.Join(", ", dict.Keys));
            return null;
        }
    }

    public List<string> ApplicableTasksForBoost(Boost boost)
    {
        List<string> ids = null;
        // "active" and "all" both index activeTasks[0] and need at least one active task; any
        // other non-null flag is taken as a currency selecting its passive tasks; only a null flag
        // uses the white- and blacklists.
        if (boost.flag == ActiveTaskFlag) {
            ids = new List<string>{ TaskManager.instance.activeTasks[0].identifier };
        } else if (boost.flag == AllCurrencies) {
            // Copied so the Remove below edits only this result.
            ids = new List<string>(TaskManager.instance.GetAllTaskIDs());
            ids.Remove(TaskManager.instance.activeTasks[0].identifier);
        } else if (boost.flag != null) {
            ids = new List<string>(TaskManager.instance.GetAllPassiveTasksByCurrency(boost.flag));
        } else {
            // An empty whitelist means all tasks; List.Remove then drops only the first match of
            // each blacklisted ID.
            if (boost.whitelistedTaskIDs.Count > 0) {
                ids = new List<string>(boost.whitelistedTaskIDs);
            } else {
                ids = new List<string>(TaskManager.instance.GetAllTaskIDs());
            }

            if (boost.blacklistedTaskIDs.Count > 0) {
                for (int i = 0; i < boost.blacklistedTaskIDs.Count; ++i) {
                    ids.Remove(boost.blacklistedTaskIDs[i]);
                }
            }
        }

        return ids;
    }

    public void RunBoost(Boost boost)
    {
        // Discrete boosts add the multiplier itself to the inventory as a count.
        if (boost is DiscreteBoost) {
            DiscreteBoost castedBoost = boost as DiscreteBoost;
            InventoryManager.instance.ChangeInventory(castedBoost.itemIdentifier, castedBoost.multiplier);
        } else if (boost is InstantBoost) {
            InstantBoost castedBoost = (InstantBoost)boost;
            // Instant boosts grant multiplier seconds of current income: at 4 per second with
            // multiplier 30, the inventory gains 120.
            double cps = TaskManager.instance.CurrencyPerSecond(false, false, castedBoost.itemIdentifier);
            double change = cps * boost.multiplier;
            InventoryManager.instance.ChangeInventory(castedBoost.itemIdentifier, change);
        } else if (boost is FiniteBoost) {
            // Finite boosts skip the name check, so they can stack; each runs its own coroutine on
            // this component.
            StartCoroutine(StartFiniteBoost((FiniteBoost)boost));
        } else if (boost is IndefiniteBoost) {
            // A named indefinite boost already running is dropped silently; AddIndefiniteBoost
            // records the name.
            if (boost.identifier != null) {
                bool running;
                runningBoostNames.TryGetValue(boost.identifier, out running);
                if (running) {
                    return;
                }
            }

            AddIndefiniteBoost((IndefiniteBoost)boost);
        } else if (boost is ConstantBoost) {
            if (boost.identifier != null) {
                bool running;
                runningBoostNames.TryGetValue(boost.identifier, out running);

                if (running) {
                    return;
                }

                runningBoostNames[boost.identifier] = true;
            }

            ConstantBoost constantBoost = boost as ConstantBoost;
            activeConstantBoosts.Add(constantBoost);
            // A duration of 0 or less keeps the boost until RemoveConstantBoost or
            // ClearActiveBoosts takes it out.
            if (constantBoost.duration > 0) {
                StartCoroutine(StartFiniteConstantBoost(constantBoost));
            }
            RefreshConstants();
        }
    }

    public void ActivateBoost(double newMultiplier, List<string> applicableTasks, Dictionary<string, double> multiplierDict)
    {
        // Increase multiplier
        double currentMultiplier = 0;
        // Adds newMultiplier per listed task, absent tasks starting at 0: 0.5 onto 0.25 gives
        // 0.75. A task listed twice is raised twice; income is recalculated once afterwards.
        for (int i = 0; i < applicableTasks.Count; ++i) {
            string taskName = applicableTasks[i];
            currentMultiplier = 0;
            multiplierDict.TryGetValue(taskName, out currentMultiplier);

            currentMultiplier += newMultiplier;

            multiplierDict[taskName] = currentMultiplier;
        }

        TaskManager.instance.RecalculateCPS();
    }

    public void DeactivateBoost(double newMultiplier, List<string> applicableTasks, Dictionary<string, double> multiplierDict)
    {
        // Decrease multiplier
        double currentMultiplier = 0;
        // Inverse of ActivateBoost; sums cancel only with the same multiplier, task list and
        // dictionary. Entries reaching 0 stay.
        for (int i = 0; i < applicableTasks.Count; ++i) {
            string taskName = applicableTasks[i];
            currentMultiplier = 0;
            multiplierDict.TryGetValue(taskName, out currentMultiplier);

            currentMultiplier -= newMultiplier;

            multiplierDict[taskName] = currentMultiplier;
        }

        TaskManager.instance.RecalculateCPS();
    }

    public IEnumerator StartFiniteBoost(FiniteBoost boost) {
        // Listed first so SavableBoosts sees it while it runs.
        runningFiniteBoosts.Add(boost);

        Dictionary<string, double> multiplierDict;
        if (boost.globalModifier) {
            multiplierDict = finiteGlobalMultiplierPerTaskID;
        } else {
            multiplierDict = finiteMultiplierPerTaskID;
        }

        // Captured once and reused for deactivation, so the subtraction hits the same tasks even
        // if the task set changes meanwhile.
        List<string> applicableTasks = ApplicableTasksForBoost(boost);
        ActivateBoost(boost.multiplier, applicableTasks, multiplierDict);

        // Ends on expiry or when ClearActiveBoosts sets active false, noticed at the next tick. A
        // currentDuration of 2.5 ticks through 1.5, 0.5 and -0.5, about three seconds; a
        // non-positive start activates and deactivates at once.
        while (boost.currentDuration > 0 && boost.active) {
            boost.currentDuration -= updateInterval;

            yield return new WaitForSeconds(updateInterval);
        }

        // Unpack, unless a load of saved boosts has dropped it and rebuilt the sums without it
        if (runningFiniteBoosts.Contains(boost)) {
            DeactivateBoost(boost.multiplier, applicableTasks, multiplierDict);
        }

        runningFiniteBoosts.Remove(boost);
        // Resetting the countdown on the object lets the same boost run again at full length.
        boost.currentDuration = boost.GetDuration();
    }

    public IEnumerator StartFiniteConstantBoost(ConstantBoost boost) {
        // No active check: only time or explicit removal ends it, and if RemoveConstantBoost
        // already took the boost out, the Remove below finds nothing.
        while (boost.currentDuration > 0) {
            boost.currentDuration -= updateInterval;
            yield return new WaitForSeconds(updateInterval);
        }

        // Unpack
        activeConstantBoosts.Remove(boost);
        RefreshConstants();
        boost.currentDuration = boost.GetDuration();
    }

    public void AddIndefiniteBoost(IndefiniteBoost boost) {
        runningIndefiniteBoosts.Add(boost);

        List<string> applicableTasks = ApplicableTasksForBoost(boost);
        // No name check here; RunBoost's check is the only guard against duplicates.
        ActivateBoost(boost.multiplier, applicableTasks, multiplierPerTaskID);
        
        if (boost.identifier != null) {
            runningBoostNames[boost.identifier] = true;
        }        
    }

    public void RemoveIndefiniteBoost(IndefiniteBoost boost) {
        // Recomputed rather than stored, so the sums cancel only if ApplicableTasksForBoost
        // returns the same IDs as at addition.
        List<string> applicableTasks = ApplicableTasksForBoost(boost);
        DeactivateBoost(boost.multiplier, applicableTasks, multiplierPerTaskID);

        Debug.Log("Removing " + boost.identifier);

        runningIndefiniteBoosts.Remove(boost);

        if (boost.identifier != null) {
            runningBoostNames.Remove(boost.identifier);
        }
    }

    public void RemoveIndefiniteBoost(string identifier) {
        // Walks backwards because removal shrinks the list; every match goes, and a null
        // identifier matches every unnamed boost.
        for (int i = runningIndefiniteBoosts.Count - 1; i >= 0; --i) {
            if (runningIndefiniteBoosts[i].identifier == identifier) {
                RemoveIndefiniteBoost(runningIndefiniteBoosts[i]);
            }
        }
    }

    public void RemoveConstantBoost(string identifier) {
        // Backward for the same reason; all matches go, their name is freed, and constants rebuild
        // once at the end.
        for (int i = activeConstantBoosts.Count - 1; i >= 0; --i) {
            if (activeConstantBoosts[i].identifier == identifier) {
                Boost boost = activeConstantBoosts[i];
                if (boost.identifier != null) {
                    runningBoostNames.Remove(boost.identifier);
                }

                activeConstantBoosts.RemoveAt(i);
            }
        }

        RefreshConstants();
    }

    public double MultiplierForTask(string taskID, bool includeFiniteBoosts = true, bool includeIndefiniteBoosts = true)
    {
        double value;

        double finiteBoost = 0;
        double indefiniteBoost = 0;
        double globalModifier = 0;

        if (includeFiniteBoosts) {
            finiteMultiplierPerTaskID.TryGetValue(taskID, out finiteBoost);
            finiteGlobalMultiplierPerTaskID.TryGetValue(taskID, out globalModifier);
        }

        if (includeIndefiniteBoosts) {
            multiplierPerTaskID.TryGetValue(taskID, out indefiniteBoost);
        }
        
        // (1 + finite + indefinite) × (1 + global): 0.5, 1 and 0.2 give 2.5 × 1.2 = 3. The global
        // part is dropped with includeFiniteBoosts false; a task with no entries gets 1.
        value = 1 + finiteBoost + indefiniteBoost;
        value *= 1 + globalModifier;

        return value;
    }

    public void ClearActiveBoosts(bool includePersistentBoosts) {
        // Loops walk copies because removals change the live lists. Finite boosts with
        // clearOnPrestige are only flagged, whatever includePersistentBoosts says; they leave
        // runningFiniteBoosts when their coroutine next wakes, so a save taken right after still
        // lists them.
        List<FiniteBoost> finiteBoosts = new List<FiniteBoost>(runningFiniteBoosts);
        foreach (FiniteBoost boost in finiteBoosts) {
            if (boost.clearOnPrestige) {
                boost.active = false;
            }
        }

        List<IndefiniteBoost> indefiniteBoosts = new List<IndefiniteBoost>(runningIndefiniteBoosts);
        foreach (IndefiniteBoost boost in indefiniteBoosts) {
            if (boost.clearOnPrestige || includePersistentBoosts) {
                boost.active = false;
                RemoveIndefiniteBoost(boost);
            }
        }

        List<ConstantBoost> constantBoosts = new List<ConstantBoost>(activeConstantBoosts);
        foreach (ConstantBoost boost in constantBoosts) {
            if (boost.clearOnPrestige || includePersistentBoosts) {
                // An unnamed boost goes alone; removal by a null name would take every unnamed one.
                if (boost.identifier != null) {
                    RemoveConstantBoost(boost.identifier);
                } else {
                    activeConstantBoosts.Remove(boost);
                    RefreshConstants();
                }
            }
        }

        // Otherwise the remove methods already freed removed boosts' names, and kept boosts stay
        // blocked.
        if (includePersistentBoosts) {
            runningBoostNames.Clear();
        }
    }

    public List<Boost> SavableBoosts() {
        // Finite, then indefinite, then constant boosts, skipping isNotSaveable; the list holds
        // the live objects.
        List<Boost> boosts = new List<Boost>();
        for (int i=0; i < runningFiniteBoosts.Count; ++i) {
            if (!runningFiniteBoosts[i].isNotSaveable) {
                boosts.Add(runningFiniteBoosts[i]);
            }
        }

        for (int i=0; i < runningIndefiniteBoosts.Count; ++i) {
            if (!runningIndefiniteBoosts[i].isNotSaveable) {
                boosts.Add(runningIndefiniteBoosts[i]);
            }
        }

        for (int i=0; i < activeConstantBoosts.Count; ++i) {
            if (!activeConstantBoosts[i].isNotSaveable) {
                boosts.Add(activeConstantBoosts[i]);
            }
        }

        return boosts;
    }

    /// <summary>
    /// Clears all boost lists, names and sums, then re-runs each saved boost.
    /// </summary>
    public void LoadSavedBoosts(List<Boost> boosts) {
        runningIndefiniteBoosts.Clear();
        runningFiniteBoosts.Clear();
        
        finiteMultiplierPerTaskID.Clear();
        finiteGlobalMultiplierPerTaskID.Clear();

        multiplierPerTaskID.Clear();
        activeConstantBoosts.Clear();
        runningBoostNames.Clear();

        for (int i=0; i < boosts.Count; ++i) {
            Boost boost = boosts[i];
            // Each saved boost goes back through RunBoost, so names and sums are rebuilt the usual
            // way.
            RunBoost(boost);
        }

        // If the list held no constant boost, this refresh is what discards constants built before
        // the clear.
        RefreshConstants();
    }

    public string DebugDescription()
    {
        StringBuilder builder = new StringBuilder();

        // Tab-separated dump; constant rows show the effective value beside each boost's own
        // multiplier.
        builder.AppendLine("ConstantBoosts\tconstant\tmultiplier\tvalue");
        for (int i = 0; i < activeConstantBoosts.Count; ++i) {
            ConstantBoost boost = activeConstantBoosts[i];
            builder.AppendLine("\t" + boost.identifier + "\t" + boost.constant + "\t" + boost.multiplier + "\t" + GetConstantValue(boost.constant));
        }

        builder.AppendLine("IndefiniteBoosts");
        for (int i = 0; i < runningIndefiniteBoosts.Count; ++i) {
            IndefiniteBoost boost = runningIndefiniteBoosts[i];
            builder.AppendLine("\t" + boost.identifier + "\t" + boost.multiplier);
        }

        builder.AppendLine("FiniteBoosts");
        for (int i = 0; i < runningFiniteBoosts.Count; ++i) {
            FiniteBoost boost = runningFiniteBoosts[i];
            builder.AppendLine("\t" + boost.identifier + "\t" + boost.multiplier);
        }

        return builder.ToString();

    }

}
