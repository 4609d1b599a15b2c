// Live events (the stand-in's title data runs tournament_2026, with tournament_2050 to come): the button after
// a first retirement, the join dialog and joining through a retirement, the score from rallies and elections reported
// to the group, the event screen, and collecting the tier's reward once; then the rules they rest on.
using System;
using System.IO;
using System.Linq;
using UnityEngine.UI;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class LiveEventTests
{
	static LiveEvent Running { get { return LiveEventsManager.instance.liveEvents["tournament_2026"]; } }

	static double Best { get { return AchievementManager.instance.GetRecord("_live_event_tournament_points"); } }

	static double Run { get { return AchievementManager.instance.GetRecord("_le_temp_tournament_points"); } }

	static void NewCat(GameBoot game, string name)
	{
		game.Run("set SelectCatWidget.nameInput.text " + name);
		game.Run("call SelectCatWidget.NameEditingFinished");
		game.StartPastTutorial();
		game.Wait(1);
	}

	// The retire prompt (opened by the caller) is accepted and the retirement plays out.
	static void AcceptRetirement(GameBoot game)
	{
		game.Wait(0.5);
		Object.FindObjectsOfType<PrestigeDialog>().Single(d => d.gameObject.activeInHierarchy).AcceptPressed();
		game.Wait(12);
	}

	static void Retire(GameBoot game)
	{
		GameController.instance.ShowPrestigePrompt(false);
		AcceptRetirement(game);
	}

	static bool ButtonShown() { return Object.FindObjectOfType<LiveEventsButton>().button.gameObject.activeSelf; }

	// The live events button is tapped, Join pressed, the retire-first prompt accepted and the retirement made.
	static void Join(GameBoot game)
	{
		Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
		GameController.instance.joinEventDialog.JoinButtonPressed();
		game.Wait(0.2);
		Dialog().OkButtonClicked();
		AcceptRetirement(game);
	}

	static void WinElections(GameBoot game, int count)
	{
		for (int i = 0; i < count; i++)
			GameManager.instance.WinElection();
		game.Wait(1);
	}

	static string[] Tiers(ScrollRect view)
	{
		return view.content.GetComponentsInChildren<LiveEventTierCell>().Select(c => c.nameText.text + " " + c.thresholdText.text + " " + string.Join("+", c.rewardLabels.Where(l => l.gameObject.activeSelf).Select(l => l.text.text))).ToArray();
	}

	// A boot on the stand-in's title data with the last tiers' rewards left out, as a tier may have none.
	static GameBoot BootWithoutLastTierRewards()
	{
		string folder = NewFolder(), title = Path.Combine(folder, "title.json");
		Directory.CreateDirectory(folder);
		File.WriteAllText(title, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "TitleData.json")).Replace(", \"r\": { \"event_point\": 5 }", ""));
		Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_TITLEDATA", title);
		try
		{
			return new GameBoot(folder);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PLAYFAB_STANDIN_TITLEDATA", null);
		}
	}

	[Fact]
	public void AfterAFirstRetirementTheButtonOffersTheEventAndJoiningTakesARetirement()
	{
		using (GameBoot game = BootWithoutLastTierRewards())
		{
			NewCat(game, "Ada");
			game.Wait(1.5);
			Assert.False(ButtonShown());
			Retire(game);
			Assert.True(ButtonShown());

			Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
			game.Wait(0.5);
			JoinLiveEventDialog join = GameController.instance.joinEventDialog;
			Assert.True(join.gameObject.activeSelf);
			Assert.Equal("Rallies = <color=#F7B003FF>1pts</color>", join.rallyText.text);
			Assert.Equal("Elections = <color=#F7B003FF>10pts</color>", join.electionText.text);
			int hours = (int)Math.Floor((new DateTime(2080, 12, 31, 23, 59, 59, DateTimeKind.Utc) - DateTime.UtcNow).TotalHours);
			Assert.Matches("^" + hours + ":[0-5][0-9]:[0-5][0-9] Left to Join$", join.dateText.text);
			Assert.Equal(new[] { "Gold 1 - 3 50+10", "Silver 4 - 10 25+5", "Bronze 11 - 50 10", "Participant 51 - 100 " }, Tiers(join.tableview));

			join.JoinButtonPressed();
			game.Wait(0.2);
			Assert.Equal("You must retire first before joining a live event. Press OK to be taken to the retirment screen.", Dialog().label.text);
			Dialog().OkButtonClicked();
			Assert.False(join.gameObject.activeSelf);
			AcceptRetirement(game);
			Assert.Equal(2, AchievementManager.instance.GetRecord("num_prestige"));
			Assert.Equal("tournament_2026-production2-1", Running.groupId);
			Assert.Equal("Join Event", Label(join.joinButton));

			LiveEventDialog screen = GameController.instance.liveEventsDialog;
			Assert.True(screen.gameObject.activeSelf && !join.gameObject.activeSelf);
			Assert.Matches("^Time Left: (72:00:00|71:59:[0-5][0-9])$", screen.dateText.text);
			Assert.Equal(100, Running.leaderboard.Count);
			Assert.Equal(Running.leaderboard.Take(3).Select(e => e.GetTag("name")), screen.topPlayers.Select(p => p.nameText.text));
			// The player (last among those at 0) with a neighbour above; the tiers from the lowest, the current marked.
			Assert.Equal(Running.playerRank + ". Ada", screen.players[1].nameText.text);
			Assert.StartsWith((Running.playerRank - 1) + ". ", screen.players[0].nameText.text);
			Assert.Equal(new[] { "Current", "Next", "Silver", "Gold" }, screen.tableview.content.GetComponentsInChildren<LiveEventTierCell>().Select(c => c.nameText.text));
			game.Wait(1.5);
			Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
			Assert.True(screen.gameObject.activeSelf);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void RalliesAndElectionsScoreAndTheGroupSeesTheReportedScores()
	{
		GameBoot.Sessions(folder =>
		{
			string ada = null;
			GameBoot.Session(folder, "ada", game =>
			{
				NewCat(game, "Ada");
				Retire(game);
				Join(game);
				game.Rally();
				Assert.Equal(1, Best);
				WinElections(game, 2);
				Assert.Equal(new[] { 21.0, 21.0 }, new[] { Run, Best });
				Assert.Equal(21, Running.playerEntry.score);
				Assert.Equal("21", GameController.instance.liveEventsDialog.players[1].scoreText.text);
				ada = BackendManager.instance.playfabID;
			});
			// Next launch: the score goes to the group at once.
			GameBoot.Session(folder, "ada", game =>
			{
				Assert.Contains("Reporting scores: {\"tournament_2026\":{\"groupId\":\"tournament_2026-production2-1\",\"score\":21}}", game.Log);
				Assert.Equal(21, Running.playerEntry.score);
			});
			// Another player joins the group and finds Ada there with her score, and climbs past her.
			GameBoot.Session(folder, "bo", game =>
			{
				NewCat(game, "Bo");
				Retire(game);
				Join(game);
				Assert.Equal("tournament_2026-production2-1", Running.groupId);
				LiveEventEntry entry = Running.leaderboard.Single(e => e.playerId == ada);
				Assert.Equal(new[] { "Ada III", "21" }, new[] { entry.GetTag("name"), entry.score.ToString() });
				Assert.True(Running.leaderboard.IndexOf(entry) < Running.playerRank - 1);
				WinElections(game, 3);
				Assert.True(Running.leaderboard.IndexOf(entry) > Running.playerRank - 1);
				LiveEventDialog screen = GameController.instance.liveEventsDialog;
				screen.CloseButtonClicked();
				game.Wait(1.5);
				Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
				Assert.Contains(Running.playerRank + ". Bo", screen.players.Select(p => p.nameText.text));
			});
		});
	}

	[Fact]
	public void AfterTheEventEndsTheTiersRewardIsCollectedOnce()
	{
		using (GameBoot game = new GameBoot())
		{
			NewCat(game, "Ada");
			Retire(game);
			Join(game);
			WinElections(game, 11);
			double gems = Item("gem"), capital = Item("political_capital");
			// Three days pass: the player's run of the event is over.
			Running.joinDate = DateTime.UtcNow.AddSeconds(-Running.duration - 60);
			game.Wait(1.5);
			LiveEventDialog screen = GameController.instance.liveEventsDialog;
			Assert.Equal("Event Has Ended", screen.dateText.text);
			Assert.True(screen.collectPanel.activeSelf && screen.collectButton.interactable);
			Assert.Equal("Gold", screen.rewardTierCell.nameText.text);

			screen.ButtonClicked();
			game.Wait(5);
			Assert.False(screen.gameObject.activeSelf);
			Assert.Equal(new[] { gems + 50, capital + 10 }, new[] { Item("gem"), Item("political_capital") });
			Assert.False(Running.HasJoined());
			LiveEventsManager.instance.CollectLiveEvent(Running);
			game.Wait(5);
			Assert.Equal(new[] { gems + 50, capital + 10 }, new[] { Item("gem"), Item("political_capital") });
			// The button offers the running event again, to join anew.
			Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
			Assert.True(GameController.instance.joinEventDialog.gameObject.activeSelf);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void PointsCountOnlyWhileJoinedARetirementStartsANewRunAndACancelledJoinIsForgotten()
	{
		using (GameBoot game = new GameBoot())
		{
			NewCat(game, "Ada");
			Retire(game);
			WinElections(game, 1);
			Assert.Equal(0, Best);

			// Join pressed, then the retire prompt declined: a later retirement joins nothing.
			Object.FindObjectOfType<LiveEventsButton>().OpenLiveEventList();
			GameController.instance.joinEventDialog.JoinButtonPressed();
			game.Wait(0.2);
			Dialog().OkButtonClicked();
			game.Wait(0.5);
			Object.FindObjectsOfType<PrestigeDialog>().Single(d => d.gameObject.activeInHierarchy).DeclinePressed();
			Retire(game);
			Assert.False(Running.HasJoined());

			Join(game);
			WinElections(game, 2);
			Retire(game);
			Assert.Equal(new[] { 0.0, 20.0 }, new[] { Run, Best });
			WinElections(game, 1);
			Assert.Equal(new[] { 10.0, 20.0 }, new[] { Run, Best });
			WinElections(game, 2);
			Assert.Equal(new[] { 30.0, 30.0 }, new[] { Run, Best });
			Running.joinDate = DateTime.UtcNow.AddSeconds(-Running.duration - 60);
			WinElections(game, 1);
			Assert.Equal(30, Best);

			// Ranks fall into tiers by their bounds; an event not running refuses to be joined.
			int[] ranks = { 1, 3, 4, 10, 11, 50, 51, 100, 101 };
			Assert.Equal(new[] { "Gold", "Gold", "Silver", "Silver", "Bronze", "Bronze", "Participant", "Participant", null }, ranks.Select(rank =>
			{
				Running.playerRank = rank;
				LiveEventRewardTier tier = Running.GetCurrentRewardTier();
				return tier == null ? null : tier.name;
			}));
			bool? joined = null;
			LiveEventsManager.instance.JoinLiveEvent(LiveEventsManager.instance.liveEvents["tournament_2050"], null, result => joined = result);
			game.Wait(0.5);
			Assert.False(joined);
			Assert.False(LiveEventsManager.instance.liveEvents["tournament_2050"].HasJoined());
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
