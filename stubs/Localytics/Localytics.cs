// Stand-in for the Localytics analytics SDK's LocalyticsUnity.Localytics: there is no analytics
// service here, so each event and screen it would send is printed.
using System.Collections.Generic;
using UnityEngine;

namespace LocalyticsUnity
{
	public static class Localytics
	{
		public static bool LoggingEnabled { get; set; }

		public static void TagEvent(string eventName, Dictionary<string, string> attributes, long customerValueIncrease)
		{
			string text = "[Localytics] event " + eventName;
			if (attributes != null && attributes.Count > 0)
			{
				List<string> parts = new List<string>();
				foreach (KeyValuePair<string, string> pair in attributes)
					parts.Add(pair.Key + "=" + pair.Value);
				text += " {" + string.Join(", ", parts.ToArray()) + "}";
			}
			if (customerValueIncrease != 0)
				text += " value " + customerValueIncrease;
			Debug.Log(text);
		}

		public static void TagScreen(string screen)
		{
			Debug.Log("[Localytics] screen " + screen);
		}
	}
}
