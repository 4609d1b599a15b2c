/*
 * Loads ability definitions from the "abilities" CSV and then runs each ability's lifecycle.
 * UseAbility performs an ability and starts a coroutine that polls until its duration runs out.
 * UpgradeAbility spends inventory to raise an ability's level. SetState restores each ability's
 * level and last-used time, and Reset clears them. When the app is suspended, active abilities
 * move into pausedAbilities, where a per-frame routine pushes their lastUsed forward; on resume,
 * the wall-clock length of the pause is added and they are released.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AbilityManager : Singleton<AbilityManager> {
	/// <summary>
	/// Every loaded ability in CSV row order; GetAbility, SetState, Reset and the pause helpers all
	/// walk this list.
	/// </summary>
	public List<Ability> abilities = new List<Ability>();
	public List<Ability> pausedAbilities = new List<Ability>();
	public List<Ability> activeAbilities = new List<Ability>();
	
	protected override void Awake() {
		base.Awake();

		// Load abilities
		CSVLoader.ReadCSVFromFile("abilities", delegate (Dictionary<string, string> lineDict) {
			// Each row's "type" column picks the factory. The two built-in types are called
			// directly. Any other name is resolved by reflection to a public static
			// AbilityFromDictionary that takes the row dictionary. An unknown class, or a class
			// without that method, is logged and its row is skipped.
			string className = lineDict["type"];
			if(className == "AutoTapperAbility") {
				Ability newAbility = AutoTapperAbility.AbilityFromDictionary(lineDict);
				AbilityManager.instance.abilities.Add(newAbility);
			} else if(className == "BoostAbility") {
				Ability newAbility = BoostAbility.AbilityFromDictionary(lineDict);
				AbilityManager.instance.abilities.Add(newAbility);
			} else {
				Type abilityType = Type.GetType(className);
				if(abilityType != null) {
					var methodAbilityFromDictionary = abilityType.GetMethod("AbilityFromDictionary");
					if(methodAbilityFromDictionary != null) {
						object[] parametersArray = new object[] { lineDict };
						// Invoke gets null as its target because the method is static.
						Ability newAbility = methodAbilityFromDictionary.Invoke(null, parametersArray) as Ability;
						abilities.Add(newAbility);
					} else {
						Debug.LogWarning("Method not found for ability!");
					}
				} else {
					Debug.LogWarning("Class not found for ability!");
				}
			}
		});
	}

	// Change the state to active and run its effects
	public void UseAbility(Ability ability) {
		ability.PerformAbility();

		// The coroutine checks DurationRemaining every 0.1 seconds, so completion can lag the true
		// end by up to that interval.
		StartCoroutine(_AbilityComplete(ability));

		Dictionary<string, object> args = new Dictionary<string, object>() {
			{"identifier", ability.identifier},
			{"current_level", ability.level},
		};
		AnalyticsManager.instance.TagEvent("use_ability", args);

		activeAbilities.Add(ability);
	}

	// Clean up after
	public IEnumerator _AbilityComplete(Ability ability) {
		while(ability.DurationRemaining() > 0) {
			yield return new WaitForSeconds(0.1f);
		}

		ability.AbilityComplete();

		activeAbilities.Remove(ability);
	}

	// Increase level
	public void UpgradeAbility(Ability ability) {
		// A maxLevel of 0 means no cap; with maxLevel 5, level 4 may upgrade to 5 but level 5 may
		// not.
		if(ability.maxLevel == 0 || ability.level < ability.maxLevel) {
			// GetCost is read before level is incremented, for both the affordability check and
			// the deduction. If the player cannot pay, nothing changes and no event is sent.
			if(InventoryManager.instance.InventoryOfItem(ability.upgradeCurrency) >= ability.GetCost()) {
				InventoryManager.instance.ChangeInventory(ability.upgradeCurrency, -ability.GetCost());
				ability.level++;

				Dictionary<string, object> args = new Dictionary<string, object>() {
					{"identifier", ability.identifier},
					{"level", ability.level},
				};
				AnalyticsManager.instance.TagEvent("upgrade_ability", args);
			}
		}
	}

	public Ability GetAbility(string identifier) {
		for(int i = 0; i < abilities.Count; i++) {
			Ability ability = abilities[i];
			if(ability.identifier.Equals(identifier)) {
				return ability;
			}
		}
		return null;
	}

	public void SetState(Dictionary<string, int> abilityLevels, Dictionary<string, DateTime> abilityTimes) {
		for(int i = 0; i < abilities.Count; i++) {
			if(abilityLevels != null) {
				int level;
				// An identifier missing from abilityLevels leaves level at its default of 0, so
				// abilities absent from saved state are reset rather than kept.
				abilityLevels.TryGetValue(abilities[i].identifier, out level);
				abilities[i].level = level;
			}

			if(abilityTimes != null) {
				DateTime time = DateTime.MinValue;
				// Likewise, a missing time becomes DateTime.MinValue.
				abilityTimes.TryGetValue(abilities[i].identifier, out time);
				abilities[i].lastUsed = time;
			}
		}
	}

	/// <summary>
	/// Leaves activeAbilities and pausedAbilities untouched.
	/// </summary>
	public void Reset() {
		for(int i = 0; i < abilities.Count; i++) {
			Ability ability = abilities[i];
			ability.level = 0;
			ability.lastUsed = DateTime.MinValue;
		}
	}

	public void PauseAbility(Ability ability) {
		bool startPausedRoutine = false;
		// Only a pause into an empty list starts PausedAbilityRoutine; later pauses join the list
		// the running routine already walks, so one routine serves all paused abilities.
		if(pausedAbilities.Count == 0) {
			startPausedRoutine = true;
		}
		ability.paused = true;
		pausedAbilities.Add(ability);
		if(startPausedRoutine) {
			StartCoroutine(PausedAbilityRoutine());
		}
	}

	public void UnpauseAbility(Ability ability) {
		ability.paused = false;
		pausedAbilities.Remove(ability);
	}

	IEnumerator PausedAbilityRoutine() {
		// Exits once the list empties; the next PauseAbility then starts a fresh routine.
		while(pausedAbilities.Count > 0) {
			for(int i = 0; i < pausedAbilities.Count;  i++) {
				pausedAbilities[i].lastUsed = pausedAbilities[i].lastUsed.AddSeconds(Time.deltaTime);
			}
			yield return null;
		}
	}

	private void PauseAll() {
		for(int i = 0; i < abilities.Count; i++) {
			Ability ability = abilities[i];
			if(ability.active) {
				PauseAbility(ability);
			}
		}
	}
	private void UnpauseAll(double timeDelta) {
		for(int i = 0; i < abilities.Count; i++) {
			Ability ability = abilities[i];
			if(ability.active && ability.paused) {
				// timeDelta is the real time the app spent suspended; for example, 90 seconds away
				// shifts lastUsed 90 seconds later.
				ability.lastUsed = ability.lastUsed.AddSeconds(timeDelta);
				UnpauseAbility(ability);
			}
		}
	}

	DateTime appPause;
	/// <summary>
	/// Unity calls this with true when the app is suspended and with false when it returns.
	/// appPause holds the suspend moment in UTC, and the difference at resume becomes the shift
	/// applied by UnpauseAll.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if(paused) {
			PauseAll();
			appPause = DateTime.UtcNow;
		} else {
			DateTime now = DateTime.UtcNow;
			TimeSpan diff = now.Subtract(appPause);
			UnpauseAll(diff.TotalSeconds);
		}
	}
}
