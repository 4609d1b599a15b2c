/*
 * Shows a badge on the settings button with the number of pending Helpshift notifications. Start
 * launches two coroutines. One waits 15 seconds and then, outside the editor, installs Helpshift
 * and sets the user identifier to the PlayFab ID. The other polls every half second; until
 * Helpshift exists, the count keeps its last value, zero by default.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Helpshift;
using UnityEngine.UI;

public class SettingsButton : MonoBehaviour {
    HelpshiftSdk helpshift;
    public Image badge;
    public int pendingNotifications;

	void Start () {
        StartCoroutine(DelayedHelpshiftInstall());
        StartCoroutine(UpdateBadge());
	}

    private IEnumerator UpdateBadge() {

        while(true) {
            UpdatePendingNotifications();
            badge.gameObject.SetActive(pendingNotifications > 0);
            if (pendingNotifications > 0) {
                badge.GetComponentInChildren<Text>().text = string.Empty + pendingNotifications;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    private IEnumerator DelayedHelpshiftInstall() {
        yield return new WaitForSeconds(15f);
        if (!Application.isEditor) {
            helpshift = HelpshiftSdk.getInstance();
            helpshift.install();
            helpshift.setUserIdentifier(Singleton<BackendManager>.instance.playfabID);
        }
    }

    private void UpdatePendingNotifications() {
        if (helpshift != null) {
            pendingNotifications = helpshift.getNotificationCount(false); // usesReadStatus
        }
    }
	
	void Update () {
	}
}
