/*
 * Schedules and cancels local Android notifications by calling static methods of a Java plugin
 * class through AndroidJavaClass, and registers the device for PlayFab push notifications. Push
 * setup runs in a fixed order: RegisterForNotifications initializes the plugin, OnGCMReady
 * requests a token, and OnGCMRegistration stores it in AndroidToken. Only after that does
 * SendDeviceTokenToPlayfab have a token to send. The instance methods that take identifiers use
 * only the numeric one for the Android calls, and the string one is only logged.
 */
using UnityEngine;
using System;
using PlayFab;
using PlayFab.ClientModels;

namespace IdleEngine
{
	public class NotificationManager : Singleton<NotificationManager> {
	    public string MainActivityClassName;
	    public string GoogleProjectId;
	    public string AndroidToken;
		
		/// <summary>
		/// Java class looked up by every static helper below; each call creates a fresh
		/// AndroidJavaClass for it.
		/// </summary>
		static string fullClassName = "net.agasper.unitynotification.UnityNotificationManager";

        public enum NotificationExecuteMode { Inexact = 0, Exact = 1, ExactAndAllowWhileIdle = 2 };
		
		protected override void Awake() {
			base.Awake();
		}
		
		public void RegisterForNotifications()
		{
	        // With no Google project id set, no callbacks are attached and the plugin is never
	        // initialized, so AndroidToken stays unset.
	        if (!String.IsNullOrEmpty(GoogleProjectId))
	        {
	            PlayFabGoogleCloudMessaging._RegistrationReadyCallback += OnGCMReady;
	            PlayFabGoogleCloudMessaging._RegistrationCallback += OnGCMRegistration;
	            PlayFabAndroidPlugin.Init(GoogleProjectId);
	        }
		}
		
		public void SendDeviceTokenToPlayfab()
		{
		    SendAndroidTokenToPlayfab();
		}
	    
		public void ScheduleNotificationWithConfig (
			string stringIdentifier, int numericIdentifier, DateTime fireDate,
			string title, string alertBody,
			string action, bool hasAction,
			bool replaceIfDuplicateIdentifier=true, bool replaceIfDuplicateFireDate=true) { // Included to support semantics of iOS API. Other platforms should mimic these semantics as closely as possible.

	        // The delay is measured from local DateTime.Now, so a fireDate given in local time
	        // fires at that wall-clock moment, and a fireDate already past gives a negative delay.
	        ScheduleAndroidNotification(numericIdentifier, fireDate - System.DateTime.Now, title, alertBody, MainActivityClassName);

	        Debug.Log("Attempted scheduling notification with identifier \"" + stringIdentifier + "\" and fire date \"" + fireDate.ToString() + "\":\n" + alertBody);
		}
		
		public void CancelNotificationWithIdentifier(string stringIdentifier, int numericIdentifier) {
			CancelAndroidNotification(numericIdentifier);
		}
	    
		public void CancelNotificationWithFireDate(DateTime fireDate, TimeSpan roundingInterval) {
	        // Rounds fireDate up to the next multiple of roundingInterval, e.g. ticks 25 with
	        // interval 10 gives (25 + 9) / 10 * 10 = 30. A date already on a multiple is kept, and
	        // a zero interval throws DivideByZeroException on the modulo.
	        if (fireDate.Ticks % roundingInterval.Ticks != 0) {
				fireDate = new System.DateTime((((fireDate.Ticks + roundingInterval.Ticks - 1) / roundingInterval.Ticks)) * roundingInterval.Ticks); // Round to next fireInterval
	        }
		}
		
	    public void OnGCMReady(bool status)
	    {
	        PlayFabGoogleCloudMessaging.GetToken();
	    }


	    // This method will be called by UNITY when the phone has been succesfully registered with Google's servers.  Normally you wait until
	    // until this point to call <see PlayFab.ClientApi.AndroidDevicePushNotificationRegistration>
	    public void OnGCMRegistration(string token, string registrationError)
	    {
	        if (!String.IsNullOrEmpty(token))
	        {
	            Debug.Log("GCM Init Success");
	            // Kept for SendAndroidTokenToPlayfab; an empty token leaves any earlier value in
	            // place.
	            AndroidToken = token;
	        }
	        else
	        {
	            Debug.Log("Push Token was null or empty: ");
	        }
	    }

	    public void SendAndroidTokenToPlayfab()
	    {
	        var request = new AndroidDevicePushNotificationRegistrationRequest();
	        // Sends whatever AndroidToken holds, so this must run after OnGCMRegistration has
	        // stored a token.
	        request.DeviceToken = AndroidToken;
	        PlayFabClientAPI.AndroidDevicePushNotificationRegistration(request, (result) => {
	            Debug.Log("Success!");}, (error) => {
	                Debug.Log("ERROR registering android device token:");
	                Debug.Log(error.ErrorMessage);
	        });
	    }

	    /// <summary>
	    ///  Android specific Notification Scheuling Calls.
	    /// </summary>
        public static void ScheduleAndroidNotification(int id, TimeSpan delay, string title, string message, String MainActivityClassName)
        {
            // TotalSeconds is truncated toward zero, e.g. 90.9 s becomes 90, and Color.white
            // converts to Color32 for the color argument.
            ScheduleAndroidNotification(id, (int) delay.TotalSeconds, title, message, Color.white, MainActivityClassName);
        }

	    public static void ScheduleAndroidNotification(int id, long delay, string title, string message, Color32 bgColor, string mainActivity = "com.unity3d.player.UnityPlayerNativeActivity", bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", NotificationExecuteMode executeMode = NotificationExecuteMode.Inexact)
	    {
	        AndroidJavaClass javaClass = new AndroidJavaClass(fullClassName);
	        if (javaClass != null)
	        {
	            // The delay goes from seconds to milliseconds, message fills two consecutive
	            // string arguments, and booleans become 1 or 0. The color is packed as 0xRRGGBB,
	            // e.g. white (255, 255, 255) gives 255*65536 + 255*256 + 255 = 16777215.
	            javaClass.CallStatic("SetNotification", id, delay * 1000, title, message, message, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, (int)executeMode, mainActivity);
	        }
	    }


	    public static void ScheduleRepeatingAndroidNotification(int id, long delay, long timeout, string title, string message, Color32 bgColor, string mainActivity = "com.unity3d.player.UnityPlayerNativeActivity", bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
	    {
	        AndroidJavaClass javaClass = new AndroidJavaClass(fullClassName);
	        if (javaClass != null)
	        {
	            // Both the delay and the repeat timeout go from seconds to milliseconds; unlike
	            // the one-shot version, no execute mode is passed.
	            javaClass.CallStatic("SetRepeatingNotification", id, delay * 1000, title, message, message, timeout * 1000, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, bigIcon, "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b, mainActivity);
	        }
	    }

	    public static void CancelAndroidNotification(int id)
	    {
	        AndroidJavaClass javaClass = new AndroidJavaClass(fullClassName);
	        if (javaClass != null)
	        {
	            javaClass.CallStatic("CancelNotification", id);
	        }
	    }


	    public static void CancelAllAndroidNotifications()
	    {
	        AndroidJavaClass javaClass = new AndroidJavaClass(fullClassName);
	        if (javaClass != null)
	        {
	            javaClass.CallStatic("CancelAll");
	        }
	    }
	}
}
