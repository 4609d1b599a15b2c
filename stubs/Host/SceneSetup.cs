// The stand-in host's scene set-up: the builders of the game's scenes, the prefab templates Resources.Load gives,
// the fields whose blank objects start inactive (what the code shows with SetActive(true), and prefabs it
// instantiates) or stay empty, and what the real scene's objects hold beyond blanks (components the code gets from
// them, containers, lists it reads by index).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class SceneSetup
{
	// Resources path of each prefab the game loads, and the game component its template carries.
	static readonly string[,] Prefabs =
	{
		{ "Prefabs/ClickImage", "ClickIcon" },
		{ "Prefabs/NumericFeedbackText", "NumericFeedback" },
		{ "Prefabs/GuideFinger", "GuideFinger" },
		{ "Prefabs/ButtonTwinkle", "" },
		{ "Prefabs/BundleDialog", "BundleDialog" },
		{ "Prefabs/AppRatingDialog", "AppRatingDialog" },
		{ "Prefabs/BackedPurchaseDialog", "BackedPurchaseDialog" },
		{ "Prefabs/PremiumSpeedupDialog", "PremiumSpeedupDialog" },
		{ "Prefabs/EventBalloon", "EventBalloon" },
		// The staff scenes named by the image column of Data/tasks.csv.
		{ "Prefabs/Staff/intern", "InvestmentScene" },
		{ "Prefabs/Staff/phone_banker", "InvestmentScene" },
		{ "Prefabs/Staff/canvasser", "InvestmentScene" },
		{ "Prefabs/Staff/treasurer", "InvestmentScene" },
		{ "Prefabs/Staff/speechwriter", "InvestmentScene" },
		{ "Prefabs/Staff/pollster", "InvestmentScene" },
		{ "Prefabs/Staff/super_pac", "InvestmentScene" },
	};

	static readonly string[] StartInactive =
	{
		"AbilityButton.inUseBar", "AbilityButton.rechargeTimer", "AbilityButton.rechargingOverlay", "AbilityCell.actionLabel",
		"AchievementList.achievementCellPrefab", "GameController.basicTapEmitterPrefab", "GameController.specialTapEmitterPrefab", "ActiveScene.abilityActivePyro", "ActiveScene.audienceMemberPrefab",
		"ActiveScene.electionArea", "ActiveScene.fireworkPrefab", "ActiveScene.onFirePyroBack", "ActiveScene.onFirePyroFront",
		"ActiveScene.podium", "ActiveScene.primaryBackgroundLights", "ActiveScene.runningMate", "ActiveScene.secondaryBackgroundLights",
		"BottomMenu.menuPanel", "CatCustomCell.purchaseButton", "CatCustomizationWidget.customCellPrefab",
		"CatCustomizationWidget.editNamePopup", "DailyRewardsDialog.cellPrefab", "DailyRewardsDialog.largeCellPrefab",
		"ElectionButton.particles", "ElectionFeedbackWidget.extraLabel", "FriendDialog.FBInfoPanel", "FriendDialog.friendChatBubbleThemPrefab",
		"FriendDialog.friendChatBubbleYouPrefab", "FriendList.friendButtonCellPrefab", "FriendList.friendCodeDialog",
		"FriendList.friendDialog", "FriendList.friendListCellPrefab", "FriendList.separatorCellPrefab", "FriendList.shareFriendCodeDialog",
		"FriendListCell.FBInfoPanel", "FriendListCell.acceptButton", "FriendListCell.boostButton", "FriendListCell.rejectButton",
		"FriendListCell.supportingImage", "GameController.achievementList", "GameController.balloonDialog",
		"GameController.dailyRewardsButton", "GameController.dailyRewardsDialog", "GameController.debugMenu", "GameController.electionTimeLabel",
		"GameController.endorsementInfoDialogPrefab", "GameController.friendListButton", "GameController.friendsList",
		"GameController.genericDialogPrefab", "GameController.idlePrefab", "GameController.investmentDetailDialog",
		"GameController.catCustomizationWidget", "GameController.joinEventDialog", "GameController.messageSupportersDialog", "GameController.selectCatWidget", "GameController.liveEventsDialog",
		"GameController.messageDialog", "GameController.newEndorsementDialogPreb", "GameController.newPositionDialog",
		"GameController.newPromotionDialogPrefab", "GameController.politicalSpotIcon", "GameController.presentPrefab",
		"GameController.prestigePrefab", "GameController.retirementAnimationDialog", "GameController.spinnerDialog",
		"GameController.staffPromotionDialog", "GameController.startElectionButton", "GenericDialog.characterContainer",
		"HybridTableviewController.abilityCellPrefab", "HybridTableviewController.activeCellPrefab",
		"HybridTableviewController.bannerCellPrefab", "HybridTableviewController.buyEndorsementCellPrefab",
		"HybridTableviewController.customizationCellPrefab", "HybridTableviewController.endorsementCellPrefab",
		"HybridTableviewController.investmentCellPrefab", "HybridTableviewController.newPromotionCell", "HybridTableviewController.offerwallCellPrefab",
		"HybridTableviewController.packageCellPrefab", "HybridTableviewController.perkCellPrefab", "HybridTableviewController.promotionMainCell",
		"HybridTableviewController.retireCellPrefab", "HybridTableviewController.socialOfferCellPrefab", "IdleCurrencyPopup.sparkleEmitter",
		"InvestmentCell.buyBonusVoteIcon", "InvestmentCell.cooldownProgressBarContainer", "InvestmentCell.progressContainer",
		"InvestmentCell.thresholdHitContainer", "InvestmentDetailDialog.tierCellPrefab", "InvestmentScene.characterPrefab",
		"JoinLiveEventDialog.tierCellPrefab", "LiveEventDialog.collectPanel", "LiveEventDialog.tableview",
		"LiveEventDialog.tierCellPrefab", "LiveEventsButton.button", "LoadingScreen.curtainTransform", "LoadingScreen.dialog",
		"LoadingScreen.errorPanel", "LocaleProgressWidget.localeCount", "NewPromotionDialog.fireworkPrefab",
		"NewPromotionDialog.tierUpLabel", "NewPromotionDialog.twinkleEmitter", "OpponentCarouselCell.starImage",
		"PassiveTaskTableViewController.cellPrefab", "PoliticalSpotDialog.secondaryPanel", "PollWidget.catContainer",
		"PollWidget.dogContainer", "PollWidget.pollingBarContainer", "ProgressWidget.cellPrefab", "SettingsMenu.debugMenu",
		"SettingsMenu.restorePurchasesButton", "SpinnerDialog.fireworksLayer", "SpinnerDialog.slotSlice",
		"SpinnerDialog.twinkleEmitter", "SpinnerDialog.wheel", "StaffPromotionCell.staffScene", "StaffPromotionDialog.detailContainer",
		"StaffPromotionDialog.detailStaffScene", "StaffPromotionDialog.staffCellPrefab", "StaffPromotionDialog.tapForDetailsLabel",
		"StarterPackButton.bundleDialogPrefab", "GameController.liveEventsButton",	};

	// Fields the real scene leaves empty because the code finds or loads the object itself.
	static readonly string[] LeftEmpty =
	{
		"GuideManager.Finger", "GuideManager.Twinkle", "LocaleProgressWidget.activeScene",
		// The poll widget's locale bar is the controller's one (linked in BuildCatClicker).
		"PollWidget.localeWidget",
		// An epic text zooms the Text it sits on (found in Start).
		"EpicText.epicText",
		// A staff scene's rectTransform is its own (set in Register).
		"InvestmentScene.rectTransform",
	};

	// What the real scene's objects carry that the code gets from them: "Type.field" is the object made for that
	// field, "Type" every object with that component; the part is a component on it ("CanvasGroup") or on a child
	// ("Text/Text").
	static readonly string[,] Carries =
	{
		{ "ActiveScene.cameoStageLeft", "CanvasGroup" },
		{ "ActiveSkillCell.skillUpgradeButton", "Image" },
		{ "AchievementCell.rewardButton", "Image" },
		{ "DailyRewardsDialog", "CanvasGroup" },
		{ "ElectionFeedbackWidget.catName", "EpicText" },
		{ "ElectionFeedbackWidget.electionLabel", "EpicText" },
		{ "ElectionFeedbackWidget.extraLabel", "EpicText" },
		{ "ElectionFeedbackWidget.opponentName", "EpicText" },
		{ "ElectionFeedbackWidget.wonLabel", "EpicText" },
		{ "NewPositionDialog.positionLabel", "EpicText" },
		{ "AudienceMember.spineContainer", "skeleton/SkeletonGraphic" },
		{ "GameController.basicTapEmitterPrefab", "ParticleSystem" },
		{ "GameController.confettiEmitter", "confetti/ParticleSystem" },
		{ "GameController.specialTapEmitterPrefab", "ParticleSystem" },
		{ "InvestmentCell.buyPanel", "Image" },
		{ "InvestmentCell.payoutContainer", "CanvasGroup" },
		{ "InvestmentCell.thresholdHitContainer", "CanvasGroup" },
		{ "NewsFeed", "Text" },
		{ "AbilityButton", "CanvasGroup" },
		{ "PrestigeDialog", "CanvasRenderer" },
		{ "PrestigeDialog.messageLabel", "LayoutElement" },
		{ "SceneCharacter", "skeleton/SkeletonGraphic" },
		// The political spot wheel: slices (an image with a label) copied from a template, blur copies of the wheel
		// faded through their CanvasGroup, and the twinkles of a 3x or 4x win.
		{ "SpinnerDialog.slotSlice", "Image" },
		{ "SpinnerDialog.slotSlice", "Text/Text" },
		{ "SpinnerDialog.wheel", "CanvasGroup" },
		{ "SpinnerDialog.twinkleEmitter", "ParticleSystem" },
		// Buttons and badges whose label the code sets through GetComponentInChildren<Text>().
		{ "AchievementButton.badge", "Text/Text" },
		{ "AchievementCell.premiumBonus", "Text/Text" },
		{ "AppRatingDialog.AcceptButton", "Text/Text" },
		{ "FriendList.facebookButton", "Text/Text" },
		{ "JoinLiveEventDialog.joinButton", "Text/Text" },
		// An icon label sizes its icon through the icon's LayoutElement.
		{ "IconLabel.icon", "LayoutElement" },
		{ "FriendListCell.boostButton", "Text/Text" },
		// The Support/Collect All row is a button with a label.
		{ "FriendButtonCell", "Button" },
		{ "FriendButtonCell", "Text/Text" },
		{ "AppRatingDialog.RejectButton", "Text/Text" },
		{ "IdleCurrencyPopup.doubleButton", "Text/Text" },
		{ "LoadingScreen.acceptButton", "Text/Text" },
		{ "LoadingScreen.updateButton", "Text/Text" },
		{ "MessageSupportersDialog.actionButton", "Text/Text" },
		{ "PoliticalSpotDialog.actionButton", "Text/Text" },
		{ "SpinnerDialog.actionButton", "Text/Text" },
		{ "SettingsButton.badge", "Text/Text" },
		{ "SettingsMenu.clearSaveButton", "Text/Text" },
		{ "SettingsMenu.contactBadge", "Text/Text" },
		{ "SettingsMenu.syncButton", "Text/Text" },
		{ "MainViewController.upgradeButton", "Text/Text" },
		// The debug menu's time field, which its Warp button hands to SettingsMenu.WarpPressed.
		{ "SettingsMenu.debugMenu", "InputField/InputField" },
	};

	// Objects the code reaches through their parent (shows, hides or turns it, or reads a component up the chain): in
	// the scene each sits in a container of its own, "name" or "name/Type" carrying that component.
	static readonly string[,] Contained =
	{
		{ "ActiveScene.sun", "sunPivot" },
		{ "GameController.gemWidget", "gemPanel" },
		{ "GameController.prestigeTokenWidget", "prestigeTokenPanel" },
		{ "LocaleProgressWidget.localeProgressBar", "progressBarBack/Image" },
		// The retire prompt's message shares its panel with the breakdown, which it hides below the minimum.
		{ "PrestigeDialog.messageLabel", "messagePanel" },
	};

	// Lists the code reads by fixed indices or picks from at random, with as many items as the scene holds: blank
	// children carrying the element type (blank assets for sprites), or copies of the value given (an array gives one
	// item each).
	static readonly object[,] Lists =
	{
		// Five sky images crossfade over the day's eight segments (mirrored after the fifth), with a colour each.
		{ "ActiveScene.skyImages", 5, null },
		{ "ActiveScene.backgroundColors", 5, Color.white },
		{ "ActiveScene.primaryCloudColors", 5, Color.white },
		{ "ActiveScene.secondaryCloudColors", 5, Color.white },
		{ "ActiveScene.fireworkColors", 1, Color.white },
		{ "ActiveScene.transferableLayersElection", 5, null },
		{ "ActiveScene.transferableLayersRally", 5, null },
		{ "InvestmentScene.characterLayers", 1, null },
		// The retire prompt's three rows: political progress, elections won, total.
		{ "PrestigeDialog.prestigeBreakdownLabels", 3, null },
		{ "PrestigeDialog.prestigeTotalLabels", 3, null },
		{ "SceneCharacter.idleAnimationNames", 1, "Idle" },
		// The political spot's banners and wheel slices: one sprite each for 2x, 3x and 4x.
		{ "SpinnerIcon.bannerSprites", 3, null },
		{ "SpinnerDialog.slotImages", 3, null },
		// The six bubbles and TVs of the older political spot dialogs.
		{ "MessageSupportersDialog.bubbles", 6, null },
		{ "PoliticalSpotDialog.cells", 6, null },
		// The customization screen's tabs, one a category: a grid, a tab button, its icons and its badge each.
		{ "CatCustomizationWidget.categories", 5, new[] { "Skin", "Head", "Face", "Neck", "Back" } },
		{ "CatCustomizationWidget.contentPanes", 5, null },
		{ "CatCustomizationWidget.tabButtons", 5, null },
		{ "CatCustomizationWidget.tabIcons", 5, null },
		{ "CatCustomizationWidget.tabSelectedIcons", 5, null },
		{ "CatCustomizationWidget.tabBadges", 5, null },
		// The live event screen: the podium (a rank sprite each for 1st to 3rd), the player and the neighbours on each
		// side; a reward tier shows up to two rewards.
		{ "LiveEventDialog.topPlayers", 3, null },
		{ "LiveEventTopPlayer.rankSprites", 3, null },
		{ "LiveEventDialog.players", 3, null },
		{ "LiveEventTierCell.rewardLabels", 2, null },
	};

	public static void Register()
	{
		foreach (string field in StartInactive)
			Player.StartInactive(field);
		foreach (string field in LeftEmpty)
			Player.LeaveEmpty(field);
		for (int i = 0; i < Carries.GetLength(0); i++)
		{
			string part = Carries[i, 1];
			Player.RegisterContent(Carries[i, 0], go => Carry(go, part));
		}
		for (int i = 0; i < Contained.GetLength(0); i++)
		{
			string container = Contained[i, 1];
			Player.RegisterContent(Contained[i, 0], go => InContainer(go, container));
		}
		for (int i = 0; i < Lists.GetLength(0); i++)
		{
			string[] typeAndField = ((string)Lists[i, 0]).Split('.');
			int count = (int)Lists[i, 1];
			object value = Lists[i, 2];
			Player.RegisterContent(typeAndField[0], go => FillList(go.GetComponent(GameType(typeAndField[0])), typeAndField[1], count, value));
		}
		// The customization screen shows one category's grid at a time; in the scene, the first.
		Player.RegisterContent("CatCustomizationWidget", go =>
		{
			List<GridLayoutGroup> panes = go.GetComponent<CatCustomizationWidget>().contentPanes;
			for (int i = 1; i < panes.Count; i++)
				panes[i].gameObject.SetActive(false);
		});
		// A political spot bubble or TV carries the name of the campaign it runs: here its object's name.
		Player.RegisterContent("MessageSupporterBubble", go => go.GetComponent<MessageSupporterBubble>().displayName = go.name);
		Player.RegisterContent("PoliticalSpotCell", go => go.GetComponent<PoliticalSpotCell>().displayName = go.name);
		// Each supporter bubble's button picks that bubble.
		Player.RegisterContent("MessageSupportersDialog", WireBubbles);
		// The staff dialog's cells sit in a scroll view's viewport.
		Player.RegisterContent("StaffPromotionDialog.cellContainer", InScrollView);
		Player.RegisterContent("InvestmentScene", go => go.GetComponent<InvestmentScene>().rectTransform = (RectTransform)go.transform);
		// The stage fills the canvas (the audience grid is laid out across it).
		Player.RegisterContent("GameController.activeScene", go => Stretch((RectTransform)go.transform));
		for (int i = 0; i < Prefabs.GetLength(0); i++)
			Player.RegisterPrefab(Prefabs[i, 0], Template(Prefabs[i, 0], Prefabs[i, 1]));
		Player.RegisterScene("LoadingScene", BuildLoadingScene);
		Player.RegisterScene("CatClicker", BuildCatClicker);
		Player.RegisterScene("ClearScene", BuildClearScene);
	}

	// An inactive object named after the path's last part, with the component if the game has it.
	static GameObject Template(string path, string componentType)
	{
		GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
		go.SetActive(false);
		Type type = GameType(componentType);
		if (type != null)
			go.AddComponent(type);
		return go;
	}

	// The loading canvas: its camera carries the scene's audio listener, and the splash code reads nine images.
	static void BuildLoadingScene()
	{
		GameObject root = new GameObject("LoadingScreen");
		Canvas canvas = root.AddComponent<Canvas>();
		FillList(root.AddComponent<LoadingScreen>(), "splashImages", 9, null);
		if (canvas.worldCamera != null && canvas.worldCamera.GetComponent<AudioListener>() == null)
			canvas.worldCamera.gameObject.AddComponent<AudioListener>();
	}

	// The main scene: the game's canvas fills the screen, and the scene objects hang below its controller.
	static void BuildCatClicker()
	{
		GameObject root = new GameObject("GameController");
		((RectTransform)root.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
		GameController controller = root.AddComponent<GameController>();
		Stretch(controller.canvas.transform as RectTransform);
		// One locale bar in the scene: the poll widget switches the bar the controller updates.
		controller.pollWidget.localeWidget = controller.localeProgressWidget;
		new GameObject("SettingsButton").AddComponent<SettingsButton>();
		new GameObject("AchievementButton").AddComponent<AchievementButton>();
		// The ability bar: a button for each ability the game loaded from Data/abilities.csv, bound by its identifier.
		foreach (Ability ability in AbilityManager.instance.abilities)
			new GameObject("AbilityButton-" + ability.identifier).AddComponent<AbilityButton>().abilityIdentifier = ability.identifier;
		// The starter pack offer sits on the controller's starterPackButton and hides while the live events button
		// (hidden until an event shows it) is up.
		controller.starterPackButton.gameObject.AddComponent<StarterPackButton>().liveEventsButton = controller.liveEventsButton.gameObject;
		// The live events button sits in a panel that carries its LiveEventsButton (which shows and hides it).
		Button events = controller.liveEventsButton;
		GameObject panel = new GameObject("liveEventsPanel");
		panel.transform.SetParent(events.transform.parent, false);
		events.transform.SetParent(panel.transform, false);
		panel.AddComponent<LiveEventsButton>().button = events;
	}

	static void WireBubbles(GameObject go)
	{
		MessageSupportersDialog dialog = go.GetComponent<MessageSupportersDialog>();
		foreach (MessageSupporterBubble bubble in dialog.bubbles)
			bubble.button.onClick.AddListener(() => dialog.SpotClicked(bubble));
	}

	static void Stretch(RectTransform rect)
	{
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.sizeDelta = Vector2.zero;
	}

	static void BuildClearScene()
	{
		new GameObject("ClearScene").AddComponent<ClearScene>();
	}

	// Fills an empty list or array field with that many copies of the value, or else blank children carrying its
	// element type.
	static void FillList(Component owner, string fieldName, int count, object value)
	{
		FieldInfo field = owner == null ? null : owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (field == null || (field.GetValue(owner) as IList ?? new object[0]).Count > 0)
			return;
		Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
		IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
		for (int i = 0; i < count; i++)
		{
			if (value != null)
			{
				object item = value is Array ? ((Array)value).GetValue(i) : value;
				items.Add(element.IsEnum && item is string ? Enum.Parse(element, (string)item) : item);
				continue;
			}
			if (element != typeof(GameObject) && !typeof(Component).IsAssignableFrom(element))
			{
				items.Add(Activator.CreateInstance(element));
				continue;
			}
			GameObject go = new GameObject(fieldName + i);
			go.transform.SetParent(owner.transform, false);
			items.Add(element == typeof(GameObject) ? (object)go : typeof(Transform).IsAssignableFrom(element) ? go.transform : go.AddComponent(element));
		}
		if (field.FieldType.IsArray)
		{
			Array array = Array.CreateInstance(element, count);
			items.CopyTo(array, 0);
			field.SetValue(owner, array);
		}
		else
			field.SetValue(owner, items);
	}

	// Adds the part: "Type" on the object, "child/Type" on a new child of that name.
	static void Carry(GameObject go, string part)
	{
		int slash = part.IndexOf('/');
		if (slash >= 0)
		{
			GameObject child = new GameObject(part.Substring(0, slash));
			child.transform.SetParent(go.transform, false);
			go = child;
		}
		Type type = FindType(part.Substring(slash + 1));
		if (go.GetComponent(type) == null)
			go.AddComponent(type);
	}

	// Puts the object into a new container ("name" or "name/Type") where it was.
	static void InContainer(GameObject go, string container)
	{
		string[] parts = container.Split('/');
		GameObject box = new GameObject(parts[0]);
		box.transform.SetParent(go.transform.parent, false);
		if (parts.Length > 1)
			box.AddComponent(FindType(parts[1]));
		go.transform.SetParent(box.transform, false);
	}

	// Puts the object in a scroll view's viewport, as the view's content.
	static void InScrollView(GameObject content)
	{
		GameObject view = new GameObject("scrollView");
		view.transform.SetParent(content.transform.parent, false);
		ScrollRect scroll = view.AddComponent<ScrollRect>();
		Object.Destroy(scroll.content.gameObject);
		content.transform.SetParent(scroll.viewport, false);
		scroll.content = (RectTransform)content.transform;
	}

	static readonly Assembly[] assemblies = { typeof(GameController).Assembly, typeof(Object).Assembly };
	static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

	// A type of the game (global namespace or full name).
	public static Type GameType(string name)
	{
		return string.IsNullOrEmpty(name) ? null : assemblies[0].GetType(name);
	}

	// A type of the game or of the stand-ins by full name, else by its own name (components first).
	public static Type FindType(string name)
	{
		Type found;
		if (types.TryGetValue(name, out found))
			return found;
		foreach (Assembly a in assemblies)
		{
			found = a.GetType(name);
			if (found != null)
				break;
		}
		for (int pass = 0; pass < 2 && found == null; pass++)
			foreach (Assembly a in assemblies)
			{
				foreach (Type t in a.GetTypes())
					if (t.Name == name && (pass == 1 || typeof(Component).IsAssignableFrom(t)))
					{
						found = t;
						break;
					}
				if (found != null)
					break;
			}
		types[name] = found;
		return found;
	}
}
