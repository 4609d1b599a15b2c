// Idle earnings. The time away from the save's timestamp is warped through TaskManager with the IdleManager
// limits, and the staff's votes come in as cash donations: icons under the popup threshold, IdleCurrencyPopup over it
// (COLLECT once, DOUBLE through a rewarded video), on a new start and on a return from the background.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using static GameBoot;

public class IdleEarningsTests
{
	// Idle cash a second away with one intern: a vote every 2 s, times the idle multiplier 0.1.
	const double Rate = 0.05;

	static double Cash(double secondsAway) { return Math.Round(Rate * secondsAway); }

	// A new player hires an intern with the 10 coin it costs.
	static GameBoot Staffed()
	{
		GameBoot game = new GameBoot();
		InventoryManager.instance.ChangeInventory("coin", 10);
		game.Do(() => TaskManager.instance.PurchasePassive(TaskManager.instance.GetPassiveTaskByName("intern")));
		Assert.Equal(0, Item("coin"));
		return game;
	}

	// The player quits and starts again on the same device, the saves' time that many seconds back.
	static GameBoot QuitAndReturn(GameBoot game, double secondsAway)
	{
		string folder = game.Folder;
		game.Run("quit");
		game.Dispose(true);
		SaveTimeBack(folder, secondsAway);
		return new GameBoot(folder);
	}

	// The local save's and the cloud save's time, set that many seconds back.
	static void SaveTimeBack(string folder, double seconds)
	{
		DateTime then = DateTime.UtcNow.AddSeconds(-seconds);
		string local = Path.Combine(folder, "data", SaveManager.SAVE_FILE_NAME);
		File.WriteAllText(local, Regex.Replace(File.ReadAllText(local), "\"timestamp\":\"[^\"]*\"", "\"timestamp\":\"" + then.ToString("o") + "\""));
		string store = Path.Combine(folder, "playfab.json");
		JsonNode root = JsonNode.Parse(File.ReadAllText(store));
		foreach (KeyValuePair<string, JsonNode> player in root["players"].AsObject())
		{
			JsonNode record = player.Value["data"]?["save.inv_rec"];
			if (record == null)
				continue;
			JsonNode value = JsonNode.Parse((string)record["value"]);
			value["ts"] = then.ToString("yyyy-MM-ddTHH:mm:ssZ");
			record["value"] = value.ToJsonString();
		}
		File.WriteAllText(store, root.ToJsonString());
	}

