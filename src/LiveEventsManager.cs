/*
 * Tracks live events keyed by id, keeps each joined event's score in two AchievementManager
 * records per metric, and syncs them with PlayFab CloudScript. ProcessLiveEvents builds the
 * dictionary from server data, and SetSaveData then restores saved state onto events already
 * present. Initialize starts a coroutine that reports scores at most once a minute while any event
 * is joined. Record changes flow from AchievementManager into RecordUpdated, which raises the
 * player's score. JoinLiveEvent, ReportScores and CollectLiveEvent change group membership and
 * leaderboards, and most state changes raise OnLiveEventsUpdated for listeners.
 */
using System.Collections.Generic;
using System;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections;
using UnityEngine;

public class LiveEventsManager : Singleton<LiveEventsManager> {
	
	/// <summary>
	/// Seconds between score reports; RefreshCoRoutine checks once a second but reports only when
	/// this much time has passed since lastRefresh.
	/// </summary>
	private const double minRefreshDelay = 60;
	
	public const int numDisplayTop = 3;
	public const int numDisplayNeighbors = 1;
	
	public CreateRandomPlayer RandomPlayerCreator;
	public BackendCallback<bool> OnLiveEventsUpdated;
	private Coroutine refreshRoutine;
	public bool initialized;
	public Dictionary<string, LiveEvent> liveEvents = new Dictionary<string, LiveEvent>();
	private DateTime lastRefresh = DateTime.MinValue;
	
	public delegate void BackendCallback<T>(T obj);
	public delegate Dictionary<string, string> CreateRandomPlayer();
	
	protected override void Awake () {
		base.Awake ();
		// Subscribes for the life of this object, so every record change reaches RecordUpdated.
		Singleton<AchievementManager>.instance.OnRecordUpdated += RecordUpdated;
	}
	
	void RecordUpdated(string record, double delta)
	{
		// Iterates a copy of the values, so the loop does not depend on the dictionary's
		// enumerator while scores and listeners are updated.
		List<LiveEvent> events = new List<LiveEvent>(liveEvents.Values);
		
		for (int i=0; i<events.Count; i++)
		{
			var liveEvent = events[i];
					
			// Only events that track this record, are joined and are still running take the delta;
			// ended events keep their final score.
			if (liveEvent.metric.Equals(record) && liveEvent.HasJoined() && liveEvent.TimeLeft() > 0)
			{
				liveEvent.UpdatePlayerScore(UpdateMetricForLiveEvent(liveEvent, delta));
				if (OnLiveEventsUpdated != null)
					OnLiveEventsUpdated(true);
			}
		}
	}
		
	public void PlayerPrestiged()
	{
		var events = new List<LiveEvent>(liveEvents.Values);
		
		for (int i=0; i<events.Count; i++)
		{
			var liveEvent = events[i];
			
			if (liveEvent.HasJoined() && liveEvent.TimeLeft() > 0)
			{
				// Passing false clears only the current-run record, so the best score survives a
				// prestige and later runs must beat it.
				ClearMetricsForLiveEvent(liveEvent, false);
			}
		}
	}
		
	private double UpdateMetricForLiveEvent(LiveEvent liveEvent, double delta)
	{
		// The _le_temp_ record accumulates the current run, and the _live_event_ record keeps the
		// best run. Example: temp 40, best 50 and delta 20 give temp 60, which beats 50, so best
		// is set to 60. With delta 5, temp becomes 45 and 50 is returned unchanged.
		var newValue = Singleton<AchievementManager>.instance.UpdateRecord("_le_temp_" + liveEvent.metric, delta);
		var highValue = Singleton<AchievementManager>.instance.GetRecord("_live_event_" + liveEvent.metric);
		
		Debug.Log("RecordUpdated: CV: " + newValue + " HS: " + highValue + " + " + delta);
		
		if (newValue > highValue)
		{
			return Singleton<AchievementManager>.instance.SetRecord("_live_event_" + liveEvent.metric, newValue);
		}
		else
		{
			return highValue;
		}
	}
	
