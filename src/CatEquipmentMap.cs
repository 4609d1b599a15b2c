using System.Collections.Generic;

/// <summary>
/// What a cat wears: one accessory (or null, nothing) per category.
/// </summary>
public class CatEquipmentMap : Dictionary<CatAccessory.AccessoryCategory, CatAccessory>
{
	/// <summary>
	/// Category strings to accessory identifiers ("none" for an empty slot), the form of the
	/// public profile tags that CustomizationManager.CreateEquipmentMapFromDict reads back.
	/// </summary>
	public Dictionary<string, string> ConvertToStringDict()
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		foreach (KeyValuePair<CatAccessory.AccessoryCategory, CatAccessory> pair in this) {
			dict[CatAccessory.AccessoryCategoryToString(pair.Key)] = pair.Value == null ? "none" : pair.Value.identifier;
		}
		return dict;
	}
}
