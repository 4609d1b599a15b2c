/*
 * One timed leaderboard event. UpdateInfo fills its settings from a dictionary keyed by the short
 * constants. UpdateLeaderboard builds the board from per-player records and pads it with bots up
 * to 100 rows. SortLeaderboard orders the board and derives playerRank, which UpdatePlayerScore,
 * ToSaveDict and GetCurrentRewardTier depend on. ToSaveDict and UpdateFromSaveDict save and
 * restore the join state and, once the player's time is up, a trimmed board.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using PlayFab;
using UnityEngine;

public class LiveEvent
{
	/// <summary>
	/// These are the keys UpdateInfo reads from the event dictionary.
	/// </summary>
	public const string kStart       = "s";
	public const string kEnd         = "e";
	public const string kIdentifier  = "i";
	public const string kName        = "n";
	public const string kDescription = "d";
	public const string kEventPrefix = "p";
	public const string kMetric      = "m";
	public const string kIcon        = "c";
	public const string kDuration    = "u";
	public const string kRewardTiers = "r";
	public const string kMaxBotScore = "b";

	public DateTime start;
	public DateTime end;
	public double duration;

	public string identifier;
	public string name;
	public string description;
	public string eventPrefix;
	public string metric;
	public string icon;
	public int   maxBotScore;

	/// <summary>
	/// This is set when the player's score changes; nothing in this class clears it.
	/// </summary>
	public bool dirty;

	public List<LiveEventRewardTier> rewardTiers;

	public List<LiveEventEntry> leaderboard = new List<LiveEventEntry>();
    public LiveEventEntry       playerEntry;
	/// <summary>
	/// The rank is 1-based and stays -1 until a sort. SortLeaderboard yields 0 when playerEntry is
	/// not on the board.
	/// </summary>
	public int                  playerRank = -1;
    /// <summary>
    /// A null value means the player has not joined. TimeLeft and ToSaveDict read .Value, so they
    /// need this set first.
    /// </summary>
    public DateTime?            joinDate;
	public string               groupId;

	public void UpdateInfo(IDictionary<string, object> eventDict)
	{
		object lObject;
		DateTime setDate;

		// A missing or unparsable date keeps the previous value. Dates are stored in UTC to match
		// the DateTime.UtcNow checks in IsActive and IsFinished.
		if(eventDict.TryGetValue(kStart, out lObject) && DateTime.TryParse((string)lObject, out setDate))
		{ start = setDate.ToUniversalTime(); }

		if(eventDict.TryGetValue(kEnd, out lObject) && DateTime.TryParse((string)lObject, out setDate))
		{ end = setDate.ToUniversalTime(); }

		if(eventDict.TryGetValue(kIdentifier, out lObject))
		{ identifier = lObject as string; }

		if(eventDict.TryGetValue(kName, out lObject))
		{ name = lObject as string; }

		if(eventDict.TryGetValue(kDescription, out lObject))
		{ description = lObject as string; }

		if(eventDict.TryGetValue(kMetric, out lObject))
		{ metric = lObject as string; }

		if(eventDict.TryGetValue(kIcon, out lObject))
		{ icon = lObject as string; }

		if(eventDict.TryGetValue(kEventPrefix, out lObject))
		{ eventPrefix = lObject as string; }

		// Convert accepts whatever numeric type the JSON parser boxed, such as long or double.
		if(eventDict.TryGetValue(kDuration, out lObject))
		{ duration = Convert.ToDouble(lObject); }

		if(eventDict.TryGetValue(kMaxBotScore, out lObject))
		{ maxBotScore = Convert.ToInt32(lObject); }

		if(eventDict.TryGetValue(kRewardTiers, out lObject))
		{
			// An incoming tier list replaces the old one rather than merging with it.
			rewardTiers = new List<LiveEventRewardTier>();

			var lJsonArray = lObject as JsonArray;
			for(int i = 0; i < lJsonArray.Count; ++i)
			{ rewardTiers.Add(new LiveEventRewardTier(lJsonArray[i] as JsonObject)); }
		}
	}

	public void UpdateLeaderboard(IDictionary<string, object> leaderboardDict)
	{
		var entryList = new List<LiveEventEntry>();
		// Each key is a player ID. Its value is a record whose "Value" string holds that player's
		// stats as JSON.
		var playfabIds = new List<string>(leaderboardDict.Keys);

		for(int i = 0; i < playfabIds.Count; ++i)
		{
			var playfabId = playfabIds[i];
			var userDataRecord = leaderboardDict[playfabId] as JsonObject;

			var playStatsObj = SimpleJson.DeserializeObject(userDataRecord["Value"] as string) as JsonObject;

			object lObject;
			// A record with no event identifier is kept. A record tagged for a different event is
			// skipped.
			if(!playStatsObj.TryGetValue(kIdentifier, out lObject) || ((string)lObject) == this.identifier)
			{
				var entry = new LiveEventEntry(playfabId, playStatsObj);

				entryList.Add(entry);

				if(playfabId == Singleton<BackendManager>.instance.playfabID)
				{ this.playerEntry = entry; }
			}
		}

		// j walks the previous board so existing bots (null playerId) are reused before new ones
		// are made. For example, 30 real entries leave slots 30 to 99, so 70 bots are needed.
		var j = 0;
		for(int i = entryList.Count; i < 100; ++i)
		{
			LiveEventEntry entry = null;

			while(entry == null && j < leaderboard.Count)
			{
				if(leaderboard[j].playerId == null)
				{ entry = leaderboard[j]; }

				++j;
			}

			// Without a RandomPlayerCreator no new bot is made, so the board may hold fewer than
			// 100 rows.
			if(entry == null && Singleton<LiveEventsManager>.instance.RandomPlayerCreator != null)
			{
				entry = new LiveEventEntry();
				entry.tags = Singleton<LiveEventsManager>.instance.RandomPlayerCreator();
				// Random.Range with int arguments excludes the maximum, so bot scores run from 0
				// to maxBotScore - 1.
				entry.score = UnityEngine.Random.Range(0, this.maxBotScore);
			}

			if(entry != null)
			{ entryList.Add(entry); }
		}

		this.leaderboard = entryList;

		SortLeaderboard();
	}

	public Dictionary<string, object> ToSaveDict()
	{
		var saveDict = new Dictionary<string, object>();

		saveDict["groupId"]  = this.groupId;
        saveDict["joinDate"] = this.joinDate.Value.ToString("yyyy-MM-ddTHH:mm:ssZ");

        // The board is saved only once the player's own time has run out and they have an entry.
        // The saved rows are the top numDisplayTop plus those within numDisplayNeighbors ranks of
        // the player.
        if(this.TimeLeft() <= 0 && this.playerEntry != null)
        {
            var leaderboardList = new List<object>();

		    for(int i = 0; i < this.leaderboard.Count; ++i)
		    {
                // For example, with numDisplayTop 3, numDisplayNeighbors 2 and playerRank 10,
                // indexes 0 to 2 and 7 to 11 are saved.
                if(i < LiveEventsManager.numDisplayTop || Math.Abs(i + 1 - this.playerRank) <= LiveEventsManager.numDisplayNeighbors)
                { leaderboardList.Add(this.leaderboard[i].ToSaveDict()); }
		    }
			
		    saveDict["leaderboard"] = leaderboardList;
		    saveDict["playerRank"]  = this.playerRank;
        }

		return saveDict;
	}

	public void UpdateFromSaveDict(IDictionary<string, object> data)
	{
		object lObject;
		DateTime setDate;

		if(data.TryGetValue("joinDate", out lObject) && DateTime.TryParse((string)lObject, out setDate))
		{ joinDate = setDate.ToUniversalTime(); }

		if(data.TryGetValue("groupId", out lObject))
		{ groupId = lObject as string; }

		if(data.TryGetValue("leaderboard", out lObject))
		{
			var entryList = lObject as List<object>;

			var leaderboardList = new List<LiveEventEntry>();
			for(int i = 0; i < entryList.Count; ++i)
			{
				var entry = new LiveEventEntry();
				entry.UpdateFromSaveDict(entryList[i] as IDictionary<string, object>);
				leaderboardList.Add(entry);

				if(entry.playerId == Singleton<BackendManager>.instance.playfabID)
				{ this.playerEntry = entry; }
			}
			
			this.leaderboard = leaderboardList;

			// playerRank is read only alongside a leaderboard, which is how ToSaveDict writes the
			// two.
			playerRank = Convert.ToInt32(data["playerRank"]);
		}
	}

    private void SortLeaderboard()
    {
		// The board sorts by score, highest first. Ties go to the local player, then to named
		// players ahead of bots, then by player ID.
		this.leaderboard.Sort( (x, y) => 
		{
			if(x.score > y.score)
			{ return -1; }

			if(y.score > x.score)
			{ return 1; }

			if(x.playerId == y.playerId)
			{ return 0; }

			if(x.playerId == Singleton<BackendManager>.instance.playfabID || y.playerId == null)
			{ return -1; }

			if(y.playerId == Singleton<BackendManager>.instance.playfabID || x.playerId == null)
			{ return 1; }

			return x.playerId.CompareTo(y.playerId);
		} );

		this.playerRank = this.leaderboard.IndexOf(this.playerEntry) + 1;
    }

	public void UpdatePlayerScore(double score)
	{
		// An unchanged score skips both the dirty flag and the re-sort.
		if(this.playerEntry != null && score != playerEntry.score)
		{
			playerEntry.score = score;
			this.dirty = true;

			SortLeaderboard();
		}
	}

    public bool HasJoined()
    {
        return joinDate.HasValue;
    }

	public bool IsActive()
	{
		// The comparisons are strict, so at exactly start or end the event counts as inactive.
		return DateTime.UtcNow.CompareTo(start) > 0 && DateTime.UtcNow.CompareTo(end) < 0;
	}

	public bool IsFinished()
	{
		return DateTime.UtcNow.CompareTo(end) > 0;
	}

    public double TimeLeft()
    {
        // The result is the seconds remaining in the player's own window, joinDate plus duration.
        // It goes negative once that window has passed.
        return joinDate.Value.AddSeconds(this.duration).Subtract(DateTime.UtcNow).TotalSeconds;
    }

	public LiveEventRewardTier GetCurrentRewardTier()
	{
		if(!this.HasJoined() || this.playerEntry == null)
		{ return null; }

		for(int i = 0; i < this.rewardTiers.Count; ++i)
		{
			// Both bounds are inclusive, and the first matching tier in list order wins.
			if(this.playerRank <= this.rewardTiers[i].maxRank && this.playerRank >= this.rewardTiers[i].minRank)
			{ return this.rewardTiers[i]; }
		}

		return null;
	}

	public string Description()
	{
		return "ID: " + this.identifier + " Group: " + (this.groupId == null ? "None" : this.groupId) + " Members: " + this.leaderboard.Count;
	}

	public string PrintLeaderboard()
	{
		var builder = new StringBuilder();

		for(int i = 0; i < leaderboard.Count; ++i)
		{
			var entry = leaderboard[i];
			builder.AppendLine(entry.GetTag("name") + " " + entry.score);
		}

		return builder.ToString();
	}
}
