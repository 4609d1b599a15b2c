using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// The player's items and currencies (coin, votes, gem, political_capital, ...), their caps, the
/// totals gained this session (since the last retirement) and ever, and the store: packages from
/// the "packages" table, bought with real money through Unity Purchasing or with an item.
/// </summary>
public class InventoryManager : Singleton<InventoryManager>, IStoreListener
{
	public delegate void BackedPurchaseCallback(bool success);
	public delegate void PackageDelegate(Package package);
	public delegate void BackedPurchasePromptDelegate(Package closestPackage, Package recommendedPackage, BackedPurchaseCallback callback);

	/// <summary>
	/// Raised after the package's yield is in the inventory.
	/// </summary>
	public PackageDelegate OnPackagePurchased;
	public PackageDelegate OnPackagePurchaseFailed;
	/// <summary>
	/// Raised by AttemptBackedPurchase when the player is short; the prompt calls the callback.
	/// </summary>
	public BackedPurchasePromptDelegate ShowBackedPurchasePrompt;

	public Dictionary<string, double> sessionInventoryDictionary = new Dictionary<string, double>();
	public Dictionary<string, double> lifetimeInventoryDictionary = new Dictionary<string, double>();
	/// <summary>
	/// Caps by item; an item with no entry has no cap.
	/// </summary>
	public Dictionary<string, double> inventoryMaximumDictionary = new Dictionary<string, double>();
	/// <summary>
	/// Store packages by identifier.
	/// </summary>
	public Dictionary<string, Package> packages = new Dictionary<string, Package>();
	public bool isRestoringPurchases;

	private Dictionary<string, double> inventoryDictionary = new Dictionary<string, double>();
	private IStoreController storeController;
	private IExtensionProvider storeExtensions;

	private static readonly string[] valueSuffixes = { "", "K", "M", "B", "T", "Qa", "Qi", "Sx", "Sp", "Oc", "No", "Dc" };

	protected override void Awake()
	{
		base.Awake();

		LoadPackages();
		InitializePurchasing();
	}

	#region Inventory

	public double InventoryOfItem(string identifier)
	{
		double amount = 0;
		inventoryDictionary.TryGetValue(identifier, out amount);
		return amount;
	}

	public double CurrentCoins()
	{
		return InventoryOfItem("coin");
	}

	public string CurrentCoinString()
	{
		return FormatValueString(CurrentCoins());
	}

	public double LifetimeInventoryOfItem(string identifier)
	{
		double amount = 0;
		lifetimeInventoryDictionary.TryGetValue(identifier, out amount);
		return amount;
	}

	/// <summary>
	/// Adds delta (negative to spend). The result is held to the item's cap and never goes below
	/// 0; what was actually gained counts toward the session and lifetime totals.
	/// </summary>
	public void ChangeInventory(string identifier, double delta)
	{
		double current = InventoryOfItem(identifier);
		double amount = current + delta;

		double maximum;
		if (inventoryMaximumDictionary.TryGetValue(identifier, out maximum))
		{
			amount = Math.Min(amount, maximum);
		}
		amount = Math.Max(0, amount);
		inventoryDictionary[identifier] = amount;

		double gained = amount - current;
		if (gained > 0)
		{
			AddTo(sessionInventoryDictionary, identifier, gained);
			AddTo(lifetimeInventoryDictionary, identifier, gained);
		}
	}

	private static void AddTo(Dictionary<string, double> dictionary, string identifier, double amount)
	{
		double total = 0;
		dictionary.TryGetValue(identifier, out total);
		dictionary[identifier] = total + amount;
	}

	public void ResetInventoryOfItem(string identifier)
	{
		inventoryDictionary[identifier] = 0;
	}

	/// <summary>
	/// Empties every item except those listed, and starts a new session. Lifetime totals and caps
	/// stay.
	/// </summary>
	public void ResetInventory(List<string> keepIdentifiers)
	{
		List<string> identifiers = new List<string>(inventoryDictionary.Keys);
		for (int i = 0; i < identifiers.Count; i++)
		{
			if (!keepIdentifiers.Contains(identifiers[i]))
			{
				inventoryDictionary[identifiers[i]] = 0;
			}
		}
		sessionInventoryDictionary = new Dictionary<string, double>();
	}

	public void SetMaximumForItem(string identifier, double maximum)
	{
		inventoryMaximumDictionary[identifier] = maximum;
	}

	/// <summary>
	/// The item's cap, or double.MaxValue when it has none.
	/// </summary>
	public double MaximumForItem(string identifier)
	{
		double maximum;
		if (inventoryMaximumDictionary.TryGetValue(identifier, out maximum))
		{
			return maximum;
		}
		return double.MaxValue;
	}

	/// <summary>
	/// A copy of the inventory, for saving.
	/// </summary>
	public Dictionary<string, double> GetInventoryDictionary()
	{
		return new Dictionary<string, double>(inventoryDictionary);
	}

	/// <summary>
	/// Replaces the inventory with a copy of a saved one.
	/// </summary>
	public void LoadInventory(Dictionary<string, double> inventory)
	{
		inventoryDictionary = new Dictionary<string, double>(inventory);
	}

