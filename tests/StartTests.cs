// The game starts as the player would start it - LoadingScene, login, configs, save, the curtain, CatClicker -
// for a new player and for the same player again, on a device that writes decimals with a comma, restarts from
// ClearScene, a tap on the stage that raises the votes, and the start button that tweens the candidate picker's
// curtain away.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static GameBoot;

public class StartTests
{
	static void Tap(GameBoot game, double holdSeconds = 0)
	{
		game.Run("call GameController.ClickDown");
		if (holdSeconds > 0)
			game.Wait(holdSeconds);
		game.Run("call GameController.Click 300,600");
		game.Run("call GameController.ClickUp");
	}

	static void AssertInMainScene(GameBoot game)
	{
		Assert.True(SceneManager.GetSceneByName("CatClicker").isLoaded);
		Assert.False(SceneManager.GetSceneByName("LoadingScene").isLoaded);
		Assert.True(BackendManager.instance.loggedIn);
		Assert.Equal("GameController#1 GameController active", game.Run("list GameController"));
		Assert.DoesNotContain("Exception:", game.Log);
	}

	[Fact]
	public void NewPlayerBootsTapsAndComesBackToTheSameGame()
	{
		GameBoot first = new GameBoot();
		string folder = first.Folder, playerId;
		try
		{
			AssertInMainScene(first);
			Assert.Contains("No save found, starting a new game", first.Log);
			playerId = BackendManager.instance.playfabID;
			// A new player is greeted by the candidate picker, the first tutorial step.
			Assert.Contains("GuideManager Step Started: 0 - CreateCat", first.Log);
			Assert.Equal(0, Item("votes"));

			Tap(first);
			first.Wait(2);
			Assert.Equal(1, Item("votes"));
			Assert.Equal("1", first.Run("get GameController.votersLabel"));
			Assert.DoesNotContain("Exception:", first.Log);
			first.Run("quit");
		}
		finally
		{
			first.Dispose(true);
		}
		using (GameBoot again = new GameBoot(folder))
		{
			AssertInMainScene(again);
			Assert.Equal(playerId, BackendManager.instance.playfabID);
			Assert.Contains("Loading local save", again.Log);
			Assert.Equal(1, Item("votes"));
			Assert.Equal("1", again.Run("get GameController.votersLabel"));
		}
	}

	[Fact]
	public void ADeviceWithCommaDecimalsReadsTheTablesAsWritten()
	{
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		try
		{
			using (GameBoot game = new GameBoot())
			{
				Assert.Equal(0.07, BoostManager.instance.GetConstantValue("prestige_election_formula_boost"));
				Assert.Equal(10 + 12, TaskManager.instance.GetPassiveTaskByName("intern").CostForNextUpgrades(2));
				BoostAbility ability = (BoostAbility)AbilityManager.instance.GetAbility("campaign_manager");
				Assert.Equal(1.5, ability.upgradeExponent);
				Assert.Equal(0.25, ability.multiplierIncrements[0]);
				Assert.Equal(0.1, GameManager.instance.GetElectionLevel(0).victoryMultiplierGain);
				Assert.Equal(1.5, PrestigeItemManager.instance.prestigeItems[0].upgradeCostExponent);
				Assert.Equal(0.1, AchievementManager.instance.achievements.Find(a => a.identifier == "defeated_locale").multipliers[0]);
			}
		}
		finally
		{
			System.Globalization.CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void StartButtonTweensTheCandidatePickerCurtainAway()
	{
		using (GameBoot game = new GameBoot())
		{
			SelectCatWidget picker = GameController.instance.selectCatWidget;
			Assert.True(picker.gameObject.activeSelf, "a new game opens the candidate picker");
			RectTransform curtain = picker.background.rectTransform;
			float height = curtain.rect.height;

			game.Run("call SelectCatWidget.StartClicked");
			game.Wait(0.6);
			Assert.InRange(curtain.localPosition.y, 0.4f * height, 0.6f * height);
			Assert.True(picker.blocker.enabled);

			game.Wait(0.7);
			Assert.False(picker.gameObject.activeSelf);
			Assert.False(picker.blocker.enabled);
			Assert.Equal(0f, curtain.localPosition.y);
		}
	}

	[Fact]
	public void ResetGameRestartsFromLoadingSceneWithTheSave()
	{
		using (GameBoot game = new GameBoot())
		{
			Tap(game);
			game.Wait(2);
			object oldController = GameController.instance;
			game.Run("call GameManager.ResetGame true");
			game.Wait(20);
			Assert.NotSame(oldController, GameController.instance);
			AssertInMainScene(game);
			Assert.Contains("Loading local save", game.Log);
			Assert.Equal(1, Item("votes"));
			// The restarted scene takes taps as the first one did.
			Tap(game);
			game.Wait(2);
			Assert.Equal(2, Item("votes"));
		}
	}

	[Fact]
	public void DuplicateClicksAndLongHoldsGiveNoVotes()
	{
		using (GameBoot game = new GameBoot())
		{
			Tap(game);
			// The same click delivered twice in one frame counts once.
			game.Run("call GameController.Click 300,600");
			// A press held past tap_hold_threshold (1.5 s by default) is no tap.
			game.Wait(0.5);
			Tap(game, 2);
			game.Wait(2);
			Assert.Equal(1, Item("votes"));
			double taps = AchievementManager.instance.GetRecord("num_taps");
			Tap(game);
			game.Wait(2);
			Assert.Equal(2, Item("votes"));
			Assert.Equal(taps + 1, AchievementManager.instance.GetRecord("num_taps"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
