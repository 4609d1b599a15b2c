/*
 * Keeps a dictionary of named numeric records and a list of tiered achievements loaded from CSV,
 * and turns a claimed achievement into a running boost. Records change through UpdateRecord (add)
 * or SetRecord (overwrite); both notify OnRecordUpdated unless the name starts with an underscore.
 * SetRecords loads saved records and then derives the launch count and install date, which are
 * themselves kept as records under "eternal_" names. Claiming raises an achievement's level and
 * runs a copy of its base boost named after that level, and ClearBoosts relies on that naming to
 * remove the copies on Reset.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System;
using System.Globalization;

public class AchievementManager : Singleton<AchievementManager> {
	public List<Achievement> achievements = new List<Achievement>();

	public delegate void AchievementAttained(Achievement achievement, Boost boost);
	/// <summary>
	/// A plain delegate field rather than an event, so any assignment replaces the existing
	/// subscribers.
	/// </summary>
	public AchievementAttained OnAchievementAttained;

	public delegate void RecordUpdated(string record, double value);
	public RecordUpdated OnRecordUpdated;

	public Dictionary<string, double> records = new Dictionary<string, double>();
	/// <summary>
	/// Stored in records as an OLE Automation date, a double counting days.
	/// </summary>
	public DateTime installDate = DateTime.Now;
	public int launchCount = 1;

	protected override void Awake() {
		base.Awake();

		// Seeds the counters before any saved state arrives; SetRecords later replaces the whole
		// dictionary when given one.
		UpdateRecord("eternal_launch_count", launchCount);
		UpdateRecord("eternal_install_date", DateTime.Now.ToOADate());

		// Load achievements
		CSVLoader.ReadCSVFromFile("achievements", delegate (Dictionary<string, string> lineDict) {
			// Rows whose "enabled" column parses as false are skipped entirely.
			bool enabled = bool.Parse(lineDict["enabled"]);
			if(!enabled) {
				return;
			}
			string type = lineDict["type"];

			// thresholds and multipliers are parallel comma lists; for example, "10,100" with
			// "2,3" gives two tiers. The loop runs over thresholds, so multipliers needs at least
			// as many entries. Parsing uses the invariant culture, so a dot is always the decimal
			// separator.
			string[] thresholds = lineDict["thresholds"].Split(',');
			string[] multipliers = lineDict["multipliers"].Split(',');
			List<double> parsedThresholds = new List<double>();
			List<double> parsedMultipliers = new List<double>();
			for(int i = 0; i < thresholds.Length; i++) {
				parsedThresholds.Add(double.Parse(thresholds[i], CultureInfo.InvariantCulture));
				parsedMultipliers.Add(double.Parse(multipliers[i], CultureInfo.InvariantCulture));
			}

			// Unknown type names are dropped here without a message, unlike in
			// CreateAchievementFromDictionary.
			if(type == "CurrencyAmountAchievement") {
				achievements.Add(new CurrencyAmountAchievement(lineDict["identifier"], lineDict["description"],
					BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost."), 
					parsedThresholds,
					parsedMultipliers));
			} else if(type == "RecordAmountAchievement") {
				achievements.Add(new RecordAmountAchievement(lineDict["identifier"], lineDict["description"],
					BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost."), 
					parsedThresholds,
					parsedMultipliers));
			} else if(type == "TaskRateAchievement") {
				achievements.Add(new TaskRateAchievement(lineDict["identifier"], lineDict["description"],
					BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost."), 
					parsedThresholds,
					parsedMultipliers));
			}
		});
	}

	/// <summary>
	/// Builds an achievement with no boost from keys that share a prefix; for example, prefix "a."
	/// reads "a.type" and "a.thresholds". An unknown type logs the available keys and returns null.
	/// </summary>
	public Achievement CreateAchievementFromDictionary(Dictionary<string, string> dict, string prefix = "") {
		string type = dict[prefix + "type"];
		string[] thresholds = dict[prefix + "thresholds"].Split(',');
		string[] multipliers = dict[prefix + "multipliers"].Split(',');
		List<double> parsedThresholds = new List<double>();
		List<double> parsedMultipliers = new List<double>();
		for(int i = 0; i < thresholds.Length; i++) {
			parsedThresholds.Add(double.Parse(thresholds[i], CultureInfo.InvariantCulture));
			parsedMultipliers.Add(double.Parse(multipliers[i], CultureInfo.InvariantCulture));
		}
		
		if(type == "CurrencyAmountAchievement") {
			return new CurrencyAmountAchievement(dict[prefix + "identifier"], dict[prefix + "description"],
			                              null,
			                              parsedThresholds,
			                              parsedMultipliers);
		} else if(type == "RecordAmountAchievement") {
			return new RecordAmountAchievement(dict[prefix + "identifier"], dict[prefix + "description"],
			                            null,
			                            parsedThresholds,
			                             parsedMultipliers);
		} else if(type == "TaskRateAchievement") {
			return new TaskRateAchievement(dict[prefix + "identifier"], dict[prefix + "description"],
			                          null,
			                          parsedThresholds,
			                          parsedMultipliers);
		}
		Debug.Log("WARNING: Unknown achivement type for prefix " + prefix + ": " + type);
		Debug.Log("Keys: " + string.Join(", ", new List<string>(dict.Keys).ToArray()));
		return null;
	}

	public void SetRecords(Dictionary<string, double> records) {
		if(records != null) {
			// Copies the dictionary so later updates do not write into the caller's instance. The
			// launch count below is then the saved count plus one; for example, a stored 4 becomes
			// 5.
			this.records = new Dictionary<string, double>(records);
		}

		// Compute "eternal" records
		launchCount = (int)UpdateRecord("eternal_launch_count", 1);
		double installDateRecord = GetRecord("eternal_install_date");
		// A zero value means no install date was saved, so the current installDate is recorded
		// instead.
		if(installDateRecord != 0) {
			installDate = DateTime.FromOADate(installDateRecord);
		} else {
			UpdateRecord("eternal_install_date", installDate.ToOADate());
		}

	}

	void Start() {
		StartCoroutine(UpdateTimePlayed());
	}

	IEnumerator UpdateTimePlayed() {
		while(true) {
			// Adds one to seconds_played every second while this object runs, starting from Start.
			UpdateRecord("seconds_played", 1);
			yield return new WaitForSeconds(1.0f);
		}
	}

	// Claim achievement
	public void ClaimAchievement(Achievement achievement) {
		if(!achievement.IsAchieved()) {
			return;
		}
		// level is raised before CurrentMultiplier is read, so the boost gets the new tier's
		// multiplier. A base identifier "x" moving from level 2 to 3 yields boost "x-3".
		achievement.level++;
		Boost clonedBoost = achievement.baseBoost.Clone();
		clonedBoost.identifier = achievement.baseBoost.identifier + "-" + achievement.level;
		clonedBoost.multiplier = achievement.CurrentMultiplier();
		BoostManager.instance.RunBoost(clonedBoost);

		Dictionary<string, object> args = new Dictionary<string, object>() {
			{"identifier", achievement.identifier},
			{"level", achievement.level},
		};
		AnalyticsManager.instance.TagEvent("claim_achievement", args);
	}

	public void Reset() {
		// Reset achievements
		records = new Dictionary<string, double>();
		for(int i = 0; i < achievements.Count; i++) {
			// Boosts are cleared before level is zeroed because ClearBoosts walks suffixes 1
			// through the current level.
			ClearBoosts(achievements[i]);
			achievements[i].level = 0;
		}
		records.Clear();
	}

	private void ClearBoosts(Achievement achievement) {
		for(int i = 1; i <= achievement.level; i++) {
			string identifier = achievement.baseBoost.identifier + "-" + i;
			// Only ConstantBoost and IndefiniteBoost bases have a removal path here; other boost
			// types are not removed.
			ConstantBoost constantBoost = achievement.baseBoost as ConstantBoost;
			if(constantBoost != null) {
				BoostManager.instance.RemoveConstantBoost(identifier);
			} else {
				IndefiniteBoost indefiniteBoost = achievement.baseBoost as IndefiniteBoost;
				if(indefiniteBoost != null) {
					BoostManager.instance.RemoveIndefiniteBoost(identifier);
				}
			}
		}
	}

	public double UpdateRecord(string identifier, double delta) {
		double record = 0.0;
		records.TryGetValue(identifier, out record);
		// A missing record counts as 0, so a first UpdateRecord of 5 stores 5.
		record += delta;
		records[identifier] = record;
		if(OnRecordUpdated != null && !identifier.StartsWith("_")) {
			// Listeners receive the delta, not the new total, whereas SetRecord passes the stored
			// amount.
			OnRecordUpdated(identifier, delta);
		}
		return record;
	}

	public double GetRecord(string identifier) {
		double record = 0.0;
		records.TryGetValue(identifier, out record);
		return record;
	}

	public double SetRecord(string identifier, double amount) {
		records[identifier] = amount;
		if(OnRecordUpdated != null && !identifier.StartsWith("_")) {
			OnRecordUpdated(identifier, amount);
		}
		return amount;
	}

	public void ClearRecord(string identifier) {
		// Removes the record silently, with no OnRecordUpdated call.
		records.Remove(identifier);
	}
}
