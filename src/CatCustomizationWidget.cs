/*
 * Drives the cat customization screen: a tabbed grid of accessory cells per category, a name and
 * slogan editor, and live gem and event point labels. Start builds every cell once through LoadUI,
 * hooks manager events and opens the first tab. OnEnable refreshes highlights and restarts the
 * currency polling each time the screen is shown. Cell buttons route to EquipClicked or
 * PurchaseClicked, which go through CustomizationManager and InventoryManager; real-money
 * purchases are finished later by the package events. The lists categories, contentPanes,
 * tabButtons, tabIcons, tabSelectedIcons and tabBadges are matched by index, so they must keep the
 * same order and length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CatCustomizationWidget : MonoBehaviour
{
    public ScrollRect scrollView;
    public Cat cat;
    public Text nameText;
    public Text officeText;
    public Text sloganText;
    public InputField nameInput;
    public InputField sloganInput;
    public Button changeNameButton;
    public Button changeSloganButton;

    /// <summary>
    /// Category shown by each tab; entry i is filled into contentPanes[i] and its badge is
    /// tabBadges[i].
    /// </summary>
    public List<CatAccessory.AccessoryCategory> categories;
    /// <summary>
    /// Cells per category, built by LoadUI; it stays empty until then, which UpdateCells and
    /// SetBadges test so they can skip their work.
    /// </summary>
    public Dictionary<CatAccessory.AccessoryCategory, List<CatCustomCell>> cells = new Dictionary<CatAccessory.AccessoryCategory, List<CatCustomCell>>();
    /// <summary>
    /// Last tab opened, -1 until TabClicked first runs; OnEnable reopens it so pane state and
    /// badges are refreshed when the screen returns.
    /// </summary>
    private int selectedTabIndex = -1;

    public List<Button> tabButtons;
    public List<Image> tabIcons;
    public List<Sprite> tabSelectedIcons;
    public List<Image> tabBadges;

    public List<GridLayoutGroup> contentPanes;
    public Text gemText;
    public Text epText;

    public CatCustomCell customCellPrefab;

    public Sprite selectedTab;
    public Sprite unselectedTab;
    public Sprite selectedCell;
    public Sprite unselectedCell;

    /// <summary>
    /// Pool that RandomNameClicked draws from uniformly.
    /// </summary>
    public static List<string> randomNames = new List<string>
    {
        "Bella",
        "Tigger",
        "Chloe",
        "Shadow",
        "Oliver",
        "Kitty",
        "Lucy",
        "Molly",
        "Jasper",
        "Oreo",
        "Smokey",
        "Gizmo",
        "Luna",
        "Simba",
        "Charlie",
        "Tiger",
        "Angel",
        "Jack",
        "Lily",
        "Peanut",
        "Toby",
        "Loki",
        "Baby",
        "Midnight",
        "Princess",
        "Sophie",
        "Harley",
        "Max",
        "Milo",
        "Missy",
        "Rocky",
        "Zoe",
        "CoCo",
        "Nala",
        "Oscar",
        "Pepper",
        "Sasha",
        "Buddy",
        "Kiki",
        "Mittens",
        "Bailey",
        "Callie",
        "Lucky",
        "Misty",
        "Patches",
        "Pumpkin",
        "Garfield",
        "George",
        "Maggie",
        "Sebastian",
        "Simon",
        "Boots",
        "Cali",
        "Felix",
        "Lilly",
        "Sammy",
        "Sassy",
        "Tucker",
        "Bandit",
        "Dexter",
        "Jake",
        "Phoebe",
        "Precious",
        "Romeo",
        "Snickers",
        "Socks",
        "Daisy",
        "Fiona",
        "Lola",
        "Sadie",
        "Sox",
        "Casper",
        "Gracie",
        "Marley",
        "Minnie",
        "Sweetie",
        "Belle",
        "Blackie",
        "Chester",
        "Fluffy",
        "Frankie",
        "Ginger",
        "Muffin",
        "Murphy",
        "Scooter",
        "BatMan",
        "Boo",
        "Cleo",
        "Izzy",
        "Jasmine",
        "Mimi",
        "Rusty",
        "Sugar",
        "Ziggy",
        "cupcake",
        "Dusty",
        "Leo",
        "Noodle",
        "Panda",
        "Salem"
    };

    /// <summary>
    /// Pool that RandomSloganClicked draws from uniformly.
    /// </summary>
    public static List<string> randomSlogans = new List<string>
    {
        "Cat, baby, Cat",
        "Cat Power",
        "Don't mess with Cat",
        "Cat for all and all for Cat",
        "Go For Cat",
        "Got Cat?",
        "Rally Around Cat",
        "The Cat You Can Trust!",
        "We Want Cat",
        "I like Cat",
        "I still like Cat",
        "Cat Now",
        "Cat's the One",
        "The People's Cat",
        "Yes Cat Can",
        "All in for Cat",
        "Cat!"
    };

    // Start is called before the first frame update
    void Start()
    {
        // Load tabbed content
        LoadUI();
        // Re-highlights the equipped cells whenever the equipped set changes; the two handlers
        // below keep the header labels current after an election win or a prestige.
        CustomizationManager.instance.OnCatAccessoriesChanged += UpdateSelectedCells;
        GameManager.instance.OnElectionWon += delegate(ElectionLevel newPosition)
        {
            officeText.text = GameManager.instance.CurrentElectionLevel().name;
        };
        GameManager.instance.OnPrestige += delegate
        {
            nameText.text = GameManager.instance.GetFullCatName();
        };

        // Points the scroll view at whichever pane starts active in the scene; TabClicked(0) below
        // then retargets it to pane 0.
        for (int i = 0; i < contentPanes.Count; i++)
        {
            if (contentPanes[i].gameObject.activeInHierarchy)
            {
                scrollView.content = contentPanes[i].transform as RectTransform;
                break;
            }
        }

        editNameButton.onClick.AddListener(delegate
        {
            EditNameAndSloganPressed();
        });

        editSaveButton.onClick.AddListener(delegate
        {
            EditPopupClose(true);
        });
        editCancelButton.onClick.AddListener(delegate
        {
            EditPopupClose(false);
        });

        // Opens the first tab, which also plays the tap sound and clears the new-item badges of
        // that category.
        TabClicked(0);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Unity runs this before Start on first activation, when cells is still empty and
    /// selectedTabIndex is -1, so both refresh steps do nothing then. On later activations they
    /// refresh cell UI and reopen the last tab. The back-button handler added here is removed in
    /// CloseClicked.
    /// </summary>
    private void OnEnable()
    {
        GameController.instance.OnBackButtonPressed += BackButtonPressed;
        UpdateCells(true);

        if (selectedTabIndex >= 0)
        {
            TabClicked(selectedTabIndex);
        }

        // Started by name so OnDisable can stop it with the same string.
        StartCoroutine("CurrencyUpdateRoutine");
    }

    private void OnDisable()
    {
        StopCoroutine("CurrencyUpdateRoutine");
    }

    public void BackButtonPressed()
    {
        CloseClicked();
    }

    private IEnumerator CurrencyUpdateRoutine()
    {
        // Polls both balances every 0.2 seconds rather than listening for inventory changes; runs
        // until the object is disabled.
        WaitForSeconds wait = new WaitForSeconds(0.2f);
        while (true)
        {
            gemText.text = InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("gem"));
            epText.text = InventoryManager.instance.FormatValueString(InventoryManager.instance.InventoryOfItem("event_point")) + " EP";
            yield return wait;
        }
    }

    /// <summary>
    /// Fills the header labels, then instantiates one cell per accessory into the grid at the same
    /// index as the category. Every category except Skin first gets a cell with a null accessory,
    /// which stands for wearing nothing; equipping it passes null to EquipAccessory. The indexer on
    /// accessoriesByCategory throws if a listed category has no entry.
    /// </summary>
    private void LoadUI()
    {
        nameText.text = GameManager.instance.GetFullCatName();
        officeText.text = GameManager.instance.CurrentElectionLevel().name;
        sloganText.text = GameManager.instance.catSlogan;

        Dictionary<CatAccessory.AccessoryCategory, List<CatAccessory>> accessoriesByCategory = CustomizationManager.instance.accessoriesByCategory;
        
        for (int i = 0; i < categories.Count; i++)
		{
            var category = categories[i];
            var accessories = accessoriesByCategory[category];
            var grid = contentPanes[i];

            cells[category] = new List<CatCustomCell>();

            if (category != CatAccessory.AccessoryCategory.Skin)
            {
                CatCustomCell noneCell = Instantiate(customCellPrefab);
                noneCell.SetAccessory(null);
                noneCell.transform.SetParent(grid.transform, false);
                // category and noneCell are declared inside the loop, so each listener captures
                // its own values rather than those of the last iteration.
                noneCell.equipButton.onClick.AddListener(delegate
                {
                    EquipClicked(category, noneCell);
                });

                cells[category].Add(noneCell);
            }

            for (int j = 0; j < accessories.Count; j++)
            {
                var accessory = accessories[j];
                var cell = Instantiate(customCellPrefab);
                cell.SetAccessory(accessory);
                cell.transform.SetParent(grid.transform, false);
                cell.equipButton.onClick.AddListener(delegate
                {
                    EquipClicked(category, cell);
                });
                cell.purchaseButton.onClick.AddListener(delegate
                {
                    PurchaseClicked(category, cell);
                });

                cells[category].Add(cell);
            }

            // Only the pane that is already active gets its badges processed here; the other panes
            // are processed when their tab is clicked.
            if (contentPanes[i].isActiveAndEnabled)
            {
                SetBadges(i);
            }
		}

        UpdateSelectedCells();
    }

    /// <summary>
    /// Sets each cell's background to the selected sprite when its accessory is the one equipped in
    /// that category, otherwise the unselected sprite, and optionally refreshes the cell's own UI.
    /// When nothing is equipped, TryGetValue leaves equippedAccessory null, so the none cell (null
    /// accessory) is highlighted; Skin has no none cell, so in that case no Skin cell is
    /// highlighted.
    /// </summary>
    private void UpdateCells(bool updateCellUI = false) {
        if (cells.Count == 0) return;

        for (int i = 0; i < categories.Count; i++)
        {
            var category = categories[i];
            var cellsInCategory = cells[category];
            CatAccessory equippedAccessory;
            CustomizationManager.instance.equippedAccessories.TryGetValue(category, out equippedAccessory);

            for (int j = 0; j < cellsInCategory.Count; j++)
            {
                if (equippedAccessory == cellsInCategory[j].accessory)
                {
                    cellsInCategory[j].backgroundImage.sprite = this.selectedCell;
                }
                else
                {
                    cellsInCategory[j].backgroundImage.sprite = this.unselectedCell;
                }

                if (updateCellUI) {
                    cellsInCategory[j].UpdateUI();
                }
            }
        }
    }

    /// <summary>
    /// Subscribed to OnCatAccessoriesChanged in Start; refreshes highlights only, without
    /// rebuilding each cell's UI.
    /// </summary>
    private void UpdateSelectedCells() {
        UpdateCells(false);
    }

    /// <summary>
    /// Shows only the Skin tab when enabled is true, or every tab except Skin when it is false,
    /// then opens the first visible tab. Example with four tabs and Skin at index 2: true leaves
    /// tab 2 visible and opens it; false leaves tabs 0, 1 and 3 visible and opens 0.
    /// </summary>
    public void SetSkinEditing(bool enabled) {
        int skinIndex = categories.IndexOf(CatAccessory.AccessoryCategory.Skin);
        int firstIndex = -1;

        for (int i = 0; i < tabButtons.Count; i++) {
            bool enable = enabled ? i == skinIndex : !(i == skinIndex);
            tabButtons[i].gameObject.SetActive(enable);

            if (enable && firstIndex < 0) {
                firstIndex = i;
            }
        }

        TabClicked(firstIndex);
    }

    /// <summary>
    /// Activates only the pane at index, swaps the tab and icon sprites, and retargets the scroll
    /// view to that pane. A null overrideSprite lets an icon fall back to its normal sprite. The
    /// loop runs over contentPanes.Count, so tabButtons, tabIcons and tabSelectedIcons need at
    /// least that many entries.
    /// </summary>
    public void TabClicked(int index)
    {
        selectedTabIndex = index;
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioPriority.General);
        for (int i = 0; i < contentPanes.Count; i++)
        {
            contentPanes[i].gameObject.SetActive(i == index);
            tabButtons[i].image.sprite = (i == index) ? selectedTab : unselectedTab;
            tabIcons[i].overrideSprite = (index == i) ? tabSelectedIcons[i] : null;

            if (i == index) {
                scrollView.content = contentPanes[i].transform as RectTransform;
            }
        }

        SetBadges(index);
    }

    /// <summary>
    /// Shows each tab badge while its category has a nonzero unlocked count, then handles the open
    /// category. Each cell whose accessory is newly unlocked is marked read and keeps its badge for
    /// this viewing; all other cells hide theirs.
    /// </summary>
    private void SetBadges(int index) {
        if (cells.Count == 0) return;

        for (int i = 0; i < categories.Count; i++)
        {
            int newItemCount = CustomizationManager.instance.NumberOfUnlockedAccessoriesInCategory(categories[i]);
            tabBadges[i].gameObject.SetActive(newItemCount > 0);
        }

        CatAccessory.AccessoryCategory category = categories[index];
        List<CatCustomCell> cellsInCategory = cells[category];
        int clearUnlockCount = 0;

        for (int i = 0; i < cellsInCategory.Count; i++)
        {
            if (cellsInCategory[i].accessory != null && CustomizationManager.instance.IsAccessoryNewlyUnlocked(cellsInCategory[i].accessory.identifier)) {
                CustomizationManager.instance.MarkNewAccessoryRead(cellsInCategory[i].accessory.identifier);
                cellsInCategory[i].badge.gameObject.SetActive(true);
                clearUnlockCount++;
            }
            else {
                cellsInCategory[i].badge.gameObject.SetActive(false);
            }
        }

        // Example: opening a tab with 3 newly unlocked cells shows those 3 badges, zeroes the
        // category count, lowers the global count by 3 and saves PlayerPrefs so the read state
        // persists. The open tab's own badge was set before this clearing, so it turns off on the
        // next call.
        if (clearUnlockCount > 0)
        {
            CustomizationManager.instance.ClearNumberOfUnlockedAccessoriesInCategory(category);
            CustomizationManager.instance.ChangeNumberOfUnlockedAccessories(-clearUnlockCount);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Exclusive (celebrity) cats may only change their skin. Owned accessories and the none cell
    /// are equipped; an unowned accessory only plays the tap sound. The highlight here is set on
    /// the equip buttons, whereas UpdateCells sets the cell backgrounds.
    /// </summary>
    public void EquipClicked(CatAccessory.AccessoryCategory category, CatCustomCell cell)
    {
        if (category != CatAccessory.AccessoryCategory.Skin && CustomizationManager.instance.IsExclusive()) {
            GameController.instance.GetGenericDialog().ShowDialog("Sorry! Celebrity cats cannot have accessories equipped.");
            return;
        }

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioPriority.General);

        if (cell.accessory != null && !cell.accessory.owned) return;
        var cellsInCategory = cells[category];
        for (int j = 0; j < cellsInCategory.Count; j++)
        {
            cellsInCategory[j].equipButton.image.sprite = (cell == cellsInCategory[j]) ? selectedCell : unselectedCell;
        }

        CustomizationManager.instance.EquipAccessory(category, cell.accessory);
    }

    public void PurchaseClicked(CatAccessory.AccessoryCategory category, CatCustomCell cell)
    {
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioPriority.General);
        var catAccessory = cell.accessory;

        if (catAccessory != null)
        {
            // Accessories with a packageID are real-money purchases. They are tracked through
            // pendingPurchaseCell and the two events until a matching package reports success or
            // failure.
            if (!catAccessory.owned && !string.IsNullOrEmpty(catAccessory.packageID))
            {
                // Only one pending real-money purchase is remembered. A second click on another
                // cell replaces pendingPurchaseCell and adds the handlers again.
                pendingPurchaseCell = cell;
                InventoryManager.instance.OnPackagePurchased += PackagePurchased;
                InventoryManager.instance.OnPackagePurchaseFailed += PackagePurchaseFailed;
                cell.purchaseButton.interactable = false;
                InventoryManager.instance.PurchasePackage(catAccessory.GetPackage());
            }
            else if (!catAccessory.owned)
            {
                {
                    // Currency path: the callback receives whether the purchase may go ahead. On
                    // success this code itself deducts costAmount of currencyID, plays the gem
                    // sound for gem costs and grants the accessory; on failure nothing happens
                    // here. An accessory that is already owned falls through every branch and
                    // nothing happens.
                    InventoryManager.instance.AttemptBackedPurchase(catAccessory.currencyID, catAccessory.costAmount, delegate(bool success)
                    {
                        if (success)
                        {
                            InventoryManager.instance.ChangeInventory(catAccessory.currencyID, -catAccessory.costAmount);
                            if (catAccessory.currencyID == "gem") AudioManager.instance.PlaySound(AudioManager.instance.gemSpend, AudioPriority.General);
                            AccessoryPurchased(category, cell);
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Grants a bought accessory: marks it owned, runs its boost if it has one, refreshes the cell,
    /// and logs analytics. Real-money items log the package cost with "iap"; others log costAmount
    /// and currencyID. It then equips the item as EquipClicked would, except that a non-Skin item
    /// stays unequipped on an exclusive cat.
    /// </summary>
    private void AccessoryPurchased(CatAccessory.AccessoryCategory category, CatCustomCell cell)
    {
        cell.accessory.owned = true;
        if (cell.accessory.boost != null)
        {
            BoostManager.instance.RunBoost(cell.accessory.boost);
        }
        cell.UpdateUI();

        if (!string.IsNullOrEmpty(cell.accessory.packageID))
        {
            Package package = cell.accessory.GetPackage();
            AnalyticsManager.instance.TagEvent("accessory_purchased", new Dictionary<string, object>
            {
                {
                    "accessory_id",
                    cell.accessory.identifier
                },
                {
                    "accessory_cost",
                    package.CostAmount
                },
                {
                    "accessory_currency",
                    "iap"
                }
            });
        }
        else
        {
            AnalyticsManager.instance.TagEvent("accessory_purchased", new Dictionary<string, object>
            {
                {
                    "accessory_id",
                    cell.accessory.identifier
                },
                {
                    "accessory_cost",
                    cell.accessory.costAmount
                },
                {
                    "accessory_currency",
                    cell.accessory.currencyID
                }
            });
        }

        if (category == CatAccessory.AccessoryCategory.Skin || !CustomizationManager.instance.IsExclusive())
        {
            var cellsInCategory = cells[category];
            for (int i = 0; i < cellsInCategory.Count; i++)
            {
                cellsInCategory[i].equipButton.image.sprite = (cell == cellsInCategory[i]) ? selectedCell : unselectedCell;
            }

            CustomizationManager.instance.EquipAccessory(category, cell.accessory);
        }
    }

    /// <summary>
    /// Handles every package purchase while a real-money buy is pending; any package other than the
    /// pending cell's is ignored and leaves both handlers subscribed. On a match it re-enables the
    /// button, unsubscribes both handlers and grants the accessory under the accessory's own
    /// category.
    /// </summary>
    private void PackagePurchased(Package package)
    {
        if (pendingPurchaseCell != null && package == pendingPurchaseCell.accessory.GetPackage())
        {
            pendingPurchaseCell.purchaseButton.interactable = true;
            InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
            InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
            AccessoryPurchased(pendingPurchaseCell.accessory.category, pendingPurchaseCell);
        }
    }

    /// <summary>
    /// Failure counterpart of PackagePurchased, with the same matching and unsubscribing, but it
    /// shows an error dialog instead of granting the item.
    /// </summary>
    private void PackagePurchaseFailed(Package package)
    {
        if (pendingPurchaseCell != null && package == pendingPurchaseCell.accessory.GetPackage())
        {
            pendingPurchaseCell.purchaseButton.interactable = true;
            InventoryManager.instance.OnPackagePurchased -= PackagePurchased;
            InventoryManager.instance.OnPackagePurchaseFailed -= PackagePurchaseFailed;
            GameController.instance.GetGenericDialog().ShowDialog("There was an error with your purchase. Please try again or contact customer support.");
        }
    }

    /// <summary>
    /// Saves the cat data; deactivating the object then triggers OnDisable, which stops the
    /// currency coroutine, and the back-button handler added in OnEnable is removed last.
    /// </summary>
    public void CloseClicked()
    {
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap, AudioPriority.General);
        GameManager.instance.SaveCatInformation();
        gameObject.SetActive(false);
        GameController.instance.OnBackButtonPressed -= BackButtonPressed;
    }

    public void ChangeNameClicked() {
        if (nameInput.isActiveAndEnabled) {
            NameEditingFinished();
        }
    }

    public void NameEditingFinished() {
    }

    /// <summary>
    /// Draws names until one differs from the current text, so each press changes the field; for
    /// example, if the field reads "Luna" and "Luna" is drawn, it draws again. The integer Range
    /// excludes its maximum, so every index it returns is valid.
    /// </summary>
    public void RandomNameClicked() {
        string tempName = null;
        while (tempName == null || tempName == nameInput.text) {
            tempName = randomNames[UnityEngine.Random.Range(0, randomNames.Count)];
        }

        nameInput.text = tempName;
        NameEditingFinished();
    }

    public void ChangeSloganClicked() {
        if (sloganInput.isActiveAndEnabled) {
            SloganEditingFinished();
        }
    }

    public void SloganEditingFinished() {
    }

    /// <summary>
    /// Same redraw-until-different rule as RandomNameClicked, applied to randomSlogans.
    /// </summary>
    public void RandomSloganClicked() {
        string tempSlogan = null;
        while (tempSlogan == null || tempSlogan == sloganInput.text) {
            tempSlogan = randomSlogans[UnityEngine.Random.Range(0, randomSlogans.Count)];
        }

        sloganInput.text = tempSlogan;
        SloganEditingFinished();
    }

    public RectTransform editNamePopup;
    public Button editNameButton;
    public Button editSaveButton;
    public Button editCancelButton;
    public Button randomSloganButton;
    public Button randomNameButton;

    public Cat editPopupCat;

    /// <summary>
    /// Cell of the real-money purchase in progress; set in PurchaseClicked and read by both package
    /// handlers.
    /// </summary>
    private CatCustomCell pendingPurchaseCell;

    /// <summary>
    /// Opens the popup preloaded with the stored name and slogan; the name is catName, not the full
    /// name that nameText shows.
    /// </summary>
    public void EditNameAndSloganPressed() {
        editNamePopup.gameObject.SetActive(true);

        sloganInput.text = GameManager.instance.catSlogan;
        nameInput.text = GameManager.instance.catName;
    }

    /// <summary>
    /// With save, it stores the filtered name and slogan and skips any empty field, so an empty
    /// field cannot blank the stored value. Either way it hides the popup and reloads both labels
    /// from GameManager, so after a cancel the labels show the stored values again.
    /// </summary>
    public void EditPopupClose(bool save) {
        if (save) {
            if (!string.IsNullOrEmpty(nameInput.text)) {
                GameManager.instance.SetName(ReplaceBadWords(nameInput.text));
            }

            if (!string.IsNullOrEmpty(sloganInput.text)) {
                GameManager.instance.SetSlogan(ReplaceBadWords(sloganInput.text));
            }
        }

        editNamePopup.gameObject.SetActive(false);
        sloganText.text = GameManager.instance.catSlogan;
        nameText.text = GameManager.instance.GetFullCatName();
    }

    // Replace the curses with the meows.
    private string ReplaceBadWords(string str) {
        // Default filter pattern, used unless the "bad_words" constant has a non-empty
        // description, which then replaces it as the regular expression. Matching ignores case and
        // has no word boundaries, so a listed term inside a longer word is also replaced, and only
        // that part becomes "meow".
        string badWordsPattern = "(hitler|nigger|nigga|faggot|fag|fuck|bitch|cunt|cock|pussy|nazi|shit)";
        Constant badWords = BoostManager.instance.GetConstant("bad_words");
        if (badWords != null && !string.IsNullOrEmpty(badWords.description)) {
            badWordsPattern = badWords.description;
        }

        return Regex.Replace(str, badWordsPattern, "meow", RegexOptions.IgnoreCase);
    }
}
