/*
 * Shows the currency earned while idle and lets the player watch a video ad to double the cash.
 * Start reads ad availability, picks the state and subscribes to availability changes and the back
 * button. SetActionButtonStatus restyles the single button from that state. DoubleEarningsClicked
 * either starts an ad through ShowAd or closes the popup through AcceptClicked. A watched ad
 * doubles gainedCash; once the ad closes, a coroutine swaps in a bigger cash pile and counts the
 * label up. AcceptClicked reports the result, unsubscribes and destroys the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Spine.Unity;

/**
 * Popup that tells players what they collected from the idle machine.
 * Allows the player to double in exchange for engaging with an ad.
 **/

public class IdleCurrencyPopup : MonoBehaviour {
	/**
	 * Descriptor for the popup: what did they receive while idle?
	 **/
	public Text messageLabel;
	public Button doubleButton;
    [System.NonSerialized] public double gainedVotes;
	public double gainedCash;


	/// <summary>
	/// Receives the final cash, already doubled if an ad was watched, and whether doubling
	/// happened.
	/// </summary>
	public delegate void IdlePopupClosed(double cashGained, bool doubled);
	public IdlePopupClosed OnIdlePopupClosed;

    public GameObject votePanel;
    public GameObject cashPanel;
    public Text voteText;
    public Text cashText;

    public enum CashStack {
        Small,
        Medium,
        Large
    }
    /// <summary>
    /// Awake sets this to Large, and it stays Large until SetStackSize replaces it.
    /// </summary>
    public CashStack stackSize;
    public SkeletonGraphic cashPileSkeleton;
    public SkeletonDataAsset smallStack;
    public SkeletonDataAsset mediumStack;
    public SkeletonDataAsset largeStack;
    public SkeletonDataAsset extraLargeStack;


    public GameObject sparkleEmitter;

    private bool adAvailable;
    private AdManager.AvailabilityCallback availabilityChanged;

    private enum State {
        None,
        AdAvailable,
        Inactive,
        WatchingAd,
        AdComplete
    }
    /// <summary>
    /// Start, the availability handler, ShowAd and AdWatched set this. SetActionButtonStatus only
    /// styles AdAvailable, Inactive and AdComplete, so WatchingAd leaves the button as it was.
    /// </summary>
    private State state;

    

    void Awake() {
        stackSize = CashStack.Large;
    }

    void Start () {
        adAvailable = AdManager.instance.canShowVideoAd();
        state = adAvailable ? State.AdAvailable : State.Inactive;
        SetActionButtonStatus();

        // The handler is kept so AcceptClicked can remove it; once the popup is destroyed or
        // doubled it does nothing, so the earnings double only once.
        availabilityChanged = delegate (bool available) {
            if (this == null || doubled) return;
            adAvailable = available;
            state = adAvailable ? State.AdAvailable : State.Inactive;
            SetActionButtonStatus();
        };
        AdManager.instance.availabilityChangedCallback += availabilityChanged;

        // Both handlers are removed in AcceptClicked before Destroy, so a later back press or
        // availability change cannot reach a destroyed popup.
        GameController.instance.OnBackButtonPressed += AcceptClicked;
    }

    void Update () {
	
	}


    /// <summary>
    /// The pile is hidden at once and then faded in with the art for this size, alongside the cash
    /// sound.
    /// </summary>
    public void SetStackSize(CashStack size) {
        stackSize = size;

        AudioManager.instance.PlaySound(AudioManager.instance.cashSound);
        StartCoroutine(AnimateCashStack());
    }

