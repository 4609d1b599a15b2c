// Stand-in for PlayFab SDK's PlayFabGoogleCloudMessaging: GetToken hands this device's push token to the registration callback on a later frame.
using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace PlayFab
{
	public static class PlayFabGoogleCloudMessaging
	{
		public static Action<bool> _RegistrationReadyCallback;
		public static Action<string, string> _RegistrationCallback;

		internal static string senderId;

		public static void GetToken()
		{
			Player.RunNextFrame(() => {
				if (_RegistrationCallback != null)
					_RegistrationCallback("gcm-" + senderId + "-" + SystemInfo.deviceUniqueIdentifier, null);
			});
		}
	}
}
