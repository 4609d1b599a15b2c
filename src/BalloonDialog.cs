using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shown when a balloon is popped: it offers the balloon's reward for watching a video ad.
/// OnBalloonDialogResponse reports once whether the reward was earned (watchedAd); the listener
/// grants it and destroys the dialog.
/// </summary>
public class BalloonDialog : MonoBehaviour
{
	public delegate void BalloonDialogResponse(BalloonDialog widget, bool watchedAd);
	public BalloonDialogResponse OnBalloonDialogResponse;

	public BalloonEvent balloonEvent;

	public Text msgText;
	public Text promptText;
	public Button adButton;
	public Button closeButton;

	private bool adWatched;
	private bool responded;

	public void SetEvent(BalloonEvent balloonEvent)
	{
		this.balloonEvent = balloonEvent;
		msgText.text = balloonEvent.chosenReward.description;
		promptText.text = "Watch a short video to claim it!";
		adButton.interactable = true;
		Singleton<GameController>.instance.OnBackButtonPressed += ClosePressed;
	}

	public void AdPressed()
	{
		adWatched = false;
		adButton.interactable = false;
		ShowAd();
	}

	public void ClosePressed()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		Respond(false);
	}

	private void ShowAd()
	{
		// Subscribed before showing, so callbacks raised while the ad shows are not missed.
		Singleton<AdManager>.instance.adWatchedCallback += AdWatched;
		Singleton<AdManager>.instance.adClosedCallback += AdClosed;
		// With no ad to show, the reward is granted anyway.
		if (!Singleton<AdManager>.instance.showVideoAd(null)) {
			adWatched = true;
			AdClosed();
		}
	}

	private void AdWatched(string placement, string currency, int amount)
	{
		adWatched = true;
	}

	private void AdClosed()
	{
		Singleton<AdManager>.instance.adWatchedCallback -= AdWatched;
		Singleton<AdManager>.instance.adClosedCallback -= AdClosed;
		Respond(adWatched);
	}

	private void Respond(bool watchedAd)
	{
		if (responded) {
			return;
		}
		responded = true;
		Singleton<GameController>.instance.OnBackButtonPressed -= ClosePressed;
		if (OnBalloonDialogResponse != null) {
			OnBalloonDialogResponse(this, watchedAd);
		}
	}
}
