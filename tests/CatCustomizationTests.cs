// The cat - picked, named and given a slogan on a first start (SelectCatWidget), renamed on the Cat screen
// (CatCustomizationWidget), and dressed from Data/customizations.csv (CustomizationManager): prices, locks, unlocks by
// achievement, purchases with gems, event points or real money (refused unpaid), one accessory a category, the stage
// cat wearing it, accessory boosts, new-item badges and the public profile the backend keeps.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class CatCustomizationTests
{
	const CatAccessory.AccessoryCategory Skin = CatAccessory.AccessoryCategory.Skin, Head = CatAccessory.AccessoryCategory.Head;

	static CatAccessory Accessory(string identifier) { return CustomizationManager.instance.accessories[identifier]; }

	static CatAccessory Worn(CatAccessory.AccessoryCategory category)
	{
		CatAccessory worn;
		CustomizationManager.instance.equippedAccessories.TryGetValue(category, out worn);
		return worn;
	}

	// What the cat on the stage shows: its skin, or the attachment in a slot ("" when empty).
	static string Stage(string slot = null)
	{
		Spine.Skeleton skeleton = GameController.instance.cat.skeleton.Skeleton;
		if (slot == null)
			return skeleton.Skin.Name;
		Spine.Attachment shown = skeleton.FindSlot(slot).Attachment;
		return shown == null ? "" : shown.Name;
	}

	// The public profile as the backend stand-in keeps it.
	static JsonNode Profile(GameBoot game)
	{
		JsonNode store = JsonNode.Parse(File.ReadAllText(Path.Combine(game.Folder, "playfab.json")));
		JsonNode player = store["players"].AsObject().Single(p => p.Value["data"]?["publicInfo"] != null).Value;
		return JsonNode.Parse((string)player["data"]["publicInfo"]["value"]);
	}

	static CatCustomizationWidget Widget() { return GameController.instance.catCustomizationWidget; }

	static CatCustomCell Cell(string identifier)
	{
		return Widget().cells.Values.SelectMany(c => c).Single(c => c.accessory != null && c.accessory.identifier == identifier);
	}

	// The Cat tab's first row opens the customization screen on the accessories (or the skins); a tab is then tapped.
	static void OpenCatScreen(GameBoot game, int tab = -1, bool skins = false)
	{
		game.Run("call BottomMenu.TabClicked Cat");
		game.Wait(0.5);
		CatCustomizationCell row = Object.FindObjectsOfType<CatCustomizationCell>().Single(c => c.gameObject.activeInHierarchy);
		if (skins)
			row.SkinsClicked();
		else
			row.AccessoriesClicked();
		game.Wait(0.5);
		if (tab >= 0)
			game.Run("call CatCustomizationWidget.TabClicked " + tab);
	}

	static bool[] TabBadges() { return Widget().tabBadges.Select(b => b.gameObject.activeSelf).ToArray(); }

	static string Dialog() { return Object.FindObjectsOfType<GenericDialog>().Select(d => d.label.text).LastOrDefault(); }

	[Fact]
	public void ANewPlayerPicksTheirCandidateWithANameASloganAndASkin()
	{
		using (GameBoot game = new GameBoot())
		{
			SelectCatWidget picker = GameController.instance.selectCatWidget;
			Assert.True(picker.gameObject.activeSelf);
			Assert.Equal("Bailey", picker.nameInput.text);

			game.Run("call SelectCatWidget.RandomNameClicked");
			Assert.NotEqual("Bailey", GameManager.instance.catName);
			Assert.Equal(GameManager.instance.catName, picker.nameInput.text);
			game.Run("set SelectCatWidget.nameInput.text Whiskers");
			game.Run("call SelectCatWidget.NameEditingFinished");
			// An emptied name field keeps the name.
			game.Run("set SelectCatWidget.nameInput.text \"\"");
			game.Run("call SelectCatWidget.NameEditingFinished");
			Assert.Equal("Whiskers", picker.nameInput.text);
			game.Run("set SelectCatWidget.sloganInput.text \"Nine lives for the people\"");
			game.Run("call SelectCatWidget.SloganEditingFinished");
			Assert.Equal("Nine lives for the people", GameManager.instance.catSlogan);

			// The two free skins: the arrows step through them.
			Assert.Equal("short-white", picker.selectedCat.skeleton.Skeleton.Skin.Name);
			game.Run("call SelectCatWidget.RightButtonClicked");
			Assert.Equal(Accessory("short-orange"), Worn(Skin));
			Assert.Equal("short-orange", picker.selectedCat.skeleton.Skeleton.Skin.Name);

			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(2);
			Assert.False(picker.gameObject.activeSelf);
			Assert.Contains("GuideManager Step Started: 1 - UnlockUpgrades", game.Log);
			Assert.Equal("short-orange", Stage());
			JsonNode profile = Profile(game);
			Assert.Equal("Whiskers", (string)profile["name"]);
			Assert.Equal("Nine lives for the people", (string)profile["slogan"]);
			Assert.Equal("Concerned Citizen", (string)profile["office"]);
			Assert.Equal("short-orange", (string)profile["skin"]);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TheCatScreenRenamesTheCandidateAndSendsTheProfileOnClose()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			OpenCatScreen(game, 1);
			CatCustomizationWidget widget = Widget();
			Assert.Equal("Bailey", widget.nameText.text);
			widget.editNameButton.onClick.Invoke();
			Assert.True(widget.editNamePopup.gameObject.activeSelf);
			Assert.Equal("Bailey", widget.nameInput.text);
			game.Run("set CatCustomizationWidget.nameInput.text \"\"");
			game.Run("set CatCustomizationWidget.sloganInput.text \"Fish in every bowl\"");
			widget.editSaveButton.onClick.Invoke();
			Assert.False(widget.editNamePopup.gameObject.activeSelf);
			Assert.Equal("Bailey", widget.nameText.text);
			Assert.Equal("Fish in every bowl", widget.sloganText.text);

			// Rude words come out as meows; a cancelled edit changes nothing.
			widget.editNameButton.onClick.Invoke();
			game.Run("set CatCustomizationWidget.nameInput.text Shitzu");
			widget.editSaveButton.onClick.Invoke();
			Assert.Equal("meowzu", GameManager.instance.catName);
			widget.editNameButton.onClick.Invoke();
			game.Run("set CatCustomizationWidget.nameInput.text Rex");
			widget.editCancelButton.onClick.Invoke();
			Assert.Equal("meowzu", widget.nameText.text);

			game.Run("key Escape");
			game.Wait(1);
			Assert.False(widget.gameObject.activeSelf);
			JsonNode profile = Profile(game);
			Assert.Equal("meowzu", (string)profile["name"]);
			Assert.Equal("Fish in every bowl", (string)profile["slogan"]);
			Assert.Equal("short-white", (string)profile["skin"]);
		}
	}

	[Fact]
	public void AccessoriesShowPriceAndLockAreBoughtAndTheStageCatWearsThem()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			InventoryManager.instance.ChangeInventory("coin", 10);
			game.Do(() => TaskManager.instance.PurchaseMultiplePassiveUpgrades(TaskManager.instance.GetPassiveTaskByName("intern"), 1));
			OpenCatScreen(game);
			// The first opening shows the first accessory tab, with the skin tab hidden.
			Assert.False(Widget().contentPanes[0].gameObject.activeSelf);
			Assert.True(Widget().contentPanes[1].gameObject.activeSelf);
			Assert.False(Widget().tabButtons[0].gameObject.activeSelf);
			CatCustomCell cap = Cell("campaign-cap"), topHat = Cell("top-hat"), crown = Cell("crown"), party = Cell("party-hat");
			Assert.False(cap.purchaseButton.gameObject.activeSelf);
			Assert.Equal("25", topHat.costLabel.text);
			Assert.Same(IconLabel.GEM_SPRITE, topHat.costIcon.sprite);
			Assert.Equal("100", crown.costLabel.text);
			Assert.Same(IconLabel.EVENT_POINT_SPRITE, crown.costIcon.sprite);
			Assert.True(party.lockIcon.enabled);
			Assert.False(party.purchaseButton.gameObject.activeSelf);
			Assert.Equal("Win your first election", party.costLabel.text);

			// Short of gems, the gem packs are offered and nothing is bought; with them, the hat is bought and worn.
			Press(topHat.purchaseButton);
			game.Wait(0.5);
			Assert.Single(Object.FindObjectsOfType<BackedPurchaseDialog>());
			Assert.False(Accessory("top-hat").owned);
			InventoryManager.instance.ChangeInventory("gem", 30);
			Press(topHat.purchaseButton);
			Assert.Equal(5, Item("gem"));
			Assert.Equal(Accessory("top-hat"), Worn(Head));
			Assert.Equal("top-hat", Stage("hat"));

			// Event points buy the crown, whose +10% votes from all staff starts.
			InventoryManager.instance.ChangeInventory("event_point", 60);
			Press(crown.purchaseButton);
			Assert.False(Accessory("crown").owned);
			double vps = TaskManager.instance.CurrencyPerSecond(true, true, "votes");
			InventoryManager.instance.ChangeInventory("event_point", 40);
			Press(crown.purchaseButton);
			Assert.Equal(0, Item("event_point"));
			Assert.Equal("crown", Stage("hat"));
			Assert.Single(BoostManager.instance.runningIndefiniteBoosts, b => b.identifier == "accessory-crown");
			Assert.True(TaskManager.instance.CurrencyPerSecond(true, true, "votes") > vps * 1.05);

			// One item a category: a face goes on with the hat, another hat replaces it, "None" takes it off.
			game.Run("call CatCustomizationWidget.TabClicked 2");
			InventoryManager.instance.ChangeInventory("gem", 25);
			Press(Cell("monocle").purchaseButton);
			Assert.Equal("monocle", Stage("face"));
			Assert.Equal("crown", Stage("hat"));
			game.Run("call CatCustomizationWidget.TabClicked 1");
			Press(cap.equipButton);
			Assert.Equal("campaign-cap", Stage("hat"));
			Press(party.equipButton);
			Assert.Equal("campaign-cap", Stage("hat"));
			Press(Widget().cells[Head][0].equipButton);
			Assert.Null(Worn(Head));
			Assert.Equal("", Stage("hat"));
			Assert.Equal("monocle", Stage("face"));

			// The real-money skin goes to the store, which refuses it unpaid.
			game.Run("call CatCustomizationWidget.TabClicked 0");
			CatCustomCell king = Cell("celebrity-king");
			Press(king.purchaseButton);
			game.Wait(0.5);
			Assert.Contains("[Store] purchase of customization.celebrity-king: not paid", game.Log);
			Assert.Equal("There was an error with your purchase. Please try again or contact customer support.", Dialog());
			Assert.False(Accessory("celebrity-king").owned);
			Assert.True(king.purchaseButton.interactable);

			game.Run("call CatCustomizationWidget.CloseClicked");
			game.Wait(1);
			JsonNode profile = Profile(game);
			Assert.Equal("none", (string)profile["head"]);
			Assert.Equal("monocle", (string)profile["face"]);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// An achievement unlocks its accessory within a second, with its boost and a "new" badge on its tab and cell that
	// the first look clears.
	[Fact]
	public void LockedAccessoriesUnlockByTheirAchievementWithANewBadge()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			// The first retirement.
			AchievementManager.instance.UpdateRecord("num_prestige", 1);
			game.Wait(1.5);
			Assert.True(Accessory("mustache").owned);
			Assert.False(Accessory("party-hat").owned);
			Assert.Single(BoostManager.instance.runningIndefiniteBoosts, b => b.identifier == "accessory-mustache");

			OpenCatScreen(game);
			Assert.Equal(new[] { false, false, true, false, false }, TabBadges());
			game.Run("call CatCustomizationWidget.TabClicked 2");
			Assert.True(Cell("mustache").badge.gameObject.activeSelf);
			Assert.False(Cell("monocle").badge.gameObject.activeSelf);
			Assert.False(Cell("mustache").lockIcon.enabled);
			game.Run("call CatCustomizationWidget.TabClicked 3");
			Assert.Equal(new bool[5], TabBadges());
			game.Run("call CatCustomizationWidget.TabClicked 2");
			Assert.False(Cell("mustache").badge.gameObject.activeSelf);

			// The first election won unlocks the party hat, new on the Head tab the screen opens on next time.
			game.Run("call CatCustomizationWidget.CloseClicked");
			AchievementManager.instance.UpdateRecord("num_won_elections", 1);
			game.Wait(1.5);
			OpenCatScreen(game);
			Assert.Equal(new[] { false, true, false, false, false }, TabBadges());
			Assert.True(Cell("party-hat").badge.gameObject.activeSelf);
			Assert.False(Cell("party-hat").lockIcon.enabled);
			Press(Cell("party-hat").equipButton);
			Assert.Equal("party-hat", Stage("hat"));
		}
	}

	// Paid, the celebrity skin is worn alone and refuses accessories; an unread skin's badge does not wipe the badges
	// of other tabs when the game starts again, and what was bought and worn comes back.
	[Fact]
	public void APaidCelebritySkinIsWornAloneAndEveryBadgeSurvivesARestart()
	{
		GameBoot game = new GameBoot();
		string folder = game.Folder;
		try
		{
			game.Run("call SelectCatWidget.StartClicked");
			OpenCatScreen(game, 1);
			InventoryManager.instance.ChangeInventory("gem", 25);
			Press(Cell("top-hat").purchaseButton);
			game.Run("call CatCustomizationWidget.TabClicked 0");
			StandInStore.SetNextPurchasePaid("customization.celebrity-king");
			Press(Cell("celebrity-king").purchaseButton);
			game.Wait(0.5);
			Assert.True(Accessory("celebrity-king").owned);
			Assert.Equal(new[] { Skin }, CustomizationManager.instance.equippedAccessories.Keys);
			Assert.Equal("celebrity-king", Stage());
			Assert.Equal("", Stage("hat"));
			Assert.Single(BoostManager.instance.runningIndefiniteBoosts, b => b.identifier == "accessory-celebrity-king");

			game.Run("call CatCustomizationWidget.TabClicked 1");
			Press(Cell("top-hat").equipButton);
			Assert.Equal("Sorry! Celebrity cats cannot have accessories equipped.", Dialog());
			Assert.Null(Worn(Head));
			game.Run("call CatCustomizationWidget.CloseClicked");
			AchievementManager.instance.UpdateRecord("num_won_elections", 1);
			game.Wait(1.5);
			game.Run("quit");
		}
		finally
		{
			game.Dispose(true);
		}
		using (game = new GameBoot(folder))
		{
			Assert.True(Accessory("top-hat").owned);
			Assert.Equal(Accessory("celebrity-king"), Worn(Skin));
			Assert.Equal("celebrity-king", Stage());
			Assert.Single(BoostManager.instance.runningIndefiniteBoosts, b => b.identifier == "accessory-celebrity-king");
			Assert.Equal(1, CustomizationManager.instance.NumberOfUnlockedAccessoriesInCategory(Skin));
			Assert.Equal(1, CustomizationManager.instance.NumberOfUnlockedAccessoriesInCategory(Head));
			OpenCatScreen(game, -1, true);
			Assert.Equal(new[] { false, true, false, false, false }, TabBadges());

			// An outfit naming a hat gone from the catalogue goes on without it, the default skin on the stage cat.
			CustomizationManager.instance.SetEquippedAccessories(new System.Collections.Generic.Dictionary<CatAccessory.AccessoryCategory, string> { { Head, "retired-hat" } });
			Assert.Null(Worn(Head));
			Assert.Equal("short-white", Stage());
		}
	}
}
