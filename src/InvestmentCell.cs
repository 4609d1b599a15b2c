using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Tacticsoft;

/**
 * Piece of a listview.
 * Represents a passive investment...the investment itself shows up in the scene,
 * the cell will respond to changes/events in the investment and indicate profits,
 * upgrade costs, and will give a visual indicator of any thresholds
 **/

public class InvestmentCell : TableViewCell, ITaskManagerListener {
	/// <summary>
	/// Cooldowns at or below this many seconds show the scrolling speedbar and per-second income
	/// instead of a fill bar.
	/// </summary>
	const float kProgressBarThreshold = 0.334f;

    /**
	 * Main display elements include the green/gold image bar at the top
	 * indicating investment name and relative level, the backround image
	 * (which can either be the investment or a better unlock icon), and
	 * the green pulsing bar at the bottom, indicating investment cooldown times
	 **/
    public Text investmentNameLabel;
    public Text investmentTypeLabel;
    public Text levelLabel;
    public Text bonusLabel;
    public Button buyPanel;
    public Text costLabel;
    public Text buyLabel;
    public Text buyBonusLabel;
	public Image investmentImage;
	public Text tabLabel;

	/**
	 * The investment itself
	 **/
    public PassiveTask task;

    /**
	 * Sprites for indicating different states on the upgrade button
	 **/
    public Sprite staffSelectedSprite;
    public Sprite specialInterestSelectedSprite;
    public Sprite upgradeSprite;
    public Sprite buySprite;
    public Sprite lockedSprite;
    public Sprite ownedLockedSprite;

	/**
	 * bonus per sec when threshold is reached
	 **/
    public Image bonusCashIcon;
    public Image bonusVoteIcon;

    /**
	 * base currency required for every upgrade
	 **/
    public Image cashCostIcon;
    public Image voteCostIcon;

    /**
	 * additional bonus per sec what buying will give you
	 **/
    public Image buyBonusCashIcon;
    public Image buyBonusVoteIcon;

	/**
	 * changes/flags dependent on threshold status
	 **/
    public RectTransform payoutContainer;
    public RectTransform thresholdHitContainer;
    public Text thresholdHitLabel;
    bool thresholdHitLock;

	/**
	 * progress bar seen at the top of investment window
	 **/
    public Image progressBar;
    public Image progressBarContainer;
    public RawImage speedbar;

	/**
	 * the cooldown indicator, shows time till profits are collected
	 **/
    public Image cooldownProgressBar;
    public Image cooldownProgressBarContainer;

	/**
	 * "star" style indicators that represent the number of thresholds hit;
	 * each star is then filled ("Unbroken" cooldown)
	 **/
    public List<Image> cooldownStars;

	/**
	 * the banner used represents a certain cooldown achievement;
	 * different styles of banners act as a milestone when cooldown thresholds are reached
	 **/
    public Image namingBanner;

	/**
	 * a container of the top-most elements belonging together:
	 * naming banner, progress bar and subelements
	 **/
    public RectTransform progressContainer;

	/**
	 * sets geometry for the investment scene; container for the main investment display
	 **/
    public RectTransform sceneContainer;
	
	/**
	 * holds the currently displayed investment scene
	 **/
	public InvestmentScene investmentScene;
	/**
	 * holds references to all scenes that are currently loaded in cache
	 **/
    public Dictionary<string, InvestmentScene> sceneCache;

	/**
	 * list of banners available to use as milestone accomplishments
	 **/
    public List<Sprite> banners;

	/**
	 * Cooldown "star" indicator; shows a star once that particular
	 * cooldown threshold has been hit
	 **/
    public Sprite starSprite;

	/**
	 * list of colors that are currently assigned to the different banners;
	 * this is to represent different tiers of accomplishment
	 **/
	public List<Color> bannerColors = new List<Color>{
		new Color(1f, 1f, 1f, 1f),
		new Color(226f/255f, 175f/255f, 63f/255f, 255f/255f),
		new Color(200f/255f, 241f/255f, 1f, 255f/255f),
		new Color(1f, 241f/255f, 58f/255f, 255f/255f),
		new Color(142f/255f, 1f, 250f/255f, 255f/255f),
	};

