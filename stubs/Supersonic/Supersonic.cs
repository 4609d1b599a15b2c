// Stand-in for the Supersonic ad SDK's agent (Supersonic.Agent). There are no ads here: a rewarded
// video is always available and never capped; showing one raises, on the next frame, opened, start, end,
// rewarded (for the placement asked for, or the default placement) and closed. The offerwall is always
// available; showing it raises opened and closed, and it never credits anything. Calls are printed.
using UnityEngine;
using UnityEngine.StandIn;

public class Supersonic
{
	public const string DefaultPlacement = "DefaultRewardedVideo";
	public const string RewardName = "Virtual Item";
	public const int RewardAmount = 1;

	static readonly Supersonic agent = new Supersonic();

	public static Supersonic Agent
	{
		get { return agent; }
	}

	public void start()
	{
		Debug.Log("[Supersonic] started");
	}

	public void onPause()
	{
	}

	public void onResume()
	{
	}

	public void initRewardedVideo(string appKey, string userId)
	{
		Debug.Log("[Supersonic] rewarded video ready for " + userId);
		SupersonicEvents.RewardedVideoInitSuccess();
		SupersonicEvents.VideoAvailabilityChanged(true);
	}

	public void shouldTrackNetworkState(bool track)
	{
	}

	public bool isRewardedVideoAvailable()
	{
		return true;
	}

	public bool isRewardedVideoPlacementCapped(string placementName)
	{
		return false;
	}

	public void showRewardedVideo()
	{
		showRewardedVideo(DefaultPlacement);
	}

	public void showRewardedVideo(string placementName)
	{
		Debug.Log("[Supersonic] rewarded video shown for " + placementName);
		// The SDK's events reach the game as messages, on the next frame.
		Player.RunNextFrame(delegate
		{
			SupersonicEvents.RewardedVideoAdOpened();
			SupersonicEvents.VideoStart();
			SupersonicEvents.VideoEnd();
			SupersonicEvents.RewardedVideoAdRewarded(new SupersonicPlacement(placementName, RewardName, RewardAmount));
			SupersonicEvents.RewardedVideoAdClosed();
		});
	}

	public void initOfferwall(string appKey, string userId)
	{
		Debug.Log("[Supersonic] offerwall ready for " + userId);
		SupersonicEvents.OfferwallInitSuccess();
	}

	public bool isOfferwallAvailable()
	{
		return true;
	}

	public void showOfferwall()
	{
		Debug.Log("[Supersonic] offerwall shown");
		SupersonicEvents.OfferwallOpened();
		SupersonicEvents.OfferwallClosed();
	}

	// Nothing has been earned on the offerwall, so no credit event follows.
	public void getOfferwallCredits()
	{
	}
}
