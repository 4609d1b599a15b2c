using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

/// <summary>
/// Table cell holding the sender, date and text of one chat message.
/// </summary>
public class FriendChatBubble : TableViewCell
{
	public Text senderText;
	public Text dateText;
	public Text chatText;
	public Image background;
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