	private double GetLatestMetricForLiveEvent(LiveEvent liveEvent)
	{
		return Singleton<AchievementManager>.instance.GetRecord("_live_event_" + liveEvent.metric);
	}
	
	private void ClearMetricsForLiveEvent(LiveEvent liveEvent, bool highScore = true)
	{
		Singleton<AchievementManager>.instance.ClearRecord("_le_temp_" + liveEvent.metric);
		if (highScore)
			Singleton<AchievementManager>.instance.ClearRecord("_live_event_" + liveEvent.metric);
	}
	
	IEnumerator RefreshCoRoutine() {
		
		while (true)
		{
			if (DateTime.UtcNow.Subtract(lastRefresh).TotalSeconds >= minRefreshDelay)
			{
				// Stamped before the request, so a slow response does not trigger another report
				// on the next one-second tick.
				lastRefresh = DateTime.UtcNow;
				ReportScores( (bool result) => {
					if (result)
					{
						// Set on the first successful report; a failed report leaves it false, and
						// the next attempt waits another minute.
						initialized = true;
					}
				});
			}
			
			yield return new WaitForSeconds(1f);
		}
	}
	
	public void ProcessLiveEvents(IDictionary<string, object> eventData)
	{
		Debug.Log("ProcessLiveEvents: Found " + eventData.Count + " events");
		
		var evKeys = new List<string>(eventData.Keys);
		for (int i=0; i<evKeys.Count; i++)
		{
			var key = evKeys[i];
			LiveEvent liveEvent;
			
			if (!liveEvents.TryGetValue(key, out liveEvent))
			{
				// Unknown ids get a new LiveEvent; known ones are updated in place rather than
				// replaced.
				liveEvents[key] = liveEvent = new LiveEvent();
			}
			
			liveEvent.UpdateInfo(eventData[key] as JsonObject);
		}
		
		if (OnLiveEventsUpdated != null)
			OnLiveEventsUpdated(true);
	}
	
	public void Initialize()
	{
		// Does nothing if the routine already runs or no events are loaded yet, so
		// ProcessLiveEvents must come first. If events exist but none is joined, there is nothing
		// to report and initialized is set at once.
		if (refreshRoutine == null && liveEvents.Count > 0)
		{
			var events = new List<LiveEvent>(liveEvents.Values);
			for (int i=0; i<events.Count; i++)
			{
				if (events[i].HasJoined())
				{
					refreshRoutine = StartCoroutine(RefreshCoRoutine());
					return;
				}
			}
			
			initialized = true;
		}
	}
	
	public void SetSaveData(Dictionary<string, object> eventData)
	{
		// Saved state is ignored until the backend reports a login.
		if (!Singleton<BackendManager>.instance.loggedIn) return;
		
		var dictKeys = new List<string>(eventData.Keys);
		for (int i=0; i<dictKeys.Count; i++)
		{
			var key = dictKeys[i];
			var evDict = eventData[key] as IDictionary<string, object>;
			
			LiveEvent liveEvent;
			// Only ids already loaded by ProcessLiveEvents are restored; saved entries for unknown
			// events are dropped.
			if (liveEvents.TryGetValue(key, out liveEvent))
			{
				Debug.Log("Updating " + key + " with saved info " + PlayFab.SimpleJson.SerializeObject(evDict));
				
				liveEvent.UpdateFromSaveDict(evDict);
			}
		}
		
		if (OnLiveEventsUpdated != null)
			OnLiveEventsUpdated(true);
	}
	
	public Dictionary<string, object> GetSaveData()
	{
		var eventData = new Dictionary<string, object>();
		var liveKeys = new List<string>(liveEvents.Keys);
		for (int i=0; i<liveKeys.Count; i++)
		{
			var key = liveKeys[i];
			var liveEvent = liveEvents[key];
			// Unjoined events are left out, so on restore they keep the state ProcessLiveEvents
			// gave them.
			if (liveEvent.HasJoined())
			{
				eventData[key] = liveEvent.ToSaveDict();
			}
		}
		
		return eventData;
	}
	
