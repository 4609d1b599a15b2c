// The stand-in host's scene set-up: the builders of the game's scenes, the prefab templates Resources.Load gives,
// and the fields whose blank objects start inactive (what the code shows with SetActive(true), and prefabs it
// instantiates). Game types are found by name, so the host builds whatever part of the game compiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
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
	};

	static readonly string[] StartInactive =
	{
		"AbilityButton.inUseBar", "AbilityButton.rechargeTimer", "AbilityButton.rechargingOverlay", "AbilityCell.actionLabel",
		"AchievementList.achievementCellPrefab", "ActiveScene.abilityActivePyro", "ActiveScene.audienceMemberPrefab",
		"ActiveScene.electionArea", "ActiveScene.fireworkPrefab", "ActiveScene.onFirePyroBack", "ActiveScene.onFirePyroFront",
		"ActiveScene.podium", "ActiveScene.primaryBackgroundLights", "ActiveScene.runningMate", "ActiveScene.secondaryBackgroundLights",
		"BottomMenu.menuPanel", "CatCustomCell.purchaseButton", "CatCustomizationWidget.customCellPrefab",
		"CatCustomizationWidget.editNamePopup", "DailyRewardsDialog.cellPrefab", "DailyRewardsDialog.largeCellPrefab",
		"ElectionButton.particles", "ElectionFeedbackWidget.extraLabel", "FriendDialog.FBInfoPanel", "FriendDialog.friendChatBubbleThemPrefab",
		"FriendDialog.friendChatBubbleYouPrefab", "FriendList.friendButtonCellPrefab", "FriendList.friendCodeDialog",
		"FriendList.friendDialog", "FriendList.friendListCellPrefab", "FriendList.separatorCellPrefab", "FriendList.shareFriendCodeDialog",
		"FriendListCell.FBInfoPanel", "FriendListCell.acceptButton", "FriendListCell.boostButton", "FriendListCell.rejectButton",
		"FriendListCell.supportingImage", "GameController.achievementList", "GameController.balloonDialog",
		"GameController.dailyRewardsDialog", "GameController.debugMenu", "GameController.electionTimeLabel",
		"GameController.endorsementInfoDialogPrefab", "GameController.friendListButton", "GameController.friendsList",
		"GameController.genericDialogPrefab", "GameController.idlePrefab", "GameController.investmentDetailDialog",
		"GameController.joinEventDialog", "GameController.liveEventsDialog", "GameController.localeProgressWidget",
		"GameController.messageDialog", "GameController.newEndorsementDialogPreb", "GameController.newPositionDialog",
		"GameController.newPromotionDialogPrefab", "GameController.politicalSpotIcon", "GameController.presentPrefab",
		"GameController.prestigePrefab", "GameController.retirementAnimationDialog", "GameController.spinnerDialog",
		"GameController.staffPromotionDialog", "GameController.startElectionButton", "GenericDialog.characterContainer",
		"GuideManager.Finger", "GuideManager.Twinkle", "HybridTableviewController.abilityCellPrefab", "HybridTableviewController.activeCellPrefab",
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
		"StarterPackButton.bundleDialogPrefab",	};

	public static void Register()
	{
		foreach (string field in StartInactive)
			Player.StartInactive(field);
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
		Component screen = Add(root, "LoadingScreen");
		if (screen != null)
			foreach (Component image in FillList(screen, "splashImages", 9))
				if (image.GetComponent<CanvasRenderer>() == null)
					image.gameObject.AddComponent<CanvasRenderer>();
		if (canvas.worldCamera != null && canvas.worldCamera.GetComponent<AudioListener>() == null)
			canvas.worldCamera.gameObject.AddComponent<AudioListener>();
	}

	static void BuildCatClicker()
	{
		Add(new GameObject("GameController"), "GameController");
	}

	static void BuildClearScene()
	{
		Add(new GameObject("ClearScene"), "ClearScene");
	}

	static Component Add(GameObject go, string typeName)
	{
		Type type = GameType(typeName);
		if (type == null)
		{
			Debug.LogWarning("Host: the game has no component " + typeName + "; its scene object stays empty.");
			return null;
		}
		return go.AddComponent(type);
	}

	// Fills a list or array field with that many blank children carrying its element type; returns the components.
	static List<Component> FillList(Component owner, string fieldName, int count)
	{
		List<Component> made = new List<Component>();
		FieldInfo field = owner.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (field == null)
			return made;
		Type element = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType.GetGenericArguments()[0];
		IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
		for (int i = 0; i < count; i++)
		{
			GameObject go = new GameObject(fieldName + i);
			go.transform.SetParent(owner.transform, false);
			if (element == typeof(GameObject))
				items.Add(go);
			else
			{
				Component c = go.AddComponent(element);
				items.Add(c);
				made.Add(c);
			}
		}
		if (field.FieldType.IsArray)
		{
			Array array = Array.CreateInstance(element, count);
			items.CopyTo(array, 0);
			field.SetValue(owner, array);
		}
		else
			field.SetValue(owner, items);
		return made;
	}

	static Assembly game;
	static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

	// A type of the game (global namespace or full name), or null when it does not compile yet.
	public static Type GameType(string name)
	{
		if (string.IsNullOrEmpty(name))
			return null;
		if (game == null)
			game = Assembly.Load("Game");
		return game.GetType(name);
	}

	// A type of the game or of the stand-ins by full name, else by its own name (components first).
	public static Type FindType(string name)
	{
		Type found;
		if (types.TryGetValue(name, out found))
			return found;
		if (game == null)
			game = Assembly.Load("Game");
		// The game and the stand-ins first, then whatever else is loaded (a test's own components).
		List<Assembly> assemblies = new List<Assembly> { game, typeof(Object).Assembly };
		foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
		{
			string assemblyName = a.GetName().Name;
			if (!assemblies.Contains(a) && !a.IsDynamic && !assemblyName.StartsWith("System") && !assemblyName.StartsWith("Microsoft") && assemblyName != "mscorlib" && assemblyName != "netstandard")
				assemblies.Add(a);
		}
		foreach (Assembly a in assemblies)
		{
			found = a.GetType(name);
			if (found != null)
				break;
		}
		for (int pass = 0; pass < 2 && found == null; pass++)
			foreach (Assembly a in assemblies)
			{
				foreach (Type t in Types(a))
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

	static Type[] Types(Assembly a)
	{
		try
		{
			return a.GetTypes();
		}
		catch (ReflectionTypeLoadException e)
		{
			return Array.FindAll(e.Types, t => t != null);
		}
	}
}
