/*
 * Shows or hides the live events button once a second. When the button is pressed, it opens the
 * join dialog or the joined event's dialog. Both paths pick the event through FindActiveEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventsButton : MonoBehaviour {
	public Button button;

	private GameObject activeDialog;
	private string activeScreen;

	// Use this for initialization
	void Start () {
		StartCoroutine(CheckForEvents());
	}
	
	// Update is called once per frame
	void Update () {
	}

    IEnumerator CheckForEvents() {
        while (true) {
            int numPrestige = (int)AchievementManager.instance.GetRecord("num_prestige");
            // Nothing changes before the first prestige or while either event dialog is open.
            if (numPrestige > 0 && !GameController.instance.liveEventsDialog.isActiveAndEnabled && !GameController.instance.joinEventDialog.isActiveAndEnabled) {
                LiveEvent activeEvent = FindActiveEvent();
                // A joined event keeps the button only once its player entry has arrived.
                if (activeEvent != null && (!activeEvent.HasJoined() || activeEvent.playerEntry != null)) {
					if (!button.isActiveAndEnabled) {
						button.gameObject.SetActive(true);
					}
                } else {
					if (button.isActiveAndEnabled) {
						button.gameObject.SetActive(false);
					}
                }
            }
            
            yield return new WaitForSeconds(1); // wait one second before checking again
        }
    }

	private LiveEvent FindActiveEvent() {
		LiveEvent activeEvent = null;
        List<string> liveEventKeys = new List<string>(LiveEventsManager.instance.liveEvents.Keys);
        for (int i = 0; i < liveEventKeys.Count; i++) {
            string identifier = liveEventKeys[i];
            LiveEvent liveEvent = LiveEventsManager.instance.liveEvents[identifier];
            // A joined event wins at once; otherwise the last active event in key order is used,
            // and null means there is none.
            if (liveEvent.HasJoined()) {
                activeEvent = liveEvent;
                break;
            } else if (liveEvent.IsActive()) {
                activeEvent = liveEvent;
            }
        }
		return activeEvent;
	}

	public void OpenLiveEventList() {
		AudioManager.instance.PlaySound(AudioManager.instance.menuTap);		
		LiveEvent activeEvent = FindActiveEvent();
		// If the event has vanished since the last check, the button hides instead of opening a
		// dialog.
		if (activeEvent == null) {
			button.gameObject.SetActive(false);
			return;
		}

		if (activeEvent.HasJoined()) {
			GameController.instance.liveEventsDialog.gameObject.SetActive(true);
			GameController.instance.liveEventsDialog.SetLiveEvent(activeEvent);
			AnalyticsManager.instance.TagScreen("live_events");
		} else {
			GameController.instance.joinEventDialog.gameObject.SetActive(true);
			// The cells are rebuilt only when a different event is given.
			if (GameController.instance.joinEventDialog.liveEvent != activeEvent) {
				GameController.instance.joinEventDialog.SetLiveEvent(activeEvent);
			}
			AnalyticsManager.instance.TagScreen("join_live_events");
		}
	}
}
