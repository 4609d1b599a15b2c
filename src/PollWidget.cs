/*
 * Shows a head-to-head poll bar during elections and a locale progress bar otherwise. SetMode
 * swaps which containers are visible and starts or stops a coroutine. Every 0.025 seconds that
 * coroutine reads ElectionProgress and the player's "votes" inventory to update the percentages,
 * vote counts and the split point of the bar. The split is set through the cat bar's anchorMax and
 * the dog bar's anchorMin, either at once or by a short eased animation, and lastPercentage keeps
 * the previous value for change detection and sounds.
 */
using UnityEngine;
using UnityEngine.UI;
using BreakInfinity;
using System.Collections.Generic;
using System.Collections;

public class PollWidget : MonoBehaviour
{

    public enum PollMode
    {
        None,
        NonElection,
        Election
    }

    public Text catLabel;
    public Text dogLabel;
    public Text electionLabel;

    public Button electionButton;
    public Text electionButtonText;

    public Image catPollContainer;
    public Image dogPollContainer;
    public RectTransform catContainer;
    public RectTransform dogContainer;
    public Text catVotesLabel;
    public Text dogVotesLabel;
    public Image playerIcon;
    public Image opponentIcon;
    public Cat playerCat;
    public OpponentCell opponentCell;

    Opponent _opponent;


    /// <summary>
    /// Starts as None so the first SetMode call from Start always counts as a change.
    /// </summary>
    public PollMode Mode { get; protected set; }

    public Opponent Opponent
    {
        get
        {
            return _opponent;
        }
        set
        {
            _opponent = value;
            // The cell update waits until electionSlideActive clears at the end of a mode switch.
            StartCoroutine(UpdateOpponentCell());
        }
    }
    Vector2 _catAnchor;
    Vector2 _dogAnchor;

    float lerpProgress = 0f;

    Coroutine runningBarCoroutine;
    Coroutine pollingCoroutine;

    public LocaleProgressWidget localeWidget;

    public RectTransform barContainer;
    public RectTransform pollingBarContainer;
    public RectTransform allBarsContainer;

    /// <summary>
    /// True only while SetMode's body runs; UpdateOpponentCell polls it before passing the opponent
    /// to opponentCell.
    /// </summary>
    bool electionSlideActive = false;

    string _positionName;

    // Use this for initialization
    void Start()
    {
        // Captures the cat bar's original anchors. SetBarAnchoring measures the full bar width
        // from these, so they must be read before any anchoring changes.
        if (catPollContainer != null)
        {
            RectTransform rect = catPollContainer.GetComponent<RectTransform>();
            startingCatMin = rect.anchorMin;
            startingCatMax = rect.anchorMax;
        }

        SetBarAnchoring(0.5f);
        Mode = PollMode.None;
        SetMode(PollMode.NonElection);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetMode(PollMode mode)
    {
        PollMode previous = Mode;
        Mode = mode;

        // Setting the same mode again does nothing, so the polling coroutine is never started
        // twice.
        if (mode != previous)
        {
            GameObject localeBarContainer = localeWidget.localeProgressBar.rectTransform.parent.gameObject;
            electionSlideActive = true;
            if (mode == PollMode.Election)
            {
                localeBarContainer.SetActive(false);
                pollingBarContainer.gameObject.SetActive(true);
                localeWidget.localeNameLabel.gameObject.SetActive(false);

                catContainer.gameObject.SetActive(true);
                dogContainer.gameObject.SetActive(true);
                
                // The bar snaps to an even split before polling begins.
                SetBarAnchoring(0.5f, false);
                pollingCoroutine = StartCoroutine(ActiveElectionUpdates());
            }
            else
            {
                localeBarContainer.SetActive(true);
                pollingBarContainer.gameObject.SetActive(false);
                localeWidget.localeNameLabel.gameObject.SetActive(true);

                catContainer.gameObject.SetActive(false);
                dogContainer.gameObject.SetActive(false);

                // The polling loop also ends by itself once Mode is no longer Election; stopping
                // it here ends it without waiting for its next tick.
                if (pollingCoroutine != null)
                {
                    StopCoroutine(pollingCoroutine);
                    pollingCoroutine = null;
                }
            }
            electionSlideActive = false;
        }
    }

    public IEnumerator UpdateOpponentCell()
    {
        if (opponentCell != null)
        {
            while (electionSlideActive)
            {
                yield return new WaitForSeconds(0.1f);
            }
            opponentCell.SetOpponent(this.Opponent);
        }
    }

    IEnumerator ActiveElectionUpdates()
    {
        ElectionLevel runningElection = Singleton<GameManager>.instance.GetNextElectionLevel();
        float approval = 0.5f;
        SetBarAnchoring(approval, true);

        // Total voters is read once per election; the dog side is always this total minus the
        // player's votes.
        double maxVotes = runningElection.GetVoterCount();

        while (Mode == PollMode.Election)
        {
            approval = Singleton<GameManager>.instance.ElectionProgress();
            UpdateApprovalRating(approval);
            UpdateVotesLabels(maxVotes);
            yield return new WaitForSeconds(.025f);
        }
    }

    void UpdateApprovalRating(float approval)
    {
        // Redraws only when the value changed, so a steady poll doesn't restart the bar animation
        // every tick.
        if (approval != lastPercentage)
        {
            SetBarAnchoring(approval, true);
        }

        // A rise plays the counter sound plainly; a fall plays it with extra arguments ending in
        // 0.5.
        if (approval > lastPercentage)
        {
            Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.electionCounter, 255);
        }
        else if (approval < lastPercentage)
        {
            Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.electionCounter, 255, false, false, 0.5f);
        }

