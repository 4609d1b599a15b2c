/*
 * Shows a joined live event: the time left, the top players, a window of leaderboard rows around
 * the player, and the reward tiers with the current one marked and scrolled into view.
 * SetLiveEvent fills all of these. LiveEventsManager's update event only refreshes the tier
 * marking. Once the time runs out, UpdateUI swaps the tier list for a collect panel. ButtonClicked
 * then collects the reward, shows the gift box and clears the event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LiveEventDialog : MonoBehaviour {
    public Text dateText;
    public List<LiveEventTopPlayer> topPlayers;
    public GameObject dots;
    public List<LiveEventPlayer> players;
    public ScrollRect tableview;
    public LiveEventTierCell tierCellPrefab;

    public GameObject collectPanel;
    public Button collectButton;
    public Cat cat;
    public LiveEventTierCell rewardTierCell;

    public LiveEvent liveEvent;
    private float timeSinceLastUpdate;

    private void Awake() {
        // Subscribed in Awake rather than OnEnable, so updates that arrive while the dialog is
        // hidden are still received but skipped by the active check.
        LiveEventsManager.instance.OnLiveEventsUpdated += LiveEventsUpdated;
    }

    private void LiveEventsUpdated(bool success) {
        if (gameObject.activeInHierarchy) {
            UpdateRewardView();
        }
    }

    // Use this for initialization
    void Start() {
        UpdateRewardView(true);
    }

    // Update is called once per frame
    void Update() {
        timeSinceLastUpdate += Time.deltaTime;
        // With liveEvent set, this waits for at least one second to build up; the timer is reset
        // inside UpdateUI's joined branch.
        if (liveEvent != null && timeSinceLastUpdate >= 1) {
            UpdateUI();
        }
    }

    void OnEnable() {
       GameController.instance.OnBackButtonPressed += CloseButtonClicked;
   }

    private void UpdateUI() {
        if (liveEvent != null && liveEvent.HasJoined()) {
            if (liveEvent.TimeLeft() <= 0) {
                // The active check makes the switch to the collect panel happen once, so the
                // reward cell is filled one time.
                if (!collectPanel.activeInHierarchy) {
                    dateText.text = "Event Has Ended";
                    collectPanel.SetActive(true);

                    tableview.gameObject.SetActive(false);

                    LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();
                    rewardTierCell.SetLiveEventRewardTier(rewardTier);
                    collectButton.interactable = true;
                } 
            } else {
                dateText.text = "Time Left: " + LiveEventsManager.instance.FormatTimeSpan(TimeSpan.FromSeconds(liveEvent.TimeLeft()));
            }

            timeSinceLastUpdate = 0;
        }
    }

    public void SetLiveEvent(LiveEvent liveEvent) {
        // The collect panel is reset only when a different event is set, so refreshing the same
        // ended event keeps it shown.
        if (this.liveEvent == null || !liveEvent.identifier.Equals(this.liveEvent.identifier)) {
            collectPanel.SetActive(false);
            tableview.gameObject.SetActive(true);
        }

        this.liveEvent = liveEvent;

        for (int i = 0; i < topPlayers.Count; i++) {
            // Top slots show the first leaderboard entries, up to numDisplayTop, ranked from 1.
            if (i < liveEvent.leaderboard.Count && i < LiveEventsManager.numDisplayTop) {
                topPlayers[i].gameObject.SetActive(true);
                topPlayers[i].SetEntryData(liveEvent.leaderboard[i], i + 1);
            } else {
                topPlayers[i].gameObject.SetActive(false);
            }
        }

        int playerIndex = liveEvent.leaderboard.IndexOf(liveEvent.playerEntry);
        int playerCellIndex = 0;
        // Neighbor rows start numDisplayNeighbors entries before the player's own entry and show
        // ranks offset from playerRank. Example: with a playerRank of 57, playerIndex 3 and two
        // neighbors, the rows show entries 1 to 5 as ranks 55 to 59.
        int entryIndex = Mathf.Max(0, playerIndex - LiveEventsManager.numDisplayNeighbors);
        while (playerCellIndex < players.Count) {
            if (entryIndex < liveEvent.leaderboard.Count && entryIndex <= playerIndex + LiveEventsManager.numDisplayNeighbors) {
                players[playerCellIndex].gameObject.SetActive(true);
                players[playerCellIndex].SetEntryData(liveEvent.leaderboard[entryIndex], liveEvent.playerRank + entryIndex - playerIndex);
            } else {
                players[playerCellIndex].gameObject.SetActive(false);
            }
            playerCellIndex++;
            entryIndex++;
        }

        UpdateUI();

        LiveEventTierCell[] tierCells = tableview.content.GetComponentsInChildren<LiveEventTierCell>();
        // i walks the reward tiers from the last while j walks the cells from the first, so the
        // cells show the tiers in reverse order.
        for (int i = liveEvent.rewardTiers.Count - 1, j = 0; i >= 0 || j < tierCells.Length; i--, j++) {
            if (j >= liveEvent.rewardTiers.Count) {
                // Index j is compared with the tier count because cells past that count are extra.
                // Hidden at once, since Destroy waits for the frame's end and UpdateRewardView
                // below counts the shown cells.
                tierCells[j].gameObject.SetActive(false);
                Destroy(tierCells[j].gameObject);
            } else if (j >= tierCells.Length) {
                LiveEventTierCell tierCell = Instantiate(tierCellPrefab);
                tierCell.transform.SetParent(tableview.content.transform, false);
                tierCell.SetLiveEventRewardTier(liveEvent.rewardTiers[i]);
            } else {
                LiveEventTierCell tierCell = tierCells[j];
                tierCell.SetLiveEventRewardTier(liveEvent.rewardTiers[i]);
            }
        }

        UpdateRewardView(true);
    }

    private void UpdateRewardView(bool scroll = false) {
        if (liveEvent == null || liveEvent.playerEntry == null || !liveEvent.HasJoined()) {
            return;
        }

        LiveEventRewardTier tier = liveEvent.GetCurrentRewardTier();
        if (tier == null) {
            return;
        }

        LiveEventTierCell[] tierCells = tableview.content.GetComponentsInChildren<LiveEventTierCell>();
        // Starting tierIndex past the end gives every cell before the matching one the disabled
        // overlay; with no match, all cells get it. Cells after the current tier stay enabled, and
        // the one right after it is labeled Next.
        int tierIndex = tierCells.Length;
        for (int i = 0; i < tierCells.Length; i++) {
            LiveEventTierCell tierCell = tierCells[i];
            if (tierCell.rewardTier.name == tier.name) {
                tierIndex = i;
                tierCell.nameText.text = "Current";
            } else if (i == tierIndex + 1) {
                tierCell.nameText.text = "Next";
            } else {
                tierCell.nameText.text = tierCell.rewardTier.name;
            }
            tierCell.SetEnabledState(i >= tierIndex);
        }

        if (scroll) {
            // Centers the current cell in the viewport. Example: content 1000 wide with 5 cells, a
            // 400-wide viewport and current index 2 give 300 / 600 = 0.5.
            float cellWidth = tableview.content.rect.width / tierCells.Length;
            float viewWidth = tableview.viewport.rect.width;

            float idealPosition = (tierIndex + 0.5f) * cellWidth - viewWidth / 2;
            float normalizedPosition = idealPosition / (cellWidth * tierCells.Length - viewWidth);
            tableview.horizontalNormalizedPosition = Mathf.Clamp(normalizedPosition, 0, 1);
        }
    }

    public void CloseButtonClicked() {
        GameController.instance.OnBackButtonPressed -= CloseButtonClicked;

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);
        gameObject.SetActive(false);
    }

    public void ButtonClicked() {
        GameController.instance.OnBackButtonPressed -= CloseButtonClicked;
        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

        collectButton.interactable = false;
        LiveEventRewardTier rewardTier = liveEvent.GetCurrentRewardTier();
        LiveEventsManager.instance.CollectLiveEvent(liveEvent);
        if (rewardTier != null) {
            GameController.instance.PresentGiftBox(rewardTier.rewards, 0.5f);
        }
        // Clearing liveEvent stops Update from calling UpdateUI, and the next SetLiveEvent treats
        // any event as new and hides the collect panel.
        liveEvent = null;

        gameObject.SetActive(false);
    }
}
