// Stand-in for the Facebook SDK's Facebook.Unity.FB. There is no Facebook here: init succeeds, a
// login signs in this device's local user (a fixed user id and token made from the device id) with
// the permissions asked for, log-out signs out, Graph API calls answer with empty data, invites and
// shares answer as sent. A login holds on the device (data folder) it was made on. Every answer comes
// at once, and each call is printed.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Facebook.Unity
{
	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		// The device the current login was made on.
		static string loginDevice;

		public static bool IsLoggedIn
		{
			get
			{
				if (AccessToken.CurrentAccessToken != null && loginDevice != SystemInfo.deviceUniqueIdentifier)
					AccessToken.CurrentAccessToken = null;
				return AccessToken.CurrentAccessToken != null;
			}
		}

		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			Debug.Log("[Facebook] initialized");
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
			Debug.Log("[Facebook] app activated");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			LogIn(permissions, callback);
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			Debug.Log("[Facebook] logged out");
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
		{
			Debug.Log("[Facebook] graph " + method + " " + query);
			if (callback != null)
				callback(new StandInResult { RawResult = "{\"data\":[]}", ResultDictionary = new Dictionary<string, object> { { "data", new List<object>() } } });
		}

		public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
		{
			List<string> recipients = to != null ? new List<string>(to) : new List<string>();
			string requestId = LocalId("request:" + DateTime.UtcNow.Ticks);
			Debug.Log("[Facebook] app request \"" + title + "\": " + message + " to [" + string.Join(",", recipients.ToArray()) + "]");
			if (callback != null)
			{
				StringBuilder raw = new StringBuilder("{\"request\":\"" + requestId + "\",\"to\":[");
				for (int i = 0; i < recipients.Count; i++)
					raw.Append(i > 0 ? ",\"" : "\"").Append(recipients[i]).Append('"');
				raw.Append("]}");
				List<object> toList = new List<object>(recipients.ToArray());
				callback(new StandInResult
				{
					RawResult = raw.ToString(),
					ResultDictionary = new Dictionary<string, object> { { "request", requestId }, { "to", toList } },
					To = recipients
				});
			}
		}

		public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
		{
			string postId = LocalId("post:" + DateTime.UtcNow.Ticks);
			Debug.Log("[Facebook] share link " + contentURL + ": " + contentDescription);
			if (callback != null)
				callback(new StandInResult { RawResult = "{\"postId\":\"" + postId + "\"}", ResultDictionary = new Dictionary<string, object> { { "postId", postId } } });
		}

		static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			string device = SystemInfo.deviceUniqueIdentifier;
			string userId = LocalId("facebook:" + device);
			List<string> granted = new List<string>();
			if (IsLoggedIn)
				granted.AddRange(AccessToken.CurrentAccessToken.Permissions);
			if (permissions != null)
			{
				foreach (string permission in permissions)
				{
					if (!granted.Contains(permission))
						granted.Add(permission);
				}
			}
			AccessToken.CurrentAccessToken = new AccessToken("fb-token-" + userId, userId, granted);
			loginDevice = device;
			Debug.Log("[Facebook] logged in as " + userId + " with " + string.Join(",", granted.ToArray()));
			if (callback != null)
				callback(new StandInResult { AccessToken = AccessToken.CurrentAccessToken, RawResult = "{\"user_id\":\"" + userId + "\"}", ResultDictionary = new Dictionary<string, object> { { "user_id", userId } } });
		}

		// A numeric id that is always the same for the same seed (FNV-1a hash).
		static string LocalId(string seed)
		{
			ulong hash = 14695981039346656037UL;
			foreach (char c in seed)
			{
				hash ^= c;
				hash *= 1099511628211UL;
			}
			return (hash % 1000000000000000UL).ToString("D15");
		}
	}
}