	#endregion

	#region Formatting

	/// <summary>
	/// Amount text for the UI: below 1,000 up to two decimals ("12.5"), above that at most three
	/// significant digits and a suffix ("1K", "1.23K", "45.6M", "789B"), cut rather than rounded
	/// up so 999,999 reads "999K".
	/// </summary>
	public string FormatValueString(double value)
	{
		if (Math.Abs(value) < 1000)
		{
			return Math.Round(value, 2).ToString("0.##", CultureInfo.InvariantCulture);
		}
		return FormatWithSuffix(value, true);
	}

	/// <summary>
	/// Shorter text for floating numbers: whole numbers below 1,000 ("12"), then a suffix with at
	/// most one decimal ("1.2K", "45K").
	/// </summary>
	public string FormatValueStringShort(double value)
	{
		if (Math.Abs(value) < 1000)
		{
			return Math.Round(value).ToString("0", CultureInfo.InvariantCulture);
		}
		return FormatWithSuffix(value, false);
	}

	private string FormatWithSuffix(double value, bool threeDigits)
	{
		int group = (int)Math.Floor(Math.Log10(Math.Abs(value)) / 3);
		if (group >= valueSuffixes.Length)
		{
			return value.ToString("0.##e0", CultureInfo.InvariantCulture);
		}
		double scaled = value / Math.Pow(1000, group);
		string format;
		double factor;
		if (Math.Abs(scaled) < 10)
		{
			format = threeDigits ? "0.##" : "0.#";
			factor = threeDigits ? 100 : 10;
		}
		else if (Math.Abs(scaled) < 100)
		{
			format = threeDigits ? "0.#" : "0";
			factor = threeDigits ? 10 : 1;
		}
		else
		{
			format = "0";
			factor = 1;
		}
		// The small nudge keeps 1.23 from reading 1.22 when scaled comes out as 1.2299999.
		scaled = Math.Truncate(scaled * factor + Math.Sign(scaled) * 1e-6) / factor;
		return scaled.ToString(format, CultureInfo.InvariantCulture) + valueSuffixes[group];
	}

	#endregion

	#region Packages and purchases

	/// <summary>
	/// Reads the "packages" table: the Package fields, an optional expiration (seconds after
	/// install, or a date) and yieldN.item / yieldN.amount / yieldN.image / yieldN.description for
	/// N = 0, 1, ... up to the first empty item.
	/// </summary>
	private void LoadPackages()
	{
		CSVLoader.ReadCSVFromFile("packages", (lineDict) => {
			Package package = new Package(
				lineDict["category"],
				lineDict["subcategory"],
				lineDict["identifier"],
				lineDict["name"],
				lineDict["details"],
				lineDict["icon"],
				lineDict["cost_currency"],
				double.Parse(lineDict["cost_amount"]),
				long.Parse(lineDict["revenue"]),
				lineDict["ios_iap_id"],
				lineDict["ios_tracking_id"],
				lineDict["gp_iap_id"],
				lineDict["gp_tracking_id"],
				int.Parse(lineDict["sort"]),
				lineDict["sash_text"],
				lineDict["special_type"],
				lineDict["bonus_text"],
				bool.Parse(lineDict["recommended"]),
				bool.Parse(lineDict["nonconsumable"]));

			string expiration = lineDict["expiration"];
			double relativeExpiration;
			if (double.TryParse(expiration, out relativeExpiration))
			{
				package.SetExpiration(relativeExpiration);
			}
			else if (expiration.Length > 0)
			{
				package.SetExpiration(DateTime.Parse(expiration, CultureInfo.InvariantCulture));
			}

			string item;
			for (int i = 0; lineDict.TryGetValue("yield" + i + ".item", out item) && item.Length > 0; i++)
			{
				string prefix = "yield" + i + ".";
				package.Yield[item] = double.Parse(lineDict[prefix + "amount"]);
				package.YieldImages[item] = lineDict[prefix + "image"];
				package.YieldDescriptions[item] = lineDict[prefix + "description"];
			}

			packages[package.Identifier] = package;
		});
	}

	/// <summary>
	/// All packages, ordered by their sort value.
	/// </summary>
	public List<Package> Packages()
	{
		List<Package> list = new List<Package>(packages.Values);
		list.Sort();
		return list;
	}

