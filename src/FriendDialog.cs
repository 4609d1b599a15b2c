/*
 * Friend profile dialog showing one friend's name, office, slogan, cat look, optional photo and
 * real name, plus their chat history as a table of outgoing and incoming bubbles. SetFriendData
 * fills everything from a FriendData; FriendManager update events re-fetch that friend from
 * allFriends and refill it. The dialog is the table's data source and scrolls to the bottom after
 * each reload. Buttons close the dialog, remove the friend after confirmation, or send chat.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Opencoding.CommandHandlerSystem;

public class FriendDialog : MonoBehaviour, ITableViewDataSource
{
	public Text nameText;
	public Text officeText;
	public Text sloganText;
	public Cat cat;
	public Button closeButton;
	public Button removeButton;
	public Button chatButton;
    
    // Facebook stuff.
    public GameObject FBInfoPanel;
    public Image photoImage;
    public Image photoImageMask;
    public Text realNameText;

    // Chat stuff.
    public InputField chatText;
    public TableView tableview;
    public FriendChatBubble friendChatBubbleYouPrefab;
    public FriendChatBubble friendChatBubbleThemPrefab;
    
    public FriendData friendData;

    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        // With no friend or no chat list the table is simply empty.
        if (friendData != null && friendData.chats != null)
            return friendData.chats.Count;
        return 0;
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        // Both bubble kinds get the outgoing prefab's height.
        return (friendChatBubbleYouPrefab.transform as RectTransform).rect.height;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        FriendChatMessage message = friendData.chats[row];
        FriendChatBubble cell;

        // Outgoing messages use the "you" prefab labelled Me; any other status uses the "them"
        // prefab labelled with the shown name. A reusable cell is taken before instantiating a new
        // one.
        if (message.status == FriendChatMessage.vOutgoing)
        {
            cell = tableView.GetReusableCell(friendChatBubbleYouPrefab.reuseIdentifier) as FriendChatBubble;
            if (cell == null)
                cell = Instantiate(friendChatBubbleYouPrefab);
            cell.senderText.text = "Me";
        }
        else
        {
            cell = tableView.GetReusableCell(friendChatBubbleThemPrefab.reuseIdentifier) as FriendChatBubble;
            if (cell == null)
                cell = Instantiate(friendChatBubbleThemPrefab);
            cell.senderText.text = nameText.text;
        }

        // The date parsed when the message was read (MinValue when missing or unparsable), in
        // local time. "g" gives a short date and time in the current culture.
        cell.dateText.text = message.dateTime.ToLocalTime().ToString("g");
        cell.chatText.text = message.message;

        return cell;
    }

	void Start ()
    {
		Singleton<FriendManager>.instance.OnFriendInfoUpdated += FriendInfoUpdated;
		// A list update carries no friend id, so null makes the current friend refresh.
		Singleton<FriendManager>.instance.OnFriendListUpdated += (bool result) => { FriendInfoUpdated(null); } ;

        tableview.dataSource = this;
        tableview.ReloadData();
        // Scrolling to the full scrollable height shows the newest chat.
        tableview.scrollY = tableview.scrollableHeight;
	}

    void Update()
    {
        if (friendData != null)
        {
            // Send is enabled only while the input holds text.
            chatButton.interactable = chatText.text.Length > 0;
        }
    }

	void FriendInfoUpdated (string friendId = null)
	{
	    if (friendData != null)
	    {
            // Null means refresh regardless; another friend's id is ignored. A friend missing from
            // allFriends leaves the dialog unchanged.
            if (friendId == null || friendData.friendId == friendId) {
                FriendData updateData = null;
                Singleton<FriendManager>.instance.allFriends.TryGetValue(friendData.friendId, out updateData);
                
                if (updateData != null)
                    SetFriendData (updateData);
            }
	    }
	}

	public void SetFriendData (FriendData friendData)
	{
		this.friendData = friendData;

		// Set appearance.
		cat.ResetAppearance ();

		// Set name, office.
	    if (friendData.tags != null)
	    {
			string name;
			if (friendData.tags.TryGetValue("name", out name))
				nameText.text = name;

		    string office;
		    if (friendData.tags.TryGetValue("office", out office))
		        officeText.text = office;

			string slogan;
			if (friendData.tags.TryGetValue("slogan", out slogan))
				sloganText.text = slogan;
			
			// Equipment comes from the same tags, so without tags the reset appearance stays.
			Singleton<CustomizationManager>.instance.UpdateCatDisplay(cat, Singleton<CustomizationManager>.instance.CreateEquipmentMapFromDict(friendData.tags));
        }
		// The photo panel needs both a photo and a non-empty real name.
		if (friendData.profilePhoto != null && !string.IsNullOrEmpty(friendData.GetRealName()))
		{
			FBInfoPanel.SetActive(true);
			realNameText.text = friendData.GetRealName();
			photoImage.sprite = friendData.profilePhoto;
		}
		else
		{
			FBInfoPanel.SetActive(false);
		}
		// Reset button.
	    removeButton.interactable = true;
        // Skipped until Start assigns the data source, which reloads on its own.
        if (tableview.dataSource != null) {
            tableview.ReloadData();
            tableview.scrollY = tableview.scrollableHeight;
        }
	}

	public void CloseButtonClicked ()
	{
	    Singleton<GameController>.instance.OnBackButtonPressed -= CloseButtonClicked;
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		gameObject.SetActive (false);
	}

	public void RemoveButtonClicked ()
	{
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
		removeButton.interactable = false;
	    Singleton<GameController>.instance.GetGenericDialog().ShowDialog("Are you sure you want to remove this friend?", true, delegate(bool okayClicked)
	    {
	    	// On confirm the dialog closes before removal; on cancel the button is re-enabled.
	    	if (okayClicked) {
                CloseButtonClicked();
	    		Singleton<FriendManager>.instance.RemoveFriend(friendData.friendId);
	    	}
	    	else {
	    		removeButton.interactable = true;
	    	}
	    });
	}

    public void ChatButtonClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
        string message = chatText.text;
        // Clearing the input also disables send on the next Update.
        chatText.text = string.Empty;
        Singleton<FriendManager>.instance.SendChat(friendData.friendId, message);
    }
}
