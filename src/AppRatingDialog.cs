/*
 * Runs a three-screen rating prompt driven by DialogMode. The first screen asks whether the player
 * is enjoying the game. Yes leads to a request to rate, and no leads to a request for feedback.
 * UpdateMessaging rewrites the texts for the current mode, and both button handlers switch on the
 * same mode to either move to the next screen or finish. Finishing sends the player to the system
 * rating, opens a Helpshift conversation, or records a decline, then destroys the dialog's
 * GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using Helpshift;
using IdleEngine;

public class AppRatingDialog : MonoBehaviour {

	enum AppRatingDialogMode
	{
		AppRatingDialogModeInitial = 0,
		AppRatingDialogModeConfirm,
		AppRatingDialogModeFeedback
	}

	public Text HeadlineLabel, MessageLabel;
	public Button AcceptButton, RejectButton;

	/// <summary>
	/// Starts on the initial screen. Only a button press from that screen changes the mode, so at
	/// most one transition happens before the dialog closes.
	/// </summary>
	AppRatingDialogMode DialogMode = AppRatingDialogMode.AppRatingDialogModeInitial;

	// Use this for initialization
	void Start () {
		this.UpdateMessaging ();
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Called from Start and after each transition. Each button's caption is found with
	/// GetComponentInChildren&lt;Text&gt;, so each button needs a Text child.
	/// </summary>
	public void UpdateMessaging()
	{
		switch (DialogMode) {
		case AppRatingDialogMode.AppRatingDialogModeInitial:
			HeadlineLabel.text = "HAVING FUN?";
			MessageLabel.text = "Are you enjoying PolitiCats?";
			AcceptButton.GetComponentInChildren<Text>().text = "YES!";
			RejectButton.GetComponentInChildren<Text>().text = "Not Really";
			break;
		case AppRatingDialogMode.AppRatingDialogModeConfirm:
			HeadlineLabel.text = "RATE POLITICATS";
			MessageLabel.text = "Purfect! Will you help support the devs by reviewing the game?";
			AcceptButton.GetComponentInChildren<Text>().text = "YES!";
			RejectButton.GetComponentInChildren<Text>().text = "No";
			break;
		case AppRatingDialogMode.AppRatingDialogModeFeedback:
			HeadlineLabel.text = "FEEDBACK";
			MessageLabel.text = "Sorry to hear that! Can you tell us how to improve the game?";
			AcceptButton.GetComponentInChildren<Text>().text = "YES!";
			RejectButton.GetComponentInChildren<Text>().text = "No";
			break;
		}
	}

	public void AcceptPressed()
	{
		switch (DialogMode) {
		case AppRatingDialogMode.AppRatingDialogModeInitial:
			DialogMode = AppRatingDialogMode.AppRatingDialogModeConfirm;
			this.UpdateMessaging();
			break;
		case AppRatingDialogMode.AppRatingDialogModeConfirm:
			Singleton<AppRatingManager>.instance.SendToSystemRating();
			Destroy(this.gameObject);
			break;
		case AppRatingDialogMode.AppRatingDialogModeFeedback:
            // Accepting on the feedback screen opens the conversation and closes the dialog
            // without calling MarkRatingDeclined.
            this.ShowHelpshiftConversation();
			Destroy(this.gameObject);
			break;
		}
	}

	public void RejectPressed()
	{
		// "Not Really" on the first screen asks for feedback instead; in the other modes a reject
		// records a decline and closes the dialog.
		if (DialogMode == AppRatingDialogMode.AppRatingDialogModeInitial) {
			DialogMode = AppRatingDialogMode.AppRatingDialogModeFeedback;
			this.UpdateMessaging();
			return;
		}
		Singleton<AppRatingManager>.instance.MarkRatingDeclined ();
		Destroy (this.gameObject);
	}

    private void ShowHelpshiftConversation()
    {
        // Installs the SDK, tags the user with the backend's player ID, then opens a conversation
        // prefilled with that same ID followed by blank lines, so the player's message starts
        // below it.
        HelpshiftSdk helpshiftSdk = HelpshiftSdk.getInstance();
        helpshiftSdk.install();
        helpshiftSdk.setUserIdentifier(Singleton<BackendManager>.instance.playfabID);

        string prefill = "My Playfab ID: " + Singleton<BackendManager>.instance.playfabID + "\n\n\n";

        helpshiftSdk.showConversation(new System.Collections.Generic.Dictionary<string, object>{
                {"conversationPrefillText", prefill}
        });
    }
}
