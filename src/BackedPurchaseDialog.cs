/*
 * Offers the player two gem packages, labelled closest and recommended, and reports the outcome of
 * a purchase through PurchaseCallback. The caller assigns the packages and the callback, then
 * calls UpdatePackages, which fills in icons, gem amounts and store prices and subscribes to
 * InventoryManager's purchase events. The buy buttons only start a purchase; the success or
 * failure event then calls the callback with true or false and closes. Closing by button or back
 * key closes without calling it. CleanupAndClose unsubscribes the back-button and purchase
 * handlers and destroys the dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Helpshift;

public class BackedPurchaseDialog : MonoBehaviour {

    public Image ClosestPackageImage;
    public Text ClosestPackageAmountLabel, ClosestPackagePriceLabel;
    public Button ClosestPackageButton;
    public Image RecommendedPackageImage;
    public Text RecommendedPackageAmountLabel, RecommendedPackagePriceLabel;
    public Button RecommendedPackageButton;
    public Text HeaderLabel;
    public Button CloseButton;
    public Package ClosestPackage, RecommendedPackage;
    /// <summary>
    /// Called with true on success and false on failure, with no null check. It must be set before
    /// any purchase event can arrive.
    /// </summary>
    public InventoryManager.BackedPurchaseCallback PurchaseCallback;

	// Use this for initialization
	void Start () {
        // Lets the device back key close the dialog. CleanupAndClose removes this handler.
        Singleton<GameController>.instance.OnBackButtonPressed += ClosePressed;
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// A null package leaves its half of the dialog as the prefab set it.
    /// </summary>
    public void UpdatePackages()
    {
        if (this.ClosestPackage != null)
        {
            // Loads the icon from Resources/Images/<IconName>. A missing sprite keeps the existing
            // image.
            Sprite closestPkgImage = Resources.Load<Sprite>("Images/" + this.ClosestPackage.IconName);
            if (closestPkgImage != null)
            {
                this.ClosestPackageImage.sprite = closestPkgImage;
            }

            // Only the "gem" entry of the yield is shown.
            this.ClosestPackageAmountLabel.text = Singleton<InventoryManager>.instance.FormatValueString(this.ClosestPackage.Yield["gem"]);
            Product closestPkgProduct = Singleton<InventoryManager>.instance.GetProductInfo(this.ClosestPackage.Identifier);
            // When the store returns no product, the price shows "N/A" and the Button component is
            // disabled so the package can't be bought.
            if (closestPkgProduct != null)
            {
                this.ClosestPackagePriceLabel.text = closestPkgProduct.metadata.localizedPriceString;
                this.ClosestPackageButton.enabled = true;
            }
            else
            {
                this.ClosestPackagePriceLabel.text = "N/A";
                this.ClosestPackageButton.enabled = false;
            }
        }

        if (this.RecommendedPackage != null)
        {
            Sprite recommendedPkgImage = Resources.Load<Sprite>("Images/" + this.RecommendedPackage.IconName);
            if (recommendedPkgImage != null)
            {
                this.RecommendedPackageImage.sprite = recommendedPkgImage;
            }

            this.RecommendedPackageAmountLabel.text = Singleton<InventoryManager>.instance.FormatValueString(this.RecommendedPackage.Yield["gem"]);
            Product recommendedPkgProduct = Singleton<InventoryManager>.instance.GetProductInfo(this.RecommendedPackage.Identifier);
            if (recommendedPkgProduct != null)
            {
                this.RecommendedPackagePriceLabel.text = recommendedPkgProduct.metadata.localizedPriceString;
                this.RecommendedPackageButton.enabled = true;
            }
            else
            {
                this.RecommendedPackagePriceLabel.text = "N/A";
                this.RecommendedPackageButton.enabled = false;
            }
        }

        // Purchase handlers are attached here rather than in Start, so they are live only after
        // the packages are shown. CleanupAndClose detaches them.
        Singleton<InventoryManager>.instance.OnPackagePurchased += PackagePurchaseSucceeded;
        Singleton<InventoryManager>.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
    }

    public void BuyClosestPressed()
    {
        if (this.ClosestPackage == null) { return; }
        // The result comes back later through the purchase events, not from this call.
        Singleton<InventoryManager>.instance.PurchasePackage(this.ClosestPackage);
    }
    
    public void BuyRecommendedPressed()
    {
        if (this.RecommendedPackage == null) { return; }
        Singleton<InventoryManager>.instance.PurchasePackage(this.RecommendedPackage);
    }

    public void ClosePressed()
    {
        this.CleanupAndClose();
    }

    /// <summary>
    /// Runs for any package purchase event while subscribed. The package argument isn't inspected.
    /// </summary>
    public void PackagePurchaseSucceeded(Package package)
    {
        PurchaseCallback(true);
        this.CleanupAndClose();
    }

    public void PackagePurchaseFailed(Package package)
    {
        // The error dialog is shown before the callback and the close.
        Singleton<GameController>.instance.GetGenericDialog().ShowDialog("There was an error with your purchase. Please try again or contact customer support.", false, null);
        PurchaseCallback(false);
        this.CleanupAndClose();
    }

    /// <summary>
    /// Every handler is removed before Destroy so the singletons stop calling into a destroyed
    /// dialog.
    /// </summary>
    private void CleanupAndClose()
    {
        Singleton<GameController>.instance.OnBackButtonPressed -= ClosePressed;
        Singleton<InventoryManager>.instance.OnPackagePurchased -= PackagePurchaseSucceeded;
        Singleton<InventoryManager>.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
        Destroy(gameObject);
    }
}