	/// <summary>
	/// Collects only after the event has ended and a player entry exists. The tier's rewards are
	/// credited by the gift box LiveEventDialog presents when its icons land, not here. Clearing
	/// groupId afterward lets JoinLiveEvent accept a new join.
	/// </summary>
	public void CollectLiveEvent(LiveEvent liveEvent)
	{
		if (!liveEvent.HasJoined() || 
		    liveEvent.TimeLeft() > 0 ||
		    liveEvent.playerEntry == null) return;
	
		// The tier is read only for the analytics tag, where a null tier is logged as "none".
		var tier = liveEvent.GetCurrentRewardTier();
		
		liveEvent.groupId = null;
		liveEvent.joinDate = null;
		
		Singleton<AnalyticsManager>.instance.TagEvent("collect_live_event", 
			new Dictionary<string, object>() {{"event", liveEvent.identifier}, {"tier", tier == null ? "none" : tier.name}});
		
		if (OnLiveEventsUpdated != null)
			OnLiveEventsUpdated(true);
	}
	
	public void JoinLiveEvent(LiveEvent liveEvent, string skillPrefix, BackendCallback<bool> callback)
	{
		// An event that already has a group reports success to the caller without contacting the
		// server.
		if (!String.IsNullOrEmpty(liveEvent.groupId))
		{
			if (callback != null)
				callback(true);
				
			Debug.Log("WARN: Trying to join event " + liveEvent.identifier + " already has group " + liveEvent.groupId);
			return;
		}
		
		var cloudDict = Singleton<BackendManager>.instance.publicInfo;
		var cloudKeys = new List<string>(cloudDict.Keys);
		var lineItems = new List<string>();
		for (int i=0; i<cloudKeys.Count; i++)
		{
			// Each publicInfo entry is flattened to a key=value string, e.g. key level with value
			// 5 becomes "level=5".
			lineItems.Add(cloudKeys[i] + "=" + cloudDict[cloudKeys[i]]);
		}
		
		var clientVersion = "production2";
		var requestCloudScriptParams = new ExecuteCloudScriptRequest() {
			FunctionName = "joinLiveEvent",
			FunctionParameter = new {identifier = liveEvent.identifier, version = clientVersion, skillPrefix = skillPrefix, lineItems = lineItems}
		};
		PlayFabClientAPI.ExecuteCloudScript(requestCloudScriptParams, (ExecuteCloudScriptResult csResult) => {
			// When CheckCloudscriptError returns true, the join stops here and the caller gets
			// false.
			if (Singleton<BackendManager>.instance.CheckCloudscriptError("join_live_event", csResult))
			{
				if (callback != null)
					callback(false);
				return;
			}
			
			var result = (JsonObject)csResult.FunctionResult;
			
			object error;
			if (result.TryGetValue("error", out error))
			{
				Debug.Log("Issue joint live event: " + ((string)error));
				
				Singleton<AnalyticsManager>.instance.TagEvent("join_live_event_error", 
					new Dictionary<string, object>() {{"context", "cloudscript_returned_error"}, {"error", (string)error}});
					
				if (callback != null)
					callback(false);
				return;
			}
			
			// Both records are reset so the score counts only progress made after joining.
			ClearMetricsForLiveEvent(liveEvent);
			
			liveEvent.groupId = result["groupId"] as string;
			liveEvent.joinDate = DateTime.UtcNow;
			
			liveEvent.UpdateLeaderboard(result["groupData"] as JsonObject);
			Debug.Log("Successfully joined live event: " + liveEvent.Description());
			
			if (refreshRoutine == null)
			{
				// Starting the clock here makes the first report wait a full minute after the
				// join.
				lastRefresh = DateTime.UtcNow;  // Fudge it since the join likely updated everything.
				refreshRoutine = StartCoroutine(RefreshCoRoutine());
			}
			
			Singleton<AnalyticsManager>.instance.TagEvent("join_live_event", 
				new Dictionary<string, object>() {{"event", liveEvent.identifier}});
			
			if (callback != null)
				callback(true);
				
			if (OnLiveEventsUpdated != null)
				OnLiveEventsUpdated(true);
			
	    }, (PlayFabError error) => {
			Singleton<AnalyticsManager>.instance.TagEvent("join_live_event_error", 
				new Dictionary<string, object>() {{"context", "playfab_error_callback"}, {"error", error.ErrorMessage}});
			
			Debug.Log("ERROR in joinLiveEvent:");
	        Debug.Log(error.ErrorMessage);
			
			if (callback != null)
				callback(false);
		    return;
		});
	}
	
