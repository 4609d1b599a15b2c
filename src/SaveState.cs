/*
 * Captures the game's persistent state from the manager singletons into plain dictionaries and
 * lists, and writes it back. SetToCurrentGameState reads the managers into the fields, and
 * SetGameToState pushes the fields back, skipping most groups whose field is null. The fields
 * travel either as one object through Serialize and Deserialize, or as several named JSON strings
 * through ToJsonDict and FromJsonDict. FromJsonDict overwrites only fields whose record and
 * sub-key are present, so it can be applied to an instance that already holds values.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SaveState
{
	public Dictionary<string, double> inventoryDictionary;
	public Dictionary<string, double> recordsDictionary;
	public Dictionary<string, int> taskLevel;
	public Dictionary<string, double> taskTimeRemaining;
	public Dictionary<string, int> achievementLevel;
	public Dictionary<string, int> abilityLevel;
	public Dictionary<string, DateTime> abilityTimes;
	public Dictionary<string, int> prestigeItemLevel;
	public Dictionary<string, DateTime> prestigeItemTimes;
	/// <summary>
	/// Holds the identifier of the manager's next prestige item, not the item itself.
	/// </summary>
	public string nextPrestigeItem;
	/// <summary>
	/// Set from DateTime.UtcNow at capture and written as text ending in Z; FromJsonDict converts
	/// the parsed value back to UTC.
	/// </summary>
	public DateTime timestamp;
	public Dictionary<string, double> sessionInventoryDictionary;
	public Dictionary<string, double> lifetimeInventoryDictionary;
	public Dictionary<string, double> inventoryMaximums;
	public List<Boost> boosts;
	public int version;
	/// <summary>
	/// This field and liveEventData are filled only when the backend reports a login at capture;
	/// otherwise they keep their earlier values, which are null on a fresh instance.
	/// </summary>
	public List<FriendData> outStandingFriendRequests;
	public Dictionary<string, object> liveEventData;

	public static int SAVE_STATE_VERSION = 382084057;

	/// <summary>
	/// Builds each level and time dictionary fresh, so entries from an earlier capture do not
	/// linger. The session, lifetime, maximum and record dictionaries and the boost list are copied
	/// into new collections, so later play does not change this snapshot through them.
	/// </summary>
	public virtual void SetToCurrentGameState()
	{
		this.inventoryDictionary = Singleton<InventoryManager>.instance.GetInventoryDictionary();

		this.taskLevel = new Dictionary<string, int>();
		this.taskTimeRemaining = new Dictionary<string, double>();

		List<PassiveTask> passiveTasks = Singleton<TaskManager>.instance.passiveTasks;
		for (int i = 0; i < passiveTasks.Count; i++)
		{
			PassiveTask pTask = passiveTasks[i];

			// An entry without an identifier has no key, so it is logged and left out of the save.
			if (pTask.identifier == null)
			{
				UnityEngine.Debug.Log("Task w/ no identifier: " + pTask.displayName);
				continue;
			}
			this.taskLevel[pTask.identifier] = pTask.Level;
			// Only passive tasks store a remaining time; active tasks store just a level.
			this.taskTimeRemaining[pTask.identifier] = pTask.timeRemaining;
		}

		List<ActiveTask> activeTasks = Singleton<TaskManager>.instance.activeTasks;
		for (int i = 0; i < activeTasks.Count; i++)
		{
			ActiveTask aTask = activeTasks[i];

			if (aTask.identifier == null)
			{
				UnityEngine.Debug.Log("Task w/ no identifier: " + aTask.displayName);
				continue;
			}
			// Active and passive tasks share taskLevel, so an active task with the same identifier
			// as a passive one overwrites that level.
			this.taskLevel[aTask.identifier] = aTask.Level;
		}

		this.achievementLevel = new Dictionary<string, int>();

		List<Achievement> achievements = Singleton<AchievementManager>.instance.achievements;
		for (int i = 0; i < achievements.Count; i++)
		{
			Achievement achievement = achievements[i];

			if (achievement.identifier == null)
			{
				UnityEngine.Debug.Log("Achivement w/ no identifier: " + achievement.GetDescription());
				continue;
			}

			// Achievements are keyed by GetNameTypeIdentifier rather than identifier, and
			// SetGameToState looks them up by the same key.
			string nameTypeIdentifier = achievement.GetNameTypeIdentifier();
			this.achievementLevel[nameTypeIdentifier] = achievement.level;
		}

		this.prestigeItemLevel = new Dictionary<string, int>();
		this.prestigeItemTimes = new Dictionary<string, DateTime>(); 

		List<PrestigeItem> items = Singleton<PrestigeItemManager>.instance.prestigeItems;
		for( int i = 0; i < items.Count; i++ )
		{
			PrestigeItem item = items[i];
			if (item.identifier == null)
			{
				UnityEngine.Debug.Log("Prestige Item w/ no identifier: " + item.description);
				continue;
			}
			this.prestigeItemLevel[item.identifier] = item.level;
			// Purchase times are stored only for items bought at least once, so level-0 items have
			// no time entry.
			if (item.level > 0)
			{
				this.prestigeItemTimes[item.identifier] = item.purchaseTime;
			}
		}

		// With no next item, the field keeps whatever value it already held.
		if (Singleton<PrestigeItemManager>.instance.nextItem != null)
		{
			this.nextPrestigeItem = Singleton<PrestigeItemManager>.instance.nextItem.identifier;
		}

		this.abilityLevel = new Dictionary<string, int>();
		this.abilityTimes = new Dictionary<string, DateTime>();

		List<Ability> abils = Singleton<AbilityManager>.instance.abilities;
		// Unlike the loops above, this one writes every ability, keyed by its identifier, with its
		// last-used time.
		for (int i = 0; i < abils.Count; i++)
		{
			Ability abil = abils[i];
			this.abilityLevel[abil.identifier] = abil.level;
			this.abilityTimes[abil.identifier] = abil.lastUsed;
		}

        this.timestamp = DateTime.UtcNow;
		this.sessionInventoryDictionary = new Dictionary<string, double>(Singleton<InventoryManager>.instance.sessionInventoryDictionary);
		this.lifetimeInventoryDictionary = new Dictionary<string, double>(Singleton<InventoryManager>.instance.lifetimeInventoryDictionary);
		this.inventoryMaximums = new Dictionary<string, double>(Singleton<InventoryManager>.instance.inventoryMaximumDictionary);
		this.recordsDictionary = new Dictionary<string, double>(Singleton<AchievementManager>.instance.records);
        // SavableBoosts decides which boosts are kept, and the result is copied into a new list.
        this.boosts = new List<Boost>(Singleton<BoostManager>.instance.SavableBoosts());

        this.version = SaveState.SAVE_STATE_VERSION;

		if (Singleton<BackendManager>.instance.loggedIn)
		{
			this.outStandingFriendRequests = new List<FriendData>(Singleton<FriendManager>.instance.friendQueue);
			this.liveEventData = Singleton<LiveEventsManager>.instance.GetSaveData();
		}
    }

	/// <summary>
	/// Each group is applied only when its field is non-null, so a save lacking a group leaves that
	/// part of the game unchanged. Prestige and ability state are the exception and are passed on
	/// even when null.
	/// </summary>
	public virtual void SetGameToState()
	{
		if (this.inventoryDictionary != null)
		{
            Singleton<InventoryManager>.instance.LoadInventory(this.inventoryDictionary);
		}

		if (this.lifetimeInventoryDictionary != null)
		{
			// Copies are assigned so the manager and this snapshot do not share dictionary
			// instances.
			Singleton<InventoryManager>.instance.lifetimeInventoryDictionary = new Dictionary<string, double>(this.lifetimeInventoryDictionary);
		}
		if (this.sessionInventoryDictionary != null)
		{
			Singleton<InventoryManager>.instance.sessionInventoryDictionary = new Dictionary<string, double>(this.sessionInventoryDictionary);
		}
		if (this.inventoryMaximums != null)
		{
			Singleton<InventoryManager>.instance.inventoryMaximumDictionary = new Dictionary<string, double>(this.inventoryMaximums);
		}

		if (this.boosts != null)
		{
			Singleton<BoostManager>.instance.LoadSavedBoosts(this.boosts);
		}

		if (this.recordsDictionary != null)
		{
			Singleton<AchievementManager>.instance.SetRecords(this.recordsDictionary);
		}

		if (this.taskLevel != null)
		{
			System.Collections.IEnumerator nameEnum = this.taskLevel.Keys.GetEnumerator();
			string taskName = null;
			double taskRemaining;
			while (nameEnum.MoveNext())
			{
				taskName = (string)nameEnum.Current;
				// Reset for each task so that, when taskTimeRemaining is null, every task is
				// restored with 0 remaining time.
				taskRemaining = 0;
				if (this.taskTimeRemaining != null)	// for backwards compat
				{
					this.taskTimeRemaining.TryGetValue(taskName, out taskRemaining);
				}
				// For example, taskLevel {"a": 3} with taskTimeRemaining {"a": 12.5} calls
				// SetStateOfTask("a", 3, 12.5).
				Singleton<TaskManager>.instance.SetStateOfTask( taskName, this.taskLevel[taskName], taskRemaining );
			}
		}

		if (this.achievementLevel != null)
		{
			// Iterates the live achievements rather than the saved keys, so saved keys with no
			// matching achievement are ignored.
			List<Achievement> achievements = Singleton<AchievementManager>.instance.achievements;
			for (int i = 0; i < achievements.Count; i++)
			{
				int value = -1;
				string idTypeName = achievements[i].GetNameTypeIdentifier();
				// TryGetValue writes 0 when the key is absent, so the -1 start value does not
				// survive a miss. An achievement missing from the save is set to level 0, and the
				// check below skips only stored negative levels.
				this.achievementLevel.TryGetValue(idTypeName, out value);
				if (value >= 0)
				{
					achievements[i].level = value;
				}
			}
		}

		// These two calls run unconditionally and receive the fields as they are, null included.
		Singleton<PrestigeItemManager>.instance.SetState(this.prestigeItemLevel, this.nextPrestigeItem, this.prestigeItemTimes);
		Singleton<AbilityManager>.instance.SetState(this.abilityLevel, this.abilityTimes);

		if(this.outStandingFriendRequests != null)
		{
			// The queue is rebuilt as a HashSet, so FriendData entries that compare equal collapse
			// to one.
			Singleton<FriendManager>.instance.friendQueue = new HashSet<FriendData>(this.outStandingFriendRequests);
		}

		if (this.liveEventData != null)
		{
			Singleton<LiveEventsManager>.instance.SetSaveData(this.liveEventData);
		}
	}

	/// <summary>
	/// Packs the state into separate JSON strings: inventory and records, task, achievement and
	/// ability levels, prestige data, four boost chunks, and live events. It reads boosts.Count, so
	/// boosts must be non-null, as it is after SetToCurrentGameState.
	/// </summary>
	public virtual Dictionary<string, string> ToJsonDict()
	{
		Dictionary<string, string> jsonDict = new Dictionary<string, string>();
		Dictionary<string, object> inventoryAndRecordsDict = new Dictionary<string, object>();

        // Written as text with a literal T and Z so that FromJsonDict can parse it and convert it
        // with ToUniversalTime.
        inventoryAndRecordsDict["ts"] = this.timestamp.ToString( "yyyy-MM-ddTHH:mm:ssZ" );
		inventoryAndRecordsDict["v"] = this.version;
		inventoryAndRecordsDict["inv"] = this.inventoryDictionary;
		inventoryAndRecordsDict["inv.session"] = this.sessionInventoryDictionary;
		inventoryAndRecordsDict["inv.life"] = this.lifetimeInventoryDictionary;
		inventoryAndRecordsDict["inv.max"] = this.inventoryMaximums;
		inventoryAndRecordsDict["recs"] = this.recordsDictionary;

		// Account info stored in PlayerPrefs is embedded under "acc" only when it is non-empty and
		// parses as JSON.
		string accountInfoStr = UnityEngine.PlayerPrefs.GetString("accountInfo");
		Object accountInfoObj;
		if(!string.IsNullOrEmpty(accountInfoStr) && PlayFab.SimpleJson.TryDeserializeObject(accountInfoStr, out accountInfoObj))
		{
			IDictionary<string, object> accountInfoDict = accountInfoObj as IDictionary<string, object>;
			inventoryAndRecordsDict["acc"] = accountInfoDict;
		}

		jsonDict["save.inv_rec"] = PlayFab.SimpleJson.SerializeObject(inventoryAndRecordsDict);

		Dictionary<string, object> taskAchievementAbilityDict = new Dictionary<string, object>();
		taskAchievementAbilityDict["task"] = this.taskLevel;
		taskAchievementAbilityDict["task.time"] = this.taskTimeRemaining;
		taskAchievementAbilityDict["cheev"] = this.achievementLevel;
		taskAchievementAbilityDict["ab"] = this.abilityLevel;
		// DateTime values are turned into formatted strings here, and ConvertObjToTimes parses
		// them on load.
		taskAchievementAbilityDict["ab.time"] = this.ConvertTimesToStr(this.abilityTimes);
		jsonDict["save.task_ach_ab"] = PlayFab.SimpleJson.SerializeObject(taskAchievementAbilityDict);

		Dictionary<string, object> prestigeDict = new Dictionary<string, object>();
		prestigeDict["pres"] = this.prestigeItemLevel;
		prestigeDict["pres.times"] = this.ConvertTimesToStr(this.prestigeItemTimes);
		prestigeDict["pres.next"] = this.nextPrestigeItem;
		jsonDict["save.pres"] = PlayFab.SimpleJson.SerializeObject(prestigeDict);


		// Boosts are split into chunks, each stored as its own record. A new chunk starts once the
		// current one holds 101 entries, so 250 boosts give chunks of 101, 101 and 48.
		List<object> boostChunk = new List<object>();
		List<object> boostChunks = new List<object>();
		boostChunks.Add(boostChunk);
		for(int i = 0; i < this.boosts.Count; i++)
		{
			if(boostChunk.Count > 100)
			{
				boostChunk = new List<object>();
				boostChunks.Add(boostChunk);
			}
			boostChunk.Add(this.boosts[i].ToJsonDict());
		}

		// Exactly four keys are written, "boosts" and then "boosts1" to "boosts3"; any key without
		// a chunk gets the empty array "[]".
		for(int i = 0; i < 4; i++)
		{
			string key = "boosts" + (i == 0 ? string.Empty : i.ToString());
			if(i < boostChunks.Count)
			{
				jsonDict[key] = PlayFab.SimpleJson.SerializeObject(boostChunks[i]);
			}
			else
			{
				jsonDict[key] = "[]";
			}
		}

		// liveEventData is null when the capture was made while logged out, and is then serialized
		// as JSON null.
		jsonDict["live_events"] = PlayFab.SimpleJson.SerializeObject(this.liveEventData);

		return jsonDict;
	}

	/// <summary>
	/// Each record and each sub-key is optional, and a missing one leaves its field unchanged.
	/// Inside "save.inv_rec", "ts" and "v" are read by indexer, so that record throws if either is
	/// missing.
	/// </summary>
	public virtual void FromJsonDict( Dictionary<string, PlayFab.ClientModels.UserDataRecord> jsonDict)
	{
		PlayFab.ClientModels.UserDataRecord userDataRecord;
		if(jsonDict.TryGetValue("save.inv_rec", out userDataRecord))
		{
			Object invRecObj;
			if(PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out invRecObj))
			{
				IDictionary<string, object> invRecDict = invRecObj as IDictionary<string, object>;
				// The text ends in Z, so Parse gives local time, and ToUniversalTime turns it back
				// into the saved UTC instant.
				this.timestamp = DateTime.Parse(invRecDict["ts"] as string).ToUniversalTime();
				this.version = Convert.ToInt32(invRecDict["v"]);

				Object outObj;
				if(invRecDict.TryGetValue("inv", out outObj))
				{
					this.inventoryDictionary = this.ConvertObjToDoubles(outObj);
				}
				if(invRecDict.TryGetValue("inv.session", out outObj))
				{
					this.sessionInventoryDictionary = this.ConvertObjToDoubles(outObj);
				}
				if(invRecDict.TryGetValue("inv.life", out outObj))
				{
					this.lifetimeInventoryDictionary = this.ConvertObjToDoubles(outObj);
				}
				if(invRecDict.TryGetValue("inv.max", out outObj))
				{
					this.inventoryMaximums = this.ConvertObjToDoubles(outObj);
				}
				if(invRecDict.TryGetValue("recs", out outObj))
				{
					this.recordsDictionary = this.ConvertObjToDoubles(outObj);
				}
			}
		}

		if(jsonDict.TryGetValue("save.task_ach_ab", out userDataRecord))
		{
			Object taskAchAbObj;
			if(PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out taskAchAbObj))
			{
				IDictionary<string, object> taskAchAbDict = taskAchAbObj as IDictionary<string, object>;
				Object outObj;
				if(taskAchAbDict.TryGetValue("task", out outObj))
				{
					this.taskLevel = this.ConvertObjToInts(outObj);
				}
				if(taskAchAbDict.TryGetValue("task.time", out outObj))
				{
					this.taskTimeRemaining = this.ConvertObjToDoubles(outObj);
				}
				if(taskAchAbDict.TryGetValue("cheev", out outObj))
				{
					this.achievementLevel = this.ConvertObjToInts(outObj);
				}
				if(taskAchAbDict.TryGetValue("ab", out outObj))
				{
					this.abilityLevel = this.ConvertObjToInts(outObj);
				}
				if(taskAchAbDict.TryGetValue("ab.time", out outObj))
				{
					this.abilityTimes = this.ConvertObjToTimes(outObj);
				}
			}
		}

		if(jsonDict.TryGetValue("save.pres", out userDataRecord))
		{
			Object presObj;
			if(PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out presObj))
			{
				IDictionary<string, object> presDict = presObj as IDictionary<string, object>;
				Object outObj;
				if(presDict.TryGetValue("pres", out outObj))
				{
					this.prestigeItemLevel = this.ConvertObjToInts(outObj);
				}
				if(presDict.TryGetValue("pres.times", out outObj))
				{
					this.prestigeItemTimes = this.ConvertObjToTimes(outObj);
				}
				if(presDict.TryGetValue("pres.next", out outObj))
				{
					this.nextPrestigeItem = outObj as string;
				}
			}
		}

		// Reads "boosts", "boosts1", "boosts2" and so on until a key is missing or fails to parse.
		// The number of chunks it accepts is therefore not limited to four.
		int numberOfBoostLists = 0;
		bool keepLoading = true;
		while(keepLoading)
		{
			string key = "boosts" + (numberOfBoostLists == 0 ? string.Empty : numberOfBoostLists.ToString());
			if(jsonDict.TryGetValue(key, out userDataRecord))
			{
				Object boostObj;
				if(PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out boostObj))
				{
					IList<object> boostList = boostObj as IList<object>;
					// Loaded boosts are appended to any list already held rather than replacing
					// it.
					if(this.boosts == null)
					{
						this.boosts = new List<Boost>();
					}
					for(int i = 0; i < boostList.Count; i++)
					{
						IDictionary<string, object> boostDict = boostList[i] as IDictionary<string, object>;
						// "t" holds a type name resolved with Type.GetType. Anything not
						// assignable to Boost throws, and the type needs a public parameterless
						// constructor for Activator.CreateInstance.
						Type t = Type.GetType(boostDict["t"] as string);
						if(t == null || !typeof(Boost).IsAssignableFrom(t))
						{
							throw new InvalidCastException("Saved boost type is not a Boost: " + (boostDict["t"] as string));
						}
						Boost boost = (Boost)Activator.CreateInstance(t);
						boost.FromJsonDict(boostDict);
						boosts.Add(boost);
					}

					numberOfBoostLists++;
				}
				else
				{
					keepLoading = false;
				}
			}
			else
			{
				keepLoading = false;
			}
		}

		if(jsonDict.TryGetValue("live_events", out userDataRecord))
		{
			Object leDataObj;
			if(PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out leDataObj) && leDataObj != null)
			{
				// Copied into a new Dictionary so the field has the declared concrete type. A save
				// made while logged out holds null here and leaves the field as it is.
				this.liveEventData = new Dictionary<string, object>(leDataObj as IDictionary<string, object>);
			}
		}
	}

	/// <summary>
	/// Formats each time with the same pattern as the timestamp.
	/// </summary>
	private Dictionary<string,string> ConvertTimesToStr(Dictionary<string,DateTime> dict)
	{
		Dictionary<string, string> retDict = new Dictionary<string, string>();
		List<string> keys = new List<string>(dict.Keys);
		for(int i = 0; i < keys.Count; i++)
		{
			string key = keys[i];
            retDict[key] = dict[key].ToString("yyyy-MM-ddTHH:mm:ssZ");
		}
		return retDict;
	}

	private Dictionary<string,double> ConvertObjToDoubles(Object obj)
	{
		IDictionary<string, object> fromDict = obj as IDictionary<string, object>;
		Dictionary<string, double> retDict = new Dictionary<string, double>();
		List<string> keys = new List<string>(fromDict.Keys);
		for(int i = 0; i < keys.Count; i++)
		{
			string key = keys[i];
			retDict[key] = Convert.ToDouble(fromDict[key]);
		}
		return retDict;
	}

	/// <summary>
	/// Works like ConvertObjToDoubles but uses Convert.ToInt32, which rounds a fractional value to
	/// the nearest integer, with halves going to the even one (2.5 becomes 2).
	/// </summary>
	private Dictionary<string,int> ConvertObjToInts(Object obj)
	{
		IDictionary<string, object> fromDict = obj as IDictionary<string, object>;
		Dictionary<string, int> retDict = new Dictionary<string, int>();
		List<string> keys = new List<string>(fromDict.Keys);
		for(int i = 0; i < keys.Count; i++)
		{
			string key = keys[i];
			retDict[key] = Convert.ToInt32(fromDict[key]);
		}
		return retDict;
	}

	/// <summary>
	/// Parses each stored time string and converts the result to UTC.
	/// </summary>
	private Dictionary<string,DateTime> ConvertObjToTimes(Object obj)
	{
		IDictionary<string, object> fromDict = obj as IDictionary<string, object>;
		Dictionary<string, DateTime> retDict = new Dictionary<string, DateTime>();
		List<string> keys = new List<string>(fromDict.Keys);
		for(int i = 0; i < keys.Count; i++)
		{
			string key = keys[i];
			retDict[key] = DateTime.Parse(fromDict[key] as string).ToUniversalTime();
		}
		return retDict;
	}

	/// <summary>
	/// Serializes the whole object in one piece with the engine serializer, unlike the split
	/// records of ToJsonDict.
	/// </summary>
	public string Serialize()
	{
		return IdleEngine.Modules.Serializer.SerializeObject(this);
	}

	public virtual void Deserialize(string serializedData)
	{
		// Deserializes into a temporary instance and copies it into this one, so an existing
		// object can be filled; the cast throws if the data is not a SaveState.
		SaveState tempState = (SaveState)IdleEngine.Modules.Serializer.DeserializeObject(serializedData);
		this.Clone(tempState);
	}

    /// <summary>
    /// Copies every field by reference, so this instance shares its collections with state. The
    /// method is virtual, so a subclass can extend the copy.
    /// </summary>
    protected virtual void Clone(SaveState state)
    {
        this.version = state.version;
        this.inventoryDictionary = state.inventoryDictionary;
        this.taskLevel = state.taskLevel;
        this.taskTimeRemaining = state.taskTimeRemaining;
        this.achievementLevel = state.achievementLevel;
        this.abilityLevel = state.abilityLevel;
        this.abilityTimes = state.abilityTimes;
        this.prestigeItemLevel = state.prestigeItemLevel;
        this.prestigeItemTimes = state.prestigeItemTimes;
        this.nextPrestigeItem = state.nextPrestigeItem;
        this.timestamp = state.timestamp;
        this.sessionInventoryDictionary = state.sessionInventoryDictionary;
        this.lifetimeInventoryDictionary = state.lifetimeInventoryDictionary;
        this.inventoryMaximums = state.inventoryMaximums;
        this.recordsDictionary = state.recordsDictionary;
		this.boosts = state.boosts;
		this.outStandingFriendRequests = state.outStandingFriendRequests;
		this.liveEventData = state.liveEventData;
    }

}
