using System;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Badge on the friends button. It counts received requests plus accepted friends with a boost to
/// collect or new messages.
/// </summary>
public class FriendListButton : MonoBehaviour {

    public Image badge;
    public Text badgeText;

    // Use this for initialization
    void Start () {
        UpdateUI();
    }
	
	// Update is called once per frame
	void Update () {
	}

    public void UpdateUI() {
        // Last time user checked messages (through FriendDialog)
        DateTime lastCheckedMessages = DateTime.MinValue;
        string lastCheckedMessagesString = PlayerPrefs.GetString("lastCheckedMessages");
        if (!String.IsNullOrEmpty(lastCheckedMessagesString)) {
            // If the date fails to parse, DateTime.MinValue is kept and every message counts as
            // new. This must match the way FriendList reads the same key.
            DateTime.TryParse(lastCheckedMessagesString, out lastCheckedMessages);
            lastCheckedMessages = lastCheckedMessages.ToUniversalTime();
        }

        // Count the number of friends with messages.
        int friendMessagesCount = 0;
        List<FriendData> friends = new List<FriendData>(Singleton<FriendManager>.instance.allFriends.Values);
        for (int i = 0; i < friends.Count; i++) {
            FriendData friend = friends[i];
            if (friend.status == FriendManager.vTheyRequested) {
                // If this is a friend request you received.
                friendMessagesCount++;
            }
            else if (friend.status == FriendManager.vFriends) {
                // If this is a friend with a boost to collect or new messages, count it.
                if (Singleton<FriendManager>.instance.BoostAvailable(friend.friendId) || friend.HasNewMessages(lastCheckedMessages)) {
                    friendMessagesCount++;
                }
            }
        }

        // Update UI.
        badge.gameObject.SetActive(friendMessagesCount > 0);
        // The text is set even when the badge is hidden.
        badgeText.text = friendMessagesCount.ToString();
    }

}
