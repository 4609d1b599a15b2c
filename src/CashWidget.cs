using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cash counter: a label and icon like CurrencyWidget, kept showing the current coins.
/// </summary>
public class CashWidget : MonoBehaviour
{
	public Text currencyLabel;
	public Image currencyIcon;

	private float elapsed;

	void Update()
	{
		// Refreshed a few times a second rather than every frame.
		elapsed += Time.deltaTime;
		if (elapsed < 0.25f) {
			return;
		}
		elapsed = 0;
		currencyLabel.text = Singleton<InventoryManager>.instance.FormatValueString(Singleton<InventoryManager>.instance.CurrentCoins());
	}
}
