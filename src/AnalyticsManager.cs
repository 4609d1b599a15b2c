/*
 * Sends analytics events to Localytics, enriching each one with super properties and the player's
 * experiment groups, and turning every value into a string first.
 */
using UnityEngine;
using System.Collections.Generic;
using LocalyticsUnity;

public class AnalyticsManager : Singleton<AnalyticsManager> {
	public delegate Dictionary<string, object> SuperPropertiesDelegate();
	public SuperPropertiesDelegate GetSuperProperties;

	bool localyticsEnabled;

	protected override void Awake() {
		base.Awake();
		
		localyticsEnabled = true;
		Localytics.LoggingEnabled = true;
	}

	public void TagEvent(string eventName, Dictionary<string, object> attributes = null, long revenue = 0) {
		if(GetSuperProperties != null) {
			Dictionary<string, object> superProperties = GetSuperProperties();
			if(superProperties != null) {
				// With no caller attributes, the super-properties dictionary itself is used, so
				// the experiment keys below are written into it. Otherwise, super properties are
				// copied into the caller's dictionary, overwriting equal keys.
				if(attributes == null) {
					attributes = superProperties;
				} else {
					foreach(string key in superProperties.Keys) {
						attributes[key] = superProperties[key];
					}
				}
			}
		}
		if(attributes == null) {
			attributes = new Dictionary<string, object>();
		}
		// Experiment groups are applied last, so they win over both caller attributes and super
		// properties when keys clash.
		if(BackendManager.instance.experimentToGroupMap != null) {
			List<string> experimentKeys = new List<string>(BackendManager.instance.experimentToGroupMap.Keys);
			for(int i = 0; i < experimentKeys.Count; i++) {
				string key = experimentKeys[i];
				attributes[key] = BackendManager.instance.experimentToGroupMap[key];
			}
		}

		if(localyticsEnabled) {
			Localytics.TagEvent(eventName, StringifyDictionary(attributes), revenue);
		}
	}

	public void TagScreen(string screenName) {
		if(localyticsEnabled) {
			Localytics.TagScreen(screenName);
		}
	}

	private Dictionary<string, string> StringifyDictionary(Dictionary<string, object> dict) {
		Dictionary<string, string> stringifiedDict = new Dictionary<string, string>();
		foreach(string key in dict.Keys) {
			// Values are sent as their ToString text; for example, an int level of 3 becomes "3".
			stringifiedDict[key] = dict[key].ToString();
		}
		return stringifiedDict;
	}
}
