/*
 * Runs a dialog in which watching a rewarded video ad lets the player pick one of several bubbles,
 * each showing a random multiplier, and starts a four-hour "votes" boost with that multiplier. A
 * private State value moves from Inactive or Active to WatchingAd, then Ready, Transitioning and
 * back to Active, and SetActionButtonStatus reads it to set the action button. The running boost
 * is found only through the "political-spot" prefix of its identifier in BoostManager, so the
 * dialog keeps no copy of it. Update falls back to Inactive once that boost is gone. Bubble
 * animations are built from GoTween scale tweens, chains and flows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class MessageSupportersDialog : MonoBehaviour 
{
	public List<MessageSupporterBubble> bubbles;
	/// <summary>
	/// Holds one multiplier per bubble, in bubble order, and is filled by Reset; SpotClicked reads
	/// the entry at the clicked bubble's index.
	/// </summary>
	List<double> bonusValues;
	
	public MessageSupporterBubble selectedBubble;
	public Text bonusText;
	public Button actionButton;
	public Button closeButton;
	public Image tableImage;
	
	public Color goldColor;
	public Color silverColor;
	public Color normalColor;
	bool adAvailable = false;
	public int adsWatched = 0;
	
	State state = State.None;
	
	private enum State {
		None,
		Inactive,
		WatchingAd,
		Ready,
		Transitioning,
		Active
	}
	
	Coroutine ringCoRoutinePtr;
	GoTweenChain ringingTween;
	bool ringing = false;	
	
	private delegate AbstractGoTween BubbleDelegate(MessageSupporterBubble bubble);
	private delegate void AnimationFinishedDelegate();
	
	void OnDestroy() 
	{
		if (ringingTween != null)
			ringingTween.destroy();
	}
	
	// Use this for initialization
	void Start () 
	{
		// Ad availability is cached here and kept current by the callback registered below, so
		// SetActionButtonStatus never queries AdManager itself.
		adAvailable = Singleton<AdManager>.instance.canShowVideoAd();
	
		if (BoostRunning()) {
			state = State.Active;
			SetButtons(false);
			HideButtons(true);
			LoadCampaignInfo();
			selectedBubble.messageIcon.gameObject.SetActive(false);
			SetActionButtonStatus();
		} else {
			SetInactive();
		}
		Singleton<AdManager>.instance.availabilityChangedCallback += (available) => {
			adAvailable = available;
			SetActionButtonStatus();
		};
	}
	
	void SetInactive() {
		state = State.Inactive;
		SetButtons(false);
		HideButtons(true);
		selectedBubble.gameObject.SetActive(false);
		bonusText.enabled = false;
		SetRinging(true);
		SetActionButtonStatus();
	}
	
	public void Reset() {
		// Holds six values, so bubbles must not have more than six entries. After Shuffle, bubble
		// i shows bonusValues[i].
		bonusValues = new List<double>(new double[] { 2, 2, 2, 2, 3, 4 });
		bonusValues.Shuffle();
		
		for (int i = 0; i < bubbles.Count; i++) {
			SetBonusText(bubbles[i].bonusText, bonusValues[i]);
		}
	}
	
	public void SetBonusText(Text bonusText, double bonus) {
		// The cast truncates, so 2.9 shows "2x". Values outside 2 to 4 keep whatever colour the
		// label already had.
		int roundedBonus = (int)bonus;
		
		bonusText.text = roundedBonus.ToString() + "x";
		
		switch (roundedBonus) {
			case 2:
				bonusText.color = normalColor;
				break;
			case 3:
				bonusText.color = silverColor;
				break;
			case 4:
				bonusText.color = goldColor;
				break;
		}
	}
	
	void LoadCampaignInfo() {
		FiniteBoost boost = GetRunningBoost();
		if (boost != null)
		{
			// Takes the text between the first "<" and the first ">" of an identifier built by
			// SpotClicked. For "political-spot-boost-<Ann>-…", start is 21 and end is 24, giving
			// "Ann". With no "<", start becomes 0 and end -1, so the name falls back to "None".
			int startofUsername  = boost.identifier.IndexOf("<") + 1;
			int endOfUsername = boost.identifier.IndexOf(">");
			string campaignName = endOfUsername > startofUsername ? boost.identifier.Substring(startofUsername, (endOfUsername - startofUsername)) : "None";
			// The boost stores bonus minus one (see SpotClicked), so a 3x pick saved as 2 is shown
			// as 3 again.
			SetCampaignInfo(campaignName, boost.multiplier + 1);
		}
	}
	
	void SetCampaignInfo(string campaignName, double bonus) {
		selectedBubble.displayName = campaignName;
		for (int i = 0; i < bubbles.Count; i++) {
			// Copies the icon of the bubble whose displayName matches, so the selected bubble
			// looks like the one that was chosen.
			if (bubbles[i].displayName.Equals(campaignName)) {
				selectedBubble.messageIcon.sprite = bubbles[i].messageIcon.sprite;
			}
		}
		
		SetBonusText(selectedBubble.bonusText, bonus);
		bonusText.text = bonus + "x Support Bonus for 4 hours";
		bonusText.color = selectedBubble.bonusText.color;
	}
	
	void SetActionButtonStatus() {
		// WatchingAd, Ready and Transitioning all lock the button. Only the two resting states let
		// another ad start.
		if (state == State.Active || state == State.Inactive) {
			if (adAvailable) {
				actionButton.interactable = true;
				if (state == State.Active) {
					actionButton.GetComponentInChildren<Text>().text = "Watch video to message again";
				} else {
					actionButton.GetComponentInChildren<Text>().text = "Watch video to send message";
				}
				
			} else {
				actionButton.interactable = false;
				actionButton.GetComponentInChildren<Text>().text = "No videos available";
			}
		} else {
			actionButton.interactable = false;
		}
	}

	// Update is called once per frame
	void Update () 
	{
		// Catches a boost that expires while the dialog is open and returns it to the ringing,
		// ad-prompt state.
		if (state == State.Active && !BoostRunning()) {
			SetInactive();
		}
	}
	
	private void OnEnable() {
		// Counts ads for each opening of the dialog; CloseButtonClicked reports the total.
		adsWatched = 0;
		if (state == State.Inactive) {
			SetRinging(true);
		}
	}
	
	public void ActionButtonClicked() {
		ShowAd();
	}
	
	void ShowAd() {
		// Both handlers are attached before showVideoAd, so callbacks raised during the call are
		// not missed. When the ad can't be shown, AdClosed runs at once to detach them again.
		Singleton<AdManager>.instance.adWatchedCallback += this.AdWatched;
		Singleton<AdManager>.instance.adClosedCallback += this.AdClosed;
		if (Singleton<AdManager>.instance.showVideoAd()) 
		{
			state = State.WatchingAd;
			SetActionButtonStatus();
		} 
		else
		{
			AdClosed();
		}		
	}
	
	void AdClosed() {
		Singleton<AdManager>.instance.adWatchedCallback -= this.AdWatched;
		Singleton<AdManager>.instance.adClosedCallback -= this.AdClosed;
		
		// Still in WatchingAd means AdWatched never ran, so the dialog returns to its resting
		// state. Ready means a reward was granted, and closing the ad now reveals the bubbles.
		if (state == State.WatchingAd) {
			state = BoostRunning() ? State.Active : State.Inactive;
			SetActionButtonStatus();
		} else if (state == State.Ready) {
			// Each bubble scales in 0.2 s after the previous one, showing its icon rather than its
			// bonus. The bubbles only become clickable after the whole flow finishes.
			GoTweenFlow fade = FlowWithButtons( (bubble) => { 
					bubble.bonusText.gameObject.SetActive(false);
					bubble.messageIcon.gameObject.SetActive(true);
					bubble.button.interactable = false;
					return AnimateInObject(bubble.transform, null,0.2f);
				}, null, () => { 
					SetButtons(true);
				},0.2f);
				
			fade.play();
		}
	}
	
	void AdWatched(string placement, string currency, int amount) {
		adsWatched++;
		Singleton<AnalyticsManager>.instance.TagEvent("political_spot_play", new Dictionary<string, object>() {
			{ "reroll", BoostRunning() }
		});
		bonusText.enabled = false;
		selectedBubble.gameObject.SetActive(false);
		Reset();
		
		// Stops the table wobble and locks Close until SpotClicked's animation finishes, so the
		// player must pick a bubble.
		SetRinging(false);
		state = State.Ready;
		closeButton.interactable = false;
		SetActionButtonStatus();
	}
	
	public void SpotClicked(MessageSupporterBubble cell) {
			state = State.Transitioning;
			SetButtons(false);
			SetActionButtonStatus();
			int index = bubbles.IndexOf(cell);
			
			// Zeroes the old boost's remaining duration first, so a reroll replaces the running
			// boost instead of adding a second one.
			if (BoostRunning()) {
				CancelBoost();
			} 
				
			// Stores the multiplier minus one, and 14400 s is the four hours named in the bonus
			// text. For example, a 4x bubble gives multiplier 3.
			FiniteBoost boost = new FiniteBoost(bonusValues[index]-1, "votes", 14400.0f, true);
			// The "<name>" part is what LoadCampaignInfo later extracts. DateTime.Now makes each
			// identifier differ.
			boost.identifier = "political-spot-boost-<" + cell.displayName + ">-" + DateTime.Now.ToString();

			Singleton<BoostManager>.instance.RunBoost(boost);
			
			SetCampaignInfo(cell.displayName, bonusValues[index]);
			
			selectedBubble.bonusText.gameObject.SetActive(false);
			selectedBubble.messageIcon.gameObject.SetActive(true);
			
			// Sequence: the clicked bubble shrinks, the selected bubble grows, its icon swaps to
			// the bonus, then every other bubble swaps icon for bonus and shrinks away. Only the
			// final step's callback restores the Active state and the Close button.
			GoTweenChain chain = new GoTweenChain();
			
			chain.append(AnimateOutObject(cell.transform, null, 0.2f));
			chain.appendDelay(0.25f);
			chain.append(AnimateInObject(selectedBubble.transform, null, 0.2f));
			chain.appendDelay(0.5f);
			
			chain.append(AnimateOutObject(selectedBubble.messageIcon.transform, null, 0.1f));
			chain.append(AnimateInObject(selectedBubble.bonusText.transform, null, 0.1f));
			chain.appendDelay(0.25f);
			
			chain.append(
				FlowWithButtons( (bubble) => { return AnimateOutObject(bubble.messageIcon.transform, null, 0.1f); }, cell, null )
			);
			chain.append( 
				FlowWithButtons((bubble) => { return AnimateInObject(bubble.bonusText.transform, null, 0.1f); }, cell, null )
			);
			
			chain.appendDelay(0.5f);
			chain.append( 
				FlowWithButtons((bubble) => { return AnimateOutObject(bubble.transform, null, 0.2f);}, cell, () => { 
					bonusText.enabled = true;
					state = State.Active;
					SetActionButtonStatus();
					closeButton.interactable = true;
				})
			);
			chain.appendDelay(0.1f);
			
			chain.autoRemoveOnComplete = true;
			chain.play();
	}

	public void CloseButtonClicked()
	{
		SetRinging(false);
		Singleton<AnalyticsManager>.instance.TagEvent("ad_opportunity", new Dictionary<string, object>() {
			{ "ads_watched", adsWatched },
			{ "screen", "political_spot" }
		});
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		this.gameObject.SetActive(false);
	}
	
	public FiniteBoost GetRunningBoost() {
		List<FiniteBoost> boosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
		for (int i = 0; i < boosts.Count; i++) {
			// Returns the first boost whose identifier has the prefix SpotClicked uses, or null
			// when none is running.
			if (boosts[i].identifier.StartsWith("political-spot")) {
				return boosts[i];
			}
		}
		return null;
	}
	
	private bool BoostRunning() {
		return (GetRunningBoost() != null);
	}
	
	private void CancelBoost() {
		List<FiniteBoost> boosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
		for (int i = 0; i < boosts.Count; i++) {
			if (boosts[i].identifier.StartsWith("political-spot")) {
				boosts[i].currentDuration = 0.0f;   // Stop the boost by letting duration run out...
			}
		}
	}
	
	void HideButtons(bool hide = true) {
		for (int i = 0; i < bubbles.Count; i++) {
			bubbles[i].gameObject.SetActive(!hide);
		}
	}
	
	void SetButtons(bool enabled) {
		for (int i = 0; i < bubbles.Count; i++) {
			bubbles[i].button.interactable = enabled;
		}
	}
	
	void SetRinging(bool enabled) {
		// The tween is created lazily on first use, because Start, OnEnable and AdWatched can each
		// be the first caller.
		if (ringingTween == null) {
			ringingTween = CreateRingingTween();
		} 		
		if (enabled && !ringing) {
			ringing = true;
			ringingTween.play();
		} else if (!enabled && ringing) {
			// ringing is cleared before complete(), so the chain's completion handler sees false
			// and does not restart it.
			ringing = false;
			ringingTween.complete();
		}
	}
	
	GoTween AnimateInObject(Transform trans, AnimationFinishedDelegate callback = null, float transitionTime = 0.2f) {
		trans.gameObject.SetActive(true);
		// Scale is read before zeroing and used as the tween target. This relies on the object
		// being at full size when called, which AnimateOutObject ensures by restoring scale when
		// it finishes.
		Vector3 origScale = trans.localScale;
		trans.localScale = new Vector3(0, 0, 0);

		return new GoTween(trans, transitionTime, new GoTweenConfig().scale(origScale).onComplete( (a) => { 
			if (callback != null) {
				callback();
			}
		}));
	}
	
	GoTweenFlow FlowWithButtons(BubbleDelegate bubbleDelegate, MessageSupporterBubble excludeBubble = null, AnimationFinishedDelegate callback = null, float delay = 0) {
		GoTweenFlow flow = new GoTweenFlow();
		
		for (int i = 0; i < bubbles.Count; i++) {
			// The delay is scaled by the list index, so a skipped bubble still leaves its time
			// slot. With delay 0.2 and six bubbles, tweens start at 0, 0.2 … 1.0 s.
			if (excludeBubble == null || bubbles[i] != excludeBubble) {
				flow.insert(delay * i, bubbleDelegate(bubbles[i]));
			}
		}
		
		flow.autoRemoveOnComplete = true;
		flow.setOnCompleteHandler( (a) => { 
			if (callback != null) {
				callback();
			}
		});
		return flow;
	}
	
	GoTween AnimateOutObject(Transform trans, AnimationFinishedDelegate callback = null, float transitionTime = 0.2f) {
		Vector3 origScale = trans.localScale;
		return new GoTween(trans, transitionTime, new GoTweenConfig().scale(0.0f).onComplete( (a) => { 
			// Restores the scale after hiding, so the next AnimateInObject call reads the full
			// size rather than zero.
			trans.localScale = origScale;
			trans.gameObject.SetActive(false);

			if (callback != null) {
				callback();
			}
		}));
	}
	
	GoTweenChain CreateRingingTween() {
		GoTweenChain chain = new GoTweenChain();
		
		
		// Five wobbles of 0.1 s each (+5°, −5°, back to 0°) and then a 1 s pause. The completion
		// handler restarts the chain while ringing is true.
		for (int i = 0; i < 5; i++) {
			chain.append(new GoTween(tableImage.transform, 0.025f, new GoTweenConfig().localRotation(Quaternion.Euler(new Vector3(0, 0, 5.0f))).setEaseType(GoEaseType.SineOut)));
			chain.append(new GoTween(tableImage.transform, 0.05f,  new GoTweenConfig().localRotation(Quaternion.Euler(new Vector3(0, 0, -5.0f))).setEaseType(GoEaseType.SineInOut)));
			chain.append(new GoTween(tableImage.transform, 0.025f,  new GoTweenConfig().localRotation(Quaternion.Euler(new Vector3(0, 0, 0.0f))).setEaseType(GoEaseType.SineIn)));
		}
		
		chain.appendDelay(1f);
		
		chain.setOnCompleteHandler( (c) => {
			if (ringing) {
				chain.restart();
			}
		});
		
		return chain;
	}
}
