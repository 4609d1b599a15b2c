// Friends between players of this machine (devices sharing one PlayFab store): friend codes, requests,
// support and its collection, chat, removal, the friends badge and Facebook; then the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tacticsoft;
using UnityEngine.UI;
using Xunit;
using static GameBoot;
using Object = UnityEngine.Object;

public class FriendTests
{
	static FriendManager Friends { get { return FriendManager.instance; } }

	// A new player names its cat, gives it a slogan and another coat, and starts; returns its friend code.
	static string NewCat(GameBoot game, string name)
	{
		game.Run("set SelectCatWidget.nameInput.text " + name);
		game.Run("call SelectCatWidget.NameEditingFinished");
		game.Run("set SelectCatWidget.sloganInput.text Vote " + name);
		game.Run("call SelectCatWidget.SloganEditingFinished");
		game.Run("call SelectCatWidget.RightButtonClicked");
		game.StartPastTutorial();
		game.Wait(1);
		return Friends.friendCode;
	}

	static FriendList Open(GameBoot game) { game.Run("call GameController.OpenFriendsList"); game.Wait(0.5); return GameController.instance.friendsList; }

	// The list as shown, row by row: "# section", "[button]" (with "-" when it is off) or the friend's name.
	static List<string> Shown(FriendList list)
	{
		List<string> rows = new List<string>();
		int count = ((ITableViewDataSource)list).GetNumberOfRowsForTableView(list.tableview);
		for (int i = 0; i < count; i++)
		{
			TableViewCell cell = list.tableview.GetCellAtRow(i);
			if (cell is SeparatorCell)
				rows.Add("# " + ((SeparatorCell)cell).titleText.text);
			else if (cell is FriendButtonCell)
				rows.Add("[" + Label(cell.GetComponent<Button>()) + (cell.GetComponent<Button>().interactable ? "]" : "-]"));
			else
				rows.Add(((FriendListCell)cell).nameText.text);
		}
		return rows;
	}

	static FriendListCell Row(string name) { return Object.FindObjectsOfType<FriendListCell>().Single(c => c.gameObject.activeInHierarchy && c.nameText.text == name); }

	// The Support All / Collect All row, pressed.
	static void PressAll() { Object.FindObjectsOfType<FriendButtonCell>().Single(c => c.gameObject.activeInHierarchy).GetComponent<Button>().onClick.Invoke(); }

	// A row's Support/Collect button as shown ("-" when off).
	static string Button(string name) { return Label(Row(name).boostButton) + (Row(name).boostButton.interactable ? "" : "-"); }

	// The friend-code dialog: the code typed, then Invite; the answer has arrived after the wait.
	static void Invite(GameBoot game, FriendList list, string code)
	{
		list.FriendCodeButtonClicked();
		list.friendCodeInput.text = code;
		list.InviteClicked();
		game.Wait(0.5);
	}

	static void Confirm(GameBoot game) { Dialog().OkButtonClicked(); game.Wait(0.5); }

	// A row's chat button opens the friend's dialog.
	static FriendDialog Chat(GameBoot game, string name) { Row(name).chatButton.onClick.Invoke(); game.Wait(0.5); return GameController.instance.friendsList.friendDialog; }

	static string[] Bubble(FriendDialog chat) { FriendChatBubble b = (FriendChatBubble)chat.tableview.GetCellAtRow(0); return new[] { b.senderText.text, b.chatText.text }; }

	// The friends button's badge, as FriendListButton shows it ("" when hidden).
	static string Badge()
	{
		FriendListButton button = GameController.instance.friendListButton;
		button.UpdateUI();
		return button.badge.gameObject.activeSelf ? button.badgeText.text : "";
	}

	// Real time passes so the send loop (which waits on the clock) sends what it queued: support and collections.
	static void LetBatchesGo(GameBoot game) { game.Wait(0.1); Thread.Sleep(3200); game.Wait(0.5); }

	static string Skin(Cat cat) { return cat.skeleton.Skeleton.Skin.Name; }

	static string MySkin() { return CustomizationManager.instance.equippedAccessories[CatAccessory.AccessoryCategory.Skin].attachmentName; }

	// New players (each on the device named after it) ask Ada by her code and she accepts them all.
	static void Befriend(string folder, params string[] names)
	{
		string code = null;
		GameBoot.Session(folder, "Ada", game => code = NewCat(game, "Ada"));
		foreach (string name in names)
			GameBoot.Session(folder, name, game => { NewCat(game, name); Invite(game, Open(game), code); });
		GameBoot.Session(folder, "Ada", game =>
		{
			Open(game);
			foreach (string name in names)
				Row(name).AcceptClicked();
			game.Wait(0.5);
		});
	}

