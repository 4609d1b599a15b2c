// Ad-driven and timed events - the political spot wheel, supporter bubbles and spot TVs, balloons, news
// events, the offerwall and social offers. The ad stand-in always has a video; its events come on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class AdsAndEventsTests
{
	static double Rate(string currency) { return TaskManager.instance.CurrencyPerSecond(false, false, currency); }

	static List<FiniteBoost> SpotBoosts()
	{
		return BoostManager.instance.runningFiniteBoosts.FindAll(b => b.identifier.StartsWith("political-spot") && b.currentDuration > 0);
	}

	// The candidate picked, the tutorial done, two elections won, an intern (votes) and a phone banker (cash) hired: the
	// spot icon comes up.
	static void ReachPoliticalSpot(GameBoot game)
	{
		game.Run("call SelectCatWidget.StartClicked");
		GuideManager.instance.GuideFinish();
		InventoryManager.instance.ChangeInventory(GameManager.ELECTION_CURRENCY_ID, 2);
		InventoryManager.instance.ChangeInventory("coin", 35);
		foreach (string staff in new[] { "intern", "phone_banker" })
			game.Do(() => TaskManager.instance.PurchaseMultiplePassiveUpgrades(TaskManager.instance.GetPassiveTaskByName(staff), 1));
		game.Wait(2.5);
	}

	// Watches the video, then spins the wheel until it stops on a slice; returns the boost it won.
	static FiniteBoost Spin(GameBoot game, SpinnerDialog dialog)
	{
		game.Run("call SpinnerDialog.ActionButtonClicked");
		game.Wait(0.1);
		Assert.Equal("SPIN IT!", Label(dialog.actionButton));
		Assert.False(dialog.closeButton.interactable);
		game.Run("call SpinnerDialog.ActionButtonClicked");
		Assert.Equal("Spinning...", dialog.bonusText.text);
		game.Wait(12);
		return dialog.GetRunningBoost();
	}

	[Fact]
	public void TheSpotWheelWinsAFourHourVoteBoostThatARespinReplaces()
	{
		GameBoot game = new GameBoot();
		string folder = game.Folder;
		int won;
		try
		{
			ReachPoliticalSpot(game);
			SpinnerIcon icon = GameController.instance.politicalSpotIcon;
			Assert.Equal("SPIN!", icon.timerText.text);
			Assert.True(icon.IsSpinning());

			game.Run("call GameController.PoliticalSpotClicked");
			game.Wait(1);
			SpinnerDialog dialog = GameController.instance.spinnerDialog;
			Assert.Equal("WATCH VIDEO TO SPIN", Label(dialog.actionButton));

			FiniteBoost first = Spin(game, dialog);
			won = (int)first.multiplier + 1;
			Assert.InRange(first.currentDuration, 14380, 14400);
			Assert.Equal(won + "x STAFF BONUS", dialog.bonusText.text);
			Assert.Equal(won - 1, BoostOf("intern"));
			game.Wait(1.5);
			Assert.Equal(won + "x", icon.bonusText.text);
			Assert.StartsWith("03:59:", icon.timerText.text);

			game.Run("call SpinnerDialog.CloseButtonClicked");
			game.Wait(1);
			Assert.False(dialog.gameObject.activeSelf);

			// A second video respins: the new slice's boost replaces the first.
			game.Run("call GameController.PoliticalSpotClicked");
			game.Wait(1);
			Assert.Equal("WATCH VIDEO TO RESPIN", Label(dialog.actionButton));
			FiniteBoost second = Spin(game, dialog);
			Assert.Equal(new[] { second }, SpotBoosts());
			won = (int)second.multiplier + 1;
			Assert.Equal(won - 1, BoostOf("intern"));
			game.Run("quit");
		}
		finally
		{
			game.Dispose(true);
		}
		// Started again, the wheel opens on the slice it won.
		using (game = new GameBoot(folder))
		{
			game.Run("call GameController.PoliticalSpotClicked");
			game.Wait(1);
			Assert.Equal(won + "x STAFF BONUS", GameController.instance.spinnerDialog.bonusText.text);
			Assert.Single(SpotBoosts());
		}
	}

	// The icon stops spinning while a boost runs and spins again once it is over.
	[Fact]
	public void TheSpotIconSpinsAgainWhenItsBoostIsOver()
	{
		using (GameBoot game = new GameBoot())
		{
			ReachPoliticalSpot(game);
			game.Run("call GameController.PoliticalSpotClicked");
			game.Wait(1);
			Spin(game, GameController.instance.spinnerDialog);
			game.Run("call SpinnerDialog.CloseButtonClicked");
			game.Wait(8);
			SpinnerIcon icon = GameController.instance.politicalSpotIcon;
			Assert.False(icon.IsSpinning());

			// Four hours later.
			SpotBoosts()[0].currentDuration = 0;
			HashSet<float> angles = new HashSet<float>();
			for (int i = 0; i < 90; i++)
			{
				game.Wait(0.1);
				angles.Add(icon.spinnerImage.transform.localRotation.eulerAngles.z);
			}
			Assert.Equal("SPIN!", icon.timerText.text);
			Assert.False(icon.bonusText.enabled);
			Assert.True(icon.IsSpinning());
			Assert.True(angles.Count > 10);
		}
	}

	// The older spot screens: a video deals the bonuses, the bubble or TV picked runs its boost for four hours, and a
	// second pick replaces it.
	[Fact]
	public void SupporterBubblesAndSpotTvsRunThePickedBoost()
	{
		using (GameBoot game = new GameBoot())
		{
			ReachPoliticalSpot(game);
			game.Run("call GameController.messageSupportersDialog.gameObject.SetActive true");
			game.Wait(0.5);
			MessageSupportersDialog supporters = GameController.instance.messageSupportersDialog;
			Assert.Equal("Watch video to send message", Label(supporters.actionButton));
			game.Run("call MessageSupportersDialog.ActionButtonClicked");
			game.Wait(2);
			MessageSupporterBubble bubble = supporters.bubbles[2];
			Assert.Equal(new[] { "2x", "2x", "2x", "2x", "3x", "4x" }, supporters.bubbles.Select(b => b.bonusText.text).OrderBy(t => t));
			int bonus = int.Parse(bubble.bonusText.text.TrimEnd('x'));
			bubble.button.onClick.Invoke();
			game.Wait(5);
			Assert.Equal(bonus + "x Support Bonus for 4 hours", supporters.bonusText.text);
			Assert.StartsWith("political-spot-boost-<" + bubble.displayName + ">", SpotBoosts().Single().identifier);
			Assert.Equal(bonus - 1, BoostOf("intern"));
			game.Run("call MessageSupportersDialog.CloseButtonClicked");

			game.Run("add PoliticalSpotDialog");
			game.Wait(0.5);
			PoliticalSpotDialog spots = Object.FindObjectOfType<PoliticalSpotDialog>();
			Assert.Equal("Watch video to run another ad", Label(spots.actionButton));
			game.Run("call PoliticalSpotDialog.ActionButtonClicked");
			game.Wait(0.5);
			game.Run("call PoliticalSpotCell#5.SpotClicked");
			game.Wait(3);
			FiniteBoost boost = SpotBoosts().Single();
			PoliticalSpotCell picked = Object.FindObjectsOfType<PoliticalSpotCell>()[4];
			Assert.StartsWith("political-spot-boost-<" + picked.displayName + ">", boost.identifier);
			Assert.Equal((boost.multiplier + 1) + "x Support Bonus for 4 hours", spots.bonusText.text);
			Assert.Equal("Ad running for " + picked.displayName, spots.displayText.text);

			// A destroyed spot screen no longer hears of the video's availability.
			Object.Destroy(spots.gameObject);
			game.Wait(0.1);
			Assert.DoesNotContain(AdManager.instance.availabilityChangedCallback.GetInvocationList(), d => d.Target == spots);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	static EventBalloon Balloon() { return Object.FindObjectOfType<EventBalloon>(); }

	// The tap on the balloon: its Button, by the host's number.
	static void TapBalloon(GameBoot game)
	{
		string line = game.Run("list Button").Split('\n').First(l => l.Contains("EventBalloon"));
		game.Run("call " + line.Split(' ')[0] + ".onClick.Invoke");
		game.Wait(0.1);
	}

	static BalloonDialog OpenDialog() { return Object.FindObjectsOfType<BalloonDialog>().FirstOrDefault(d => d.gameObject.activeInHierarchy); }

	static void WaitForBalloon(GameBoot game, double seconds)
	{
		for (int i = 0; i < seconds * 2 && Balloon() == null; i++)
			game.Wait(0.5);
		Assert.NotNull(Balloon());
	}

	[Fact]
	public void ABalloonFloatsUpOnItsIntervalAndATapOffersItsRewardForAVideo()
	{
		using (GameBoot game = new GameBoot())
		{
			ReachPoliticalSpot(game);
			WaitForBalloon(game, 35);
			TapBalloon(game);
			BalloonDialog dialog = OpenDialog();
			BalloonEventType reward = dialog.balloonEvent.chosenReward;
			Assert.Equal(reward.description, dialog.msgText.text);
			double votes = Item("votes"), coin = Item("coin"), vps = Rate("votes"), cps = Rate("coin");
			dialog.AdPressed();
			game.Wait(3);
			Assert.Null(OpenDialog());
			switch (reward.identifier)
			{
				case "vote_burst":
					Assert.InRange(Item("votes") - votes, 60 * vps, 70 * vps);
					break;
				case "cash_burst":
					Assert.InRange(Item("coin") - coin, 60 * cps, 70 * cps);
					break;
				default:
					Assert.Equal("vote_boost", reward.identifier);
					Assert.Equal(1, BoostOf("intern"));
					break;
			}
			game.Wait(0.5);
			Assert.Null(Balloon());
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// The balloon's rewards: nothing without the video; a timed boost; a free ability whose cooldown is skipped; a
	// balloon left alone floats off and the next one comes.
	[Fact]
	public void BalloonRewardsNeedTheVideoAndAFreeAbilityLeavesNoCooldown()
	{
		using (GameBoot game = new GameBoot())
		{
			ReachPoliticalSpot(game);
			WaitForBalloon(game, 35);
			TapBalloon(game);
			BalloonEvent balloon = OpenDialog().balloonEvent;
			balloon.chosenReward = new BalloonEventType("vote_burst", "votes", new InstantBoost(60, "votes"));
			double votes = Item("votes");
			game.Run("call BalloonDialog#2.ClosePressed");
			game.Wait(3);
			Assert.Null(OpenDialog());
			Assert.InRange(Item("votes") - votes, 0, 5 * Rate("votes"));

			FiniteBoost voteBoost = new FiniteBoost(1, "votes", 120, false);
			voteBoost.identifier = "balloon-vote-boost";
			balloon.chosenReward = new BalloonEventType("vote_boost", "2x", voteBoost);
			GameController.instance.PresentBalloonDialog(balloon);
			OpenDialog().AdPressed();
			game.Wait(0.5);
			Assert.Equal(1, BoostOf("intern"));
			Assert.InRange(BoostManager.instance.runningFiniteBoosts.Single(b => b.identifier == "balloon-vote-boost").currentDuration, 119, 120);

			Ability hand = AbilityManager.instance.GetAbility("invisible_hand");
			InventoryManager.instance.ChangeInventory(hand.upgradeCurrency, hand.GetCost());
			game.Do(() => AbilityManager.instance.UpgradeAbility(hand));
			balloon.chosenReward = new BalloonEventType("ability_invisible_hand", "A free Invisible Hand!", "invisible_hand");
			GameController.instance.PresentBalloonDialog(balloon);
			OpenDialog().AdPressed();
			game.Wait(0.5);
			Assert.True(hand.active);
			hand.lastUsed = hand.lastUsed.AddSeconds(-31);
			game.Wait(0.5);
			Assert.False(hand.active);
			Assert.Equal(DateTime.MinValue, hand.lastUsed);

			// Left alone, the next balloon floats off the top in 12 s and the one after comes 30 s later.
			WaitForBalloon(game, 35);
			game.Wait(13);
			Assert.Null(Balloon());
			game.Wait(25);
			Assert.Null(Balloon());
			WaitForBalloon(game, 8);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// A news event shows its headline and pays its boost; the news dialog reports whether the video was watched.
	[Fact]
	public void ANewsEventPaysItsBoostAndTheNewsDialogReportsTheVideo()
	{
		using (GameBoot game = new GameBoot())
		{
			ReachPoliticalSpot(game);
			double vps = Rate("votes");
			NewsEvent news = new NewsEvent("Scoop", 3, "Cat kisses a baby!", new InstantBoost(30, "votes"));
			EventManager.instance.AddEvent(news);
			double votes = Item("votes");
			for (int i = 0; i < 20 && !game.Log.Contains("Running event: Scoop"); i++)
				game.Wait(0.5);
			Assert.InRange(Item("votes") - votes, 30 * vps, 40 * vps);
			Assert.Contains(Object.FindObjectsOfType<ClickIcon>(), i => i.gameObject.activeInHierarchy && i.label.text == "+" + InventoryManager.instance.FormatValueString(30 * vps));
			// The ticker shows the headline when its text next comes round.
			Text ticker = GameController.instance.votersLabelInfo.GetComponent<Text>();
			for (int i = 0; i < 60 && ticker.text != news.headline; i++)
				game.Wait(1);
			Assert.Equal(news.headline, ticker.text);

			List<bool> answers = new List<bool>();
			game.Run("add NewsDialog");
			NewsDialog dialog = Object.FindObjectOfType<NewsDialog>();
			dialog.OnNewsDialogResponse += (widget, watched) => answers.Add(watched);
			game.Run("call NewsDialog.AdPressed");
			Assert.Empty(answers);
			game.Wait(0.1);
			game.Run("call NewsDialog.AcceptPressed");
			Assert.Equal(new[] { true, false }, answers);
		}
	}

	[Fact]
	public void TheOfferwallOpensAfterItsDelayAndCreditsNothing()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			game.Run("call BottomMenu.TabClicked Shop");
			game.Wait(0.5);
			OfferwallCell cell = (OfferwallCell)Player.LiveComponents(typeof(OfferwallCell)).Single(c => ((OfferwallCell)c).name.Contains("Clone"));
			Assert.False(cell.gameObject.activeSelf);
			Assert.Equal("false", game.Run("call GameController.IsOfferwallUnlocked"));

			// A week and a day after the install.
			PlayerPrefs.SetString("install_date", DateTime.UtcNow.AddDays(-8).ToString("yyyy-MM-ddTHH:mm:ssZ"));
			game.Run("call BottomMenu.TabClicked Staff");
			game.Run("call BottomMenu.TabClicked Shop");
			game.Wait(0.5);
			Assert.True(cell.gameObject.activeSelf);
			double gems = Item("gem");
			cell.openButton.onClick.Invoke();
			Assert.Contains("[Supersonic] offerwall shown", game.Log);
			game.Wait(301);
			Assert.Equal(gems, Item("gem"));
			// The credit check ran five minutes after the close; a second close schedules another.
			Assert.Equal("null", game.Run("get GameController.delayedOfferwallCheck"));
			cell.openButton.onClick.Invoke();
			Assert.NotEqual("null", game.Run("get GameController.delayedOfferwallCheck"));
			game.Wait(301);
			Assert.Equal("null", game.Run("get GameController.delayedOfferwallCheck"));
			Assert.DoesNotContain("Exception:", game.Log);

		}
	}

	// The link opens outside the game, which goes to the background and comes back.
	static void AwayAndBack(GameBoot game)
	{
		Player.Pause(true);
		game.Wait(1);
		Player.Pause(false);
		game.Wait(4);
	}

	[Fact]
	public void FollowingASocialOfferPaysItsGemsOnceOnReturn()
	{
		using (GameBoot game = new GameBoot())
		{
			game.Run("call SelectCatWidget.StartClicked");
			game.Run("call BottomMenu.TabClicked Shop");
			game.Wait(0.5);
			SocialOfferCell facebook = Object.FindObjectsOfType<SocialOfferCell>().Single(c => c.gameObject.activeInHierarchy && c.description.text.Contains("Facebook"));
			facebook.ButtonClicked();
			Assert.Contains("OpenURL: https://www.facebook.com/", game.Log);

			AwayAndBack(game);
			Assert.Equal(25, Item("gem"));
			Assert.Equal(1, SocialOfferCell.ClaimableOffers());

			// Following it again pays nothing more.
			facebook.ButtonClicked();
			AwayAndBack(game);
			Assert.Equal(25, Item("gem"));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
