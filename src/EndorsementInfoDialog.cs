/*
 * Detail popup for one prestige item. SetItem fills the image, level, bio, current and next bonus,
 * and the gem cost and reward of dismissing the item. Dismissal goes through a gem purchase and
 * closes the popup only on success.
 */
using UnityEngine;
using UnityEngine.UI;

public class EndorsementInfoDialog : MonoBehaviour {
	public PrestigeItem item;
	public Image image;
	public Text nameLabel;
	public Text lvlLabel;
	public Text bonusLabel;
	public Text nextBonusLabel;
	public Text bioLabel;
	public Text dismissCost;
	public Text dismissReward;
	public Text nextLevelLabelStatic;
	public Button dismissButton;

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public void CloseClicked(){
		GameController.instance.EndorsementInfoDialogClosed(this);
	}

	public void DismissClicked(){
		// On failure nothing happens and the popup stays open.
		InventoryManager.instance.AttemptBackedPurchase("gem", PrestigeItemManager.instance.CostOfDismiss (), delegate(bool success) {
			if (success) {
				AudioManager.instance.PlaySound (AudioManager.instance.gemSpend);
				PrestigeItemManager.instance.DismissItem(this.item);
				this.CloseClicked(); //close after the dismissal
			}
		});
	}

	public void SetItem(PrestigeItem item){
		this.item = item;
		this.image.sprite = item.GetSprite ();
		this.nameLabel.text = item.name;
		this.lvlLabel.text = "Lvl <color=#FD9026FF>" + item.level + "</color>";
		this.bioLabel.text = item.bio;
		this.bonusLabel.text = item.CurrentDescription ("#59A809FF");
		// The next-level line is hidden only for a capped item that is at or past its cap.
		if (item.maxLevel == 0 || item.level < item.maxLevel) {
			this.nextBonusLabel.text = item.NextDescription ("#59A809FF");
			this.nextLevelLabelStatic.enabled = true;
		} else {
			this.nextBonusLabel.text = string.Empty;
			this.nextLevelLabelStatic.enabled = false;
		}
		this.dismissCost.text = InventoryManager.instance.FormatValueString (PrestigeItemManager.instance.CostOfDismiss ());
		this.dismissReward.text = InventoryManager.instance.FormatValueString (PrestigeItemManager.instance.DismissBonus(this.item));
	}


}
