/*
 * Offers an unjoined live event: it lists the reward tiers, counts down the time left to join and
 * shows point values for rallies and elections. Joining takes two steps. JoinButtonPressed asks
 * the player to retire, sets isJoining and hides the dialog before showing the prestige prompt.
 * The OnPrestige event then calls PlayerPrestiged, which shows the dialog again and asks
 * LiveEventsManager to join. On success the dialog hands over to the live events dialog and hides
 * itself.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class JoinLiveEventDialog : MonoBehaviour {
    public Button joinButton;
    public Text dateText;
    public ScrollRect tableview;
    public Text rallyText;
    public Text electionText;

    public LiveEvent liveEvent;

    public bool isJoining;

    public LiveEventTierCell tierCellPrefab;

    // Use this for initialization
    void Start() {
        // Subscribed once in Start, so the handler keeps listening while the dialog is hidden for
        // the prestige flow.
        GameManager.instance.OnPrestige += PlayerPrestiged;

        rallyText.text = "Rallies = <color=#F7B003FF>"
                + BoostManager.instance.GetConstantValue("tournament_locale_points", 0).ToString("N0") + "pts</color>";

        electionText.text = "Elections = <color=#F7B003FF>"
            + BoostManager.instance.GetConstantValue("tournament_election_points", 0).ToString("N0") + "pts</color>";
    }

    // Update is called once per frame
    void Update() {
        // The countdown stops while the join button is not interactable.
        if (liveEvent != null && !liveEvent.HasJoined() && joinButton.interactable) {
            TimeSpan timeLeft = liveEvent.end.Subtract(DateTime.UtcNow);
            if (timeLeft.TotalSeconds > 0) {
                dateText.text = LiveEventsManager.instance.FormatTimeSpan(timeLeft) + " Left to Join";
            } else {
                dateText.text = "Event Ended";
            }
        }
    }

    public void OnEnable() {
       GameController.instance.OnBackButtonPressed += CloseButtonPressed;
   }

    public void SetLiveEvent(LiveEvent liveEvent) {
        this.liveEvent = liveEvent;
        LiveEventTierCell[] tierCells = tableview.content.GetComponentsInChildren<LiveEventTierCell>();
        // Runs to the larger of the tier count and the cell count: existing cells are reused in
        // order, missing ones are made from the prefab, and extra ones are destroyed.
        for (int i = 0; i < liveEvent.rewardTiers.Count || i < tierCells.Length; i++) {
            if (i >= liveEvent.rewardTiers.Count) {
                Destroy(tierCells[i].gameObject);
            } else if (i >= tierCells.Length) {
                LiveEventTierCell tierCell = Instantiate(tierCellPrefab);
                tierCell.transform.SetParent(tableview.content.transform, false);
                tierCell.SetLiveEventRewardTier(liveEvent.rewardTiers[i]);
            } else {
                LiveEventTierCell tierCell = tierCells[i];
                tierCell.SetLiveEventRewardTier(liveEvent.rewardTiers[i]);
            }
        }
    }

    public void JoinButtonPressed() {
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

        // The prompt is offered only for an active event the player has not joined; otherwise the
        // button just plays the tap sound.
        if (liveEvent.IsActive() && !liveEvent.HasJoined()) {
           GameController.instance.GetGenericDialog().ShowDialog("You must retire first before joining a live event. " +
               "Press OK to be taken to the retirment screen.", true, new GenericDialog.GenericDialogResult((bool result) => {

                   if (result) {
                       isJoining = true;
                       // The dialog hides during the prestige flow and is shown again in
                       // PlayerPrestiged, which subscribes the back button again.
                       GameController.instance.OnBackButtonPressed -= CloseButtonPressed;
                       gameObject.SetActive(false);
                       GameController.instance.ShowPrestigePrompt(false);
                   }
               }));
        }

    }

    private void PlayerPrestiged() {
        // Prestiges not started from this dialog are ignored.
        if (!isJoining) {
            return;
        }
        isJoining = false;


        gameObject.SetActive(true);
        // If the event has ended or was joined meanwhile, the dialog is shown again without a join
        // request.
        if (liveEvent.IsActive() && !liveEvent.HasJoined()) {
            // The button stays disabled while the request runs and is restored when the callback
            // returns, whatever the result.
            joinButton.interactable = false;
            joinButton.GetComponentInChildren<Text>().text = "Joining...";
            LiveEventsManager.instance.JoinLiveEvent(liveEvent, null, (bool result) => {
                if (!result) {
                    GameController.instance.GetGenericDialog().ShowDialog("There was an issue joining this event. Please try again later, or" +
                        " contact customer service.", false, null);
                } else {
                    GameController.instance.liveEventsDialog.gameObject.SetActive(true);
                    GameController.instance.liveEventsDialog.SetLiveEvent(liveEvent);
                    GameController.instance.OnBackButtonPressed -= CloseButtonPressed;
                    gameObject.SetActive(false);
                }

                joinButton.interactable = true;
                // On success the dialog is already inactive here; passing true lets the search
                // include inactive children.
                joinButton.GetComponentInChildren<Text>(true).text = "Join Event";
            });
        }

    }

    public void CloseButtonPressed() {
           GameController.instance.OnBackButtonPressed -= CloseButtonPressed;
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        gameObject.SetActive(false);

    }
}
