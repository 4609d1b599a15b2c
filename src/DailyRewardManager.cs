/*
 * Builds the daily reward table from the daily_rewards CSV and tracks check-in state held in three
 * PlayFab virtual currencies. GetServerInventory, rerun on every resume, fetches them;
 * ServerInventoryLoaded caches them, resetting both counters when either passes the window length.
 * AcceptDailyReward raises the granted count on the server and, only after success, picks a random
 * boost for the next day, hands it to OnAcceptBoost and spends a check-in. Query methods read the
 * cached fields.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;

using Random = UnityEngine.Random;

using PlayFab;
using PlayFab.ClientModels;

public class DailyRewardManager : Singleton<DailyRewardManager>
{
    public delegate void AcceptBoostDelegate(Boost acceptedBoost);
    public AcceptBoostDelegate OnAcceptBoost;

    private const string kDailyCheckinCurrency = "rd";
    private const string kWeekCounterCurrency = "rw";
    private const string kDaysGrantedCurrency = "rg";

    private int maxAvailableDays = 100;

    private DailyRewardInformation rewards;

    private bool hasServerInventoryLoaded;

    private bool canCheckInToday;
    private int daysCheckedIn;
    private int daysPassedInWindow;

    protected override void Awake()
    {
        base.Awake();
        LoadDailyRewards();

        // Overrides the field's initial 100, so the window is 7 days from here.
        maxAvailableDays = 7;
    }

    void Start()
    {
        bool resetPlayerAccount = false;
        if (resetPlayerAccount) {
            PlayFabClientAPI.AddUserVirtualCurrency(new AddUserVirtualCurrencyRequest() {
                Amount = 8,
                VirtualCurrency = kWeekCounterCurrency
            }, null, null);
        }
    }

    void Update()
    {

    }

    public void LoadDailyRewards()
    {
        var rewardMap = new Dictionary<int, List<Boost>>();
        CSVLoader.ReadCSVFromFile("daily_rewards", (lineDict) => {
            // Each enabled row adds its boost weight times, so weight 3 is picked three times as
            // often as weight 1 and weight 0 adds none; an unknown boost type adds nulls.
            if (!Boolean.Parse(lineDict["enabled"])) {
                return;
            }

            int day = Int32.Parse(lineDict["day"]);
            int weight = Int32.Parse(lineDict["weight"]);

            List<Boost> rewardsForDay;
            if (!rewardMap.TryGetValue(day, out rewardsForDay)) {
                rewardsForDay = new List<Boost>();
                rewardMap[day] = rewardsForDay;
            }

            for (int i = 0; i < weight; ++i) {
                rewardsForDay.Add(BoostManager.instance.CreateBoostFromDictionary(lineDict, "boost."));
            }
        });

        // Days become consecutive slots in sorted order, so gaps collapse: days 1, 2 and 5 fill
        // slots 0 to 2, and day 5 serves the third check-in.
        var sortedDays = new List<int>(rewardMap.Keys);
        sortedDays.Sort();

        this.rewards = new DailyRewardInformation();
        for (int i = 0; i < sortedDays.Count; ++i) {
            this.rewards.Add(rewardMap[sortedDays[i]]);
        }
    }

    public void GetServerInventory()
    {
        // Logged out, nothing happens; a failed request only logs, keeping the cached state.
        if (!BackendManager.instance.loggedIn) {
            return;
        }

        var request = new GetUserInventoryRequest();
        PlayFabClientAPI.GetUserInventory(request,
            this.ServerInventoryLoaded,
            (PlayFabError error) => {
                Debug.LogWarning("Could not load inventory from Playfab: " + error.ErrorMessage);
            });
    }

    public void ServerInventoryLoaded(GetUserInventoryResult result)
    {
        // rd - daily_reward_currency
        // rw - daily_reward_week_counter
        int checkinsLeft = 0;
        int weekCounter = 0;
        int daysGranted = 0;

        var currency = result.VirtualCurrency;
        currency.TryGetValue(kDailyCheckinCurrency, out checkinsLeft);
        currency.TryGetValue(kWeekCounterCurrency, out weekCounter);
        currency.TryGetValue(kDaysGrantedCurrency, out daysGranted);

        // Cuts the week counter to 1 and the granted count to 0: with 9 and 8, both requests
        // subtract 8. Local values match at once, without waiting for replies.
        if (weekCounter > maxAvailableDays || daysGranted > maxAvailableDays) {
            PlayFab.ClientModels.SubtractUserVirtualCurrencyRequest resetWeekCounterRequest = new SubtractUserVirtualCurrencyRequest();
            resetWeekCounterRequest.Amount = weekCounter - 1;
            resetWeekCounterRequest.VirtualCurrency = kWeekCounterCurrency;

            PlayFab.ClientModels.SubtractUserVirtualCurrencyRequest resetDaysGrantedRequest = new SubtractUserVirtualCurrencyRequest();
            resetDaysGrantedRequest.Amount = daysGranted;
            resetDaysGrantedRequest.VirtualCurrency = kDaysGrantedCurrency;

            PlayFabClientAPI.SubtractUserVirtualCurrency(resetWeekCounterRequest,
                null,
                error => Debug.Log("Playfab error:" + error.ErrorMessage));

            PlayFabClientAPI.SubtractUserVirtualCurrency(resetDaysGrantedRequest,
                null,
                error => Debug.Log("Playfab error:" + error.ErrorMessage));

            weekCounter = 1;
            daysGranted = 0;
        }

        // A missing currency stays 0, meaning no check-in today.
        canCheckInToday = checkinsLeft > 0;
        daysCheckedIn = daysGranted;
        daysPassedInWindow = weekCounter;

        hasServerInventoryLoaded = true;
    }

    public bool CanShowDailyRewards()
    {
        // False until the first inventory load succeeds.
        if (!hasServerInventoryLoaded) {
            return false;
        }

        return daysPassedInWindow > 0;
    }

    public bool CanAcceptReward()
    {
        return canCheckInToday;
    }

    public int DaysCheckedIn()
    {
        return daysCheckedIn;
    }

    public void AcceptDailyReward()
    {
        // Captured before the request so the reward is for the day after those granted: two
        // granted gives day 3. canCheckInToday is not consulted here.
        int checkinIndex = daysCheckedIn + 1;

        var request = new AddUserVirtualCurrencyRequest {
            Amount = 1,
            VirtualCurrency = kDaysGrantedCurrency
        };

        PlayFabClientAPI.AddUserVirtualCurrency(request,
            (ModifyUserVirtualCurrencyResult result) => {
                // Only a confirmed positive change grants a reward; daysCheckedIn advances by it,
                // and the check-in is spent without a callback.
                if (result.BalanceChange > 0) {
                    var reward = RewardsForDay(checkinIndex).GetRandom();

                    if (this.OnAcceptBoost != null) {
                        this.OnAcceptBoost(reward);
                    }

                    daysCheckedIn += result.BalanceChange;
                    canCheckInToday = false;

                    PlayFabClientAPI.SubtractUserVirtualCurrency(new SubtractUserVirtualCurrencyRequest() {
                        Amount = 1,
                        VirtualCurrency = kDailyCheckinCurrency
                    }, null, null);
                } else {
                    Debug.LogWarning("Failed to change currency - inventory issue");
                }
            },
            (PlayFabError error) => {
                Debug.LogError("Failed to change currency: " + error.ErrorMessage);
                Debug.Log(error.ToString());
            });
    }

    public DailyRewardInformation Rewards()
    {
        return this.rewards;
    }

    public List<Boost> RewardsForDay(int day)
    {
        // Same wrap as DailyRewardInformation: with 7 slots, day 8 reads slot 0.
        return this.rewards[(day - 1) % this.rewards.Count];
    }

    private void OnApplicationPause(bool paused)
    {
        // Update inventory, in case of throughflow of accounts
        if (!paused && BackendManager.instance.loggedIn) {
            GetServerInventory();
        }
    }
}
