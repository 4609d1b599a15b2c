/*
 * Keeps the player's friend list in memory and keeps it in step with PlayFab cloud scripts,
 * PlayFab's native friends list and the Facebook SDK. GetFriendData rebuilds allFriends from the
 * server inbox and restores saved boost, accept and refresh timestamps. It then merges the PlayFab
 * friends list and fetches or creates the friend code. Player actions change local state at once
 * and drop entries into queues, which BoostCoRoutine, started by GameLoaded, drains in throttled
 * batches. Listeners learn of changes through OnFriendListUpdated and OnFriendInfoUpdated, and
 * profile photos are cached on disk under facebook_photos.
 */
using System.Collections.Generic;
using PlayFab;
using UnityEngine;

/// <summary>
/// A singleton whose allFriends dictionary is shared by the coroutine, the server callbacks and the
/// public methods. That sharing is why most loops below copy its keys or values into a list before
/// iterating.
/// </summary>
public class FriendManager : Singleton<FriendManager> {
    /// <summary>
    /// Cap on allFriends entries of any status. AddFriend refuses at 100, the suggest step never
    /// fills past 100, and the friend-request step only runs while fewer than 99 are known.
    /// </summary>
    public const int FRIENDS_MAX = 100;
    /// <summary>
    /// AcceptBoost only starts a new boost while fewer than 10 friends have TheyBoostedRemaining()
    /// above zero.
    /// </summary>
    public const int BOOSTS_MAX = 10;
    /// <summary>
    /// SendChat keeps at most this many messages per friend, dropping the oldest first.
    /// </summary>
    private const int CHATS_MAX = 5;
    /// <summary>
    /// Boost sends go out as soon as this many are queued, and a single batch never carries more.
    /// </summary>
    private const int MAX_BOOST_BATCH = 4;
    /// <summary>
    /// Accept flushes go out as soon as this many accepts are queued.
    /// </summary>
    private const int MAX_ACCEPT_BATCH = 3;
    /// <summary>
    /// Upper bound on how many queued suggestions one findFacebookFriends call carries.
    /// </summary>
    private const int MAX_SUGGEST_BATCH = 5;
    /// <summary>
    /// Each *_REQUEST_DELAY is the number of seconds BoostCoRoutine waits, after actually sending a
    /// request of that kind, before it may send another of that kind.
    /// </summary>
    private const float BOOST_REQUEST_DELAY = 60f;
    private const float ACCEPT_REQUEST_DELAY = 60f;
    private const float REFRESH_REQUEST_DELAY = 60f;
    /// <summary>
    /// One day in seconds: a friend's tags are refreshed at most once in this span.
    /// </summary>
    private const float MIN_REFRESH_DELAY = 86400f;
    private const float FRIEND_REQUEST_DELAY = 3f;
    private const float SUGGEST_REQUEST_DELAY = 60f;
    /// <summary>
    /// A queue that is not full is sent once it has not grown for this many seconds, so several
    /// quick sends travel in one batch.
    /// </summary>
    private const float BOOST_BATCH_DELAY = 3f;
    private const float ACCEPT_BATCH_DELAY = 3f;

    /// <summary>
    /// Keys of the JSON object stored in each inbox message's Value string.
    /// </summary>
    private const string kStatus = "s";
    private const string kTheyBoosted = "b";
    private const string kYouBoosted = "y";
    private const string kChat = "c";
    private const string kTags = "t";

    /// <summary>
    /// Values of FriendData.status: request from them, request from the player, confirmed friends,
    /// and Facebook suggestions not yet requested.
    /// </summary>
    public const string vTheyRequested = "t";
    public const string vYouRequested = "y";
    public const string vFriends = "f";
    public const string vSuggested = "s";

    public delegate void BackendCallback<T>(T obj);
    public delegate void FriendInfoUpdatedCallback(string friendID);
    public delegate void LinkFacebookCallback(bool success, PlayFabError error, string accessToken);

    /// <summary>
    /// Gates the verbose Debug.Log calls in this class.
    /// </summary>
    private bool debugLog;

    public BackendCallback<bool> OnFriendListUpdated;
    public FriendInfoUpdatedCallback OnFriendInfoUpdated;

    /// <summary>
    /// Keyed by the friend's PlayFab id. GetOrCreateInbox replaces it wholesale on every
    /// GetFriendData.
    /// </summary>
    public Dictionary<string, FriendData> allFriends;
    /// <summary>
    /// The player's own code, which is their PlayFab title display name. It is cached in
    /// PlayerPrefs so it is known before the server answers.
    /// </summary>
    public string friendCode;
    public bool gameLoaded;
    /// <summary>
    /// Template that AcceptBoost clones for each accepted friend boost.
    /// </summary>
    public Boost friendGiftBoost;

    /// <summary>
    /// Set when GetFriendData starts; Refresh ignores calls made within refreshInterval seconds of
    /// it.
    /// </summary>
    public System.DateTime lastRefresh = System.DateTime.MinValue;
    public double refreshInterval = 60d;

    /// <summary>
    /// Maps a friend id to the UTC time the player last sent that friend a boost, until
    /// BoostCoRoutine sends it. It is refilled from user data on load.
    /// </summary>
    public Dictionary<string, System.DateTime> boostQueue = new Dictionary<string, System.DateTime>();
    /// <summary>
    /// Works only as a trigger for BoostCoRoutine. Its contents are cleared, and AcceptBoosts
    /// rebuilds the data from each friend's boostAccepted.
    /// </summary>
    public Dictionary<string, System.DateTime> acceptQueue = new Dictionary<string, System.DateTime>();
    /// <summary>
    /// Outgoing friend requests waiting to be sent, one every FRIEND_REQUEST_DELAY seconds.
    /// </summary>
    public HashSet<FriendData> friendQueue = new HashSet<FriendData>();
    /// <summary>
    /// Maps a friend id to the UTC time of its last tag refresh, used to pick the friend whose tags
    /// are stalest.
    /// </summary>
    public Dictionary<string, System.DateTime> refreshQueue = new Dictionary<string, System.DateTime>();
    /// <summary>
    /// Facebook friends found by GetFriendsList, sent to findFacebookFriends in order, at most five
    /// at a time.
    /// </summary>
    public List<FriendData> suggestedFriendQueue = new List<FriendData>();

    public float friendGiftCooldown = 86400f;

    protected override void Awake() {
        base.Awake();
        // PlayerPrefs.GetString gives an empty string when no code is cached, which GetFriendData
        // treats the same as null and then fetches one.
        friendCode = PlayerPrefs.GetString("friendCode");
        allFriends = new Dictionary<string, FriendData>();

        // Initialises the Facebook SDK only once. When it is already initialised, only ActivateApp
        // is called.
        if (!Facebook.Unity.FB.IsInitialized) {
            Facebook.Unity.FB.Init(() => {
                if (Facebook.Unity.FB.IsInitialized) {
                    Facebook.Unity.FB.ActivateApp();
                } else {
                    Debug.Log("Failed to Initialize the Facebook SDK");
                }
            }, isUnityShown => {
                // pause the game while the Facebook overlay is shown
                if (!isUnityShown) {
                    Time.timeScale = 0f;
                } else {
                    Time.timeScale = 1f;
                }
            });
        } else {
            Facebook.Unity.FB.ActivateApp();
        }
    }

    /// <summary>
    /// Syncing only starts if BackendManager reports loggedIn at the moment this runs. A call made
    /// before login starts no coroutine.
    /// </summary>
    public void GameLoaded() {
        gameLoaded = true;
        // If we're loading the game and we're logged in, then start the friend request queue process
        if (Singleton<BackendManager>.instance.loggedIn)
        {
            // start queue process
            StartCoroutine(BoostCoRoutine());
        }
    }

