// Stands in for the game's PlayFab cloud-script functions: each works on the shared stand-in store (inboxes, user data,
// live-event groups) and answers in the shape the game's callers parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	/// <summary>
	/// Run turns the parameter into a JsonObject through a JSON round trip, picks a function by
	/// name and lets it change the loaded store's players, inbox entries and live-event groups in
	/// place; ExecuteCloudScript's Call then saves the store. Answers are JsonObjects, with
	/// per-player records wrapped as a "Value" JSON string.
	/// </summary>
	internal static class StandInCloudScript
	{
		const int FRIENDS_MAX = 100;
		const int CHATS_MAX = 5;
		const int GROUP_SIZE = 100;

		public static ExecuteCloudScriptResult Run(StandInStore store, string callerId, string functionName, object parameter)
		{
			var args = parameter == null ? null : SimpleJson.DeserializeObject(SimpleJson.SerializeObject(parameter)) as JsonObject;
			if (args == null)
				args = new JsonObject();
			var me = store.players[callerId];

			JsonObject result;
			switch (functionName) {
				case "getFriendData": result = GetFriendData(store, me); break;
				case "findFacebookFriends": result = FindFacebookFriends(store, args); break;
				case "sendFriendRequest": result = SendFriendRequest(store, callerId, me, args); break;
				case "acceptFriendRequest": result = AcceptFriendRequest(store, callerId, me, args); break;
				case "removeFriend": result = RemoveFriend(store, callerId, me, args); break;
				case "sendChat": result = SendChat(store, callerId, me, args); break;
				case "sendBoosts": result = SendBoosts(store, callerId, me, args); break;
				case "updateFriendTags": result = UpdateFriendTags(store, me, args); break;
				case "joinLiveEvent": result = JoinLiveEvent(store, callerId, args); break;
				case "reportLiveEvent": result = ReportLiveEvent(store, callerId, args); break;
				case "sendPushNotif": result = SendPushNotif(store, callerId, args); break;
				default:
					// The SDK's ScriptExecutionError also names an Error code, which this stub
					// cannot carry.
					return new ExecuteCloudScriptResult {
						Error = new ScriptExecutionError { Message = "No function named " + functionName + " was found to execute", StackTrace = "" },
						Logs = new List<LogStatement>()
					};
			}
			// Logs is always empty here; in PlayFab it holds what the script logged.
			return new ExecuteCloudScriptResult { FunctionResult = result, Logs = new List<LogStatement>() };
		}

		#region Friends

		/// <summary>The caller's inbox (each entry as a JSON string under "Value", with the friend's current public tags) and
		/// the caller's boostQueue / acceptQueue / refreshQueue user data.</summary>
		static JsonObject GetFriendData(StandInStore store, StandInPlayer me)
		{
			var inbox = new JsonObject();
			foreach (var pair in me.inbox) {
				var friend = store.Player(pair.Key);
				if (friend != null)
					pair.Value.t = MergeTags(pair.Value.t, PublicTags(friend));
				inbox[pair.Key] = Record(EntryJson(pair.Value));
			}
			var friendData = new JsonObject();
			foreach (var key in new[] { "boostQueue", "acceptQueue", "refreshQueue" }) {
				StandInDataRecord record;
				if (me.data.TryGetValue(key, out record))
					friendData[key] = Record(record.value);
			}
			return new JsonObject { { "inbox", inbox }, { "friendData", friendData } };
		}

		/// <summary>The public tags of each asked-for player that exists.</summary>
		static JsonObject FindFacebookFriends(StandInStore store, JsonObject args)
		{
			var result = new JsonObject();
			foreach (var friendId in Strings(Get(args, "friendIds"))) {
				var friend = store.Player(friendId);
				if (friend != null)
					result[friendId] = new JsonObject { { "t", Array(PublicTags(friend)) } };
			}
			return result;
		}

		/// <summary>The target's inbox gets a request ("t") with the sender's tags, the sender's a sent request ("y") with the
		/// target's tags. If the target had already asked the sender, both become friends. Refused when the target's inbox is full.</summary>
		static JsonObject SendFriendRequest(StandInStore store, string myId, StandInPlayer me, JsonObject args)
		{
			string friendId = Get(args, "friendId") as string;
			var friend = store.Player(friendId);
			if (friend == null || friendId == myId || (!friend.inbox.ContainsKey(myId) && friend.inbox.Count >= FRIENDS_MAX))
				return new JsonObject { { "success", false } };

			var friendTags = PublicTags(friend);
			var mine = Entry(me, friendId);
			var theirs = Entry(friend, myId);
			if (mine.s == FriendStatus.TheyRequested || mine.s == FriendStatus.Friends) {
				mine.s = FriendStatus.Friends;
				theirs.s = FriendStatus.Friends;
			} else {
				mine.s = FriendStatus.YouRequested;
				theirs.s = FriendStatus.TheyRequested;
			}
			mine.t = MergeTags(mine.t, friendTags);
			theirs.t = MergeTags(theirs.t, Strings(Get(args, "tags")));
			return new JsonObject { { "success", true }, { "t", Array(mine.t) } };
		}

		/// <summary>A request the caller received becomes a friendship on both sides; answers the friend's tags.</summary>
		static JsonObject AcceptFriendRequest(StandInStore store, string myId, StandInPlayer me, JsonObject args)
		{
			string friendId = Get(args, "friendId") as string;
			var friend = store.Player(friendId);
			StandInInboxEntry mine;
			if (friend == null || !me.inbox.TryGetValue(friendId, out mine))
				return new JsonObject { { "t", Array(friend == null ? new List<string>() : PublicTags(friend)) } };

			if (mine.s == FriendStatus.TheyRequested || mine.s == FriendStatus.Friends) {
				var theirs = Entry(friend, myId);
				mine.s = FriendStatus.Friends;
				theirs.s = FriendStatus.Friends;
				theirs.t = MergeTags(theirs.t, PublicTags(me));
			}
			mine.t = MergeTags(mine.t, PublicTags(friend));
			return new JsonObject { { "t", Array(mine.t) } };
		}

		/// <summary>Removes the pair's entries from both inboxes (a request, a sent request or a friendship).</summary>
		static JsonObject RemoveFriend(StandInStore store, string myId, StandInPlayer me, JsonObject args)
		{
			string friendId = Get(args, "friendId") as string;
			bool removed = friendId != null && me.inbox.Remove(friendId);
			var friend = store.Player(friendId);
			if (friend != null)
				removed = friend.inbox.Remove(myId) || removed;
			return new JsonObject { { "removed", removed } };
		}

		/// <summary>Adds the message to both inboxes ("o" for the sender, "i" for the receiver), keeping the last five.</summary>
		static JsonObject SendChat(StandInStore store, string myId, StandInPlayer me, JsonObject args)
		{
			string friendId = Get(args, "friendId") as string;
			var friend = store.Player(friendId);
			StandInInboxEntry mine, theirs;
			if (friend == null || !me.inbox.TryGetValue(friendId, out mine) || !friend.inbox.TryGetValue(myId, out theirs))
				return new JsonObject { { "sent", false } };

			string message = Get(args, "message") as string;
			string date = Get(args, "chatTime") as string ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
			AddChat(mine, new StandInChat { s = "o", m = message, d = date });
			AddChat(theirs, new StandInChat { s = "i", m = message, d = date });
			return new JsonObject { { "sent", true } };
		}

		/// <summary>For each friend in friendIds (id: date): the sender's entry records it supported them ("y") and the
		/// receiver's entry records the support received ("b"), to be collected there.</summary>
		static JsonObject SendBoosts(StandInStore store, string myId, StandInPlayer me, JsonObject args)
		{
			var sent = new JsonArray();
			var friendIds = Get(args, "friendIds") as JsonObject;
			if (friendIds != null) {
				foreach (var pair in friendIds) {
					var friend = store.Player(pair.Key);
					StandInInboxEntry mine, theirs;
					if (friend == null || !me.inbox.TryGetValue(pair.Key, out mine) || !friend.inbox.TryGetValue(myId, out theirs)
							|| mine.s != FriendStatus.Friends || theirs.s != FriendStatus.Friends)
						continue;
					string date = pair.Value as string;
					mine.y = date;
					theirs.b = date;
					sent.Add(pair.Key);
				}
			}
			return new JsonObject { { "sent", sent } };
		}

		/// <summary>Notes refreshTime in the caller's refreshQueue user data and answers the friend's current tags.</summary>
		static JsonObject UpdateFriendTags(StandInStore store, StandInPlayer me, JsonObject args)
		{
			string friendId = Get(args, "friendId") as string;
			var friend = store.Player(friendId);
			if (friendId != null) {
				JsonObject refreshQueue = null;
				StandInDataRecord record;
				if (me.data.TryGetValue("refreshQueue", out record))
					refreshQueue = SimpleJson.DeserializeObject(record.value) as JsonObject;
				if (refreshQueue == null)
					refreshQueue = new JsonObject();
				refreshQueue[friendId] = Get(args, "refreshTime") as string;
				SetData(me, "refreshQueue", SimpleJson.SerializeObject(refreshQueue), UserDataPermission.Private);
			}

			var tags = friend == null ? new List<string>() : PublicTags(friend);
			StandInInboxEntry mine;
			if (friendId != null && me.inbox.TryGetValue(friendId, out mine)) {
				mine.t = MergeTags(mine.t, tags);
				tags = mine.t;
			}
			return new JsonObject { { "t", Array(tags) } };
		}

		static StandInInboxEntry Entry(StandInPlayer player, string otherId)
		{
			StandInInboxEntry entry;
			if (!player.inbox.TryGetValue(otherId, out entry)) {
				entry = new StandInInboxEntry();
				player.inbox[otherId] = entry;
			}
			return entry;
		}

		static void AddChat(StandInInboxEntry entry, StandInChat chat)
		{
			entry.c.Add(chat);
			while (entry.c.Count > CHATS_MAX)
				entry.c.RemoveAt(0);
		}

		static string EntryJson(StandInInboxEntry entry)
		{
			var json = new JsonObject { { "s", entry.s } };
			if (entry.y != null)
				json["y"] = entry.y;
			if (entry.b != null)
				json["b"] = entry.b;
			var chats = new JsonArray();
			foreach (var chat in entry.c)
				chats.Add(new JsonObject { { "s", chat.s }, { "m", chat.m }, { "d", chat.d } });
			json["c"] = chats;
			json["t"] = Array(entry.t);
			return SimpleJson.SerializeObject(json);
		}

		static class FriendStatus
		{
			public const string TheyRequested = "t";
			public const string YouRequested = "y";
			public const string Friends = "f";
		}

		#endregion

		#region Live events

		/// <summary>Puts the caller (score 0, its public info as tags) into a group of the running event named by identifier:
		/// its old group if it had one, else the first group with room, else a new one. Answers the group's players.</summary>
		static JsonObject JoinLiveEvent(StandInStore store, string myId, JsonObject args)
		{
			string identifier = Get(args, "identifier") as string;
			string version = Get(args, "version") as string;

			var liveEvent = FindLiveEvent(version, identifier);
			if (liveEvent == null)
				return new JsonObject { { "error", "No live event " + identifier } };
			DateTime start, end;
			if (!Date(liveEvent, "s", out start) || !Date(liveEvent, "e", out end) || DateTime.UtcNow < start || DateTime.UtcNow > end)
				return new JsonObject { { "error", "Live event " + identifier + " is not running" } };

			string groupId = null;
			string openGroupId = null;
			int groups = 0;
			foreach (var pair in store.liveEventGroups) {
				if (pair.Value.identifier != identifier || pair.Value.version != version)
					continue;
				groups++;
				if (pair.Value.members.ContainsKey(myId)) {
					groupId = pair.Key;
					break;
				}
				if (openGroupId == null && pair.Value.members.Count < GROUP_SIZE)
					openGroupId = pair.Key;
			}
			if (groupId == null)
				groupId = openGroupId;
			if (groupId == null) {
				groupId = identifier + "-" + version + "-" + (groups + 1);
				store.liveEventGroups[groupId] = new StandInGroup { identifier = identifier, version = version };
			}

			var group = store.liveEventGroups[groupId];
			group.members[myId] = new StandInGroupMember {
				s = 0,
				t = Strings(Get(args, "lineItems")),
				joined = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
			};
			return new JsonObject { { "groupId", groupId }, { "groupData", GroupData(group) } };
		}

		/// <summary>For each event key: sets the caller's score (when sent) and tags in its group and answers the group's players.</summary>
		static JsonObject ReportLiveEvent(StandInStore store, string myId, JsonObject args)
		{
			var groupData = new JsonObject();
			var events = Get(args, "events") as JsonObject;
			var lineItems = Get(args, "lineItems");
			if (events != null) {
				foreach (var pair in events) {
					var report = pair.Value as JsonObject;
					string groupId = report == null ? null : Get(report, "groupId") as string;
					StandInGroup group;
					if (groupId == null || !store.liveEventGroups.TryGetValue(groupId, out group))
						continue;
					StandInGroupMember member;
					if (group.members.TryGetValue(myId, out member)) {
						object score;
						if (report.TryGetValue("score", out score) && score != null)
							member.s = Convert.ToDouble(score, CultureInfo.InvariantCulture);
						if (lineItems != null)
							member.t = Strings(lineItems);
					}
					groupData[pair.Key] = GroupData(group);
				}
			}
			return new JsonObject { { "groupData", groupData } };
		}

		static JsonObject GroupData(StandInGroup group)
		{
			var data = new JsonObject();
			foreach (var pair in group.members) {
				var entry = new JsonObject { { "s", pair.Value.s }, { "t", Array(pair.Value.t) }, { "i", group.identifier } };
				data[pair.Key] = Record(SimpleJson.SerializeObject(entry));
			}
			return data;
		}

		static JsonObject FindLiveEvent(string version, string identifier)
		{
			string json;
			object events;
			if (version == null || !StandInStore.TitleData().TryGetValue("live_events_" + version, out json) || !SimpleJson.TryDeserializeObject(json, out events) || !(events is JsonObject))
				return null;
			foreach (var pair in (JsonObject) events) {
				var liveEvent = pair.Value as JsonObject;
				if (liveEvent != null && Get(liveEvent, "i") as string == identifier)
					return liveEvent;
			}
			return null;
		}

		static bool Date(JsonObject obj, string key, out DateTime date)
		{
			return DateTime.TryParse(Get(obj, key) as string, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out date);
		}

		#endregion

		#region Push

		/// <summary>Keeps the message with the receiving player and prints what the push service would deliver.</summary>
		static JsonObject SendPushNotif(StandInStore store, string myId, JsonObject args)
		{
			string targetId = Get(args, "Id") as string;
			var target = store.Player(targetId);
			if (target == null)
				return new JsonObject { { "sent", false } };
			var push = new StandInPush {
				from = myId,
				subject = Get(args, "Subject") as string,
				message = Get(args, "Msg") as string,
				date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture)
			};
			target.pushes.Add(push);
			Debug.Log("PlayFab push to " + targetId + (target.pushToken == null ? " (no device registered)" : " (device " + target.pushToken + ")") + ": " + push.subject + " - " + push.message);
			return new JsonObject { { "sent", target.pushToken != null } };
		}

		#endregion

		#region Helpers

		internal static void SetData(StandInPlayer player, string key, string value, UserDataPermission permission)
		{
			player.data[key] = new StandInDataRecord {
				value = value,
				permission = permission.ToString(),
				lastUpdated = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture)
			};
		}

		/// <summary>A player's public info (the "publicInfo" user data) as "key=value" tags.</summary>
		static List<string> PublicTags(StandInPlayer player)
		{
			var tags = new List<string>();
			StandInDataRecord record;
			object info;
			if (player.data.TryGetValue("publicInfo", out record) && SimpleJson.TryDeserializeObject(record.value, out info) && info is JsonObject) {
				foreach (var pair in (JsonObject) info)
					tags.Add(pair.Key + "=" + Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
			}
			return tags;
		}

		/// <summary>The stored tags with each key present in fresh replaced by its fresh value.</summary>
		static List<string> MergeTags(List<string> stored, List<string> fresh)
		{
			var merged = new Dictionary<string, string>();
			foreach (var list in new[] { stored, fresh }) {
				if (list == null)
					continue;
				foreach (var tag in list) {
					var split = tag.Split(new char[] { '=' }, 2);
					if (split.Length == 2)
						merged[split[0]] = split[1];
				}
			}
			var tags = new List<string>();
			foreach (var pair in merged)
				tags.Add(pair.Key + "=" + pair.Value);
			return tags;
		}

		static JsonObject Record(string value)
		{
			return new JsonObject { { "Value", value } };
		}

		static object Get(JsonObject obj, string key)
		{
			object value;
			obj.TryGetValue(key, out value);
			return value;
		}

		static List<string> Strings(object array)
		{
			var strings = new List<string>();
			var list = array as JsonArray;
			if (list != null) {
				foreach (var item in list) {
					if (item != null)
						strings.Add(Convert.ToString(item, CultureInfo.InvariantCulture));
				}
			}
			return strings;
		}

		static JsonArray Array(List<string> strings)
		{
			var array = new JsonArray();
			foreach (var s in strings)
				array.Add(s);
			return array;
		}

		#endregion
	}
}
