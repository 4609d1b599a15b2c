using UnityEngine;

/// <summary>
/// Grants the political capital a retirement would give right now, without the retirement's
/// reset: progress, tasks and the session totals stay as they are.
/// </summary>
public class InstaPrestigePerk : Perk
{
    public InstaPrestigePerk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount)
        : base(identifier, displayName, iconName, details, costCurrency, costAmount)
    {
    }

    public override void PerformPerk()
    {
        double gain = Singleton<GameManager>.instance.GainablePrestigeCurrency();
        Singleton<InventoryManager>.instance.ChangeInventory(GameManager.PRESTIGE_CURRENCY_ID, gain);
        Debug.Log("Insta prestige currency gained = " + gain);
    }
}
