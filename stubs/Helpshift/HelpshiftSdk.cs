// Stand-in for the Helpshift support SDK's Helpshift.HelpshiftSdk: there is no support desk here, so
// what it would show is printed; nothing is ever unread.
using System.Collections.Generic;
using UnityEngine;

namespace Helpshift
{
	public class HelpshiftSdk
	{
		static HelpshiftSdk instance;

		public static HelpshiftSdk getInstance()
		{
			if (instance == null)
				instance = new HelpshiftSdk();
			return instance;
		}

		public void install()
		{
			Debug.Log("[Helpshift] installed");
		}

		public void setUserIdentifier(string userIdentifier)
		{
			Debug.Log("[Helpshift] user " + userIdentifier);
		}

		public int getNotificationCount(bool isAsync)
		{
			return 0;
		}

		public void showFAQs(Dictionary<string, object> configMap)
		{
			Debug.Log("[Helpshift] FAQs shown" + Describe(configMap));
		}

		public void showConversation(Dictionary<string, object> configMap)
		{
			Debug.Log("[Helpshift] conversation shown" + Describe(configMap));
		}

		static string Describe(Dictionary<string, object> configMap)
		{
			if (configMap == null || configMap.Count == 0)
				return "";
			List<string> parts = new List<string>();
			foreach (KeyValuePair<string, object> pair in configMap)
				parts.Add(pair.Key + "=" + pair.Value);
			return ": " + string.Join(", ", parts.ToArray());
		}
	}
}
