using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Full-screen offer for a bundle package: what it contains, its price and the time left to buy
/// it. Buying goes through InventoryManager; the dialog closes once that package is bought, when
/// the offer runs out, or on close / back.
/// </summary>
public class BundleDialog : MonoBehaviour
{
	public Image icon;
	public Text titleLabel;
	public Text detailsLabel;
	public Text contentsLabel;
	public Text priceLabel;
	public Text expirationLabel;
	public Button buyButton;
	public Button closeButton;

	private Package package;
	private float elapsed;

	void Update()
	{
		if (PackageCell.ExpirationTick(package, ref elapsed)) {
			UpdateExpiration();
		}
	}

	public void SetPackage(Package package)
	{
		this.package = package;

		Sprite sprite = Resources.Load<Sprite>("Images/" + package.IconName);
		if (sprite != null) {
			icon.sprite = sprite;
		}
		titleLabel.text = package.DisplayName;
		detailsLabel.text = package.Details;
		contentsLabel.text = ContentsString(package);
		priceLabel.text = PackageCell.PriceString(package);
		expirationLabel.gameObject.SetActive(package.HasExpiration());
		UpdateExpiration();

		Singleton<InventoryManager>.instance.OnPackagePurchased += PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
		Singleton<GameController>.instance.OnBackButtonPressed += ClosePressed;
	}

	/// <summary>
	/// One line per item the bundle gives, using its description where the package has one.
	/// </summary>
	private static string ContentsString(Package package)
	{
		List<string> lines = new List<string>();
		if (package.Yield != null) {
			foreach (KeyValuePair<string, double> item in package.Yield) {
				string description;
				if (package.YieldDescriptions != null && package.YieldDescriptions.TryGetValue(item.Key, out description) && !string.IsNullOrEmpty(description)) {
					lines.Add(description);
				} else {
					lines.Add(Singleton<InventoryManager>.instance.FormatValueString(item.Value) + " " + item.Key);
				}
			}
		}
		return string.Join("\n", lines.ToArray());
	}

	private void UpdateExpiration()
	{
		if (!PackageCell.ShowTimeLeft(package, expirationLabel)) {
			Close();
		}
	}

	public void BuyPressed()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		PackageCell.Purchase(package, null);
	}

	public void ClosePressed()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
		Close();
	}

	private void PackagePurchased(Package purchased)
	{
		if (purchased == package) {
			Close();
		}
	}

	private void PackagePurchaseFailed(Package failed)
	{
		if (failed == package) {
			PackageCell.ShowPurchaseError();
		}
	}

	private void Close()
	{
		Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchased;
		Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
		Singleton<GameController>.instance.OnBackButtonPressed -= ClosePressed;
		Destroy(gameObject);
	}
}
