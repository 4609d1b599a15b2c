/*
 * Shows the seven-day check-in strip and collects the day's reward. OpeningDialog takes the reward
 * table, check-in availability and the days checked in from DailyRewardManager, and ReloadCells
 * rebuilds one cell per day, wiring only the unlocked cell to AcceptReward. The manager's
 * OnAcceptBoost callback logs analytics and starts PresentReward, which fades the dialog, hands
 * the amount to a gift box and closes through ClosePressed, undoing the back-button hook.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
/// @file DailyRewardsDialog.cs
/// @brief Dialog showing the daily check-in rewards
///
/// Dialog showing the daily check-in rewards

public class DailyRewardsDialog : MonoBehaviour {

	public RectTransform cellContainer;
	public RectTransform largeCellContainer;
	public DailyRewardInformation rewardInfo;
	public DailyRewardCell cellPrefab;
	public DailyRewardCell largeCellPrefab;
	int daysCheckedIn;
	List<int> days = new List<int>{1, 2, 3, 4, 5, 6, 7 };
	bool checkinAvailable;
	/// <summary>
	/// Set while a grant is pending so that repeated taps send only one request.
	/// RewardGrantedSuccessfully clears it.
	/// </summary>
	bool acceptingReward;
	// Use this for initialization
	void Start () {
	 
	}
	
	// Update is called once per frame
	void Update () {
	 
	}

	public void SetRewards(DailyRewardInformation rewardInfo){
	}

	public void OpeningDialog(){
		this.rewardInfo = DailyRewardManager.instance.Rewards ();
		this.checkinAvailable = DailyRewardManager.instance.CanAcceptReward();
		this.daysCheckedIn = DailyRewardManager.instance.DaysCheckedIn();

		CanvasGroup canvasGrp = this.GetComponent<CanvasGroup>();
		// Restores full opacity, because PresentReward leaves the group at zero alpha before the
		// dialog is hidden.
		canvasGrp.alpha = 1;
		ReloadCells();

		GameController.instance.OnBackButtonPressed += new GameController.BackButtonPressed(ClosePressed);
	}

	public void ReloadCells(){

		// Removes the cells from any earlier opening. Walking from the last index keeps the lower
		// indices valid.
		for (int i = cellContainer.childCount - 1; i >= 0; i--) {
			Transform child = cellContainer.GetChild(i);
			Destroy (child.gameObject);
		}

		for (int i = largeCellContainer.childCount - 1; i >= 0; i--) {
			Transform child = largeCellContainer.GetChild(i);
			Destroy (child.gameObject);
		}

		for(int i = 0; i < days.Count; i++){
			DailyRewardCell cell = null;
			RectTransform parent = null;
			if(i == days.Count - 1){
				cell = Instantiate(largeCellPrefab);
				cell.changeContainer = false;
				parent = largeCellContainer;
			} else {
				cell = Instantiate(cellPrefab);
				parent = cellContainer;
			}
			cell.gameObject.SetActive(true);
			cell.SetDay(days[i]);
			cell.SetRewards(this.rewardInfo.RewardsForDay(days[i]));

			DailyRewardCell.State state = DailyRewardCell.State.Locked;
			// With daysCheckedIn at 2, days 1 and 2 are Acquired and days 4 to 7 are Locked. Day 3
			// is Unlocked only if the manager still allows a check-in; otherwise it is Locked.
			if(days[i] - 1 == daysCheckedIn && DailyRewardManager.instance.CanAcceptReward()){
				state = DailyRewardCell.State.Unlocked;
				cell.OnCellTapped += new DailyRewardCell.ButtonTapped(AcceptReward);
			} else if(daysCheckedIn >= days[i]){
				state = DailyRewardCell.State.Acquired;
			}

			cell.SetState(state);
			// Passing false keeps the cell's local position, rotation and scale rather than its
			// world placement.
			cell.transform.SetParent(parent, false);
		}
	}

	public void AcceptReward(){
		if (this.acceptingReward || !this.checkinAvailable) { //already doing it once
			return;
		}

		this.acceptingReward = true;
		// Subscribing before the request means a callback raised inside AcceptDailyReward is still
		// caught.
		DailyRewardManager.instance.OnAcceptBoost += new DailyRewardManager.AcceptBoostDelegate(this.RewardGrantedSuccessfully);
		DailyRewardManager.instance.AcceptDailyReward();
	}

	public void RewardGrantedSuccessfully(Boost reward){
		acceptingReward = false;
		Dictionary<string, object>parameters = new Dictionary<string, object> ();
		// Reports the day just collected, which is one past the count taken when the dialog
		// opened.
		parameters.Add ("days_checked_in", this.daysCheckedIn+1);
		AnalyticsManager.instance.TagEvent ("DailyRewardAccepted", parameters);

		DailyRewardManager.instance.OnAcceptBoost -= new DailyRewardManager.AcceptBoostDelegate(this.RewardGrantedSuccessfully);

		// A null reward stops here: nothing is presented and the dialog stays open.
		if(reward != null){
			StartCoroutine (PresentReward(reward));
		}
	}

	/// <summary>
	/// The dialog fades out over 0.2 seconds, then a gift box shows the amount and grants it when
	/// its icon lands.
	/// </summary>
	public IEnumerator PresentReward(Boost reward){
		Debug.Log("Got reward: " + reward.ToString());

		CanvasGroup canvasGroup = this.GetComponent<CanvasGroup> ();
		float fadeOutTime = .2f;
		float elapsed = 0;
		while(elapsed < fadeOutTime){
			float t = elapsed / fadeOutTime;
			canvasGroup.alpha = Mathf.Lerp (1, 0, t);
			elapsed += Time.deltaTime;
			yield return null;
		}
		// The loop can exit before t reaches 1, so alpha is set to zero explicitly.
		canvasGroup.alpha = 0;

		// A discrete boost grants its multiplier. An instant boost grants per-second income times
		// the multiplier, so 150 per second with multiplier 60 gives 9000. Any other type falls
		// back to 1 coin.
		double amount = 1;
		string currencyID = "coin";
		if(reward is DiscreteBoost){
			DiscreteBoost dBoost = (DiscreteBoost)reward;
			amount = reward.multiplier;
			currencyID = dBoost.itemIdentifier;

		} else if(reward is InstantBoost){
			InstantBoost iBoost = (InstantBoost)reward;
			currencyID = iBoost.itemIdentifier;
			//else get their cps reward
			double cps;
			if(currencyID.Equals("coin")){
				cps = TaskManager.instance.CurrencyPerSecond(false, false);
			} else {
				cps = TaskManager.instance.CurrencyPerSecond(false, false, iBoost.itemIdentifier);
			}
			amount = cps * reward.multiplier;
		}

		GameController.instance.PresentGiftBox (currencyID, amount, 0.1f);
		// Called last, because hiding this object stops this coroutine.
		this.ClosePressed ();
	}

	public void ClosePressed(){
		GameController.instance.OnBackButtonPressed -= new GameController.BackButtonPressed (this.ClosePressed);
		// The main-screen button stays visible only if the manager still allows a reward.
		GameController.instance.dailyRewardsButton.gameObject.SetActive (DailyRewardManager.instance.CanAcceptReward());
		this.gameObject.SetActive (false);
	}

}