	/**
	 * Occasional fun: turn this investment cell monochrome versus the color investment showing in scene container
	 **/
    public static Material grayscaleMaterial;

    public ParticleSystem starEmitter;
    float starDuration;

	int _increment;
    bool _prevAffordable;
    bool centerableTextChanged;

    /**
	 * queue used to handle observing threshold unlock
	 * Queue is used due to concurrency issues that arise with multiple thresholds being passed at once;
	 * a queue is used to preserve order in case there are multiple threshold timers running
	 **/
    List<IEnumerator> queuedThresholds = new List<IEnumerator>();

    void Awake() {
        // The material is static and made once, so every cell shares one grayscale material.
        if (InvestmentCell.grayscaleMaterial == null) {
            var grayscaleShader = Resources.Load<Shader>("Shaders/UI-Grayscale");
            InvestmentCell.grayscaleMaterial = new Material(grayscaleShader);
        }

        var canvasGroupThreshold = thresholdHitContainer.GetComponent<CanvasGroup>();
        canvasGroupThreshold.alpha = 0f;
        // Kept active but at alpha 0 so the threshold fade only needs to change alpha.
        thresholdHitContainer.gameObject.SetActive(true);
    }

    // Use this for initialization
    void Start () {
	}
	
	void Update () {
        if (task == null) {
            return;
        }
        bool affordable = IsInvestmentAffordable();
        // UpdateUI is costly (sprites, labels, stars), so it runs only when affordability changes.
        if (affordable != _prevAffordable) {
            UpdateUI(affordable);
        }
        _prevAffordable = affordable;

        progressBarContainer.enabled = task.Owned();
        progressBar.enabled = task.Owned() && task.GetCoolDown() > kProgressBarThreshold;
        speedbar.enabled = task.Owned() && !progressBar.enabled;

        // Fraction of the cooldown elapsed; e.g. cooldown 10 with 4 remaining gives 0.6.
        float progress = (float)((task.GetCoolDown() - task.timeRemaining) / task.GetCoolDown());
        if (progressBarContainer.enabled) {
            var cooldown = (float)task.GetCoolDown();
            if (progressBar.enabled) {
                progressBar.rectTransform.anchorMax = new Vector2(progress, progressBar.rectTransform.anchorMax.y);
            } else {
                // uv = x, y, w, h
                float divfac = cooldown / 0.035f;
                // The % 1 keeps the offset inside one texture width.
                speedbar.uvRect = new UnityEngine.Rect((speedbar.uvRect.x - Time.deltaTime/divfac) % 1f, speedbar.uvRect.y, speedbar.uvRect.width, speedbar.uvRect.height);
            }
        }
        float seconds = (float)task.timeRemaining;
        seconds = Mathf.Max(seconds, 0);
        // Cooldowns of one second or less would only flicker, so the timer is fixed at 00:00.
        if (task.GetCoolDown() <= 1) {
            investmentTypeLabel.text = "00:00";
        } else {
            int hours = Mathf.FloorToInt(seconds/3600f);
            // Removes whole hours so minutes stay below 60; e.g. 3725 s shows 01:02:05.
            seconds -= hours*60*60;
            int minutes = Mathf.FloorToInt(seconds / 60f);
            int ss = (int)seconds % 60;
            string formattedTime = string.Empty;
            if (hours > 0) {
                formattedTime = hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + ss.ToString("D2");
            } else {
                formattedTime = minutes.ToString("D2") + ":" + ss.ToString("D2");
            }
            investmentTypeLabel.text = formattedTime;
        }
        if (centerableTextChanged == true) {
            centerableTextChanged = false;
        }
	}
    void OnEnable() {
        Singleton<TaskManager>.instance.AddListener(this);
        HybridTableviewController.OnIncrementChanged += SetIncrement;
    }

