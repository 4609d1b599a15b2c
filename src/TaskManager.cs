/*
 * Loads task definitions from a CSV table: the first row becomes the single active task and each
 * later enabled row becomes a passive task. It then builds identifier and currency lookups and
 * attaches thresholds and boosts from the raw row data kept in lateParseData. The load order
 * LoadTaskFromDictionary per row, then BuildTaskMappings, then SetThresholds must hold, because
 * the mappings need the lists and the thresholds need both. Each owned passive runs its own
 * per-frame coroutine that pays out currency whenever its cooldown runs down. Purchases and
 * upgrades rebuild the cached per-currency rates and notify listeners, delegates and analytics.
 * TimeWarp computes the payouts for a span of elapsed time in one step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

using fastJSON;

/// <summary>
/// Class that manages all the game's tasks and their effect on various currencies
/// </summary>
public class TaskManager : Singleton<TaskManager>
{
    /// <summary>
    /// In TimeWarp this adds GlobalMultiplier - 1 to every task's multiplier, so the default of 1
    /// has no effect and 1.5 adds 0.5.
    /// </summary>
    public double GlobalMultiplier = 1;

    /// <summary>
    /// The passive tasks.
    /// </summary>
    public List<PassiveTask> passiveTasks { get; protected set; }
    /// <summary>
    /// The active tasks.
    /// </summary>
    public List<ActiveTask> activeTasks { get; protected set; }

    /// <summary>
    /// Dictionary containing all current task by ID
    /// </summary>
    protected Dictionary<string, ActiveTask> _activeTaskByID;

    /// <summary>
    /// Dictionary containing all passive tasks by ID
    /// </summary>
    protected Dictionary<string, PassiveTask> _passiveTaskByID;

    /// <summary>
    /// The owned passives.
    /// </summary>
    public List<PassiveTask> ownedPassives;

    // looup mappings between task identifiers and currencies
    private List<string> taskIDs;
    /// <summary>
    /// Maps a currency to the identifiers of passives that produce it. It is filled by
    /// BuildTaskMappings in passive list order.
    /// </summary>
    private Dictionary<string, List<string>> tasksIDsByCurrency;

    /// <summary>
    /// These are filled only by RecalculateCPS. The finite and indefinite dictionaries hold only
    /// the extra rate that boosts add above the base rate, not a total.
    /// </summary>
    protected Dictionary<string, double> _finiteBoostCurrencyPerSecond;
    protected Dictionary<string, double> _indefiniteBoostCurrencyPerSecond;
    protected Dictionary<string, double> _baseCurrencyPerSecond;

    // Data loaded from CSV that needs late parsing to provide repsective features
    protected Dictionary<string, Dictionary<string, string>> lateParseData;

    /// <summary>
    /// AddListener avoids duplicate entries. Listeners are called in list order before the matching
    /// delegate fires.
    /// </summary>
    public List<ITaskManagerListener> listeners = new List<ITaskManagerListener>();

    public delegate void CPSChangeDelegate();
    public CPSChangeDelegate OnCurrencyPerSecChanged;

    public delegate void PassiveTaskPurchased(PassiveTask task);
    public PassiveTaskPurchased OnPassiveTaskPurchased;

    public delegate void PassiveTaskPerformed(PassiveTask task);
    public PassiveTaskPerformed OnPassiveTaskPerformed;

    public delegate void ActiveTaskUpgraded(ActiveTask task);
    public ActiveTaskUpgraded OnActiveTaskUpgraded;

    /// <summary>
    /// Awake.
    /// </summary>
    protected override void Awake()
    {

        // LoadData runs inside Awake, so the task lists exist before any Start in the scene reads
        // them.
        base.Awake();

        // load data from file
        LoadData();

        // initialize task state
        ownedPassives = new List<PassiveTask>();
        // The rate dictionaries are created here. RecalculateCPS clears them and would throw if it
        // were called before Awake.
        _finiteBoostCurrencyPerSecond = new Dictionary<string, double>();
        _indefiniteBoostCurrencyPerSecond = new Dictionary<string, double>();
        _baseCurrencyPerSecond = new Dictionary<string, double>();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    protected void Start()
    {
        RefreshData();
    }

    /// <summary>
    /// Loads data from data file
    /// </summary>
    private void LoadData()
    {
        // The lists are replaced rather than cleared. LoadTaskFromDictionary relies on activeTasks
        // starting empty to treat the first row as the active task.
        activeTasks = new List<ActiveTask>();
        passiveTasks = new List<PassiveTask>();
        lateParseData = new Dictionary<string, Dictionary<string, string>>();

        // LoadTaskFromDictionary is passed as the callback that CSVLoader invokes for each row of
        // the "tasks" file.
        CSVLoader.ReadCSVFromFile("tasks", LoadTaskFromDictionary);

        // build mappings
        BuildTaskMappings();
        SetThresholds();

        // lateParseData is needed only by SetThresholds, so it is emptied once thresholds and
        // boosts are attached.
        lateParseData.Clear();
    }

	/// <summary>
	/// Uses the given lists as they are, without CSV rows. Because lateParseData was emptied after
	/// the normal load, SetThresholds finds no row data and adds no thresholds or boosts to these
	/// tasks.
	/// </summary>
	public void LoadTestData(List<ActiveTask> activeTasks, List<PassiveTask> passiveTasks)
	{
		this.activeTasks = activeTasks;
		this.passiveTasks = passiveTasks;

		BuildTaskMappings();
		SetThresholds();
	}

    /// <summary>
    /// Loads data from network (first try)
    /// </summary>
    public IEnumerator NetworkLoadCoRoutine()
	{
        // Same reset as LoadData, but the table can come from a download. The coroutine suspends
        // at the yield until the request completes.
        activeTasks = new List<ActiveTask>();
        passiveTasks = new List<PassiveTask>();
        lateParseData = new Dictionary<string, Dictionary<string, string>>();

        WWW www = new WWW("https://www.dropbox.com/s/placeholder/tasks.csv?raw=1");
        yield return www;

        // A failed or empty download keeps the built-in table.
        if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text))
        {
            // Downloaded text is parsed with the same row callback, so it must have the same
            // column layout as the bundled file.
            CSVLoader.ReadCSVFromString(www.text, LoadTaskFromDictionary);
        }
        else
        {
            CSVLoader.ReadCSVFromFile("tasks", LoadTaskFromDictionary);
        }
        www.Dispose();

        // build mappings
        BuildTaskMappings();
        SetThresholds();

        lateParseData.Clear();
    }

    private void LoadTaskFromDictionary(Dictionary<string, string> lineDict)
    {
        // The first row read always becomes the active task and its enabled column is never
        // checked. For example, rows A, B (disabled) and C give active task A and passive list
        // [C].
        if (activeTasks.Count == 0)
        {
            // load user active task first (should be a bit of a hack)
            activeTasks.Add(new ActiveTask(
                                    lineDict["identifier"], 
                                    lineDict["name"],
                                    double.Parse(lineDict["value"], CultureInfo.InvariantCulture),
                                    double.Parse(lineDict["cost"], CultureInfo.InvariantCulture), 
                                    double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
                                    lineDict["valueCurrency"],
                                    lineDict["costCurrency"],
                                    double.Parse(lineDict["valueExpBase"], CultureInfo.InvariantCulture),
                                    double.Parse(lineDict["costExpBase"], CultureInfo.InvariantCulture)));
        }
        else
        {
            // disabled, skip it
            if (!bool.Parse(lineDict["enabled"])) { return; }

            // load passives
            PassiveTask passiveTask = new PassiveTask(
                                        lineDict["identifier"], 
                                        lineDict["name"],
                                        double.Parse(lineDict["value"], CultureInfo.InvariantCulture),
                                        double.Parse(lineDict["cost"], CultureInfo.InvariantCulture), 
                                        double.Parse(lineDict["cooldown"], CultureInfo.InvariantCulture),
                                        double.Parse(lineDict["valueExpBase"], CultureInfo.InvariantCulture),
                                        double.Parse(lineDict["costExpBase"], CultureInfo.InvariantCulture),
                                        lineDict["valueCurrency"],
                                        lineDict["costCurrency"],
                                        lineDict["image"],
                                        lineDict["description"]);

            // The row is kept by identifier for SetThresholds. A duplicate identifier overwrites
            // the earlier row's data while both tasks stay in passiveTasks.
            lateParseData[passiveTask.identifier] = lineDict;
            passiveTasks.Add(passiveTask);
        }
    }

    /// <summary>
    /// Only activeTasks[0] is registered, so it throws if there is no active task. taskIDs lists
    /// the active task first, then passives in list order. Each passive's sort value is its list
    /// index. With duplicate identifiers the later task wins in _passiveTaskByID.
    /// </summary>
    private void BuildTaskMappings()
    {
        taskIDs = new List<string>();
        tasksIDsByCurrency = new Dictionary<string, List<string>>();
        _activeTaskByID = new Dictionary<string, ActiveTask>();

        _activeTaskByID[activeTasks[0].identifier] = activeTasks[0];
        taskIDs.Add(activeTasks[0].identifier);
        _passiveTaskByID = new Dictionary<string, PassiveTask>();
        
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            PassiveTask passiveTask = passiveTasks[i];
            _passiveTaskByID[passiveTask.identifier] = passiveTask;
            passiveTask.sort = i;
            taskIDs.Add(passiveTask.identifier);
            if (!tasksIDsByCurrency.ContainsKey(passiveTask.baseValueCurrency))
            {
                tasksIDsByCurrency[passiveTask.baseValueCurrency] = new List<string>();
            }
            
            tasksIDsByCurrency[passiveTask.baseValueCurrency].Add(passiveTask.identifier);
        }
    }

    /// <summary>
    /// For each passive that has kept row data, cooldown and power thresholds are paired by
    /// position. For example, thresholds "10,25" with multipliers "0.5,0.5" add cooldown thresholds
    /// at levels 10 and 25. If the two lists differ in length, that whole group is skipped.
    /// Threshold levels use int.Parse with the current culture.
    /// </summary>
    private void SetThresholds()
    {

        Dictionary<string, string> taskDataDict;
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            PassiveTask passiveTask = passiveTasks[i];
            lateParseData.TryGetValue(passiveTask.identifier, out taskDataDict);
            if (taskDataDict == null) { continue; }
            string cooldownThresholds;
            string cooldownMultipliers;
            string powerThresholds;
            string powerMultipliers;

            taskDataDict.TryGetValue("cooldownThresholds", out cooldownThresholds);
            taskDataDict.TryGetValue("cooldownMultipliers", out cooldownMultipliers);
            taskDataDict.TryGetValue("powerThresholds", out powerThresholds);
            taskDataDict.TryGetValue("powerMultipliers", out powerMultipliers);

            // cooldown & power thresholds
            if (cooldownThresholds != null && cooldownThresholds.Length > 0 && cooldownMultipliers != null && cooldownMultipliers.Length > 0)
            {
                string[] thresholds = cooldownThresholds.Split(',');
                string[] multipliers = cooldownMultipliers.Split(',');

                if (thresholds.Length == multipliers.Length)
                {
                    for (int t = 0; t < thresholds.Length; t++)
                    {
                        passiveTask.AddThreshold(int.Parse(thresholds[t]), double.Parse(multipliers[t], CultureInfo.InvariantCulture), "cooldown");
                    }
                }
            }
            if (powerThresholds != null && powerThresholds.Length > 0 && powerMultipliers != null && powerMultipliers.Length > 0)
            {
                string[] thresholds = powerThresholds.Split(',');
                string[] multipliers = powerMultipliers.Split(',');

                if (thresholds.Length == multipliers.Length)
                {
                    for (int t = 0; t < thresholds.Length; t++)
                    {
                        passiveTask.AddThreshold(int.Parse(thresholds[t]), double.Parse(multipliers[t], CultureInfo.InvariantCulture), "power");
                    }
                }
            }



            // boosts
            int boostID = 0;
            List<Boost> boosts = new List<Boost>();
            // Boosts use the same consecutive boostN. prefix rule as the abilities. Indefinite and
            // constant boosts created here are marked clearOnPrestige.
            while (taskDataDict.ContainsKey("boost" + boostID + ".type") && taskDataDict["boost" + boostID + ".type"].Length > 0)
            {
                Boost boost = BoostManager.instance.CreateBoostFromDictionary(taskDataDict, "boost" + boostID + ".");

                if (boost is IndefiniteBoost)
                {
                    ((IndefiniteBoost)boost).clearOnPrestige = true;
                }
                else if (boost is ConstantBoost)
                {
                    ((ConstantBoost)boost).clearOnPrestige = true;
                }

                boosts.Add(boost);
                boostID++;
            }
            string boostThresholds;

            taskDataDict.TryGetValue("boostThresholds", out boostThresholds);

            if (boostThresholds != null && boostThresholds.Length > 0)
            {
                string[] thresholds = boostThresholds.Split(',');
                // Each boost threshold pairs with the boost at the same index. If the count
                // differs from the number of parsed boosts, no boost thresholds are added.
                if (thresholds.Length == boosts.Count)
                {
                    for (int t = 0; t < thresholds.Length; t++)
                    {
                        BoostThresholdMultiplier boostThreshold = new BoostThresholdMultiplier(int.Parse(thresholds[t]), boosts[t], "boost");
                        passiveTask.thresholds.Add(boostThreshold);
                    }
                }
            }
            // Thresholds are appended group by group (cooldown, power, boost), so they are sorted
            // once after all groups are in.
            passiveTask.SortThresholds();
        }
    }

    private void RefreshData()
    {

    }

    /// <summary>
    /// Only sets the flag. Each PassiveCoroutine keeps running but skips its countdown while
    /// paused.
    /// </summary>
    public void PauseAllTasks()
    {
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            PassiveTask task = passiveTasks[i];
            task.paused = true;
        }
    }

    public void ResumeAllTasks()
    {
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            PassiveTask task = passiveTasks[i];
            task.paused = false;
        }
    }

    /// <summary>
    /// A null passive is ignored.
    /// </summary>
    public void ActivatePassive(PassiveTask passive)
    {
        if (passive == null)
        {
            return;
        }

        // activate new task; one already running keeps its coroutine
        if (!passive.autoRun)
        {
            passive.autoRun = true;
            StartCoroutine(PassiveCoroutine(passive));
        }

        // AddExclusive keeps ownedPassives free of duplicates.
        ownedPassives.AddExclusive(passive);
    }

    /// <summary>
    /// Listeners are told of every upgrade. The delegate and analytics event fire only when notify
    /// is true.
    /// </summary>
    public void UpgradeActive(ActiveTask active, bool notify = true)
    {
        active.UpgradeTask();
        
        for (int i = 0; i < listeners.Count; i++)
        {
            ITaskManagerListener listener = listeners[i];
            listener.ActiveTaskUpgraded(active);
        }
        
        if (notify)
        {
            if (OnActiveTaskUpgraded != null)
            {
                OnActiveTaskUpgraded(active);
            }
            AnalyticsManager.instance.TagEvent("upgrade_active", new Dictionary<string,object>() {
                {"level", active.Level},
                {"increment", 1}
            });
        }
    }

    /// <summary>
    /// Runs amount silent upgrades and then reports once, with increment equal to the requested
    /// amount. Listeners still get one call per upgrade through UpgradeActive. With amount 0 or
    /// less, nothing is upgraded but the delegate and analytics event still fire.
    /// </summary>
    public void PurchaseMultipleActiveUpgrades(ActiveTask task, int amount)
    {
        int increment = amount;
        while(amount > 0)
        {
            TaskManager.instance.UpgradeActive(task, false);
            amount--;
        }
        
        if (OnActiveTaskUpgraded != null)
        {
            OnActiveTaskUpgraded(task);
        }
        AnalyticsManager.instance.TagEvent("upgrade_active", new Dictionary<string, object>() {
            {"level", task.Level},
            {"increment", increment}
        });
    }

    /// <summary>
    /// Does nothing if the passive is already owned or cannot be afforded, and sends no
    /// notification in either case.
    /// </summary>
    public void PurchasePassive(PassiveTask passive)
    {
        if (ownedPassives.Contains(passive))
        {
            return;
        }

        // check if there is enough $ to purchase
        double cost = passive.GetCost();
        // The balance is rounded before the comparison, so a balance of 99.6 can buy an item that
        // costs 100.
        double currencyAvailible = Math.Round(InventoryManager.instance.InventoryOfItem(passive.baseCostCurrency));
        
        if (cost <= currencyAvailible)
        {
            // purchase passive
            InventoryManager.instance.ChangeInventory(passive.baseCostCurrency, -passive.GetCost());
            
            // Sets the level to 1 before activating and recalculating, so the new rates include
            // this task.
            passive.SetIndex(1);
            ActivatePassive(passive);
            RecalculateCPS();
            
            for (int i = 0; i < listeners.Count; i++)
            {
                ITaskManagerListener listener = listeners[i];
                listener.PassiveTaskUpgraded(passive);
            }

            if (OnPassiveTaskPurchased != null)
            {
                OnPassiveTaskPurchased(passive);
            }
            AnalyticsManager.instance.TagEvent("purchase_passive", new Dictionary<string, object>() {
                {"identifier", passive.identifier}
            });
        }
    }

    /// <summary>
    /// No ownership or cost check is done here. Passing false for notify skips listeners, the
    /// delegate and analytics, but the rates are still recalculated.
    /// </summary>
    public void UpgradePassive(PassiveTask passive, bool notify = true)
    {
        // upgrade task
        passive.UpgradeTask();
        RecalculateCPS();

        if (notify)
        {
            for (int i = 0; i < listeners.Count; i++)
            {
                ITaskManagerListener listener = listeners[i];
                listener.PassiveTaskUpgraded(passive);
            }

            if (OnPassiveTaskPurchased != null)
            {
                OnPassiveTaskPurchased(passive);
            }
            AnalyticsManager.instance.TagEvent("upgrade_passive", new Dictionary<string, object>() {
                {"identifier", passive.identifier},
                {"level", passive.Level},
                {"increment", 1}
            });
        }
    }

    /// <summary>
    /// If the task is not owned, one unit of amount is spent on the purchase. For example, amount 5
    /// on an unowned task gives one purchase and four upgrades, and the report says increment 5.
    /// Listeners and the delegate are notified once at the end regardless.
    /// </summary>
    public void PurchaseMultiplePassiveUpgrades(PassiveTask task, int amount)
    {
        int increment = amount;
        if (!task.Owned())
        {
            TaskManager.instance.PurchasePassive(task);
            amount--;
        }
        while(amount > 0)
        {
            TaskManager.instance.UpgradePassive(task, false);
            amount--;
        }
        for (int i = 0; i < listeners.Count; i++)
        {
            ITaskManagerListener listener = listeners[i];
            listener.PassiveTaskUpgraded(task);
        }

        if (OnPassiveTaskPurchased != null)
        {
            OnPassiveTaskPurchased(task);
        }
        AnalyticsManager.instance.TagEvent("upgrade_passive", new Dictionary<string, object>() {
            {"identifier", task.identifier},
            {"level", task.Level},
            {"increment", increment}
        });
    }

    // Description:
    // Coroutine for automatically performing this passive task
    public IEnumerator PassiveCoroutine(PassiveTask passive)
    {
        // A remaining time of 0 starts a full cooldown, while a nonzero value, such as one
        // restored by SetStateOfTask, is resumed.
        if (passive.timeRemaining == 0)
        {
            passive.timeRemaining = passive.GetCoolDown();
        }

		double lastCooldown = passive.GetCoolDown();

        while(passive.autoRun)
        {
            // When the cooldown changes, the remaining time is rescaled to keep the same fraction.
            // For example, a cooldown going from 10 to 5 with 4 seconds left leaves 2.
            if (passive.GetCoolDown() != lastCooldown)
            {
                // Modify remaining time by cooldown change
                double change = passive.GetCoolDown() / lastCooldown;
                passive.timeRemaining *= change;
            }
            if (!passive.paused)
            {
                // decrement cooldown timer
                passive.timeRemaining -= Time.deltaTime;

                // The payout fires only once the time drops below zero. The overshoot is discarded
                // when the timer resets to a full cooldown, so there is at most one payout per
                // frame.
                if (passive.timeRemaining < 0)
                {
                    double gain = passive.PerformTask();
                    InventoryManager.instance.ChangeInventory(passive.baseValueCurrency, gain);

                    passive.timeRemaining = passive.GetCoolDown();

                    if (OnPassiveTaskPerformed != null)
                    {
                        OnPassiveTaskPerformed(passive);
                    }
                }
            }

			// lastCooldown is recorded after the payout, so a change made during this frame is
			// caught on the next iteration.
			lastCooldown = passive.GetCoolDown();
            // The coroutine resumes each frame and ends only when autoRun becomes false.
            yield return null;
        }
    }

    /// <summary>
    /// Looks up by identifier, not by display name, and returns null when nothing matches.
    /// </summary>
    public PassiveTask GetPassiveTaskByName(string name)
    {
        PassiveTask passiveTask = null;
        _passiveTaskByID.TryGetValue(name, out passiveTask);

        return passiveTask;
    }

    /// <summary>
    /// Returns the stored list itself when the currency is known, so changes to it alter the
    /// mapping. Otherwise it returns a new empty list.
    /// </summary>
    public List<string> GetAllPassiveTasksByCurrency(string currency)
    {
        List<string> passiveTaskIDs;
        tasksIDsByCurrency.TryGetValue(currency, out passiveTaskIDs);

        if (passiveTaskIDs == null)
        {
            passiveTaskIDs = new List<string>();
        }

        return passiveTaskIDs;
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<string> GetAllTaskIDs()
    {
        return taskIDs;
    }

    /// <summary>
    /// Passive identifiers are checked first. An owned passive is activated and the rates
    /// recalculated. An unowned one gets autoRun set to false, which ends its coroutine on its next
    /// frame. Active tasks only get their level set, and unknown identifiers are ignored.
    /// </summary>
    public void SetStateOfTask(string identifier, int level, double timeRemaining)
    {
        PassiveTask task = null;
        _passiveTaskByID.TryGetValue(identifier, out task);

        if (task != null)
        {
            task.timeRemaining = timeRemaining;
            task.SetIndex(level);

            if (task.Owned())
            {
                ActivatePassive(task);
                RecalculateCPS();
            }
            else
            {
                task.autoRun = false;
            }

            return;
        }

        ActiveTask active = null;
        _activeTaskByID.TryGetValue(identifier, out active);

        if (active != null)
        {
            active.SetIndex(level);
        }
    }

    /// <summary>
    /// A currency with no entry counts as 0. For example, base 10 and finite extra 5 give 15 when
    /// includeFiniteBoost is true and 10 otherwise.
    /// </summary>
    public double CurrencyPerSecond(bool includeFiniteBoost, bool includeIndefiniteBoost, string currencyID = "coin")
    {
        double rate = 0;
        _baseCurrencyPerSecond.TryGetValue(currencyID, out rate);

        if (includeFiniteBoost)
        {
            double finiteBoostCPS = 0;
            _finiteBoostCurrencyPerSecond.TryGetValue(currencyID, out finiteBoostCPS);
            rate += finiteBoostCPS;
        }

        if (includeIndefiniteBoost)
        {
            double indefiniteBoostCPS = 0;
            _indefiniteBoostCurrencyPerSecond.TryGetValue(currencyID, out indefiniteBoostCPS);
            rate += indefiniteBoostCPS;
        }
        return rate;
    }

    public void RecalculateCPS()
    {
        // reset dictionaries
        _baseCurrencyPerSecond.Clear();
        _finiteBoostCurrencyPerSecond.Clear();
        _indefiniteBoostCurrencyPerSecond.Clear();

        double existingValue;
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            PassiveTask passiveTask = passiveTasks[i];

            if (!passiveTask.Owned()) { continue; }

            // Base
            _baseCurrencyPerSecond.TryGetValue(passiveTask.baseValueCurrency, out existingValue);
            // The base rate is value per cooldown. For example, 25 every 10 seconds gives 2.5 per
            // second. The boost rates below add base × (multiplier − 1), so a finite multiplier of
            // 3 adds 5.0.
            double baseCPS = passiveTask.GetValue() * (1d / passiveTask.GetCoolDown());
            existingValue += baseCPS;
            _baseCurrencyPerSecond[passiveTask.baseValueCurrency] = existingValue;

            // Finite Boost
            _finiteBoostCurrencyPerSecond.TryGetValue(passiveTask.baseValueCurrency, out existingValue);
            double finiteBoostCPS = (baseCPS * (BoostManager.instance.MultiplierForTask(passiveTask.identifier, true, false) - 1));
            existingValue += finiteBoostCPS;
            _finiteBoostCurrencyPerSecond[passiveTask.baseValueCurrency] = existingValue;

            // Indefinite Boost
            _indefiniteBoostCurrencyPerSecond.TryGetValue(passiveTask.baseValueCurrency, out existingValue);
            double indefiniteBoostCPS = (baseCPS * (BoostManager.instance.MultiplierForTask(passiveTask.identifier, false, true) - 1));
            existingValue += indefiniteBoostCPS;
            _indefiniteBoostCurrencyPerSecond[passiveTask.baseValueCurrency] = existingValue;
        }

        // Listeners are notified only after all three dictionaries are rebuilt.
        for (int i = 0; i < listeners.Count; i++)
        {
            ITaskManagerListener listener = listeners[i];
            listener.CurrencyPerSecondUpdated();
        }

        if (OnCurrencyPerSecChanged != null)
        {
            OnCurrencyPerSecChanged();
        }
    }

    public void AddListener(ITaskManagerListener listener)
    {
        listeners.AddExclusive(listener);
    }

    public void RemoveListener(ITaskManagerListener listener)
    {
        listeners.Remove(listener);
    }

    /// <summary>
    /// Passives go to level 0 with no time left and active tasks go to level 1. ownedPassives is
    /// cleared afterwards, since SetStateOfTask never removes entries from it.
    /// </summary>
    public void ResetAllProgress()
    {
        // reset all passives
        for (int i = 0; i < passiveTasks.Count; i++)
        {
            Task task = passiveTasks[i];
            TaskManager.instance.SetStateOfTask(task.identifier, 0, 0);
        }

        // reset all active tasks
        for (int i = 0; i < activeTasks.Count; i++)
        {
            Task task = activeTasks[i];
            TaskManager.instance.SetStateOfTask(task.identifier, 1, 0);
        }

        ownedPassives.Clear();

        RecalculateCPS();
    }

    /// <summary>
    /// Splits delta into intervals that end where each expiring boost runs out, earliest first. In
    /// each interval, every owned passive's trigger count is computed and paid at that interval's
    /// multiplier. The leftover cooldown is carried to the next interval. Expired constant boosts
    /// are removed from BoostManager during the loop and restored afterwards. Unless simulate is
    /// true, task timers and boost durations are then advanced. In idle mode amounts are scaled and
    /// capped, and when grantCurrency is true they are added to the inventory.
    /// </summary>
    public Dictionary<string, double> TimeWarp(float delta, bool simulate = false, bool idle = false, bool grantCurrency = true)
    {
        // keeps track of the currency
        Dictionary<string, double> currencyDict = new Dictionary<string, double>();
        // Remaining cooldowns are carried between intervals here, so simulate mode never writes to
        // the tasks themselves.
        Dictionary<string, double> taskCooldownLeft = new Dictionary<string, double>();
        
        // backup constant and finite boosts
        List<ConstantBoost> savedConstantBoosts = new List<ConstantBoost>(BoostManager.instance.activeConstantBoosts);
        List<IFiniteBoost> finiteBoosts = new List<IFiniteBoost>();

        for (int i = 0; i < BoostManager.instance.runningFiniteBoosts.Count; i++)
        {
            // Only boosts with a positive duration are treated as expiring. Others stay in effect
            // for the whole warp.
            if (BoostManager.instance.runningFiniteBoosts[i].duration > 0)
            {
                finiteBoosts.Add (BoostManager.instance.runningFiniteBoosts[i]);
            }
        }

        for (int i = 0; i < BoostManager.instance.activeConstantBoosts.Count; i++)
        {
            if (BoostManager.instance.activeConstantBoosts[i].duration > 0)
            {
                finiteBoosts.Add (BoostManager.instance.activeConstantBoosts[i]);
            }
        }
        
        // Sort the finiteBoosts to easily find when they expire
        finiteBoosts.Sort(delegate(IFiniteBoost x, IFiniteBoost y) {
            return x.GetCurrentDuration().CompareTo(y.GetCurrentDuration());
        });

        float elapsed = 0;
        // go through each indefinite interval
        while (elapsed < delta)
        {
            float interval = delta - elapsed;
            if (finiteBoosts.Count > 0)
            {
                // Interval ends are measured from the start of the warp. For example, boosts
                // lasting 20 and 30 in a 55-second warp give intervals of 20, 10 and 25. A boost
                // outlasting delta is clamped to delta.
                interval = Mathf.Min(finiteBoosts[0].GetCurrentDuration(), delta) - elapsed;
            }

            for (int i = 0; i < ownedPassives.Count; i++)
            {
                PassiveTask task = ownedPassives[i];

                double timeLeft;
                if (!taskCooldownLeft.TryGetValue(task.identifier, out timeLeft))
                {
                    timeLeft = task.timeRemaining;
                }

                // The multiplier is recomputed for each interval because finiteBoosts loses its
                // earliest entry after every interval.
                double multiplier = CalculateMultiplierForTask(task, finiteBoosts);
                double currencyForTask = multiplier * task.GetValue() * (1 + task.currentThresholdMultiplier);
                double cooldown = task.GetCoolDown();

                // Get the number of triggers that have happened in "interval"
                double offset = interval + (cooldown - timeLeft);
                int triggers = (int)(offset / cooldown);

                // Apply idle restrictions
                if (idle)
                {
                    double currencyTimeLimit = IdleManager.instance.GetTimeLimitForCurrency(task.baseValueCurrency);
                    // Trigger counts are capped so they stay within the currency's idle time
                    // limit, counted from the warp start. For example, limit 30, elapsed 20 and
                    // cooldown 10 allow at most 1 trigger. A limit of 0 or less means no cap.
                    if (currencyTimeLimit > 0 && elapsed + triggers*cooldown > currencyTimeLimit)
                    {
                        triggers = Mathf.Max(0, (int)((currencyTimeLimit - elapsed) / cooldown));
                    }
                }

                // Scaling by triggers
                currencyForTask *= triggers;

                // In idle mode only currencies listed as idle currencies are collected, but
                // cooldowns still advance for every task.
                if (!idle || IdleManager.instance.idleCurrencyIDs.Contains(task.baseValueCurrency))
                {
                    double dictionaryValue = 0;
                    currencyDict.TryGetValue(task.baseValueCurrency, out dictionaryValue);

                    dictionaryValue += currencyForTask;
                    currencyDict[task.baseValueCurrency] = dictionaryValue;
                }

                // When offset is an exact multiple of cooldown, the new remaining time is a full
                // cooldown, not zero.
                double newLeft = cooldown - (offset % cooldown);
                taskCooldownLeft[task.identifier] = newLeft;

                if (!simulate)
                {
                    task.timeRemaining = newLeft;
                }

            }

            elapsed += interval;

            if (finiteBoosts.Count > 0)
            {
                // The expired constant boost is removed from BoostManager and constants are
                // refreshed, so later intervals see it gone.
                if (finiteBoosts[0] is ConstantBoost)
                {
                    BoostManager.instance.activeConstantBoosts.Remove(finiteBoosts[0] as ConstantBoost);
                    BoostManager.instance.RefreshConstants();
                }
                finiteBoosts.RemoveAt(0);
            }
        }

        if (!simulate)
        {
            // return newly running and constant boosts
            List<FiniteBoost> boosts = BoostManager.instance.runningFiniteBoosts;

            for (int i = 0; i < boosts.Count; i++)
            {
                // Each running finite boost and saved constant boost loses delta, floored at 0.
                boosts[i].currentDuration = Mathf.Max(0, boosts[i].currentDuration - delta);
            }
            for (int i = 0; i < savedConstantBoosts.Count; i++)
            {
                savedConstantBoosts[i].currentDuration = Mathf.Max(0, savedConstantBoosts[i].currentDuration - delta);
            }
        }

        // The constant boost list is restored in simulate mode too, so boosts removed during the
        // loop come back.
        BoostManager.instance.activeConstantBoosts = savedConstantBoosts;


        List<string> currencies = new List<string>(currencyDict.Keys);
        for (int i = 0; i < currencies.Count; i++)
        {
            string currency = currencies[i];
            double amount = currencyDict[currency];
            Debug.Log("TIME WARP (" + currency + "): " + amount);

            if (idle)
            {
                // The amount is scaled first and capped second. For example, 500 × 2 = 1000 capped
                // at 800 gives 800. A limit of 0 or less leaves the amount uncapped.
                amount *= IdleManager.instance.GetMultiplierForCurrency(currency);

                double limit = IdleManager.instance.GetRewardLimitForCurrency(currency);

                if (limit > 0)
                {
                    amount = Math.Min(amount, limit);
                }
                currencyDict[currency] = amount;
                Debug.Log("->IDLE: " + amount + "(limit: " + limit + ", mult: " + IdleManager.instance.GetMultiplierForCurrency(currency) + ")");
            }
            // With grantCurrency false, the amounts are only returned and the inventory is
            // unchanged.
            if (grantCurrency)
            {
                InventoryManager.instance.ChangeInventory(currency, amount);
            }
        }


        return currencyDict;
    }

    /// <summary>
    /// Builds the multiplier as 1 + taskMultiplier + (GlobalMultiplier − 1) + ((indefinite +
    /// additive finite) × global finite − 1). For example, task 0, global 1, indefinite 1.1 and one
    /// non-global finite boost of 2 give (1.1 + 2) × 1 − 1 = 2.1, so 3.1 in total. Constant boosts
    /// in the list are skipped here.
    /// </summary>
    private double CalculateMultiplierForTask(PassiveTask task, List<IFiniteBoost> finiteBoosts)
    {
        double multiplier = 1;

		multiplier += task.taskMultiplier;
        multiplier += TaskManager.instance.GlobalMultiplier - 1;

        double indefiniteMultiplier = BoostManager.instance.MultiplierForTask(task.identifier, false, true);

        double additiveFiniteMultiplier = 0;
        double finiteMultiplier = 1;
        for (int i = 0; i < finiteBoosts.Count; i++)
        {
            if (!(finiteBoosts[i] is FiniteBoost)) { continue; }

            FiniteBoost finiteBoost = finiteBoosts[i] as FiniteBoost;

            // The boost reaches the tasks live play gives it: its flag, else its whitelist less its blacklist.
            if (!BoostManager.instance.ApplicableTasksForBoost(finiteBoost).Contains(task.identifier))
            {
                // not included (hence doesn't contribute), continue
                continue;
            }

            // Global-modifier boosts multiply the combined term, while the others add to it.
            if (finiteBoost.globalModifier)
            {
                finiteMultiplier += finiteBoost.multiplier;
            }
            else
            {
                additiveFiniteMultiplier += finiteBoost.multiplier;
            }
        }

        double combinedFiniteMultiplier = (indefiniteMultiplier + additiveFiniteMultiplier) * finiteMultiplier;

        multiplier += combinedFiniteMultiplier - 1;
        return multiplier;
    }
}
