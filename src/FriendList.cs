/*
 * Drives the friends screen. It sorts the friend manager's friends into titled sections and serves
 * them to a recycling table view as separator, button and friend rows. It also wires the
 * friend-code, sharing, Facebook and bulk support buttons. A friend list update from the manager
 * rebuilds the sections and reloads the table, while a friend info update swaps in changed records
 * and rebinds the matching cell. Opening the screen loads the last message-check time from player
 * preferences and stamps the opening time, and closing saves that stamp so the next visit and the
 * menu badge judge new messages from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PlayFab;
using PlayFab.ClientModels;
using Tacticsoft;
using UnityEngine.Events;

/// <summary>
/// Acts as the table's data source. The three interface methods walk the same row layout, so any
/// change to how a section maps to rows must be made in all three alike.
/// </summary>
public class FriendList : MonoBehaviour, ITableViewDataSource {

    public Button closeButton;
    public Text totalBoostText;
    public Button facebookButton;
    public Button friendCodeButton;
    public Button inviteButton;
    public Button closeFriendCodeDialogButton;
    public GameObject friendCodeDialog;
    public GameObject shareFriendCodeDialog;
    public InputField friendCodeInput;
    public Text friendCodeText;
    public Text noFriendsLabel;
    public Image toaster;
    public Text toasterLabel;
    /// <summary>
    /// Built by the first ShowToaster call and reused afterwards. Its end positions are fixed from
    /// where the toaster sat at that first call.
    /// </summary>
    public GoTweenChain toasterTween;

    public TableView tableview;
    /// <summary>
    /// Section display order, rebuilt by UpdateFriendsList. The row callbacks and the bulk button
    /// state are all computed from it, so it must exist before the table asks for rows.
    /// </summary>
    private List<FriendTableSection> tableSections;
    public FriendListCell friendListCellPrefab;
    public SeparatorCell separatorCellPrefab;
    public FriendButtonCell friendButtonCellPrefab;
    /// <summary>
    /// Last button cell handed to the table, kept so UpdateFriendButtonCell can restyle it when
    /// friend info changes. It is null until the table first asks for the button row.
    /// </summary>
    private FriendButtonCell friendButtonCell;

    public FriendDialog friendDialog;

    /// <summary>
    /// Cutoff loaded on enable and passed to HasNewMessages and SetFriendData to judge which
    /// messages are new.
    /// </summary>
    private DateTime lastCheckedMessages = DateTime.MinValue;
    /// <summary>
    /// UTC time the screen was opened, saved as the next cutoff on close. Because it is taken at
    /// open, messages arriving while the list is showing still count as new on the next visit.
    /// </summary>
    private DateTime newLastCheckedMessages = DateTime.MinValue;

    /// <summary>
    /// True while a friend-code request is in flight. Update keeps the invite button disabled
    /// meanwhile.
    /// </summary>
    private bool inviting = false;

    int ITableViewDataSource.GetNumberOfRowsForTableView(TableView tableView)
    {
        // Each section takes one separator row, one button row if it has one, then one row per
        // friend. For example, an inbox of 2 and a Friends section of 3 give 3 + 5 = 8 rows.
        int numberOfRows = 0;
        for (int i = 0; i < tableSections.Count; i++) {

            // Space for section list.
            numberOfRows += tableSections[i].friends.Count + 1;

            // Space for button, if it has one.
            numberOfRows += (tableSections[i].hasButton ? 1 : 0);
        }
        return numberOfRows;
    }

    /// <summary>
    /// Walks the sections, subtracting each one's rows from the index until it falls inside one.
    /// With the 8-row example, row 3 skips the inbox's 3 rows and lands on the Friends separator,
    /// row 4 is its button and row 5 its first friend. An index past the end returns 0.
    /// </summary>
    float ITableViewDataSource.GetHeightForRowInTableView(TableView tableView, int row)
    {
        // Find the section the row falls in.
        for (int i = 0; i < tableSections.Count; i++) {

            // Separator rows.
            if (row == 0)
                return (separatorCellPrefab.transform as RectTransform).rect.height;

            // Button row.
            if (tableSections[i].hasButton) {
                // After the separator, the button row (when present) comes before any friend row.
                row--;
                if (row == 0)
                    return (friendButtonCellPrefab.transform as RectTransform).rect.height;
            }

            // Otherwise, it's a normal row.
            row--;
            if (row < tableSections[i].friends.Count)
                return (friendListCellPrefab.transform as RectTransform).rect.height;
            // Moves the index past this section so it counts from the next separator.
            row -= tableSections[i].friends.Count;
        }

        return 0f;
    }

    /// <summary>
    /// Uses the same walk as the height lookup but returns a configured cell. It reuses one from
    /// the table's pool when available and instantiates the prefab otherwise. An index past the end
    /// returns null.
    /// </summary>
    TableViewCell ITableViewDataSource.GetCellForRowInTableView(TableView tableView, int row)
    {
        // Find the section the row falls in.
        for (int i = 0; i < tableSections.Count; i++) {

            // Separator rows.
            if (row == 0)
            {
                SeparatorCell separatorCell = tableView.GetReusableCell(separatorCellPrefab.reuseIdentifier) as SeparatorCell;
                if (separatorCell == null) {
                    separatorCell = Instantiate(separatorCellPrefab);
                }
                // A reused separator may still hold another section's title, so the title is set
                // on every return.
                separatorCell.titleText.text = tableSections[i].title;
                return separatorCell;
            }

            // Button row.
            if (tableSections[i].hasButton) {
                row--;
                if (row == 0) {
                    // Stored in the field so later friend info updates can restyle this same
                    // button.
                    friendButtonCell = tableView.GetReusableCell(friendButtonCellPrefab.reuseIdentifier) as FriendButtonCell;
                    if (friendButtonCell == null) {
                        friendButtonCell = Instantiate(friendButtonCellPrefab);
                    }
                    UpdateFriendButtonCell();
                    return friendButtonCell;
                }
            }

            // Otherwise, it's a normal row.
            row--;
            if (row < tableSections[i].friends.Count) 
            {
                FriendListCell cell = tableView.GetReusableCell(friendListCellPrefab.reuseIdentifier) as FriendListCell;
                if (cell == null)
                {
                    cell = Instantiate(friendListCellPrefab);
                    // The listener is added only when the cell is created, so reused cells don't
                    // gather extra handlers. It reads cell.friendData at click time, so it opens
                    // whichever friend the cell currently shows.
                    cell.chatButton.onClick.AddListener(() => {
                        Singleton<AnalyticsManager>.instance.TagScreen("friend_dialog");
                        friendDialog.gameObject.SetActive(true);
                        friendDialog.SetFriendData(cell.friendData);
                    });
                }
                // Runs for new and reused cells alike, rebinding the cell to this row's friend.
                cell.SetFriendData(tableSections[i].friends[row], lastCheckedMessages);
                return cell;
            }
            row -= tableSections[i].friends.Count;
        }

        return null;
    }
    
    /// <summary>
    /// These manager events drive the two refresh paths. A list update regroups everything, while
    /// an info update patches records in place.
    /// </summary>
    private void Awake() {
        Singleton<FriendManager>.instance.OnFriendListUpdated += FriendListUpdated;
        Singleton<FriendManager>.instance.OnFriendInfoUpdated += FriendInfoUpdated;
    }

    // Use this for initialization
    private void Start () {
        // Start runs after the first OnEnable, so the dataSource checks there skip the reload on
        // that first open.
        tableview.dataSource = this;

        // For example, a multiplier of 0.05 shows 5% per friend. With a BOOSTS_MAX of 4 the cap
        // shows 20%, and a cooldown of 86400 seconds rounds to 24 hrs.
        var friendGiftBoostPct = Singleton<FriendManager>.instance.friendGiftBoost.multiplier * 100;
        var maxFriendPct = friendGiftBoostPct * FriendManager.BOOSTS_MAX;
        var friendGiftHours = Math.Round(Singleton<FriendManager>.instance.friendGiftCooldown / 3600f);
        noFriendsLabel.text = 
            "Add your friends with Friend Codes or Facebook to send <color=#009900>SUPPORT</color>!\n\n" +
            "Each friend can send <color=#009900>+" + friendGiftBoostPct.ToString("N0") + "% votes/sec</color> for " + friendGiftHours.ToString("N0") + " hrs.\n\n" +
            "You can get up to <color=#009900>+" + maxFriendPct.ToString("N0") + "% votes/sec</color> from your friends every day.";
    }
	
	// Update is called once per frame
	private void Update () {
        // Checked every frame, so the button turns on only once a code is typed and no request is
        // pending. At the friend limit UpdateUI clears and locks the input, which keeps the button
        // off.
        inviteButton.interactable = inviting == false && friendCodeInput.text.Length > 0;
    }

	private void OnEnable () {
        Singleton<FriendManager>.instance.Refresh();
        // Removed again in CloseButtonClicked.
        Singleton<GameController>.instance.OnBackButtonPressed += CloseButtonClicked;

        // Last time user checked messages (through FriendDialog)
        String lastCheckedMessagesString = PlayerPrefs.GetString("lastCheckedMessages");
        if (!String.IsNullOrEmpty(lastCheckedMessagesString)) {
            // A saved value ends in Z, so TryParse yields local time and ToUniversalTime restores
            // UTC. A failed parse leaves DateTime.MinValue as the cutoff.
            DateTime.TryParse(lastCheckedMessagesString, out lastCheckedMessages);
            lastCheckedMessages = lastCheckedMessages.ToUniversalTime();
        }
        newLastCheckedMessages = DateTime.UtcNow;

        // Sections are rebuilt before the reload because the row callbacks read them.
        UpdateFriendsList();
        UpdateUI();
        if (tableview.dataSource != null) {
            tableview.ReloadData();
        }
    }

    private void UpdateUI() {
        // At or above the limit, the input and the Facebook button are locked and the code line
        // becomes a warning.
        if (Singleton<FriendManager>.instance.allFriends.Count >= FriendManager.FRIENDS_MAX) {
            friendCodeText.text = "<color=#FF0000>Max friends/requests limit (" + FriendManager.FRIENDS_MAX + ") reached!</color>";
            inviteButton.interactable = false;
            friendCodeInput.text = String.Empty;
            friendCodeInput.interactable = false;
            facebookButton.interactable = false;
        } else {
            friendCodeText.text = "<color=#777777>My Friend Code:</color> " + Singleton<FriendManager>.instance.friendCode;
            friendCodeInput.interactable = true;
            facebookButton.interactable = true;
        }

        if (Singleton<FriendManager>.instance.IsLoggedInToFacebook()) {
            // The same button either links an account or, once linked, invites friends.
            // FacebookClicked branches on the same check.
            facebookButton.GetComponentInChildren<Text>().text = "Invite Friends";
        } else {
            facebookButton.GetComponentInChildren<Text>().text = "Connect";
        }

        var totalBoosts = Singleton<FriendManager>.instance.GetTotalFriendBoosts();
        if (totalBoosts > 0f) {
            // Only positive totals reach this line, so the format prints a plus sign; for example,
            // 0.25 becomes +25% votes/sec.
            totalBoostText.text = "Friend Support: " + (totalBoosts * 100).ToString("+#;-#;0") + "% votes/sec";
        } else {
            totalBoostText.text = string.Empty;
        }
    }

    /// <summary>
    /// Rebuilds the sections and their order from scratch. A status of "t" means a received request
    /// and "s" a suggestion. Only "f" entries with new messages go to the inbox. Everything else,
    /// including other statuses, falls into Friends.
    /// </summary>
    private void UpdateFriendsList() {
        // Sort the friends data into keys and values.
        var inboxFriends = new List<FriendData>();
        var requestFriends = new List<FriendData>();
        var suggestedFriends = new List<FriendData>();
        var otherFriends = new List<FriendData>();
        // Iterates a copy of the manager's values rather than the dictionary itself.
        var values = new List<FriendData>(Singleton<FriendManager>.instance.allFriends.Values);
        for (int i = 0; i < values.Count; i++) {
            FriendData friend = values[i];
            if (friend.status == FriendManager.vTheyRequested) {
                // If this is a friend request you received.
                requestFriends.Add(friend);
            }
            else if (friend.status == FriendManager.vSuggested) {
                // If this is a friend that was suggested to you, but you didn't add.
                suggestedFriends.Add(friend);
            }
            else if (friend.status == FriendManager.vFriends && friend.HasNewMessages(lastCheckedMessages)) {
                // If this is a friend with new messages, add it to the inbox.
                inboxFriends.Add(friend);
            }
            else {
                otherFriends.Add(friend);
            }
        }

        // Sort friends by Boost state.
        var boostAvailableCache = new Dictionary<string, bool>();
        // The resulting order puts friends with a boost to collect first. Next come accepted
        // friends whose YouBoostedRemaining is at or below zero, then other accepted friends, then
        // everyone else. Both accepted groups put higher TheyBoostedRemaining first. List.Sort is
        // not stable, so friends that compare equal have no fixed order.
        otherFriends.Sort((FriendData x, FriendData y) =>
        {
            // Sort friends that can be given a Boost to the top.
            bool xBoostAvailable;
            if (!boostAvailableCache.TryGetValue(x.friendId, out xBoostAvailable))
            {
                xBoostAvailable = (x.status == FriendManager.vFriends && Singleton<FriendManager>.instance.BoostAvailable(x.friendId));
                boostAvailableCache[x.friendId] = xBoostAvailable;
            }

            bool yBoostAvailable;
            if (!boostAvailableCache.TryGetValue(y.friendId, out yBoostAvailable))
            {
                yBoostAvailable = (y.status == FriendManager.vFriends && Singleton<FriendManager>.instance.BoostAvailable(y.friendId));
                boostAvailableCache[y.friendId] = yBoostAvailable;
            }

            if (xBoostAvailable && yBoostAvailable)
            {
                return 0;
            }
            else if (xBoostAvailable)
            {
                return -1;
            }
            else if (yBoostAvailable)
            {
                return 1;
            }

            // See how many friends you haven't boosted yet.
            bool xYouNeedToBoost = (x.status == FriendManager.vFriends && x.YouBoostedRemaining() <= 0);
            bool yYouNeedToBoost = (y.status == FriendManager.vFriends && y.YouBoostedRemaining() <= 0);

            // If these two friends change state, go by how many support their friends is giving them.
            if (xYouNeedToBoost && yYouNeedToBoost)
            {
                // Sort by friend boost.
                return y.TheyBoostedRemaining().CompareTo(x.TheyBoostedRemaining());
            }
            else if (xYouNeedToBoost)
            {
                return -1;
            }
            else if (yYouNeedToBoost)
            {
                return 1;
            }
            else
            {
                // Sort by state, if they are accepted.
                // These friends are fully boosted.
                if (x.status == FriendManager.vFriends && y.status == FriendManager.vFriends)
                {
                    return y.TheyBoostedRemaining().CompareTo(x.TheyBoostedRemaining());
                }
                else if (x.status == FriendManager.vFriends)
                {
                    return -1;
                }
                else if (y.status == FriendManager.vFriends)
                {
                    return 1;
                }

                // Keep other friends at the bottom of the list.
                return 0;
            }
        });

        // Build the game's friend table section data.
        tableSections = new List<FriendTableSection>();
        if (inboxFriends.Count > 0)
            tableSections.Add(new FriendTableSection("Inbox", inboxFriends, false));
        if (requestFriends.Count > 0)
            tableSections.Add(new FriendTableSection("Friend Requests", requestFriends, false));
        if (suggestedFriends.Count > 0)
            tableSections.Add(new FriendTableSection("Recommended Friends", suggestedFriends, false));
        if (otherFriends.Count > 0)
            tableSections.Add(new FriendTableSection("Friends", otherFriends, true));

        // Show no friends label, if no friends.
        noFriendsLabel.gameObject.SetActive(Singleton<FriendManager>.instance.allFriends.Count == 0);
    }

    /// <summary>
    /// Replaces each listed record with the manager's current object of the same id, keeping
    /// section membership and order. Ids no longer in the manager keep their old record.
    /// </summary>
    private void RefreshFriendsList()
    {
        // Only updates existing friends, not the table order.
        for (int i = 0; i < tableSections.Count; i++)
        {
            for (int j = 0; j < tableSections[i].friends.Count; j++)
            {
                FriendData friend = tableSections[i].friends[j];
                FriendData realFriend;
                if (Singleton<FriendManager>.instance.allFriends.TryGetValue(friend.friendId, out realFriend)) {
                    tableSections[i].friends[j] = realFriend;
                }
            }
        }
    }

    /// <summary>
    /// Full rebuild that regroups and resorts, so a friend may move between sections.
    /// </summary>
    private void FriendListUpdated(bool result)
    {
        UpdateFriendsList();
        UpdateUI();
        if (tableview.dataSource != null)
        {
            tableview.ReloadData();
        }
    }

    /// <summary>
    /// Lighter path: records are swapped in place without regrouping, then the first friend cell
    /// showing this id is rebound.
    /// </summary>
    private void FriendInfoUpdated(string friendID)
    {
        RefreshFriendsList();
        UpdateUI();
        UpdateFriendButtonCell();
        if (tableview.dataSource != null)
        {
            // Scans every row index. The cast turns separator and button rows into null, so only
            // friend cells are compared.
            int count = tableview.dataSource.GetNumberOfRowsForTableView(tableview);
            for (int i = 0; i < count; i++)
            {
                FriendListCell cell = tableview.GetCellAtRow(i) as FriendListCell;
                if (cell != null && cell.friendData != null && cell.friendData.friendId == friendID)
                {
                    cell.SetFriendData(cell.friendData, lastCheckedMessages);
                    break;
                }
            }
        }
    }

    public void CloseButtonClicked() {
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseButtonClicked;

        // Saves the open time as the next cutoff. It is written before the badge refresh below,
        // which reads the cutoff back from player preferences.
        PlayerPrefs.SetString("lastCheckedMessages", newLastCheckedMessages.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        PlayerPrefs.Save();

        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);

        // The badge recounts requests, boosts and new messages against the cutoff just saved.
        Singleton<GameController>.instance.friendListButton.UpdateUI();
        gameObject.SetActive(false);
    }

    public void FriendCodeButtonClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        friendCodeDialog.SetActive(true);
        // Removed in CloseFriendCodeDialogClicked or InviteClicked, whichever closes the dialog.
        Singleton<GameController>.instance.OnBackButtonPressed += CloseFriendCodeDialogClicked;
    }

    public void CloseFriendCodeDialogClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        friendCodeDialog.SetActive(false);
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseFriendCodeDialogClicked;
    }

    public void CloseShareFriendCodeDialogClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        shareFriendCodeDialog.SetActive(false);
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseShareFriendCodeDialogClicked;
    }

    public void InviteClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        // Captured now because the field is cleared when the request finishes.
        string friendCode = friendCodeInput.text;
        inviting = true;
        inviteButton.interactable = false;
        friendCodeInput.interactable = false;
        friendCodeDialog.SetActive(false);
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseFriendCodeDialogClicked;
        // The toast shows before any reply arrives. A failure surfaces later as a dialog from the
        // callback.
        ShowToaster("Friend request sent");
        // A null error string means success. Either way, the form is reset for another code.
        Singleton<FriendManager>.instance.AddFriendByFriendCode(friendCode, (string errString) => {
            inviting = false;
            friendCodeInput.text = string.Empty;
            friendCodeInput.interactable = true;
            inviteButton.interactable = true;
            if (errString != null) {
                Singleton<GameController>.instance.GetGenericDialog().ShowDialog(errString, false, null);
            }
        });
    }

    public void ShareFriendCodePressed()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        // This copy carries a text prefix, while CopyButtonClicked copies the bare code.
        UniClipboard.SetText("My friend code: " + Singleton<FriendManager>.instance.friendCode);
        shareFriendCodeDialog.SetActive(true);
        Singleton<GameController>.instance.OnBackButtonPressed += CloseShareFriendCodeDialogClicked;
    }

    public void CopyButtonClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        UniClipboard.SetText(Singleton<FriendManager>.instance.friendCode);
        shareFriendCodeDialog.SetActive(false);
        Singleton<GameController>.instance.OnBackButtonPressed -= CloseShareFriendCodeDialogClicked;
        ShowToaster("Friend code copied");
    }

    public void ShareCodeToFacebookClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        ShareCodeToFacebook();
    }

    private void ShareCodeToFacebook()
    {
        Singleton<FriendManager>.instance.ShareToFacebook(
            "http://www.facebook.com/examplegame", 
            "Add me via Facebook or friend code: " + Singleton<FriendManager>.instance.friendCode,
            (bool result) =>
            {
                // Only a successful share closes the dialog and removes its back-button handler.
                // On failure the dialog stays open.
                if (result)
                {
                    ShowToaster("Friend code shared");
                    shareFriendCodeDialog.SetActive(false);
                    Singleton<GameController>.instance.OnBackButtonPressed -= CloseShareFriendCodeDialogClicked;
                }
            });
    }

    public void SupportAllClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        // Works over a snapshot list, so the dictionary can change during the sends without
        // disturbing the loop.
        List<FriendData> friends = new List<FriendData>(Singleton<FriendManager>.instance.allFriends.Values);
        for (int i = 0; i < friends.Count; i++) {
            // This is the same test used by the sort's second group and the button cell's support
            // state.
            if (friends[i].status == FriendManager.vFriends && friends[i].YouBoostedRemaining() <= 0d) {
                Singleton<FriendManager>.instance.SendBoostToFriend(friends[i].friendId);
            }
        }
    }

    public void AcceptAllClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        List<FriendData> friends = new List<FriendData>(Singleton<FriendManager>.instance.allFriends.Values);
        for (int i = 0; i < friends.Count; i++) {
            // Unlike Support All, status is not checked, so any friend with a boost waiting is
            // collected.
            if (Singleton<FriendManager>.instance.BoostAvailable(friends[i].friendId)) {
                Singleton<FriendManager>.instance.AcceptBoost(friends[i].friendId);
            }
        }
    }

    public void FacebookClicked() {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        // Disabled until the manager's callback fires, blocking repeat taps.
        facebookButton.interactable = false;
        if (Singleton<FriendManager>.instance.IsLoggedInToFacebook()) {
            Singleton<FriendManager>.instance.InviteFriendsToFacebook((bool result) => {
                facebookButton.interactable = true;
            });
        } else {
            Singleton<FriendManager>.instance.LoginToFacebook((bool result, PlayFabError error, string accessToken) => {
                facebookButton.interactable = true;
                Singleton<GameManager>.instance.SaveCatInformation();
                // Relabels the Facebook button and rechecks limits after the login attempt.
                UpdateUI();
                // For an account already linked elsewhere, the path depends on whether the
                // unlinkFBError preference exists. With it present, the player is offered a
                // support conversation prefilled with the access token. Otherwise the token is
                // stored and the game is reset.
                if (error != null && error.Error == PlayFabErrorCode.LinkedAccountAlreadyClaimed) {
                    if (PlayerPrefs.HasKey("unlinkFBError")) {
                        Singleton<GameController>.instance.GetGenericDialog().ShowDialog("We were unable to unlink your Facebook account. Click OK to contact customer service.", true, (bool okayClicked) => {
                            if (okayClicked) {
                                Helpshift.HelpshiftSdk supportObj = Helpshift.HelpshiftSdk.getInstance();
                                supportObj.install();
                                supportObj.setUserIdentifier(Singleton<BackendManager>.instance.playfabID);
                                string prefillText = "Please unlink my Facebook account. Access token: \n\n" + accessToken;
                                var options = new Dictionary<string, object>();
                                options["conversationPrefillText"] = prefillText;
                                supportObj.showConversation(options);
                            }
                        });
                    } else {
                        Singleton<GameController>.instance.GetGenericDialog().ShowDialog("This Facebook account is already linked. To unlink it, tap OK to reload the game, then try again.", true, (bool okayClicked) => {
                            if (okayClicked) {
                                // Stored and flushed to disk with PlayerPrefs.Save before
                                // ResetGame runs.
                                PlayerPrefs.SetString("unlinkFacebookToken", accessToken);
                                PlayerPrefs.Save();
                                Singleton<GameManager>.instance.ResetGame(true);
                            }
                        });
                    }
                }
            });
        }
    }

    public void ShowToaster(string msg) {
        // The first call builds the chain from the toaster's current spot. It slides up 1.5 times
        // its height over 0.2 s, holds for 1 s, then slides back over 0.2 s; for example, a height
        // of 40 moves it 60 units.
        if (toasterTween == null) {
            toasterTween = new GoTweenChain();
            toasterTween.append(Go.to(toaster.transform, 0.2f, new GoTweenConfig().localPosition(new Vector2(toaster.transform.localPosition.x, toaster.transform.localPosition.y + toaster.rectTransform.rect.height * 1.5f)).setEaseType(GoEaseType.SineOut)));
            toasterTween.appendDelay(1f);
            toasterTween.append(Go.to(toaster.transform, 0.2f, new GoTweenConfig().localPosition(new Vector2(toaster.transform.localPosition.x, toaster.transform.localPosition.y)).setEaseType(GoEaseType.SineOut)));
        } else {
            // Completing then rewinding snaps a running toast to its end and back to the start, so
            // a new message replays the whole animation.
            toasterTween.complete();
            toasterTween.rewind(true);
        }
        toasterLabel.text = msg;
        toasterTween.play();
    }

    private void UpdateFriendButtonCell()
    {
        // There is nothing to style until the table has created the button row.
        if (friendButtonCell == null)
        {
            return;
        }

        bool collectAvailable = false;
        bool supportAvailable = false;
        for (int i = 0; i < tableSections.Count; i++) {
            for (int j = 0; j < tableSections[i].friends.Count; j++) {
                FriendData friend = tableSections[i].friends[j];
                // Collect wins over Support, so once a boost is waiting the button collects
                // instead.
                if (Singleton<FriendManager>.instance.BoostAvailable(friend.friendId))
                {
                    collectAvailable = true;
                    break;
                }
                else if (friend.status == FriendManager.vFriends && friend.YouBoostedRemaining() <= 0)
                {
                    supportAvailable = true;
                }
            }
        }

        var button = friendButtonCell.GetComponent<Button>();
        // Listeners are cleared on every call, so repeated updates leave at most one handler.
        button.onClick.RemoveAllListeners();
        if (collectAvailable) {
            // Collect uses the gold sprite from the friend cell prefab, and clearing the override
            // restores the default look.
            button.image.overrideSprite = friendListCellPrefab.goldButtonSprite;
            button.GetComponentInChildren<Text>().text = "Collect All";
            button.onClick.AddListener(AcceptAllClicked);
            button.interactable = true;
        } else {
            button.image.overrideSprite = null;
            button.GetComponentInChildren<Text>().text = "Support All";
            // With nobody to support, the button is disabled and gets no listener.
            button.interactable = supportAvailable;
            if (supportAvailable)
            {
                button.onClick.AddListener(SupportAllClicked);
            }
        }
    }

    /// <summary>
    /// Refreshes labels and limits from the manager's state once it has logged out.
    /// </summary>
    public void Logout() {
        Singleton<FriendManager>.instance.Logout();
        UpdateUI();
    }

}
