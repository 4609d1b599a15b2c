/*
 * The perk's price is scaled by how much cooldown is left on each ability, and buying it clears
 * every ability's cooldown. The ability list comes from AbilityManager and is read at each price
 * check. PerkManager does the clearing.
 */
using System.Collections.Generic;

public class AbilityCooldownPerk : Perk
{
    double _costAmount;

    public AbilityCooldownPerk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount)
        : base(identifier, displayName, iconName, details, costCurrency, costAmount)
    {
    }

    override public double CostAmount
    {
        get
        {
            double result = 0.0;
            List<Ability> abilities = Singleton<AbilityManager>.instance.abilities;
            for (int i = 0; i < abilities.Count; ++i)
            {
                // Each ability adds _costAmount times its remaining cooldown fraction. For
                // example, with _costAmount 10, one ability at 30 of 60 seconds remaining and one
                // ready, the total is 5. With no cooldowns left, the price is 0.
                result += _costAmount * abilities[i].CoolDownRemaining() / abilities[i].GetCooldown();
            }

            return result;
        }
        protected set
        {
            // Perk's constructor assigns CostAmount, which runs this override, so the configured
            // amount lands here.
            this._costAmount = value;
        }
    }

    override public void PerformPerk()
    {
        List<Ability> abilities = Singleton<AbilityManager>.instance.abilities;
        for (int i = 0; i < abilities.Count; ++i)
        {
            Singleton<PerkManager>.instance.PerformRemoveCooldown(abilities[i]);
        }
    }
}
