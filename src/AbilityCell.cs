/*
 * Shows one ability in a table row (icon, name, level, cost and buy button) and repaints its
 * labels only when the ability's affordability or unlocked state changes. SetAbility binds an
 * ability and paints the cell at once. Update then polls both states every frame and compares them
 * with the values it last saw. BuyButtonClicked upgrades the ability through AbilityManager, plays
 * two sounds and rebinds the cell so the new level and cost appear. It then starts a short star
 * particle burst.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AbilityCell : Tacticsoft.TableViewCell
{
	/// <summary>
	/// Opens an orange rich-text color span; each use closes it with "&lt;/color&gt;".
	/// </summary>
	private const string kOrangeTag = "<color=#fb8f36FF>";
	private const string kShortBonusColor = "#FFFFFFFF";
	private const string kLongBonusColor = "#222222FF";

	public Image image;
	public Text nameLabel;
	public Text descriptionLabel;
	public Text levelLabel;
	public Text costLabel;
	public Text actionLabel;
	public Text nextDescriptionLabel;
	public Button buyButton;
	public Image costIcon;
	public Ability ability;
	public Sprite disabledsprite;
	public Sprite upgradeSprite;
	public Sprite buySprite;
	public ParticleSystem starEmitter;
	/// <summary>
	/// Seconds left in the current star burst; zero or below means no burst coroutine is running.
	/// </summary>
	private float starDuration = 0f;
	/// <summary>
	/// Last seen states, so Update repaints only on a change instead of every frame.
	/// </summary>
	private bool prevAffordable = false;
	private bool prevUnlocked = false;

	void Start () {
	}

	void Update () {
		if(ability != null) {
			bool affordable = IsAffordable ();
			bool unlocked = ability.Unlocked();
			if(affordable != prevAffordable || unlocked != prevUnlocked) UpdateUI(affordable);
			prevAffordable = affordable;
			prevUnlocked = unlocked;
		}
	}

	void UpdateUI(bool affordable) {
		descriptionLabel.text = ability.Description(kLongBonusColor);
		// A maxLevel of zero or less never counts as maxed. Maxed is checked before locked, so a
		// maxed ability never shows LOCKED.
		if(ability.maxLevel > 0 && ability.level == ability.maxLevel) {
			// maxxed
			actionLabel.text = "MAXED";
			actionLabel.gameObject.SetActive(true);
			buyButton.interactable = false;
			buyButton.image.sprite = disabledsprite;
			costLabel.text = string.Empty;
			costIcon.enabled = false;
			levelLabel.text = "Lvl " + kOrangeTag + ability.level + "</color>";
			nextDescriptionLabel.text = string.Empty;
		} else if(!ability.Unlocked()) {
			// locked
			actionLabel.text = "LOCKED";
			actionLabel.gameObject.SetActive(true);
			buyButton.interactable = false;
			buyButton.image.sprite = disabledsprite;
			costLabel.text = string.Empty;
			costIcon.enabled = false;
			levelLabel.text = "Unlocks at Tap Power Lvl " + kOrangeTag + ability.unlockLevel + "</color>";
			nextDescriptionLabel.text = string.Empty;
		} else {
			if(affordable) {
				bool firstLevel = ability.level == 0;
				// buyable
				actionLabel.text = firstLevel ? "BUY" : "UPGRADE";
				// The action label is shown only for the first purchase; later upgrades show just
				// the upgrade sprite.
				actionLabel.gameObject.SetActive(firstLevel);
				buyButton.interactable = true;
				buyButton.image.sprite = firstLevel ? buySprite : upgradeSprite;
				costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(ability.GetCost());
				costIcon.enabled = true;
				levelLabel.text = firstLevel ? "Unlocked" : "Lvl " + kOrangeTag + ability.level + "</color>";
				nextDescriptionLabel.text = firstLevel ? string.Empty : ability.NextDescription(kShortBonusColor);
			} else {
				// Same texts as the buyable branch, but the button is disabled and uses the
				// disabled sprite.
				bool firstLevel = ability.level == 0;
				// not affordable
				actionLabel.text = firstLevel ? "BUY" : "UPGRADE";
				actionLabel.gameObject.SetActive(firstLevel);
				buyButton.interactable = false;
				buyButton.image.sprite = disabledsprite;
				costLabel.text = Singleton<InventoryManager>.instance.FormatValueString(ability.GetCost());
				costIcon.enabled = true;
				levelLabel.text = firstLevel ? "Unlocked" : "Lvl " + kOrangeTag + ability.level + "</color>";
				nextDescriptionLabel.text = firstLevel ? string.Empty : ability.NextDescription(kShortBonusColor);
			}	
		}
	}

	public void SetAbility(Ability ability) {
		this.ability = ability;
		this.image.sprite = ability.GetCanvasSprite();
		this.nameLabel.text = ability.name;
		// Seeding the previous states here stops the next Update from repainting a cell that was
		// just painted.
		prevAffordable = IsAffordable();
		prevUnlocked = ability.Unlocked();
		UpdateUI(prevAffordable);
	}

	public void BuyButtonClicked() {
		Singleton<AbilityManager>.instance.UpgradeAbility(ability);
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.menuTap, AudioPriority.General, false, false, 1f);
		Singleton<AudioManager>.instance.PlaySound(Singleton<AudioManager>.instance.cashSound, AudioPriority.General, false, true, 1f);
		// Rebinding refreshes level, cost and next bonus even when affordability and unlock state
		// stay the same.
		SetAbility(ability);
		StartCoroutine(StarParticleCoroutine());
	}

	bool IsAffordable() {
		// Affordable means the cost is at most the amount held of the ability's upgrade currency.
		return ability.GetCost() <= Singleton<InventoryManager>.instance.InventoryOfItem(ability.upgradeCurrency);
	}

	public IEnumerator StarParticleCoroutine() {
		if(starEmitter == null) yield break;
		// Only the first click starts the loop; later clicks just reset the timer. For example, a
		// click at 0s starts playback, and a second click at 0.1s resets the timer to 0.2. That
		// second coroutine exits at once, so the emitter stops about 0.3s after the first click.
		bool startRoutine = starDuration <= 0f;
		starDuration = 0.2f;
		if(startRoutine) {
			starEmitter.Play();
			while(starDuration > 0f) {
				yield return null;
				starDuration -= Time.deltaTime;
			}
			starDuration = 0f;
			starEmitter.Stop();
		}
	}
}
