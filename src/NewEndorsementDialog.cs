/*
 * Shows the prestige item queued as the next endorsement and lets the player accept it or pay gems
 * to reroll it. Accept is also bound to the back button, and a reroll refreshes the labels from
 * the new queued item.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewEndorsementDialog : MonoBehaviour 
{
	public Image image;
	public Text nameLabel;
	public Text descriptionLabel;
	public Text rerollCostLabel;
	public Button acceptButton;
	public Button rerollButton;
	
	private PrestigeItem item;
	
	// Use this for initialization
	void Start () 
	{
		item = Singleton<PrestigeItemManager>.instance.nextItem;
		
		UpdateUI();
		
		// Back acts as Accept. Accept detaches itself first, so the handler can't fire twice.
		Singleton<GameController>.instance.OnBackButtonPressed += Accept;
	}

	// Update is called once per frame
	void Update () 
	{

	}
	
	public void Accept() {
		Singleton<GameController>.instance.OnBackButtonPressed -= Accept;

		Singleton<PrestigeItemManager>.instance.PurchaseOrUpgradePrestigeItem(item);
		Singleton<GameManager>.instance.ReportPlatformAchievement("com.norvelix.politicats.endorsement_1", 100d);
		Singleton<GameController>.instance.EndorsementDialogClosed(this);
	}
	
	public void Reroll() {
		// The item is rerolled and the UI refreshed only inside the success callback. A failed
		// purchase leaves everything unchanged.
		Singleton<InventoryManager>.instance.AttemptBackedPurchase( "gem", Singleton<PrestigeItemManager>.instance.CostOfReroll(), (success) => {
			if (success) {
				Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.gemSpend);
				Singleton<PrestigeItemManager>.instance.ReRoll();
				item = Singleton<PrestigeItemManager>.instance.nextItem;
				UpdateUI();
			}
		});
	}
	
	void UpdateUI() {
		image.sprite = item.GetSprite();
		nameLabel.text = item.name;
		descriptionLabel.text = item.NextDescription( "#59A809FF");
		rerollCostLabel.text = Singleton<InventoryManager>.instance.FormatValueString(Singleton<PrestigeItemManager>.instance.CostOfReroll());
		
		// Rerolling needs at least two unowned items, so there is another item to switch to.
		rerollButton.interactable = Singleton<PrestigeItemManager>.instance.GetUnownedPrestigeItems().Count > 1;
	}
}