    /// <summary>
    /// Runs forever, one pass per frame, with five independent jobs: the boost batch, the accept
    /// flush, one tag refresh, one friend request and one suggestion batch. Each job's last*Request
    /// time only advances when that job actually sends. An idle job is therefore rechecked every
    /// frame, while a job that just sent waits out its delay.
    /// </summary>
    private System.Collections.IEnumerator BoostCoRoutine() {
        var lastBoostRequest = System.DateTime.MinValue;
        var lastAcceptRequest = System.DateTime.MinValue;
        var lastFriendRequest = System.DateTime.MinValue;
        var lastRefreshRequest = System.DateTime.MinValue;
        var lastSuggestRequest = System.DateTime.MinValue;

        var lastBoostMade = System.DateTime.MinValue; // when did we last see a queue with new boosts?
        var lastAcceptMade = System.DateTime.MinValue; // when did we last see a queue with new accepts

        var lastBoostSize = 0; // what was the size of the queue last time we checked?
        var lastAcceptSize = 0;

        while (true) {
            // The growth check and lastBoostSize update run on every frame until a batch goes out,
            // and after that once the 60 s delay has passed.
            if (System.DateTime.UtcNow.Subtract(lastBoostRequest).TotalSeconds >= BOOST_REQUEST_DELAY) {
                var currentBoostSize = boostQueue.Count;
                var boostDelta = currentBoostSize - lastBoostSize;
                if (boostDelta > 0) {
                    lastBoostMade = System.DateTime.UtcNow;
                }

                // The batch is sent when four are queued, or when some are queued and the queue
                // has not grown for three seconds. Example: two sends at t=0 set lastBoostMade on
                // the next frame. With no more sends, both go out at t≥3, and later sends wait
                // until t≥63.
                if (currentBoostSize >= MAX_BOOST_BATCH || (currentBoostSize > 0 && System.DateTime.UtcNow.Subtract(lastBoostMade).TotalSeconds >= BOOST_BATCH_DELAY)) {
                    // copy over up to max batch boosts from queue to respective data
                    var friendIds = new Dictionary<string, string>();

                    // Holds the boosts left over after this batch. SendBoosts saves them so they
                    // can be restored on the next load.
                    var queueFriends = new Dictionary<string, string>();

                    // copy over keys in case user adds to queue while we're copying
                    var boostQueueCopy = new List<string>(boostQueue.Keys);

                    // The first four keys in enumeration order are sent now and removed from
                    // boostQueue. The rest stay queued. Example: six queued gives four in
                    // friendIds, two in queueFriends, and lastBoostSize ends at 2.
                    for (var i = 0; i < boostQueueCopy.Count; i++) {
                        var friendId = boostQueueCopy[i];
                        if (friendIds.Count < MAX_BOOST_BATCH) {
                            friendIds[friendId] = boostQueue[friendId].ToString("yyyy-MM-ddTHH:mm:ssZ");
                            boostQueue.Remove(friendId);
                            // Keeps the count in step with removals so that later growth is
                            // detected. With 2 left over and one more send, 3 − 2 > 0 restarts the
                            // batch timer, whereas comparing against the old 6 would not.
                            currentBoostSize--;
                        } else {
                            queueFriends[friendId] = boostQueue[friendId].ToString("yyyy-MM-ddTHH:mm:ssZ");
                        }
                    }

                    SendBoosts(queueFriends, friendIds, null);
                    lastBoostRequest = System.DateTime.UtcNow;
                }
                lastBoostSize = currentBoostSize;
            }

            // The accept flush follows the same timing rule as boosts, with a threshold of three.
            if (System.DateTime.UtcNow.Subtract(lastAcceptRequest).TotalSeconds >= ACCEPT_REQUEST_DELAY) {
                var currentAcceptSize = acceptQueue.Count;
                var acceptDelta = currentAcceptSize - lastAcceptSize;
                if (acceptDelta > 0) {
                    lastAcceptMade = System.DateTime.UtcNow;
                }

                // Example: one accept at t=0 is flushed at t≥3 unless more accepts keep arriving.
                // A third accept flushes at once.
                if (currentAcceptSize >= MAX_ACCEPT_BATCH || (currentAcceptSize > 0 && System.DateTime.UtcNow.Subtract(lastAcceptMade).TotalSeconds >= ACCEPT_BATCH_DELAY)) {
                    // currently we just clear the queue since you can only ever accept to get a single big boost
                    acceptQueue.Clear();
                    // Zero, so the next check measures growth from an empty queue.
                    currentAcceptSize = 0;
                    AcceptBoosts(null);
                    lastAcceptRequest = System.DateTime.UtcNow;
                }
                lastAcceptSize = currentAcceptSize;
            }

            // check if we're ready for a refresh
            if (System.DateTime.UtcNow.Subtract(lastRefreshRequest).TotalSeconds >= REFRESH_REQUEST_DELAY) {
                // first, copy keys from all friends because the list might change asynchronously, which would make this fail
                var allFriendKeys = new List<string>(allFriends.Keys);
                // Picks the confirmed friend (status vFriends) with the oldest refreshQueue time.
                // A friend with no entry wins at once because it counts as MinValue, older than
                // any recorded time.
                string oldestFriendId = null;
                var oldestRefreshTime = System.DateTime.MaxValue;
                for (var i = 0; i < allFriendKeys.Count; i++) {
                    if (allFriends[allFriendKeys[i]].status != vFriends) {
                        continue;
                    }
                    // get refresh time
                    System.DateTime currentTime;
                    if (!refreshQueue.TryGetValue(allFriendKeys[i], out currentTime)) {
                        oldestFriendId = allFriendKeys[i];
                        oldestRefreshTime = System.DateTime.MinValue;
                        break;
                    } else {
                        if (oldestFriendId == null || oldestRefreshTime.CompareTo(currentTime) > 0) {
                            oldestFriendId = allFriendKeys[i];
                            oldestRefreshTime = currentTime;
                        }
                    }
                }

                // Refreshes only when the chosen time is more than a day old. If every friend was
                // refreshed in the last day, nothing is sent and the scan repeats next frame. The
                // time is recorded before the request so the same friend is not picked again while
                // the request is in flight.
                if (oldestFriendId != null && System.DateTime.UtcNow.Subtract(oldestRefreshTime).TotalSeconds > MIN_REFRESH_DELAY) {
                    lastRefreshRequest = System.DateTime.UtcNow;
                    refreshQueue[oldestFriendId] = lastRefreshRequest;
                    UpdateFriendTags(oldestFriendId, null);
                }
            }

            // check if we're ready for a new friend request
            if (System.DateTime.UtcNow.Subtract(lastFriendRequest).TotalSeconds >= FRIEND_REQUEST_DELAY && friendQueue.Count > 0 && allFriends.Count < FRIENDS_MAX - 1) {
                // for now we make two assumptions: first, each request adds at most one friend at a time,
                // and second, that we can't have more than 99 friends known to the client
                // the second assumption is being handled because the backend handles overflowing the max number of friends, and we'll pick up that info
                // the next time we refresh
                var friend = new List<FriendData>(friendQueue)[0];
                friendQueue.Remove(friend);

                AddFriend(friend, null);
                lastFriendRequest = System.DateTime.UtcNow;
            }

            // check if we're ready for a new suggest request
            if (System.DateTime.UtcNow.Subtract(lastSuggestRequest).TotalSeconds >= SUGGEST_REQUEST_DELAY && suggestedFriendQueue.Count > 0 && allFriends.Count < FRIENDS_MAX) {
                // check to see how many friends we can actually queue
                var suggestedFriends = new List<FriendData>();
                // Takes up to five from the front of the queue without letting allFriends plus the
                // batch pass 100. Example: with 97 friends and 10 queued, three are taken, and the
                // fourth iteration breaks because 97 + 3 is no longer below 100.
                for (var i = 0; i < MAX_SUGGEST_BATCH; i++) {
                    if (i < suggestedFriendQueue.Count && allFriends.Count + suggestedFriends.Count < FRIENDS_MAX) {
                        suggestedFriends.Add(suggestedFriendQueue[i]);
                    } else {
                        break;
                    }
                }

                // When allFriends is already full the batch is empty and nothing is removed, so
                // the suggestions wait for room.
                if (suggestedFriends.Count > 0) {
                    // remove them from the queue
                    suggestedFriendQueue.RemoveRange(0, suggestedFriends.Count);

                    FindSuggestedFriends(suggestedFriends, null);
                    lastSuggestRequest = System.DateTime.UtcNow;
                }
            }

            // Yields until the next frame. The loop has no exit of its own.
            yield return null;
        }
    }

