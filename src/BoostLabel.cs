using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Badge next to a counter that shows the running boost bonus, e.g. "x3" for summed multipliers
/// of 2. It hides itself while nothing is boosting.
/// </summary>
public class BoostLabel : MonoBehaviour
{
	public Text label;

	public void SetBoost(double summedMultiplier)
	{
		if (summedMultiplier <= 0) {
			gameObject.SetActive(false);
			return;
		}

		// Boost multipliers are bonuses on top of the base rate, so 1 reads as double ("x2").
		label.text = "x" + Singleton<InventoryManager>.instance.FormatValueString(1.0 + summedMultiplier);
		gameObject.SetActive(true);
	}
}
