using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Boost
{
	/// <summary>
	/// The multiplier delivered by this boost.
	/// </summary>
	public double multiplier;

	/// <summary>
	/// The identifier.
	/// 
	/// </summary>
	/// Usually the name of the task, but could also be an itemIdentifier
	/// or something entirely different
	public string identifier;

	/// <summary>
	/// Extension of the <code>identifier</code>.
	/// 
	/// But instead of an item identifier or other specific entity, the <code>flag</code>
	/// is used to specify a CLASS of items or more high level features to be
	/// affected by the harvest.  <p>If the <code>flag</code> property is non-null,
	/// then the boost will apply to all <code>Task</code>s of the type or class
	/// applied by the boost.  In this case, the <code>identifier</code> is ignored.
	/// However, the <code>flag</code> will not override the active task.</p>
	/// <p>Currently recognized flags:</p>
	/// <ul>
	///    <li>all: applies to all tasks including active tasks</li>
	///    
	///    <li>production: for Boosts associated with generating a resource additive</li>
	///    <li>cost: for Boosts associated with reducing the cost of a resource</li>
	///    <li>fee: for Boosts associated with reducing the Lucky Pig fee</li>
	///    
	///    <li>each of ProductionTypes</li>
	///    <li>each of the currency identifiers</li>
	/// </ul>
	/// </summary>
	public string flag;

	/// <summary>
	/// Used when flag is null. Both lists are saved only when no flag is set.
	/// </summary>
	public List<string> whitelistedTaskIDs = new List<string>();

	// Tasks which should be exluded from this boost
	public List<string> blacklistedTaskIDs = new List<string>();

	public bool isNotSaveable;

	public Boost(double multiplier, string identifier)
	{
		this.multiplier = multiplier;
		this.identifier = identifier;
	}

	public Boost(double multiplier, string identifier, string flag) : this(multiplier, identifier)
	{
		this.flag = flag;
	}

	/// <summary>
	/// Gets a random identifier from 0 to 9999, so two such boosts can share one.
	/// </summary>
	public Boost(double multiplier)
		: this(multiplier, UnityEngine.Random.Range(0, 10000).ToString())
	{ }

	public Boost()
	{ }

	/// <summary>
	/// For subclassing
	/// </summary>
	/// <param name="boost"></param>
	public Boost(Boost boost)
	{
		this.multiplier = boost.multiplier;
		this.identifier = boost.identifier;
		this.flag = boost.flag;
		this.isNotSaveable = boost.isNotSaveable;
		// The same list instances are shared with the source boost, so editing one boost's lists
		// changes both.
		this.whitelistedTaskIDs = boost.whitelistedTaskIDs;
		this.blacklistedTaskIDs = boost.blacklistedTaskIDs;
	}

	public virtual Boost Clone()
	{
		return new Boost(this);
	}

	public virtual bool BoostsCurrency(string currency)
	{
		// Apart from flag matches, only the first passive task producing the currency is checked.
		if (this.flag == currency || this.flag == BoostManager.AllCurrencies)
		{ return true; }
		else
		{
			List<string> taskIDs = TaskManager.instance.GetAllPassiveTasksByCurrency(currency);
			if (taskIDs.Count == 0)
				return false;
			else
			{
				string taskID = taskIDs[0];
				return BoostManager.instance.ApplicableTasksForBoost(this).Contains(taskID);
			}
		}
	}

	public virtual bool BoostsActive()
	{
		// Any flag other than "active" excludes the active task here, including "all".
		if (this.flag == BoostManager.ActiveTaskFlag)
			return true;
		else if (flag != null)
			return false;
		else
			return BoostManager.instance.ApplicableTasksForBoost(this).Contains(TaskManager.instance.activeTasks[0].identifier);
	}

	public virtual Dictionary<string, object> ToJsonDict()
	{
		var dict = new Dictionary<string, object>();
		// Short keys keep the save small. "t" records the runtime type.
		dict["t"] = GetType().Name;
		dict["i"] = identifier;
		dict["m"] = multiplier;
		// A flag and the task lists are saved as alternatives, and FromJsonDict reads them the
		// same way.
		if (flag != null)
			dict["f"] = flag;
		else
		{
			if (blacklistedTaskIDs != null && blacklistedTaskIDs.Count > 0)
				dict["bl"] = blacklistedTaskIDs;
			if (whitelistedTaskIDs != null && whitelistedTaskIDs.Count > 0)
				dict["wl"] = whitelistedTaskIDs;
		}

		return dict;
	}

	public virtual void FromJsonDict(IDictionary<string, object> dict)
	{
		identifier = dict["i"] as string;
		multiplier = Convert.ToDouble(dict["m"]);

		object obj;
		if (dict.TryGetValue("f", out obj))
			flag = obj as string;
		else
		{
			if (dict.TryGetValue("bl", out obj))
				blacklistedTaskIDs = this.ConvertObjToStrings(obj);
			if (dict.TryGetValue("wl", out obj))
				whitelistedTaskIDs = this.ConvertObjToStrings(obj);
		}
	}

	private List<string> ConvertObjToStrings(object obj)
	{
		// Expects the deserialized list form, with one string per element.
		var objects = obj as IList<object>;
		var lst = new List<string>();
		for (int i = 0; i < objects.Count; i++)
		{
			lst.Add(objects[i] as string);
		}
		return lst;
	}
}
