using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Endorsements tab row that buys the endorsement on offer (PrestigeItemManager.nextItem) for its
/// cost in political capital. The button opens the new-endorsement dialog, whose accept makes the
/// purchase; it is enabled only while the offer is affordable.
/// </summary>
public class BuyEndorsementCell : Tacticsoft.TableViewCell
{
	public Button buyButton;
	public Text actionLabel;
	public Text descriptionLabel;
	public Text costLabel;
	public Image costIcon;

	private float elapsed = 0;

	void Start()
	{
		UpdateUI();
	}

	void OnEnable()
	{
		elapsed = 0.5f;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed >= 0.5f) {
			elapsed = 0;
			UpdateUI();
		}
	}

	void UpdateUI()
	{
		PrestigeItem item = Singleton<PrestigeItemManager>.instance.nextItem;
		if (item == null) {
			actionLabel.text = "ALL OWNED";
			descriptionLabel.text = "You have every endorsement!";
			costLabel.text = string.Empty;
			costIcon.enabled = false;
			buyButton.interactable = false;
			return;
		}

		actionLabel.text = "NEW ENDORSEMENT";
		descriptionLabel.text = "Win the support of a famous cat";
		costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(item.cost);
		costIcon.enabled = true;
		buyButton.interactable = IsAffordable(item);
	}

	bool IsAffordable(PrestigeItem item)
	{
		return item.cost <= Singleton<InventoryManager>.instance.InventoryOfItem(item.costCurrency);
	}

	public void BuyButtonClicked()
	{
		PrestigeItem item = Singleton<PrestigeItemManager>.instance.nextItem;
		if (item == null || !IsAffordable(item)) {
			return;
		}
		Singleton<GameController>.instance.PurchaseRandomPrestigeItem();
	}
}