    void OnDisable() {
        Singleton<TaskManager>.instance.RemoveListener(this);
        HybridTableviewController.OnIncrementChanged -= SetIncrement;

        // A cell disabled mid animation would be left half faded and locked, since disabling
        // stops the banner coroutine, so both groups go back to rest alpha and the lock and queue
        // are cleared here.
        var canvasGroupPayout = payoutContainer.GetComponent<CanvasGroup>();
        var canvasGroupThreshold = thresholdHitContainer.GetComponent<CanvasGroup>();
        canvasGroupPayout.alpha = 1f;
        canvasGroupThreshold.alpha = 0f;
        thresholdHitLock = false;
        queuedThresholds.Clear();
		// The scene stays in sceneCache; it is only hidden and paused so a recycled cell can reuse
		// it.
		UnhookInvestmentScene();
    }

	void UnhookInvestmentScene() {
		if (investmentScene != null) {
            investmentScene.gameObject.SetActive(false);
			investmentScene.Pause();
			investmentScene = null;
		}
	}

	public void CellSelected() {
		if (task == null) {
			return;
		}
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap);
        Singleton<GameController>.instance.PresentInvestmentDetail(task);
	}

    string PerString (double value, double cooldown) {
        double perSec = value / cooldown;
        string textValue;
        // Fast investments show a per-second rate; e.g. value 0.5 every 0.25 s shows "2.00/sec".
        // Slow ones show the value per cycle.
        if (cooldown < kProgressBarThreshold) {
            if (perSec < 1) {
                textValue = perSec.ToString("F2") + "/sec";
            } else {
                textValue = Singleton<InventoryManager>.instance.FormatValueString(perSec) + "/sec";
            }
        } else {
            textValue = Singleton<InventoryManager>.instance.FormatValueString(value);
        }
        return textValue;
    }
    private void UpdatePayoutLabels() {
		if (task == null) {
			return;
		}
        if (task.Owned()) {
            bonusLabel.text = PerString(task.PostMultiplierValue(), task.GetCoolDown());
            centerableTextChanged = true;
        } else {
            bonusLabel.text = string.Empty;
        }
        // Buying one shows the exact added payout; larger steps only say how many will be bought.
        if (_increment == 1) {
            double next = task.GetNextValue();
            double prev = task.GetValue();
            // Uses the gain of the next level times the multiplier, so the figure matches what a
            // single buy adds.
            buyBonusLabel.text = "+" + PerString((next - prev) * task.Multiplier(), task.GetCoolDown());
            buyBonusVoteIcon.gameObject.SetActive(true);
        } else {
            buyBonusLabel.text = "Buy x" + _increment;
            buyBonusVoteIcon.gameObject.SetActive(false);
        }
    }

    void UpdateUI(bool affordable, bool touchStaff = false) {
		if (task == null) {
			return;
		}

		buyPanel.interactable = affordable;
		double upgradeCost = task.CostForNextUpgrades(_increment);
        costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(upgradeCost);
        centerableTextChanged = true;

		//this could be optimized, but modifying scene container only if required
		if (touchStaff) {
			if (investmentScene != null) {
				UnhookInvestmentScene();
			}
			// task.image names a Resources prefab; if none exists the cell keeps the static
			// investmentImage.
			var staffScene = Resources.Load<InvestmentScene>(task.image);
			if (staffScene != null) {
				InvestmentScene scene;
				// Keyed by identifier, so a scene is instantiated once per investment and shared
				// by cells reused for it.
				if (!sceneCache.TryGetValue(task.identifier, out scene)) {
					scene = Instantiate(staffScene);
					sceneCache[task.identifier] = scene;
				}
                scene.gameObject.SetActive(true);
				investmentScene = scene;
                investmentScene.rectTransform.SetParent(sceneContainer, false);


                // Scales the scene so its width fills the container whatever size the prefab was
                // authored at.
                float scale = sceneContainer.rect.width / investmentScene.rectTransform.rect.width;
				investmentScene.rectTransform.localScale = Vector3.one * scale;
                investmentScene.rectTransform.localPosition = (Vector3)sceneContainer.rect.center;
                if (investmentScene != null) {
                    investmentScene.SetPopulation(1);
                }
			}
		}

		//temporarily, cached scenes are only paused when in ui
		if (investmentScene != null && investmentScene.IsPaused() && enabled && investmentScene.IsOwned()) {
			investmentScene.Unpause();
		}

        if (task.Owned()) {
			progressContainer.gameObject.SetActive(true);
            levelLabel.text = task.Level.ToString();

            if (affordable) {
                buyPanel.GetComponent<Image>().sprite = upgradeSprite;
            } else {
                buyPanel.GetComponent<Image>().sprite = ownedLockedSprite;
            }

			/**
			 * if there was an investmentScene available, that's been 
			 * set as the active image, so set owned
			 **/
			if (investmentScene != null) {
				investmentScene.SetOwned(true);
			} else { // otherwise, remove the greyscale
				investmentImage.material = null;
			}

        } else {
			progressContainer.gameObject.SetActive(false);
            if (affordable) {
                buyPanel.GetComponent<Image>().sprite = buySprite;
            } else {
                buyPanel.GetComponent<Image>().sprite = lockedSprite;
            }

			/**
			 * if there was an investmentScene available, that's been 
			 * set as the active image, so set not owned
			 **/
			if (investmentScene != null) {
				investmentScene.SetOwned(false);
			} else { // otherwise, apply the greyscale
				investmentImage.material = grayscaleMaterial;
			}
        }

        int nextIndex = task.currentThresholdIndex + 1;
        if (nextIndex < task.thresholds.Count) {
            cooldownProgressBar.fillAmount = task.ProgressToNextCooldownThreshold();
            cooldownProgressBarContainer.gameObject.SetActive(true);
        } else {
            cooldownProgressBarContainer.gameObject.SetActive(false);
        }
        // Thresholds come in groups of stars+1; the star count group picks the banner. E.g. with 3
        // stars and nextIndex 6, group 1, and 6 % 4 = 2 stars are filled.
        int starGroupIndex = Mathf.FloorToInt(nextIndex / (cooldownStars.Count + 1));
        for (int i = 0; i < cooldownStars.Count; i++) {
            // Hides stars past the last threshold so the final group shows only the stars it has.
            if (starGroupIndex*(cooldownStars.Count+1)+i >= task.thresholds.Count) {
                cooldownStars[i].gameObject.SetActive(false);
            } else if (i < nextIndex % (cooldownStars.Count + 1)) {
                cooldownStars[i].gameObject.SetActive(true);
                cooldownStars[i].overrideSprite = starSprite;
            } else {
                cooldownStars[i].gameObject.SetActive(true);
                cooldownStars[i].overrideSprite = null;
            }
        }

        int bannerIndex = 0;
        if (banners.Count > 0) {
            // Clamped so groups beyond the banner list keep the last banner.
            bannerIndex = Mathf.Clamp(starGroupIndex, 0, banners.Count - 1);
            namingBanner.overrideSprite = banners[bannerIndex];
        }

        UpdatePayoutLabels();

        bonusCashIcon.enabled = false;
        bonusVoteIcon.enabled = task.Owned();
        buyBonusVoteIcon.enabled = true;
    }

	public virtual bool IsBuyButtonInteractable() {
		return IsInvestmentAffordable();
    }

    public bool IsInvestmentAffordable() {
		if (task == null) {
			return false;
		}
        double cost = task.CostForNextUpgrades(_increment);
        double balance = Singleton<InventoryManager>.instance.InventoryOfItem(task.baseCostCurrency);
        return balance >= cost;
    }

    public virtual void SetTask(PassiveTask task, int increment = 1) {
        // Unsubscribes from the old task first, otherwise a recycled cell would react to
        // thresholds of the investment it used to show.
        if (this.task != null) {
            this.task.OnPassiveTaskHitThreshold -= ThresholdHit;
        }
        _increment = increment;
        this.task = task;

        investmentNameLabel.text = task.displayName.ToUpper();

        // Any currency other than "coin" shows the vote icon.
        if (task.baseCostCurrency == "coin") {
            cashCostIcon.enabled = true;
            voteCostIcon.enabled = false;
        } else {
            cashCostIcon.enabled = false;
            voteCostIcon.enabled = true;
        }

        investmentTypeLabel.enabled = task.Owned();

        // true rebuilds the scene, since the task may have changed.
        UpdateUI(IsInvestmentAffordable(), true);
        task.OnPassiveTaskHitThreshold += ThresholdHit;
    }
    public void SetIncrement (int increment) {
		// Disabled recycled cells ignore the change; they get the increment again via SetTask.
		if (isActiveAndEnabled) {
			_increment = increment;
			UpdateUI(IsInvestmentAffordable(), false);
		}
	}
    public void BuyButtonClicked() {
        Singleton<TaskManager>.instance.PurchaseMultiplePassiveUpgrades(task, _increment);
        Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cashSound, AudioPriority.General, false, true, 1f);
        UpdateUI(IsInvestmentAffordable(), false);
    }

    public void ThresholdHit(PassiveTask task, ThresholdMultiplier thresholdHit) {
        // Events from other tasks or from a cell off screen are ignored so no banner plays unseen.
        if (task != this.task || !isActiveAndEnabled) {
            return;
        }
        // Only one banner animation plays at a time; later thresholds wait in order.
        if (thresholdHitLock) {
            queuedThresholds.Add(_ThresholdHit(thresholdHit));
        } else {
            StartCoroutine(_ThresholdHit(thresholdHit));
        }
    }

    public IEnumerator _ThresholdHit(ThresholdMultiplier thresholdHit) {
        thresholdHitLock = true;


        float lerpProgress = 0f;
        float fadeDuration = 0.25f;
        float elapsed = 0f;

        var canvasGroupPayout = payoutContainer.GetComponent<CanvasGroup>();
        var canvasGroupThreshold = thresholdHitContainer.GetComponent<CanvasGroup>();
        thresholdHitLabel.text = thresholdHit.GainDescription();
        // Swaps the payout and threshold groups over 0.25 s, holds 2 s, then swaps back.
        while (lerpProgress < 1) {
            elapsed += Time.deltaTime;
            lerpProgress = elapsed / fadeDuration;
            canvasGroupPayout.alpha = 1f - lerpProgress;
            canvasGroupThreshold.alpha = lerpProgress;
            yield return null;
        }
        elapsed = 0f;
        lerpProgress = 0f;

        yield return new WaitForSeconds(2f);

        while (lerpProgress < 1) {
            elapsed += Time.deltaTime;
            lerpProgress = elapsed / fadeDuration;
            canvasGroupPayout.alpha = lerpProgress;
            canvasGroupThreshold.alpha = 1f - lerpProgress;
            yield return null;
        }

        yield return new WaitForSeconds(0.1f);

        // The next queued animation inherits the lock, so the lock clears only when the queue is
        // empty.
        if (queuedThresholds.Count > 0) {
            StartCoroutine(queuedThresholds.Pop(0));
        } else {
            thresholdHitLock = false;
        }
    }

    public IEnumerator StarParticleCoroutine() {
        if (starEmitter == null) {
            yield break;
        }
        // Calling again while running only resets the 0.2 s timer, so one coroutine keeps the
        // emitter playing.
        bool startRoutine = starDuration <= 0f;
        starDuration = 0.2f;
        if (startRoutine) {
            starEmitter.Play();
            while (starDuration > 0f) {
                // Using yield null instead of WaitForSeconds since we want to decrement using Time.deltaTime which WaitForSeconds doesn't give us
                yield return null;
                starDuration -= Time.deltaTime;
            }
            starDuration = 0f;
            starEmitter.Stop();
        }
    }

    /**
	 * task manager callbacks
	 **/
    public void CurrencyPerSecondUpdated() {
        UpdatePayoutLabels();
    }
    public void PassiveTaskUpgraded(PassiveTask passiveTask) {
        if (passiveTask == task) {
            // Reaching level 1 means it was just bought, so the scene is rebuilt to show it owned.
            UpdateUI(IsInvestmentAffordable(), passiveTask.Level == 1);
        }
    }

	public void ActiveTaskUpgraded(ActiveTask activeTask) {
	}
}
