using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

/// <summary>
/// Shop row for one package or bundle: what it gives, its price (the store price for a real-money
/// package, else its cost in game currency) and, for a bundle, the time left to buy it.
/// </summary>
public class PackageCell : Tacticsoft.TableViewCell
{
	public Image icon;
	public Text nameLabel;
	public Text detailsLabel;
	public Text priceLabel;
	public Text sashLabel;
	public Text bonusLabel;
	public Text expirationLabel;
	public Button buyButton;
	public Package package;

	private float elapsed = 0;

	void Update()
	{
		if (ExpirationTick(package, ref elapsed)) {
			UpdateExpiration();
		}
	}

	/// <summary>
	/// Counts a shown package's offer down: true once a second while the package has an expiration.
	/// </summary>
	public static bool ExpirationTick(Package package, ref float elapsed)
	{
		if (package == null || !package.HasExpiration()) {
			return false;
		}
		elapsed += Time.deltaTime;
		if (elapsed < 1f) {
			return false;
		}
		elapsed = 0;
		return true;
	}

	public void SetPackage(Package package)
	{
		// A reused row drops the purchase it was waiting on for its previous package.
		StopListening();
		this.package = package;

		Sprite sprite = Resources.Load<Sprite>("Images/" + package.IconName);
		if (sprite != null) {
			icon.sprite = sprite;
		}
		nameLabel.text = package.DisplayName;
		detailsLabel.text = package.Details;

		sashLabel.gameObject.SetActive(!string.IsNullOrEmpty(package.SashText));
		sashLabel.text = package.SashText;
		bonusLabel.gameObject.SetActive(!string.IsNullOrEmpty(package.BonusText));
		bonusLabel.text = package.BonusText;

		priceLabel.text = PriceString(package);
		buyButton.interactable = true;

		expirationLabel.gameObject.SetActive(package.HasExpiration());
		UpdateExpiration();
	}

	public static string PriceString(Package package)
	{
		if (package.IsIAP()) {
			Product product = Singleton<InventoryManager>.instance.GetProductInfo(package.Identifier);
			return product != null ? product.metadata.localizedPriceString : "N/A";
		}
		return Singleton<InventoryManager>.instance.FormatValueString(package.CostAmount);
	}

	void UpdateExpiration()
	{
		if (!ShowTimeLeft(package, expirationLabel)) {
			expirationLabel.text = "Expired";
			buyButton.interactable = false;
		}
	}

	/// <summary>
	/// Writes the time left to buy the package on the label; false once its offer has run out.
	/// </summary>
	public static bool ShowTimeLeft(Package package, Text label)
	{
		if (!package.HasExpiration()) {
			return true;
		}
		TimeSpan remaining = package.Expiration().Subtract(DateTime.Now);
		if (remaining.TotalSeconds <= 0) {
			return false;
		}
		label.text = GameManager.TimeStringForSeconds((int)remaining.TotalSeconds) + " left";
		return true;
	}

	public static void ShowPurchaseError()
	{
		Singleton<GameController>.instance.GetGenericDialog().ShowDialog("There was an error with your purchase. Please try again or contact customer support.", false, null);
	}

	public void BuyButtonClicked()
	{
		if (package == null) {
			return;
		}
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		// Listens for this purchase's result until it arrives.
		Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
		Singleton<InventoryManager>.instance.OnPackagePurchased += PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
		buyButton.interactable = false;
		Purchase(package, delegate {
			StopListening();
			buyButton.interactable = true;
		});
	}

	/// <summary>
	/// Buys a package: a real-money one through the store; one priced in game currency is topped up
	/// first if short, then PurchasePackage charges it. notBought runs when the currency is not there.
	/// </summary>
	public static void Purchase(Package package, Action notBought)
	{
		if (package.IsIAP()) {
			Singleton<InventoryManager>.instance.PurchasePackage(package);
			return;
		}
		Singleton<InventoryManager>.instance.AttemptBackedPurchase(package.CostCurrency, package.CostAmount, delegate(bool success) {
			if (success) {
				Singleton<InventoryManager>.instance.PurchasePackage(package);
			} else if (notBought != null) {
				notBought();
			}
		});
	}

	private void PackagePurchased(Package purchased)
	{
		if (purchased != package) {
			return;
		}
		StopListening();
		SetPackage(package);
	}

	private void PackagePurchaseFailed(Package failed)
	{
		if (failed != package) {
			return;
		}
		StopListening();
		buyButton.interactable = true;
		ShowPurchaseError();
	}

	private void StopListening()
	{
		Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
	}
}
