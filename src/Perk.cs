/*
 * A base purchasable perk holds display text and a cost in a named currency. Subclasses override
 * PerformPerk to apply the effect, and may also override IsAvailable and CostAmount.
 */
using System;
using UnityEngine;

public class Perk
{
    public Perk(string identifier, string displayName, string iconName, string details, string costCurrency, double costAmount)
    {
        this.DisplayName = displayName;
        this.Identifier = identifier;
        this.IconName = iconName;
        this.Details = details;
        // CostAmount is virtual, so this assignment runs a subclass's setter if it overrides one.
        this.CostAmount = costAmount;
        this.CostCurrency = costCurrency;
    }

    public string DisplayName { get; protected set; }

    public string Identifier { get; protected set; }

    public string IconName { get; protected set; }

    public string Details { get; protected set; }

    public string CostCurrency { get; protected set; }

    virtual public double CostAmount { get; protected set; }

    override public string ToString()
    {
        return String.Format("Perk: {0}", this.Identifier);
    }

    virtual public void PerformPerk()
    {
        // The default only logs; subclasses supply the real effect.
        Debug.Log("Override Perform Perk!");
    }

    virtual public bool IsAvailable()
    {
        return true;
    }
}
