/*
 * Table cell offering gems for following the game on Facebook or Twitter. SetFacebook or
 * SetTwitter fills the cell; a click stores the offer's record key as a pending redemption in
 * PlayerPrefs and opens the page. CheckForRedemption later grants the gem gift once per record
 * key, tracked as an achievement record.
 */
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

public class SocialOfferCell : TableViewCell {
	private const string facebookKey = "social_offer-fb";
	private const string twitterKey = "social_offer-twitter";

	public Image socialImage;
	public Text description;
	public Button button;
	public Sprite facebookSprite;
	public Sprite twitterSprite;
	private string recordsKey;
	private string url;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// The gem amount comes from the social_offer_gems constant, default 25; the button is
	/// re-enabled each time the cell is configured.
	/// </summary>
	public void SetFacebook() {
		button.interactable = true;
		socialImage.sprite = facebookSprite;
		description.text = "Earn " + BoostManager.instance.GetConstantValue("social_offer_gems", 25) + " gems when you like our Facebook page";
		url = "https://www.facebook.com/examplegame/";
		recordsKey = facebookKey;
	}

	public void SetTwitter() {
		button.interactable = true;
		socialImage.sprite = twitterSprite;
		description.text = "Earn " + BoostManager.instance.GetConstantValue("social_offer_gems", 25) + " gems when you follow us on Twitter";
		url = "https://twitter.com/ExampleGame";
		recordsKey = twitterKey;
	}

	public void ButtonClicked() {
		// An unconfigured cell has no url, so clicks do nothing.
		if (!string.IsNullOrEmpty(url)) {
			button.interactable = false;
			// Saved before opening the page, so the pending key is on disk when the app leaves the
			// foreground.
			PlayerPrefs.SetString("socialOfferRedemption", recordsKey);
			PlayerPrefs.Save();
			Application.OpenURL(url);
		}
	}

	public static void CheckForRedemption() {
		string redemptionString = PlayerPrefs.GetString("socialOfferRedemption");
		// Skips when nothing is pending or the offer's record is already above 0.
		if (!string.IsNullOrEmpty(redemptionString) && !HasClaimedOffer(redemptionString)) {
			AchievementManager.instance.UpdateRecord(redemptionString, 1);
			GameController.instance.PresentGiftBox("gem", BoostManager.instance.GetConstantValue("social_offer_gems", 25), 1);
			PlayerPrefs.DeleteKey("socialOfferRedemption");
		}
	}

	public static bool HasClaimedFacebook() {
		return HasClaimedOffer(facebookKey);
	}

	public static bool HasClaimedTwitter() {
		return HasClaimedOffer(twitterKey);
	}

	public static bool HasClaimedOffer(string key) {
		return AchievementManager.instance.GetRecord(key) > 0;
	}

	public static int ClaimableOffers() {
		// A gem constant of 0 turns offers off; otherwise each unclaimed network counts one, so
		// with Facebook claimed the result is 1.
		if (BoostManager.instance.GetConstantValue("social_offer_gems", 25) == 0) {
			return 0;
		}

		return (HasClaimedFacebook() ? 0 : 1) + (HasClaimedTwitter() ? 0 : 1);
	}
}