        // Both labels come from one rounded integer, so they always sum to 100: approval 0.456
        // gives 46% for the cat and 54% for the dog.
        int approvalInt = Mathf.RoundToInt(approval * 100);
        dogLabel.text = (100 - approvalInt).ToString() + "%";
        catLabel.text = approvalInt.ToString() + "%";
        lastPercentage = approval;
    }

    void UpdateVotesLabels(double maxVotes)
    {
        double catVotes = Singleton<InventoryManager>.instance.InventoryOfItem("votes");
        double dogVotes = maxVotes - catVotes;

        catVotesLabel.text = Singleton<InventoryManager>.instance.FormatValueString(catVotes);
        dogVotesLabel.text = Singleton<InventoryManager>.instance.FormatValueString(dogVotes);
    }

    Vector2 startingCatMin;
    Vector2 startingCatMax;

    float lastPercentage = 0f;
    // Takes a value between 0 and 1
    void SetBarAnchoring(float percentage, bool animated = false)
    {
        percentage = Mathf.Clamp(percentage,0f,1f);
        RectTransform catTrans = catPollContainer.GetComponent<RectTransform>();
        RectTransform dogTrans = dogPollContainer.GetComponent<RectTransform>();


        // Example: cat anchors from x 0 to 0.5 give barSpace 0.5 and inset 0.01. barSpace then
        // becomes (0.5 - 0.01) * 2 = 0.98, so a 50% split lands at 0 + 0.01 + 0.49 = 0.5, and 100%
        // lands at 0.99.
        Vector2 barSpace = startingCatMax - startingCatMin;
        Vector2 pixelInset = barSpace * 0.02f;
        barSpace -= pixelInset;
        barSpace *= 2;
        Vector2 catDestination = new Vector2((catTrans.anchorMin.x + pixelInset.x) + (barSpace.x * percentage), catTrans.anchorMax.y);

        if (animated)
        {
            // Stopping the previous animation lets the new one start from wherever the bars
            // currently are.
            if (runningBarCoroutine != null)
            {
                StopCoroutine(runningBarCoroutine);
            }
            runningBarCoroutine = StartCoroutine(AnimateBarAnchors(catDestination));
        }
        else
        {
            Vector2 dogDestination = new Vector2(catDestination.x, dogTrans.anchorMin.y);

            catTrans.anchorMax = catDestination;
            dogTrans.anchorMin = dogDestination;
        }
    }

    float _catContainerX;
    float _dogContainerX;
    IEnumerator AnimateBarAnchors(Vector2 catDestination, float duration = 0.08f)
    {
        RectTransform catTrans = catPollContainer.GetComponent<RectTransform>();
        RectTransform dogTrans = dogPollContainer.GetComponent<RectTransform>();

        Vector2 catOrigin = catTrans.anchorMax;
        Vector2 dogOrigin = dogTrans.anchorMin;

        Vector2 dogDestination = new Vector2(catDestination.x, dogTrans.anchorMin.y);

        lerpProgress = 0f;
        float t = 0f;
        // lerpProgress advances by deltaTime / duration, so the default 0.08 seconds spans only a
        // few frames. SmoothStep eases the start and the end, and the assignments after the loop
        // snap exactly to the target.
        while (lerpProgress < 1)
        {
            t = Mathf.SmoothStep(0, 1, lerpProgress);
            catTrans.anchorMax = Vector2.Lerp(catOrigin, catDestination, t);
            dogTrans.anchorMin = Vector2.Lerp(dogOrigin, dogDestination, t);
            lerpProgress += Time.deltaTime / duration;
            yield return null;
        }
        catTrans.anchorMax = catDestination;
        dogTrans.anchorMin = dogDestination;
    }
}
