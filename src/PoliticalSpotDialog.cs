/*
 * Runs a pick-a-spot minigame. Watching a rewarded video lets the player choose one of several
 * cells, each hiding a shuffled support multiplier, and the choice starts a timed "votes" boost
 * through BoostManager. A private State decides which buttons work: Inactive or Active allow
 * watching, WatchingAd waits on AdManager callbacks, Ready lets a cell be picked, and
 * Transitioning covers the reveal coroutine. The running boost is found again by its
 * "political-spot" identifier prefix, so the dialog can rebuild its display in Start and notice
 * expiry in Update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using BreakInfinity;
using UnityEngine.Purchasing;

public class PoliticalSpotDialog : MonoBehaviour
{

    /// <summary>
    /// Inactive and Active are the only states in which the action button can be enabled; None is
    /// the value before Start runs.
    /// </summary>
    private enum State
    {
        None,
        Inactive,
        WatchingAd,
        Ready,
        Transitioning,
        Active
    }

    public List<PoliticalSpotCell> cells;

    public Button closeButton;
    public Button actionButton;

    public GameObject secondaryPanel;

    public Text bonusText;
    public Text displayText;

    public PoliticalSpotCell selectedCell;

    public Sprite goldSprite;
    public Sprite silverSprite;
    public Sprite regularSprite;

    /// <summary>
    /// Multipliers indexed by cell position, refilled and reshuffled by Reset; ShowBonuses and
    /// SpotClicked read bonusValues[i] for each cell, so cells must hold no more than six entries.
    /// </summary>
    private List<double> bonusValues;

    private bool adAvailable;
    private AdManager.AvailabilityCallback availabilityChanged;
    /// <summary>
    /// Set to zero on each OnEnable, counted in AdWatched and reported as "ads_watched" when the
    /// dialog is closed.
    /// </summary>
    private int adsWatched;
    private State state;

    // Use this for initialization
    void Start()
    {
        // Seeds adAvailable once; later changes arrive through the availabilityChanged handler
        // registered below.
        adAvailable = Singleton<AdManager>.instance.canShowVideoAd(null);
        if (BoostRunning())
        {
            state = State.Active;
            secondaryPanel.SetActive(true);
            LoadCampaignInfo();
        }
        else
        {
            state = State.Inactive;
            Reset();
        }
        SetActionButtonStatus();
        // This handler is kept so OnDestroy can remove it.
        availabilityChanged = (bool available) =>
        {
            adAvailable = available;
            SetActionButtonStatus();
        };
        Singleton<AdManager>.instance.availabilityChangedCallback += availabilityChanged;
    }

    void OnDestroy()
    {
        Singleton<AdManager>.instance.availabilityChangedCallback -= availabilityChanged;
    }

    /// <summary>
    /// Deals out a fresh shuffle and returns every cell to a plain TV frame, unclickable and
    /// showing static; used both for a new round and when a campaign ends.
    /// </summary>
    public void Reset()
    {
        bonusValues = new List<double>() {2, 2, 2, 2, 3, 4};
        bonusValues.Shuffle<double>();

        ResetCellImages();
        SetButtons(false);
        SetStatic(true);
    }

    private void LoadCampaignInfo()
    {
        FiniteBoost boost = GetRunningBoost();
        if (boost != null)
        {
            // SpotClicked builds identifiers as "political-spot-boost-<Name>-<time>", so the
            // campaign name sits between the first '<' and the first '>'. With no '<', start
            // becomes 0 and end -1, so "None" is used.
            int start = boost.identifier.IndexOf("<") + 1;
            int end = boost.identifier.IndexOf(">");
            string name = end > start ? boost.identifier.Substring(start, end - start) : "None";
            // The boost stores bonus minus one (see SpotClicked), so adding one recovers the
            // displayed 2x, 3x or 4x.
            SetCampaignInfo(name, boost.multiplier + 1);
        }
    }

    private void SetCampaignInfo(string campaignName, double bonus)
    {
        selectedCell.displayName = campaignName;
        // Copies the icon of whichever cell shares the campaign name; if none matches,
        // selectedCell keeps its previous icon.
        for (int i = 0; i < cells.Count; i++)
        {
            if (cells[i].displayName.Equals(campaignName))
            {
                selectedCell.icon.sprite = cells[i].icon.sprite;
            }
        }
        selectedCell.staticImage.enabled = false;
        selectedCell.bonusText.enabled = false;
        // Exact double comparison holds because bonuses come from the whole numbers in
        // bonusValues, or from multiplier + 1.
        if (bonus == 4)
        {
            selectedCell.tvImage.sprite = goldSprite;
        }
        else if (bonus == 3)
        {
            selectedCell.tvImage.sprite = silverSprite;
        }
        else
        {
            selectedCell.tvImage.sprite = regularSprite;
        }

        bonusText.text = bonus + "x Support Bonus for 4 hours";
        displayText.text = "Ad running for " + campaignName;
    }

    private void SetActionButtonStatus()
    {
        // Every other state (None, WatchingAd, Ready, Transitioning) leaves the button disabled
        // with its label unchanged.
        if (state == State.Active || state == State.Inactive)
        {
            if (adAvailable)
            {
                actionButton.interactable = true;
                if (state == State.Active)
                {
                    actionButton.GetComponentInChildren<Text>().text = "Watch video to run another ad";
                }
                else
                {
                    actionButton.GetComponentInChildren<Text>().text = "Watch a short video to run ad";
                }
            }
            else
            {
                actionButton.interactable = false;
                actionButton.GetComponentInChildren<Text>().text = "No videos available";
            }
        }
        else
        {
            actionButton.interactable = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Expiry is detected by polling each frame; falling back to Inactive hides the campaign
        // panel and deals a new round.
        if (state == State.Active && !BoostRunning())
        {
            state = State.Inactive;
            secondaryPanel.SetActive(false);
            SetActionButtonStatus();
            Reset();
        }
    }

    void OnEnable()
    {
        adsWatched = 0;
        // On the first enable, OnEnable runs before Start while state is still None, so the static
        // is left to Start's Reset.
        if (state == State.Inactive)
        {
            SetStatic(true);
        }   
    }

    public void ActionButtonClicked()
    {
        ShowAd();
    }

    private void ShowAd()
    {
        // Both handlers are added before showing so either callback can arrive; AdClosed removes
        // both.
        Singleton<AdManager>.instance.adWatchedCallback += AdWatched;
        Singleton<AdManager>.instance.adClosedCallback += AdClosed;
        if (Singleton<AdManager>.instance.showVideoAd(null))
        {
            state = State.WatchingAd;

            SetActionButtonStatus();
        }
        else
        {
            // When the ad cannot be shown, AdClosed only unsubscribes, because state is not
            // WatchingAd and so nothing else changes.
            AdClosed();
        }
    }

    private void AdClosed()
    {
        Singleton<AdManager>.instance.adWatchedCallback -= AdWatched;
        Singleton<AdManager>.instance.adClosedCallback -= AdClosed;
        // If AdWatched already ran, state is Ready and the picking round is kept. Only an ad
        // closed without a reward returns to Active or Inactive, depending on whether a boost is
        // running.
        if (state == State.WatchingAd)
        {
            state = BoostRunning() ? State.Active : State.Inactive;
            SetActionButtonStatus();
        }
    }

    private void AdWatched(string placement, string currency, int amount)
    {
        adsWatched++;
      // "reroll" is true when a campaign was already running while this ad was watched.
      Singleton<AnalyticsManager>.instance.TagEvent("political_spot_play", new Dictionary<string, object>{{"reroll", BoostRunning() }});
        
        // Hides the current campaign panel, deals new multipliers and shows icons in clickable
        // cells. State Ready keeps the action button off until a cell is picked.
        secondaryPanel.SetActive(false);
        Reset();
        SetStatic(false);
        ShowIcons();
        SetButtons(true);
        state = State.Ready;
        SetActionButtonStatus();
    }

    public void SpotClicked(PoliticalSpotCell cell)
    {
        // Cells, the close button and the action button are all locked so nothing can be pressed
        // again during the two-and-a-half-second reveal.
        state = State.Transitioning;
        SetButtons(false);
        SetStatic(true);
        closeButton.interactable = false;
        SetActionButtonStatus();

        // cell must be one of cells; IndexOf gives -1 otherwise, and bonusValues[-1] would throw.
        int index = cells.IndexOf(cell);

        if (BoostRunning())
        {
            CancelBoost();
        }

        // The stored multiplier is the bonus minus one, so a 3x pick stores 2.
        FiniteBoost boost = new FiniteBoost(bonusValues[index] - 1, "votes", 14400, true);
        boost.identifier = "political-spot-boost-<" + cell.displayName + ">-" + System.DateTime.Now;
        Singleton<BoostManager>.instance.RunBoost(boost);
        SetCampaignInfo(cell.displayName, bonusValues[index]);

        StartCoroutine(SpotClickedTransition());
    }

    /// <summary>
    /// Shows half a second of static, then every cell's multiplier and frame colour for two
    /// seconds, before the campaign panel appears and the dialog becomes Active.
    /// </summary>
    private IEnumerator SpotClickedTransition()
    {
        yield return new WaitForSeconds(0.5f);

        SetStatic(false);
        ShowBonuses();

        yield return new WaitForSeconds(2f);

        secondaryPanel.SetActive(true);
        state = State.Active;
        SetActionButtonStatus();

        closeButton.interactable = true;
    }

    public void CloseButtonClicked()
    {
        SetStatic(false);
        Singleton<AnalyticsManager>.instance.TagEvent("ad_opportunity", new Dictionary<string, object> {
          {"ads_watched", adsWatched},
          {"screen", "political_spot"}
        });
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns the first running boost whose identifier starts with "political-spot", or null;
    /// BoostRunning is a null check on this result.
    /// </summary>
    public FiniteBoost GetRunningBoost()
    {
        List<FiniteBoost> boosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
        for (int i = 0; i < boosts.Count; i++)
        {
            if (boosts[i].identifier.StartsWith("political-spot"))
            {
                return boosts[i];
            }
        }
        return null;
    }

    private bool BoostRunning()
    {
        return GetRunningBoost() != null;
    }

    /// <summary>
    /// Zeroes currentDuration on every matching boost, not only the first one that GetRunningBoost
    /// would return.
    /// </summary>
    private void CancelBoost()
    {
        List<FiniteBoost> boosts = Singleton<BoostManager>.instance.runningFiniteBoosts;
        for (int i = 0; i < boosts.Count; i++)
        {
            if (boosts[i].identifier.StartsWith("political-spot"))
            {
                boosts[i].currentDuration = 0f;
            }
        }
    }

    private void SetStatic(bool enabled)
    {
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].SetStatic(enabled);
        }
    }

    private void ShowIcons(bool enabled = true)
    {
       for (int i = 0; i < cells.Count; i++)
        {
            cells[i].icon.enabled = enabled;
        }
    }

    /// <summary>
    /// Swaps each cell's icon for its "Nx" text and chooses the gold frame for 4, silver for 3 and
    /// regular otherwise.
    /// </summary>
    private void ShowBonuses(bool enabled = true)
    {
       for (int i = 0; i < cells.Count; i++)
        {
            cells[i].icon.enabled = false;
            cells[i].bonusText.enabled = true;
            cells[i].bonusText.text = bonusValues[i].ToString() + "x";
            if (bonusValues[i] == 4)
            {
                cells[i].tvImage.sprite = goldSprite;
            }
            else if (bonusValues[i] == 3)
            {
                cells[i].tvImage.sprite = silverSprite;
            }
            else
            {
                cells[i].tvImage.sprite = regularSprite;
            }
        }
    }

    private void ResetCellImages()
    {
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].tvImage.sprite = regularSprite;
        }
    }

    private void SetButtons(bool enabled)
    {
        for (int i = 0; i < cells.Count; i++)
        {
            cells[i].button.interactable = enabled;
        }
    }
}
