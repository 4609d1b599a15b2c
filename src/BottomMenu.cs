using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The drawer under the stage with the Staff, Cat, Endorsements and Shop tabs. Tapping a tab
/// opens the drawer on that tab (or closes it when that tab is already open) and feeds the rows
/// to HybridTableviewController. Tabs appear as the tutorial unlocks them; once the tutorial is
/// finished they are all shown.
/// </summary>
public class BottomMenu : MonoBehaviour
{
	private const string kUnlockedKeyPrefix = "bottom_menu_unlocked_";

	public HybridTableviewController tableController;
	/// <summary>
	/// The drawer body holding the table; shown while the menu is open.
	/// </summary>
	public GameObject menuPanel;

	public Button staffTableButton;
	public Button catButton;
	public Button endorsementButton;
	public Button shopButton;

	public Sprite selectedTabSprite;
	public Sprite unselectedTabSprite;

	private bool menuOpen = false;

	void Awake()
	{
		// GameController fades and locks the whole menu through this group during retirement.
		if (GetComponent<CanvasGroup>() == null) {
			gameObject.AddComponent<CanvasGroup>();
		}
	}

	void Start()
	{
		LoadTaskConfig();
		menuPanel.SetActive(false);
		UpdateTabButtons();
	}

	/// <summary>
	/// Stretches the drawer so that, when open, its top edge sits on the top of the stage. y is
	/// in this menu's local space.
	/// </summary>
	public void SetTopOfStage(float y)
	{
		RectTransform panel = menuPanel.transform as RectTransform;
		if (panel == null) {
			return;
		}
		float top = panel.localPosition.y + panel.rect.height * (1f - panel.pivot.y);
		panel.sizeDelta = new Vector2(panel.sizeDelta.x, panel.sizeDelta.y + (y - top));
	}

	/// <summary>
	/// Takes the staff list from TaskManager again (after the task table was reloaded) and
	/// refreshes the shop lists.
	/// </summary>
	public void LoadTaskConfig()
	{
		tableController.investments = new List<PassiveTask>(Singleton<TaskManager>.instance.passiveTasks);
		LoadShopLists();
	}

	/// <summary>
	/// Re-reads the shop lists and tab states and reloads the open table.
	/// </summary>
	public void Refresh()
	{
		LoadShopLists();
		UpdateTabButtons();
		if (menuOpen) {
			tableController.ReloadData();
		}
	}

	public bool IsMenuOpen()
	{
		return menuOpen;
	}

	public void TabClicked(InvestmentTab tab, Button button = null)
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);

		// A second tap on the open tab folds the drawer away.
		if (menuOpen && tableController.currentTab == tab) {
			CloseMenu();
			return;
		}

		if (button == null) {
			button = ButtonForTab(tab);
		}

		if (!menuOpen) {
			menuOpen = true;
			menuPanel.SetActive(true);
			Singleton<GameController>.instance.OnBackButtonPressed += CloseMenu;
		}

		tableController.currentTab = tab;
		if (tab == InvestmentTab.Shop) {
			LoadShopLists();
		}
		SelectButton(button);
		tableController.ReloadData();
		tableController.tableView.scrollY = 0;

		Singleton<AnalyticsManager>.instance.TagScreen(tab.ToString().ToLower());
	}

	public void CloseMenu()
	{
		if (!menuOpen) {
			return;
		}
		menuOpen = false;
		Singleton<GameController>.instance.OnBackButtonPressed -= CloseMenu;
		menuPanel.SetActive(false);
		SelectButton(null);
	}

	/// <summary>
	/// Shows a tab's button for good (kept in PlayerPrefs); the tutorial steps call this.
	/// </summary>
	public void UnlockTab(InvestmentTab tab)
	{
		PlayerPrefs.SetInt(kUnlockedKeyPrefix + tab, 1);
		PlayerPrefs.Save();
		UpdateTabButtons();
	}

	public bool IsTabUnlocked(InvestmentTab tab)
	{
		return Singleton<GuideManager>.instance.HasGuideFinished() || PlayerPrefs.GetInt(kUnlockedKeyPrefix + tab) == 1;
	}

	public Button ButtonForTab(InvestmentTab tab)
	{
		switch (tab) {
			case InvestmentTab.Staff:
				return staffTableButton;
			case InvestmentTab.Cat:
				return catButton;
			case InvestmentTab.Endorsements:
				return endorsementButton;
			default:
				return shopButton;
		}
	}

	private void UpdateTabButtons()
	{
		staffTableButton.gameObject.SetActive(IsTabUnlocked(InvestmentTab.Staff));
		catButton.gameObject.SetActive(IsTabUnlocked(InvestmentTab.Cat));
		endorsementButton.gameObject.SetActive(IsTabUnlocked(InvestmentTab.Endorsements));
		shopButton.gameObject.SetActive(IsTabUnlocked(InvestmentTab.Shop));
	}

	private void SelectButton(Button selected)
	{
		Button[] buttons = { staffTableButton, catButton, endorsementButton, shopButton };
		for (int i = 0; i < buttons.Length; i++) {
			if (buttons[i].image != null) {
				buttons[i].image.sprite = buttons[i] == selected ? selectedTabSprite : unselectedTabSprite;
			}
		}
	}

	/// <summary>
	/// Perks on sale, and the packages for the shop's "Packages" section. Bundles have their own
	/// rows (HybridTableviewController lists them) and customization packages are sold in the cat
	/// customization screen.
	/// </summary>
	private void LoadShopLists()
	{
		List<Perk> perks = new List<Perk>();
		List<Perk> allPerks = Singleton<PerkManager>.instance.Perks();
		for (int i = 0; i < allPerks.Count; i++) {
			if (allPerks[i].IsAvailable()) {
				perks.Add(allPerks[i]);
			}
		}
		tableController.perks = perks;

		List<Package> packages = new List<Package>();
		List<Package> allPackages = Singleton<InventoryManager>.instance.Packages();
		for (int i = 0; i < allPackages.Count; i++) {
			Package package = allPackages[i];
			if (package.Category != "bundle" && package.Category != "customization") {
				packages.Add(package);
			}
		}
		packages.Sort();
		tableController.packages = packages;
	}
}
