using System.Collections.Generic;

/// <summary>
/// One item of the cat's wardrobe ("customizations" table): a Spine skin (Skin category) or an
/// attachment shown in a slot. It is bought with currencyID, with real money through its package,
/// or unlocked by its achievement; its boost runs once it is owned.
/// </summary>
public class CatAccessory
{
	public enum AccessoryCategory
	{
		None,
		Skin,
		Head,
		Face,
		Neck,
		Back
	}

	public string identifier;
	public string name;
	public AccessoryCategory category;
	public double costAmount;
	public string currencyID;
	public string packageID;
	public bool exclusive;
	public string slotName;
	public string attachmentName;
	public Achievement unlockCriteria;
	public Boost boost;
	public string rewardDescription;
	public bool owned;

	public CatAccessory(string identifier, string name, AccessoryCategory category, double costAmount, string currencyId, string package, bool exclusive, string slotName, string attachmentName, Achievement unlockCriteria, Boost boost, string rewardDescription)
	{
		this.identifier = identifier;
		this.name = name;
		this.category = category;
		this.costAmount = costAmount;
		this.currencyID = currencyId;
		this.packageID = package;
		this.exclusive = exclusive;
		this.slotName = slotName;
		this.attachmentName = attachmentName;
		this.unlockCriteria = unlockCriteria;
		this.boost = boost;
		this.rewardDescription = rewardDescription;
	}

	/// <summary>
	/// The store package that sells this accessory for real money, or null. Always the same
	/// instance, the one InventoryManager keeps, so callers can compare it with ==.
	/// </summary>
	public Package GetPackage()
	{
		if (string.IsNullOrEmpty(packageID)) {
			return null;
		}

		Package package;
		InventoryManager.instance.packages.TryGetValue(packageID, out package);
		return package;
	}

	/// <summary>
	/// The table and save spelling: "skin", "head", "face", "neck", "back". Anything else (such as
	/// the profile keys "name" or "office") is None.
	/// </summary>
	public static AccessoryCategory AccessoryCategoryFromString(string category)
	{
		switch (category) {
			case "skin":
				return AccessoryCategory.Skin;
			case "head":
				return AccessoryCategory.Head;
			case "face":
				return AccessoryCategory.Face;
			case "neck":
				return AccessoryCategory.Neck;
			case "back":
				return AccessoryCategory.Back;
			default:
				return AccessoryCategory.None;
		}
	}

	public static string AccessoryCategoryToString(AccessoryCategory category)
	{
		switch (category) {
			case AccessoryCategory.Skin:
				return "skin";
			case AccessoryCategory.Head:
				return "head";
			case AccessoryCategory.Face:
				return "face";
			case AccessoryCategory.Neck:
				return "neck";
			case AccessoryCategory.Back:
				return "back";
			default:
				return "none";
		}
	}
}
