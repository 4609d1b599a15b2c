/*
 * Shows one active task as a table cell with its level, the cost of the next `increment` levels
 * and its per-tap payout, and buys those levels when the button is pressed. The cell is bound with
 * SetTask. While enabled it listens to TaskManager and to
 * HybridTableviewController.OnIncrementChanged, which feeds SetIncrement. Update checks the coin
 * balance every frame to lock or unlock the button. Purchases, increment changes and listener
 * callbacks all refresh the labels through UpdateUI and UpdatePayoutLabels.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ActiveSkillCell : Tacticsoft.TableViewCell, ITaskManagerListener {

	public Text skillLevelLabel;
	public Image skillImage;
	public Button skillUpgradeButton;
	public Text skillBonusLabel, nextSkillBonusLabel;
	public Text upgradeCostLabel, upgradeVotePayoutLabel;
	public Sprite normalSprite, lockedSprite;
	public ParticleSystem stars;
    /// <summary>
    /// Seconds left in the current star burst. Zero means no countdown is running, which is how
    /// StarParticleCoroutine tells a fresh tap from a repeat.
    /// </summary>
    private float starDuration = 0;
	private ActiveTask _task;
	public List<PoliticianLevel> politicianLevels;
	private bool centerableTextChanged = false;
	/// <summary>
	/// Number of levels one press buys. It drives the shown cost, the purchase and the payout
	/// preview.
	/// </summary>
	public int increment = 1;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		if (_task == null) {
			return;
		} else {
			// The cost covers the whole increment, so with an increment of 10 the button stays
			// locked until the coins cover all ten levels.
			skillUpgradeButton.interactable = (Singleton<InventoryManager>.instance.CurrentCoins () >= _task.CostForNextUpgrades(increment));
			if (skillUpgradeButton.interactable) {
				skillUpgradeButton.GetComponent<Image>().sprite = normalSprite;
			} else {
				skillUpgradeButton.GetComponent<Image>().sprite = lockedSprite;
			}
		}
	}

	public void OnEnable() {
		Singleton<TaskManager>.instance.AddListener(this);
		HybridTableviewController.OnIncrementChanged += SetIncrement;
	}

	public void OnDisable() {
		Singleton<TaskManager>.instance.RemoveListener (this);
		HybridTableviewController.OnIncrementChanged -= SetIncrement;
	}

	public void UpgradeButtonClicked() {
		// The labels are refreshed right after the purchase instead of waiting for a listener
		// callback.
		Singleton<TaskManager>.instance.PurchaseMultipleActiveUpgrades (_task, increment);
		StartCoroutine (StarParticleCoroutine());
		Singleton<AudioManager>.instance.PlaySound (Singleton<AudioManager>.instance.cashSound, AudioPriority.General, false, true, 1f);
		this.UpdateUI ();
		this.UpdatePayoutLabels ();
	}

	// Set how long the star particles should stay before dissipating
	public IEnumerator StarParticleCoroutine() {
		// Only a call that finds no countdown running starts the loop. Later taps just reset the
		// timer to 0.2s, so the running loop keeps the stars on longer. For example, taps at 0s
		// and 0.15s stop the particles at about 0.35s.
		bool startRoutine = (starDuration <= 0);
		starDuration = 0.2f;

		if (startRoutine) {
			stars.Play ();

			// Count down to 0 to stop the particles
			while (starDuration > 0) {
				yield return null;
				starDuration -= Time.deltaTime;
			}

			starDuration = 0;
			stars.Stop();
		}
	}

	public void SetTask(ActiveTask task) {
		this._task = task;
		this.UpdateUI ();
		this.UpdatePayoutLabels ();
	}

	public void SetIncrement(int increment) {
		this.increment = increment;
		this.UpdateUI ();
		this.UpdatePayoutLabels ();
	}

	public void UpdateUI() {
		if (_task == null) {
			return;
		} else {
            skillLevelLabel.text = "Lvl " + _task.Level;
			upgradeCostLabel.text = Singleton<InventoryManager>.instance.FormatValueString (_task.CostForNextUpgrades (increment));
		}
	}

	public void UpdatePayoutLabels() {
		if (_task == null) {
			return;
		} else {
			// Value × multiplier × (1 + voters_per_tap_percent), plus tap_bonus_vps_percent ×
			// current votes per second. For example, 10 × 2 × 1.5 = 30, plus 0.1 × 200 = 20, gives
			// 50/tap.
			double totalBonus = _task.GetValue() * _task.Multiplier() * (1.0 + Singleton<BoostManager>.instance.GetConstantValue("voters_per_tap_percent", 0));
            double vpsBonus = Singleton<BoostManager>.instance.GetConstantValue("tap_bonus_vps_percent", 0) * Singleton<TaskManager>.instance.CurrencyPerSecond(false, false, "votes");
            totalBonus += vpsBonus;
            skillBonusLabel.text = Singleton<InventoryManager>.instance.FormatValueString(totalBonus) + "/tap";
			// The preview is the value at level + increment times the multiplier, without the
			// boost terms used on the current label.
			upgradeVotePayoutLabel.text = Singleton<InventoryManager>.instance.FormatValueString (_task.ValueForLevel (_task.Level + increment) * _task.Multiplier ()) + "/tap";
		}
	}

	public void CurrencyPerSecondUpdated(){
		this.UpdatePayoutLabels ();
	}

	public void PassiveTaskUpgraded(PassiveTask passiveTask){

	}

	public void ActiveTaskUpgraded(ActiveTask activeTask) {
		// Reference comparison, so cells showing other tasks ignore the event.
		if (activeTask == this._task) {
			this.UpdatePayoutLabels ();
		}
	}
}
