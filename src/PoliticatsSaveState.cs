/*
 * Moves the game's cat, accessory, locale and election state between the running managers and
 * plain fields, and between those fields and two JSON records of a cloud save.
 * SetToCurrentGameState reads GameManager and CustomizationManager, and SetGameToState writes them
 * back. ToJsonDict and FromJsonDict serialise and parse the fields, each running its SaveState
 * base step first. The locale fields are keyed by the identifiers LocaleIdentifiers gathers from
 * the election levels, so saving and restoring walk the same set. A field a save lacks stays null,
 * and restoring then mostly keeps the game's current value or falls back to defaults.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// The game's own part of a save, on top of SaveState: the cat's name and slogan, owned and
/// equipped accessories, each locale's town index and progress, the opponent shufflebag and
/// whether the coming election was already attempted. In the cloud it adds the records
/// "save.cat" and "save.election".
/// </summary>
[Serializable]
public class PoliticatsSaveState : SaveState
{
	public string catName;
	public string catSlogan;
	/// <summary>
	/// Holds owned accessories only, each as true; SetToCurrentGameState never stores false, though
	/// a loaded record can carry it.
	/// </summary>
	public Dictionary<string, bool> ownedAccessories;
	/// <summary>
	/// Filled from CustomizationManager.SavableAccessories, so which categories appear is decided
	/// there.
	/// </summary>
	public Dictionary<CatAccessory.AccessoryCategory, string> equippedAccessories;
	/// <summary>
	/// Keyed by the identifiers LocaleIdentifiers returns, as is localeProgress; on restore a
	/// locale missing from either keeps its current value.
	/// </summary>
	public Dictionary<string, int> localeIndex;
	public Dictionary<string, double> localeProgress;
	/// <summary>
	/// Null when GameManager had no bag or nothing filled it; a saved empty bag is ignored on
	/// restore, like a null one.
	/// </summary>
	public List<int> opponentShufflebag;
	public bool attemptedElection;

	public override void SetToCurrentGameState()
	{
		base.SetToCurrentGameState();

		GameManager gameManager = Singleton<GameManager>.instance;
		this.catName = gameManager.catName;
		this.catSlogan = gameManager.catSlogan;

		this.ownedAccessories = new Dictionary<string, bool>();
		List<CatAccessory> accessories = new List<CatAccessory>(Singleton<CustomizationManager>.instance.accessories.Values);
		// Unowned accessories are left out rather than stored as false.
		for (int i = 0; i < accessories.Count; i++)
		{
			if (accessories[i].owned)
			{
				this.ownedAccessories[accessories[i].identifier] = true;
			}
		}
		this.equippedAccessories = Singleton<CustomizationManager>.instance.SavableAccessories();

		this.localeIndex = new Dictionary<string, int>();
		this.localeProgress = new Dictionary<string, double>();
		// A locale shared by several election levels is read once, since LocaleIdentifiers drops
		// repeats.
		List<string> localeIds = LocaleIdentifiers();
		for (int i = 0; i < localeIds.Count; i++)
		{
			ElectionLocale locale = gameManager.GetElectionLocale(localeIds[i]);
			this.localeIndex[localeIds[i]] = locale.index;
			this.localeProgress[localeIds[i]] = locale.progress;
		}

		// A new list, so later changes to GameManager's bag leave this snapshot unchanged.
		this.opponentShufflebag = gameManager.opponentShufflebag == null ? null : new List<int>(gameManager.opponentShufflebag);
		this.attemptedElection = gameManager.AttemptedElection;
	}

	/// <summary>
	/// Runs before GameManager's load callback sets the election level, so the locales and the
	/// shufflebag are in place when SetElectionLevel picks the current locale and opponent. A save
	/// without accessory ownership (or no save: a new game) starts from the catalogue's defaults.
	/// </summary>
	public override void SetGameToState()
	{
		base.SetGameToState();

		GameManager gameManager = Singleton<GameManager>.instance;
		// A save without a name or slogan keeps the ones GameManager already holds.
		if (this.catName != null)
		{
			gameManager.catName = this.catName;
		}
		if (this.catSlogan != null)
		{
			gameManager.catSlogan = this.catSlogan;
		}

		CustomizationManager customization = Singleton<CustomizationManager>.instance;
		// Null means no ownership record at all; an empty dictionary is not treated as missing and
		// still goes to SetOwnedAccessories.
		if (this.ownedAccessories == null)
		{
			customization.Reset();
		}
		else
		{
			customization.SetOwnedAccessories(this.ownedAccessories);
		}
		// Accessories no longer in the catalogue are dropped; SetEquippedAccessories puts the
		// default skin on when none is left.
		Dictionary<CatAccessory.AccessoryCategory, string> equipped = new Dictionary<CatAccessory.AccessoryCategory, string>();
		if (this.equippedAccessories != null)
		{
			List<CatAccessory.AccessoryCategory> categories = new List<CatAccessory.AccessoryCategory>(this.equippedAccessories.Keys);
			for (int i = 0; i < categories.Count; i++)
			{
				string identifier = this.equippedAccessories[categories[i]];
				// A null identifier is skipped as well, so a category saved as JSON null is left
				// out of what SetEquippedAccessories receives.
				if (identifier != null && customization.accessories.ContainsKey(identifier))
				{
					equipped[categories[i]] = identifier;
				}
			}
		}
		customization.SetEquippedAccessories(equipped);

		List<string> localeIds = LocaleIdentifiers();
		for (int i = 0; i < localeIds.Count; i++)
		{
			ElectionLocale locale = gameManager.GetElectionLocale(localeIds[i]);
			int index;
			// Index and progress are looked up separately, so a save holding one of them for a
			// locale but not the other restores just that one.
			if (this.localeIndex != null && this.localeIndex.TryGetValue(localeIds[i], out index))
			{
				locale.index = index;
			}
			double progress;
			if (this.localeProgress != null && this.localeProgress.TryGetValue(localeIds[i], out progress))
			{
				locale.progress = progress;
			}
		}

		if (this.opponentShufflebag != null && this.opponentShufflebag.Count > 0)
		{
			// Copied so the game and this save object never share the list.
			gameManager.opponentShufflebag = new List<int>(this.opponentShufflebag);
		}
		// Applied unconditionally, so a state whose flag was never filled restores false, the bool
		// default.
		gameManager.AttemptedElection = this.attemptedElection;
	}

	public override Dictionary<string, string> ToJsonDict()
	{
		// The base records come first, and the game's two records join the same dictionary.
		Dictionary<string, string> jsonDict = base.ToJsonDict();

		Dictionary<string, object> catDict = new Dictionary<string, object>();
		catDict["name"] = this.catName;
		catDict["slogan"] = this.catSlogan;
		// Copied into object-valued dictionaries, which SimpleJson writes as JSON objects. A null
		// field is written as an empty object, so after a round trip ownedAccessories is empty
		// rather than null, and SetGameToState calls SetOwnedAccessories instead of Reset.
		Dictionary<string, object> owned = new Dictionary<string, object>();
		if (this.ownedAccessories != null)
		{
			foreach (KeyValuePair<string, bool> pair in this.ownedAccessories)
			{
				owned[pair.Key] = pair.Value;
			}
		}
		catDict["owned"] = owned;
		Dictionary<string, object> equipped = new Dictionary<string, object>();
		if (this.equippedAccessories != null)
		{
			foreach (KeyValuePair<CatAccessory.AccessoryCategory, string> pair in this.equippedAccessories)
			{
				// JSON keys must be strings, so enum categories go through
				// AccessoryCategoryToString; FromJsonDict maps them back with
				// AccessoryCategoryFromString.
				equipped[CatAccessory.AccessoryCategoryToString(pair.Key)] = pair.Value;
			}
		}
		catDict["equipped"] = equipped;
		jsonDict["save.cat"] = PlayFab.SimpleJson.SerializeObject(catDict);

		Dictionary<string, object> electionDict = new Dictionary<string, object>();
		Dictionary<string, object> indexes = new Dictionary<string, object>();
		Dictionary<string, object> progresses = new Dictionary<string, object>();
		if (this.localeIndex != null)
		{
			foreach (KeyValuePair<string, int> pair in this.localeIndex)
			{
				indexes[pair.Key] = pair.Value;
			}
		}
		if (this.localeProgress != null)
		{
			foreach (KeyValuePair<string, double> pair in this.localeProgress)
			{
				progresses[pair.Key] = pair.Value;
			}
		}
		electionDict["locale.index"] = indexes;
		electionDict["locale.progress"] = progresses;
		// Boxed ints in a List<object> are written as a JSON array; a null bag becomes [] and
		// reads back as an empty list.
		List<object> bag = new List<object>();
		if (this.opponentShufflebag != null)
		{
			for (int i = 0; i < this.opponentShufflebag.Count; i++)
			{
				bag.Add(this.opponentShufflebag[i]);
			}
		}
		electionDict["shufflebag"] = bag;
		electionDict["attempted"] = this.attemptedElection;
		jsonDict["save.election"] = PlayFab.SimpleJson.SerializeObject(electionDict);

		return jsonDict;
	}

	public override void FromJsonDict(Dictionary<string, PlayFab.ClientModels.UserDataRecord> jsonDict)
	{
		base.FromJsonDict(jsonDict);

		PlayFab.ClientModels.UserDataRecord userDataRecord;
		object parsed;
		object outObj;
		// A missing or unparsable record leaves every cat field as it was before this call.
		if (jsonDict.TryGetValue("save.cat", out userDataRecord) && PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out parsed))
		{
			IDictionary<string, object> catDict = parsed as IDictionary<string, object>;
			if (catDict.TryGetValue("name", out outObj))
			{
				this.catName = outObj as string;
			}
			if (catDict.TryGetValue("slogan", out outObj))
			{
				this.catSlogan = outObj as string;
			}
			if (catDict.TryGetValue("owned", out outObj))
			{
				// A present key replaces the whole dictionary; nothing from the previous value is
				// merged in.
				this.ownedAccessories = new Dictionary<string, bool>();
				foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)outObj)
				{
					this.ownedAccessories[pair.Key] = Convert.ToBoolean(pair.Value);
				}
			}
			if (catDict.TryGetValue("equipped", out outObj))
			{
				this.equippedAccessories = new Dictionary<CatAccessory.AccessoryCategory, string>();
				foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)outObj)
				{
					CatAccessory.AccessoryCategory category = CatAccessory.AccessoryCategoryFromString(pair.Key);
					// Keys that AccessoryCategoryFromString maps to None are skipped.
					if (category != CatAccessory.AccessoryCategory.None)
					{
						this.equippedAccessories[category] = pair.Value as string;
					}
				}
			}
		}

		if (jsonDict.TryGetValue("save.election", out userDataRecord) && PlayFab.SimpleJson.TryDeserializeObject(userDataRecord.Value, out parsed))
		{
			IDictionary<string, object> electionDict = parsed as IDictionary<string, object>;
			if (electionDict.TryGetValue("locale.index", out outObj))
			{
				this.localeIndex = new Dictionary<string, int>();
				foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)outObj)
				{
					// Convert is used rather than a cast, because SimpleJson hands back JSON
					// numbers as long or double, which cannot be unboxed straight to int.
					this.localeIndex[pair.Key] = Convert.ToInt32(pair.Value);
				}
			}
			if (electionDict.TryGetValue("locale.progress", out outObj))
			{
				this.localeProgress = new Dictionary<string, double>();
				foreach (KeyValuePair<string, object> pair in (IDictionary<string, object>)outObj)
				{
					this.localeProgress[pair.Key] = Convert.ToDouble(pair.Value);
				}
			}
			if (electionDict.TryGetValue("shufflebag", out outObj))
			{
				this.opponentShufflebag = new List<int>();
				foreach (object slot in (IList<object>)outObj)
				{
					this.opponentShufflebag.Add(Convert.ToInt32(slot));
				}
			}
			if (electionDict.TryGetValue("attempted", out outObj))
			{
				this.attemptedElection = Convert.ToBoolean(outObj);
			}
		}
	}

	protected override void Clone(SaveState state)
	{
		base.Clone(state);

		// A source of another SaveState type sets only the base part.
		PoliticatsSaveState gameState = state as PoliticatsSaveState;
		if (gameState != null)
		{
			this.catName = gameState.catName;
			this.catSlogan = gameState.catSlogan;
			// The collections are shared with the source, not copied, so changing one state's
			// dictionaries or list changes the other's.
			this.ownedAccessories = gameState.ownedAccessories;
			this.equippedAccessories = gameState.equippedAccessories;
			this.localeIndex = gameState.localeIndex;
			this.localeProgress = gameState.localeProgress;
			this.opponentShufflebag = gameState.opponentShufflebag;
			this.attemptedElection = gameState.attemptedElection;
		}
	}

	/// <summary>
	/// The locales named by the election levels, each once, in level order.
	/// </summary>
	private static List<string> LocaleIdentifiers()
	{
		List<string> identifiers = new List<string>();
		ElectionLevel level;
		// Asks for levels 0, 1, 2 and so on until GetElectionLevel returns null, skipping levels
		// without a locale; levels naming X, X, Y in turn give [X, Y].
		for (int i = 0; (level = Singleton<GameManager>.instance.GetElectionLevel(i)) != null; i++)
		{
			if (level.electionLocale != null && !identifiers.Contains(level.electionLocale))
			{
				identifiers.Add(level.electionLocale);
			}
		}
		return identifiers;
	}
}
