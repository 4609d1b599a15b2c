/*
 * One day's tile in the daily-reward strip. SetRewards picks an icon and label from the day's
 * boosts, SetDay writes the day caption, and SetState swaps the banner and container sprites,
 * running the pulse and sparkles only while the day is Unlocked. A tap on the invisible button
 * raises OnCellTapped, moves an Unlocked cell to Acquired and disables the button.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

/// @file DailyRewardCell.cs
/// @brief Cell in the daily rewards dialog
///
/// Cell in the daily rewards dialog

public class DailyRewardCell : MonoBehaviour {
	public Image rewardImage;
	public Text rewardLabel;
	public Text dayLabel;
	public Image containerImage;
	public Image bannerImage;
	public ParticleSystem sparkles;
	private List<Boost>boostOptions;
	public Button invisibutton;

	public enum State {
		Acquired,
		Unlocked,
		Locked,
	}
	public State state;
	
	public delegate void ButtonTapped();
	public ButtonTapped OnCellTapped;
	
	//from the parent
	[System.NonSerialized] public bool changeContainer = true;

	void Start(){
		invisibutton.onClick.AddListener (() => {
			CellSelected();
		});
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public void SetRewards(List<Boost>boostOptions){
		this.boostOptions = boostOptions;
		UpdateRewardsUI ();
	}

	/// <summary>
	/// Expects at least one boost. Several boosts show the mystery box. A single discrete or
	/// instant boost gets its own label, and any other boost type keeps "Info not found" with no
	/// image path.
	/// </summary>
	void UpdateRewardsUI(){
		string imagePath = string.Empty;
		string label = "Info not found";
		if (this.boostOptions.Count > 1) { //mystery box
			imagePath = "Images/daily_rewards-reward-mystery_box@2x";
			label = "MYSTERY BOX";
		} else {
			Boost boost = this.boostOptions[0];
			string currencyID = string.Empty;
			if(boost is DiscreteBoost){
				DiscreteBoost dBoost = (DiscreteBoost)boost;
				currencyID = dBoost.itemIdentifier;
				// Math.Round sends halves to the even number, so 2.5 shows as 2. A gem boost of 3
				// reads "3 GEMS", plural because the multiplier is above 1.
				int amt = (int)Math.Round(boost.multiplier);
				string currencyName = CurrencyName(currencyID, boost.multiplier > 1); //item currency id
				label = string.Format ("{0} {1}", amt.ToString("D"), currencyName);
			} else if(boost is InstantBoost){
				InstantBoost iBoost = (InstantBoost)boost;
				currencyID = iBoost.itemIdentifier;
				int mult = (int)Math.Round(iBoost.multiplier);
				// An instant coin boost with multiplier 2 reads "2X CASH BOOST", and the name here
				// is always the singular form.
				label = string.Format ("{0}X {1} BOOST", mult, CurrencyName(currencyID, false));
			}
			if(currencyID.Equals("gem")){
				imagePath = "Images/daily_rewards-reward-gems@2x";
			} else if(currencyID.Equals("political_capital")){
				imagePath = "Images/daily_rewards-reward-political_capital@2x";
			} else if(currencyID.Equals("coin")){
				imagePath = "Images/daily_rewards-reward-cash@2x";
			} else if(currencyID.Equals("votes")){
				imagePath = "Images/daily_rewards-reward-mystery_box@2x";
			}
		}
		this.rewardLabel.text = label.ToUpper ();

		Sprite sprite = Resources.Load<Sprite> (imagePath);
		rewardImage.sprite = sprite;
		rewardImage.SetNativeSize ();
	}

	/// <summary>
	/// Returns null for any id other than the four listed, and only gem and votes have a plural
	/// form.
	/// </summary>
	public string CurrencyName(string currencyID, bool plural){
		string currency = null;
		if(currencyID.Equals("gem")){
			currency = plural ? "gems" : "gem";
		} else if(currencyID.Equals("political_capital")){
			currency = "Political Capital";
		} else if(currencyID.Equals("coin")){
			currency = "cash";
		} else if(currencyID.Equals("votes")){
			currency = plural ? "votes" : "vote";
		} 
		return currency; 
	}

	public void SetDay(int day){
		dayLabel.text = string.Format ("Day {0}", day);
	}

	public void SetState(State state){
		this.state = state;

		this.bannerImage.sprite = this.state == State.Locked ? Resources.Load<Sprite>("Images/banner-gray-small") : Resources.Load<Sprite>("Images/banner-yellow-small");
		// The dialog clears this flag for the large final-day cell, so that cell's container
		// sprite stays as it was built.
		if(changeContainer){
			this.containerImage.sprite =  this.state == State.Locked ? Resources.Load<Sprite>("Images/container-daily_rewards-not_collected") :  Resources.Load<Sprite>("Images/container-daily_rewards-collected");
		}

		if (this.state == State.Unlocked) {
			StartCoroutine("UnlockedRoutine");
			if(sparkles != null){
				if (sparkles.isPlaying == false) {
					sparkles.Play ();
				}
			}
		} else {
			// Leaving Unlocked stops the pulse and resets the scale to one, so the cell does not
			// stay frozen mid-pulse.
			StopCoroutine("UnlockedRoutine");
			this.transform.localScale = Vector3.one;
			if(sparkles != null){
				if (sparkles.isPlaying == true) {
					sparkles.Stop ();
				}
			}
		}
	}

	public void CellSelected(){
		if (OnCellTapped != null) {
			this.OnCellTapped ();
		}

		if (this.state == State.Unlocked) {
			this.SetState (State.Acquired);
		}

		// GetComponentInChildren also searches this object. The first Button it finds is disabled
		// whatever the state, so a tapped Locked cell stops responding too.
		this.GetComponentInChildren<Button>().interactable = false;
	}
	
	/// <summary>
	/// Loops until SetState stops it by name. The scale swings between 0.94 and 1.06 with a
	/// 2-second period. Because elapsed starts at 0.5, sin is 1 and the first frame is at the full
	/// 1.06.
	/// </summary>
	public IEnumerator UnlockedRoutine(){
		float diff = 0.06f;
		Vector3 smallScale = (1 - diff) * Vector3.one;
		Vector3 largeScale = (1 + diff) * Vector3.one;
		float elapsed = 0.5f;
		while (true){
			this.transform.localScale = Vector3.Lerp(smallScale, largeScale, 0.5f + 0.5f * Mathf.Sin(elapsed * Mathf.PI)); 
			elapsed += Time.deltaTime;
			yield return null;
		}
	}
}