	[Fact]
	public void AFriendCodeRequestIsRejectedOrAcceptedAndThenBothSeeEachOther()
	{
		GameBoot.Sessions(folder =>
		{
			string code = null, adaSkin = null, boSkin = null;
			GameBoot.Session(folder, "Ada", game =>
			{
				code = NewCat(game, "Ada");
				adaSkin = MySkin();
				Assert.Equal(7, code.Length);
				Assert.Equal("<color=#777777>My Friend Code:</color> " + code, Open(game).friendCodeText.text);
			});
			GameBoot.Session(folder, "Bo", game =>
			{
				NewCat(game, "Bo");
				boSkin = MySkin();
				FriendList list = Open(game);
				foreach (string refused in new[] { Friends.friendCode, "ZZZZZZZ" })
				{
					Invite(game, list, refused);
					Assert.Equal(refused == "ZZZZZZZ" ? "Error: Could not find player with this friend code" : "Must enter another player's friend code", Dialog().label.text);
					Confirm(game);
				}
				Invite(game, list, code);
				Assert.Equal("Friend request sent", list.toasterLabel.text);
				Assert.Equal(new[] { "# Friends", "[Support All-]", "Ada" }, Shown(list));
				FriendListCell ada = Row("Ada");
				Assert.True(ada.rejectButton.gameObject.activeSelf && !ada.acceptButton.gameObject.activeSelf && !ada.chatButton.interactable);
			});
			GameBoot.Session(folder, "Ada", game =>
			{
				Assert.Equal("1", Badge());
				FriendList list = Open(game);
				Assert.Equal(new[] { "# Friend Requests", "Bo" }, Shown(list));
				Row("Bo").RejectButtonClicked();
				Assert.Equal("Are you sure you want to remove this friend?", Dialog().label.text);
				Confirm(game);
				Assert.Empty(Shown(list));
				Assert.Equal("", Badge());
			});
			GameBoot.Session(folder, "Bo", game =>
			{
				FriendList list = Open(game);
				Assert.Empty(Shown(list));
				Invite(game, list, code);
			});
			GameBoot.Session(folder, "Ada", game =>
			{
				Open(game);
				Row("Bo").AcceptClicked();
				game.Wait(0.5);
				// The row stays where it was and turns into a friend's; the next opening sorts it into Friends.
				Assert.Equal("Support", Button("Bo"));
				GameController.instance.friendsList.CloseButtonClicked();
				Assert.Equal(new[] { "# Friends", "[Support All]", "Bo" }, Shown(Open(game)));
				FriendListCell bo = Row("Bo");
				Assert.Equal(new[] { "<color=#67DDDDFF>Concerned Citizen</color>", "Vote Bo", boSkin }, new[] { bo.officeText.text, bo.sloganText.text, Skin(bo.cat) });
				Assert.True(bo.chatButton.interactable);
			});
			GameBoot.Session(folder, "Bo", game =>
			{
				Assert.Equal(new[] { "# Friends", "[Support All]", "Ada" }, Shown(Open(game)));
				Assert.Equal(new[] { "Vote Ada", adaSkin }, new[] { Row("Ada").sloganText.text, Skin(Row("Ada").cat) });
				Assert.NotEqual("short-white", adaSkin);
			});
		});
	}

