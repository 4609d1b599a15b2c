/*
 * Task variant for the active task. Every constructor forwards to Task with coin as the default
 * currencies and then calls SetIndex(1). Value grows linearly with level times an exponential
 * factor.
 */
using UnityEngine;
using System;


public class ActiveTask : Task
{
    public ActiveTask(string name) : base(name)
    {
        SetIndex(1);
    }

    public ActiveTask(string identifier, string name, double bValue, double bCost, double bCooldown, string baseValueCurrency = "coin", string baseCostCurrency = "coin", double baseValueExponent = 1, double baseCostExponent = 1.15)
        : base(identifier, name, bValue, bCost, bCooldown, baseValueExponent, baseCostExponent, baseValueCurrency, baseCostCurrency, string.Empty, string.Empty)
    {
        SetIndex(1);
    }

    public ActiveTask(string identifier, string name, double bValue, double bCost, double bCooldown, double baseValueExponent = 1, double baseCostExponent = 1.15)
        : base(identifier, name, bValue, bCost, bCooldown, baseValueExponent, baseCostExponent, "coin", "coin", string.Empty, string.Empty)
    {
        SetIndex(1);
    }

    public ActiveTask(ActiveTask oldTask)
        : base(oldTask.identifier, oldTask.displayName, oldTask.baseValue, oldTask.baseCost, oldTask.baseCooldown, oldTask.baseValueExponent, oldTask.baseCostExponent, oldTask.baseValueCurrency, oldTask.baseCostCurrency, oldTask.image, oldTask.description)
    {
        SetIndex(1);
    }

    public override double ValueForLevel(int level)
    {
        // With base 2, exponent 1.05 and level 10: 2 * 10 * 1.05^10 ≈ 32.58.
        return baseValue * level * Math.Pow(baseValueExponent, level);
    }
}
