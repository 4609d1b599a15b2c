using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One accessory in the customization grid. CatCustomizationWidget wires the equip and purchase
/// buttons and highlights the equipped cell; this cell shows the accessory and whether it is
/// owned, for sale (price in game currency or at the store) or still locked behind an
/// achievement. A null accessory is the "none" cell that takes the category off.
/// </summary>
public class CatCustomCell : MonoBehaviour
{
	public CatAccessory accessory;

	public Image backgroundImage;
	public Image icon;
	public Image badge;
	public Text nameLabel;
	public Text costLabel;
	public Image costIcon;
	public Image lockIcon;
	public Button equipButton;
	public Button purchaseButton;

	public void SetAccessory(CatAccessory accessory)
	{
		this.accessory = accessory;
		if (accessory != null) {
			Sprite sprite = Resources.Load<Sprite>("Images/Accessories/" + accessory.identifier);
			if (sprite != null) {
				icon.sprite = sprite;
			}
		}
		UpdateUI();
	}

	public void UpdateUI()
	{
		if (accessory == null) {
			nameLabel.text = "None";
			icon.enabled = false;
			lockIcon.enabled = false;
			purchaseButton.gameObject.SetActive(false);
			costLabel.text = string.Empty;
			costIcon.enabled = false;
			return;
		}

		nameLabel.text = accessory.name;
		icon.enabled = true;

		if (accessory.owned) {
			lockIcon.enabled = false;
			purchaseButton.gameObject.SetActive(false);
			costLabel.text = string.Empty;
			costIcon.enabled = false;
		} else if (!string.IsNullOrEmpty(accessory.packageID)) {
			// Sold for real money as a store package.
			lockIcon.enabled = false;
			purchaseButton.gameObject.SetActive(true);
			Package package = accessory.GetPackage();
			costLabel.text = package != null ? PackageCell.PriceString(package) : "N/A";
			costIcon.enabled = false;
			purchaseButton.interactable = package != null;
		} else if (accessory.unlockCriteria != null && accessory.costAmount <= 0) {
			// Earned only: the achievement unlocks it (CustomizationManager checks every second).
			lockIcon.enabled = true;
			purchaseButton.gameObject.SetActive(false);
			costLabel.text = accessory.rewardDescription;
			costIcon.enabled = false;
		} else {
			lockIcon.enabled = false;
			purchaseButton.gameObject.SetActive(true);
			purchaseButton.interactable = true;
			costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(accessory.costAmount);
			costIcon.enabled = true;
			costIcon.sprite = accessory.currencyID == "event_point" ? IconLabel.EVENT_POINT_SPRITE : IconLabel.GEM_SPRITE;
		}
	}
}
