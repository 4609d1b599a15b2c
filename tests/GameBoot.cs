// Boots the game through the host's own code for one test: a fresh data folder (one device) and PlayFab store,
// the same random draws each run, the game's log captured, the engine reset when the test ends.
using System;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class GameBoot : IDisposable
{
	public readonly GameHost Host = new GameHost();
	public readonly string Folder;
	readonly StringWriter log = new StringWriter();
	readonly TextWriter stdout = Console.Out;
	bool disposed;

	// folder: a folder of an earlier boot to start again on (same device, same PlayFab store).
	// device: the data folder's name in it; another name is another device (player) sharing that store.
	// components: the host starts a scene holding only these instead of the game.
	public GameBoot(string folder = null, string device = "data", params string[] components)
	{
		Folder = folder ?? NewFolder();
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Folder, device));
		Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_FILE", Path.Combine(Folder, "playfab.json"));
		Console.SetOut(log);
		UnityEngine.Random.InitState(1);
		if (!Host.Boot(components))
		{
			Dispose();
			Assert.Fail("boot failed:\n" + Log);
		}
	}

	// A new folder name for a boot: its devices' data folders and their shared PlayFab store.
	public static string NewFolder() { return Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N")); }

	// A game over several sessions (see Session); the folder, with the players' devices and their shared store, goes at
	// the end.
	public static void Sessions(Action<string> sessions)
	{
		string folder = NewFolder();
		try
		{
			sessions(folder);
		}
		finally
		{
			if (Directory.Exists(folder))
				Directory.Delete(folder, true);
		}
	}

	// One session of a player: its device boots on the folder's shared store, acts, shows no exception and quits.
	public static void Session(string folder, string device, Action<GameBoot> act)
	{
		GameBoot game = new GameBoot(folder, device);
		try
		{
			act(game);
			Assert.DoesNotContain("Exception:", game.Log);
			game.Run("quit");
		}
		finally
		{
			game.Dispose(true);
		}
	}

	// Everything printed since the boot began.
	public string Log { get { return log.ToString(); } }

	public string Run(string command) { return Host.Execute(command); }

	public void Wait(double seconds) { Host.Wait(seconds); }

	// Taps on the stage, one a frame or so (taps closer than 0.02 s count once).
	public void Tap(int times = 1)
	{
		for (int i = 0; i < times; i++)
		{
			Run("call GameController.ClickDown");
			Run("call GameController.Click 300,600");
			Run("call GameController.ClickUp");
			Wait(0.05);
		}
	}

	// Fills a town of the first office (25 votes at a vote a tap); vote icons fly up to 1.6 s, the town change takes
	// under a second more.
	public void Rally()
	{
		Tap(26);
		Wait(2.5);
	}

	// A new player starts: the candidate picker's start button, and the tutorial marked finished.
	public void StartPastTutorial()
	{
		Run("call SelectCatWidget.StartClicked");
		GuideManager.instance.GuideFinish();
	}

	// What the player does: pay for the ability's first level, then use it.
	public void UseAbility(string identifier)
	{
		Ability ability = AbilityManager.instance.GetAbility(identifier);
		InventoryManager.instance.ChangeInventory(ability.upgradeCurrency, ability.GetCost());
		Do(() => AbilityManager.instance.UpgradeAbility(ability));
		Do(() => AbilityManager.instance.UseAbility(ability));
	}

	// How much of an item (a currency, votes, towns won) the player holds.
	public static double Item(string id) { return InventoryManager.instance.InventoryOfItem(id); }

	// The boost the running finite boosts give a task (tap, or a staff member).
	public static double BoostOf(string task) { return BoostManager.instance.MultiplierForTask(task, true, false) - 1; }

	// The active object of that type (a dialog, a widget), or null.
	public static T Live<T>() where T : Object { return Object.FindObjectOfType<T>(); }

	// The first active object of that type that matches, or null.
	public static T Find<T>(Func<T, bool> match) where T : Object
	{
		return Array.Find(Object.FindObjectsOfType<T>(), c => match(c));
	}

	// A row of the open tab's table in the bottom menu.
	public static Tacticsoft.TableViewCell Row(int row) { return GameController.instance.bottomMenu.tableController.tableView.GetCellAtRow(row); }

	// The dialog shown last, or null.
	public static GenericDialog Dialog() { return Object.FindObjectsOfType<GenericDialog>().LastOrDefault(d => d.gameObject.activeInHierarchy); }

	// A button's text (its Text child, shown or not).
	public static string Label(Button button) { return button.GetComponentInChildren<Text>(true).text; }

	// A player's tap on a button: only an active, interactable button calls its listeners.
	public static void Press(Button button)
	{
		if (button.isActiveAndEnabled && button.interactable)
			button.onClick.Invoke();
	}

	// A new save state of the game's own type (the type of the save it loaded).
	public static SaveState NewSave() { return (SaveState)Activator.CreateInstance(SaveManager.instance.lastSave.GetType()); }

	// A player's action (a button's handler) run as the engine runs it: an exception is logged and play goes on.
	public void Do(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogException(e);
		}
	}

	// The engine is reset; the folder stays when keep is set, for a second run. Only the first call counts.
	public void Dispose(bool keep)
	{
		if (disposed)
			return;
		disposed = true;
		Console.SetOut(stdout);
		Player.Reset();
		if (!keep && Directory.Exists(Folder))
			Directory.Delete(Folder, true);
	}

	public void Dispose() { Dispose(false); }
}
