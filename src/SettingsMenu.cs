/*
 * Drives the settings screen: volume sliders mirror and persist the audio manager's levels, and a
 * cloud-sync button links, unlinks or loads a save through the backend and the platform's social
 * login. Support buttons open the help desk SDK, which Start installs. Clearing the save takes two
 * presses: the first starts a five-second countdown coroutine that a second press cancels. In the
 * editor, the restore button and label are swapped for a debug menu with time warp, currency
 * grants and an ad test.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Helpshift;

public class SettingsMenu : MonoBehaviour, IBackendDelegate {
	public GameObject debugMenu;
	public Slider sfxSlider;
	public Slider musicSlider;
	public Button restorePurchasesButton;
	public Button faqsButton;
	public Button contactButton;
	public Image contactBadge;
	public Text syncText;
	public Button syncButton;
	public GameController controller;
	public Button clearSaveButton;
	public Text label;

	/// <summary>
	/// True while ClearSaveRoutine counts down, so a second press of the clear button cancels
	/// instead of restarting.
	/// </summary>
	bool waitingToClear = false;
		
	/// <summary>
	/// Set from Application.isEditor in Start; when true, clearing skips the countdown and the
	/// support buttons do nothing.
	/// </summary>
	bool debug = false;

	Helpshift.HelpshiftSdk helpshift;
	
	void Start () {
		debug = Application.isEditor;

		// Sliders hold volume scaled by their maximum: volume 0.5 with maxValue 10 puts the handle
		// at 5, and the change handlers divide back.
		musicSlider.value = AudioManager.instance.BackgroundVolume * musicSlider.maxValue;
		sfxSlider.value = AudioManager.instance.EffectVolume * sfxSlider.maxValue;

		if (debug) {
			label.gameObject.SetActive(false);
			restorePurchasesButton.gameObject.SetActive(false);
			debugMenu.SetActive(true);
		} else {
			restorePurchasesButton.gameObject.SetActive(true);
			debugMenu.SetActive(false);
		}

		helpshift = HelpshiftSdk.getInstance();

		helpshift.install();
		// Tags the support SDK's user with the backend player id.
		helpshift.setUserIdentifier(BackendManager.instance.playfabID);

		// Without a backend login the sync controls stay hidden, and OnEnable also skips
		// refreshing them.
		if (!BackendManager.instance.loggedIn) {
			syncText.gameObject.SetActive(false);
			syncButton.gameObject.SetActive(false);
		}

		// Runs after the debug branch, so the restore button's final visibility depends only on
		// platform: shown on iPhone and macOS players.
		restorePurchasesButton.gameObject.SetActive(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer);
	}

	/// <summary>
	/// Picks one of three states from the stored gamePlatformId and the social login, matching the
	/// branches of SyncPressed: linked offers Unlink, signed in but unlinked offers Load, otherwise
	/// Sign In.
	/// </summary>
	void UpdateSyncUI() {
		if (PlayerPrefs.HasKey("gamePlatformId")) {
			syncText.text = "Your account is currently linked to " + (Application.platform == RuntimePlatform.Android ? "Google Play" : "Game Center");
			syncButton.GetComponentInChildren<Text>().text = "Unlink";
		} else if (Social.localUser != null && Social.localUser.authenticated) {
			syncText.text = "Click to load game from your " + (Application.platform == RuntimePlatform.Android ? "Google Play" : "Game Center") + " account (current save will be destroyed)";
			syncButton.GetComponentInChildren<Text>().text = "Load";
		} else {
			syncText.text = "Sign in to " + (Application.platform == RuntimePlatform.Android ? "Google Play" : "Game Center") + " and sync your savegame in the cloud";
			syncButton.GetComponentInChildren<Text>().text = "Sign In";
		}
	}

	void UpdateContactUs() {
		int notificationCount = 0;
		if (helpshift != null) {
			notificationCount = helpshift.getNotificationCount(false);
		}

		if (contactBadge != null) {
			// The badge shows only for a positive unread count; with no SDK instance the count
			// stays 0 and the badge hides.
			contactBadge.gameObject.SetActive(notificationCount > 0);
			if (notificationCount > 0) {
				contactBadge.GetComponentInChildren<Text>().text = "" + notificationCount;
			}
		}
	}
	
	void Update () {
	}

	void OnEnable() {
		if (BackendManager.instance.loggedIn) {
			UpdateSyncUI ();
		}

		UpdateContactUs();
	}

	void OnDisable() {
		StopCoroutine("ClearSaveRoutine");
	}

	void OnDestroy() {

	}

	public void SyncPressed() {
		// Registers this menu so backend callbacks such as GameLinkedToDifferentPlatformId reach
		// it during linking.
		BackendManager.instance.backendDelegate = this;
		// Stays disabled until a branch's callback re-enables it.
		syncButton.interactable = false;

		if (PlayerPrefs.HasKey("gamePlatformId")) {
			BackendManager.instance.UnlinkGamePlatform((bool result) => {
				PlayerPrefs.DeleteKey("gamePlatformId");
				PlayerPrefs.Save();
				PlayerPrefs.SetInt("localOverride", 1);
				UpdateSyncUI();
				syncButton.interactable = true;
			});
		} else if (Social.localUser != null && Social.localUser.authenticated) {
			// use this workflow to override local data and just load the one from the cloud
			PlayerPrefs.SetString("gamePlatformId", Social.localUser.id);
			PlayerPrefs.SetInt("remoteOverride", 1);
			PlayerPrefs.Save();

			// Resets the game right away, so this branch never re-enables the sync button.
			GameManager.instance.ResetGame(true);
		} else {
			// Not signed in: authenticate first, and only on success ask the backend to link; a
			// failure shows a dialog, and both paths refresh the UI and re-enable the button.
			Social.localUser.Authenticate((bool result) => {
				if (result) {
					Debug.Log("Attempting to link");

					BackendManager.instance.LinkGamePlatform((bool linked) => {
						UpdateSyncUI();
						syncButton.interactable = true;
					});
				} else {
					GameController.instance.GetGenericDialog().ShowDialog("There was an issue signing in. Please try again or contact support", false, (bool dialogResult) => {
						UpdateSyncUI();
						syncButton.interactable = true;
					});
				}
			});
		}
	}

	public void WarpPressed(InputField inputField) {
		// The field holds hours: "2" becomes 7200 seconds.
		float time = float.Parse(inputField.text) * 3600f;
		var rewards = TaskManager.instance.TimeWarp(time, false, true, false);
		double votes = 0;
		double coins = 0;

		// A missing votes entry leaves votes at 0, so no coins are granted.
		rewards.TryGetValue("votes", out votes);
		coins = votes;

		// Votes convert one-to-one into coins, then scale by the boost constant: 100 votes with a
		// constant of 0.5 give 150 coins.
		coins *= 1 + BoostManager.instance.GetConstantValue("idle_income_percent", 0);

		InventoryManager.instance.ChangeInventory("coin", coins);
	}

	public void GrantPressed(string currency) {
		InventoryManager.instance.ChangeInventory(currency, 1000000);
	}

	public void ShowVideoAdPressed() {
		AdManager.instance.showVideoAd(null);
	}

	public void RestorePurchasesPressed() {
		InventoryManager.instance.RestorePurchases();

		// Disabled, not hidden, until ReenableRestorePurchases sees the restore finish.
		restorePurchasesButton.enabled = false;
		StartCoroutine(ReenableRestorePurchases());
	}

	public IEnumerator ReenableRestorePurchases() {
		// Polls once per frame while the inventory manager reports a restore in progress.
		while (InventoryManager.instance.isRestoringPurchases) {
			yield return null;
		}
		restorePurchasesButton.enabled = true;
	}

	public void ClearSavePressed() {
		// quick clear in debug mode
		if (debug) {
			controller.ResetGameState();
			return;
		}
		
		if (waitingToClear) {
			// Started and stopped by name, since Unity's StopCoroutine(string) only stops
			// coroutines started with a string.
			StopCoroutine("ClearSaveRoutine");
			waitingToClear = false;
			// Restores the idle label and button text that the countdown replaced.
			label.text = "Thanks for playing! More coming soon.";
			clearSaveButton.GetComponentInChildren<Text>().text = "Clear Save";
		} else {
			StartCoroutine("ClearSaveRoutine");
		}
	}

	public IEnumerator ClearSaveRoutine() {
		waitingToClear = true;

		clearSaveButton.GetComponentInChildren<Text>().text = "CANCEL";
		float timeToCancel = 5;
		// Counts down five seconds of frame time; the label shows the rounded remainder, so 4.6
		// seconds left shows 5.
		while (timeToCancel > 0) {
			label.text = "Clearing save in " + Mathf.RoundToInt(timeToCancel);
			timeToCancel -= Time.deltaTime;
			yield return null;
		}
		controller.ResetGameState();
		waitingToClear = false;
		
		label.text = "Thanks for playing! More coming soon.";
		clearSaveButton.GetComponentInChildren<Text>().text = "Clear Save";
	}

	public void ShowFAQPressed() {
		if (!debug) {
			var tags = new Dictionary<string, object>();
			helpshift.showFAQs(tags);
		}
	}

	public void ContactUsPressed () {
		if (!debug) {
			// Prefills the support conversation with the player's backend id followed by blank
			// lines for the message.
			string prefill = "My Playfab ID: " + BackendManager.instance.playfabID + "\n\n\n";

			Dictionary<string, object> config = new Dictionary<string, object>();
			config.Add("conversationPrefillText", prefill);

			helpshift.showConversation(config);
		}
	}

	public void SFXSliderChanged() {
		AudioManager.instance.EffectVolume = sfxSlider.value / sfxSlider.maxValue;
		PlayerPrefs.SetFloat("EffectVolume", AudioManager.instance.EffectVolume);
	}

	public void MusicSliderChanged() {
		AudioManager.instance.BackgroundVolume = musicSlider.value / musicSlider.maxValue;
		PlayerPrefs.SetFloat("BackgroundVolume", AudioManager.instance.BackgroundVolume);
	}

	#region IBackendDelegate implementation

	public void GameBelowMinVersion () {
	}

	public void GameBelowNewestVersion (BackendManager.BackendCallback<bool> callback) {
	}

	/// <summary>
	/// A platform-id mismatch during linking resets the game without calling the callback.
	/// </summary>
	public void GameLinkedToDifferentPlatformId (BackendManager.BackendCallback<bool> callback) {
		ResetGame();
	}

	public void ResetGame() {
		GameManager.instance.ResetGame(true);
	}
	
	public void AskForGamePlatformLogin (BackendManager.BackendCallback<bool> callback) {
		// Approves the platform login request at once, with no prompt.
		callback(true);
	}

	#endregion

}
