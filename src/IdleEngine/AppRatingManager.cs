/*
 * Decides when to ask for an app rating. It keeps the install date, a count of significant events,
 * the last version prompted and a declined flag in PlayerPrefs, and each Mark method updates one
 * of them and saves at once.
 */
using UnityEngine;
using System;

namespace IdleEngine {
	public class AppRatingManager : Singleton<AppRatingManager> {
		DateTime InstallDate;
		int SignificantEventCount;
		string LastRatedVersion;
		bool RatingDeclined;
		
		protected override void Awake() {
			base.Awake();

			string installDateString = PlayerPrefs.GetString("install_date");
			if(String.IsNullOrEmpty(installDateString)) {
				SetInstallDateAsNow();
			} else {
				// A stored date that fails to parse is replaced by now, which restarts the install
				// delay.
				if(DateTime.TryParse(installDateString, out InstallDate)) {
					InstallDate = InstallDate.ToUniversalTime();
				}
				else {
					SetInstallDateAsNow();
				}
			}

			// Missing keys read as 0 or empty, so a fresh install starts with no events, no
			// prompted version and not declined.
			SignificantEventCount = PlayerPrefs.GetInt("significant_events");
			LastRatedVersion = PlayerPrefs.GetString("last_rated_version");
			RatingDeclined = (PlayerPrefs.GetInt("rating_declined") > 0);
		}
		
		void Start() {
			
		}
		
		void Update() {
			
		}

		public bool CanShowPrompt() {
			int installDelay = (int)BoostManager.instance.GetConstantValue("rating_prompt_delay", 5);
			bool soonEnough = DateTime.UtcNow >= InstallDate.AddDays(installDelay);
			if(!soonEnough) Debug.Log("Not soon enough to show rating prompt");
			int requiredEventCount = (int)BoostManager.instance.GetConstantValue("rating_prompt_events", 6);
			bool enoughEvents = (SignificantEventCount >= requiredEventCount);
			if(!enoughEvents) Debug.Log("Not enough events to show rating prompt");
			bool notThisVersion = String.IsNullOrEmpty(LastRatedVersion) || !LastRatedVersion.Equals(BackendManager.instance.GetVersion());
			if(!notThisVersion) Debug.Log("Already asked this version");
			bool hasntDeclined = !RatingDeclined;
			if(!hasntDeclined) Debug.Log("Previously declined to rate");

			// The delay and the event count are alternatives. With the defaults of 5 days and 6
			// events, a player 2 days in with 6 events qualifies, but a prompt already shown for
			// this version or any earlier decline blocks it.
			return (soonEnough || enoughEvents) && notThisVersion && hasntDeclined;
		}

		public void MarkSignificantEvent() {
			SignificantEventCount += 1;
			PlayerPrefs.SetInt("significant_events", SignificantEventCount);
			PlayerPrefs.Save();
		}

		public void MarkPromptShown() {
			// Prompting stays suppressed until GetVersion returns a different value.
			LastRatedVersion = BackendManager.instance.GetVersion();
			PlayerPrefs.SetString("last_rated_version", LastRatedVersion);
			PlayerPrefs.Save();
		}

		public void MarkRatingDeclined() {
			RatingDeclined = true;
			PlayerPrefs.SetInt("rating_declined", 1);
			PlayerPrefs.Save();
		}

		public void SendToSystemRating() {
			Application.OpenURL("market://details?id=com.example.idlegame");
		}

		void SetInstallDateAsNow() {
			InstallDate = DateTime.UtcNow;
			// Stored in UTC with a trailing Z, so the parse in Awake followed by ToUniversalTime
			// restores the same instant.
			PlayerPrefs.SetString("install_date", InstallDate.ToString("yyyy-MM-ddTHH:mm:ssZ"));
			PlayerPrefs.Save();
		}
	}
}