	/// <summary>
	/// Registers the real-money packages with the store, under the package identifier with the
	/// App Store and Google Play ids.
	/// </summary>
	private void InitializePurchasing()
	{
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		foreach (Package package in packages.Values)
		{
			if (string.IsNullOrEmpty(package.iosIAPIdentifier) && string.IsNullOrEmpty(package.gpIAPIdentifier))
			{
				continue;
			}
			IDs ids = new IDs();
			if (!string.IsNullOrEmpty(package.iosIAPIdentifier))
			{
				ids.Add(package.iosIAPIdentifier, AppleAppStore.Name);
			}
			if (!string.IsNullOrEmpty(package.gpIAPIdentifier))
			{
				ids.Add(package.gpIAPIdentifier, GooglePlay.Name);
			}
			builder.AddProduct(package.Identifier, package.Nonconsumable ? ProductType.NonConsumable : ProductType.Consumable, ids);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public bool IsInitialized()
	{
		return storeController != null && storeExtensions != null;
	}

	/// <summary>
	/// The store's product for a package (price text in metadata), or null if the store is not
	/// ready or does not sell it.
	/// </summary>
	public Product GetProductInfo(string packageIdentifier)
	{
		if (!IsInitialized())
		{
			return null;
		}
		return storeController.products.WithID(packageIdentifier);
	}

	/// <summary>
	/// Real-money packages go to the store and end in ProcessPurchase or OnPurchaseFailed. Others
	/// are paid from the inventory at once. Either way OnPackagePurchased or
	/// OnPackagePurchaseFailed follows.
	/// </summary>
	public void PurchasePackage(Package package)
	{
		if (package.IsIAP())
		{
			if (GetProductInfo(package.Identifier) != null)
			{
				storeController.InitiatePurchase(package.Identifier);
			}
			else
			{
				PackagePurchaseFailed(package);
			}
		}
		else if (!string.IsNullOrEmpty(package.CostCurrency) && InventoryOfItem(package.CostCurrency) >= package.CostAmount)
		{
			ChangeInventory(package.CostCurrency, -package.CostAmount);
			PackagePurchased(package);
		}
		else
		{
			PackagePurchaseFailed(package);
		}
	}

	private void PackagePurchased(Package package)
	{
		foreach (KeyValuePair<string, double> item in package.Yield)
		{
			ChangeInventory(item.Key, item.Value);
		}
		package.UpdateTimesPurchased();

		AnalyticsManager.instance.TagEvent("purchase_package", new Dictionary<string, object>() {
			{ "identifier", package.Identifier },
			{ "category", package.Category },
		}, package.IsIAP() ? package.Revenue : 0);

		if (OnPackagePurchased != null)
		{
			OnPackagePurchased(package);
		}
	}

	private void PackagePurchaseFailed(Package package)
	{
		if (OnPackagePurchaseFailed != null)
		{
			OnPackagePurchaseFailed(package);
		}
	}

	/// <summary>
	/// If the player holds amount of currency, calls callback(true) at once; the caller then
	/// spends it. Otherwise offers the real-money packs of that currency through
	/// ShowBackedPurchasePrompt: the smallest that covers the shortfall (or the largest) and the
	/// recommended one. With nothing to offer, calls callback(false).
	/// </summary>
	public void AttemptBackedPurchase(string currency, double amount, BackedPurchaseCallback callback)
	{
		double shortfall = amount - InventoryOfItem(currency);
		if (shortfall <= 0)
		{
			callback(true);
			return;
		}

		Package closest = null;
		Package largest = null;
		Package recommended = null;
		List<Package> list = Packages();
		for (int i = 0; i < list.Count; i++)
		{
			Package package = list[i];
			double yield;
			if (!package.IsIAP() || package.Category == "bundle" || !package.Yield.TryGetValue(currency, out yield))
			{
				continue;
			}
			if (yield >= shortfall && (closest == null || yield < closest.Yield[currency]))
			{
				closest = package;
			}
			if (largest == null || yield > largest.Yield[currency])
			{
				largest = package;
			}
			if (package.Recommended && recommended == null)
			{
				recommended = package;
			}
		}
		if (closest == null)
		{
			closest = largest;
		}
		if (recommended == closest)
		{
			recommended = null;
		}

		if (closest == null || ShowBackedPurchasePrompt == null)
		{
			callback(false);
			return;
		}
		ShowBackedPurchasePrompt(closest, recommended, callback);
	}

	/// <summary>
	/// Asks the App Store to replay earlier purchases; they arrive through ProcessPurchase.
	/// isRestoringPurchases is true until the store answers.
	/// </summary>
	public void RestorePurchases()
	{
		if (!IsInitialized())
		{
			return;
		}
		isRestoringPurchases = true;
		storeExtensions.GetExtension<IAppleExtensions>().RestoreTransactions((result) => {
			Debug.Log("Restore purchases finished: " + result);
			isRestoringPurchases = false;
		});
	}

	#endregion

	#region IStoreListener

	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		storeController = controller;
		storeExtensions = extensions;
	}

	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("Store initialization failed: " + error);
	}

	/// <summary>
	/// A paid (or restored) purchase. A non-consumable already bought is not granted twice.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
	{
		Package package;
		if (packages.TryGetValue(args.purchasedProduct.definition.id, out package))
		{
			if (!(package.Nonconsumable && package.GetTimesPurchased() > 0))
			{
				PackagePurchased(package);
			}
		}
		else
		{
			Debug.Log("Purchase of unknown product: " + args.purchasedProduct.definition.id);
		}
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
	{
		Debug.Log("Purchase of " + product.definition.id + " failed: " + failureReason);
		Package package;
		if (packages.TryGetValue(product.definition.id, out package))
		{
			PackagePurchaseFailed(package);
		}
	}

	#endregion
}