	[Fact]
	public void SupportIsSentCollectedAsAVoteBoostAndSupportAllAndCollectAllDoEveryFriend()
	{
		GameBoot.Sessions(folder =>
		{
			Befriend(folder, "Bo", "Cy");
			GameBoot.Session(folder, "Ada", game =>
			{
				FriendList list = Open(game);
				Assert.Equal(new[] { "# Friends", "[Support All]", "Bo", "Cy" }, Shown(list).Take(2).Concat(Shown(list).Skip(2).OrderBy(n => n)));
				PressAll();
				Assert.Equal(new[] { "[Support All-]", "Support-", "Support-" }, new[] { Shown(list)[1], Button("Bo"), Button("Cy") });
				LetBatchesGo(game);
				Assert.Contains("Sending boosts; queueing 0 friends and sending to 2 friends", game.Log);
			});
			GameBoot.Session(folder, "Bo", game =>
			{
				Assert.Equal("1", Badge());
				FriendList list = Open(game);
				Assert.Equal(new[] { "# Friends", "[Collect All]", "Ada" }, Shown(list));
				Assert.Equal("Collect", Button("Ada"));
				Row("Ada").BoostClicked();
				Boost boost = Friends.GetBoostForFriend(Row("Ada").friendData.friendId);
				Assert.Equal(new object[] { 0.05, "votes" }, new object[] { boost.multiplier, boost.flag });
				Assert.InRange(((FiniteBoost)boost).currentDuration, 86390f, 86400f);
				Assert.Equal("Friend Support: +5% votes/sec", list.totalBoostText.text);
				Assert.Equal("<color=#FFD323FF>Supporting You</color>", Row("Ada").officeText.text);
				Assert.Equal("Support", Button("Ada"));
				Row("Ada").BoostClicked();
				Assert.Equal(new[] { "Support-", "" }, new[] { Button("Ada"), Badge() });
				LetBatchesGo(game);
			});
			GameBoot.Session(folder, "Cy", game =>
			{
				FriendList list = Open(game);
				PressAll();
				Assert.Equal(new[] { "Friend Support: +5% votes/sec", "[Support All]" }, new[] { list.totalBoostText.text, Shown(list)[1] });
				PressAll();
				Assert.Equal("Support-", Button("Ada"));
				LetBatchesGo(game);
			});
			GameBoot.Session(folder, "Ada", game =>
			{
				Assert.Equal("2", Badge());
				FriendList list = Open(game);
				Assert.Equal(new[] { "[Collect All]", "Collect" }, new[] { Shown(list)[1], Button("Cy") });
				PressAll();
				Assert.Equal(new[] { "Friend Support: +10% votes/sec", "[Support All-]", "Support-" }, new[] { list.totalBoostText.text, Shown(list)[1], Button("Bo") });
			});
		});
	}

	[Fact]
	public void AChatMessageReachesTheFriendAndRemovingAFriendRemovesItOnBothSides()
	{
		GameBoot.Sessions(folder =>
		{
			Befriend(folder, "Bo");
			GameBoot.Session(folder, "Ada", game =>
			{
				Open(game);
				FriendDialog chat = Chat(game, "Bo");
				Assert.False(chat.chatButton.interactable);
				chat.chatText.text = "Vote for me!";
				game.Wait(0.1);
				Assert.True(chat.chatButton.interactable);
				chat.ChatButtonClicked();
				game.Wait(0.5);
				Assert.Equal(new[] { "Me", "Vote for me!" }, Bubble(chat));
				Assert.Equal("", chat.chatText.text);
				// A stored message without a date is shown too.
				chat.friendData.chats.Insert(0, new FriendChatMessage(new PlayFab.JsonObject { { "s", "i" }, { "m", "Hi" }, { "d", null } }));
				chat.tableview.ReloadData();
				Assert.Equal(new[] { "Bo", "Hi" }, Bubble(chat));
			});
			GameBoot.Session(folder, "Bo", game =>
			{
				Assert.Equal("1", Badge());
				FriendList list = Open(game);
				Assert.Equal(new[] { "# Inbox", "Ada" }, Shown(list));
				Assert.True(Row("Ada").newChatImage.gameObject.activeSelf);
				Assert.Equal("<color=#FFD323FF>Sent you a message</color>", Row("Ada").officeText.text);
				Assert.Equal(new[] { "Ada", "Vote for me!" }, Bubble(Chat(game, "Ada")));
				list.friendDialog.CloseButtonClicked();
				list.CloseButtonClicked();
				// Read once the list is closed: the badge drops and Ada moves back to Friends.
				Assert.Equal("", Badge());
				Assert.Equal(new[] { "# Friends", "[Support All]", "Ada" }, Shown(Open(game)));
				Chat(game, "Ada").RemoveButtonClicked();
				Confirm(game);
				Assert.False(list.friendDialog.gameObject.activeSelf);
				Assert.Empty(Shown(list));
			});
			GameBoot.Session(folder, "Ada", game =>
			{
				Assert.Empty(Shown(Open(game)));
				// Bo is gone from Ada's inbox; the game drops the orphan from Ada's PlayFab friends too.
				Assert.Contains("Successfully removed unfriended friend", game.Log);
			});
		});
	}

