/*
 * Asks the player to spend gems on a speed-up and reports the result through SpeedupCallback,
 * which must be set before either button is pressed. Both paths unhook the back-button handler
 * added in Start and destroy the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class PremiumSpeedupDialog : MonoBehaviour {
    public delegate void PremiumSpeedupCallback(bool success);

    public Text HeaderLabel;
    public Text DescriptionLabel;
    public Text PriceLabel;
    public Button PurchaseButton;
    public Button CloseButton;

    public double CostAmount;

    public PremiumSpeedupCallback SpeedupCallback;

    // Use this for initialization
    void Start () {
        Singleton<GameController>.instance.OnBackButtonPressed += ClosePressed;
    }

    // Update is called once per frame
    void Update () {
    }

    public void PurchasePressed() {
        Singleton<GameController>.instance.OnBackButtonPressed -= ClosePressed;
        // A failed purchase destroys the dialog without invoking the callback at all.
        Singleton<InventoryManager>.instance.AttemptBackedPurchase("gem", CostAmount, (success) => {
            if (success) {
                SpeedupCallback(true);
            }
            Destroy(gameObject);
        });
    }

    public void ClosePressed() {
        Singleton<GameController>.instance.OnBackButtonPressed -= ClosePressed;
        SpeedupCallback(false);
        Destroy(gameObject);
    }
}
