/// <summary>
/// The bottom menu's tabs; HybridTableviewController lays its rows out per tab.
/// </summary>
public enum InvestmentTab
{
	Staff,
	Cat,
	Endorsements,
	Shop
}