    /// <summary>
    /// Returns true when it started a GetFriendData, false when the last one began within
    /// refreshInterval seconds (60 by default).
    /// </summary>
    public bool Refresh() {
        if (System.DateTime.UtcNow.Subtract(lastRefresh).TotalSeconds > refreshInterval) {
            if (debugLog) {
                Debug.Log("Refreshing friend data");
            }

            GetFriendData(null);
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Indexes allFriends directly, so friendId must already be present. Returns true when the
    /// friend has sent a boost and no boost from them is running.
    /// </summary>
    public bool BoostAvailable(string friendId) {
        var friend = allFriends[friendId];
        return friend.TheyBoosted() && GetBoostForFriend(friend.friendId) == null;
    }

    /// <summary>
    /// Counts friends, not running boosts: each friend whose TheyBoostedRemaining() is above zero
    /// adds one.
    /// </summary>
    public int NumActiveBoosts() {
        var activeBoosts = 0;
        var currentFriends = new List<FriendData>(allFriends.Values);
        for (var i = 0; i < currentFriends.Count; i++) {
            if (currentFriends[i].TheyBoostedRemaining() > 0) {
                activeBoosts += 1;
            }
        }

        if (debugLog) {
            Debug.Log("Total of " + activeBoosts + " active boosts");
        }

        return activeBoosts;
    }

    /// <summary>
    /// The boost only starts while under the BOOSTS_MAX cap. The acceptance is still recorded,
    /// queued and reported even when the cap stops the boost.
    /// </summary>
    public void AcceptBoost(string friendId) {
        if (NumActiveBoosts() < BOOSTS_MAX) {
            var boost = friendGiftBoost.Clone();
            // GetBoostForFriend and GetTotalFriendBoosts match on the friend-boost-<id>- prefix.
            // The local-time suffix keeps the identifiers of repeat accepts apart.
            boost.identifier = "friend-boost-" + friendId + "-" + System.DateTime.Now.ToString();
            // Finite friend boosts have clearOnPrestige turned off, so a prestige does not clear
            // them.
            if (boost is FiniteBoost) {
                (boost as FiniteBoost).clearOnPrestige = false;
            }

            Singleton<BoostManager>.instance.RunBoost(boost);
        }

        Singleton<AnalyticsManager>.instance.TagEvent(
            "accept_boost"
        );

        // boostAccepted is the value AcceptBoosts later saves; the acceptQueue entry only triggers
        // that save.
        allFriends[friendId].boostAccepted = System.DateTime.UtcNow;
        acceptQueue[friendId] = System.DateTime.UtcNow; // if the player accepts twice we change the timestamp but don't queue twice

        if (OnFriendInfoUpdated != null) {
            OnFriendInfoUpdated(friendId);
        }
    }

    public void SendBoostToFriend(string friendId) {
        // Local state changes at once for the UI. The network send happens later, in a
        // BoostCoRoutine batch.
        allFriends[friendId].youBoosted = System.DateTime.UtcNow;
        boostQueue[friendId] = System.DateTime.UtcNow; // if the player sends multiple times we change the timestamp but don't queue twice

        Singleton<AnalyticsManager>.instance.TagEvent(
            "boost_sent"
        );

        if (OnFriendInfoUpdated != null) {
            OnFriendInfoUpdated(friendId);
        }
    }

    /**
     * This function return the active boost for the specified friendID if it exists, otherwise it returns null
     */
    public Boost GetBoostForFriend(string friendId) {
        var runningBoosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
        for (var i = 0; i < runningBoosts.Count; i++) {
            // Matches the prefix built in AcceptBoost and returns the first running boost that has
            // it.
            if (runningBoosts[i].identifier.StartsWith("friend-boost-" + friendId)) {
                return runningBoosts[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Sums the multiplier of every running finite boost whose identifier starts with
    /// friend-boost-. Example: two friend boosts with multipliers 2 and 3 give 5.
    /// </summary>
    public double GetTotalFriendBoosts() {
        double total = 0;
        var runningBoosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
        for (var i = 0; i < runningBoosts.Count; i++) {
            if (runningBoosts[i].identifier.StartsWith("friend-boost-")) {
                total += runningBoosts[i].multiplier;
            }
        }
        return total;
    }

    /// <summary>
    /// Marks the friend as requested at once so the UI shows it as pending. BoostCoRoutine later
    /// sends it through AddFriend. Only Facebook suggestions produce an analytics event here.
    /// </summary>
    public void QueueAddFriend(FriendData friend) {
        if (friend.status == vSuggested) {
            Singleton<AnalyticsManager>.instance.TagEvent("friend_request", new Dictionary<string, object>() {
                { "type", "fb_suggested" }
            });
        }

        friend.status = vYouRequested;
        // Adding the same FriendData object twice leaves a single entry in the HashSet.
        friendQueue.Add(friend);

        if (OnFriendListUpdated != null) {
            OnFriendListUpdated(true);
        }
    }

    /**
     * This is the first call you want to make to get friend data.
     * It checks to see if you already have an inbox, creates it if necessary, returns
     * with friend info, with all the tags and stuff. If you're logged into Facebook,
     * it will also try to find friends which are not in your inbox, create friend requests
     * with them, and send them back to you as "suggested friends".
     */
    public void GetFriendData(BackendCallback<bool> callback) {
        // Set before the request chain starts, so Refresh keeps throttling even when the chain
        // fails.
        lastRefresh = System.DateTime.UtcNow;
        // The inbox must load first because GetFriendsList attaches PlayFab info to the allFriends
        // entries it creates. The callback gets false as soon as any step fails. The friend-code
        // step only runs when no code is cached.
        GetOrCreateInbox(inboxLoaded => {
            if (inboxLoaded) {
                GetFriendsList(friendsListLoaded => {
                    if (friendsListLoaded) {
                        // Check if we have a friend code. If not, get one from the backend
                        if (string.IsNullOrEmpty(Singleton<FriendManager>.instance.friendCode)) {
                            GetOrSetFriendCode(friendCodeLoaded => {
                                if (callback != null) {
                                    callback(friendCodeLoaded);
                                }
                            });
                        } else {
                            if (callback != null) {
                                callback(true);
                            }
                        }
                    } else {
                        if (callback != null) {
                            callback(false);
                        }
                    }
                });
            } else {
                if (callback != null) {
                    callback(false);
                }
            }
        });
    }

    /// <summary>
    /// Calls the getFriendData cloud script, rebuilds allFriends from the returned inbox, then
    /// restores queued timestamps from the returned friendData user data records.
    /// </summary>
    private void GetOrCreateInbox(BackendCallback<bool> callback) {
        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "getFriendData"
        };

        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            // When CheckCloudscriptError returns true, the method reports false and leaves
            // allFriends as it was.
            if (Singleton<BackendManager>.instance.CheckCloudscriptError("get_friend_data", csResult)) {
                if (callback != null) {
                    callback(false);
                }

                return;
            }

            Debug.Log("Successfully loaded inbox/data");

            // A new dictionary replaces the old one, so any friend not present in the inbox is
            // dropped here.
            allFriends = new Dictionary<string, FriendData>();

            var result = (PlayFab.JsonObject)csResult.FunctionResult;
            var inbox = (PlayFab.JsonObject)result["inbox"];
            var friendData = (PlayFab.JsonObject)result["friendData"];

            // Each inbox key is a friend's PlayFab id, and its Value is a JSON string that must be
            // parsed a second time.
            var inboxKeys = new List<string>(inbox.Keys);
            for (var i = 0; i < inboxKeys.Count; i++) {
                var inboxKey = inboxKeys[i];
                var messageValue = inbox[inboxKey] as PlayFab.JsonObject;
                var json = PlayFab.SimpleJson.DeserializeObject(messageValue["Value"] as string) as PlayFab.JsonObject;

                // When the y or b key is missing the object stays null, and the string casts below
                // pass null on to FriendData.
                object youBoosted;
                json.TryGetValue(kYouBoosted, out youBoosted);
                object theyBoosted;
                json.TryGetValue(kTheyBoosted, out theyBoosted);

                var chats = new List<FriendChatMessage>();
                if (json.ContainsKey(kChat)) {
                    var jsonchats = json[kChat] as PlayFab.JsonArray;
                    for (var j = 0; j < jsonchats.Count; j++) {
                        var chat = new FriendChatMessage(jsonchats[j] as PlayFab.JsonObject);
                        chats.Add(chat);
                    }
                }

                // tags stays null when the message has no t array. Otherwise its key=value strings
                // go through ProcessFriendTags.
                Dictionary<string, string> tags = null;
                if (json.ContainsKey(kTags)) {
                    var taglist = new List<string>();
                    var jsontags = json[kTags] as PlayFab.JsonArray;
                    for (var t = 0; t < jsontags.Count; t++) {
                        taglist.Add(jsontags[t] as string);
                    }
                    tags = ProcessFriendTags(taglist);
                }

                // Keyed by the inbox key, so each friend appears once.
                var friend = new FriendData(inboxKey, null, json[kStatus] as string, chats, tags, (string)youBoosted, (string)theyBoosted);
                allFriends[inboxKey] = friend;
            }

            // Process the queue of outstanding boost sends and accepts
            PlayFab.JsonObject bq;
            // Each queue is a user data record whose Value holds a JSON object mapping friend ids
            // to timestamps. An entry is kept only if its time parses and the friend is in
            // allFriends. Restored boosts go back into boostQueue, so sends left pending from a
            // previous session are sent again by the coroutine.
            if (Facebook.Unity.Utilities.TryGetValue(friendData, "boostQueue", out bq)) {
                bq = PlayFab.SimpleJson.DeserializeObject(bq["Value"] as string) as PlayFab.JsonObject;

                var queueKeys = new List<string>(bq.Keys);
                for (var i = 0; i < queueKeys.Count; i++) {
                    var bqKey = queueKeys[i];

                    System.DateTime boostTime;
                    FriendData friend;
                    // Times were written with a trailing Z. After TryParse they are converted back
                    // to UTC before being stored.
                    if (System.DateTime.TryParse(bq[bqKey] as string, out boostTime) && allFriends.TryGetValue(bqKey, out friend)) {
                        boostQueue[bqKey] = boostTime.ToUniversalTime();
                        friend.youBoosted = boostTime.ToUniversalTime();
                    }
                }
            }

            PlayFab.JsonObject aq;
            // Accept times only restore boostAccepted. acceptQueue itself is not refilled, since
            // AcceptBoosts reads boostAccepted directly.
            if (Facebook.Unity.Utilities.TryGetValue(friendData, "acceptQueue", out aq)) {
                aq = PlayFab.SimpleJson.DeserializeObject(aq["Value"] as string) as PlayFab.JsonObject;

                var queueKeys = new List<string>(aq.Keys);
                for (var i = 0; i < queueKeys.Count; i++) {
                    var aqKey = queueKeys[i];

                    System.DateTime acceptTime;
                    FriendData friend;
                    if (System.DateTime.TryParse(aq[aqKey] as string, out acceptTime) && allFriends.TryGetValue(aqKey, out friend)) {
                        friend.boostAccepted = acceptTime.ToUniversalTime();
                    }
                }
            }

            // Process the queue of outstanding refresh checks
            PlayFab.JsonObject rq;
            // Refilling refreshQueue makes the once-a-day refresh rule hold across sessions.
            if (Facebook.Unity.Utilities.TryGetValue(friendData, "refreshQueue", out rq)) {
                rq = PlayFab.SimpleJson.DeserializeObject(rq["Value"] as string) as PlayFab.JsonObject;

                var queueKeys = new List<string>(rq.Keys);
                for (var i = 0; i < queueKeys.Count; i++) {
                    var rqKey = queueKeys[i];

                    System.DateTime refreshTime;
                    FriendData friend;
                    if (System.DateTime.TryParse(rq[rqKey] as string, out refreshTime) && allFriends.TryGetValue(rqKey, out friend)) {
                        refreshQueue[rqKey] = refreshTime.ToUniversalTime();
                    }
                }
            }

            if (callback != null) {
                callback(true);
            }
        }, error => {
            Debug.Log("ERROR in getFriendData:");
            Debug.Log(error.ErrorMessage);
            if (callback != null) {
                callback(false);
            }
        });
    }

    private void GetFriendsList(BackendCallback<bool> callback) {
        // Facebook friends are only requested while the SDK reports a login. The error path below
        // logs out and calls this method again, and that new request reads FB.IsLoggedIn afresh.
        var request = new PlayFab.ClientModels.GetFriendsListRequest {
            IncludeFacebookFriends = Facebook.Unity.FB.IsLoggedIn
        };

        PlayFab.PlayFabClientAPI.GetFriendsList(request, result => {
            Debug.Log("Loaded friends list. Player has " + result.Friends.Count + " friends");
            var friends = result.Friends;
            var suggestedFriends = new List<FriendData>();
            for (var i = 0; i < friends.Count; i++) {
                var friendInfo = friends[i];

                // For a friend already in the inbox, the PlayFab record is attached. Its tags
                // replace the current ones only when it has at least one.
                if (allFriends.ContainsKey(friendInfo.FriendPlayFabId)) {
                    allFriends[friendInfo.FriendPlayFabId].friendInfo = friendInfo;

                    if (friendInfo.Tags != null && friendInfo.Tags.Count > 0) {
                        allFriends[friendInfo.FriendPlayFabId].tags = ProcessFriendTags(friendInfo.Tags);
                    }
                } else if (friendInfo.FacebookInfo != null && !string.IsNullOrEmpty(friendInfo.FacebookInfo.FacebookId)) {
                    // Player has a Facebook friend with a linked account that's not in the game yet
                    // Send a friend request to this player and create a FriendData for it
                    if (PlayerPrefs.GetInt("suggested-friend-" + friendInfo.FriendPlayFabId) != 1) {
                        // Reached only if RemoveFriend has not set the PlayerPrefs flag for this
                        // id. Once a suggestion is dismissed, it is not suggested again.
                        var friend = new FriendData(friendInfo.FriendPlayFabId, friendInfo, vSuggested, null, null, null, null);
                        friend.SetTag("facebookId", friendInfo.FacebookInfo.FacebookId);
                        friend.SetTag("facebookName", friendInfo.FacebookInfo.FullName);

                        suggestedFriends.Add(friend);
                    }
                } else {
                    // Player has a friend which is no longer actually in the game. Auto-remove this friend
                    var remove = new PlayFab.ClientModels.RemoveFriendRequest();
                    remove.FriendPlayFabId = friendInfo.FriendPlayFabId;

                    PlayFab.PlayFabClientAPI.RemoveFriend(remove, removeResult => {
                        Debug.Log("Successfully removed unfriended friend");
                    }, error => {
                        Debug.Log("ERROR removing friend:");
                        Debug.Log(error.ErrorMessage);
                    });
                }
            }

            // If there were new friends to suggest, then append to the suggested friend queue
            if (suggestedFriends.Count > 0) {
                // Appended, so earlier queued suggestions keep their place at the front.
                suggestedFriendQueue.AddRange(suggestedFriends);
            }

            // Runs before the callbacks so photo loading starts from the merged list. It finishes
            // asynchronously.
            LoadProfilePhotos();

            if (callback != null) {
                callback(true);
            }

            if (OnFriendListUpdated != null) {
                OnFriendListUpdated(true);
            }
        }, error => {
            Debug.Log("ERROR loading friends list:");
            Debug.Log(error.ErrorMessage);

            // if the Facebook request fails but player is logged in to Facebook, automatically log out as if they'd pressed that button
            if (error.Error == PlayFabErrorCode.FacebookAPIError && Facebook.Unity.FB.IsLoggedIn) {
                Facebook.Unity.FB.LogOut();

                // then call function again to try again
                GetFriendsList(callback);
            } else {
                if (callback != null) {
                    callback(false);
                }

                if (OnFriendListUpdated != null) {
                    OnFriendListUpdated(false);
                }
            }
        });
    }

    private void GetOrSetFriendCode(BackendCallback<bool> callback) {
        var request = new PlayFab.ClientModels.GetAccountInfoRequest();
        PlayFab.PlayFabClientAPI.GetAccountInfo(request, result => {
            var info = result.AccountInfo;
            // The title display name doubles as the friend code. A null name means none was ever
            // set, and SetFriendCode then creates one.
            friendCode = info.TitleInfo.DisplayName;
            if (friendCode != null) {
                Debug.Log("Successfully got friend code");
                PlayerPrefs.SetString("friendCode", friendCode);
                PlayerPrefs.Save();

                if (callback != null) {
                    callback(true);
                }
            } else {
                // Player doesn't have a friend code yet, go ahead and create one
                SetFriendCode(callback);
            }
        }, error => {
            Debug.Log("ERROR getting account info:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    private void SetFriendCode(BackendCallback<bool> callback, int tries = 2) {
        // Makes a random 7-character base-36 code and sets it as the display name. On success it
        // is cached in PlayerPrefs.
        var newFriendCode = IdleEngine.Modules.RandomIdGenerator.GetBase36(7);
        var request = new PlayFab.ClientModels.UpdateUserTitleDisplayNameRequest {
            DisplayName = newFriendCode
        };
        PlayFab.PlayFabClientAPI.UpdateUserTitleDisplayName(request, result => {
            Debug.Log("Successfully set friend code");
            friendCode = newFriendCode;

            PlayerPrefs.SetString("friendCode", friendCode);
            PlayerPrefs.Save();

            if (callback != null) {
                callback(true);
            }
        }, error => {
            Debug.Log("ERROR setting friend code:");
            Debug.Log(error.ErrorMessage);

            // Retries with a fresh code while tries is above zero, so the default allows three
            // attempts: tries goes 2 → 1 → 0, and the next failure reports false.
            if (error.Error == PlayFabErrorCode.UsernameNotAvailable && tries > 0) {
                Debug.Log("Retrying with a new friend code");
                SetFriendCode(callback, tries - 1);
            } else {
                if (callback != null) {
                    callback(false);
                }
            }
        });
    }

    /// <summary>
    /// Sends the batch ids to findFacebookFriends. In the returned object, each id maps to an
    /// object whose t array holds tags. On success every friend in the batch enters allFriends,
    /// with tags or without.
    /// </summary>
    public void FindSuggestedFriends(List<FriendData> suggestedFriends, BackendCallback<bool> callback) {
        var suggestedFriendIds = new List<string>();
        for (var i = 0; i < suggestedFriends.Count; i++) {
            suggestedFriendIds.Add(suggestedFriends[i].friendId);
        }

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "findFacebookFriends",
            FunctionParameter = new {
                friendIds = suggestedFriendIds
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            // If we got a null server response, log what the server printed
            if (csResult.FunctionResult == null) {
                // When the script returns nothing, its own log lines are written out to help
                // diagnose the call.
                var logText = new System.Text.StringBuilder();
                for (var i = 0; i < csResult.Logs.Count; i++) {
                    logText.Append(csResult.Logs[i].Message + ": " + PlayFab.SimpleJson.SerializeObject(csResult.Logs[i].Data));
                }
                Debug.Log("findFacebookFriends: no function result. Logs: " + logText.ToString());
            }

            if (debugLog) {
                Debug.Log("findFacebookFriends returned from server: " + PlayFab.SimpleJson.SerializeObject(csResult.FunctionResult));
            }

            // If FunctionResult is null, the cast gives null and the friends are added without tags.
            var suggestedFriendData = (PlayFab.JsonObject)csResult.FunctionResult;
            for (var i = 0; i < suggestedFriends.Count; i++) {
                var friend = suggestedFriends[i];
                // Process all the tags we got back from this API
                object json;
                if (suggestedFriendData != null && suggestedFriendData.TryGetValue(friend.friendId, out json)) {
                    // Tag strings are handed to SetTag one by one, in the order returned.
                    var taglist = (json as PlayFab.JsonObject)["t"] as PlayFab.JsonArray;
                    for (var j = 0; j < taglist.Count; j++) {
                        friend.SetTag(taglist[j] as string);
                    }
                }

                // Friends keep the vSuggested status they were created with, so the UI can offer
                // them as suggestions.
                allFriends[friend.friendId] = friend;
            }

            if (callback != null) {
                callback(true);
            }

            if (OnFriendListUpdated != null) {
                OnFriendListUpdated(true);
            }
        }, error => {
            Debug.Log("ERROR calling cloudscript to find suggested friends:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });

        // This call does not wait for the script, so profile info and photo downloads start even
        // if the script fails.
        GetFacebookProfileInfo(suggestedFriends, profilesLoaded => {
            StartCoroutine(DownloadImages(suggestedFriends));
        });
    }

    /// <summary>
    /// callback receives null on success or a message to show the player. Entering the player's own
    /// code is rejected before any network call.
    /// </summary>
    public void AddFriendByFriendCode(string friendCode, BackendCallback<string> callback) {
        if (friendCode == this.friendCode) {
            if (callback != null) {
                callback("Must enter another player's friend code");
            }

            return;
        }

        Singleton<AnalyticsManager>.instance.TagEvent("friend_request", new Dictionary<string,object>() {
            { "type", "code" }
        });

        // Looks up the code as a title display name to find the other player's PlayFab id.
        var request = new PlayFab.ClientModels.GetAccountInfoRequest();
        request.TitleDisplayName = friendCode;
        PlayFab.PlayFabClientAPI.GetAccountInfo(request, aiResult => {
            var friendId = aiResult.AccountInfo.PlayFabId;
            AddFriend(new FriendData(friendId), callback);
        }, error => {
            Debug.Log("ERROR looking up id by friend code:");
            Debug.Log(error.ErrorMessage);
            if (callback != null) {
                callback("Error: Could not find player with this friend code");
            }
        });
    }

    /// <summary>
    /// Sends a request through sendFriendRequest, then mirrors it in PlayFab's native list and
    /// stores the friend's tags there. callback gets null on success or an error message.
    /// OnFriendListUpdated gets the same outcome as a bool.
    /// </summary>
    public void AddFriend(FriendData friend, BackendCallback<string> callback) {
        if (debugLog) {
            Debug.Log("Adding friend: " + friend.Description());
        }

        // Every entry in allFriends counts against the cap, whatever its status.
        if (allFriends.Count >= FRIENDS_MAX) {
            Debug.Log("Error: Too many friends");
            if (callback != null) {
                callback("Error: You have reached the max number of friends");
            }
            return;
        }

        // The status changes before the server answers.
        friend.status = vYouRequested;
        // The player's own public info is sent to the server as key=value tag strings.
        var publicInfo = Singleton<BackendManager>.instance.publicInfo;
        var publicKeys = new List<string>(publicInfo.Keys);
        var tagArray = new List<string>();
        for (var i = 0; i < publicKeys.Count; i++) {
            tagArray.Add(publicKeys[i] + "=" + publicInfo[publicKeys[i]]);
        }

        // When the friend has a Facebook id, the player's own Facebook id is added as a tag, read
        // from PlayerPrefs where LoginToFacebook stored it.
        if (friend.GetFacebookId() != null) {
            tagArray.Add("facebookId=" + PlayerPrefs.GetString("facebookId"));
        }

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "sendFriendRequest",
            FunctionParameter = new {
                friendId = friend.friendId,
                tags = tagArray
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            if (debugLog) {
                Debug.Log("SendFriendRequest returned from server: " + PlayFab.SimpleJson.SerializeObject(csResult.FunctionResult));
            }
            var csJson = (PlayFab.JsonObject)csResult.FunctionResult;
            // success is false when the other player is at the friend limit. The friend is then
            // never put into allFriends.
            var success = (bool)csJson["success"];
            if (!success) {
                Debug.Log("Successfully called sendFriendRequest cloudscript, but player has too many friends");
                if (callback != null) {
                    callback("Error: This player has the max number of friends");
                }
            } else {
                // The entry is added only once the server accepts, so a refused request leaves
                // nothing behind locally.
                allFriends[friend.friendId] = friend;
                var jsontags = csJson["t"] as PlayFab.JsonArray;
                for (var t = 0; t < jsontags.Count; t++) {
                    friend.SetTag(jsontags[t] as string);
                }

                if (debugLog) {
                    Debug.Log("After adding and setting tags: " + friend.Description());
                }
                // Add the friend to the playfab native friends list as well
                var addFriend = new PlayFab.ClientModels.AddFriendRequest();
                addFriend.FriendPlayFabId = friend.friendId;
                PlayFab.PlayFabClientAPI.AddFriend(addFriend, result => {
                    Debug.Log(result.Created ? "Successfully added friend" : "Failed to add friend");

                    // Stores the full merged tag list on the native PlayFab friend entry.
                    var setTags = new PlayFab.ClientModels.SetFriendTagsRequest();
                    setTags.FriendPlayFabId = friend.friendId;
                    setTags.Tags = friend.GetTagList();
                    PlayFab.PlayFabClientAPI.SetFriendTags(setTags, tagResult => {
                        Debug.Log("Set friend tags successfully");

                        if (callback != null) {
                            callback(null);
                        }

                        if (OnFriendListUpdated != null) {
                            OnFriendListUpdated(true);
                        }
                    }, error => {
                        Debug.Log("ERROR setting friend tags:");
                        Debug.Log(error.ErrorMessage);

                        if (callback != null) {
                            callback("Unknown error occurred");
                        }

                        if (OnFriendListUpdated != null) {
                            OnFriendListUpdated(false);
                        }
                    });
                }, error => {
                    Debug.Log("ERROR adding friend:");
                    Debug.Log(error.ErrorMessage);

                    if (callback != null) {
                        callback("Unknown error occurred");
                    }

                    if (OnFriendListUpdated != null) {
                        OnFriendListUpdated(false);
                    }
                });
            }
        }, error => {
            Debug.Log("ERROR calling cloudscript to add friend:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback("Unknown error occurred");
            }

            if (OnFriendListUpdated != null) {
                OnFriendListUpdated(false);
            }
        });
    }

    /// <summary>
    /// Marks the request as accepted and notifies listeners before any server call. It then runs
    /// acceptFriendRequest, merges the tags it returns, and mirrors the friend in PlayFab's native
    /// list with those tags. friendId must be in allFriends.
    /// </summary>
    public void AcceptFriend(string friendId, BackendCallback<bool> callback = null) {
        var friend = allFriends[friendId];
        friend.status = vFriends;

        if (OnFriendInfoUpdated != null) {
            OnFriendInfoUpdated(friendId);
        }

        // Tell the cloudscript backend to accept the friend request for us
        // This will add the other user to our friends DB, which will result in getting their tags back. Note they won't be updated to point to us.

        Singleton<AnalyticsManager>.instance.TagEvent(
            "accept_friend"
        );

        // The callback reports false if the script, the native add or the tag save fails, though
        // the local status stays vFriends.
        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "acceptFriendRequest",
            FunctionParameter = new {
                friendId = friendId
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            var csJson = (PlayFab.JsonObject)csResult.FunctionResult;
            var jsontags = csJson["t"] as PlayFab.JsonArray;
            for (var i = 0; i < jsontags.Count; i++) {
                friend.SetTag(jsontags[i] as string);
            }
            friend.status = vFriends;

            // Have to do this because PlayFab only natively tracks up to 100 friends, but doesn't remove friends if you're over 100
            // So they'll continue to accrue friends unless we make them. This will fail if the player's friends at this point is over 100
            var addFriend = new PlayFab.ClientModels.AddFriendRequest();
            addFriend.FriendPlayFabId = friendId;
            PlayFab.PlayFabClientAPI.AddFriend(addFriend, result => {
                Debug.Log(result.Created ? "Successfully added friend" : "Failed to add friend");
                
                var setTags = new PlayFab.ClientModels.SetFriendTagsRequest();
                setTags.FriendPlayFabId = friendId;
                setTags.Tags = friend.GetTagList();
                PlayFab.PlayFabClientAPI.SetFriendTags(setTags, tagResult => {
                    Debug.Log("Set friend tags successfully");

                    if (callback != null) {
                        callback(true);
                    }
                }, error => {
                    Debug.Log("ERROR setting friend tags:");
                    Debug.Log(error.ErrorMessage);

                    if (callback != null) {
                        callback(false);
                    }
                });
            }, error => {
                Debug.Log("ERROR adding friend:");
                Debug.Log(error.ErrorMessage);

                if (callback != null) {
                    callback(false);
                }
            });
        }, error => {
            Debug.Log("ERROR calling cloudscript to accept friend request:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Removes the friend locally and notifies listeners first, then tells the removeFriend script.
    /// What else happens afterwards depends on the status the friend had.
    /// </summary>
    public void RemoveFriend(string friendId, BackendCallback<bool> callback = null) {
        // remove any minor boosts that were added to the queue
        // major boosts have already been sent and aren't removed
        if (boostQueue.ContainsKey(friendId)) {
            boostQueue.Remove(friendId);
        }

        // check if we have this friend, because we might have deleted them before getting the suggested friend info back
        // if we don't have the friend then just update the friend list
        FriendData friend;
        if (!allFriends.TryGetValue(friendId, out friend)) {
            if (OnFriendListUpdated != null) {
                OnFriendListUpdated(true);
            }

            if (callback != null) {
                callback(true);
            }

            return;
        }

        // Track removal
        switch (friend.status) {
            // A suggested player matches no case, so removing one sends no analytics event.
            case FriendManager.vFriends:
                Singleton<AnalyticsManager>.instance.TagEvent("friend_removed");
                break;
            case FriendManager.vTheyRequested:
                Singleton<AnalyticsManager>.instance.TagEvent("friend_rejected");
                break;
            case FriendManager.vYouRequested:
                Singleton<AnalyticsManager>.instance.TagEvent("friend_cancelled");
                break;
        }

        // The entry is removed and listeners notified before the server is told.
        allFriends.Remove(friendId);

        if (OnFriendListUpdated != null) {
            OnFriendListUpdated(true);
        }

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "removeFriend",
            FunctionParameter = new {
                friendId = friendId
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            // friend still refers to the removed entry, so its status picks the cleanup once the
            // script succeeds.
            if (friend.status == vTheyRequested) {
                // don't have to do anything because we don't maintain friends-requested inside playfab's runtime yet
                if (callback != null) {
                    callback(true);
                }
            } else if (friend.status == vSuggested) {
                // Mark this player as suggested so we don't keep picking them up over and over again
                PlayerPrefs.SetInt("suggested-friend-" + friend.friendId, 1);
                PlayerPrefs.Save();

                if (callback != null) {
                    callback(true);
                }
            } else {
                // also remove from the immediate friends list, in case it needs to get orphaned
                var removeFriend = new PlayFab.ClientModels.RemoveFriendRequest();
                removeFriend.FriendPlayFabId = friendId;
                PlayFab.PlayFabClientAPI.RemoveFriend(removeFriend, removeResult => {
                    Debug.Log("Successfully removed friend");
                        
                    if (callback != null) {
                        callback(true);
                    }
                }, error => {
                    Debug.Log("ERROR removing friend:");
                    Debug.Log(error.ErrorMessage);

                    if (callback != null) {
                        callback(false);
                    }
                });
            }
        }, error => {
            Debug.Log("ERROR calling cloudscript to remove friend request:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Appends the message locally, keeping only the newest five, and notifies listeners. It then
    /// sends the message with the same timestamp to sendChat. friendId must be in allFriends.
    /// </summary>
    public void SendChat(string friendId, string message, BackendCallback<bool> callback = null) {
        var friend = allFriends[friendId];
        var chat = new FriendChatMessage(FriendChatMessage.vOutgoing, message, System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"));
        if (friend.chats == null) {
            friend.chats = new List<FriendChatMessage>();
        }
        friend.chats.Add(chat);
        // Example: with five stored, adding a sixth drops the oldest at index 0.
        if (friend.chats.Count > CHATS_MAX) {
            friend.chats.RemoveAt(0);
        }

        if (OnFriendInfoUpdated != null) {
            OnFriendInfoUpdated(friendId);
        }

        Singleton<AnalyticsManager>.instance.TagEvent("send_chat");

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "sendChat",
            FunctionParameter = new {
                friendId = friendId,
                message = message,
                chatTime = chat.date
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, csResult => {
            if (callback != null) {
                callback(true);
            }
        }, error => {
            Debug.Log("ERROR calling cloudscript to send chat:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// First saves the still-queued boosts as the boostQueue user data record, which
    /// GetOrCreateInbox restores on the next load. Only after that save succeeds does it run
    /// sendBoosts with both maps. If the save fails, sendBoosts is not called.
    /// </summary>
    private void SendBoosts(Dictionary<string, string> queueFriends, Dictionary<string, string> friendIds, BackendCallback<bool> callback) {
        Debug.Log("Sending boosts; queueing " + queueFriends.Count + " friends and sending to " + friendIds.Count + " friends");

        // update immediate user data
        var request = new PlayFab.ClientModels.UpdateUserDataRequest {
            Data = new Dictionary<string, string>{
                { "boostQueue", PlayFab.SimpleJson.SerializeObject(queueFriends) }
            }
        };
        PlayFab.PlayFabClientAPI.UpdateUserData(request, result => {
            var csScriptRequest = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
                FunctionName = "sendBoosts",
                FunctionParameter = new {
                    queueFriends = queueFriends,
                    friendIds = friendIds
                }
            };
            PlayFab.PlayFabClientAPI.ExecuteCloudScript(csScriptRequest, csResult => {
                if (callback != null) {
                    callback(true);
                }
            }, csError => {
                Debug.Log("ERROR calling cloudscript to send boosts:");
                Debug.Log(csError.ErrorMessage);

                if (callback != null) {
                    callback(false);
                }
            });
        }, error => {
            Debug.Log("ERROR saving boost queue:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// No cloud script is called. GetOrCreateInbox reads the saved map back into each friend's
    /// boostAccepted on the next load.
    /// </summary>
    private void AcceptBoosts(BackendCallback<bool> callback) {
        // copy accept queue into a dictionary, just directly loop across allPlayers and check if there's an acceptence time set
        var acceptTimes = new Dictionary<string, string>();
        var allPlayerKeys = new List<string>(allFriends.Keys);
        for (var i = 0; i < allPlayerKeys.Count; i++) {
            var key = allPlayerKeys[i];
            var player = allFriends[key];
            // MinValue means no acceptance has been recorded for this friend.
            if (player.boostAccepted != System.DateTime.MinValue) {
                // Same timestamp layout as the boost queue, which GetOrCreateInbox parses back.
                acceptTimes[key] = player.boostAccepted.ToString("yyyy-MM-ddTHH:mm:ssZ");
            }
        }

        // send the acceptQueue to the user's data, nuking whatever was in there
        // this doesn't immediately or reliably sync with backend, so we derive our correctness without relying on this
        var request = new PlayFab.ClientModels.UpdateUserDataRequest {
            Data = new Dictionary<string, string>{
                { "acceptQueue", PlayFab.SimpleJson.SerializeObject(acceptTimes) }
            }
        };
        PlayFab.PlayFabClientAPI.UpdateUserData(request, result => {
            // make no calls to server. Instead, server will "lazy update" the next time a connection is made
            // this doesn't immediately sync with backend, so we derive our correctness without relying on this
            if (callback != null) {
                callback(true);
            }
        }, error => {
            Debug.Log("ERROR saving accept queue:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Asks updateFriendTags for fresh tags, merges them into the friend, and stores the merged
    /// list on the native PlayFab entry. OnFriendInfoUpdated fires on success and on both failure
    /// paths.
    /// </summary>
    private void UpdateFriendTags(string friendId, BackendCallback<bool> callback) {
        if (debugLog) {
            Debug.Log("Updating friend tags for: " + friendId);
        }

        var request = new PlayFab.ClientModels.ExecuteCloudScriptRequest {
            FunctionName = "updateFriendTags",
            FunctionParameter = new {
                friendId = friendId,
                refreshTime = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
            }
        };
        PlayFab.PlayFabClientAPI.ExecuteCloudScript(request, result => {
            // The friend is looked up again when the reply arrives.
            var friend = allFriends[friendId];
            var csResult = (PlayFab.JsonObject)result.FunctionResult;
            var infoTags = csResult["t"] as PlayFab.JsonArray;
            for (var i = 0; i < infoTags.Count; i++) {
                friend.SetTag(infoTags[i] as string);
            }

            var tagRequest = new PlayFab.ClientModels.SetFriendTagsRequest();
            tagRequest.FriendPlayFabId = friendId;
            tagRequest.Tags = friend.GetTagList();
            PlayFab.PlayFabClientAPI.SetFriendTags(tagRequest, tagResults => {
                if (debugLog) {
                    Debug.Log("Set friend tags successfully");
                }

                if (callback != null) {
                    callback(true);
                }

                if (OnFriendInfoUpdated != null) {
                    OnFriendInfoUpdated(friendId);
                }
            }, error => {
                Debug.Log("ERROR getting friend info:");
                Debug.Log(error.ErrorMessage);

                if (callback != null) {
                    callback(false);
                }
                
                if (OnFriendInfoUpdated != null) {
                    OnFriendInfoUpdated(friendId);
                }
            });
        }, error => {
            Debug.Log("ERROR updateFriendTags:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }

            if (OnFriendInfoUpdated != null) {
                OnFriendInfoUpdated(friendId);
            }
        });
    }

    /// <summary>
    /// Turns key=value strings into a map. Strings without '=' are skipped, a later duplicate key
    /// overwrites an earlier one, and null input gives an empty map.
    /// </summary>
    public Dictionary<string, string> ProcessFriendTags(List<string> tags) {
        var processedTags = new Dictionary<string, string>();

        if (tags == null) {
            return processedTags;
        }

        for (var i = 0; i < tags.Count; i++) {
            // Splits at the first '=' only. Example: "a=b=c" gives key a and value b=c.
            var split = tags[i].Split(new char[] { '=' }, 2);
            if (split.Length == 2) {
                processedTags[split[0]] = split[1];
            }
        }

        return processedTags;
    }

    #region FacebookStuff
    public bool IsLoggedInToFacebook() {
        return Facebook.Unity.FB.IsLoggedIn;
    }

    /// <summary>
    /// Asks for read permissions. On success it starts linking the token to the PlayFab account and
    /// stores the Facebook user id.
    /// </summary>
    public void LoginToFacebook(LinkFacebookCallback callback) {
        var permissions = new List<string>() {
            "public_profile",
            "email",
            "user_friends"
        };

        Facebook.Unity.FB.LogInWithReadPermissions(permissions, result => {
            if (!Facebook.Unity.FB.IsLoggedIn) {
                Debug.Log("User cancelled login");

                if (callback != null) {
                    callback(false, null, null);
                }
            } else {
                // AccessToken class will have session details
                LinkFacebookAccount(result.AccessToken.TokenString, callback);
                // Set right after the asynchronous link call starts. A failed link later deletes
                // this key again.
                PlayerPrefs.SetString("facebookId", result.AccessToken.UserId);
                PlayerPrefs.Save();

                Singleton<AnalyticsManager>.instance.TagEvent(
                    "connect_facebook"
                );
            }
        });
    }

    /// <summary>
    /// Reports success only when the returned token actually lists publish_actions. Logging in
    /// without that grant counts as failure.
    /// </summary>
    public void LoginToFacebookWithPublish(BackendCallback<bool> callback) {
        var perms = new List<string>(){"publish_actions"};
        Facebook.Unity.FB.LogInWithPublishPermissions(perms, result => {
            // The checks run in order, so a null token or permission list is caught before the
            // list is built.
            if (!Facebook.Unity.FB.IsLoggedIn || result.AccessToken == null || result.AccessToken.Permissions == null || !new List<string>(result.AccessToken.Permissions).Contains("publish_actions")) {
                Debug.Log("User cancelled login or didn't grant publish");

                if (callback != null) {
                    callback(false);
                }
            } else {
                if (callback != null) {
                    callback(true);
                }
            }
        });
    }

    /// <summary>
    /// After linking, it checks for pending Facebook app requests and reloads the friends list so
    /// Facebook friends show up.
    /// </summary>
    private void LinkFacebookAccount(string accessToken, LinkFacebookCallback callback) {
        var request = new PlayFab.ClientModels.LinkFacebookAccountRequest();
        request.AccessToken = accessToken;
        PlayFab.PlayFabClientAPI.LinkFacebookAccount(request, result => {
            PlayerPrefs.SetInt("facebookAccountLinked", 1);
            PlayerPrefs.Save();

            CheckForFacebookFriendRequest();

            GetFriendsList(null);

            if (callback != null) {
                callback(true, null, accessToken);
            }
        }, error => {
            // An already linked account counts as success. Any other error logs out of Facebook
            // and clears facebookId.
            if (error.Error == PlayFabErrorCode.AccountAlreadyLinked) {
                Debug.Log("FB account already linked");

                if (callback != null) {
                    callback(true, null, accessToken);
                }
            } else {
                Debug.Log("Error linking FB account:");
                Debug.Log(error.ErrorMessage);

                Facebook.Unity.FB.LogOut();

                PlayerPrefs.DeleteKey("facebookId");

                if (callback != null) {
                    callback(false, error, accessToken);
                }
            }
        });
    }

    /// <summary>
    /// Logs in to PlayFab with the Facebook token first, then unlinks. A failure at either step
    /// reports false.
    /// </summary>
    public void UnlinkFacebookAccount(string accessToken, BackendCallback<bool> callback) {
        // If the backend doesn't have a FB access token, then we need to log in using FB first to get one
        var secondLoginRequest = new PlayFab.ClientModels.LoginWithFacebookRequest();
        secondLoginRequest.AccessToken = accessToken;
        PlayFab.PlayFabClientAPI.LoginWithFacebook(secondLoginRequest, result => {
            Debug.Log("Successfully logged in with Facebook");
            
            // now that we have a token, go ahead and unlink
            var unlinkRequest = new PlayFab.ClientModels.UnlinkFacebookAccountRequest();
            PlayFab.PlayFabClientAPI.UnlinkFacebookAccount(unlinkRequest, unlinkResult => {
                Debug.Log("Successfully unlinked Facebook");

                if (callback != null) {
                    callback(true);
                }
            }, error => {
                Debug.Log("ERROR unlinking account:");
                Debug.Log(error.ErrorMessage);

                if (callback != null) {
                    callback(false);
                }
            });
        }, error => {
            Debug.Log("ERROR logging in with Facebook:");
            Debug.Log(error.ErrorMessage);

            if (callback != null) {
                callback(false);
            }
        });
    }

    /// <summary>
    /// Opens the Facebook request dialog, excluding the Facebook ids of everyone already in
    /// allFriends. A dialog error or a cancel reports false. Success logs the recipient count to
    /// analytics.
    /// </summary>
    public void InviteFriendsToFacebook(BackendCallback<bool> callback) {
        var excludeIds = new List<string>();
        var currentFriends = new List<string>(allFriends.Keys);
        for (var i = 0; i < currentFriends.Count; i++) {
            var fbId = allFriends[currentFriends[i]].GetFacebookId();
            if (fbId != null) {
                excludeIds.Add(fbId);
            }
        }

        var message = "My campaign could use a boost! Come play Politicats!";
        var filter = new List<object>();
        // app_non_users limits the dialog to people who are not yet users of the app.
        filter.Add("app_non_users");
        Facebook.Unity.FB.AppRequest(message, null, filter, excludeIds, null, null, "Invite to Play", result => {
            if (!string.IsNullOrEmpty(result.Error)) {
                Debug.Log("Error inviting friends: " + result.Error);
                if (callback != null) {
                    callback(false);
                }
            } else if (result.Cancelled) {
                // user wrote a message and then cancelled
                if (callback != null) {
                    callback(false);
                }
            } else {
                Debug.Log("Inviting friends: " + result.RawResult);
                Singleton<AnalyticsManager>.instance.TagEvent("facebook_invite", new Dictionary<string, object>() {
                    { "num_friends", new List<string>(result.To).Count }
                });

                if (callback != null) {
                    callback(true);
                }
            }
        });
    }

    /// <summary>
    /// new System.Uri throws on a malformed link before any dialog opens. A cancelled share counts
    /// as failure.
    /// </summary>
    public void ShareToFacebook(string link, string message, BackendCallback<bool> callback) {
        Facebook.Unity.FB.ShareLink(new System.Uri(link), null, message, null, result => {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error)) {
                Debug.Log("ShareLink Error: " + result.Error);
                
                if (callback != null) {
                    callback(false);
                }
            } else {
                Debug.Log("ShareLink success!");

                if (callback != null) {
                    callback(true);
                }
            }
        });
    }

    /// <summary>
    /// Maps Facebook ids to PlayFab ids and fills in Facebook profile info and photos. It then adds
    /// each player to friendQueue, from which BoostCoRoutine sends one request every three seconds.
    /// </summary>
    private void CheckForLinkedFacebookAccount(List<string> facebookIds) {
        var request = new PlayFab.ClientModels.GetPlayFabIDsFromFacebookIDsRequest();
        request.FacebookIDs = facebookIds;
        PlayFab.PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request, result => {
            // Create a friendData for each of these friends and add them, they'll get broadcast next time we check
            var friends = new List<FriendData>();
            for (var i = 0; i < result.Data.Count; i++) {
                var playFabId = result.Data[i].PlayFabId;
                // Facebook ids with no PlayFab account come back with an empty id and are skipped.
                if (!string.IsNullOrEmpty(playFabId)) {
                    var friend = new FriendData(playFabId);
                    friend.SetTag("facebookId", result.Data[i].FacebookId);
                    friends.Add(friend);
                }
            }

            if (debugLog) {
                Debug.Log("Found linked FB account for the following: ");
                Debug.Log(FriendData.DebugPrint(friends));
            }

            GetFacebookProfileInfo(friends, profilesLoaded => {
                if (debugLog) {
                    Debug.Log("Finished getting FB info, friends are now: ");
                    Debug.Log(FriendData.DebugPrint(friends));
                }

                StartCoroutine(DownloadImages(friends));

                for (var i = 0; i < friends.Count; i++) {
                    friendQueue.Add(friends[i]);
                }
            });
        }, error => {
            Debug.Log("Error getting playfab ids from FB account:");
            Debug.Log(error.ErrorMessage);
        });
    }

    /// <summary>
    /// Fetches name and picture for all the friends' Facebook ids in one Graph API call and writes
    /// them as the facebookName and facebookPhoto tags.
    /// </summary>
    private void GetFacebookProfileInfo(List<FriendData> friends, BackendCallback<bool> callback) {
        var facebookIds = new List<string>();
        for (var i = 0; i < friends.Count; i++) {
            var facebookId = friends[i].GetFacebookId();
            if (!string.IsNullOrEmpty(facebookId)) {
                facebookIds.Add(facebookId);
            }
        }

        // With no Facebook ids to look up, it reports true at once without a request. The callback
        // also gets true after a failed request.
        if (facebookIds.Count == 0) {
            if (callback != null) {
                callback(true);
            }
            return;
        }

        // The Graph API returns one object per requested id, keyed by that id.
        Facebook.Unity.FB.API("/?ids=" + string.Join(",", facebookIds.ToArray()) + "&fields=name,picture", Facebook.Unity.HttpMethod.GET, result => {
            if (!string.IsNullOrEmpty(result.Error)) {
                Debug.Log("Error checking for profile photo: " + result.Error);
                Debug.Log("/?ids=" + string.Join(",", facebookIds.ToArray()) + "&fields=name,picture");
            } else if (result.ResultDictionary != null) {
                Debug.Log("Got profile info back: " + result.RawResult);

                for (var i = 0; i < friends.Count; i++) {
                    var friend = friends[i];
                    var fbId = friends[i].GetFacebookId();
                    object idData;
                    if (!string.IsNullOrEmpty(fbId) && result.ResultDictionary.TryGetValue(fbId, out idData)) {
                        var resultData = idData as IDictionary<string,object>;
                        object nameData;
                        // Empty names are ignored, so an existing facebookName tag is kept.
                        if (resultData.TryGetValue("name", out nameData) && !string.IsNullOrEmpty((string)nameData)) {
                            friend.SetTag("facebookName", (string)nameData);
                        }

                        object photoData;
                        object photoURLData;
                        // The URL sits at picture.data.url. photoData is reused for the first two
                        // levels of that path.
                        if (resultData.TryGetValue("picture", out photoData) && (photoData as IDictionary<string,object>).TryGetValue("data", out photoData) && (photoData as IDictionary<string,object>).TryGetValue("url", out photoURLData) && !string.IsNullOrEmpty((string)photoURLData)) {
                            Debug.Log("Setting FB photo: " + (string)photoURLData);
                            friend.SetTag("facebookPhoto", (string)photoURLData);
                        }
                    }
                }
            } else {
                Debug.Log("Error checking for profile photo: no result dictionary");
            }

            if (callback != null) {
                callback(true);
            }
        }, null);
    }

    /// <summary>
    /// Reads the player's pending Facebook app requests and deletes them all in one batched DELETE
    /// by request id. An analytics event is recorded only if any request ids were collected.
    /// </summary>
    private void CheckForFacebookFriendRequest() {
        Facebook.Unity.FB.API("/me/apprequests", Facebook.Unity.HttpMethod.GET, result => {
            if (!string.IsNullOrEmpty(result.Error)) {
                Debug.Log("Error checking for outstanding requests: " + result.Error);
            } else {
                Debug.Log("Found outstanding app requests: " + result.RawResult);

                object dataList;
                // A reply without a data list ends the check quietly.
                if (result.ResultDictionary == null || !result.ResultDictionary.TryGetValue("data", out dataList)) {
                    return;
                }

                var requests = dataList as IList<object>;

                var friendIds = new HashSet<string>();
                var requestIds = new List<string>();
                for (var i = 0; i < requests.Count; i++) {
                    var request = requests[i] as Dictionary<string,object>;
                    object from;
                    object id;
                    // Only requests that name a sender add their request id.
                    if (request.TryGetValue("from", out from) && (from as Dictionary<string,object>).TryGetValue("id", out id)) {
                        friendIds.Add(id as string);

                        object requestId;
                        if (request.TryGetValue("id", out requestId)) {    
                            requestIds.Add(requestId as string);
                        }
                    }
                }

                // Deleting the requests keeps the same ones from being found again on the next
                // link.
                if (requestIds.Count > 0) {
                    Facebook.Unity.FB.API("/?ids=" + string.Join(",", requestIds.ToArray()), Facebook.Unity.HttpMethod.DELETE, deleteResult => {
                        if (!string.IsNullOrEmpty(deleteResult.Error)) {
                            Debug.Log("Error deleting FB apprequest: " + deleteResult.Error);
                        } else {
                            Debug.Log("Successfully deleted FB apprequest");
                        }
                    });

                    Singleton<AnalyticsManager>.instance.TagEvent("facebook_app_request_received");
                }
            }
        });
    }

    /// <summary>
    /// Logs out of Facebook and unlinks it from the PlayFab account.
    /// </summary>
    public void Logout() {
        if (Facebook.Unity.FB.IsLoggedIn) {
            Facebook.Unity.FB.LogOut();
        }

        // The local link flag and facebookId are cleared only if the unlink succeeds.
        PlayFab.PlayFabClientAPI.UnlinkFacebookAccount(new PlayFab.ClientModels.UnlinkFacebookAccountRequest(), result => {
            PlayerPrefs.SetInt("facebookAccountLinked", 0);
            PlayerPrefs.DeleteKey("facebookId");
            PlayerPrefs.Save();
        }, error => {
            Debug.Log("ERROR unlinking FB account: " + error.ErrorMessage);
        });
    }
    #endregion

    // ----- RENDERING -----

    // Download the user's Facebook profile photo, to be rendered later
    // We cache the image after downloading it
    // We then provide the friends list with the new sprite over an event handler
    //
    // Disk structure:
    // - facebook_photos/
    // --- [ID]
    private void LoadProfilePhotos() {
        // Get a list of friends needing doing
        var allKeys = new List<string>(allFriends.Keys);
        // Friends with a Facebook id but no photo URL need profile info before their photo can be
        // downloaded.
        var needsPhoto = new List<FriendData>();
        for (var i = 0; i < allKeys.Count; i++) {
            var key = allKeys[i];
            var player = allFriends[key];
            if (player.GetFacebookId() != null && player.GetPhotoURL() == null) {
                needsPhoto.Add(player);
            }
        }

        if (debugLog) {
            Debug.Log("LoadProfilePhotos: A total of " + needsPhoto.Count + " friends need info");
        }

        // First, get any FB photo info we don't yet have, then load or download the photos
        if (Facebook.Unity.FB.IsLoggedIn && needsPhoto.Count > 0) {
            // Once that info arrives, or straight away when not logged in or nothing is missing,
            // all friends go to DownloadProfilePhotos.
            GetFacebookProfileInfo(needsPhoto, result => {
                DownloadProfilePhotos(new List<FriendData>(allFriends.Values));
            });
        } else {
            DownloadProfilePhotos(new List<FriendData>(allFriends.Values));
        }
    }

    /// <summary>
    /// Loads cached photos from disk for friends that have no sprite yet, and downloads the rest.
    /// Cache files are named by friend id with no extension, as DownloadImages writes them.
    /// </summary>
    private void DownloadProfilePhotos(List<FriendData> friends) {
        var friendsToCheck = new Dictionary<string, FriendData>();
        for (var i = 0; i < friends.Count; i++) {
            var friend = friends[i];
            friendsToCheck[friend.friendId] = friend;
        }

        // load any photos we already have
        var profilePhotoPath = Application.persistentDataPath + "/" + "facebook_photos/";

        // Creates the cache folder on first use so GetFiles below has a directory to list.
        if (!System.IO.Directory.Exists(profilePhotoPath)) {
            System.IO.Directory.CreateDirectory(profilePhotoPath);
        }

        var diskFiles = System.IO.Directory.GetFiles(profilePhotoPath);
        for (var i = 0; i < diskFiles.Length; i++) {
            if (debugLog) {
                Debug.Log("Found photo on disk: " + diskFiles[i]);
            }

            // The file name is the friend id. Files for ids outside the list are left alone.
            var playerId = System.IO.Path.GetFileNameWithoutExtension(diskFiles[i]);
            FriendData player;
            if (friendsToCheck.TryGetValue(playerId, out player)) {
                // this player has a cached profile photo already
                if (player.profilePhoto == null) {
                    var bytes = System.IO.File.ReadAllBytes(diskFiles[i]);
                    // The 2×2 size is only a placeholder, since LoadImage resizes the texture to
                    // the decoded image.
                    var texture = new Texture2D(2, 2, TextureFormat.BGRA32, false);
                    texture.filterMode = FilterMode.Bilinear;
                    texture.LoadImage(bytes);

                    player.profilePhoto = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    // Taken out of the set so this friend is not downloaded again below.
                    friendsToCheck.Remove(playerId);

                    if (OnFriendInfoUpdated != null) {
                        OnFriendInfoUpdated(playerId);
                    }
                }
            }
        }

        // download any remaining files in our dataset, and add to the dataset
        if (friendsToCheck.Count > 0) {
            StartCoroutine(DownloadImages(new List<FriendData>(friendsToCheck.Values)));
        }
    }

    private System.Collections.IEnumerator DownloadImages(List<FriendData> friends) {
        var filesRemaining = friends.Count;

        for (var i = 0; i < friends.Count; i++) {
            var friend = friends[i];
            var url = friend.GetPhotoURL();
            // Skipped friends still count down filesRemaining, so the totals in the progress log
            // stay right.
            if (url == null) {
                filesRemaining--;
                continue;
            }
            
            Debug.Log("Downloading " + url + "...");

            var www = new WWW(url);
            yield return www;
            if (www.error != null) {
                Debug.Log("Error downloading " + url + ". " + www.error);
            } else {
                // Same folder and naming that DownloadProfilePhotos reads back on later loads.
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/" + "facebook_photos/" + friend.friendId, www.bytes);
                // Each read of www.texture makes a new texture, so it is read once.
                var texture = www.texture;
                friend.profilePhoto = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                // Listeners are told only if the friend is still in allFriends, since a download
                // can finish after the friend has been removed.
                if (OnFriendInfoUpdated != null && allFriends.ContainsKey(friend.friendId)) {
                    OnFriendInfoUpdated(friend.friendId);
                }
            }
            // Disposes the request whether or not the download failed.
            www.Dispose();

            filesRemaining--;
            Debug.Log("Finished downloading " + url + ". " + filesRemaining + " files left");

            // wait until we can pull an additional file down
            while (filesRemaining - (friends.Count - i - 1) >= MAX_BOOST_BATCH) {
                yield return null;
            }
        }

        // wait until we've downloaded everything else
        while (filesRemaining > 0) {
            yield return null;
        }
    }
}
