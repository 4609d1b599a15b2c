using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shop row for one perk (a one-off power bought with gems). Buying goes through the backed
/// purchase, so a player short of gems is offered a gem pack first.
/// </summary>
public class PerkCell : Tacticsoft.TableViewCell
{
	public Image icon;
	public Text nameLabel;
	public Text detailsLabel;
	public Text costLabel;
	public Image costIcon;
	public Button buyButton;
	public Perk perk;

	private float elapsed = 0;

	void Update()
	{
		if (perk == null) {
			return;
		}
		// Availability can change while the row is shown (a cooldown running, a cap reached).
		elapsed += Time.deltaTime;
		if (elapsed >= 0.5f) {
			elapsed = 0;
			UpdateUI();
		}
	}

	public void SetPerk(Perk perk)
	{
		this.perk = perk;
		Sprite sprite = Resources.Load<Sprite>("Images/" + perk.IconName);
		if (sprite != null) {
			icon.sprite = sprite;
		}
		nameLabel.text = perk.DisplayName;
		detailsLabel.text = perk.Details;
		if (perk.CostCurrency == "gem") {
			costIcon.sprite = IconLabel.GEM_SPRITE;
		} else if (perk.CostCurrency == "political_capital") {
			costIcon.sprite = IconLabel.PRESTIGE_SPRITE;
		} else {
			costIcon.sprite = IconLabel.CASH_SPRITE;
		}
		UpdateUI();
	}

	void UpdateUI()
	{
		costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(perk.CostAmount);
		buyButton.interactable = perk.IsAvailable();
	}

	public void BuyButtonClicked()
	{
		if (perk == null || !perk.IsAvailable()) {
			return;
		}
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		Perk boughtPerk = perk;
		// PurchasePerk charges the cost itself once the balance is there.
		Singleton<InventoryManager>.instance.AttemptBackedPurchase(boughtPerk.CostCurrency, boughtPerk.CostAmount, delegate(bool success) {
			if (success) {
				Singleton<PerkManager>.instance.PurchasePerk(boughtPerk);
				if (boughtPerk.CostCurrency == "gem") {
					Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.gemSpend, AudioPriority.General);
				}
				Singleton<GameController>.instance.bottomMenu.Refresh();
			}
		});
	}
}
