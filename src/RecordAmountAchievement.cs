/*
 * This achievement's progress is the AchievementManager record named by its identifier. The
 * thresholds and multipliers go to the base unchanged.
 */
using UnityEngine;
using System.Collections.Generic;

public class RecordAmountAchievement : Achievement
{
    public RecordAmountAchievement(string record, string description, Boost baseBoost, List<double> thresholds, List<double> multipliers) : base(record, description, baseBoost, thresholds, multipliers)
    {
    }

    public override double GetAmount()
    {
        return Singleton<AchievementManager>.instance.GetRecord(this.identifier);
    }
}
