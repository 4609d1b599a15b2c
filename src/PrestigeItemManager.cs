using UnityEngine;
using System;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// The endorsement catalogue ("prestige_items" table), the levels owned, the item on offer, and
/// buying, upgrading, re-rolling and dismissing. An owned item's perks run as boosts named
/// "endorsement-&lt;identifier&gt;-&lt;index&gt;"; they are not saved with the other boosts but rebuilt from
/// the levels, and they survive a retirement.
/// </summary>
public class PrestigeItemManager : Singleton<PrestigeItemManager>
{
	public delegate void PrestigeItemListener(PrestigeItem item);

	public PrestigeItemListener OnPrestigeItemDismissed;
	public PrestigeItemListener OnPrestigeItemUpgradedOrBought;

	public List<PrestigeItem> prestigeItems = new List<PrestigeItem>();

	/// <summary>
	/// The unowned item offered by the next purchase; null when every item is owned.
	/// </summary>
	public PrestigeItem nextItem;

	protected override void Awake()
	{
		base.Awake();

		LoadData();
		nextItem = PickNextItem(null);
	}

	/// <summary>
	/// One row per item. Perks come from the "boostN.*" columns as the other tables' boosts do, and
	/// "upgrade_exponents" holds the per-level growth of each perk, in the same order.
	/// </summary>
	private void LoadData()
	{
		CSVLoader.ReadCSVFromFile("prestige_items", (lineDict) => {
			List<Boost> perks = new List<Boost>();
			for (int i = 0; lineDict.ContainsKey("boost" + i + ".type") && lineDict["boost" + i + ".type"].Length > 0; i++) {
				perks.Add(BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost" + i + "."));
			}

			List<double> increments = new List<double>();
			string[] incrementStrings = lineDict["upgrade_exponents"].Split(',');
			for (int i = 0; i < perks.Count; i++) {
				increments.Add(i < incrementStrings.Length && incrementStrings[i].Length > 0 ? double.Parse(incrementStrings[i], CultureInfo.InvariantCulture) : 0);
			}

			PrestigeItem item = new PrestigeItem(
				lineDict["identifier"],
				lineDict["name"],
				lineDict["description"],
				lineDict["cost_currency"],
				double.Parse(lineDict["cost"], CultureInfo.InvariantCulture),
				double.Parse(lineDict["upgrade_cost"], CultureInfo.InvariantCulture),
				double.Parse(lineDict["upgrade_cost_exponent"], CultureInfo.InvariantCulture),
				perks,
				increments,
				lineDict["bio"],
				int.Parse(lineDict["weight"]),
				int.Parse(lineDict["max_level"]));

			prestigeItems.Add(item);
		});
	}

	public List<PrestigeItem> GetUnownedPrestigeItems()
	{
		List<PrestigeItem> items = new List<PrestigeItem>();
		for (int i = 0; i < prestigeItems.Count; i++) {
			if (prestigeItems[i].level == 0) {
				items.Add(prestigeItems[i]);
			}
		}
		return items;
	}

	/// <summary>
	/// Owned items in the order they were bought (catalogue order on equal times).
	/// </summary>
	public List<PrestigeItem> GetOwnedPrestigeItems()
	{
		List<PrestigeItem> items = new List<PrestigeItem>();
		for (int i = 0; i < prestigeItems.Count; i++) {
			if (prestigeItems[i].level > 0) {
				items.Add(prestigeItems[i]);
			}
		}

		items.Sort((a, b) => {
			int byTime = a.purchaseTime.CompareTo(b.purchaseTime);
			return byTime != 0 ? byTime : prestigeItems.IndexOf(a).CompareTo(prestigeItems.IndexOf(b));
		});
		return items;
	}

	private PrestigeItem GetPrestigeItem(string identifier)
	{
		for (int i = 0; i < prestigeItems.Count; i++) {
			if (prestigeItems[i].identifier == identifier) {
				return prestigeItems[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Buying (level 0) charges the item's cost; upgrading charges CurrentCost(). Nothing happens
	/// when the balance is short or the item is at its maxLevel.
	/// </summary>
	public void PurchaseOrUpgradePrestigeItem(PrestigeItem item)
	{
		if (item.maxLevel > 0 && item.level >= item.maxLevel) {
			return;
		}

		double price = item.level > 0 ? item.CurrentCost() : item.cost;
		if (InventoryManager.instance.InventoryOfItem(item.costCurrency) < price) {
			Debug.Log("Not enough " + item.costCurrency + " for endorsement " + item.identifier);
			return;
		}

		InventoryManager.instance.ChangeInventory(item.costCurrency, -price);

		bool bought = item.level == 0;
		item.level++;
		if (bought) {
			item.purchaseTime = DateTime.UtcNow;
		}

		// The boosts are in place before the listeners run (GameManager re-reads the voter cap).
		ApplyBoosts(item);

		if (bought && (nextItem == null || nextItem.level > 0)) {
			nextItem = PickNextItem(null);
		}

		if (OnPrestigeItemUpgradedOrBought != null) {
			OnPrestigeItemUpgradedOrBought(item);
		}
	}

	public double CostOfReroll()
	{
		return BoostManager.instance.GetConstantValue("endorsement_reroll_cost", 10);
	}

	/// <summary>
	/// Charges the re-roll gems (AttemptBackedPurchase only checks them) and offers a different
	/// unowned item.
	/// </summary>
	public void ReRoll()
	{
		InventoryManager.instance.ChangeInventory(GameManager.PREMIUM_CURRENCY_ID, -CostOfReroll());

		PrestigeItem newItem = PickNextItem(nextItem);
		if (newItem != null) {
			nextItem = newItem;
		}
	}

	public double CostOfDismiss()
	{
		return BoostManager.instance.GetConstantValue("endorsement_dismiss_cost", 50);
	}

	/// <summary>
	/// A dismissed item gives back everything spent on it: its cost and its upgrades.
	/// </summary>
	public double DismissBonus(PrestigeItem item)
	{
		if (item.level == 0) {
			return 0;
		}
		return item.cost + item.TotalSpentOnUpgrades();
	}

	/// <summary>
	/// Charges the dismissal gems, refunds DismissBonus in the item's currency, removes its boosts
	/// and makes it unowned, so it can be offered again.
	/// </summary>
	public void DismissItem(PrestigeItem item)
	{
		double bonus = DismissBonus(item);

		InventoryManager.instance.ChangeInventory(GameManager.PREMIUM_CURRENCY_ID, -CostOfDismiss());
		if (bonus > 0) {
			InventoryManager.instance.ChangeInventory(item.costCurrency, bonus);
		}

		RemoveBoosts(item);
		item.level = 0;
		item.purchaseTime = default(DateTime);

		if (nextItem == null) {
			nextItem = PickNextItem(null);
		}

		if (OnPrestigeItemDismissed != null) {
			OnPrestigeItemDismissed(item);
		}
	}

	/// <summary>
	/// Restores levels, purchase times and the offer by identifier; a null argument leaves that part
	/// as it is. The owned items' boosts are rebuilt afterwards (the boost save does not hold them).
	/// </summary>
	public void SetState(Dictionary<string, int> levels, string nextItemId, Dictionary<string, DateTime> purchaseTimes)
	{
		for (int i = 0; i < prestigeItems.Count; i++) {
			PrestigeItem item = prestigeItems[i];

			if (levels != null) {
				int level;
				levels.TryGetValue(item.identifier, out level);
				item.level = level;
			}

			if (purchaseTimes != null) {
				DateTime time;
				purchaseTimes.TryGetValue(item.identifier, out time);
				item.purchaseTime = time;
			}

			if (item.level > 0) {
				ApplyBoosts(item);
			} else {
				RemoveBoosts(item);
			}
		}

		if (nextItemId != null) {
			PrestigeItem item = GetPrestigeItem(nextItemId);
			if (item != null && item.level == 0) {
				nextItem = item;
			}
		}

		if (nextItem == null || nextItem.level > 0) {
			nextItem = PickNextItem(null);
		}
	}

	/// <summary>
	/// A random unowned item other than <paramref name="exclude"/>, chosen by weight; null if none.
	/// </summary>
	private PrestigeItem PickNextItem(PrestigeItem exclude)
	{
		List<PrestigeItem> candidates = GetUnownedPrestigeItems();
		candidates.Remove(exclude);
		if (candidates.Count == 0) {
			return null;
		}

		int totalWeight = 0;
		for (int i = 0; i < candidates.Count; i++) {
			totalWeight += Math.Max(0, candidates[i].weight);
		}
		if (totalWeight == 0) {
			return candidates[UnityEngine.Random.Range(0, candidates.Count)];
		}

		int pick = UnityEngine.Random.Range(0, totalWeight);
		for (int i = 0; i < candidates.Count; i++) {
			pick -= Math.Max(0, candidates[i].weight);
			if (pick < 0) {
				return candidates[i];
			}
		}
		return candidates[candidates.Count - 1];
	}

	private string BoostIdentifier(PrestigeItem item, int index)
	{
		return "endorsement-" + item.identifier + "-" + index;
	}

	/// <summary>
	/// Replaces the item's running boosts with ones at the multipliers of its current level.
	/// </summary>
	private void ApplyBoosts(PrestigeItem item)
	{
		RemoveBoosts(item);

		for (int i = 0; i < item.basePerks.Count; i++) {
			Boost perk = item.basePerks[i];
			if (perk == null) {
				continue;
			}

			// The clone carries the perk's flag as well.
			Boost boost = perk.Clone();
			boost.identifier = BoostIdentifier(item, i);
			boost.flag = perk.flag;
			boost.multiplier = item.CurrentPerkMultiplier(i);
			boost.isNotSaveable = true;

			BoostManager.instance.RunBoost(boost);
		}
	}

	private void RemoveBoosts(PrestigeItem item)
	{
		for (int i = 0; i < item.basePerks.Count; i++) {
			string identifier = BoostIdentifier(item, i);
			BoostManager.instance.RemoveIndefiniteBoost(identifier);
			BoostManager.instance.RemoveConstantBoost(identifier);
			// Also drops a name left without a running boost.
			BoostManager.instance.runningBoostNames.Remove(identifier);
		}
	}
}