    /// <summary>
    /// With doubleUp, the current pile fades out over 0.3 seconds; otherwise it is hidden at once.
    /// After the wait, the asset for the stack size is loaded, or the next size up when doubling,
    /// and it fades in over 0.3 seconds. For example, Medium with doubleUp loads largeStack.
    /// </summary>
    IEnumerator AnimateCashStack(bool doubleUp = false) {
        if (doubleUp) {
            cashPileSkeleton.StartCoroutine(GameController.instance.LerpAlpha(cashPileSkeleton.gameObject, 1f, 0f, 0.3f));
        } else {
            cashPileSkeleton.canvasRenderer.SetAlpha(0f);
        }
        
        yield return new WaitForSeconds(0.3f);

        string animationName = "cash-small";
        switch (stackSize) {
            case CashStack.Small:
                this.cashPileSkeleton.skeletonDataAsset = doubleUp ? mediumStack : smallStack;
                break;
            case CashStack.Medium:
                this.cashPileSkeleton.skeletonDataAsset = doubleUp ? largeStack : mediumStack;
                break;
            case CashStack.Large:
                this.cashPileSkeleton.skeletonDataAsset = doubleUp ? extraLargeStack : largeStack;
                break;
        }
        this.cashPileSkeleton.startingAnimation = animationName;
        this.cashPileSkeleton.initialSkinName = "default";
        this.cashPileSkeleton.SetAllDirty();
        this.cashPileSkeleton.Initialize(true);
        this.cashPileSkeleton.Skeleton.SetToSetupPose();
        this.cashPileSkeleton.StartCoroutine(GameController.instance.LerpAlpha(this.cashPileSkeleton.gameObject, 0f, 1f, 0.3f));
    }

    /// <summary>
    /// Runs forever: elapsed climbs to 1.4 seconds and then falls back below zero, so the scale
    /// swings between 1.0 and 1.04. It ends only when SetActionButtonStatus stops it by name.
    /// </summary>
    public IEnumerator PulseButton() {
        Vector3 startScale = 1.0f * Vector3.one;
        Vector3 endScale = 1.04f * Vector3.one;
        float duration = 1.4f;
        bool flip = false;
        float elapsed = 0f;
        while (true) {
            float t = (elapsed / duration);
            doubleButton.transform.localScale = Vector3.Lerp(startScale, endScale, t);
            if (flip) {
                elapsed -= Time.deltaTime;
            } else {
                elapsed += Time.deltaTime;
            }
            if (elapsed > duration) {
                flip = true;
            }
            if (elapsed < 0f) {
                flip = false;
            }
            yield return null;
        }
    }

    public void SetActionButtonStatus() {
        SpriteState spriteState = new SpriteState();

        if (state == State.AdAvailable) {
            doubleButton.interactable = true;
            doubleButton.GetComponentInChildren<Text>().text = "DOUBLE EARNINGS";
            doubleButton.image.sprite = Resources.Load<Sprite>("Images/button-purple@2x");
            spriteState.pressedSprite = Resources.Load<Sprite>("Images/button-purple-highlighted@2x");
            sparkleEmitter.SetActive(true);
            // The coroutine is started by its string name so that the StopCoroutine("PulseButton")
            // calls in the other branches can stop it.
            StartCoroutine("PulseButton");
        } else if (state == State.Inactive) {
            doubleButton.interactable = true;
            doubleButton.GetComponentInChildren<Text>().text = "COLLECT";
            doubleButton.image.sprite = Resources.Load<Sprite>("Images/button-green@2x");
            spriteState.pressedSprite = Resources.Load<Sprite>("Images/button-green-highlighted@2x");
            sparkleEmitter.SetActive(false);
            StopCoroutine("PulseButton");
            // Resets the scale so a stopped pulse does not leave the button partly enlarged.
            doubleButton.transform.localScale = Vector3.one;
        } else if (state == State.AdComplete) {
            doubleButton.interactable = true;
            doubleButton.GetComponentInChildren<Text>().text = "COLLECT";
            doubleButton.image.sprite = Resources.Load<Sprite>("Images/button-gold@2x");
            spriteState.pressedSprite = Resources.Load<Sprite>("Images/button-gold-highlighted@2x");
            sparkleEmitter.SetActive(true);
            StopCoroutine("PulseButton");
            doubleButton.transform.localScale = Vector3.one;
        }

        // A new SpriteState replaces the old one, so only the pressed sprite is set and the other
        // states are left empty.
        doubleButton.spriteState = spriteState;
    }

