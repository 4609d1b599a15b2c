/*
 * Renders one friend row in a table view. SetFriendData fills the texts and the cat's look from
 * the friend's tag dictionary, then chooses which accept, reject, chat and boost controls are
 * shown or enabled from the friend's status and boost counts. Each click handler plays a tap
 * sound, disables its own button, and passes the action to the FriendManager singleton. Only a
 * cancelled remove dialog turns a button back on here; otherwise button states change again only
 * on the next SetFriendData call. The office text can be overwritten three times in order: tag
 * value, then "Supporting You", then "Sent you a message", so the last one that applies wins.
 */
using UnityEngine;
using UnityEngine.UI;

using Tacticsoft;
using System;

using Opencoding.CommandHandlerSystem;
using Opencoding.CommandHandlers;

public class FriendListCell : TableViewCell
{
    public Cat cat;
    public Image newChatImage;
    public Text nameText;
    public Text officeText;
    public Text sloganText;
    public Button chatButton;
    public Button acceptButton;
    public Button boostButton;
    public Button rejectButton; // Used for the "Remove Friend" action

    public Image supportingImage;
    public Sprite supportingBackground;
    public Sprite goldButtonSprite;

    public Image catBackground;
    public Image infoBackground;

    public GameObject FBInfoPanel;
    public Image photoImage, photoImageMask;
    public Text realNameText;

    /// <summary>
    /// Holds the entry passed to SetFriendData. Every click handler reads its status or friendId,
    /// so SetFriendData must run before any of them.
    /// </summary>
    public FriendData friendData;


    void Start()
    {
    }

    void Update()
    {
    }

    public void SetFriendData(FriendData friendData, DateTime lastCheckedMessages)
    {
        this.friendData = friendData;

        // Runs before the tags check, so the cat is reset even when tags is null. The name, office
        // and slogan texts are not cleared, so a missing tags dictionary or missing key keeps
        // whatever text was already there.
        cat.ResetAppearance();
        if (friendData.tags != null)
        {
            // Update name
            string value;
            if (friendData.tags.TryGetValue("name", out value))
                nameText.text = value;

            // Update office
            if (friendData.tags.TryGetValue("office", out value))
                officeText.text = "<color=#67DDDDFF>" + value + "</color>";

            // Update slogan
            if (friendData.tags.TryGetValue("slogan", out value))
                sloganText.text = value;

            // Update cat display
            Singleton<CustomizationManager>.instance.UpdateCatDisplay(cat, Singleton<CustomizationManager>.instance.CreateEquipmentMapFromDict(friendData.tags));
        }

        // Clears both background overrides first, so only the supporting branch below can set
        // them.
        catBackground.overrideSprite = null;
        infoBackground.overrideSprite = null;

        // Suggested and TheyRequested set the controls the same way; AcceptClicked is where they
        // differ. A status matching none of the four branches leaves the button states unchanged.
        if (friendData.status == FriendManager.vSuggested)
        {
            // Can send a friend request
            acceptButton.gameObject.SetActive(true);
            acceptButton.interactable = true;
            chatButton.interactable = false;
            rejectButton.gameObject.SetActive(true);
            rejectButton.interactable = true;
            boostButton.gameObject.SetActive(false);
        }
        else if (friendData.status == FriendManager.vTheyRequested)
        {
            // Friend request received, can accept it
            acceptButton.gameObject.SetActive(true);
            acceptButton.interactable = true;
            chatButton.interactable = false;
            rejectButton.gameObject.SetActive(true);
            rejectButton.interactable = true;
            boostButton.gameObject.SetActive(false);
        }
        else if (friendData.status == FriendManager.vYouRequested)
        {
            // Awaiting friend response, can delete friend from list if needed
            rejectButton.gameObject.SetActive(true);
            rejectButton.interactable = true;
            chatButton.interactable = false;
            // Accept is hidden because the request is already sent; only reject stays usable.
            acceptButton.gameObject.SetActive(false);
            boostButton.gameObject.SetActive(false);
        }
        else if (friendData.status == FriendManager.vFriends) {
            // Actual friends
            acceptButton.gameObject.SetActive(false);
            rejectButton.gameObject.SetActive(false);
            chatButton.interactable = true;
            boostButton.gameObject.SetActive(true);

            // A pending boost takes precedence: the "Collect" path skips the supporting background
            // and the YouBoostedRemaining check.
            bool boostAvailable = Singleton<FriendManager>.instance.BoostAvailable(friendData.friendId);

            if (boostAvailable)
            {
                // Friend boosted us
                boostButton.GetComponentInChildren<Text>().text = "Collect";
                supportingImage.gameObject.SetActive(false);
                boostButton.image.overrideSprite = goldButtonSprite;
                boostButton.interactable = true;
            }
            else
            {
                // We can boost a friend
                boostButton.GetComponentInChildren<Text>().text = "Support";
                boostButton.image.overrideSprite = null;

                // A positive count swaps both backgrounds and replaces the office text. Zero or
                // less keeps the backgrounds cleared above.
                if (friendData.TheyBoostedRemaining () > 0)
                {
                    catBackground.overrideSprite = supportingBackground;
                    infoBackground.overrideSprite = supportingBackground;
                    // Also show related text
                    officeText.text = "<color=#FFD323FF>Supporting You</color>";
                }

                // This matches BoostClicked, which sends a boost only when this count is zero or
                // less. A positive count shows the supporting image and disables the button.
                if (friendData.YouBoostedRemaining() > 0)
                {
                    // We boosted friend already
                    supportingImage.gameObject.SetActive(true);
                    boostButton.interactable = false;
                }
                else
                {
                    // We can boost this friend
                    supportingImage.gameObject.SetActive(false);
                    boostButton.interactable = true;
                }
            }
        }

        // Show real profile name if possible
        if (friendData.profilePhoto != null && !String.IsNullOrEmpty(friendData.GetRealName()))
        {
            // The panel appears only when there is both a photo and a non-empty real name. The
            // slogan is hidden while the panel shows.
            FBInfoPanel.SetActive(true);
            sloganText.enabled = false;
            realNameText.text = friendData.GetRealName();
            photoImage.sprite = friendData.profilePhoto;
        }
        else
        {
            FBInfoPanel.SetActive(false);
            sloganText.enabled = true;
        }

        // Show "Sent you a message" label if we have new messages
        bool hasNewMessages = friendData.HasNewMessages(lastCheckedMessages);
        // This runs last, so the message label overrides any office text set earlier, including
        // "Supporting You".
        newChatImage.gameObject.SetActive(hasNewMessages);
        if (hasNewMessages)
            officeText.text = "<color=#FFD323FF>Sent you a message</color>";
    }

