/*
 * Shows one reward tier of a live event: its name, its rank range and one label per reward, up to
 * the number of labels. It can also cover itself with a disabled overlay. The tier it shows is
 * kept in rewardTier, which callers read back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventTierCell : MonoBehaviour {
    public Text nameText;
    public Text thresholdText;

    public List<IconLabel> rewardLabels;

    public Image disabledImage;
    public Image disabledBanner;

    public LiveEventRewardTier rewardTier;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void SetLiveEventRewardTier(LiveEventRewardTier rewardTier) {
        this.rewardTier = rewardTier;
        // A cell with no name text set skips both the name and the rank range.
        if (nameText != null) {
            nameText.text = rewardTier.name;
            thresholdText.text = rewardTier.minRank + " - " + rewardTier.maxRank;
        }

        // Rewards beyond the number of labels are not shown; extra labels are hidden.
        // A tier without rewards shows no labels.
        List<string> rewardKeys = rewardTier.rewards == null ? new List<string>() : new List<string>(rewardTier.rewards.Keys);
        // Labels follow the order of the rewards' keys, so the first label shows the first key.
        for (int i = 0; i < rewardLabels.Count; i++) {
            IconLabel label = rewardLabels[i];
            if (i < rewardKeys.Count) {
                label.gameObject.SetActive(true);
                string currency = rewardKeys[i];
                double value = rewardTier.rewards[currency];
                Sprite rewardSprite = IconLabel.SpriteForCurrency(currency);
                // Without a sprite for the currency, the label keeps its previous icon.
                if (rewardSprite != null) {
                    label.SetIcon(rewardSprite);
                }
                label.text.text = InventoryManager.instance.FormatValueString(value);
            } else {
                label.gameObject.SetActive(false);
            }
        }
    }

    public void SetEnabledState(bool enabled) {
        // Disabling shows both the image and the banner; enabling hides both.
        disabledImage.gameObject.SetActive(!enabled);
        disabledBanner.gameObject.SetActive(!enabled);
    }
}
