/*
 * Drives one ability's button. Start finds the ability whose identifier matches abilityIdentifier,
 * subscribes to its completion event and starts a timer coroutine. Update then redraws the button
 * every frame from the ability's remaining duration and cooldown, filling inUseBar while the
 * ability is active and rechargeBar while it cools down. UpdateTimer refreshes the countdown text
 * every 0.2 seconds. A click either uses the ability at once or, during cooldown, offers a
 * gem-priced skip whose price shrinks as the cooldown runs out.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AbilityButton : MonoBehaviour
{
    public Ability ability;
    public string abilityIdentifier;

    public Image image;
    public Button useButton;

    public Image rechargingOverlay;
    public Image rechargeBar;
    public Image inUseBar;
    public Text rechargeTimer;
    
    private bool wasOwned;
	private double lastCooldown = 100.0;

    // Use this for initialization
    private void Start() {
        // Nothing is bound when the identifier is empty or no ability matches, so Update does
        // nothing and the coroutine never starts.
        if (abilityIdentifier != null && abilityIdentifier != string.Empty) {
            for (int i = 0; i < AbilityManager.instance.abilities.Count; ++i) {
                if (AbilityManager.instance.abilities[i].identifier == abilityIdentifier) {
                    ability = AbilityManager.instance.abilities[i];
                    // The handler added here is removed in OnDestroy, so a destroyed button no
                    // longer receives the completion callback.
                    ability.OnAbilityComplete += AbilityComplete;
                    break;
                }
            }
            if (ability != null) {
                wasOwned = ability.level > 0;
                // The overlay stays up for an unowned ability (level 0) or for one that is still
                // cooling down.
                rechargingOverlay.gameObject.SetActive(!wasOwned || ability.CoolDownRemaining() > 0.0);
                StartCoroutine("UpdateTimer");
            }
        }
    }

    private void OnDestroy() {
        if (ability != null) {
            ability.OnAbilityComplete -= AbilityComplete;
        }
    }

    private void Update() {
        if (ability != null) {
            
            double remainder = ability.DurationRemaining();
            double cooldown = ability.CoolDownRemaining();
            // The button is usable only when the ability is owned and no effect is still running.
            useButton.interactable = ability.level > 0 && remainder == 0.0;

            // A level-0 ability with nothing running is hidden through the CanvasGroup rather than
            // deactivated, so this Update keeps running.
            if (ability.level == 0 && remainder <= 0.0) {
                GetComponent<CanvasGroup>().alpha = 0.0f;
            }
            else {
                GetComponent<CanvasGroup>().alpha = 1.0f;

                // ability is in use
                if (ability.active) {
                    inUseBar.fillAmount = (float)(remainder / ability.GetDuration());
                    inUseBar.fillClockwise = false;
                }
                // cooldown is in progress
                else if (cooldown > 0.0 && ability.level > 0) {
                    // The fill rises as the cooldown drains: with 30 of 60 seconds left it is 1 -
                    // 0.5 = 0.5.
                    rechargeBar.fillAmount = (float)(1.0 - cooldown / ability.GetCooldown());
                    rechargeBar.fillClockwise = true;
                }
                // cooldown completed
                else {
                    rechargeBar.fillAmount = ability.level > 0 ? 1 : 0;
                    rechargeTimer.gameObject.SetActive(false);
                    rechargingOverlay.gameObject.SetActive(ability.level == 0);
                }

            }

			lastCooldown = cooldown;
        }
    }

    public IEnumerator UpdateTimer() {
        while (true) {
            var remainder = ability.DurationRemaining();
            var cooldown = ability.CoolDownRemaining();

            string timeString = string.Empty;

            if (ability.active) {
                // Seconds are rounded up, so 0.3 seconds left shows as 1.
                timeString = GameManager.TimeStringForSeconds((int)Math.Ceiling(remainder));
            }
            else if (cooldown > 0.0 && ability.level > 0) {
                timeString = GameManager.TimeStringForSeconds((int)Math.Ceiling(cooldown));
            }

            rechargeTimer.text = timeString;
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void AbilityComplete(Ability ability) {
        inUseBar.gameObject.SetActive(false);
        inUseBar.fillAmount = 1;
        rechargingOverlay.gameObject.SetActive(true);
    }
    
    public void UseButtonClicked() {
        var resetCost = BoostManager.instance.GetConstantValue("reset_cooldown_cost", 20);
        // The price scales with the share of cooldown left: with resetCost 20 and 15 of 60 seconds
        // left it is 20 * 15 / 60 = 5 gems. With no cooldown left the price is 0 and the ability
        // runs directly.
        double cooldownCost = resetCost * ability.CoolDownRemaining() / ability.GetCooldown();
        if (cooldownCost > 0)
        {
            GameController.instance.ShowPremiumSpeedupPrompt(ability.name, ability.Description(), cooldownCost, (success) => 
            {
                if (success)
                {
                    // Gems are charged and the cooldown is removed only when the prompt reports
                    // success; the ability then runs.
                    InventoryManager.instance.ChangeInventory("gem", -cooldownCost);
                    PerkManager.instance.PerformRemoveCooldown(ability);
                    PerformAbility();
                }
            });
        }
        else
        {
            PerformAbility();
        }
    }

    private void PerformAbility()
    { 
        // After the manager is asked to use the ability, the timer text is shown and both bars
        // reset: recharge to empty and in-use to full.
        AbilityManager.instance.UseAbility(ability);
        rechargeTimer.gameObject.SetActive(true);
        rechargeBar.fillAmount = 0.0f;
        inUseBar.fillAmount = 1.0f;
        inUseBar.gameObject.SetActive(true);
        AudioManager.instance.PlaySound(AudioManager.instance.ability);
    }
}
