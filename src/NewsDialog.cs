/*
 * Dialog that either accepts a news message or first shows a video ad. It reports through
 * OnNewsDialogResponse whether the ad counted as watched.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewsDialog : MonoBehaviour
{
    public delegate void NewsDialogResponse(NewsDialog widget, bool watchedAd);
    public NewsDialogResponse OnNewsDialogResponse;
    public Text msgText;
    public Text promptText;
    public Image podium;
    private bool adWatched;

    void Awake()
    {
    }

    // Use this for initialization
    void Start()
    {
        // The backdrop copies the podium sprite of the currently active scene.
        this.podium.sprite = GameController.instance.activeScene.podium.sprite;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void AdPressed()
    {
        // Cleared before each attempt. AdWatched sets it when the ad manager reports a reward.
        this.adWatched = false;
        this.ShowAd();
    }

    public void AcceptPressed()
    {
        OnNewsDialogResponse(this, false);
    }

    private void ShowAd()
    {
        AdManager.instance.adWatchedCallback += new AdManager.AdWatchedCallback(AdWatched);
        AdManager.instance.adClosedCallback += new AdManager.GenericCallback(AdClosed);
        // The callbacks are subscribed before the ad is requested. If showVideoAd returns false,
        // the flag is set to true anyway.
        if (!AdManager.instance.showVideoAd(null))
        {
            adWatched = true;
        }
    }

    private void AdClosed()
    {
        // Removing new delegate instances works because delegate equality compares target and
        // method. The response is sent only when the ad closes.
        AdManager.instance.adWatchedCallback -= new AdManager.AdWatchedCallback(AdWatched);
        AdManager.instance.adClosedCallback -= new AdManager.GenericCallback(AdClosed);

        OnNewsDialogResponse(this, adWatched);
    }

    private void AdWatched(string placement, string currency, int amount)
    {
        adWatched = true;
    }
}
