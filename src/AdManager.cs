/*
 * Wraps the Supersonic SDK for rewarded video ads and the offerwall, forwarding SDK events to
 * optional callback fields that other code assigns. The agent is started lazily through
 * supersonicStart, whose flag makes repeat calls do nothing. SDK handlers are attached in OnEnable
 * and detached in OnDisable, so events reach this object only while it is enabled. Showing goes
 * through a check step: showVideoAd and showOfferwall ask their canShow method, which queries
 * availability and, for a named video placement, its cap. Each returns true only when a show was
 * requested.
 */
using System.Collections.Generic;
using UnityEngine;

public class AdManager : Singleton<AdManager>
{
    /// <summary>
    /// Gates most diagnostic logs; the show-attempt messages and the offerwall credit log print
    /// regardless.
    /// </summary>
    public bool verboseLogging;
    /// <summary>
    /// Set once the agent has been started, so start runs a single time per instance.
    /// </summary>
    private bool supersonicStarted;

    public delegate void GenericCallback();
    public delegate void AvailabilityCallback(bool available);
    public delegate void AdWatchedCallback(string placement, string currency, int amount);
    public delegate void OfferRedeemedCallback(int amount);

    /// <summary>
    /// Each callback is optional and checked for null before use; assigning one replaces any
    /// previous handler.
    /// </summary>
    public GenericCallback adOpenedCallback;
    public GenericCallback adStartedCallback;
    public GenericCallback adEndedCallback;
    public GenericCallback adClosedCallback;
    public AvailabilityCallback availabilityChangedCallback;
    public AdWatchedCallback adWatchedCallback;

    public GenericCallback offersOpenedCallback;
    public GenericCallback offersClosedCallback;
    public OfferRedeemedCallback offerRedeemedCallback;

    void Start()
    {
        supersonicStart();
    }

    void Update()
    {

    }

    /// <summary>
    /// Every += here has a matching -= in OnDisable; without it, a disabled or re-enabled object
    /// would keep or double its handlers.
    /// </summary>
    void OnEnable()
    {
        //Rewarded Video Events
        SupersonicEvents.onRewardedVideoInitSuccessEvent += RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent += RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent += VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent += VideoStartEvent;
        SupersonicEvents.onVideoEndEvent += VideoEndEvent;

        //Offerwall Events
        SupersonicEvents.onOfferwallInitSuccessEvent += OfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallInitFailEvent += OfferwallInitFailEvent;
        SupersonicEvents.onOfferwallOpenedEvent += OfferwallOpenedEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent += OfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallClosedEvent += OfferwallClosedEvent;
        SupersonicEvents.onOfferwallShowFailEvent += OfferwallShowFailEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent += GetOfferwallCreditsFailEvent;
    }

    void OnDisable() {
        //Rewarded Video Events
        SupersonicEvents.onRewardedVideoInitSuccessEvent -= RewardedVideoInitSuccessEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= RewardedVideoInitFailEvent;
        SupersonicEvents.onRewardedVideoAdOpenedEvent -= RewardedVideoAdOpenedEvent;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= RewardedVideoAdRewardedEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= RewardedVideoAdClosedEvent;
        SupersonicEvents.onVideoAvailabilityChangedEvent -= VideoAvailabilityChangedEvent;
        SupersonicEvents.onVideoStartEvent -= VideoStartEvent;
        SupersonicEvents.onVideoEndEvent -= VideoEndEvent;

        //Offerwall Events
        SupersonicEvents.onOfferwallInitSuccessEvent -= OfferwallInitSuccessEvent;
        SupersonicEvents.onOfferwallInitFailEvent -= OfferwallInitFailEvent;
        SupersonicEvents.onOfferwallOpenedEvent -= OfferwallOpenedEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent -= OfferwallAdCreditedEvent;
        SupersonicEvents.onOfferwallClosedEvent -= OfferwallClosedEvent;
        SupersonicEvents.onOfferwallShowFailEvent -= OfferwallShowFailEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent -= GetOfferwallCreditsFailEvent;
    }

    // Application callbacks
    // Must forward to Supersonic
    public void OnPause()
    {
        // OnPause and OnResume are not Unity messages; the game must call them from its own
        // lifecycle handling so the SDK hears of them.
        supersonicStart();
        Supersonic.Agent.onPause();
    }

    public void OnResume() 
    {
        supersonicStart();
        Supersonic.Agent.onResume();
    }

    /// <summary>
    /// Initialisation success needs no action; only failures are logged.
    /// </summary>
    void RewardedVideoInitSuccessEvent()
    {

    }

    void RewardedVideoInitFailEvent(SupersonicError error)
    {
        if (verboseLogging) Debug.Log("Init rewarded video error: " + error.getErrorCode() + " - " + error.getDescription());
    }

    void RewardedVideoAdOpenedEvent()
    {
        if(verboseLogging) Debug.Log("Ad Opened");
        if (adOpenedCallback != null) adOpenedCallback();
    }

    void RewardedVideoAdClosedEvent()
    {
        if (verboseLogging) Debug.Log("Ad Closed");
        if (adClosedCallback != null) adClosedCallback();
    }

    void VideoAvailabilityChangedEvent(bool available)
    {
        if (verboseLogging) Debug.Log("Ad available: " + (available ? "yes" : "no"));
        if (availabilityChangedCallback != null) availabilityChangedCallback(available);
    }

    void VideoStartEvent()
    {
        if (verboseLogging) Debug.Log("Ad started");
        if (adStartedCallback != null) adStartedCallback();
    }

