// Stand-in for PlayFab SDK's PlayFabAndroidPlugin: starting push registration reports it ready on a later frame.
using UnityEngine.StandIn;

namespace PlayFab
{
	public static class PlayFabAndroidPlugin
	{
		public static void Init(string senderId)
		{
			PlayFabGoogleCloudMessaging.senderId = senderId;
			Player.RunNextFrame(() => {
				if (PlayFabGoogleCloudMessaging._RegistrationReadyCallback != null)
					PlayFabGoogleCloudMessaging._RegistrationReadyCallback(true);
			});
		}
	}
}
