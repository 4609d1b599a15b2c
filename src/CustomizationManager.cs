using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CustomizationManager : Singleton<CustomizationManager> {
  public delegate void AccessoryUnlockedDelegate(CatAccessory accessory);
  public AccessoryUnlockedDelegate OnAccessoryUnlocked;

  public delegate void CatAccessoriesChanged();
  public CatAccessoriesChanged OnCatAccessoriesChanged;

  // NOTE 09 March 2024
  // data clearing is fixed and delicate at this point
  // in case of a problem with save/load/data integrity:
  // - check where SetOwnedAccessories is being called
  // - check where SetEquippedAccessories is being called
  // - check where Reset() is being called

  static string kDefaultSkin = "short-white";

  public Dictionary<string, CatAccessory> accessories;
  public Dictionary<CatAccessory.AccessoryCategory, List<CatAccessory>> accessoriesByCategory;

  // NOTE: DON'T MODIFY THIS MAP DIRECTLY! USE EquipAccessory() !
  // DO NOT MODIFY IT DIRECTLY! USE THE FUNCTION!
  public CatEquipmentMap equippedAccessories;

  // used for badging
  static string kNewAccessories = "newAccessories";
  static string kCategoryUnlocked = "accessory-category-unlocked-";
  static string kAccessoryUnlocked = "accessory-unlocked-";

  protected override void Awake() {
    base.Awake();
    // Loaded in Awake so the catalogue exists before any Start, including this one, which needs it
    // for the unlock snapshot.
    LoadCustomizations();
  }

  void Start() {
    // clear stale badging data if possible
    // don't want to leave things in a bad state, for example
    // if BadgesArePossible() flips from true to false
    ValidateBadging();

    // Started after ValidateBadging so unlocks found on the first pass add to counts that have
    // already been checked.
    StartCoroutine(CheckForUnlocks());
  }

  void Update() {}

  void LoadCustomizations() {
    accessories = new Dictionary<string, CatAccessory>();
    accessoriesByCategory = new Dictionary<CatAccessory.AccessoryCategory, List<CatAccessory>>();

    CSVLoader.ReadCSVFromFile(
        "customizations",
        delegate(Dictionary<string, string> lineDict) {
          string categoryString = lineDict["category"];
          CatAccessory.AccessoryCategory category =
              CatAccessory.AccessoryCategoryFromString(categoryString);

          Achievement achievement = null;
          // Empty achievement.type means no unlock criteria, and CheckForUnlocks never unlocks
          // that item.
          if (lineDict["achievement.type"].Length > 0) {
            achievement = AchievementManager.instance.CreateAchievementFromDictionary(
                lineDict, "achievement.");
          }

          Boost boost = null;
          if (lineDict["boost.type"].Length > 0) {
            boost = BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost.");
          }

          // double.Parse and bool.Parse throw on empty or malformed cells, which stops the load.
          CatAccessory accessory = new CatAccessory(
              lineDict["identifier"],                       // identifier
              lineDict["name"],                             // name
              category,                                     // AccessoryCategory category
              double.Parse(lineDict["cost_amount"], CultureInfo.InvariantCulture),        // double costAmount
              lineDict["currency_id"],                      // string currencyId
              lineDict["package"],                          // string package
              bool.Parse(lineDict["exclusive"]),            // bool exclusive
              lineDict["slot_name"],                        // string slotName
              lineDict["attachment_name"],                  // string attachmentName
              achievement,                                  // Achievement? unlockCriteria
              boost,                                        // Boost? boost
              lineDict["reward_description"]);              // string rewardDescription

          // A duplicate identifier overwrites the dictionary entry, but both rows are still added
          // to the category list below.
          accessories[accessory.identifier] = accessory;

          List<CatAccessory> accessoryList;
          accessoriesByCategory.TryGetValue(category, out accessoryList);
          if (accessoryList == null) {
            accessoryList = new List<CatAccessory>();
            accessoriesByCategory[category] = accessoryList;
          }

          accessoryList.Add(accessory);
        });
  }

  /// <summary>
  /// Polls once a second for the life of this object. The list is a snapshot taken when the
  /// coroutine starts, so items added to the catalogue later are never checked.
  /// </summary>
  IEnumerator CheckForUnlocks() {
    List<CatAccessory> accessoriesList = new List<CatAccessory>(accessories.Values);

    while (true) {
      for (int i = 0; i < accessoriesList.Count; ++i) {
        CatAccessory accessory = accessoriesList[i];

        if (accessory.owned) {
          continue;
        }

        if (accessory.unlockCriteria == null) {
          continue;
        }

        if (accessory.unlockCriteria.IsAchieved()) {
          UnlockAccessory(accessory);
        }
      }

      yield return new WaitForSeconds(1f);
    }
  }

  public void UnlockAccessory(CatAccessory accessory) {
    // Makes repeat calls harmless, so the badge counts and the boost are applied at most once per
    // unlock.
    if (accessory.owned) {
      return;
    }
    Debug.Log("UNLOCKING ACCESSORY: " + accessory.identifier);

    accessory.owned = true;

    // update badging data allow for notifications in UI code
    // this data should be cleared when accessories are made available
    // in the shop screen (where a user has clicked on that accessory)
    ChangeNumberOfUnlockedAccessories(1);
    // The total and the per-category counts move together. ValidateBadging wipes them if they
    // disagree.
    ChangeNumberOfUnlockedAccessoriesInCategory(accessory.category, 1);
    MarkAccessoryUnlocked(accessory.identifier);

    // save PlayerPrefs because this is an important change
    // setting this to false could upset a user if it's lost
    PlayerPrefs.Save();

    // Runs only on the first unlock, because of the owned check above.
    if (accessory.boost != null) {
      BoostManager.instance.RunBoost(accessory.boost);
    }

    if (OnAccessoryUnlocked != null) {
      OnAccessoryUnlocked(accessory);
    }
  }

  // ==========================================================================
  // a lot of "intense" save/load bugs have cropped up recently
  // trying to solve them all here
  // ==========================================================================

  public void Reset() {
    equippedAccessories = new CatEquipmentMap();

    List<string> identifiers = new List<string>(accessories.Keys);
    for (int i = 0; i < identifiers.Count; ++i) {
      string key = identifiers[i];
      CatAccessory accessory = accessories[key];

      // After a reset, only free items with no achievement stay owned. For example, cost 0 and no
      // achievement means owned; cost 0 with an achievement means not owned.
      accessory.owned = accessory.unlockCriteria == null && accessory.costAmount == 0;
    }

    // set the default skin back
    equippedAccessories[CatAccessory.AccessoryCategory.Skin] = accessories[kDefaultSkin];

    if (OnCatAccessoriesChanged != null) {
      OnCatAccessoriesChanged();
    }
  }

  /// <summary>
  /// A null map leaves ownership unchanged. Catalogue items absent from the map become not owned,
  /// because TryGetValue yields false. Ids in the map that are not in the catalogue are ignored.
  /// </summary>
  public void SetOwnedAccessories(Dictionary<string, bool> ownedAccessories) {
    if (ownedAccessories == null) {
      return;
    }

    // find each existing accessory, and look it up in the given map
    List<string> identifiers = new List<string>(accessories.Keys);
    for (int i = 0; i < identifiers.Count; ++i) {
      string key = identifiers[i];
      CatAccessory accessory = accessories[key];

      bool owned;
      ownedAccessories.TryGetValue(accessory.identifier, out owned);
      accessory.owned = owned;
    }
  }

  public void SetEquippedAccessories(
      Dictionary<CatAccessory.AccessoryCategory, string> equipped) {

    equippedAccessories = new CatEquipmentMap();

    if (equipped != null) {
      List<CatAccessory.AccessoryCategory> categories =
          new List<CatAccessory.AccessoryCategory>(equipped.Keys);

      for (int i = 0; i < categories.Count; ++i) {
        CatAccessory.AccessoryCategory category = categories[i];
        // An id that isn't in the catalogue any more is skipped.
        CatAccessory accessory;
        if (accessories.TryGetValue(equipped[category], out accessory)) {
          equippedAccessories[category] = accessory;
        }
      }
    }

    // Guarantees a Skin is always equipped after a load, even when the saved map is null or has no
    // Skin.
    if (!equippedAccessories.ContainsKey(CatAccessory.AccessoryCategory.Skin)) {
      equippedAccessories[CatAccessory.AccessoryCategory.Skin] = accessories[kDefaultSkin];
    }

    if (OnCatAccessoriesChanged != null) {
      OnCatAccessoriesChanged();
    }
  }

  /// <summary>
  /// An exclusive accessory replaces the whole outfit. While an exclusive Skin is worn, only the
  /// Skin slot can change. A null accessory is stored as null, which unequips the slot even under
  /// exclusivity.
  /// </summary>
  public void EquipAccessory(CatAccessory.AccessoryCategory category, CatAccessory accessory) {
    if (accessory != null && accessory.exclusive) {
      // if the current equipment is exclusive, the user can change only their skin
      // otherwise, their choice ALWAYS becomes exclusive
      equippedAccessories.Clear();
    } else if (accessory != null &&
               category != CatAccessory.AccessoryCategory.Skin &&
               IsExclusive()) {
      // if the current equipment is exclusive, and the current accessory isn't our skin
      // then we can't put this accessory on
      return;
    }

    // assume the caller knows what they're doing
    // if so, assume this is an allowed equip
    equippedAccessories[category] = accessory;

    if (OnCatAccessoriesChanged != null) {
      OnCatAccessoriesChanged();
    }
  }

  /// <summary>
  /// Exclusivity is decided only by the equipped Skin.
  /// </summary>
  public bool IsExclusive() {
    if (equippedAccessories == null) {
      return false;
    }

    CatAccessory skin;
    if (equippedAccessories.TryGetValue(CatAccessory.AccessoryCategory.Skin, out skin) &&
        skin != null) {
      return skin.exclusive;
    }

    return false;
  }

  public Dictionary<CatAccessory.AccessoryCategory, string > SavableAccessories() {
    Dictionary<CatAccessory.AccessoryCategory, string> accessoryMap =
        new Dictionary<CatAccessory.AccessoryCategory, string>();

    List<CatAccessory.AccessoryCategory> categories =
        new List<CatAccessory.AccessoryCategory>(equippedAccessories.Keys);

    for (int i = 0; i < categories.Count; ++i) {
      CatAccessory.AccessoryCategory category = categories[i];
      // Null slots are left out, so an unequipped slot is not saved.
      if (equippedAccessories.ContainsKey(category) &&
          equippedAccessories[category] != null) {
        accessoryMap[category] = equippedAccessories[category].identifier;
      }
    }

    return accessoryMap;
  }

  /// <summary>
  /// Only adds attachments for Back, Head, Face and Neck. Empty slots are not hidden here. A
  /// missing or null Skin falls back to kDefaultSkin.
  /// </summary>
  public void UpdateCatDisplay(Cat cat, CatEquipmentMap equipped = null) {
    if (equipped == null) {
      equipped = equippedAccessories;
    }
    CatAccessory accessory;

    equipped.TryGetValue(CatAccessory.AccessoryCategory.Skin, out accessory);
    if (accessory == null) {
      cat.SetSkin(kDefaultSkin);
    } else {
      cat.SetSkin(accessory.attachmentName);
    }

    equipped.TryGetValue(CatAccessory.AccessoryCategory.Back, out accessory);
    if (accessory != null) {
      cat.ShowAttachment(accessory.slotName, accessory.attachmentName);
    }

    equipped.TryGetValue(CatAccessory.AccessoryCategory.Head, out accessory);
    if (accessory != null) {
      cat.ShowAttachment(accessory.slotName, accessory.attachmentName);
    }

    equipped.TryGetValue(CatAccessory.AccessoryCategory.Face, out accessory);
    if (accessory != null) {
      cat.ShowAttachment(accessory.slotName, accessory.attachmentName);
    }

    equipped.TryGetValue(CatAccessory.AccessoryCategory.Neck, out accessory);
    if (accessory != null) {
      cat.ShowAttachment(accessory.slotName, accessory.attachmentName);
    }
  }

  /// <summary>
  /// Builds a random outfit from non-exclusive items only. A Skin is always chosen when one is
  /// available; with justSkins true, every other category is skipped. Entries in avoidEquipped are
  /// left out of their category's pool.
  /// </summary>
  public CatEquipmentMap GenerateRandomAccessoryList(
      bool justSkins = true,
      CatEquipmentMap avoidEquipped = null) {

    CatEquipmentMap equipment = new CatEquipmentMap();

    List<CatAccessory.AccessoryCategory> categories =
        new List<CatAccessory.AccessoryCategory>(accessoriesByCategory.Keys);

    for (int i = 0; i < categories.Count; ++i) {
      CatAccessory.AccessoryCategory category = categories[i];

      List<CatAccessory> accessoryList = GetAccessoriesByCategory(category);
      if (avoidEquipped != null) {
        CatAccessory avoid;
        if (avoidEquipped.TryGetValue(category, out avoid)) {
          // GetAccessoriesByCategory returns a fresh list when excluding exclusive items, so this
          // Remove never touches accessoriesByCategory.
          accessoryList.Remove(avoid);
        }
      }

      int roll;
      if (category == CatAccessory.AccessoryCategory.Skin) {
        // must have a skin!
        roll = Random.Range(0, accessoryList.Count);
      } else {
        // skip unless justSkins is false
        if (justSkins) {
          continue;
        } else {
          // The extra slot is the "wear nothing" outcome. With 3 items, roll is 0..3 and only 3
          // skips the category, a 1 in 4 chance.
          roll = Random.Range(0, accessoryList.Count + 1);
        }
      }

      if (roll < accessoryList.Count) {
        // The roll only decides whether to equip. Which item is equipped comes from a separate
        // GetRandom draw.
        CatAccessory accessory = accessoryList.GetRandom();
        equipment[accessory.category] = accessory;
      }
    }

    return equipment;
  }

  /// <summary>
  /// With excludeExclusive false, the shared catalogue list is returned and callers must not modify
  /// it. Otherwise a new list without exclusive items is returned.
  /// </summary>
  List<CatAccessory> GetAccessoriesByCategory(CatAccessory.AccessoryCategory category,
                                              bool excludeExclusive = true) {
    // Throws KeyNotFoundException if the catalogue has no item in this category.
    List<CatAccessory> list = accessoriesByCategory[category];

    if (!excludeExclusive) {
      return list;
    }

    List<CatAccessory> trimmedList = new List<CatAccessory>();
    for (int i = 0; i < list.Count; ++i) {
      if (!list[i].exclusive) {
        trimmedList.Add(list[i]);
      }
    }

    return trimmedList;
  }

  public void RandomizeCat() {
    // Cleared first, so categories the random outfit leaves empty end up unequipped rather than
    // keeping old items.
    equippedAccessories.Clear();

    CatEquipmentMap randomEquipment = GenerateRandomEquipment();
    List<CatAccessory.AccessoryCategory> categories =
        new List<CatAccessory.AccessoryCategory>(randomEquipment.Keys);

    for (int i = 0; i < categories.Count; ++i) {
      CatAccessory.AccessoryCategory category = categories[i];
      equippedAccessories[category] = randomEquipment[category];
    }

    if (OnCatAccessoriesChanged != null) {
      OnCatAccessoriesChanged();
    }
  }

  /// <summary>
  /// Same odds as GenerateRandomAccessoryList with justSkins false and nothing to avoid. A Skin is
  /// always present if one exists, and each other category has a 1 in (n+1) chance of being empty.
  /// </summary>
  public CatEquipmentMap GenerateRandomEquipment() {
    CatEquipmentMap equipment = new CatEquipmentMap();

    List<CatAccessory.AccessoryCategory> categories =
        new List<CatAccessory.AccessoryCategory>(accessoriesByCategory.Keys);

    for (int i = 0; i < categories.Count; ++i) {
      CatAccessory.AccessoryCategory category = categories[i];
      List<CatAccessory> accessoryList = GetAccessoriesByCategory(category);

      int roll;
      if (category == CatAccessory.AccessoryCategory.Skin) {
        roll = Random.Range(0, accessoryList.Count);
      } else {
        roll = Random.Range(0, accessoryList.Count + 1);
      }

      if (roll < accessoryList.Count) {
        CatAccessory accessory = accessoryList.GetRandom();
        equipment[accessory.category] = accessory;
      }
    }

    return equipment;
  }

  /// <summary>
  /// Returns null for a null dict. Keys that parse to None are skipped. Unknown accessory ids map
  /// to null rather than being dropped.
  /// </summary>
  public CatEquipmentMap CreateEquipmentMapFromDict(Dictionary<string, string> dict) {
    if (dict == null) {
      return null;
    }

    CatEquipmentMap map = new CatEquipmentMap();

    List<string> keys = new List<string>(dict.Keys);
    for (int i = 0; i < keys.Count; ++i) {
      string key = keys[i];
      string value = dict[key];

      CatAccessory.AccessoryCategory category =
          CatAccessory.AccessoryCategoryFromString(key);
      if (category == CatAccessory.AccessoryCategory.None) {
        continue;
      }

      CatAccessory accessory;
      if (accessories.TryGetValue(value, out accessory)) {
        map[category] = accessory;
      } else {
        map[category] = null;
      }
    }

    return map;
  }

  // ==========================================================================
  // badging data
  //
  // this data should be cleared when accessories are made available
  // in the shop screen (where a user has clicked on that accessory)
  //
  // note! using the three functions below requires:
  // 1. adding "enable_customization_badging" to the economy
  // 2. setting that value to 1 / non-zero
  // 3. it's accompanying feature is set to live in the cloud dashboard
  // ==========================================================================

  // allow customization badging to be switched on and off at the cloud level
  // if badging is disabled, playerprefs will not be available to view
  // if badging is disabled, we will try to zero out any existing badging data
  public bool BadgesAllowed() {
    // When the constant is missing or 0, every badging method below is a no-op and the readers
    // return 0 or false.
    return BoostManager.instance.GetConstantValue("enable_customization_badging", 0) > 0;
  }

  // general count for the total number of newly-accessible items
  public int NumberOfUnlockedAccessories() {
    if (!BadgesAllowed()) {
      return 0;
    }

    return PlayerPrefs.GetInt(kNewAccessories);
  }

  public void SetNumberOfUnlockedAccessories(int number) {
    if (!BadgesAllowed()) {
      return;
    }

    PlayerPrefs.SetInt(kNewAccessories, number);
  }

  public void ChangeNumberOfUnlockedAccessories(int delta) {
    if (!BadgesAllowed()) {
      return;
    }

    // Read-modify-write on PlayerPrefs. The new value is persisted only when PlayerPrefs.Save runs
    // or Unity saves on quit.
    PlayerPrefs.SetInt(kNewAccessories, NumberOfUnlockedAccessories() + delta);
  }

  // breakdown of the general number, per category
  // this allows for badging on specific accessory groups
  public int NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory category) {
    if (!BadgesAllowed()) {
      return 0;
    }

    // The key is the prefix plus the category string. A missing key reads as 0.
    return PlayerPrefs.GetInt(kCategoryUnlocked + CatAccessory.AccessoryCategoryToString(category));
  }

  public void ChangeNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory category,
                                                          int delta) {
    if (!BadgesAllowed()) {
      return;
    }

    string categoryString = CatAccessory.AccessoryCategoryToString(category);

    // Compare with the total in ValidateBadging, which must equal the sum of these per-category
    // values.
    PlayerPrefs.SetInt(kCategoryUnlocked + categoryString,
                       NumberOfUnlockedAccessoriesInCategory(category) + delta);
  }

  public void ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory category) {
    if (!BadgesAllowed()) {
      return;
    }

    string categoryString = CatAccessory.AccessoryCategoryToString(category);

    // Deleting the key makes later reads return 0.
    PlayerPrefs.DeleteKey(kCategoryUnlocked + categoryString);
  }

  // individual accessories can have a "badged" status
  // this means that when a user visits the shop, they should see a new bit in the UI
  // indicating that this accessory is fresh and unread
  // "accessory-unlocked-(unique item ID)" in the playerprefs store holds the given value
  public bool IsAccessoryNewlyUnlocked(string identifier) {
    if (!BadgesAllowed()) {
      return false;
    }

    // Set to 1 by MarkAccessoryUnlocked and deleted by MarkNewAccessoryRead, so any positive value
    // means unread.
    return PlayerPrefs.GetInt(kAccessoryUnlocked + identifier) > 0;
  }

  public void MarkNewAccessoryRead(string identifier) {
    if (!BadgesAllowed()) {
      return;
    }

    PlayerPrefs.DeleteKey(kAccessoryUnlocked + identifier);
  }

  public void MarkAccessoryUnlocked(string identifier) {
    if (!BadgesAllowed()) {
      return;
    }

    PlayerPrefs.SetInt(kAccessoryUnlocked + identifier, 1);
  }

  public void ValidateBadging() {
    if (!BadgesAllowed()) {
      return;
    }

    // there is room for database corruption/exploitation
    // check the numbers to make sure they add up
    int numberOfAccessories = 0;
    // Every category UnlockAccessory counts, Skin included, is summed and compared with the total.
    numberOfAccessories +=
        NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Skin);
    numberOfAccessories +=
        NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Back);
    numberOfAccessories +=
        NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Neck);
    numberOfAccessories +=
        NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Face);
    numberOfAccessories +=
        NumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Head);
    // On a mismatch, the total is set to 0 and the five per-category keys are deleted.
    // Per-accessory "unlocked" flags are left as they are.
    if (numberOfAccessories != NumberOfUnlockedAccessories()) {
      // zero everything out!
      // we want to dump incorrect data, and we can always repopulate this cloudside
      SetNumberOfUnlockedAccessories(0);

      ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Skin);
      ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Back);
      ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Neck);
      ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Face);
      ClearNumberOfUnlockedAccessoriesInCategory(CatAccessory.AccessoryCategory.Head);

      return;
    }
  }
}