	/// <summary>
	/// A panel whose amount is zero or less is hidden instead of showing "+0".
	/// </summary>
	public void UpdateMessage() {
        string votes = InventoryManager.instance.FormatValueString(gainedVotes);
        string cash = InventoryManager.instance.FormatValueString(gainedCash);

        if (gainedVotes > 0) {
            voteText.text = "+" + votes;
        } else {
            votePanel.SetActive(false);
        }

        if (gainedCash > 0) {
            cashText.text = "+" + cash;
        } else {
            cashPanel.SetActive(false);
        }
	}

	/// <summary>
	/// Reached from the button and from the back button. The listener gets the possibly doubled
	/// cash before the handlers are removed and the object is destroyed.
	/// </summary>
	public void AcceptClicked() {
		if (OnIdlePopupClosed != null) {
			OnIdlePopupClosed(gainedCash, this.doubled);
		}

        AnalyticsManager.instance.TagEvent("ad_opportunity", new Dictionary<string, object> {
            { "ads_watched", this.doubled ? 1 : 0 },
            { "screen", "idle_currency" }
        });

        AudioManager.instance.PlaySound(AudioManager.instance.menuTap);

        GameController.instance.OnBackButtonPressed -= AcceptClicked;
        AdManager.instance.availabilityChangedCallback -= availabilityChanged;
        Destroy(gameObject);
	}

	/**
	 *
	 * Ad Callbacks
	 * 
	 *
	 **/
    void ShowAd() {
        // Orientation is unlocked while the ad plays and locked again in AdClosed.
        DeviceBridge.SetOrientationLock(false);
        AdManager.instance.adWatchedCallback += this.AdWatched;
        AdManager.instance.adClosedCallback += this.AdClosed;

        // If no ad can be shown, AdClosed runs at once to remove the handlers and relock
        // orientation. The state is not changed, so the button still offers doubling.
        if (AdManager.instance.showVideoAd()) {
            state = State.WatchingAd;
            SetActionButtonStatus();
        } else {
            AdClosed();
        }
    }

    void AdClosed() {
        AdManager.instance.adWatchedCallback -= this.AdWatched;
        AdManager.instance.adClosedCallback -= this.AdClosed;

        DeviceBridge.SetOrientationLock(true);
        // Setting this releases the wait loop in _UpdateIdleDisplayOnDouble.
        adClosed = true;
    }

    bool doubled;
    /// <summary>
    /// The signature matches adWatchedCallback, and its arguments are ignored. For example, a
    /// gainedCash of 500 becomes 1000, and the doubled flag makes the availability handler ignore
    /// later changes.
    /// </summary>
    void AdWatched(string placement, string currency, int amount) {
		state = State.AdComplete;
        this.doubled = true;
        gainedCash *= 2;
        SetActionButtonStatus();
        UpdateIdleDisplayOnDouble();
    }

	/// <summary>
	/// In every state except AdAvailable, the button just collects and closes.
	/// </summary>
	public void DoubleEarningsClicked() {
		if (state == State.AdAvailable) {
			ShowAd();
		} else {
			AcceptClicked();
		}
	}

    public void UpdateIdleDisplayOnDouble() {
        StartCoroutine(_UpdateIdleDisplayOnDouble());
    }

    bool adClosed;

    /// <summary>
    /// Polls each frame until AdClosed has run, then waits 0.2 seconds so the pile animation and
    /// tick-up play after the ad is gone.
    /// </summary>
    public IEnumerator _UpdateIdleDisplayOnDouble() {
        while(!adClosed) {
            yield return null;
        }

        yield return new WaitForSeconds(0.2f);

        StartCoroutine(AnimateCashStack(true));
        StartCoroutine(IdleDisplayTickup());
    }

    public IEnumerator IdleDisplayTickup() {
        // Counts from the pre-doubling amount up to the doubled one. For example, with 1000 it
        // starts at 500 and steps by 25 every 0.025 seconds, so 20 ticks reach 1000 in about half
        // a second; Math.Min keeps the last step from overshooting. With zero cash the loop never
        // runs.
        double shownCash = gainedCash / 2;
        double step = shownCash / 20;
        float interval = 0.025f;
        while (shownCash < gainedCash) {
            shownCash = System.Math.Min(shownCash + step, gainedCash);
            cashText.text = "+" + InventoryManager.instance.FormatValueString(shownCash);
            yield return new WaitForSeconds(interval);
        }
    }
}
