using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// One friend as FriendManager keeps it: status ("t" they asked, "y" you asked, "f" friends,
/// "s" suggested), chats, public tags ("name", "office", "facebookId", ...) and the times support
/// was sent and collected. Times are UTC; a time never set is DateTime.MinValue.
/// </summary>
[Serializable]
public class FriendData
{
	public string friendId;
	[NonSerialized]
	public PlayFab.ClientModels.FriendInfo friendInfo;
	public string status;
	public List<FriendChatMessage> chats;
	public Dictionary<string, string> tags;
	/// <summary>
	/// When this player last sent support to the friend.
	/// </summary>
	public DateTime youBoosted = DateTime.MinValue;
	/// <summary>
	/// When the friend last sent support to this player.
	/// </summary>
	public DateTime theyBoosted = DateTime.MinValue;
	/// <summary>
	/// When this player last collected the friend's support.
	/// </summary>
	public DateTime boostAccepted = DateTime.MinValue;
	[NonSerialized]
	public Sprite profilePhoto;

	public FriendData(string friendId)
	{
		this.friendId = friendId;
	}

	/// <summary>
	/// youBoosted and theyBoosted are date strings ("yyyy-MM-ddTHH:mm:ssZ") or null.
	/// </summary>
	public FriendData(string friendId, PlayFab.ClientModels.FriendInfo friendInfo, string status, List<FriendChatMessage> chats, Dictionary<string, string> tags, string youBoosted, string theyBoosted)
	{
		this.friendId = friendId;
		this.friendInfo = friendInfo;
		this.status = status;
		this.chats = chats;
		this.tags = tags;
		this.youBoosted = ParseDate(youBoosted);
		this.theyBoosted = ParseDate(theyBoosted);
	}

	private static DateTime ParseDate(string date)
	{
		DateTime parsed;
		if (!string.IsNullOrEmpty(date) && DateTime.TryParse(date, out parsed))
		{
			return parsed.ToUniversalTime();
		}
		return DateTime.MinValue;
	}

	/// <summary>
	/// The friend sent support that has not been collected yet.
	/// </summary>
	public bool TheyBoosted()
	{
		return theyBoosted != DateTime.MinValue && theyBoosted > boostAccepted;
	}

	/// <summary>
	/// Seconds left on the friend's collected support, which runs for the gift cooldown from the
	/// moment it was collected; 0 when none is running.
	/// </summary>
	public double TheyBoostedRemaining()
	{
		return Remaining(boostAccepted);
	}

	/// <summary>
	/// Seconds until this player may support the friend again; 0 or less means now.
	/// </summary>
	public double YouBoostedRemaining()
	{
		return Remaining(youBoosted);
	}

	private static double Remaining(DateTime since)
	{
		if (since == DateTime.MinValue)
		{
			return 0;
		}
		double cooldown = Singleton<FriendManager>.instance.friendGiftCooldown;
		return Math.Max(0, cooldown - DateTime.UtcNow.Subtract(since).TotalSeconds);
	}

	public void SetTag(string key, string value)
	{
		if (tags == null)
		{
			tags = new Dictionary<string, string>();
		}
		tags[key] = value;
	}

	/// <summary>
	/// Sets a tag given as "key=value"; a string without '=' is ignored.
	/// </summary>
	public void SetTag(string keyAndValue)
	{
		string[] split = keyAndValue.Split(new char[] { '=' }, 2);
		if (split.Length == 2)
		{
			SetTag(split[0], split[1]);
		}
	}

	/// <summary>
	/// The tags as "key=value" strings.
	/// </summary>
	public List<string> GetTagList()
	{
		List<string> list = new List<string>();
		if (tags != null)
		{
			foreach (KeyValuePair<string, string> tag in tags)
			{
				list.Add(tag.Key + "=" + tag.Value);
			}
		}
		return list;
	}

	private string GetTag(string key)
	{
		string value = null;
		if (tags != null)
		{
			tags.TryGetValue(key, out value);
		}
		return value;
	}

	public string GetFacebookId()
	{
		return GetTag("facebookId");
	}

	public string GetPhotoURL()
	{
		return GetTag("facebookPhoto");
	}

	public string GetRealName()
	{
		return GetTag("facebookName");
	}

	/// <summary>
	/// True if the friend sent a message after lastChecked (UTC).
	/// </summary>
	public bool HasNewMessages(DateTime lastChecked)
	{
		if (chats == null)
		{
			return false;
		}
		for (int i = 0; i < chats.Count; i++)
		{
			if (chats[i].status == FriendChatMessage.vIncoming && chats[i].dateTime > lastChecked)
			{
				return true;
			}
		}
		return false;
	}

	public string Description()
	{
		return "FriendData " + friendId + " status=" + status
			+ " youBoosted=" + youBoosted.ToString("u") + " theyBoosted=" + theyBoosted.ToString("u")
			+ " boostAccepted=" + boostAccepted.ToString("u")
			+ " tags=[" + string.Join(", ", GetTagList().ToArray()) + "]";
	}

	public static string DebugPrint(List<FriendData> friends)
	{
		StringBuilder builder = new StringBuilder();
		builder.AppendLine(friends.Count + " friends:");
		for (int i = 0; i < friends.Count; i++)
		{
			builder.AppendLine(friends[i].Description());
		}
		return builder.ToString();
	}
}
