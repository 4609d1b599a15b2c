/*
 * Shows one purchasable prestige item in a table row. SetPrestigeItem fills the labels. After
 * that, Update rechecks affordability every frame and redraws the buy button only when the result
 * changes. Buying goes through PrestigeItemManager, then the cell redraws and plays a short star
 * burst.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using Tacticsoft;

public class EndorsementCell : TableViewCell {
	public Image image;
	public Text nameLabel;
	public Text descriptionLabel;
	public Text levelLabel;
	public Text costLabel;
	public Text actionLabel;
	public Button buyButton;
	public Image costIcon;
	public PrestigeItem item;
	//these are for the button
	public Sprite disabledsprite;
	public Sprite buySprite;
	public Sprite upgradeSprite;
	public ParticleSystem starEmitter;	
	float starDuration;
	/// <summary>
	/// The last affordability drawn, compared each frame so the button is not redrawn when nothing
	/// changed.
	/// </summary>
	bool prevAffordable = false;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if (item != null) {
			bool affordable = this.IsAffordable();
			if(affordable != prevAffordable){
				UpdateUI (affordable);
			}
			prevAffordable = affordable;
		}
	}

	void UpdateUI(bool affordable){
		// Items with maxLevel 0 never show MAXED.
		if (item.maxLevel > 0 && item.level == item.maxLevel) {
			actionLabel.text = "MAXED";
			buyButton.interactable = false;
			buyButton.image.sprite = disabledsprite;
			descriptionLabel.text = item.CurrentDescription (null);
			costLabel.text = string.Empty;
			costIcon.enabled = false;
		} else {
			costIcon.enabled = true;
			if (affordable) {
				actionLabel.text = item.level > 0 ? "UPGRADE" : "BUY";
				buyButton.interactable = true;
				buyButton.image.sprite = item.level > 0 ? upgradeSprite : buySprite;
			} else {
				actionLabel.text = string.Empty;
				buyButton.interactable = false;
				buyButton.image.sprite = disabledsprite;
			}
		}
	}

	public void SetPrestigeItem(PrestigeItem item){
		this.item = item;
		this.image.sprite = item.GetSprite();
		this.nameLabel.text = item.name;
		this.descriptionLabel.text = item.CurrentDescription ("#acacacFF");
		this.costLabel.text = InventoryManager.instance.FormatValueString(item.CurrentCost());
		this.levelLabel.text = "Lvl <color=#fb8f36ff>" + item.level + "</color>";
		// Seeding prevAffordable here stops Update from redrawing the button straight away.
		this.prevAffordable = this.IsAffordable();
		this.UpdateUI(this.prevAffordable);
	}

	public void BuyButtonClicked(){
		PrestigeItemManager.instance.PurchaseOrUpgradePrestigeItem(this.item);
		this.SetPrestigeItem(this.item);
		AudioManager.instance.PlaySound (AudioManager.instance.endorsementUpgrade, AudioPriority.General);
		StartCoroutine(StarParticleCoroutine());
	}

	bool IsAffordable(){
		// Compares the current cost with the player's stock of the item's cost currency; an equal
		// amount counts as affordable.
		return this.item.CurrentCost() <= InventoryManager.instance.InventoryOfItem (this.item.costCurrency);
	}

	public void InfoButtonClicked(){
		AudioManager.instance.PlaySound (AudioManager.instance.menuTap);		
		GameController.instance.ViewEndorsementClicked (this.item);
	}

	public IEnumerator StarParticleCoroutine(){
		if (this.starEmitter == null) {
			yield break;
		}
		// Each click resets the timer to 0.2 s. Only the call that found the timer expired plays
		// the emitter and runs the countdown, so clicks at 0 and 0.15 s stop the stars near 0.35
		// s.
		bool startRoutine = this.starDuration <= 0;
		this.starDuration = .2f;
		if (startRoutine) {
			this.starEmitter.Play ();
			while (this.starDuration > 0) {
				yield return null;
				this.starDuration -= Time.deltaTime;
			}
			this.starDuration = 0;
			this.starEmitter.Stop ();
		}
	}
}
