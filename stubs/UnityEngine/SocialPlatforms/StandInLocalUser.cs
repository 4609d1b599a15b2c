// Part of the game-service stand-ins: the local user of a service. Asked to sign in, it signs in at
// once as this device's user, whose id is made from the device id and stays the same on this device; where the
// setting GAME_SERVICE_ACCOUNT names an account, as that account's user, the same on every device.
using System;

namespace UnityEngine.SocialPlatforms
{
	internal class StandInLocalUser : ILocalUser
	{
		readonly string service;
		readonly string idPrefix;
		string userId;

		public StandInLocalUser(string service, string idPrefix)
		{
			this.service = service;
			this.idPrefix = idPrefix;
		}

		public bool authenticated { get; private set; }

		// Empty until signed in, as on the device.
		public string id
		{
			get { return authenticated ? userId : ""; }
		}

		public void Authenticate(Action<bool> callback)
		{
			string account = Environment.GetEnvironmentVariable("GAME_SERVICE_ACCOUNT");
			userId = idPrefix + StableId(service + ":" + (string.IsNullOrEmpty(account) ? SystemInfo.deviceUniqueIdentifier : "account:" + account));
			authenticated = true;
			Debug.Log("[" + service + "] signed in as " + userId);
			if (callback != null)
				callback(true);
		}

		// A numeric id that is always the same for the same seed (FNV-1a hash).
		internal static string StableId(string seed)
		{
			ulong hash = 14695981039346656037UL;
			foreach (char c in seed)
			{
				hash ^= c;
				hash *= 1099511628211UL;
			}
			return (hash % 100000000000000000UL).ToString("D17");
		}
	}
}
