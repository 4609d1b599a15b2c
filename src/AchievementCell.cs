/*
 * Shows one achievement's icon, level, bonus texts, progress bar and claim button. SetAchievement
 * binds the static texts, resets the button to its unclaimable look and runs UpdateUI once. After
 * that, Update runs UpdateUI every frame to fill the progress bar and enable the button.
 * prevAchieved makes the sprite and text change only when the button's state flips. RewardClick
 * claims through AchievementManager, plays a sound chosen by reward type and rebinds the cell.
 */
using UnityEngine.UI;

public class AchievementCell : Tacticsoft.TableViewCell
{
	public Achievement achievement;
	public Image icon;
	public Text nameLabel;
	public Image progressBarBack;
	public Image progressBar;
	public Text progressLabel;
	public Text levelLabel;
	public Button rewardButton;
	public Text nextBonusText;
	public Text currentBonusText;
	public UnityEngine.GameObject premiumBonus;
	public UnityEngine.UI.Text actionText;
	public UnityEngine.Sprite claimSprite;
	public UnityEngine.Sprite lockedSprite;
	private bool prevAchieved = false;

	// Use this for initialization
	void Start () {
	
	}

	void Update () {
		UpdateUI();
	}

	void UpdateUI() {
		// If achievement maxxed dont need to update anything.
		if(achievement == null || achievement.IsMaxed()) return;
		double threshold = achievement.NextThreshold();
		double current = achievement.GetAmount();
		// For example, current 50 and threshold 200 give a fill of 0.25, and the button stays
		// disabled until the fill reaches 1.
		float progress = (float)(current/threshold);
		progressBar.fillAmount = progress;
		
		// Interactable is set directly here; EnableButton below only swaps the sprite and text on
		// a transition.
		rewardButton.interactable = progress >= 1;
		if(rewardButton.interactable && !prevAchieved) {
			EnableButton(true);
		} else if(!rewardButton.interactable && prevAchieved) {
			EnableButton(false);
		}
		progressLabel.text = Singleton<InventoryManager>.instance.FormatValueString(current) + "/" + Singleton<InventoryManager>.instance.FormatValueString(threshold);
	}

	void EnableButton(bool enable) {
		rewardButton.interactable = enable;
		if(enable) {
			prevAchieved = true;
			rewardButton.GetComponent<Image>().sprite = claimSprite;
			actionText.text = "COLLECT";
		} else {
			prevAchieved = false;
			rewardButton.GetComponent<Image>().sprite = lockedSprite;
			// A maxed achievement reads COMPLETE; otherwise the disabled button reads REWARD.
			actionText.text = achievement != null && achievement.IsMaxed() ? "COMPLETE" : "REWARD";
		}

	}

	public void RewardClick() {
		Singleton<AchievementManager>.instance.ClaimAchievement(achievement);
		EnableButton(false);
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General, false, false, 1f);
		// Rewards that are discrete gem boosts play the gem sound; all others play the achievement
		// sound.
		if(achievement.baseBoost is DiscreteBoost && (achievement.baseBoost as DiscreteBoost).BoostsCurrency("gem")) {
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.gem, AudioPriority.General, false, true, 1f);
		} else {
			Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.achievement, AudioPriority.General, false, true, 1f);
		}
		SetAchievement(achievement);
	}

	public void SetAchievement(Achievement achievement) {
		icon.sprite = achievement.GetSprite ();
		this.achievement = achievement;
		nameLabel.text = achievement.GetDescription ();
		levelLabel.text = "Lvl <color=#FD9026FF>" + achievement.level + "</color>"; 
		currentBonusText.text = string.Empty;
		nextBonusText.text = string.Empty;
		progressBarBack.gameObject.SetActive(!achievement.IsMaxed());
		// Clearing prevAchieved first means UpdateUI shows COLLECT again if progress is already
		// full, which matters when a reused cell is rebound.
		EnableButton(false);
		// and kick update and update progress bar/button interaction
		UpdateUI();
		// The level label is hidden until the first level is reached.
		levelLabel.enabled = achievement.level > 0;
		// Discrete boosts show the next reward amount in the premium badge; indefinite boosts show
		// current and next cumulative bonus percentages instead.
		if(achievement.baseBoost is DiscreteBoost) {
			currentBonusText.text = string.Empty;
			nextBonusText.enabled = false;
			premiumBonus.SetActive(!achievement.IsMaxed());
			if(!achievement.IsMaxed()) premiumBonus.GetComponentInChildren<Text>().text = Singleton<InventoryManager>.instance.FormatValueString(achievement.NextMultiplier());
		} else if(achievement.baseBoost is IndefiniteBoost) {
			nextBonusText.enabled = true;
			premiumBonus.SetActive(false);
			bool cashbased = achievement.baseBoost.BoostsCurrency("coin");
			bool votesBased = achievement.baseBoost.BoostsCurrency("votes");
			bool tapboosted = achievement.baseBoost.BoostsActive();
			// A cumulative bonus of 0.25 becomes "+25%"; N0 rounds to whole numbers with the
			// current culture's grouping.
			string currentBonus = "+" + (achievement.CurrentCumulativeBonus() * 100d).ToString("N0") + "%";
			string nextBonus = "+" + (achievement.NextCumulativeBonus() * 100d).ToString("N0") + "%";
			if(tapboosted) {
				if(achievement.level > 0) currentBonusText.text = currentBonus + " votes/tap";
				if(!achievement.IsMaxed()) nextBonusText.text = nextBonus + " votes/tap";
			} else if(cashbased && votesBased) {
				if(achievement.level > 0) currentBonusText.text = currentBonus + " votes/sec";
				if(!achievement.IsMaxed()) nextBonusText.text = nextBonus + " votes/sec";
			} else {
				if(achievement.level > 0) currentBonusText.text = currentBonus + " votes/sec";
				if(!achievement.IsMaxed()) nextBonusText.text = nextBonus + " votes/sec";
			}
		}
	}
}