	private void ReportScores(BackendCallback<bool> callback)
	{
		var joinedEvents = new Dictionary<string, object>();
		
		var liveKeys = new List<string>(liveEvents.Keys);
		for (int i=0; i<liveKeys.Count; i++)
		{
			var key = liveKeys[i];
			var liveEvent = liveEvents[key];
			if (liveEvent.HasJoined())
			{
				// Ended events that already have a player entry are skipped. The rest send the
				// best-score record when no entry exists yet, the entry's score when it is marked
				// dirty, or just the group id to fetch the leaderboard.
				if (liveEvent.TimeLeft() > 0 || liveEvent.playerEntry == null)
				{
					if (liveEvent.playerEntry == null)
					{
						joinedEvents[key] = new {groupId = liveEvent.groupId, score = GetLatestMetricForLiveEvent(liveEvent)};
					}
					else if (liveEvent.dirty)
					{
						joinedEvents[key] = new {groupId = liveEvent.groupId, score = liveEvent.playerEntry.score};
					}
					else
					{
						joinedEvents[key] = new {groupId = liveEvent.groupId};
					}
				}
			}
		}
		
		// With nothing to report, no request is sent and the callback still gets true, which lets
		// RefreshCoRoutine mark the manager initialized.
		if (joinedEvents.Count == 0)
		{
			Debug.Log("Aborting ReportScores, nothing to refresh");
			
			if (callback != null)
				callback(true);
			
			return;
		}
		
		var cloudDict = Singleton<BackendManager>.instance.publicInfo;
		var cloudKeys = new List<string>(cloudDict.Keys);
		var lineItems = new List<string>();
		for (int i=0; i<cloudKeys.Count; i++)
		{
			lineItems.Add(cloudKeys[i] + "=" + cloudDict[cloudKeys[i]]);
		}
		
		Debug.Log("Reporting scores: " + PlayFab.SimpleJson.SerializeObject(joinedEvents));
		
		var requestCloudScriptParams = new ExecuteCloudScriptRequest() {
			FunctionName = "reportLiveEvent",
			FunctionParameter = new {events = joinedEvents, lineItems = lineItems}
		};
		PlayFabClientAPI.ExecuteCloudScript(requestCloudScriptParams, (ExecuteCloudScriptResult csResult) => {
			if (Singleton<BackendManager>.instance.CheckCloudscriptError("report_live_event", csResult))
			{
				if (callback != null)
					callback(false);
				return;
			}
			
			Debug.Log("Success response from reportLiveEvent");
			
			var result = (JsonObject)csResult.FunctionResult;
			var leaderboards = result["groupData"] as JsonObject;
			
			var eventIds = new List<string>(leaderboards.Keys);
			for (int i=0; i<eventIds.Count; i++)
			{
				var key = eventIds[i];
				// Each returned id is looked up directly in liveEvents, so the server must return
				// only ids this manager holds.
				liveEvents[key].UpdateLeaderboard(leaderboards[key] as JsonObject);
				Debug.Log("Updated live event: " + liveEvents[key].Description());
			}
			
			if (callback != null)
				callback(true);
				
			if (OnLiveEventsUpdated != null)
				OnLiveEventsUpdated(true);
		
	    }, (PlayFabError error) => {
			Debug.Log("ERROR in reportLiveEvent:");
	        Debug.Log(error.ErrorMessage);
			
			if (callback != null)
				callback(false);
		    return;
		});
	}
	
	public string FormatTimeSpan(TimeSpan timeSpan)
	{
		// Hours come from TotalHours so whole days fold into them, e.g. 1 day 2 h 5 min 9 s
		// formats as 26:05:09.
		return Math.Floor(timeSpan.TotalHours).ToString("00") + ":" + timeSpan.Minutes.ToString("00") + ":" + timeSpan.Seconds.ToString("00");
	}
}