    public void AcceptClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
        // Both buttons are disabled at once, so a second tap cannot repeat the request. For
        // statuses other than the two below, nothing is sent and the buttons stay disabled.
        acceptButton.interactable = false;
        rejectButton.interactable = false;

        if (friendData.status == FriendManager.vSuggested)
        {
            // Send a friend request
            Singleton<GameController>.instance.friendsList.ShowToaster("Friend request sent");
            Singleton<FriendManager>.instance.QueueAddFriend(friendData);
        }
        else if (friendData.status == FriendManager.vTheyRequested)
        {
            // We've got friend request
            Singleton<FriendManager>.instance.AcceptFriend(friendData.friendId);
        }
    }

    public void BoostClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
        // If no boost is pending and YouBoostedRemaining is still positive, neither branch runs
        // and the button just stays disabled.
        boostButton.interactable = false;

        bool boostAvailable = Singleton<FriendManager>.instance.BoostAvailable(friendData.friendId);

        if (boostAvailable)
        {
            Singleton<FriendManager>.instance.AcceptBoost(friendData.friendId);
        }
        else if (friendData.YouBoostedRemaining() <= 0)
        {
            // User doesn't have our boost
            cat.ResetAndStartAnimation("active");
            // The cat animation starts before the boost is sent to the manager.
            Singleton<FriendManager>.instance.SendBoostToFriend(friendData.friendId);
        }
    }

    public void RejectButtonClicked()
    {
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
        rejectButton.interactable = false;
        // The callback runs after the dialog closes. Confirming calls RemoveFriend and leaves the
        // button disabled; cancelling re-enables it so the user can try again.
        Singleton<GameController>.instance.GetGenericDialog().ShowDialog("Are you sure you want to remove this friend?", true, (bool okayClicked) => {
            if (okayClicked)
            {
                // Remove from friends
                Singleton<FriendManager>.instance.RemoveFriend(friendData.friendId);
            }
            else
            {
                rejectButton.interactable = true;
            }
        });
    }
}