    void VideoEndEvent()
    {
        if (verboseLogging) Debug.Log("Ad ended");
        if (adEndedCallback != null) adEndedCallback();
    }

    void RewardedVideoAdRewardedEvent(SupersonicPlacement placement)
    {
        // The SDK reports the reward as a placement name, a reward name used here as the currency,
        // and an amount, all passed to adWatchedCallback.
        string placementName = placement.getPlacementName();
        string currency = placement.getRewardName();
        int amount = placement.getRewardAmount();
        if (verboseLogging) Debug.Log("Ad rewarded: " + placementName + " (" + amount + " " + currency + ")");
        if (adWatchedCallback != null) adWatchedCallback(placementName, currency, amount);
    }

    void OfferwallInitSuccessEvent()
    {

    }

    void OfferwallInitFailEvent(SupersonicError error)
    {
        if (verboseLogging) Debug.Log("Init offer wall error: " + error.getErrorCode() + " - " + error.getDescription());
    }

    void OfferwallOpenedEvent()
    {
        if (verboseLogging) Debug.Log("Offer wall opened");
        if (offersOpenedCallback != null) offersOpenedCallback();
    }

    void OfferwallShowFailEvent(SupersonicError error)
    {
        if (verboseLogging) Debug.Log("Show offer wall error: " + error.getErrorCode() + " - " + error.getDescription());
    }

    void OfferwallAdCreditedEvent(Dictionary<string, object> dict)
    {
        Debug.Log("I got OfferwallAdCreditedEvent, current credits = " + dict["credits"] + "totalCredits = " + dict["totalCredits"]);
        // credits is cast to string and parsed, so it must arrive as a string of digits; only this
        // event's credits are passed on, not totalCredits.
        if(offerRedeemedCallback != null) offerRedeemedCallback(int.Parse((string)dict["credits"]));
    }

    void GetOfferwallCreditsFailEvent(SupersonicError error)
    {
        if (verboseLogging) Debug.Log("Get offer wall credits error: " + error.getErrorCode() + " - " + error.getDescription());
    }

    void OfferwallClosedEvent()
    {
        if (verboseLogging) Debug.Log("Offer wall closed");
        if (offersClosedCallback != null) offersClosedCallback();
    }

    /// <summary>
    /// Each public method that talks to the SDK reaches this before its SDK call, directly or
    /// through isVideoAdReady or isOfferwallReady. The exception is isVideoPlacementCapped called
    /// on its own.
    /// </summary>
    void supersonicStart() 
    {
        if(!supersonicStarted) {
            Supersonic.Agent.start();
            supersonicStarted = true;
        }
    }

    public void initializeVideoAds(string appKey, string uniqueUserID) 
    {
        supersonicStart();
        Supersonic.Agent.initRewardedVideo(appKey, uniqueUserID);
        // Network-state tracking is switched on right after rewarded video is initialised.
        Supersonic.Agent.shouldTrackNetworkState(true);
    }

    public bool isVideoAdReady()
    {
        supersonicStart();
        return Supersonic.Agent.isRewardedVideoAvailable();
    }

    public bool isVideoPlacementCapped(string placementName = null)
    {
        // Takes no start step of its own.
        return Supersonic.Agent.isRewardedVideoPlacementCapped(placementName);
    }

    public bool canShowVideoAd(string placementName = null)
    {
        if (!isVideoAdReady()) return false;
        // A null placement skips the cap check and asks only about general availability.
        if (placementName != null && isVideoPlacementCapped(placementName)) return false;
        return true;
    }

    public bool showVideoAd(string placementName = null)
    {
        Debug.Log("Attempting to show a video ad");
        if (canShowVideoAd(placementName))
        {
            // With no placement, showRewardedVideo is called without a placement name.
            if(placementName == null) {
                Supersonic.Agent.showRewardedVideo();
            } else {
                Supersonic.Agent.showRewardedVideo(placementName);
            }
            return true;
        }
        else if (isVideoAdReady())
        {
            // Ready but refused by canShowVideoAd means the named placement is capped.
            Debug.Log("Video placement is capped");
        }
        else
        {
            Debug.Log("Video ad isn't ready");
        }
        return false;
    }

    public void initializeOfferwall(string appKey, string uniqueUserID) {
        supersonicStart();
        // Client-side callbacks are enabled before the offerwall is initialised.
        SupersonicConfig.Instance.setClientSideCallbacks(true);
        Supersonic.Agent.initOfferwall(appKey, uniqueUserID);
    }

    public bool isOfferwallReady()
    {
        supersonicStart();
        return Supersonic.Agent.isOfferwallAvailable();
    }

    public bool canShowOfferwall()
    {
        if (!isOfferwallReady()) return false;
        return true;
    }

    public bool showOfferwall()
    {
        Debug.Log("Attempting to show offer wall");
        if (canShowOfferwall())
        {
            Supersonic.Agent.showOfferwall();
            return true;
        }
        else
        {
            Debug.Log("Offer wall isn't ready");
        }
        return false;
    }

    public void checkForOfferwallCredits() {
        supersonicStart();
        // Returns nothing; whatever the SDK reports comes back through the subscribed credit
        // handlers.
        Supersonic.Agent.getOfferwallCredits();
    }

    /// <summary>
    /// Fires availabilityChangedCallback directly, without the SDK, so listeners react as they
    /// would to a real availability change.
    /// </summary>
    public void SimulateAdAvailablitity(bool available) {
        if (availabilityChangedCallback != null) availabilityChangedCallback(available);
    }
}
