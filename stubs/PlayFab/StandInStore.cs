// Stands in for PlayFab's backend storage: one JSON file shared by every player of this machine (PLAYFAB_STANDIN_FILE,
// default <GAME_DATA_DIR>/../playfab-standin.json), read before each call and written after each change, and the title
// data from PlayFab/TitleData.json next to the program (or the file PLAYFAB_STANDIN_TITLEDATA names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace PlayFab
{
	internal class StandInStore
	{
		public Dictionary<string, StandInPlayer> players = new Dictionary<string, StandInPlayer>();
		public Dictionary<string, StandInGroup> liveEventGroups = new Dictionary<string, StandInGroup>();

		static readonly JsonSerializerOptions options = new JsonSerializerOptions {
			IncludeFields = true,
			WriteIndented = true,
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
			DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
		};

		static string FilePath()
		{
			string file = Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_FILE");
			if (String.IsNullOrEmpty(file))
				file = Path.Combine(Application.persistentDataPath, "..", "playfab-standin.json");
			return Path.GetFullPath(file);
		}

		public static StandInStore Load()
		{
			string file = FilePath();
			if (!File.Exists(file))
				return new StandInStore();
			return JsonSerializer.Deserialize<StandInStore>(File.ReadAllText(file), options);
		}

		public void Save()
		{
			string file = FilePath();
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			// Written to a side file and moved over, so another game process never reads half a file.
			string temp = file + "." + Environment.ProcessId + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(this, options));
			File.Move(temp, file, true);
		}

		public string NewPlayerId()
		{
			var random = new System.Random();
			string id;
			do {
				id = random.NextInt64(0x1000000000000000, long.MaxValue).ToString("X16");
			} while (players.ContainsKey(id));
			return id;
		}

		public string FindPlayerId(Func<StandInPlayer, bool> match)
		{
			foreach (var pair in players)
			{
				if (match(pair.Value))
					return pair.Key;
			}
			return null;
		}

		public StandInPlayer Player(string playFabId)
		{
			StandInPlayer player = null;
			if (playFabId != null)
				players.TryGetValue(playFabId, out player);
			return player;
		}

		/// <summary>Title data: each top-level value of TitleData.json (or of the file PLAYFAB_STANDIN_TITLEDATA names), strings as they are, objects and arrays as their JSON text.</summary>
		public static Dictionary<string, string> TitleData()
		{
			var data = new Dictionary<string, string>();
			string file = Environment.GetEnvironmentVariable("PLAYFAB_STANDIN_TITLEDATA");
			if (String.IsNullOrEmpty(file))
				file = Path.Combine(AppContext.BaseDirectory, "PlayFab", "TitleData.json");
			if (!File.Exists(file))
				return data;
			using (var doc = JsonDocument.Parse(File.ReadAllText(file)))
			{
				foreach (var p in doc.RootElement.EnumerateObject())
					data[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText();
			}
			return data;
		}
	}

	internal class StandInPlayer
	{
		public string created;
		public string customId;
		public string gameCenterId;
		public string googleId;
		public string facebookId;
		public string displayName;
		public Dictionary<string, StandInDataRecord> data = new Dictionary<string, StandInDataRecord>();
		/// <summary>The native friends list: friend's PlayFabId to the tags this player set on it.</summary>
		public Dictionary<string, List<string>> friends = new Dictionary<string, List<string>>();
		/// <summary>The cloud-script inbox: other player's PlayFabId to this player's entry about them.</summary>
		public Dictionary<string, StandInInboxEntry> inbox = new Dictionary<string, StandInInboxEntry>();
		public Dictionary<string, int> currency = new Dictionary<string, int>();
		public string currencyDay;
		public string pushToken;
		public List<StandInPush> pushes = new List<StandInPush>();
	}

	internal class StandInDataRecord
	{
		public string value;
		public string permission;
		public string lastUpdated;
	}

	/// <summary>One inbox entry: s status (t they requested, y you requested, f friends), y you boosted, b they boosted, c chats, t their tags.</summary>
	internal class StandInInboxEntry
	{
		public string s;
		public string y;
		public string b;
		public List<StandInChat> c = new List<StandInChat>();
		public List<string> t = new List<string>();
	}

	/// <summary>A chat line: s "o" sent by this player or "i" received, m the message, d its date.</summary>
	internal class StandInChat
	{
		public string s;
		public string m;
		public string d;
	}

	internal class StandInPush
	{
		public string from;
		public string subject;
		public string message;
		public string date;
	}

	/// <summary>A live-event group: the event it belongs to and the players who joined it.</summary>
	internal class StandInGroup
	{
		public string identifier;
		public string version;
		public Dictionary<string, StandInGroupMember> members = new Dictionary<string, StandInGroupMember>();
	}

	internal class StandInGroupMember
	{
		public double s;
		public List<string> t = new List<string>();
		public string joined;
	}
}