	[Fact]
	public void FacebookConnectsInvitesAndSharesTheFriendCode()
	{
		using (GameBoot game = new GameBoot())
		{
			string code = NewCat(game, "Ada");
			FriendList list = Open(game);
			Assert.Equal("Connect", Label(list.facebookButton));
			list.FacebookClicked();
			game.Wait(0.5);
			Assert.True(Friends.IsLoggedInToFacebook() && UnityEngine.PlayerPrefs.GetString("facebookId") != "");
			Assert.Equal("Invite Friends", Label(list.facebookButton));
			list.FacebookClicked();
			game.Wait(0.5);
			Assert.Contains("[Facebook] app request \"Invite to Play\"", game.Log);
			list.ShareFriendCodePressed();
			Assert.Equal("My friend code: " + code, UniClipboard.GetText());
			Assert.True(list.shareFriendCodeDialog.activeSelf);
			list.ShareCodeToFacebookClicked();
			game.Wait(0.5);
			Assert.Equal("Friend code shared", list.toasterLabel.text);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	// A friend put straight into the manager (as getFriendData gives one): status, support received and collected.
	static FriendData Friend(string id, string status, double boostedHoursAgo = -1, double collectedHoursAgo = -1)
	{
		FriendData friend = new FriendData(id, null, status, null, null, null, null);
		if (boostedHoursAgo >= 0)
			friend.theyBoosted = DateTime.UtcNow.AddHours(-boostedHoursAgo);
		if (collectedHoursAgo >= 0)
			friend.boostAccepted = DateTime.UtcNow.AddHours(-collectedHoursAgo);
		Friends.allFriends[id] = friend;
		return friend;
	}

	[Fact]
	public void SupportCoolsDownForADayAtMostTenCollectedRunAndBatchesGoFourAtATime()
	{
		using (GameBoot game = new GameBoot())
		{
			NewCat(game, "Ada");
			FriendData late = Friend("late", "f");
			late.youBoosted = DateTime.UtcNow.AddHours(-1);
			Assert.InRange(late.YouBoostedRemaining(), 22.9 * 3600, 23 * 3600);
			late.youBoosted = DateTime.UtcNow.AddHours(-25);
			Assert.Equal(0, late.YouBoostedRemaining());
			// Support sent after the last collected one ran out is there to collect.
			Assert.True(Friends.BoostAvailable(Friend("old", "f", 26, 30).friendId) && Friends.allFriends["old"].TheyBoostedRemaining() == 0);

			// Ten collected supports still running: an eleventh is collected but starts no boost.
			for (int i = 0; i < FriendManager.BOOSTS_MAX; i++)
				Friend("running" + i, "f", 2, 1);
			Assert.Equal(10, Friends.NumActiveBoosts());
			Friend("over", "f", 0.5);
			Friends.AcceptBoost("over");
			Assert.True(Friends.GetBoostForFriend("over") == null && !Friends.BoostAvailable("over") && Friends.acceptQueue.ContainsKey("over"));

			// Six supports: four go at once, two wait (kept in the player's data) for a later pass.
			for (int i = 0; i < 6; i++)
				Friends.SendBoostToFriend("running" + i);
			game.Wait(0.5);
			Assert.Contains("Sending boosts; queueing 2 friends and sending to 4 friends", game.Log);
			Assert.Equal(2, Friends.boostQueue.Count);
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}

	[Fact]
	public void TheBadgeCountsRequestsSupportAndNewMessagesAndTheListStopsAtAHundred()
	{
		using (GameBoot game = new GameBoot())
		{
			NewCat(game, "Ada");
			foreach (string status in new[] { "t", "y", "s" })
				Friend(status, status);
			Friend("supported", "f", 1);
			FriendData chatty = Friend("chatty", "f");
			Assert.Equal("2", Badge());
			chatty.chats = new List<FriendChatMessage> { new FriendChatMessage("i", "hi", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")) };
			Assert.Equal("3", Badge());
			// A chat keeps its last five messages.
			for (int i = 1; i <= 6; i++)
				Friends.SendChat("chatty", "message " + i);
			Assert.Equal(new[] { "message 2", "message 3", "message 4", "message 5", "message 6" }, chatty.chats.Select(c => c.message));
			Assert.Equal("2", Badge());

			for (int i = Friends.allFriends.Count; i < FriendManager.FRIENDS_MAX; i++)
				Friend("more" + i, "f");
			FriendList list = Open(game);
			Assert.Equal("<color=#FF0000>Max friends/requests limit (100) reached!</color>", list.friendCodeText.text);
			Assert.False(list.friendCodeInput.interactable);
			string refused = null;
			Friends.AddFriend(new FriendData("one-more"), error => refused = error);
			Assert.Equal("Error: You have reached the max number of friends", refused);
			// Closed by its button, the list leaves the back button to whatever else is open (or the quit prompt).
			list.CloseButtonClicked();
			GameController.BackButtonPressed back = GameController.instance.OnBackButtonPressed;
			Assert.True(back == null || back.GetInvocationList().All(d => d.Target != list));
			Assert.DoesNotContain("Exception:", game.Log);
		}
	}
}
