// Stand-in for the Supersonic ad SDK's SupersonicEvents: the events the ad agent raises for rewarded
// videos and the offerwall.
using System;
using System.Collections.Generic;

public static class SupersonicEvents
{
	public static event Action onRewardedVideoInitSuccessEvent;
	public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
	public static event Action onRewardedVideoAdOpenedEvent;
	public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;
	public static event Action<bool> onVideoAvailabilityChangedEvent;
	public static event Action onVideoStartEvent;
	public static event Action onVideoEndEvent;

	public static event Action onOfferwallInitSuccessEvent;
	public static event Action<SupersonicError> onOfferwallInitFailEvent;
	public static event Action onOfferwallOpenedEvent;
	public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
	public static event Action onOfferwallClosedEvent;
	public static event Action<SupersonicError> onOfferwallShowFailEvent;
	public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;

	/// <summary>
	/// Only these events can be raised in this stub: the init-fail, offerwall credit, show-fail and
	/// credits-fail events are never fired here, while the SDK raises them from its native
	/// callbacks.
	/// </summary>
	internal static void RewardedVideoInitSuccess() { if (onRewardedVideoInitSuccessEvent != null) onRewardedVideoInitSuccessEvent(); }
	internal static void RewardedVideoAdOpened() { if (onRewardedVideoAdOpenedEvent != null) onRewardedVideoAdOpenedEvent(); }
	internal static void RewardedVideoAdRewarded(SupersonicPlacement placement) { if (onRewardedVideoAdRewardedEvent != null) onRewardedVideoAdRewardedEvent(placement); }
	internal static void RewardedVideoAdClosed() { if (onRewardedVideoAdClosedEvent != null) onRewardedVideoAdClosedEvent(); }
	internal static void VideoAvailabilityChanged(bool available) { if (onVideoAvailabilityChangedEvent != null) onVideoAvailabilityChangedEvent(available); }
	internal static void VideoStart() { if (onVideoStartEvent != null) onVideoStartEvent(); }
	internal static void VideoEnd() { if (onVideoEndEvent != null) onVideoEndEvent(); }
	internal static void OfferwallInitSuccess() { if (onOfferwallInitSuccessEvent != null) onOfferwallInitSuccessEvent(); }
	internal static void OfferwallOpened() { if (onOfferwallOpenedEvent != null) onOfferwallOpenedEvent(); }
	internal static void OfferwallClosed() { if (onOfferwallClosedEvent != null) onOfferwallClosedEvent(); }
}