	// The app spends that long in the background: it saves on suspend (the cloud's answer lands meanwhile), the
	// saves' time and the suspend time go back by that much, and it comes back.
	static void Background(GameBoot game, double seconds)
	{
		Player.Pause(true);
		game.Wait(1);
		DateTime then = DateTime.UtcNow.AddSeconds(-seconds);
		SaveManager.instance.lastSave.timestamp = then;
		typeof(GameManager).GetField("suspendTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(GameManager.instance, (DateTime?)then);
		SaveTimeBack(game.Folder, seconds);
		Player.Pause(false);
	}

	// A short trip to the background, coming back to a save made that many seconds ago.
	static void Resume(double saveAge)
	{
		Player.Pause(true);
		SaveManager.instance.lastSave.timestamp = DateTime.UtcNow.AddSeconds(-saveAge);
		Player.Pause(false);
	}

	// The idle popup on screen, and its name for host commands ("IdleCurrencyPopup#2"); null when none shows.
	static IdleCurrencyPopup Shown(out string name)
	{
		List<UnityEngine.Object> live = Player.LiveComponents(typeof(IdleCurrencyPopup));
		int i = live.FindIndex(o => ((IdleCurrencyPopup)o).gameObject.activeInHierarchy);
		name = i < 0 ? null : "IdleCurrencyPopup#" + (i + 1);
		return i < 0 ? null : (IdleCurrencyPopup)live[i];
	}

	static IdleCurrencyPopup Shown() { string name; return Shown(out name); }

	// Back after half an hour away, Double is pressed on the popup: the popup, its name and the cash it showed before.
	static IdleCurrencyPopup Doubled(GameBoot game, out string name, out double gained)
	{
		Resume(1800);
		game.Wait(0.5);
		IdleCurrencyPopup popup = Shown(out name);
		gained = popup.gainedCash;
		game.Run("call " + name + ".DoubleEarningsClicked");
		game.Wait(0.1);
		return popup;
	}

	// The idle votes of the last warp, as TaskManager reports them.
	static double IdleVotes(string log)
	{
		MatchCollection found = Regex.Matches(log, @"TIME WARP \(votes\): [^\n]*\n->IDLE: ([0-9.E+-]+)\(");
		return double.Parse(found[found.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);
	}

	[Fact]
	public void HoursAwayShowThePopupAndCollectPaysItOnce()
	{
		using (GameBoot game = QuitAndReturn(Staffed(), 3 * 3600))
		{
			string name;
			IdleCurrencyPopup popup = Shown(out name);
			Assert.NotNull(popup);
			double gained = popup.gainedCash;
			Assert.InRange(gained, Cash(3 * 3600), Cash(3 * 3600 + 20));
			Assert.Equal("+" + InventoryManager.instance.FormatValueString(gained), game.Run("get " + name + ".cashText"));
			Assert.Equal("Medium", game.Run("get " + name + ".stackSize"));
			Assert.Equal("DOUBLE EARNINGS", Label(popup.doubleButton));

			game.Run("call " + name + ".AcceptClicked");
			game.Wait(2);
			Assert.Null(Shown());
			Assert.Equal(gained, Item("coin"));
			Assert.DoesNotContain(AdManager.instance.availabilityChangedCallback.GetInvocationList(), d => d.Target == (object)popup);
			game.Run("key Escape");
			game.Run("call AdManager.SimulateAdAvailablitity true");
			game.Wait(1);
			Assert.Equal(gained, Item("coin"));
			Assert.DoesNotContain("at IdleCurrencyPopup", game.Log);
		}
	}

	[Fact]
	public void AMinuteAwayFliesInAsCashIcons()
	{
		using (GameBoot game = QuitAndReturn(Staffed(), 60))
		{
			Assert.Null(Shown());
			game.Wait(2);
			double paid = Math.Round(IdleVotes(game.Log));
			Assert.InRange(paid, Cash(60), Cash(80));
			Assert.Equal(paid, Item("coin"));
		}
	}

	[Fact]
	public void ComingBackFromTheBackgroundPaysTheTimeAway()
	{
		using (GameBoot game = Staffed())
		{
			UnityEngine.Object controller = Player.LiveComponents(typeof(GameController))[0];
			Background(game, 1800);
			game.Wait(0.5);
			Assert.Same(controller, Player.LiveComponents(typeof(GameController))[0]);
			IdleCurrencyPopup popup = Shown();
			Assert.InRange(popup.gainedCash, Cash(1800), Cash(1820));
			Assert.Equal(IdleCurrencyPopup.CashStack.Small, popup.stackSize);
		}
	}

	[Fact]
	public void AnHourInTheBackgroundReloadsTheGameAndStillPaysTheTimeAway()
	{
		using (GameBoot game = Staffed())
		{
			UnityEngine.Object controller = Player.LiveComponents(typeof(GameController))[0];
			Background(game, 2 * 3600);
			for (int i = 0; i < 60 && (Shown() == null || SceneManager.GetSceneByName("LoadingScene").isLoaded); i++)
				game.Wait(0.5);
			Assert.NotSame(controller, Player.LiveComponents(typeof(GameController))[0]);
			Assert.Contains("Loading exp data from Prefs", game.Log.Substring(game.Log.LastIndexOf("App suspend")));
			IdleCurrencyPopup popup = Shown();
			Assert.InRange(popup.gainedCash, Cash(2 * 3600), Cash(2 * 3600 + 30));
			Assert.Equal(IdleCurrencyPopup.CashStack.Medium, popup.stackSize);
		}
	}

	[Fact]
	public void AwayWithNoStaffShowsAndPaysNothing()
	{
		using (GameBoot game = new GameBoot())
		{
			Resume(5 * 3600);
			game.Wait(2);
			Assert.Null(Shown());
			Assert.Equal(0, Item("coin"));
		}
	}

	// Under idle_popup_elapsed_minimum (120 s) the cash flies in; from it on the popup shows, returns add to the popup
	// still up, and the pile grows at 1 and 6 hours of idle cash. Icon bursts add up to the amount, uneven or not.
	[Fact]
	public void ThresholdsChooseIconsPopupAndPile()
	{
		using (GameBoot game = Staffed())
		{
			Resume(110);
			Assert.Null(Shown());
			game.Wait(2);
			double paid = Math.Round(IdleVotes(game.Log));
			Assert.Equal(paid, Item("coin"));

			Resume(130);
			string name;
			IdleCurrencyPopup popup = Shown(out name);
			double first = popup.gainedCash;
			Assert.Equal(IdleCurrencyPopup.CashStack.Small, popup.stackSize);
			Resume(130);
			Assert.Same(popup, Shown());
			double both = popup.gainedCash;
			Assert.Equal(first + Math.Round(IdleVotes(game.Log)), both);
			game.Run("key Escape");
			game.Wait(2);
			Assert.Null(Shown());
			Assert.Equal(paid + both, Item("coin"));

			Resume(7 * 3600);
			Assert.Equal(IdleCurrencyPopup.CashStack.Large, Shown().stackSize);
		}
	}

	// maximum_idle_hours (48) caps the idle votes; under it they grow with the time away.
	[Fact]
	public void IdleVotesStopAtTheMaximumIdleHours()
	{
		using (GameBoot game = Staffed())
		{
			double[] gained = new double[3];
			int[] days = { 1, 3, 7 };
			for (int i = 0; i < days.Length; i++)
			{
				Resume(days[i] * 86400);
				string name;
				gained[i] = Shown(out name).gainedCash;
				game.Run("call " + name + ".AcceptClicked");
				game.Wait(0.5);
			}
			Assert.InRange(gained[0], Cash(86400), Cash(86420));
			Assert.Equal(Cash(48 * 3600), gained[1]);
			Assert.Equal(gained[1], gained[2]);
		}
	}

	// A rewarded video that becomes available after doubling leaves the popup at COLLECT; the collected popup is gone
	// for the back button and for later availability changes.
	[Fact]
	public void EarningsDoubleOnceAndCollectOnce()
	{
		using (GameBoot game = Staffed())
		{
			string name;
			double gained;
			IdleCurrencyPopup popup = Doubled(game, out name, out gained);
			// The popup counts its cash up to the doubled amount.
			game.Wait(1);
			Assert.Equal("+" + InventoryManager.instance.FormatValueString(2 * gained), game.Run("get " + name + ".cashText"));
			game.Run("call AdManager.SimulateAdAvailablitity true");
			Assert.Equal("COLLECT", Label(popup.doubleButton));
			game.Run("call " + name + ".DoubleEarningsClicked");
			Assert.Single(Regex.Matches(game.Log, "rewarded video shown"));
			game.Wait(2);
			Assert.Equal(2 * gained, Item("coin"));

			game.Run("key Escape");
			game.Run("call AdManager.SimulateAdAvailablitity true");
			game.Wait(1);
			Assert.Equal(2 * gained, Item("coin"));
			Assert.DoesNotContain("at IdleCurrencyPopup", game.Log);
		}
	}
}
