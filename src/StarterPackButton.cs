/*
 * Shows a starter-pack countdown button only when all of these hold: the live events button is
 * hidden, the launch count reaches the "min_promo_launches" constant (3 is passed as the default),
 * and the starter bundle exists, is unpurchased and has a future expiry. Otherwise the button
 * deactivates itself in Start. While visible, it refreshes the countdown about once a second. It
 * hides on expiry, when its package is purchased, when the live events button appears, or after
 * opening the bundle dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StarterPackButton : MonoBehaviour 
{
    public Text label;
    public GameObject liveEventsButton;
    public BundleDialog bundleDialogPrefab;
    Package package;
    float elapsed;

	// Use this for initialization
	void Start () 
    {
        Package starterPack;
        if(!liveEventsButton.activeInHierarchy && AchievementManager.instance.launchCount >= BoostManager.instance.GetConstantValue("min_promo_launches", 3) &&
            InventoryManager.instance.packages.TryGetValue("bundle.starter_pack", out starterPack) &&
            starterPack.GetTimesPurchased() == 0 && starterPack.HasExpiration() &&
            starterPack.Expiration() > DateTime.Now)
        {
            InventoryManager.instance.OnPackagePurchased += PackagePurchased;
            this.package = starterPack;
            UpdateUI();
        }
        else
        {
            gameObject.SetActive(false);
        }
	}

    void Update()
    {
        // The label refreshes once more than a second has built up and the timer then resets, so
        // it updates about once a second instead of every frame.
        if(elapsed > 1)
        {
            UpdateUI();
            elapsed = 0;
        }

        elapsed += Time.deltaTime;

        if(liveEventsButton.activeInHierarchy)
        {
            InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
            gameObject.SetActive(false);
        }
    }

    void UpdateUI()
    {
        if(package != null && package.HasExpiration())
        {
            TimeSpan timeRemaining = package.Expiration().Subtract(DateTime.Now);
            // Once the expiry passes, the purchase listener is removed and the button hides.
            if(timeRemaining.TotalSeconds > 0)
            {
                label.text = LiveEventsManager.instance.FormatTimeSpan(timeRemaining);
            }
            else
            {
                InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
                gameObject.SetActive(false);
            }
        }
    }

    public void ButtonClicked()
    {
        BundleDialog newDialog = Instantiate<BundleDialog>(bundleDialogPrefab);
        newDialog.transform.SetParent(GameController.instance.canvas.transform, false);

        newDialog.SetPackage(package);

        AnalyticsManager.instance.TagScreen("starter_pack");
        gameObject.SetActive(false);
    }

    void PackagePurchased(Package package)
    {
        // Purchases of any other package are ignored.
        if(this.package == package)
        {
            InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
            gameObject.SetActive(false);
        }
    }
}
